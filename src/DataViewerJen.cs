/*
 * Defines the data-viewer interfaces: the Unity-side views of simulation entities that the client
 * drives and queries. IDataViewerEntityTransform is the shared base for placed entities, and
 * pickups, interactables and units build on it. The unit chain branches from
 * IDataViewerUnitGeneral into AI units and players, and the player branch splits into local and
 * remote players. Setters mostly take fixed-point values (Fix, FixVec2), while getters for
 * rendering hand back Unity Vector3 and Quaternion values.
 */
using System.Collections.Generic;
using FixedPointy;
using FMODUnity;
using LansaLix.Ares;
using LansaLix.SharedDataLoader;
using UnityEngine;
using LansaLix.Ares.SharedSOs;
using SharedSOs = LansaLix.Ares.SharedSOs;

namespace LansaLix {
    /// <summary>
    /// General entity viewer. It repeats the controller's initialization signature, where every
    /// read-only view defaults to null, and adds ECS event notification plus a per-frame
    /// UpdateController with delta time.
    /// </summary>
    public interface IDataViewerEntityGeneral : IDataViewer, IHasUnityObjectNullCheck {
        void SetControllerFullyInitialized(
            NetworkSystem.State.IReadonly networkSystemRo = null,
            WorldEngine.IReadonly worldEngineRo = null,
            WorldState.IReadonly worldStateRo = null,
            AssetLibrary assetLibrary = null
        );
        bool GetIsControllerFullyInitialized();
        void SetEntityVisible(bool setVisible);
        bool GetEntityVisible();
        void NotifyEcsEvent( EcsEventSystem.Event evt, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary );
        void UpdateController( ViewsSystem.Components comps, float deltaTime );
    }

    public interface IDataViewerPickup : IDataViewerEntityTransform, IDataViewer {
        /// <summary>
        /// Read-write flag, so the viewer keeps whether the pickup has been taken and any holder of
        /// the interface can change it.
        /// </summary>
        bool WasPickedUp { get; set; }
    }

    public interface IDataViewerPortalDecoration : IDataViewerVotingGroupDecoration, IDataViewer {
        Transform PortalOpenedPlacementMarker { get; }
    }

    /// <summary>
    /// Viewer for interactable entities. It carries an interaction state machine, summon and
    /// dismiss status flags, and a layer of visual overrides on top of the real state.
    /// </summary>
    public interface IDataViewerInteractable : IDataViewerEntityTransform, IDataViewer {
        InteractableControllerExtension InteractableControllerExtension { get; }
        WorldInteractableFxStateController InteractableFxStateController { get; }
        SharedSOs.InteractableData InteractableData { get; }
        bool CanInteract { get; }
        bool CanBeSummoned { get; }
        bool IsSummoned { get; }
        bool ReadyToBeSummoned { get; }
        bool IsWaitingToBeSummoned { get; set; }
        bool ReadyToBeDismissed { get; }
        bool IsDismissedAndHiding { get; }
        bool IsHiddenForCombat { get; set; }
        bool IsScriptableObjectDataGuid( string queryGuid);
        /// <summary>
        /// The Init methods give the state machine, the data and the starting state, then
        /// InitForCurrentWorldState aligns the viewer with the current world.
        /// </summary>
        void InitInteractionStateMachine( SharedSOs.InteractionStateMachine fsm, InteractionStateHandle startState );
        void InitInteractableData( SharedSOs.InteractableData interactableData );
        void InitStartingInteractionState( InteractionStateHandle stateHandle );
        void InitForCurrentWorldState( NetworkSystem.State.IReadonly networkSystemRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary );
        /// <summary>
        /// Transitions are tagged with a PredictionId, so RollBackInteractionStateWithPredictionId
        /// can undo those linked to one id, and its bool reports the outcome.
        /// </summary>
        void NotifyInteractionStateTransition( SharedSOs.InteractionStateTransition transition, PredictionId predictionId );
        bool RollBackInteractionStateWithPredictionId( PredictionId rollBackId );
        void NotifyEcsEvent( EcsEventSystem.Event evt, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary );
        /// <summary>
        /// Visual overrides change only what is shown: by FX state, by interaction state, or by the
        /// targeted, summoned, activated and opened flags. ClearVisualOverrideState drops them.
        /// </summary>
        bool SetVisualOverrideFxState( FxState fxStateTo);
        bool SetVisualOverrideState( InteractionStateHandle stateHandleTo );
        void ClearVisualOverrideState();
        void SetVisualOverrideStateTargeted( EntityHandle targetedByEntity, bool isTargeted );
        void SetVisualOverrideStateSummoned( bool isSummoned );
        void SetVisualOverrideStateActivated( bool isActivated );
        void SetVisualOverrideStateOpened( bool isOpened );
    }
    
