using System;
using Cinemachine;
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using UnityEngine;
using System.Collections.Generic;
using static LansaLix.AudioSystem.State;
using FMODUnity;
using LansaLix.Playables;
using static LansaLix.VisualEffectsSystem.State;
using WorldHandle = LansaLix.Ares.WorldHandle;


namespace LansaLix
{
    /// <summary>
    /// This is the presentation side of a simulated unit. Positions and rotations arrive as
    /// fixed-point values and are converted to floats here. Unit content may be set later, so state
    /// received before it is cached and replayed in SetUnitContent.
    /// </summary>
    public abstract class WorldUnitController : MonoBehaviour, WorldUnitController.IReadonly, IDataViewerEntityGeneral, IDataViewerEntityTransform, IDataViewerUnitGeneral, IDataViewerTargeting, IDataViewerAIIntentUI, IDataViewerChanneledStatusEffectUI, IDataViewerHasAttachedCosmeticFx, IEntityController
    {
        [SerializeField] Transform unitContentContainer;
        protected ApplicationBinding appBinding = null;
        protected IAudioRequest audioSystemRequest = null;
        protected IWorldUnitContent unitContent = null;
        protected LansaLix.Ares.SharedSOs.UnitData unitData;
        bool isFullyInitialized = false;
        bool isCosmeticDisplayEnabled = false;
        protected FixedPointy.Fix rotationWorldState = FixedPointy.Fix.Zero;
        float rotationSpeed = 100.0f;

        float hitboxRadius = 0.0f;
        float moveCollisionRadius = 0.0f;

        bool interpolateFromPreviousWorldPos = false;
        Vector3 previousWorldPos = Vector3.zero;
        bool isPointerHovering = false;
        float moveAnimationSpeed = 0.0f;
        protected FxHandle handleFxMoveIndicator = new FxHandle();

        bool hiddenBecauseLocalPlayerIsInNarrativeStage = false;
        string animationState = string.Empty;
        string intentAnimationState = string.Empty;

        bool isTargetingActive = false;
        bool isTargetingLocked = false;
        bool isTargetingValid = false;
        Ares.SharedSOs.TargetInfo.IReadonly targetingCurrentTargetInfo = new Ares.SharedSOs.TargetInfo();
        Vector3 targetingRelativeTargetPos = Vector3.zero;
        bool isTargeted = false;
        FxHandle handleFxPlayerTargeting = new FxHandle();

        GameObject debugMoveCollisionObject;
        GameObject debugHitBoxObject;

        string intentAbilityId = string.Empty;

        bool AIIntentIsUIActive = false;
        AIActionTimingType AIIntentActionTiming = AIActionTimingType.None;
        AIActionIntentType AIIntentActionIntent = AIActionIntentType.None;
        Ares.SharedSOs.TargetInfo.IReadonly AIIntentCurrentTargetInfo = new Ares.SharedSOs.TargetInfo();
        public Vector3 AIIntentTargetWorldPos { get; private set; } = Vector3.zero;
        bool AIIntentUnitIsImmobile = false;

        bool AIDirectAttackIntentIsUIActive = false;
        AIActionIntentType AIDirectAttackIntentActionIntent = AIActionIntentType.None;
        public FixedPointy.Fix? AIDirectAttackIntentMaxAbilityDistance = null;

        FxHandle handleFxAiUnitTargeting = new FxHandle();
        FxHandle handleFxAiChanneledStatusEffect = new FxHandle();

        readonly List<ChanneledStatusEffectUI> channeledStatusEffectUIs = new List<ChanneledStatusEffectUI>();

        readonly List<CosmeticData> registeredCosmeticFx = new List<CosmeticData>(24);

        bool isVisible = true;

        /// <summary>
        /// This is a channeled link from this unit to a target. It is a value type, so list entries
        /// must be copied out, changed and written back.
        /// </summary>
        public struct ChanneledStatusEffectUI
        {
            public WorldHandle.Handle<WorldHandle.StatusEffect> stackInstanceHandle;
            public Vector3 targetWorldPos;

            internal IDataViewerEntityTransform targetEntityTransformViewer;
        }

        public interface IReadonly
        {
            EntityHandle EntityHandle { get; set; }
            string DebugName { get; }
            bool CutsceneMode { get; }
            bool GetEntityVisible();
            bool GetCanTriggerUnitAnimations();
            bool GetCanTriggerDeathAnimations();
            bool TryGetSpawnAnimationDuration(out float value);
            bool TryGetAbilityAnimationEventTime(AbilityAnimationTypeTag animationTypeTag, string animEventName, out float value);
            bool TryGetAbilityAnimationDuration(AbilityAnimationTypeTag animationTypeTag, out float value);
            Renderer GetVisualsRenderer();
            void SetCameraToFollowTransform(CinemachineVirtualCamera camera);
            bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location);
            bool GetIsControllerFullyInitialized();
            FixVec3 GetEntityWorldPosition();
        }

        public abstract CharacterClassType AnimationClassType { get; }

        protected abstract void SetUnitContentDerived(WorldUnitControllerContent newUnitContent);
        public abstract bool TryGetAbilityAnimationEventTime(AbilityAnimationTypeTag animationTypeTag, string animEventName, out float value);
        public abstract bool TryGetAbilityAnimationDuration(AbilityAnimationTypeTag animationTypeTag, out float value);
        public abstract bool TryGetAbilityMainAnimationDuration(AbilityAnimationTypeTag animationTypeTag, out float value);

        public virtual bool CutsceneMode { get; set; }

        public bool HiddenBecauseLocalPlayerIsInNarrativeStage
        {
            get => hiddenBecauseLocalPlayerIsInNarrativeStage;
            set
            {
                hiddenBecauseLocalPlayerIsInNarrativeStage = value;
                UpdateVisibility();
            }
        }

        public string DebugName
        {
            get
            {
                // IsNullOrDestroyed also covers content whose Unity object was destroyed. "this !=
                // null" uses Unity's overloaded equality, which is false for a destroyed
                // component, where reading gameObject would throw.
                if (unitContent.IsNullOrDestroyed() == false)
                {
                    return unitContent.DebugName;
                }
                else if (this != null)
                {
                    return gameObject.name;
                }

                return "(null)";
            }
        }

        public LansaLix.Ares.SharedSOs.UnitData UnitData => unitData;

        public GenericEntitySize GenericSize { get; set; }
        public Vector3 WorldPositionInitial { get; set; }

        public EntityHandle EntityHandle { get; set; } = EntityHandle.InvalidEntity;

