/*
 * Graph value node that computes an ability's cooldown turn count for a unit from the ability's
 * data and the unit's combat state, rather than from an ability instance in use. GetInteger reads
 * the unit handle and ability data from its ports and looks up the SharedSOs AbilityData by the
 * same Guid in the asset library. It passes that data, the unit and the read-only unit combat
 * database to AbilityDBHelper.GetAdjustedCooldownTurnCount.
 */
using LansaLix.Ares.SharedSOs;
using XNode;
using UnityEngine;
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.Ares.ActionNodes
{
    public sealed class GetPassiveAbilityCooldownActionNode : ActionNodeBase, IActionNodeInteger
    {
        [SerializeField]
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        private PortEntityHandle unitEntityHandle = new PortEntityHandle();

        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        [SerializeField] private PortAbilityData abilityData = new PortAbilityData();

        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple)]
        [SerializeField] private PortInteger value = new PortInteger();

        public override string GetDescription()
        {
            return "Returns for the active cooldown of the ability.";
        }

        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if(portName != "value")
            {
                return 0;
            }

            EntityHandle unitEntityHandle = this.GetPortEntityHandle("unitEntityHandle", methodParams);
            string abilityGuid = this.GetPortString("abilityGuid", methodParams);
            AbilityData data = GetPortAbilityData("abilityData", methodParams);
            UnitCombatDB.IReadonly unitCombat = methodParams.worldStateRo.GetUnitCombatDBRo();

            // Both lookup failures log an error and return -1, while a port name other than value
            // returns 0.
            if (data == null)
            {
                Log.Error(LogGroups.GameData, "Failed to find AbilityData in PlayAbilityActionNode");
                return -1;
            }

            if (!methodParams.assetLibrary.TryGetData(data.Guid, out LansaLix.Ares.SharedSOs.AbilityData abilityData, shouldAssert: true))
            {
                Log.Error(LogGroups.GameData, "Unable to retrieve SharedSOs version of AbilityData with guid: " + data.Guid);
                return -1;
            }

            // The unit handle and its combat database are both passed in, so the count is computed
            // for this particular unit.
            return AbilityDBHelper.GetAdjustedCooldownTurnCount(abilityData, unitEntityHandle, unitCombat);
        }
    }
}
