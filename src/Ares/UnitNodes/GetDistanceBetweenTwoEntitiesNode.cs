/*
 * Graph node that outputs the straight-line distance between the board positions of the entities
 * on unitA and unitB, computed on each query. It does not check the requested port name, so any
 * port returns this same distance.
 */
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.UnitNodes
{
    public sealed class GetDistanceBetweenTwoEntitiesNode : ActionNodeBase, IActionNodeFix
    {
        public override string GetDescription()
        {
            return "Get the distance between two positions.";
        }

        public Fix GetFix(string portName, ActionNodeMethodParameters methodParams)
        {
            EntityHandle casterEH = GetPortEntityHandle(nameof(unitA), methodParams);
            EntityHandle targetEH = GetPortEntityHandle(nameof(unitB), methodParams);
            WorldBoardDB.IReadonly worldBoardDBRo = methodParams.worldStateRo.GetWorldBoardDBRo();

            // An invalid handle on either input logs a warning and yields zero.
            if (casterEH.IsInvalid || targetEH.IsInvalid)
            {
                Log.Warning(LogGroups.Gameflow,"Invalid entity handle when requesting GetDirectionBetweenTwoUnitsNode");
                return Fix.Zero;
            }

            var casterPos = worldBoardDBRo.GetEntityPosition(casterEH);
            var targetPos = worldBoardDBRo.GetEntityPosition(targetEH);
            // For A at (0,0) and B at (3,4), the difference has magnitude 5.
            return (casterPos - targetPos).GetMagnitude();
        }

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle unitA = new PortEntityHandle();
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle unitB = new PortEntityHandle();
        [Output] [SerializeField] private PortFix distance = new PortFix();
    }
}