        public AnimationClipStateService AnimationService => UnitFxStateController != null ? UnitFxStateController.FxStateAnimationService : null;
        public LansaLix.Ares.WorldUnitFxStateController UnitFxStateController => unitContent.IsNullOrDestroyed() == false ? unitContent.UnitFxStateController : null;
        public EquipmentVisualController UnitEquipmentVisualController => unitContent.IsNullOrDestroyed() == false ? unitContent.UnitEquipmentVisualController : null;

        void OnDestroy()
        {
            // Deinitialization runs before unregistering, so appBinding is still set and the vfx
            // system can still be reached to kill cosmetic fx.
            DeinitializeController();
            UnregisterDataViewers();
        }

        public void SetUnitType(LansaLix.Ares.SharedSOs.UnitData unitData)
        {
            this.unitData = unitData;
        }

        public bool IsUnitType(LansaLix.Ares.SharedSOs.UnitData unitData)
        {
            // Returns false when no unit data is set. The argument must be non-null.
            return UnitData != null && UnitData.Guid == unitData.Guid;
        }

        // NOTE: Any code run in Update previously should go in here so we don't use native Unity Update and can have more control over update order
        public virtual void UpdateController(ViewsSystem.Components comps, float deltaTime)
        {
            // Overrides must call this base method, or this unit's cosmetic fx and channeled links stop updating.
            UpdateCosmeticFx(comps, deltaTime);
            UpdateChanneledStatusEffectUIs();
        }

        protected bool TryGetVfxSystem(out IFxRequest vfxSystem)
        {
            vfxSystem = null;

            // Returns false until appBinding is set, or when the binding supplies no vfx request.
            // Every fx call in this class is skipped in that case.
            if (appBinding != null)
            {
                vfxSystem = appBinding.VfxRequest();
            }

            return vfxSystem != null;
        }

        public bool GetIsControllerFullyInitialized()
        {
            return isFullyInitialized;
        }

        public virtual void SetControllerFullyInitialized(NetworkSystem.State.IReadonly networkSystemRo = null, WorldEngine.IReadonly worldEngineRo = null, WorldState.IReadonly worldStateRo = null, AssetLibrary assetLibrary = null)
        {
            // This must be set before ResetAIIntentUIActive below. The intent setters store their
            // state but return early while the controller is not fully initialized, and the reset
            // replays any intent received before now.
            isFullyInitialized = true;

            SetCosmeticDisplayEnabled(true);
            ResetAIIntentUIActive();
            WorldUnitFxStateController unitFxState = UnitFxStateController;
            Log.Assert(LogGroups.Gameplay, unitFxState != null, "Expected to find a WorldUnitFxStateController on " + DebugName + " prefab");
            if (unitFxState != null)
            {
                unitFxState.EntityHandle = EntityHandle;
                unitFxState.UnitController = this;

                unitFxState.OnEntityControllerFullyInitialized();
            }
        }

        public virtual void DeinitializeController()
        {
            // If we had a unit fx controller, it should exist on DeinitializeController which destroys the unit 
            // so we need to let it know that it is deinitializing.
            WorldUnitFxStateController unitFxstate = UnitFxStateController;
            if (unitFxstate != null)
            {
                unitFxstate.OnEntityControllerDeinitialized();
            }

            SetEntityInactive();
            KillAllCosmeticFx();

            // These are cleared last because UnitFxStateController and the teardown above read
            // through unitContent. Afterwards, content-based queries return their defaults and the
            // Is...Complete checks report true.
            unitData = null;
            unitContent = null;
        }

        public GameObject GetGameObject
        {
            get { return gameObject; }
        }

        public EntityType EntityType { get { return LansaLix.Ares.EntityType.Unit; } }

        public void BindToAppWithoutRegisteringViewers()
        {
            // This binds without registering viewers, so audioSystemRequest is not set on this
            // path.
            appBinding = gameObject.FindApplicationBinding(true);
            Log.Assert(LogGroups.Engine, appBinding != null);
        }

        public void RegisterDataViewers()
        {
            // Viewers are registered and the audio request is fetched only once the app is bound,
            // which may be after this call returns.
            appBinding = gameObject.FindApplicationBinding(true);
            if (appBinding != null)
            {
                appBinding.NotifyWhenAppBound(delegate ()
                {
                    appBinding.RegisterAllViewers<WorldUnitController>(this);
                    audioSystemRequest = appBinding.AudioRequest();
                });
            }
        }

        public void UnregisterDataViewers()
        {
            // Cleared first so the audio request is not used while unregistering.
            audioSystemRequest = null;
            if (appBinding != null)
            {
                appBinding.UnRegisterAllViewers<WorldUnitController>(this);
            }
        }

        public void SetEntityVisible(bool setVisible)
        {
            // Unity reports a destroyed component as equal to null. This guard avoids touching its
            // gameObject.
            if (this == null)
            {
                return;
            }

            Log.Info(LogGroups.Gameplay, $"SetEntityVisible-Unit ({setVisible}): {DebugName}-UnitHandle:{EntityHandle}");
            isVisible = setVisible;
            UpdateVisibility();
        }

        public bool GetEntityVisible()
        {
            if (this == null)
            {
                return false;
            }

            // This reports activeInHierarchy, so an inactive parent also reads as not visible even
            // when isVisible is true.
            return gameObject.activeInHierarchy;
        }
        
        private void UpdateVisibility()
        {
            // Either flag can hide the unit. It is shown only when it is set visible and not
            // hidden for the narrative stage.
            gameObject.SetActive(isVisible && !hiddenBecauseLocalPlayerIsInNarrativeStage);
        }

        public void NotifyEcsEvent(EcsEventSystem.Event evt, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            if (evt is EcsEventSystem.EventInputHoverEntity eventInputHoverEntity)
            {
                isPointerHovering = eventInputHoverEntity.IsHovered;
            }
        }

        public void SetEntityInactive()
        {
            SetTargetingInactive();
            SetAIIntentUIInactive();
            SetUnitMovementRadiusInactive();
        }

        public void SetEntityHovered(bool isHovered)
        {
            isPointerHovering = isHovered;
        }

        public bool GetEntityHovered()
        {
            return isPointerHovering;
        }

        public FixVec3 GetEntityWorldPosition()
        {
            return transform.position.ToFixVec3();
        }

        public Vector3 GetOverheadUiOffset()
        {
            // The height is zero when content is missing, so the UI sits at the unit's pivot.
            return new Vector3(0f, (unitContent.IsNullOrDestroyed() ? 0f : unitContent.GetStatsDisplayHeight()), 0f);
        }

