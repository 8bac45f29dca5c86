/*
 * Converts each world state change the client receives into client events, and keeps the
 * client-side unit, entity, totem and animation-wait records in step with it.
 * ExecuteWorldStateChange handles one change per call. A type-pattern switch picks the first
 * matching case, which adds zero or more events to eventDB and may update systemState or the Unity
 * entity system. Many cases compare a handle on the change with localPlayerUnitHandle, so prompts,
 * screens, notifications and input locks appear only for the player they concern. Input is never
 * toggled directly here: movement, begin-targeting and action-finalize locks are lock and unlock
 * events, added in the order written inside each case.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using static LansaLix.Ares.Networking.WebSocketMessage;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LansaLix
{
    public sealed partial class EventOrchestrationSystem : EcsSystem<EventOrchestrationSystem.Components>
    {
        /// <summary>
        /// Translates one world state change into client events and updates the client-side unit,
        /// entity, totem and animation-wait state. Only change types with a case below have any
        /// effect. Changes for other players are often dropped when they only drive this client's
        /// UI.
        /// </summary>
        private static void ExecuteWorldStateChange(
            WorldStateChange worldStateChange,
            double currentTime,
            EntityHandle localPlayerUnitHandle,
            State systemState,
            EventSystemState eventSystemState,
            CreateUnityEntitiesSystem.State unityEntitiesSystem,
            LocalizationSystem.State.IReadonly localizationRo,
            string currentServerInstanceId,
            EventDB eventDB,
            WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            // These read-only views are fetched once per change and shared by all cases. They are
            // not re-read after events are added, so a case sees the world as it was when the
            // change arrived.
            UnitCombatDB.IReadonly unitCombatDBRo = worldStateRo.GetUnitCombatDBRo();
            DraftContextDB.IReadonly draftContextDBRo = worldStateRo.GetDraftContextDBRo();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // High-frequency bookkeeping changes are left out of the debug log so it stays
            // readable. They still reach the switch below.
            if (worldStateChange is
                not WorldStateChangeActionStackBegin and
                not WorldStateChangeActionStackEnd and
                not WorldStateChangeActionBegin and
                not WorldStateChangeActionEnd and
                not WorldStateChangeQueuedCommandBegin and
                not WorldStateChangeQueuedCommandEnd and
                not WorldStateChangeRemotePlayerMovementFrame)
            {
                Log.Debug(LogGroups.EventOrchestration, $"handling WorldStateChange: {worldStateChange}");
            }

            // Cases are tested in order and the first pattern that matches wins. A case for a more
            // specific type has to come before any case for a type it derives from.
            switch (worldStateChange)
            {
                // Most cases share one shape. EventWorldStateChange<TChange, TEvent>.Create wraps
                // the change, the second type argument chooses which client event is raised, and
                // the result is added to eventDB without touching any client state. Those cases
                // have no local-player check, so every client raises the event for every unit or
                // player the change names.
                case WorldStateChangeBossChangedAIBehaviorData worldStateChangeBossChangedAIBehaviorData:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeBossChangedAIBehaviorData, EventOnBossChangedAIBehaviorData>.Create(worldStateChangeBossChangedAIBehaviorData));
                    break;


                // The combat lifecycle changes map one-to-one onto events: start, end sequence
                // started, zone hidden, end sequence ended and victory UI shown. None of these
                // cases checks the order the changes arrive in, and none of them touches input
                // locks or animation waits. Each is forwarded as it comes.
                case WorldStateChangeCombatStarted worldStateChangeCombatStarted:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCombatStarted, EventOnCombatStarted>.Create(worldStateChangeCombatStarted));
                    break;
                case WorldStateChangeCombatFinishedStartSequence worldStateChangeCombatFinish:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCombatFinishedStartSequence, EventOnCombatEndSequenceStarted>.Create(worldStateChangeCombatFinish));
                    break;
                case WorldStateChangeCombatFinishedDeleteZoneStart worldStateChangeCombatFinishedDeleteZoneStart:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCombatFinishedDeleteZoneStart, EventOnCombatZoneHidden>.Create(worldStateChangeCombatFinishedDeleteZoneStart));
                    break;
                // This pattern variable has the same name as the one two cases up. C# scopes each
                // case's pattern variable to its own switch section, so the two do not clash.
                case WorldStateChangeCombatFinishedEndSequence worldStateChangeCombatFinish:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCombatFinishedEndSequence, EventOnCombatEndSequenceEnded>.Create(worldStateChangeCombatFinish));
                    break;
                case WorldStateChangeCombatFinishedDisplayUIEnd worldStateChangeCombatFinishedDisplayUIEnd:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCombatFinishedDisplayUIEnd, EventOnCombatVictoryUIShown>.Create(worldStateChangeCombatFinishedDisplayUIEnd));
                    break;

                // Daily run score updates are forwarded to every client with no local-player check
                // and no change to client unit state.
                case WorldStateChangeDailyRunScoreUpdated worldStateChangeDailyRunScoreUpdated:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeDailyRunScoreUpdated, EventOnDailyRunScoreUpdated>.Create(worldStateChangeDailyRunScoreUpdated));
                    break;

                // A rejected ability from this client hands control back to the player. The
                // animation wait state is cleared before the awaiting-action trigger so nothing
                // keeps waiting on an animation that will never play. All three input locks are
                // then released.
                case WorldStateChangeUnitPlayAbilityFailed failedWorldStateChange:
                    // A failure for any other unit adds nothing on this client: no events, no
                    // wait-state change and no notification.
                    if (failedWorldStateChange.UnitEntityHandle == localPlayerUnitHandle)
                    {
                        systemState.ClearUnitAnimationWaitState(localPlayerUnitHandle);
                        systemState.LocalPlayerUnitAwaitingAction.Trigger(localPlayerUnitHandle);

                        // All three unlocks are sent whether or not the cast had locked each
                        // input. After a failure, every lock this switch can set for the local
                        // player is released. Example: a cast that locked only movement and action
                        // finalize still also gets a begin-targeting unlock.
                        eventDB.AddEvent(EventOnAbilityBeginTargetingUnlocked.Create());
                        eventDB.AddEvent(EventOnActionFinalizeUnlocked.Create());
                        eventDB.AddEvent(EventOnMovementUnlocked.Create());
                        // Some failures carry no message key. Those unlock input silently instead
                        // of showing an empty notification.
                        if (failedWorldStateChange.ErrorMessageKey != null)
                        {
                            // The key is localized here, so the notification carries display text
                            // rather than a key. It is tied to the local player's handle.
                            eventDB.AddEvent(EventInvalidAbilityTargetNotification.Create(
                                localPlayerUnitHandle,
                                localizationRo.Localize(failedWorldStateChange.ErrorMessageKey)
                            ));
                        }
                    }
                    break;
                // The played-ability event goes out first. The per-unit animation flags are then
                // reset so waits started for this cast cannot be satisfied by flags left over from
                // the unit's previous ability.
                case WorldStateChangeUnitPlayAbility playAbilityWorldStateChange:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitPlayAbility, EventOnUnitPlayedAbility>.Create(playAbilityWorldStateChange));
                    // The caster's handle is read once because it drives the four flag resets, the
                    // local-player comparison and the two combat zone lookups below.
                    EntityHandle unitEntityHandle = playAbilityWorldStateChange.UnitEntityHandle;
                    // Each flag is reset for the caster's handle alone. Other units'
                    // ability-animation flags, and this unit's move and spawn flags, stay as they
                    // were.
                    systemState.UnitAbilityAnimationImpactedOrCompleted.Reset(unitEntityHandle);
                    systemState.UnitAbilityAnimationCancelableOrCompleted.Reset(unitEntityHandle);
                    systemState.UnitAbilityAnimationCompleted.Reset(unitEntityHandle);
                    systemState.UnitAbilityAnimationTimedOut.Reset(unitEntityHandle);
                    systemState.LocalPlayerUnitAwaitingAction.Trigger(localPlayerUnitHandle);

                    // Temporarily locking ability and movement if any friendly plays an ability and they are in the same combat as player
                    if (playAbilityWorldStateChange.Team == Team.Friendly)
                    {
                        // Only the caster's own client locks movement. A friendly ally casting
                        // leaves the local player free to move.
                        bool casterIsLocalPlayer = unitEntityHandle == localPlayerUnitHandle;
                        // Example for a Friendly cast: if the local player casts, movement and
                        // action finalize are both locked. If an ally in the same zone casts, only
                        // action finalize is locked. If an ally in another zone or out of combat
                        // casts, neither is locked.
                        if (casterIsLocalPlayer)
                        {
                            // Logged at Info under Gameplay, so lock changes can be traced next to
                            // the turn-phase and end-turn logs in this switch.
                            Log.Info(LogGroups.Gameplay, $"This player played ability. Locking local player movement and ability to begin targeting");
                            eventDB.AddEvent(EventOnMovementLocked.Create());
                        }

                        // Each call returns the zone a unit is fighting in. Both lookups use the
                        // read-only view fetched at the top, so they reflect combat membership as
                        // of this change, not as changed by any later one.
                        EntityHandle playAbilityCasterCombatZoneHandle = unitCombatDBRo.GetCombatZoneEntityHandle(unitEntityHandle);
                        EntityHandle playAbilityLocalPlayerCombatZoneHandle = unitCombatDBRo.GetCombatZoneEntityHandle(localPlayerUnitHandle);
                        // IsValid is required because both handles are invalid when neither unit
                        // is in a combat zone. Without it, two out-of-combat units would compare
                        // equal and every friendly cast anywhere would lock the local player's
                        // action finalize.
                        bool casterInSameCombatZoneAsLocalPlayer = playAbilityLocalPlayerCombatZoneHandle.IsValid && playAbilityCasterCombatZoneHandle == playAbilityLocalPlayerCombatZoneHandle;
                        // Action finalize is locked for the caster and for anyone fighting in the
                        // same zone. Begin-targeting stays as it is, so players can still aim
                        // while the cast resolves.
                        if (casterIsLocalPlayer || casterInSameCombatZoneAsLocalPlayer)
                        {
                            Log.Info(LogGroups.Gameplay, $"This player or friendly player played ability. Locking ability to trigger an ability (but may still be able to begin targeting if not mentioned above)");
                            // Because casterIsLocalPlayer alone satisfies the condition, a local
                            // cast locks action finalize even when the local player is outside
                            // every combat zone. A cast from a team other than Friendly never
                            // reaches this block, so it locks nothing here.
                            eventDB.AddEvent(EventOnActionFinalizeLocked.Create());
                        }
                    }
                    break;
                // Matched only to stop the change falling through to a later, more general case.
                // It produces no event.
                case WorldStateChangeUnitFinishPlayAbility:
                    break;
                case WorldStateChangeRotateUnit rotateUnitWorldStateChange:
                    // Both checks are needed. The controller may not yet show dying, while
                    // UnitDeadOrDying is triggered as soon as a death or removal change is
                    // handled. Skipping stops dead units from turning after the fact.
                    if (unityEntitiesSystem.IsEntityControllerDeadOrDying(rotateUnitWorldStateChange.UnitEntityHandle) ||
                        systemState.UnitDeadOrDying.WasTriggered(rotateUnitWorldStateChange.UnitEntityHandle))
                    {
                        // The skip is logged under the Animation group. No event is added and no
                        // flag is touched.
                        Log.Info(LogGroups.Animation, $"[EventOrchestrationSystem] Received EventOnUnitRotated - skipping Dead/Dying Unit {rotateUnitWorldStateChange.UnitEntityHandle}");
                        // This break leaves the whole switch, not just the if block, so the rotate
                        // event below is never added for a dead or dying unit.
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeRotateUnit, EventOnUnitRotated>.Create(rotateUnitWorldStateChange));
                    break;
                case WorldStateChangeMoveUnit moveUnitWorldStateChange:
                    // Same dead-or-dying filter as rotation, so a corpse never slides to a new
                    // tile.
                    if (unityEntitiesSystem.IsEntityControllerDeadOrDying(moveUnitWorldStateChange.UnitEntityHandle) ||
                        systemState.UnitDeadOrDying.WasTriggered(moveUnitWorldStateChange.UnitEntityHandle))
                    {
                        Log.Info(LogGroups.Animation, $"[EventOrchestrationSystem] Received EventOnUnitMoved - skipping Dead/Dying Unit {moveUnitWorldStateChange.UnitEntityHandle}");
                        break;
                    }
                    // The move event goes out before the flags below are reset, and both steps use
                    // the same unit handle. A unit skipped as dead or dying reaches neither step.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeMoveUnit, EventOnUnitMoved>.Create(moveUnitWorldStateChange));
                    // Only in-combat moves reset the move-animation flags. Out-of-combat movement
                    // is not waited on by the turn flow.
                    if (moveUnitWorldStateChange.IsInCombat)
                    {
                        // Completed and TimedOut are both cleared. A wait started after this move
                        // then reacts only to this move's animation finishing or timing out, not
                        // to a flag left over from an earlier move.
                        systemState.UnitMoveAnimationCompleted.Reset(moveUnitWorldStateChange.UnitEntityHandle);
                        systemState.UnitMoveAnimationTimedOut.Reset(moveUnitWorldStateChange.UnitEntityHandle);
                    }
                    break;
                // Teleport changes name their unit UnitHandle rather than UnitEntityHandle. Unlike
                // in-combat moves, they reset no animation flags here.
                case WorldStateChangeTeleportUnit teleportUnitWorldStateChange:
                    // Dead or dying units are not teleported, matching the move and rotate
                    // filters.
                    if (unityEntitiesSystem.IsEntityControllerDeadOrDying(teleportUnitWorldStateChange.UnitHandle) ||
                        systemState.UnitDeadOrDying.WasTriggered(teleportUnitWorldStateChange.UnitHandle))
                    {
                        Log.Info(LogGroups.Animation, $"[EventOrchestrationSystem] Received EventOnUnitTeleported - skipping Dead/Dying Unit {teleportUnitWorldStateChange.UnitHandle}");
                        break;
                    }

                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTeleportUnit, EventOnUnitTeleported>.Create(teleportUnitWorldStateChange));
                    break;
                // Interactables are not run through the dead-or-dying filter; that check applies
                // only to units.
                case WorldStateChangeTeleportInteractable teleportInteractableWorldStateChange:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTeleportInteractable, EventOnInteractableTeleported>.Create(teleportInteractableWorldStateChange));
                    break;
                // A case with only a break. This change type adds no event and changes no state.
                case WorldStateChangeUnitFinishStatusEffectAction:
                    break;
                // AI intent, direct-attack intent, aggro and AI state changes are forwarded for
                // every unit with no local-player check. The matching intent-cleared cases appear
                // further down and behave the same way.
                case WorldStateChangeAiActionIntentSet intentSet:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAiActionIntentSet, EventOnAISetIntent>.Create(intentSet));
                    break;
                case WorldStateChangeAiActionDirectAttackIntentSet attackIntentSet:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAiActionDirectAttackIntentSet, EventOnAISetDirectAttackIntent>.Create(attackIntentSet));
                    break;
                case WorldStateChangeAiAggro aggroWSC:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAiAggro, EventOnAIAggro>.Create(aggroWSC));
                    break;
                case WorldStateChangeAiStateChanged stateChanged:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAiStateChanged, EventOnAIStateChanged>.Create(stateChanged));
                    break;

                // The completion marker is matched here so it is not handled as a phase advance.
                // It adds no event.
                case WorldStateChangeAdvanceTurnPhaseComplete:
                    break;
                case WorldStateChangeAdvanceTurnPhase advanceTurnPhaseWorldStateChange:
                    // Every client gets the phase event. The input locking below applies only to
                    // the zone the local player is fighting in.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAdvanceTurnPhase, EventOnTurnPhaseAdvanced>.Create(advanceTurnPhaseWorldStateChange));

                    // If the local player is in no zone, their handle is invalid and will not
                    // match a real zone. Phases of other fights then leave input alone.
                    if (unitCombatDBRo.GetCombatZoneEntityHandle(localPlayerUnitHandle) == advanceTurnPhaseWorldStateChange.CombatZoneEntityHandle)
                    {
                        // Example: the local player is in zone A. A change for zone A moving to
                        // StartPlayerTurn unlocks all three inputs and clears zone A's waits. The
                        // same change for zone B only raises the phase event added above.
                        TurnPhase newTurnPhase = advanceTurnPhaseWorldStateChange.NewTurnPhase;
                        // Only the start and end of the player turn change input. Other phases
                        // fall through without touching the locks.
                        switch (newTurnPhase)
                        {
                            // StartPlayerTurn and EndPlayerTurn mirror each other. The same three
                            // inputs are unlocked or locked, and in both the zone's animation
                            // waits are cleared, with the read-only combat view passed along with
                            // the zone handle.
                            case TurnPhase.StartPlayerTurn:
                                Log.Info(LogGroups.Gameplay, "Combat turn phase changed to StartPlayerTurn. Unlocking local player input");
                                eventDB.AddEvent(EventOnAbilityBeginTargetingUnlocked.Create());
                                eventDB.AddEvent(EventOnActionFinalizeUnlocked.Create());
                                eventDB.AddEvent(EventOnMovementUnlocked.Create());
                                // Waits for animations in this zone are dropped at each turn
                                // boundary, so a missed completion cannot stall the next turn.
                                systemState.ClearCombatZoneAnimationWaitState(advanceTurnPhaseWorldStateChange.CombatZoneEntityHandle, unitCombatDBRo);
                                break;
                            case TurnPhase.EndPlayerTurn:
                                Log.Info(LogGroups.Gameplay, "Combat turn phase changed to EndPlayerTurn. Locking local player input");
                                eventDB.AddEvent(EventOnAbilityBeginTargetingLocked.Create());
                                eventDB.AddEvent(EventOnActionFinalizeLocked.Create());
                                eventDB.AddEvent(EventOnMovementLocked.Create());
                                // Clearing again at EndPlayerTurn means waits started during the
                                // player turn do not carry over into the phases that follow it.
                                systemState.ClearCombatZoneAnimationWaitState(advanceTurnPhaseWorldStateChange.CombatZoneEntityHandle, unitCombatDBRo);
                                break;
                        }
                    }
                    break;
                // Joining a fight in progress does not raise a turn-start phase. Input is unlocked
                // here directly, but only when the joined fight is already in PlayerTurn.
                // Otherwise it stays locked until the next StartPlayerTurn.
                case WorldStateChangePlayerEnteredExistingCombat worldStateChangePlayerEnteredExistingCombat:
                    if (worldStateChangePlayerEnteredExistingCombat.PlayerEntityHandle == localPlayerUnitHandle &&
                        worldStateChangePlayerEnteredExistingCombat.NewTurnPhase == TurnPhase.PlayerTurn)
                    {
                        // Both conditions are needed. Another player joining adds nothing here,
                        // and the local player joining during any other phase leaves input as it
                        // was until a later StartPlayerTurn.
                        Log.Info(LogGroups.Gameplay, "This player entered an existing combat, and the combat turn phase was PlayerTurn. Unlocking local player input");
                        eventDB.AddEvent(EventOnAbilityBeginTargetingUnlocked.Create());
                        eventDB.AddEvent(EventOnActionFinalizeUnlocked.Create());
                        eventDB.AddEvent(EventOnMovementUnlocked.Create());
                    }
                    break;
                case WorldStateChangeEndTurnAction worldStateChangeEndTurnAction:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeEndTurnAction, EventOnEndTurnRequestSucceeded>.Create(worldStateChangeEndTurnAction));
                    // Other players ending their turn only raise the event. Only the local
                    // player's end-turn locks input and starts awaiting the turn state.
                    if (worldStateChangeEndTurnAction.UnitEntityHandle == localPlayerUnitHandle)
                    {
                        // The end-turn flag is triggered before the lock events are added. Resume
                        // triggers its own separate flag, so ending and resuming are tracked as
                        // two distinct awaited states rather than as one flag toggled back and
                        // forth.
                        systemState.LocalPlayerEndTurnStateAwaitingAction.Trigger(localPlayerUnitHandle);
                        Log.Info(LogGroups.Gameplay, "WorldStateChangeEndTurnAction processed. Ensuring player input is locked");
                        eventDB.AddEvent(EventOnAbilityBeginTargetingLocked.Create());
                        eventDB.AddEvent(EventOnActionFinalizeLocked.Create());
                        eventDB.AddEvent(EventOnMovementLocked.Create());
                    }
                    break;
                case WorldStateChangeResumeTurnAction worldStateChangeResumeTurnAction:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeResumeTurnAction, EventOnResumeTurnSucceeded>.Create(worldStateChangeResumeTurnAction));
                    // This undoes the end-turn lock for the local player only.
                    if (worldStateChangeResumeTurnAction.UnitEntityHandle == localPlayerUnitHandle)
                    {
                        // Triggering the resume flag and then unlocking reverses, for the same
                        // player, the flag and locks set by the end-turn case.
                        systemState.LocalPlayerResumeTurnStateAwaitingAction.Trigger(localPlayerUnitHandle);
                        Log.Info(LogGroups.Gameplay, "WorldStateChangeResumeTurnAction was processed. Unlocking player input");
                        eventDB.AddEvent(EventOnAbilityBeginTargetingUnlocked.Create());
                        eventDB.AddEvent(EventOnActionFinalizeUnlocked.Create());
                        eventDB.AddEvent(EventOnMovementUnlocked.Create());
                    }
                    break;
                // The intent-cleared cases mirror the intent-set cases above and are forwarded for
                // every unit.
                case WorldStateChangeAiActionIntentCleared intentCleared:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAiActionIntentCleared, EventOnAIClearIntent>.Create(intentCleared));
                    break;
                case WorldStateChangeAiActionDirectAttackIntentCleared directIntentCleared:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAiActionDirectAttackIntentCleared, EventOnAIClearDirectAttackIntent>.Create(directIntentCleared));
                    break;
                // The recenter notification is shown only to the player who was moved.
                case WorldStateChangeCombatPlayerRecentered recenterPlayer:
                    if (recenterPlayer.UnitHandle == localPlayerUnitHandle)
                    {
                        // The whole change is wrapped, so the notification listener reads its data
                        // from the change itself.
                        eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCombatPlayerRecentered, EventOnRecenterPlayerNotification>.Create(recenterPlayer));
                    }

                    break;

                case WorldStateChangeCombatZoneAdded combatZoneAdded:
                    // Every added entity type is registered in ClientEntityState before its event
                    // goes out, so listeners can already look the handle up. Each removal case
                    // below unregisters under the same EntityType it was added with.
                    systemState.ClientEntityState.AddEntity(combatZoneAdded.EntityHandle, EntityType.CombatZone);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCombatZoneAdded, EventOnCombatZoneAdded>.Create(combatZoneAdded));
                    break;

                // Decorations follow the same register-then-raise order as combat zones.
                case WorldStateChangeDecorationAdded decorationAdded:
                    systemState.ClientEntityState.AddEntity(decorationAdded.EntityHandle, EntityType.Decoration);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeDecorationAdded, EventOnDecorationAdded>.Create(decorationAdded));
                    break;

                // A totem is tracked both as an entity and in ClientTotemState. TotemRemoved
                // undoes both.
                case WorldStateChangeTotemAdded totemAdded:
                    systemState.ClientEntityState.AddEntity(totemAdded.TotemHandle, EntityType.Totem);
                    // The totem is registered in ClientEntityState first and in ClientTotemState
                    // second, and both happen before its event goes out.
                    systemState.ClientTotemState.AddTotem(totemAdded.TotemHandle);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTotemAdded, EventOnTotemAdded>.Create(totemAdded));
                    break;
                case WorldStateChangeTotemRemoved totemRemoved:
                    // Removal unregisters the entity, drops the totem from ClientTotemState and
                    // only then raises the event, so both records are already gone when listeners
                    // see it.
                    systemState.ClientEntityState.RemoveEntity(totemRemoved.TotemHandle, EntityType.Totem);
                    systemState.ClientTotemState.RemoveTotem(totemRemoved.TotemHandle);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTotemRemoved, EventOnTotemRemoved>.Create(totemRemoved));
                    break;
                // A totem move updates neither registry. Only the event is raised.
                case WorldStateChangeTotemMoved totemMoved:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTotemMoved, EventOnTotemMoved>.Create(totemMoved));
                    break;
                case WorldStateChangeTotemAuraAdded totemAuraAdded:
                    // The Try* calls leave the totem state unchanged when the aura cannot be
                    // applied. The event is sent either way.
                    systemState.ClientTotemState.TryAddUnitTotemAura(totemAuraAdded.TotemHandle, totemAuraAdded.TotemOwnerUnitHandle, totemAuraAdded.TotemAuraData, true);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTotemAuraAdded, EventOnTotemAuraAdded>.Create(totemAuraAdded));
                    break;
                case WorldStateChangeTotemAuraRemoved totemAuraRemoved:
                    // Removal is keyed by the totem handle and the aura data only. The owner unit
                    // passed when the aura was added is not passed here.
                    systemState.ClientTotemState.TryRemoveUnitTotemAura(totemAuraRemoved.TotemHandle, totemAuraRemoved.TotemAuraData);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTotemAuraRemoved, EventOnTotemAuraRemoved>.Create(totemAuraRemoved));
                    break;
                case WorldStateChangeInteractableAdded interactableAdded:
                    systemState.ClientEntityState.AddEntity(interactableAdded.InteractableHandle, EntityType.Interactable);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeInteractableAdded, EventOnInteractableAdded>.Create(interactableAdded));
                    break;
                case WorldStateChangeInteractableRemoved interactableRemoved:
                    // Removal reads the handle from EntityHandle, while the add case reads
                    // InteractableHandle. The EntityType passed must match the one used on add.
                    systemState.ClientEntityState.RemoveEntity(interactableRemoved.EntityHandle, EntityType.Interactable);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeInteractableRemoved, EventOnInteractableRemoved>.Create(interactableRemoved));
                    break;
                case WorldStateChangePickupAdded pickupAdded:
                    systemState.ClientEntityState.AddEntity(pickupAdded.PickupHandle, EntityType.Pickup);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangePickupAdded, EventOnPickupAdded>.Create(pickupAdded));
                    break;
                // Prediction-wrapped changes may arrive as a local prediction and later as the
                // authoritative result. PredictionFlowType is passed through so listeners can tell
                // the two apart. The entity is removed in both flows.
                case WorldStateChangePredictionWrapper<WorldStateChangePickupRemoved> pickupRemoved:
                    systemState.ClientEntityState.RemoveEntity(pickupRemoved.WorldStateChange.PickupHandle, EntityType.Pickup);
                    // The prediction-aware event takes the unwrapped change and its flow type as
                    // separate arguments, unlike the plain wrapper used for changes that arrive
                    // unwrapped.
                    eventDB.AddEvent(EventWorldStateChangeSupportsPrediction<WorldStateChangePickupRemoved, EventOnPickupRemoved>.Create(
                        pickupRemoved.WorldStateChange,
                        pickupRemoved.PredictionFlowType
                    ));
                    break;
                // Activation leaves the pickup registered. Only the removal wrapper above
                // unregisters it.
                case WorldStateChangePickupActivated pickupActivated:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangePickupActivated, EventOnPickupActivated>.Create(pickupActivated));
                    break;
                case WorldStateChangeLootAdded lootAdded:
                    // Loot is the only registration in this switch that passes a third argument to
                    // AddEntity.
                    systemState.ClientEntityState.AddEntity(lootAdded.EntityHandle, EntityType.Loot, true);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeLootAdded, EventOnLootAdded>.Create(lootAdded));
                    break;
                case WorldStateChangeLootRemoved lootRemoved:
                    systemState.ClientEntityState.RemoveEntity(lootRemoved.LootHandle, EntityType.Loot);
                    // Removal reads LootHandle while the add case reads EntityHandle. Both use
                    // EntityType.Loot.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeLootRemoved, EventOnLootRemoved>.Create(lootRemoved));
                    break;

                // Adding a unit raises no event here. It only releases this system's hold on
                // spawning the unit's controller.
                case WorldStateChangeUnitAdded unitAdded:
                    // Passing false lifts only the spawning delay held under
                    // SystemId.EventOrchestration for this handle. This call does not change
                    // delays held under other system ids.
                    unityEntitiesSystem.SetDelayEntityControllerSpawningForSystem(SystemId.EventOrchestration, unitAdded.EntityHandle, false);
                    break;
                // The unit is first dropped from both client registries and the removal event is
                // sent. It is then marked dead or dying, so any move, rotate or teleport still
                // queued for the handle is skipped.
                case WorldStateChangeUnitRemoved unitRemoved:
                    systemState.ClientEntityState.RemoveEntity(unitRemoved.EntityHandle, EntityType.Unit);
                    systemState.ClientUnitState.RemoveUnit(unitRemoved.EntityHandle);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitRemoved, EventOnUnitRemoved>.Create(unitRemoved));
                    systemState.UnitDeadOrDying.Trigger(unitRemoved.EntityHandle);

                    break;
                // Character class set and character sheet loaded are forwarded without touching
                // client unit state. The class-selected case further down is the one that
                // refreshes HP and shield.
                case WorldStateChangeCharacterClassSet characterClassSet:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCharacterClassSet, EventOnCharacterClassSet>.Create(characterClassSet));
                    break;
                case WorldStateChangeCharacterSheetLoaded characterSheetLoaded:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCharacterSheetLoaded, EventOnUnitCharacterSheetLoaded>.Create(characterSheetLoaded));
                    break;
                // A stage chunk is only registered. No event is raised for it.
                case WorldStateChangeStageChunkAdded stageChunkAdded:
                    systemState.ClientEntityState.AddEntity(stageChunkAdded.EntityHandle, EntityType.StageChunk);
                    break;
                // Catch-all for entity-added changes not matched by an earlier case. A new entity
                // kind needs its own case placed above this one, or its entity is never registered
                // and this error is logged.
                case WorldStateChangeEntityAdded entityAdded:
                    // GetType on the original change reports its concrete type, which is what
                    // identifies the kind of entity that went unhandled.
                    Log.Error(LogGroups.Gameplay, $"Entity ({entityAdded.EntityHandle}) of type ({worldStateChange.GetType()}) was created but entity type is not handled by {nameof(EventOrchestrationSystem)}");
                    break;

                // The exit is recorded for every unit, but only the local player's exit changes
                // input. Movement is freed for exploring, while abilities and targeting stay
                // locked until the next fight's player turn.
                case WorldStateChangeUnitExitCombat worldStateChangeUnitExitCombat:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitExitCombat, EventOnUnitExitCombat>.Create(worldStateChangeUnitExitCombat));
                    // The in-combat flag is cleared in ClientUnitState for every exiting unit,
                    // whether or not it is the local player.
                    systemState.ClientUnitState.TrySetUnitIsInCombat(worldStateChangeUnitExitCombat.UnitEntityHandle, false, false);

                    if (worldStateChangeUnitExitCombat.UnitEntityHandle == localPlayerUnitHandle)
                    {
                        Log.Info(LogGroups.Gameplay, "This player exited combat. Unlocking local player movement. Locking abilities and targeting");
                        // Movement is unlocked first, then targeting and action finalize are
                        // locked. Example: a player who leaves a fight in the middle of their turn
                        // can walk but cannot cast until a later player turn unlocks them.
                        eventDB.AddEvent(EventOnMovementUnlocked.Create());
                        eventDB.AddEvent(EventOnAbilityBeginTargetingLocked.Create());
                        eventDB.AddEvent(EventOnActionFinalizeLocked.Create());

                        // Clearing the local player's waits on exit means nothing keeps waiting on
                        // an ability or move animation that began in the fight.
                        systemState.ClearUnitAnimationWaitState(worldStateChangeUnitExitCombat.UnitEntityHandle);
                    }
                    break;
                case WorldStateChangeUnitDeath worldStateChangeUnitDeath:
                    // The death event is raised before the unit is marked dead or dying.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitDeath, EventOnUnitDied>.Create(worldStateChangeUnitDeath));

                    // The unit is marked before the local-player check, so its later movement
                    // changes are dropped for every client.
                    systemState.UnitDeadOrDying.Trigger(worldStateChangeUnitDeath.UnitEntityHandle);
                    if (localPlayerUnitHandle == worldStateChangeUnitDeath.UnitEntityHandle)
                    {
                        // Movement is unlocked on death. This is the only input the dead local
                        // player gets back here.
                        Log.Info(LogGroups.Gameplay, "This player died. Unlocking local player movement");
                        eventDB.AddEvent(EventOnMovementUnlocked.Create());

                        // Only the local player's death clears animation waits here. For other
                        // units, only the dead-or-dying flag is set.
                        systemState.ClearUnitAnimationWaitState(worldStateChangeUnitDeath.UnitEntityHandle);
                    }
                    break;
                // The run is ended before the event is raised, so listeners see the end-run state
                // already requested.
                case WorldStateChangePlayersDead worldStateChangeAllPlayerUnitsDead:
                    eventDB.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.EndRun, GameStateParamsNone.ImmutableInst)));
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangePlayersDead, EventOnPlayersDead>.Create(worldStateChangeAllPlayerUnitsDead));
                    break;
                case WorldStateChangeAbandonRunParty worldStateChangeAbandonRunParty:
                    // Abandoning requests the same EndRun state as a party wipe but raises no
                    // abandon event of its own.
                    eventDB.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.EndRun, GameStateParamsNone.ImmutableInst)));
                    break;
                case WorldStateChangePartyRankChanged worldStateChangePartyRankChanged:
                    // Rank changes for other party members are ignored by this client.
                    if (worldStateChangePartyRankChanged.EntityHandle == localPlayerUnitHandle)
                    {
                        eventDB.AddEvent(EventWorldStateChange<WorldStateChangePartyRankChanged, EventOnPartyRankChanged>.Create(worldStateChangePartyRankChanged));
                    }

                    break;

                case WorldStateChangeUnitRespawned worldStateChangeUnitRespawned:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitRespawned, EventOnUnitRespawned>.Create(worldStateChangeUnitRespawned));
                    // A respawned unit is added to the client unit state again with its new HP and
                    // shield. Removal or death had already dropped it.
                    systemState.ClientUnitState.AddUnit(worldStateChangeUnitRespawned.UnitEntityHandle, worldStateChangeUnitRespawned.HpEnergyShield, worldStateChangeUnitRespawned.IsInActiveCombat, true);
                    break;

                // Life points and corruption are forwarded with no ClientUnitState update and no
                // local-player check.
                case WorldStateChangeLifePointsUpdated worldStateChangeLifePointsUpdated:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeLifePointsUpdated, EventOnLifePointsUpdated>.Create(worldStateChangeLifePointsUpdated));
                    break;

                case WorldStateChangeCorruptionUpdated worldStateChangeCorruptionUpdated:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCorruptionUpdated, EventOnCorruptionUpdated>.Create(worldStateChangeCorruptionUpdated));
                    break;

                case WorldStateChangeModifyHpEnergyShieldStat hpEnergyShieldStatWorldStateChange:
                    // The HP and shield snapshot from the change is written into ClientUnitState
                    // before the event, the same update-then-raise order used for damage, so
                    // listeners read the new values.
                    systemState.ClientUnitState.TrySetUnitHpEnergyShield(
                        hpEnergyShieldStatWorldStateChange.UnitEntityHandle,
                        hpEnergyShieldStatWorldStateChange.HpEnergyShield,
                        true
                    );
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeModifyHpEnergyShieldStat, EventOnUnitHpEnergyShieldStatChanged>.Create(hpEnergyShieldStatWorldStateChange));
                    break;
                case WorldStateChangeDamageUnit damageUnitWorldStateChange:
                    // Client unit HP is updated before the damage event, so listeners read the
                    // value after the hit.
                    systemState.ClientUnitState.TryDamageUnit(damageUnitWorldStateChange);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeDamageUnit, EventOnUnitDamaged>.Create(damageUnitWorldStateChange));
                    break;
                case WorldStateChangePredictionWrapper<WorldStateChangeHealUnit> healUnitWorldStateChange:
                    // Heals are prediction-wrapped, so TryHealUnit runs once for each flow that
                    // arrives: once for a local prediction and again for the authoritative change
                    // when both come in.
                    systemState.ClientUnitState.TryHealUnit(healUnitWorldStateChange.WorldStateChange);
                    eventDB.AddEvent(EventWorldStateChangeSupportsPrediction<WorldStateChangeHealUnit, EventOnUnitHealed>.Create(
                        healUnitWorldStateChange.WorldStateChange,
                        healUnitWorldStateChange.PredictionFlowType
                    ));
                    break;
                case WorldStateChangeAddEnergyShieldToUnit addEnergyShieldToUnitWorldStateChange:
                    // Shield gains also update the client unit before the event, matching the
                    // damage and heal cases.
                    systemState.ClientUnitState.TryAddEnergyShield(addEnergyShieldToUnitWorldStateChange);
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAddEnergyShieldToUnit, EventOnUnitGainedEnergyShield>.Create(addEnergyShieldToUnitWorldStateChange));
                    break;
                case WorldStateChangeUnitInteractabilityStateChanged unitInteractabilityStateChanged:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitInteractabilityStateChanged, EventOnUnitInteractabilityStateChanged>.Create(unitInteractabilityStateChanged));
                    break;
                case WorldStateChangeModifyResource modifyResourceWorldStateChange:
                    // Resource changes are only forwarded. ClientUnitState is not updated for
                    // them.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeModifyResource, EventOnUnitResourceModified>.Create(modifyResourceWorldStateChange));
                    break;
                case WorldStateChangeModifyStat modifyStatWorldStateChange:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeModifyStat, EventOnUnitStatModified>.Create(modifyStatWorldStateChange));
                    // A stat notification is shown only when the change asks for one and concerns
                    // the local player.
                    if (modifyStatWorldStateChange.SendNotification &&
                        modifyStatWorldStateChange.UnitEntityHandle == localPlayerUnitHandle)
                    {
                        // The difference is shown with a leading "+". A stat going from 5 to 8
                        // shows "+3" followed by the localized stat name.
                        int deltaValueFromStat = modifyStatWorldStateChange.NewValue - modifyStatWorldStateChange.OldValue;
                        StatData statData;
                        // If no StatData exists for the guid, the notification is skipped but the
                        // stat event has already been sent.
                        if (assetLibrary.TryGetData(modifyStatWorldStateChange.StatDataGuid, out statData))
                        {
                            // The notification is tied to the unit whose stat changed, which is
                            // the local player in this branch.
                            eventDB.AddEvent(EventGenericNotification.Create(
                                modifyStatWorldStateChange.UnitEntityHandle,
                                $"+{deltaValueFromStat} {localizationRo.Localize(statData.NameKey)}", false
                            ));
                        }
                    }
                    break;
                case WorldStateChangeSinglePlayerRankModified worldStateChangeSinglePlayerRankModified:
                    // Single-player rank changes go to every client, unlike party rank changes,
                    // which are filtered to the local player.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeSinglePlayerRankModified, EventOnSinglePlayerRankModified>.Create(worldStateChangeSinglePlayerRankModified));
                    break;
                case WorldStateChangeModifyAbilityCooldowns modifyAbilityCooldownsWorldStateChange:
                    // Cooldown, crit-rolled and crit-consumed changes are forwarded for every unit
                    // without touching client state.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeModifyAbilityCooldowns, EventOnUnitAbilityCooldownsModified>.Create(modifyAbilityCooldownsWorldStateChange));
                    break;
                case WorldStateChangeUnitRolledCritForAbility unitRolledCritForAbilityWorldStateChange:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitRolledCritForAbility, EventOnUnitRolledCritForAbility>.Create(unitRolledCritForAbilityWorldStateChange));
                    break;
                case WorldStateChangeUnitConsumedCritForAbility unitConsumedCritForAbilityWorldStateChange:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitConsumedCritForAbility, EventOnUnitConsumedCritForAbility>.Create(unitConsumedCritForAbilityWorldStateChange));
                    break;
                case WorldStateChangeAddedXP addedXPWorldStateChange:
                    // XP additions are forwarded for every unit with no local-player check.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAddedXP, EventOnXPAdded>.Create(addedXPWorldStateChange));
                    break;
                case WorldStateChangePredictionWrapper<WorldStateChangeAddCurrencyToUnit> addCurrencyToUnitWorldStateChange:
                    // Currency gains are prediction-wrapped, so the same gain may reach listeners
                    // once predicted and once authoritative, told apart by the flow type. No
                    // client state is updated here.
                    eventDB.AddEvent(EventWorldStateChangeSupportsPrediction<WorldStateChangeAddCurrencyToUnit, EventOnUnitGainedCurrency>.Create(
                        addCurrencyToUnitWorldStateChange.WorldStateChange,
                        addCurrencyToUnitWorldStateChange.PredictionFlowType
                    ));
                    break;
                case WorldStateChangePlayerRecordLootPackOpened worldStateChangePlayerRecordLootPackOpened:
                    // A loot pack opening is shown only to its owner.
                    if (worldStateChangePlayerRecordLootPackOpened.OwnerUnitHandle == localPlayerUnitHandle)
                    {
                        eventDB.AddEvent(EventWorldStateChange<WorldStateChangePlayerRecordLootPackOpened, EventOnPlayerRecordLootPackOpened>.Create(worldStateChangePlayerRecordLootPackOpened));
                    }
                    break;

                case WorldStateChangeUnitConsumedEquipment unitConsumedEquipmentChange:
                    // Consumed equipment is forwarded for every unit.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitConsumedEquipment, EventOnUnitConsumedEquipment>.Create(unitConsumedEquipmentChange));
                    break;

                case WorldStateChangeUnitAddStatusEffectStacks addStatusEffectStacks:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitAddStatusEffectStacks, EventOnUnitStatusEffectStacksAdded>.Create(addStatusEffectStacks));
                    // A channeled effect counts as newly added only when its new stack count
                    // equals the stacks just added, meaning the unit had none before. For example,
                    // 0 plus 3 gives 3 == 3, while 2 plus 3 gives 5 != 3.
                    if (addStatusEffectStacks.StatusEffectData.IsChanneled && addStatusEffectStacks.NewStacksValue == addStatusEffectStacks.StacksAdded)
                    {
                        eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitAddStatusEffectStacks, EventOnUnitChanneledStatusEffectAdded>.Create(addStatusEffectStacks));
                    }
                    // The numerator and denominator come back as nullable ints for the target
                    // unit. They are passed unchanged into TryModifyUnitStatusEffect.
                    StatusEffectHelper.GetNumeratorDenominatorInformation(
                        addStatusEffectStacks.StatusEffectData, addStatusEffectStacks.TargetUnitEntityHandle, worldStateRo, assetLibrary,
                        out int? addNumerator, out int? addDenominator
                    );
                    int? stacksAfterAdd = addStatusEffectStacks.StatusEffectData.CreateNewInstancePerUnit ?
                        StatusEffectHelper.GetSumOfAllStackInstances(addStatusEffectStacks.StatusEffectData, addStatusEffectStacks.TargetUnitEntityHandle, worldStateRo) :
                        addStatusEffectStacks.NewStacksValue;
                    // Added stacks go in as a positive delta. Popups are suppressed for additions
                    // only.
                    systemState.ClientUnitState.TryModifyUnitStatusEffect(
                        addStatusEffectStacks.TargetUnitEntityHandle,
                        addStatusEffectStacks.CasterUnitEntityHandle,
                        addStatusEffectStacks.StatusEffectInstanceHandle,
                        addStatusEffectStacks.StatusEffectData,
                        addStatusEffectStacks.StacksAdded,
                        addNumerator, addDenominator,
                        expectToFind: true
                    );
                    break;

                case WorldStateChangeUnitRemoveStatusEffectStacks removeStatusEffectStacks:
                    // Removals raise the stacks event first and the channeled-removed event
                    // second, the same order used for additions.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitRemoveStatusEffectStacks, EventOnUnitStatusEffectStacksRemoved>.Create(removeStatusEffectStacks));
                    // A channeled effect counts as removed only once its stacks reach zero.
                    // Partial removals raise just the stacks event.
                    if (removeStatusEffectStacks.StatusEffectData.IsChanneled && removeStatusEffectStacks.NewStacksValue == 0)
                    {
                        eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitRemoveStatusEffectStacks, EventOnUnitChanneledStatusEffectRemoved>.Create(removeStatusEffectStacks));
                    }
                    StatusEffectHelper.GetNumeratorDenominatorInformation(
                        removeStatusEffectStacks.StatusEffectData, removeStatusEffectStacks.TargetUnitEntityHandle, worldStateRo, assetLibrary,
                        out int? removeNumerator, out int? removeDenominator
                    );
                    int? stacksAfterRemove = removeStatusEffectStacks.StatusEffectData.CreateNewInstancePerUnit ?
                        StatusEffectHelper.GetSumOfAllStackInstances(removeStatusEffectStacks.StatusEffectData, removeStatusEffectStacks.TargetUnitEntityHandle, worldStateRo) :
                        removeStatusEffectStacks.NewStacksValue;
                    // The delta is negated: removing 2 stacks passes -2. expectToFind is left at
                    // its default, while the add case passes true.
                    systemState.ClientUnitState.TryModifyUnitStatusEffect(
                        removeStatusEffectStacks.TargetUnitEntityHandle,
                        removeStatusEffectStacks.CasterUnitEntityHandle,
                        removeStatusEffectStacks.StatusEffectInstanceHandle,
                        removeStatusEffectStacks.StatusEffectData,
                        -removeStatusEffectStacks.StacksRemoved,
                        removeNumerator, removeDenominator
                    );
                    break;

                case WorldStateChangeUnitStatusEffectAction worldStateChangeUnitStatusEffectAction:
                    // A WorldStateChangeUnitFinishStatusEffectAction never reaches this case,
                    // because its own empty case appears earlier in the switch.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitStatusEffectAction, EventOnUnitStatusEffectAction>.Create(worldStateChangeUnitStatusEffectAction));
                    break;

                case WorldStateChangeArtifactAdded worldStateChangeArtifactAdded:
                    // Artifact, level-up and friendship changes go to every client without a
                    // local-player check.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeArtifactAdded, EventOnArtifactAdded>.Create(worldStateChangeArtifactAdded));
                    break;

                case WorldStateChangeLevelUp worldStateChangeLeveledUp:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeLevelUp, EventOnLeveledUp>.Create(worldStateChangeLeveledUp));
                    break;

                case WorldStateChangeFriendshipPointsChanged worldStateChangeFriendshipPointsChanged:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeFriendshipPointsChanged, EventOnFriendshipPointsChanged>.Create(worldStateChangeFriendshipPointsChanged));
                    break;

                case WorldStateChangeFriendshipLevelIncreased evt:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeFriendshipLevelIncreased, EventOnFriendshipLevelIncreased>.Create(evt));
                    break;

                case WorldStateChangePredictionWrapper<WorldStateChangeEntityInteractionState> worldStateChangePredictionWrapper:
                    // Local-mode interaction changes are meant only for their instigator. Other
                    // clients drop them, while changes in other modes go to everyone.
                    if (worldStateChangePredictionWrapper.WorldStateChange.SynchronizationMode == InteractionStateMachine.SynchronizationMode.InstancedForLocalClient &&
                        worldStateChangePredictionWrapper.WorldStateChange.EntityHandleInstigator != localPlayerUnitHandle)
                    {
                        // This break leaves the switch, so a filtered change raises no interaction
                        // event at all.
                        break;
                    }
                    // Changes that pass the filter keep their flow type, so a predicted
                    // interaction state and its authoritative repeat can be told apart.
                    eventDB.AddEvent(EventWorldStateChangeSupportsPrediction<WorldStateChangeEntityInteractionState, EventOnEntityInteractionStateChange>.Create(
                        worldStateChangePredictionWrapper.WorldStateChange,
                        worldStateChangePredictionWrapper.PredictionFlowType
                    ));
                    break;

                case WorldStateChangeTriggerOpenUIScreenForInteractable worldStateChangeTriggerOpenUIScreenForInteractable:
                    // This case and the next three interactable triggers each forward only when
                    // PlayerUnitHandle is the local player. Otherwise the change adds nothing on
                    // this client.
                    if (worldStateChangeTriggerOpenUIScreenForInteractable.PlayerUnitHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTriggerOpenUIScreenForInteractable, EventOnTriggerOpenUIScreenForInteractable>.Create(worldStateChangeTriggerOpenUIScreenForInteractable));
                    break;
                case WorldStateChangeTriggerSetWorldStateForInteractable worldStateChangeTriggerSetWorldStateForInteractable:
                    if (worldStateChangeTriggerSetWorldStateForInteractable.PlayerUnitHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTriggerSetWorldStateForInteractable, EventOnTriggerSetWorldStateForInteractable>.Create(worldStateChangeTriggerSetWorldStateForInteractable));
                    break;
                case WorldStateChangeTriggerUpdateQuestAndDialogueVisibilityForInteractable worldStateChangeTriggerUpdateQuestAndDialogueVisibilityForInteractable:
                    if (worldStateChangeTriggerUpdateQuestAndDialogueVisibilityForInteractable.PlayerUnitHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTriggerUpdateQuestAndDialogueVisibilityForInteractable, EventOnTriggerUpdateQuestAndDialogueVisibilityForInteractable>.Create(worldStateChangeTriggerUpdateQuestAndDialogueVisibilityForInteractable));
                    break;
                case WorldStateChangeTriggerUpdateUnlockVisibilityForInteractable worldStateChangeTriggerUpdateUnlockVisibilityForInteractable:
                    if (worldStateChangeTriggerUpdateUnlockVisibilityForInteractable.PlayerUnitHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTriggerUpdateUnlockVisibilityForInteractable, EventOnTriggerUpdateUnlockVisibilityForInteractable>.Create(worldStateChangeTriggerUpdateUnlockVisibilityForInteractable));
                    break;
                case WorldStateChangeGenericInteractableChoiceFinished worldStateChangeGenericInteractableChoiceFinished:
                    // Generic choice finished, chunk choice availability, villain vote and daily
                    // challenge refresh changes have no player filter and reach every client.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeGenericInteractableChoiceFinished, EventOnGenericInteractableChoiceFinished>.Create(worldStateChangeGenericInteractableChoiceFinished));
                    break;
                case WorldStateChangeChunkChoiceAvailable worldStateChangeChunkChoiceAvailable:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeChunkChoiceAvailable, EventOnChunkChoiceAvailable>.Create(worldStateChangeChunkChoiceAvailable));
                    break;
                case WorldStateChangeChunkChoiceUnavailable worldStateChangeChunkChoiceUnavailable:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeChunkChoiceUnavailable, EventOnChunkChoiceUnavailable>.Create(worldStateChangeChunkChoiceUnavailable));
                    break;
                case WorldStateChangeVillainVoteFinished worldStateChangeVilliainVoteFinished:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeVillainVoteFinished, EventOnVillainVoteFinished>.Create(worldStateChangeVilliainVoteFinished));
                    break;
                case WorldStateChangeActiveDailyChallengesRefreshed worldStateChangeActiveDailyChallengesRefreshed:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeActiveDailyChallengesRefreshed, EventOnActiveDailyChallengesRefreshed>.Create(worldStateChangeActiveDailyChallengesRefreshed));
                    break;
                case WorldStateChangeTriggerTurnInDialogueForQuest worldStateChangeTriggerTurnInDialogueForQuest:
                    // Quest and dialogue prompts below open UI, so each one is shown only on the
                    // player it names.
                    if (worldStateChangeTriggerTurnInDialogueForQuest.PlayerUnitHandle != localPlayerUnitHandle) break;
                    // The turn-in prompt is built from the interactable and the quest ready to
                    // turn in, rather than by wrapping the whole change.
                    eventDB.AddEvent(EventPromptTurnInQuest.Create(worldStateChangeTriggerTurnInDialogueForQuest.InteractableHandle, worldStateChangeTriggerTurnInDialogueForQuest.QuestReadyToTurnIn));
                    break;
                case WorldStateChangePredictionWrapper<WorldStateChangeTriggerStartDialogueForQuest> worldStateChangeTriggerStartDialogueForQuest:
                    if (worldStateChangeTriggerStartDialogueForQuest.WorldStateChange.PlayerUnitHandle != localPlayerUnitHandle) break;
                    // Unlike the turn-in prompt, the start prompt passes IsFollowUp and
                    // PredictionFlowType through, so a predicted prompt and its authoritative
                    // repeat stay distinguishable.
                    eventDB.AddEvent(EventPromptStartQuest.Create(
                        worldStateChangeTriggerStartDialogueForQuest.WorldStateChange.InteractableHandle,
                        worldStateChangeTriggerStartDialogueForQuest.WorldStateChange.QuestReadyToAccept,
                        worldStateChangeTriggerStartDialogueForQuest.WorldStateChange.IsFollowUp,
                        worldStateChangeTriggerStartDialogueForQuest.PredictionFlowType
                    ));
                    break;
                case WorldStateChangeTriggerAwaitedDialogueForQuest worldStateChangeTriggerAwaitedDialogueForQuest:
                    if (worldStateChangeTriggerAwaitedDialogueForQuest.PlayerUnitHandle != localPlayerUnitHandle) break;
                    // The awaited dialogue passes the interactable, the dialogue data and InkKnot
                    // straight through from the change.
                    eventDB.AddEvent(EventTriggerSpecificNpcDialogue.Create(
                    worldStateChangeTriggerAwaitedDialogueForQuest.InteractableHandle,
                    worldStateChangeTriggerAwaitedDialogueForQuest.NpcDialogueEventData,
                    worldStateChangeTriggerAwaitedDialogueForQuest.InkKnot
                    ));
                    break;
                case WorldStateChangeTriggerDialogueForInteractable triggerDialogue:
                    if (triggerDialogue.PlayerUnitHandle != localPlayerUnitHandle) break;
                    // The dialogue type is fixed to Interact here rather than read from the
                    // change.
                    eventDB.AddEvent(EventTriggerNpcDialogue.Create(
                        triggerDialogue.InteractableHandle,
                        EventTriggerNpcDialogue.TriggeredDialogType.Interact
                    ));
                    break;
                case WorldStateChangeTriggerPartyStartVoteForInteractable worldStateChangeTriggerPartyStartVoteForInteractable:
                    if (worldStateChangeTriggerPartyStartVoteForInteractable.PlayerUnitHandle != localPlayerUnitHandle) break;
                    // A party vote start is shown only to the player who triggered it.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTriggerPartyStartVoteForInteractable, EventOnTriggerPartyStartVoteForInteractable>.Create(worldStateChangeTriggerPartyStartVoteForInteractable));
                    break;
                case WorldStateChangeNewRunVoteFinished worldStateChangeNewRunVoteFinished:
                    // The local check comes before both events, so another player's vote finishing
                    // neither raises the event nor disables input on this client.
                    if (worldStateChangeNewRunVoteFinished.PlayerHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeNewRunVoteFinished, EventOnNewRunVoteFinished>.Create(worldStateChangeNewRunVoteFinished));
                    // After the new-run vote finishes, this player's input is disabled until the
                    // run is created. A creation failure turns input back on.
                    eventDB.AddEvent(EventRequestInputEnabled.Create(false));
                    break;
                case WorldStateChangeRunCreationFailed worldStateChangeRunCreationFailed:
                    if (worldStateChangeRunCreationFailed.PlayerHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeRunCreationFailed, EventOnRunCreationFailed>.Create(worldStateChangeRunCreationFailed));
                    // Re-enabling input pairs with the disable sent when the new-run vote
                    // finished. Both go only to the named player.
                    eventDB.AddEvent(EventRequestInputEnabled.Create(true));
                    break;

                case WorldStateChangeChannelingStarted worldStateChangeChannelingStarted:
                    // Channeling start and stop are forwarded for every unit.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeChannelingStarted, EventOnChannelingStarted>.Create(worldStateChangeChannelingStarted));
                    break;

                case WorldStateChangePlayAudioVoDialogueEvent playAudioVoDilalogueEvent:
                    // Only the Guid is taken from the change. The audio event does not wrap the
                    // change itself.
                    eventDB.AddEvent(EventPlayAudioVoDialogueEvent.Create(playAudioVoDilalogueEvent.Guid));
                    break;

                case WorldStateChangeChannelingStopped worldStateChangeChannelingStopped:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeChannelingStopped, EventOnChannelingStopped>.Create(worldStateChangeChannelingStopped));
                    break;
                case WorldStateChangeAbilityDrafted abilityDrafted:
                    // Drafting and ascending an ability are forwarded for every unit, with no
                    // notification.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAbilityDrafted, EventOnAbilityDrafted>.Create(abilityDrafted));
                    break;
                case WorldStateChangeAbilityAscended abilityAscended:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAbilityAscended, EventOnAbilityAscended>.Create(abilityAscended));
                    break;
                case WorldStateChangeAbilityUpgraded abilityUpgraded:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAbilityUpgraded, EventOnAbilityUpgraded>.Create(abilityUpgraded));
                    // Only the upgrading player sees the "+" notification with the localized
                    // upgrade name.
                    if (abilityUpgraded.SourceEntityHandle == localPlayerUnitHandle)
                    {
                        // The notification is tied to SourceEntityHandle, which equals the local
                        // player in this branch. The trailing false matches the one passed by the
                        // stat notification.
                        eventDB.AddEvent(EventGenericNotification.Create(
                            abilityUpgraded.SourceEntityHandle,
                            $"+{localizationRo.Localize(abilityUpgraded.AbilityUpgradeData.NameKey)}", false
                        ));
                    }
                    break;
                case WorldStateChangeAbilityUnlocked abilityUnlocked:
                    // Ability and item unlocks are forwarded for every unit.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeAbilityUnlocked, EventOnAbilityUnlocked>.Create(abilityUnlocked));
                    break;
                case WorldStateChangeItemUnlocked itemUnlocked:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeItemUnlocked, EventOnItemUnlocked>.Create(itemUnlocked));
                    break;
                // Each draft start opens the upgrade draft screen only for the drafting player.
                // The handle field differs per change type.
                case WorldStateChangeAbilityUpgradeDraftStarted worldStateChangeAbilityUpgradeDraftStarted:
                    if (worldStateChangeAbilityUpgradeDraftStarted.SourceEntityHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventOpenUpgradeDraftScreen.Create(worldStateChangeAbilityUpgradeDraftStarted));
                    break;
                case WorldStateChangePassiveUpgradeDraftStarted worldStateChangePassiveUpgradeDraftStarted:
                    // Every draft-start change, including the item and ascension drafts below,
                    // opens the same upgrade draft screen and hands Create the whole change.
                    if (worldStateChangePassiveUpgradeDraftStarted.SourceEntityHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventOpenUpgradeDraftScreen.Create(worldStateChangePassiveUpgradeDraftStarted));
                    break;
                case WorldStateChangeAbilityUnlockForRunDraftStarted worldStateChangeAbilityUnlockForRunDraftStarted:
                    if (worldStateChangeAbilityUnlockForRunDraftStarted.DraftingUnitHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventOpenUpgradeDraftScreen.Create(worldStateChangeAbilityUnlockForRunDraftStarted));
                    break;
                case WorldStateChangeCheatAbilityUnlockForRunDraftStarted worldStateChangeCheatAbilityUnlockForRunDraftStarted:
                    if (worldStateChangeCheatAbilityUnlockForRunDraftStarted.DraftingUnitHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventOpenUpgradeDraftScreen.Create(worldStateChangeCheatAbilityUnlockForRunDraftStarted));
                    break;
                case WorldStateChangeItemDraftQuestRewardAvailable worldStateChangItemDraftQuestRewardAvailable:
                    // The quest reward draft notice is forwarded only to its player, as an event
                    // rather than by opening the draft screen.
                    if (worldStateChangItemDraftQuestRewardAvailable.PlayerUnitHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeItemDraftQuestRewardAvailable, EventOnItemDraftQuestRewardAvailable>.Create(worldStateChangItemDraftQuestRewardAvailable));
                    break;
                case WorldStateChangeItemDraftStarted worldStateChangeItemDraftStarted:
                    // Item draft start reads PlayerEntityHandle, while the end and update cases
                    // read PlayerUnitHandle.
                    if (worldStateChangeItemDraftStarted.PlayerEntityHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventOpenUpgradeDraftScreen.Create(worldStateChangeItemDraftStarted));
                    break;
                case WorldStateChangeItemDraftEnded worldStateChangeItemDraftEnded:
                    if (worldStateChangeItemDraftEnded.PlayerUnitHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeItemDraftEnded, EventOnItemDraftComplete>.Create(worldStateChangeItemDraftEnded));
                    // The draft-complete event is raised before the screen is told to close.
                    eventDB.AddEvent(EventCloseUpgradeDraftScreen.Create(worldStateChangeItemDraftEnded.PlayerUnitHandle));
                    break;
                case WorldStateChangeVestigeModificationEnded worldStateChangeVestigeModificationEnded:
                    if (worldStateChangeVestigeModificationEnded.PlayerUnitHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeVestigeModificationEnded, EventOnVestigeModificationEnded>.Create(worldStateChangeVestigeModificationEnded));
                    // The swap screen closes when a vestige modification ends. A continued
                    // modification leaves it open.
                    eventDB.AddEvent(EventCloseSwapScreen.Create(localPlayerUnitHandle, false));
                    break;
                case WorldStateChangeVestigeModificationContinued worldStateChangeVestigeModificationContinued:
                    if (worldStateChangeVestigeModificationContinued.PlayerUnitHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeVestigeModificationContinued, EventOnVestigeModificationContinued>.Create(worldStateChangeVestigeModificationContinued));
                    break;
                case WorldStateChangeItemDraftUpdated worldStateChangeItemDraftUpdated:
                    if (worldStateChangeItemDraftUpdated.PlayerUnitHandle != localPlayerUnitHandle) break;
                    // Draft updates go only to the drafting player.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeItemDraftUpdated, EventOnItemDraftUpdated>.Create(worldStateChangeItemDraftUpdated));
                    break;
                case WorldStateChangeItemDrafted worldStateChangeItemDrafted:
                    // Unlike the other draft changes, a drafted item is forwarded for every
                    // player.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeItemDrafted, EventOnItemDrafted>.Create(worldStateChangeItemDrafted));
                    break;
                case WorldStateChangeAbilityAscensionDraftStarted worldStateChangeAscensionDraftStarted:
                    if (worldStateChangeAscensionDraftStarted.PlayerUnitHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventOpenUpgradeDraftScreen.Create(worldStateChangeAscensionDraftStarted));
                    break;
                case WorldStateChangeSeaBreachStarted worldStateChangeSeaBreachStarted:
                    if (worldStateChangeSeaBreachStarted.PlayerUnitHandle != localPlayerUnitHandle) break;
                    // The open-screen event is itself the wrapped event type, so the sea breach
                    // screen receives the change data directly.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeSeaBreachStarted, EventOpenSeaBreachScreen>.Create(worldStateChangeSeaBreachStarted));
                    break;
                case WorldStateChangeSeaBreachEventChoiceTriggered worldStateChangeSeaBreachEventChoiceTriggered:
                    if (worldStateChangeSeaBreachEventChoiceTriggered.PlayerUnitHandle != localPlayerUnitHandle) break;
                    // Choice triggers reach only the player who made them.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeSeaBreachEventChoiceTriggered, EventOnSeaBreachEventChoiceTriggered>.Create(worldStateChangeSeaBreachEventChoiceTriggered));
                    break;
                case WorldStateChangeSeaBreachComplete worldStateChangeSeaBreachComplete:
                    if (worldStateChangeSeaBreachComplete.PlayerUnitHandle != localPlayerUnitHandle) break;
                    // The sea breach screen is closed before its completion event is raised.
                    eventDB.AddEvent(EventCloseSeaBreachScreen.Create(localPlayerUnitHandle));
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeSeaBreachComplete, EventOnSeaBreachComplete>.Create(worldStateChangeSeaBreachComplete));
                    break;
                case WorldStateChangeStageObjectivesComplete worldStateChanged:
                    // Stage objective completion and inventory updates are forwarded to every
                    // client.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeStageObjectivesComplete, EventOnStageObjectivesComplete>.Create(worldStateChanged));
                    break;
                case WorldStateChangeInventoryUpdatedAfterItemRemoval inventoryUpdated:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeInventoryUpdatedAfterItemRemoval, EventOnInventoryUpdatedAfterItemRemoval>.Create(inventoryUpdated));
                    break;
                case WorldStateChangePlayerRecordUpdated updated:
                    // Player record updates, trinket unlock updates and record patches are
                    // per-player, and they reach only the local player.
                    if (updated.PlayerUnitHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangePlayerRecordUpdated, EventOnPlayerRecordUpdated>.Create(updated));
                    break;
                case WorldStateChangeTrinketsUnlockedUpdated updated:
                    if (updated.PlayerUnitHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTrinketsUnlockedUpdated, EventOnTrinketsUnlockedUpdated>.Create(updated));
                    break;
                case WorldStateChangePlayerRecordPatchApplied applied:
                    if (applied.PlayerUnitHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangePlayerRecordPatchApplied, EventOnPlayerRecordPatchApplied>.Create(applied));
                    break;
                case WorldStateChangeQuestStarted questStarted:
                    // Quest start, turn-in, update, dirty and tracking changes reach every client.
                    // Quest failure is the only quest change that checks the local player.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeQuestStarted, EventOnQuestStarted>.Create(questStarted));
                    break;
                case WorldStateChangeQuestTurnedIn questTurnedInEvent:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeQuestTurnedIn, EventOnQuestTurnedIn>.Create(questTurnedInEvent));
                    break;
                case WorldStateChangeQuestFailed questStateChangeFailed:
                    if (questStateChangeFailed.PlayerEntityHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeQuestFailed, EventOnQuestFailed>.Create(questStateChangeFailed));
                    break;
                case WorldStateChangeQuestUpdated questStateChangeUpdated:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeQuestUpdated, EventOnQuestUpdated>.Create(questStateChangeUpdated));
                    break;
                case WorldStateChangeQuestDirtyChanged questStateChangeDirtyChanged:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeQuestDirtyChanged, EventOnQuestDirtyChanged>.Create(questStateChangeDirtyChanged));
                    break;
                case WorldStateChangeQuestTrackingChanged questStateChangeTrackingChanged:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeQuestTrackingChanged, EventOnQuestTrackingChanged>.Create(questStateChangeTrackingChanged));
                    break;
                case WorldStateChangeSetNarrativeStageMode narrativeStageMode:
                    // Narrative stage mode, lore points and dialogue-seen changes are filtered on
                    // the local player, each through its own handle field.
                    if (narrativeStageMode.PlayerHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeSetNarrativeStageMode, EventSetNarrativeStageMode>.Create(narrativeStageMode));
                    break;
                case WorldStateChangeLorePointsModified lorePointsModified:
                    if (lorePointsModified.PlayerHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeLorePointsModified, EventOnLorePointsModified>.Create(lorePointsModified));
                    break;
                case WorldStateChangeNpcDialogueSeen npcDialogueSeen:
                    if (npcDialogueSeen.PlayerEntityHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeNpcDialogueSeen, EventOnNpcDialogueSeen>.Create(npcDialogueSeen));
                    break;
                case WorldStateChangeChat chat:
                    // Chat without a text key is dropped. A target of InvalidEntity means every
                    // player sees it, and any other target limits it to that player.
                    if (string.IsNullOrEmpty(chat.TextKey)) break;
                    if (chat.TargetEntityHandle != EntityHandle.InvalidEntity && chat.TargetEntityHandle != localPlayerUnitHandle) break;
                    // The key goes into MsgLocalizedText.Create for later lookup rather than being
                    // localized here. The mode is the Local chat mode's name and the filter is
                    // AlwaysOn.
                    eventDB.AddEvent(EventReceiveLocalChatMessage.Create(new ChatMessageIncoming()
                    {
                        mode = ChatMode.Local.ToString(),
                        locMessage = MsgLocalizedText.Create(chat.TextKey)
                    }, ChatSystemFilterType.AlwaysOn));
                    break;
                case WorldStateChangeDebugChat chat:
                    if (string.IsNullOrEmpty(chat.TextKey)) break;
                    if (chat.TargetEntityHandle != EntityHandle.InvalidEntity && chat.TargetEntityHandle != localPlayerUnitHandle) break;
                    // Debug chat uses CreateRaw, so the key text is shown as it is rather than
                    // looked up as a localization key.
                    eventDB.AddEvent(EventReceiveLocalChatMessage.Create(new ChatMessageIncoming()
                    {
                        mode = ChatMode.Local.ToString(),
                        locMessage = MsgLocalizedText.CreateRaw(chat.TextKey)
                    }, ChatSystemFilterType.AlwaysOn));
                    break;
                case WorldStateChangePredictionWrapper<WorldStateChangePickUpLootComplete> pickupLootCompleteWorldStateChange:
                    // Loot pickup completion keeps its flow type, like the other
                    // prediction-wrapped cases.
                    eventDB.AddEvent(EventWorldStateChangeSupportsPrediction<WorldStateChangePickUpLootComplete, EventOnPickUpLootCompleted>.Create(
                        pickupLootCompleteWorldStateChange.WorldStateChange,
                        pickupLootCompleteWorldStateChange.PredictionFlowType
                    ));
                    break;
                case WorldStateChangeLootDropped worldStateChangeLootDropped:
                    // Loot dropped, shared and interaction-blocked changes reach every client.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeLootDropped, EventOnLootDropped>.Create(worldStateChangeLootDropped));
                    break;
                case WorldStateChangeLootShared worldStateChangeLootShared:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeLootShared, EventOnLootShared>.Create(worldStateChangeLootShared));
                    break;
                case WorldStateChangeLootInteractionBlocked worldStateChangeLootInteractionBlocked:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeLootInteractionBlocked, EventOnLootInteractionBlocked>.Create(worldStateChangeLootInteractionBlocked));
                    break;
                case WorldStateChangePickUpLootError worldStateChangePickUpError:
                    // A pickup error opens the general dialog with the LootPickupFailure type. No
                    // field of the change is read and no local-player check is made.
                    eventDB.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog,
                        new SimpleDialogScreenVisual.OpenParams(DialogType.LootPickupFailure)));
                    break;
                case WorldStateChangeUnitTriggeredWaveEmote worldStateChangeUnitTriggeredWaveEmote:
                    // Emotes are forwarded for every unit.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitTriggeredWaveEmote, EventOnUnitTriggeredWaveEmote>.Create(worldStateChangeUnitTriggeredWaveEmote));
                    break;
                case WorldStateChangeUnitTriggeredDanceEmote worldStateChangeUnitTriggeredDanceEmote:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitTriggeredDanceEmote, EventOnUnitTriggeredDanceEmote>.Create(worldStateChangeUnitTriggeredDanceEmote));
                    break;
                case WorldStateChangeCombatObjectiveDefeated worldStateChangeCombatObjectiveDefeated:
                    // Objective defeat and its UI start are separate changes, each mapped to its
                    // own event.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCombatObjectiveDefeated, EventOnCombatObjectiveDefeated>.Create(worldStateChangeCombatObjectiveDefeated));
                    break;
                case WorldStateChangeCombatObjectiveDefeatedUIStart worldStateChangeCombatObjectiveDefeatedStart:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCombatObjectiveDefeatedUIStart, EventOnCombatObjectiveDefeatedUIStart>.Create(worldStateChangeCombatObjectiveDefeatedStart));
                    break;
                case WorldStateChangeStageRecordUpdated worldStateChangeStageRecordUpdated:
                    // The stage record event is built from SourceEntityHandle alone.
                    eventDB.AddEvent(EventStageRecordUpdated.Create(worldStateChangeStageRecordUpdated.SourceEntityHandle));
                    break;
                case WorldStateChangeStageChunkUnlocked worldStateChangeStageChunkUnlocked:
                    // Chunk unlock, stage change and chunk pruning reach every client. Pruning
                    // does not unregister any entity here.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeStageChunkUnlocked, EventOnStageChunkUnlocked>.Create(worldStateChangeStageChunkUnlocked));
                    break;
                case WorldStateChangeStageChanged worldStateChangeStageChanged:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeStageChanged, EventOnStageChanged>.Create(worldStateChangeStageChanged));
                    break;
                case WorldStateChangeChunkPruned worldStateChangeChunkPruned:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeChunkPruned, EventOnChunkPruned>.Create(worldStateChangeChunkPruned));
                    break;

                case WorldStateChangeClassSelected worldStateChangeClassSelected:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeClassSelected, EventOnPlayerClassChanged>.Create(worldStateChangeClassSelected));
                    // The HP bar is refreshed only when the unit is already in the combat
                    // database, since stats are read from it. Max HP comes from the helper rather
                    // than a stat lookup.
                    if (unitCombatDBRo.GetHasEntity(worldStateChangeClassSelected.PlayerUnitHandle))
                    {
                        // hp and energyShield are read as functional stats by their string ids,
                        // while maxHp goes through UnitCombatDBHelper with a fresh read-only view
                        // from worldStateRo.
                        HpEnergyShield hpEnergyShield = new HpEnergyShield()
                        {
                            hp = unitCombatDBRo.GetFunctionalStat(worldStateChangeClassSelected.PlayerUnitHandle, "nJj1wHLS"),
                            maxHp = UnitCombatDBHelper.GetUnitMaxHealth(worldStateChangeClassSelected.PlayerUnitHandle, worldStateRo.GetUnitCombatDBRo()),
                            energyShield = unitCombatDBRo.GetFunctionalStat(worldStateChangeClassSelected.PlayerUnitHandle, "A3xbQ1as"),
                        };
                        // The snapshot is applied with the same true flag as the HP and shield
                        // modify case.
                        systemState.ClientUnitState.TrySetUnitHpEnergyShield(worldStateChangeClassSelected.PlayerUnitHandle, hpEnergyShield, true);
                    }

                    break;
                case WorldStateChangePingWorldPosition pingWorldPosition:
                    // Pings from the world are replayed as input ping events. The trailing false
                    // sets them apart from pings this client raises itself.
                    eventDB.AddEvent(EventInputPingWorldPosition.Create(pingWorldPosition.EntityHandle, pingWorldPosition.WorldPosition, false));
                    break;
                case WorldStateChangePingAbilityHotbar pingAbilityHotbar:
                    // Hotbar, inventory and target pings follow the world ping, each passing false
                    // as its last argument.
                    eventDB.AddEvent(EventInputPingAbilityHotbar.Create(pingAbilityHotbar.EntityHandle, pingAbilityHotbar.AbilityHandle, false));
                    break;
                case WorldStateChangePingInventoryHotbar pingInventoryHotbar:
                    eventDB.AddEvent(EventInputPingInventoryHotbar.Create(pingInventoryHotbar.EntityHandle, pingInventoryHotbar.ItemHandle, false));
                    break;
                case WorldStateChangePingTargetEntity pingTargetEntity:
                    eventDB.AddEvent(EventInputPingTargetEntity.Create(pingTargetEntity.SourceEntityHandle, pingTargetEntity.TargetEntityHandle, false));
                    break;
                case WorldStateChangeUnitPreSpawningDone unitPreSpawningDone:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeUnitPreSpawningDone, EventOnUnitPreSpawningDone>.Create(unitPreSpawningDone));
                    // reset spawn animation completion so the next animation request works the same way as in combat
                    systemState.UnitSpawnAnimationCompleted.Reset(unitPreSpawningDone.UnitHandle);
                    break;

                case WorldStateChangeCosmeticsOwnedUpdated worldStateChangeOwnedCosmeticsUpdated:
                    // Owned cosmetics, premium passes, season and equipped cosmetic changes reach
                    // every client with no player filter.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCosmeticsOwnedUpdated, EventOnCosmeticsOwnedUpdated>.Create(worldStateChangeOwnedCosmeticsUpdated));
                    break;
                case WorldStateChangeLoadedSeasonPremiumPasses worldStateChangePremiumPassOwnedUpdated:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeLoadedSeasonPremiumPasses, EventOnPremiumPassesOwnedUpdated>.Create(worldStateChangePremiumPassOwnedUpdated));
                    break;

                case WorldStateChangePlayerSeasonChanged worldStateChangePlayerSeasonChanged:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangePlayerSeasonChanged, EventOnPlayerSeasonChanged>.Create(worldStateChangePlayerSeasonChanged));
                    break;

                case WorldStateChangePlayerCosmeticChanged worldStateChangeCharacterCosmeticChanged:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangePlayerCosmeticChanged, EventOnCosmeticChanged>.Create(worldStateChangeCharacterCosmeticChanged));
                    break;

                case WorldStateChangeCosmeticPlaying worldStateChangeCosmeticPlaying:
                    // Only scheduled cosmetic plays raise an event. Other play-state changes are
                    // ignored here.
                    if (worldStateChangeCosmeticPlaying.Scheduled)
                    {
                        eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCosmeticPlaying, EventOnCosmeticPlayStateChanged>.Create(worldStateChangeCosmeticPlaying));
                    }
                    break;

                case WorldStateChangeGrantSeasonReward worldStateChangeChooseSeasonReward:
                    // Reward, refund and pack grants are shown only to the player who received
                    // them.
                    if (worldStateChangeChooseSeasonReward.PlayerUnitHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeGrantSeasonReward, EventGrantSeasonReward>.Create(worldStateChangeChooseSeasonReward));
                    break;

                case WorldStateChangeGrantCosmeticVaultReward worldStateChangeChooseCosmeticReward:
                    if (worldStateChangeChooseCosmeticReward.PlayerUnitHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeGrantCosmeticVaultReward, EventGrantCosmeticVaultReward>.Create(worldStateChangeChooseCosmeticReward));
                    break;

                case WorldStateChangeSpecialRewardGranted specialRewardGranted:
                    if (specialRewardGranted.PlayerUnitHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeSpecialRewardGranted, EventSpecialRewardGranted>.Create(specialRewardGranted));
                    break;

                case WorldStateChangeGrantRefund chooseRefund:
                    if (chooseRefund.PlayerUnitHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeGrantRefund, EventGrantRefund>.Create(chooseRefund));
                    break;

                case WorldStateChangeSupporterPackGranted supporterPackGranted:
                    if (supporterPackGranted.PlayerUnitHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeSupporterPackGranted, EventNotifyObtainedSupporterPack>.Create(supporterPackGranted));
                    break;

                case WorldStateChangePendingSeasonRewardGrantFailed pendingSeasonRewardGrantFailed:
                    if (pendingSeasonRewardGrantFailed.PlayerUnitHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangePendingSeasonRewardGrantFailed, EventPendingSeasonRewardGrantFailed>.Create(pendingSeasonRewardGrantFailed));
                    break;

                case WorldStateChangeCharacterBodyTintSet worldStateChangeCharacterBodyTintSet:
                    // Body tint, face decals, hair tint and customization changes are forwarded
                    // for every character with no player filter.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCharacterBodyTintSet, EventOnCharacterBodyTintSet>.Create(worldStateChangeCharacterBodyTintSet));
                    break;

                case WorldStateChangeCharacterFaceDecalsSet worldStateChangeCharacterFaceDecalsSet:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCharacterFaceDecalsSet, EventOnCharacterFaceDecalsSet>.Create(worldStateChangeCharacterFaceDecalsSet));
                    break;

                case WorldStateChangeCharacterHairTintSet worldStateChangeCharacterHairTintSet:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCharacterHairTintSet, EventOnCharacterHairTintSet>.Create(worldStateChangeCharacterHairTintSet));
                    break;

                case WorldStateChangeCharacterCustomizationSet worldStateChangeCharacterCustomizationSet:
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCharacterCustomizationSet, EventOnCharacterCustomizationSet>.Create(worldStateChangeCharacterCustomizationSet));
                    break;

                case WorldStateChangeEquipmentSwapRequested worldStateChangeEquipmentSwapRequested:
                    // The owner, equipment data and new loot handle are copied out for
                    // EventOpenSwapScreen. No local-player check is made, so every client adds the
                    // open event with the owner's handle.
                    EntityHandle itemSwapRequestPlayerUnitHandle = worldStateChangeEquipmentSwapRequested.OwnerUnitHandle;
                    EquipmentData swappedInEquipmentData = worldStateChangeEquipmentSwapRequested.EquipmentData;
                    EntityHandle overridenHandle = worldStateChangeEquipmentSwapRequested.NewLootEntHandle;

                    eventDB.AddEvent(EventOpenSwapScreen.Create(
                       itemSwapRequestPlayerUnitHandle, swappedInEquipmentData, overridenHandle)
                    );
                    break;

                case WorldStateChangeInteractableQuestOrDialogueChanged worldStateChangeInteractableQuestOrDialogueChanged:
                    if (worldStateChangeInteractableQuestOrDialogueChanged.PlayerEntityHandle != localPlayerUnitHandle) break;
                    // Quest or dialogue changes on an interactable, success rolls and sea breach
                    // feedback are shown only to the named player.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeInteractableQuestOrDialogueChanged, EventOnInteractableQuestOrDialogueChanged>.Create(worldStateChangeInteractableQuestOrDialogueChanged));
                    break;

                case WorldStateChangeInteractableRollForSuccessPerformed worldStateChangeInteractableRollForSuccessPerformed:
                    if (worldStateChangeInteractableRollForSuccessPerformed.PlayerHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeInteractableRollForSuccessPerformed, EventOnInteractableRollForSuccessPerformed>.Create(worldStateChangeInteractableRollForSuccessPerformed));
                    break;

                case WorldStateChangeSeaBreachFeedback seaBreachFeedback:
                    if (seaBreachFeedback.PlayerHandle != localPlayerUnitHandle) break;
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeSeaBreachFeedback, EventOnSeaBreachFeedback>.Create(seaBreachFeedback));
                    break;

                case WorldStateChangeTriggerRequestPlacementForInteractable worldStateChangeTriggerRequestPlacementCompass:
                    if (worldStateChangeTriggerRequestPlacementCompass.PlayerUnitHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeTriggerRequestPlacementForInteractable, EventOnTriggerRequestPlacementForInteractable>.Create(worldStateChangeTriggerRequestPlacementCompass));
                    break;

                case WorldStateChangeVestigeModificationStarted worldStateChangeVestigeModificationStarted:
                    if (worldStateChangeVestigeModificationStarted.EntityHandle != localPlayerUnitHandle)
                    {
                        break;
                    }
                    // Vestige modification start reads EntityHandle, unlike the end and continue
                    // cases, which read PlayerUnitHandle.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeVestigeModificationStarted, EventOnVestigeModificationStarted>.Create(worldStateChangeVestigeModificationStarted));
                    break;

                case WorldStateChangeRunEnd worldStateChangeRunEnded:
                    // Run end only raises its event. In this switch, only the players-dead and
                    // abandon cases request the EndRun game state.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeRunEnd, EventOnRunEnd>.Create(worldStateChangeRunEnded));
                    break;

                case WorldStateChangeActionPlayVfx worldStateChangePlayVfx:
                    // Action VFX are forwarded for every unit.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeActionPlayVfx, EventOnActionPlayVfx>.Create(worldStateChangePlayVfx));
                    break;

                case WorldStateChangeCharacterRename worldStateChangeCharacterRename:
                    // A rename refreshes the party display before the rename event is raised.
                    eventDB.AddEvent(EventPartyRefresh.Create());
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeCharacterRename, EventCharacterRename>.Create(worldStateChangeCharacterRename));
                    break;

                case WorldStateChangePredictionWrapper<WorldStateChangeItemSwapCanceled> itemSwapCanceled:
                    // Swap cancellation is prediction-wrapped, so its flow type is kept for
                    // listeners.
                    eventDB.AddEvent(EventWorldStateChangeSupportsPrediction<WorldStateChangeItemSwapCanceled, EventOnItemSwapCanceled>.Create(
                        itemSwapCanceled.WorldStateChange,
                        itemSwapCanceled.PredictionFlowType
                    ));
                    break;

                case WorldStateChangeRequestRefreshCosmeticsOwned worldStateChangeRequestRefreshCosmeticsOwned:
                    // Cosmetic refresh requests are forwarded with no player filter.
                    eventDB.AddEvent(EventWorldStateChange<WorldStateChangeRequestRefreshCosmeticsOwned, EventOnRequestRefreshCosmeticsOwned>.Create(worldStateChangeRequestRefreshCosmeticsOwned));
                    break;
            }
        }
    }
}
