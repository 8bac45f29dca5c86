/*
 * Manages the abilities a unit has in use. It creates and removes them together with the status
 * effect stacks they grant, plays them and runs the status-effect procs around each play, and
 * picks the target info to use. It also tracks cooldowns, crits, upgrades and ascension counts.
 * Every helper reads and writes the ability, status effect, unit combat and combat zone databases
 * taken from WorldState, and reports visible results by appending entries to WorldStateChanges. A
 * unit's play goes through PlayAbilityWithoutCost, which wraps the work in SetAbilityBeingExecuted
 * and ClearAbilityBeingExecuted unless the play came from an action node; HandleAbilityWasPlayed
 * then runs the end-of-play procs and resolves the action stack. Removal and swapping depend on
 * the per-ability stack counts recorded at creation or upgrade time.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class AbilityDBHelper
    {
        // NOTE: CreateAbilityInUse returns the abilityInUse Handle even if it's already in the DB.
        public static WorldHandle.Handle<WorldHandle.AbilityInUse> CreateAbilityInUse(EntityHandle ownerEntHandle, AbilityData abilityData, int reservedSlotIndex, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // The steps run in this order: check whether any ascension can be drafted, add the
            // ability, update player records, apply and record the starting status effects, then
            // check ascension eligibility again. Interactables are triggered only when eligibility
            // changes from false to true.
            var abilityDb = worldState.GetAbilityDB();
            var abilityAscensionDraftDbRo = worldState.GetAbilityAscensionDraftDBRo();
            var interactableDbRo = worldState.GetInteractableDBRo();
            
            // Passing the Invalid handle measures eligibility before the new ability exists. This
            // check must run before AddAbilityInUse, or the "before" snapshot would already
            // include the new ability.
            bool canPotentiallyDraftAscensionBeforeAdd = AbilityAscensionHelper.CanDraftAnyAscension(ownerEntHandle, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, abilityAscensionDraftDbRo, abilityDb, assetLibrary);
            var abilityInUseHandle = abilityDb.AddAbilityInUse(ownerEntHandle, abilityData, reservedSlotIndex);

            // When the add yields an invalid handle, no records, status effects or triggers are
            // produced, and that invalid handle is what the caller receives.
            if (abilityInUseHandle.IsValid)
            {
                var playerRecordUpdateParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);
                PlayerRecordHelper.UpdatePlayerRecordsForAbilityDrafted(ownerEntHandle, abilityData, playerRecordUpdateParams, worldStateChanges);
                
                // Each configured entry is applied with the owner as both the source and the
                // target of the status effect, starting at the entry's StackCount.
                foreach (var statusEffectEntryData in abilityData.GetStatusEffectEntries().StatusEffectEntries)
                {
                    var statusEffectDataId = statusEffectEntryData.StatusEffectDataId;
                    var startingStackCount = statusEffectEntryData.StackCount;
                    StatusEffectHelper.AddStatusEffect(ownerEntHandle, ownerEntHandle, startingStackCount, statusEffectDataId, null, out var statusEffectHandle, out _, out var addedStackCount, worldEngine, worldState, assetLibrary, worldStateChanges);
                    // The count stored is addedStackCount as reported by AddStatusEffect, not the
                    // requested StackCount. TryRemoveAbilityInUse later removes exactly this
                    // recorded count.
                    abilityDb.TryAddStatusEffectStacksForAbilityInUse(ownerEntHandle, abilityInUseHandle, statusEffectHandle, addedStackCount);
                }
            
                // The second check passes the real handle, so the newly added ability and its
                // starting status effects are taken into account.
                bool canDraftAscensionAfterAdd = AbilityAscensionHelper.CanDraftAnyAscension(ownerEntHandle, abilityInUseHandle, abilityAscensionDraftDbRo, abilityDb, assetLibrary);

                // Example: false before and true after fires the AscensionsAvailable trigger. True
                // and true, or false and false, fires nothing. So adding a second qualifying
                // ability does not fire the trigger again.
                if (!canPotentiallyDraftAscensionBeforeAdd && canDraftAscensionAfterAdd)
                {
                    // If we unlocked the ability to draft ascensions, see if that should trigger any dialogues
                    foreach (var interactable in interactableDbRo.GetInteractables())
                    {
                        // Every interactable is offered the trigger. Whether a given one changes
                        // state is decided inside TryTriggerStateTransitionForInteractable.
                        InteractableHelper.TryTriggerStateTransitionForInteractable(InteractionStateTransitionTrigger.AscensionsAvailable, InteractionStateMachine.SynchronizationMode.InstancedForLocalClient, ownerEntHandle, interactable, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
            
            return abilityInUseHandle;
        }

        public static int GetAbilityManaCost(EntityHandle playerHandle, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle, AbilityDB.IReadonly abilityDbRo, UnitCombatDB.IReadonly unitCombatDbRo, AssetLibrary assetLibrary)
        {
            // Stays 0 when the handle is invalid or the ability data cannot be resolved, so
            // callers cannot tell "free" apart from "unknown".
            int ret = 0;
            if (abilityInUseHandle.IsValid && TryGetAbilityInUse(playerHandle, abilityInUseHandle, abilityDbRo, assetLibrary, out var abilityInUse))
            {
                // Costs come back already adjusted for the owner's combat state and abilities, so
                // this sum is the cost that is actually paid.
                var resourceCosts = UnitResourceDBHelper.GetAbilityAdjustedResourceCosts(abilityInUse, playerHandle, unitCombatDbRo, abilityDbRo);
                foreach (var resourceCost in resourceCosts)
                {
                    // Only ManaPoints entries count. Example: adjusted costs of Mana 3, Health 5
                    // and Mana 2 give 5.
                    if (resourceCost.ResourceType == ResourceType.ManaPoints)
                    {
                        ret += resourceCost.Amount;
                    }
                }
            }
            return ret;
        }

        public static bool TryGetAbilityInUse(EntityHandle ownerUnitHandle, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle, AbilityDB.IReadonly abilityDbRo, AssetLibrary assetLibrary, out AbilityData value)
        {
            // Pre-set so that value is null when the invalid-handle check short-circuits before
            // TryGetData can assign it.
            value = null;
            // The lookup has two steps: the handle is mapped to a data id in the ability database,
            // then the id is mapped to AbilityData in the asset library. The result is true only
            // when both steps succeed.
            return abilityInUseHandle.IsValid && abilityDbRo.TryGetAbilityInUseDataId(ownerUnitHandle, abilityInUseHandle, out string dataId, false) && assetLibrary.TryGetData(dataId, out value, false);
        }

        public static bool TryRemoveAbilityInUse(EntityHandle ownerEntHandle, string abilityDataId, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool expectToFind = true)
        {
            // expectToFind only affects this data-id lookup. A miss gives an invalid handle, which
            // makes the shared overload return false.
            var abilityInUseHandle = worldState.GetAbilityDB().FindAbilityInUseByDataId(ownerEntHandle, abilityDataId, expectToFind);
            return TryRemoveAbilityInUse(ownerEntHandle, abilityInUseHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public static bool TryRemoveAbilityInUse(EntityHandle ownerEntHandle, int slotIndex, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // An empty slot gives an invalid handle, the same test FindFreeLocationIndex uses, and
            // the shared overload then returns false.
            var abilityInUseHandle = worldState.GetAbilityDB().GetAbilityInUseAtLocationIndex(ownerEntHandle, slotIndex);
            return TryRemoveAbilityInUse(ownerEntHandle, abilityInUseHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public static bool TryRemoveAbilityInUse(EntityHandle ownerEntHandle, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            bool ret = false;
            // The status effect list is read through the handle, so it has to be read before the
            // handle is removed at the end of this method.
            var abilityDb = worldState.GetAbilityDB();
            var statusEffectDbRo = worldState.GetStatusEffectDBRo();
            // A handle that is invalid, or that belongs to a different owner, returns false
            // without touching any status effects.
            if (abilityInUseHandle.IsValid && abilityDb.HasAbilityInUse(ownerEntHandle, abilityInUseHandle, true))
            {
                // go thru all status Effects of this ability in use and remove the status effect
                if (abilityDb.TryGetStatusEffectsForAbilityInUse(ownerEntHandle, abilityInUseHandle, out var statusEffectStates, false))
                {
                    foreach (var statusEffectState in statusEffectStates)
                    {
                        // An instance that has already disappeared from the status effect database
                        // is skipped. Its data id is needed because RemoveStatusEffect takes one.
                        if (statusEffectDbRo.TryFindStatusEffectDataId(ownerEntHandle, statusEffectState.StatusEffectInstanceHandle, out var statusEffectDataId, false))
                        {
                            // Only the StackCount recorded for this ability is requested, so
                            // stacks of the same effect granted from other sources are not part of
                            // the removal.
                            StatusEffectHelper.RemoveStatusEffect(ownerEntHandle, statusEffectState.StackCount, statusEffectDataId, statusEffectState.StatusEffectInstanceHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                }

                // The result is true only when the handle was present and the database removal
                // succeeds. Status effect removal above does not affect the return value.
                ret = abilityDb.TryRemoveAbilityInUse(ownerEntHandle, abilityInUseHandle);
            }

            return ret;
        }

        public static bool TryGetAbilityInUseHandleFromAbilityOrAscensions(EntityHandle ownerUnitHandle, AbilityData baseAbilityData, AbilityDB.IReadonly abilityDbRo, out WorldHandle.Handle<WorldHandle.AbilityInUse> value, bool expectToFind = true)
        {
            bool foundAbility = false;
            // Starts as Invalid so that a null base ability still reports an invalid handle.
            value = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;

            // The queue comes from a pool and goes back to it when the using block ends, including
            // on the early break.
            using (GenericPools.GetQueue<AbilityData>(out var queue))
            {
                // The search is breadth-first through the Ascensions tree. Example: base A has
                // ascensions B and C, and B has D; the visit order is A, B, C, D. If the owner
                // holds C, the search stops there after A and B miss.
                queue.Enqueue(baseAbilityData);

                while (queue.TryDequeue(out var abilityData))
                {
                    // Null ascension entries are skipped and do not end the search.
                    if (abilityData == null)
                    {
                        continue;
                    }

                    // expectToFind is passed to every lookup, including the ones that miss while
                    // the search moves toward a deeper ascension.
                    value = abilityDbRo.FindAbilityInUseByDataId(ownerUnitHandle, abilityData.Guid, expectToFind);
                    if (value.IsValid)
                    {
                        foundAbility = true;
                        // Stops at the first hit, so when several tree members are in use, the one
                        // closest to the base (breadth-first) wins.
                        break;
                    }

                    foreach (var ascension in abilityData.Ascensions)
                    {
                        queue.Enqueue(ascension);
                    }
                }

                return foundAbility;
            }
        }

        // This represent the player playing the ability. Ex: From a UI element.
        // In other situations the ability could be played from a status effect, that is handled elsewhere.
        public static void PlayAbilityWithoutCost(EntityHandle entityHandle, AbilityData abilityData, WorldHandle.Handle<WorldHandle.AbilityInUse> parentAbilityInUseHandle, StatusEffectData parentStatusEffectData, ILootable parentLootableData, FixVec2 targetPosition, EntityHandle? targetUnitEntityHandle, bool playAnimationIfNoTargetsHit, bool wasPlayedFromActionNode, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, entityHandle.IsValid, "Expected entityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, targetUnitEntityHandle == null || targetUnitEntityHandle.Value.IsValid, "Expected targetUnitEntityHandleNullable to either not be set, or to be valid");
            Log.Info(LogGroups.Gameplay, $"PlayAbilityWithoutCost: entityHandle:{entityHandle}-abilityData:{abilityData.DebugName}-parentStatusEffectData:{parentStatusEffectData?.DebugName ?? "(none)"}-lootableData:{parentLootableData?.DebugName ?? "(none)"}-targetPosition:{targetPosition}-targetUnitEntityHandle:{targetUnitEntityHandle}-playAnimationIfNoTargetsHit:{playAnimationIfNoTargetsHit}");
            
            var entityDb = worldState.GetEntityDBRo();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo(); 
            var worldBoardDbRo = worldState.GetWorldBoardDBRo();
            var statusEffectDbRo = worldState.GetStatusEffectDBRo();

            // A missing entity ends the call with only a warning. No being-executed state, procs
            // or changes are written.
            if (!entityDb.GetHasEntity(entityHandle))
            {
                Log.Warning(LogGroups.Gameplay, $"Attempt to resolve WorldCommandPlayAbilityWithoutCost for an entity that no longer exists {entityHandle}");
                return;
            }
            
            // When MovesToTarget is set, this is replaced by the result of
            // GetTranslateUnitModifiedPosition. The final value of this variable is what
            // ForceSetTranslation restores after resolution.
            FixVec2 ownerPositionBeforeMove = worldBoardDbRo.GetEntityPosition(entityHandle);
            if (abilityData.MovesToTarget)
            {
                ownerPositionBeforeMove = AIMoveHelper.GetTranslateUnitModifiedPosition(entityHandle, targetPosition, false, worldEngine, worldState, assetLibrary, worldStateChanges, abilityData.MovesToTargetIgnoreCollision);
            }

            // Action-node plays skip the being-executed record and the OnPlayAbilityStart procs.
            // The same flag controls ClearAbilityBeingExecuted at the end, so the set and clear
            // calls always come in pairs.
            if (!wasPlayedFromActionNode)
            {
                // Stores the target and move positions before any target-limit adjustment, so the
                // record holds the position as it was requested.
                SetAbilityBeingExecuted(entityHandle, abilityData.Guid, targetPosition, ownerPositionBeforeMove, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // In this range mode, the target position is replaced by one that TargetSelector works
            // out from the target info, the board and totems. Every later step uses the replaced
            // position.
            if (abilityData.GetTargetInfo().GetRangeMode() == RangeMode.RuhnstoneStraightLineTargetLimit)
            {
                var totemDBRo = worldState.GetTotemDBRo();
                targetPosition = TargetSelector.FindTargetLimitTargetPosition(entityHandle, abilityData.GetTargetInfo(), targetPosition, worldState, worldBoardDbRo,  totemDBRo, out _);
            }
            
            // An owner missing from the combat database gets Team.None and a warning, but the play
            // still continues.
            var team = unitCombatDbRo.GetHasEntity(entityHandle) ? unitCombatDbRo.GetTeam(entityHandle) : Team.None;
            if (team == Team.None)
            {
                Log.Warning(LogGroups.Gameplay, $"Unit was not in combat DB when trying to resolve play ability command: {entityHandle}");
            }
            
            // Totem auras in the owner's combat zone are applied before the start procs and target
            // resolution run.
            TotemHelper.ApplyTotemAurasInCombatZone(unitCombatDbRo.GetCombatZoneEntityHandle(entityHandle), worldEngine, worldState, assetLibrary, worldStateChanges);

            // Read after any MovesToTarget translation above, so it can differ from the position
            // read before the move.
            FixVec2 ownerPositionBeforeAbility = worldBoardDbRo.GetEntityPosition(entityHandle);
            
            // Proc ability begin status effects
            if (!wasPlayedFromActionNode)
            {
                // OnPlayAbilityStart procs run with the owner as both source and target and a
                // count of 0, using the ability's action tags.
                CombatEngineHelper.ProcAllStatusEffects(entityHandle, entityHandle, ProcType.OnPlayAbilityStart, 0, abilityData.GetActionTags(),
                    ownerPositionBeforeAbility, ownerPositionBeforeAbility, abilityData, 
                    null, null, null, false, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // Move
            bool immobile = unitCombatDbRo.GetIsImmobile(entityHandle);
            // The change record is built before the move so that SetMoveToWorldPosition can add
            // the move destination. It is then handed to action-stack resolution.
            var worldStateChange = new WorldStateChangeUnitPlayAbility(entityHandle, abilityData, immobile, wasPlayedFromActionNode, ownerPositionBeforeAbility, targetPosition, targetPosition, team);
            
            // The target info given to action-stack resolution may be the mutation replacement
            // when the owner has the status effect that applies the mutation.
            var targetInfoReadonly = GetTargetInfoDefaultOrMutation(abilityData, entityHandle, statusEffectDbRo, out bool isMutated);

            if (abilityData.MovesToTarget)
            {
                ownerPositionBeforeMove = AIMoveHelper.GetTranslateUnitModifiedPosition(entityHandle, targetPosition, false, worldEngine, worldState, assetLibrary, worldStateChanges, abilityData.MovesToTargetIgnoreCollision);
                // Records on the pending change where the owner was moved to for this play.
                worldStateChange.SetMoveToWorldPosition(ownerPositionBeforeMove);
            }

            // The pooled list is filled by TargetSelector.Select and goes back to the pool when
            // the block ends.
            using (GenericPools.GetList(out List<EntityHandle> targetsHit))
            {
                // Select targets
                TargetSelector.Select(entityHandle, team, abilityData.GetTargetInfo(), false, targetPosition, worldState, targetsHit);
                
                // Play the ability animation.
                if (targetUnitEntityHandle != null)
                {
                    CombatEngineHelper.AddAbilityToActionStackAndResolveTargetLimit(entityHandle, ownerPositionBeforeAbility, ownerPositionBeforeAbility, targetUnitEntityHandle.Value, targetPosition, targetInfoReadonly, playAnimationIfNoTargetsHit, wasPlayedFromActionNode, abilityData, parentAbilityInUseHandle, parentStatusEffectData, parentLootableData, worldStateChange, worldEngine, worldState, assetLibrary, worldStateChanges);

                }
                else
                {
                    CombatEngineHelper.AddAbilityToActionStackAndResolve(entityHandle, ownerPositionBeforeAbility, ownerPositionBeforeAbility, targetPosition, targetInfoReadonly, playAnimationIfNoTargetsHit, wasPlayedFromActionNode, abilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, parentAbilityInUseHandle, parentStatusEffectData, parentLootableData, worldStateChange, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // The forced translation happens after the action stack has resolved, so effects
                // resolved during the play see the owner at the moved position.
                if (abilityData.MovesToTarget)
                {
                    // Move Unit back to previous position
                    AIMoveHelper.ForceSetTranslation(entityHandle, ownerPositionBeforeMove, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                if (!wasPlayedFromActionNode)
                {
                    // Flushes pending statuses and proc counts, clears the record, and fires
                    // OnActionEnd procs for friendly units.
                    ClearAbilityBeingExecuted(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        public static void SetAbilityBeingExecuted(EntityHandle entityHandle, string abilityDataId, FixVec2 targetPosition, FixVec2 movesToPosition, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var abilityDb = worldState.GetAbilityDB();
            var statusEffectDb = worldState.GetStatusEffectDB();
            
            // NOTE: For now, assume that we cannot remove any status effects while an ability is in the process of being executed.
            // Because of this, we can go ahead and apply all the pending changes.
            StatusEffectHelper.ApplyAllPendingStatuses(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            // Stores the data id, the target and the moves-to position under the owner entity, for
            // use while the ability is executing.
            abilityDb.SetAbilityBeingExecuted(entityHandle, abilityDataId, targetPosition, movesToPosition);
            statusEffectDb.ApplyPendingProcEffectCount(entityHandle);
        }

        public static void ClearAbilityBeingExecuted(EntityHandle entityHandle, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var statusEffectDb = worldState.GetStatusEffectDB();
            var abilityDb = worldState.GetAbilityDB();
            
            // Mirrors the set step: pending statuses and proc counts are flushed again, so
            // anything queued during execution is applied before the record is cleared.
            StatusEffectHelper.ApplyAllPendingStatuses(entityHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            statusEffectDb.ApplyPendingProcEffectCount(entityHandle);

            abilityDb.ClearAbilityBeingExecuted(entityHandle); 
            
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            // The zone used for the turn check below is the one of the entity that just finished,
            // not the zone of each friendly unit.
            var combatZoneEntityHandle = unitCombatDbRo.GetCombatZoneEntityHandle(entityHandle);

            var combatZonesRo = worldState.GetCombatZoneDBRo();
            // Every friendly unit the combat database lists gets OnActionEnd. Example: if the
            // finishing entity's zone is in an enemy-turn phase, no unit procs; if the zone handle
            // is invalid or gone, every friendly unit procs.
            foreach (var friendlyUnit in worldState.GetUnitCombatDBRo().GetUnitsOnTeam(Team.Friendly))
            {
                // When the zone is invalid or no longer in the database, the turn-phase test is
                // skipped and the proc fires unconditionally.
                bool validCombatZone = combatZoneEntityHandle.IsValid && combatZonesRo.GetHasEntity(combatZoneEntityHandle);
                if (unitCombatDbRo.GetTeam(friendlyUnit) == Team.Friendly 
                    && (!validCombatZone || combatZonesRo.GetTurnPhase(combatZoneEntityHandle).IsPlayerTurn()))
                {
                    CombatEngineHelper.ProcAllStatusEffects(friendlyUnit, friendlyUnit, ProcType.OnActionEnd, 0, (IReadOnlyList<ActionTagData>)null, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        public static void HandleAbilityWasPlayed(EntityHandle abilityOwnerHandle, List<EntityHandle> targetHandles, AbilityData abilityData, FixVec2 ownerPositionBefore, FixVec2 ownerPositionAfter, bool wasPlayedFromActionNode,  Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var combatZonesRo = worldState.GetCombatZoneDBRo();

            // An invalid or non-unit owner returns before anything else. In that case no finish
            // change is added and the action stack is not resolved.
            if (abilityOwnerHandle.IsInvalid)
            {
                Log.Warning(LogGroups.Gameflow, "Entity Handle invalid. Cannot handle ability was played for ability [DDI]" + abilityData.DebugName + "[/DDI].");
                return;
            }

            // Can only handle procs for ability owners that are units
            if (!unitCombatDbRo.GetHasEntity(abilityOwnerHandle))
            {
                Log.Info(LogGroups.Gameflow, "Ability played owner is not a unit. Cannot handle ability was played. Skipping OnAbilityPlay procs: [DDI]" + abilityData.DebugName + "[/DDI]");
                return;
            }
            
            var combatZoneHandle = unitCombatDbRo.GetCombatZoneEntityHandle(abilityOwnerHandle);
            var team = unitCombatDbRo.GetTeam(abilityOwnerHandle);
            var enemyTeam = TeamHelper.GetOppositeTeam(team);

            // Action-node plays skip every proc in this block, but still produce the finish change
            // and the action-stack resolution below.
            if (!wasPlayedFromActionNode) // no procs to trigger from status effect executed abilities
            {
                if (targetHandles != null)
                {
                    // The counters are running counts passed to each per-target proc. Example:
                    // targets E1, F1, E2 give E1 count 1, F1 count 1 (as OnHeal) and E2 count 2.
                    // Then OnAbilityHitAnyAlly fires with 1 and OnAbilityHitAnyEnemy with 2.
                    int friendlyTargetCountHit = 0;
                    int enemyTargetCountHit = 0;
                    foreach (var targetHandle in targetHandles)
                    {
                        // Targets on neither the owner's team nor the opposite team, such as
                        // Team.None, are neither counted nor procced.
                        var potentialTargetTeam = unitCombatDbRo.GetTeam(targetHandle);
                        if (potentialTargetTeam == enemyTeam)
                        {
                            // Dead or near-death enemies still raise the count, even though they
                            // get no per-target proc. So the aggregate proc can report more
                            // enemies than were procced individually.
                            enemyTargetCountHit++;
                            if (!unitCombatDbRo.GetIsDead(targetHandle) && !unitCombatDbRo.GetIsNearDeath(targetHandle))
                            {
                                CombatEngineHelper.ProcAllStatusEffects(abilityOwnerHandle, targetHandle, ProcType.OnAbilityPlayPerTargetEnemy, enemyTargetCountHit, abilityData.GetActionTags(), FixVec2.Zero, FixVec2.Zero, abilityData, null, null, null, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                        else if (potentialTargetTeam == team)
                        {
                            friendlyTargetCountHit++;
                            // The ally count follows the same rule as the enemy count: it counts
                            // every friendly target hit, and only living targets that are not near
                            // death proc OnHeal.
                            if (!unitCombatDbRo.GetIsDead(targetHandle) && !unitCombatDbRo.GetIsNearDeath(targetHandle))
                            {
                                CombatEngineHelper.ProcAllStatusEffects(abilityOwnerHandle, targetHandle, ProcType.OnHeal, friendlyTargetCountHit, abilityData.GetActionTags(), FixVec2.Zero, FixVec2.Zero, abilityData, null, null, null, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }
                    // The aggregate procs run once, on the owner, after the loop, and only when at
                    // least one target of that side was hit.
                    if (friendlyTargetCountHit > 0)
                    {
                        CombatEngineHelper.ProcAllStatusEffects(abilityOwnerHandle, abilityOwnerHandle, ProcType.OnAbilityHitAnyAlly, friendlyTargetCountHit, abilityData.GetActionTags(), FixVec2.Zero, FixVec2.Zero, abilityData, null, null, null, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                    if (enemyTargetCountHit > 0)
                    {
                        CombatEngineHelper.ProcAllStatusEffects(abilityOwnerHandle, abilityOwnerHandle, ProcType.OnAbilityHitAnyEnemy, enemyTargetCountHit, abilityData.GetActionTags(), FixVec2.Zero, FixVec2.Zero, abilityData, null, null, null, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
                
                // Only friendly owners run this step. Each unit the combat database lists for the
                // owner's combat zone is the proc source, and the owner is the target.
                if (unitCombatDbRo.GetTeam(abilityOwnerHandle) == Team.Friendly)
                {
                    // Note: this must be done before the ...AbilityPlayed procs below so abilities can react to actions being done this frame
                    var friendlyUnits = worldState.GetUnitCombatDBRo().GetUnitsInCombatZone(combatZoneHandle);
                    foreach (var friendlyUnit in friendlyUnits)
                    {
                        CombatEngineHelper.ProcAllStatusEffects(friendlyUnit, abilityOwnerHandle, ProcType.OnFriendlyPlayAbilityEndPerUnit, 0, abilityData.GetActionTags(), ownerPositionBefore, ownerPositionAfter, abilityData, null, null, null, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
                
                // OnPlayAbilityEnd runs before OnPlayAbilityEndCleanup. The cleanup call passes
                // false for the flag that the other end procs pass as true.
                CombatEngineHelper.ProcAllStatusEffects(abilityOwnerHandle, abilityOwnerHandle, ProcType.OnPlayAbilityEnd, 0, abilityData.GetActionTags(), ownerPositionBefore, ownerPositionAfter, abilityData, null, null, null, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                CombatEngineHelper.ProcAllStatusEffects(abilityOwnerHandle, abilityOwnerHandle, ProcType.OnPlayAbilityEndCleanup, 0, abilityData.GetActionTags(), ownerPositionBefore, ownerPositionAfter, abilityData, null, null, null, false, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            
            // No more actions to resolve, set unit's position and play animation
            bool unitExists = unitCombatDbRo.GetHasEntity(abilityOwnerHandle);
            bool immobile = !unitExists || unitCombatDbRo.GetIsImmobile(abilityOwnerHandle);
            bool overrideGlobalPauseOnAction = unitExists && unitCombatDbRo.GetOverrideGlobalPauseOnAction(abilityOwnerHandle);
            Fix unitPauseOnActionDuration = unitExists ? unitCombatDbRo.GetUnitPauseOnActionDuration(abilityOwnerHandle) : Fix.Zero;
            
            // team was read before the procs ran, so the finish change reports the owner's team as
            // it was when the play began.
            worldStateChanges.Add(new WorldStateChangeUnitFinishPlayAbility(abilityOwnerHandle, unitExists, team, immobile, wasPlayedFromActionNode, abilityData, overrideGlobalPauseOnAction, unitPauseOnActionDuration));
            
            // Now resolve any spawned actions that may have resulted from the procs just played before moving on
            worldEngine.ResolveActionStack(ActionStackResolutionTrigger.ResolveAbility, worldState, worldStateChanges);
        }


        public static void PlayAbilityForNonUnitWithoutCost(EntityHandle abilityOwnerEntityHandle, EntityHandle abilityOwnerCombatZoneHandle, AbilityData abilityData, FixVec2 targetPosition, EntityHandle? targetUnitEntityHandle,  Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Used for owners without a unit entry. The play is always handled as coming from an
            // action node, with no move, no being-executed record, no start procs and no mutation
            // lookup.
            Log.Assert(LogGroups.Gameplay, abilityOwnerEntityHandle.IsValid, "Expected entityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, targetUnitEntityHandle == null || targetUnitEntityHandle.Value.IsValid, "Expected targetUnitEntityHandleNullable to either not be set, or to be valid");
            Log.Info(LogGroups.Gameplay, $"PlayAbilityForNonUnitWithoutCost: entityHandle:{abilityOwnerEntityHandle}-abilityData:{abilityData.DebugName}-targetPosition:{targetPosition}-targetUnitEntityHandle:{targetUnitEntityHandle}");

            var entityDbRo = worldState.GetEntityDBRo();
            var worldBoardDbRo = worldState.GetWorldBoardDBRo();
            
            // Loads the global game data into the asset library before resolution, if it is not
            // loaded yet.
            assetLibrary.GetOrLoadGlobalGameData();

            if (!entityDbRo.GetHasEntity(abilityOwnerEntityHandle))
            {
                Log.Warning(LogGroups.Gameplay, $"Attempt to resolve PlayAbilityForNonUnitWithoutCost for an entity that no longer exists {abilityOwnerEntityHandle}");
                return;
            }

            const bool wasPlayedFromActionNode = true;
            // The owner's current board position is used as both the before and after position,
            // because this path never moves the owner.
            FixVec2 ownerPositionAfterMove = worldBoardDbRo.GetEntityPosition(abilityOwnerEntityHandle);
            // The change record is marked immobile with Team.None, while the team passed to
            // resolution below is Team.Enemy.
            var worldStateChange = new WorldStateChangeUnitPlayAbility(abilityOwnerEntityHandle, abilityData, true, wasPlayedFromActionNode, ownerPositionAfterMove, targetPosition, targetPosition, Team.None);
            // Action-stack resolution always treats a non-unit owner as Team.Enemy, whatever the
            // entity actually is.
            Team unitTeam = Team.Enemy;
            
            // Play the ability animation.
            if (targetUnitEntityHandle != null)
            {
                // The owner's combat zone is passed explicitly because the owner is never looked
                // up in the combat database. The target info is always the ability's base target
                // info.
                CombatEngineHelper.AddAbilityToActionStackAndResolveTargetLimit(abilityOwnerEntityHandle, abilityOwnerCombatZoneHandle, unitTeam, ownerPositionAfterMove, ownerPositionAfterMove, targetUnitEntityHandle.Value, targetPosition, abilityData.GetTargetInfo(), false, true, abilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, null, null, worldStateChange, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            else
            {
                CombatEngineHelper.AddAbilityToActionStackAndResolve(abilityOwnerEntityHandle, abilityOwnerCombatZoneHandle, unitTeam, ownerPositionAfterMove, ownerPositionAfterMove, targetPosition, abilityData.GetTargetInfo(), false, true, abilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, null, null, worldStateChange, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// isMutated is true if the mutation was used, false if the default parameters were returned
        public static TargetInfo.IReadonly GetTargetInfoDefaultOrMutation(AbilityData abilityData, EntityHandle abilityOwnerUnitHandle, StatusEffectDB.IReadonly statusEffectDbRo, out bool isMutated)
        {
            // Same selection as the full overload, with the source indicator dropped.
            return GetTargetInfoDefaultOrMutation(abilityData, abilityOwnerUnitHandle, statusEffectDbRo, out _, out isMutated);
        }
        
        /// isMutated is true if the mutation was used, false if the default parameters were returned
        /// selectedTargetInfoSource tells which target info was selected
        public static TargetInfo.IReadonly GetTargetInfoDefaultOrMutation(AbilityData abilityData, EntityHandle abilityOwnerUnitHandle, StatusEffectDB.IReadonly statusEffectDbRo, out TargetInfoSource selectedTargetInfoSource, out bool isMutated)
        {
            // The default is the ability's main target info. It is replaced only when a mutation
            // upgrade exists, names a status effect, and the owner holds an instance of that
            // effect.
            var targetInfoReadonly = abilityData.GetTargetInfo();
            selectedTargetInfoSource = TargetInfoSource.Main;
            isMutated = false;

            // check if the ability has setup its upgrade condition
            if (abilityData.TryGetMutationUpgrade(out var mutationUpgrade))
            {
                // check if the ability owner has status effect that changes the target info applied
                if (mutationUpgrade.StatusEffectThatAppliesUpgrade != null && 
                    statusEffectDbRo.TryFindStatusEffectInstanceHandle(abilityOwnerUnitHandle, mutationUpgrade.StatusEffectThatAppliesUpgrade.Guid, out _, false))
                {
                    targetInfoReadonly = mutationUpgrade.ReplacementTargetInfoRo;
                    isMutated = true;
                    selectedTargetInfoSource = TargetInfoSource.MutationUpgrade;
                }
            }

            return targetInfoReadonly;
        }

        /// attempts to return the location index on the slot that has NO ability loaded in it based on a predefined set of
        /// indices that are allowed
        /// the return value represent one of the allowed location indices, or -1, if there is no slot available
        public static int FindFreeLocationIndex(EntityHandle playerHandle, IReadOnlyList<int> allowedLocationIndices, AbilityDB.IReadonly abilityDbRo)
        {
            // The allowed indices are checked in list order, and the first empty one wins.
            // Example: allowed 2, 0, 1 with slot 2 filled and slot 0 empty returns 0. An empty
            // list returns -1.
            foreach (var index in allowedLocationIndices)
            {
                if (abilityDbRo.GetAbilityInUseAtLocationIndex(playerHandle, index).IsInvalid )
                {
                    return index;
                }
            }
            
            return -1;
        }

        public static WorldHandle.Handle<WorldHandle.AbilityInUse> SwapAbility(EntityHandle playerHandle, WorldHandle.Handle<WorldHandle.AbilityInUse> previousAbilityInUse, AbilityData newAbility, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var abilityDb = worldState.GetAbilityDB();

            using (GenericPools.GetList(out List<AbilityUpgradeState.IReadonly> upgrades))
            {
                // The slot index and the upgrades are both read through the old handle, so they
                // must be captured before it is removed.
                var index = abilityDb.GetAbilityInUseLocationIndex(playerHandle, previousAbilityInUse);
                // The upgrades are copied into the pooled list so that the loop below does not
                // read from the removed ability.
                upgrades.AddRange(abilityDb.GetUpgrades(playerHandle, previousAbilityInUse));
                // Removing the old ability also removes its recorded status stacks, including
                // stacks that ApplyAbilityUpgrade recorded for its upgrades. Kept upgrades get
                // their effect again below.
                TryRemoveAbilityInUse(playerHandle, previousAbilityInUse, worldEngine, worldState, assetLibrary, worldStateChanges);

                // Reuses the old slot index, so the new ability takes the place of the old one.
                var newAbilityInUse = CreateAbilityInUse(playerHandle, newAbility, index, worldEngine, worldState, assetLibrary, worldStateChanges);
                
                foreach (AbilityUpgradeState.IReadonly abilityUpgrade in upgrades)
                {
                    // An upgrade carries over only if it resolves, has a status effect, and is
                    // also in the new ability's MainUpgrades. Example: of upgrades U1 and U2,
                    // where only U2 is in MainUpgrades, only U2 is registered and granted again.
                    if (assetLibrary.TryGetData<AbilityUpgradeData>(abilityUpgrade.GetAbilityUpgradeGuid(), out AbilityUpgradeData data, true) 
                        && data.StatusEffect != null && newAbility.MainUpgrades.Contains(data))
                    {
                        abilityDb.RegisterUpgrade(playerHandle, newAbilityInUse, data.Guid, data.Rarity);
                        // One stack is granted per carried-over upgrade, the same amount
                        // ApplyAbilityUpgrade grants.
                        StatusEffectHelper.AddStatusEffect(playerHandle, playerHandle, 1, data.StatusEffect.Guid, null, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }

                return newAbilityInUse;
            }
        }

        public static int GetAdjustedCooldownTurnCount(AbilityData abilityData, EntityHandle forUnitHandle, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            var ret = abilityData.CooldownTurnCount;
            // A positive base cooldown can never be reduced below 1, and a zero base stays 0.
            int minCooldownTurnCount = ret > 0 ? 1 : 0;
            if (abilityData.TryGetCooldownReducingStat(out var cooldownReducingStat))
            {
                // The stat value is subtracted, so a negative stat makes the cooldown longer.
                ret -= unitCombatDbRo.GetFunctionalStat(forUnitHandle, cooldownReducingStat.Guid);
            }
            
            // Example: base 3 with stat 5 gives -2, which is clamped to 1. Base 3 with stat 1
            // gives 2. Base 0 stays 0.
            return Math.Max(ret, minCooldownTurnCount);
        }

        public static int GetNumFullyUpgradedAbiltiies(EntityHandle entityHandle, AbilityDB.IReadonly abilityDbRo)
        {
            int ret = 0;
            foreach (var abilityInUseHandle in abilityDbRo.GetAllAbilitiesInUse(entityHandle))
            {
                // An ability with three or more upgrades counts as fully upgraded, the same
                // threshold ApplyAbilityUpgrade uses for its record.
                if (abilityDbRo.GetNumUpgrades(entityHandle, abilityInUseHandle) >= 3)
                {
                    ret++;
                }
            }

            return ret;
        }
        
        public static int GetNumUpgrades(EntityHandle entityHandle, AbilityDB.IReadonly abilityDbRo)
        {
            int ret = 0;
            
            // Get the total "upgrade" count across all equipped abilities
            foreach (var abilityInUseHandle in abilityDbRo.GetAllAbilitiesInUse(entityHandle))
            {
                // Sums the raw upgrade counts, so three abilities with 1, 3 and 0 upgrades give 4.
                ret += abilityDbRo.GetNumUpgrades(entityHandle, abilityInUseHandle);
            }
            
            return ret;
        }
        
        public static int GetNumAscensions(EntityHandle entityHandle, AbilityDB.IReadonly abilityDbRo)
        {
            int ret = 0;
            
            // Get the total "ascend" count across all equipped abilities
            foreach (var abilityInUseHandle in abilityDbRo.GetAllAbilitiesInUse(entityHandle))
            {
                // Each ascended ability counts once, however many ascensions its tree has.
                if (abilityDbRo.GetAbilityAscended(entityHandle, abilityInUseHandle))
                {
                    ret++;
                }
            }
            
            return ret;
        }

        public static void ReduceCooldownForAllAbilities(EntityHandle playerUnitHandle, int turnCountToReduce, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            foreach (var abilityInUseHandle in worldState.GetAbilityDB().GetAllAbilitiesInUse(playerUnitHandle))
            {
                // Each ability goes through the single-ability path, so each one can trigger its
                // own crit roll.
                ReduceCooldownForAbility(playerUnitHandle, abilityInUseHandle, turnCountToReduce, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        public static void ReduceCooldownForAbility(EntityHandle playerUnitHandle, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle, int turnCountToReduce, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var abilityDb = worldState.GetAbilityDB();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            
            // When the database reports no reduction, no change entry is added and no crit roll
            // happens.
            if (abilityDb.TryReduceAbilityCooldown(playerUnitHandle, abilityInUseHandle, turnCountToReduce, out int reducedAmount, out int oldCooldown))
            {
                // The change records the requested reduction, negated, not reducedAmount.
                worldStateChanges.Add( new WorldStateChangeModifyAbilityCooldowns(playerUnitHandle, -turnCountToReduce));
                
                // A crit roll needs all three conditions: the named stat at or below 0, a non-zero
                // reduction reported by the database, and a reported old cooldown of 0.
                if (unitCombatDbRo.GetFunctionalStat(playerUnitHandle, "Dp4MeXPR") <= 0 
                    && reducedAmount > 0 
                    && oldCooldown == 0)
                {
                    RollCritForAbility(playerUnitHandle, abilityInUseHandle, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        // NOTE: returns true if we did roll crit at least once
        public static bool RollCritForAbility(EntityHandle playerUnitHandle, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle, bool guaranteeCrit, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, bool allowOnCooldown = false)
        {
            // The return value is true only when this call sets the crit. Returning false covers
            // both a failed roll and an ability that is not eligible.
            var abilityDb = worldState.GetAbilityDB();
            var worldGenerationDb = worldState.GetWorldGenerationDBRo();
            var combatZoneDb = worldState.GetCombatZoneDBRo();
            var unitCombatDb = worldState.GetUnitCombatDB();
            
            // Each call advances the unit's personal seed, so repeated calls draw from different
            // seeds. This happens even when no roll takes place.
            var rng = new RNG(unitCombatDb.IncrementPersonalRngSeed(playerUnitHandle));
            bool rolledCrit = false;

            bool abilityWillCritBeforeRoll;
            // Conditions are evaluated left to right and short-circuit. An ability already set to
            // crit returns false, even when guaranteeCrit is true.
            if ((allowOnCooldown || abilityDb.GetAbilityCooldownTurnCount(playerUnitHandle, abilityInUseHandle) == 0) // check if ability is not on cooldown
                && abilityDb.TryGetAbilityInUseWillCrit(playerUnitHandle, abilityInUseHandle, out abilityWillCritBeforeRoll, true)
                && !abilityWillCritBeforeRoll // if ability already critted do not roll again
                && abilityDb.TryGetAbilityInUseDataId(playerUnitHandle, abilityInUseHandle, out var abilityDataId, true)
                && assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData, true)
                && !abilityData.CannotCrit // don't roll if ability cannot crit
                && !TutorialHelper.AreCritsBlockedForTutorial(worldGenerationDb, combatZoneDb, assetLibrary))
            {
                // Find crit chance
                int critChance = unitCombatDb.GetFunctionalStat(playerUnitHandle, "J6UByQa8"); // critChance MainStat
                // A secondary crit stat, if the ability defines one, is added on top of the main
                // value before clamping.
                if (abilityData.TryGetCritChanceIncreasingStat(out var critChanceIncreasingStat))
                {
                    critChance += unitCombatDb.GetFunctionalStat(playerUnitHandle, critChanceIncreasingStat.Guid); // critChance SecondaryStat
                }
                
                // Modify the crit chance by its bounds
                critChance = Math.Min(Math.Max(critChance, 0), 100);

                // With guaranteeCrit true the random draw is skipped by short-circuit. Otherwise
                // the roll succeeds when the drawn value is at most critChance.
                if (guaranteeCrit || rng.Range(1, 101) <= critChance)
                {
                    // Successful crit roll 
                    abilityDb.SetAbilityInUseWillCrit(playerUnitHandle, abilityInUseHandle, true);
                    // The change is added after the database flag is set, so anything reading the
                    // change sees the crit already stored.
                    worldStateChanges.Add(new WorldStateChangeUnitRolledCritForAbility(playerUnitHandle, abilityInUseHandle, abilityData));
                    
                    // The OnGainingCrit proc runs only when a crit is set, never on a failed
                    // roll.
                    CombatEngineHelper.ProcAllStatusEffects(playerUnitHandle, playerUnitHandle, ProcType.OnGainingCrit, 0, (IReadOnlyList<string>)null, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                    
                    rolledCrit = true;
                }
            }

            return rolledCrit;
        }

        public static void ClearCritForAllAbilities(EntityHandle playerUnitHandle, AbilityDB abilityDb, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Clear the crit of each ability in use
            foreach (var abilityInUseHandle in abilityDb.GetAllAbilitiesInUse(playerUnitHandle))
            {
                // The will-crit flag is cleared for each ability whether or not it was set.
                abilityDb.ClearAbilityInUseWillCrit(playerUnitHandle, abilityInUseHandle, false);
                if (abilityDb.TryGetAbilityInUseDataId(playerUnitHandle, abilityInUseHandle, out var abilityDataId, false)
                    && assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData, true))
                {
                    // A consumed change is added for every ability whose data resolves, including
                    // abilities that were not set to crit.
                    worldStateChanges.Add(new WorldStateChangeUnitConsumedCritForAbility(playerUnitHandle, abilityInUseHandle, abilityData));
                }
            }
            
            // global state, not per ability in Use
            abilityDb.ClearWillCritForAllAbilities(playerUnitHandle);
        }

        public static void ApplyAbilityUpgrade(EntityHandle entityHandle, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUseHandle, AbilityUpgradeData abilityUpgradeData, Ares.WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var abilityDb = worldState.GetAbilityDB();

            // The general upgrade record is updated for every upgrade. The legendary record is
            // updated in addition to it, never in its place.
            PlayerRecordHelper.UpdatePlayerRecord(entityHandle, "c3NAr5DK", worldEngine, worldState, assetLibrary, worldStateChanges);
            if (abilityUpgradeData.Rarity == RarityType.Legendary)
            {
                PlayerRecordHelper.UpdatePlayerRecord(entityHandle, "OybhfNuD", worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            var abilityInUseHandleAfterChanges = abilityInUseHandle;
            if (abilityUpgradeData.StatusEffect != null)
            {
                // One stack is granted, owner to owner. The stack count actually added is recorded
                // against the ability in use so that TryRemoveAbilityInUse can remove it later.
                StatusEffectHelper.AddStatusEffect(entityHandle, entityHandle, 1, abilityUpgradeData.StatusEffect.Guid, null, out var statusEffectHandle, out _, out var stackCountForAbilityInUse, worldEngine, worldState, assetLibrary, worldStateChanges);
                abilityDb.TryAddStatusEffectStacksForAbilityInUse(entityHandle, abilityInUseHandleAfterChanges, statusEffectHandle, stackCountForAbilityInUse);
            }
                
            // The pattern test fails on a null data id, and in that case no change entry is added.
            if (abilityDb.GetAbilityInUseDataId(entityHandle, abilityInUseHandleAfterChanges) is string abilityDataId && assetLibrary.TryGetData(abilityDataId, out AbilityData abilityData, true))
            {
                worldStateChanges.Add(new WorldStateChangeAbilityUpgraded(entityHandle, abilityData, abilityUpgradeData));
            }

            // The upgrade is registered before the count check, so the upgrade being applied
            // counts toward the threshold.
            abilityDb.RegisterUpgrade(entityHandle, abilityInUseHandleAfterChanges, abilityUpgradeData.Guid, abilityUpgradeData.Rarity);

            // Example: an ability at 2 upgrades reaches 3 here and fires the record. A fourth
            // upgrade also passes the ≥ 3 test and fires it again.
            if (abilityDb.GetNumUpgrades(entityHandle, abilityInUseHandleAfterChanges) >= 3)
            {
                PlayerRecordHelper.UpdatePlayerRecord(entityHandle, "sIY5FDQV", worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
        
        public static int FindFirstAbilityInUseThatWillCritLocationIndex(EntityHandle playerHandle, AbilityDB.IReadonly abilityDbRo)
        {
            // Returns the first match in GetAllAbilitiesInUse order, which is not necessarily the
            // lowest location index. Returns -1 when no ability in use is set to crit.
            foreach (var abilityInUseHandle in abilityDbRo.GetAllAbilitiesInUse(playerHandle))
            {
                if (abilityDbRo.TryGetAbilityInUseWillCrit(playerHandle, abilityInUseHandle, out bool abilityWillCrit, false) && abilityWillCrit)
                {
                    return abilityDbRo.GetAbilityInUseLocationIndex(playerHandle, abilityInUseHandle);
                }
            }

            return -1;
            
        }

        public static bool TryGetAbilityVisualOverride(EntityHandle ownerEntityHandle, AbilityData abilityData, StatusEffectDB.IReadonly statusEffectDbRo, out AbilityDataVisualStateOverride abilityDataVisualStateOverride)
        {
            abilityDataVisualStateOverride = null;
            
            // The override applies only when it is enabled and the owner holds at least one stack
            // of the required status effect. Otherwise the out value stays null.
            if (abilityData.UseVisualStateOverride
                && statusEffectDbRo.GetNumStacks(ownerEntityHandle, abilityData.AbilityDataVisualStateOverride.OverrideRequiredStatusEffect) > 0)
            {
                abilityDataVisualStateOverride = abilityData.AbilityDataVisualStateOverride;
                return true;
            }
            return false;
        }
    }
}
