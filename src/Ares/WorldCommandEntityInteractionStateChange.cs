/*
 * Carries one request from an instigator entity to move an interactable entity's interaction state
 * machine along one transition, and applies it to the world state. The public static Resolve first
 * reruns the CheckValidity chain that IsValidCommandFromClient also uses. It then deducts the
 * activation cost, updates player records, takes required items, and writes the new state and
 * collision. Next it walks the transition's sequencing events in order, sending each to a helper
 * that queues world state changes or resolves nested world commands. Some events stop the walk
 * early, and two vote paths return from Resolve entirely; a closing pass over linked sea breach
 * interactables runs whenever the walk ends without such a return. The nested FlatBuffers struct
 * writes the five instance fields and rebuilds a command through the parameterless constructor.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using FlatBuffers;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// World command holding the instigator, the interactable and the transition handle. Resolve
    /// checks worldEngine.IsDoingPrediction in several places, so it is written to run both during
    /// prediction and for real.
    /// </summary>
    public class WorldCommandEntityInteractionStateChange : WorldCommand
    {
        /// <summary>
        /// Returned by IsScheduled. It is set only by the four-argument constructor or by UnPackTo,
        /// and stays false for an instance made by the parameterless constructor until UnPackTo
        /// runs.
        /// </summary>
        private bool scheduled;
        /// <summary>
        /// Both handles start as InvalidEntity, so an instance from the parameterless constructor
        /// carries no usable entity until UnPackTo fills it; the four-argument constructor asserts
        /// real ones.
        /// </summary>
        private EntityHandle entityInstigator = EntityHandle.InvalidEntity;
        private EntityHandle entityInteractable = EntityHandle.InvalidEntity;
        /// <summary>
        /// Starts as the value cast from zero; the four-argument constructor asserts IsValid() on
        /// the value it is given before storing it.
        /// </summary>
        private InteractionStateTransitionHandle transitionHandle = (InteractionStateTransitionHandle)0u;

        /// <summary>
        /// Neither constructor sets this. It stays Invalid until SetWorldCommandId assigns it or
        /// UnPackTo copies it from a buffer, and it is serialized with the other four fields.
        /// </summary>
        private WorldCommandId worldCommandId = WorldCommandId.Invalid;

        /// <summary>
        /// UnPack calls this constructor and UnPackTo then overwrites all five fields, so the field
        /// initializers only matter until that happens.
        /// </summary>
        public WorldCommandEntityInteractionStateChange()
        {
            // default constructor needed for deserialization
        }

        /// <summary>
        /// Stores the three handles and the flag after asserting that each handle is valid;
        /// worldCommandId is left Invalid for the caller to set through SetWorldCommandId.
        /// </summary>
        public WorldCommandEntityInteractionStateChange(EntityHandle entityInstigator, EntityHandle entityInteractable, InteractionStateTransitionHandle transitionHandle, bool scheduled)
        {
            Log.Assert(LogGroups.Gameplay, entityInstigator.IsValid, "Expected entityInstigator to be valid");
            Log.Assert(LogGroups.Gameplay, entityInteractable.IsValid, "Expected entityInteractable to be valid");
            Log.Assert(LogGroups.Gameplay, transitionHandle.IsValid(), "Expected transitionHandle to be valid");

            this.entityInstigator = entityInstigator;
            this.entityInteractable = entityInteractable;
            this.transitionHandle = transitionHandle;
            this.scheduled = scheduled;
        }

        /// <summary>
        /// Returns the enum member naming this command's serialized form, which has the same name
        /// as the nested FlatBuffers struct below.
        /// </summary>
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandEntityInteractionStateChange;
        }

        /// <summary>
        /// Clients may send this command; IsValidCommandFromClient is the check this class provides
        /// for such a copy.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Returns the instigator, so the player identity tied to a client-sent copy is whichever
        /// entity started the interaction.
        /// </summary>
        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return entityInstigator;
        }

        /// <summary>
        /// Marked as predicted as a whole; Resolve still filters individual sequencing events by
        /// their own IsPredicted flag while worldEngine.IsDoingPrediction is set.
        /// </summary>
        public override bool IsPredicted()
        {
            return true;
        }

        /// <summary>
        /// Returns Invalid until an id has been assigned or read back from a buffer.
        /// </summary>
        public override WorldCommandId GetWorldCommandId()
        {
            return worldCommandId;
        }

        /// <summary>
        /// Replaces any earlier id; nothing here checks the value it receives.
        /// </summary>
        public override void SetWorldCommandId(WorldCommandId setWorldCommandId)
        {
            worldCommandId = setWorldCommandId;
        }

        /// <summary>
        /// Returns the flag passed to the constructor or read back from a buffer; apart from
        /// serialization, nothing in this class reads it.
        /// </summary>
        public override bool IsScheduled()
        {
            return scheduled;
        }

        /// <summary>
        /// Runs CheckValidity and discards its out values. Resolve runs the same check again
        /// against the state at resolution time, so passing here does not guarantee that Resolve
        /// will act.
        /// </summary>
        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return CheckValidity(entityInstigator, entityInteractable, transitionHandle, worldEngineRo, worldStateRo, assetLibrary, out InteractableData interactableData, out InteractionStateHandle currentStateHandle, out InteractionStateMachine stateMachine, out InteractionStateTransition transition);
        }

        /// <summary>
        /// Forwards the stored fields to the static Resolve, which other code can also call
        /// directly with its own handles.
        /// </summary>
        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Resolve(entityInstigator, entityInteractable, transitionHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Validation chain shared by IsValidCommandFromClient and Resolve. It returns false at the
        /// first failing check, and on success all four out values are filled for Resolve to reuse.
        /// The order matters because later checks need earlier outputs: the data guid leads to
        /// interactableData, which yields the current state, the state machine and the transition.
        /// After an early false, the outs hold whatever was set up to that point, and the rest keep
        /// the null or invalid values assigned at the top.
        /// </summary>
        private static bool CheckValidity(EntityHandle entityInstigator, EntityHandle entityInteractable, InteractionStateTransitionHandle transitionHandle,
            WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary,
            out InteractableData interactableData, out InteractionStateHandle currentStateHandle, out InteractionStateMachine stateMachine, out InteractionStateTransition transition)
        {
            // Out parameters must be assigned on every path; these defaults are what a caller sees
            // after an early false.
            interactableData = null;
            currentStateHandle = InteractionStateHandle.StateHandleInvalid;
            stateMachine = null;
            transition = null;

            // Only read-only views are taken, so this check changes no world state and can run
            // during client validation.
            InteractableDB.IReadonly interactableDBRo = worldStateRo.GetInteractableDBRo();
            UnitCombatDB.IReadonly unitCombatDBRo = worldStateRo.GetUnitCombatDBRo();
            CombatZoneDB.IReadonly combatZoneDBRo = worldStateRo.GetCombatZoneDBRo();
            // An interactable with no registered data guid, or with an empty one, fails without
            // logging anything.
            string dataGuid = interactableDBRo.GetInteractableDataGuid(entityInteractable);
            if (string.IsNullOrEmpty(dataGuid))
            {
                return false;
            }
            // The trailing false is passed through to the asset lookup; a missing asset also fails
            // without a log line here.
            if (!assetLibrary.TryGetData<InteractableData>(dataGuid, out interactableData, false))
            {
                return false;
            }

            // The helper gets both the interactable and the instigator, so the state it finds can
            // depend on who is asking. A failure is logged through MaliciousBytesError together
            // with the interactable handle.
            if (!InteractableHelper.TryGetCurrentInteractionStateHandle(interactableData, entityInteractable, entityInstigator, interactableDBRo, out currentStateHandle))
            {
                Log.MaliciousBytesError(LansaLix.Logging.LogType.Error, $"WorldCommandEntityInteractionStateChange: currentStateHandle for entityInteractable not found [DDI] {entityInteractable}");
                return false;
            }

            // Without a state machine, the interactable has no transitions that could be taken.
            if (!interactableData.TryGetInteractionStateMachine(out stateMachine, true))
            {
                return false;
            }

            // Rejects the command only when the state machine blocks interaction in combat and the
            // instigator is also in active combat according to the unit combat and combat zone
            // DBs.
            if (stateMachine.IsInteractionBlockedInCombat() && CombatZoneDBHelper.IsInActiveCombat(entityInstigator, unitCombatDBRo, combatZoneDBRo))
            {
                return false;
            }

            // The transition handle carried by the command must be found in this interactable's
            // data; a handle belonging to another interactable fails here and is logged with both
            // values.
            if (!interactableData.TryGetInteractionStateTransition(transitionHandle, out transition, false))
            {
                Log.MaliciousBytesError(LansaLix.Logging.LogType.Error, $"WorldCommandEntityInteractionStateChange: transition not found in interactable [DDI] {transitionHandle}, {interactableData}");
                return false;
            }

            // Last check in the chain. CanTransition works from the handles alone, and a refusal
            // is explained through failReason, which is logged at info level rather than as an
            // error.
            if (!InteractableHelper.CanTransition(entityInstigator, entityInteractable, transitionHandle, worldEngineRo, worldStateRo, assetLibrary, out InteractableHelper.TransitionFailureReason failReason))
            {
                Log.Info(LogGroups.Gameplay, $"WorldCommandEntityInteractionStateChange failed to do transition [DDI] {entityInstigator} {interactableData.DebugName} {transitionHandle}. Reason: {failReason}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the transition in this order: validate, charge the cost, update player records,
        /// take required items, write the new state and collision, reseed, run the sequencing
        /// events, then reset sea breaches. CheckValidity changes nothing, but every later return
        /// keeps what was already done. For example, a return after DeductActivationCost keeps the
        /// cost taken. The vote returns inside the event loop keep the state change and the earlier
        /// events.
        /// </summary>
        public static void Resolve(EntityHandle entityInstigator, EntityHandle entityInteractable, InteractionStateTransitionHandle transitionHandle,
            WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Writable DBs are fetched up front because the state, collision and inventory steps
            // below change them; the combat view stays read-only because this method only queries
            // it.
            InteractableDB interactableDB = worldState.GetInteractableDB();
            WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
            InventoryDB inventoryDB = worldState.GetInventoryDB();
            UnitCombatDB.IReadonly unitCombatDBRo = worldState.GetUnitCombatDBRo();

            // Checked again here because the state may have changed since the client-side check; a
            // failed check returns before any change is made or any world state change is queued.
            if (!CheckValidity(entityInstigator, entityInteractable, transitionHandle, worldEngine, worldState, assetLibrary,
                out InteractableData interactableData, out InteractionStateHandle currentStateHandle,
                out InteractionStateMachine stateMachine, out InteractionStateTransition transition))
            {
                return;
            }

            // Built from the writable world pieces and true, and passed only to
            // DeductActivationCost.
            PlayerRecordUpdateParameters playerUpdateParams = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, true);

            // deduct cost of activation first, otherwise this might be a prediction failure that occurs after the interaction was resolved
            if (!InteractableHelper.DeductActivationCost(entityInstigator, interactableData, transition, inventoryDB, playerUpdateParams, worldStateChanges))
            {
                return;
            }

            // When the transition does not trigger player record updates,
            // PlayerRecordsToUpdateOnTransition is not touched at all.
            if (transition.DoesTriggerPlayerRecordUpdates())
            {
                foreach (PlayerRecordVariableData playerRecordData in interactableData.PlayerRecordsToUpdateOnTransition)
                {
                    // The synchronization mode picks the scope of each update:
                    // InstancedForLocalClient updates only the instigator's record,
                    // SharedForAllClients adds to the record of every player in the run, and any
                    // other mode updates nothing.
                    if (stateMachine.GetSynchronizationMode() == InteractionStateMachine.SynchronizationMode.InstancedForLocalClient)
                    {
                        PlayerRecordHelper.UpdatePlayerRecord(entityInstigator, playerRecordData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                    else if (stateMachine.GetSynchronizationMode() == InteractionStateMachine.SynchronizationMode.SharedForAllClients)
                    {
                        PlayerRecordHelper.AddToPlayerRecordForAllPlayersInRun(playerRecordData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }

            // Gating by required item: the interactable must name an item, and when
            // ShouldTakeItemOnTransition is set, the instigator must give up numItemsToRequire of
            // it. Either failure returns after the activation cost has already been deducted. When
            // the item is required but not taken, nothing in this method checks that the
            // instigator holds it.
            if (transition.DoesRequireItem())
            {
                // The item comes from the interactable's gating data, not from the transition;
                // without one, the transition stops here with an info log.
                if (!interactableData.TryGetTransitionGatingRequireItemData(out IItemable itemToRequire))
                {
                    Log.Info(LogGroups.Gameplay, $"Require item condition caused a failure in transition {entityInstigator} {interactableData.DebugName} {transitionHandle} - no valid item could be found on the interactable");
                    return;
                }
                string itemToRequireGuid = itemToRequire.Guid;
                // The count comes from the gating condition on the interactable data; for example,
                // a condition count of 3 removes three of that item when the transition takes
                // items.
                int numItemsToRequire = interactableData.TransitionGatingRequireItemCondition.Count;
                if (transition.ShouldTakeItemOnTransition())
                {
                    // Removal may draw from any inventory location type, and the false argument is
                    // passed straight through; a false result stops the transition before the
                    // state changes.
                    if (!InventoryDBHelper.TryToRemoveItemFromAnyLocationType(entityInstigator, itemToRequireGuid, numItemsToRequire, false, worldEngine, worldState, assetLibrary, worldStateChanges))
                    {
                        Log.Info(LogGroups.Gameplay, $"Require item condition caused a failure in transition {entityInstigator} {interactableData.DebugName} {transitionHandle} - could not remove item from inventory");
                        return;
                    }
                }
            }

            // StateHandleDontChange is a marker rather than a real state. It is replaced with the
            // current state so that both the stored state and the queued change carry a concrete
            // handle. For example, if the current state is 2 and the transition is marked
            // DontChange, the state stays 2 while the transition's events still run.
            InteractionStateHandle toStateHandle = transition.GetStateHandleTo();
            if (toStateHandle == InteractionStateHandle.StateHandleDontChange)
            {
                toStateHandle = currentStateHandle;
            }

            // Writes the new state through the helper with both handles, matching how
            // CheckValidity read the current state.
            InteractableHelper.SetCurrentInteractionStateHandle(interactableData, entityInteractable, entityInstigator, toStateHandle, interactableDB);
            // Queues a record of the transition with its from and to states and the sync mode; the
            // id comes from worldEngine.CreateWscId, keyed by the change type.
            worldStateChanges.Add(new WorldStateChangeEntityInteractionState(entityInstigator, entityInteractable, transitionHandle, currentStateHandle, toStateHandle, stateMachine.GetSynchronizationMode(), worldEngine.CreateWscId(typeof(WorldStateChangeEntityInteractionState))));
            
            InteractionStateMachine.SynchronizationMode synchronizationMode = stateMachine.GetSynchronizationMode();
            // Collision follows the destination state: the state machine says whether
            // toStateHandle collides, and the branch below applies that either to every unit or
            // only to the instigator.
            bool didCollide = stateMachine.CanCollideInState(toStateHandle);
            // A shared machine sets or clears the interactable's own collision using its collision
            // data. Any other mode only adds or removes a per-unit collision entry for the
            // instigator, leaving the interactable's shared collision untouched.
            if (synchronizationMode == InteractionStateMachine.SynchronizationMode.SharedForAllClients)
            {
                if (didCollide)
                {    
                    worldBoardDB.SetEntityCollision(entityInteractable, interactableData.GetCollisionData());
                }
                else
                {
                    worldBoardDB.RemoveEntityCollision(entityInteractable);
                }
            }
            else
            {
                if (didCollide)
                {
                    worldBoardDB.AddEntityCollisionAllowedForUnit(entityInteractable, entityInstigator);
                }
                else
                {
                    worldBoardDB.RemoveEntityCollisionAllowedForUnit(entityInteractable, entityInstigator);
                }
            }

            // Cleared by the quest, passive turn-in and failed sea breach roll events. Once it is
            // false, the loop breaks after the current event and later sequencing events are
            // skipped. Nothing else in the method reads it.
            bool shouldTallyCombatAnalytics = true;
            // Read once before any event runs, so later events use this position even if an
            // earlier event removed the interactable from the world.
            FixVec2 interactablePos = worldBoardDB.GetEntityPosition(entityInteractable);

            // Reseed RNG before executing sequencing data as transitions may require random RNGs to be executed deterministically
            if (!CombatZoneDBHelper.IsInActiveCombat(entityInstigator, unitCombatDBRo, worldState.GetCombatZoneDBRo()))
            {
                // Skipped while the instigator is in active combat, so no reseed happens here in
                // combat; otherwise Reseed is given the Gameplay context, the value 0 and both
                // handles.
                RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay, 0, entityInstigator, entityInteractable, worldState, assetLibrary);
            }
            // Events run in the order the transition lists them. Many of them queue world state
            // changes or resolve nested world commands against the same worldState and
            // worldStateChanges, so later events see what earlier ones did.
            foreach (InteractionStateSequencingEvent seqEvent in transition.GetSequencingEvents())
            {
                // During prediction, only events whose command reports IsPredicted run; the others
                // are skipped in that pass. Because this uses continue, a skipped event also skips
                // the flag check at the bottom of the loop.
                if (worldEngine.IsDoingPrediction && !seqEvent.GetCommand().IsPredicted())
                {
                    continue;
                }
                // A command value that has no case here does nothing and moves on to the next
                // event.
                switch (seqEvent.GetCommand())
                {
                    case SequencingEventCommand.ForInstigatorClient_OpenUiScreen:
                        {
                            // Two string parameters and a bool are read from the event and passed
                            // on unchanged. The state passed to the UI change is read again from
                            // the transition's configured target, not from toStateHandle.
                            string screenId = seqEvent.GetParamString1();
                            string popupArgs = seqEvent.GetParamString2();
                            bool useExperimentalFlow = seqEvent.GetParamBool();
                            Log.Info(LogGroups.Engine, $"WorldCommandEntityInteractionStateChange triggered {seqEvent}( {screenId} ) on Interactable {entityInteractable}");
                            worldStateChanges.Add(new WorldStateChangeTriggerOpenUIScreenForInteractable(entityInteractable, entityInstigator, transition.GetStateHandleTo(), screenId, popupArgs, useExperimentalFlow));
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_SetWorldState:
                        {
                            Log.Info(LogGroups.Engine, $"WorldCommandEntityInteractionStateChange triggered {seqEvent} on Interactable {entityInteractable}");
                            // A null string parameter is replaced with an empty string before the
                            // change is queued.
                            worldStateChanges.Add(new WorldStateChangeTriggerSetWorldStateForInteractable(entityInteractable, entityInstigator, seqEvent.GetParamString1() ?? string.Empty));
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_SetPlayerRecordVar:
                        {
                            // Player-only and type-dependent; the helper below decides which value
                            // is written.
                            HandleSequenceEventSetPlayerRecordVar(entityInstigator, seqEvent, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_IncrementPlayerRecordVar:
                        {
                            HandleSequenceEventIncrementPlayerRecordVar(entityInstigator, seqEvent, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_UpdateQuestVisibility:
                        {
                            // The quest visibility refresh is queued only for player instigators;
                            // a non-player instigator gets nothing here.
                            if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDBRo, entityInstigator))
                            {
                                worldStateChanges.Add(new WorldStateChangeTriggerUpdateQuestAndDialogueVisibilityForInteractable(entityInteractable, entityInstigator));
                            }
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_EvaluateQuestChanges:
                        {
                            // This only flags the instigator in the quest DB; no quest is
                            // evaluated inside this method.
                            worldState.GetQuestDB().SetShouldEvalQuestChanges(entityInstigator);
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_UpdateUnlockVisibility:
                        {
                            if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDBRo, entityInstigator))
                            {
                                worldStateChanges.Add(new WorldStateChangeTriggerUpdateUnlockVisibilityForInteractable(entityInteractable, entityInstigator));
                            }
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_HandleQuest:
                        // A true result means a quest turn-in or start dialogue was queued, and
                        // that ends the event loop after this event.
                        if (HandleSequenceEventHandleQuest(entityInteractable, entityInstigator, worldEngine, worldState, assetLibrary, worldStateChanges))
                        {
                            shouldTallyCombatAnalytics = false;
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_HandleDialog:
                        {
                            worldStateChanges.Add(new WorldStateChangeTriggerDialogueForInteractable(entityInteractable, entityInstigator, worldEngine.CreateWscId(typeof(WorldStateChangeTriggerDialogueForInteractable))));
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_TurnInPassiveQuestsAndDailies:
                        {
                            // Ends the loop only when at least one passive quest was turned in.
                            if (HandleSequenceEventTurnInPassiveQuestsAndDailies(entityInteractable, entityInstigator, worldEngine, worldState, assetLibrary, worldStateChanges))
                            {
                                shouldTallyCombatAnalytics = false;
                            }
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_SeaBreachRollForSuccess:
                        // The opposite of the quest cases: a failed roll clears the flag and stops
                        // all later events, while a successful roll lets them run.
                        if (!HandleSequenceEventSeaBreachRollForSuccess(entityInteractable, entityInstigator, interactableData, seqEvent, worldEngine, worldState, assetLibrary, worldStateChanges))
                        {
                            shouldTallyCombatAnalytics = false;
                        }                        
                        break;
                    case SequencingEventCommand.ForInstigatorClient_SeaBreachFeedback:
                        // Queues feedback only if the interactable data has a feedback text key.
                        HandleSequenceEventSeaBreachFeedback(entityInteractable, entityInstigator, interactableData, seqEvent, worldEngine, worldState, assetLibrary, worldStateChanges);
                        break;
                    case SequencingEventCommand.ForInstigatorClient_AbilityUpgradeDraft:
                        {
                            // The draft settings come from the interactable data, not from the
                            // event's parameters.
                            HandleSequenceEventAbilityUpgradeDraft(entityInstigator, entityInteractable, interactableData.AbilityUpgradeDraftData, interactableData.AbilityUpgradeDraftBaseRarity, interactableData.AbilityUpgradeDraftMaxRarity, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_PassiveUpgradeDraft:
                        {
                            HandleSequenceEventPassiveUpgradeDraft(entityInstigator, entityInteractable, interactableData.PassiveUpgradeDraftData, interactableData.PassiveUpgradeDraftBaseRarity, interactableData.PassiveUpgradeDraftMaxRarity, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_AbilityUnlockForRunDraft:
                        {
                            // Resolved as a nested WorldCommandAbilityUnlockForRunDraftStart
                            // within this same resolution.
                            HandleSequenceEventAbilityUnlockForRunDraft(entityInstigator, entityInteractable, interactableData.AbilityDraftData, worldEngine, worldState, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_ItemDraft:
                        {
                            HandleSequenceEventItemDraft(entityInstigator, entityInteractable, interactableData.ItemDraftData, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_PassiveUpgradeSingleRandom:
                        {
                            // Same path as the passive upgrade draft case, but the helper offers a
                            // single passive.
                            HandleSequenceEventPassiveUpgradeSingleRandom(entityInstigator, entityInteractable, interactableData.PassiveUpgradeDraftData, interactableData.PassiveUpgradeDraftBaseRarity, interactableData.PassiveUpgradeDraftMaxRarity, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_AbilityAscensionDraft:
                        {
                            // Resolved as a nested ascension draft command using the
                            // interactable's draft data.
                            HandleSequenceEventAbilityAscensionDraft(entityInstigator, entityInteractable, interactableData.AbilityAscensionDraftData, worldEngine, worldState, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_SeaBreachStart:
                        {
                            // If the interactable has no SeaBreachEventData, an error is logged
                            // and the loop goes on to the next event.
                            if (interactableData.TryGetSeaBreachEventData(out SeaBreachEventData seaBreachEventData))
                            {
                                HandleSequenceEventSeaBreach(entityInstigator, entityInteractable, interactableData, seaBreachEventData, worldEngine, worldState, assetLibrary, worldStateChanges);
                            } else
                            {
                                Log.Error(LogGroups.Gameplay, $"Attempting to begin a sea breach on interactable {entityInteractable} for player {entityInstigator} but no SeaBreachEventData has been specified.");
                            }
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_SpawnActions:
                        // Spawns the interactable's actions through a thin wrapper;
                        // ForAllClients_SpawnActions calls the same helper directly.
                        HandleSequenceEventSpawnActions(entityInteractable, entityInstigator, worldEngine, worldState, assetLibrary, worldStateChanges);
                        break;
                    case SequencingEventCommand.ForInstigatorClient_ApplyRandomAbilityUpgrades:
                        // The upgrade counts and rarity are taken from the interactable data
                        // inside the wrapper.
                        HandleSequenceEventApplyRandomAbilityUpgrades(entityInstigator, entityInteractable, interactableData, worldEngine, worldState, assetLibrary, worldStateChanges);
                        break;
                    case SequencingEventCommand.ForInstigatorClient_ExitNarrativeStage:
                        // Hands off to WorldGenerationHelper with the instigator only; the
                        // interactable plays no part.
                        WorldGenerationHelper.ExitNarrativeStage(entityInstigator, worldEngine, worldState, assetLibrary, worldStateChanges);
                        break;
                    case SequencingEventCommand.ForInstigatorClient_PartyStartVote:
                        {
                            Log.Info(LogGroups.Voting, $"WorldCommandEntityInteractionStateChange triggered {seqEvent} (vote target: {entityInteractable}) (instigator: {entityInstigator})");
                            // Nothing happens unless the event carries a PartyVoteType. Each vote
                            // type below follows one pattern: if the instigator is not already
                            // channeling that same target, record the target, lock input, face the
                            // interactable and queue ChannelingStarted; then, outside prediction,
                            // call the matching helper. A repeated vote on the same target leaves
                            // channeling unchanged, but the start-vote change is still queued.
                            if (seqEvent.TryGetPartyVoteTypeVariableParam(out PartyVoteType partyVoteType))
                            {
                                // A rejected vote returns from Resolve itself, not just from this
                                // case: later sequencing events and the sea breach reset after the
                                // loop are skipped, while the state change already applied stays.
                                if (!PlayerVotingHelper.CanPlayerVoteOnEntityHandle(entityInstigator, entityInteractable, worldState, assetLibrary))
                                {
                                    Log.Info(LogGroups.Voting, $"WorldCommandEntityInteractionStateChange => rejecting vote (vote target: {entityInteractable}) (instigator: {entityInstigator})");
                                    return;
                                }
                                // Taken writable because every branch below records channeling
                                // targets for the instigator.
                                PlayerVotingDB playerVotingDB = worldState.GetPlayerVotingDB();
                                // Queued before the type-specific branches, so it goes out even
                                // when none of them matches or acts.
                                worldStateChanges.Add(new WorldStateChangeTriggerPartyStartVoteForInteractable(entityInteractable, entityInstigator, partyVoteType));
                                // JoinGame compares against the instigator's channeling new-run
                                // interactable, so a second vote on the same interactable skips
                                // the whole block.
                                if (partyVoteType == PartyVoteType.JoinGame 
                                    && playerVotingDB.GetChannelingNewRunInteractable(entityInstigator) != entityInteractable)
                                {
                                    // JoinGame sets both the channeling interactable and the
                                    // new-run one; the other branches set the channeling
                                    // interactable plus their own target.
                                    playerVotingDB.SetChannelingInteractable(entityInstigator, entityInteractable);
                                    playerVotingDB.SetChannelingNewRunInteractable(entityInstigator, entityInteractable);
                                    playerVotingDB.SetIsInputLockedForChanneling(entityInstigator, true);
                                    WorldBoardHelper.RotateEntityToFaceEntity(entityInstigator, entityInteractable, worldState.GetWorldBoardDB());
                                    worldStateChanges.Add(new WorldStateChangeChannelingStarted(entityInstigator, entityInteractable));

                                    // Check if channeling player is ready to start a game
                                    if (!worldEngine.IsDoingPrediction)
                                    {
                                        // The party id comes from the unit combat DB; a null or
                                        // empty id ends channeling at once as a placement failure
                                        // with partyIdIsInvalid set.
                                        string partyId = unitCombatDBRo.GetPartyId(entityInstigator);
                                        if (string.IsNullOrEmpty(partyId))
                                        {
                                            // A player with no party id cannot be placed, so
                                            // channeling ends as a placement failure for an
                                            // invalid party id.
                                            PlayerVotingHelper.EndChannelingForGamePlacementFailure(entityInstigator, partyId, partyIdIsInvalid: true, partyMembersMissing: false, string.Empty, worldState, worldStateChanges);
                                        }
                                        else
                                        {
                                            // Checked with a fresh read-only view. If the full
                                            // party is not present, a nested
                                            // WorldCommandRunCreationFailed is resolved and
                                            // Resolve returns, which skips later events and the
                                            // sea breach reset.
                                            if (!PlayerVotingHelper.IsFullPartyPresent(entityInstigator, worldState.GetUnitCombatDBRo()))
                                            {
                                                // setFailedForEntireParty false limits the failure
                                                // to the instigator, setPartyMembersMissing records
                                                // the reason, and the empty string is passed
                                                // through.
                                                worldEngine.ResolveWorldCommand(new WorldCommandRunCreationFailed(entityInstigator, partyId, setFailedForEntireParty: false, setPartyMembersMissing: true, string.Empty), worldState, worldStateChanges);
                                                Log.Info(LogGroups.Voting, $"WorldCommandEntityInteractionStateChange => rejecting vote (vote target: {entityInteractable}) (instigator: {entityInstigator}) because full party is not present");
                                                return;
                                            }

                                            // Reached only with a non-empty party id and the full
                                            // party present; the helper is given the party id
                                            // rather than the instigator.
                                            PlayerVotingHelper.RequestGamePlacementIfChannelingComplete(partyId, worldEngine, worldState, assetLibrary, worldStateChanges);
                                        }
                                    }
                                }
                                else if (partyVoteType == PartyVoteType.ChangeStage)
                                {
                                    (Stage stage, StageMutatorData stageMutator, StageBookData stageBook) = WorldGenerationHelper.DetermineNextStage(entityInteractable, interactableData, worldState.GetWorldGenerationDBRo(), worldState.GetInteractableDBRo(), assetLibrary);
                                    // The next stage is worked out from the interactable and the
                                    // world generation state, and the branch acts only if its guid
                                    // differs from the stage already being channeled. A null
                                    // stageMutator or stageBook is stored as an empty string.
                                    if (playerVotingDB.GetChannelingStage(entityInstigator).stageGuid != stage.Guid)
                                    {
                                        playerVotingDB.SetChannelingInteractable(entityInstigator, entityInteractable);
                                        playerVotingDB.SetChannelingStage(entityInstigator, stage.Guid, stageMutator?.Guid ?? string.Empty, stageBook?.Guid ?? string.Empty);
                                        playerVotingDB.SetIsInputLockedForChanneling(entityInstigator, true);
                                        WorldBoardHelper.RotateEntityToFaceEntity(entityInstigator, entityInteractable, worldState.GetWorldBoardDB());
                                        worldStateChanges.Add(new WorldStateChangeChannelingStarted(entityInstigator, entityInteractable, stage));
                                        
                                        // Check if channeling player is ready to start a game
                                        if (!worldEngine.IsDoingPrediction)
                                        {
                                            PlayerVotingHelper.ChangeStageIfChannelingComplete(worldEngine, worldState, assetLibrary, worldStateChanges);
                                        }
                                    }
                                }
                                else if (partyVoteType == PartyVoteType.ChunkChoice
                                    && worldState.GetWorldGenerationDB().TryGetPendingChunkChoiceForInteractable(entityInteractable, out PendingChunkChoice.IReadonly pendingChunkChoiceRo)
                                    && assetLibrary.TryGetData(pendingChunkChoiceRo.GetChunkGuid(), out Chunk chosenChunk, true)
                                    && playerVotingDB.GetChannelingChunk(entityInstigator) != pendingChunkChoiceRo.GetChunkGuid())
                                {
                                    // Reached only when the vote is a chunk choice, the
                                    // interactable has a pending chunk choice, its chunk asset
                                    // loads, and the instigator is not already channeling that
                                    // chunk guid; otherwise this vote changes no channeling state.
                                    playerVotingDB.SetChannelingInteractable(entityInstigator, entityInteractable);
                                    playerVotingDB.SetChannelingChunk(entityInstigator, pendingChunkChoiceRo.GetChunkGuid());
                                    playerVotingDB.SetIsInputLockedForChanneling(entityInstigator, true);
                                    WorldBoardHelper.RotateEntityToFaceEntity(entityInstigator, entityInteractable, worldState.GetWorldBoardDB());
                                    worldStateChanges.Add(new WorldStateChangeChannelingStarted(entityInstigator, entityInteractable, chosenChunk));

                                    // Check if channeling player is ready to continue to the next chunk
                                    if (!worldEngine.IsDoingPrediction)
                                    {
                                        PlayerVotingHelper.UnlockChunkIfChannelingComplete(worldEngine, worldState, assetLibrary, worldStateChanges);
                                    }
                                }
                                else if (partyVoteType == PartyVoteType.VillainChoice 
                                    && interactableData.VillainData != null 
                                    && playerVotingDB.GetChannelingVillain(entityInstigator) != interactableData.VillainData.Guid)
                                {
                                    // Requires VillainData on the interactable; without it, a
                                    // VillainChoice vote only queues the start-vote change above.
                                    playerVotingDB.SetChannelingInteractable(entityInstigator, entityInteractable);
                                    playerVotingDB.SetChannelingVillain(entityInstigator, interactableData.VillainData.Guid);
                                    playerVotingDB.SetIsInputLockedForChanneling(entityInstigator, true);
                                    WorldBoardHelper.RotateEntityToFaceEntity(entityInstigator, entityInteractable, worldState.GetWorldBoardDB());
                                    worldStateChanges.Add(new WorldStateChangeChannelingStarted(entityInstigator, entityInteractable, interactableData.VillainData));

                                    // Check if channeling player is ready to choose the villain
                                    if (!worldEngine.IsDoingPrediction)
                                    {
                                        PlayerVotingHelper.ChooseVillainIfChannelingComplete(worldEngine, worldState, assetLibrary, worldStateChanges);
                                    }
                                }
                                else if (partyVoteType == PartyVoteType.StartBattle)
                                {
                                    // StartBattle treats the entity the interactable is linked to
                                    // as the combat zone; an invalid link, or a zone already being
                                    // channeled, leaves channeling unchanged.
                                    EntityHandle linkedCombatZone = interactableDB.GetEntityLinkedTo(entityInteractable);
                                    if (linkedCombatZone.IsValid && playerVotingDB.GetChannelingCombatZone(entityInstigator) != linkedCombatZone)
                                    {
                                        playerVotingDB.SetChannelingInteractable(entityInstigator, entityInteractable);
                                        playerVotingDB.SetChannelingCombatZone(entityInstigator, linkedCombatZone);
                                        playerVotingDB.SetIsInputLockedForChanneling(entityInstigator, true);
                                        WorldBoardHelper.RotateEntityToFaceEntity(entityInstigator, entityInteractable, worldState.GetWorldBoardDB());
                                        worldStateChanges.Add(new WorldStateChangeChannelingStarted(entityInstigator, entityInteractable, linkedCombatZone));

                                        // Check if channeling player is ready to start a battle
                                        if (!worldEngine.IsDoingPrediction)
                                        {
                                            PlayerVotingHelper.StartBattleIfChannelingComplete(worldEngine, worldState, assetLibrary, worldStateChanges);
                                        }
                                    }
                                }
                                else if (partyVoteType == PartyVoteType.GenericInteractableChoice
                                    && playerVotingDB.GetChannelingGenericInteractable(entityInstigator) != entityInteractable)
                                {
                                    // A generic choice records no extra target beyond the
                                    // channeling interactable.
                                    playerVotingDB.SetChannelingInteractable(entityInstigator, entityInteractable);
                                    playerVotingDB.SetIsInputLockedForChanneling(entityInstigator, true);
                                    WorldBoardHelper.RotateEntityToFaceEntity(entityInstigator, entityInteractable, worldState.GetWorldBoardDB());
                                    worldStateChanges.Add(new WorldStateChangeChannelingStarted(entityInstigator, entityInteractable));

                                    // Check if channeling player is ready to proceed with a generic choice
                                    if (!worldEngine.IsDoingPrediction)
                                    {
                                        PlayerVotingHelper.TransitionGenericInteractableIfChannelingComplete(worldEngine, worldState, assetLibrary, worldStateChanges);
                                    }
                                }
                            }
                        }
                        break;

                    // HACK: probably shouldn't have different commands for instigator vs all. But we want to generate loot for all because loot db is shared... this is a bit weird because package UI wants to know the loot which means client knows about loot for that player already...
                    case SequencingEventCommand.ForInstigatorClient_GenerateLoot:
                        // Goes through HandleSequenceEventGenerateLoot, which passes the
                        // instigator as the unit for player-specific loot, unlike
                        // ForAllClients_GenerateLoot below.
                        HandleSequenceEventGenerateLoot(entityInteractable, interactableData, entityInstigator, worldEngine, worldState, assetLibrary, worldStateChanges);
                        break;
                    case SequencingEventCommand.ForInstigatorClient_ApplyStatusEffect:
                        // Ends in the same ActivateTotem call as ForAllClients_ApplyStatusEffect,
                        // reached through a wrapper.
                        HandleSequenceEventApplyStatusEffectToInstigator(entityInteractable, entityInstigator, worldEngine, worldState, assetLibrary, worldStateChanges);
                        break;
                    case SequencingEventCommand.ForInstigatorClient_GrantCosmeticVaultReward:
                        {
                            Log.Info(LogGroups.Engine, $"WorldCommandEntityInteractionStateChange triggered {seqEvent}");
                            // Passes both handles on to the cosmetic vault helper; nothing else
                            // happens here.
                            CosmeticVaultHelper.GrantPendingCosmeticVaultReward(entityInteractable, entityInstigator, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForAllClients_SpawnActions:
                        {
                            Log.Info(LogGroups.Engine, $"WorldCommandEntityInteractionStateChange triggered {seqEvent}");
                            // Same helper as ForInstigatorClient_SpawnActions, called directly.
                            InteractableHelper.SpawnInteractableActions(entityInteractable, entityInstigator, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForAllClients_SetEntityCollisionEnabled:
                        {
                            Log.Info(LogGroups.Engine, $"WorldCommandEntityInteractionStateChange triggered {seqEvent}( {seqEvent.GetParamBool()} ) on Interactable {entityInteractable}");
                            // The event's bool chooses between setting collision from the
                            // interactable's collision data and removing it, replacing whatever
                            // the state machine step set earlier in Resolve.
                            if (seqEvent.GetParamBool())
                            {
                                worldBoardDB.SetEntityCollision(entityInteractable, interactableData.GetCollisionData());
                            }
                            else
                            {
                                worldBoardDB.RemoveEntityCollision(entityInteractable);
                            }
                        }
                        break;
                    case SequencingEventCommand.ForAllClients_RemoveEntityFromWorld:
                        {
                            Log.Info(LogGroups.Engine, $"WorldCommandEntityInteractionStateChange triggered {seqEvent}");
                            // Removes the interactable itself; later events still get its handle
                            // and use the position read before the loop.
                            EntityDBHelpers.RemoveEntity(worldState, entityInteractable);
                        }
                        break;
                    case SequencingEventCommand.ForAllClients_OpenChest:
                        {
                            Log.Info(LogGroups.Engine, $"WorldCommandEntityInteractionStateChange triggered {seqEvent}");
                            // Opening is left to InteractableHelper with both handles.
                            InteractableHelper.OpenChest(entityInstigator, entityInteractable, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForAllClients_GenerateLoot:
                        {
                            Log.Info(LogGroups.Engine, $"WorldCommandEntityInteractionStateChange triggered {seqEvent}");

                            FixVec2 instigatorPos = worldBoardDB.GetEntityPosition(entityInstigator);
                            // SpawnLootOnPlayer moves the drop point to the instigator's current
                            // position; otherwise the position read before the loop is used.
                            FixVec2 lootGenerationPos = interactableData.SpawnLootOnPlayer ? instigatorPos : interactablePos;
                            LootTableData exclusiveLootTableData = interactableData.GetExclusiveLootTableData();
                            if (exclusiveLootTableData != null)
                            {
                                string exclusiveLootTableDataGuid = exclusiveLootTableData.Guid;
                                // InvalidEntity is passed as the unit argument, where
                                // HandleSequenceEventGenerateLoot passes the instigator.
                                GenerateLootHelper.GeneratePlayerSpecificLoot(lootGenerationPos, exclusiveLootTableDataGuid, EntityHandle.InvalidEntity, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }

                            LootTableData sharedLootTableData = interactableData.GetSharedLootTableData();
                            if (sharedLootTableData != null)
                            {
                                string sharedLootTableDataGuid = sharedLootTableData.Guid;
                                // Shared loot is generated separately from the exclusive table;
                                // either, both or neither may be set.
                                GenerateLootHelper.GenerateSharedLoot(lootGenerationPos, sharedLootTableDataGuid, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                        break;
                    case SequencingEventCommand.ForAllClients_ApplyStatusEffect:
                        {
                            Log.Info(LogGroups.Engine, $"WorldCommandEntityInteractionStateChange triggered {seqEvent}");
                            // ActivateTotem takes the instigator first and the interactable
                            // second.
                            StatusEffectHelper.ActivateTotem(entityInstigator, entityInteractable, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        break;
                    case SequencingEventCommand.ForAllClients_IncrementStageObjective:
                        {
                            Log.Info(LogGroups.Engine, $"WorldCommandEntityInteractionStateChange triggered {seqEvent}");
                            // The increment happens only if the event carries a stage objective
                            // variable, and it is recorded at the interactable position read
                            // before the loop.
                            if (seqEvent.TryGetStageObjectiveVariableParam(out StageRecordCustomVariable stageObjective))
                            {
                                StageRecordHelper.AddStageRecord(entityInstigator, stageObjective, interactablePos, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_RequestPlacement:
                        {
                            // Queues an unranked placement request for the instigator.
                            worldStateChanges.Add(new WorldStateChangeTriggerRequestPlacementForInteractable(entityInteractable, entityInstigator, isRanked: false));
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_RequestPlacementRanked:
                        {
                            // Same change as the case above, with isRanked set to true.
                            worldStateChanges.Add(new WorldStateChangeTriggerRequestPlacementForInteractable(entityInteractable, entityInstigator, isRanked: true));
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_ChangeClassForDailyChallenge:
                        {
                            // Runs only when the interactable names a daily challenge class and
                            // the instigator has neither a saved class nor saved trinkets for
                            // restoration. While those saves exist, another interaction does
                            // nothing here, and the first saved loadout is kept.
                            if (interactableData.DailyChallengeClass != null &&
                                !worldState.GetCharacterClassDBRo().TryGetCharacterClassIdForDailyChallengeRestoration(entityInstigator, out string _, false) &&
                                !worldState.GetInventoryDBRo().TryGetCurrentTrinketsForDailyChallengeRestoration(entityInstigator, out IReadOnlyList<TrinketState.IReadonly> _, false))
                            {
                                // The current class and trinkets are saved before anything is
                                // changed.
                                worldState.GetCharacterClassDB().SaveCurrentCharacterClassForDailyChallengeRestoration(entityInstigator);
                                worldState.GetInventoryDB().SaveCurrentTrinketsForDailyChallengeRestoration(entityInstigator);

                                // We want Noc to lock their trinket at the start, so we clear the default class trinket for them.
                                TrinketsHelper.SetTrinketsUnlocked(entityInstigator, Array.Empty<string>(), worldEngine, worldState, assetLibrary, worldStateChanges);
                                // Clearing both the unlocked and equipped lists leaves the
                                // instigator with no trinkets before the class changes.
                                TrinketsHelper.SetTrinketsEquippedForCurrentClass(entityInstigator, Array.Empty<string>(), worldEngine, worldState, assetLibrary, worldStateChanges);

                                // Resolved as a nested world command within this resolution, using
                                // the class guid from the interactable data.
                                WorldCommandSetPlayerClass setPlayerClass = new WorldCommandSetPlayerClass(entityInstigator, interactableData.DailyChallengeClass.Guid);
                                // Setting the class resets the Trinkets, so execute command first
                                worldEngine.ResolveWorldCommand(setPlayerClass, worldState, worldStateChanges);

                                // The pooled list goes back when the using block ends; here it
                                // holds at most one trinket guid.
                                using (GenericPools.GetList(out List<string> trinketGuids))
                                {
                                    // The interactable's aux data guid counts as a trinket only if
                                    // it is non-empty and loads as TrinketData; otherwise the list
                                    // stays empty and the instigator ends up with no trinkets.
                                    if (worldState.GetInteractableDBRo().GetAuxDataGuid(entityInteractable) is string trinketGuid &&
                                        !string.IsNullOrEmpty(trinketGuid) &&
                                        assetLibrary.TryGetData(trinketGuid, out TrinketData trinketData, true))
                                    {
                                        trinketGuids.Add(trinketGuid);
                                    }

                                    // Unlocks and equips the list for the class just set; an empty
                                    // list keeps the instigator without trinkets.
                                    TrinketsHelper.SetTrinketsUnlocked(entityInstigator, trinketGuids, worldEngine, worldState, assetLibrary, worldStateChanges);
                                    TrinketsHelper.SetTrinketsEquippedForCurrentClass(entityInstigator, trinketGuids, worldEngine, worldState, assetLibrary, worldStateChanges);

                                    // Once no class selection interactable is active, the world
                                    // moves to the next chunk without a vote.
                                    if (!WorldGenerationHelper.AreAnyClassSelectionInteractablesActive(worldState, assetLibrary))
                                    {
                                        WorldGenerationHelper.AdvanceToNextChunkAutomatically(worldEngine, worldState, assetLibrary, worldStateChanges);
                                    }
                                }
                            }
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_ModifyEquipmentFromInteractable:
                        {
                            // Every limit is read from the interactable data and the stored
                            // position; this change only starts the modification, and no equipment
                            // is changed here.
                            worldStateChanges.Add(new WorldStateChangeVestigeModificationStarted(
                                entityInstigator,
                                entityInteractable,
                                interactableData.VestigeModificationType,
                                interactablePos,
                                interactableData.MinEquipmentModificationRarity,
                                interactableData.MaxEquipmentModificationRarity,
                                interactableData.AllowUntouchableModification,
                                interactableData.RequireModificationTaken));
                        }
                        break;
                    case SequencingEventCommand.ForInstigatorClient_RestoreCharacterCustomizationInPrologue:
                        {
                            // Only restores appearance and queues no change itself; the helper is
                            // given no worldStateChanges.
                            LoadCharacterHelper.RestoreAppearanceInPrologue(entityInstigator, worldEngine, worldState, assetLibrary);
                        }
                        break;
                }

                // Checked after each event that was not skipped. Breaking here skips all events
                // after the one that cleared the flag, but the sea breach reset below still runs.
                if (!shouldTallyCombatAnalytics)
                {
                    break;
                }
            }

            // If this interactable has downstream seabreach sequence options, reset them IF they have never been triggered.
            // Sea Breach state resets only apply to their initial open state, since active and completed states are fully managed by Server
            foreach (EntityHandle seaBreachInteractable in SeaBreachHelper.GetSeaBreachInteractablesForEventChoice(entityInstigator, entityInteractable, worldEngine, worldState, assetLibrary))
            {
                // Completion is queued for each linked sea breach interactable that is not active;
                // active ones are left alone.
                if (!SeaBreachHelper.IsSeaBreachActive(entityInstigator, seaBreachInteractable, worldEngine, worldState, assetLibrary))
                {
                    worldStateChanges.Add(new WorldStateChangeSeaBreachComplete(entityInstigator, seaBreachInteractable));
                }
            }
        }

        /// <summary>
        /// Used in log text; the command id and the scheduled flag are left out.
        /// </summary>
        public override string ToString()
        {
            return $"{GetType().Name}-entityInstigator:{entityInstigator}-entityInteractable:{entityInteractable}-transitionHandle:{transitionHandle}";
        }

        /// <summary>
        /// Sets a typed player record, for player instigators only. The event's parameters supply
        /// the variable and one value per type, and the variable's DataType picks which value is
        /// written. For example, a Bool variable writes boolValue and ignores integerValue and
        /// byteValue. A data type outside the three cases, or a failed parameter read, writes
        /// nothing.
        /// </summary>
        private static void HandleSequenceEventSetPlayerRecordVar(EntityHandle instigatorUnitHandle, InteractionStateSequencingEvent seqEvent, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB.IReadonly unitCombatDBRo = worldState.GetUnitCombatDBRo();
            if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDBRo, instigatorUnitHandle)
                && seqEvent.TryGetSetPlayerRecordVarParams(out PlayerRecordVariableData playerRecordVarData, out int integerValue, out bool boolValue, out byte byteValue, assetLibrary))
            {
                switch (playerRecordVarData.DataType)
                {
                    case PlayerRecordVariableDataType.Integer:
                        PlayerRecordHelper.SetPlayerRecord(instigatorUnitHandle, playerRecordVarData.Guid, integerValue, worldEngine, worldState, assetLibrary, worldStateChanges);
                        break;
                    case PlayerRecordVariableDataType.Bool:
                        PlayerRecordHelper.SetPlayerRecord(instigatorUnitHandle, playerRecordVarData.Guid, boolValue, worldEngine, worldState, assetLibrary, worldStateChanges);
                        break;
                    case PlayerRecordVariableDataType.Byte:
                        PlayerRecordHelper.SetPlayerRecord(instigatorUnitHandle, playerRecordVarData.Guid, byteValue, worldEngine, worldState, assetLibrary, worldStateChanges);
                        break;
                }
            }
        }
        
        /// <summary>
        /// Adds integerValue to the record, for player instigators only; a non-player or an event
        /// whose parameters cannot be read changes nothing.
        /// </summary>
        private static void HandleSequenceEventIncrementPlayerRecordVar(EntityHandle instigatorUnitHandle, InteractionStateSequencingEvent seqEvent, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            UnitCombatDB.IReadonly unitCombatDBRo = worldState.GetUnitCombatDBRo();
            if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDBRo, instigatorUnitHandle)
                && seqEvent.TryGetIncPlayerRecordVarParams(out PlayerRecordVariableData playerRecordVarData, out int integerValue, assetLibrary))
            {
                PlayerRecordHelper.IncrementPlayerRecord(instigatorUnitHandle, playerRecordVarData.Guid, integerValue, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }
        
        /// <summary>
        /// Rolls against a percent chance: the sea breach data's base plus a per-instigator
        /// modifier stored on the first linked sea breach interactable. For example, base 40 and
        /// modifier 10 give finalChance 50, so a drawn 49 succeeds and 50 fails. On failure, the
        /// modifier grows by ChanceAdjustmentOnFailure; with 15 it becomes 25, so the next roll
        /// needs a value below 65. Failure actions also run on the instigator. Without a linked sea
        /// breach or its data, no roll happens and false is returned.
        /// </summary>
        private static bool HandleSequenceEventSeaBreachRollForSuccess(EntityHandle interactableHandle, EntityHandle instigatorUnitHandle, InteractableData interactableData, InteractionStateSequencingEvent seqEvent, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InteractableDB interactableDB = worldState.GetInteractableDB();
            WorldBoardDB worldBoardDB = worldState.GetWorldBoardDB();
            // Assigned only inside the roll block; with no roll it stays 0 and is not read.
            int deltaOnFailure = 0;

            // Break on check first to avoid failure on overall sea breach event ending successfully due to chance adjustment
            EntityHandle seabreachInteractableHandle = SeaBreachHelper.GetFirstSeaBreachInteractableForEventChoice(instigatorUnitHandle, interactableHandle, worldEngine, worldState, assetLibrary);
            // The result when no roll happens, which the caller treats like a failed roll and
            // which stops later events.
            bool roll100Success = false;
            // A roll needs both a linked sea breach interactable and sea breach data on this
            // interactable.
            if (seabreachInteractableHandle.IsValid && interactableData.TryGetSeaBreachEventData(out SeaBreachEventData seaBreachEventData))
            {
                int baseChance = seaBreachEventData.BaseChance;
                deltaOnFailure = seaBreachEventData.ChanceAdjustmentOnFailure;

                // The modifier is read per instigator, so each player's chance on the same sea
                // breach changes separately.
                int chanceAdjustment = seabreachInteractableHandle.IsValid ? interactableDB.GetChanceModifier(seabreachInteractableHandle, instigatorUnitHandle) : interactableDB.GetChanceModifier(interactableHandle, instigatorUnitHandle);
                int finalChance = baseChance + chanceAdjustment;
                // Reseed is called right before the draw, with the current modifier as its value
                // alongside the instigator and sea breach handles.
                RunStabilizationHelper.Reseed(RunStabilizationHelper.ReseedContext.Gameplay, chanceAdjustment, instigatorUnitHandle, seabreachInteractableHandle, worldState, assetLibrary);
                // If Next(100) returns values from 0 to 99, a finalChance of 0 or less never
                // succeeds and one of 100 or more always does.
                roll100Success = worldState.GetRNG().Next(100) < finalChance;

                // Apply deltaOnFailure if roll fails
                if (!roll100Success)
                {
                    // If applying the deltaOnFailure facilitylevel to a seabreach parent, other interactables using said parent will experience the
                    // facilitylevel adjustment. Mainly don't want this to happen if sea breach success was determined by an interactable roll. (Otherwise
                    // chest1 could fail a seabreach, and chest2 would also experience the level adjustment)
                    if (seabreachInteractableHandle.IsValid)
                    {
                        // The new modifier is the old one plus the delta; for example, 10 and 15
                        // give 25, and a negative delta would lower the chance instead.
                        interactableDB.SetChanceModifier(seabreachInteractableHandle, instigatorUnitHandle, chanceAdjustment + deltaOnFailure);
                    }
                    else
                    {
                        interactableDB.SetChanceModifier(interactableHandle, instigatorUnitHandle, chanceAdjustment + deltaOnFailure);
                    }

                    // Failure actions start at the instigator's position, use the interactable's
                    // target info and roll-failure action wrappers, and are resolved right away.
                    FixVec2 entityPos = worldBoardDB.GetEntityPosition(instigatorUnitHandle);
                    CombatEngineHelper.AddPassiveActionsToActionStackAndResolve(instigatorUnitHandle, worldState, entityPos, interactableData.GetActionTargetInfo(), interactableData.GetActionDataWrappersForRollFailure(), lootableData: null, interactableData, worldEngine, worldStateChanges);            
                }
            }
            
            // Queued for both outcomes, including when no roll happened.
            worldStateChanges.Add(new WorldStateChangeInteractableRollForSuccessPerformed(instigatorUnitHandle, interactableHandle, roll100Success));
            
            return roll100Success;
        }
        
        /// <summary>
        /// Uses only the interactable data's feedback key; seqEvent and the engine pieces are not
        /// read.
        /// </summary>
        private static void HandleSequenceEventSeaBreachFeedback(EntityHandle interactableHandle, EntityHandle instigatorUnitHandle, InteractableData interactableData, InteractionStateSequencingEvent seqEvent, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            string seaBreachFeedbackText = interactableData.SeaBreachFeedbackTextKey;
            // An unset key queues nothing.
            if (!seaBreachFeedbackText.IsLocKeyNullOrEmpty())
            {
                worldStateChanges.Add(new WorldStateChangeSeaBreachFeedback(instigatorUnitHandle, interactableHandle, seaBreachFeedbackText));
            }
        }

        /// <summary>
        /// Picks one quest action for a player instigator, in priority order: a quest ready to turn
        /// in, then one ready to accept, then a sub-objective waiting on this interaction. Only the
        /// first two queue dialogue and return true, which ends the event loop. The
        /// waiting-on-interaction path updates records, loot and dialogue but returns false, as
        /// does a non-player instigator.
        /// </summary>
        private static bool HandleSequenceEventHandleQuest(EntityHandle interactableHandle, EntityHandle instigatorUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldBoardDB.IReadonly worldBoardDBRo = worldState.GetWorldBoardDBRo();
            UnitCombatDB.IReadonly unitCombatDBRo = worldState.GetUnitCombatDBRo();

            if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDBRo, instigatorUnitHandle))
            {
                // Called before the lookups below, so they see whatever state it leaves behind.
                QuestHelper.RollRandomRunOnlyQuestIfNecessary(instigatorUnitHandle, interactableHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

                QuestData questTryingToTurnIn = QuestHelper.QuestReadyToTurnIn(instigatorUnitHandle, interactableHandle, worldState, assetLibrary);
                if (questTryingToTurnIn != null)
                {
                    worldStateChanges.Add(new WorldStateChangeTriggerTurnInDialogueForQuest(interactableHandle, instigatorUnitHandle, questTryingToTurnIn, false, worldEngine.CreateWscId(typeof(WorldStateChangeTriggerTurnInDialogueForQuest))));
                    return true;
                }
                else
                {
                    // Consulted only when nothing is ready to turn in; the trailing false is
                    // passed through.
                    QuestData questWaitingToBeAccepted = QuestHelper.QuestReadyToAccept(instigatorUnitHandle, interactableHandle, worldState.GetQuestDBRo(), worldState.GetScriptableObjectDBRo(), worldEngine, worldState, assetLibrary, false);
                    if (questWaitingToBeAccepted != null)
                    {
                        worldStateChanges.Add(new WorldStateChangeTriggerStartDialogueForQuest(interactableHandle, instigatorUnitHandle, questWaitingToBeAccepted, false, worldEngine.CreateWscId(typeof(WorldStateChangeTriggerStartDialogueForQuest))));
                        return true;
                    }
                    else
                    {   
                        // The quest and its sub-objective must both be found for the interaction
                        // to count; if either is null, nothing happens.
                        QuestData questWaitingForInteraction = QuestHelper.QuestAwaitingInteraction(instigatorUnitHandle, interactableHandle, worldState.GetQuestDBRo(), worldEngine, worldState, worldState.GetScriptableObjectDBRo(), assetLibrary, true);
                        QuestSubObjectiveData subObjectiveWaitingForInteraction = QuestHelper.QuestSubObjectiveAwaitingInteraction(instigatorUnitHandle, interactableHandle, worldState.GetQuestDBRo(), worldEngine, worldState, worldState.GetScriptableObjectDBRo(), assetLibrary);
                        
                        if (questWaitingForInteraction != null && subObjectiveWaitingForInteraction != null)
                        {
                            // Asserts that the sub-objective belongs to the quest found; the
                            // discarded out is used only for that check.
                            Log.Assert(LogGroups.Gameplay, questWaitingForInteraction.TryGetSubObjectiveDataWithId(subObjectiveWaitingForInteraction.Id, out QuestSubObjectiveData _));
                            // Updates the player record that the sub-objective points to.
                            PlayerRecordHelper.UpdatePlayerRecord(instigatorUnitHandle, subObjectiveWaitingForInteraction.PlayerRecord.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);

                            // Loot drops at the instigator or at the interactable depending on
                            // DropLootOnPlayer, and the instigator is passed as the unit it is
                            // generated for.
                            if (subObjectiveWaitingForInteraction.InteractionData != null &&
                                subObjectiveWaitingForInteraction.InteractionData.LootTableDropReward != null)
                            {
                                FixVec2 interactableHandlePos = worldBoardDBRo.GetEntityPosition(interactableHandle);
                                FixVec2 instigatorUnitHandlePos = worldBoardDBRo.GetEntityPosition(instigatorUnitHandle);
                                GenerateLootHelper.GeneratePlayerSpecificLoot(subObjectiveWaitingForInteraction.InteractionData.DropLootOnPlayer ? instigatorUnitHandlePos : interactableHandlePos, subObjectiveWaitingForInteraction.InteractionData.LootTableDropReward.Guid, instigatorUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }

                            // The dialogue event is marked as seen before its change is queued,
                            // and its ink knot is passed along.
                            if (subObjectiveWaitingForInteraction.InteractionData != null &&
                                subObjectiveWaitingForInteraction.InteractionData.DialogEventToPlayOnInteraction != null)
                            {
                                DialogueHelper.MarkDialogueEventAsSeen(instigatorUnitHandle, interactableHandle, subObjectiveWaitingForInteraction.InteractionData.DialogEventToPlayOnInteraction.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
                                worldStateChanges.Add(new WorldStateChangeTriggerAwaitedDialogueForQuest(instigatorUnitHandle, interactableHandle, subObjectiveWaitingForInteraction.InteractionData.DialogEventToPlayOnInteraction, subObjectiveWaitingForInteraction.InteractionData.DialogEventToPlayOnInteraction.InkKnot, worldEngine.CreateWscId(typeof(WorldStateChangeTriggerAwaitedDialogueForQuest))));
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Turns in every active quest of a player instigator that is passive and ready to turn in.
        /// Returns true if at least one was turned in, which stops the event loop; a non-player
        /// gets false.
        /// </summary>
        private static bool HandleSequenceEventTurnInPassiveQuestsAndDailies(EntityHandle interactableHandle, EntityHandle instigatorUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            bool turnedInQuest = false;

            if (UnitCombatDBHelper.GetUnitIsPlayer(worldState.GetUnitCombatDBRo(), instigatorUnitHandle))
            {
                using (GenericPools.GetList(out List<QuestData> allQuestDataForCurrentQuests))
                {
                    // Fills the pooled list with the data of all active quests; the null and false
                    // arguments are passed through.
                    QuestHelper.GetQuestDataForAllActiveQuests(instigatorUnitHandle, worldState.GetQuestDBRo(), worldEngine, worldState, assetLibrary, allQuestDataForCurrentQuests, null, false);
                    foreach (QuestData questData in allQuestDataForCurrentQuests)
                    {
                        // Both conditions must hold, so a non-passive quest is not turned in here
                        // even when it is ready.
                        if (QuestHelper.CanTurnInQuest(instigatorUnitHandle, questData, worldState) && questData.Passive)
                        {
                            // The three true flags are passed through to TurnInQuest.
                            QuestHelper.TurnInQuest(instigatorUnitHandle, questData.Guid, true, true, true, worldEngine, worldState, assetLibrary, worldStateChanges);
                            turnedInQuest = true;
                        }
                    }
                }
            }
            return turnedInQuest;
        }

        /// <summary>
        /// Null draft data logs an error and starts nothing; otherwise the draft starts with the
        /// data's guid and the rarity bounds the caller took from the interactable.
        /// </summary>
        private static void HandleSequenceEventAbilityUpgradeDraft(EntityHandle instigatorUnitHandle, EntityHandle interactableHandle, AbilityUpgradeDraftData abilityUpgradeDraftData, RarityType baseRarity, RarityType maxRarity, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (abilityUpgradeDraftData == null)
            {
                Log.Error(LogGroups.Gameplay, $"Attempting to begin an ability upgrade draft on interactable {interactableHandle} for player {instigatorUnitHandle} but no AbilityUpgradeDraftData has been specified.");
                return;
            }

            AbilityDraftHelper.AbilityUpgradeDraftStart(instigatorUnitHandle, interactableHandle, abilityUpgradeDraftData.Guid, baseRarity, maxRarity, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Null draft data logs an error and starts nothing; otherwise the status effect helper
        /// starts a draft.
        /// </summary>
        private static void HandleSequenceEventPassiveUpgradeDraft(EntityHandle instigatorUnitHandle, EntityHandle interactableHandle, PassiveUpgradeDraftData passiveUpgradeDraftData, RarityType baseRarity, RarityType maxRarity, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (passiveUpgradeDraftData == null)
            {
                Log.Error(LogGroups.Gameplay, $"Attempting to begin a passive upgrade draft on interactable {interactableHandle} for player {instigatorUnitHandle} but no PassiveUpgradeDraftData has been specified.");
                return;
            }

            // Three passives are offered; the single-random variant below calls the same helper
            // with one.
            int numPassivesToOffer = 3;
            StatusEffectHelper.PassiveUpgradeDraftStart(instigatorUnitHandle, interactableHandle, passiveUpgradeDraftData, numPassivesToOffer, baseRarity, maxRarity, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Null draft data logs an error and starts nothing; otherwise the item draft begins for
        /// this interactable.
        /// </summary>
        private static void HandleSequenceEventItemDraft(EntityHandle instigatorUnitHandle, EntityHandle interactableHandle, ItemDraftData itemDraftData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (itemDraftData == null)
            {
                Log.Error(LogGroups.Gameplay, $"Attempting to begin an item draft on interactable {interactableHandle} for player {instigatorUnitHandle} but no ItemDraftData has been specified.");
                return;
            }

            ItemDraftHelper.BeginItemDraftForInteractable(instigatorUnitHandle, interactableHandle, itemDraftData, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Null draft data logs an error; otherwise a nested world command starts the draft within
        /// this resolution.
        /// </summary>
        private static void HandleSequenceEventAbilityUnlockForRunDraft(EntityHandle instigatorUnitHandle, EntityHandle interactableHandle, AbilityDraftData abilityDraftData, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            if (abilityDraftData == null)
            {
                Log.Error(LogGroups.Gameplay, $"Attempting to begin an ability draft on interactable {interactableHandle} for player {instigatorUnitHandle} but no AbilityDraftData has been specified.");
                return;
            }

            // Three abilities are offered.
            int numAbilitiesToOffer = 3;
            worldEngine.ResolveWorldCommand(new WorldCommandAbilityUnlockForRunDraftStart(instigatorUnitHandle, interactableHandle, abilityDraftData.Guid, numAbilitiesToOffer), worldState, worldStateChanges);
        }

        private static void HandleSequenceEventPassiveUpgradeSingleRandom(EntityHandle instigatorUnitHandle, EntityHandle interactableHandle, PassiveUpgradeDraftData passiveUpgradeDraftData, RarityType baseRarity, RarityType maxRarity, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if (passiveUpgradeDraftData == null)
            {
                Log.Error(LogGroups.Gameplay, $"Attempting to begin a single random passive upgrade draft on interactable {interactableHandle} for player {instigatorUnitHandle} but no PassiveUpgradeDraftData has been specified.");
                return;
            }

            int numPassivesToOffer = 1;
            StatusEffectHelper.PassiveUpgradeDraftStart(instigatorUnitHandle, interactableHandle, passiveUpgradeDraftData, numPassivesToOffer, baseRarity, maxRarity, worldEngine, worldState, assetLibrary, worldStateChanges);
        }
        
        /// <summary>
        /// Null draft data logs an error; otherwise a nested world command starts the ascension
        /// draft with the data guid.
        /// </summary>
        private static void HandleSequenceEventAbilityAscensionDraft(EntityHandle instigatorUnitHandle, EntityHandle interactableHandle, AbilityAscensionDraftData abilityAscensionDraftData, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            if (abilityAscensionDraftData == null)
            {
                Log.Error(LogGroups.Gameplay, $"Attempting to begin an ability ascension draft on interactable {interactableHandle} for player {instigatorUnitHandle} but no AbilityAscensionDraftData has been specified.");
                return;
            }

            worldEngine.ResolveWorldCommand(new WorldCommandAbilityAscensionDraftStart(instigatorUnitHandle, interactableHandle, abilityAscensionDraftData.Guid), worldState, worldStateChanges);
        }

        /// <summary>
        /// Takes a read-only engine view because it only queues a start change that carries the
        /// current choice states of the linked sea breach event.
        /// </summary>
        private static void HandleSequenceEventSeaBreach(EntityHandle instigatorUnitHandle, EntityHandle interactableHandle, InteractableData seaBreachInteractableData, SeaBreachEventData seaBreachEventData, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            worldStateChanges.Add(new WorldStateChangeSeaBreachStarted(instigatorUnitHandle, interactableHandle, seaBreachInteractableData, seaBreachEventData, SeaBreachHelper.GetSeaBreachEventChoiceStates(instigatorUnitHandle, interactableHandle, worldEngineRo, worldState, assetLibrary)));
        }

        /// <summary>
        /// Thin wrapper; the same helper is called directly for ForAllClients_SpawnActions.
        /// </summary>
        private static void HandleSequenceEventSpawnActions(EntityHandle interactableHandle, EntityHandle instigatorUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InteractableHelper.SpawnInteractableActions(interactableHandle, instigatorUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// The base rarity and both counts come from the interactable data, and the helper applies
        /// the upgrades at random without offering a draft.
        /// </summary>
        private static void HandleSequenceEventApplyRandomAbilityUpgrades(EntityHandle instigatorUnitHandle, EntityHandle interactableHandle, InteractableData interactableData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityDraftHelper.AbilityUpgradeRandom(instigatorUnitHandle, interactableHandle, interactableData.AbilityUpgradeDraftBaseRarity, interactableData.NumAbilitiesToUpgrade, interactableData.NumUpgradesToApply, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Loot for the ForInstigatorClient case. Positions are read fresh here rather than taken
        /// from the value stored before the loop, and the instigator is passed as the unit for
        /// player-specific loot.
        /// </summary>
        private static void HandleSequenceEventGenerateLoot(EntityHandle interactableHandle, InteractableData interactableData, EntityHandle instigatorUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldBoardDB.IReadonly worldBoardDB = worldState.GetWorldBoardDBRo();
            FixVec2 interactableHandlePos = worldBoardDB.GetEntityPosition(interactableHandle);
            FixVec2 instigatorUnitHandlePos = worldBoardDB.GetEntityPosition(instigatorUnitHandle);
            FixVec2 lootGenerationPos = interactableData.SpawnLootOnPlayer ? instigatorUnitHandlePos : interactableHandlePos;

            LootTableData exclusiveLootTableData = interactableData.GetExclusiveLootTableData();
            if (exclusiveLootTableData != null)
            {
                string exclusiveLootTableDataGuid = exclusiveLootTableData.Guid;
                GenerateLootHelper.GeneratePlayerSpecificLoot(lootGenerationPos, exclusiveLootTableDataGuid, instigatorUnitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            LootTableData sharedLootTableData = interactableData.GetSharedLootTableData();
            if (sharedLootTableData != null)
            {
                string sharedLootTableDataGuid = sharedLootTableData.Guid;
                GenerateLootHelper.GenerateSharedLoot(lootGenerationPos, sharedLootTableDataGuid, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Thin wrapper over ActivateTotem, with the instigator first.
        /// </summary>
        private static void HandleSequenceEventApplyStatusEffectToInstigator(EntityHandle interactableHandle, EntityHandle instigatorUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            StatusEffectHelper.ActivateTotem(instigatorUnitHandle, interactableHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// FlatBuffers table view over a ByteBuffer for this command. It holds only a Table
        /// pointing into the buffer and reads each field when accessed. Pack and
        /// CreateFbWorldCommandEntityInteractionStateChange write the five fields, and UnPack
        /// copies them into a new command.
        /// </summary>
        public struct FbWorldCommandEntityInteractionStateChange : IFlatbufferObject
        {
            /// <summary>
            /// Table position and buffer; every accessor reads through it.
            /// </summary>
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            /// <summary>
            /// Reads the root table of a buffer whose root is this type; the result means something
            /// only if the buffer was written with that root.
            /// </summary>
            public static WorldCommandEntityInteractionStateChange.FbWorldCommandEntityInteractionStateChange GetRootAsFbWorldCommandEntityInteractionStateChange(ByteBuffer _bb) { return GetRootAsFbWorldCommandEntityInteractionStateChange(_bb, new WorldCommandEntityInteractionStateChange.FbWorldCommandEntityInteractionStateChange()); }
            /// <summary>
            /// The root offset is stored as a 32-bit value at the buffer's current position and is
            /// relative to it, so adding the position gives the table's absolute start.
            /// </summary>
            public static WorldCommandEntityInteractionStateChange.FbWorldCommandEntityInteractionStateChange GetRootAsFbWorldCommandEntityInteractionStateChange(ByteBuffer _bb, WorldCommandEntityInteractionStateChange.FbWorldCommandEntityInteractionStateChange obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public WorldCommandEntityInteractionStateChange.FbWorldCommandEntityInteractionStateChange __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offsets 4, 6, 8, 10 and 12 are field slots 0 to 4, in the order the Add
            /// methods use; an offset of 0 means the field is absent, which reads as null here.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityInstigator { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? EntityInteractable { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public InteractionStateTransitionHandle.FbInteractionStateTransitionHandle? TransitionHandle { get { int o = __p.__offset(8); return o != 0 ? (InteractionStateTransitionHandle.FbInteractionStateTransitionHandle?)(new InteractionStateTransitionHandle.FbInteractionStateTransitionHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public WorldCommandId.FbWorldCommandId? WorldCommandId { get { int o = __p.__offset(10); return o != 0 ? (WorldCommandId.FbWorldCommandId?)(new WorldCommandId.FbWorldCommandId()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// An absent bool reads as false, matching the default given in AddScheduled.
            /// </summary>
            public bool Scheduled { get { int o = __p.__offset(12); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }

            /// <summary>
            /// Writes a complete table in one call. Each struct is packed inline by its Pack call
            /// just before the matching Add, which is why the packing happens between StartTable
            /// and EndTable. Omitted arguments take the structs' default values.
            /// </summary>
            public static Offset<WorldCommandEntityInteractionStateChange.FbWorldCommandEntityInteractionStateChange> CreateFbWorldCommandEntityInteractionStateChange(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle entityInstigator = new EntityHandle(),
                EntityHandle entityInteractable = new EntityHandle(),
                InteractionStateTransitionHandle transitionHandle = new InteractionStateTransitionHandle(),
                WorldCommandId worldCommandId = new WorldCommandId(),
                bool scheduled = false)
            {
                // 5 is the number of field slots, one for each Add method below.
                builder.StartTable(5);
                AddWorldCommandId(builder, LansaLix.Ares.WorldCommandId.FbWorldCommandId.Pack(builder, worldCommandId, context));
                AddTransitionHandle(builder, InteractionStateTransitionHandle.FbInteractionStateTransitionHandle.Pack(builder, transitionHandle, context));
                AddEntityInteractable(builder, EntityHandle.FbEntityHandle.Pack(builder, entityInteractable, context));
                AddEntityInstigator(builder, EntityHandle.FbEntityHandle.Pack(builder, entityInstigator, context));
                // With false as the default, a false value is not written unless the builder
                // forces defaults, and Scheduled still reads it back as false.
                AddScheduled(builder, scheduled);
                return EndFbWorldCommandEntityInteractionStateChange(builder);
            }

            /// <summary>
            /// For building field by field: call this, then the Add methods, then
            /// EndFbWorldCommandEntityInteractionStateChange.
            /// </summary>
            public static void StartFbWorldCommandEntityInteractionStateChange(FlatBufferBuilder builder) { builder.StartTable(5); }
            /// <summary>
            /// Slot 0 is read back through vtable offset 4 by EntityInstigator; the offset given
            /// must be that of the struct just written inline.
            /// </summary>
            public static void AddEntityInstigator(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityInstigatorOffset) { builder.AddStruct(0, entityInstigatorOffset.Value, 0); }
            public static void AddEntityInteractable(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityInteractableOffset) { builder.AddStruct(1, entityInteractableOffset.Value, 0); }
            public static void AddTransitionHandle(FlatBufferBuilder builder, Offset<InteractionStateTransitionHandle.FbInteractionStateTransitionHandle> transitionHandleOffset) { builder.AddStruct(2, transitionHandleOffset.Value, 0); }
            public static void AddWorldCommandId(FlatBufferBuilder builder, Offset<WorldCommandId.FbWorldCommandId> worldCommandIdOffset) { builder.AddStruct(3, worldCommandIdOffset.Value, 0); }
            /// <summary>
            /// Slot 4, read back through vtable offset 12.
            /// </summary>
            public static void AddScheduled(FlatBufferBuilder builder, bool scheduled) { builder.AddBool(4, scheduled, false); }
            public static Offset<WorldCommandEntityInteractionStateChange.FbWorldCommandEntityInteractionStateChange> EndFbWorldCommandEntityInteractionStateChange(FlatBufferBuilder builder)
            {
                // EndTable finishes the table's vtable and returns the table's offset.
                int o = builder.EndTable();
                return new Offset<WorldCommandEntityInteractionStateChange.FbWorldCommandEntityInteractionStateChange>(o);
            }

            /// <summary>
            /// Creates a command through the parameterless constructor and fills it from this
            /// table.
            /// </summary>
            public WorldCommandEntityInteractionStateChange UnPack()
            {
                WorldCommandEntityInteractionStateChange _o = new WorldCommandEntityInteractionStateChange();
                return UnPackTo(_o);
            }
            /// <summary>
            /// Absent struct fields become default(T) of their types, replacing the class's field
            /// initializer values; all five fields are written every time.
            /// </summary>
            public WorldCommandEntityInteractionStateChange UnPackTo(WorldCommandEntityInteractionStateChange _o)
            {
                _o.entityInstigator = this.EntityInstigator.HasValue ? this.EntityInstigator.Value.UnPack() : default(EntityHandle);
                _o.entityInteractable = this.EntityInteractable.HasValue ? this.EntityInteractable.Value.UnPack() : default(EntityHandle);
                _o.transitionHandle = this.TransitionHandle.HasValue ? this.TransitionHandle.Value.UnPack() : default(InteractionStateTransitionHandle);
                _o.worldCommandId = this.WorldCommandId.HasValue ? this.WorldCommandId.Value.UnPack() : default(WorldCommandId);
                _o.scheduled = this.Scheduled;
                return _o;
            }
            /// <summary>
            /// A null command gives the default offset and writes nothing; otherwise all five
            /// fields are written from the command's private state.
            /// </summary>
            public static Offset<WorldCommandEntityInteractionStateChange.FbWorldCommandEntityInteractionStateChange> Pack(FlatBufferBuilder builder, WorldCommandEntityInteractionStateChange _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<WorldCommandEntityInteractionStateChange.FbWorldCommandEntityInteractionStateChange>);
                return CreateFbWorldCommandEntityInteractionStateChange(
                  builder,
                  context,
                  _o.entityInstigator,
                  _o.entityInteractable,
                  _o.transitionHandle,
                  _o.worldCommandId,
                  _o.scheduled);
            }
        }
    }
}
