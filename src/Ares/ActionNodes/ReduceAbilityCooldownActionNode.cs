/*
 * Shortens the active cooldown of one ability belonging to a given owner. Resolve reads the owner,
 * the ability data and a turn count from its ports, and rejects a null ability or a negative
 * count. It then finds the owner's ability in use by the ability's Guid and applies the reduction
 * in two steps: first the player records, then AbilityDBHelper.ReduceCooldownForAbility. Preview
 * runs, a null world state and an owner without that ability all end with no change, and every
 * path returns GetExitNode().
 */
using LansaLix.SharedDataLoader;
using LansaLix.Ares.WorldHandle;
using UnityEngine;
using XNode;
using LansaLix.Loc;

namespace LansaLix.Ares.ActionNodes
{
    [Node.NodeTint("#00A0A0")]
    public sealed class ReduceAbilityCooldownActionNode : ActionNodeBase
    {
        [SerializeField, Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortControl enter = new PortControl();
        
        [SerializeField, Output(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortControl exit = new PortControl();

        [SerializeField, Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortEntityHandle ownerUnitHandle = new PortEntityHandle();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortAbilityData abilityData = new PortAbilityData();

        [SerializeField]
        [Input(connectionType = ConnectionType.Multiple, backingValue = ShowBackingValue.Unconnected, typeConstraint = TypeConstraint.Inherited)]
        private PortInteger reduceCooldownTurnCountByAmount = new PortInteger();
        
        public override string GetDescription()
        {
            return "Reduces the current active cooldown on the target ability for the given owner";
        }

        public override ActionNodeBase Resolve(ActionNodeMethodParameters methodParams, WorldStateChanges worldStateChanges)
        {
            if (methodParams.isPreview)
            {
                return GetExitNode();
            }

            if (methodParams.worldState == null)
            {
                Log.Warning(LogGroups.ActionStack, $"Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            EntityHandle ownerHandle = GetPortEntityHandle(nameof(ownerUnitHandle), methodParams);
            AbilityData targetAbilityData = GetPortAbilityData(nameof(abilityData), methodParams);
            // The count is taken as an int; 0 passes the checks below and is forwarded unchanged.
            int reduceCooldownTurnCountByAmount = GetPortInteger(nameof(this.reduceCooldownTurnCountByAmount), methodParams);

            if (targetAbilityData == null)
            {
                Log.Error(LogGroups.Gameplay, $"Invalid AbilityData while resolving action-ownerUnitHandle:{ownerHandle}-sourceActionDataId:{methodParams.actionData.DebugName}");
                return GetExitNode();
            }

            // Only negative counts are rejected here; how a count larger than the remaining
            // cooldown is handled is left to ReduceCooldownForAbility.
            if (reduceCooldownTurnCountByAmount < 0)
            {
                Log.Error(LogGroups.Gameplay, $"Invalid value for reduceCooldownTurnCountByAmount defined in action-ownerUnitHandle:{ownerHandle}-sourceActionDataId:{methodParams.actionData.DebugName}");
                return GetExitNode();
            }

            AbilityDB abilityDB = methodParams.worldState.GetAbilityDB();
            WorldState worldState = methodParams.worldState;
            // The match is by the ability data's Guid among the owner's abilities in use. An
            // invalid handle means no match was found, and it is logged at info level rather than
            // as an error.
            Handle<AbilityInUse> abilityInUseHandle = abilityDB.FindAbilityInUseByDataId(ownerHandle, targetAbilityData.Guid);
            if (abilityInUseHandle.IsInvalid)
            {
                Log.Info(LogGroups.Gameplay, $"Unit did not have ability in use when resolving ReduceAbilityCooldownActionNode-ownerUnitHandle:{ownerHandle}-sourceActionDataId:{methodParams.actionData.DebugName}-targetAbilityDataId-{targetAbilityData.Guid}");
                return GetExitNode();
            }
            
            // Player records are updated before ReduceCooldownForAbility changes the ability, so
            // any ability state they read is the state before the reduction; both calls get the
            // same handle and amount.
            PlayerRecordHelper.UpdateAbilityCooldownReductionPlayerRecords(ownerHandle, abilityInUseHandle, reduceCooldownTurnCountByAmount, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);
            AbilityDBHelper.ReduceCooldownForAbility(ownerHandle, abilityInUseHandle, reduceCooldownTurnCountByAmount, methodParams.worldEngine, worldState, methodParams.assetLibrary, worldStateChanges);

            Log.Info(LogGroups.Gameplay, $"Reduced ability cooldown when resolving ReduceAbilityCooldownActionNode-ownerUnitHandle:{ownerHandle}-sourceActionDataId:{methodParams.actionData.DebugName}-targetAbilityDataId-{targetAbilityData.Guid}-reduceCooldownTurnCountByAmount:{reduceCooldownTurnCountByAmount}");
            return GetExitNode();
        }
    }
}
