/*
 * Graph node that shortens the active cooldown of one ability instance owned by a unit, by a
 * whole-turn amount read from a port. It resolves the ability data from a port to the owner's
 * ability-in-use handle, updates player records for the reduction, then applies the reduction
 * through AbilityDBHelper. Invalid inputs and an owner without that ability in use are logged and
 * end the node with no change queued. All paths, including failures, return the exit node, so the
 * graph always continues.
 */
namespace LansaLix.Ares.SharedSOs.ActionNodes
{
    using LansaLix.Ares.WorldHandle;
    using UnityEngine;
    using XNode;

    [Node.NodeTint("#00A0A0")]
    public sealed class ReduceAbilityCooldownActionNode : ActionNodeBase
    {
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortControl enter = new PortControl();

        [SerializeField]
        [Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortControl exit = new PortControl();

        /// <summary>
        /// Unit whose ability instance is looked up and whose cooldown is reduced.
        /// </summary>
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortEntityHandle ownerUnitHandle = new PortEntityHandle();

        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortAbilityData abilityData = new PortAbilityData();

        /// <summary>
        /// Number of turns to take off; Resolve rejects negative values, while zero is passed on to
        /// both helpers.
        /// </summary>
        [SerializeField]
        [Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
        PortInteger reduceCooldownTurnCountByAmount = new PortInteger();

        //---------------------------------------------------------------------
        // BaseActionNode Overrides
        //---------------------------------------------------------------------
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
                Log.Warning(LogGroups.ActionStack, "Resolve called with a null world state, in non-preview mode");
                return GetExitNode();
            }

            // Ports are read by literal names that must match the field names above.
            var ownerUnitHandle = GetPortEntityHandle("ownerUnitHandle", methodParams);
            var abilityData = GetPortAbilityData("abilityData", methodParams);
            var reduceCooldownTurnCountByAmount = GetPortInteger("reduceCooldownTurnCountByAmount", methodParams);

            // A null ability data ends the node with an error before any lookup in the ability DB.
            if (abilityData == null)
            {
                Log.Error(LogGroups.Gameplay, $"Invalid AbilityData while resolving action-ownerUnitHandle:{ownerUnitHandle}-sourceActionDataId:{methodParams.actionData.DebugName}");
                return GetExitNode();
            }

            // Example: -1 is rejected here; 0 or 3 go on to the lookup.
            if (reduceCooldownTurnCountByAmount < 0)
            {
                Log.Error(LogGroups.Gameplay, $"Invalid value for reduceCooldownTurnCountByAmount defined in action-ownerUnitHandle:{ownerUnitHandle}-sourceActionDataId:{methodParams.actionData.DebugName}");
                return GetExitNode();
            }

            var abilityDB = methodParams.worldState.GetAbilityDB();
            var worldState = methodParams.worldState;
            // The search is by ability data guid for this owner; an invalid handle means the owner
            // has no instance of that ability in use.
            var targetAbilityInUseHandle = abilityDB.FindAbilityInUseByDataId(ownerUnitHandle, abilityData.Guid);
            if (targetAbilityInUseHandle.IsInvalid)
            {
                // Only an info log: a missing ability is not reported as an error, and nothing is
                // changed.
                Log.Info(LogGroups.Gameplay, $"Unit did not have ability in use when resolving ReduceAbilityCooldownActionNode-ownerUnitHandle:{ownerUnitHandle}-sourceActionDataId:{methodParams.actionData.DebugName}-targetAbilityDataId-{abilityData.Guid}");
                return GetExitNode();
            }

            // We do not call "UpdateRewardVariablesCooldownReduced" because those are designed to track changes in cooldown at the end of the turn;
            // and we're updating the cooldown resolve time instead of end-turn reward tracking, see PlayerRecordHelper.UpdateAbilityCooldownReductionRewardTracking
            PlayerRecordHelper.UpdateAbilityCooldownReductionPlayerRecords(ownerUnitHandle, targetAbilityInUseHandle, reduceCooldownTurnCountByAmount, methodParams.worldEngine, methodParams.worldState, methodParams.assetLibrary, worldStateChanges);

            // Called after the player-record update, so that update runs before this reduction is
            // applied; both receive the same owner, handle and amount.
            AbilityDBHelper.ReduceCooldownForAbility(ownerUnitHandle, targetAbilityInUseHandle, reduceCooldownTurnCountByAmount, methodParams.worldEngine, worldState, methodParams.assetLibrary, worldStateChanges);

            // Logged only after both helper calls have returned.
            Log.Info(LogGroups.Gameplay, $"Reduced ability cooldown when resolving ReduceAbilityCooldownActionNode-ownerUnitHandle:{ownerUnitHandle}-sourceActionDataId:{methodParams.actionData.DebugName}-targetAbilityDataId-{abilityData.Guid}-reduceCooldownTurnCountByAmount:{reduceCooldownTurnCountByAmount}");
            return GetExitNode();
        }
    }
}