    public interface IDataViewerEntityTransform : IDataViewer, IHasUnityObjectNullCheck {
        GameObject GetGameObject { get; }
        /// <summary>
        /// The two Init overloads differ only in the rotation-speed argument. Both take a current
        /// and an initial world position.
        /// </summary>
        void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotation, Fix setRotationSpeed);
        void InitDataViewerEntityTransform(FixVec2 setWorldPosition, FixVec2 setWorldPositionInitial, Fix setRotation);
        void SetEntityVisible(bool setVisible);
        FixVec3 GetEntityWorldPosition();
        Vector3 GetOverheadUiOffset();
        Vector3 GetOverheadUiWorldPosition( AppViewersDB.IReadonly viewersDbRo = null );
        bool GetCanShowOverheadUi();
        NameplatePositionType GetNameplatePositionType();
        /// <summary>
        /// Interpolation defaults to false, so callers must opt in for smoothed moves or rotations.
        /// </summary>
        void SetEntityWorldPosition(FixVec2 setWorldPosition, bool allowInterpolation=false);
        /// <summary>
        /// Sets the initial position that is kept alongside the current one passed to
        /// SetEntityWorldPosition.
        /// </summary>
        void SetEntityWorldPositionInitial(FixVec2 setWorldPosition);
        Quaternion GetEntityRotation();
        void SetEntityRotation(Fix setRotation, bool allowInterpolation=false);
        void SetEntityRotationToFace(FixVec2 targetWorldPosition, bool allowInterpolation = false);
        void SetEntityScale(FixVec3 setScale);
        
