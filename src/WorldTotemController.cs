using System;
using FixedPointy;
using Highlighters;
using LansaLix.Ares;
using UnityEngine;
using Random = UnityEngine.Random;
using TargetInfo = LansaLix.Ares.SharedSOs.TargetInfo;

namespace LansaLix
{
    // Currently this class is just a close copy of WorldMechController that we may need to enhance or prune based on its eventual requirements...
    [RequireComponent(typeof(WorldTotemFxStateController))]
    public sealed class WorldTotemController : MonoBehaviour, IEntityController, IDataViewerEntityGeneral, IDataViewerEntityTransform, IDataViewerTotem, IDataViewerTargeting, IDataViewerSupportsInteraction
        , IHasUnityObjectNullCheck, WorldTotemController.IReadonly
    {
        /// <summary>
        /// This is the height above the totem's pivot, in world units, where the overhead UI is
        /// placed.
        /// </summary>
        [SerializeField] private float auraDisplayHeight = 2.0f;

        [SerializeField] [Tooltip("Root for fallback visual assets")] [AssertNotNull]
        private Transform defaultVisualsRoot;

        [SerializeField] [Tooltip("Root for embedded visual assets")] [AssertNotNull]
        private Transform visualsRoot;

        [SerializeField] private bool canShowOverheadUI = true;
        private ApplicationBinding appBinding;

        private WorldTotemFxStateController totemFxController;

        /// <summary>
        /// The field starts as a non-null TargetInfo so that reads before the first
        /// SetTargetingActive do not hit null.
        /// </summary>
        private TargetInfo.IReadonly targetingCurrentTargetInfo = new TargetInfo();
        private Vector3 targetingRelativeTargetPos = Vector3.zero;
        private Transform visualsAttached;

        private Renderer mainRenderer;
        private double lastUpdateTime;

        // Targeting state
        private bool isTargetingActive;
        private bool isTargetingLocked;
        private bool isTargetingValid;

        private FxHandle handleFxTotemTargeting;

        public EntityHandle EntityHandle { get; set; } = EntityHandle.InvalidEntity;
        public Vector3 WorldPositionInitial { get; set; }
        public Vector3 WorldPosition => transform.position;

        public Transform VisualsRoot => visualsRoot;


        /// <summary>
        /// DeinitializeController despawns targeting fx through appBinding, so it runs before the
        /// viewers are unregistered.
        /// </summary>
        private void OnDestroy()
        {
            DeinitializeController();
            UnregisterDataViewers();
        }


        public WorldTotemFxStateController TotemFxStateController
        {
            get
            {
                // The component is looked up lazily on first use and then cached. Unity's null
                // check also re-fetches it after the cached component has been destroyed.
                if (totemFxController == null)
                {
                    totemFxController = GetComponent<WorldTotemFxStateController>();
                    Log.Assert(LogGroups.Gameplay, totemFxController != null, $"Expected to find a {nameof(WorldTotemFxStateController)} on {DebugName} prefab",
                        options: LogOptions.None);
                }

                return totemFxController;
            }
        }

        public void AttachVisuals(GameObject visualsGameObject)
        {
            if (visualsAttached != null)
            {
                // The fx controller is told before the old visuals are unparented and destroyed,
                // so it can drop its references while they still exist.
                if (TotemFxStateController != null)
                {
                    TotemFxStateController.OnDetachVisuals();
                }

                // Unparenting first takes the old visuals out of this hierarchy immediately,
                // whenever the destroy itself takes effect.
                visualsAttached.SetParent(null);
                UnityObjectExtensions.Destroy(visualsAttached.gameObject);
                visualsAttached = null;
            }

            // This local hides the field. If no root is assigned, the visuals are parented to this
            // object instead.
            var visualsRoot = VisualsRoot != null ? VisualsRoot : transform;
            // worldPositionStays is false, so the visuals keep their local pose relative to the
            // new parent.
            visualsGameObject.transform.SetParent(visualsRoot, false);
            visualsAttached = visualsGameObject.transform;

            if (TotemFxStateController != null)
            {
                TotemFxStateController.OnAttachVisuals(visualsGameObject);
            }

            // TEMP: Hide fallback visuals duing playtest, but may want to keep these around even if embedded visuals are added...
            if (defaultVisualsRoot != null)
            {
                defaultVisualsRoot.gameObject.SetActive(false);
            }
        }

        private bool TryGetVfxSystem(out VisualEffectsSystem.State.IFxRequest vfxSystem)
        {
            vfxSystem = null;

            if (appBinding != null)
            {
                vfxSystem = appBinding.VfxRequest();
            }

            return vfxSystem != null;
        }

        private void Start()
        {
            if (defaultVisualsRoot != null)
            {
                mainRenderer = defaultVisualsRoot.GetComponentInChildren<Renderer>();
            }
        }

        private void Update()
        {
            // Colour cycling runs only while the fallback root is active, and AttachVisuals
            // deactivates that root, so attaching real visuals stops the cycling.
            if (defaultVisualsRoot.gameObject.activeSelf)
            {
                const float intervalSeconds = 1;

                var timeAsDouble = Time.timeAsDouble;
                var nextUpdateTime = lastUpdateTime + intervalSeconds;

                // The comparison is strict and lastUpdateTime is reset to the current time rather
                // than advanced by the interval. If the last change was at 3.2s, the next happens
                // on the first frame after 4.2s, and a long frame never causes catch-up changes.
                if (timeAsDouble > nextUpdateTime)
                {
                    // Change fallback visual color at some interval...
                    if (mainRenderer != null && mainRenderer.material != null)
                    {
                        // Reading Renderer.material gives this renderer its own material instance,
                        // so the random colour does not spread to other objects that share the
                        // material.
                        mainRenderer.material.color = Random.ColorHSV();
                    }

                    lastUpdateTime = timeAsDouble;
                }
            }
        }

        /// <summary>
        /// Unity's bool conversion is false for a destroyed object, so "(null)" is returned instead
        /// of reading gameObject.
        /// </summary>
        public string DebugName =>
            this ? gameObject.name : "(null)"; // The extra parenthesis are to indicate this is not an asset name (used to distinguish)...

        public GameObject GetGameObject => gameObject;

        public EntityType EntityType => EntityType.Totem;

        public bool GetIsControllerFullyInitialized()
        {
            // This controller always reports itself as fully initialized.
            return true;
        }

        public void SetControllerFullyInitialized(NetworkSystem.State.IReadonly networkSystemRo = null, WorldEngine.IReadonly worldEngineRo = null, WorldState.IReadonly worldStateRo = null,
            SharedDataLoader.AssetLibrary assetLibrary = null)
        {
            // EntityHandle must be assigned before this call, because it is copied into the fx
            // controller.
            Log.Assert(LogGroups.Gameplay, EntityHandle.IsValid, $"Require {nameof(EntityHandle)} to be valid",
                options: LogOptions.None);
            var totemFxStateController = TotemFxStateController;
            if (totemFxStateController)
            {
                totemFxStateController.EntityHandle = EntityHandle;
                totemFxStateController.TotemController = this;
                totemFxStateController.OnEntityControllerFullyInitialized();
            }
        }

        public void SetEntityVisible(bool setVisible)
        {
            Log.Info(LogGroups.Animation, $"Setting totem isVisible-UnitHandle:{EntityHandle}-setVisible:{setVisible}");
            // Deactivating the object also stops Update. GetEntityVisible reads activeInHierarchy,
            // so it can still be false after SetEntityVisible(true) if a parent is inactive.
            gameObject.SetActive(setVisible);
        }

        public bool GetEntityVisible()
        {
            return gameObject.activeInHierarchy;
        }

        public void RegisterDataViewers()
        {
            // Registration is deferred until the app is bound. Until appBinding is set,
            // TryGetVfxSystem fails and no targeting fx can spawn.
            appBinding = gameObject.FindApplicationBinding(true);
            if (appBinding != null)
            {
                appBinding.NotifyWhenAppBound(() => { appBinding.RegisterAllViewers(this); });
            }
        }

        public void UnregisterDataViewers()
        {
            if (appBinding != null)
            {
                appBinding.UnRegisterAllViewers(this);
            }
        }

        public void DeinitializeController()
        {
            if (TotemFxStateController != null)
            {
                TotemFxStateController.OnEntityControllerDeinitialized();
            }

            SetTargetingInactive();
        }

        public void NotifyEcsEvent(EcsEventSystem.Event evt, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            // Only hover events are handled. All other events are ignored.
            if (evt is EcsEventSystem.EventInputHoverEntity msgInputHoverMech)
            {
                var isHovered = msgInputHoverMech.IsHovered;

                if (TotemFxStateController != null)
                {
                    TotemFxStateController.SetHighlight(isHovered);
                }
            }
        }

        public void UpdateController(ViewsSystem.Components comps, float deltaTime)
        {
        }

        public void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotation, Fix setRotationSpeed)
        {
            SetEntityWorldPosition(setWorldPosition);
            SetEntityWorldPositionInitial(setWorldPositionInitial);
            SetEntityRotation(setRotation);
        }

