/*
 * Graph node that turns a requested play position into the position an ability would actually
 * target. It passes the caster, the ability's target info and that position to
 * TargetSelector.FindTargetPosition, together with board and totem database views. The result is
 * computed on every query of the output port and no state is kept. A missing ability, or a Guid
 * the asset library cannot resolve, yields the zero vector.
 */
using FixedPointy;
using UnityEngine;
using System;
using XNode;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares.UnitNodes
{
    [NodeTint("#00A0A0")]
    public sealed class GetAbilityTargetPositionNode : ActionNodeBase, IActionNodeFixVec2
    {
        public override string GetDescription()
        {
            return "Returns the target position for an ability given a position to play it at";
        }
        
        public FixVec2 GetFixVec2(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != nameof(output))
            {
                // Other port names get the zero vector.
                return FixVec2.Zero;
            }
            
            EntityHandle caster = GetPortEntityHandle(nameof(casterEntityHandle), methodParams);
            AbilityData abilityDataPort = GetPortAbilityData(nameof(abilityData), methodParams);
            FixVec2 targetPos = GetPortFixVec2(nameof(targetPosition), methodParams);
            // Both read-only database views are fetched before the ability check, so they are
            // obtained even when the result ends up being zero.
            WorldBoardDB.IReadonly worldBoardDBRo = methodParams.worldStateRo.GetWorldBoardDBRo();
            TotemDB.IReadonly totemDBRo = methodParams.worldStateRo.GetTotemDBRo();

            if (abilityDataPort != null && methodParams.assetLibrary.TryGetData(abilityDataPort.Guid, out LansaLix.Ares.SharedSOs.AbilityData abilityData))
            {
                var targetPosition = TargetSelector.FindTargetPosition(caster, abilityData.GetTargetInfo(), targetPos, methodParams.worldStateRo, worldBoardDBRo, totemDBRo);
                return targetPosition;
            }
            
            return FixVec2.Zero;
        }

        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortEntityHandle casterEntityHandle = new PortEntityHandle();
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortAbilityData abilityData = new PortAbilityData();
        [Input(connectionType = ConnectionType.Override), SerializeField]
        private PortFixVec2 targetPosition = new PortFixVec2();
        [Output] [SerializeField] private PortFixVec2 output = new PortFixVec2();
    }
}
