/*
 * Reads the cooldown turn count the ability DB holds for one ability a unit has in use, and
 * exposes it as an integer output for other nodes. The ability is matched by the guid of its data.
 * A return of -1 means that either the ability data or the in-use ability could not be found.
 */
using System;
using LansaLix;
using LansaLix.Ares.WorldHandle;
using XNode;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    /// <summary>
    /// Value node with no control ports; other nodes pull its result through GetInteger.
    /// </summary>
    public sealed class GetActiveAbilityCooldownActionNode : ActionNodeBase, IActionNodeInteger
    {
        public override string GetDescription()
        {
            return "Returns for the active cooldown of the ability.";
        }

        [Node.Input(
            Node.ShowBackingValue.Unconnected,
            Node.ConnectionType.Multiple,
            Node.TypeConstraint.Strict,
            false,
            connectionType = Node.ConnectionType.Override
        )]
        [SerializeField] 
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
        /// Answers only for the "value" port; any other port name gives 0.
        /// </summary>
        public int GetInteger(string portName, ActionNodeMethodParameters methodParams)
        {
            if (portName != "value")
            {
                return 0;
            }

            EntityHandle ownerUnitHandle = GetPortEntityHandle("unitEntityHandle", methodParams);

            AbilityData abilityData = GetPortAbilityData("abilityData", methodParams);
            var unitCombatDb = methodParams.worldStateRo.GetUnitCombatDBRo();

            // A missing AbilityData is logged as an error and yields -1, which callers can tell
            // apart from a zero cooldown.
            if (abilityData == null)
            {
                Log.Error(LogGroups.GameData, "Failed to find AbilityData in PlayAbilityActionNode");
                return -1;
            }

            // Finds the unit's in-use ability by the data's guid; if the unit lacks that ability,
            // the node logs at info level and returns -1.
            Handle<AbilityInUse> abilityInUseHandle =
                methodParams.worldStateRo.GetAbilityDBRo().FindAbilityInUseByDataId(ownerUnitHandle, abilityData.Guid);
            if (abilityInUseHandle.IsInvalid)
            {
                Log.Info(LogGroups.Gameplay,
                    $"Unit did not have ability in use when resolving ReduceAbilityCooldownActionNode-ownerUnitHandle:{ownerUnitHandle}-sourceActionDataId:{methodParams.actionData.DebugName}-targetAbilityDataId-{abilityData.Guid}");
                return -1;
            }

            // The count comes from the read-only ability DB, so this node never changes world
            // state.
            return methodParams.worldStateRo.GetAbilityDBRo()
                .GetAbilityCooldownTurnCount(ownerUnitHandle, abilityInUseHandle);
        }
    }
}
