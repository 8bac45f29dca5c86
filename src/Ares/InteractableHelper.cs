/*
 * Answers questions about world interactables and carries out the changes that follow from them. A
 * typical query takes an entity handle, reads its data GUID from the interactable DB, and resolves
 * that GUID through the asset library into InteractableData. From that data it gets the
 * interaction state machine, then reads the current state from either a shared slot or a
 * per-player-unit slot, depending on the machine's synchronization mode. A transition is fired
 * only after CanTransition passes its ordered gates, and then
 * WorldCommandEntityInteractionStateChange.Resolve carries it out. Merchant, currency, loot, spawn
 * and distance helpers write to the DBs passed in and append WorldStateChange records to the
 * caller's WorldStateChanges.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.Navigation;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldGenRuntime;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Keeps no state of its own: every method works only on the DBs, asset library, RNG and change
    /// list handed to it, so results depend entirely on the world state passed in.
    /// </summary>
    public static class InteractableHelper
    {
        /// <summary>
        /// Failure codes reported by CanTransition; the values after None follow the order in which
        /// CanTransition runs its checks, so the first failing gate decides the reported reason.
        /// </summary>
        public enum TransitionFailureReason
        {
            None,
            InvalidInteractable,
            InvalidTransition,
            CurrencyCondition,
            PlayerRecordCondition,
            ItemRequirementCondition,
            DailyChallengeClassAlreadySet,
            DailyChallengeTrinketsAlreadySet,
        }

        public const int InfinitelyPurchasable = -1;

        /// <summary>
        /// Resolves the interactable's data GUID through the asset library and then defers to the
        /// data-based overload; when the asset lookup fails it returns false with an invalid
        /// handle.
        /// </summary>
        public static bool TryGetInitialInteractionStateHandle(EntityHandle interactableHandle, EntityHandle playerUnitHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out InteractionStateHandle stateHandle, bool expectToFind = true)
        {
            InteractableDB.IReadonly interactableDbRo = worldStateRo.GetInteractableDBRo();
            // Set before any lookup so the out value is defined even on the early false return
            // below.
            stateHandle = InteractionStateHandle.StateHandleInvalid;

            string interactDataGuid = interactableDbRo.GetInteractableDataGuid(interactableHandle);
            if (assetLibrary.TryGetData(interactDataGuid, out InteractableData interactableData, expectToFind))
            {
                return TryGetInitialInteractionStateHandle(interactableData, playerUnitHandle, worldEngineRo, worldStateRo, assetLibrary, out stateHandle, expectToFind);
            }

            return false;
        }
        /// <summary>
        /// Starts from the data's default state and then scans InitialInteractionStateOverrides in
        /// order, taking the first override whose player-record conditions all hold, so list order
        /// sets priority. Example: if there is no default state and the second of three overrides
        /// matches, the result is that override's handle and true. The result is true if either the
        /// default was found or any override matched.
        /// </summary>
        public static bool TryGetInitialInteractionStateHandle(InteractableData interactableData, EntityHandle playerUnitHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out InteractionStateHandle stateHandle, bool expectToFind = true)
        {
            bool found = interactableData.TryGetDefaultInteractionStateHandle(out stateHandle, expectToFind);

            // Check for override values, return on first satisfactory gating action
            IEnumerable<InteractionStateConditions> stateOverrides = interactableData.InitialInteractionStateOverrides;
            // Stops at the first satisfied override, so a later override never replaces an earlier
            // match even if its conditions are also true.
            foreach (InteractionStateConditions stateOverride in stateOverrides)
            {
                if (PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerUnitHandle, stateOverride.GetPlayerRecordConditions(), worldEngineRo, worldStateRo, assetLibrary))
                {
                    stateHandle = stateOverride.GetHandle();
                    found = true;
                    break;
                }
            }

            return found;
        }

        // can pass in the pre-looked-up interactableData and interactionStateMachine because those are immutable and costly to look up.  But interactable handle is required because those are mutable
        public static bool TryGetCurrentInteractionStateHandle(InteractableData interactableData, EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractableDB.IReadonly interactableDbRo, out InteractionStateMachine stateMachine, out InteractionStateHandle stateHandleCurrent)
        {
            // The state machine's synchronization mode decides where the current state lives:
            // SharedForAllClients keeps one handle per interactable, and any other mode keeps one
            // handle per player unit, which may not exist yet for a given player.
            if (interactableData.TryGetInteractionStateMachine(out stateMachine))
            {
                if (stateMachine.GetSynchronizationMode() == InteractionStateMachine.SynchronizationMode.SharedForAllClients)
                {
                    // The shared path always reports success, even if the stored handle is
                    // invalid; callers such as CanTransition test IsInvalid on their own.
                    stateHandleCurrent = interactableDbRo.GetSharedInteractionStateHandle(interactableHandle);
                    return true;
                }
                else if (interactableDbRo.TryGetPerPlayerUnitInteractionStateHandle(interactableHandle, playerUnitHandle, out stateHandleCurrent))
                {
                    return true;
                }
            }

            // Cleared here because TryGetInteractionStateMachine may already have filled the out
            // value before the per-player lookup failed; callers can then rely on null meaning
            // failure.
            stateMachine = null;
            stateHandleCurrent = InteractionStateHandle.StateHandleInvalid;
            return false;
        }

        /// <summary>
        /// Convenience form for callers that only need the state handle; the state machine result
        /// is discarded.
        /// </summary>
        public static bool TryGetCurrentInteractionStateHandle(InteractableData interactableData, EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractableDB.IReadonly interactableDbRo, out InteractionStateHandle stateHandleCurrent)
        {
            return TryGetCurrentInteractionStateHandle(interactableData, interactableHandle, playerUnitHandle, interactableDbRo, out _, out stateHandleCurrent);
        }

        /// <summary>
        /// Starts from the entity handle, so the data lookup also confirms the entity exists in the
        /// interactable DB; iactData keeps whatever TryGetInteractableData produced, which is null
        /// on failure.
        /// </summary>
        public static bool TryGetCurrentInteractionStateHandle(EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, out InteractableData iactData, out InteractionStateMachine stateMachine, out InteractionStateHandle stateHandleCurrent)
        {
            if (TryGetInteractableData(interactableHandle, interactableDbRo, assetLibrary, out iactData))
            {
                return TryGetCurrentInteractionStateHandle(iactData, interactableHandle, playerUnitHandle, interactableDbRo, out stateMachine, out stateHandleCurrent);
            }

            stateMachine = null;
            stateHandleCurrent = InteractionStateHandle.StateHandleInvalid;
            return false;
        }

        /// <summary>
        /// Writes to the same storage the TryGetCurrentInteractionStateHandle overloads read from,
        /// chosen by the same synchronization-mode test, so the two must stay in step. An
        /// interactable with no state machine is silently left unchanged.
        /// </summary>
        public static void SetCurrentInteractionStateHandle(InteractableData interactableData, EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractionStateHandle value, InteractableDB interactableDb)
        {
            if (interactableData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine))
            {
                if (stateMachine.GetSynchronizationMode() == InteractionStateMachine.SynchronizationMode.SharedForAllClients)
                {
                    interactableDb.SetSharedInteractionStateHandle(interactableHandle, value);
                }
                else
                {
                    interactableDb.SetPerPlayerUnitInteractionStateHandle(interactableHandle, playerUnitHandle, value);
                }
            }
        }

        /// <summary>
        /// The return value says whether an answer could be found and result holds the answer; a
        /// missing entity or a missing asset gives false with result false.
        /// </summary>
        public static bool TryGetCanInteractInCurrentState(EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, out bool result)
        {
            bool found = false;
            result = false;
            if (interactableDbRo.GetHasEntity(interactableHandle))
            {
                string iactDataId = interactableDbRo.GetInteractableDataGuid(interactableHandle);
                if (assetLibrary.TryGetData(iactDataId, out InteractableData interactableData, true))
                {
                    found = TryGetCanInteractInCurrentState(interactableData, interactableHandle, playerUnitHandle, interactableDbRo, out result);
                }
            }

            return found;
        }
        /// <summary>
        /// Both the state machine and the current state must resolve before CanInteractInState is
        /// asked; otherwise found and result both stay false.
        /// </summary>
        public static bool TryGetCanInteractInCurrentState(InteractableData interactableData, EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractableDB.IReadonly interactableDbRo, out bool result)
        {
            bool found = false;
            result = false;
            if (interactableData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine) &&
                TryGetCurrentInteractionStateHandle(interactableData, interactableHandle, playerUnitHandle, interactableDbRo, out InteractionStateHandle currentStateHandle))
            {
                result = stateMachine.CanInteractInState(currentStateHandle);
                found = true;
            }

            return found;
        }

        /// <summary>
        /// Same lookup pattern as TryGetCanInteractInCurrentState, but it asks the state machine
        /// whether the prompt should show in the current state.
        /// </summary>
        public static bool TryGetShouldShowInteractionPromptInCurrentState(InteractableData interactableData, EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractableDB.IReadonly interactableDbRo, out bool result)
        {
            bool found = false;
            result = false;
            if (interactableData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine) &&
                TryGetCurrentInteractionStateHandle(interactableData, interactableHandle, playerUnitHandle, interactableDbRo, out InteractionStateHandle currentStateHandle))
            {
                result = stateMachine.ShouldShowInteractionPrompt(currentStateHandle);
                found = true;
            }

            return found;
        }

        /// <summary>
        /// Skips the asset lookup for a null or empty GUID, so an interactable without data reports
        /// false rather than trying to resolve an empty key.
        /// </summary>
        public static bool TryGetIsAvailableForEventChoiceInCurrentState(EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, out bool result)
        {
            result = false;

            if (interactableDbRo.GetHasEntity(interactableHandle))
            {
                string iactDataId = interactableDbRo.GetInteractableDataGuid(interactableHandle);
                if (iactDataId != null && !string.IsNullOrEmpty(iactDataId) && assetLibrary.TryGetData(iactDataId, out InteractableData interactableData, true))
                {
                    return TryGetIsAvailableForEventChoiceInCurrentState(interactableData, interactableHandle, playerUnitHandle, interactableDbRo, out result);
                }
            }

            return false;
        }
        /// <summary>
        /// Returns false, with result false, unless both the state machine and the current state
        /// resolve; otherwise result is the machine's per-state event-choice flag.
        /// </summary>
        public static bool TryGetIsAvailableForEventChoiceInCurrentState(InteractableData interactableData, EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractableDB.IReadonly interactableDbRo, out bool result)
        {
            bool found = false;
            result = false;
            if (interactableData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine) &&
                TryGetCurrentInteractionStateHandle(interactableData, interactableHandle, playerUnitHandle, interactableDbRo, out InteractionStateHandle currentStateHandle))
            {
                result = stateMachine.IsAvailableForEventChoiceInState(currentStateHandle);
                found = true;
            }

            return found;
        }
        /// <summary>
        /// Without a state machine the answer is false. Shared machines always pass; only
        /// InstancedForLocalClient machines whose transition asks for record checks test the
        /// interactable's TransitionGatingPlayerRecordConditions against this one player. Example:
        /// an instanced machine with the check flag set and a failing condition gives false, while
        /// the same transition on a shared machine gives true.
        /// </summary>
        public static bool AreAllTransitionPlayerRecordConditionsTrue(EntityHandle playerUnitHandle, InteractableData interactableData, InteractionStateTransition transition, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            bool passedRecordConditions = false;
            if (interactableData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine))
            {
                passedRecordConditions = true;
                if (stateMachine.GetSynchronizationMode() == InteractionStateMachine.SynchronizationMode.InstancedForLocalClient)
                {
                    if (transition.MustCheckPlayerRecordConditions())
                    {
                        if (!PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerUnitHandle, interactableData.TransitionGatingPlayerRecordConditions, worldEngineRo, worldStateRo, assetLibrary))
                        {
                            passedRecordConditions = false;
                        }
                    }
                }
            }

            return passedRecordConditions;
        }
        /// <summary>
        /// Unlike the per-player check, this runs for every synchronization mode and tests the
        /// AnyPlayerCanMeet condition set without a specific player, so it needs no player handle.
        /// </summary>
        public static bool AreAllTransitionPlayerRecordConditionsTrueForAnyPlayer(InteractableData interactableData, InteractionStateTransition transition, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            bool passedRecordConditions = false;
            if (interactableData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine))
            {
                passedRecordConditions = true;
                if (transition.MustCheckPlayerRecordConditions())
                {
                    if (!PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrueForAnyPlayer(interactableData.TransitionGatingPlayerRecordConditionsAnyPlayerCanMeet, worldEngineRo, worldStateRo, assetLibrary))
                    {
                        passedRecordConditions = false;
                    }
                }
            }

            return passedRecordConditions;
        }

        /// <summary>
        /// Sends the PlayerRecordUpdated trigger to every interactable for one player, limited to
        /// InstancedForLocalClient machines; each interactable is judged on its own, so one record
        /// change can move several of them.
        /// </summary>
        public static void HandlePlayerRecordUpdateTrigger(EntityHandle playerUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            foreach (EntityHandle entHandle in worldState.GetInteractableDBRo().GetInteractables())
            {
                TryTriggerStateTransitionForInteractable(InteractionStateTransitionTrigger.PlayerRecordUpdated, InteractionStateMachine.SynchronizationMode.InstancedForLocalClient, playerUnitHandle, entHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Runs a chain of gates and stops at the first one that fails: the entity must be an
        /// interactable with data, pass the trigger-specific gate, use the expected synchronization
        /// mode, have a resolvable current state and a transition for this trigger from that state,
        /// and pass CanTransition. Only then is the transition resolved and true returned.
        /// </summary>
        public static bool TryTriggerStateTransitionForInteractable(InteractionStateTransitionTrigger trigger, InteractionStateMachine.SynchronizationMode expectedSynchronizationMode, EntityHandle playerUnitHandle, EntityHandle interactableHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            bool didTransition = false;
            EntityDB.IReadonly entityDbRo = worldState.GetEntityDBRo();
            InteractableDB.IReadonly interactableDbRo = worldState.GetInteractableDBRo();
            if (entityDbRo.GetEntityType(interactableHandle) == EntityType.Interactable)
            {
                if (TryGetInteractableData(interactableHandle, interactableDbRo, assetLibrary, out InteractableData interactableData))
                {
                    // Other triggers skip this gate. PlayerRecordUpdated fires only when the
                    // interactable lists at least one record trigger and all of them hold, so an
                    // empty list means record updates never move this interactable.
                    if (trigger != InteractionStateTransitionTrigger.PlayerRecordUpdated || (interactableData.PlayerRecordTransitionTriggers.Count > 0 &&
                        PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerUnitHandle, interactableData.PlayerRecordTransitionTriggers, worldEngine, worldState, assetLibrary)))
                    {
                        if (interactableData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine) &&
                            stateMachine.GetSynchronizationMode() == expectedSynchronizationMode &&
                            TryGetCurrentInteractionStateHandle(interactableData, interactableHandle, playerUnitHandle, interactableDbRo, out InteractionStateHandle currentHandle) &&
                            stateMachine.TryGetInteractionStateTransition(trigger, currentHandle, out InteractionStateTransition triggeredTransition, false))
                        {
                            InteractionStateTransitionHandle transHandle = triggeredTransition.GetTransitionHandle();
                            // The failure reason is discarded; a failed check simply leaves the
                            // interactable in its current state and the method returns false.
                            if (CanTransition(playerUnitHandle, interactableHandle, transHandle, worldEngine, worldState, assetLibrary, out _))
                            {
                                Log.Info(LogGroups.Gameflow, $"Interactable: {interactableData.DebugName}) {interactableHandle} transitioning for player {playerUnitHandle} PlayerRecordUpdate Event - {transHandle}");
                                // Resolve applies the state change and its effects and records
                                // them in worldStateChanges; didTransition is set only after it
                                // runs.
                                WorldCommandEntityInteractionStateChange.Resolve(playerUnitHandle, interactableHandle, transHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                                didTransition = true;
                            }
                        }
                    }
                }
            }

            return didTransition;
        }

        /// <summary>
        /// Without a state machine the answer is false, and a transition that needs no item passes.
        /// When an item is needed, the interactable must define the item and the player must hold
        /// at least the condition's Count of it at any inventory location.
        /// </summary>
        public static bool AreAllTransitionItemRequirementsTrue(EntityHandle playerUnitHandle, InteractableData interactableData, InteractionStateTransition transition, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            bool result = false;
            if (interactableData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine))
            {
                result = true;
                if (transition.DoesRequireItem())
                {
                    // A transition that asks for an item on an interactable that defines none is
                    // treated as a data error: it is asserted and fails the check.
                    if (!interactableData.TryGetTransitionGatingRequireItemData(out IItemable itemData))
                    {
                        Log.Assert(LogGroups.Gameplay, false, $"Interactable {interactableData.DebugName} has a transition ({transition}) that requires an item but the interactable does not have one defined.");
                        return false;
                    }

                    // The Count from TransitionGatingRequireItemCondition is the quantity passed
                    // to the inventory query, searched across every inventory location.
                    if (!InventoryDBHelper.HasItemStacksAtAnyLocation(playerUnitHandle, itemData, interactableData.TransitionGatingRequireItemCondition.Count, worldStateRo, assetLibrary))
                    {
                        return false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks entity presence before reading the GUID, so a removed interactable yields false
        /// and null. expectToFind defaults to false here, unlike the other lookups in this helper,
        /// and is passed straight to TryGetData.
        /// </summary>
        public static bool TryGetInteractableData(EntityHandle interactableHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, out InteractableData interactableData, bool expectToFind = false)
        {
            if (interactableDbRo.GetHasEntity(interactableHandle))
            {
                string iactDataId = interactableDbRo.GetInteractableDataGuid(interactableHandle);
                if (assetLibrary.TryGetData(iactDataId, out InteractableData iactData, expectToFind))
                {
                    interactableData = iactData;
                    return true;
                }
            }

            interactableData = null;
            return false;
        }

        /// <summary>
        /// Chains the data lookup and the state-machine lookup; fsm is null whenever either step
        /// fails.
        /// </summary>
        public static bool TryGetInteractionStateMachine(EntityHandle interactableHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, out InteractionStateMachine fsm)
        {
            if (TryGetInteractableData(interactableHandle, interactableDbRo, assetLibrary, out InteractableData iactData, false) && iactData.TryGetInteractionStateMachine(out fsm))
            {
                return true;
            }

            fsm = null;
            return false;
        }

        /// <summary>
        /// Uses a state handle supplied by the caller rather than reading the current one, so it
        /// can look up transitions from any state; fsm may be set even when no transition matches.
        /// </summary>
        public static bool TryGetInteractionStateTransition(EntityHandle interactableHandle, InteractionStateTransitionTrigger trigger, InteractionStateHandle stateHandleCurrent, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, out InteractionStateMachine fsm, out InteractionStateTransition result)
        {
            if (TryGetInteractionStateMachine(interactableHandle, interactableDbRo, assetLibrary, out fsm))
            {
                if (fsm.TryGetInteractionStateTransition(trigger, stateHandleCurrent, out result, false))
                {
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Reads the player's current state itself before matching the trigger; iactData and fsm
        /// come from that lookup and may be filled even when no transition matches.
        /// </summary>
        public static bool TryGetInteractionStateTransition(EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractionStateTransitionTrigger trigger, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, out InteractableData iactData, out InteractionStateMachine fsm, out InteractionStateTransition result)
        {
            if (TryGetCurrentInteractionStateHandle(interactableHandle, playerUnitHandle, interactableDbRo, assetLibrary, out iactData, out fsm, out InteractionStateHandle stateHandleCurrent))
            {
                if (fsm.TryGetInteractionStateTransition(trigger, stateHandleCurrent, out result, false))
                {
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Finds a transition by its handle instead of by trigger and state, passing true as the
        /// final argument, unlike the trigger-based lookups.
        /// </summary>
        public static bool TryGetInteractionStateTransition(EntityHandle interactableHandle, InteractionStateTransitionHandle transitionHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, out InteractionStateTransition result)
        {
            if (TryGetInteractionStateMachine(interactableHandle, interactableDbRo, assetLibrary, out InteractionStateMachine fsm))
            {
                if (fsm.TryGetInteractionStateTransition(transitionHandle, out result, true))
                {
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Runs the gates in a fixed order and reports the first failure: data, transition, current
        /// state, from-state match, currency, per-player records, any-player records, items, then
        /// the two daily-challenge gates. Example: a player who lacks both currency and a required
        /// record gets CurrencyCondition. Unlike most lookups here, the GUID is read without first
        /// checking that the entity exists.
        /// </summary>
        public static bool CanTransition(EntityHandle instigatorEntHandle, EntityHandle interactableEntHandle, InteractionStateTransitionHandle transitionHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out TransitionFailureReason transitionFailureReason)
        {
            InteractableDB.IReadonly interactableDbRo = worldStateRo.GetInteractableDBRo();
            InventoryDB.IReadonly inventoryDbRo = worldStateRo.GetInventoryDBRo();
            string interactDataGuid = interactableDbRo.GetInteractableDataGuid(interactableEntHandle);
            if (!assetLibrary.TryGetData(interactDataGuid, out InteractableData interactableData, true))
            {
                transitionFailureReason = TransitionFailureReason.InvalidInteractable;
                return false;
            }

            if (!interactableData.TryGetInteractionStateTransition(transitionHandle, out InteractionStateTransition stateTransition, true))
            {
                transitionFailureReason = TransitionFailureReason.InvalidTransition;
                return false;
            }

            // Failing to read the instigator's current state is reported as InvalidTransition, the
            // same code as an unknown transition.
            if (!TryGetCurrentInteractionStateHandle(interactableData, interactableEntHandle, instigatorEntHandle, interactableDbRo, out InteractionStateHandle stateHandleCurrent))
            {
                transitionFailureReason = TransitionFailureReason.InvalidTransition;
                return false;
            }

            InteractionStateHandle fromStateHandle = stateTransition.GetStateHandleFrom();
            // The transition's from-state must equal the current state or be the StateHandleAny
            // wildcard, and an invalid current state is always rejected. Example: a transition
            // from Any passes when the current state is valid but fails when the stored state is
            // invalid.
            if (stateHandleCurrent.IsInvalid() || (fromStateHandle != stateHandleCurrent && fromStateHandle != InteractionStateHandle.StateHandleAny))
            {
                transitionFailureReason = TransitionFailureReason.InvalidTransition;
                return false;
            }

            // Currency is checked only when the transition asks for it. The cost comes from the
            // interactable's CurrencyCost, not from the transition, and the pooled dictionary is
            // returned when the using block ends.
            if (stateTransition.DoesRequireCurrency())
            {
                using (GenericPools.GetDictionary(out Dictionary<CurrencyType, long> currencyTypeToCostMap))
                {
                    CurrencyHelper.GetCurrencyTypeToCostMap(interactableData.CurrencyCost, currencyTypeToCostMap);
                    if (!AllCurrencyCostConditionsAreMet(instigatorEntHandle, currencyTypeToCostMap, inventoryDbRo))
                    {
                        transitionFailureReason = TransitionFailureReason.CurrencyCondition;
                        return false;
                    }
                }
            }

            // Both player-record gates report the same PlayerRecordCondition reason, so the caller
            // cannot tell the per-player check from the any-player check.
            if (!AreAllTransitionPlayerRecordConditionsTrue(instigatorEntHandle, interactableData, stateTransition, worldEngineRo, worldStateRo, assetLibrary))
            {
                transitionFailureReason = TransitionFailureReason.PlayerRecordCondition;
                return false;
            }

            if (!AreAllTransitionPlayerRecordConditionsTrueForAnyPlayer(interactableData, stateTransition, worldEngineRo, worldStateRo, assetLibrary))
            {
                transitionFailureReason = TransitionFailureReason.PlayerRecordCondition;
                return false;
            }

            // Item requirements are checked only after every currency and record gate has passed.
            if (!AreAllTransitionItemRequirementsTrue(instigatorEntHandle, interactableData, stateTransition, worldStateRo, assetLibrary))
            {
                transitionFailureReason = TransitionFailureReason.ItemRequirementCondition;
                return false;
            }

            // A transition that needs an unset daily-challenge class fails when the
            // character-class DB already holds a restoration class for the instigator.
            if (stateTransition.DoesRequireUnsetDailyChallengeClass() && worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassIdForDailyChallengeRestoration(instigatorEntHandle, out _))
            {
                transitionFailureReason = TransitionFailureReason.DailyChallengeClassAlreadySet;
                return false;
            }

            // Same rule for trinkets: a transition that needs them unset fails when restoration
            // trinkets are already recorded for the instigator in the inventory DB.
            if (stateTransition.DoesRequireUnsetDailyChallengeTrinkets() && worldStateRo.GetInventoryDBRo().TryGetCurrentTrinketsForDailyChallengeRestoration(instigatorEntHandle, out _))
            {
                transitionFailureReason = TransitionFailureReason.DailyChallengeTrinketsAlreadySet;
                return false;
            }

            transitionFailureReason = TransitionFailureReason.None;
            return true;
        }

        /// <summary>
        /// The answer depends only on the state machine's flag for the given state; an interactable
        /// without a state machine gives false.
        /// </summary>
        public static bool DoesStateTransitionHavePlayerRecordRequirements(EntityHandle playerUnitHandle, InteractableData interactableData, InteractionStateHandle currentState, WorldState.IReadonly worldStateRo)
        {
            bool result = false;
            if (interactableData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine))
            {
                if (stateMachine.StateHasPlayerRecordRequirements(currentState))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Same shape as the player-record query, but it reads the state machine's item-requirement
        /// flag for the given state.
        /// </summary>
        public static bool DoesStateTransitionHaveItemRequirements(EntityHandle playerUnitHandle, InteractableData interactableData, InteractionStateHandle currentState, WorldState.IReadonly worldStateRo)
        {
            bool result = false;
            if (interactableData.TryGetInteractionStateMachine(out InteractionStateMachine stateMachine))
            {
                if (stateMachine.StateHasItemRequirements(currentState))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true with no change when the transition needs no currency or the interactable
        /// has no cost. Otherwise it rechecks every currency before subtracting any, so a shortfall
        /// in one currency deducts nothing and returns false.
        /// </summary>
        public static bool DeductActivationCost(EntityHandle instigatorEntHandle, InteractableData interactableData, InteractionStateTransition transition, InventoryDB inventoryDB, PlayerRecordUpdateParameters playerRecordUpdateParams, WorldStateChanges worldStateChanges)
        {
            if (!transition.DoesRequireCurrency() || !interactableData.HasCurrencyCost())
            {
                return true;
            }

            using (GenericPools.GetDictionary(out Dictionary<CurrencyType, long> currencyTypeToCostMap))
            {
                CurrencyHelper.GetCurrencyTypeToCostMap(interactableData.CurrencyCost, currencyTypeToCostMap);
                if (!AllCurrencyCostConditionsAreMet(instigatorEntHandle, currencyTypeToCostMap, inventoryDB))
                {
                    Log.Error(LogGroups.Gameplay, $"Not all currency cost conditions were met when unit {instigatorEntHandle} trying to make purchase {interactableData.DebugName}");
                    return false;
                }

                DeductCurrencyCostFromUnit(instigatorEntHandle, currencyTypeToCostMap, inventoryDB, playerRecordUpdateParams, worldStateChanges);
                return true;
            }
        }

        /// <summary>
        /// Linear scan that returns the first interactable whose data GUID matches; when several
        /// entities share a GUID, which one is returned depends on GetInteractables' enumeration
        /// order. With no match it returns InvalidEntity.
        /// </summary>
        public static EntityHandle GetInteractableEntityHandle(InteractableDB.IReadonly interactableDBRo, string matchingGuid)
        {
            foreach (EntityHandle entHandle in interactableDBRo.GetInteractables())
            {
                if (interactableDBRo.GetInteractableDataGuid(entHandle) == matchingGuid)
                {
                    return entHandle;
                }
            }

            return EntityHandle.InvalidEntity;
        }

        /// <summary>
        /// Picks a landing point inside a ring around targetPosition, using the global loot radius,
        /// arc range and collision radius, and draws from the world RNG, so each call advances the
        /// shared random sequence. The loot is created at targetPosition with that landing point,
        /// and a change record and any vestige update follow only if the loot entity is valid.
        /// </summary>
        public static void SpawnLootItem(EntityHandle ownerUnitHandle, ILootable lootableData, FixVec2 targetPosition, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            RNG rng = worldState.GetRNG();
            WorldStatePhysics.IReadonly worldStatePhysics = worldState.GetPhysicsRo();
            WorldStateNavigation.IReadonly worldStateNavigation = worldEngine.GetNavigationRo();

            GlobalGameData gameData = assetLibrary.GetOrLoadGlobalGameData();
            LootGenData lootGenData = gameData.GetLootGenData();

            Range lootDropRange = gameData.GetLootSpawningRadiusMinMax();

            Range lootDropArcRange = gameData.GetInteractableLootSpawningArcMinMax();

            Fix lootDropCollisionRadius = gameData.GetLootSpawningCollisionRadius();

            // Currency may land in circles that are not navigable; every other lootable is limited
            // to navigable circles.
            bool useOnlyNavigableCircles = !(lootableData is CurrencyData);
            // The arc range bounds are converted to Fix and then truncated to int before being
            // passed as the arc limits.
            FixVec2 droppedLootResultPosition = RandomPositionHelper.RandomNavigablePointInCircle("Spawn Loot Item", targetPosition, lootDropRange.minRange.ToFix(), lootDropRange.maxRange.ToFix(), lootDropCollisionRadius, useOnlyNavigableCircles, rng, worldStatePhysics, worldStateNavigation, false, (int)lootDropArcRange.minRange.ToFix(), (int)lootDropArcRange.maxRange.ToFix());
            EntityHandle lootEntHandle =  EntityDBHelpers.AddLoot(worldState, gameData, lootGenData, ownerUnitHandle, targetPosition, droppedLootResultPosition, lootableData);
            if (lootEntHandle.IsValid)
            {
                worldStateChanges.Add(new WorldStateChangeLootAdded(lootEntHandle, targetPosition, droppedLootResultPosition), false);

                //Update player record for vestige gain
                if (lootableData != null && lootableData is EquipmentData)
                {
                    var equipData = lootableData as EquipmentData;
                    if (equipData != null && equipData.EquipmentType == EquipmentType.Accessory)
                    {
                        PlayerRecordHelper.UpdatePlayerRecordForVestigeGained(ownerUnitHandle, equipData, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SpawnLootItem there is no scatter and no RNG use: the landing position equals
        /// targetPosition. The existing item level, rolls and dynamic stats are passed through so
        /// the dropped item keeps the state it had in the inventory.
        /// </summary>
        public static void DropLootItem(EntityHandle ownerUnitHandle, ILootable lootableData, EntityHandle equipmentHandle, int existingItemLevel, FixVec2 targetPosition, EquipmentRolls existingEquipmentRolls, EquipmentDynamicStats existingEquipmentDynamicStats, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, ownerUnitHandle.IsValid, "Expected ownerUnitHandle to be valid");

            GlobalGameData gameData = assetLibrary.GetOrLoadGlobalGameData();
            LootGenData lootGenData = gameData.GetLootGenData();

            FixVec2 droppedLootResultPosition = targetPosition;
            EntityHandle lootEntHandle = EntityDBHelpers.AddDroppedLoot(worldState, gameData, lootGenData, ownerUnitHandle, targetPosition, droppedLootResultPosition, lootableData, equipmentHandle, existingItemLevel, existingEquipmentRolls, existingEquipmentDynamicStats, false, true);
            if (lootEntHandle.IsValid)
            {
                // A valid drop produces two records, LootAdded for the new entity and LootDropped
                // tying it to its previous owner.
                worldStateChanges.Add(new WorldStateChangeLootAdded(lootEntHandle, targetPosition, droppedLootResultPosition), false);
                worldStateChanges.Add(new WorldStateChangeLootDropped(ownerUnitHandle, lootEntHandle, lootableData), false);
            }
        }

        /// <summary>
        /// Lazy iterator, so the DB and asset lookups happen only while the caller enumerates.
        /// Interactables without merchant data are skipped, a GUID that fails to resolve is logged
        /// and skipped, and two entities sharing merchant data yield it twice.
        /// </summary>
        public static IEnumerable<MerchantData> GetMerchants(InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary)
        {
            foreach (EntityHandle snapInteractableHandle in interactableDbRo.GetInteractables())
            {
                string interactableDataGuid = interactableDbRo.GetInteractableDataGuid(snapInteractableHandle);
                if (assetLibrary.TryGetData(interactableDataGuid, out InteractableData iactData, true))
                {
                    if (iactData.TryGetMerchantData(out MerchantData merchantData))
                    {
                        yield return merchantData;
                    }
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, $"Failed to retrieve SO data for interactable {snapInteractableHandle} with given GUID: {interactableDataGuid}");
                }
            }
        }

        /// <summary>
        /// Checks in three stages: the GUID resolves to InteractableData, that data has
        /// MerchantData, and some interactable in the current world uses the GUID. merchantData can
        /// be set even when the last stage returns false, so callers must rely on the return value;
        /// error text is appended to the builder without separators.
        /// </summary>
        public static bool TryGetMerchantData(string merchantInteractableDataId, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, StringBuilder errorStringBuilder, out MerchantData merchantData)
        {
            merchantData = null;

            if (!assetLibrary.TryGetData(merchantInteractableDataId, out InteractableData interactableData, false))
            {
                errorStringBuilder.Append("Failed to find InteractableData with Guid " + merchantInteractableDataId);
                return false;
            }

            if (!interactableData.TryGetMerchantData(out merchantData))
            {
                errorStringBuilder.Append("Selected interactable did not have an associated MerchantData " + merchantInteractableDataId);
                return false;
            }

            bool foundEntityData = false;
            foreach (EntityHandle interactableHandle in interactableDbRo.GetInteractables())
            {
                if (interactableDbRo.GetInteractableDataGuid(interactableHandle) == merchantInteractableDataId)
                {
                    foundEntityData = true;
                    break;
                }
            }

            if (!foundEntityData)
            {
                errorStringBuilder.Append("Failed to find InteractableData in current instance with Guid " + merchantInteractableDataId);
            }

            return foundEntityData;
        }

        /// <summary>
        /// Matches by GUID and takes the first match in MerchantInventory; on a miss,
        /// purchasableData is null and a message naming both merchant and item is appended.
        /// </summary>
        public static bool TryGetPurchasableData(MerchantData merchantData, string purchasableDataId, StringBuilder errorStringBuilder, out PurchasableData purchasableData)
        {
            bool found = false;
            purchasableData = null;
            foreach (PurchasableData purchasable in merchantData.MerchantInventory)
            {
                if (purchasable.Guid == purchasableDataId)
                {
                    purchasableData = purchasable;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                errorStringBuilder.Append("Selected merchant " + merchantData.DebugName + " did not have specified item in inventory " + purchasableDataId);
            }

            return found;
        }

        /// <summary>
        /// In a daily challenge every purchasable counts as unhidden; otherwise all
        /// UnhideConditions must hold for the entity.
        /// </summary>
        public static bool PurchasableIsUnhidden(PurchasableData purchasableData, EntityHandle entityHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, AssetLibrary assetLibrary)
        {
            if (worldState.GetWorldGenerationDBRo().GetIsDailyChallenge())
            {
                return true;
            }
            return PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(entityHandle, purchasableData.UnhideConditions, worldEngineRo, worldState, assetLibrary);
        }

        /// <summary>
        /// Same daily-challenge bypass as the unhide check, applied to UnlockConditions.
        /// </summary>
        public static bool PurchasableIsUnlocked(PurchasableData purchasableData, EntityHandle entityHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldState, AssetLibrary assetLibrary)
        {
            if (worldState.GetWorldGenerationDBRo().GetIsDailyChallenge())
            {
                return true;
            }
            return PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(entityHandle, purchasableData.UnlockConditions, worldEngineRo, worldState, assetLibrary);
        }

        /// <summary>
        /// Builds a per-currency cost map from PurchasableCost in a pooled dictionary and requires
        /// each amount to be covered; an empty cost is always affordable.
        /// </summary>
        public static bool PurchasableIsAffordableByPlayer(PurchasableData purchasableData, EntityHandle playerUnitHandle, InventoryDB.IReadonly inventoryDbRo)
        {
            using (GenericPools.GetDictionary(out Dictionary<CurrencyType, long> currencyTypeToCostMap))
            {
                CurrencyHelper.GetCurrencyTypeToCostMap(purchasableData.PurchasableCost, currencyTypeToCostMap);
                return AllCurrencyCostConditionsAreMet(playerUnitHandle, currencyTypeToCostMap, inventoryDbRo);
            }
        }

        /// <summary>
        /// Item purchasables are always allowed and leave both counts at -1. Player-record
        /// purchasables need MaxCount between 1 and 99, and the record's current value is the
        /// number bought. Example: with MaxCount 3, a byte record of 2 gives numPurchased 2 and
        /// true, and a value of 3 gives false.
        /// </summary>
        public static bool PurchasableIsNotAtMaxCountForPlayer(PurchasableData purchasableData, EntityHandle playerUnitHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out int numPurchased, out int numPurchasable)
        {
            bool result = false;
            numPurchased = numPurchasable = -1;

            if (purchasableData.TryGetPurchasableItem(out _))
            {
                result = true;
            }
            else if (purchasableData.TryGetPurchasablePlayerRecord(out PurchasablePlayerRecord purchasablePlayerRecord))
            {
                if (purchasablePlayerRecord.MaxCount >= 1 && purchasablePlayerRecord.MaxCount <= 99)
                {
                    numPurchasable = purchasablePlayerRecord.MaxCount;
                    PlayerRecordFlexVariable recordValue = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerUnitHandle, purchasablePlayerRecord.PlayerRecord, worldEngineRo, worldStateRo, assetLibrary);
                    switch (recordValue.ActualDataType)
                    {
                        case PlayerRecordVariableDataType.Bool:
                            // A Bool record can only track a single purchase: true means it was
                            // bought, so the result is true only while the flag is false. A Bool
                            // record with MaxCount above 1 logs an error and the result stays
                            // false.
                            if (purchasablePlayerRecord.MaxCount == 1)
                            {
                                result = !recordValue.GetBool();
                                numPurchased = result ? 0 : 1;
                            }
                            else
                            {
                                Log.Error(LogGroups.Gameplay, $"{nameof(PurchasablePlayerRecord)}.{nameof(PurchasablePlayerRecord.MaxCount)}" +
                                    $" was {purchasablePlayerRecord.MaxCount} but the player record data type" +
                                    $" was {Enum.GetName(typeof(PlayerRecordVariableDataType), PlayerRecordVariableDataType.Bool)}" +
                                        $" - {purchasableData.DebugName}");
                            }
                            break;

                        case PlayerRecordVariableDataType.Byte:
                        case PlayerRecordVariableDataType.Float:
                            // Byte and Float records are both read with GetByte, and that value is
                            // used as the purchase count.
                            numPurchased = recordValue.GetByte();
                            result = purchasablePlayerRecord.MaxCount < 0 || purchasablePlayerRecord.MaxCount > numPurchased;
                            break;
                        // Any other record data type keeps the result false with numPurchased
                        // still -1, without logging.
                        default:
                            break;
                    }
                }
                else
                {
                    Log.Error(LogGroups.Gameplay, $"{nameof(PurchasablePlayerRecord)}.{nameof(PurchasablePlayerRecord.MaxCount)} was outside the allowed range" +
                        $". Must be between 1 and 99 (inclusive). Was: {purchasablePlayerRecord.MaxCount} - {purchasableData.DebugName}");
                    result = false;
                }
            }
            else
            {
                Log.Error(LogGroups.Gameplay, $"Purchasable Data was not an expected type. Must be either an item or a player record - {purchasableData.DebugName}");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The merchant is validated first, then every inventory location type is walked in
        /// valuesCache order, and the first item whose GUID matches and which implements ISellable
        /// wins. A matching item that is not sellable still fills the out values and writes an
        /// error, but the method returns false.
        /// </summary>
        public static bool TryGetSellableDataFromPlayerInventory(EntityHandle playerUnitHandle, string merchantInteractableDataId, string sellableDataId, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, StringBuilder errorStringBuilder, out ISellable sellableData, out Handle<Inventory> inventoryHandle)
        {
            bool found = false;
            sellableData = null;
            inventoryHandle = Handle<Inventory>.Invalid;
            InventoryDB.IReadonly inventoryDbRo = worldStateRo.GetInventoryDBRo();
            InteractableDB.IReadonly interactableDbRo = worldStateRo.GetInteractableDBRo();
            if (!TryGetMerchantData(merchantInteractableDataId, interactableDbRo, assetLibrary, errorStringBuilder, out _))
            {
                return false;
            }

            bool isNotSellable = false;
            foreach (EnumValuesCache<InventoryLocationType>.Elem<InventoryLocationType> inventoryLocationType in InventoryLocationTypeHelper.valuesCache)
            {
                IEnumerable<Handle<Inventory>> inventorySlotToFind = inventoryDbRo.GetInventoryStates(playerUnitHandle, inventoryLocationType.value);
                foreach (Handle<Inventory> inventoryHandleResult in inventorySlotToFind)
                {
                    InventoryDBHelper.TryGetItemData(inventoryDbRo.GetItemEntityHandle(playerUnitHandle, inventoryHandleResult, true), worldStateRo, assetLibrary, out IItemable itemData, true);
                    // Matching is by item data GUID, so any stack of that item type matches, not
                    // one particular item entity; a GUID match that is not ISellable keeps the
                    // search going.
                    if (itemData.Guid == sellableDataId)
                    {
                        if (itemData is ISellable sellableDataResult)
                        {
                            sellableData = sellableDataResult;
                            inventoryHandle = inventoryHandleResult;
                            isNotSellable = !sellableDataResult.IsSellable;

                            found = true;
                            break;
                        }
                    }
                }

                // Needed because the inner break only leaves the slot loop; this break stops the
                // scan of the remaining location types.
                if (found)
                {
                    break;
                }
            }

            if (!found)
            {
                errorStringBuilder.Append("Selected sellable item not found in player's inventory: ");
                errorStringBuilder.Append(sellableDataId);
            }
            else if (isNotSellable)
            {
                errorStringBuilder.Append("Selected sellable item is not sellable: ");
                errorStringBuilder.Append(sellableDataId);
            }

            return found && !isNotSellable;
        }

        /// <summary>
        /// Computes each currency's value as base amount × rarity multiplier × (level multiplier ×
        /// item level) × the item's own multiplier. Example: base 10, rarity ×2, level multiplier
        /// 0.5 at level 4 (×2) and item ×1.5 give 10×2 = 20, then 40, then 60. Non-equipment uses
        /// the NONE equipment type when looking up base amounts.
        /// </summary>
        public static void GetSellableValue(ISellable sellableData, int inventoryItemLevel, ItemValueBalanceData itemValueBalanceData, Dictionary<CurrencyType, Fix> sellValueResult)
        {
            EquipmentType equipmentType = sellableData is EquipmentData equip ? equip.EquipmentType : EquipmentType.NONE;

            //Get currencies and their base values for this item's equipment type
            IReadOnlyList<CurrencyBaseAmount> sellValueCurrencies = Array.Empty<CurrencyBaseAmount>();
            foreach (ItemValueEquipmentTypeBalanceData candidate in itemValueBalanceData.SellValueEquipmentTypeBaseAmounts)
            {
                if (candidate.EquipmentType == equipmentType)
                {
                    sellValueCurrencies = candidate.BaseAmounts;
                    break;
                }
            }

            //Get the multipliers based on rarity this item has
            RarityType rarityType = sellableData.Rarity;
            IReadOnlyList<CurrencyMultiplier> rarityTypeMultipliers = Array.Empty<CurrencyMultiplier>();
            foreach (ItemValueItemRarityBalanceData itemRarityMultipliers in itemValueBalanceData.SellValueItemRarityMultipliers)
            {
                if (itemRarityMultipliers.ItemRarityType == rarityType)
                {
                    rarityTypeMultipliers = itemRarityMultipliers.Multipliers;
                    break;
                }
            }

            //Get the multipliers based on the item level this item has
            IReadOnlyList<CurrencyMultiplier> sellValueItemLevelMultipliers = itemValueBalanceData.SellValueItemLevelMultipliers;

            //Get the multipliers on this item itself (like weapon golds sell for more)
            IReadOnlyList<CurrencyMultiplier> sellValueGuidMultipliers = sellableData.SellValueMultipliers;

            // The result dictionary belongs to the caller and is cleared first, so earlier
            // contents are lost. Base amounts must not repeat a currency, because Add throws on a
            // duplicate key.
            sellValueResult.Clear();

            //Apply base values
            foreach (CurrencyBaseAmount amounts in sellValueCurrencies)
            {
                sellValueResult.Add(amounts.CurrencyType, amounts.BaseAmount);
            }
            //Apply rarity multipliers
            foreach (CurrencyMultiplier multiplier in rarityTypeMultipliers)
            {
                // The indexer throws KeyNotFoundException for a currency with no base amount, so
                // every multiplier list must name only currencies that already have a base amount
                // for this equipment type.
                sellValueResult[multiplier.CurrencyType] *= multiplier.Multiplier;
            }
            //Apply item level multipliers
            foreach (CurrencyMultiplier multiplier in sellValueItemLevelMultipliers)
            {
                // The level multiplier is scaled by the item level before it is applied, so level
                // 0 makes every currency in this list zero and marks it for removal below.
                sellValueResult[multiplier.CurrencyType] *= multiplier.Multiplier * inventoryItemLevel;
            }
            //Apply item multipliers
            foreach (CurrencyMultiplier multiplier in sellValueGuidMultipliers)
            {
                sellValueResult[multiplier.CurrencyType] *= multiplier.Multiplier;
            }

            //Remove any currency types that were multiplied by zero (such as weapon gold)
            using (GenericPools.GetList(out List<CurrencyType> removeTheseCurrencyTypes))
            {
                // A currency stays only if the item's own multiplier list names it and its value
                // is above zero; currencies the item lists nothing for are dropped as well. Keys
                // are collected first and removed afterwards because changing a dictionary while
                // enumerating it throws.
                foreach (CurrencyType currencyType in sellValueResult.Keys)
                {
                    bool stayFound = false;
                    foreach (CurrencyMultiplier multiplier in sellValueGuidMultipliers)
                    {
                        if (multiplier.CurrencyType == currencyType && sellValueResult[currencyType] > Fix.Zero)
                        {
                            stayFound = true;
                            break;
                        }
                    }
                    if (!stayFound)
                    {
                        removeTheseCurrencyTypes.Add(currencyType);
                    }
                }
                foreach (CurrencyType removeThisCurrencyType in removeTheseCurrencyTypes)
                {
                    sellValueResult.Remove(removeThisCurrencyType);
                }
            }
        }

        /// <summary>
        /// Fails as soon as any single currency is short; example: holding 50 against a cost of 60
        /// returns false. An empty map returns true.
        /// </summary>
        public static bool AllCurrencyCostConditionsAreMet(EntityHandle playerUnitHandle, Dictionary<CurrencyType, long> currencyTypeToCostMap, InventoryDB.IReadonly inventoryDbRo)
        {
            foreach (KeyValuePair<CurrencyType, long> currencyTypeToValue in currencyTypeToCostMap)
            {
                if (inventoryDbRo.GetCurrencyAmount(playerUnitHandle, currencyTypeToValue.Key) < currencyTypeToValue.Value)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For each currency it subtracts the cost with no floor at zero, stores the new amount,
        /// records a change whose delta is negative (100 minus a cost of 30 gives 70 and a delta of
        /// -30), and updates the player record. Callers must confirm affordability first, as
        /// DeductActivationCost does.
        /// </summary>
        private static void DeductCurrencyCostFromUnit(EntityHandle unitHandle, Dictionary<CurrencyType, long> currencyTypeToCostMap, InventoryDB inventoryDb, PlayerRecordUpdateParameters playerRecordUpdateParams, WorldStateChanges worldStateChanges)
        {
            foreach (KeyValuePair<CurrencyType, long> currencyTypeToValue in currencyTypeToCostMap)
            {
                CurrencyType currencyType = currencyTypeToValue.Key;
                long prevAmount = inventoryDb.GetCurrencyAmount(unitHandle, currencyType);
                long newAmount = prevAmount - currencyTypeToValue.Value;

                inventoryDb.SetCurrencyAmount(unitHandle, currencyType, newAmount);
                worldStateChanges.Add(new WorldStateChangeAddCurrencyToUnit(unitHandle, currencyType, newAmount - prevAmount, newAmount, playerRecordUpdateParams.WorldEngine.CreateWscId(typeof(WorldStateChangeAddCurrencyToUnit))));
                PlayerRecordHelper.AddToPlayerRecordForCurrencyChange(unitHandle, false, -currencyTypeToValue.Value, currencyType, playerRecordUpdateParams, worldStateChanges);

                //Run currency change needs to recalculate all active character's stat modifiers
                if (currencyType == CurrencyType.Run)
                {
                    // Run currency changes trigger the OnRunGoldModified proc with the negated
                    // cost cast from long to int, so status effects can react to the loss.
                    CombatEngineHelper.ProcAllStatusEffects(unitHandle, unitHandle, ProcType.OnRunGoldModified, (int)-currencyTypeToValue.Value, (IReadOnlyList<ActionTagData>)null, false, playerRecordUpdateParams.WorldEngine, playerRecordUpdateParams.WorldState, playerRecordUpdateParams.AssetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Mirror of the deduction: each Fix amount is converted with ToInt and added, with a
        /// positive delta in the change record, and the Run currency triggers the same proc with
        /// the gained amount.
        /// </summary>
        private static void AddCurrencyValueToUnit(EntityHandle unitHandle, Dictionary<CurrencyType, Fix> currencyTypeToValueMap, InventoryDB inventoryDb, PlayerRecordUpdateParameters playerRecordUpdateParams, WorldStateChanges worldStateChanges)
        {
            foreach (KeyValuePair<CurrencyType, Fix> currencyTypeToValue in currencyTypeToValueMap)
            {
                CurrencyType currencyType = currencyTypeToValue.Key;
                long prevAmount = inventoryDb.GetCurrencyAmount(unitHandle, currencyType);
                long newAmount = prevAmount + currencyTypeToValue.Value.ToInt();

                inventoryDb.SetCurrencyAmount(unitHandle, currencyType, newAmount);
                worldStateChanges.Add(new WorldStateChangeAddCurrencyToUnit(unitHandle, currencyType, newAmount - prevAmount, newAmount, playerRecordUpdateParams.WorldEngine.CreateWscId(typeof(WorldStateChangeAddCurrencyToUnit))));
                PlayerRecordHelper.AddToPlayerRecordForCurrencyChange(unitHandle, false, currencyTypeToValue.Value.ToInt(), currencyType, playerRecordUpdateParams, worldStateChanges);

                //Run currency change needs to recalculate all active character's stat modifiers
                if (currencyType == CurrencyType.Run)
                {
                    CombatEngineHelper.ProcAllStatusEffects(unitHandle, unitHandle, ProcType.OnRunGoldModified, currencyTypeToValue.Value.ToInt(), (IReadOnlyList<ActionTagData>)null, false, playerRecordUpdateParams.WorldEngine, playerRecordUpdateParams.WorldState, playerRecordUpdateParams.AssetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Loot falls at the player's position when SpawnLootOnPlayer is set, otherwise at the
        /// chest's. Exclusive and shared loot tables are each generated only if present, so a chest
        /// can produce either, both or nothing; missing data skips everything.
        /// </summary>
        public static void OpenChest(EntityHandle unitEntityHandle, EntityHandle chestEntityHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Expected unitEntHandle to be valid");
            Log.Assert(LogGroups.Gameplay, chestEntityHandle.IsValid, "Expected chestEntHandle to be valid");
            string interactDataGuid = worldState.GetInteractableDBRo().GetInteractableDataGuid(chestEntityHandle);
            if (assetLibrary.TryGetData(interactDataGuid, out InteractableData interactableData, true))
            {
                FixVec2 chestEntityPosition = worldState.GetWorldBoardDBRo().GetEntityPosition(chestEntityHandle);
                FixVec2 unitEntityPosition = worldState.GetWorldBoardDBRo().GetEntityPosition(unitEntityHandle);
                FixVec2 dropLootOrigin = interactableData.SpawnLootOnPlayer ? unitEntityPosition : chestEntityPosition;

                LootTableData exclusiveLootTableData = interactableData.GetExclusiveLootTableData();
                if (exclusiveLootTableData != null)
                {
                    string lootTableId = exclusiveLootTableData.Guid;
                    // Player-specific loot is generated with InvalidEntity as the entity argument,
                    // so no particular unit is named here.
                    GenerateLootHelper.GeneratePlayerSpecificLoot(dropLootOrigin, lootTableId, EntityHandle.InvalidEntity, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                LootTableData sharedLootTableData = interactableData.GetSharedLootTableData();
                if (sharedLootTableData != null)
                {
                    string lootTableId = sharedLootTableData.Guid;
                    GenerateLootHelper.GenerateSharedLoot(dropLootOrigin, lootTableId, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// The mutator swap runs first, so the swapped GUID is the one spawned and reported. After
        /// spawning it links the entity if asked, flags quest changes for evaluation, records the
        /// addition and clears any earlier agreed vote for the party.
        /// </summary>
        public static void SpawnInteractable(FixVec2 worldPosition, Fix rotation, string scriptableObjectGuid, string auxScriptableObjectGuid, string aux2ScriptableObjectGuid, CurrencyType currencyType, EntityHandle optionalLinkedToEntHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (StageMutatorHelper.TrySwapMutatorInteractable(scriptableObjectGuid, out string swapGuid, worldState, assetLibrary))
            {
                scriptableObjectGuid = swapGuid;
            }

            EntityHandle interactableEntHandle = EntityDBHelpers.AddInteractable(worldEngine, worldState, assetLibrary, worldPosition, rotation, scriptableObjectGuid, auxScriptableObjectGuid, aux2ScriptableObjectGuid, currencyType, out InteractableData interactableData);
            if (optionalLinkedToEntHandle.IsValid)
            {
                worldState.GetInteractableDB().SetEntityLinkedTo(interactableEntHandle, optionalLinkedToEntHandle);
            }

            worldState.GetQuestDB().SetShouldEvalQuestChanges();

            worldStateChanges.Add(new WorldStateChangeInteractableAdded(interactableData, interactableEntHandle, worldPosition, rotation));

            PlayerVotingHelper.ClearPreviousAgreedVoteHandleForParty(worldState, interactableEntHandle);

            // For ascension-draft interactables, each friendly player unit with no free ability
            // slot among indexes 0 to 4 that also cannot draft any ascension gets the
            // AscensionsUnavailable trigger right away.
            if (interactableEntHandle.IsValid && interactableData.AbilityAscensionDraftData != null)
            {
                var unitDb = worldState.GetUnitCombatDBRo();
                var draftDb = worldState.GetAbilityAscensionDraftDBRo();
                var abilityDb = worldState.GetAbilityDBRo();
                foreach (var unitHandle in unitDb.GetUnitsOnTeam(Team.Friendly))
                {
                    if (UnitCombatDBHelper.GetUnitIsPlayer(unitDb, unitHandle))
                    {
                        // A return of -1 means none of the listed slot indexes is free.
                        var abilityIndex = AbilityDBHelper.FindFreeLocationIndex(unitHandle, new List<int>() { 0, 1, 2, 3, 4 }, abilityDb);
                        if (abilityIndex == -1 && !AbilityAscensionHelper.CanDraftAnyAscension(unitHandle, Handle<AbilityInUse>.Invalid, draftDb, abilityDb, assetLibrary))
                        {
                            TryTriggerStateTransitionForInteractable(InteractionStateTransitionTrigger.AscensionsUnavailable, InteractionStateMachine.SynchronizationMode.InstancedForLocalClient, unitHandle, interactableEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for a handle not in the interactable DB, so removing twice emits only one
        /// removal record.
        /// </summary>
        public static void RemoveInteractable(EntityHandle interactableHandle, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            if (!worldState.GetInteractableDB().GetHasEntity(interactableHandle))
            {
                return;
            }

            EntityDBHelpers.RemoveEntity(worldState, interactableHandle);
            worldStateChanges.Add(new WorldStateChangeInteractableRemoved(interactableHandle));
        }

        /// <summary>
        /// Resolves the interactable's passive actions with the instigator as source, aimed from
        /// the interactable's board position; unresolvable data returns silently.
        /// </summary>
        public static void SpawnInteractableActions(EntityHandle interactableEntHandle, EntityHandle instigatorEntHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, interactableEntHandle.IsValid, "Expected interactableEntHandle to be valid");
            Log.Assert(LogGroups.Gameplay, instigatorEntHandle.IsValid, "Expected interactableEntHandle to be valid");
            InteractableDB interactableDb = worldState.GetInteractableDB();
            WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
            string interactDataGuid = interactableDb.GetInteractableDataGuid(interactableEntHandle);
            if (!assetLibrary.TryGetData(interactDataGuid, out InteractableData interactableData, true))
            {
                return;
            }

            FixVec2 entityPosition = worldBoardDB.GetEntityPosition(interactableEntHandle);
            CombatEngineHelper.AddPassiveActionsToActionStackAndResolve(instigatorEntHandle, worldState, entityPosition, 
                                                                        interactableData.GetActionTargetInfo(), interactableData.GetActionDataWrappers(), null,
                                                                        interactableData: interactableData,
                                                                        worldEngine: worldEngine,
                                                                        worldStateChanges: worldStateChanges);
        }

        /// <summary>
        /// Returns the first interactable whose link is valid and equals the query; an interactable
        /// with no valid link never matches.
        /// </summary>
        public static bool TryGetInteractableLinkedToEntity(InteractableDB.IReadonly interactableDbRo, EntityHandle linkedToEntityQuery, out EntityHandle interactableEntityLinked)
        {
            foreach (EntityHandle interactHandle in interactableDbRo.GetInteractables())
            {
                EntityHandle linkedToEnt = interactableDbRo.GetEntityLinkedTo(interactHandle);
                if (linkedToEnt.IsValid && linkedToEnt == linkedToEntityQuery)
                {
                    interactableEntityLinked = interactHandle;
                    return true;
                }
            }

            interactableEntityLinked = EntityHandle.InvalidEntity;
            return false;
        }

        /// <summary>
        /// The base distance is chosen by entity type. A pickup's own override wins, then an
        /// interactable's data override, then the proximity distance for non-pickups. Example: loot
        /// with no overrides and isForProximityInteract true ends at ProximityInteractDistance, not
        /// at the loot activation distance.
        /// </summary>
        public static Fix GetInteractionDistance(EntityHandle interactableHandle, EntityType entityType, bool isForProximityInteract, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            GlobalGameData globalSOs = assetLibrary.GetOrLoadGlobalGameData();
            InteractableDB.IReadonly interactableDbRo = worldStateRo.GetInteractableDBRo();
            PickupDB.IReadonly pickupDbRo = worldStateRo.GetPickupDBRo();

            Fix interactionDistance = globalSOs.GetInteractionDistance();
            switch (entityType)
            {
                case EntityType.Loot:
                    interactionDistance = globalSOs.GetLootActivationDistance();
                    break;
                case EntityType.Pickup:
                    interactionDistance = globalSOs.GetPickupActivationDistance();
                    break;
                default:
                    break;
            }

            if (pickupDbRo.GetHasEntity(interactableHandle) && pickupDbRo.TryGetPickupDataGuid(interactableHandle, out string pickupDataGuid) && assetLibrary.TryGetData(pickupDataGuid, out PickupData pickupData, true) && pickupData.HasInteractionDistanceOverride)
            {
                interactionDistance = pickupData.InteractionDistanceOverride;
            }
            else if (interactableDbRo.GetHasEntity(interactableHandle) && assetLibrary.TryGetData(interactableDbRo.GetInteractableDataGuid(interactableHandle), out InteractableData interactableData, true) && interactableData.HasInteractionDistanceOverride())
            {
                interactionDistance = interactableData.GetInteractionDistanceOverride();
            }
            else if (isForProximityInteract && entityType != EntityType.Pickup)
            {
                interactionDistance = globalSOs.GetClientOnlyPropertiesData().ProximityInteractDistance;
            }

            return interactionDistance;
        }

        /// <summary>
        /// Resolves whatever transition matches the trigger from the player's current state without
        /// calling CanTransition, so currency, record, item and daily-challenge gates are not
        /// checked here.
        /// </summary>
        public static void DoTransition(EntityHandle interactableHandle, EntityHandle playerUnitHandle, InteractionStateTransitionTrigger trigger, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InteractableDB.IReadonly interactableDbRo = worldState.GetInteractableDBRo();
            if (TryGetInteractionStateTransition(interactableHandle, playerUnitHandle, trigger, interactableDbRo, assetLibrary, out InteractableData _, out InteractionStateMachine _, out InteractionStateTransition stateTransition))
            {
                WorldCommandEntityInteractionStateChange.Resolve(playerUnitHandle, interactableHandle, stateTransition.GetTransitionHandle(), worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// True only when the entity exists, has a state machine, and that machine marks itself as
        /// a voting choice.
        /// </summary>
        public static bool IsVotingChoiceInteractable(EntityHandle interactableHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary)
        {
            return interactableDbRo.GetHasEntity(interactableHandle) && TryGetInteractionStateMachine(interactableHandle, interactableDbRo, assetLibrary, out var fsm) && fsm.IsVotingChoice();
        }

        /// <summary>
        /// voteType is Invalid when the entity or its state machine is missing; otherwise the state
        /// machine sets it.
        /// </summary>
        public static bool TryGetVotingChoiceType(EntityHandle interactableHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary, out PartyVoteType voteType)
        {
            if (interactableDbRo.GetHasEntity(interactableHandle) && TryGetInteractionStateMachine(interactableHandle, interactableDbRo, assetLibrary, out var fsm))
            {
                return fsm.TryGetVotingChoiceType(out voteType);
            }
            voteType = PartyVoteType.Invalid;
            return false;
        }

        /// <summary>
        /// True only for an existing interactable whose state machine reports a game-state
        /// transition.
        /// </summary>
        public static bool HasGameStateTransition(EntityHandle interactableHandle, InteractableDB.IReadonly interactableDbRo, AssetLibrary assetLibrary)
        {
            return interactableDbRo.GetHasEntity(interactableHandle) && TryGetInteractionStateMachine(interactableHandle, interactableDbRo, assetLibrary, out var fsm) && fsm.HasGameStateTransition();
        }

        /// <summary>
        /// Removes world-board collision from every interactable flagged HideInCombat;
        /// interactables whose data cannot be resolved are skipped because the lookup passes
        /// expectToFind as false.
        /// </summary>
        public static void BeginBattleInCombatZone(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldBoardDB worldBoardDb = worldState.GetWorldBoardDB();
            InteractableDB.IReadonly iactDbRo = worldState.GetInteractableDBRo();
            foreach (EntityHandle interactHandle in iactDbRo.GetInteractables())
            {
                //Remove collision from the WorldBoard for interactables flagged HideInCombat.
                string iactDataGuid = iactDbRo.GetInteractableDataGuid(interactHandle);
                if (assetLibrary.TryGetData(iactDataGuid, out InteractableData interactableData, false) && interactableData.HideInCombat())
                {
                    worldBoardDb.RemoveEntityCollision(interactHandle);
                }
            }
        }
    }
}
