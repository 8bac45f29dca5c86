/*
 * Builds the client's single state object and drives the gameplay systems against it from two
 * entry points. Initialize runs once: it records the main-thread and Unity context markers,
 * publishes the instance through Inst, registers every system in the shared SystemsState and
 * initializes them in one call. Update runs every frame inside the same thread context. It drains
 * queued continuations, then stops early after deinitialization or shuts down on the ShutDown game
 * state. Otherwise it calls each system's Update in a fixed order that differs from the
 * registration order, and ends by flushing input and expiring events and pooled world changes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Holds the systems and the application state, and updates the systems in sequence.
    /// ClientApp is the root of the client.
    /// </summary>
    public sealed class ClientApp
    {
        private readonly ClientApplicationState _applicationState = new(); //The main singular state of the client. All gameplay systems are pure functions that take in ClientApplicationState and manipulate parts of ClientApplicationState
        
        // The client has multiple entry points in a clear ordering
        //
        // 1 - ClientApp.Initialize()
        //     - Systems set up themselves on the `_applicationState`
        //     - Only runs on application start
        //
        // 2 - ClientApp.Update()
        //     - As game systems update they manipulate _applicationState
        //     - Named `Update()` so engineers understand that it's impact is
        //       scoped between Unity main loops of `Update()`
        //
        // Holds data, systems, and other wiring for app/game bootstrapping in an ordered system
        private readonly AppStartupSystem _appStartupSystem = new();
        private readonly InputSystem _inputSystem = new();
        private readonly SceneSystem _sceneSystem = new();
        private readonly ResourceRegistrySystem _resourceRegistrySystem = new();
        private readonly LoadWorldSystem _loadWorldSystem = new();
        private readonly AppEventSystem _appEventSystem = new();
        private readonly BindAppToSceneSystem _bindAppToSceneSystem = new();
        private readonly GameFsmSystem _gameFsmSystem = new();
        private readonly NetworkSystem _networkSystem = new();
        private readonly RunSimSystem _runSimSystem = new();
        private readonly CreateUnityEntitiesSystem _createUnityEntitiesSystem = new();
        private readonly EventOrchestrationSystem _eventOrchestrationSystem = new();
        private readonly UpdateEquipmentVisualsSystem _updateEquipmentVisualsSystem = new();
        private readonly UnitAnimationSystem _unitAnimationSystem = new();
        private readonly MovementSystem _movementSystem = new();
        private readonly InteractableSystem _interactableSystem = new();
        private readonly TargetingSystem _targetingSystem = new();
        private readonly CombatPreviewSystem combatPreviewSystem = new();
        private readonly AIIntentUISystem _aiIntentUISystem = new();
        private readonly ChanneledStatusEffectUISystem _channeledStatusEffectUISystem = new();
        private readonly CameraSystem _cameraSystem = new();
        private readonly ViewsSystem _viewsSystem = new();
        private readonly ScreenSystem _screenSystem = new();
        private readonly VisualEffectsSystem _visualEffectsSystem = new();
        private readonly CharacterCustomizationSystem _characterCustomizationSystem = new();
        /// <summary>
        /// Created by a platform helper and typed only as IEcsSystem, so ClientApp reaches it only
        /// through AddSystem and Update; its state object is also built per platform in
        /// ClientApplicationState.
        /// </summary>
        private readonly IEcsSystem _playerAccountSystem = PlayerAccountSystemHelper.CreateSystemForPlatform();
        private readonly MessagingSystem _messagingSystem = new();
        private readonly ChunkLoadSystem _chunkLoadSystem = new();
        private readonly StageEditorToolsSystem _stageEditorToolsSystem = new();
        private readonly PartySystem _partySystem = new();
        /// <summary>
        /// Same per-platform pattern as the player account system; it is registered right after
        /// startup, yet updated late in each frame, after the stage editor tools.
        /// </summary>
        private readonly IEcsSystem _platformSystem = PlatformSystemHelper.CreateSystemForPlatform();
        private readonly PreferencesSystem _preferencesSystem = new();
        private readonly AudioSystem _audioSystem = new();
        private readonly NpcDialogueSystem _npcDialogSystem = new();
        private readonly QuestSystem _questSystem = new();
        private readonly TutorialSystem _tutorialSystem = new();
        private readonly RunTrackingSystem _runTrackingSystem = new();
        private readonly GraphicsSettingsSystem _graphicsSettingsSystem = new();
        private readonly LocalizationSystem _localizationSystem = new();
        private readonly AutoplaySystem _autoplaySystem = new();
        private readonly SimPredictionSystem _simPredictionSystem = new();
        private readonly SaveGameSystem _saveGameSystem = new();
        private readonly ReplayClientAppSystem _replaySystem = new();
        private readonly OfflineModeSystem _offlineModeSystem = new();
        private readonly GamepadUIContextSystem _gamepadUIContextSystem = new();

        /// <summary>
        /// Assigned only inside Initialize, so it is null before the first Initialize call, and a
        /// second ClientApp that gets initialized replaces the first.
        /// </summary>
        public static ClientApp Inst { get; private set; }

        /// <summary>
        /// Runs once at application start, before any Update call; registering the systems here
        /// puts them in the SystemsState that InitializeSystems, and later DeinitializeSystems, act
        /// on.
        /// </summary>
        public void Initialize()
        {         
            // NOTE!!!
            // This may be an anti-pattern, but it may help you
            // fix a problem where "{0}" is not on the main thread."
            // Look at other code for `ComponentsUtil.InvokeOnMainThreadIfNeeded(() => `
            ThreadUtil.SetMainThread();
            // Both markers are recorded before the context scope opens and before any system is
            // registered or initialized, so main-thread checks made during initialization already
            // have them.
            ThreadUtil.SetUnityContext();
            
            // Declared with using var, so the context stays open until Initialize returns and also
            // covers InitializeSystems.
            using var ctx = new ThreadUtil.Context(ThreadUtil.ArtemisContext); // matches Update()

            // When initial game app starts this is only called once
            Inst = this;

            // INITIAL STATE
            _applicationState.Systems.AddSystem(_appStartupSystem);

            // Registration order here is independent of the per-frame order in Update, which calls
            // each system explicitly; adding a system needs both an AddSystem call here and an
            // Update call there, and _appStartupSystem is registered but receives no per-frame
            // Update from ClientApp.
            _applicationState.Systems.AddSystem(_platformSystem);
            _applicationState.Systems.AddSystem(_playerAccountSystem);
            _applicationState.Systems.AddSystem(_offlineModeSystem);
            _applicationState.Systems.AddSystem(_inputSystem);
            _applicationState.Systems.AddSystem(_chunkLoadSystem);
            _applicationState.Systems.AddSystem(_sceneSystem);
            _applicationState.Systems.AddSystem(_resourceRegistrySystem);
            _applicationState.Systems.AddSystem(_loadWorldSystem);
            _applicationState.Systems.AddSystem(_gameFsmSystem);
            // PRE-MAIN LOOP
            _applicationState.Systems.AddSystem(_appEventSystem);
            _applicationState.Systems.AddSystem(_bindAppToSceneSystem);
            _applicationState.Systems.AddSystem(_networkSystem);
            // MAIN LOOP
            _applicationState.Systems.AddSystem(_runSimSystem);
            _applicationState.Systems.AddSystem(_createUnityEntitiesSystem);
            _applicationState.Systems.AddSystem(_eventOrchestrationSystem);
            _applicationState.Systems.AddSystem(_updateEquipmentVisualsSystem);
            _applicationState.Systems.AddSystem(_unitAnimationSystem);
            _applicationState.Systems.AddSystem(_movementSystem);
            _applicationState.Systems.AddSystem(_interactableSystem);
            _applicationState.Systems.AddSystem(_targetingSystem);
            _applicationState.Systems.AddSystem(combatPreviewSystem);
            _applicationState.Systems.AddSystem(_aiIntentUISystem);
            _applicationState.Systems.AddSystem(_channeledStatusEffectUISystem);
            _applicationState.Systems.AddSystem(_cameraSystem);
            _applicationState.Systems.AddSystem(_viewsSystem);
            _applicationState.Systems.AddSystem(_screenSystem);
            _applicationState.Systems.AddSystem(_visualEffectsSystem);
            _applicationState.Systems.AddSystem(_characterCustomizationSystem);
            _applicationState.Systems.AddSystem(_messagingSystem);
            _applicationState.Systems.AddSystem(_stageEditorToolsSystem);
            _applicationState.Systems.AddSystem(_partySystem);
            _applicationState.Systems.AddSystem(_preferencesSystem);
            _applicationState.Systems.AddSystem(_audioSystem);
            _applicationState.Systems.AddSystem(_npcDialogSystem);
            _applicationState.Systems.AddSystem(_questSystem);
            _applicationState.Systems.AddSystem(_tutorialSystem);
            _applicationState.Systems.AddSystem(_runTrackingSystem);
            _applicationState.Systems.AddSystem(_graphicsSettingsSystem);
            _applicationState.Systems.AddSystem(_localizationSystem);
            _applicationState.Systems.AddSystem(_autoplaySystem);
            _applicationState.Systems.AddSystem(_simPredictionSystem);
            _applicationState.Systems.AddSystem(_saveGameSystem);
            _applicationState.Systems.AddSystem(_replaySystem);
            _applicationState.Systems.AddSystem(_gamepadUIContextSystem);

            // Called once, after every AddSystem, with the same state object that every later
            // Update passes to the systems.
            _applicationState.Systems.InitializeSystems(_applicationState);
        }

        /// <summary>
        /// Called once per Unity frame after Initialize; it relies on the thread markers and
        /// registered systems that Initialize set up.
        /// </summary>
        public void Update()
        {
            using var ctx = new ThreadUtil.Context(ThreadUtil.ArtemisContext);
            
            // Runs first in the frame and inside the Artemis context, so queued continuation work
            // is applied before any system reads the state this frame.
            ThreadUtil.InvokeContinuationActions();
            
            // have to check after the continuation actions incase they kicked off a deinitialize and we skip these frames
            if (_applicationState.Systems.deinitialized)
            {
                return;
            }
            
            // DEINIT LOOP - This provides a shutdown hook before any systems update
            if (_applicationState.GameFsm.GetGameState() == GameState.ShutDown)
            {
                // On ShutDown the systems are deinitialized and the method returns before any
                // system updates, so none runs against torn-down state that frame;
                // Application.Quit is ignored in the Unity editor, so the return is what ends the
                // frame's work there.
                _applicationState.Systems.DeinitializeSystems(_applicationState);
                Application.Quit();
                return;
            }

            // The FSM updates first so HandleNewGameState can fire enter-state methods for a new
            // state before any other system updates this frame.
            _gameFsmSystem.Update(_applicationState);
            HandleNewGameState();
            
            _graphicsSettingsSystem.Update(_applicationState);
            _inputSystem.Update(_applicationState);
            _chunkLoadSystem.Update(_applicationState);
            _sceneSystem.Update(_applicationState);
            _resourceRegistrySystem.Update(_applicationState);
            _loadWorldSystem.Update(_applicationState);
            _appEventSystem.Update(_applicationState);
            _bindAppToSceneSystem.Update(_applicationState);

            // Signal connections and ticket apprising - independent from data flow, but define/dictate whether sockets are available
            _playerAccountSystem.Update(_applicationState);
            // Network updates after the player account system, so it works with whatever account
            // state that system produced earlier in the same frame.
            _networkSystem.Update(_applicationState);
            combatPreviewSystem.Update(_applicationState);
            _gamepadUIContextSystem.Update(_applicationState);
            
            // This allows the UI to show the screen faster
            _screenSystem.Update(_applicationState);
            
            // csharpier-ignore-start - one data flow in terms of `GameState` & `DisplayState` - sim → visual-event orchestration → world bind → unit/VFX/UI (same update chain).
            _runSimSystem.Update(_applicationState);
            // Prediction runs immediately after the simulation step, before the visual effects and
            // orchestration systems update.
            _simPredictionSystem.Update(_applicationState);
            _visualEffectsSystem.Update(_applicationState);

            _eventOrchestrationSystem.Update(_applicationState);
            _characterCustomizationSystem.Update(_applicationState);
            _updateEquipmentVisualsSystem.Update(_applicationState);
            _unitAnimationSystem.Update(_applicationState);
            // Entity creation updates after equipment visuals and unit animation but before
            // movement, interactables and targeting, a different slot from its place in the
            // registration list.
            _createUnityEntitiesSystem.Update(_applicationState);
            _movementSystem.Update(_applicationState);
            _interactableSystem.Update(_applicationState);
            _targetingSystem.Update(_applicationState);
            _aiIntentUISystem.Update(_applicationState);
            _channeledStatusEffectUISystem.Update(_applicationState);
            _cameraSystem.Update(_applicationState);
            _partySystem.Update(_applicationState);
            _viewsSystem.Update(_applicationState);
            _messagingSystem.Update(_applicationState);
            _stageEditorToolsSystem.Update(_applicationState);

            // Platform, preferences, audio and content systems update after all world and UI
            // systems, so they see the state those systems left this frame.
            _platformSystem.Update(_applicationState);
            _preferencesSystem.Update(_applicationState);
            _audioSystem.Update(_applicationState);
            _npcDialogSystem.Update(_applicationState);
            _questSystem.Update(_applicationState);
            _tutorialSystem.Update(_applicationState);
            _runTrackingSystem.Update(_applicationState);
            _localizationSystem.Update(_applicationState);

            _autoplaySystem.Update(_applicationState);
            _replaySystem.Update(_applicationState);

            // Process any save state requests
            _saveGameSystem.Update(_applicationState);

            // Offline mode is the last regular system, after save handling and before the Unity
            // input flush.
            _offlineModeSystem.Update(_applicationState);
            // csharpier-ignore-end

            // MUST BE LAST
            _inputSystem.UpdateUnityInputSystem(_applicationState.Input);
            
            // Clean up expired events after all systems have processed them
            EventSystemUtil.CleanupEvents(_applicationState.EventSystemState, Time.frameCount);
            // Pooled world state changes are released only after every system and the event
            // cleanup have run, so no system in this frame updates after they are released.
            _applicationState.WorldClient.ReleaseExpiredWorldStateChangesFromPool();
        }
        
        /// <summary>
        /// Fires enter-state methods at most once per change of the current game state: if the FSM
        /// moves from A to B, the first call sees B differing from the last handled A, invokes B's
        /// enter methods and records B, and later calls do nothing until the state changes again.
        /// </summary>
        private void HandleNewGameState()
        {
            var gameFsm = _applicationState.GameFsm;
            var systems = _applicationState.Systems;
            
            if (gameFsm.gameStateCur != gameFsm.gameStateLastEnterHandled)
            {
                // The failure flag is forwarded unchanged, so enter methods receive it alongside
                // the new state.
                systems.InvokeEnterStateMethods(gameFsm.gameStateCur.gameState, _applicationState, gameFsm.didTransitionInFail);
                // Recorded only after the enter methods return; if one of them throws, the record
                // stays on the old state and the next frame invokes them again.
                gameFsm.gameStateLastEnterHandled = gameFsm.gameStateCur;
            }
        }

        /// <summary>
        /// Returns the live state object behind the read-only interface, not a copy, so values read
        /// through it keep changing as systems update.
        /// </summary>
        public ClientApplicationState.IReadonly GetStateRo_Debug()
        {
            return _applicationState;
        }

        /// <summary>
        /// Queues rather than binds: the event waits in EventSystemState for systems run during
        /// Update, and CleanupEvents at the end of a frame expires events by frame count.
        /// </summary>
        public void NotifyNeedsAppBinding(GameObject inst)
        {
            _applicationState.EventSystemState.AddEvent(EventNeedsAppBinding.Create(inst));
        }

        /// <summary>
        /// Borrows pooled component bundles for audio and then input; each using var disposes its
        /// bundle when the method ends, and audio is notified before input.
        /// </summary>
        public void OnApplicationFocus(bool focus)
        {
            using var audioComps = ComponentsUtil.GetCompsFromPool<AudioSystem.Components>(_applicationState, out var comps);
            _audioSystem.OnApplicationFocus(focus, comps);

            using var inputComps = ComponentsUtil.GetCompsFromPool<InputSystem.Components>(_applicationState, out var inputSystemComps);
            _inputSystem.OnApplicationFocus(focus, inputSystemComps);
        }

        /// <summary>
        /// Same pooled-components pattern as OnApplicationFocus, for a single audio call made
        /// outside the per-frame Update.
        /// </summary>
        public void StartBackgroundMusic()
        {
            using var comps = ComponentsUtil.GetCompsFromPool<AudioSystem.Components>(_applicationState, out var outComps);
            _audioSystem.StartBackgroundMusic(outComps);
        }
    }
}