        public Vector3 GetOverheadUiWorldPosition(AppViewersDB.IReadonly viewersDbRo = null)
        {
            // The offset is rotated with the unit. Because the offset is purely vertical, yaw
            // leaves it unchanged: a stats height of 2 at (5,0,3) gives (5,2,3).
            return transform.position + transform.rotation * GetOverheadUiOffset();
        }

        public bool GetCanShowOverheadUi()
        {
            return unitContent.IsNullOrDestroyed() == false && unitContent.GetCanShowOverheadUI();
        }

        public NameplatePositionType GetNameplatePositionType()
        {
            return NameplatePositionType.Default;
        }

        public void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, FixedPointy.Fix setRotation, FixedPointy.Fix setRotationSpeed)
        {
            SetEntityWorldPosition(setWorldPosition, false);
            SetEntityWorldPositionInitial(setWorldPositionInitial);
            SetEntityRotation(setRotation, false);
            // This overload snaps the transform to the given rotation. The overload below only
            // stores the world state and leaves the transform as it is.
            transform.localRotation = Quaternion.Euler(0, (float)setRotation, 0);
            rotationSpeed = (float)setRotationSpeed;
        }

        public void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, FixedPointy.Fix setRotation)
        {
            SetEntityWorldPosition(setWorldPosition, false);
            SetEntityWorldPositionInitial(setWorldPositionInitial);
            SetEntityRotation(setRotation, false);
        }

        public virtual void SetEntityWorldPosition(FixVec2 setWorldPosition, bool allowInterpolation = false)
        {
            SetUnitWorldPosition(setWorldPosition, allowInterpolation);
        }

        public virtual void SetUnitWorldPositionWithMoveAnimation(FixVec2 setWorldPosition)
        {
            SetUnitWorldPosition(setWorldPosition, true);
        }

        public void SetUnitWorldPositionForCutscene(FixVec2 setWorldPosition, bool allowInterpolation = false)
        {
            SetUnitWorldPosition(setWorldPosition, allowInterpolation);
        }

        public void SetEntityWorldPositionInitial(FixVec2 setWorldPosition)
        {
            WorldPositionInitial = setWorldPosition.FixVec2ToVector3();
        }

        void SetUnitWorldPosition(FixVec2 setWorldPosition, bool allowInterpolation)
        {
            Vector3 newPosition = setWorldPosition.FixVec2ToVector3();
            // previousWorldPos becomes the current transform position only when this call and the
            // previous call both allowed interpolation. Otherwise it equals the new position, so a
            // snap, and the first interpolated move after a snap, both give a move speed of zero.
            previousWorldPos = (allowInterpolation && interpolateFromPreviousWorldPos) ? transform.position : newPosition;
            transform.position = newPosition;
            // This is set after previousWorldPos is read, so during the next call the flag
            // describes this call.
            interpolateFromPreviousWorldPos = allowInterpolation;
            // The speed is the distance covered by this one update, not a per-second rate. Moving
            // from (0,0,0) to (3,0,4) with interpolation active gives 5.
            moveAnimationSpeed = Vector3.Distance(newPosition, previousWorldPos);
            if(unitContent.IsNullOrDestroyed() == false)
            {
                unitContent.SetUnitMovementAnimationSpeed(moveAnimationSpeed);
            }
        }

        public Quaternion GetEntityRotation()
        {
            return Quaternion.identity;
        }

        public virtual void SetEntityRotation(FixedPointy.Fix rotation, bool allowInterpolation = false)
        {
            rotationWorldState = rotation;
        }

        public void SetUnitRotationForCutscene(FixedPointy.Fix targetRotation, bool allowInterpolation = false)
        {
            rotationWorldState = targetRotation;

            // With interpolation only the world state changes, and the transform catches up
            // through RotateTowardsWorldState. Without it the transform snaps at once.
            if (!allowInterpolation)
            {
                Quaternion rotation = Quaternion.Euler(0, targetRotation.ToFloat(), 0);
                transform.localRotation = rotation;
            }
        }

        public void SetUnitRotationForCutscene(Quaternion targetRotation, bool allowInterpolation = false)
        {
            // Only the yaw of the quaternion is kept. Pitch and roll are dropped.
            Fix newRotation = targetRotation.eulerAngles.y.ToFix();
            SetUnitRotationForCutscene(newRotation, allowInterpolation);
        }

        public void SetUnitRotationToFaceForCutscene(Vector3 targetWorldPosition, bool allowInterpolation = false)
        {
            Vector3 vectorDirection = (targetWorldPosition - transform.position).normalized;
            // normalized returns the zero vector when the target is at the unit's own position,
            // which leaves no direction to face.
            if(Mathf.Approximately(vectorDirection.magnitude, 0f))
            {
                return;
            }

            float newRotation = Quaternion.FromToRotation(Vector3.forward, vectorDirection).eulerAngles.y;

            SetUnitRotationForCutscene(newRotation.ToFix(), allowInterpolation);
        }

        public void SetEntityRotationToFace(FixVec2 targetWorldPosition, bool allowInterpolation = false)
        {
            Vector3 vectorDirection = (targetWorldPosition.FixVec2ToVector3() - transform.position).normalized;
            // Returns without change when the target sits at the unit's own position, where no
            // facing can be derived.
            if (
                FixedPointy.Fix.Approximately((targetWorldPosition - transform.position.ToFixVec2()).GetMagnitude(), FixedPointy.Fix.Zero)
            )
            {
                return;
            }
            // FromToRotation from forward gives the yaw in degrees in [0, 360). A target along +X
            // yields 90.
            float newRotation = (vectorDirection != Vector3.zero)? Quaternion.FromToRotation(Vector3.forward, vectorDirection).eulerAngles.y :0f;
            // Skips the call when the facing is already within fixed-point tolerance of the stored
            // rotation, so SetEntityRotation is not called for no change.
            if (FixedPointy.Fix.Approximately(FixedPointy.FixedPointyExtensions.ToFix(newRotation), rotationWorldState))
            {
                return;
            }
            SetEntityRotation(newRotation.ToFix(), allowInterpolation);
        }

        protected void RotateTowardsWorldState(float dt)
        {
            // Only yaw is applied. rotationWorldState holds degrees around the Y axis.
            Quaternion worldRotation = Quaternion.Euler(0, rotationWorldState.ToFloat(), 0);
            // rotationSpeed is in degrees per second. At the default of 100 and a dt of 0.02, the
            // unit turns at most 2 degrees this step.
            transform.localRotation = Quaternion.RotateTowards(transform.localRotation, worldRotation, rotationSpeed * dt);
        }

        public virtual void SetEntityScale(FixVec3 scale)
        {
            transform.localScale = new Vector3((float)scale.X, (float)scale.Y, (float)scale.Z);
        }

        public FixVec3 GetEntityForwardDirection()
        {
            return transform.forward.ToFixVec3();
        }

        public FixVec3 GetEntityRightDirection()
        {
            return transform.right.ToFixVec3();
        }

        public void SetUnitContent(WorldUnitControllerContent unitContentGameObject)
        {
            // Any previous content is detached from the container before the new one is parented.
            // Detached children are not destroyed here.
            unitContentContainer.DetachChildren();
            GameObjectUtil.SetParentKeepLocalScale(unitContentGameObject.transform, unitContentContainer, false);
            unitContent = unitContentGameObject;
            // The cached handle, targeted flag, move speed and animation states are pushed after
            // parenting. This way, state received before the art loaded takes effect on the new
            // content.
            unitContent.SetUnitHandle(EntityHandle);
            unitContent.SetIsTargeted(isTargeted);
            // Derived setup runs after the handle and targeted state are applied, but before the
            // animation states are replayed.
            SetUnitContentDerived(unitContentGameObject);
            // Random.Range with floats includes both ends, so each unit gets an idle offset in [0,
            // 1].
            unitContent.SetUnitIdleAnimationOffset(UnityEngine.Random.Range(0f, 1f));
            unitContent.SetUnitMovementAnimationSpeed(moveAnimationSpeed);
            unitContent.SetUnitAnimationState(animationState);
            unitContent.SetUnitIntentAnimationState(intentAnimationState);
        }

        public void SetUnitHitboxRadius(FixedPointy.Fix hitboxRadius, FixedPointy.Fix moveCollisionRadius)
        {
            this.hitboxRadius = hitboxRadius.ToFloat();
            this.moveCollisionRadius = moveCollisionRadius.ToFloat();
        }

        public void ShowMoveCollisionRadius()
        {
            if (!CoreUtilShared.AreCheatsEnabled())
            {
                return;
            }

            // The debug cylinder is created once and reused on later calls. Hiding it only
            // deactivates it.
            if (debugMoveCollisionObject == null)
            {
                debugMoveCollisionObject = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            }
            debugMoveCollisionObject.SetActive(true);
            Transform parent = this.transform;
            Vector3 position = parent.position;
            // Unity's cylinder primitive is 2 units tall with a diameter of 1. A Y scale of 0.2
            // therefore gives a 0.4-unit disc centred 0.1 above the ground.
            debugMoveCollisionObject.transform.position = new Vector3(position.x, 0.1f, position.z);
            debugMoveCollisionObject.transform.SetParent(parent);
            SetDebugMaterial(debugMoveCollisionObject, new Color(0.04f, 0f, 1f, 0.40f));
            float diameter = moveCollisionRadius * 2f;
            // Scale is set after parenting, so it is local and multiplied by the unit's own scale.
            // A move radius of 1.5 gives an X/Z scale of 3.
            debugMoveCollisionObject.transform.localScale = new Vector3(diameter, 0.2f, diameter);
        }


        public void HideMoveCollisionRadius()
        {
            if(debugMoveCollisionObject != null)
            {
                debugMoveCollisionObject.SetActive(false);
            }
        }

        public void DebugShowHitBoxes(FixedPointy.Fix radius)
        {
            if (!CoreUtilShared.AreCheatsEnabled())
            {
                return;
            }

            if (debugHitBoxObject == null)
            {
                debugHitBoxObject = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            }
            debugHitBoxObject.SetActive(true);
            Transform parent = this.transform;
            Vector3 position = parent.position;
            // A Y scale of 1 makes this cylinder 2 units tall, centred 0.5 above the ground.
            debugHitBoxObject.transform.position = new Vector3(position.x, 0.5f, position.z);
            SetDebugMaterial(debugHitBoxObject, new Color(1f, 0f, 0.09f, 0.40f));        
            float diameter = radius.ToFloat() * 2f;
            debugHitBoxObject.transform.localScale = new Vector3(diameter, 1f, diameter);
            // Parented last with worldPositionStays, so Unity adjusts the local scale to keep the
            // world size set above.
            debugHitBoxObject.transform.SetParent(parent, true);
        }

        private void SetDebugMaterial(GameObject debugGameObject, Color color)
        {
            if (!CoreUtilShared.AreCheatsEnabled())
            {
                return;
            }

            // Renderer.material returns a per-renderer instance, so these changes leave the shared
            // material of other primitives alone.
            Material material = debugGameObject.GetComponent<MeshRenderer>().material;
            // The tag, blend factors, disabled depth writes, premultiplied alpha keyword and
            // render queue 3000 (Unity's Transparent queue) together switch the material to
            // transparent rendering, so the colour's alpha shows.
            material.SetOverrideTag("RenderType", "Transparent");
            material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.One);
            material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetFloat("_ZWrite", 0);
            material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
            material.renderQueue = 3000;
            // Surface type 1 and its keyword mark the surface transparent for shaders that read
            // these properties.
            material.SetFloat("_Surface", 1f);
            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.color = color;
        }

        public void DebugHideHitBoxes()
        {
            if (debugHitBoxObject != null)
            {
                debugHitBoxObject.SetActive(false);
            }

        }

        public void SetUnitMovementRadiusInactive()
        {

            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                // The move indicator is killed only when unit movement fx is enabled. Otherwise
                // the handle is left as it is.
                if (vfxSystem.IsUnitMovementFxEnabled)
                {
                    vfxSystem.KillFx(ref handleFxMoveIndicator);
                }
            }
        }

        public bool TrySetUnitSpawnAnimation()
        {
            bool success = false;

            Log.Info(LogGroups.Animation, $"Setting unit spawn animation-UnitEntityHandle:{EntityHandle}");

            if (unitContent.IsNullOrDestroyed() == false)
            {
                success = unitContent.TrySetUnitSpawnAnimation();
            }
            else
            {
                Log.Warning(LogGroups.Animation, $"Unable to set animation for unit because unit content was not loaded-EntityHandle:{EntityHandle}");
            }

            return success;
        }

        public void SetUnitAnimationState(string newAnimationState)
        {
            Log.Info(LogGroups.Animation, $"Setting unit animation state-UnitEntityHandle:{EntityHandle}-newAnimationState:{newAnimationState}");

            // If we have it, pass it along, otherwise store it for now and set it once the art loads
            if(unitContent.IsNullOrDestroyed() == false)
            {
                unitContent.SetUnitAnimationState(newAnimationState);
            }
            // Stored in either case, so SetUnitContent can replay the latest state onto content
            // loaded later.
            animationState = newAnimationState;
        }

        public void SetUnitIntentAnimationState(string newIntentAnimationState)
        {
            Log.Info(LogGroups.Animation, $"Setting unit intent animation state-UnitEntityHandle:{EntityHandle}-newAnimationState:{newIntentAnimationState}");

            // If we have it, pass it along, otherwise store it for now and set it once the art loads
            if (unitContent.IsNullOrDestroyed() == false)
            {
                unitContent.SetUnitIntentAnimationState(newIntentAnimationState);
            }
            else
            {
                Log.Warning(LogGroups.Animation, $"Unable to set intent animation for unit because unit content was not loaded-EntityHandle:{EntityHandle}");
            }
            // Stored even when the content is missing, so SetUnitContent can apply it once the
            // content is set.
            intentAnimationState = newIntentAnimationState;
        }

        public bool TryGetAbilityAnimationMoveType(LansaLix.Ares.AbilityAnimationTypeTag animationTypeTag, out AbilityMoveAnimationType value)
        {
            bool success = false;
            value = AbilityMoveAnimationType.NONE;

            if (unitContent.IsNullOrDestroyed() == false)
            {
                success = unitContent.TryGetAbilityAnimationMoveTypeFromViewer(animationTypeTag, out value);
            }
            else
            {
                Log.Warning(LogGroups.Animation, $"Unable to get ability move animation type for unit because unit content was not loaded-EntityHandle:{EntityHandle}");
            }

            return success;
        }

        public bool SetUnitAbilityAnimation(AbilityAnimationTypeTag animationTypeTag)
        {
            bool success = false;

            Log.Info(LogGroups.Animation, $"Setting unit ability animation-UnitEntityHandle:{EntityHandle}-animationTypeTag:{animationTypeTag}");

            if (unitContent.IsNullOrDestroyed() == false)
            {
                success = unitContent.SetUnitAbilityAnimation(animationTypeTag);
            }
            else
            {
                Log.Warning(LogGroups.Animation, $"Unable to set animation for unit because unit content was not loaded-EntityHandle:{EntityHandle}");
            }

            return success;
        }

        public void SetUnitHitAnimation()
        {
            Log.Info(LogGroups.Animation, $"Setting unit on-hit animation-UnitEntityHandle:{EntityHandle}");

            if (unitContent.IsNullOrDestroyed() == false)
            {
                unitContent.SetUnitHitAnimation();
            }
        }

		public void SetUnitDeadAnimation(float animationDurationInSeconds, FixVec3 attackDirection)
        {
            Log.Info(LogGroups.Animation, $"Setting unit dead animation-UnitEntityHandle:{EntityHandle}");

            if (unitContent.IsNullOrDestroyed() == false)
            {
                unitContent.SetUnitDeadAnimation(animationDurationInSeconds, attackDirection);
            }
        }

        public bool IsSpawnAnimationStarted()
        {
            // With no content these animation checks report true, so callers waiting on a spawn,
            // ability or hit animation are not held up.
            return unitContent.IsNullOrDestroyed() || unitContent.IsSpawnAnimationStarted();
        }

        public bool IsSpawnAnimationComplete()
        {
            return unitContent.IsNullOrDestroyed() || unitContent.IsSpawnAnimationComplete();
        }

        public bool IsAbilityAnimationComplete()
        {
            return unitContent.IsNullOrDestroyed() || unitContent.IsAbilityAnimationComplete();
        }

        public bool IsAbilityMainAnimationStarted()
        {
            return unitContent.IsNullOrDestroyed() || unitContent.IsAbilityMainAnimationStarted();
        }

        public bool IsAbilityMainAnimationComplete()
        {
            return unitContent.IsNullOrDestroyed() || unitContent.IsAbilityMainAnimationComplete();
        }

        public bool IsHitReactAnimationComplete()
        {
            return unitContent.IsNullOrDestroyed() || unitContent.IsHitReactAnimationComplete();
        }

        public void SetCameraToFollowTransform(CinemachineVirtualCamera camera)
        {
            camera.Follow = transform;
        }

        public bool GetCanTriggerUnitAnimations()
        {
            return unitContent.IsNullOrDestroyed() == false && unitContent.GetCanTriggerUnitAnimations();
        }

        public bool GetUsePersistentAIIntent()
        {
            return unitContent.IsNullOrDestroyed() == false && unitContent.GetUsePersistentAIIntent();
        }

        public bool GetCanTriggerDeathAnimations()
        {
            return unitContent.IsNullOrDestroyed() == false && unitContent.GetCanTriggerDeathAnimations();
        }

        public bool TryGetSpawnAnimationDuration(out float value)
        {
            bool success = false;

            value = 0f;

            Ares.WorldUnitFxStateController unitFxController = UnitFxStateController;
            if (unitFxController is not null)
            {
                UnitAnimsData unitAnimData = unitFxController.OptionalAnims;
                if (unitAnimData is not null)
                {
                    if (unitAnimData.TryGetSpawnAnimation(out AnimationClip clip))
                    {
                        // The duration in seconds comes from the clip. The value stays 0 when
                        // there is no fx controller, no optional anims or no spawn clip.
                        value = clip.length;
                        success = true;
                    }
                }
            }

            return success;
        }

        public AnimatorUpdater GetAnimatorUpdater()
        {
            if (unitContent.IsNullOrDestroyed() == false)
            {
                return unitContent.AnimatorUpdater;
            }
            return null;
        }

        public AnimationEventDispatcher GetAnimationEventDispatcher()
        {
            if (unitContent.IsNullOrDestroyed() == false)
            {
                return unitContent.AnimEventDispatcher;
            }
            return null;
        }

        public Renderer GetVisualsRenderer()
        {
            if (unitContent.IsNullOrDestroyed() == false)
            {
                return unitContent.GetVisualsRenderer();
            }
            return null;
        }

        public bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location)
        {
            if(UnitFxStateController != null)
            {
                return UnitFxStateController.TryGetFxConstraintLocation(option, out location);
            }
            // On failure, location still holds this transform as a fallback. The return value
            // tells callers it is not the requested constraint.
            location = transform;
            return false;
        }

        public bool TryGetEquipmentRenderers(EquipmentType typeEquipment, List<Renderer> results)
        {
            if (appBinding != null)
            {
                AppViewersDB viewersDb = appBinding.AppViewersDB();
                if (viewersDb != null)
                {
                    if (viewersDb.TryGetViewer(EntityHandle, out IDataViewerEntityEquipment dataViewerEquipmentVisual))
                    {
                        if(dataViewerEquipmentVisual.TryGetEquipmentRenderers(typeEquipment, results))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool IsTargetingActive()
        {
            return isTargetingActive;
        }

        public void SetTargetingActive(bool isTargetingLocked, bool isTargetingValid, Ares.SharedSOs.TargetInfo.IReadonly targetInfo, FixedPointy.FixVec2 relativeTargetPos)
        {
            isTargetingActive = true;
            this.isTargetingLocked = isTargetingLocked;
            this.isTargetingValid = isTargetingValid;
            targetingCurrentTargetInfo = targetInfo;
            targetingRelativeTargetPos = relativeTargetPos.FixVec2ToVector3();

            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                // "IsValid() == true == false" reads as "not valid". A new fx is spawned only when
                // none is held and player targeting fx is enabled for the target's range mode. An
                // fx that is already held is reused and reactivated at the current position.
                if (handleFxPlayerTargeting.IsValid() == true == false && vfxSystem.IsPlayerTargetingFxEnabled(targetInfo.GetRangeMode()))
                {
                    vfxSystem.TrySpawnTargetingFx(this, PredictionId.Invalid, out handleFxPlayerTargeting);
                }
                if (vfxSystem.TryGetSpawnedFxInstance(handleFxPlayerTargeting, out FxTargetingControllerPlayer controller))
                {
                    controller.SetTargetingActive(transform.position);
                }
            }
        }

        public void SetPingSelectionIsActive(bool setIsActive)
        {
            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                // This spawns the shared player targeting fx on demand when none is held, with no
                // range-mode check.
                if (handleFxPlayerTargeting.IsValid() == true == false)
                {
                    vfxSystem.TrySpawnTargetingFx(this, PredictionId.Invalid, out handleFxPlayerTargeting);
                }
                if (vfxSystem.TryGetSpawnedFxInstance(handleFxPlayerTargeting, out FxTargetingControllerPlayer controller))
                {
                    controller.SetWorldPingOverheadSelectionActive(setIsActive);
                }
            }
        }

        public void SetGamepadPingActive()
        {
            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                if (handleFxPlayerTargeting.IsValid() == true == false)
                {
                    vfxSystem.TrySpawnTargetingFx(this, PredictionId.Invalid, out handleFxPlayerTargeting);
                }
                if (vfxSystem.TryGetSpawnedFxInstance(handleFxPlayerTargeting, out FxTargetingControllerPlayer controller))
                {
                    controller.SetWorldPingActive(transform.position);
                }
            }
        }

        public void SetTargetingInactive()
        {
            isTargetingActive = false;

            // The player targeting fx handle is shared by targeting, pings and ability display. It
            // is despawned here only when no gamepad ping is still running on it, and the early
            // return keeps the handle valid.
            if (handleFxPlayerTargeting.IsValid() == true)
            {
                if (TryGetVfxSystem(out IFxRequest vfxSystem))
                {
                    if (vfxSystem.TryGetSpawnedFxInstance(handleFxPlayerTargeting, out FxTargetingControllerPlayer controller))
                    {
                        controller.SetTargetingInactive();

                        //don't destroy if still gamepadPinging 
                        if (controller.IsGamepadWorldPinging)
                        {
                            return;
                        }

                    }

                    vfxSystem.DespawnFx(ref handleFxPlayerTargeting);
                }
            }
        }

        public void SetGamepadPingInactive()
        {
            // This mirrors SetTargetingInactive: the shared fx is despawned only when targeting
            // has also ended, and isTargetingActive is cleared together with it.
            if (handleFxPlayerTargeting.IsValid() == true)
            {
                if (TryGetVfxSystem(out IFxRequest vfxSystem))
                {
                    if (vfxSystem.TryGetSpawnedFxInstance(handleFxPlayerTargeting, out FxTargetingControllerPlayer controller))
                    {
                        controller.SetGamepadWorldPingInactive();

                        //don't destroy if still targeting 
                        if (controller.IsTargeting)
                        {
                            return;
                        }

                    }
                    // If the player takes damage and it changes target abilities during the targeting phase - the ping will persist (but keep animating).
                    // This preserves the selected target in the state machine, which is really good to keep the behaviour consistent and allows for using the 
                    // gamepad ping on a targeting state.
                    isTargetingActive = false;
                    vfxSystem.DespawnFx(ref handleFxPlayerTargeting);
                }
            }
        }

        public void ClearAbilities()
        {
            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                if (handleFxPlayerTargeting.IsValid() == true == false)
                {
                    vfxSystem.TrySpawnTargetingFx(this, PredictionId.Invalid, out handleFxPlayerTargeting);
                }
                if (vfxSystem.TryGetSpawnedFxInstance(handleFxPlayerTargeting, out FxTargetingControllerPlayer controller))
                {
                    controller.ClearAbilities();
                }
            }
        }

        public void UpgradeAbility(string fromAbilityId)
        {
            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                if (handleFxPlayerTargeting.IsValid() == true == false)
                {
                    vfxSystem.TrySpawnTargetingFx(this, PredictionId.Invalid, out handleFxPlayerTargeting);
                }
                if (vfxSystem.TryGetSpawnedFxInstance(handleFxPlayerTargeting, out FxTargetingControllerPlayer controller))
                {
                    controller.UpgradeTargetAbility(fromAbilityId);
                }
            }
        }

        public void SetIsTargeted(bool isTargeted)
        {
            // Cached so SetUnitContent can pass it to content loaded later.
            this.isTargeted = isTargeted;

            if (unitContent.IsNullOrDestroyed() == false)
            {
                unitContent.SetIsTargeted(isTargeted);
            }
        }

        public void SetAIIntentUIActive(string setIntentAbilityId, AIActionTimingType actionTiming, AIActionIntentType actionIntent, Ares.SharedSOs.TargetInfo.IReadonly targetInfo, FixedPointy.FixVec2 targetWorldPos, bool isImmobile)
        {
            intentAbilityId = setIntentAbilityId;

            AIIntentIsUIActive = true;
            AIIntentActionTiming = actionTiming;
            AIIntentActionIntent = actionIntent;
            AIIntentCurrentTargetInfo = targetInfo;
            AIIntentTargetWorldPos = targetWorldPos.FixVec2ToVector3();
            AIIntentUnitIsImmobile = isImmobile;

            // The state stored above is kept even when returning here, so it can be replayed
            // later.
            if (GetIsControllerFullyInitialized() == false)
            {
                return;
            }

            if (unitContent.IsNullOrDestroyed() == false && unitContent.GetCanShowTargetingVisuals() == false)
            {
                // Content that cannot show targeting visuals clears the intent entirely, including
                // the stored state, so a later ResetAIIntentUIActive does not bring it back. When
                // the content is missing this check is skipped.
                ClearAIIntentUI();
                return;
            }

            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                if (
                    handleFxAiUnitTargeting.IsValid() == true == false 
                    && vfxSystem.IsAiUnitTargetingFxEnabled(AIIntentActionTiming, AIIntentCurrentTargetInfo.GetRangeMode())
                )
                {
                    vfxSystem.TrySpawnTargetingFx(this, PredictionId.Invalid, out handleFxAiUnitTargeting);
                }
                if (vfxSystem.TryGetSpawnedFxInstance(handleFxAiUnitTargeting, out FxTargetingController controller))
                {
                    controller.SetTargetingActive(intentAbilityId, this, AIIntentActionTiming, AIIntentActionIntent, AIIntentCurrentTargetInfo, AIIntentTargetWorldPos, 0.0f);
                }
            }
        }

        public void SetAIDirectAttackIntentUIActive(string setIntentAbilityId, AIActionIntentType actionIntent, FixedPointy.Fix maxAbilityDistance)
        {
            intentAbilityId = setIntentAbilityId;

            AIDirectAttackIntentIsUIActive = true;
            AIDirectAttackIntentActionIntent = actionIntent;
            // A non-null distance marks the direct-attack intent as replayable by
            // ResetAIIntentUIActive.
            AIDirectAttackIntentMaxAbilityDistance = maxAbilityDistance;

            if (GetIsControllerFullyInitialized() == false)
            {
                return;
            }

            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                // The spawn check uses the direct-attack timing with no range mode. The fx handle
                // is shared with the regular AI intent.
                if (handleFxAiUnitTargeting.IsValid() == true == false && vfxSystem.IsAiUnitTargetingFxEnabled(AIActionTimingType.OnNextTurnDirectAttack, RangeMode.None))
                {
                    vfxSystem.TrySpawnTargetingFx(this, PredictionId.Invalid, out handleFxAiUnitTargeting);
                }
                if (vfxSystem.TryGetSpawnedFxInstance(handleFxAiUnitTargeting, out FxTargetingControllerEnemy controller))
                {
                    // The target info and world position come from the regular AI intent fields,
                    // so once that intent is cleared they hold their defaults.
                    controller.SetTargetingActive(intentAbilityId, this, AIActionTimingType.OnNextTurnDirectAttack, AIDirectAttackIntentActionIntent, AIIntentCurrentTargetInfo, AIIntentTargetWorldPos, maxAbilityDistance.ToFloat());
                }
            }
        }

        public void ResetAIIntentUIActive()
        {
            if (AIIntentIsUIActive)
            {
                // This replays the stored regular intent with its own saved values, which is how
                // an intent set before full initialization becomes visible.
                SetAIIntentUIActive(intentAbilityId, AIIntentActionTiming, AIIntentActionIntent, AIIntentCurrentTargetInfo, AIIntentTargetWorldPos.ToFixVec2(), AIIntentUnitIsImmobile);
            }

            // A direct-attack intent is replayed only while its max distance is stored. Clearing
            // it sets the distance to null.
            if (AIDirectAttackIntentIsUIActive && AIDirectAttackIntentMaxAbilityDistance != null)
            {
                // Both intents share intentAbilityId, so this replay uses whichever ability id was
                // set last.
                SetAIDirectAttackIntentUIActive(intentAbilityId, AIDirectAttackIntentActionIntent, AIDirectAttackIntentMaxAbilityDistance.Value);
            }
        }

        public void SetAIIntentUIInactive()
        {
            ClearAIIntentUI();
        }

        public void SetAIDirectAttackIntentUIInactive()
        {
            ClearAIDirectAttackIntentUI();
        }

        private void ClearAIIntentUI()
        {
            AIIntentIsUIActive = false;
            AIIntentActionTiming = AIActionTimingType.None;
            AIIntentActionIntent = AIActionIntentType.None;
            AIIntentCurrentTargetInfo = new Ares.SharedSOs.TargetInfo();
            AIIntentTargetWorldPos = Vector3.zero;
            AIIntentUnitIsImmobile = false;

            // The regular and direct-attack intents share handleFxAiUnitTargeting, so clearing
            // either one despawns the fx shown for both. Units using persistent AI intent keep the
            // fx, and only the stored state is reset.
            if (handleFxAiUnitTargeting.IsValid() == true && GetUsePersistentAIIntent() == false && TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                vfxSystem.DespawnFx(ref handleFxAiUnitTargeting);
            }
        }

        private void ClearAIDirectAttackIntentUI()
        {
            AIDirectAttackIntentIsUIActive = false;
            AIDirectAttackIntentActionIntent = AIActionIntentType.None;
            AIDirectAttackIntentMaxAbilityDistance = null;

            if (handleFxAiUnitTargeting.IsValid() == true && GetUsePersistentAIIntent() == false && TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                vfxSystem.DespawnFx(ref handleFxAiUnitTargeting);
            }
        }

        public IReadOnlyList<ChanneledStatusEffectUI> GetChanneledStatusEffectUIs()
        {
            return channeledStatusEffectUIs;
        }

        private void UpdateChanneledStatusEffectUIs()
        {
            for(int i = 0; i < channeledStatusEffectUIs.Count; i++)
            {
                ChanneledStatusEffectUI chanelledUI = channeledStatusEffectUIs[i];

                // Each entry keeps its target's transform viewer, so the link end follows a moving
                // target. The viewer must be non-null.
                Vector3 targetWorldPosition = chanelledUI.targetEntityTransformViewer.GetEntityWorldPosition().ToVector3();
                chanelledUI.targetWorldPos = targetWorldPosition;
                // Indexing the list returns a copy of the struct, so the updated copy must be
                // written back.
                channeledStatusEffectUIs[i] = chanelledUI;
            }
        }

        public void SetChanneledStatusEffectUIActive(WorldHandle.Handle<WorldHandle.StatusEffect> statusEffectStackInstanceHandle, IDataViewerEntityTransform targetEntityTransformViewer)
        {
            bool foundAndReplaced = false;

            FixVec3 targetWorldPosition = targetEntityTransformViewer.GetEntityWorldPosition();
            Vector3 targetWorldPos = targetWorldPosition.ToVector3();

            ChanneledStatusEffectUI statusEffectUI = new ChanneledStatusEffectUI();
            statusEffectUI.stackInstanceHandle = statusEffectStackInstanceHandle;
            statusEffectUI.targetWorldPos = targetWorldPos;
            statusEffectUI.targetEntityTransformViewer = targetEntityTransformViewer;

            for (int i = 0; i < channeledStatusEffectUIs.Count; i++)
            {
                // An entry with the same stack instance handle is replaced rather than duplicated,
                // so each handle appears at most once.
                if(channeledStatusEffectUIs[i].stackInstanceHandle == statusEffectStackInstanceHandle)
                {
                    channeledStatusEffectUIs[i] = statusEffectUI;
                    foundAndReplaced = true;
                    break;
                }
            }

            if(foundAndReplaced == false)
            {
                channeledStatusEffectUIs.Add(statusEffectUI);
            }

            // This only sets the rotation world state toward the target. The transform turns only
            // where RotateTowardsWorldState runs.
            SetEntityRotationToFace(targetWorldPosition.ToFixVec2());
        }

        public void SetChanneledStatusEffectUIInactive(WorldHandle.Handle<WorldHandle.StatusEffect> statusEffectStackInstanceHandle)
        {
            // The effect being killed will take care of killing itself, so don't rely on it to despawn itself
            handleFxAiChanneledStatusEffect.Invalidate();

            bool foundAndRemoved = false;

            // Only the first match found from the end is removed. Entries added through
            // SetChanneledStatusEffectUIActive are unique per handle.
            for (int i = channeledStatusEffectUIs.Count - 1; i >= 0; i--)
            {
                if (channeledStatusEffectUIs[i].stackInstanceHandle == statusEffectStackInstanceHandle)
                {
                    channeledStatusEffectUIs.RemoveAt(i);
                    foundAndRemoved = true;
                    break;
                }
            }

            if (foundAndRemoved == false)
            {
                Log.Warning(LogGroups.UI, $"Unable to find channeled status effect UI with given status effect stack instance handle, while removing UI. EntityHandle:{EntityHandle}-statusEffectStackInstanceHandle:{statusEffectStackInstanceHandle}");
            }
        }

        public void SetChanneledStatusEffectUIsTargetingUnitInactive(EntityHandle targetUnitHandle)
        {
            // Iterating backwards keeps RemoveAt from skipping the element that shifts into the
            // removed slot. Every entry aimed at the unit is removed.
            for (int i = channeledStatusEffectUIs.Count - 1; i >= 0; i--)
            {
                if (channeledStatusEffectUIs[i].targetEntityTransformViewer.EntityHandle == targetUnitHandle)
                {
                    channeledStatusEffectUIs.RemoveAt(i);
                }
            }
        }

        public void SetAllChanneledStatusEffectUIsInactive()
        {
            channeledStatusEffectUIs.Clear();
        }

        public void RegisterChanneledVfx(FxHandle handle)
        {
            handleFxAiChanneledStatusEffect = handle;
        }

        public void UnregisterChanneledVfx()
        {
            // This forgets the handle without despawning the fx.
            handleFxAiChanneledStatusEffect.Invalidate();
        }

        public void RegisterCosmeticFx(CosmeticData cosmeticData)
        {
            if (cosmeticData == null)
            {
                return;
            }

            // Duplicate references are ignored, so each CosmeticData is held once, and null is
            // never stored.
            if(registeredCosmeticFx.Contains(cosmeticData))
            {
                return;
            }

            registeredCosmeticFx.Add(cosmeticData);
        }

        public void UnregisterCosmeticFx(CosmeticData cosmeticData)
        {
            if (cosmeticData == null)
            {
                return;
            }

            registeredCosmeticFx.Remove(cosmeticData);
        }

        public bool TryGetRegisteredCosmeticFx(CosmeticSlotType cosmeticSlotType, out CosmeticData cosmeticData)
        {
            // Returns the first registered entry for the slot, in registration order.
            foreach (CosmeticData regCosmeticData in registeredCosmeticFx)
            {
                if(regCosmeticData != null && regCosmeticData.CosmeticSlotType == cosmeticSlotType)
                {
                    cosmeticData = regCosmeticData;
                    return true;
                }
            }

            cosmeticData = null;
            return false;
        }

        /// <summary>
        /// This matches by Guid rather than by reference. cosmeticData must be non-null.
        /// </summary>
        public bool HasRegisteredCosmeticFx(CosmeticData cosmeticData)
        {
            foreach (CosmeticData regCosmeticData in registeredCosmeticFx)
            {
                if (regCosmeticData != null && regCosmeticData.Guid == cosmeticData.Guid)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<CosmeticData> GetRegisteredFxCosmeticDatas()
        {
            foreach (CosmeticData cosmeticData in registeredCosmeticFx)
            {
                if (cosmeticData is not null)
                {
                    yield return cosmeticData;
                }
            }
        }

        public void AddFootstepCallback(Action<FootstepSoundType> callback)
        {
            AnimationEventDispatcher dispatcher = GetAnimationEventDispatcher();
            if (dispatcher != null)
            {
                dispatcher.OnFootstepEvent.AddListener(callback);
            }
        }

        public void RemoveFootstepCallback(Action<FootstepSoundType> callback)
        {
            AnimationEventDispatcher dispatcher = GetAnimationEventDispatcher();
            if (dispatcher != null)
            {
                dispatcher.OnFootstepEvent.RemoveListener(callback);
            }
        }

        public void KillAllCosmeticFx()
        {
            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                vfxSystem.KillAllCosmeticFx(this);
            }
        }

        public void KillAllEmoteFx()
        {
            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                vfxSystem.KillAllCosmeticEmoteFx(this);
            }
        }

        public void UpdateCosmeticFx(ViewsSystem.Components comps, float deltaTime)
        {
            // No update is done without view components.
            if (comps == null)
            {
                return;
            }

            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                // The using block disposes the enumerator. MoveNext(this) yields only the
                // instances that belong to this unit.
                using (FxControllerEnumerator<FxStateCosmetic> cosmeticEnumerator = vfxSystem.GetActiveFxInstancesEnumerator<FxStateCosmetic>())
                {
                    while (cosmeticEnumerator.MoveNext(this))
                    {
                        cosmeticEnumerator.Current.ViewsSystemUpdateController(comps, deltaTime);
                    }
                }
            }
        }

        public void SetCosmeticDisplayEnabled(bool isEnabled)
        {
            isCosmeticDisplayEnabled = isEnabled;
        }

        bool CanDisplayCosmeticFx()
        {
            return isCosmeticDisplayEnabled;
        }
    }
}
