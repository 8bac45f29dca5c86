/*
 * Graph value node that reports the cooldown turn count of one ability a unit currently has in
 * use. GetInteger reads the unit handle and ability data from its input ports. It finds the in-use
 * ability by the data's Guid in the read-only ability database and returns that ability's cooldown
 * turn count.
 */
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using XNode;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares.ActionNodes
{
    public sealed class GetActiveAbilityCooldownActionNode : ActionNodeBase, IActionNodeInteger
    {
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField] private PortEntityHandle unitEntityHandle = new PortEntityHandle();
        
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField] private PortAbilityData abilityData = new PortAbilityData();

        /// <summary>
        /// Multiple lets several nodes read this value. It is recomputed on each GetInteger call.
        /// </summary>
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple)]
        [SerializeField] private PortInteger value = new PortInteger();

        public override string GetDescription()
        {
            return "Returns for the active cooldown of the ability.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            // Only the value port is served; any other port name yields 0.
            if(portName != "value")
            {
                return 0;
            }

            EntityHandle unitEntityHandle = this.GetPortEntityHandle("unitEntityHandle", methodParams);
            AbilityData data = GetPortAbilityData("abilityData", methodParams);
            UnitCombatDB.IReadonly unitCombat = methodParams.worldStateRo.GetUnitCombatDBRo();

            // -1 signals a failed lookup, both here for missing ability data and below for a unit
            // without the ability in use.
            if (data == null)
            {
                Log.Error(LogGroups.GameData, "Failed to find AbilityData in PlayAbilityActionNode");
                return -1;
            }

            var abilityToCheckAgainst = methodParams.worldStateRo.GetAbilityDBRo().FindAbilityInUseByDataId(unitEntityHandle, data.Guid, true);
            if (abilityToCheckAgainst.IsInvalid)
            {
                Log.Info(LogGroups.Gameplay, $"Unit did not have ability in use when resolving ReduceAbilityCooldownActionNode-ownerUnitHandle:{unitEntityHandle}-sourceActionDataId:{methodParams.actionData.DebugName}-targetAbilityDataId-{data.Guid}");
                return -1;
            }

            return methodParams.worldStateRo.GetAbilityDBRo().GetAbilityCooldownTurnCount(unitEntityHandle, abilityToCheckAgainst);
        }
    }
}
