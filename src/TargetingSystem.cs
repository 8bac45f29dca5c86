/*
 * Turns the local player's ability input into play-ability world commands, checked against the
 * predicted world state, and keeps a shared targeting record and the targeting viewers in step. In
 * World, Update runs fixed steps each frame: move the gamepad ping reticle and find the pinged
 * entity, replay input queued while an action awaited the server, handle subscribed events, list
 * enemies whose intents reach the player, drop targeting on leaving combat, evaluate aim and
 * confirm presses, and refresh viewers. Outside World only events are handled. State carries data
 * between the steps, and other systems read it through State.IReadonly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using LansaLix.ReplaySystem;
using LansaLix.EcsEventSystem;
using FixedPointy;
using LansaLix.Ares.Navigation;
using Cinemachine;
using LansaLix.Ares.SharedSOs;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    /// <summary>
    /// An ECS system whose Components bundle is filled by Init and passed to every static step, so
    /// the steps share data only through comps and the State held in comps.targeting.
    /// </summary>
    public sealed class TargetingSystem : EcsSystem<TargetingSystem.Components>
    {
        /// <summary>
        /// Holds the read-only world views and the mutable client states this system works on;
        /// every field stays null until Init runs.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public NetworkSystem.State.IReadonly networkRo;
            public ResourceRegistrySystem.State.IReadonly resourcesStateRo;
            public AssetLibrary assetLibrary;
            public AbilityDB.IReadonly abilityDbRo;
            public StatusEffectDB.IReadonly statusEffectDbRo;
            public WorldStatePhysics.IReadonly physicsRo;
            /// <summary>
            /// The unit combat, ability, status effect and physics readers below are taken from
            /// this predicted state, so those queries and targeting validation all see the same
            /// predicted snapshot.
            /// </summary>
            public WorldState.IReadonly predictedWorldStateRo;
            public WorldStateNavigation.IReadonly navigationRo;
            public LocalizationSystem.State.IReadonly localizationRo;
            public EventSystemState events;
            public GamepadUIContextSystem.State.IReadonly gamepadUIContextSystem;
            /// <summary>
            /// The mutable targeting record this system writes; it is the object the application
            /// state hands out, so other systems reading appState.Targeting see each change at
            /// once.
            /// </summary>
            public State targeting;
            public PreferencesSystem.State preferencesSystem;
            public CreateUnityEntitiesSystem.State entitiesSystem;
            public AppViewersDB viewers;
            public WorldClient worldClient;
            public InputSystem.State input;
            public EventOrchestrationSystem.State eventOrchestrationState;

            /// <summary>
            /// Resolves every dependency from the application state; the predicted world state is
            /// fetched first because four of the readers that follow are taken from it.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                //NOTE: Normally you'd get the ReadOnlyDB reference from the last user action world state, but here we're using the predicted state to evaluate player input because the user needs to respond and move
                predictedWorldStateRo = appState.GetWorldClientRo().GetPredictedWorldStateRo();

                unitCombatDbRo = predictedWorldStateRo.GetUnitCombatDBRo();
                networkRo = appState.GetNetworkRo();
                resourcesStateRo = appState.GetResourceRegistryRo();
                assetLibrary = appState.GetAssetLibrary();
                abilityDbRo = predictedWorldStateRo.GetAbilityDBRo();
                statusEffectDbRo = predictedWorldStateRo.GetStatusEffectDBRo();
                physicsRo = predictedWorldStateRo.GetPhysicsRo();
                // Navigation comes from the world client, not the predicted state, so play checks
                // combine predicted unit data with this navigation view.
                navigationRo = appState.WorldClient.GetNavigationRo();
                localizationRo = appState.Localization;
                preferencesSystem = appState.Preferences;

                events = appState.EventSystemState;
                targeting = appState.Targeting;
                viewers = appState.AppViewersDB;
                entitiesSystem = appState.UnityEntities;
                worldClient = appState.WorldClient;
                input = appState.Input;
                gamepadUIContextSystem = appState.GamepadUIContextSystem;
                eventOrchestrationState = appState.EventOrchestration;
            }

            /// <summary>
            /// Drops the predicted world state and the four readers taken from it;
            /// application-level states such as events, targeting and input stay referenced until
            /// Init runs again.
            /// </summary>
            public override void Deinit()
            {
                predictedWorldStateRo = null;
                unitCombatDbRo = null;
                abilityDbRo = null;
                statusEffectDbRo = null;
                physicsRo = null;
            }
        }

        /// <summary>
        /// The targeting record: whether an ability is being aimed, the current and queued target
        /// data, lock flags, gamepad reticle data, the selected unit sets and the entity under the
        /// gamepad ping. It implements its own IReadonly view so other systems can read it without
        /// reaching the setters.
        /// </summary>
        public class State : State.IReadonly
        {
            private bool isTargetingBeginLocked;

            /// <summary>
            /// Read-only view for other systems; each getter maps to one State property, for
            /// example GetIsTargetFinalizeLocked to IsTargetingFinalizeLocked.
            /// </summary>
            public interface IReadonly
            {
                EntityHandle GetEntityHandle();
                bool GetIsTargeting();

                bool GetIsGamepadWorldPinging();

                bool GetIsTargetFinalizeLocked();

                bool GetIsTargetingBeginLocked();

                FixedPointy.FixVec2 GetPointerPos();

                Vector2 GetGamepadVirtualReticleOffset();
                Vector2 GetGamepadVirtualReticleWorldPosition();

                FixedPointy.FixVec2 GetRelativeTargetPos();

                TargetInfo.IReadonly GetTargetInfo();

                bool CurrentTargetInfoIsMutated { get; }
                
                WorldHandle.Handle<WorldHandle.AbilityInUse> AbilityHandle { get; }
                
                string AbilityId { get; }

                /// <summary>
                /// These return the live sets, not snapshots, so a reader sees them change as this
                /// system empties and refills them each frame.
                /// </summary>
                IReadOnlyCollection<EntityHandle> GetTargetUnitHandles();
                IReadOnlyCollection<EntityHandle> GetTargetUnitsAffectedByAurasHandles();
                IReadOnlyCollection<EntityHandle> GetUnitHandlesTargetingPlayer();
                
                bool TargetIsValid { get; }

                bool GamepadContextModeBlocksWorldInputs { get; }
                
                EntityHandle GetPingedEntityHandle();
                FixedPointy.FixVec2 GetPingedEntityPosition();
                FixedPointy.Fix GetPingedEntityTargetingRadius();
                Team GetPingedEntityTeam();
                EntityType GetPingedEntityType();
            }

            /// <summary>
            /// Ends the current aim by resetting the active ability, target info, pointer data,
            /// validity, selected unit sets and ping data. The begin and finalize locks survive
            /// unless clearGlobalLockState is true, because they follow lock events and gate input
            /// while an action is pending. Queued input, AbilityId, gamepad aim and reticle values,
            /// UnitHandlesTargetingPlayer, CinematicIsPlaying and IsGamepadWorldPinging are left
            /// unchanged.
            /// </summary>
            public void Clear(Components comps, bool clearGlobalLockState = false)
            {
                IsTargeting = false;
                AbilityHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
                WasUsed = false;
                ForceClickNextUpdate = false;
                // A fresh instance is assigned instead of changing the old one, so an object
                // handed out earlier through GetTargetInfo keeps its contents.
                TargetInfo = new TargetInfo();
                IsCurrentTargetInfoMutated = false;
                PointerPos = FixedPointy.FixVec2.Zero;
                RelativeTargetPos = FixedPointy.FixVec2.Zero;
                TargetIsValid = false;
                TargetUnitHandles.Clear();
                TargetUnitsAffectedByAuraHandles.Clear();
                PingedEntityHandle = EntityHandle.InvalidEntity;
                PingedEntityTeam = Team.None;
                PingedEntityType = EntityType.None;
                PingedEntityPosition = FixedPointy.FixVec2.Zero;
                PingedEntityTargetingRadius = FixedPointy.Fix.Zero;
                
                // Full clears happen on leaving the world, on leaving combat and when an action is
                // confirmed; ResolveTargetFinalizeAction sets the finalize lock again right after
                // its clear.
                if (clearGlobalLockState)
                {
                    IsTargetingBeginLocked = false;
                    IsTargetingFinalizeLocked = false;
                }
            }

            public bool IsTargeting { get; set; }

            
            public bool IsGamepadWorldPinging { get; set; }

            
            /// <summary>
            /// Set by EventOnAbilityBeginTargetingLocked and cleared by the matching unlocked
            /// event; while it is true, EventAbilityActivate is dropped instead of queued.
            /// </summary>
            public bool IsTargetingBeginLocked { get; set; }
            /// <summary>
            /// Recomputed from the gamepad UI context mode at the start of each World update; while
            /// it is true, queued input is held and new activations are dropped.
            /// </summary>
            public bool GamepadContextModeBlocksWorldInputs { get; set; }
            
            /// <summary>
            /// Mirrors the latest EventCinematicPlaying; while it is true, no ability can be
            /// activated, aimed or played, and queued input is held.
            /// </summary>
            public bool CinematicIsPlaying { get; set; }

            /// <summary>
            /// Set when an action is confirmed and by EventOnActionFinalizeLocked, and cleared by
            /// the unlocked event or a full Clear. While it is set, activations and confirm clicks
            /// are queued instead of played, UnitHandlesTargetingPlayer is frozen, and the caster
            /// stops turning to face the pointer.
            /// </summary>
            public bool IsTargetingFinalizeLocked { get; set; }

            /// <summary>
            /// Checked by the click step so a targeting session cannot confirm twice; it also lets
            /// targeting clear once the click button is released.
            /// </summary>
            public bool WasUsed { get; set; }

            /// <summary>
            /// One-shot request to confirm on the next click step even without a press. That step
            /// reads and resets it before any early return, so a request made while not targeting
            /// is discarded.
            /// </summary>
            public bool ForceClickNextUpdate { get; set; }

            /// <summary>
            /// Whether the current and queued target info came from a mutated version of the
            /// ability's targeting, as reported by TryGetAbilityDataAndTargetInfo; the queued flag
            /// is copied from the current one when a click is queued.
            /// </summary>
            public bool IsCurrentTargetInfoMutated { get; set; }
            public bool IsQueuedTargetInfoMutated { get; set; }

            public bool TargetIsValid { get; set; }

            /// <summary>
            /// The local player's entity, refreshed from the network state at the start of each
            /// World update; Clear leaves it alone.
            /// </summary>
            public EntityHandle EntityHandle { get; set; } = EntityHandle.InvalidEntity;

            public WorldHandle.Handle<WorldHandle.AbilityInUse> AbilityHandle { get; set; } = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;

            /// <summary>
            /// Data id of the active ability, looked up when targeting starts; Clear does not reset
            /// it.
            /// </summary>
            public string AbilityId { get; set; } = string.Empty;

            /// <summary>
            /// Rebuilt by UpdatePingData on every World update: the nearest pingable unit, loot,
            /// interactable or pickup to the virtual reticle, or invalid when nothing is in reach
            /// or no ping is running.
            /// </summary>
            public EntityHandle PingedEntityHandle { get; set; } = EntityHandle.InvalidEntity;
            public Team PingedEntityTeam { get; set; }
            public EntityType PingedEntityType { get; set; }
            public FixedPointy.FixVec2 PingedEntityPosition { get; set; } = FixedPointy.FixVec2.Zero;
            public FixedPointy.Fix PingedEntityTargetingRadius { get; set; } = FixedPointy.Fix.Zero;
            
            /// <summary>
            /// Restarted when an activation is queued during the finalize lock;
            /// UpdateQueuedTargetEvents compares its elapsed seconds with AbilityInputQueueTimeout
            /// before replaying.
            /// </summary>
            public SystemTime.Stopwatch AbilityStopwatch { get; set; } = new SystemTime.Stopwatch();
            /// <summary>
            /// A queued click carries the handle, a copy of the target info, the pointer position
            /// and the rotation; a queued activation sets only QueuedAbilityHandle and leaves
            /// IsClickQueued false.
            /// </summary>
            public bool IsClickQueued { get; set; } = false;
            public WorldHandle.Handle<WorldHandle.AbilityInUse> QueuedAbilityHandle { get; set; } = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
            public FixedPointy.FixVec2 QueuedPointerPosition { get; set; } = FixedPointy.FixVec2.Zero;
            public FixedPointy.Fix QueuedTargetRotation { get; set; } = FixedPointy.Fix.Zero;
            /// <summary>
            /// Settable because HandleAbilityActivateEvent assigns the target info, possibly
            /// mutated, for the active ability; Clear replaces it with a fresh default instance.
            /// </summary>
            public TargetInfo.IReadonly TargetInfo { get; set; } = new TargetInfo();
            
            /// <summary>
            /// Owned by State and replaced only by ResetQueuedData, so the copy made when a click
            /// is queued is not changed by later edits to the current target info.
            /// </summary>
            public TargetInfo QueuedTargetInfo { get; private set; } = new TargetInfo();
            
            public FixedPointy.FixVec2 PointerPos { get; set; } = FixedPointy.FixVec2.Zero;
            /// <summary>
            /// Aim direction on the ground plane. UpdateGamepadAim scales it by stick magnitude,
            /// while HandleAbilityActivateEvent normalizes it or falls back to the caster's forward
            /// direction.
            /// </summary>
            public Vector2 GamepadAimDir { get; set; } = Vector2.zero;
            /// <summary>
            /// Reticle offset from the caster on the ground plane, plus the resulting world
            /// position; the offset sets the pointer position for reticle-based range modes and the
            /// ping search.
            /// </summary>
            public Vector2 GamepadVirtualReticleOffset { get; set; } = Vector2.zero;
            public Vector2 GamepadVirtualReticleWorldPosition { get; set; } = Vector2.zero;
            
            /// <summary>
            /// Units per second the reticle moves at full stick. The default is replaced with the
            /// global game value times the player's preference multiplier whenever a ping starts,
            /// ping selection changes or targeting begins; for example, 10 times a multiplier of
            /// 1.5 gives 15.
            /// </summary>
            public float GamepadVirtualReticleSpeed { get; set; } = 10.5f;

            /// <summary>
            /// Pointer position minus the position of the caster or totem doing the targeting, or
            /// zero; it is passed to the targeting viewer when targeting becomes active.
            /// </summary>
            public FixedPointy.FixVec2 RelativeTargetPos { get; set; } = FixedPointy.FixVec2.Zero;

            /// <summary>
            /// Units picked by the primary target selection plus any non-aura secondary targets;
            /// emptied and refilled in each frame of the click step that gets a pointer.
            /// </summary>
            public HashSet<EntityHandle> TargetUnitHandles { get; } = new HashSet<EntityHandle>();

            /// <summary>
            /// Units caught by a totem-aura secondary ability, kept apart from the primary set but
            /// also shown as targeted by the viewers.
            /// </summary>
            public HashSet<EntityHandle> TargetUnitsAffectedByAuraHandles { get; } = new HashSet<EntityHandle>();

            /// <summary>
            /// Enemies in the player's combat zone whose AI intent would reach the player; rebuilt
            /// each frame by FindAndAddUnitsTargetingPlayer and left alone by Clear.
            /// </summary>
            public HashSet<EntityHandle> UnitHandlesTargetingPlayer { get; } = new HashSet<EntityHandle>();

            /// <summary>
            /// Empties the input queue, so UpdateQueuedTargetEvents has nothing to replay until a
            /// new activation or click is queued. It is called after every replay attempt, when the
            /// queued ability can no longer be played, before a new queue entry is stored, and when
            /// a turn, run or combat ends.
            /// </summary>
            public void ResetQueuedData()
            {
                AbilityStopwatch.Reset();
                QueuedAbilityHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
                IsClickQueued = false;
                QueuedPointerPosition = FixedPointy.FixVec2.Zero;
                QueuedTargetRotation = FixedPointy.Fix.Zero;
                QueuedTargetInfo = new TargetInfo();
                IsQueuedTargetInfoMutated = false;
            }
            
            public EntityHandle GetEntityHandle()
            {
                return EntityHandle;
            }

            public bool GetIsTargeting()
            {
                return IsTargeting;
            }

            public bool GetIsGamepadWorldPinging()
            {
                return IsGamepadWorldPinging;
            }

            public bool GetIsTargetFinalizeLocked()
            {
                return IsTargetingFinalizeLocked;
            }

            public bool GetIsTargetingBeginLocked()
            {
                return IsTargetingBeginLocked;
            }

            public FixedPointy.FixVec2 GetPointerPos()
            {
                return PointerPos;
            }
            
            public Vector2 GetGamepadVirtualReticleOffset()
            {
                return GamepadVirtualReticleOffset;
            }
            
            public Vector2 GetGamepadVirtualReticleWorldPosition()
            {
                return GamepadVirtualReticleWorldPosition;
            }

            public FixedPointy.FixVec2 GetRelativeTargetPos()
            {
                return RelativeTargetPos;
            }

            public TargetInfo.IReadonly GetTargetInfo()
            {
                return TargetInfo;
            }

            public bool CurrentTargetInfoIsMutated => IsCurrentTargetInfoMutated;

            public IReadOnlyCollection<EntityHandle> GetTargetUnitHandles()
            {
                return TargetUnitHandles;
            }

            public IReadOnlyCollection<EntityHandle> GetTargetUnitsAffectedByAurasHandles()
            {
                return TargetUnitsAffectedByAuraHandles;
            }

            public IReadOnlyCollection<EntityHandle> GetUnitHandlesTargetingPlayer()
            {
                return UnitHandlesTargetingPlayer;
            }

            public EntityHandle GetPingedEntityHandle()
            {
                return PingedEntityHandle;
            }

            public FixedPointy.FixVec2 GetPingedEntityPosition()
            {
                return PingedEntityPosition;
            }

            public FixedPointy.Fix GetPingedEntityTargetingRadius()
            {
                return PingedEntityTargetingRadius;
            }

            public Team GetPingedEntityTeam()
            {
                return PingedEntityTeam;
            }
            public EntityType GetPingedEntityType()
            {
                return PingedEntityType;
            }
        }

        /// <summary>
        /// Registers this system's id for the event types it listens to, so UpdateHandleEvents can
        /// collect the unhandled ones each update.
        /// </summary>
        public override void Initialize(Components comps)
        {
            //This is the sole gatekeeper for grabbing targeting input.  UI buttons, skill icons, whatever kinds of user input besides dragging on the mat, this system consumes those events and keeps local targeting in sync.
            
            comps.events.Subscribe<EventAbilityActivate>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventAbilityDeactivate>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventOnAbilityBeginTargetingLocked>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventOnAbilityBeginTargetingUnlocked>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventOnActionFinalizeLocked>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventOnActionFinalizeUnlocked>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventEndCombatTurn>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventOnRunEnd>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventOnCombatEndSequenceStarted>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventCinematicPlaying>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventOnInputSchemaChanged>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventGamepadRequestTargetingCleared>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventStartGamepadWorldPing>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventStopGamepadWorldPing>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventStartGamepadPingOverheadSelection>(SystemId.TargetingSystem);
            comps.events.Subscribe<EventStopGamepadPingOverheadSelection>(SystemId.TargetingSystem);
        }

        /// <summary>
        /// Removes every subscription made under this system's id in one call, so the list in
        /// Initialize need not be repeated here.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
            comps.events.UnsubscribeAll(SystemId.TargetingSystem);
        }

        /// <summary>
        /// Leaving the world drops all targeting, including both locks, so the next world starts
        /// unlocked whatever lock events came before.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            comps.targeting.Clear(comps, true);
        }

        /// <summary>
        /// In World the steps run in a fixed order: ping data first so the reticle is current, then
        /// queued input before new events, so an entry queued during the lock is replayed before
        /// newer activations. Events, threatening enemies, combat exit, click evaluation and viewer
        /// refresh follow. Outside World only events run, so the lock and cinematic flags stay
        /// current.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            if (gameState == GameState.World)
            {
                // A missing local entity in the world is treated as an error: the assert fires and
                // the frame is skipped.
                if (comps.networkRo.LocalEntityHandleInWorld.IsInvalid)
                {
                    Log.Assert(LogGroups.Engine, false);
                    return;
                }
                // Refreshed every frame so the later steps and every State reader see the current
                // local entity.
                comps.targeting.EntityHandle = comps.networkRo.LocalEntityHandleInWorld;
                
                // Until the combat database knows the local entity, no targeting step runs.
                if (comps.unitCombatDbRo.GetHasEntity(comps.networkRo.LocalEntityHandleInWorld) == false)
                {
                    return;
                }
                
                // Computed once here so every step in this frame uses the same blocking decision.
                comps.targeting.GamepadContextModeBlocksWorldInputs = GamepadUIContextSystemModeHelper.BlocksWorldInputs(comps.gamepadUIContextSystem.Mode);
                
                UpdateGamepadPing(comps);
                UpdateQueuedTargetEvents(comps);
                UpdateHandleEvents(comps);
                FindAndAddUnitsTargetingPlayer(comps);
                UpdateExitCombat(comps);
                UpdateClickToPlayAbility(comps);                
                UpdateTargetingUI(comps);
            }
            else
            {
                UpdateHandleEvents(comps);
            }
            
        }

        /// <summary>
        /// Replays input that arrived while the finalize lock held. Nothing happens, and the queue
        /// is kept, while the lock, a blocking gamepad UI mode or a cinematic persists, or while
        /// nothing is queued. After that the entry is dropped if the ability can no longer be
        /// played; otherwise, within the timeout, a queued click is validated and played and a
        /// queued activation restarts targeting. The queue is emptied afterward in every case, so
        /// each entry gets one attempt.
        /// </summary>
        private static void UpdateQueuedTargetEvents(Components comps)
        {
            // The timeout comes from the client-only global game data.
            ClientOnlyPropertiesData clientOnlyData = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData();
            EntityHandle localCasterHandle = comps.networkRo.LocalEntityHandleInWorld;
            var worldBoardDbRo = comps.predictedWorldStateRo.GetWorldBoardDBRo();
            var totemDbRo = comps.predictedWorldStateRo.GetTotemDBRo();
        
            if (comps.targeting.IsTargetingFinalizeLocked
                || comps.targeting.GamepadContextModeBlocksWorldInputs
                || comps.targeting.QueuedAbilityHandle.IsInvalid
                || comps.targeting.CinematicIsPlaying)
            {
                return;
            }

            // The queue is emptied here with no notification, for example when the turn has ended
            // or the caster died while waiting.
            if (CanPlayAbility(comps) == false)
            {
                comps.targeting.ResetQueuedData();
                return;
            }

            // Past the timeout the entry falls through to the reset below and is discarded; with a
            // timeout of 2, an entry whose elapsed seconds reached 2 is dropped.
            if (comps.targeting.AbilityStopwatch.Elapsed.Seconds < clientOnlyData.AbilityInputQueueTimeout)
            {
                if (comps.targeting.IsClickQueued)
                {
                    // Validation uses the copies stored when the click was queued, so the replay
                    // aims where the player clicked, not at the live pointer.
                    if (TargetSelector.IsValid(comps.networkRo.LocalEntityHandleInWorld, comps.targeting.QueuedTargetInfo, comps.targeting.QueuedPointerPosition, comps.predictedWorldStateRo))
                    {
                        FixedPointy.FixVec2 targetPosition = FindTargetPosition(localCasterHandle, comps.targeting.QueuedTargetInfo, comps.targeting.QueuedPointerPosition, comps.predictedWorldStateRo, worldBoardDbRo, totemDbRo);
                        
                        // The stored rotation is used as it was computed at click time, not
                        // recalculated from the resolved target position.
                        WorldCommandPlayAbility worldCommand = new WorldCommandPlayAbility(localCasterHandle, comps.targeting.QueuedAbilityHandle, targetPosition, comps.targeting.QueuedTargetRotation);
                        
                        // A command that fails the play check is dropped silently, and the queue
                        // is still emptied below.
                        if (worldCommand.CheckPlayValidity(comps.navigationRo, comps.predictedWorldStateRo, comps.assetLibrary))
                        {
                            ResolveTargetFinalizeAction(comps, worldCommand);
                        }
                    }
                    else
                    {
                        // An invalid queued target raises the same invalid-target notification as
                        // a live invalid click, built from the queued target info.
                        comps.events.AddEvent(EventInvalidAbilityTargetNotification.Create(comps.networkRo.LocalEntityHandleInWorld, comps.targeting.QueuedTargetInfo.GetInvalidTargetNotif(comps.localizationRo)));
                    }
                }
                else
                {
                    // A queued activation without a click reopens targeting for that ability now
                    // that input is unlocked.
                    ResolveQueuedTargetBeginEvent(comps);
                }
            }


            comps.targeting.ResetQueuedData();
        }
        
        /// <summary>
        /// Decides whether the queued ability may still be played: its data and target info must
        /// resolve, the resource helper must allow it, and the caster must be in a combat zone,
        /// alive and not in the ended-turn state, with no cinematic playing. Any failure returns
        /// false.
        /// </summary>
        private static bool CanPlayAbility(Components comps)
        {
            UnitCombatDB.IReadonly unitCombatRo = comps.unitCombatDbRo;
            EntityHandle localCasterHandle = comps.networkRo.LocalEntityHandleInWorld;
            AbilityDB.IReadonly abilityDbRo = comps.predictedWorldStateRo.GetAbilityDBRo();
            UnitResourceDB.IReadonly unitResourceDbRo = comps.predictedWorldStateRo.GetUnitResourceDBRo();
            
            bool hasEndedTurnState = unitCombatRo.GetHasEndedTurnState(comps.networkRo.LocalEntityHandleInWorld);
            bool isCasterAlive = !unitCombatRo.GetIsDead(localCasterHandle);
            EntityHandle combatEntityHandle = unitCombatRo.GetCombatZoneEntityHandle(localCasterHandle);

            if (!TryGetAbilityDataAndTargetInfo(comps, comps.targeting.QueuedAbilityHandle, out AbilityData abilityData, out var casterTargetInfo, out var isMutated)
                || !UnitResourceDBHelper.CanPlayAbility(abilityData, comps.targeting.QueuedAbilityHandle, abilityDbRo, unitResourceDbRo, unitCombatRo, localCasterHandle,
                    out IEnumerable<AbilityAdjustedResourceCost> abilityCosts) || combatEntityHandle.IsInvalid //if the ability has no valid combat to play on, it can't be played
                || hasEndedTurnState
                || !isCasterAlive
                || comps.targeting.CinematicIsPlaying)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the queued ability's target info again, so the status effects at replay time
        /// decide whether a mutation applies, then starts targeting with it; an unresolvable handle
        /// does nothing.
        /// </summary>
        private static void ResolveQueuedTargetBeginEvent(Components comps)
        {
            WorldHandle.Handle<WorldHandle.AbilityInUse> abilityHandle = comps.targeting.QueuedAbilityHandle;
            
            if (!TryGetAbilityDataAndTargetInfo(comps, abilityHandle, out AbilityData abilityData, out TargetInfo.IReadonly casterTargetInfo, out var isMutated))
            {
                return;
            }

            HandleAbilityActivateEvent(comps, casterTargetInfo, isMutated, abilityHandle); 
        }

        /// <summary>
        /// Drains this system's unhandled events into a pooled list and dispatches each by type.
        /// Activation, deactivation and clear requests change targeting; lock and cinematic events
        /// only flip State flags; gamepad ping events start, stop or toggle the ping. It runs in
        /// every game state so those flags stay current outside World.
        /// </summary>
        static void UpdateHandleEvents(Components comps)
        {
            // The list is borrowed from a collection pool and returned when the method exits,
            // through the using declaration.
            using var _ = CollectionPool<List<EcsEventSystem.Event>, EcsEventSystem.Event>.Get(out var sharedEventList);

            var unhandledEvents = comps.events.GetEventDB().CollectUnhandledEventsForSystem(SystemId.TargetingSystem, comps.events, sharedEventList);

            foreach (var currentEvent in unhandledEvents)
            {
                Log.Info(LogGroups.Engine, "TargetingSystem handling event: " + currentEvent);
                // Marking before the switch means an event skipped by the lock check below is
                // consumed, not retried next frame.
                currentEvent.SetHandledBy(SystemId.TargetingSystem);

                switch (currentEvent)
                {
                    // Deactivation clears targeting without touching the locks, and turns every
                    // targeting viewer inactive and untargeted.
                    case EventAbilityDeactivate activateEvent:
                    {
                        comps.targeting.Clear(comps);
                        if (comps.viewers.TryGetViewers(out IList<IDataViewerTargeting> targetingViewers))
                        {
                            foreach (var aura in targetingViewers)
                            {
                                aura.SetTargetingInactive();
                                aura.SetIsTargeted(false);
                            }
                        }

                        break;
                    }
                    // Turn, run and combat end all discard queued input and cancel targeting;
                    // ClearAbilityTargeting also announces the clear and raises an
                    // EventAbilityDeactivate, a type this system subscribes to.
                    case EventEndCombatTurn _:
                    case EventOnRunEnd _:
                    case EventOnCombatEndSequenceStarted _:
                    {
                        comps.targeting.ResetQueuedData();
                        ClearAbilityTargeting(comps, comps.events.GetEventDB());
                        break;
                    }
                    case EventStartGamepadWorldPing _:
                    {
                        HandleStartGamepadWorldPing(comps);
                        break;
                    }
                    case EventStopGamepadWorldPing _:
                    {
                        HandleStopGamepadWorldPing(comps);
                        break;
                    }
                    case EventStartGamepadPingOverheadSelection _:
                    {
                        HandleGamepadPingSelectionChanged(comps, true);
                        break;
                    }
                    case EventStopGamepadPingOverheadSelection _:
                    {
                        HandleGamepadPingSelectionChanged(comps, false);
                        break;
                    }
                    case EventAbilityActivate abilityActivateEvent:
                    {
                        // Activations are dropped, not queued, while targeting begin is locked or
                        // a gamepad UI mode blocks world input.
                        if (comps.targeting.IsTargetingBeginLocked || comps.targeting.GamepadContextModeBlocksWorldInputs)
                        {
                            continue;
                        }

                        var abilityHandle = abilityActivateEvent.AbilityHandle;
                        var abilityHandleIsValid = abilityHandle.IsValid;
                        // An invalid handle only logs a warning; the validity check comes before
                        // the lookup, so the lookup never receives it.
                        Log.AssertWarning(LogGroups.Gameplay, abilityHandleIsValid, "[TargetingSystem] Ignoring EventAbilityActivate with invalid params");
                        if (!abilityHandleIsValid || !TryGetAbilityDataAndTargetInfo(comps, abilityHandle, out AbilityData abilityData, out TargetInfo.IReadonly casterTargetInfo, out var isMutated))
                        {
                            return;
                        }

                        // While an action awaits the server, the activation is parked in the queue
                        // instead of starting targeting.
                        if (comps.targeting.IsTargetingFinalizeLocked || comps.targeting.GamepadContextModeBlocksWorldInputs)
                        {
                            //note:  in order to handle the replay use case where the user could "press the ability twice" in one frame, this block needs to preserve that data
                            bool queueIsActive = comps.targeting.QueuedAbilityHandle.IsValid || comps.targeting.IsClickQueued;
                            // Only the first press is kept: if a handle or a click is already
                            // queued, the new activation is discarded. A fresh entry resets the
                            // queue and restarts the stopwatch that the timeout measures.
                            if (!queueIsActive)
                            {
                                comps.targeting.ResetQueuedData();
                                comps.targeting.QueuedAbilityHandle = abilityHandle;
                                comps.targeting.AbilityStopwatch.Restart();
                            }

                            return;
                        }

                        HandleAbilityActivateEvent(comps, casterTargetInfo, isMutated, abilityHandle);
                        break;
                    }
                    case EventCinematicPlaying cinematicPlaying:
                    {
                        // The queue, activation and click steps read this flag, and all of them
                        // stand down while it is true.
                        comps.targeting.CinematicIsPlaying = cinematicPlaying.IsPlaying;
                        break;
                    }
                    
                    case EventOnAbilityBeginTargetingLocked _:
                    {
                        // Only IsTargeting is lowered here, not a full Clear, so the ability
                        // handle and target info stay in State while the lock holds.
                        comps.targeting.IsTargetingBeginLocked = true;
                        //It's possible that the play command fails validation, we don't want to leave targeting UI in an active state
                        if (comps.targeting.IsTargeting)
                        {
                            comps.targeting.IsTargeting = false;
                        }
                        
                        break;
                    }
                    case EventOnAbilityBeginTargetingUnlocked:
                    {
                        comps.targeting.IsTargetingBeginLocked = false;
                        break;
                    }
                    
                    case EventOnActionFinalizeLocked:
                    {
                        // The finalize lock may already be set locally by
                        // ResolveTargetFinalizeAction, which raises this same event type.
                        comps.targeting.IsTargetingFinalizeLocked = true;
                        break;
                    }
                    case EventOnActionFinalizeUnlocked _:
                    {
                        comps.targeting.IsTargetingFinalizeLocked = false;
                        break;
                    }
                    // Gamepad clear requests cancel targeting but, unlike the turn-end case, leave
                    // queued input in place.
                    case EventGamepadRequestTargetingCleared:
                    {
                        ClearAbilityTargeting(comps, comps.events.GetEventDB());
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Ends the world ping only through the local player's targeting viewer; if no such viewer
        /// is registered, the ping flag and reticle stay as they are.
        /// </summary>
        static void HandleStopGamepadWorldPing(Components comps)
        {
            var localPlayerUnitHandle = comps.networkRo.LocalEntityHandleInWorld;

            if (comps.viewers.TryGetViewers(out IList<IDataViewerTargeting> targetingViewers))
            {
                foreach (var targetingViewer in targetingViewers)
                {
                    if (localPlayerUnitHandle == targetingViewer.EntityHandle)
                    {
                        comps.targeting.GamepadVirtualReticleOffset = Vector2.zero;
                        comps.targeting.GamepadVirtualReticleWorldPosition = Vector2.zero;

                        targetingViewer.SetGamepadPingInactive();
                        comps.targeting.IsGamepadWorldPinging = false;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the reticle speed and tells the local player's targeting viewer whether
        /// overhead selection is active; the ping and targeting flags are not changed.
        /// </summary>
        static void HandleGamepadPingSelectionChanged(Components comps, bool isSelecting)
        {
            var game = comps.assetLibrary.GetOrLoadGlobalGameData();
            var localPlayerUnitHandle = comps.networkRo.LocalEntityHandleInWorld;

            comps.targeting.GamepadVirtualReticleSpeed = game.GamepadVirtualReticleSpeed.ToFloat() * comps.preferencesSystem.GamepadReticleSpeedMultiplier;

            if (comps.viewers.TryGetViewers(out IList<IDataViewerTargeting> targetingViewers))
            {
                foreach (var targetingViewer in targetingViewers)
                {
                    if (localPlayerUnitHandle == targetingViewer.EntityHandle)
                    {
                        targetingViewer.SetPingSelectionIsActive(isSelecting);
                    }
                }
            }
        }
        
        /// <summary>
        /// Starts the world ping on the local player's targeting viewer. The offset is zeroed and
        /// the reticle world position is placed on the caster, so movement starts from the player.
        /// Without a unit controller the method returns after marking the ping active, leaving the
        /// world position at zero.
        /// </summary>
        static void HandleStartGamepadWorldPing(Components comps)
        {
            var game = comps.assetLibrary.GetOrLoadGlobalGameData();
            var localPlayerUnitHandle = comps.networkRo.LocalEntityHandleInWorld;

            comps.targeting.GamepadVirtualReticleSpeed = game.GamepadVirtualReticleSpeed.ToFloat() * comps.preferencesSystem.GamepadReticleSpeedMultiplier;

            if (comps.viewers.TryGetViewers(out IList<IDataViewerTargeting> targetingViewers))
            {
                foreach (var targetingViewer in targetingViewers)
                {
                    if (localPlayerUnitHandle == targetingViewer.EntityHandle)
                    {
                        comps.targeting.GamepadVirtualReticleOffset = Vector2.zero;
                        comps.targeting.GamepadVirtualReticleWorldPosition = Vector2.zero;
                        
                        targetingViewer.SetGamepadPingActive();
                        comps.targeting.IsGamepadWorldPinging = true;
                        
                        WorldUnitController casterController = comps.entitiesSystem.GetWorldUnitController(comps.networkRo.LocalEntityHandleInWorld);
                        if (casterController == null)
                        {
                            return;
                        }
                        comps.targeting.GamepadVirtualReticleWorldPosition = casterController.GetEntityWorldPosition().XZ.ToVector2();
                    }
                }
            }
        }

        /// <summary>
        /// Starts aiming an ability. It refuses after the turn has ended or during a cinematic;
        /// otherwise it stops any world ping, stores the ability and its target info, seeds the
        /// gamepad aim and reticle, and sets the targeting viewers so only the entity doing the
        /// targeting shows the active aim. EventTargetingUpdated is raised at the end, but only
        /// when a caster or totem handle was found.
        /// </summary>
        private static void HandleAbilityActivateEvent(Components comps, TargetInfo.IReadonly targetInfo, bool isMutated, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityHandle)
        {
            GlobalGameData game = comps.assetLibrary.GetOrLoadGlobalGameData();
            EntityHandle localPlayerUnitHandle = comps.networkRo.LocalEntityHandleInWorld;

            bool hasEndedTurnState = comps.unitCombatDbRo.GetHasEndedTurnState(comps.networkRo.LocalEntityHandleInWorld);
            if (hasEndedTurnState || comps.targeting.CinematicIsPlaying)
            {
                return;
            }
            
            if (comps.targeting.IsGamepadWorldPinging)
            {
                // The ping is stopped by raising an event rather than by calling
                // HandleStopGamepadWorldPing, so IsGamepadWorldPinging stays true until that event
                // is handled.
                comps.events.AddEvent(EventStopGamepadWorldPing.Create());
            }

            TotemDB.IReadonly totemDbRo = comps.predictedWorldStateRo.GetTotemDBRo();

            comps.targeting.IsTargeting = true;

            comps.targeting.GamepadVirtualReticleSpeed = game.GamepadVirtualReticleSpeed.ToFloat() * comps.preferencesSystem.GamepadReticleSpeedMultiplier;

            comps.targeting.AbilityHandle = abilityHandle;
            // AbilityId is looked up again from the ability database, since
            // TryGetAbilityDataAndTargetInfo resolves it but does not return it.
            comps.targeting.AbilityId = comps.abilityDbRo.GetAbilityInUseDataId(comps.networkRo.LocalEntityHandleInWorld, abilityHandle);
            
            comps.targeting.TargetInfo = targetInfo;
            comps.targeting.IsCurrentTargetInfoMutated = isMutated;

            WorldUnitController casterController = comps.entitiesSystem.GetWorldUnitController(comps.networkRo.LocalEntityHandleInWorld);
            if (casterController != null)
            {
                var casterForwardDir = casterController.GetEntityForwardDirection();
                var casterPosition = casterController.GetEntityWorldPosition().XZ;

                // With a gamepad the stick is read first; a resting stick leaves a zero aim, which
                // falls back to the caster's facing so the reticle starts in front of the caster.
                if (comps.input.IsUsingGamepad)
                {
                    // WorldController is fetched by name from the resource registry; if it is
                    // absent, the gamepad aim keeps its previous value.
                    var worldController = comps.resourcesStateRo.GetResource<WorldController>("WorldController");
                    if (worldController != null)
                    {
                        UpdateGamepadAim(comps, comps.networkRo.LocalEntityHandleInWorld, worldController, out _);
                        
                        if (comps.targeting.GamepadAimDir.magnitude == 0)
                        {
                            comps.targeting.GamepadAimDir = casterForwardDir.XZ.ToVector2().normalized;
                        }
                        else
                        {
                            comps.targeting.GamepadAimDir = comps.targeting.GamepadAimDir.normalized;
                        }
                    }
                }
                else
                {
                    comps.targeting.GamepadAimDir = casterForwardDir.XZ.ToVector2().normalized;
                }
                
                // Seeds the reticle by range mode: radial and select-unit start two units along
                // the aim, straight-line variable range starts just inside maximum range, and
                // other modes start one unit out because the aim is normalized. The range comes
                // from the base AbilityData, while the mode comes from the possibly mutated
                // targetInfo. With aim (0,1), caster at (4,4) and range 6, a straight-line ability
                // puts the reticle at (4,10) less float epsilon.
                if (comps.assetLibrary.TryGetData<AbilityData>(comps.targeting.AbilityId, out var abilityData))
                {
                    var abilityRange = abilityData.GetTargetInfo().GetRangeRo().GetMaxRange().ToFloat();
                    var targetMode = targetInfo.GetRangeMode();
                    
                    switch (targetMode)
                    {                        
                        case RangeMode.RadialDistance:
                        case RangeMode.SelectUnit:
                        {
                            comps.targeting.GamepadVirtualReticleOffset = comps.targeting.GamepadAimDir * 2;
                            comps.targeting.GamepadVirtualReticleWorldPosition = casterPosition.ToVector2() + comps.targeting.GamepadVirtualReticleOffset;
                            break;
                        }
                        case RangeMode.StraightLineVariableRange:
                        {
                            comps.targeting.GamepadVirtualReticleOffset = comps.targeting.GamepadAimDir * (abilityRange - float.Epsilon);
                            comps.targeting.GamepadVirtualReticleWorldPosition = casterPosition.ToVector2() + comps.targeting.GamepadVirtualReticleOffset;
                            break;
                        }
                        default:
                        {
                            comps.targeting.GamepadVirtualReticleOffset = comps.targeting.GamepadAimDir;
                            comps.targeting.GamepadVirtualReticleWorldPosition = casterPosition.ToVector2() + comps.targeting.GamepadVirtualReticleOffset;
                            break;
                        }
                    }
                }
                
            }
            else
            {
                // Without a unit controller there is no position or facing to seed from, so all
                // gamepad aim values are zeroed.
                comps.targeting.GamepadAimDir = Vector2.zero;
                comps.targeting.GamepadVirtualReticleOffset = Vector2.zero;
                comps.targeting.GamepadVirtualReticleWorldPosition = Vector2.zero;
            }
            
            // With no caster or totem handle the viewers are not updated and EventTargetingUpdated
            // is not raised, though IsTargeting is already true.
            if (!TotemHelper.TryGetCasterOrTotemEntityHandle(comps.targeting.TargetInfo, comps.targeting.EntityHandle, totemDbRo, out var targetingEntityHandle))
            {
                return;
            }

            // For each viewer, the targeting entity is made active with the current lock,
            // validity, target info and relative position. The player's own viewer is made
            // inactive when a totem does the targeting, and the player's other totems are made
            // inactive. Every viewer then gets its targeted flag from the two unit sets.
            if (comps.viewers.TryGetViewers(out IList<IDataViewerTargeting> targetingViewers))
            {
                foreach (var aura in targetingViewers)
                {
                    EntityHandle entityHandle = aura.EntityHandle;
                    
                    if (targetingEntityHandle == entityHandle)
                    {
                        aura.SetTargetingActive(comps.targeting.IsTargetingFinalizeLocked, comps.targeting.TargetIsValid, comps.targeting.TargetInfo, comps.targeting.RelativeTargetPos);
                    }
                    else if (comps.targeting.EntityHandle == entityHandle)
                    {
                        //Totem caster is the same as the player, this is a player
                        aura.SetTargetingInactive();
                    }
                    else if (totemDbRo.GetHasEntity(entityHandle) && totemDbRo.TryGetCreatorUnitHandle(entityHandle, out var creatorHandle) && comps.targeting.EntityHandle == creatorHandle)
                    {
                        //This targeting param interacts with totem and the totem belongs to player
                        //deactivate because the totem targeting ui takes over
                        aura.SetTargetingInactive();
                    }

                    bool isTargeted = comps.targeting.TargetUnitHandles.Contains(entityHandle) || comps.targeting.TargetUnitsAffectedByAuraHandles.Contains(entityHandle);
                    aura.SetIsTargeted(isTargeted);
                }
            }
            
            comps.events.AddEvent(EventTargetingUpdated.Create());
        }

        /// <summary>
        /// Leaving the combat zone while aiming fully clears targeting, including locks, and
        /// announces the clear; unlike ClearAbilityTargeting, it raises no EventAbilityDeactivate.
        /// </summary>
        private static void UpdateExitCombat(Components comps)
        {
            if (comps.unitCombatDbRo.GetCombatZoneEntityHandle(comps.networkRo.LocalEntityHandleInWorld).IsInvalid && comps.targeting.IsTargeting)
            {
                comps.targeting.Clear(comps, true);
                comps.events.GetEventDB().AddEvent(EventTargetingCleared.Create());
            }
        }
        
        /// <summary>
        /// Moves the ping reticle only while pinging with a gamepad and not navigating overheads,
        /// but always rebuilds the ping data, which leaves it empty when no ping runs.
        /// </summary>
        private static void UpdateGamepadPing(Components comps)
        {
            if (comps.targeting.IsGamepadWorldPinging && !comps.gamepadUIContextSystem.IsNavigatingOverheads && comps.input.IsUsingGamepad)
            {
                var worldController = comps.resourcesStateRo.GetResource<WorldController>("WorldController");
                if (worldController != null)
                {
                    UpdateGamepadAim(comps, comps.networkRo.LocalEntityHandleInWorld, worldController, out _);
                }
            }

            UpdatePingData(comps);
        }

        /// <summary>
        /// Per-frame aim and confirm step. It gets a pointer from the stick or the mouse, resolves
        /// the ability's target position, fills the target sets, and builds a play command whose
        /// play check sets TargetIsValid. A confirm press on a valid target plays the command, or
        /// queues it while the finalize lock holds; on an invalid target it sends a notification.
        /// Targeting is cleared on cancel or B, or after a use or queued click once the click
        /// button is no longer held.
        /// </summary>
        private static void UpdateClickToPlayAbility(Components comps)
        {
            bool forceClick = comps.targeting.ForceClickNextUpdate;
            comps.targeting.ForceClickNextUpdate = false;

            EntityHandle localPlayerUnitHandle = comps.networkRo.LocalEntityHandleInWorld;
            EntityHandle casterCombatEntityHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(localPlayerUnitHandle);

            if (!comps.targeting.IsTargeting || casterCombatEntityHandle.IsInvalid || comps.targeting.CinematicIsPlaying)
            {
                return;
            }

            EventDB eventDb = comps.events.GetEventDB();
            bool isUsingGamepad = comps.input.IsUsingGamepad;
            // Reset before any check, so a frame that cannot evaluate, such as one with the
            // pointer over UI, leaves the target invalid.
            comps.targeting.TargetIsValid = false;

            bool shouldClearTargetingAfterFrame = false;

            // Without the WorldController resource the whole step, including cancel handling, is
            // skipped for this frame.
            var worldController = comps.resourcesStateRo.GetResource<WorldController>("WorldController");
            if (worldController != null)
            {
                // Mouse input over UI is not aimed at the world; gamepad aim always is.
                if (isUsingGamepad || !comps.physicsRo.IsPointerOverUI(comps.input, worldController.GetEventSystem(), IgnorePointerOverUI.None))
                {
                    bool hadPointerPosition = false;
                    FixedPointy.FixVec2 pointerPosition = FixedPointy.FixVec2.Zero;
                    if (isUsingGamepad)
                    {
                        hadPointerPosition = true;
                        UpdateGamepadAim(comps, localPlayerUnitHandle, worldController, out pointerPosition);
                    }
                    else
                    {
                        if (comps.physicsRo.GetPointerPositionInWorld(comps.input, worldController.GetCamera(), out pointerPosition))
                        {
                            hadPointerPosition = true;
                        }
                    }

                    if (hadPointerPosition)
                    {
                        WorldState.IReadonly worldStateRo = comps.predictedWorldStateRo;
                        WorldBoardDB.IReadonly worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();
                        TotemDB.IReadonly totemDbRo = worldStateRo.GetTotemDBRo();

                        comps.targeting.PointerPos = pointerPosition;
                        // Also yields the caster or totem handle whose board position the rotation
                        // below is measured from.
                        comps.targeting.RelativeTargetPos = GetRelativeTargetingPos(comps.targeting.TargetInfo, pointerPosition, localPlayerUnitHandle, out var targetingEntityHandle, worldBoardDbRo, totemDbRo);

                        // Both sets are emptied before selection, so a frame whose target is
                        // invalid shows no targeted units.
                        comps.targeting.TargetUnitHandles.Clear();
                        comps.targeting.TargetUnitsAffectedByAuraHandles.Clear();

                        using (InputSignal.GetFromPool(out var inputSignal))
                        {
                            // A confirm is a world click or a right-trigger press this frame;
                            // forceClick from State counts too.
                            bool wasConfirmPressedThisFrame = comps.input.HasInput(GameInputName.WorldClickDown) || comps.input.TryGetWasInputPressedThisFrame(GameInputName.RTGeneric, inputSignal);

                            bool shouldResolveAction = wasConfirmPressedThisFrame || forceClick;

                            // The target selector resolves the position from the pointer, and both
                            // the raw pointer and the resolved position must pass validation.
                            FixedPointy.FixVec2 targetPosition = FindTargetPosition(comps.targeting.EntityHandle, comps.targeting.TargetInfo, pointerPosition, worldStateRo, worldBoardDbRo, totemDbRo);

                            if (IsTargetPosValid(comps.targeting, pointerPosition, worldStateRo) &&
                                IsTargetPosValid(comps.targeting, targetPosition, worldStateRo))
                            {
                                FindAndAddTargets(comps.targeting, targetPosition, worldStateRo, worldBoardDbRo);

                                // The rotation faces from the targeting entity's board position
                                // toward the target; see FindTargetRotation.
                                FixedPointy.Fix targetRot = FindTargetRotation(worldBoardDbRo.GetEntityPosition(targetingEntityHandle), targetPosition);

                                WorldCommandPlayAbility worldCommand = new WorldCommandPlayAbility(localPlayerUnitHandle, comps.targeting.AbilityHandle, targetPosition, targetRot);
                                comps.targeting.TargetIsValid = worldCommand.CheckPlayValidity(comps.navigationRo, worldStateRo, comps.assetLibrary);

                                // WasUsed blocks a second confirm in the same session.
                                if (comps.targeting.TargetIsValid && shouldResolveAction && comps.targeting.WasUsed == false)
                                {
                                    // Both confirm inputs are consumed so the same press is not
                                    // also read as input elsewhere this frame.
                                    comps.input.ConsumeInput(GameInputName.WorldClickDown);
                                    comps.input.ConsumeInput(GameInputName.RTGeneric);

                                    // During the finalize lock the click is stored with its
                                    // pointer and rotation, and UpdateQueuedTargetEvents replays
                                    // it after unlock.
                                    if (comps.targeting.IsTargetingFinalizeLocked)
                                    {
                                        SetQueuedTargetFinalizeAbility(comps, pointerPosition, targetRot);
                                        shouldClearTargetingAfterFrame = true; // clear the targeting when the target is queued.
                                    }
                                    else
                                    {
                                        ResolveTargetFinalizeAction(comps, worldCommand);
                                    }
                                }
                            }
                            else if (shouldResolveAction && comps.targeting.WasUsed == false)
                            {
                                comps.events.AddEvent(EventInvalidAbilityTargetNotification.Create(comps.networkRo.LocalEntityHandleInWorld, comps.targeting.TargetInfo.GetInvalidTargetNotif(comps.localizationRo)));
                            }
                        }
                    }
                }

                // After a use or a queued click, clearing waits until WorldClickHeld ends, so
                // releasing the held click closes the targeting view; cancel and B clear at once.
                if (comps.input.HasInput(GameInputName.CancelTargetingHeld) ||
                    comps.input.HasInput(GameInputName.BGeneric) ||
                    ((shouldClearTargetingAfterFrame || comps.targeting.WasUsed) && comps.input.HasInput(GameInputName.WorldClickHeld) == false))
                {
                    ClearAbilityTargeting(comps, eventDb);
                }
            }
        }
        
        /// <summary>
        /// Cancels targeting without touching the locks, then raises EventTargetingCleared and an
        /// EventAbilityDeactivate built with (true, false), compared with the (true, true) raised
        /// after an ability is played.
        /// </summary>
        private static void ClearAbilityTargeting(Components comps, EventDB eventDb)
        {
            comps.targeting.Clear(comps);
            eventDb.AddEvent(EventTargetingCleared.Create());
            eventDb.AddEvent(EventAbilityDeactivate.Create(true, false));
        }

        /// <summary>
        /// Reads the gamepad stick and returns the world point being aimed at. The aim origin is
        /// the totem or unit doing the targeting while aiming, otherwise the local player, and
        /// stays at zero if no controller is found. Stick input is read only when the UI mode
        /// matches the activity: Gameplay for targeting, WorldPing for pinging. Reticle modes and
        /// totem casts aim at the virtual reticle; other modes aim along GamepadAimDir at maximum
        /// range.
        /// </summary>
        private static void UpdateGamepadAim(Components comps, EntityHandle localPlayerUnitHandle, WorldController worldControllerResource, out FixedPointy.FixVec2 pointerPosition)
        {
            TotemDB.IReadonly totemDbRo = comps.predictedWorldStateRo.GetTotemDBRo();
            EntityDB.IReadonly entityDbRo = comps.predictedWorldStateRo.GetEntityDBRo();
            WorldBoardDB.IReadonly worldBoardDbRo = comps.predictedWorldStateRo.GetWorldBoardDBRo();
            CombatZoneDB.IReadonly combatZoneDbRo = comps.predictedWorldStateRo.GetCombatZoneDBRo();

            bool targetingGamepadReticle = (comps.targeting.IsTargeting && comps.gamepadUIContextSystem.Mode == GamepadUIContextSystem.Mode.Gameplay)
                                           || (comps.targeting.IsGamepadWorldPinging && comps.gamepadUIContextSystem.Mode == GamepadUIContextSystem.Mode.WorldPing);
            
            // Default the gamepad aim position to the casters position
            var clientOnlyData = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData();

            pointerPosition = FixedPointy.FixVec2.Zero;
            FixedPointy.FixVec2 casterPosition = FixedPointy.FixVec2.Zero;

            if (comps.targeting.IsTargeting)
            {
                if (TotemHelper.TryGetCasterOrTotemEntityHandle(comps.targeting.TargetInfo,
                        localPlayerUnitHandle, totemDbRo, out var totemCasterHandle))
                {
                    // Totems and units are placed by different controller kinds, so the entity
                    // type decides which lookup gives the origin.
                    if (entityDbRo.GetEntityType(totemCasterHandle) == EntityType.Totem)
                    {
                        WorldTotemController totemCasterController =
                            comps.entitiesSystem.GetWorldTotemController(totemCasterHandle);

                        if (totemCasterController != null)
                        {
                            casterPosition = totemCasterController.GetEntityWorldPosition().XZ;
                        }
                    }
                    else
                    {
                        WorldUnitController casterController = comps.entitiesSystem.GetWorldUnitController(totemCasterHandle);
                     
                        if (casterController != null)
                        {
                            casterPosition = casterController.GetEntityWorldPosition().XZ;
                        }
                    }
                }
                else
                {
                    WorldUnitController casterController = comps.entitiesSystem.GetWorldUnitController(totemCasterHandle);

                    if (casterController != null)
                    {
                        casterPosition = casterController.GetEntityWorldPosition().XZ;
                    }
                }
            }
            else
            {
                WorldUnitController casterController =
                    comps.entitiesSystem.GetWorldUnitController(localPlayerUnitHandle);
                if (casterController != null)
                {
                    casterPosition = casterController.GetEntityWorldPosition().XZ;
                }
            }

            float maxReticleDistance = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData()
                .MaxVirtualReticleDistance.ToFloat();

            using (InputSignal.GetFromPool(out var inputSignal))
            {
                if (targetingGamepadReticle)
                {
                    comps.input.TryGetConsumeInput(GameInputName.RightStickGeneric, inputSignal);

                    // While pinging, a right stick inside the deadzone lets the left stick steer
                    // the reticle; the left stick is only read, not consumed.
                    if (comps.targeting.IsGamepadWorldPinging)
                    {
                        //note: While ping is active, let the left stick also be used for camera panning simultaneously
                        if (inputSignal.ValueVector2.magnitude <
                            clientOnlyData.GamepadAimDeadzone.ToFloat())
                        {
                            comps.input.TryGetHasInput(GameInputName.LeftStickGeneric, inputSignal);
                        }
                    }

                    var targetMode = comps.targeting.TargetInfo.GetRangeMode();

                    // In ping mode the stick direction is turned into a world direction through
                    // the camera, scaled by stick magnitude, and added to the offset at speed
                    // times frame time, then clamped to the maximum reticle distance. At speed
                    // 10.5, full stick and 0.02 seconds per frame, the offset grows 0.21 per
                    // frame.
                    if (comps.targeting.IsGamepadWorldPinging)
                    {
                        comps.targeting.GamepadAimDir = (InputSystem.ScreenDirToWorldDir(inputSignal.ValueVector2, worldControllerResource.GetCameraTransform())).ToVector2().normalized;
                        comps.targeting.GamepadAimDir *= inputSignal.ValueVector2.magnitude;
                        
                        comps.targeting.GamepadVirtualReticleOffset += comps.targeting.GamepadAimDir * (comps.targeting.GamepadVirtualReticleSpeed * Time.deltaTime);
                        comps.targeting.GamepadVirtualReticleOffset = Vector2.ClampMagnitude(comps.targeting.GamepadVirtualReticleOffset, maxReticleDistance);

                        comps.targeting.GamepadVirtualReticleWorldPosition = casterPosition.ToVector2() + comps.targeting.GamepadVirtualReticleOffset;
                    }
                    else
                    {
                        // These direction-only modes keep their last aim while the stick is inside
                        // the deadzone, so releasing the stick does not snap the aim; other modes
                        // follow the stick every frame, down to zero.
                        if (targetMode == RangeMode.SelectUnit || 
                            targetMode == RangeMode.SkillShot || 
                            targetMode == RangeMode.Cone ||
                            targetMode == RangeMode.ConeVariableRange)
                        {
                            if (inputSignal.ValueVector2.magnitude > clientOnlyData.GamepadAimDeadzone.ToFloat())
                            {
                                comps.targeting.GamepadAimDir = (InputSystem.ScreenDirToWorldDir(inputSignal.ValueVector2, worldControllerResource.GetCameraTransform())).ToVector2().normalized;
                                comps.targeting.GamepadAimDir *= inputSignal.ValueVector2.magnitude;
                            }
                        }
                        else
                        {
                            comps.targeting.GamepadAimDir = (InputSystem.ScreenDirToWorldDir(inputSignal.ValueVector2, worldControllerResource.GetCameraTransform())).ToVector2().normalized;
                            comps.targeting.GamepadAimDir *= inputSignal.ValueVector2.magnitude;
                        }

                        // Reticle modes and totem casts move the reticle through
                        // UpdateVirtualReticle, which also keeps it inside range and inside the
                        // combat fence.
                        if (targetMode == RangeMode.RadialDistance || targetMode == RangeMode.DenseArea ||
                            targetMode == RangeMode.StraightLineVariableRange)
                        {
                            UpdateVirtualReticle(comps, localPlayerUnitHandle, worldBoardDbRo, combatZoneDbRo, maxReticleDistance, casterPosition);
                        }
                        else if (comps.targeting.TargetInfo.TryGetCastFromTotemType(out _))
                        {
                            UpdateVirtualReticle(comps, localPlayerUnitHandle, worldBoardDbRo, combatZoneDbRo, maxReticleDistance, casterPosition);
                        }
                    }
                }
            }
            
            var rangeMode = comps.targeting.TargetInfo.GetRangeMode();
            // Radial, dense-area and straight-line variable-range modes, and abilities cast from
            // a totem, aim at the free-moving reticle. All other modes aim at a point along the
            // aim direction at the ability's max range.
            if (rangeMode == RangeMode.RadialDistance ||
                rangeMode == RangeMode.DenseArea ||
                rangeMode == RangeMode.StraightLineVariableRange)
            {
                pointerPosition = casterPosition + comps.targeting.GamepadVirtualReticleOffset.ToFixVec2();
            }
            else if (comps.targeting.TargetInfo.TryGetCastFromTotemType(out _))
            {
                pointerPosition = casterPosition + comps.targeting.GamepadVirtualReticleOffset.ToFixVec2();
            }
            else
            {
                // The aim is not renormalized here, so a half-tilted stick aims at half range:
                // caster at (2,3), aim (0.5,0) and maximum range 4 give (4,3).
                pointerPosition = casterPosition + comps.targeting.GamepadAimDir.ToFixVec2() * comps.targeting.TargetInfo.GetRangeRo().GetMaxRange();
            }
        }

        /// <summary>
        /// Advances the reticle by GamepadAimDir times speed times frame time, and clamps the
        /// offset to the ability range less 0.1, or to the maximum reticle distance when range is
        /// ignored. A result outside the combat zone's fence is pulled back onto the fence edge.
        /// Nothing moves when the player has no combat zone.
        /// </summary>
        private static void UpdateVirtualReticle(Components comps, EntityHandle localPlayerUnitHandle,
            WorldBoardDB.IReadonly worldBoardDbRo, CombatZoneDB.IReadonly combatZoneDbRo, float maxReticleDistance,
            FixedPointy.FixVec2 casterPos)
        {
            // The fence is the combat zone entity the local player belongs to.
            EntityHandle fenceHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(localPlayerUnitHandle);

            if (fenceHandle.IsInvalid)
            {
                return;
            }

            Vector2 fencePosition = worldBoardDbRo.GetEntityPosition(fenceHandle).ToVector2();
            Fix fenceRadius = combatZoneDbRo.GetFenceRadius(fenceHandle);

            Vector2 desiredReticleOffset = comps.targeting.GamepadVirtualReticleOffset +
                                           comps.targeting.GamepadAimDir * (comps.targeting.GamepadVirtualReticleSpeed * Time.deltaTime);

            // The 0.1 margin keeps the reticle just inside range: a maximum range of 5 allows 4.9,
            // and any range under 0.1 gives 0, which pins the reticle to the caster.
            float rangeReductionAllowance = System.Math.Max(comps.targeting.TargetInfo.GetRangeRo().GetMaxRange().ToFloat() - 0.1f, 0);

            desiredReticleOffset = comps.targeting.TargetInfo.GetDoesIgnoreRange()
                ? Vector2.ClampMagnitude(desiredReticleOffset, maxReticleDistance)
                : Vector2.ClampMagnitude(desiredReticleOffset, rangeReductionAllowance);

            Vector2 desiredReticleWorldPosition = casterPos.ToVector2() + desiredReticleOffset;

            float distToFenceCenter = (fenceHandle.IsValid && worldBoardDbRo.GetHasEntity(fenceHandle))
                ? (desiredReticleWorldPosition - fencePosition).magnitude
                : 0f;
            Vector2 dirToFenceCenter = (desiredReticleWorldPosition - fencePosition).normalized;

            // Example: fence centered at (0,0) with radius 10, caster at (8,0), desired offset
            // (4,0). The desired point (12,0) lies 12 from the center, so the reticle lands at
            // (10,0) and the offset is recomputed as (2,0).
            bool desiredReticleIsWithinFence = distToFenceCenter.ToFix() <= fenceRadius;

            comps.targeting.GamepadVirtualReticleWorldPosition = desiredReticleIsWithinFence ? desiredReticleWorldPosition : fencePosition + dirToFenceCenter * fenceRadius.ToFloat();

            comps.targeting.GamepadVirtualReticleOffset =
                desiredReticleIsWithinFence ? desiredReticleOffset : (comps.targeting.GamepadVirtualReticleWorldPosition - casterPos.ToVector2());
        }

        /// <summary>
        /// Returns the pointer position relative to the entity doing the targeting: pointer (5,5)
        /// with a totem at (2,1) gives (3,4). The result is zero when no caster or totem handle is
        /// found, when the range mode targets the caster's own position, or when the board lacks
        /// that entity. The out handle is whatever the totem lookup produced.
        /// </summary>
        private static FixedPointy.FixVec2 GetRelativeTargetingPos(TargetInfo.IReadonly targetInfo, FixedPointy.FixVec2 pointerPosition, EntityHandle localPlayerUnitHandle, out EntityHandle targetingEntityHandle, WorldBoardDB.IReadonly worldBoardDbRo, TotemDB.IReadonly totemDbRo)
        {
            var relativeTargetPos = FixedPointy.FixVec2.Zero;

            //Make sure we target the correct totem if we have multiples of the same totem
            //default to the player, if the ability doesn't have casting from totem
            if (TotemHelper.TryGetCasterOrTotemEntityHandle(targetInfo, localPlayerUnitHandle, totemDbRo, out targetingEntityHandle) && targetInfo.GetRangeMode().TargetsCasterPosition() == false)
            {
                if (worldBoardDbRo.GetHasEntity(targetingEntityHandle))
                {
                    var targetingEntityHandlePosition = worldBoardDbRo.GetEntityPosition(targetingEntityHandle);
                    relativeTargetPos = (pointerPosition - targetingEntityHandlePosition);
                }
            }

            return relativeTargetPos;
        }

        /// <summary>
        /// Stores the current confirm for replay: empties the queue first, then copies the active
        /// handle, the mutation flag, the target info contents, the pointer position and the
        /// rotation, and marks the entry as a click.
        /// </summary>
        private static void SetQueuedTargetFinalizeAbility(Components comps, FixedPointy.FixVec2 pointerPosition, FixedPointy.Fix targetRotation)
        {
            comps.targeting.ResetQueuedData();
            comps.targeting.QueuedAbilityHandle = comps.targeting.AbilityHandle;
            comps.targeting.IsQueuedTargetInfoMutated = comps.targeting.IsCurrentTargetInfoMutated;
            comps.targeting.IsClickQueued = true;
            comps.targeting.TargetInfo.CopyTo(comps.targeting.QueuedTargetInfo);
            comps.targeting.QueuedPointerPosition = pointerPosition;
            comps.targeting.QueuedTargetRotation = targetRotation;
        }

        /// <summary>
        /// Plays a confirmed command: buffers it with the world client, clears all targeting
        /// including locks, then sets the finalize lock locally and raises the lock, movement-lock,
        /// awaiting-world-state and deactivate events. The lock is set after Clear because Clear
        /// with true would wipe it, and the lock is what queues the next click until the unlock
        /// event.
        /// </summary>
        private static void ResolveTargetFinalizeAction(Components comps, WorldCommandPlayAbility worldCommand)
        {
            EventDB eventDb = comps.events.GetEventDB();

            comps.worldClient.BufferWorldCommand(worldCommand);
            comps.targeting.WasUsed = true; //confirming an action should cancel the targeting UI
            comps.targeting.Clear(comps, true);
            
            string abilityId = comps.abilityDbRo.GetAbilityInUseDataId(comps.networkRo.LocalEntityHandleInWorld, worldCommand.AbilityInUseHandle);
            Log.Info(LogGroups.Gameplay, "AbilityID " + abilityId + " played by this player. Locking local player input and awaiting a server response to the action");

            eventDb.AddEvent(EventOnActionFinalizeLocked.Create());
            comps.targeting.IsTargetingFinalizeLocked = true;

            eventDb.AddEvent(EventOnMovementLocked.Create());

            //Force an update to buttons to hide them prior to the optimistic update & play animation.  This will also trigger error handling EventAbilityActivate events
            eventDb.AddEvent(EventOnClientAwaitingActionWorldStateChange.Create());

            eventDb.AddEvent(EventAbilityDeactivate.Create(true, true));
        }

        /// <summary>
        /// Instance method run last each frame. It refreshes every viewer's targeted flag from the
        /// two unit sets and, while aiming with no finalize lock, turns the caster or totem to face
        /// the pointer. A missing caster or totem handle skips both.
        /// </summary>
        private void UpdateTargetingUI(Components comps)
        {
            TotemDB.IReadonly totemDbRo = comps.predictedWorldStateRo.GetTotemDBRo();
            
            if (!TotemHelper.TryGetCasterOrTotemEntityHandle(comps.targeting.TargetInfo, comps.targeting.EntityHandle, totemDbRo, out EntityHandle casterEntityHandle))
            {
                return;
            }

            if (comps.viewers.TryGetViewers(out IList<IDataViewerTargeting> targets))
            {
                foreach (var targetingViewer in targets)
                {
                    targetingViewer.SetIsTargeted(
                        comps.targeting.TargetUnitHandles.Contains(targetingViewer.EntityHandle) ||
                        comps.targeting.TargetUnitsAffectedByAuraHandles.Contains(targetingViewer.EntityHandle)
                        );
                }
            }
            
            if (comps.targeting.IsTargetingFinalizeLocked is false
                && comps.targeting.GetIsTargeting()
                && comps.viewers.TryGetViewer(casterEntityHandle, out IDataViewerEntityTransform transformViewer))
            {
                transformViewer.SetEntityRotationToFace(comps.targeting.PointerPos);
            }
        }

        #region Target Helper & Queries

        /// <summary>
        /// Resolves an ability handle of the local player to its AbilityData and target info. It
        /// fails when the handle is invalid, when the ability database has no data id for it, or
        /// when the asset library has no data under that id; then the outs keep null, null and
        /// false. Target info comes from AbilityDBHelper using the player's status effects, which
        /// also sets isMutated.
        /// </summary>
        private static bool TryGetAbilityDataAndTargetInfo(Components comps, WorldHandle.Handle<WorldHandle.AbilityInUse> abilityHandle, out AbilityData abilityData, out TargetInfo.IReadonly targetInfo, out bool isMutated)
        {
            abilityData = null;
            targetInfo = null;
            isMutated = false;
            
            EntityHandle localEntityHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (abilityHandle.IsValid && comps.abilityDbRo.TryGetAbilityInUseDataId(localEntityHandle, abilityHandle, out var abilityDataId, expectToFind: false) && comps.assetLibrary.TryGetData(abilityDataId, out AbilityData currentAbilityData))
            {
                abilityData = currentAbilityData;
                targetInfo = AbilityDBHelper.GetTargetInfoDefaultOrMutation(abilityData, localEntityHandle, comps.statusEffectDbRo, out isMutated);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Validates a point against the active target info for the local entity through
        /// TargetSelector.
        /// </summary>
        private static bool IsTargetPosValid(TargetingSystem.State state, FixedPointy.FixVec2 pointerPosition, WorldState.IReadonly worldState)
        {
            return TargetSelector.IsValid(state.EntityHandle, state.TargetInfo, pointerPosition, worldState);
        }

        /// <summary>
        /// Fills the target sets for a point: primary targets go into TargetUnitHandles, and, when
        /// the ability has a secondary ability and the point is valid, that ability's targets are
        /// added from a secondary position. The caller empties TargetUnitHandles beforehand; this
        /// method empties only the aura set.
        /// </summary>
        private static void FindAndAddTargets(TargetingSystem.State state, FixedPointy.FixVec2 pointerPosition, WorldState.IReadonly worldState, WorldBoardDB.IReadonly worldBoardDbRo)
        {
            TargetSelector.Select(state.EntityHandle, Team.Friendly, state.TargetInfo, false, pointerPosition, worldState, state.TargetUnitHandles);
            state.TargetUnitsAffectedByAuraHandles.Clear();

            //Calculate Secondary Targets
            if (state.TargetInfo.SecondaryTargetAbility != null && TargetSelector.IsValid(state.EntityHandle, state.TargetInfo, pointerPosition, worldState))
            {
                FixedPointy.FixVec2 secondaryTargetPosition = FixedPointy.FixVec2.Zero;
                var mode = state.TargetInfo.GetRangeMode();

                //Calculate for unit targeted paramters
                if (state.TargetUnitHandles.Count > 0 && (mode == RangeMode.SkillShot || mode == RangeMode.SelectUnit))
                {
                    foreach (var unit in state.TargetUnitHandles)
                    {
                        secondaryTargetPosition = worldBoardDbRo.GetEntityPosition(unit);
                        break;
                    }
                }
                else
                {
                    secondaryTargetPosition = TargetSelector.FindTargetPosition(state.EntityHandle, state.TargetInfo, pointerPosition, worldState, worldBoardDbRo, worldState.GetTotemDBRo());
                }

                // Totem-aura secondary targets go into their own set; other secondary targets join
                // the primary set.
                if (state.TargetInfo.SecondaryTargetAbility.GetTargetInfo().IsTotemAura)
                {
                    TargetSelector.Select(state.EntityHandle, Team.Friendly, state.TargetInfo.SecondaryTargetAbility.GetTargetInfo(), false, secondaryTargetPosition, worldState, state.TargetUnitsAffectedByAuraHandles);
                }
                else
                {
                    TargetSelector.Select(state.EntityHandle, Team.Friendly, state.TargetInfo.SecondaryTargetAbility.GetTargetInfo(), false, secondaryTargetPosition, worldState, state.TargetUnitHandles);
                }
            }
        }

        /// <summary>
        /// Rebuilds the set of enemies in the player's combat zone whose AI intent reaches the
        /// player. Each enemy needs an intent state, a non-empty ability id and AbilityData, or it
        /// is skipped. Direct attack intents are checked against the intent's maximum distance;
        /// other intents, and direct attack intents whose state can't be read, are checked against
        /// the ability's target info at the intent's target position. The set is frozen while the
        /// finalize lock holds and empty when the player has no combat zone.
        /// </summary>
        private static void FindAndAddUnitsTargetingPlayer(Components comps)
        {
            if (comps.targeting.IsTargetingFinalizeLocked)
            {
                return;
            }

            var localPlayerUnitHandle = comps.networkRo.LocalEntityHandleInWorld;
            WorldState.IReadonly worldStateRo = comps.predictedWorldStateRo;
            UnitCombatDB.IReadonly unitCombatDbRo = comps.predictedWorldStateRo.GetUnitCombatDBRo();
            AIActionIntentDB.IReadonly aiActionIntentDbRo = comps.predictedWorldStateRo.GetAIActionIntentDBRo();
            EntityHandle localPlayerCombatEntityHandle = unitCombatDbRo.GetCombatZoneEntityHandle(localPlayerUnitHandle);
            AssetLibrary assetLibrary = comps.assetLibrary;
            WorldBoardDB.IReadonly worldBoardDbRo = comps.predictedWorldStateRo.GetWorldBoardDBRo();

            comps.targeting.UnitHandlesTargetingPlayer.Clear();

            if (localPlayerCombatEntityHandle.IsInvalid)
            {
                return;
            }

            var unitsInCombat = unitCombatDbRo.GetUnitsInCombatZone(localPlayerCombatEntityHandle, Team.Enemy, false, false);
            foreach (var unit in unitsInCombat)
            {
                var abilityId = aiActionIntentDbRo.GetIntentAbilityId(unit);
                var aiActionIntentState = aiActionIntentDbRo.GetAIActionIntentState(unit);
                var intentIsDirectAttack = aiActionIntentDbRo.IntentIsDirectAttack(unit);

                if (aiActionIntentState == null || string.IsNullOrEmpty(abilityId) ||
                    !assetLibrary.TryGetData<AbilityData>(abilityId, out var abilityData))
                {
                    continue;
                }

                if (intentIsDirectAttack && aiActionIntentState.TryGetDirectAttackIntentState(
                        out AIActionDirectAttackIntentState directAttackIntentState, out string errorMessage))
                {
                    if (AIIntentUISystemHelper.HasPredictedDirectTargetInRange(worldBoardDbRo, unitCombatDbRo, unit, localPlayerUnitHandle, AIActionTimingType.OnNextTurnDirectAttack,
                            directAttackIntentState.MaxAbilityDistance.ToFloat()))
                    {
                        comps.targeting.UnitHandlesTargetingPlayer.Add(unit);
                    }   
                }
                else
                {
                    if (aiActionIntentState.TryGetRegularIntentState(
                            out AIActionRegularIntentState regularIntentState, out errorMessage) &&
                        AIIntentUISystemHelper.HasPredictedTargetInRange(worldStateRo, unit, localPlayerUnitHandle,
                            abilityData.GetTargetInfo(), regularIntentState.TargetPos))
                    {
                        comps.targeting.UnitHandlesTargetingPlayer.Add(unit);
                    }
                }
            }
        }
        
        private static FixedPointy.FixVec2 FindTargetPosition(EntityHandle entityHandle, TargetInfo.IReadonly targetInfo, FixedPointy.FixVec2 pointerPosition, WorldState.IReadonly worldStateRo, WorldBoardDB.IReadonly worldBoardDbRo, TotemDB.IReadonly totemDbRo)
        {
            return TargetSelector.FindTargetPosition(entityHandle, targetInfo, pointerPosition, worldStateRo, worldBoardDbRo, totemDbRo);
        }

        /// <summary>
        /// Returns the facing angle from currentPosition toward targetPosition as Atan2(-Y, X) of
        /// the normalized direction plus 90, in the unit FixMath.Atan2 returns; a direction of
        /// (1,0) gives Atan2(0,1) + 90 = 90 in that unit. When the normalized direction comes out
        /// as zero, the result is zero instead.
        /// </summary>
        public static FixedPointy.Fix FindTargetRotation(FixedPointy.FixVec2 currentPosition, FixedPointy.FixVec2 targetPosition)
        {
            FixedPointy.FixVec2 direction = (targetPosition - currentPosition).Normalize();
            
            if (direction.X == FixedPointy.Fix.Zero && direction.Y == FixedPointy.Fix.Zero)
            {
                return FixedPointy.Fix.Zero;
            }
            
            return FixedPointy.FixMath.Atan2(-direction.Y, direction.X) + 90;
        }        

        #endregion

        #region Entity Pinging

        /// <summary>
        /// Resets every pinged-entity field to its empty value; UpdatePingData calls it first so
        /// data from an earlier frame never survives into this one.
        /// </summary>
        private static void ClearPingData(Components comps)
        {
            comps.targeting.PingedEntityHandle = EntityHandle.InvalidEntity;
            comps.targeting.PingedEntityPosition = FixedPointy.FixVec2.Zero;
            comps.targeting.PingedEntityTargetingRadius = FixedPointy.Fix.Zero;
            comps.targeting.PingedEntityTeam = Team.None;
            comps.targeting.PingedEntityType = EntityType.None;
        }

        /// <summary>
        /// Finds the pingable entity nearest to the reticle, checking visible live units, then
        /// interactable loot, interactables, then pickups not yet picked up. An entity qualifies
        /// when it is strictly closer than the best so far and within its reach radius plus the
        /// tolerance, so a later kind wins only when strictly closer. Ping data stays empty when no
        /// ping runs or nothing qualifies.
        /// </summary>
        private static void UpdatePingData(Components comps)
        {
            ClearPingData(comps);

            if (!comps.targeting.IsGamepadWorldPinging)
            {
                return;
            }
            
            WorldState.IReadonly worldState = comps.predictedWorldStateRo;
            WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            
            
            // A tolerance of one unit is added to each entity's reach radius below.
            Fix tolerance = FixedPointy.Fix.One;

            // Find the closest Ping-able entity to the virtual reticle position for gamepad targeting adjacent to the virtual reticle
            Fix closestEntityDistance = FixedPointy.Fix.MaxValue;
            // The reticle point is rebuilt from the player's board position plus the stored
            // offset, not read from GamepadVirtualReticleWorldPosition.
            FixedPointy.FixVec2 casterPosition = worldBoardDbRo.GetEntityPosition(comps.targeting.EntityHandle);
            var gamepadVirtualReticleOffset = comps.targeting.GetGamepadVirtualReticleOffset();
            FixedPointy.FixVec2 virtualReticleWorldPosition = casterPosition + gamepadVirtualReticleOffset.ToFixVec2();

            foreach (var unitController in comps.entitiesSystem.GetWorldUnitControllersRo())
            {
                if (unitController == null || unitController.GetEntityVisible() == false)
                {
                    continue;
                }

                var unitPosition = unitController.GetEntityWorldPosition().XZ;
                var radiusOfTargetingPreview = unitCombatDbRo.GetTargetingRadius(unitController.EntityHandle);
                var distsanceFromVirtualReticle = (unitPosition - virtualReticleWorldPosition).GetMagnitude();

                bool isDead = unitCombatDbRo.GetHasEntity(unitController.EntityHandle) && unitCombatDbRo.GetIsDead(unitController.EntityHandle);
                
                // A unit with targeting radius 0.5 is pingable from under 1.5 away; units the
                // combat database marks dead are skipped, while units missing from it count as
                // alive.
                if (distsanceFromVirtualReticle < closestEntityDistance
                    && distsanceFromVirtualReticle < radiusOfTargetingPreview + tolerance
                    && isDead == false)
                {
                    closestEntityDistance = distsanceFromVirtualReticle;
                    comps.targeting.PingedEntityHandle = unitController.EntityHandle;
                    comps.targeting.PingedEntityPosition = unitPosition;
                    comps.targeting.PingedEntityTargetingRadius = radiusOfTargetingPreview;
                    comps.targeting.PingedEntityTeam = unitCombatDbRo.GetTeam(comps.targeting.PingedEntityHandle);
                }
            }

            foreach (var lootController in comps.entitiesSystem.GetWorldLootControllersRo())
            {
                if (lootController == null || lootController.CanInteract == false)
                {
                    continue;
                }

                var lootPosition = worldBoardDbRo.GetEntityPosition(lootController.EntityHandle);
                var distanceFromVirtualReticle = (lootPosition - virtualReticleWorldPosition).GetMagnitude();

                // Loot and pickups use a fixed reach of one plus the tolerance, so anything under
                // 2 away qualifies.
                if (distanceFromVirtualReticle < closestEntityDistance &&
                    distanceFromVirtualReticle < FixedPointy.Fix.One + tolerance)
                {
                    closestEntityDistance = distanceFromVirtualReticle;
                    comps.targeting.PingedEntityHandle = lootController.EntityHandle;
                    comps.targeting.PingedEntityPosition = lootPosition;
                    comps.targeting.PingedEntityTargetingRadius = Fix.Zero;
                    comps.targeting.PingedEntityTeam = Team.None;
                }
            }

            foreach (var interactableController in comps.entitiesSystem.GetWorldInteractableControllersRo())
            {
                if (interactableController == null || interactableController.CanInteract == false)
                {
                    continue;
                }

                FixedPointy.FixVec2 interactablePosition = interactableController.GetEntityWorldPosition().ToFixVec2();
                // The reach radius is the selection-shape override's X collision size when the
                // interactable data asks for it, otherwise half the X collision size; without
                // interactable data it is one. A collision size X of 3 gives 1.5, pingable from
                // under 2.5 away.
                Fix radiusOfTargetingPreview = interactableController.InteractableData?.GetUseOverrideSelectionShape() ?? false ? interactableController.InteractableData?.GetSelectionShapeOverride().CollisionSize.X ?? Fix.One :
                    interactableController.InteractableData?.GetCollisionData().Size.ToFixVec3().X / (Fix)2 ?? Fix.One;
                
                var distanceFromVirtualReticle = (interactablePosition - virtualReticleWorldPosition).GetMagnitude();

                if (distanceFromVirtualReticle < closestEntityDistance &&
                    distanceFromVirtualReticle < radiusOfTargetingPreview + tolerance)
                {
                    closestEntityDistance = distanceFromVirtualReticle;
                    comps.targeting.PingedEntityHandle = interactableController.EntityHandle;
                    comps.targeting.PingedEntityPosition = interactablePosition;
                    comps.targeting.PingedEntityTargetingRadius = radiusOfTargetingPreview;
                    comps.targeting.PingedEntityTeam = Team.None;
                }
            }
            
            foreach (var pickupController in comps.entitiesSystem.GetWorldPickupControllersRo())
            {
                if (pickupController == null || pickupController.CanInteract == false)
                {
                    continue;
                }

                // Pickups already collected are skipped even while they still report CanInteract.
                if (pickupController.WasPickedUp)
                {
                    continue;
                }

                var pickupPosition = worldBoardDbRo.GetEntityPosition(pickupController.EntityHandle);
                var distanceFromVirtualReticle = (pickupPosition - virtualReticleWorldPosition).GetMagnitude();

                if (distanceFromVirtualReticle < closestEntityDistance &&
                    distanceFromVirtualReticle < FixedPointy.Fix.One + tolerance)
                {
                    closestEntityDistance = distanceFromVirtualReticle;
                    comps.targeting.PingedEntityHandle = pickupController.EntityHandle;
                    comps.targeting.PingedEntityPosition = pickupPosition;
                    comps.targeting.PingedEntityTargetingRadius = FixedPointy.Fix.One;
                    comps.targeting.PingedEntityTeam = Team.None;
                }
            }

            // Set the entity type based on which Ping-able was found
            comps.targeting.PingedEntityType = comps.targeting.PingedEntityHandle.IsValid
                ? comps.predictedWorldStateRo.GetEntityDBRo().GetEntityType(comps.targeting.PingedEntityHandle)
                : EntityType.None;
        }

        #endregion
    }
}
