/*
 * Holds the client's state in one object that ClientApp creates once and passes to
 * InitializeSystems and to every system's Update. Most members are get-only properties created
 * with the object, so each sub-state lives as long as it does. The configs, AssetLibrary and
 * BuildNumber have setters and stay null until something assigns them. The getter methods return
 * those same live objects typed as narrower interfaces: read-only views, most of them gathered in
 * IReadonly, and request interfaces over the entity, orchestration, effects, audio and camera
 * states.
 */
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    /// <summary>
    /// The purpose of this is to store all 'state' in ClientApp. You can store logic state here that is
    /// meant to be read by particular systems. ClientApp
    /// encapsulates all of state to be referenced
    /// </summary>
    public class ClientApplicationState : ClientApplicationState.IReadonly
    {
        /// <summary>
        /// Initialized non-null, unlike BuildNumber, which stays null until assigned; both are
        /// writable here but read-only through IReadonly.
        /// </summary>
        public string CommitHash { get; set; } = "";
        /// <summary>
        /// ClientApp adds events here from NotifyNeedsAppBinding and clears expired ones with the
        /// frame count after each frame's systems have run.
        /// </summary>
        public LansaLix.EcsEventSystem.EventSystemState EventSystemState { get; } = new();
        /// <summary>
        /// ClientApp reads gameStateCur, gameStateLastEnterHandled and didTransitionInFail from
        /// this object to fire enter-state methods, writes the handled state back, and checks it
        /// for ShutDown each frame.
        /// </summary>
        public GameFsmSystem.State GameFsm { get; } = new();

        public UnityEngine.Time Time { get; } = new();
        /// <summary>
        /// ClientApp releases this object's expired pooled world state changes at the very end of
        /// each Update.
        /// </summary>
        public WorldClient WorldClient { get; } = new();

        public NetworkSystem.State Network { get; } = new();
        /// <summary>
        /// Passed directly to the input system's Unity flush, the last system call of each frame.
        /// </summary>
        public InputSystem.State Input { get; } = new();
        public MovementSystem.State Movement { get; } = new();
        public RunSimSystem.State RunSim { get; } = new();
        public TargetingSystem.State Targeting { get; } = new();
        public CombatPreviewSystem.State CombatPreviewState { get; } = new();
        /// <summary>
        /// These four configs have setters and no initializer, so they are null until assigned, and
        /// their Ro getters below return null until then.
        /// </summary>
        public BackendGameLiftConfig BackendGameLiftConfig { get; set; }
        public ServerConfig ServerConfig { get; set; }
        public ClientConfig ClientConfig { get; set; }
        public EnvironmentConfig EnvironmentConfig { get; set; }
        public ResourceRegistrySystem.State ResourceRegistry { get; } = new();
        public ClientAssetDB ClientAssetDB { get; } = new();
        public AppViewersDB AppViewersDB { get; } = new();
        public string BuildNumber { get; set; }
        // Access to (currently built) asset library
        public AssetLibrary AssetLibrary { get; set; }
        /// <summary>
        /// One object serves three roles: GetUnityEntitiesRo, GetUnityEntitiesSpawningRequest and
        /// GetUnityEntitiesRemovalRequest each return this same instance through a different
        /// interface.
        /// </summary>
        public CreateUnityEntitiesSystem.State UnityEntities { get; } = new();
        /// <summary>
        /// Exposed both read-only and as IScheduleRequest, again as the same instance.
        /// </summary>
        public EventOrchestrationSystem.State EventOrchestration { get; } = new();
        public UpdateEquipmentVisualsSystem.State EquipmentVisuals { get; } = new();
        public UnitAnimationSystem.State UnitAnimation { get; } = new();
        public ChunkLoadSystem.State Chunks { get; } = new();
        public SceneSystem.State Scenes { get; } = new();
        /// <summary>
        /// Built by the platform helper and typed by interface, matching the IEcsSystem that
        /// ClientApp gets from the same helper.
        /// </summary>
        public IPlayerAccountSystemState PlayerAccount { get; } = PlayerAccountSystemHelper.CreateSystemStateForPlatform();
        public MessagingSystem.State Messaging { get; } = new();
        public PartySystem.State Party { get; } = new();
        public ScreenSystem.State Screens { get; } = new();
        /// <summary>
        /// Shared between its read-only view and the IFxRequest returned by
        /// GetVisualEffectsStateRequest.
        /// </summary>
        public VisualEffectsSystem.State VisualEffectsState { get; } = new();
        public CharacterCustomizationSystem.State  CharacterCustomizationState { get; } = new();
        public LoadWorldSystem.State LoadWorld { get; } = new();
        /// <summary>
        /// ClientApp registers every system into this object, initializes and deinitializes them
        /// through it, and checks its deinitialized flag at the start of each frame's work.
        /// </summary>
        public SystemsState Systems { get; } = new();
        public InteractableSystem.State Interactables { get; } = new();
        /// <summary>
        /// Same per-platform construction as PlayerAccount, paired with the platform system
        /// ClientApp creates.
        /// </summary>
        public IPlatformSystemState Platform { get; } = PlatformSystemHelper.CreateSystemStateForPlatform();
        public PreferencesSystem.State Preferences { get; } = new();
        public ErrorTrackingState ErrorTracking { get; } = new();
        /// <summary>
        /// Handed out both read-only and as IAudioRequest, each time as this same instance.
        /// </summary>
        public AudioSystem.State AudioState { get; } = new();
        public NpcDialogueSystem.State NpcDialogueState { get; } = new();
        public QuestSystem.State QuestState { get; } = new();
        public TutorialSystem.State TutorialState { get; } = new();
        public RunTrackingSystem.State RunTrackingState { get; } = new();
        /// <summary>
        /// Like audio, returned both read-only and as ICameraRequest.
        /// </summary>
        public CameraSystem.State CameraState { get; } = new();
        public GraphicsSettingsSystem.State GraphicsSettings { get; } = new();
        public LocalizationSystem.State Localization { get; } = new();
        public AutoplaySystem.State Autoplay { get; } = new();
        public AIIntentUISystem.State AIIntentUISystem { get; } = new();
        public SimPredictionSystem.State SimPrediction { get; } = new();
        public SaveGameSystem.State SaveGame { get; } = new();
        public ReplayClientAppSystem.State ReplayClientAppSystem { get; } = new();
        public OfflineModeSystem.State OfflineMode { get; } = new();
        public GamepadUIContextSystem.State GamepadUIContextSystem { get; } = new();
        /// <summary>
        /// Created with the state and exposed only through GetAnalyticsIdentityRo.
        /// </summary>
        public AnalyticsIdentity AnalyticsIdentity { get; } = new();
        
        // platform custom systems
        public ISaveDirectory SaveDirectoryUtility { get; } = SaveDirectoryHelper.CreateSaveDirectoryUtilityForPlatform();
        /// <summary>
        /// Created per platform like the save directory above; neither save utility has a getter
        /// method or an IReadonly entry, so callers reach them through this class directly.
        /// </summary>
        public ISaveDataFileSystem SaveDataFileSystemUtility { get; } = SaveDataFileSystemHelper.CreateSaveDataFileSystemUtilityForPlatform();

        /// <summary>
        /// Each getter hands out the stored object itself, not a copy, so a caller holding the
        /// narrower interface sees later changes made through this class.
        /// </summary>
        public BackendGameLiftConfig.IReadonly GetBackendGameLiftConfigRo()
        {
            return BackendGameLiftConfig;
        }

        public ServerConfig.IReadonly GetServerConfigRo()
        {
            return ServerConfig;
        }

        public ClientConfig.IReadonly GetClientConfigRo()
        {
            return ClientConfig;
        }

        public EnvironmentConfig.IReadonly GetEnvironmentConfigRo()
        {
            return EnvironmentConfig;
        }

        public AssetLibrary GetAssetLibrary()
        {
            return AssetLibrary;
        }

        public EventSystemState.IReadonly GetEventSystemStateRo()
        {
            return EventSystemState;
        }

        public GameFsmSystem.State.IReadonly GetGameFsmRo()
        {
            return GameFsm;
        }

        public WorldClient.IReadonly GetWorldClientRo()
        {
            return WorldClient;
        }

        public NetworkSystem.State.IReadonly GetNetworkRo()
        {
            return Network;
        }

        public InputSystem.State.IReadonly GetInputRo()
        {
            return Input;
        }

        public MovementSystem.State.IReadonly GetMovementRo()
        {
            return Movement;
        }

        public RunSimSystem.State.IReadonly GetRunSimRo()
        {
            return RunSim;
        }

        public TargetingSystem.State.IReadonly GetTargetingRo()
        {
            return Targeting;
        }

        public CombatPreviewSystem.State.IReadonly GetCombatPreviewSystemStateRo()
        {
            return CombatPreviewState;
        }

        public ResourceRegistrySystem.State.IReadonly GetResourceRegistryRo()
        {
            return ResourceRegistry;
        }

        public ClientAssetDB.IReadonly GetClientAssetDBRo()
        {
            return ClientAssetDB;
        }

        public AppViewersDB.IReadonly GetAppViewersDBRo()
        {
            return AppViewersDB;
        }

        public CreateUnityEntitiesSystem.State.IReadonly GetUnityEntitiesRo()
        {
            return UnityEntities;
        }

        /// <summary>
        /// Not declared in IReadonly, so code holding only the read-only view cannot reach the
        /// spawning request.
        /// </summary>
        public CreateUnityEntitiesSystem.State.IControllerSpawningRequest GetUnityEntitiesSpawningRequest()
        {
            return UnityEntities;
        }

        public CreateUnityEntitiesSystem.State.IControllerRemovalRequest GetUnityEntitiesRemovalRequest()
        {
            return UnityEntities;
        }

        public EventOrchestrationSystem.State.IReadonly GetEventOrchestrationRo()
        {
            return EventOrchestration;
        }

        public EventOrchestrationSystem.State.IScheduleRequest GetEventOrchestrationScheduleRequest()
        {
            return EventOrchestration;
        }

        public UnitAnimationSystem.State.IReadonly GetUnitAnimationRo()
        {
            return UnitAnimation;
        }

        public SceneSystem.State.IReadonly GetScenesRo()
        {
            return Scenes;
        }

        public IPlayerAccountSystemStateReadonly GetPlayerAccountRo()
        {
            return PlayerAccount;
        }

        public MessagingSystem.State.IReadonly GetMessagingRo()
        {
            return Messaging;
        }

        public PartySystem.State.IReadonly GetPartyRo()
        {
            return Party;
        }

        public ScreenSystem.State.IReadonly GetScreensRo()
        {
            return Screens;
        }

        public VisualEffectsSystem.State.IReadonly GetVisualEffectsStateRo()
        {
            return VisualEffectsState;
        }

        public VisualEffectsSystem.State.IFxRequest GetVisualEffectsStateRequest()
        {
            return VisualEffectsState;
        }

        public CharacterCustomizationSystem.State.IReadonly GetCharacterCustomizationStateRo()
        {
            return CharacterCustomizationState;
        }

        public LoadWorldSystem.State.IReadonly GetLoadWorldRo()
        {
            return LoadWorld;
        }

        public SystemsState.IReadonly GetSystemsRos()
        {
            return Systems;
        }

        public InteractableSystem.State.IReadonly GetInteractablesRo()
        {
            return Interactables;
        }

        public IPlatformSystemStateReadonly GetPlatformRo()
        {
            return Platform;
        }

        public PreferencesSystem.State.IReadonly GetPreferencesRo()
        {
            return Preferences;
        }

        public ErrorTrackingState.IReadonly GetErrorTrackingRo()
        {
            return ErrorTracking;
        }

        /// <summary>
        /// GetAudioStateRo, like GetDialogueSystemRo and GetTutorialSystemRo, is public here but
        /// absent from IReadonly, so it needs the concrete type.
        /// </summary>
        public AudioSystem.State.IReadonly GetAudioStateRo()
        {
            return AudioState;
        }

        public AudioSystem.State.IAudioRequest GetAudioSystemRequest()
        {
            return AudioState;
        }

        public CameraSystem.State.IReadonly GetCameraStateRo()
        {
            return CameraState;
        }

        public CameraSystem.State.ICameraRequest GetCameraSystemRequest()
        {
            return CameraState;
        }

        public GraphicsSettingsSystem.State.IReadonly GetGraphicsSettingsRo()
        {
            return GraphicsSettings;
        }

        public LocalizationSystem.State.IReadonly GetLocalizationRo()
        {
            return Localization;
        }

        public AutoplaySystem.State.IReadonly GetAutoplayRo()
        {
            return Autoplay;
        }

        public AIIntentUISystem.State.IReadonly GetAIIntentSystemRo()
        {
            return AIIntentUISystem;
        }

        public SimPredictionSystem.State.IReadonly GetSimPredictionRo()
        {
            return SimPrediction;
        }

        public NpcDialogueSystem.State.IReadonly GetDialogueSystemRo()
        {
            return NpcDialogueState;
        }

        public TutorialSystem.State.IReadonly GetTutorialSystemRo()
        {
            return TutorialState;
        }

        public SaveGameSystem.State.IReadonly GetSaveGameRo()
        {
            return SaveGame;
        }

        public ChunkLoadSystem.State.IReadonly GetChunksRo()
        {
            return Chunks;
        }

        public OfflineModeSystem.State.IReadonly GetOfflineModeRo()
        {
            return OfflineMode;
        }

        public GamepadUIContextSystem.State.IReadonly GetGamepadUIContextSystemRo()
        {
            return GamepadUIContextSystem;
        }

        public AnalyticsIdentity.IReadonly GetAnalyticsIdentityRo()
        {
            return AnalyticsIdentity;
        }
        
        /// <summary>
        /// Read-only contract that ClientApp hands out through GetStateRo_Debug; it leaves out the
        /// request getters and some states that have no getter at all, such as QuestState and
        /// RunTrackingState.
        /// </summary>
        public interface IReadonly
        {
            /// <summary>
            /// Satisfied by the public auto-properties above, whose setters stay hidden behind this
            /// get-only view.
            /// </summary>
            string BuildNumber { get; }
            string CommitHash { get; }

            BackendGameLiftConfig.IReadonly GetBackendGameLiftConfigRo();
            ServerConfig.IReadonly GetServerConfigRo();
            ClientConfig.IReadonly GetClientConfigRo();
            EnvironmentConfig.IReadonly GetEnvironmentConfigRo();
            /// <summary>
            /// Unlike its neighbours, returns the concrete AssetLibrary rather than a read-only
            /// interface, so holders of this view get its full public surface.
            /// </summary>
            AssetLibrary GetAssetLibrary();
            EventSystemState.IReadonly GetEventSystemStateRo();
            GameFsmSystem.State.IReadonly GetGameFsmRo();
            WorldClient.IReadonly GetWorldClientRo();
            NetworkSystem.State.IReadonly GetNetworkRo();
            InputSystem.State.IReadonly GetInputRo();
            RunSimSystem.State.IReadonly GetRunSimRo();
            TargetingSystem.State.IReadonly GetTargetingRo();
            MovementSystem.State.IReadonly GetMovementRo();
            ResourceRegistrySystem.State.IReadonly GetResourceRegistryRo();
            ClientAssetDB.IReadonly GetClientAssetDBRo();
            AppViewersDB.IReadonly GetAppViewersDBRo();
            CreateUnityEntitiesSystem.State.IReadonly GetUnityEntitiesRo();
            EventOrchestrationSystem.State.IReadonly GetEventOrchestrationRo();
            CombatPreviewSystem.State.IReadonly GetCombatPreviewSystemStateRo();
            UnitAnimationSystem.State.IReadonly GetUnitAnimationRo();
            SceneSystem.State.IReadonly GetScenesRo();
            IPlayerAccountSystemStateReadonly GetPlayerAccountRo();
            MessagingSystem.State.IReadonly GetMessagingRo();
            PartySystem.State.IReadonly GetPartyRo();
            ScreenSystem.State.IReadonly GetScreensRo();
            VisualEffectsSystem.State.IReadonly GetVisualEffectsStateRo();
            CharacterCustomizationSystem.State.IReadonly GetCharacterCustomizationStateRo();
            LoadWorldSystem.State.IReadonly GetLoadWorldRo();
            /// <summary>
            /// Exposes the same SystemsState through which ClientApp registers, initializes and
            /// deinitializes systems.
            /// </summary>
            SystemsState.IReadonly GetSystemsRos();
            InteractableSystem.State.IReadonly GetInteractablesRo();
            IPlatformSystemStateReadonly GetPlatformRo();
            PreferencesSystem.State.IReadonly GetPreferencesRo();
            ErrorTrackingState.IReadonly GetErrorTrackingRo();
            CameraSystem.State.IReadonly GetCameraStateRo();
            GraphicsSettingsSystem.State.IReadonly GetGraphicsSettingsRo();
            LocalizationSystem.State.IReadonly GetLocalizationRo();
            AutoplaySystem.State.IReadonly GetAutoplayRo();
            AIIntentUISystem.State.IReadonly GetAIIntentSystemRo();
            SimPredictionSystem.State.IReadonly  GetSimPredictionRo();
            SaveGameSystem.State.IReadonly GetSaveGameRo();
            ChunkLoadSystem.State.IReadonly GetChunksRo();
            OfflineModeSystem.State.IReadonly GetOfflineModeRo();
            GamepadUIContextSystem.State.IReadonly GetGamepadUIContextSystemRo();
            AnalyticsIdentity.IReadonly GetAnalyticsIdentityRo();
        }
    }
}
