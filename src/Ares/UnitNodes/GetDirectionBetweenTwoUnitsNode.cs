/*
 * Graph node that outputs the unit vector pointing from the entity on unitB toward the entity on
 * unitA, using their board positions. It is computed on every query and falls back to the zero
 * vector on an unknown port or an invalid handle.
 */
using FixedPointy;
using UnityEngine;
using System;
using XNode;

namespace LansaLix.Ares.UnitNodes
{
    [NodeTint("#00A0A0")]
    public class GetDirectionBetweenTwoUnitsNode : ActionNodeBase, IActionNodeFixVec2
    {
        public override string GetDescription()
        {
            return "Returns the direction between two units. If either entity handle is invalid, returns FixVec2.Zero";
        }
        
        public FixVec2 GetFixVec2(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != nameof(output))
            {
                return FixVec2.Zero;
            }
            
            EntityHandle caster = GetPortEntityHandle(nameof(unitA), methodParams);
            EntityHandle target = GetPortEntityHandle(nameof(unitB), methodParams);
            WorldBoardDB.IReadonly worldBoardDBRo = methodParams.worldStateRo.GetWorldBoardDBRo();

            // If either handle is invalid, a warning is logged and zero is returned before any
            // position lookup.
            if (caster.IsInvalid || target.IsInvalid)
            {
                Log.Warning(LogGroups.Gameflow,"Invalid entity handle when requesting GetDirectionBetweenTwoUnitsNode");
                return FixVec2.Zero;
            }

            var casterPosition = worldBoardDBRo.GetEntityPosition(caster);
            var targetPosition = worldBoardDBRo.GetEntityPosition(target);
            // A minus B points from B to A; for example, A at (4,0) and B at (1,0) give (3,0),
            // which normalizes to (1,0).
            return (casterPosition - targetPosition).Normalize();
        }

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle unitA = new PortEntityHandle();
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle unitB = new PortEntityHandle();
        [SerializeField][Output] private PortFixVec2 output = new PortFixVec2();
    }
}
