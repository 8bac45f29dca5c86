/*
 * Node that computes, on each read of its output port, where an ability would land when played at
 * a requested position. It passes the caster, the runtime ability's target info, the read-only
 * world state and the board and totem databases to TargetSelector.FindTargetPosition. Nothing is
 * cached between reads.
 */
using FixedPointy;
using UnityEngine;
using XNode;

namespace LansaLix.Ares.SharedSOs.UnitNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class GetAbilityTargetPositionNode : ActionNodeBase, IActionNodeFixVec2
    {
        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortEntityHandle casterEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortAbilityData abilityData = new PortAbilityData();

        [SerializeField]
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        private PortFixVec2 targetPosition = new PortFixVec2();

        [Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        [SerializeField]
        private PortFixVec2 output = new PortFixVec2();

        public override string GetDescription()
        {
            return "Returns the target position for an ability given a position to play it at";
        }

        public FixVec2 GetFixVec2(string portName, ActionNodeMethodParameters methodParams)
        {
            // Only the output port is served; any other name gets FixVec2.Zero.
            if (portName == "output")
            {
                EntityHandle casterHandle = GetPortEntityHandle("casterEntityHandle", methodParams);
                AbilityData abilityData = GetPortAbilityData("abilityData", methodParams);
                FixVec2 targetPosition = GetPortFixVec2("targetPosition", methodParams);
                WorldBoardDB.IReadonly boardDBRo = methodParams.worldStateRo.GetWorldBoardDBRo();
                TotemDB.IReadonly totemDBRo = methodParams.worldStateRo.GetTotemDBRo();

                // A null ability input, or an ability whose Guid is not in the asset library, also
                // falls through to FixVec2.Zero. A zero result can therefore mean either the
                // origin or no usable ability.
                if (abilityData != null && methodParams.assetLibrary.TryGetData(abilityData.Guid, out AbilityData abilityDataRunTime))
                {
                    return TargetSelector.FindTargetPosition(casterHandle, abilityDataRunTime.GetTargetInfo(), targetPosition, methodParams.worldStateRo, boardDBRo, totemDBRo);
                }
            }

            return FixVec2.Zero;
        }
    }
}
