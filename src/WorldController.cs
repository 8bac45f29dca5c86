/*
 * Hosts the scene's world-facing references, spawns entity controllers under a shared world
 * container, and draws developer overlays. Start looks up the application binding and registers
 * the component under ResourceName once the binding reports it is bound. Start also caches the
 * camera components and builds the base label style. Update polls F-key cheats that flip the
 * public display flags. OnGUI pauses the replay while it draws three layers in a fixed order:
 * debug panels and per-entity labels, connection and desync warnings, then replay status. The
 * creation methods all instantiate under worldContainer, assign the entity handle, and then call
 * RegisterDataViewers, in that order. GUI styles are built lazily inside OnGUI and reused, and the
 * copy-to-clipboard popup keeps its state in fields across GUI passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Cinemachine;
using LansaLix.Ares;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using SharedSOs = LansaLix.Ares.SharedSOs;

namespace LansaLix
{
    /// <summary>
    /// Sealed MonoBehaviour whose serialized references must be wired in the inspector. Several
    /// methods dereference those references without a null check, so a prefab with empty slots
    /// throws or logs as soon as the matching feature is used.
    /// </summary>
    public sealed class WorldController : MonoBehaviour
    {
        /// <summary>
        /// The same key is used to register in Start and unregister in OnDestroy. Other code that
        /// looks this component up through the binding must use this exact string.
        /// </summary>
        public const string ResourceName = "WorldController";

        /// <summary>
        /// Start reads the Camera and CinemachineBrain from this transform's GameObject. If the
        /// transform is left empty, GetCamera and GetCameraBrain return null for the whole lifetime
        /// of the component.
        /// </summary>
        [SerializeField, AssertNotNull] private Transform cameraTransform;
        /// <summary>
        /// The framing transposer returned by GetLocalUnitCameraFramingTransposer is read from this
        /// camera and cached on first request.
        /// </summary>
        [SerializeField, AssertNotNull] private CinemachineVirtualCamera localUnitCamera;
        [SerializeField, AssertNotNull] private CinemachineVirtualCamera npcDialogueCamera;
        [SerializeField, AssertNotNull] private CinemachineClearShot npcShoulderOffsetCamera;
        [SerializeField, AssertNotNull] private FreeCameraArtemis debugFreeCamera;
        [SerializeField, AssertNotNull] private PlayerFollowCameraOptions playerCameraOptions;

        /// <summary>
        /// Parent for every controller spawned by the TryCreate methods. TryCreateController
        /// returns false without instantiating when this is null.
        /// </summary>
        [Space, SerializeField, AssertNotNull] private Transform worldContainer;
        /// <summary>
        /// Nothing in this class parents objects here; it is only handed out through
        /// GetWorldContainerFx.
        /// </summary>
        [SerializeField, AssertNotNull] private Transform worldContainerFx;

        [Space, SerializeField, AssertNotNull] private EventSystem eventSystem;

        /// <summary>
        /// Prefabs must have at least one MonoBehaviour class that implements IWorldUnitController.
        /// </summary>
        [SerializeField, AssertNotNull] private GameObject worldLocalPlayerUnitControllerContainerPrefab;
        /// <summary>
        /// Prefabs must have at least one MonoBehaviour class that implements IWorldUnitController.
        /// </summary>
        [SerializeField, AssertNotNull] private GameObject worldRemotePlayerUnitControllerContainerPrefab;
        /// <summary>
        /// Prefabs must have at least one MonoBehaviour class that implements IWorldUnitController.
        /// </summary>
        [SerializeField, AssertNotNull] private GameObject worldAIUnitControllerContainerPrefab;
        
        /// <summary>
        /// Prefabs must have at least one MonoBehaviour class that implements IWorldCombatZoneController.
        /// </summary>
        [Space, SerializeField, AssertNotNull] private List<GameObject> combatZonePrefabs;

        /// <summary>
        /// Kept so that OnDestroy unregisters from the same binding that Start registered with. It
        /// stays null when no binding was found, and both calls are then skipped.
        /// </summary>
        private ApplicationBinding appBinding;
        /// <summary>
        /// Filled only in Start and only when cameraTransform is set. The per-entity label code
        /// uses Camera.main instead of this field.
        /// </summary>
        private Camera cameraMain;
        private CinemachineBrain cameraBrain;
        /// <summary>
        /// Lazily filled by GetLocalUnitCameraFramingTransposer and left null until the first call.
        /// </summary>
        private CinemachineFramingTransposer cameraFramingTransposer;

        /// <summary>
        /// Start sets this to 20pt white text on a translucent black background. The network,
        /// animation, chunk and messaging panels all share it.
        /// </summary>
        private readonly GUIStyle displayGUIStyle = new GUIStyle(); //text style
        /// <summary>
        /// Uses the same 20pt white text as displayGUIStyle but has no background.
        /// DisplayDebugWarnings tints it per message through GUI.contentColor.
        /// </summary>
        private readonly GUIStyle displayGUIConnectionStyle = new GUIStyle(); //text style
        /// <summary>
        /// A 1x1 texture created in Start and stretched by the style to fill each label's rect.
        /// </summary>
        private Texture2D displayGUIStyleBackgroundTexture;

        /// <summary>
        /// These public flags can be flipped in the inspector. UpdateCheats also toggles the first
        /// four from F-keys in cheat builds, and any of them takes effect on the next OnGUI pass.
        /// </summary>
        [Space]
        //For Debug purposes only, not a player facing GUI
        public bool displayGUINetworkSim = false;
        public bool displayGUIClientAnim = false;
        public bool displayGUIChunkState = false;
        public bool displayGUIMessagingState = false;
        /// <summary>
        /// No hotkey toggles this flag. Something outside this class or the inspector turns it on,
        /// and the Close button in the JSON editor turns it off.
        /// </summary>
        public bool displayGUISetJsonPlayerState = false;

        /// <summary>
        /// Hack - this would be better as an event or other mechanism since GUI isn't in the game code, but we don't have a central application event system so this is the best we have right now
        /// </summary>
        public Action<string> triggerSetJsonPlayerState;

        /// <summary>
        /// Shared by every text panel in DisplayDebugInfo. Each panel clears it before appending,
        /// so text from one panel never leaks into the next one drawn in the same pass.
        /// </summary>
        private readonly StringBuilder debugStringBuilder = new StringBuilder();
        private Vector2 debugClientEventSequenceScrollPosition = Vector2.zero;
        /// <summary>
        /// The styles below are created on first use inside OnGUI, where GUI.skin can be read, and
        /// then reused on every later pass.
        /// </summary>
        private GUIStyle displayDesyncStyle;
        private GUIStyle displayAnimationTimeoutStyle;
        private GUIStyle replayStatusStyle;
        /// <summary>
        /// ShowAllHandles and HideAllHandles set exactly these eight flags. The dead-unit flags
        /// decide whether dead units get any label at all, including data and AI-state lines, not
        /// only handle numbers.
        /// </summary>
        public bool displayEnemyUnitHandles = false;
        public bool displayEnemyDeadUnitHandles = false;
        public bool displayFriendlyUnitHandles = false;
        public bool displayFriendlyDeadUnitHandles = false;
        public bool displayInteractableHandles = false;
        public bool displayLootHandles = false;
        public bool displayTotemHandles = false;
        public bool displayPickupHandles = false;

        /// <summary>
        /// These flags are not touched by ShowAllHandles or HideAllHandles. Each one adds a line
        /// showing the entity's data asset debug name to that entity's stacked labels.
        /// </summary>
        public bool displayEnemyUnitData = false;
        public bool displayFriendlyUnitData = false;
        public bool displayInteractableData = false;
        public bool displayLootData = false;
        public bool displayTotemData = false;
        public bool displayPickupData = false;

        /// <summary>
        /// displayInteractableStates and displayUnitAIStates each add one more line to the stacked
        /// labels of interactables and enemy units respectively.
        /// </summary>
        public bool displayInteractableStates = false;
        public bool displayUnitHitboxes = false;
        public bool displayUnitMoveCollision = false;
        public bool displayUnitAIStates = false;
        
        private GUIStyle unitDebugStyle;
        private GUIStyle interactableDebugStyle;
        private GUIStyle lootDebugStyle;
        private GUIStyle totemDebugStyle;
        private GUIStyle pickupDebugStyle;
        private GUIStyle jsonPlayerStateDebugBoxStyle;
        private GUIStyle jsonPlayerStateDebugTextStyle;
        private GUIStyle jsonPlayerStateDebugButtonStyle;

        /// <summary>
        /// Holds the text typed or pasted into the JSON editor. The text is kept while the editor
        /// is closed and is cleared only by the Clear button.
        /// </summary>
        private string jsonPlayerStateStringValue = string.Empty;
        private Vector2 jsonPlayerStateScrollValue = Vector2.zero;

        /// <summary>
        /// Static, so one assignment affects every instance. When false, DisplayDebugWarnings
        /// treats a recorded first error as not detected and draws no desync label.
        /// </summary>
        public static bool CanShowErrorMessage = true;

        /// <summary>
        /// GUILayout.Window identifies a window by this id across GUI passes, so the value must
        /// stay the same for the life of the component.
        /// </summary>
        private readonly int copyToClipboardWindowId = "Copy to Clipboard".GetHashCode();

        /// <summary>
        /// The popup's rect, its text and its visibility persist between OnGUI calls.
        /// DisplayCopyToClipboardMenu sets them on a right-click, and the popup region at the end
        /// of DisplayDebugInfo reads and clears them.
        /// </summary>
        private Rect copyToClipboardWindowRect;
        private string copyToClipboardText = string.Empty;
        private const string copyToClipboardButtonName = "Copy to Clipboard";
        private bool copyToClipboardWindowIsVisible;
        private GUIStyle copyToClipboardWindowStyle;
        private GUIStyle copyToClipboardButtonStyle;

        public EventSystem GetEventSystem()
        {
            return eventSystem;
        }

        public Transform GetCameraTransform()
        {
            return cameraTransform;
        }

        /// <summary>
        /// Null before Start has run, or when cameraTransform has no Camera component.
        /// </summary>
        public Camera GetCamera()
        {
            return cameraMain;
        }

        /// <summary>
        /// Null before Start has run, or when cameraTransform has no CinemachineBrain component.
        /// </summary>
        public CinemachineBrain GetCameraBrain()
        {
            return cameraBrain;
        }

        public CinemachineVirtualCamera GetLocalUnitCamera()
        {
            return localUnitCamera;
        }

        public CinemachineVirtualCamera GetNpcDialogueCamera()
        {
            return npcDialogueCamera;
        }

        public CinemachineClearShot GetNpcShoulderOffsetCamera()
        {
            return npcShoulderOffsetCamera;
        }

        public FreeCameraArtemis GetDebugFreeCamera()
        {
            return debugFreeCamera;
        }

        public PlayerFollowCameraOptions GetPlayerCameraOptions()
        {
            return playerCameraOptions;
        }

        public Transform GetWorldContainer()
        {
            return worldContainer;
        }

        public Transform GetWorldContainerFx()
        {
            return worldContainerFx;
        }

        /// <summary>
        /// Turns on the handle-number labels for every entity category, including dead units. The
        /// data and state overlays are left as they are.
        /// </summary>
        public void ShowAllHandles()
        {
            SetDisplayAllHandles(true);
        }

        public void HideAllHandles()
        {
            SetDisplayAllHandles(false);
        }

        /// <summary>
        /// Only the eight *Handles flags are set here. The *Data, state, hitbox and collision flags
        /// keep their current values.
        /// </summary>
        private void SetDisplayAllHandles(bool value)
        {
            displayEnemyUnitHandles = value;
            displayEnemyDeadUnitHandles = value;
            displayFriendlyUnitHandles = value;
            displayFriendlyDeadUnitHandles = value;
            displayInteractableHandles = value;
            displayLootHandles = value;
            displayTotemHandles = value;
            displayPickupHandles = value;
        }

        /// <summary>
        /// Registration happens inside the NotifyWhenAppBound callback. Code that looks up this
        /// controller through the binding can only find it after that callback has run.
        /// </summary>
        void Start()
        {
            // When no binding is found, the controller is never registered, and OnDestroy skips
            // unregistering.
            appBinding = gameObject.FindApplicationBinding(true);
            if (appBinding != null)
            {
                appBinding.NotifyWhenAppBound(() =>
                {
                    appBinding.RegisterResource(ResourceName, this);
                });
            }

            // Both components are read from the same GameObject. If cameraTransform is null, both
            // fields stay null.
            if (cameraTransform != null)
            {
                cameraMain = cameraTransform.GetComponent<Camera>();
                cameraBrain = cameraTransform.GetComponent<CinemachineBrain>();
            }

            // Debug GUI Style.
            displayGUIStyle.fontSize = 20;
            displayGUIStyle.normal.textColor = Color.white;

            displayGUIConnectionStyle.fontSize = 20;
            displayGUIConnectionStyle.normal.textColor = Color.white;

            // A single 70%-alpha black pixel that the style stretches behind the panel text. It is
            // built once here and shared by every panel that uses displayGUIStyle.
            displayGUIStyleBackgroundTexture = new Texture2D(1, 1);
            displayGUIStyleBackgroundTexture.SetPixel(0, 0, Color.black.SetAlpha(0.7f));
            displayGUIStyleBackgroundTexture.Apply();
            displayGUIStyle.normal.background = displayGUIStyleBackgroundTexture;
        }

        /// <summary>
        /// Removes the registration made in Start, using the same key and instance.
        /// </summary>
        void OnDestroy()
        {
            if (appBinding != null)
            {
                appBinding.UnRegisterResource(ResourceName, this);
            }
        }

        void Update()
        {
            // In builds without LANSALIX_CHEATS the call below is removed and Update does nothing.
            UpdateCheats();
        }

        /// <summary>
        /// With the Conditional attribute, calls to this method are removed entirely unless
        /// LANSALIX_CHEATS is defined, so these hotkeys do nothing in builds without it.
        /// </summary>
        [Conditional("LANSALIX_CHEATS")]
        void UpdateCheats()
        {
            // Each toggle fires once per key press because wasPressedThisFrame is only true on the
            // frame the press happens. F7 toggles the network panel, F5 the animation log, F9 the
            // chunk state and F3 the chat channels.
            if (Keyboard.current.IsValid() && Keyboard.current.f7Key.wasPressedThisFrame)
            {
                displayGUINetworkSim = !displayGUINetworkSim;
            }

            if (Keyboard.current.IsValid() && Keyboard.current.f5Key.wasPressedThisFrame)
            {
                displayGUIClientAnim = !displayGUIClientAnim;
            }

            if (Keyboard.current.IsValid() && Keyboard.current.f9Key.wasPressedThisFrame)
            {
                displayGUIChunkState = !displayGUIChunkState;
            }

            if (Keyboard.current.IsValid() && Keyboard.current.f3Key.wasPressedThisFrame)
            {
                displayGUIMessagingState = !displayGUIMessagingState;
            }
        }

        /// <summary>
        /// Convenience overload that spawns at the origin with no rotation and unit scale.
        /// </summary>
        public bool TryCreateController<T>(EntityHandle forEntHandle, ClientAssetDB clientAssetDB, out T value)
            where T : MonoBehaviour, IEntityController
        {
            return TryCreateController(forEntHandle, clientAssetDB, out value, Vector3.zero, Quaternion.identity, Vector3.one);
        }
        
        /// <summary>
        /// The asset for the entity comes from clientAssetDB, which instantiates it under
        /// worldContainer. Success requires both that the asset instantiates and that the new
        /// object carries a component of type T.
        /// </summary>
        public bool TryCreateController<T>(EntityHandle forEntHandle, ClientAssetDB clientAssetDB, out T value, Vector3 position, Quaternion rotation, Vector3 scale) 
            where T : MonoBehaviour, IEntityController
        {
            bool foundController = false;
            value = null;

            // The && short-circuits, so a missing container means TryInstantiate is never called
            // and the method returns false.
            if (worldContainer != null &&
                clientAssetDB.TryInstantiate(forEntHandle, out GameObject go, position, rotation, worldContainer))
            {
                T script = go.GetComponent<T>();
                if (script != null)
                {
                    // The handle is assigned before RegisterDataViewers is called. The other two
                    // creation methods use the same order, so keep it when changing any of them.
                    script.EntityHandle = forEntHandle;
                    value = script;
                    script.RegisterDataViewers();
                    foundController = true;
                }
            }

            return foundController;
        }

        /// <summary>
        /// Picks a prefab by ring type, checks that the prefab itself has a
        /// WorldCombatZoneController, and only then instantiates it. A bad or empty slot logs an
        /// error and returns false without spawning anything.
        /// </summary>
        public bool TryCreateCombatZoneController(EntityHandle forEntHandle, CombatZoneRingType combatZoneRingType, out WorldCombatZoneController value)
        {
            var foundController = false;
            value = null;
            
            // The enum's numeric value is used as a list index. A ring type whose value is 2, for
            // example, uses the third element of combatZonePrefabs, so the list order in the
            // inspector must follow the enum order.
            var prefab = combatZonePrefabs[(byte)combatZoneRingType];
            
            if (prefab != null &&
                prefab.TryGetComponent<WorldCombatZoneController>(out _))
            {
                // Instantiate with a parent places the clone under worldContainer. TryGetComponent
                // on the clone then fills the out value used below.
                if (Instantiate(prefab, worldContainer).TryGetComponent(out value))
                {
                    value.EntityHandle = forEntHandle;
                    value.RegisterDataViewers();
                    foundController = true;
                }
            }
            else
            {
                Log.Error(LogGroups.Gameplay, "Unable to instantiate combat zone controller beacuse prefab is improperly set on WorldController");
            }
            return foundController;
        }


        /// <summary>
        /// Maps the controller type to one of the three container prefabs and instantiates it under
        /// worldContainer. A type not listed in the switch maps to null, which takes the error
        /// branch and returns false.
        /// </summary>
        public bool TryCreateWorldUnitControllerContainer(EntityHandle forEntHandle, UnitControllerType controllerType, out WorldUnitController value)
        {
            var foundController = false;
            value = null;

            var prefab = controllerType switch
            {
                UnitControllerType.LocalPlayer => worldLocalPlayerUnitControllerContainerPrefab,
                UnitControllerType.RemotePlayer => worldRemotePlayerUnitControllerContainerPrefab,
                UnitControllerType.AI => worldAIUnitControllerContainerPrefab,
                _ => null
            };

            // The component check runs on the prefab before cloning, so a misconfigured prefab is
            // reported in the log instead of producing an object with no controller.
            if (prefab != null &&
                prefab.TryGetComponent<WorldUnitController>(out _))
            {
                if (Instantiate(prefab, worldContainer).TryGetComponent(out value))
                {
                    value.EntityHandle = forEntHandle;
                    value.RegisterDataViewers();
                    foundController = true;
                }
            }
            else
            {
                Log.Error(LogGroups.Gameplay, $"Unable to instantiate combat world unit controller (container object) {controllerType} beacuse prefab is improperly set on WorldController");
            }
            return foundController;
        }

        /// <summary>
        /// Looks up the component on the first call and caches it. If the camera has no framing
        /// transposer, the cache stays null and the lookup is repeated on every call.
        /// </summary>
        public CinemachineFramingTransposer GetLocalUnitCameraFramingTransposer()
        {
            if (cameraFramingTransposer == null)
            {
                cameraFramingTransposer = localUnitCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
            }
            
            return cameraFramingTransposer;
        }

        /// <summary>
        /// Unity can call OnGUI several times per frame, once for each GUI event, so the replay is
        /// paused and resumed on every call. The three draws run in order, and later ones draw over
        /// earlier ones.
        /// </summary>
        void OnGUI()
        {
            // Keep the replay somewhat paused so we don't distract from UI debugging
            ReplayHelper.Replay.SetPaused(true);
            DisplayDebugInfo();
            DisplayDebugWarnings();
            DisplayReplayStatus();
            ReplayHelper.Replay.SetPaused(false);
        }

        /// <summary>
        /// This is compiled out unless LANSALIX_CHEATS is defined. Every overlay toggled by the
        /// F-key cheats is drawn from here.
        /// </summary>
        [Conditional("LANSALIX_CHEATS")]
        private void DisplayDebugInfo()
        {
            // All the read-only state is fetched on every call, even when no overlay is enabled.
            // This includes the stall-out and demo checks that decide whether the red timeout
            // label below is drawn.
            var clientState = ClientApp.Inst.GetStateRo_Debug();

            var clientRo = clientState.GetWorldClientRo();
            var messagingRo = clientState.GetMessagingRo();
            var networkSystemStateRo = clientState.GetNetworkRo();
            var loadWorldRo = clientState.GetLoadWorldRo();
            var runSimRo = clientState.GetRunSimRo();
            var eventSequenceRo = clientState.GetEventOrchestrationRo();
            var errorTrackingStateRo = clientState.GetErrorTrackingRo();
            var eventOrchestration = clientState.GetEventOrchestrationRo();
            var localizationRo = clientState.GetLocalizationRo();
            var assetLibrary = clientState.GetAssetLibrary();
            var clientPredictedWorldRo = clientRo.GetPredictedWorldStateRo();
            var predictedUnitCombatDbRo = clientPredictedWorldRo.GetUnitCombatDBRo();
            var predictedInteractableDbRo = clientPredictedWorldRo.GetInteractableDBRo();
            var predictedLootDbRo = clientPredictedWorldRo.GetLootDBRo();
            var predictedTotemDbRo = clientPredictedWorldRo.GetTotemDBRo();
            var predictedPickupDbRo = clientPredictedWorldRo.GetPickupDBRo();
            var appViewersDbRo = clientState.GetAppViewersDBRo();
            var predictedWorldGenDbRo = clientPredictedWorldRo.GetWorldGenerationDBRo();
            var predictedWorldBoardDbRo = clientPredictedWorldRo.GetWorldBoardDBRo();
            var scriptableObjectDbRo = clientPredictedWorldRo.GetScriptableObjectDBRo();
            var isDemoModeEnabled = networkSystemStateRo.IsDemoModeEnabled;
            // True in demo mode or in a staging build. It suppresses the stall-out label here and
            // the connection and desync warnings in DisplayDebugWarnings.
            bool demoOrStagingAllowDisconnect = isDemoModeEnabled || CoreUtilShared.IsStagingBuild();
            // This is the gap between the last command frame the server acknowledged and the last
            // world-state frame the client acknowledged. For example, 120 minus 100 gives 20.
            var cmdFrameWorldStateFrameDiff = clientRo.GetMostRecentClientCommandFrameAckByServer() - clientRo.GetMostRecentServerWorldStateFrameAckByClient();
            // Computed as the total buffer size minus the full-buffer size, and shown as the
            // "missing" count in the network panel.
            var clientCmdFramesMissing = clientRo.GetClientCommandFrameBufferSize() - clientRo.GetClientFullCommandFrameBufferSize();
            // The label is only drawn when the orchestration reports a stall and the build is
            // neither demo nor staging.
            var bStalledOutWaitingForEnemyMoveAnimation = eventOrchestration.StalledOutWaitingForEnemyMoveAnimationComplete && !demoOrStagingAllowDisconnect;
            var stallOutMessage = eventOrchestration.StalledOutWaitingForEnemyMoveAnimationCompleteMessage;
            var bytesSent = networkSystemStateRo.GetBytesSent();
            var bytesRecv = networkSystemStateRo.GetBytesReceived();
            var localEntHandle = networkSystemStateRo.LocalEntityHandle;

            // The 1080p scaling is applied only when at least one text panel is on. The matrix is
            // reset to identity at the end of this method.
            if (displayGUINetworkSim || displayGUIClientAnim || displayGUIChunkState || displayGUIMessagingState || displayGUISetJsonPlayerState)
            {
                // Setting the GUI matrix scales it based on device resolution. We want to imagine
                // this as being layed out at 1080p and scale it according to the actual height of
                // the screen.
                var scale = Screen.height / 1080.0f;
                // For example, on a 1440-pixel-high screen the scale is about 1.333, so a label
                // placed at y=556 in layout units is drawn at about y=741 in pixels.
                GUI.matrix = Matrix4x4.TRS(new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity, new Vector3(scale, scale, scale));
            }

            if (displayGUINetworkSim)
            {
                // The lines below are appended in display order and then drawn as one label in a
                // fixed 800x494 rect at layout position (10, 556).
                debugStringBuilder.Clear();

                clientRo.GetCommandFrameBufferStats(out var clientSmall, out var clientLarge, out var clientMatched);

                debugStringBuilder.AppendLine($"Frame RTT {(int)clientRo.GetEstimatedRTT()} MS");
                debugStringBuilder.AppendLine($"Network travel RTT {networkSystemStateRo.UdpClientEstimatedRttMs} MS");
                // FPS is 1000 divided by the frame time in milliseconds. For example, a dt of 16.7
                // gives 59.9 FPS. Because this is float division, a dt of zero prints infinity
                // instead of throwing.
                debugStringBuilder.AppendLine($"Estimated Framerate DT {(int)runSimRo.EstimatedFramerateDt} MS ({1000.0f / runSimRo.EstimatedFramerateDt:0.0} FPS)");
                debugStringBuilder.AppendLine($"Time Dilation {clientRo.GetMostRecentTimeDilation():0.00}");
                debugStringBuilder.AppendLine($"Client CommandFrame Ack by Server: {clientRo.GetMostRecentClientCommandFrameAckByServer()}");
                debugStringBuilder.AppendLine($"Server WorldStateFrame Ack by Client: {clientRo.GetMostRecentServerWorldStateFrameAckByClient()}");
                debugStringBuilder.AppendLine($"Diff: {cmdFrameWorldStateFrameDiff}");
                debugStringBuilder.AppendLine($"Client CommandFrame Buffer: {clientRo.GetClientCommandFrameBufferSize()} (max {clientRo.GetClientCommandFrameBufferSizeMax()}) (missing {clientCmdFramesMissing})");
                debugStringBuilder.AppendLine($"Server CommandFrame Buffer: {clientRo.GetServerCommandFrameBufferSize()}");
                debugStringBuilder.AppendLine($"CommandFrame Buffer Small: {clientSmall} Large: {clientLarge} Matched: {clientMatched}");
                debugStringBuilder.AppendLine($"Client Num Predicted Frames: {clientRo.GetClientNumPredictedFrames()} (max {clientRo.GetClientNumPredictedFramesMax()})");
                debugStringBuilder.AppendLine($"Est Num Predicted Frames Needed: {clientRo.GetEstimatedNumFramesNeeded()}");
                debugStringBuilder.AppendLine($"Initial World Sync Complete: {networkSystemStateRo.InitialWorldSyncComplete}");
                debugStringBuilder.AppendLine($"WebSocket Available: {messagingRo.IsWebSocketAvailable()}");
                // The nested conditional checks "in progress" first. "Complete" only shows once
                // retrieval is no longer running, and "Unknown" shows when neither flag is set.
                debugStringBuilder.AppendLine("Backend Auth Token Retrieval: " + (networkSystemStateRo.AuthTokenRetrievalInProgress ? "Retrieving" : networkSystemStateRo.AuthTokenRetrievalComplete ? "Complete" : "Unknown"));
                debugStringBuilder.AppendLine("Load World State: " + loadWorldRo.GetLoadingState());
                debugStringBuilder.AppendLine($"Network Mode: {networkSystemStateRo.CurrentNetworkMode} (Next: {networkSystemStateRo.NextNetworkMode})");
                debugStringBuilder.AppendLine("Game Server: " + networkSystemStateRo.GetNetworkConnectionDisplay());
                // Multiplying by 1/(1024*1024) converts bytes to MiB. For example, 52,428,800
                // bytes shows as 50.0.
                debugStringBuilder.AppendLine($"Memory: Mono {Profiler.GetMonoUsedSizeLong() * (1.0f / (1024.0f * 1024.0f)):f1}, Total {Profiler.GetTotalAllocatedMemoryLong() * (1.0f / (1024.0f * 1024.0f)):f1}");

                // A line is printed only when the tracker exists and already has an average. The
                // time window is IntervalMs times the sample count divided by 1000; for example,
                // 250 ms times 20 samples gives 5.0 secs.
                if (bytesSent != null && bytesSent.HasAverage)
                {
                    debugStringBuilder.AppendLine($"Bytes/sec sent: ave: {bytesSent.Average:n0} (min: {bytesSent.Min:n0}) (max: {bytesSent.Max:n0}) over the last {bytesSent.IntervalMs * bytesSent.NumSamplesInAverage / 1000.0f:0.0} secs");
                }
                if (bytesRecv != null && bytesRecv.HasAverage)
                {
                    debugStringBuilder.AppendLine($"Bytes/sec received: ave: {bytesRecv.Average:n0} (min: {bytesRecv.Min:n0}) (max: {bytesRecv.Max:n0}) over the last {bytesRecv.IntervalMs * bytesRecv.NumSamplesInAverage / 1000.0f:0.0} secs");
                }

                GUI.Label(new Rect(10, 556, 800, 494), debugStringBuilder.ToString(), displayGUIStyle);
            }

            if (displayGUIClientAnim)
            {
                debugStringBuilder.Clear();
                debugStringBuilder.AppendLine("Animation Debug Log:");

                // An empty stream prints a placeholder line. The foreach below then runs zero
                // times, so the placeholder is the only entry.
                if (eventSequenceRo.DebugAnimationEventStreamRo.Count == 0)
                {
                    debugStringBuilder.AppendLine("<Empty - Go fight something!>");
                }
                foreach (var eventStr in eventSequenceRo.DebugAnimationEventStreamRo)
                {
                    debugStringBuilder.AppendLine(eventStr);
                }

                // Unlike the fixed-size panels, this label is sized with CalcSize to fit however
                // many log lines there are.
                var c = new GUIContent(debugStringBuilder.ToString());
                var size = displayGUIStyle.CalcSize(c);
                GUI.Label(new Rect(new Vector2(10, 525), size), c, displayGUIStyle);
            }

            // Display the current Board state for the local player only
            if (displayGUIChunkState && localEntHandle.IsValid)
            {
                // Only drawn when the board knows the local player's entity. Its position picks
                // the chunk looked up below.
                if (predictedWorldBoardDbRo.GetHasEntity(localEntHandle))
                {
                    debugStringBuilder.Clear();

                    var pos = predictedWorldBoardDbRo.GetEntityPosition(localEntHandle);
                    var chunk = ChunkHelper.ChunkContainingPosition(pos, predictedWorldGenDbRo, predictedWorldBoardDbRo, scriptableObjectDbRo, assetLibrary);

                    // All three lookups must succeed before any text is added. If any fails, the
                    // builder stays empty and an empty label is drawn at (10, 325).
                    if (chunk.IsValid && scriptableObjectDbRo.TryGetGuid(chunk, out var id) &&
                        assetLibrary.TryGetData(id, out SharedSOs.WorldGen.Chunk chunkData))
                    {
                        debugStringBuilder.AppendLine("Chunk: " + chunkData.name + " - " + chunkData.Guid);
                        debugStringBuilder.AppendLine($"State: {chunkData.chunkDevelopmentState}");

                    }

                    var c = new GUIContent(debugStringBuilder.ToString());
                    var size = displayGUIStyle.CalcSize(c);
                    GUI.Label(new Rect(new Vector2(10, 325), size), c, displayGUIStyle);
                }
            }

            if (displayGUIMessagingState)
            {
                var messageBuffers = messagingRo.GetCurrentChatChannels();
                debugStringBuilder.Clear();
                debugStringBuilder.AppendLine("Current chat channels:");

                // With no channels the panel shows only the heading and "None available".
                if (messageBuffers.Count == 0)
                {
                    debugStringBuilder.AppendLine("None available");
                }
                else
                {
                    foreach (var pair in messageBuffers)
                    {
                        var bufferType = pair.Key;
                        var bufferChannel = pair.Value;

                        // Each channel has its own try block, so a failure reading one channel
                        // adds its exception text to the panel and the remaining channels are
                        // still listed.
                        try
                        {
                            var msg = messagingRo.GetMostRecentChatMessage(bufferType);

                            // The Server buffer type is shown as "Lobby"; every other type is
                            // shown by its enum name.
                            var senderDisplay = $"{(bufferType == MessagingSystem.ChatLogBufferType.Server ? "Lobby" : bufferType.ToString())}";
                            // No message gives an empty string. A localized message is preferred
                            // over the raw message text when both exist.
                            var msgRawDisplay = msg == null ? "" : msg.locMessage != null ? localizationRo.Localize(msg.locMessage) : msg.message;
                            // A timestamp of long.MinValue counts as missing and shows "N/A",
                            // which also hides the message text. Any other value is read as Unix
                            // milliseconds and shown as a UTC time followed by the message.
                            var msgRawTimestampDisplay = msg == null || msg.timestamp == long.MinValue ? "N/A" : $"[{DateTimeOffset.FromUnixTimeMilliseconds(msg.timestamp).UtcDateTime}]: {msgRawDisplay}" ?? "";
                            
                            debugStringBuilder.AppendLine("  " + senderDisplay + ": " + bufferChannel);
                            debugStringBuilder.AppendLine("  Last Message: " + msgRawTimestampDisplay); ;
                            debugStringBuilder.AppendLine();
                        }
                        catch (Exception e)
                        {
                            debugStringBuilder.AppendLine($"Failure parsing recent messages: {e}");
                        }
                    }
                }

                // Fixed 800x250 rect at layout position (10, 800), drawn inside the 1080p scaling
                // set above.
                GUI.Label(new Rect(10, 800, 800, 250), debugStringBuilder.ToString(), displayGUIStyle);
            }

            // The three JSON editor styles are created once here, whether or not the editor is
            // open, because they need GUI.skin, which is only available during OnGUI.
            jsonPlayerStateDebugBoxStyle ??= new GUIStyle(GUI.skin.box)
            {
                fontSize = 30,
                normal =
                {
                    textColor = Color.white
                },
                padding = new RectOffset
                {
                    left = 10,
                    right = 10,
                    top = 2,
                    bottom = 2
                }
            };

            jsonPlayerStateDebugTextStyle ??= new GUIStyle(GUI.skin.textField)
            {
                fontSize = 30,
                normal =
                {
                    textColor = Color.white
                },
                padding = new RectOffset
                {
                    left = 10,
                    right = 10,
                    top = 2,
                    bottom = 2
                }
            };

            jsonPlayerStateDebugButtonStyle ??= new GUIStyle(GUI.skin.button)
            {
                fontSize = 30,
                normal =
                {
                    textColor = Color.white
                },
                padding = new RectOffset
                {
                    left = 10,
                    right = 10,
                    top = 2,
                    bottom = 2
                }
            };

            if (displayGUISetJsonPlayerState)
            {
                // The area fills the screen width minus 10-pixel margins on each side and leaves
                // 200 pixels free at the bottom.
                var debugBoxRect = new Rect(10, 10, Screen.width - 20, Screen.height - 200);
                
                GUILayout.BeginArea(debugBoxRect, jsonPlayerStateDebugBoxStyle);
                GUILayout.BeginVertical();

                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.Label("Paste JSON player state in here and click Apply", jsonPlayerStateDebugBoxStyle);
                GUILayout.FlexibleSpace();
                // Close only clears the flag. The rest of the editor is still drawn in this pass,
                // and it disappears on the next one.
                if (GUILayout.Button("Close", jsonPlayerStateDebugButtonStyle, GUILayout.MaxWidth(200)))
                {
                    displayGUISetJsonPlayerState = false;
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                jsonPlayerStateScrollValue = GUILayout.BeginScrollView(jsonPlayerStateScrollValue);
                // TextArea returns the edited text, and assigning it back is what keeps typing and
                // pasting between passes. Its height is capped at the box height minus five button
                // line heights to leave room for the header and button rows. For example, a box
                // 880 high with a line height of 36 caps it at 700.
                jsonPlayerStateStringValue = GUILayout.TextArea(
                    jsonPlayerStateStringValue,
                    jsonPlayerStateDebugTextStyle,
                    GUILayout.ExpandHeight(true),
                    GUILayout.MaxHeight(debugBoxRect.height - jsonPlayerStateDebugButtonStyle.lineHeight * 5));
                GUILayout.EndScrollView();

                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                // Empties the stored text without closing the editor.
                if (GUILayout.Button("Clear", jsonPlayerStateDebugButtonStyle, GUILayout.MaxWidth(200)))
                {
                    jsonPlayerStateStringValue = string.Empty;
                }
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("Apply", jsonPlayerStateDebugButtonStyle, GUILayout.MaxWidth(200)))
                {
                    // A null delegate makes Apply do nothing. An exception from a subscriber is
                    // logged, and the editor stays open with its text intact so it can be
                    // corrected and applied again.
                    try
                    {
                        triggerSetJsonPlayerState?.Invoke(jsonPlayerStateStringValue);
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogGroups.Gameplay, $"Failed to load PlayerUpgradeState from JSON:\n{e}");
                    }
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                GUILayout.FlexibleSpace();

                GUILayout.EndVertical();
                GUILayout.EndArea();
            }

            if (bStalledOutWaitingForEnemyMoveAnimation)
            {
                // The style object is created once, but its size and colour are set again on every
                // call.
                displayAnimationTimeoutStyle ??= new GUIStyle(GUI.skin.label);
                displayAnimationTimeoutStyle.fontSize = 20;
                displayAnimationTimeoutStyle.normal.textColor = Color.red;
                GUI.Label(new Rect(10, 410, 400, 200), stallOutMessage, displayAnimationTimeoutStyle);
            }

            #region Debug Units
            // Each entity category gets its own box style with an opaque black 1x1 background,
            // 30pt white text and small padding. They are built once and reused for every label in
            // that category.
            if (unitDebugStyle == null)
            {
                unitDebugStyle = new GUIStyle(GUI.skin.box);

                var backgroundTexture = new Texture2D(1, 1);
                backgroundTexture.SetPixel(0, 0, Color.black);
                backgroundTexture.Apply();
                unitDebugStyle.normal.background = backgroundTexture;

                unitDebugStyle.fontSize = 30;
                unitDebugStyle.normal.textColor = Color.white;
                unitDebugStyle.padding = new RectOffset
                {
                    left = 10,
                    right = 10,
                    top = 2,
                    bottom = 2
                };
            }

            if (interactableDebugStyle == null)
            {
                interactableDebugStyle = new GUIStyle(GUI.skin.box);

                var backgroundTexture = new Texture2D(1, 1);
                backgroundTexture.SetPixel(0, 0, Color.black);
                backgroundTexture.Apply();
                interactableDebugStyle.normal.background = backgroundTexture;

                interactableDebugStyle.fontSize = 30;
                interactableDebugStyle.normal.textColor = Color.white;
                interactableDebugStyle.padding = new RectOffset
                {
                    left = 10,
                    right = 10,
                    top = 2,
                    bottom = 2
                };
            }

            if (lootDebugStyle == null)
            {
                lootDebugStyle = new GUIStyle(GUI.skin.box);

                var backgroundTexture = new Texture2D(1, 1);
                backgroundTexture.SetPixel(0, 0, Color.black);
                backgroundTexture.Apply();
                lootDebugStyle.normal.background = backgroundTexture;

                lootDebugStyle.fontSize = 30;
                lootDebugStyle.normal.textColor = Color.white;
                lootDebugStyle.padding = new RectOffset
                {
                    left = 10,
                    right = 10,
                    top = 2,
                    bottom = 2
                };
            }

            if (totemDebugStyle == null)
            {
                totemDebugStyle = new GUIStyle(GUI.skin.box);

                var bgTexture = new Texture2D(1, 1);
                bgTexture.SetPixel(0, 0, Color.black);
                bgTexture.Apply();
                totemDebugStyle.normal.background = bgTexture;

                totemDebugStyle.fontSize = 30;
                totemDebugStyle.normal.textColor = Color.white;
                totemDebugStyle.padding = new RectOffset
                {
                    left = 10,
                    right = 10,
                    top = 2,
                    bottom = 2
                };
            }

            if (pickupDebugStyle == null)
            {
                pickupDebugStyle = new GUIStyle(GUI.skin.box);

                var bgTexture = new Texture2D(1, 1);
                bgTexture.SetPixel(0, 0, Color.black);
                bgTexture.Apply();
                pickupDebugStyle.normal.background = bgTexture;

                pickupDebugStyle.fontSize = 30;
                pickupDebugStyle.normal.textColor = Color.white;
                pickupDebugStyle.padding = new RectOffset
                {
                    left = 10,
                    right = 10,
                    top = 2,
                    bottom = 2
                };
            }
            #endregion

            #region Debug Copy to Clipboard
            // The window style has zero padding and margin, so the popup's size in
            // DisplayCopyToClipboardMenu comes out equal to the button's own size.
            if (copyToClipboardWindowStyle == null)
            {
                copyToClipboardWindowStyle = new GUIStyle(GUI.skin.window)
                {
                    fontSize = 30,
                    padding = new RectOffset(left: 0, right: 0, top: 0, bottom: 0),
                    margin = new RectOffset{left = 0, right = 0, top = 0, bottom = 0}
                };
            }

            if (copyToClipboardButtonStyle == null)
            {
                copyToClipboardButtonStyle = new GUIStyle(GUI.skin.button)
                {
                    fontSize = 30,
                    padding = new RectOffset(left: 20, right: 20, top: 10, bottom: 10),
                    margin = new RectOffset { left = 0, right = 0, top = 0, bottom = 0 }
                };
            }
            #endregion

            #region Draw Enemy Unit Gizmos
            // totalEntries is how many lines each enemy gets, and DisplayTextInWorldSpace uses it
            // to centre the stack. For example, with handles and AI states on, there are 2 lines:
            // the handle at index 0 and the AI state at index 1.
            if (displayEnemyUnitHandles || displayEnemyUnitData || displayUnitAIStates)
            {
                var totalEntries = (displayEnemyUnitHandles ? 1 : 0) +
                                   (displayEnemyUnitData ? 1 : 0) +
                                   (displayUnitAIStates ? 1 : 0);
                // currentEntry restarts at 0 for every unit. It is incremented only for the lines
                // actually drawn, so the indices stay packed in the order handle, data, AI state.
                foreach (var entHandle in predictedUnitCombatDbRo.GetUnitsOnTeam(Team.Enemy))
                {
                    var currentEntry = 0;

                    // Dead enemies are skipped entirely unless displayEnemyDeadUnitHandles is on,
                    // and that applies to their data and AI-state lines as well.
                    if (displayEnemyDeadUnitHandles || !predictedUnitCombatDbRo.GetIsDead(entHandle))
                    {
                        // Entities with no transform viewer registered have no world position and
                        // get no labels.
                        if (appViewersDbRo.TryGetViewer(entHandle, out IDataViewerEntityTransform transform))
                        {
                            if (Camera.main != null)
                            {
                                var worldPosition = transform.GetEntityWorldPosition().ToVector3();
                                // WorldToScreenPoint returns pixel coordinates with the origin at
                                // the bottom left. DisplayTextInWorldSpace flips y to match GUI's
                                // top-left origin.
                                var viewportPosition = Camera.main.WorldToScreenPoint(worldPosition);

                                if (displayEnemyUnitHandles)
                                {
                                    var entityHandleText = entHandle.Handle.ToString();
                                    DisplayTextInWorldSpace(entityHandleText, viewportPosition, totalEntries, currentEntry++, unitDebugStyle);
                                }
                                if (displayEnemyUnitData)
                                {
                                    // When no GUID is recorded for the entity or no data asset
                                    // matches it, the raw GUID string is shown instead of a debug
                                    // name.
                                    var unitDataGuid = scriptableObjectDbRo.TryGetGuid(entHandle, out var dataId) ? dataId : string.Empty;
                                    var unitDataDisplay = assetLibrary.TryGetData(unitDataGuid, out SharedSOs.UnitData unitData) ? unitData.DebugName : unitDataGuid;
                                    DisplayTextInWorldSpace(unitDataDisplay, viewportPosition, totalEntries, currentEntry++, unitDebugStyle);
                                }
                                if (displayUnitAIStates)
                                {
                                    var unitCurrentAIState = predictedUnitCombatDbRo.GetCurrentAIState(entHandle);
                                    DisplayTextInWorldSpace(unitCurrentAIState, viewportPosition, totalEntries, currentEntry++, unitDebugStyle);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Draw Friendly Unit Handles
            // Same layout as the enemy section but with at most two lines per unit, because
            // friendly units have no AI-state line.
            if (displayFriendlyUnitHandles || displayFriendlyUnitData)
            {
                var totalEntries = (displayFriendlyUnitHandles ? 1 : 0) +
                                   (displayFriendlyUnitData ? 1 : 0);
                foreach (var entHandle in predictedUnitCombatDbRo.GetUnitsOnTeam(Team.Friendly))
                {
                    var currentEntry = 0;

                    if (displayFriendlyDeadUnitHandles || !predictedUnitCombatDbRo.GetIsDead(entHandle))
                    {
                        if (appViewersDbRo.TryGetViewer(entHandle, out IDataViewerEntityTransform transform))
                        {
                            if (Camera.main != null)
                            {
                                var worldPosition = transform.GetEntityWorldPosition().ToVector3();
                                var viewportPosition = Camera.main.WorldToScreenPoint(worldPosition);

                                if (displayFriendlyUnitHandles)
                                {
                                    var entityHandleText = entHandle.Handle.ToString();
                                    DisplayTextInWorldSpace(entityHandleText, viewportPosition, totalEntries, currentEntry++, unitDebugStyle);
                                }
                                if (displayFriendlyUnitData)
                                {
                                    var unitDataGuid = scriptableObjectDbRo.TryGetGuid(entHandle, out var dataId) ? dataId : string.Empty;
                                    var unitDataDisplay = assetLibrary.TryGetData(unitDataGuid, out SharedSOs.UnitData unitData) ? unitData.DebugName : unitDataGuid;
                                    DisplayTextInWorldSpace(unitDataDisplay, viewportPosition, totalEntries, currentEntry++, unitDebugStyle);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Draw Interactable Handles
            // Interactables have no dead filter, so every entry from the DB that has a transform
            // viewer is labelled.
            if (displayInteractableHandles || displayInteractableData || displayInteractableStates)
            {
                var totalEntries = (displayInteractableHandles ? 1 : 0) +
                                   (displayInteractableData ? 1 : 0) +
                                   (displayInteractableStates ? 1 : 0);
                foreach (var entHandle in predictedInteractableDbRo.GetInteractables())
                {
                    var currentEntry = 0;
                    if (appViewersDbRo.TryGetViewer(entHandle, out IDataViewerEntityTransform transform))
                    {
                        if (Camera.main != null)
                        {
                            var worldPosition = transform.GetEntityWorldPosition().ToVector3();
                            var viewportPosition = Camera.main.WorldToScreenPoint(worldPosition);

                            if (displayInteractableHandles)
                            {
                                var entityHandleText = entHandle.Handle.ToString();
                                DisplayTextInWorldSpace(entityHandleText, viewportPosition, totalEntries, currentEntry++, interactableDebugStyle);
                            }
                            if (displayInteractableData)
                            {
                                var interactableDataGuid = scriptableObjectDbRo.TryGetGuid(entHandle, out var dataId) ? dataId : string.Empty;
                                var interactableDataDisplay = assetLibrary.TryGetData(interactableDataGuid, out SharedSOs.InteractableData interactableData) ? interactableData.GetDebugName(key => localizationRo.LocalizeToEnglish(key)) : interactableDataGuid;
                                DisplayTextInWorldSpace(interactableDataDisplay, viewportPosition, totalEntries, currentEntry++, interactableDebugStyle);
                            }
                            if (displayInteractableStates)
                            {
                                string interactableCurrentState;
                                // The current interaction state is resolved relative to the local
                                // player's entity. When the helper fails, the label reads "Unknown
                                // State" so the line count still matches totalEntries.
                                if (InteractableHelper.TryGetCurrentInteractionStateHandle(entHandle, localEntHandle, predictedInteractableDbRo, assetLibrary,
                                    out var optionalData, out var interactionStateMachine,
                                    out var currentInteractionStateHandle))
                                {
                                    interactableCurrentState = currentInteractionStateHandle.ToString();
                                }
                                else
                                {
                                    interactableCurrentState = "Unknown State";
                                }
                                DisplayTextInWorldSpace(interactableCurrentState, viewportPosition, totalEntries, currentEntry++, interactableDebugStyle);
                            }
                        }
                    }
                }
            }
            #endregion

            #region Draw Loot Handles
            // Loot differs from the other sections in that its data id comes from the loot DB
            // rather than the scriptable object GUID lookup.
            if (displayLootHandles || displayLootData)
            {
                var totalEntries = (displayLootHandles ? 1 : 0) +
                                   (displayLootData ? 1 : 0);
                foreach (var entHandle in predictedLootDbRo.GetLootContexts())
                {
                    var currentEntry = 0;
                    if (appViewersDbRo.TryGetViewer(entHandle, out IDataViewerEntityTransform transform))
                    {
                        if (Camera.main != null)
                        {
                            var worldPosition = transform.GetEntityWorldPosition().ToVector3();
                            var viewportPosition = Camera.main.WorldToScreenPoint(worldPosition);

                            if (displayLootHandles)
                            {
                                var entityHandleText = entHandle.Handle.ToString();
                                DisplayTextInWorldSpace(entityHandleText, viewportPosition, totalEntries, currentEntry++, lootDebugStyle);
                            }

                            if (displayLootData)
                            {
                                string itemDataId = predictedLootDbRo.GetItemDataId(entHandle);
                                string lootDataText = assetLibrary.TryGetData(itemDataId, out SharedSOs.ILootable lootData)
                                    ? lootData.DebugName
                                    : itemDataId;
                                DisplayTextInWorldSpace(lootDataText, viewportPosition, totalEntries, currentEntry++, lootDebugStyle);
                            }
                        }
                    }
                }
            }
            #endregion

            #region Draw Totem Handles
            if (displayTotemHandles || displayTotemData)
            {
                var totalEntries = (displayTotemHandles ? 1 : 0) +
                                   (displayTotemData ? 1 : 0);
                // Totems that have been removed are included. Only those that still have a
                // transform viewer get labels.
                foreach (var entHandle in predictedTotemDbRo.GetTotemsIncludingRemoved())
                {
                    var currentEntry = 0;
                    if (appViewersDbRo.TryGetViewer(entHandle, out IDataViewerEntityTransform transform))
                    {
                        if (Camera.main != null)
                        {
                            var worldPosition = transform.GetEntityWorldPosition().ToVector3();
                            var viewportPosition = Camera.main.WorldToScreenPoint(worldPosition);

                            if (displayTotemHandles)
                            {
                                var entityHandleText = entHandle.Handle.ToString();
                                DisplayTextInWorldSpace(entityHandleText, viewportPosition, totalEntries, currentEntry++, totemDebugStyle);
                            }

                            if (displayTotemData)
                            {
                                var totemDataGuid = scriptableObjectDbRo.TryGetGuid(entHandle, out var dataId) ? dataId : string.Empty;
                                var totemDataDisplay = assetLibrary.TryGetData(totemDataGuid, out SharedSOs.TotemData totemData) ? totemData.DebugName : totemDataGuid;
                                DisplayTextInWorldSpace(totemDataDisplay, viewportPosition, totalEntries, currentEntry++, totemDebugStyle);
                            }
                        }
                    }
                }
            }
            #endregion

            #region Draw Pickup Handles
            if (displayPickupHandles || displayPickupData)
            {
                var totalEntries = (displayPickupHandles ? 1 : 0) +
                                   (displayPickupData ? 1 : 0);
                // Removed pickups are included too. As with totems, an entry without a transform
                // viewer is skipped.
                foreach (var entHandle in predictedPickupDbRo.GetPickupsIncludingRemoved())
                {
                    var currentEntry = 0;
                    if (appViewersDbRo.TryGetViewer(entHandle, out IDataViewerEntityTransform transform))
                    {
                        if (Camera.main != null)
                        {
                            var worldPosition = transform.GetEntityWorldPosition().ToVector3();
                            var viewportPosition = Camera.main.WorldToScreenPoint(worldPosition);
                            if (displayPickupHandles)
                            {
                                var entityHandleText = entHandle.Handle.ToString();
                                DisplayTextInWorldSpace(entityHandleText, viewportPosition, totalEntries,
                                    currentEntry++, pickupDebugStyle);
                            }

                            if (displayPickupData)
                            {
                                var pickupDataGuid = scriptableObjectDbRo.TryGetGuid(entHandle, out var dataId)
                                    ? dataId
                                    : string.Empty;
                                var pickupDataDisplay = assetLibrary.TryGetData(pickupDataGuid, out SharedSOs.PickupData pickupData)
                                    ? pickupData.DebugName
                                    : pickupDataGuid;
                                DisplayTextInWorldSpace(pickupDataDisplay, viewportPosition, totalEntries, currentEntry++,
                                    pickupDebugStyle);
                            }
                        }
                    }
                }
            }
            #endregion

            #region Copy to Clipboard Popup
            // The popup is drawn after all the labels, so it sits on top of them. A popup opened
            // by a right-click during this pass first appears on the next OnGUI call.
            if (copyToClipboardWindowIsVisible)
            {
                // Handle click-away to close the context menu
                if (Event.current.type == EventType.MouseDown && !copyToClipboardWindowRect.Contains(Event.current.mousePosition))
                {
                    copyToClipboardWindowIsVisible = false;
                }
                else
                {
                    // The callback copies the stored text to the system clipboard, consumes the
                    // click so nothing beneath reacts to it, and hides the popup.
                    GUILayout.Window(copyToClipboardWindowId, copyToClipboardWindowRect, id =>
                    {
                        if (GUILayout.Button(copyToClipboardButtonName, copyToClipboardButtonStyle))
                        {
                            GUIUtility.systemCopyBuffer = copyToClipboardText;
                            Event.current.Use();
                            copyToClipboardWindowIsVisible = false;
                        }
                    }, GUIContent.none, copyToClipboardWindowStyle);
                }
            }
            #endregion

            // Local function called for every label as it is drawn. On a right mouse press (button
            // 1) inside a label, while no popup is open, it sizes the popup to the button text
            // plus the window padding, places it at the cursor, and stores that label's text.
            // Because the visible flag is then set, later labels in the same pass cannot take the
            // popup over.
            void DisplayCopyToClipboardMenu(Rect targetRect, string textToCopyToClipboard)
            {
                var mousePosition = Event.current.mousePosition;
                if (!copyToClipboardWindowIsVisible && Event.current.type == EventType.MouseDown && Event.current.button == 1 && targetRect.Contains(mousePosition))
                {
                    var textContent = new GUIContent(copyToClipboardButtonName);
                    var textSize = copyToClipboardButtonStyle.CalcSize(textContent);
                    Vector2 bufferSize = new Vector2(
                        copyToClipboardWindowStyle.padding.left + copyToClipboardWindowStyle.padding.right,
                        copyToClipboardWindowStyle.padding.top + copyToClipboardWindowStyle.padding.bottom);

                    copyToClipboardWindowRect.size = bufferSize + textSize;
                    copyToClipboardWindowRect.position = Event.current.mousePosition;
                    copyToClipboardText = textToCopyToClipboard;
                    copyToClipboardWindowIsVisible = true;
                }
            }

            // Centers the label horizontally on the screen position and stacks the
            // lines of text vertically around it.
            void DisplayTextInWorldSpace(string text, Vector3 screenPos, int lineCount, int lineIndex, GUIStyle style)
            {
                const string testString = "M";
                var height = style.CalcSize(new GUIContent(testString)).y;
                var yOffset = -(lineCount * height / 2);
                var textContent = new GUIContent(text);
                var textSize = style.CalcSize(textContent);
                var xOffset = textSize.x / 2;
                var labelRect = new Rect(screenPos.x - xOffset, Screen.height - screenPos.y + yOffset + (height * lineIndex), textSize.x, textSize.y);
                GUI.Label(labelRect, textContent, style);

                // If we right click, then we display an option to copy text to the clipboard.
                DisplayCopyToClipboardMenu(labelRect, text);
            }

            // Resets the scaling so later GUI code in this frame starts unscaled. This runs
            // whether or not any panel enabled the scaling.
            GUI.matrix = Matrix4x4.identity;
        }

        /// <summary>
        /// This is compiled out unless LANSALIX_DEVELOPMENT is defined.
        /// </summary>
        [Conditional("LANSALIX_DEVELOPMENT")] // disable for release builds
        private void DisplayDebugWarnings()
        {
            var clientState = ClientApp.Inst.GetStateRo_Debug();

            var clientRo = clientState.GetWorldClientRo();
            var networkSystemStateRo = clientState.GetNetworkRo();
            var errorTrackingStateRo = clientState.GetErrorTrackingRo();
            var isDemoModeEnabled = networkSystemStateRo.IsDemoModeEnabled;
            bool demoOrStagingAllowDisconnect = isDemoModeEnabled || CoreUtilShared.IsStagingBuild();
            var cmdFrameWorldStateFrameDiff = clientRo.GetMostRecentClientCommandFrameAckByServer() - clientRo.GetMostRecentServerWorldStateFrameAckByClient();
            // A negative difference means the server has acknowledged fewer command frames than
            // the client has world states for, which is reported as the client being behind.
            var isClientCmdFrameTooFarBehind = cmdFrameWorldStateFrameDiff < 0;
            // The limit is five times the target buffer size. For example, a target of 4 flags any
            // difference above 20.
            var isClientCmdFrameTooFarAhead = cmdFrameWorldStateFrameDiff > (clientRo.GetTargetCommandFrameBufferSize() * 5);
            // An acknowledged world-state frame of 0 is treated as not having received any world
            // state yet.
            var isReceivingInitialWorldState = clientRo.GetMostRecentServerWorldStateFrameAckByClient() != 0;

            bool bConnected = !isClientCmdFrameTooFarBehind && !isClientCmdFrameTooFarAhead && isReceivingInitialWorldState;
            // Needs a valid first error, CanShowErrorMessage still true, and a build that is
            // neither demo nor staging.
            bool bDesyncDetected = errorTrackingStateRo.FirstError.IsValid() && CanShowErrorMessage && !demoOrStagingAllowDisconnect;

            if (!bConnected || bDesyncDetected)
            {
                // Setting the GUI matrix scales it based on device resolution. We want to imagine
                // this as being layed out at 1080p and scale it according to the actual height of
                // the screen.
                var scale = Screen.height / 1080.0f;
                GUI.matrix = Matrix4x4.TRS(new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity, new Vector3(scale, scale, scale));
            }

            // The connection warning is hidden behind the loading screen and in demo or staging
            // builds. The branches are checked in priority order: waiting for world state first,
            // then behind, then too far ahead.
            if (!bConnected && !clientRo.IsBehindLoadingScreen() && !demoOrStagingAllowDisconnect)
            {
                var origColor = GUI.contentColor;
                string label = "";

                if (!isReceivingInitialWorldState)
                {
                    label = "Waiting for initial WorldState";
                    GUI.contentColor = Color.yellow;
                }
                else if (isClientCmdFrameTooFarBehind)
                {
                    label = "Client behind server!";
                    GUI.contentColor = Color.red;
                }
                else if (isClientCmdFrameTooFarAhead)
                {
                    label = "Client too far ahead of server";
                    GUI.contentColor = Color.magenta;
                }
                GUI.Label(new Rect(10, 350, 400, 200), label, displayGUIConnectionStyle);
                // Restores the tint so later GUI drawing is not coloured by the warning.
                GUI.contentColor = origColor;
            }

            if (bDesyncDetected && !demoOrStagingAllowDisconnect)
            {
                displayDesyncStyle ??= new GUIStyle(GUI.skin.label);
                displayDesyncStyle.fontSize = 40;
                displayDesyncStyle.normal.textColor = Color.red;
                // Shows the type of the first recorded error in 40pt red, just below the
                // connection warning.
                GUI.Label(new Rect(10, 380, 400, 200), errorTrackingStateRo.FirstError.type.ToString(), displayDesyncStyle);
            }
        }

        /// <summary>
        /// Not conditional, so it runs in every build. It draws nothing when the replay reports no
        /// status text.
        /// </summary>
        private void DisplayReplayStatus()
        {
            var worldClientRo = ClientApp.Inst.GetStateRo_Debug().GetWorldClientRo();

            var status = ReplayHelper.Replay.GetRuntimeDisplay();
            if (string.IsNullOrEmpty(status))
            {
                return;
            }

            var scale = Screen.height / 1080.0f;
            // Uses the same 1080p layout scaling as the debug panels; this scaling is set here but
            // not reset before the method returns.
            GUI.matrix = Matrix4x4.TRS(new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity, new Vector3(scale, scale, scale));

            replayStatusStyle ??= new GUIStyle(GUI.skin.label);
            replayStatusStyle.fontSize = 30;
            replayStatusStyle.normal.textColor = Color.white;
            // Appends the most recent acknowledged server world-state frame, so the replay
            // position can be matched against the simulation frame.
            GUI.Label(new Rect(10, 1000, 800, 200), $"{status} (sim frame: {worldClientRo.GetMostRecentServerWorldStateFrameAckByClient()})", replayStatusStyle);
        }
    }
}
