/*
 * Handles the local player's interactions with world entities on the client: hover, select and
 * consume input become buffered world commands for loot, pickups and interactable state
 * transitions, and state changes reported by the world are applied to entity viewers. Each world
 * Update runs deferred callbacks, then the subscribed event handlers, then the pending
 * interaction, automatic currency and health pod collection, proximity selection and proximity
 * chatter. Requests that need range wait in State.pendingInteraction, while automated transitions
 * pass through State.immediateInteraction one send at a time. Events are queued until the initial
 * world state event arrives and are discarded outside the world states.
 */
#define LANSALIX_LOGGING_ENABLED

using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using Newtonsoft.Json.Linq;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using AssetLibrary = LansaLix.SharedDataLoader.AssetLibrary;
using Event = LansaLix.EcsEventSystem.Event;
using SharedSOs = LansaLix.Ares.SharedSOs;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    /// <summary>
    /// Runs as one ECS system over the Components bundle. Every handler and update step receives
    /// that bundle, reads world data through read-only database views, and acts by adding events,
    /// buffering world commands and notifying viewers.
    /// </summary>
    public sealed class InteractableSystem : EcsSystem<InteractableSystem.Components>
    {
        /// <summary>
        /// Static handles for the named interaction states, each built once from its fixed name.
        /// </summary>
        public static readonly InteractionStateHandle SUMMONED_STATE = new InteractionStateHandle("SummonedState");
        public static readonly InteractionStateHandle TARGETED_STATE = new InteractionStateHandle("TargetedState");
        public static readonly InteractionStateHandle ACTIVATED_STATE = new InteractionStateHandle("ActivatedState");
        public static readonly InteractionStateHandle OPENED_STATE = new InteractionStateHandle("OpenedState");
        public static readonly InteractionStateHandle CLOSED_STATE = new InteractionStateHandle("ClosedState");
        public static readonly InteractionStateHandle EXIT_STATE = new InteractionStateHandle("ExitState");
        public static readonly InteractionStateHandle IDLE_STATE = new InteractionStateHandle("IdleState");

        /// <summary>
        /// Bundle of everything the system reads or writes. Init fills it from the application
        /// state and the world client, and Deinit clears the world database views again.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public ResourceRegistrySystem.State.IReadonly resources;
            public VisualEffectsSystem.State.IFxRequest vfxRequest;
            public NpcDialogueSystem.State.IReadonly npcDialogueSystemRo;
            public CreateUnityEntitiesSystem.State entitiesSystem;
            public ScreenSystem.State screens;
            public WorldState.IReadonly worldStateRo;
            /// <summary>
            /// Predicted world state, used by the range checks on pending interactions and pickups,
            /// by the interactable part of the proximity search and by the voting checks on
            /// selection.
            /// </summary>
            public WorldState.IReadonly worldStateRoPredicted;
            public AssetLibrary assetLibrary;
            public EntityDB.IReadonly entityDbRo;
            public InteractableDB.IReadonly interactableDbRo;
            public WorldBoardDB.IReadonly worldBoardDB;
            public RunSimSystem.State.IReadonly runSimRo;
            /// <summary>
            /// Board view of the predicted world. UpdatePendingInteractionHandler picks between
            /// this and worldBoardDB according to the messenger's usePredictedPlayerPosition flag,
            /// and automatic currency and health pod collection always uses this one.
            /// </summary>
            public WorldBoardDB.IReadonly worldBoardDBPredicted;
            public LootDB.IReadonly lootDB;
            public PickupDB.IReadonly pickupDbRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public CombatZoneDB.IReadonly combatZoneDbRo;
            public ScriptableObjectDB.IReadonly scriptableObjectDB;
            public InventoryDB.IReadonly inventoryDBRo;
            public IPlayerAccountSystemStateReadonly playerAccountSystemState;
            public PartySystem.State.IReadonly party;
            public NpcDialogueSystem.State npcDialogueState;
            public PlayerVotingDB.IReadonly playerVotingDbRo;
            public DraftContextDB.IReadonly draftContextDbRo;
            public AppViewersDB.IReadonly appViewersDbRo;
            public LocalizationSystem.State.IReadonly localizationRo;

            /// <summary>
            /// Last server frame the client has acknowledged. The automatic summoner activation
            /// stamps its message with this value instead of the predicted frame.
            /// </summary>
            public int simFrameServer;
            /// <summary>
            /// Frame the client is predicting: the acknowledged server frame plus the number of
            /// predicted frames. With an acknowledged frame of 100 and 3 predicted frames this is
            /// 103. Pending and immediate messages are stamped with it.
            /// </summary>
            public int simFramePredicted;

            public InteractableSystem.State iactState;
            public EventSystemState events;
            public InputSystem.State input;
            public AppViewersDB viewers;
            public WorldClient worldClient;
            public NetworkSystem.State network;
            public SimPredictionSystem.State prediction;
            public GamepadUIContextSystem.State.IReadonly gamepadUIContextSystemRo;
            public TargetingSystem.State.IReadonly targetingSystemRo;
            public ClientUnitState.IReadOnly clientUnitStateRo;
            public PreferencesSystem.State.IReadonly preferencesRo;
            
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                resources = appState.GetResourceRegistryRo();
                entitiesSystem = appState.UnityEntities;
                worldStateRo = appState.GetWorldClientRo().GetWorldStateRo();
                worldStateRoPredicted = appState.GetWorldClientRo().GetPredictedWorldStateRo();
                assetLibrary = appState.AssetLibrary;
                network = appState.Network;
                entityDbRo = worldStateRo.GetEntityDBRo();
                interactableDbRo = worldStateRo.GetInteractableDBRo();
                lootDB = worldStateRo.GetLootDBRo();
                worldBoardDB = worldStateRo.GetWorldBoardDBRo();
                scriptableObjectDB = worldStateRo.GetScriptableObjectDBRo();
                inventoryDBRo = worldStateRo.GetInventoryDBRo();
                worldBoardDBPredicted = appState.GetWorldClientRo().GetPredictedWorldStateRo().GetWorldBoardDBRo();
                pickupDbRo = worldStateRo.GetPickupDBRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
                playerVotingDbRo = worldStateRo.GetPlayerVotingDBRo();
                draftContextDbRo = worldStateRo.GetDraftContextDBRo();
                // Both frame counters are captured once per Init, so every handler and update step
                // that runs on the same bundle sees the same pair of values.
                simFrameServer = appState.WorldClient.GetMostRecentServerWorldStateFrameAckByClient();
                simFramePredicted = simFrameServer + appState.WorldClient.GetClientNumPredictedFrames();

                iactState = appState.Interactables;
                events = appState.EventSystemState;
                input = appState.Input;
                viewers = appState.AppViewersDB;
                worldClient = appState.WorldClient;
                playerAccountSystemState = appState.PlayerAccount;
                party = appState.GetPartyRo();
                screens = appState.Screens;
                npcDialogueState = appState.NpcDialogueState;
                vfxRequest = appState.GetVisualEffectsStateRequest();
                npcDialogueSystemRo = appState.GetDialogueSystemRo();
                prediction = appState.SimPrediction;
                appViewersDbRo = appState.AppViewersDB;
                localizationRo = appState.Localization;
                gamepadUIContextSystemRo = appState.GamepadUIContextSystem;
                targetingSystemRo = appState.GetTargetingRo();
                clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
                preferencesRo = appState.GetPreferencesRo();
                runSimRo = appState.GetRunSimRo();
            }

            /// <summary>
            /// Drops only the world-state database views. Application-level references such as
            /// iactState, events, network and worldClient stay set until the next Init overwrites
            /// them.
            /// </summary>
            public override void Deinit()
            {
                worldStateRo = null;
                worldStateRoPredicted = null;
                entityDbRo = null;
                interactableDbRo = null;
                lootDB = null;
                worldBoardDB = null;
                scriptableObjectDB = null;
                inventoryDBRo = null;
                worldBoardDBPredicted = null;
                pickupDbRo = null;
                unitCombatDbRo = null;
                combatZoneDbRo = null;
                playerVotingDbRo = null;
                draftContextDbRo = null;
            }
        }

        /// <summary>
        /// Value type describing one requested interaction: target, instigator, creation frame and,
        /// for interactables, the state transition to request. Because it is a struct, State holds
        /// it by value and each Set method overwrites the fields in place.
        /// </summary>
        public struct InteractionMessenger
        {
            public EntityHandle entityTarget;
            public EntityHandle entityInstigator;
            /// <summary>
            /// Set when the request came from proximity interaction. Pending non-pickup requests
            /// with this flag skip the interaction-range wait and resolve once the frame advances,
            /// while pickups pass the flag on to their range helpers.
            /// </summary>
            public bool isForProximityInteract;
            public bool isConsumeItemInteraction;
            /// <summary>
            /// Frame at which the request was made. UpdatePendingInteractionHandler waits until the
            /// chosen simulation frame is strictly greater than this value.
            /// </summary>
            public int simFrameCreated;
            public SharedSOs.InteractionStateTransition transition;
            /// <summary>
            /// Chooses the data the pending handler uses for frame and goal-position checks: true
            /// selects the predicted frame and predicted board, and false selects the acknowledged
            /// server frame and board.
            /// </summary>
            public bool usePredictedPlayerPosition;
            /// <summary>
            /// Passed into the world command as its scheduling flag.
            /// UpdateEventHandler_TriggerStateTransition ORs in its own force flag before sending.
            /// </summary>
            public bool mustBeScheduled;

            /// <summary>
            /// Both properties fall back when no transition is set, as with loot and pickup
            /// messages: a default transition handle and the invalid state handle.
            /// </summary>
            public InteractionStateTransitionHandle TransitionHandle => transition == null ? default : transition.GetTransitionHandle();
            public InteractionStateHandle StateHandleTo => transition == null ? InteractionStateHandle.StateHandleInvalid : transition.GetStateHandleTo();

            /// <summary>
            /// Fills the messenger for a player-driven interactable transition. The scheduling
            /// requirement is read from the transition itself, so transition must not be null here.
            /// </summary>
            public void SetForInteractable(EntityHandle entityHandle, EntityHandle entityHandleInstigator, bool isForProximityInteract, int simFrame, SharedSOs.InteractionStateTransition transition)
            {
                this.entityTarget = entityHandle;
                this.entityInstigator = entityHandleInstigator;
                this.isForProximityInteract = isForProximityInteract;
                this.isConsumeItemInteraction = false;
                this.simFrameCreated = simFrame;
                this.transition = transition;
                usePredictedPlayerPosition = true;
                mustBeScheduled = transition.MustBeScheduled();
            }

            /// <summary>
            /// Fills the messenger for loot and pickups, which carry no state transition. The
            /// caller supplies the position mode and the scheduling flag directly.
            /// </summary>
            public void SetForNonInteractable(EntityHandle entityHandle, EntityHandle entityHandleInstigator, bool isForProximityInteract, bool isConsumeItemInteraction, int simFrame, bool usePredictedPlayerPosition, bool mustBeScheduled)
            {
                this.entityTarget = entityHandle;
                this.entityInstigator = entityHandleInstigator;
                this.isForProximityInteract = isForProximityInteract;
                this.isConsumeItemInteraction = isConsumeItemInteraction;
                this.simFrameCreated = simFrame;
                this.transition = null;
                this.usePredictedPlayerPosition = usePredictedPlayerPosition;
                this.mustBeScheduled = mustBeScheduled;
            }

            /// <summary>
            /// Same as SetForInteractable, but for actions the system triggers on its own, so the
            /// message is never a proximity or consume interaction.
            /// </summary>
            public void SetForAutomatedAction(EntityHandle entityHandle, EntityHandle entityHandleInstigator, int simFrame, SharedSOs.InteractionStateTransition transition)
            {
                this.entityTarget = entityHandle;
                this.entityInstigator = entityHandleInstigator;
                this.isForProximityInteract = false;
                this.isConsumeItemInteraction = false;
                this.simFrameCreated = simFrame;
                this.transition = transition;
                usePredictedPlayerPosition = true;
                mustBeScheduled = transition.MustBeScheduled();
            }

            /// <summary>
            /// Clears both handles, so IsValid turns false, and also clears the flags and the
            /// transition. simFrameCreated and mustBeScheduled keep their old values, and every Set
            /// method overwrites them before the messenger is used again.
            /// </summary>
            public void Reset()
            {
                entityTarget = EntityHandle.InvalidEntity;
                entityInstigator = EntityHandle.InvalidEntity;
                isForProximityInteract = false;
                isConsumeItemInteraction = false;
                transition = null;
                usePredictedPlayerPosition = false;
            }

            /// <summary>
            /// A messenger counts as live only when both target and instigator are valid. Update
            /// and UpdateEventHandler_TriggerStateTransition both use this as their gate.
            /// </summary>
            public bool IsValid()
            {
                return entityTarget.IsValid && entityInstigator.IsValid;
            }
        }

        /// <summary>
        /// Persistent state owned by the system across frames, reached through
        /// Components.iactState.
        /// </summary>
        public class State : State.IReadonly
        {
            public interface IReadonly
            {
                int NumProximityInteractablesInRange {
                    get;
                }
            }

            /// <summary>
            /// Stays false until the initial network world state event is handled, and while it is
            /// false Update routes everything through UpdateEventHandler_WhileInitializing.
            /// OnEnterState_WorldTransitionIn sets it back to false.
            /// </summary>
            public bool IsInitialized;

            /// <summary>
            /// Random source seeded at construction. It is used to choose between the two summoners
            /// when the player has neither NPC's quest.
            /// </summary>
            public Ares.RNG rng = new Ares.RNG(Ares.RNG.GetRandomSeed());

            /// <summary>
            /// Registry of typed handlers for this system. Initialize fills it, and Update either
            /// handles, queues or discards its events depending on the game state and on
            /// initialization.
            /// </summary>
            public EventHandlers<Components> eventHandlers = new EventHandlers<Components>(SystemId.InteractableSystem, true, LogGroups.Engine,
                                                                                           nameof(InteractableSystem));

            /// <summary>
            /// Callbacks added outside the frame, such as the party service reply. They run at the
            /// start of the next world Update and receive that frame's components.
            /// </summary>
            public DeferredCallbacks<Components> deferredCallbacks { get; } = new DeferredCallbacks<Components>();

            /// <summary>
            /// Loot entities whose pickup or consume command has been buffered but not yet
            /// confirmed. Automatic collection, proximity search and hover skip them until a
            /// completion, swap-cancel or blocked event removes them. Clear leaves this set
            /// untouched.
            /// </summary>
            public HashSet<EntityHandle> pendingLootPickUps = new HashSet<EntityHandle>();
            /// <summary>
            /// Interactables that have already fired proximity chatter. Each one triggers at most
            /// once until Clear empties the set on world transitions.
            /// </summary>
            public HashSet<EntityHandle> seenProximityChatter = new HashSet<EntityHandle>();
            /// <summary>
            /// Interaction waiting for the frame and range checks. It is retried each Update and
            /// cleared when it resolves, when its target disappears, or when a new selection
            /// replaces it.
            /// </summary>
            public InteractionMessenger pendingInteraction;
            /// <summary>
            /// Scratch messenger for transitions sent at once. Each user sets it, sends it and
            /// resets it within one call, so nothing carries over between calls.
            /// </summary>
            public InteractionMessenger immediateInteraction;
            /// <summary>
            /// Turn phase as last reported by the turn phase events. Pickups can be selected only
            /// while it is PlayerTurn.
            /// </summary>
            public TurnPhase currentClientApparentTurnPhase { get; private set; }
            public int NumProximityInteractablesInRange { get; set; } // NOTE: exists so that unit tests can query the results of the closest interactable search

            /// <summary>
            /// Proximity target the player currently has. Each frame it is compared with the new
            /// best candidate to decide which available and unavailable events to send.
            /// </summary>
            public EntityHandle currentClosestProximityEntityHandle = EntityHandle.InvalidEntity;
            /// <summary>
            /// Entity under the mouse. While it is set and proximity mode is on, the proximity
            /// update keeps its previous selection and sends no events.
            /// </summary>
            public EntityHandle currentClosestMouseHoveredEntity = EntityHandle.InvalidEntity;
            /// <summary>
            /// Turns true once the player cycles targets with the d-pad or the cycle key. While it
            /// is true, the last cycled entity replaces the nearest one as the selection.
            /// </summary>
            public bool isOverridingProximitySelection;
            /// <summary>
            /// Entity and type chosen by the last manual cycle step, reused on frames without a
            /// press while the override stays on.
            /// </summary>
            public (EntityHandle, EntityType) lastProximityInteractableOverrideEntity = (EntityHandle.InvalidEntity, EntityType.None);

            public static float gamepadRightStickDeadZone = 0.25f;

            // Summoners
            public string GUID_SPOOLER = "fR1zr5lN";
            public string GUID_SPOOLER_SUMMONER = "uhcHWPWp";

            /// <summary>
            /// Each NPC GUID pairs with a summoner GUID. OnInitSetSummonedNpcTinkererOrSpooler
            /// resolves all four to entity handles through the interactable database.
            /// </summary>
            public string GUID_TINKERER = "Day1Q6mF";
            public string GUID_TINKERER_SUMMONER = "7sV5Mf50";

            /// <summary>
            /// Summoner chosen during initialization. HandleEventControllerFullyInitialized
            /// activates it once its controller reports that it is ready.
            /// </summary>
            public EntityHandle entityInitiallyActivatedSummoner = EntityHandle.InvalidEntity;

            /// <summary>
            /// Resets per-world selection and pending state when entering and when leaving a world.
            /// pendingLootPickUps, immediateInteraction, the hovered entity, the override entity
            /// pair and the turn phase are left as they are.
            /// </summary>
            public void Clear()
            {
                deferredCallbacks.Clear();
                pendingInteraction.Reset();
                seenProximityChatter.Clear();
                currentClosestProximityEntityHandle = EntityHandle.InvalidEntity;
                isOverridingProximitySelection = false;
                entityInitiallyActivatedSummoner = EntityHandle.InvalidEntity;
            }

            public void SetCurrentClientApparentTurnPhase(TurnPhase newClientApparentTurnPhase)
            {
                currentClientApparentTurnPhase = newClientApparentTurnPhase;
            }
        }

        /// <summary>
        /// Registers the initial world state event directly with the event system, because it is
        /// consumed by hand during initialization. Every other event goes through eventHandlers, so
        /// Update can handle, queue or discard those events as one group.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.events.Subscribe<EventNetworkInitialWorldStateProcessed>(SystemId.InteractableSystem);

            comps.iactState.eventHandlers.Subscribe<EventControllerFullyInitialized>(comps.events, HandleEventControllerFullyInitialized, true);
            comps.iactState.eventHandlers.Subscribe<EventOnEntityInteractionStateChange>(comps.events, HandleEventOnEntityInteractionStateChange, true);
            comps.iactState.eventHandlers.Subscribe<EventOnTriggerOpenUIScreenForInteractable>(comps.events, HandleOpenUIScreen, true, false);
            comps.iactState.eventHandlers.Subscribe<EventOnTriggerSetWorldStateForInteractable>(comps.events, HandleSetWorldState, true);
            comps.iactState.eventHandlers.Subscribe<EventOnTriggerUpdateQuestAndDialogueVisibilityForInteractable>(comps.events, HandleUpdateQuestAndDialogueVisibility, true);
            comps.iactState.eventHandlers.Subscribe<EventOnTurnPhaseAdvanced>(comps.events, HandleEventOnTurnPhaseAdvanced, true);
            comps.iactState.eventHandlers.Subscribe<EventOnTurnPhaseWorldSync>(comps.events, HandleEventOnTurnPhaseWorldSync, true);
            comps.iactState.eventHandlers.Subscribe<EventInputHoverEntity>(comps.events, HandleEventInputHoverEntity, true);
            comps.iactState.eventHandlers.Subscribe<EventInputSelectEntity>(comps.events, HandleEventInputSelectEntity, true);
            comps.iactState.eventHandlers.Subscribe<EventInputConsumeItem>(comps.events, HandleEventInputConsumeItem, true);
            comps.iactState.eventHandlers.Subscribe<EventOnSeaBreachEventChoiceTriggered>(comps.events, HandleEventOnSeaBreachEventChoiceTriggered, true);
            comps.iactState.eventHandlers.Subscribe<EventOnSeaBreachComplete>(comps.events, HandleEventOnSeaBreachComplete, true);
            comps.iactState.eventHandlers.Subscribe<EventOnPickUpLootCompleted>(comps.events, HandleEventOnPickUpLootCompleted, true);
            comps.iactState.eventHandlers.Subscribe<EventDraftUpgradeAbility>(comps.events, HandleEventDraftUpgradeAbility, true);
            comps.iactState.eventHandlers.Subscribe<EventDraftPassiveUpgrade>(comps.events, HandleEventDraftPassiveUpgrade, true);
            comps.iactState.eventHandlers.Subscribe<EventDraftPassivePassedAndPlayerHealed>(comps.events, HandleEventDraftPassivePassedAndPlayerHealed, true);
            comps.iactState.eventHandlers.Subscribe<EventDraftAbilityUnlockForRun>(comps.events, HandleEventDraftAbilityUnlockForRun, true);
            comps.iactState.eventHandlers.Subscribe<EventOnItemDraftComplete>(comps.events, HandleEventOnItemDraftComplete, true);
            comps.iactState.eventHandlers.Subscribe<EventDraftAscendAbility>(comps.events, HandleEventDraftAscendAbility, true);
            comps.iactState.eventHandlers.Subscribe<EventScreenDestroy>(comps.events, HandleEventScreenDestroy, true);
            comps.iactState.eventHandlers.Subscribe<EventCloseNpcDialogueScreen>(comps.events, HandleEventCloseNpcDialogueScreen, true);
            comps.iactState.eventHandlers.Subscribe<EventCloseUpgradeDraftScreen>(comps.events, HandleEventCloseUpgradeDraftScreen, true);
            comps.iactState.eventHandlers.Subscribe<EventCloseSeaBreachScreen>(comps.events, HandleEventCloseSeaBreachScreen, true);
            comps.iactState.eventHandlers.Subscribe<EventCloseClassSelectScreen>(comps.events, HandleEventCloseClassChangeScreen, true);
            comps.iactState.eventHandlers.Subscribe<EventUnlockAvailabilityUpdated>(comps.events, HandleEventUnlockAvailabilityUpdated, true);
            comps.iactState.eventHandlers.Subscribe<EventOnGenericInteractableChoiceFinished>(comps.events, HandleGenericInteractableChoiceFinished, true);
            comps.iactState.eventHandlers.Subscribe<EventOnNewRunVoteFinished>(comps.events, HandleEventNewRunVoteFinished, true);
            comps.iactState.eventHandlers.Subscribe<EventOnChunkChoiceAvailable>(comps.events, HandleChunkChoiceAvailable, true);
            comps.iactState.eventHandlers.Subscribe<EventOnChunkChoiceUnavailable>(comps.events, HandleChunkChoiceUnavailable, true);
            comps.iactState.eventHandlers.Subscribe<EventOnVillainVoteFinished>(comps.events, HandleVillainVoteFinished, true);
            comps.iactState.eventHandlers.Subscribe<EventOnUnitAdded>(comps.events, HandleEventOnUnitAdded, true);
            comps.iactState.eventHandlers.Subscribe<EventOnInteractableRollForSuccessPerformed>(comps.events, HandleEventOnInteractableRollForSuccessPerformed, true);
            comps.iactState.eventHandlers.Subscribe<EventOnPlayerRecordUpdated>(comps.events, HandleEventOnPlayerRecordUpdated, true);
            comps.iactState.eventHandlers.Subscribe<EventOnVestigeModificationEnded>(comps.events, HandleEventOnVestigeModificationEnded, true);
            comps.iactState.eventHandlers.Subscribe<EventOnVestigeModificationContinued>(comps.events, HandleEventOnVestigeModificationContinued, true);
            comps.iactState.eventHandlers.Subscribe<EventOnItemSwapCanceled>(comps.events, HandleEventPickupLootCanceled, true);
            comps.iactState.eventHandlers.Subscribe<EventOnCombatStarted>(comps.events, HandleEventOnCombatStarted, true);
            comps.iactState.eventHandlers.Subscribe<EventOnLootInteractionBlocked>(comps.events, HandleEventOnLootInteractionBlocked, true);
        }

        /// <summary>
        /// Mirrors Initialize: it drops the direct subscription and every handler registration.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
            comps.events.Unsubscribe<EventNetworkInitialWorldStateProcessed>(SystemId.InteractableSystem);
            comps.iactState.eventHandlers.UnsubscribeAll(comps.events);
        }

        /// <summary>
        /// Starts each world fresh. Selection and pending state are cleared, and initialization
        /// must be repeated by the next initial world state event.
        /// </summary>
        public override void OnEnterState_WorldTransitionIn(Components comps)
        {
            comps.iactState.Clear();
            comps.iactState.IsInitialized = false;
        }

        public override void Update(Components comps, GameState gameState)
        {
            switch (gameState)
            {
                case GameState.World:
                case GameState.WorldTransitionIn:
                    // Until initialization is done, only the initial world state event is handled
                    // and the rest are queued. This keeps handlers from running before the
                    // summoner choice and the ready command.
                    if (!comps.iactState.IsInitialized)
                    {
                        UpdateEventHandler_WhileInitializing(comps);
                        break;
                    }

                    // With no local unit in the world, events are queued rather than handled,
                    // since nearly every handler works relative to that unit.
                    if (comps.network.LocalEntityHandleInWorld.IsInvalid)
                    {
                        comps.iactState.eventHandlers.QueueEvents(comps.events);
                    }
                    else
                    {
                        // This must happen before we handle any events, as interactions need to be resolved against
                        // the previous frames world state
                        comps.iactState.deferredCallbacks.InvokeAll(comps);

                        comps.iactState.eventHandlers.HandleEvents(comps.events, comps);
                        
                        // Runs after the event handlers, so a selection made this frame is already
                        // stored. The frame check still stops that selection from resolving until
                        // a later frame.
                        if (comps.iactState.pendingInteraction.IsValid())
                        {
                            UpdatePendingInteractionHandler(comps);
                        }

                        UpdatePlayerPickUpNearbyCurrencyAndHealthPods(comps);
                        // Proximity selection runs after the pending interaction and automatic
                        // collection, so loot just added to pendingLootPickUps is already left out
                        // of the candidates.
                        UpdateProximityInteractionControls(comps);
                        UpdateProximityChatter(comps);
                    }
                    break;

                default:
                    // Outside World and WorldTransitionIn, events for this system are dropped,
                    // not queued.
                    comps.iactState.eventHandlers.DiscardEvents(comps.events);
                    break;
            }
        }

        /// <summary>
        /// Leaving the world clears the same state as entering it. IsInitialized is reset by the
        /// next transition in.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            comps.iactState.Clear();
        }

        /// <summary>
        /// Resolves the stored interaction once the frame has moved past its creation frame and the
        /// instigator is close enough. If the instigator is out of range but its goal position
        /// would work, the request stays pending; otherwise it is dropped. Loot becomes a pickup or
        /// consume command, pickups are activated, and interactables get a transition command.
        /// </summary>
        private static void UpdatePendingInteractionHandler(Components comps)
        {
            var state = comps.iactState;
            var isPredicted = state.pendingInteraction.usePredictedPlayerPosition;
            var simFrame = isPredicted ? comps.simFramePredicted : comps.simFrameServer;
            var worldState = isPredicted ? comps.worldBoardDBPredicted : comps.worldBoardDB;
            var worldPhysics = worldState.GetPhysicsRo();
            var globalGameData = comps.assetLibrary.GetOrLoadGlobalGameData();

            // Waits at least one frame: a request stamped with predicted frame 103 is skipped
            // while the predicted frame is still 103 and is checked again at 104.
            if (simFrame <= state.pendingInteraction.simFrameCreated)
            {
                return;
            }

            var entityTarget = state.pendingInteraction.entityTarget;
            var entityInstigator = state.pendingInteraction.entityInstigator;
            var isForProximityInteract = state.pendingInteraction.isForProximityInteract;
            
            // A target that no longer exists cancels the request, so the later lookups never run
            // on a missing entity.
            if (!comps.entityDbRo.GetHasEntity(entityTarget))
            {
                Log.Info(LogGroups.Gameplay,
                    $"Pending interaction target entity {entityTarget} became invalid before the interaction resolved. Resetting pending interaction");
                state.pendingInteraction.Reset();
                return;
            }
            var entityType = comps.entityDbRo.GetEntityType(entityTarget);
            
            // Pickups always check pickup range, even for proximity requests, and keep waiting
            // while the instigator heads for a spot from which activation is possible.
            if (entityType == EntityType.Pickup)
            {
                if (!WorldEngineHelper.AreEntitiesWithinPickupRange(entityInstigator, entityTarget, isForProximityInteract, comps.worldStateRoPredicted, comps.assetLibrary, out _))
                {
                    // The goal position is where the instigator is heading. Without one there is
                    // nothing to wait for, so the request is dropped; with one, it is dropped only
                    // when activation from that spot is also impossible.
                    if (worldState.GetEntityGoalPosition(entityInstigator, out var entInstigatorPosition))
                    {
                        if (!WorldEngineHelper.CanActivatePickupFromPosition(entityTarget, entInstigatorPosition, isForProximityInteract, worldPhysics, globalGameData, out _))
                        {
                            state.pendingInteraction.Reset();
                            return;
                        }
                    }
                    else
                    {
                        state.pendingInteraction.Reset();
                    }

                    // Out of range but still heading for a usable spot, so the request is kept and
                    // checked again next frame.
                    return;
                }
            }
            else if (!isForProximityInteract && !WorldEngineHelper.AreEntitiesWithinInteractionRange(entityInstigator, entityTarget, entityType, isForProximityInteract, comps.worldStateRoPredicted, worldPhysics, comps.assetLibrary))
            {
                // Loot and interactables follow the same wait-or-drop rule using interaction range
                // from the goal position. Proximity requests skip this check entirely.
                if (worldState.GetEntityGoalPosition(entityInstigator, out var position))
                {
                    if (!WorldEngineHelper.CanEntitiesInteractFromPosition(entityInstigator, entityTarget, entityType, position, isForProximityInteract, comps.worldStateRoPredicted, comps.assetLibrary))
                    {
                        state.pendingInteraction.Reset();
                        return;
                    }
                }
                else
                {
                    state.pendingInteraction.Reset();
                }

                return;
            }

            // Every branch that resolves resets the messenger. An entity type outside these three
            // leaves it set, so it is examined again on the next frame.
            switch (entityType)
            {
                case EntityType.Loot:
                    // isConsumeItemInteraction separates taking loot into the inventory from
                    // consuming it straight off the ground.
                    if (!state.pendingInteraction.isConsumeItemInteraction)
                    {
                        ResolveLootPickupForClient(comps, state.pendingInteraction.entityTarget, state.pendingInteraction.entityInstigator);    
                    }
                    else
                    {
                        ResolveLootConsumeFromGroundForClient(comps, state.pendingInteraction.entityTarget, state.pendingInteraction.entityInstigator);
                    }
                    
                    state.pendingInteraction.Reset();
                    break;

                case EntityType.Pickup:
                    {
                        ResolvePickupActivateForClient(comps, state.pendingInteraction.entityTarget, state.pendingInteraction.entityInstigator);
                        state.pendingInteraction.Reset();
                        break;
                    }

                case EntityType.Interactable:
                    // The transition is sent to the world as a command. The visuals change later,
                    // when EventOnEntityInteractionStateChange comes back.
                    UpdateEventHandler_TriggerStateTransition(
                        comps.worldClient, state.pendingInteraction);
                    state.pendingInteraction.Reset();
                    break;
            }
        }

        /// <summary>
        /// Collects currency and health pods lying within the local player's collection radii
        /// without any input, using the predicted board. Only loot exclusive to the local unit is
        /// considered, and loot already awaiting a pickup result is skipped so its command is sent
        /// once.
        /// </summary>
        private static void UpdatePlayerPickUpNearbyCurrencyAndHealthPods(Components comps)
        {
            var worldState = comps.worldBoardDBPredicted;
            var worldPhysics = worldState.GetPhysicsRo();
            var globalGameData = comps.assetLibrary.GetOrLoadGlobalGameData();
            var lootEntities = comps.lootDB.GetLootContextsExclusiveForUnit(comps.network.LocalEntityHandleInWorld);

            foreach (var loot in lootEntities)
            {
                if (comps.iactState.pendingLootPickUps.Contains(loot))
                {
                    continue;
                }

                // Loot without a viewer that allows interaction is left alone.
                if (comps.viewers.TryGetViewer<IDataViewerSupportsInteraction>(loot, out var viewer) && viewer.CanInteract)
                {
                    var lootItemId = comps.lootDB.GetItemDataId(loot);
                    // Currency and health pods each have their own radius from the global game
                    // data. Other item types are never auto-collected here.
                    if (comps.assetLibrary.TryGetData<CurrencyData>(lootItemId, out _, false))
                    {
                        if (WorldEngineHelper.AreEntitiesWithinAutoCollectionRange(comps.network.LocalEntityHandleInWorld, loot, globalGameData.GetPlayerCurrencyCollectRadius(), worldPhysics, worldState))
                        {
                            ResolveLootPickupForClient(comps, loot, comps.network.LocalEntityHandleInWorld);
                        }
                    }

                    if (comps.assetLibrary.TryGetData<HealthPodData>(lootItemId, out _, false))
                    {
                        if (WorldEngineHelper.AreEntitiesWithinAutoCollectionRange(comps.network.LocalEntityHandleInWorld, loot, globalGameData.GetPlayerHealthPodCollectRadius(), worldPhysics, worldState))
                        {
                            ResolveLootPickupForClient(comps, loot, comps.network.LocalEntityHandleInWorld);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the entity the local player would interact with by proximity and sends available
        /// and unavailable events when that choice changes. Events go both to the event system and
        /// to the affected entity's viewer. The candidate count is reset first and refilled by
        /// FindEntitiesWithinRange.
        /// </summary>
        private static void UpdateProximityInteractionControls(Components comps)
        {
            comps.iactState.NumProximityInteractablesInRange = 0;

            var playerEntityHandle = comps.network.LocalEntityHandleInWorld;
            var worldUnitController = comps.entitiesSystem.GetWorldUnitController(playerEntityHandle);
            var gamepadUIContextSystemRo = comps.gamepadUIContextSystemRo;
            var currentCloseEntity = comps.iactState.currentClosestProximityEntityHandle;

            var newClosestEntity = EntityHandle.InvalidEntity;
            var closestEntityDistance = Fix.MaxValue;
            var entityType = EntityType.None;

            var isKbmEnabled = comps.preferencesRo.KeyboardProximityInteractionEnabled;
            var isGamepadEnabled = comps.input.IsUsingGamepad;
            // Proximity mode needs the default gamepad layer, no input-blocking screen, no active
            // targeting, a live unit controller outside cutscene mode, and either gamepad use or
            // the keyboard proximity preference.
            var inProximityInteractionMode = GamepadUIContextSystemModeHelper.IsDefaultLayer(gamepadUIContextSystemRo.Mode) 
                                             && !comps.screens.IsAnyScreenBlockingInput(comps.screens) 
                                             && GamepadUIContextSystemModeHelper.IsDefaultLayer(gamepadUIContextSystemRo.Mode)
                                             && !comps.targetingSystemRo.GetIsTargeting()
                                             && worldUnitController != null 
                                             && !worldUnitController.CutsceneMode 
                                             && (isGamepadEnabled || isKbmEnabled);

            // Leaving proximity mode forgets the hovered entity. Inside the mode, a hovered entity
            // takes priority: the previous proximity choice is kept and no events are sent.
            if (!inProximityInteractionMode)
            {
                comps.iactState.currentClosestMouseHoveredEntity = EntityHandle.InvalidEntity;
            }
            else if (inProximityInteractionMode && comps.iactState.currentClosestMouseHoveredEntity != EntityHandle.InvalidEntity)
            {
                return;    
            }

            // Events are collected together with their target entity, so each one can also be
            // forwarded to that entity's viewer.
            using (GenericPools.GetList<(Event, EntityHandle)>(out var eventsList))
            {
                // Leaving proximity mode withdraws the current choice. newClosestEntity stays
                // invalid, so the stored choice is cleared below.
                if (!inProximityInteractionMode && currentCloseEntity.IsValid)
                {
                    eventsList.Add((EventOnProximityInteractUnavailable.Create(playerEntityHandle, currentCloseEntity), currentCloseEntity));
                }
                
                if (inProximityInteractionMode)
                {
                    newClosestEntity = FindEntitiesWithinRange(comps, playerEntityHandle, playerEntityHandle, closestEntityDistance, newClosestEntity, null, ref entityType);

                    UpdateManualProximitySelectionIfNeeded(comps, playerEntityHandle, ref newClosestEntity, ref entityType);
                    
                    // There are three cases. Nothing before and something now sends one available
                    // event. A change from one entity to another sends unavailable for the old one
                    // and available for the new one. A change to nothing sends only unavailable,
                    // and no change sends nothing.
                    if (currentCloseEntity.IsInvalid && newClosestEntity.IsValid)
                    {
                        eventsList.Add((EventOnProximityInteractAvailable.Create(playerEntityHandle, newClosestEntity, entityType), newClosestEntity));
                    }
                    else if (currentCloseEntity.IsValid && currentCloseEntity != newClosestEntity)
                    {
                        eventsList.Add((EventOnProximityInteractUnavailable.Create(playerEntityHandle, currentCloseEntity), currentCloseEntity));

                        if (newClosestEntity.IsValid)
                        {
                            eventsList.Add((EventOnProximityInteractAvailable.Create(playerEntityHandle, newClosestEntity, entityType), newClosestEntity));
                        }
                    }
                }
                
                foreach (var (ev, target) in eventsList)
                {
                    comps.events.AddEvent(ev);

                    if (comps.viewers.TryGetViewer<IDataViewerEntityGeneral>(target, out var viewer))
                    {
                        viewer.NotifyEcsEvent(ev, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                    }
                }

                // Stored even when invalid, so the next frame compares against the real current
                // choice.
                comps.iactState.currentClosestProximityEntityHandle = newClosestEntity;
            }
        }

        /// <summary>
        /// Scans the interactables, pickups and loot the local player may use and returns the
        /// nearest one within proximity range of centerEntityHandle, setting entityType to its
        /// kind. When nothing qualifies it returns the incoming newClosestEntity and leaves
        /// entityType unchanged. A supplied interactablesWithinRange is filled with in-range
        /// ordinary interactables, then voting choices, then pickups, then loot.
        /// </summary>
        private static EntityHandle FindEntitiesWithinRange(Components comps, EntityHandle localPlayerUnitHandle, EntityHandle centerEntityHandle, Fix closestEntityDistance, EntityHandle newClosestEntity, List<(EntityHandle, EntityType)> interactablesWithinRange, ref EntityType entityType)
        {
            using var _ = GenericPools.GetList<(EntityHandle, EntityType)>(out var votingChoiceInteractables);
            var hasVotingChoiceInRange = false;
            var numInteractablesWithinRange = 0;

            foreach (var interactable in comps.interactableDbRo.GetInteractables())
            {
                var wic = comps.entitiesSystem.GetWorldInteractableControllerRo(interactable);
                // An interactable needs a live controller that allows interaction and a current
                // state in which the local player can interact. Failing any of these excludes it
                // from both the nearest search and the voting set.
                if (wic != null && wic.CanInteract && InteractableHelper.TryGetCanInteractInCurrentState(interactable, localPlayerUnitHandle, comps.interactableDbRo, comps.assetLibrary, out var canInteract) && canInteract)
                {
                    // Voting choices are remembered whether or not they are in range, so the whole
                    // set can be offered together.
                    var isVotingChoiceInteractable = InteractableHelper.IsVotingChoiceInteractable(interactable, comps.interactableDbRo, comps.assetLibrary);
                    if (isVotingChoiceInteractable)
                    {
                        votingChoiceInteractables.Add((interactable, EntityType.Interactable));
                    }

                    if (WorldEngineHelper.AreEntitiesWithinProximityInteractRange(centerEntityHandle, interactable, EntityType.Interactable, comps.worldStateRoPredicted, comps.assetLibrary, out var distance))
                    {
                        // A candidate must be strictly closer to replace the current best, so of
                        // two entities at equal distance the one found first wins.
                        if (distance < closestEntityDistance)
                        {
                            newClosestEntity = interactable;
                            closestEntityDistance = distance;
                            entityType = EntityType.Interactable;
                        }

                        // Add all voting options, add only the closest intractable otherwise
                        if (isVotingChoiceInteractable)
                        {
                            hasVotingChoiceInRange = true;
                        }
                        else
                        {
                            interactablesWithinRange?.Add((interactable, EntityType.Interactable));
                            ++numInteractablesWithinRange;
                        }
                    }
                }
            }

            // Add all voting options in range if present
            if (hasVotingChoiceInRange)
            {
                // If even one voting choice is in range, every usable voting choice is listed and
                // counted, whether in range or not. For example, two ordinary interactables in
                // range plus three voting choices with one in range gives a count of five.
                interactablesWithinRange?.AddRange(votingChoiceInteractables);
                numInteractablesWithinRange += votingChoiceInteractables.Count;
            }

            foreach (var pickup in comps.pickupDbRo.GetPickups())
            {
                var wpc = comps.entitiesSystem.GetWorldPickupControllerRo(pickup);
                // Pickups must pass the activation rules for the local player, and their distance
                // is measured on the acknowledged world state instead of the predicted one used
                // for interactables.
                if (wpc != null && wpc.CanInteract && PickupHelper.CanActivatePickup(localPlayerUnitHandle, pickup, comps.pickupDbRo, comps.unitCombatDbRo, comps.combatZoneDbRo) &&                
                    WorldEngineHelper.AreEntitiesWithinProximityInteractRange(centerEntityHandle, pickup, EntityType.Pickup, comps.worldStateRo, comps.assetLibrary, out var distance))
                {
                    if (distance < closestEntityDistance)
                    {
                        newClosestEntity = pickup;
                        closestEntityDistance = distance;
                        entityType = EntityType.Pickup;
                    }
                    
                    interactablesWithinRange?.Add((pickup, EntityType.Pickup));
                    ++numInteractablesWithinRange;
                }
            }

            // Loot may be shared or exclusive to the local unit. Entries awaiting a pickup result
            // are left out, and the item must resolve to lootable data.
            foreach (var loot in comps.lootDB.GetLootContextsExclusiveForAllOrExclusiveForUnit(localPlayerUnitHandle))
            {
                if (comps.iactState.pendingLootPickUps.Contains(loot))
                {
                    continue;
                }

                var wlc = comps.entitiesSystem.GetWorldLootControllerRo(loot);
                if (wlc != null && wlc.CanInteract && comps.viewers.TryGetViewer<IDataViewerSupportsInteraction>(loot, out var viewer) && viewer.CanInteract)
                {
                    var lootItemId = comps.lootDB.GetItemDataId(loot);
                    if (comps.assetLibrary.TryGetData<ILootable>(lootItemId, out ILootable lootable) && WorldEngineHelper.AreEntitiesWithinProximityInteractRange(centerEntityHandle, loot, EntityType.Loot, comps.worldStateRo, comps.assetLibrary, out var distance))
                    {
                        if (distance < closestEntityDistance)
                        {
                            newClosestEntity = loot;
                            closestEntityDistance = distance;
                            entityType = EntityType.Loot;
                        }

                        interactablesWithinRange?.Add((loot, EntityType.Loot));
                        ++numInteractablesWithinRange;
                    }
                }
            }

            // Written on every call, including the second call made when cycling the selection.
            comps.iactState.NumProximityInteractablesInRange = numInteractablesWithinRange;

            return newClosestEntity;
        }

        /// <summary>
        /// Lets the player override the nearest proximity target by cycling through candidates with
        /// the d-pad or a keyboard key. A press turns the override on, it stays on until a reset
        /// condition is met, and on frames without a press the last cycled entity stays selected.
        /// </summary>
        private static void UpdateManualProximitySelectionIfNeeded(Components comps, EntityHandle localPlayerUnitHandle, ref EntityHandle newClosestEntity, ref EntityType entityType)
        {
            // Return early in the most common case
            comps.clientUnitStateRo.TryGetUnitIsInCombat(localPlayerUnitHandle, out var isUnitInCombat);
            // The override and its stored entity are cleared, and the nearest entity kept, when
            // the gamepad mode check fails, targeting or gamepad world pinging is active, movement
            // input is held, or there is no candidate. Moving therefore always cancels a manual
            // choice.
            if (!(comps.gamepadUIContextSystemRo.Mode != GamepadUIContextSystem.Mode.Gameplay ||
                comps.gamepadUIContextSystemRo.Mode != default(GamepadUIContextSystem.Mode)) ||
                comps.targetingSystemRo.GetIsTargeting() ||
                comps.targetingSystemRo.GetIsGamepadWorldPinging() ||
                comps.runSimRo.MovementInputIsPressed ||
                newClosestEntity.IsInvalid)
            {
                comps.iactState.isOverridingProximitySelection = false;
                comps.iactState.lastProximityInteractableOverrideEntity.Item1 = EntityHandle.InvalidEntity;
                comps.iactState.lastProximityInteractableOverrideEntity.Item2 = EntityType.None;
                return;    
            }
            
            var inputButtonPressed = false;
            using (InputSignal.GetFromPool(out var inputSignal))
            {
                var setNewRightInfluence = false;
                // Right and the keyboard cycle key step forward through the sorted list, and left
                // steps back. Each input read here is consumed.
                if (comps.input.TryGetConsumeInput(GameInputName.DPadRightGeneric, inputSignal) || comps.input.TryGetConsumeInput(GameInputName.KeyboardCycleInteractables, inputSignal))
                {
                    inputButtonPressed = true;
                    setNewRightInfluence = true;
                    comps.iactState.isOverridingProximitySelection = true;
                }
                else if(comps.input.TryGetConsumeInput(GameInputName.DPadLeftGeneric, inputSignal))
                {
                    inputButtonPressed = true;
                    comps.iactState.isOverridingProximitySelection = true;
                }

                // With no press and no active override, the nearest entity stands.
                if (!comps.iactState.isOverridingProximitySelection)
                {
                    return;
                }

                // Override active but no press this frame: the stored override entity replaces the
                // nearest one.
                if (!inputButtonPressed)
                {
                    // If we are still overriding the proximity selection, but no button is pressed, we need to use the last override entity instead of 
                    // the suggested new closest entity.
                    newClosestEntity = comps.iactState.lastProximityInteractableOverrideEntity.Item1;
                    entityType = comps.iactState.lastProximityInteractableOverrideEntity.Item2;
                    return;
                }

                using var _ = GenericPools.GetList<(EntityHandle, EntityType)>(out var interactablesWithinRange);
                // Rebuilds the full candidate list around the player. The returned nearest entity
                // is ignored, and newClosestEntity and entityType are replaced below.
                FindEntitiesWithinRange(comps, localPlayerUnitHandle, localPlayerUnitHandle, Fix.MaxValue, newClosestEntity, interactablesWithinRange, ref entityType);
                
                // Select the target to the right of the player
                interactablesWithinRange.Sort((a, b) =>
                {
                    // Orders candidates by descending z after rotating each board position 45
                    // degrees about the vertical axis. The stepping order therefore follows a
                    // fixed diagonal of the board rather than distance from the player.
                    var (aPos, bPos) = (Quaternion.Euler(0f, 45f, 0f) * comps.worldBoardDB.GetEntityPosition(a.Item1).FixVec2ToVector3(), Quaternion.Euler(0f, 45f, 0f) * comps.worldBoardDB.GetEntityPosition(b.Item1).FixVec2ToVector3());
                    return bPos.z.CompareTo(aPos.z);
                });

                // In cases where the player has no interactables in range and then moves to a location where there is something in range, 
                // we use the new closest interactable as the default index.
                var index = 0;
                // The step starts from the last cycled entity or, on the first press, from the
                // nearest one. If that entity is not in the list, the index stays 0 and the first
                // sorted candidate is chosen.
                var lastGivenEntity = comps.iactState.lastProximityInteractableOverrideEntity.Item1 == EntityHandle.InvalidEntity ? newClosestEntity : comps.iactState.lastProximityInteractableOverrideEntity.Item1;
                for (var i = 0; i < interactablesWithinRange.Count; i++)
                {
                    if (interactablesWithinRange[i].Item1 == lastGivenEntity)
                    {
                        index = setNewRightInfluence ? i + 1 : i - 1;
                        break;
                    }
                }
                
                // Wrap around the interactable list if the new index is out of range
                if (index >= interactablesWithinRange.Count)
                {
                    // Stepping wraps at both ends. With three candidates and the last one
                    // selected, right gives index 3, which becomes 0; left from index 0 gives -1,
                    // which becomes 2.
                    index = 0;
                }
                else if (index < 0)
                {
                    index = interactablesWithinRange.Count - 1;
                }

                newClosestEntity = interactablesWithinRange[index].Item1;
                entityType = interactablesWithinRange[index].Item2;
                // Remembered so that frames without a press keep this choice and the next press
                // steps from it.
                comps.iactState.lastProximityInteractableOverrideEntity.Item1 = newClosestEntity;
                comps.iactState.lastProximityInteractableOverrideEntity.Item2 = entityType;
            }
        }

        /// <summary>
        /// Fires a proximity dialogue once per interactable when the local player comes within
        /// chatter range of one it can interact with. Interactables not yet triggered are rechecked
        /// every frame, and once fired they are skipped until Clear.
        /// </summary>
        private static void UpdateProximityChatter(Components comps)
        {
            foreach (var interactableEntity in comps.interactableDbRo.GetInteractables())
            {
                if (!comps.iactState.seenProximityChatter.Contains(interactableEntity) && InteractableHelper.TryGetCanInteractInCurrentState(interactableEntity, comps.network.LocalEntityHandleInWorld, comps.interactableDbRo, comps.assetLibrary, out var canInteract))
                {
                    if (canInteract && WorldEngineHelper.AreEntitiesWithinProximityChatterRange(comps.network.LocalEntityHandleInWorld, interactableEntity, comps.worldBoardDBPredicted.GetPhysicsRo(), comps.assetLibrary.GetOrLoadGlobalGameData()))
                    {
                        comps.events.AddEvent(EventTriggerNpcDialogue.Create(interactableEntity, EventTriggerNpcDialogue.TriggeredDialogType.Proximity));
                        comps.iactState.seenProximityChatter.Add(interactableEntity);
                    }
                }
            }
        }

        private void UpdateEventHandler_WhileInitializing(Components comps)
        {
            // This takes advantage of the fact that the 'NetworkInitialWorldStateProcessed' event tied to Interactable System is timed perfectly to let them Init normally
            // When we receive the NetworkInitialWorldState event, handle it immediately and then plow through the rest of the event pipe like normal
            // Otherwise, everything is getting queued for the sake of a few initializing NPC's and other entities on game start
            var eventsUnhandledByInteractable = comps.events.GetEventDB().GetUnhandledEventsForSystem(SystemId.InteractableSystem, comps.events);
            foreach (var ev in eventsUnhandledByInteractable)
            {
                if (ev is EventNetworkInitialWorldStateProcessed)
                {
                    ev.SetHandledBy(SystemId.InteractableSystem);
                    // Handling this event sets IsInitialized, so from the next Update the queued
                    // events go through the normal handler path.
                    HandleNetworkInitialWorldStateProcessed((EventNetworkInitialWorldStateProcessed)ev, false, comps);
                    continue;
                }
                
                comps.iactState.eventHandlers.QueueSingleEvent(ev);
            }
        }

        /// <summary>
        /// Completes initialization: it marks the system ready, chooses which summoner to activate,
        /// and tells the world that the interactable system is ready for the local player.
        /// </summary>
        private void HandleNetworkInitialWorldStateProcessed(EventNetworkInitialWorldStateProcessed ev, bool wasQueued, Components comps)
        {
            Log.Info(LogGroups.Engine, "[InteractableSystem] Handling EventNetworkInitialWorldStateProcessed");
            comps.iactState.IsInitialized = true;

            OnInitSetSummonedNpcTinkererOrSpooler(comps);

            comps.worldClient.BufferWorldCommand(new WorldCommandNotifyInteractableSystemReady(comps.network.LocalEntityHandleInWorld));
        }

        // Set Spooler / Summoner targeting 
        private void OnInitSetSummonedNpcTinkererOrSpooler(Components comps)
        {
            // Chooses one summoner to activate at start. The spooler summoner is chosen if the
            // player has a quest interaction with the spooler, else the tinkerer summoner for a
            // tinkerer quest, else a random pick where a result above zero selects the spooler
            // summoner. The choice stays invalid when neither NPC is found.
            comps.iactState.entityInitiallyActivatedSummoner = EntityHandle.InvalidEntity;

            var tinkererEntityHandle = comps.interactableDbRo.FindInteractableWithSOGuid(comps.iactState.GUID_TINKERER);
            var spoolerEntityHandle = comps.interactableDbRo.FindInteractableWithSOGuid(comps.iactState.GUID_SPOOLER);

            if (tinkererEntityHandle.IsInvalid && spoolerEntityHandle.IsInvalid)
            {
                // We did not find our Tinker/Spooler, so do nothing.
                return;
            }
            
            var summonerSpoolerEntityHandle = comps.interactableDbRo.FindInteractableWithSOGuid(comps.iactState.GUID_SPOOLER_SUMMONER);
            var summonerTinkererEntityHandle = comps.interactableDbRo.FindInteractableWithSOGuid(comps.iactState.GUID_TINKERER_SUMMONER);
            var player = comps.network.LocalEntityHandleInWorld;

            if (QuestClientHelper.HasQuestInteractionForPlayer(player, spoolerEntityHandle, comps.npcDialogueSystemRo, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
            {
                // Player has a tinkerer/spooler quest so spawn the corresponding summoner.
                comps.iactState.entityInitiallyActivatedSummoner = summonerSpoolerEntityHandle;
                return;
            }

            if (QuestClientHelper.HasQuestInteractionForPlayer(player, tinkererEntityHandle, comps.npcDialogueSystemRo, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
            {
                // Player has a tinkerer/spooler quest so spawn the corresponding summoner.
                comps.iactState.entityInitiallyActivatedSummoner = summonerTinkererEntityHandle;
                return;
            }
            
            // Player doesn't have either quest so pick one randomly from the summoners.
            comps.iactState.entityInitiallyActivatedSummoner = comps.iactState.rng.Range(0, 2) > 0
                                                            ? summonerSpoolerEntityHandle
                                                            : summonerTinkererEntityHandle;
        }

        /// <summary>
        /// When the chosen summoner's controller finishes initializing, requests its player-input
        /// transition at once if it is allowed, forcing the command to be scheduled. The message is
        /// stamped with the acknowledged server frame, and controllers of every other entity are
        /// ignored.
        /// </summary>
        private HandlerResult HandleEventControllerFullyInitialized(EventControllerFullyInitialized ev, bool wasQueued, Components comps)
        {
            var entityHandle = ev.GetEntityHandle();
            EntityType entityType = comps.entityDbRo.GetHasEntity(entityHandle) ? comps.entityDbRo.GetEntityType(entityHandle) : EntityType.None;

            if (entityType == EntityType.Interactable
                && entityHandle == comps.iactState.entityInitiallyActivatedSummoner
                && InteractableHelper.TryGetInteractionStateTransition(entityHandle, comps.network.LocalEntityHandleInWorld, InteractionStateTransitionTrigger.PlayerInput, comps.interactableDbRo, comps.assetLibrary, out var interactableTransition, out _, out var stateTransition)
                && InteractableHelper.CanTransition(comps.network.LocalEntityHandleInWorld, entityHandle,
                    stateTransition.GetTransitionHandle(), comps.worldClient.GetWorldEngineRo(), comps.worldStateRo,
                    comps.assetLibrary, out _))
            {
                // This makes the missing Spooler/Summoner Chaser visible on any start level
                comps.iactState.immediateInteraction.SetForAutomatedAction(entityHandle, comps.network.LocalEntityHandleInWorld, comps.simFrameServer, stateTransition);
                UpdateEventHandler_TriggerStateTransition(comps.worldClient, comps.iactState.immediateInteraction, true);
                comps.iactState.immediateInteraction.Reset();
            }

            return HandlerResult.Success;
        }
        
        /// <summary>
        /// Applies a transition reported by the world to the interactable's viewer, covering
        /// predicted, real and mispredicted changes. Events for interactables whose viewer is still
        /// initializing are returned as QueueEvent instead of being applied.
        /// </summary>
        private HandlerResult HandleEventOnEntityInteractionStateChange(EventOnEntityInteractionStateChange ev, bool wasQueued, Components comps)
        {
            var worldStateChange = ev.WorldStateChange;
            var interactableHandle = worldStateChange.EntityHandle;
            var instigatorUnitHandle = worldStateChange.EntityHandleInstigator;
            var predictionId = ev.PredictionId;
            var predictionFlowType = ev.PredictionFlowType;
            
            if (ClientViewerHelper.IsInteractableViewerInitializing(interactableHandle, comps.interactableDbRo, comps.viewers))
            {
                return HandlerResult.QueueEvent;
            }
            
            if (InteractableHelper.TryGetInteractionStateTransition(interactableHandle, worldStateChange.TransitionHandle, comps.interactableDbRo, comps.assetLibrary, out var transition))
            {
                if (UpdateEventHandler_ResolveStateTransitionForClient(comps, interactableHandle, instigatorUnitHandle,
                        predictionId, predictionFlowType, transition))
                {
                    Log.Info(LogGroups.Gameflow, $"[InteractableSystem] Interactable {interactableHandle} client visuals set for [{transition}] via WSC Event");
                }
            }

            return HandlerResult.Success;
        }
        
        /// <summary>
        /// Confirms a loot pickup. Mispredicted completions are ignored, so the loot stays pending
        /// until a real result arrives; otherwise the loot leaves pendingLootPickUps and its viewer
        /// is notified.
        /// </summary>
        private void HandleEventOnPickUpLootCompleted(EventOnPickUpLootCompleted ev, bool wasQueued, Components comps)
        {
            if (ev.PredictionFlowType.IsMisprediction())
            {
                return;
            }

            var lootEntity = ev.WorldStateChange.LootEntHandle;
            comps.iactState.pendingLootPickUps.Remove(lootEntity);
            
            if (comps.viewers.TryGetViewer<IDataViewerEntityGeneral>(lootEntity, out var dataViewerFx))
            {
                dataViewerFx.NotifyEcsEvent(ev, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            }
        }

        /// <summary>
        /// Each draft outcome event, whatever was chosen, closes the draft the same way through
        /// HandleDraftCompleted.
        /// </summary>
        private static void HandleEventDraftUpgradeAbility(EventDraftUpgradeAbility ev, bool wasQueued,
            Components comps)
        {
            HandleDraftCompleted(ev.InteractableHandle, comps);
        }

        private static void HandleEventDraftPassiveUpgrade(EventDraftPassiveUpgrade ev, bool wasQueued,
            Components comps)
        {
            HandleDraftCompleted(ev.InteractableHandle, comps);
        }

        private static void HandleEventDraftPassivePassedAndPlayerHealed(EventDraftPassivePassedAndPlayerHealed ev,
            bool wasQueued, Components comps)
        {
            HandleDraftCompleted(ev.InteractableHandle, comps);
        }

        private static void HandleEventDraftAbilityUnlockForRun(EventDraftAbilityUnlockForRun ev, bool wasQueued,
            Components comps)
        {
            HandleDraftCompleted(ev.InteractableHandle, comps);
        }

        private static void HandleEventOnItemDraftComplete(EventOnItemDraftComplete ev, bool wasQueued,
            Components comps)
        {
            // Item drafts name a draft context rather than an interactable, so the interactable is
            // looked up first. An unknown context does nothing.
            if (comps.draftContextDbRo.TryGetInteractableHandle(ev.WorldStateChange.DraftContextHandle,
                    out var interactableHandle, false))
            {
                HandleDraftCompleted(interactableHandle, comps);
            }
        }

        private static void HandleEventDraftAscendAbility(EventDraftAscendAbility ev, bool wasQueued,
            Components comps)
        {
            HandleDraftCompleted(ev.InteractableHandle, comps);
        }

        /// <summary>
        /// Sends the interactable's DraftComplete transition for the local player when its current
        /// state defines one.
        /// </summary>
        private static void HandleDraftCompleted(EntityHandle interactableHandle, Components comps)
        {
            if (InteractableHelper.TryGetInteractionStateTransition(interactableHandle, comps.network.LocalEntityHandleInWorld, InteractionStateTransitionTrigger.DraftComplete, comps.interactableDbRo, comps.assetLibrary, out _, out _, out var transition))
            {
                comps.iactState.immediateInteraction.SetForAutomatedAction(interactableHandle, comps.network.LocalEntityHandleInWorld, comps.simFramePredicted, transition);
                UpdateEventHandler_TriggerStateTransition(comps.worldClient, comps.iactState.immediateInteraction);
                comps.iactState.immediateInteraction.Reset();
            }
        }

        /// <summary>
        /// Vestige modification end and continue use their own triggers but follow the same
        /// send-once pattern. The message is built as a non-proximity interactable request, so
        /// scheduling comes from the transition.
        /// </summary>
        private static void HandleEventOnVestigeModificationEnded(EventOnVestigeModificationEnded ev, bool wasQueued, Components comps)
        {
            if (InteractableHelper.TryGetInteractionStateTransition(ev.WorldStateChange.EntityInteractable, comps.network.LocalEntityHandleInWorld, InteractionStateTransitionTrigger.VestigeModificationComplete, comps.interactableDbRo, comps.assetLibrary, out _, out _, out var transition))
            {
                comps.iactState.immediateInteraction.SetForInteractable(ev.WorldStateChange.EntityInteractable, comps.network.LocalEntityHandleInWorld, false, comps.simFramePredicted, transition);
                UpdateEventHandler_TriggerStateTransition(comps.worldClient, comps.iactState.immediateInteraction);
                comps.iactState.immediateInteraction.Reset();
            }
        }
        
        private static void HandleEventOnVestigeModificationContinued(EventOnVestigeModificationContinued ev, bool wasQueued, Components comps)
        {
            if (InteractableHelper.TryGetInteractionStateTransition(ev.WorldStateChange.EntityInteractable, comps.network.LocalEntityHandleInWorld, InteractionStateTransitionTrigger.VestigeModificationContinue, comps.interactableDbRo, comps.assetLibrary, out _, out _, out var transition))
            {
                comps.iactState.immediateInteraction.SetForInteractable(ev.WorldStateChange.EntityInteractable, comps.network.LocalEntityHandleInWorld, false, comps.simFramePredicted, transition);
                UpdateEventHandler_TriggerStateTransition(comps.worldClient, comps.iactState.immediateInteraction);
                comps.iactState.immediateInteraction.Reset();
            }
        }

        /// <summary>
        /// A cancelled item swap removes loot from pendingLootPickUps only when it is equipment
        /// visible to the player, so that loot can be offered and selected again.
        /// </summary>
        private static void HandleEventPickupLootCanceled(EventOnItemSwapCanceled ev, bool wasQueued, Components comps)
        {
            if (!LootFilterHelper.ShouldLootBeVisibleToPlayer(comps.network.LocalEntityHandleInWorld, ev.WorldStateChange.LootEntHandle,
                    comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
                return;
            
            var lootItemId = comps.lootDB.GetItemDataId(ev.WorldStateChange.LootEntHandle);
            
            if (lootItemId == null || !comps.assetLibrary.TryGetData<ILootable>(lootItemId, out var data, true) ||
                !(data is EquipmentData))
            {
                return;
            }

            comps.iactState.pendingLootPickUps.Remove(ev.WorldStateChange.LootEntHandle);
        }
        
        /// <summary>
        /// When the local player's loot action is blocked, the loot being picked up and the loot
        /// being dropped each stop being pending when valid and visible. A pending interaction
        /// aimed at either one is dropped.
        /// </summary>
        private static void HandleEventOnLootInteractionBlocked(EventOnLootInteractionBlocked ev, bool wasQueued, Components comps)
        {
            var localPlayer = comps.network.LocalEntityHandleInWorld;
            
            if (ev.WorldStateChange.UnitHandle != localPlayer)
                return;
            
            if (ev.WorldStateChange.OptionalLootToPickupHandle.IsValid && LootFilterHelper.ShouldLootBeVisibleToPlayer(localPlayer, ev.WorldStateChange.OptionalLootToPickupHandle,
                    comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
            {
                comps.iactState.pendingLootPickUps.Remove(ev.WorldStateChange.OptionalLootToPickupHandle);
                if (comps.iactState.pendingInteraction.entityTarget == ev.WorldStateChange.OptionalLootToPickupHandle)
                {
                    comps.iactState.pendingInteraction.Reset();
                }
            }
            
            if (ev.WorldStateChange.OptionalLootToDropHandle.IsValid && LootFilterHelper.ShouldLootBeVisibleToPlayer(localPlayer, ev.WorldStateChange.OptionalLootToDropHandle,
                     comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
            {
                comps.iactState.pendingLootPickUps.Remove(ev.WorldStateChange.OptionalLootToDropHandle);
                if (comps.iactState.pendingInteraction.entityTarget == ev.WorldStateChange.OptionalLootToDropHandle)
                {
                    comps.iactState.pendingInteraction.Reset();
                }
            }
        }

        private static void HandleEventOnCombatStarted(EventOnCombatStarted ev, bool wasQueued, Components comps)
        {
            // Hide and disable interactions with things like Tussles when combat starts
            foreach (var handle in comps.interactableDbRo.GetInteractables())
            {
                var interactableId = comps.interactableDbRo.GetInteractableDataGuid(handle);
                if (comps.assetLibrary.TryGetData<InteractableData>(interactableId, out var interactableData) &&
                    interactableData.HideInCombat() && comps.viewers.TryGetViewer<IDataViewerInteractable>(handle, out var viewer))
                {
                    // Interactables without HideInCombat data or without an interactable viewer
                    // are left as they are.
                    viewer.IsHiddenForCombat = true;
                }
            }
        }

        /// <summary>
        /// Sends the sea breach interactable's SeaBreachComplete transition when its current state
        /// has one.
        /// </summary>
        private static void HandleEventOnSeaBreachComplete(EventOnSeaBreachComplete ev, bool wasQueued, Components comps)
        {
            var player = comps.network.LocalEntityHandleInWorld;
            var interactableHandleSeaBreach = ev.WorldStateChange.SeaBreachInteractableHandle;

            if (InteractableHelper.TryGetInteractionStateTransition(interactableHandleSeaBreach, player, InteractionStateTransitionTrigger.SeaBreachComplete, comps.interactableDbRo, comps.assetLibrary, out _, out _, out var transition))
            {
                comps.iactState.immediateInteraction.SetForAutomatedAction(interactableHandleSeaBreach, player, comps.simFramePredicted, transition);
                UpdateEventHandler_TriggerStateTransition(comps.worldClient, comps.iactState.immediateInteraction);
                comps.iactState.immediateInteraction.Reset();
            }
        }
        
        /// <summary>
        /// Turn advances and world syncs both overwrite the apparent phase, which gates pickup
        /// selection in HandleEntityInteractionTriggered.
        /// </summary>
        private void HandleEventOnTurnPhaseAdvanced(EventOnTurnPhaseAdvanced ev, bool wasQueued, Components comps)
        {
            comps.iactState.SetCurrentClientApparentTurnPhase(ev.WorldStateChange.NewTurnPhase);
        }
        
        private void HandleEventOnTurnPhaseWorldSync(EventOnTurnPhaseWorldSync ev, bool wasQueued, Components comps)
        {
            comps.iactState.SetCurrentClientApparentTurnPhase(ev.WorldStateChange.NewTurnPhase);
        }
        
        /// <summary>
        /// Tracks the mouse-hovered entity and forwards the hover to its viewer. Missing entities
        /// and the player's own unit are ignored, and starting a hover on loot awaiting pickup or
        /// on the pending target is filtered out. Leaving any entity clears the hovered handle.
        /// </summary>
        private void HandleEventInputHoverEntity(EventInputHoverEntity ev, bool wasQueued, Components comps)
        {
            if (!comps.entityDbRo.GetHasEntity(ev.EntHandleHovered))
            {
                return;
            }
            
            var localPlayerUnitHandle = comps.network.LocalEntityHandleInWorld;
            if (ev.EntHandleHovered == localPlayerUnitHandle)
            {
                return;
            }
            
            // Filter out interactions
            if (ev.IsHovered && (comps.iactState.pendingLootPickUps.Contains(ev.EntHandleHovered) ||
                                          comps.iactState.pendingInteraction.entityTarget == ev.EntHandleHovered))
            {
                return;
            }

            comps.iactState.currentClosestMouseHoveredEntity = ev.IsHovered ? ev.EntHandleHovered : EntityHandle.InvalidEntity;
            if (comps.viewers.TryGetViewer<IDataViewerEntityGeneral>(ev.EntHandleHovered, out var viewer))
            {
                viewer.NotifyEcsEvent(ev, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            }
        }
        
        /// <summary>
        /// A left click or a proximity selection starts an interaction; right clicks are ignored
        /// here.
        /// </summary>
        private void HandleEventInputSelectEntity(EventInputSelectEntity ev, bool wasQueued, Components comps)
        {
            if (ev.IsRightClick)
            {
                return;
            }
            
            var globalGameData = comps.assetLibrary.GetOrLoadGlobalGameData();
            var entityInteractable = ev.EntityHandleSelected;
            var entityInstigator = ev.EntityHandleInstigator;
            var isForProximityInteract = ev.IsForProximityInteract;

            HandleEntityInteractionTriggered(entityInteractable, entityInstigator, isForProximityInteract, false, globalGameData,
                comps, false);
        }
        
        /// <summary>
        /// Consuming an item from the world takes the same path as selection, with proximity off
        /// and the consume flag on.
        /// </summary>
        private void HandleEventInputConsumeItem(EventInputConsumeItem ev, bool wasQueued, Components comps)
        {
            var globalGameData = comps.assetLibrary.GetOrLoadGlobalGameData();
            var entityInstigator = ev.InstigatorUnitHandle;

            HandleEntityInteractionTriggered(ev.SelectedEntityHandle, entityInstigator, false, false, globalGameData, comps, true);
        }

        /// <summary>
        /// A sea breach event choice first runs as an immediate, scheduled interaction. If that is
        /// accepted, every event choice of the sea breach is offered its SeaBreachEventChoiceChosen
        /// transition from its current state, and each is sent only when allowed.
        /// </summary>
        private void HandleEventOnSeaBreachEventChoiceTriggered(
            EventOnSeaBreachEventChoiceTriggered ev, bool wasQueued, Components comps)
        {
            var globalGameData = comps.assetLibrary.GetOrLoadGlobalGameData();
            var worldStateChange = ev.WorldStateChange;
            var entityInteractable = worldStateChange.EventChoiceInteractableHandle;
            var entityInstigator = worldStateChange.PlayerUnitHandle;
            if (HandleEntityInteractionTriggered(entityInteractable, entityInstigator, false, true, globalGameData, comps, false))
            {
                var eventChoiceStates = SeaBreachHelper.GetSeaBreachEventChoiceStates(entityInstigator, 
                    worldStateChange.SeaBreachInteractableHandle, comps.worldClient.GetWorldEngineRo()
                    , comps.worldStateRo, comps.assetLibrary);
                foreach (var eventChoiceState in eventChoiceStates)
                {
                    var transitionInteractable = eventChoiceState.EventChoiceInteractableHandle;
                    // we need to call TryGetCurrentStateInteractionStateHandle here because it could be like 'CheckIfAble_ActivatedState'
                    if (InteractableHelper.TryGetCurrentInteractionStateHandle(transitionInteractable, entityInstigator, comps.interactableDbRo, comps.assetLibrary, out _, out _, out var stateHandle) &&
                        InteractableHelper.TryGetInteractionStateTransition(transitionInteractable, 
                            InteractionStateTransitionTrigger.SeaBreachEventChoiceChosen, stateHandle,
                            comps.interactableDbRo, comps.assetLibrary, out _, out var transition) &&
                        InteractableHelper.CanTransition(entityInstigator, transitionInteractable,
                            transition.GetTransitionHandle(), comps.worldClient.GetWorldEngineRo(), comps.worldStateRo,
                            comps.assetLibrary, out _))
                    {
                        comps.iactState.immediateInteraction.SetForAutomatedAction(transitionInteractable, entityInstigator, comps.simFramePredicted, transition);
                        UpdateEventHandler_TriggerStateTransition(comps.worldClient, comps.iactState.immediateInteraction, true);
                        comps.iactState.immediateInteraction.Reset();                        
                    }
                }
            }
        }

        /// <summary>
        /// Turns a selection into a pending interaction, an immediate command or a failure message,
        /// and returns whether it was accepted. Any previous pending interaction is discarded
        /// first, so a new selection replaces the old one even when the new one fails. Entity types
        /// other than loot, pickups and interactables return false.
        /// </summary>
        private static bool HandleEntityInteractionTriggered(EntityHandle entityInteractable, EntityHandle entityInstigator, bool isForProximityInteract, bool isSeaBreachEventChoice, SharedSOs.GlobalGameData globalGameData, Components comps, bool isConsumeItemInteraction)
        {
            var isProcessed = false;
            comps.iactState.pendingInteraction.Reset();
            var entityType = comps.entityDbRo.GetEntityType(entityInteractable, false);

            switch(entityType)
            {
                // Loot is always accepted as pending. Range is checked later by
                // UpdatePendingInteractionHandler using the predicted position, and no scheduling
                // is requested.
                case EntityType.Loot:
                    comps.iactState.pendingInteraction.SetForNonInteractable(entityInteractable, entityInstigator, isForProximityInteract, isConsumeItemInteraction, comps.simFramePredicted, true, false);
                    isProcessed = true;
                    break;

                case EntityType.Pickup:
                {
                    // Pickups can be used only while the client believes it is the player's turn
                    // and the activation rules allow it.
                    if (comps.iactState.currentClientApparentTurnPhase != TurnPhase.PlayerTurn)
                    {
                        break;
                    }
                    
                    if (!PickupHelper.CanActivatePickup(entityInstigator, entityInteractable, comps.worldStateRo.GetPickupDBRo(), comps.worldStateRo.GetUnitCombatDBRo(), comps.worldStateRo.GetCombatZoneDBRo()))
                    {
                        break;
                    }

                    isProcessed = HandlePickupInteraction(entityInstigator, entityInteractable, isForProximityInteract, isConsumeItemInteraction, globalGameData, comps);
                    break;
                }
                
                case EntityType.Interactable:
                {
                    // A voting choice refuses a second trigger while the player is already voting
                    // on it or the party previously agreed on it, judged on the predicted world
                    // state.
                    if (InteractableHelper.IsVotingChoiceInteractable(entityInteractable, comps.interactableDbRo, comps.assetLibrary))
                    {
                        if (PlayerVotingHelper.IsPlayerVotingOnInteractable(entityInstigator, entityInteractable,
                                comps.worldStateRoPredicted))
                        {
                            Log.Info(LogGroups.Voting, $"[InteractableSystem] Player {entityInstigator} is already voting on Interactable {entityInteractable}, ignoring re-trigger attempt");
                            break;
                        }

                        if (PlayerVotingHelper.DidPreviousPartyVoteAgreeOnInteractable(entityInstigator, entityInteractable, comps.worldStateRoPredicted))
                        {
                            Log.Info(LogGroups.Voting, $"[InteractableSystem] Player {entityInstigator} is already committed to a vote on {entityInteractable}, ignoring re-trigger attempt");
                            break;
                        }
                    }

                    // The interactable's current state is resolved per instigator. Without a
                    // current state nothing happens and false is returned.
                    if (InteractableHelper.TryGetCurrentInteractionStateHandle(entityInteractable, entityInstigator, comps.interactableDbRo, comps.assetLibrary, out var interactable, out var stateMachine, out var stateHandle))
                    {
                        // Daily challenge interactables are blocked during matchmaking, with a
                        // localized message.
                        if (interactable.RunType == RunType.DailyChallenge && comps.party.IsMatchmakingInProgress)
                        {
                            comps.events.AddEvent(EventOnInteractableTransitionFailed.Create(comps.localizationRo.Localize(MsgLocKeyExtensions.GetKey(MsgLocKey.UnavailableWhileMatchmaking))));
                            
                            break;
                        }
                        
                        if (InteractableHelper.TryGetInteractionStateTransition(entityInteractable, InteractionStateTransitionTrigger.PlayerInput, stateHandle, comps.interactableDbRo, comps.assetLibrary, out stateMachine, out var transition))
                        {
                            if (InteractableHelper.CanTransition(entityInstigator, entityInteractable, transition.GetTransitionHandle(), comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary, out var transitionFailureReason))
                            {
                                // Sea breach choices are sent at once and forced to be scheduled,
                                // while ordinary selections wait in pendingInteraction for range.
                                if (isSeaBreachEventChoice)
                                {
                                    // Misprediction problem at 1 block, move and back
                                    comps.iactState.immediateInteraction.SetForAutomatedAction(entityInteractable, entityInstigator, comps.simFramePredicted, transition);
                                    UpdateEventHandler_TriggerStateTransition(comps.worldClient, comps.iactState.immediateInteraction, true);
                                    comps.iactState.immediateInteraction.Reset();
                                }
                                else
                                {
                                    // Stamped with the predicted frame, so it resolves no earlier
                                    // than the next frame.
                                    comps.iactState.pendingInteraction.SetForInteractable(entityInteractable, entityInstigator, isForProximityInteract, comps.simFramePredicted, transition);
                                }

                                isProcessed = true;
                            }
                            else
                            {
                                // Currency and requirement failures give the player a message,
                                // with requirement text shown only when the data defines it. Other
                                // failure reasons are only logged.
                                if (transitionFailureReason == InteractableHelper.TransitionFailureReason.CurrencyCondition)
                                {
                                    comps.events.AddEvent(EventOnInteractableTransitionFailed.Create(comps.localizationRo.Localize(globalGameData.GetCurrencyRequiredDescriptionFormatKey())));
                                }
                                else if (transitionFailureReason == InteractableHelper.TransitionFailureReason.PlayerRecordCondition || transitionFailureReason == InteractableHelper.TransitionFailureReason.ItemRequirementCondition)
                                {
                                    if (!interactable.RequirementsText.IsLocKeyNullOrEmpty())
                                    {
                                        comps.events.AddEvent(EventOnInteractableTransitionFailed.Create(comps.localizationRo.Localize(interactable.RequirementsText)));
                                    }
                                }
                                else
                                {
                                    Log.Info(LogGroups.Engine, $"[InteractableSystem] Interactable {entityInteractable} ({stateHandle}) cannot transition when selected by Player {entityInstigator}: Reason {transitionFailureReason}");
                                }

                            }
                        }
                        else
                        {
                            Log.Info(LogGroups.Engine, $"[InteractableSystem] No transition available for Interactable {entityInteractable} ({stateHandle}) when selected by Player {entityInstigator}");
                        }
                    }
                    break;
                }
            }
           
            return isProcessed;
        }
        
        /// <summary>
        /// A pickup in range is activated now. Out of range, a consume interaction waits as a
        /// scheduled pending request, and any other selection gets a not-in-range notification. The
        /// method returns true in every case.
        /// </summary>
        private static bool HandlePickupInteraction(EntityHandle entityInstigator, EntityHandle entityInteractable, bool isForProximityInteract, bool isConsumeInteraction, SharedSOs.GlobalGameData globalGameData, Components comps)
        {
            if (WorldEngineHelper.AreEntitiesWithinPickupRange(entityInstigator, entityInteractable, isForProximityInteract, comps.worldStateRoPredicted, comps.assetLibrary, out _))
            {
                ResolvePickupActivateForClient(comps, entityInteractable, entityInstigator);
            }
            else
            {
                if (isConsumeInteraction)
                {
                    comps.iactState.pendingInteraction.SetForNonInteractable(entityInteractable, entityInstigator, isForProximityInteract, isConsumeInteraction, comps.simFramePredicted, true, true);    
                }
                else
                {
                    // A plain selection out of range keeps no pending request.
                    comps.events.AddEvent(EventGenericNotification.Create(entityInstigator, comps.localizationRo.Localize(globalGameData.NotInRangeNotifTextKey), false));
                }
            }

            return true;
        }

        /// <summary>
        /// Moves an interactable to its unlock-available or unlock-unavailable state as the event
        /// says, and returns QueueEvent while its viewer is still initializing.
        /// </summary>
        private HandlerResult HandleEventUnlockAvailabilityUpdated(EventUnlockAvailabilityUpdated ev, bool wasQueued,
            Components comps)
        {
            var interactableHandle = ev.InteractableHandle;
            var trigger = ev.AreUnlocksAvailable ? InteractionStateTransitionTrigger.UnlockAvailable : InteractionStateTransitionTrigger.UnlockUnavailable;
            if (ClientViewerHelper.IsInteractableViewerInitializing(interactableHandle, comps.interactableDbRo, comps.viewers))
            {
                return HandlerResult.QueueEvent;
            }

            if (InteractableHelper.TryGetInteractionStateTransition(interactableHandle,
                    comps.network.LocalEntityHandleInWorld, trigger, comps.interactableDbRo, comps.assetLibrary,
                    out _, out _, out var transition))
            {
                comps.iactState.immediateInteraction.SetForAutomatedAction(interactableHandle, comps.network.LocalEntityHandleInWorld, comps.simFramePredicted, transition);
                UpdateEventHandler_TriggerStateTransition(comps.worldClient, comps.iactState.immediateInteraction);
                comps.iactState.immediateInteraction.Reset();
            }

            return HandlerResult.Success;
        }

        /// <summary>
        /// Delegates to QuestClientHelper to refresh quest and dialogue visibility for the
        /// interactable and player named by the event.
        /// </summary>
        private void HandleUpdateQuestAndDialogueVisibility(
            EventOnTriggerUpdateQuestAndDialogueVisibilityForInteractable eventUpdateQuestAndDialogueVisibility,
            bool wasQueued, Components comps)
        {
            var worldStateChange = eventUpdateQuestAndDialogueVisibility.WorldStateChange;
            var interactableHandle = worldStateChange.InteractableHandle;
            QuestClientHelper.UpdateQuestAndDialogueVisibility(worldStateChange.PlayerUnitHandle, interactableHandle,
                comps.npcDialogueState, comps.events, comps.viewers, comps.worldClient.GetWorldEngineRo(),
                comps.worldStateRo, comps.assetLibrary);
        }

        /// <summary>
        /// Every screen close and destroy event funnels into HandleClosedUI. The event itself is
        /// not inspected, so any closed screen re-evaluates every interactable.
        /// </summary>
        private void HandleEventScreenDestroy(EventScreenDestroy ev, bool wasQueued, Components comps)
        {
            HandleClosedUI(ev, wasQueued, comps);
        }

        private void HandleEventCloseNpcDialogueScreen(EventCloseNpcDialogueScreen ev, bool wasQueued, Components comps)
        {
            HandleClosedUI(ev, wasQueued, comps);
        }

        private void HandleEventCloseUpgradeDraftScreen(EventCloseUpgradeDraftScreen ev, bool wasQueued,
            Components comps)
        {
            HandleClosedUI(ev, wasQueued, comps);
        }

        private void HandleEventCloseSeaBreachScreen(EventCloseSeaBreachScreen ev, bool wasQueued, Components comps)
        {
            HandleClosedUI(ev, wasQueued, comps);
        }

        private void HandleEventCloseClassChangeScreen(EventCloseClassSelectScreen ev, bool wasQueued, Components comps)
        {
            HandleClosedUI(ev, wasQueued, comps);
        }

        /// <summary>
        /// Sends UiScreenClosed to each interactable whose current state has that transition and
        /// allows it, using the scratch messenger one interactable at a time.
        /// </summary>
        private void HandleClosedUI(Event ev, bool wasQueued, Components comps)
        {
            foreach (var interactableEntity in comps.interactableDbRo.GetInteractables())
            {
                if (InteractableHelper.TryGetInteractionStateTransition(interactableEntity,
                        comps.network.LocalEntityHandleInWorld, InteractionStateTransitionTrigger.UiScreenClosed,
                        comps.interactableDbRo, comps.assetLibrary, out _, out _, out var transition) &&
                    InteractableHelper.CanTransition(comps.network.LocalEntityHandleInWorld, interactableEntity,
                        transition.GetTransitionHandle(), comps.worldClient.GetWorldEngineRo(), comps.worldStateRo,
                        comps.assetLibrary, out var transitionFailureReason))
                {
                    comps.iactState.immediateInteraction.SetForAutomatedAction(interactableEntity, comps.network.LocalEntityHandleInWorld, comps.simFramePredicted, transition);
                    UpdateEventHandler_TriggerStateTransition(comps.worldClient, comps.iactState.immediateInteraction);
                    comps.iactState.immediateInteraction.Reset();
                }
            }
        }

        /// <summary>
        /// Opens the screen an interactable asked for. The name is parsed into ScreenName, the
        /// logbook gets its own event, and every other name opens generically. An empty or
        /// unparseable name becomes ScreenName.None, which is only logged as an error.
        /// </summary>
        private static void HandleOpenUIScreen(EventOnTriggerOpenUIScreenForInteractable eventOpenUIScreen,
            bool wasQueued, Components comps)
        {
            var worldStateChange = eventOpenUIScreen.WorldStateChange;
            var interactableEntity = worldStateChange.InteractableHandle;
            var playerHandle = worldStateChange.PlayerUnitHandle;
            var nextStateHandle = worldStateChange.NextStateHandle;
            var screenName = worldStateChange.ScreenNameText; // "DraftUpgradeScreen"
            var screenTitle = worldStateChange.ScreenTitleText;
            var screenParam = worldStateChange.ScreenParamBool;

            var iactState = comps.iactState;
            var worldClient = comps.worldClient;
            var assetLibrary = comps.assetLibrary;

            var playerMostRecentAckFrame =
                worldClient.GetMostRecentServerWorldStateFrameAckByClient();
            var playerMostRecentSimFrame =
                playerMostRecentAckFrame + worldClient.GetClientNumPredictedFrames();
            
            ScreenName screenNameEnum = ScreenName.None;
            // Enum.Parse throws on unknown names; the catch keeps None so the switch below reports
            // it.
            try
            {
                if (String.IsNullOrEmpty(screenName))
                {
                    Log.Warning(LogGroups.Engine, $"[SequencingEvent] invalid ScreenName param: (null)");
                }
                else
                {
                    screenNameEnum = (ScreenName)Enum.Parse(typeof(ScreenName), screenName);
                }
            }
            catch (Exception e)
            {
                Log.Warning(LogGroups.Engine, $"[SequencingEvent] invalid ScreenName param: {screenName}, error: {e.Message}");
            }

            switch (screenNameEnum)
            {
                case ScreenName.None:
                {
                    var dataGuid = comps.interactableDbRo.GetInteractableDataGuid(eventOpenUIScreen.WorldStateChange
                        .InteractableHandle);
                    Log.Error(LogGroups.Engine,
                        $"Interactable with GUID [{dataGuid}] is asking to open ScreenName.None. This shouldn't happen. Data bug? Aborting.");
                    break;
                }
                case ScreenName.Logbook:
                {
                    int dailyChallengeOffset = DailyChallengeHelper.GetDayOffsetOfCurrentDailyChallenge(comps.worldStateRo, comps.assetLibrary);
                    // screenParam picks daily quests over main quests, and the current daily
                    // challenge's day offset is passed along.
                    comps.events.AddEvent(EventOpenLogbookScreen.Create(LogbookScreen.OpenReason.PlayerInput, 
                                            LogbookScreenVisual.Tab.Quests, 
                                            screenParam ? QuestType.Daily : QuestType.Main, null, 1, false, 
                                            dailyChallengeOffset));
                    break;
                }
                default:
                    comps.events.AddEvent(EventScreenOpen.Create(screenNameEnum));
                    break;
            }
        }

        /// <summary>
        /// Requests a move to the world named by the event by wrapping the name as the World game
        /// parameter.
        /// </summary>
        private static void HandleSetWorldState(EventOnTriggerSetWorldStateForInteractable eventSetWorldState,
            bool wasQueued, Components comps)
        {
            var newWorldStateName = eventSetWorldState.WorldStateChange.NewWorldStateName;

            var gameParameters = new GameParameters(new[]
                { new GameParameter(GameParameterKey.World, newWorldStateName) });

            comps.events.AddEvent(EventRequestGamePlacement.Create(gameParameters));
        }
        
        /// <summary>
        /// Forwards the local player's record updates to every interactable viewer; updates for
        /// other players are ignored.
        /// </summary>
        private HandlerResult HandleEventOnPlayerRecordUpdated(EventOnPlayerRecordUpdated ev, bool wasQueued, Components comps) {
            if (ev.WorldStateChange.PlayerUnitHandle == comps.network.LocalEntityHandleInWorld) {

                if (comps.screens.IsScreenOpenAndVisible(ScreenName.NpcDialogue, out _)) {
                    return HandlerResult.QueueEvent;   // dont update visibility of interactables when a dialogue is in progress, as it could change the underlying dialogue that is being seen
                }

                // When no interactable viewers exist, nothing is notified.
                var interactors = comps.viewers.TryGetViewers<IDataViewerInteractable>(out var interactorsList) ? interactorsList : null;
                if (interactors != null) {
                    foreach (var viewer in interactors) {
                        viewer.NotifyEcsEvent(ev, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                    }
                }

            }

            return HandlerResult.Success;
        }

        /// <summary>
        /// Only the party leader starts a run after the vote. It asks the party service for the
        /// current party, and the reply is deferred into deferredCallbacks so it runs at the start
        /// of a later world Update with that frame's components. The unit and party id are captured
        /// now for the failure command. With no party service, nothing is requested.
        /// </summary>
        private void HandleEventNewRunVoteFinished(EventOnNewRunVoteFinished ev, bool wasQueued, Components comps)
        {
            if (!comps.party.IsPartyLeader(comps.playerAccountSystemState.PlayerId, comps.playerAccountSystemState.CurrentCharacterId))
            {
                return;
            }
            
            var playerCreatingRunHandle = comps.network.LocalEntityHandleInWorld;
            var partyId = comps.party.PartyId;
            var deferredCallbacks = comps.iactState.deferredCallbacks;
            comps.network.PartyService?.GetParty(new BackendPartyService.PartyRequestData { partyId = comps.party.PartyId }, (result, partyWrapper) =>
            {
                deferredCallbacks.AddCallback((callbackArgs) =>
                {
                    var localPlayerUnitHandle = callbackArgs.network.LocalEntityHandleInWorld;
                    // A run starts only if the fetch succeeded and the full party is both present
                    // in the combat data and matches the service's member list.
                    var isOnlyFullPartyPresent = partyWrapper != null &&
                                                 PlayerVotingHelper.IsFullPartyPresent(localPlayerUnitHandle, callbackArgs.worldStateRo.GetUnitCombatDBRo()) && IsPartyAccurate(partyWrapper, localPlayerUnitHandle, callbackArgs);
                    if (result.Success && partyWrapper != null && isOnlyFullPartyPresent)
                    {
                        var globalGameData = callbackArgs.assetLibrary.GetOrLoadGlobalGameData();
                        // Ranked means a team difficulty above zero outside daily challenges. The
                        // starting stage comes from the daily, ranked or standard run
                        // configuration, checked in that order.
                        var isRanked = DifficultyHelper.CalculateTeamRunDifficultyLevel(partyWrapper.partyId, partyWrapper.members.Length,
                                           partyWrapper.rankedModeDifficultyLevelOverride, callbackArgs.worldStateRo) > 0
                                       && ev.WorldStateChange.RunType != RunType.DailyChallenge;
                        var initialStage = globalGameData.GetStandardRunConfigurationData().InitialStage;
                        if (ev.WorldStateChange.RunType == RunType.DailyChallenge)
                        {
                            initialStage = globalGameData.GetDailyChallengeRunConfigurationData().InitialStage;
                        }
                        else if (isRanked)
                        {
                            initialStage = globalGameData.GetRankedRunConfigurationData().InitialStage;
                        }

                        LoadWorldSystemHelper.RequestRunPlacement(callbackArgs.party.Members, callbackArgs.party.PartyId,
                            isRanked, ev.WorldStateChange.RunType == RunType.DailyChallenge, initialStage, string.Empty,
                            callbackArgs.worldClient.GetWorldEngineRo(), callbackArgs.worldStateRo, callbackArgs.events, callbackArgs.assetLibrary);
                    }
                    else
                    {
                        // On failure the waiting label is ended and the world is told that run
                        // creation failed. The multiplayer error is shown only for an incomplete
                        // party, and never when the party fetch itself failed.
                        callbackArgs.events.AddEvent(EventWaitLabelDone.Create(WaitForLabelDone.Label.GamePlacementAborted));
                        var showMultiplayerErrorUi = !isOnlyFullPartyPresent;
                        //In the humble case where we fail to getParty we probably don't want to show error?
                        if (!result.Success)
                        {
                            showMultiplayerErrorUi = false;
                        }
                        callbackArgs.worldClient.BufferWorldCommand(new WorldCommandRunCreationFailed(playerCreatingRunHandle, partyId, true, showMultiplayerErrorUi, result.Error.ErrorKey));
                    }
                });
            });
        }

        /// <summary>
        /// Checks that the combat party and the service party hold the same players. Every combat
        /// member must match a service member by player id, ignoring case, and the two counts must
        /// be equal. For example, combat members A and B against service members a, b and c all
        /// match, but 2 differs from 3, so the result is false.
        /// </summary>
        private static bool IsPartyAccurate(PartyWrapper partyWrapper, 
            EntityHandle playerHandle, Components comps) {

            var combatPlayerIds = comps.worldStateRo.GetUnitCombatDBRo().GetPartyMembers(playerHandle);
            int count = 0;

            foreach (var combatPlayerId in combatPlayerIds) {
                count++;
                bool isPlayerPartyForCombatPresent = false;

                foreach (var partyMember in partyWrapper.members) {
                    if (partyMember.playerId.Equals(combatPlayerId, StringComparison.OrdinalIgnoreCase)) {
                        isPlayerPartyForCombatPresent = true;
                    }
                }

                if (!isPlayerPartyForCombatPresent) {
                    return false;
                }
            }

            if (count != partyWrapper.members.Length) {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Sends the interactable's transition for the given trigger. The transition is looked up
        /// for the local player but sent with the supplied instigator.
        /// </summary>
        private static void TransitionMapTable(InteractionStateTransitionTrigger trigger, EntityHandle entityInteractable, EntityHandle entityInstigator, Components comps)
        {
            if (InteractableHelper.TryGetInteractionStateTransition(entityInteractable, comps.network.LocalEntityHandleInWorld, trigger, comps.interactableDbRo, comps.assetLibrary, out _, out _, out var transition))
            {
                comps.iactState.immediateInteraction.SetForAutomatedAction(entityInteractable, entityInstigator, comps.simFramePredicted, transition);
                UpdateEventHandler_TriggerStateTransition(comps.worldClient, comps.iactState.immediateInteraction);
                comps.iactState.immediateInteraction.Reset();
            }
        }

        /// <summary>
        /// Moves an interactable into its chunk-choice-available state when the world offers that
        /// choice.
        /// </summary>
        private static void HandleChunkChoiceAvailable(EventOnChunkChoiceAvailable eventOnChunkChoiceAvailable, bool wasQueued, Components comps)
        {
            var iactState = comps.iactState;
            var interactableHandle = eventOnChunkChoiceAvailable.WorldStateChange.interactableHandle;
            if (InteractableHelper.TryGetInteractionStateTransition(interactableHandle, comps.network.LocalEntityHandleInWorld, InteractionStateTransitionTrigger.VoteChoiceChunkAvailable, comps.interactableDbRo, comps.assetLibrary, out _, out _, out var transition))
            {
                iactState.immediateInteraction.SetForAutomatedAction(interactableHandle, comps.network.LocalEntityHandleInWorld, comps.simFramePredicted, transition);
                UpdateEventHandler_TriggerStateTransition(comps.worldClient, iactState.immediateInteraction);
                iactState.immediateInteraction.Reset();
            }
        }

        /// <summary>
        /// An interactable leaving the choice set is marked accepted instead of unavailable when it
        /// matches the local player's previous agreed vote.
        /// </summary>
        private static void HandleChunkChoiceUnavailable(EventOnChunkChoiceUnavailable eventOnChunkChoiceUnavailable, bool wasQueued, Components comps)
        {
            var interactableHandle = eventOnChunkChoiceUnavailable.WorldStateChange.interactableHandle;
            var trigger = InteractionStateTransitionTrigger.VoteChoiceChunkUnavailable;
            if (comps.playerVotingDbRo.GetHasEntity(comps.network.LocalEntityHandleInWorld) && comps.playerVotingDbRo.GetPreviousAgreedVoteHandle(comps.network.LocalEntityHandleInWorld) == interactableHandle)
            {
                trigger = InteractionStateTransitionTrigger.VoteChoiceChunkAccepted;
            }
            
            var iactState = comps.iactState;
            if (InteractableHelper.TryGetInteractionStateTransition(interactableHandle, comps.network.LocalEntityHandleInWorld, trigger, comps.interactableDbRo, comps.assetLibrary, out _, out _, out var transition))
            {
                iactState.immediateInteraction.SetForAutomatedAction(interactableHandle, comps.network.LocalEntityHandleInWorld, comps.simFramePredicted, transition);
                UpdateEventHandler_TriggerStateTransition(comps.worldClient, iactState.immediateInteraction);
                iactState.immediateInteraction.Reset();
            }
        }

        /// <summary>
        /// After a villain vote, every interactable gets a vote outcome transition: the one the
        /// local player previously agreed on is accepted and the rest become unavailable. Without a
        /// voting record, all of them become unavailable.
        /// </summary>
        private static void HandleVillainVoteFinished(EventOnVillainVoteFinished eventOnVillainVoteFinished, bool wasQueued, Components comps)
        {
            var selectedHandle = EntityHandle.InvalidEntity;
            if (comps.playerVotingDbRo.GetHasEntity(comps.network.LocalEntityHandleInWorld))
            {
                selectedHandle = comps.playerVotingDbRo.GetPreviousAgreedVoteHandle(comps.network.LocalEntityHandleInWorld);
            }
            
            var iactState = comps.iactState;
            foreach (var interactableHandle in comps.interactableDbRo.GetInteractables())
            {
                var trigger = InteractionStateTransitionTrigger.VoteChoiceChunkUnavailable;
                if (interactableHandle == selectedHandle)
                {
                    trigger = InteractionStateTransitionTrigger.VoteChoiceChunkAccepted;
                }
                
                if (InteractableHelper.TryGetInteractionStateTransition(interactableHandle, comps.network.LocalEntityHandleInWorld, trigger, comps.interactableDbRo, comps.assetLibrary, out _, out _, out var transition))
                {
                    iactState.immediateInteraction.SetForAutomatedAction(interactableHandle, comps.network.LocalEntityHandleInWorld, comps.simFramePredicted, transition);
                    UpdateEventHandler_TriggerStateTransition(comps.worldClient, iactState.immediateInteraction);
                    iactState.immediateInteraction.Reset();
                }
            }
        }

        /// <summary>
        /// When the local player's unit is added, each interactable with a Reconnect transition in
        /// its current state is moved through it; units of other players are ignored.
        /// </summary>
        private static void HandleEventOnUnitAdded(EventOnUnitAdded ev, bool wasQueued, Components comps)
        {
            var playerHandle = comps.network.LocalEntityHandleInWorld;
            var iactState = comps.iactState;
            if (ev.WorldStateChange.UnitHandle != playerHandle)
            {
                return;
            }
            
            foreach (var interactableHandle in comps.interactableDbRo.GetInteractables())
            {
                if (InteractableHelper.TryGetInteractionStateTransition(interactableHandle, playerHandle, 
                        InteractionStateTransitionTrigger.Reconnect, comps.interactableDbRo, comps.assetLibrary,
                        out _, out _, out var transition))
                {                        
                    iactState.immediateInteraction.SetForAutomatedAction(interactableHandle, playerHandle, comps.simFramePredicted, transition);
                    UpdateEventHandler_TriggerStateTransition(comps.worldClient, iactState.immediateInteraction);
                    iactState.immediateInteraction.Reset();
                }
            }
        }

        /// <summary>
        /// Applies the roll result to the interactable that rolled. On success, it also fires the
        /// any-interactable success trigger on every interactable that defines one, so the rolling
        /// interactable can receive both.
        /// </summary>
        private static void HandleEventOnInteractableRollForSuccessPerformed(EventOnInteractableRollForSuccessPerformed ev, bool wasQueued, Components comps)
        {
            var iactState = comps.iactState;
            foreach (var interactableHandle in comps.interactableDbRo.GetInteractables())
            {
                if (ev.WorldStateChange.InteractableHandle != interactableHandle)
                {
                    continue;
                }

                // Success and failure each map to their own trigger.
                var trigger = ev.WorldStateChange.Success ? InteractionStateTransitionTrigger.RollForSuccessSucceeded : InteractionStateTransitionTrigger.RollForSuccessFailed;
                if (InteractableHelper.TryGetInteractionStateTransition(interactableHandle, comps.network.LocalEntityHandleInWorld, trigger,
                        comps.interactableDbRo, comps.assetLibrary,
                        out _, out _, out var transition))
                {
                    iactState.immediateInteraction.SetForAutomatedAction(interactableHandle, comps.network.LocalEntityHandleInWorld, comps.simFramePredicted, transition);
                    UpdateEventHandler_TriggerStateTransition(comps.worldClient, iactState.immediateInteraction);
                    iactState.immediateInteraction.Reset();
                }
            }

            if (ev.WorldStateChange.Success)
            {
                foreach (var interactableHandle in comps.interactableDbRo.GetInteractables())
                {
                    if (!InteractableHelper.TryGetInteractionStateTransition(interactableHandle, comps.network.LocalEntityHandleInWorld, InteractionStateTransitionTrigger.RollForSuccessSucceededOnAnyInteractable,
                            comps.interactableDbRo, comps.assetLibrary,
                            out _, out _, out var transition))
                    {
                        continue;
                    }

                    iactState.immediateInteraction.SetForAutomatedAction(interactableHandle, comps.network.LocalEntityHandleInWorld, comps.simFramePredicted, transition);
                    UpdateEventHandler_TriggerStateTransition(comps.worldClient, iactState.immediateInteraction);
                    iactState.immediateInteraction.Reset();
                }
            }
        }

        /// <summary>
        /// The voted interactable gets the generic accepted transition and all others get the
        /// generic unavailable one.
        /// </summary>
        private static void HandleGenericInteractableChoiceFinished(EventOnGenericInteractableChoiceFinished eventOnInteractableVoteFinished, bool wasQueued, Components comps)
        {
            foreach (var interactableHandle in comps.interactableDbRo.GetInteractables())
            {
                var trigger = interactableHandle == eventOnInteractableVoteFinished.WorldStateChange.InteractableVotedOn
                    ? InteractionStateTransitionTrigger.VoteChoiceGenericAccepted
                    : InteractionStateTransitionTrigger.VoteChoiceGenericUnavailable;

                if (InteractableHelper.TryGetInteractionStateTransition(interactableHandle,
                        comps.network.LocalEntityHandleInWorld, trigger, comps.interactableDbRo, comps.assetLibrary, out _,
                        out _, out var transition))
                {
                    comps.iactState.immediateInteraction.SetForAutomatedAction(interactableHandle, comps.network.LocalEntityHandleInWorld, comps.simFramePredicted, transition);
                    UpdateEventHandler_TriggerStateTransition(comps.worldClient, comps.iactState.immediateInteraction);
                    comps.iactState.immediateInteraction.Reset();
                }
            }
        }

        /// <summary>
        /// Buffers one interaction state change command for a valid messenger. The command carries
        /// the instigator, target, transition handle and the scheduling flag, which
        /// forceMustBeScheduled turns on.
        /// </summary>
        private static void UpdateEventHandler_TriggerStateTransition(WorldClient worldClient, InteractableSystem.InteractionMessenger messenger, bool forceMustBeScheduled = false)
        {
            if (!messenger.IsValid())
            {
                return;
            }

            Log.Info(LogGroups.Engine, $"[InteractableSystem] Player {messenger.entityInstigator} REQUESTING state change [{messenger.transition}] for Interactable {messenger.entityTarget}");

            var worldCommand = new WorldCommandEntityInteractionStateChange(messenger.entityInstigator,
                messenger.entityTarget, messenger.TransitionHandle, messenger.mustBeScheduled || forceMustBeScheduled);
            worldClient.BufferWorldCommand(worldCommand);
        }

        /// <summary>
        /// Updates an interactable's viewer for a transition the world reported. Real and predicted
        /// changes notify the viewer with the prediction id and may play the interaction effect on
        /// the instigator's unit, and a misprediction rolls the viewer back to the state recorded
        /// for that id. Returns false when there is no viewer, no transition, a failed rollback or
        /// another flow type.
        /// </summary>
        private static bool UpdateEventHandler_ResolveStateTransitionForClient(Components comps, EntityHandle interactableHandle, EntityHandle instigatorUnitHandle, PredictionId predictionId, PredictionFlowType predictionFlowType, SharedSOs.InteractionStateTransition transition)
        {
            if (comps.viewers.TryGetViewer<IDataViewerInteractable>(interactableHandle, out var dataViewer))
            {
                switch (predictionFlowType)
                {
                    case PredictionFlowType.RealNotPredicted:
                    case PredictionFlowType.Prediction:
                    case PredictionFlowType.RealAfterMisprediction:
                        if (transition != null)
                        {
                            // note: transition can be null for MapTable in BOG, where the 'wandering merchant' does not exist, causing an invalid state
                            dataViewer.NotifyInteractionStateTransition(transition, predictionId);

                            // The effect plays only when the viewer's effect controller wants it
                            // for the target state and names a valid asset, and only if the
                            // instigator has a unit controller.
                            if (dataViewer.InteractableFxStateController != null 
                                && dataViewer.InteractableFxStateController.ShouldPlayAnimInteraction(transition.GetStateHandleTo()))
                            {
                                var assetGuid = new Guid128Handle(dataViewer.InteractableFxStateController.AssetGuidAnimInteractionFx);

                                if (assetGuid.IsValid)
                                {
                                    var worldUnitController = comps.entitiesSystem.GetWorldUnitController(instigatorUnitHandle);

                                    if (worldUnitController != null)
                                    {
                                        comps.vfxRequest?.TryPlayFx(worldUnitController,
                                            FxAssetCategory.Temporary,
                                            assetGuid,
                                            FxDespawnMode.AutoRelease,
                                            predictionId,
                                            out _);
                                    }
                                }
                            }
                            return true;
                        }
                        return false;

                    case PredictionFlowType.Misprediction:
                        if (!dataViewer.RollBackInteractionStateWithPredictionId(predictionId))
                        {
                            Log.Info(LogGroups.Engine, $"[InteractableSystem] Rollback failed, no previous visual state match found - {dataViewer.DebugName} {dataViewer.EntityHandle} (ID: {predictionId})");
                            return false;
                        }

                        return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Buffers a pickup command for loot the local player can see and marks the loot pending.
        /// The command always names the local player's unit with an invalid inventory handle, while
        /// instigator is used only in the log.
        /// </summary>
        private static bool ResolveLootPickupForClient(Components comps, EntityHandle interactable,
            EntityHandle instigator)
        {
            var localPlayerUnitHandle = comps.network.LocalEntityHandleInWorld;
            if (!LootFilterHelper.ShouldLootBeVisibleToPlayer(localPlayerUnitHandle, interactable,
                    comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
                return false;

            Log.Info(LogGroups.Engine, $"[InteractableSystem] Trigger Loot {interactable} picked up by Player {instigator}");
            var command = new WorldCommandPickUpAndDropLoot(localPlayerUnitHandle, 
                interactable, WorldHandle.Handle<WorldHandle.Inventory>.Invalid);
            comps.worldClient.BufferWorldCommand(command);
            // Marked pending right away, so the same loot is not offered or collected again before
            // the result arrives.
            comps.iactState.pendingLootPickUps.Add(interactable);
            if (comps.iactState.pendingInteraction.entityTarget == interactable)
            {
                comps.iactState.pendingInteraction.Reset();
            }

            return true;
        }

        /// <summary>
        /// Consumes equipment loot straight from the ground. It needs visible loot with equipment
        /// data and a combat state that allows use, and stops otherwise, showing a message in the
        /// combat case. Items that cannot be consumed fall back to an ordinary pickup command, and
        /// the consume sound plays in both cases.
        /// </summary>
        private static bool ResolveLootConsumeFromGroundForClient(Components comps, EntityHandle interactable, EntityHandle instigator)
        {
            var localPlayerUnitHandle = comps.network.LocalEntityHandleInWorld;
            if (!LootFilterHelper.ShouldLootBeVisibleToPlayer(localPlayerUnitHandle, interactable,
                    comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary))
                return false;
            
            var lootedItemId = comps.lootDB.GetItemDataId(interactable);
            // Non-equipment loot and missing data stop here without a message.
            if (lootedItemId == null || !comps.assetLibrary.TryGetData<ILootable>(lootedItemId, out var data, true) || !(data is EquipmentData equipmentData))
            {
                return false;
            }

            Log.Info(LogGroups.Engine, $"[InteractableSystem] Trigger Loot {interactable} consumed from ground by Player {instigator}");

            if (!LootFilterHelper.CanConsumeLootInCurrentCombatState(localPlayerUnitHandle, equipmentData,
                    comps.worldStateRo.GetUnitCombatDBRo()))
            {
                comps.events.AddEvent(EventFireUnusableCombatOnlyConsumableNotification.Create(localPlayerUnitHandle, comps.localizationRo.Localize(MsgLocKeyExtensions.GetKey(MsgLocKey.MustBeInCombat))));
                return false;
            }
            
            comps.events.AddEvent(EventPlaySound.Create(equipmentData.ConsumeSfx));
            WorldCommandPickUpAndDropLoot command;
            if (equipmentData.CanConsume)
            {
                command = WorldCommandPickUpAndDropLoot.CreateForConsume(localPlayerUnitHandle, interactable);
            }
            else
            {
                command = new WorldCommandPickUpAndDropLoot(localPlayerUnitHandle, interactable, WorldHandle.Handle<WorldHandle.Inventory>.Invalid);
            }
            
            comps.worldClient.BufferWorldCommand(command);
            comps.iactState.pendingLootPickUps.Add(interactable);
            if (comps.iactState.pendingInteraction.entityTarget == interactable)
            {
                comps.iactState.pendingInteraction.Reset();
            }

            return true;
        }

        /// <summary>
        /// Activates a pickup if its data loads and any required status effect is present on
        /// playerUnitHandle. The command is sent for the network's local entity, and the pickup's
        /// viewer is marked as picked up. A pending interaction on this pickup is cleared, and true
        /// is returned whether or not activation happened.
        /// </summary>
        private static bool ResolvePickupActivateForClient(Components comps, EntityHandle pickupHandle, EntityHandle playerUnitHandle)
        {
            var worldState = comps.worldStateRo;
            var pickupDb = worldState.GetPickupDBRo();
            var statusEffectDb = worldState.GetStatusEffectDBRo();
            var globalGameData = comps.assetLibrary.GetOrLoadGlobalGameData();
            var localPlayer = comps.network.LocalEntityHandle;
            if (pickupDb.TryGetPickupDataGuid(pickupHandle, out var pickupDataGuid) && comps.assetLibrary.TryGetData<PickupData>(pickupDataGuid, out var pickupData, true))
            {
                Log.Info(LogGroups.Gameplay, $"[InteractableSystem] Trigger Pickup {pickupData.DebugName} ({pickupHandle}) activated up by Player {playerUnitHandle}");
                var canActivate = true;

                if (canActivate && pickupData.TryGetStatusEffectRequiredToActivate(out var statusEffectToCheck) && !statusEffectDb.TryFindStatusEffectInstanceHandle(playerUnitHandle, statusEffectToCheck.Guid, out _))
                {
                    Log.Info(LogGroups.Gameplay, $"[InteractableSystem] Pickup {pickupData.DebugName} ({pickupHandle}) could not be activated up by Player {playerUnitHandle} - does not have required status effect: {statusEffectToCheck.DebugName}");
                    comps.events.AddEvent(EventOnPickupActivationFailed.Create(comps.localizationRo.Localize(globalGameData.GetStatusEffectRequiredDescriptionFormatKey(), ("statusEffectName", comps.localizationRo.Localize(statusEffectToCheck.HelperData.NameKey)))));
                    canActivate = false;
                }

                if (canActivate)
                {
                    var command = new WorldCommandActivatePickup(localPlayer, pickupHandle);
                    comps.worldClient.BufferWorldCommand(command);

                    // IsNullOrDestroyed skips a viewer whose Unity object has already been
                    // destroyed.
                    if (comps.viewers.TryGetViewer<IDataViewerPickup>(pickupHandle, out var dataViewerPickup) && !UnityObjectExtensions.IsNullOrDestroyed(dataViewerPickup))
                    {
                        dataViewerPickup.WasPickedUp = true;
                    }
                }
            }

            if (comps.iactState.pendingInteraction.entityTarget == pickupHandle)
            {
                comps.iactState.pendingInteraction.Reset();
            }

            return true;
        }
    }
}
