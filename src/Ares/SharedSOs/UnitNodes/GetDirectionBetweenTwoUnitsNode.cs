/*
 * Node that yields the unit-length vector pointing from unit B's board position toward unit A's.
 * The value is recomputed on each read of its output port from the read-only board database.
 */
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    [Node.NodeTint("#00A0A0")]
    public class GetDirectionBetweenTwoUnitsNode: ActionNodeBase, IActionNodeFixVec2
    {
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortEntityHandle unitA = new PortEntityHandle();

        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortEntityHandle unitB = new PortEntityHandle();

        [Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortFixVec2 output = new PortFixVec2();

        public override string GetDescription()
        {
            return "Returns the direction between two units. If either entity handle is invalid, returns FixVec2.Zero";
        }

        public FixVec2 GetFixVec2(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName== "output")
            {
                EntityHandle a = GetPortEntityHandle("unitA", methodParams);
                EntityHandle b = GetPortEntityHandle("unitB", methodParams);
                WorldBoardDB.IReadonly boardDBRo = methodParams.worldStateRo.GetWorldBoardDBRo();

                // If either handle is invalid, a warning is logged and FixVec2.Zero is returned,
                // the same value given for an unknown port name.
                if (a.IsInvalid || b.IsInvalid)
                {
                    Log.Warning(LogGroups.Gameflow, "Invalid entity handle when requesting GetDirectionBetweenTwoUnitsNode");
                    return FixVec2.Zero;
                }

                FixVec2 posA = boardDBRo.GetEntityPosition(a);
                FixVec2 posB = boardDBRo.GetEntityPosition(b);

                // Subtracting B from A makes the vector point from B toward A. For example, A at
                // (3,4) and B at (0,0) give (3,4), which normalizes to (0.6,0.8).
                return (posA - posB).Normalize();
            }

            return FixVec2.Zero;
        }
    }
}
