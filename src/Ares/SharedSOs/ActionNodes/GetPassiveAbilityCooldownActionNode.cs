/*
 * Computes an ability's adjusted cooldown turn count for a unit from the ability's data and the
 * unit's combat state, and exposes it as an integer output. Unlike the in-use lookup in the active
 * cooldown node, it does not need the unit to have the ability in use. When the ability cannot be
 * resolved, the node logs the failure and returns -1.
 */
using System;
using LansaLix;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Value node with a unit input and an ability data input, and no control ports.
    /// </summary>
    public sealed class GetPassiveAbilityCooldownActionNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Returns for the active cooldown of the ability.";
        }

        [SerializeField]
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        PortEntityHandle unitEntityHandle = new PortEntityHandle();

        [SerializeField]
        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        PortAbilityData abilityData = new PortAbilityData();
        
        [SerializeField]
        [Node.Output(
            Node.ShowBackingValue.Never,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Multiple
        )]   
        PortInteger value = new PortInteger();

        /// <summary>
        /// Only the "value" port is answered; any other port name gives 0.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
            {
                return 0;
            }

            EntityHandle ownerUnitHandle = GetPortEntityHandle("unitEntityHandle", methodParams);

            string abilityGuid = GetPortString("abilityGuid", methodParams);
            AbilityData abilityData = GetPortAbilityData("abilityData", methodParams);
            var unitCombatDb = methodParams.worldStateRo.GetUnitCombatDBRo();

            // A null ability input is logged as a game data error and yields -1.
            if (abilityData == null)
            {
                Log.Error(LogGroups.GameData, "Failed to find AbilityData in PlayAbilityActionNode");
                return -1;
            }

            // The ability is looked up again in the asset library by its guid, and that copy is
            // what the helper receives; a guid unknown to the library yields -1.
            AbilityData sharedSOsAbilityData;
            if (!methodParams.assetLibrary.TryGetData(abilityData.Guid, out sharedSOsAbilityData))
            {
                Log.Error(LogGroups.GameData, $"Unable to retrieve SharedSOs version of AbilityData with guid: {abilityData.Guid}");
                return -1;
            }
            // The helper receives the unit handle and the read-only unit combat DB along with the
            // looked-up ability data.
            return AbilityDBHelper.GetAdjustedCooldownTurnCount(sharedSOsAbilityData, ownerUnitHandle, unitCombatDb);
        }
    }
}
