using Cinemachine;
using DG.Tweening;
using FixedPointy;
using Newtonsoft.Json.Linq;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace LansaLix
{
#pragma warning disable CS0618

    /// <summary>
    /// The FX state controller is required on the same object; the lazy getter below asserts when
    /// it is missing.
    /// </summary>
    [RequireComponent(typeof(WorldInteractableFxStateController))]
    public sealed class WorldInteractableController : MonoBehaviour, IEntityController, IHasUnityObjectNullCheck, IDataViewerInteractable, IDataViewerEntityTransform, IDataViewer, IDataViewerEntityGeneral, IDataViewerSupportsInteraction, WorldInteractableController.IReadonly
    {
        [SerializeField] Vector3 overheadDisplayVec = Vector3.zero;

        [SerializeField] Transform optionalBodyRotationPivot;
        [SerializeField] Transform optionalBodyVisual;
        [SerializeField] NameplatePositionType nameplatePositionType;

        ApplicationBinding appBinding;

        InteractableControllerExtension controllerExtension;

        WorldInteractableFxStateController interactableFxController;
        InteractionStateMachine stateMachine;
        InteractableData interactableData;

        /// <summary>
        /// currentState is the state last applied. initialState is consumed in
        /// SetControllerFullyInitialized. visualOverrideState, when valid, takes precedence over
        /// currentState in CanInteract.
        /// </summary>
        InteractionStateHandle currentState = InteractionStateHandle.StateHandleInvalid;
        InteractionStateHandle initialState = InteractionStateHandle.StateHandleInvalid;
        InteractionStateHandle visualOverrideState = InteractionStateHandle.StateHandleInvalid;

        bool isFullyInitialized;

        FixVec2 positionWorldState;
        Fix rotationWorldState = Fix.Zero;

        bool previousHighlightValue;
        bool isHovered;
        bool isProximityInteractAvailable;
        bool isHiddenForCombat;

        /// <summary>
        /// This is the set of entities currently targeting this object. The targeted visual is
        /// cleared only when it becomes empty.
        /// </summary>
        readonly List<EntityHandle> targetedBy = new List<EntityHandle>();

        public EntityHandle EntityHandle { get; set; } = EntityHandle.InvalidEntity;

        public InteractableData InteractableData => this.interactableData;

        public InteractableControllerExtension InteractableControllerExtension 
        {
            get 
            {
                // The Unity null check also treats a destroyed component as null, so it is fetched
                // again. When no child has one, every access repeats the search.
                if (controllerExtension == null)
                {
                    controllerExtension = GetComponentInChildren<InteractableControllerExtension>();
                }

                return controllerExtension;
            }
        }
        public WorldInteractableFxStateController InteractableFxStateController
        {
            get 
            {
                // The lookup is retried on every access while it is absent, so the assert can fire
                // repeatedly.
                if(interactableFxController == null)
                {
                    interactableFxController = GetComponent<WorldInteractableFxStateController>();

                    Log.Assert(LogGroups.Gameplay, interactableFxController != null, $"Expected to find a WorldInteractableFxStateController on {DebugName} prefab");
                }

                return interactableFxController;
            }
        }

        public Vector3 WorldPositionInitial { get; private set; }

        public Transform BodyRotationPivot => this.optionalBodyRotationPivot;
        public Transform BodyVisual => this.optionalBodyVisual;

        public bool IsInterpolatingTransformPosition { get; set; } = false;

        public FixVec2 InterpolatingToWorldPosition => this.positionWorldState;

        public float WorldRotationInitial { get; private set; }

        public bool IsInterpolatingTransformRotation { get; set; } = false;

        public Fix InterpolatingToWorldRotation => this.rotationWorldState;
        public bool IsEmbeddedEntityAlias { get; set; } = false;

        /// <summary>
        /// This is invalid when no state machine is set, including after DeinitializeController
        /// clears it.
        /// </summary>
        public InteractionStateHandle DefaultInteractionState => this.stateMachine != null && this.stateMachine.TryGetDefaultInteractionStateHandle(out var defaultState) ? defaultState : InteractionStateHandle.StateHandleInvalid;

        public BotBlackboard Blackboard => this.InteractableControllerExtension != null ? InteractableControllerExtension.Blackboard : null;

        //////////////////////////////////////////////////////

        void OnDestroy()
        {
            // The extension and FX controller are torn down before the viewers are unregistered.
            DeinitializeController();

            UnregisterDataViewers();
        }

        public bool TryGetVfxSystem(out VisualEffectsSystem.State.IFxRequest vfxSystem)
        {
            vfxSystem = null;
            if (appBinding != null)
            {
                vfxSystem = appBinding.VfxRequest();
            }

            return vfxSystem != null;
        }

        void ChangeInteractionStateInternal(InteractionStateHandle stateHandleTo, PredictionId predictionId)
        {
            // An invalid handle leaves currentState and the FX untouched, so a transition to an
            // invalid state is ignored.
            if (!stateHandleTo.IsValid())
            {
                return;
            }

            currentState = stateHandleTo;

            if (this.InteractableFxStateController != null)
            {
                // Exclusive activation replaces the other FX states. Override states in
                // SetVisualOverrideState are activated without this flag.
                this.InteractableFxStateController.ActivateFxState(stateHandleTo, predictionId, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation);
            }
        }

        //////////////////////////////////////////////////////

        public string DebugName => this != null ? name : "(null)";
        public GameObject GetGameObject => gameObject;
        public EntityType EntityType => EntityType.Interactable;

        //////////////////////////////////////////////////////

        public void RegisterDataViewers()
        {
            appBinding = gameObject.FindApplicationBinding();
            if (appBinding != null)
            {
                // Registration is deferred until the application is bound. UnregisterDataViewers
                // has nothing to undo when no binding was found.
                appBinding.NotifyWhenAppBound(() =>
                {
                    appBinding.RegisterAllViewers<WorldInteractableController>(this);
                });
            }
        }

        public void UnregisterDataViewers()
        {
            if (appBinding != null)
            {
                appBinding.UnRegisterAllViewers<WorldInteractableController>(this);
            }
        }

        public bool GetIsControllerFullyInitialized() => isFullyInitialized;

        public void SetControllerFullyInitialized(
            NetworkSystem.State.IReadonly networkSystemRo = null,
            WorldEngine.IReadonly worldEngineRo = null,
            WorldState.IReadonly worldStateRo = null,
            AssetLibrary assetLibrary = null)
        {
            // The handle must be set before this call because it is copied onto the FX controller
            // below.
            Log.Assert(LogGroups.GameData, EntityHandle.IsValid, "Require EntityHandle to be valid");

            isFullyInitialized = true;

            // Both collaborators are wired and notified before the initial state is applied, so
            // the FX controller already knows its entity and owner when the first state activates.
            InteractableControllerExtension extension = this.InteractableControllerExtension;
            if (extension != null)
            {
                extension.InteractableController = this;
                extension.InteractableFxStateController = this.InteractableFxStateController;

                extension.OnEntityControllerFullyInitialized();
            }

            WorldInteractableFxStateController fxController = this.InteractableFxStateController;
            if (fxController != null)
            {
                fxController.EntityHandle = EntityHandle;
                fxController.InteractableController = this;
                fxController.InteractableControllerExtension = this.InteractableControllerExtension;

                fxController.OnEntityControllerFullyInitialized();
            }

            // When no explicit initial state was given, the state machine's default is used. When
            // neither is valid, no state is applied.
            if (!initialState.IsValid())
            {
                initialState = DefaultInteractionState;
            }

            if (initialState.IsValid())
            {
                Log.Info(LogGroups.Engine, $"SetFullyInitialized-Interactable: {this.DebugName} {this.EntityHandle} starting in ({initialState})");

                ChangeInteractionStateInternal(initialState, PredictionId.Invalid);
            }

            // The extension is reset against world state last, after the initial interaction state
            // is active.
            if (extension != null)
            {
                extension.ResetForCurrentWorldState(networkSystemRo, worldEngineRo, worldStateRo, assetLibrary);
            }
        }

        public void DeinitializeController()
        {
            if (this.InteractableControllerExtension != null)
            {
                this.InteractableControllerExtension.OnEntityControllerDeinitialized();
            }

            if (this.InteractableFxStateController != null)
            {
                this.InteractableFxStateController.OnEntityControllerDeinitialized();
            }

            // Clearing the state machine makes CanInteract false and DefaultInteractionState
            // invalid. Clearing the flag stops UpdateController until the next full
            // initialization. currentState is kept.
            stateMachine = null;
            interactableData = null;
            isFullyInitialized = false;
        }

        //////////////////////////////////////////////////////

        public bool CanInteract
        {
            get
            {
                // These checks run in priority order: hidden for combat, then the FX controller
                // veto, then the state machine. With no state machine the answer is always false.
                if (this.isHiddenForCombat)
                {
                    return false;
                }
                if ((this.InteractableFxStateController != null) && !this.InteractableFxStateController.CanInteract)
                {
                    return false;
                }

                if (this.stateMachine != null)
                {
                    if (visualOverrideState.IsValid())
                    {
                        return this.stateMachine.CanInteractInState(visualOverrideState);
                    }
                    else
                    {
                        return this.stateMachine.CanInteractInState(currentState);
                    }
                }

                return false;
            }
        }

        public bool CanBeSummoned
        {
            get
            {
                // With no FX controller this returns false, while ReadyToBeSummoned and
                // ReadyToBeDismissed return true. The defaults are deliberately not symmetric.
                if (this.InteractableFxStateController != null && this.InteractableFxStateController.CanBeSummoned)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsSummoned
        {
            get
            {
                return this.InteractableFxStateController != null ? this.InteractableFxStateController.IsSummoned : false;
            }
        }

        public bool ReadyToBeSummoned
        {
            get
            {
                if (this.InteractableFxStateController != null && !this.InteractableFxStateController.ReadyToBeSummoned)
                {
                    return false;
                }
                return true;
            }
        }

        public bool ReadyToBeDismissed
        {
            get
            {
                if (this.InteractableFxStateController != null && !this.InteractableFxStateController.ReadyToBeDismissed)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsDismissedAndHiding
        {
            get
            {
                if (this.InteractableFxStateController != null && this.InteractableFxStateController.IsDismissedAndHiding)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsWaitingToBeSummoned
        {
            get
            {
                return this.InteractableFxStateController != null ? this.InteractableFxStateController.IsWaitingToBeSummoned : false;
            }

            set
            {
                if (this.InteractableFxStateController != null)
                {
                    this.InteractableFxStateController.IsWaitingToBeSummoned = value;
                }
            }
        }

        public bool IsHiddenForCombat
        {
            get { return isHiddenForCombat; }

            set 
            {
                // Deactivating the GameObject also stops its Unity updates until it is shown
                // again.
                this.SetEntityVisible(!value);
                this.isHiddenForCombat = value;
            }
        }

        public bool IsScriptableObjectDataGuid(string queryGuid)
        {
            // A null or empty guid never matches.
            if (!string.IsNullOrEmpty(queryGuid))
            {
                if (this.interactableData != null && this.interactableData.Guid == queryGuid)
                {
                    return true;
                }

                if (this.InteractableControllerExtension != null && this.InteractableControllerExtension.IsScriptableObjectDataGuid(queryGuid))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only stores the values; the state is applied later in SetControllerFullyInitialized.
        /// </summary>
        public void InitInteractionStateMachine(InteractionStateMachine fsm, InteractionStateHandle initState)
        {
            this.stateMachine = fsm;
            this.initialState = initState;
        }

        public void InitInteractableData(InteractableData interactableData)
        {
            this.interactableData = interactableData;
        }

        public void InitStartingInteractionState(InteractionStateHandle stateHandle)
        {
            ChangeInteractionStateInternal(stateHandle, PredictionId.Invalid);
        }

        public void InitForCurrentWorldState(
                NetworkSystem.State.IReadonly networkSystemRo,
                WorldState.IReadonly worldStateRo,
                AssetLibrary assetLibrary)
        {
            if (this.InteractableControllerExtension != null)
            {
                this.InteractableControllerExtension.ResetForCurrentWorldState(networkSystemRo, worldStateRo: worldStateRo, assetLibrary: assetLibrary);
            }
        }

        public void NotifyInteractionStateTransition(InteractionStateTransition transition, PredictionId predictionId)
        {
            // The local state changes before the extension hears of the transition.
            ChangeInteractionStateInternal(transition.GetStateHandleTo(), predictionId);

            if (this.InteractableControllerExtension != null)
            {
                this.InteractableControllerExtension.NotifyInteractionStateTransition(transition);
            }
        }

        public bool RollBackInteractionStateWithPredictionId(PredictionId rollBackId)
        {
            // Returns false when there is no FX controller to roll back.
            return this.InteractableFxStateController != null ? this.InteractableFxStateController.RollBackFxStateWithPredictionId(rollBackId) : false;
        }

        public bool SetVisualOverrideFxState(FxState fxStateTo)
        {
            if (this.InteractableFxStateController != null && this.InteractableFxStateController.TryGetInteractionState(fxStateTo, out var newInteractionState))
            {
                return this.SetVisualOverrideState(newInteractionState);
            }

            return false;
        }

        public bool SetVisualOverrideState(InteractionStateHandle stateHandleTo)
        {
            // Without an FX controller the override is not stored at all and false is returned.
            if (this.InteractableFxStateController != null)
            {
                // The previous override's FX is always deactivated first, so at most one override
                // FX stays active.
                if (visualOverrideState.IsValid())
                {
                    this.InteractableFxStateController.DeactivateFxState(visualOverrideState);
                }

                this.visualOverrideState = stateHandleTo;

                if (stateHandleTo.IsValid())
                {
                    // An override suppresses the hover highlight. Passing an invalid handle only
                    // clears the override and returns false.
                    this.InteractableFxStateController.SetHighlight(false);
                    return this.InteractableFxStateController.ActivateFxState(stateHandleTo, PredictionId.Invalid, FxStateOption.PersistentActivation);
                }
            }

            return false;
        }

        public void ClearVisualOverrideState()
        {
            if (!visualOverrideState.IsValid())
            {
                return;
            }

            if (this.InteractableFxStateController != null)
            {
                this.InteractableFxStateController.DeactivateFxState(visualOverrideState);
            }

            visualOverrideState = InteractionStateHandle.StateHandleInvalid;
        }

        public void SetVisualOverrideStateSummoned(bool isSummoned)
        {
            if (this.InteractableFxStateController != null)
            {
                this.InteractableFxStateController.SetIsSummoned(isSummoned, false);
            }
        }

        public void SetVisualOverrideStateTargeted(EntityHandle targetedByEntity, bool isTargeted)
        {
            if (isTargeted)
            {
                // An invalid handle is not recorded but still shows the targeted state. Example:
                // targeted by A and then B, untargeting A keeps the visual and untargeting B
                // clears it.
                if (targetedByEntity.IsValid && !targetedBy.Contains(targetedByEntity))
                {
                    targetedBy.Add(targetedByEntity);
                }
                this.SetVisualOverrideState(InteractableSystem.TARGETED_STATE);
            }
            else
            {
                targetedBy.Remove(targetedByEntity);

                // Only deactivate when no longer targeted by anyone
                if (targetedBy.Count == 0)
                {
                    this.SetVisualOverrideState(InteractionStateHandle.StateHandleInvalid);
                }
            }
        }

        public void SetVisualOverrideStateActivated(bool isActivated)
        {
            if (isActivated)
            {
                this.SetVisualOverrideState(InteractableSystem.ACTIVATED_STATE);
            }
            else
            {
                // Clearing here drops whatever override is active, including a targeted one.
                this.SetVisualOverrideState(InteractionStateHandle.StateHandleInvalid);
            }
        }

        public void SetVisualOverrideStateOpened(bool isOpened)
        {
            if (isOpened)
            {
                this.SetVisualOverrideState(InteractableSystem.OPENED_STATE);
            }
            else
            {
                this.SetVisualOverrideState(InteractionStateHandle.StateHandleInvalid);
            }
        }

        public void SetVisualOverrideStateClosed(bool isClosed)
        {
            if (isClosed)
            {
                this.SetVisualOverrideState(InteractableSystem.CLOSED_STATE);
            }
            else
            {
                this.SetVisualOverrideState(InteractionStateHandle.StateHandleInvalid);
            }
        }

        public void SetEntityVisible(bool setVisible)
        {
            this.gameObject.SetActive(setVisible);
        }

        public bool GetEntityVisible()
        {
            // This uses activeInHierarchy, so an inactive parent reports hidden even when this
            // object itself is active.
            return this.gameObject.activeInHierarchy;
        }

        public void UpdateController(ViewsSystem.Components comps, float deltaTime)
        {
            if (!isFullyInitialized)
            {
                return;
            }
            if (this.InteractableControllerExtension != null)
            {
                this.InteractableControllerExtension.ViewsSystemUpdateController(comps, currentState, deltaTime);
            }
        }

        public void NotifyEcsEvent(EcsEventSystem.Event evt, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            if (evt is EcsEventSystem.EventInputHoverEntity hoverEvt)
            {
                this.isHovered = hoverEvt.IsHovered;
            }
            else if (evt is EcsEventSystem.EventOnProximityInteractAvailable) 
            {
                this.isProximityInteractAvailable = true;
            }
            else if (evt is EcsEventSystem.EventOnProximityInteractUnavailable) 
            {
                this.isProximityInteractAvailable = false;
            }

            // The highlight is reapplied only when the combined hover-or-proximity flag changes.
            // Example: hovered while proximity is already available sends nothing new. A change in
            // CanInteract alone does not refresh it.
            bool shouldHighlight = isHovered || isProximityInteractAvailable;

            if (this.previousHighlightValue != shouldHighlight && this.InteractableFxStateController != null)
            {
                this.InteractableFxStateController.SetHighlight(CanInteract && shouldHighlight);
            }

            previousHighlightValue = shouldHighlight;

            if (this.InteractableControllerExtension != null)
            {
                this.InteractableControllerExtension.NotifyEcsEvent(evt, worldEngineRo, worldStateRo, assetLibrary);
            }
        }

        //////////////////////////////////////////////////////

        public FixVec3 GetEntityWorldPosition()
        {
            return this.transform.position.ToFixVec3();
        }

        public Vector3 GetOverheadUiOffset()
        {
            return this.overheadDisplayVec;
        }

        public Vector3 GetOverheadUiWorldPosition(AppViewersDB.IReadonly viewersDbRo = null)
        {
            // A voting-choice extension may supply its own anchor. Otherwise the local offset is
            // rotated with the object. Example: offset (0,2,1) at yaw 90 gives position + (1,2,0).
            if (this.InteractableControllerExtension != null &&
                this.InteractableControllerExtension is IEntityVotingChoice entityChoice &&
                entityChoice.TryGetOverheadUiWorldPosition(out var worldPosition,viewersDbRo))
            {
                return worldPosition;
            }

            return this.transform.position + this.transform.rotation * this.GetOverheadUiOffset();
        }

        public bool GetCanShowOverheadUi()
        {
            if (!CanInteract)
            {
                return false;
            }

            return true;
        }

        public NameplatePositionType GetNameplatePositionType()
        {
            return this.nameplatePositionType;
        }

        /////////////////////////////////////////////

        public void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotation, Fix setRotationSpeed)
        {
            this.SetEntityWorldPosition(setWorldPosition);
            this.SetEntityWorldPositionInitial(setWorldPositionInitial);
            this.SetEntityRotation(setRotation);

            // Unlike the position, the initial rotation is stored as a float in degrees.
            this.WorldRotationInitial = setRotation.ToFloat();

            if (this.InteractableControllerExtension != null)
            {
                this.InteractableControllerExtension.InitDataViewerEntityTransform(setWorldPosition, setWorldPositionInitial, setRotation);
            }
        }

        public void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotation)
        {
            this.SetEntityWorldPosition(setWorldPosition);
            this.SetEntityWorldPositionInitial(setWorldPositionInitial);
            this.SetEntityRotation(setRotation);

            this.WorldRotationInitial = setRotation.ToFloat();

            if (this.InteractableControllerExtension != null)
            {
                this.InteractableControllerExtension.InitDataViewerEntityTransform(setWorldPosition, setWorldPositionInitial, setRotation);
            }
        }

        public void SetEntityWorldPosition(FixVec2 setWorldPosition, bool allowInterpolation = false)
        {
            this.positionWorldState = setWorldPosition;
            // When interpolating, the transform is left where it is and the target is only exposed
            // through InterpolatingToWorldPosition. The extension is always told either way.
            this.IsInterpolatingTransformPosition = allowInterpolation;
            if (!this.IsInterpolatingTransformPosition)
            {
                this.transform.position = setWorldPosition.FixVec2ToVector3();
            }

            if (this.InteractableControllerExtension != null)
            {
                this.InteractableControllerExtension.SetEntityWorldPosition(setWorldPosition, allowInterpolation);
            }
        }

        public void SetEntityWorldPositionInitial(FixVec2 setWorldPosition)
        {
            this.WorldPositionInitial = setWorldPosition.FixVec2ToVector3();
        }

        public Quaternion GetEntityRotation()
        {
            return this.transform.localRotation;
        }

        public void SetEntityRotation(Fix setRotation, bool allowInterpolation = false)
        {
            this.rotationWorldState = setRotation;
            this.IsInterpolatingTransformRotation = allowInterpolation;
            if (!this.IsInterpolatingTransformRotation)
            {
                // Yaw only, in degrees around Y, applied to the local rotation.
                var rotation = Quaternion.Euler(0, setRotation.ToFloat(), 0);
                this.transform.localRotation = rotation;
            }

            if (this.InteractableControllerExtension != null)
            {
                this.InteractableControllerExtension.SetEntityRotation(setRotation, allowInterpolation);
            }
        }

        public void SetEntityRotationToFace(FixVec2 targetWorldPosition, bool allowInterpolation = false)
        {
            Vector3 dir = (targetWorldPosition.FixVec2ToVector3() - this.transform.position).normalized;
            // When the target coincides with the current position, the direction is zero and the
            // yaw falls back to 0. Example: a target straight along +X gives 90.
            float setRotationFloat = dir != Vector3.zero ? Quaternion.FromToRotation(Vector3.forward, dir).eulerAngles.y : 0;

            this.SetEntityRotation(setRotationFloat.ToFix(), allowInterpolation);
        }

        public void SetEntityScale(FixVec3 setScale)
        {
            this.transform.localScale = new Vector3((float)setScale.X, (float)setScale.Y, (float)setScale.Z);
        }

        public FixVec3 GetEntityForwardDirection()
        {
            return this.transform.forward.ToFixVec3();
        }

        public FixVec3 GetEntityRightDirection()
        {
            return this.transform.right.ToFixVec3();
        }

        public bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location)
        {
            if (this.InteractableFxStateController != null)
            {
                return this.InteractableFxStateController.TryGetFxConstraintLocation(option, out location);
            }

            // The fallback hands back this transform but still returns false, so callers must
            // check the result.
            location = this.transform;
            return false;
        }

        public void SetCameraToFollowTransform(CinemachineVirtualCamera camera, bool setLookAt = false)
        {
            // When setLookAt is false, any existing LookAt target is left unchanged.
            camera.Follow = transform;
            if (setLookAt)
            {
                camera.LookAt = transform;
            }
        }

        public void SetCameraToFollowTransform(CinemachineClearShot camera, bool setLookAt = false)
        {
            camera.Follow = transform;
            if (setLookAt)
            {
                camera.LookAt = transform;
            }
        }

        public interface IReadonly
        {
            string DebugName { get; }
            bool CanInteract { get; }

            FixVec3 GetEntityWorldPosition();
            void SetCameraToFollowTransform(CinemachineVirtualCamera camera, bool setLookAt = false);
            void SetCameraToFollowTransform(CinemachineClearShot camera, bool setLookAt = false);

            bool TryGetFxConstraintLocation(FxConstraintLocationOption option, out Transform location);

            InteractableData InteractableData { get; }
            EntityHandle EntityHandle { get; }
        }

#pragma warning restore CS0618
    }
}
