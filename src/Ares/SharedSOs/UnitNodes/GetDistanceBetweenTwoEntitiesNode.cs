/*
 * Node that outputs the straight-line distance between the board positions of two entities,
 * recomputed on each read from the read-only board database.
 */
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    public sealed class GetDistanceBetweenTwoEntitiesNode: ActionNodeBase, IActionNodeFix
    {
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortEntityHandle unitA = new PortEntityHandle();

        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortEntityHandle unitB = new PortEntityHandle();

        [Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortFix distance = new PortFix();

        public override string GetDescription()
        {
            return "Get the distance between two positions.";
        }

        /// <summary>
        /// The same distance computation runs whatever port name is passed.
        /// </summary>
        public Fix GetFix(string portName, ActionNodeMethodParameters methodParams)
        {
            {
                EntityHandle a = GetPortEntityHandle("unitA", methodParams);
                EntityHandle b = GetPortEntityHandle("unitB", methodParams);
                WorldBoardDB.IReadonly boardDBRo = methodParams.worldStateRo.GetWorldBoardDBRo();

                // An invalid handle on either input gives Fix.Zero after a warning, so zero can
                // mean missing input as well as two entities at the same position.
                if (a.IsInvalid || b.IsInvalid)
                {
                    Log.Warning(LogGroups.Gameflow, "Invalid entity handle when requesting GetDirectionBetweenTwoUnitsNode");
                    return Fix.Zero;
                }

                FixVec2 posA = boardDBRo.GetEntityPosition(a);
                FixVec2 posB = boardDBRo.GetEntityPosition(b);

                // This is the magnitude of the position difference. For example, positions (4,5)
                // and (1,1) differ by (3,4), giving 5.
                return (posA - posB).GetMagnitude();
            }
        }
    }
}