        FixVec3 GetEntityForwardDirection();
        FixVec3 GetEntityRightDirection();
        bool TryGetFxConstraintLocation( FxConstraintLocationOption option, out Transform location );
    }

    /// <summary>
    /// FX-state viewer: spawn and play lifecycle flags, intro, outro and motion FX asset GUIDs, and
    /// registration of the FX instance handles it creates.
    /// </summary>
    public interface IDataViewerFxStateController : IDataViewer, IHasUnityObjectNullCheck, IFxStateController {
        bool DidStartBehaviour { get; }
        string AssetGuidIntroFx { get; }
        string AssetGuidOutroFx { get; }
        string AssetGuidMotionFx { get; }
        bool CanInteract { get; }
        int SpawnId { get; }
        bool AllowDefaultFx { get; }
        bool IsVfxInitialized { get; set; }
        bool IsSpawned { get; set; }
        bool CanSpawn { get; set; }
        bool CanPlay { get; }
        bool IsPlaying { get; }
        bool IsWaitingToPlay { get; set; }
        Transform RootTransform { get; }
        /// <summary>
        /// Each Register method stores one FxHandle for one role: intro, outro, motion or
        /// targeting.
        /// </summary>
        void RegisterIntroFxInstance(FxHandle handleSpawnFx);
        void RegisterOutroFxInstance(FxHandle handleOutroFx);
        void RegisterMotionFxInstance(FxHandle handleMotionFx);
        void RegisterTargetingFxInstance(FxHandle handleSpawnFx);
        bool TryGetFxConstraintLocation( FxConstraintLocationOption option, out Transform location );
        
        /// <summary>
        /// Spawn, Despawn and Respawn control existence, and Play and Stop control playback.
        /// CanSpawn, CanPlay and IsWaitingToPlay report which of these applies.
        /// </summary>
        void Spawn();
        void Despawn();
        void Respawn();
        void Play();
        void Stop();
        /// <summary>
        /// Hooks tied to the owning entity controller's lifecycle: one when it finishes
        /// initializing and one when it is deinitialized.
        /// </summary>
        void OnEntityControllerFullyInitialized();
        void OnEntityControllerDeinitialized();
        void NotifyEcsEvent( EcsEventSystem.Event evt, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary);
        void NotifyTurnPhaseAdvanced( TurnPhase newTurnPhase, VisualEffectsSystem.Components comps );
    }
    
    public interface IDataViewerHasAttachedCosmeticFx : IDataViewer, IHasUnityObjectNullCheck {
        /// <summary>
        /// Cosmetic FX are registered and unregistered per CosmeticData, so each registration has a
        /// matching unregister call.
        /// </summary>
        void RegisterCosmeticFx(SharedSOs.CosmeticData cosmeticData);
        void UnregisterCosmeticFx( SharedSOs.CosmeticData cosmeticData );
    }
    
    public interface IDataViewerTargeting : IDataViewer, IHasUnityObjectNullCheck {
        /// <summary>
        /// Turns targeting visuals on with lock and validity flags, the target info and a
        /// fixed-point target position. SetTargetingInactive turns them off.
        /// </summary>
        void SetTargetingActive(bool isTargetingLocked, bool isTargetingValid, SharedSOs.TargetInfo.IReadonly targetInfo, FixVec2 targetPos );
        void SetGamepadPingActive();
        void SetGamepadPingInactive();
        void SetPingSelectionIsActive(bool setIsActive);
        void SetTargetingInactive();
        void SetIsTargeted(bool value);
    }

    public interface IDataViewerSupportsInteraction : IDataViewer, IHasUnityObjectNullCheck {
        bool CanInteract { get; }
        bool TryGetFxConstraintLocation( FxConstraintLocationOption option, out Transform location );
    }
    
    /// <summary>
    /// Unit viewer. Most animation metadata comes through Try methods that return float seconds in
    /// value, usable only on a true return.
    /// </summary>
    public interface IDataViewerUnitGeneral : IDataViewerEntityTransform, IDataViewer {
        SharedSOs.UnitData UnitData { get; }
        bool IsUnitType( SharedSOs.UnitData unitData );
        WorldUnitFxStateController UnitFxStateController { get; }
        void SetUnitWorldPositionWithMoveAnimation( FixVec2 setWorldPosition );
        void SetUnitContent( WorldUnitControllerContent unitContent );
        void SetUnitHitboxRadius(Fix hitboxRadius, Fix moveCollisionRadius );
        void SetUnitAnimationState(string newAnimationState);
        void SetUnitIntentAnimationState(string newIntentAnimationState);
        bool TryGetSpawnAnimationDuration(out float value);
        bool TryGetAbilityAnimationMoveType(AbilityAnimationTypeTag animationTypeTag, out AbilityMoveAnimationType value);
        /// <summary>
        /// Looks up the time of a named animation event inside the ability animation for the given
        /// tag.
        /// </summary>
        bool TryGetAbilityAnimationEventTime(AbilityAnimationTypeTag animationTypeTag, string animEventName, out float value);
        bool TryGetAbilityAnimationDuration(AbilityAnimationTypeTag animationTypeTag, out float value);
        bool TryGetAbilityMainAnimationDuration(AbilityAnimationTypeTag animationTypeTag, out float value);
        bool SetUnitAbilityAnimation(AbilityAnimationTypeTag animationTypeTag);
        void SetUnitHitAnimation();
        void SetUnitDeadAnimation(float animationDurationInSeconds, FixVec3 attackDirection );
        bool TrySetUnitSpawnAnimation();
        bool IsSpawnAnimationStarted();
        bool IsSpawnAnimationComplete();
        bool IsAbilityAnimationComplete();
        bool IsAbilityMainAnimationStarted();
        bool IsAbilityMainAnimationComplete();
        bool IsHitReactAnimationComplete();
        /// <summary>
        /// Fills the caller's list with renderers for the equipment type. The bool reports whether
        /// any were found.
        /// </summary>
        bool TryGetEquipmentRenderers( EquipmentType typeEquipment, List<Renderer> results );
    }
    
    public interface IDataViewerUnitAI : IDataViewerUnitGeneral, IDataViewerEntityTransform, IDataViewer {
        /// <summary>
        /// The path list includes both the start and end points, per the parameter name.
        /// turnToFaceTargetPosition is nullable, so null means no final facing target.
        /// </summary>
        void SetUnitMovePath(Fix pathVelocity, IReadOnlyList<FixVec2> pathIncludingStartAndEnd, FixVec2? turnToFaceTargetPosition );
        void ClearUnitMovePath();
        bool IsUnitMovePathAnimationComplete();
    }
    
    public interface IDataViewerUnitLocalPlayer : IDataViewerUnitPlayer, IDataViewerUnitGeneral, IDataViewerEntityTransform, IDataViewer {
        /// <summary>
        /// Every argument after setVisible has a default (max radius 1f, flags false, positions
        /// zeroed), so hiding the display needs only the first argument.
        /// </summary>
        void SetUnitMovementRadiusVisible( bool setVisible, FixVec2 startPositionWorld = default, FixVec2 targetPositionWorld = default,
            float setMaxMoveRadius = 1f, FixVec2 combatZonePosition = default, bool godModeEnabled = false, bool showAltDisplay = false );
    }
    
    public interface IDataViewerUnitPlayer : IDataViewerUnitGeneral, IDataViewerEntityTransform, IDataViewer {
        Playables.AnimationClipStateService AnimationService { get; }
        string DebugNetworkType { get; }
        /// <summary>
        /// CutsceneMode is read-write, and the ForCutscene setters below move and rotate the unit
        /// separately from the normal transform setters.
        /// </summary>
        bool CutsceneMode { get; set; }
        void SetUnitClassForAnimation( CharacterClassType classType );
        void SetUnitBodyTint(FixColor3 setUnitBodyTint);
        void SetUnitHairTints(IReadOnlyList<FixColor3> setUnitHairTints);
        void SetUnitFaceDecals(Texture2D loadedFaceDecals);
        void SetUnitInCombatAnimation();
        void SetUnitOutOfCombatAnimation();
        void SetUnitWorldPositionForCutscene(FixVec2 setWorldPosition, bool allowInterpolation=false);
        void SetUnitRotationForCutscene(Fix targetRotation, bool allowInterpolation=false);
        /// <summary>
        /// Rotation for a cutscene can be given as a fixed-point angle or a Unity Quaternion, and
        /// facing as a Unity world position.
        /// </summary>
        void SetUnitRotationForCutscene(Quaternion targetRotation, bool allowInterpolation=false);
        void SetUnitRotationToFaceForCutscene(Vector3 targetWorldPosition, bool allowInterpolation = false);
    }
    
    public interface IDataViewerUnitRemotePlayer : IDataViewerUnitPlayer, IDataViewerUnitGeneral, IDataViewerEntityTransform, IDataViewer {
        /// <summary>
        /// Must be initialized with global game data and a read-only world client before the
        /// movement calls are used.
        /// </summary>
        void InitDataViewerUnitRemotePlayer( SharedSOs.GlobalGameData globalGameData, WorldClient.IReadonly setWorldClientRo);
        void SetSimFrameSet(int simFrameSet);
        int GetSimFrameSet();
        bool IsMoving();
        /// <summary>
        /// Movement arrives as frames, each carrying a frame number, fixed-point position and
        /// rotation, and a moving flag. SetSimFrameSet and GetSimFrameSet hold an integer frame
        /// value alongside them.
        /// </summary>
        void AddMovementFrame(int frame, FixVec2 worldPos, Fix worldRot, bool isMoving);
    }
    
    public interface IDataViewerVotingGroupDecoration : IDataViewer, IHasUnityObjectNullCheck {
        /// <summary>
        /// Unlike the transform viewer, this overhead position takes no viewers DB argument.
        /// </summary>
        Vector3 GetOverheadUiWorldPosition();
        FixVec3 GetEntityWorldPosition();
    }
}