        public void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotation)
        {
            SetEntityWorldPosition(setWorldPosition);
            SetEntityWorldPositionInitial(setWorldPositionInitial);
            SetEntityRotation(setRotation);
        }

        public FixVec3 GetEntityWorldPosition()
        {
            return transform.position.ToFixVec3();
        }

        public Vector3 GetOverheadUiOffset()
        {
            return new Vector3(0f, auraDisplayHeight, 0f);
        }

        public Vector3 GetOverheadUiWorldPosition(AppViewersDB.IReadonly viewersDbRo = null)
        {
            var attachOffset = GetOverheadUiOffset();
            // The offset turns with the totem but is not scaled. With height 2 and only a Y
            // rotation, position (5,0,3) gives (5,2,3).
            var uiWorldPos = transform.position + transform.rotation * attachOffset;
            return uiWorldPos;
        }

        public bool GetCanShowOverheadUi()
        {
            return canShowOverheadUI;
        }

        public NameplatePositionType GetNameplatePositionType()
        {
            return NameplatePositionType.Default;
        }

        public void SetEntityWorldPosition(FixVec2 setWorldPosition, bool allowInterpolation = false)
        {
            // allowInterpolation is ignored, and the transform snaps to the new position.
            var newPosition = setWorldPosition.FixVec2ToVector3();
            transform.position = newPosition;
        }

        public void SetEntityWorldPositionInitial(FixVec2 setWorldPosition)
        {
            WorldPositionInitial = setWorldPosition.FixVec2ToVector3();
        }

        public Quaternion GetEntityRotation()
        {
            return transform.localRotation;
        }

        public void SetEntityRotation(Fix setRotation, bool allowInterpolation = false)
        {
            // The Fix value is treated as degrees about the Y axis. For example, 90 turns forward
            // from +Z to +X.
            var newRotation = Quaternion.Euler(0, (float) setRotation, 0);
            transform.localRotation = newRotation;
        }

        public void SetEntityRotationToFace(FixVec2 targetWorldPosition, bool allowInterpolation = false)
        {
        }

        public void SetEntityScale(FixVec3 setScale)
        {
            transform.localScale = new Vector3((float) setScale.X, (float) setScale.Y, (float) setScale.Z);
        }

        public FixVec3 GetEntityForwardDirection()
        {
            return transform.forward.ToFixVec3();
        }

        public FixVec3 GetEntityRightDirection()
        {
            return transform.right.ToFixVec3();
        }

        public bool CanInteract =>
            TotemFxStateController != null && TotemFxStateController.CanInteract;

        public bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location)
        {
            if (TotemFxStateController != null)
            {
                return TotemFxStateController.TryGetFxConstraintLocation(option, out location);
            }

            // Location falls back to this transform, but false is returned, so callers must check
            // the result.
            location = transform;

            return false;
        }

        public bool IsTargetingActive()
        {
            return isTargetingActive;
        }

        public void SetTargetingActive(bool setIsTargetingLocked, bool setIsTargetingValid, TargetInfo.IReadonly targetInfo, FixVec2 relativeTargetPos)
        {
            isTargetingActive = true;
            isTargetingLocked = setIsTargetingLocked;
            isTargetingValid = setIsTargetingValid;

            targetingCurrentTargetInfo = targetInfo;
            targetingRelativeTargetPos = relativeTargetPos.FixVec2ToVector3();

            // Check if should be using client UI component...
            if (TryGetVfxSystem(out var vfxSystem))
            {
                // Currently always show player targeting VFX
                if (!handleFxTotemTargeting.IsValid() && vfxSystem.IsPlayerTargetingFxEnabled(targetInfo.GetRangeMode()))
                {
                    vfxSystem.TrySpawnTargetingFx(this, PredictionId.Invalid, out handleFxTotemTargeting);
                }

                // This runs on every call to refresh the fx position. It finds nothing if the
                // spawn was skipped or failed.
                if (vfxSystem.TryGetSpawnedFxInstance(handleFxTotemTargeting, out FxTargetingControllerPlayer targetingControllerPlayer))
                {
                    targetingControllerPlayer.SetTargetingActive(transform.position);
                }
            }
        }

        public void SetGamepadPingActive()
        {
            
        }

        public void SetGamepadPingInactive()
        {
            
        }

        public void SetPingSelectionIsActive(bool setIsActive)
        {
            
        }

        /// <summary>
        ///     Deactivates any associated targeting visuals on this totem,
        ///     and clears the targeted boolean to false
        /// </summary>
        public void SetTargetingInactive()
        {
            isTargetingActive = false;
            if (handleFxTotemTargeting.IsValid() && TryGetVfxSystem(out var vfxSystem))
            {
                vfxSystem.DespawnFx(ref handleFxTotemTargeting);
            }
        }

        public void SetIsTargeted(bool setIsTargeted)
        {
            
        }

        public interface IReadonly
        {
            EntityHandle EntityHandle { get; set; }
            string DebugName { get; }

            bool GetEntityVisible();
            bool GetIsControllerFullyInitialized();

            bool CanInteract { get; }
        }
    }
}
