/*
 * Runs the client side of the world simulation once per frame, turning local mouse, keyboard and
 * gamepad input into selection, hover and movement data, stepping the WorldClient with it and
 * sending what the client queued to the server. Update runs its steps in a fixed order: the error
 * dialog, desync tracking, hover and click resolution, then the simulation step, so selections and
 * move targets set this frame feed the InputState built in the same frame. Components caches
 * read-only world views and shared state objects from the app state, and State holds per-run data
 * that persists across frames, such as selection, acceleration timers, screen flags and desync
 * progress. Event handlers subscribed in Initialize only set State flags or buffer ping commands,
 * and they run inside UpdateInWorld before input is read. Leaving a world clears State and the
 * client's stored desync data.
 */
using System;
using UnityEngine;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    /// <summary>
    /// The ECS framework calls the overrides below with a Components instance; the private helpers
    /// all read and write through comps.runSim, which is the shared State object other systems can
    /// also see.
    /// </summary>
    public sealed class RunSimSystem : EcsSystem<RunSimSystem.Components>
    {
        /// <summary>
        /// Desync progress only moves NotIn to Detected to Reported, and the setters in DesyncState
        /// assert that order; only Clear returns it to NotIn.
        /// </summary>
        public enum DesyncStateType : int { NotIn, Detected, Reported }
        
        /// <summary>
        /// Most fields are filled once in Init and are not refreshed per frame, so they must stay
        /// valid for as long as the system runs.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            /// <summary>
            /// Taken from the predicted world state, so every DB view derived from it below
            /// reflects client prediction rather than the last confirmed server state.
            /// </summary>
            public WorldState.IReadonly worldStateRo;
            public AssetLibrary assetLibrary;
            public ResourceRegistrySystem.State.IReadonly resources;
            public TargetingSystem.State.IReadonly targeting;
            public MovementSystem.State.IReadonly movementState;
            public VisualEffectsSystem.State.IFxRequest vfxRequest;
            public EntityDB.IReadonly entityDbRo;
            public InteractableDB.IReadonly interactableDbRo;
            public PickupDB.IReadonly pickupDbRo;
            public WorldStatePhysics.IReadonly worldStatePhysicsRo;
            public UnitCombatDB.IReadonly unitCombatDbRo;
            public CombatZoneDB.IReadonly combatZoneDbRo;
            public AbilityDB.IReadonly abilityDbRo;
            public UnitResourceDB.IReadonly unitResourceDbRo;
            public GameFsmSystem.State.IReadonly gameFsm;
            /// <summary>
            /// The mutable State instance owned by the app state; writes here are visible to any
            /// system holding appState.RunSim.
            /// </summary>
            public RunSimSystem.State runSim;
            public GamepadUIContextSystem.State.IReadonly gamepadUIContextSystem;
            public InteractableSystem.State interactableState;
            public WorldClient worldClient;
            public NetworkSystem.State network;
            public InputSystem.State input;
            public EventSystemState events;
            public ErrorTrackingState errorTracking;
            public ScreenSystem.State screens;
            public SaveGameSystem.State saveGame;
            public WorldBoardDB.IReadonly worldBoardDbRo;
            public AppViewersDB viewersDb;
            public CreateUnityEntitiesSystem.State unityEntitiesRo;
            public WorldEngine.IReadonly worldEngineRo;
            public EventDB eventDB;
            public OfflineModeSystem.State.IReadonly offlineRo;
            /// <summary>
            /// Fetched from the same GetResourceRegistryRo call as resources; Update and the
            /// resource-registered handler use this one to find ClientOnlyMovementSettings.
            /// </summary>
            public ResourceRegistrySystem.State.IReadonly resourcesRo;
            /// <summary>
            /// Not set in Init; it is filled later by Update or HandleEventResourceRegistered, and
            /// while it is null GetMovementAccelerationModifier always returns 1.
            /// </summary>
            public ClientOnlyMovementSettings clientOnlyMovementSettings;
            
            /// <summary>
            /// worldStateRo is assigned first because the entity, interactable, pickup, physics,
            /// combat, ability, resource and board views are all read from it.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                worldStateRo = appState.GetWorldClientRo().GetPredictedWorldStateRo();
                assetLibrary = appState.AssetLibrary;
                input = appState.Input;
                resources = appState.GetResourceRegistryRo();
                targeting = appState.GetTargetingRo();
                movementState = appState.GetMovementRo();
                vfxRequest = appState.GetVisualEffectsStateRequest();
                screens = appState.Screens;
                
                entityDbRo = worldStateRo.GetEntityDBRo();
                interactableDbRo = worldStateRo.GetInteractableDBRo();
                pickupDbRo = worldStateRo.GetPickupDBRo();
                worldStatePhysicsRo = worldStateRo.GetPhysicsRo();
                unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
                combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
                abilityDbRo = worldStateRo.GetAbilityDBRo();
                unitResourceDbRo = worldStateRo.GetUnitResourceDBRo();
                gameFsm = appState.GetGameFsmRo();
                runSim = appState.RunSim;
                interactableState = appState.Interactables;
                worldClient = appState.WorldClient;
                network = appState.Network;
                events = appState.EventSystemState;
                errorTracking = appState.ErrorTracking;
                saveGame = appState.SaveGame;
                viewersDb = appState.AppViewersDB;
                unityEntitiesRo = appState.UnityEntities;
                // The engine view comes from the same WorldClient that Update steps, and it is
                // used for loot visibility checks.
                worldEngineRo = appState.WorldClient.GetWorldEngineRo();
                eventDB = appState.EventSystemState.GetEventDB();
                worldBoardDbRo = worldStateRo.GetWorldBoardDBRo();
                offlineRo = appState.OfflineMode;
                gamepadUIContextSystem = appState.GamepadUIContextSystem;
                resourcesRo = appState.GetResourceRegistryRo();
            }

            /// <summary>
            /// Only the views derived from the world state and resourcesRo are nulled here; the
            /// shared state objects such as runSim, worldClient and events keep their references.
            /// </summary>
            public override void Deinit()
            {
                worldStateRo = null;
                entityDbRo = null;
                interactableDbRo = null;
                pickupDbRo = null;
                worldStatePhysicsRo = null;
                unitCombatDbRo = null;
                combatZoneDbRo = null;
                abilityDbRo = null;
                unitResourceDbRo = null;
                worldBoardDbRo = null;
                resourcesRo = null;
            }
        }
        
        /// <summary>
        /// Tracks a single desync per world visit: the command frame the client detected it on and
        /// the report text the server later returned for that frame.
        /// </summary>
        public sealed class DesyncState : DesyncState.IReadonly
        {
            public interface IReadonly
            {
                DesyncStateType State { get; }
                int Frame { get; }
                string Report { get; }
            }

            /// <summary>
            /// Frame is -1 whenever State is NotIn, and it is compared against the frame in server
            /// replies to match a reply to this desync.
            /// </summary>
            public DesyncStateType State { get; set; }
            public int Frame { get; set; }
            public string Report { get; set; } = string.Empty;
            
            /// <summary>
            /// Calling Clear makes a new instance start with Frame -1 instead of the int default of
            /// 0.
            /// </summary>
            public DesyncState()
            {
                Clear();
            }

            public void Clear()
            {
                State = DesyncStateType.NotIn;
                Frame = -1;
                Report = string.Empty;
            }

            /// <summary>
            /// Expected only from NotIn; the assertion message carries the current state name when
            /// it is called out of order.
            /// </summary>
            public void SetDetected(int frame)
            {
                Log.Assert(LogGroups.Engine, State == DesyncStateType.NotIn, State.ToString());
                State = DesyncStateType.Detected;
                Frame = frame;
            }
            
            /// <summary>
            /// Expected only after SetDetected; UpdateDesyncState calls it once a server reply's
            /// frame equals Frame.
            /// </summary>
            public void SetReported(string report)
            {
                Log.Assert(LogGroups.Engine, State == DesyncStateType.Detected, State.ToString());
                State = DesyncStateType.Reported;
                Report = report;
            }
        }

        /// <summary>
        /// Per-run client data. The IReadonly view exposes only the world changes, desync progress,
        /// frame time estimate and movement pressed flag to other systems.
        /// </summary>
        public class State : State.IReadonly
        {
            public interface IReadonly
            {
                WorldStateChanges.IReadonly GetLatestWorldStateChanges();
                RunSimSystem.DesyncState.IReadonly DesyncStateRo { get; }
                float EstimatedFramerateDt { get; }
                bool MovementInputIsPressed { get; }
            }

            /// <summary>
            /// Paired with lastHovered so that an un-hover event can be sent with the right entity
            /// type when the hovered entity changes or goes away.
            /// </summary>
            public LansaLix.Ares.EntityType lastHoveredType = LansaLix.Ares.EntityType.None;
            /// <summary>
            /// Frame time in milliseconds, about 1000/30, which is the duration of one frame at 30
            /// frames per second.
            /// </summary>
            public const float DefaultFramerateDt = 33.333332f;
            /// <summary>
            /// Passed together with 100 and 0 to the RunningAverage constructor below.
            /// </summary>
            private const float MaxFramerateDt = 100f;
            
            public WorldStateChanges.IReadonly GetLatestWorldStateChanges()
            {
                return LatestWorldStateChanges;
            }

            public bool IsMovementInputLocked { get; set; }
            /// <summary>
            /// One object is reused: UpdateInWorld clears it and refills it from the WorldClient
            /// after every simulation step.
            /// </summary>
            public WorldStateChanges LatestWorldStateChanges { get; set; } = new WorldStateChanges();
            /// <summary>
            /// Invalid when no ability is armed. Activate events set it; deactivate and
            /// targeting-cleared events, Clear and UpdateActivatedAbilityState reset it.
            /// </summary>
            public WorldHandle.Handle<WorldHandle.AbilityInUse> SelectedAbilityHandle { get; set; } = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
            /// <summary>
            /// Click-to-move target set by the select and consume-item helpers, and reset to
            /// invalid and zero when the held world click is released.
            /// </summary>
            public EntityHandle SelectedEntity { get; set; } = EntityHandle.InvalidEntity;
            public FixVec2 SelectedEntityMoveToPosition { get; set; } = FixVec2.Zero;
            public bool MovementInputIsPressed { get; set; }
            /// <summary>
            /// Seconds the movement input has been held, fed into the acceleration curve; reset to
            /// 0 once the release buffer runs out.
            /// </summary>
            public Fix ElapsedMovementAccelerationTime { get; set; }
            /// <summary>
            /// Seconds since movement input was released. While it is below ReleaseInputBuffer,
            /// acceleration keeps its progress, so a quick re-press resumes at the same speed.
            /// </summary>
            public Fix KbAccelerationInputReleaseBuffer { get; set; }
            public bool FeedbackScreenOpened { get; set; }
            public bool ChatScreenOpened { get; set; }
            /// <summary>
            /// Set on a mouse world click down and cleared when WorldClickHeld is no longer
            /// present; while set, UpdateInWorld steers toward the mouse.
            /// </summary>
            public bool IsCapturingMouseDownState { get; set; }
            /// <summary>
            /// Handler registry for this system; Initialize subscribes to it, UpdateInWorld runs
            /// it, and Update discards whatever events are left over.
            /// </summary>
            public EventHandlers<Components> EventHandlers { get; } = new EventHandlers<Components>(SystemId.RunSim, true, LogGroups.Engine, nameof(RunSimSystem));
            public RunSimSystem.DesyncState DesyncState { get; } = new RunSimSystem.DesyncState();
            public RunSimSystem.DesyncState.IReadonly DesyncStateRo => DesyncState;
            public bool HasShownExceptionDialog { get; set; }
            /// <summary>
            /// Started in Initialize, ticked at the end of every simulated frame, and stopped in
            /// Deinitialize.
            /// </summary>
            public TestSendingMaliciousBytes TestSendingMaliciousBytes { get; } = new TestSendingMaliciousBytes();
            public EntityHandle lastHovered = EntityHandle.InvalidEntity;
            /// <summary>
            /// Initialize seeds it with DefaultFramerateDt so Average has a value before the first
            /// real frame time is added.
            /// </summary>
            public RunningAverage EstimatedFramerate { get; } = new RunningAverage(100, 0, MaxFramerateDt);
            public float EstimatedFramerateDt => EstimatedFramerate.Average;
            /// <summary>
            /// Opened by the first button of the online desync dialog.
            /// </summary>
            public string VerifyDataURL => "https://help.steampowered.com/en/faqs/view/0C48-FCBD-DA71-93EB";
            /// <summary>
            /// Called on leaving a world. Hover, SelectedEntity, acceleration timers,
            /// IsCapturingMouseDownState and HasShownExceptionDialog are not reset here and carry
            /// into the next world.
            /// </summary>
            public void Clear()
            {
                LatestWorldStateChanges.Clear();
                IsMovementInputLocked = false;
                SelectedAbilityHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
                FeedbackScreenOpened = false;
                ChatScreenOpened = false;
                DesyncState.Clear();
            }
        }

        /// <summary>
        /// Seeds the frame time average and registers every handler; the EventResourceRegistered
        /// subscription is removed again once movement settings are found.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.runSim.EstimatedFramerate.AddValue(RunSimSystem.State.DefaultFramerateDt);
            comps.runSim.EventHandlers.Subscribe<EventOnMovementLocked>(comps.events, HandleOnMovementLocked);
            comps.runSim.EventHandlers.Subscribe<EventOnMovementUnlocked>(comps.events, HandleOnMovementUnlocked);
            comps.runSim.EventHandlers.Subscribe<EventAbilityActivate>(comps.events, HandleAbilityActivate);
            comps.runSim.EventHandlers.Subscribe<EventAbilityDeactivate>(comps.events, HandleAbilityDeactivate);
            comps.runSim.EventHandlers.Subscribe<EventTargetingCleared>(comps.events, HandleTargetingCleared);
            comps.runSim.EventHandlers.Subscribe<EventOpenFeedbackScreen>(comps.events, HandleOpenFeedbackScreen);
            comps.runSim.EventHandlers.Subscribe<EventCloseFeedbackScreen>(comps.events, HandleCloseFeedbackScreen);
            comps.runSim.EventHandlers.Subscribe<EventOpenChatScreen>(comps.events, HandleOpenChatScreen);
            comps.runSim.EventHandlers.Subscribe<EventCloseChatScreen>(comps.events, HandleCloseChatScreen);
            comps.runSim.EventHandlers.Subscribe<EventInputPingWorldPosition>(comps.events, HandleInputPingWorldPosition);
            comps.runSim.EventHandlers.Subscribe<EventInputPingAbilityHotbar>(comps.events, HandleInputPingAbilityHotbar);
            comps.runSim.EventHandlers.Subscribe<EventInputPingInventoryHotbar>(comps.events, HandleInputPingInventoryHotbar);
            comps.runSim.EventHandlers.Subscribe<EventInputPingTargetEntity>(comps.events, HandleInputPingTargetEntity);
            comps.runSim.EventHandlers.Subscribe<EventResourceRegistered>(comps.events, HandleEventResourceRegistered);
            // Receives the network state, world client and asset library from the components.
            comps.runSim.TestSendingMaliciousBytes.Start(comps.network, comps.worldClient, comps.assetLibrary);
        }

        /// <summary>
        /// Removes every subscription made in Initialize and stops the helper started there.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
            comps.runSim.EventHandlers.UnsubscribeAll(comps.events);
            comps.runSim.TestSendingMaliciousBytes.Stop();
        }

        /// <summary>
        /// When the target state is EndRun the run continues into the end-run states, so the reset
        /// is left to OnEnterState_EndRunTransitionOut.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            if (comps.gameFsm.GetGameStateTarget().gameState != GameState.EndRun)
            {
                OnLeaveWorld(comps, transitionInFailed);
            }
        }

        public override void OnEnterState_EndRunTransitionOut(Components comps, bool transitionInFailed)
        {
            OnLeaveWorld(comps, transitionInFailed);
        }

        /// <summary>
        /// Clears the run State and the client's desync data together, so the next world starts
        /// with DesyncState NotIn and no leftover desync record.
        /// </summary>
        private void OnLeaveWorld(Components comps, bool transitionInFailed)
        {
            comps.runSim.Clear();
            comps.worldClient.ClearLatestDesyncData();
        }

        /// <summary>
        /// Step order matters: errors and desync first, then hover and clicks that set
        /// SelectedEntity, then the simulation step that reads it.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            // While the settings are null the registry is polled every frame. The registration
            // event subscription is dropped on the first poll whether or not it found anything, so
            // from then on this polling alone fills the field.
            if (comps.clientOnlyMovementSettings == null)
            {
                comps.clientOnlyMovementSettings = comps.resourcesRo.GetResource<ClientOnlyMovementSettings>("ClientOnlyMovementSettings");
                comps.runSim.EventHandlers.Unsubscribe<EventResourceRegistered>(comps.events);
            }
            
            HandleExceptionDialog(comps);
            UpdateDesyncState(comps, gameState);
            UpdateCollisionDetection(comps, gameState);
            UpdateInWorld(comps, gameState);
            
            // Handlers already ran inside UpdateInWorld; this drops anything still pending so it
            // is not handled again next frame.
            comps.runSim.EventHandlers.DiscardEvents(comps.events); // Discard the rest from last frame just incase.
            
            // Save data is recorded only in World with a local entity present, and only once the
            // client has an acknowledged frame package.
            if (gameState == GameState.World)
            {
                var localPlayerHandle = comps.network.LocalEntityHandleInWorld;
                if (localPlayerHandle.IsValid)
                {
                    var latestAckedFramePackage = comps.worldClient.GetMostRecentWorldStateFrameAckByClient();
                    if (latestAckedFramePackage != null)
                    {
                        // Passes the confirmed world state, not the predicted one, together with
                        // the acknowledged frame and its expected verify hash, so saved state and
                        // hash describe the same frame.
                        comps.saveGame.SetWorldStateToSave(comps.worldClient.GetWorldStateRo(), latestAckedFramePackage.GetFrame(), latestAckedFramePackage.GetExpectedVerifyHash());
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns true when the state has no simulation to run (for example the main menu) or
        /// after a full step, and false when it has to wait for the world controller or the first
        /// frame package. In the EndRun states a missing controller is allowed, and the step then
        /// uses InputState.Default.
        /// </summary>
        private bool UpdateInWorld(Components comps, GameState gameState)
        {
            if (gameState != GameState.World && gameState != GameState.WorldTransitionIn && gameState != GameState.EndRun && gameState != GameState.EndRunTransitionIn)
            {
                return true;
            }
            
            // LocalEntityHandle is used for movement context here, while Update and the ability
            // check use LocalEntityHandleInWorld.
            var entityHandle = comps.network.LocalEntityHandle;

            var worldController = comps.resources.GetResource<WorldController>("WorldController");
            if (worldController == null && (gameState == GameState.World || gameState == GameState.WorldTransitionIn))
            {
                return false; // We can't simulate without the world.
            }
            
            // Nothing is simulated until the network layer has processed at least one world state
            // frame package.
            if (!comps.network.ProcessedWorldStateFramePackage)
            {
                return false;
            }
            
            UpdateEstimatedFramerate(comps);
            UpdateIsBehindLoadingScreen(comps);
            
            // Handlers run here, before input is read, so movement locks, ability selection and
            // screen flags raised by events take effect in this same frame.
            comps.runSim.EventHandlers.HandleEvents(comps.events, comps, false);
            InputState inputState = null;
            if (worldController != null)
            {
                bool capturePointerWorldPosition = false;
                bool isPointerWorldPositionValid = false;
                FixVec2 pointerWorldPosition = FixVec2.Zero;
                bool isPointerOverUi = false;
                bool selectedByMouse = false;
                bool isGamepad = comps.input.IsUsingGamepad;
                // Computed before the movement checks so the InputState reports UI input even when
                // movement is locked.
                bool uiIsConsumingInput = comps.screens.AnyScreenHasInputDetected();
                
                // When targeting, locked or not allowed to move, the pointer fields keep their
                // defaults: not captured, not valid, zero position and not over UI.
                if (!comps.targeting.GetIsTargeting() && !comps.runSim.IsMovementInputLocked && comps.movementState.IsMovementAllowed)
                {
                    // Gamepad users skip the UI hit test, so isPointerOverUi stays false for them.
                    isPointerOverUi = !isGamepad && comps.worldStatePhysicsRo.IsPointerOverUI(comps.input, worldController.GetEventSystem(), IgnorePointerOverUI.PlayerMovement);
                    // The world position under the pointer is only sampled while a world click is
                    // held.
                    if (comps.runSim.IsCapturingMouseDownState)
                    {
                        capturePointerWorldPosition = true;
                        isPointerWorldPositionValid = comps.worldStatePhysicsRo.GetPointerPositionInWorld(comps.input, worldController.GetCamera(), out pointerWorldPosition);
                    }
                }

                FixVec2 selectedPosition = FixVec2.Zero;
                // Reset every frame and set again only when a movement direction is actually found
                // below, and GetMovementAccelerationModifier reads it right after.
                comps.runSim.MovementInputIsPressed = false;
                if (comps.runSim.IsMovementInputLocked == false && comps.movementState.IsMovementAllowed)
                {
                    // The pooled signal is returned when this block ends.
                    using var inputSignalHandle = InputSignal.GetFromPool(out var inputSignal);
                    // If we in gamepad mode and targeting, we want to:
                    // 1. Disable movement if we're targeting
                    // 2. Disable mouse world interactions (not buttons, etc).
                    if (!GamepadUIContextSystemModeHelper.BlocksWorldInputs(comps.gamepadUIContextSystem.Mode))
                    {
                        // A direction input such as keys or a stick takes priority; the mouse is
                        // only used when no direction input was consumed this frame.
                        if (comps.input.TryGetConsumeInput(GameInputName.MoveInDir, inputSignal))
                        {
                            // The screen-space input vector is turned into a world direction
                            // through the camera transform.
                            selectedPosition = InputSystem.ScreenDirToWorldDir(inputSignal.ValueVector2, worldController.GetCameraTransform());
                            if (isGamepad)
                            {
                                // For controller, the magnitude of the stick tilt corresponds to distance to move.
                                // This allows the player to move slower in some circumstances. 
                                selectedPosition *= inputSignal.ValueVector2.magnitude.ToFix();
                            }

                            comps.runSim.MovementInputIsPressed = true;
                        }
                        else if (capturePointerWorldPosition)
                        {
                            // On Mouse.. We want to click in the direction of the world.
                            var camFramingTransposer = worldController.GetLocalUnitCameraFramingTransposer();
                            // Screen point where the camera framing holds the unit. With m_ScreenX
                            // 0.5, m_ScreenY 0.5 and a 1920x1080 screen this is (960, 540); with
                            // m_ScreenX 0.4 the x becomes 1920 * 0.6 = 1152.
                            var camFocus = new Vector2(Screen.width * (1.0f - camFramingTransposer.m_ScreenX),
                                Screen.height * (1.0f - camFramingTransposer.m_ScreenY));
                            var mousePos = new Vector2(comps.input.MousePos.x, comps.input.MousePos.y);
                            // The offset is normalized, so only the direction from the unit to the
                            // mouse matters: a mouse at (1160, 540) with focus (960, 540) gives
                            // (1, 0) whatever the distance.
                            selectedPosition = InputSystem.ScreenDirToWorldDir((mousePos - camFocus).normalized, worldController.GetCameraTransform());
                            selectedByMouse = true;
                            comps.runSim.MovementInputIsPressed = true;
                        }
                    }
                }

                // Must follow the input checks above because it reads this frame's
                // MovementInputIsPressed.
                var movementAccelModifer = GetMovementAccelerationModifier(comps, isGamepad);
                // Combat movement context for the local entity, carried into the simulation with
                // the input.
                var movementContext = comps.unitCombatDbRo.GetMovementContext(entityHandle);
                inputState = new InputState(selectedPosition, movementAccelModifer, 
                    capturePointerWorldPosition, selectedByMouse, 
                    isPointerWorldPositionValid, pointerWorldPosition, isPointerOverUi,
                    comps.runSim.SelectedEntity, comps.runSim.SelectedEntityMoveToPosition,
                    uiIsConsumingInput, comps.runSim.SelectedAbilityHandle,
                    comps.runSim.FeedbackScreenOpened, comps.runSim.ChatScreenOpened, movementContext);

                // Runs after the InputState has copied SelectedAbilityHandle, so a deactivation
                // found here only affects the next frame's input.
                UpdateActivatedAbilityState(comps);
            }

            // Without a world controller the client is stepped with InputState.Default; when
            // Update returns true, each screen's input-detected flag is cleared.
            if (comps.worldClient.Update(inputState != null ? inputState : InputState.Default))
            {
                comps.screens.ClearAllScreensInputDetected();
            }
            // Sending right after the step lets commands produced by this step go out in the same
            // frame.
            SendQueuedCommandFramePackages(comps.worldClient, comps.network.NetworkManager);
            SendQueuedMessages(comps.worldClient, comps.network.NetworkManager);
            // Cleared first because GetMostRecentWorldStateChanges fills the object passed to it.
            comps.runSim.LatestWorldStateChanges.Clear();
            comps.worldClient.GetMostRecentWorldStateChanges(comps.runSim.LatestWorldStateChanges);
            comps.runSim.TestSendingMaliciousBytes.Update();
            return true;
        }

        /// <summary>
        /// Returns the speed factor from the acceleration curve. While input is held, elapsed time
        /// grows by deltaTime and is divided by MovementAccelerationDurationSeconds, then clamped
        /// to 0..1; with a duration of 0.5 s and 0.25 s held the curve is evaluated at 0.5. After
        /// release the elapsed time is kept while the release buffer fills, and once the buffer
        /// reaches ReleaseInputBuffer the elapsed time resets and the result is 1.
        /// </summary>
        private static Fix GetMovementAccelerationModifier(Components comps, bool isUsingGamepad)
        {
            if (comps.runSim.MovementInputIsPressed)
            {
                // Any press restarts the release window, so the buffer only measures time since
                // the most recent release.
                comps.runSim.KbAccelerationInputReleaseBuffer = 0;
            }

            if (comps.clientOnlyMovementSettings != null && comps.clientOnlyMovementSettings.UseMovementAcceleration)
            {
                // The buffer starts at 0, so frames before the first press also take this branch
                // until it fills, and during them the curve is evaluated at 0.
                if (comps.runSim.MovementInputIsPressed || comps.runSim.KbAccelerationInputReleaseBuffer < comps.clientOnlyMovementSettings.ReleaseInputBuffer.ToFix())
                {
                    if (!comps.runSim.MovementInputIsPressed)
                    {
                        comps.runSim.KbAccelerationInputReleaseBuffer += UnityTime.Time.deltaTime.ToFix();
                    }
                    else
                    {
                        comps.runSim.ElapsedMovementAccelerationTime += UnityTime.Time.deltaTime.ToFix();
                    }
                    
                    // Clamped to 0..1 so holding longer than the duration stays at the end of the
                    // curve.
                    var accelTime = FixMath.Clamp(comps.runSim.ElapsedMovementAccelerationTime / comps.clientOnlyMovementSettings.MovementAccelerationDurationSeconds.ToFix(), Fix.Zero, Fix.One);
                    var accelCurveTime = comps.clientOnlyMovementSettings.MovementAccelerationCurve.Evaluate(accelTime.ToFloat());
                    return accelCurveTime.ToFix();
                }
            }

            // Reached with settings missing, acceleration disabled or the release window expired;
            // the next press starts the curve again from 0.
            comps.runSim.ElapsedMovementAccelerationTime = 0;
            return Fix.One;
        }
        
        /// <summary>
        /// Handles a consume-item click on an entity. A pickup out of range becomes a move target
        /// at its exact position with no separation distance, while a pickup in range and any other
        /// type go through the normal selection path.
        /// </summary>
        private void HandleInputConsumeItem(EntityHandle selectedEntityHandle, Components comps)
        {
            // Nothing happens while targeting, with movement locked or disallowed, or for a handle
            // that is invalid or no longer in the entity DB.
            if (comps.targeting.GetIsTargeting() || comps.runSim.IsMovementInputLocked || !comps.movementState.IsMovementAllowed || 
                selectedEntityHandle.IsInvalid || !comps.worldStateRo.GetEntityDBRo().GetHasEntity(selectedEntityHandle))
            {
                return;
            }
            var entityType = comps.worldStateRo.GetEntityDBRo().GetEntityType(selectedEntityHandle, true);
            if (entityType == EntityType.Pickup)
            {
                // True when the local unit is NOT within pickup range, which means it has to walk
                // there first.
                bool showThisRange =
                    !WorldEngineHelper.AreEntitiesWithinPickupRange(comps.network.LocalEntityHandle,
                        selectedEntityHandle, false,
                        comps.worldStateRo, comps.assetLibrary, out var _);
                if (showThisRange)
                {
                    comps.runSim.SelectedEntityMoveToPosition =
                        comps.worldStateRo.GetWorldBoardDBRo().GetEntityPosition(selectedEntityHandle);
                    comps.runSim.SelectedEntity = selectedEntityHandle;
                }
                else
                {
                    HandleInputSelectEntity(selectedEntityHandle, false, comps);
                }
            }
            else
            {
                HandleInputSelectEntity(selectedEntityHandle, false, comps);
            }
        }

        /// <summary>
        /// Sets SelectedEntity and a move-to point when the entity can be interacted with.
        /// rightClickTriggered, which the gamepad Info button passes as true, skips the targeting
        /// and movement-lock checks.
        /// </summary>
        private void HandleInputSelectEntity(EntityHandle selectedEntityHandle, bool rightClickTriggered, Components comps)
        {
            // Entities missing from the world board are ignored, since a position is needed for
            // them below.
            if (!comps.worldBoardDbRo.GetHasEntity(selectedEntityHandle))
            {
                return;
            }
            var entityHandle = comps.network.LocalEntityHandle;
            if (!rightClickTriggered && (comps.targeting.GetIsTargeting() || comps.runSim.IsMovementInputLocked || !comps.movementState.IsMovementAllowed))
            {
                return;
            }
            var entityType = comps.worldStateRo.GetEntityDBRo().GetEntityType(selectedEntityHandle, true);
            bool canInteractWithSelectedEntity = false;
            // Pickups only end mouse capture and never become the selection; decorations and any
            // type not listed leave canInteract false.
            switch (entityType)
            {
                case EntityType.Loot:
                    canInteractWithSelectedEntity = LootFilterHelper.ShouldLootBeVisibleToPlayer(entityHandle, selectedEntityHandle,
                        comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary);
                    break;
                case EntityType.Unit:
                    // A unit qualifies only if its team lacks the Friendly flag and it is
                    // currently visible.
                    canInteractWithSelectedEntity = !comps.unitCombatDbRo.GetTeam(selectedEntityHandle).HasFlag(Team.Friendly) && UnitCombatDBHelper.GetUnitIsVisible(selectedEntityHandle, comps.unitCombatDbRo);
                    break;
                case EntityType.Pickup:
                    comps.runSim.IsCapturingMouseDownState = false;
                    break;
                case EntityType.Interactable:
                    // The out value is discarded; only the method's return decides here.
                    canInteractWithSelectedEntity = InteractableHelper.TryGetCanInteractInCurrentState(selectedEntityHandle, entityHandle, comps.interactableDbRo, comps.assetLibrary, out var _);
                    break;
                case EntityType.Decoration:
                    break;
            }
            if (canInteractWithSelectedEntity)
            {
                // Based on the target's type, the move-to point stops this far short of the target
                // instead of landing on it.
                var separationDistance = WorldEngineHelper.GetClickMoveSeparationDistance(selectedEntityHandle, entityType, comps.worldStateRo, comps.assetLibrary);
                comps.runSim.SelectedEntityMoveToPosition = comps.worldStatePhysicsRo.GetPositionToMoveEntityToOtherEntity(entityHandle, selectedEntityHandle, separationDistance, false);
                comps.runSim.SelectedEntity = selectedEntityHandle;
            }
        }

        /// <summary>
        /// Resolves what the mouse is over each World frame: it tracks hover with on and off
        /// events, handles clicks, consume-item, interact-closest and pings on the highest-priority
        /// entity, and falls back to ground pings when nothing interactable is hovered.
        /// </summary>
        private void UpdateCollisionDetection(Components comps, GameState gameState)
        {
            if (gameState != GameState.World)
            {
                return;
            }
            var entityHandle = comps.network.LocalEntityHandle;
            if (entityHandle.IsInvalid)
            {
                // The assertion records the unexpected case, and the method then skips the frame.
                Log.Assert(LogGroups.Engine, false, $"An invalid local entity handle is not expected...");
                return;
            }
            
            if (!comps.worldBoardDbRo.GetHasEntity(entityHandle))
            {
                return;
            }

            // When we detect a Cinematic playing, we pre-empt bailing early from this Update for now.
            if (comps.vfxRequest.IsCinematicPlaying(comps.viewersDb))
            {
                // An active hover is ended before bailing out so that nothing stays highlighted
                // during the cinematic.
                if (comps.runSim.lastHovered != EntityHandle.InvalidEntity)
                {
                    comps.eventDB.AddEvent(EventInputHoverEntity.Create(entityHandle, 
                        comps.runSim.lastHovered, comps.runSim.lastHoveredType, false));
                    comps.runSim.lastHovered = EntityHandle.InvalidEntity;
                    comps.runSim.lastHoveredType = EntityType.None;
                }
                return;
            }

            bool isUsingGamepad = comps.input.IsUsingGamepad;
            var worldController = comps.resources.GetResource<WorldController>("WorldController");
            if (worldController != null)
            {
                // The pooled list is returned when the using scope ends.
                using var _ = GenericPools.GetList<EntityHandle>(out var entitiesUnderPointer);
                {
                    bool didHover = false;
                    // Releasing the held world click ends mouse steering and drops the
                    // click-to-move target.
                    if (!isUsingGamepad && comps.runSim.IsCapturingMouseDownState && !comps.input.HasInput(GameInputName.WorldClickHeld))
                    {
                        comps.runSim.IsCapturingMouseDownState = false;
                        comps.runSim.SelectedEntity = EntityHandle.InvalidEntity;
                        comps.runSim.SelectedEntityMoveToPosition = FixVec2.Zero;
                    }

                    // Clicks are ignored while targeting. Only mouse users start capture here,
                    // although the value is also used for selection below.
                    bool mouseDownTriggered = comps.targeting.GetIsTargeting() == false && comps.input.HasInput(GameInputName.WorldClickDown);
                    if (!isUsingGamepad && mouseDownTriggered)
                    {
                        comps.runSim.IsCapturingMouseDownState = true;
                    }

                    var closestMouseHoveredEntity = comps.interactableState.currentClosestMouseHoveredEntity;
                    // The entity under the mouse replaces the current proximity target when it is
                    // interactable and in range.
                    var closestProximityEntity = GetProximityEntity(comps, closestMouseHoveredEntity, entityHandle);
                    // The gamepad A button counts as interact-closest.
                    bool triggeredInteractClosest = comps.input.HasInput(GameInputName.InteractClosest) ||
                                                    comps.input.HasInput(GameInputName.AGeneric);
                    bool triggeredInteractClosestCanInteractWith =
                        triggeredInteractClosest 
                        && !GamepadUIContextSystemModeHelper.BlocksWorldInputs(comps.gamepadUIContextSystem.Mode) 
                        && closestProximityEntity.IsValid
                        && !comps.targeting.GetIsTargeting();
                    // Mouse users only. When interact-closest is true the || short-circuits, so
                    // IsPointerOverEntities is not called and the list holds only the proximity
                    // entity added below.
                    if (!isUsingGamepad && (triggeredInteractClosestCanInteractWith || (!comps.worldStatePhysicsRo.IsPointerOverUI(comps.input, worldController.GetEventSystem(), IgnorePointerOverUI.None) && comps.worldStatePhysicsRo.IsPointerOverEntities(comps.input, worldController.GetCamera(), entitiesUnderPointer))))
                    {
                        if (triggeredInteractClosestCanInteractWith)
                        {
                            // Makes the proximity entity a candidate so the shared loop below
                            // handles it like a pointer hit.
                            entitiesUnderPointer.Add(closestProximityEntity);
                            if (comps.input.HasInput(GameInputName.AGeneric))
                            {
                                // Enforce being able to 'A' button any entity goes to the world action for that entity.
                                comps.input.ConsumeInput(GameInputName.AGeneric);
                            }
                        }
                        
                        // The loop stops at the first interactable candidate, so this sort decides
                        // which overlapping entity wins.
                        entitiesUnderPointer.Sort((EntityHandle lhs, EntityHandle rhs) => 
                            SelectionHelper.SortEntityMouseInteractionPriority(comps.entityDbRo,
                                comps.pickupDbRo, lhs, rhs));

                        foreach (var entityUnderPointer in entitiesUnderPointer)
                        {
                            // Entities that no longer exist and the local unit itself are never
                            // candidates.
                            if (!comps.entityDbRo.GetHasEntity(entityUnderPointer) || entityUnderPointer == entityHandle)
                            {
                                continue;
                            }

                            // Loot already waiting to be picked up is skipped so it is not
                            // selected twice.
                            if (comps.interactableState.pendingLootPickUps.Contains(entityUnderPointer))
                            {
                                continue;
                            }

                            var entityType = comps.entityDbRo.GetEntityType(entityUnderPointer, true);
                            bool canInteractWithEntityUnderPointer = false;
                            switch (entityType)
                            {
                                case EntityType.Loot:
                                    // Needs loot filtering to show it and its loot controller to
                                    // allow interaction; a missing controller counts as false.
                                    canInteractWithEntityUnderPointer =
                                        LootFilterHelper.ShouldLootBeVisibleToPlayer(entityHandle, entityUnderPointer,
                                            comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary) && 
                                        comps.unityEntitiesRo.GetWorldLootControllerRo(entityUnderPointer)?.CanInteract == true;
                                    break;
                                case EntityType.Pickup:
                                    canInteractWithEntityUnderPointer =
                                        PickupHelper.CanActivatePickup(entityHandle, entityUnderPointer,
                                            comps.pickupDbRo, comps.unitCombatDbRo,
                                            comps.combatZoneDbRo) && comps.unityEntitiesRo.GetWorldPickupController(entityUnderPointer)?.CanInteract == true;
                                    break;
                                case EntityType.Unit:
                                    canInteractWithEntityUnderPointer = UnitCombatDBHelper.GetUnitIsVisible(
                                        entityUnderPointer, comps.unitCombatDbRo);
                                    break;
                                case EntityType.Interactable:
                                    canInteractWithEntityUnderPointer =
                                        InteractableHelper.TryGetCanInteractInCurrentState(entityUnderPointer,
                                            entityHandle, comps.interactableDbRo, comps.assetLibrary,
                                            out var _);
                                    // A viewer that supports interaction has the final say once
                                    // the state check has passed.
                                    if (canInteractWithEntityUnderPointer && comps.viewersDb.TryGetViewer<IDataViewerSupportsInteraction>(entityUnderPointer, out var supports))
                                    {
                                        canInteractWithEntityUnderPointer = supports.CanInteract;
                                    }
                                    break;
                                case EntityType.Decoration:
                                    break;
                            }

                            if (!isUsingGamepad)
                            {
                                // Any previous hover is ended for each candidate examined, so
                                // while the pointer stays on one entity each frame sends an
                                // un-hover and then a fresh hover for it.
                                if (comps.runSim.lastHovered != EntityHandle.InvalidEntity)
                                {
                                    comps.eventDB.AddEvent(EventInputHoverEntity.Create(entityHandle,
                                        comps.runSim.lastHovered, comps.runSim.lastHoveredType, false));
                                }

                                comps.runSim.lastHovered = EntityHandle.InvalidEntity;
                                comps.runSim.lastHoveredType = EntityType.None;
                            }

                            if (canInteractWithEntityUnderPointer)
                            {
                                if (!isUsingGamepad)
                                {
                                    if (comps.runSim.lastHovered != EntityHandle.InvalidEntity && comps.runSim.lastHovered != entityUnderPointer)
                                    {
                                        comps.eventDB.AddEvent(EventInputHoverEntity.Create(entityHandle,
                                        comps.runSim.lastHovered, comps.runSim.lastHoveredType, false));
                                        comps.runSim.lastHovered = EntityHandle.InvalidEntity;
                                        comps.runSim.lastHoveredType = EntityType.None;
                                    }

                                    if (comps.runSim.lastHovered == EntityHandle.InvalidEntity)
                                    {
                                        if (triggeredInteractClosest == false) // If triggering interact closest, the we just leave the current proximity target alone.
                                        {
                                            // Read before the hover takes over so the old
                                            // proximity target can be told it is no longer
                                            // available.
                                            var lastClosestProximityEntityHandle = comps.interactableState
                                                .currentClosestProximityEntityHandle;
                                            if (comps.interactableState.pendingInteraction.entityTarget ==
                                                entityUnderPointer)
                                            {
                                                // no op, this gets handled in InteractSystem
                                            }
                                            else if (comps.interactableState.pendingLootPickUps.Contains(entityUnderPointer))
                                            {
                                                // no op, this gets handled in InteractSystem
                                            }
                                            else
                                            {
                                                // A mouse hover takes the place of the proximity
                                                // target: the unavailable event goes onto the event
                                                // queue and is also sent straight to the old
                                                // target's viewer.
                                                comps.interactableState.currentClosestMouseHoveredEntity =
                                                    entityUnderPointer;
                                                if (lastClosestProximityEntityHandle.IsValid)
                                                {
                                                    var ev =
                                                        EventOnProximityInteractUnavailable
                                                            .Create(entityHandle,
                                                                lastClosestProximityEntityHandle);
                                                    comps.events.AddEvent(ev);
                                                    comps.interactableState.currentClosestProximityEntityHandle =
                                                        EntityHandle.InvalidEntity;
                                                    // This needs to trigger some event down the line so we can update animations accordingly.
                                                    if (comps.viewersDb.TryGetViewer(
                                                        lastClosestProximityEntityHandle,
                                                        out IDataViewerEntityGeneral dataViewer))
                                                    {
                                                        dataViewer.NotifyEcsEvent(ev, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                                                    }
                                                }

                                                // Hover events go to eventDB, while the proximity
                                                // event above went through comps.events.
                                                comps.eventDB.AddEvent(EventInputHoverEntity.Create(entityHandle,
                                                    entityUnderPointer, entityType, true));
                                                
                                                comps.runSim.lastHovered = entityUnderPointer;
                                                comps.runSim.lastHoveredType = entityType;
                                            }
                                        }
                                    }
                                }

                                // At most one action fires per frame, in this order: consume item,
                                // interact closest, click or Info, then ping; each consumes its
                                // own input so it is not handled again.
                                bool isGamepadInfoButtonSelected = comps.input.HasInput(GameInputName.Info);
                                bool canPingOn = !isUsingGamepad && comps.input.HasInput(GameInputName.PingClickDown);
                                if (comps.input.HasInput(GameInputName.ConsumeItemClickDown))
                                {
                                    HandleInputConsumeItem(entityUnderPointer, comps);
                                    // The local move target is set first, then the event is raised
                                    // for other systems.
                                    comps.eventDB.AddEvent(EventInputConsumeItem.Create(comps.network.LocalEntityHandle, entityUnderPointer));
                                    comps.input.ConsumeInput(GameInputName.ConsumeItemClickDown);
                                }
                                else if (triggeredInteractClosestCanInteractWith)
                                {
                                    if (closestProximityEntity.IsValid)
                                    {
                                        // The proximity entity is selected instead of the pointer
                                        // candidate, and the event marks it as an interact-closest
                                        // selection.
                                        HandleInputSelectEntity(closestProximityEntity, false, comps);
                                        comps.eventDB.AddEvent(EventInputSelectEntity.Create(entityHandle,
                                            closestProximityEntity, false, true));
                                    }

                                    comps.input.ConsumeInput(GameInputName.InteractClosest);
                                }
                                else if (mouseDownTriggered || isGamepadInfoButtonSelected)
                                {
                                    // The Info flag is passed as rightClickTriggered, so it works
                                    // while targeting or with movement locked.
                                    HandleInputSelectEntity(entityUnderPointer, isGamepadInfoButtonSelected, comps);
                                    comps.input.ConsumeInput(GameInputName.WorldClickDown);
                                    comps.eventDB.AddEvent(EventInputSelectEntity.Create(entityHandle,
                                        entityUnderPointer, isGamepadInfoButtonSelected, false));
                                }
                                else if (canPingOn)
                                {
                                    comps.eventDB.AddEvent(EventInputPingTargetEntity.Create(entityHandle, entityUnderPointer, true));
                                    comps.input.ConsumeInput(GameInputName.PingClickDown);
                                }

                                // Only the first interactable candidate in sorted order is hovered
                                // or acted on.
                                didHover = true;
                                break;
                            }
                        }
                    }

                    // Nothing interactable under the pointer: the hover is ended and a click or
                    // ping may go to the ground instead.
                    if (!didHover)
                    {
                        if (comps.runSim.lastHovered != EntityHandle.InvalidEntity)
                        {
                            comps.eventDB.AddEvent(EventInputHoverEntity.Create(entityHandle, comps.runSim.lastHovered,
                                comps.runSim.lastHoveredType, false));
                            comps.runSim.lastHovered = EntityHandle.InvalidEntity;
                            comps.runSim.lastHoveredType = EntityType.None;
                        }

                        // We allow the ability to ping the ground for easy ping of a ground location.
                        if (!isUsingGamepad)
                        {
                            if (mouseDownTriggered || comps.input.HasInput(GameInputName.PingClickDown))
                            {
                                // A ground ping needs no targeting, no UI under the pointer and a
                                // valid world position under it.
                                if (!comps.targeting.GetIsTargeting() &&
                                    !comps.worldStatePhysicsRo.IsPointerOverUI(comps.input,
                                        worldController.GetEventSystem(), IgnorePointerOverUI.None) &&
                                    comps.worldStatePhysicsRo.GetPointerPositionInWorld(comps.input,
                                        worldController.GetCamera(), out var pointerWorldPosition))
                                {
                                    if (mouseDownTriggered)
                                    {
                                        // Disable clicking to select world position.  It will still try to move
                                    }
                                    else if (comps.input.HasInput(GameInputName.PingClickDown))
                                    {
                                        // HandleInputPingWorldPosition turns this event into a
                                        // world command, since it is created with the local entity
                                        // as source and marked as instigator.
                                        comps.eventDB.AddEvent(
                                            EventInputPingWorldPosition.Create(comps.network.LocalEntityHandle,
                                                pointerWorldPosition, true));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the mouse-hovered entity when it is an interactable, pickup or loot that is in
        /// proximity range and usable; otherwise it returns the current proximity target unchanged,
        /// which may be invalid.
        /// </summary>
        private static EntityHandle GetProximityEntity(Components comps, EntityHandle interactableUnderMouse, EntityHandle localPlayerUnitHandle)
        {
            var closestProximityEntity = comps.interactableState.currentClosestProximityEntityHandle;
            if (interactableUnderMouse.IsValid && 
                comps.entityDbRo.GetHasEntity(interactableUnderMouse))
            {
                var entityType = comps.entityDbRo.GetEntityType(interactableUnderMouse, true);
                switch (entityType)
                {
                    case EntityType.Interactable:
                        // Requires both a successful state lookup and an interact result of true,
                        // plus being in range.
                        if (InteractableHelper.TryGetCanInteractInCurrentState(interactableUnderMouse,
                                localPlayerUnitHandle,
                                comps.interactableDbRo, comps.assetLibrary,
                                out var canInteract) && canInteract &&
                            WorldEngineHelper.AreEntitiesWithinProximityInteractRange(localPlayerUnitHandle,
                                interactableUnderMouse, EntityType.Interactable,
                                comps.worldStateRo, comps.assetLibrary,
                                out _))
                        {
                            closestProximityEntity = interactableUnderMouse;
                        }

                        break;
                    case EntityType.Pickup:
                        if (PickupHelper.CanActivatePickup(localPlayerUnitHandle, interactableUnderMouse,
                                comps.pickupDbRo, comps.unitCombatDbRo, comps.combatZoneDbRo) &&
                            WorldEngineHelper.AreEntitiesWithinProximityInteractRange(localPlayerUnitHandle,
                                interactableUnderMouse,
                                EntityType.Pickup, comps.worldStateRo, comps.assetLibrary, out _))
                        {
                            closestProximityEntity = interactableUnderMouse;
                        }

                        break;
                    case EntityType.Loot:
                        // Loot only needs to be in range here; visibility is checked later when it
                        // becomes a candidate.
                        if (WorldEngineHelper.AreEntitiesWithinProximityInteractRange(localPlayerUnitHandle,
                                interactableUnderMouse,
                                EntityType.Loot, comps.worldStateRo, comps.assetLibrary, out _))
                        {
                            closestProximityEntity = interactableUnderMouse;
                        }

                        break;
                }
            }
            
            return closestProximityEntity;
        }
        
        /// <summary>
        /// If the ability data cannot be found in the asset library, the handle is kept and no
        /// event is sent.
        /// </summary>
        private static void UpdateActivatedAbilityState(Components comps)
        {
            // This is client-side verification that can be used for UI responsiveness, but isn't enough to count as verification.
            if (comps.runSim.SelectedAbilityHandle.IsValid)
            {
                // We don't have access to this from the AbilityComponent data unfortunately..
                if (comps.abilityDbRo.TryGetAbilityInUseDataId(comps.network.LocalEntityHandleInWorld,
                    comps.runSim.SelectedAbilityHandle, out var abilityUsedDataId, false))
                {
                    if (comps.assetLibrary.TryGetData<AbilityData>(abilityUsedDataId, out var data))
                    {
                        if (!UnitResourceDBHelper.CanPlayAbility(data, comps.runSim.SelectedAbilityHandle,
                                comps.abilityDbRo, comps.unitResourceDbRo, comps.unitCombatDbRo, comps.network.LocalEntityHandleInWorld, out _))
                        {
                            // A deactivate event is raised and the handle cleared together, so UI
                            // listeners and State agree.
                            comps.events.AddEvent(EventAbilityDeactivate.Create(true));
                            comps.runSim.SelectedAbilityHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
                        }
                    }
                }
                else
                {
                    Log.Warning(LogGroups.Gameplay, $"Ability in use not found in AbilityInUseDB. Deactivating.");
                    comps.events.AddEvent(EventAbilityDeactivate.Create(true));
                    comps.runSim.SelectedAbilityHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
                }
            }
        }
        
        /// <summary>
        /// Drains the whole queue each frame. When the network manager is null the packages are
        /// still dequeued and are not sent.
        /// </summary>
        private void SendQueuedCommandFramePackages(WorldClient worldClient, NetworkClientManager networkManger)
        {
            CommandFramePackage commandFramePackage = null;
            while ((commandFramePackage = worldClient.GetQueuedCommandFramePackage()) != null)
            {
                // Convert to minimized client version to send.
                CommandFramePackageMinimized minimized = commandFramePackage.ConvertToMinimized(worldClient.GetMostRecentInputStateAckByClient());
                networkManger?.SendMessage(minimized);
            }
        }
        
        /// <summary>
        /// Same draining pattern as command packages, for other queued messages to the server.
        /// </summary>
        private void SendQueuedMessages(WorldClient worldClient, NetworkClientManager networkManger)
        {
            IFlatBufferMessageData dataToSend = null;
            while ((dataToSend = worldClient.GetQueuedMessageToServer()) != null)
            {
                networkManger?.SendMessage(dataToSend);
            }
        }
        
        /// <summary>
        /// Movement lock events only toggle the flag that UpdateInWorld and the select helpers
        /// check.
        /// </summary>
        private void HandleOnMovementLocked(EventOnMovementLocked ev, bool wasQueued, Components comps)
        {
            comps.runSim.IsMovementInputLocked = true;
        }

        private void HandleOnMovementUnlocked(EventOnMovementUnlocked ev, bool wasQueued, Components comps)
        {
            comps.runSim.IsMovementInputLocked = false;
        }

        /// <summary>
        /// Arms the ability so it is passed in the InputState and checked each frame by
        /// UpdateActivatedAbilityState.
        /// </summary>
        private void HandleAbilityActivate(EventAbilityActivate ev, bool wasQueued, Components comps)
        {
            comps.runSim.SelectedAbilityHandle = ev.AbilityHandle;
        }

        private void HandleAbilityDeactivate(EventAbilityDeactivate ev, bool wasQueued, Components comps)
        {
            comps.runSim.SelectedAbilityHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
        }

        /// <summary>
        /// Cancelled targeting disarms the ability the same way an explicit deactivate does.
        /// </summary>
        private void HandleTargetingCleared(EventTargetingCleared ev, bool wasQueued, Components comps)
        {
            comps.runSim.SelectedAbilityHandle = WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid;
        }

        /// <summary>
        /// Feedback and chat flags are copied into every InputState while the screens are open.
        /// </summary>
        private void HandleOpenFeedbackScreen(EventOpenFeedbackScreen ev, bool wasQueued, Components comps)
        {
            comps.runSim.FeedbackScreenOpened = true;
        }

        private void HandleCloseFeedbackScreen(EventCloseFeedbackScreen ev, bool wasQueued, Components comps)
        {
            comps.runSim.FeedbackScreenOpened = false;
        }

        private void HandleOpenChatScreen(EventOpenChatScreen ev, bool wasQueued, Components comps)
        {
            comps.runSim.ChatScreenOpened = true;
        }

        private void HandleCloseChatScreen(EventCloseChatScreen ev, bool wasQueued, Components comps)
        {
            comps.runSim.ChatScreenOpened = false;
        }

        /// <summary>
        /// Ping handlers buffer a world command only for the local unit's own pings marked as
        /// instigator; all other pings are ignored.
        /// </summary>
        private void HandleInputPingWorldPosition(EventInputPingWorldPosition ev, bool wasQueued, Components comps)
        {
            if (ev.SourceEntityHandle == comps.network.LocalEntityHandle)
            {
                if (ev.WasInstigator)
                {
                    comps.worldClient.BufferWorldCommand(new WorldCommandPingWorldPosition(ev.SourceEntityHandle, ev.WorldPosition));
                }
            }
        }

        private void HandleInputPingAbilityHotbar(EventInputPingAbilityHotbar ev, bool wasQueued, Components comps)
        {
            if (ev.SourceEntityHandle == comps.network.LocalEntityHandle)
            {
                if (ev.WasInstigator)
                {
                    comps.worldClient.BufferWorldCommand(new WorldCommandPingAbilityHotbar(ev.SourceEntityHandle, ev.AbilityHandle));
                }
            }
        }

        private void HandleInputPingInventoryHotbar(EventInputPingInventoryHotbar ev, bool wasQueued, Components comps)
        {
            if (ev.SourceEntityHandle == comps.network.LocalEntityHandle)
            {
                if (ev.WasInstigator)
                {
                    comps.worldClient.BufferWorldCommand(new WorldCommandPingInventoryHotbar(ev.SourceEntityHandle, ev.ItemHandle));
                }
            }
        }
        
        /// <summary>
        /// Pinging yourself does nothing. Pinging shareable loot buffers a share command before the
        /// ping command.
        /// </summary>
        private void HandleInputPingTargetEntity(EventInputPingTargetEntity ev, bool wasQueued, Components comps)
        {
            if (ev.SourceEntityHandle == comps.network.LocalEntityHandle)
            {
                if (ev.WasInstigator && ev.SourceEntityHandle != ev.TargetEntityHandle)
                {
                    // A target missing from the entity DB counts as None, so it is pinged but
                    // never shared.
                    var entityType = comps.entityDbRo.GetHasEntity(ev.TargetEntityHandle) ? comps.entityDbRo.GetEntityType(ev.TargetEntityHandle, true) : EntityType.None;
                    if (entityType == EntityType.Loot && InventoryDBHelper.CanShareLoot(comps.network.LocalEntityHandle, ev.TargetEntityHandle, comps.worldStateRo.GetLootDBRo()))
                    {
                        comps.worldClient.BufferWorldCommand(new WorldCommandShareLoot(ev.SourceEntityHandle, ev.TargetEntityHandle));
                    }
                    comps.worldClient.BufferWorldCommand(new WorldCommandPingTargetEntity(ev.SourceEntityHandle, ev.TargetEntityHandle));
                }
            }
        }

        /// <summary>
        /// Stops listening once the movement settings resource has been registered and found;
        /// Update may already have filled it by polling.
        /// </summary>
        private void HandleEventResourceRegistered(EventResourceRegistered ev, bool wasQueued, Components comps)
        {
            if (ev.IsRegistering() && ev.GetResourceName() == "ClientOnlyMovementSettings")
            {
                var resource = comps.resourcesRo.GetResource<ClientOnlyMovementSettings>("ClientOnlyMovementSettings");
                if (resource != null)
                {
                    comps.clientOnlyMovementSettings = resource;
                    comps.runSim.EventHandlers.Unsubscribe<EventResourceRegistered>(comps.events);
                }
            }
        }

        /// <summary>
        /// Frame times in milliseconds; samples are skipped while the loading screen is open.
        /// </summary>
        private void UpdateEstimatedFramerate(Components comps)
        {
            if (!comps.screens.IsScreenOpen(ScreenName.Loading))
            {
                comps.runSim.EstimatedFramerate.AddValue(UnityTime.Time.deltaTime * 1000.0f);
            }
        }

        /// <summary>
        /// Tells the client each frame whether the loading screen is covering the world.
        /// </summary>
        private void UpdateIsBehindLoadingScreen(Components comps)
        {
            comps.worldClient.SetIsBehindLoadingScreen(comps.screens.IsScreenOpen(ScreenName.Loading));
        }
        
        private void UpdateDesyncState(Components comps, GameState gameState)
        {
            // If a desync happens in WorldTransitionOut, there's not a lot we can do even if we performed a Verify check.
            if (gameState == GameState.World || gameState == GameState.WorldTransitionIn || gameState == GameState.EndRun || gameState == GameState.EndRunTransitionIn)
            {
                // Detection only runs from NotIn, so a desync is reported at most once until
                // OnLeaveWorld clears the state.
                if (comps.runSim.DesyncState.State == DesyncStateType.NotIn)
                {
                    if (comps.worldClient.TryGetLatestDesyncData(out var latestDesync))
                    {
                        // Recorded before the dialog opens so that later frames skip detection and
                        // start waiting for the server reply.
                        comps.runSim.DesyncState.SetDetected(latestDesync.GetFrameDesync());
                        // Offline play gets a plain dialog; online play gets one with verify and
                        // describe options.
                        if (comps.offlineRo.IsOfflineMode())
                        {
                            ErrorUtil.GoToErrorState(comps.events.GetEventDB(), DialogType.RunSim_DesyncFromGameServersOffline, false, false, false);
                        }
                        else
                        {
                            // These values are captured into locals so the dialog callbacks use
                            // them when they run later.
                            string linkForDataButton = comps.runSim.VerifyDataURL;
                            var events = comps.events;
                            ErrorUtil.GoToErrorState(comps.events.GetEventDB(), DialogType.RunSim_DesyncFromGameServers, false, false, false,
                                setDialogParams: new SimpleDialogScreenVisual.OpenParams
                                {
                                    titleDialogType = DialogType.RunSim_DesyncFromGameServers,
                                    button1Option = DialogOptionType.HowToVerify,
                                    button2Option = DialogOptionType.Skip,
                                    button1Callback = () =>
                                    {
                                        // Opens the verify page and then returns to the main menu.
                                        Application.OpenURL(linkForDataButton);
                                        events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
                                    },
                                    button2Callback = () =>
                                    {
                                        // Skip does not leave at once: it opens a second dialog
                                        // offering to describe the desync, where Describe opens
                                        // the feedback screen and Skip returns to the main menu.
                                        events.AddEvent(EventScreenOpen.Create(ScreenName.GeneralDialog, new SimpleDialogScreenVisual.OpenParams
                                        {
                                            titleDialogType = DialogType.RunSim_DescribeDesyncRequest,
                                            button1Option = DialogOptionType.Describe,
                                            button2Option = DialogOptionType.Skip,
                                            button1Callback = () =>
                                            {
                                                events.AddEvent(EventScreenOpen.Create(ScreenName.Feedback, new FeedbackScreen.OpenParams(true)));
                                                events.AddEvent(EventOpenFeedbackScreen.Create());
                                                // The feedback screen is also registered as a
                                                // gamepad UI layer and flagged as open in State.
                                                events.AddEvent(EventGamepadUILayerAdded.Create(ScreenName.Feedback));
                                            },
                                            button2Callback = () =>
                                            {
                                                events.AddEvent(EventSetGameState.Create(new GameStateAndParams(GameState.MainMenu, GameStateParamsNone.ImmutableInst)));
                                            },
                                            escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2,
                                        }));
                                    },
                                    escapeHotkeyAction = SimpleDialogScreenVisual.EscapeHotkeyAction.Button2,
                                });
                        }
                    }
                }
            }

            // Runs in any game state, so a reply can still be matched after leaving the world
            // states, until OnLeaveWorld clears the state.
            if (comps.runSim.DesyncState.State == DesyncStateType.Detected)
            {
                ServerMessageDesyncReply reply = null;
                // Every pending desync reply is consumed. A reply for another frame is dropped,
                // and after the first match the state is Reported, so later replies in the loop
                // are dropped too.
                while ((reply = comps.network.NetworkManager?.CheckForServerMessage<ServerMessageDesyncReply>(FbServerMessageType.FbServerMessageDesyncReply)) != null)
                {
                    if (comps.runSim.DesyncState.State == DesyncStateType.Detected && reply.GetDesyncFrame() == comps.runSim.DesyncState.Frame)
                    {
                        comps.runSim.DesyncState.SetReported(reply.GetDesyncReport());
                        comps.events.AddEvent(EventOnServerDesyncReply.Create());
                        var sb = new System.Text.StringBuilder();
                        // The report and frame are sent to error tracking as a DesyncException and
                        // also logged.
                        sb.AppendLine($"Desync on command frame [DDI] {reply.GetDesyncFrame()} with server {comps.network.CurrentPlayerSessionId}:");
                        sb.AppendLine(reply.GetDesyncReport());
                        comps.errorTracking.HandleExceptionTracking(new DesyncException(sb.ToString()));
                        Log.Error(LogGroups.Networking, reply.GetDesyncReport());
                    }
                }
            }
        }

        /// <summary>
        /// Opens the dialog once for the first severe error that is not a desync, since desyncs
        /// have their own dialog; the flag is never reset by Clear, so it shows once per State
        /// lifetime.
        /// </summary>
        private void HandleExceptionDialog(Components comps)
        {
            if (comps.errorTracking.FirstError.IsSevere() && comps.errorTracking.FirstError.type != ErrorReportedType.Desync)
            {
                if (!comps.runSim.HasShownExceptionDialog)
                {
                    comps.runSim.HasShownExceptionDialog = true;
                    comps.events.AddEvent(EventScreenOpen.Create(ScreenName.DesyncDialog, new DesyncDialogScreen.OpenParams(false, comps.errorTracking.FirstError.message)));
                } 
            }
        }
    }
}
