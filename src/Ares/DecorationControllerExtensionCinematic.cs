/*
 * Runs a cutscene that is stored as FX states on the decoration's FX state controller. One of the
 * Play methods (for a unit, an NPC dialogue or the level start) records the state to play, the
 * state it replaces and the world camera brain, then sets WasTriggered and IsWaitingToBegin. On
 * each update, ViewsSystemUpdateController starts that state once no voting sequence is active,
 * and later finishes it when the controller no longer reports it active. Starting activates the
 * state exclusively, swaps or binds cameras, hides or moves players and raises events that hide
 * the world screen UI. Finishing, which StopCinematic and DeactivateNpcCinematic can also trigger,
 * undoes these steps, releases bound actors, can write player record conditions and resets the
 * state fields to INVALID. The IDataViewerCinematicDecoration members let other systems ask
 * whether this decoration has a cinematic for a trigger, a unit type or an ink asset.
 */
#define LANSALIX_LOGGING_ENABLED

using Cinemachine;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Playables;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;
using FxState = LansaLix.Ares.FxState;
using CosmeticSlotType = LansaLix.Ares.CosmeticSlotType;

namespace LansaLix.Ares
{
    /// <summary>
    /// DecorationFxStateController is inherited and may be null, so each use in this class checks
    /// it first and falls back to false, an early return or a skipped step.
    /// </summary>
    [AddComponentMenu("Decoration Controller Extension Cinematic")]
    [RequireComponent(typeof(WorldDecorationController))]
    public sealed class DecorationControllerExtensionCinematic : DecorationControllerExtension, IDataViewerCinematicDecoration
    {
        #region Serialized config options

        /// <summary>
        /// Chooses branches throughout: Villain checks the unit in PlayCinematicForUnit, hides
        /// combat zones and handles every player; NPC raises dialogue camera events and ends early
        /// in OnCinematicStateFinished; LevelStart restarts music and ambience when it finishes.
        /// </summary>
        [Space]
        [SerializeField, Tooltip("")] FxCinematicType cinematicType;

        /// <summary>
        /// Hide shrinks players and sets their cutscene mode; MoveToMarkerPositions places them on
        /// the child FxCinematicPlayerMarker transforms. The value is also carried in both
        /// EventCinematicPlaying events.
        /// </summary>
        [SerializeField, Tooltip("How Players are handled during Cinematics")] FxCinematicPlayerManagement playerManagement;

        /// <summary>
        /// AreAllConditionsTrue reads these to skip the level start cinematic, and
        /// SetAllConditionsTrue sets them to true when setConditionsTrueOnFinish is on. An empty
        /// list never causes a skip.
        /// </summary>
        [SerializeField, Tooltip("Only play this cinematic if all conditions are FALSE")] List<PlayerRecordCondition> requireFalseConditions = new List<PlayerRecordCondition>();

        /// <summary>
        /// Bound to whichever brain renders the cinematic (internal or external) when it starts,
        /// and unbound when the cameras are torn down.
        /// </summary>
        [Space]
        [SerializeField, Tooltip("")] FxElementText subtitleControl;

        [Space]
        [SerializeField, Tooltip("List of in-game NPC's that need to be hidden while cinematic plays")] List<InteractableData> cinematicNpcList = new List<InteractableData>();

        [Space]
        [SerializeField, Tooltip("List of in-game Deco's that need to be hidden while cinematic plays")] List<DecorationData> cinematicDecorationList = new List<DecorationData>();

        /// <summary>
        /// Matched by Guid in HasCinematicForUnitType and by IsUnitType in HasCinematicForUnit;
        /// when it is null, both return false.
        /// </summary>
        [Space]
        [SerializeField, Tooltip("Unit this cinematic is intended for")] UnitData cinematicActorType;

        /// <summary>
        /// Each entry is tested with IsUnitType against candidate units; a unit counts as a minion
        /// if it matches any entry.
        /// </summary>
        [SerializeField, Tooltip("Optional minion Units that need to be bound to this cinematic for playback")] List<UnitData> cinematicActorMinionList = new List<UnitData>();

        /// <summary>
        /// Played only on the Villain finish path, and only when IsValid() returns true.
        /// </summary>
        [Space]
        [SerializeField, Tooltip("Optional animation to trigger on the cinematic Unit when playback finishes")] FxAnimData postCinematicAnimation;

        /// <summary>
        /// Read only by ManageCamerasForCutscene: true turns off the external brain's GameObject
        /// and turns on cinemachineBrain with the embedded vcams; false binds the external brain to
        /// the decoration FX state controller instead.
        /// </summary>
        [Space]
        [SerializeField, Tooltip("Override default game camera brain with embedded custom cinematic version.\n\nTRUE: Cut to/from game camera\nFALSE: Blend to/from game camera")] bool useInternalCameraBrain;
        /// <summary>
        /// Kept inactive from Awake onward except while an internal-brain cinematic plays; its
        /// camera-activated event feeds lastActivatedCinematic.
        /// </summary>
        [SerializeField, Tooltip("Internal camera brain used during the cinematic (disabled during normal gameplay)")] CinemachineBrain cinemachineBrain;

        /// <summary>
        /// PlayCinematicForUnit moves this under the actor unit at zero local position, and
        /// OnCinematicFinished moves it back under this transform at zero local position.
        /// </summary>
        [Space]
        [SerializeField, Tooltip(""), AssertNotNull] Transform rootParentedToRealUnit;

        /// <summary>
        /// Only its AssetGUID is compared, in HasCinematicForNpcDialogue; the asset itself is not
        /// loaded here.
        /// </summary>
        [Space]
        [SerializeField] AssetReference inkJSON;

        /// <summary>
        /// When set, OnCinematicFinished buffers a true write for every requireFalseConditions
        /// entry, using localPlayerHandle before that handle is reset.
        /// </summary>
        [SerializeField, Tooltip("Set requireFalseConditions TRUE when this cinematic finishes?")] bool setConditionsTrueOnFinish = false;
        [SerializeField, Tooltip("Output additional debugging info to the Unity console?")] bool debug = false;
        /// <summary>
        /// Makes HasCinematic, HasCinematicTimeline, HasCinematicForUnitType, HasCinematicForUnit
        /// and HasCinematicForNpcDialogue return false; the Play methods do not read it themselves.
        /// </summary>
        [SerializeField, Tooltip("Prevent this cinematic from playing?")] bool disabled = false;

        #endregion Serialized config options

        #region Internal vars

        /// <summary>
        /// Holds whatever was active when a Play call replaced it. When it is not INVALID,
        /// OnCinematicStateStarted returns right after switching states and skips the camera,
        /// player, audio and event setup.
        /// </summary>
        private FxState prevCinematicFxState = FxState.INVALID;
        /// <summary>
        /// The state that is playing or waiting to begin. INVALID means nothing is playing, which
        /// is what IsPlaying and HasFinished read. OnCinematicFinished resets it, and so does the
        /// NPC branch of OnCinematicStateFinished.
        /// </summary>
        private FxState activeCinematicFxState = FxState.INVALID;

        /// <summary>
        /// Set by the NPC dialogue and level start Play methods but not by PlayCinematicForUnit.
        /// Read by the player management and condition writes, and reset to InvalidEntity at the
        /// end of OnCinematicFinished.
        /// </summary>
        private EntityHandle localPlayerHandle;
        /// <summary>
        /// The world brain handed to the latest Play call; ManageCamerasForCutscene(false) sets it
        /// back to null.
        /// </summary>
        private CinemachineBrain externalCameraBrain = null;
        /// <summary>
        /// The unit bound to the timeline by PlayCinematicForUnit; the finish paths clear its
        /// cutscene mode and null this reference.
        /// </summary>
        private WorldUnitController externalUnitActorInstance = null;
        /// <summary>
        /// Minions bound to the playing timeline. PlayCinematicForUnit clears the list, the Villain
        /// finish path returns each one to Idle and then clears it, and StopCinematic sets
        /// CinematicIntro on each first when that state is active.
        /// </summary>
        private List<WorldUnitController> externalMinionActorList = new List<WorldUnitController>();
        /// <summary>
        /// Filled in child order in Awake; player i in the Villain marker mode goes to entry i, and
        /// the local player in other modes goes to entry 0.
        /// </summary>
        private List<FxCinematicPlayerMarker> playerMarkerList = new List<FxCinematicPlayerMarker>();
        /// <summary>
        /// StopCinematic calls OnBindToTimeline on each entry before finishing.
        /// </summary>
        private List<AnimatorUpdater> animUpdatorList = new List<AnimatorUpdater>();
        /// <summary>
        /// Enabled and disabled together with the internal brain; they stay inactive otherwise.
        /// </summary>
        private List<CinemachineVirtualCameraBase> embeddedVCams = new List<CinemachineVirtualCameraBase>();
        private List<EntityPrefabLink> embeddedEntityPrefabs = new List<EntityPrefabLink>();
        /// <summary>
        /// Each of these gets its initialization and timeline binding call in Start.
        /// </summary>
        private List<WorldEntityFxStateController> embeddedFxStateControllers = new List<WorldEntityFxStateController>();

        /// <summary>
        /// Every Play method sets this, and OnCinematicStateStarted clears it first. While it is
        /// true, ViewsSystemUpdateController never tests HasFinished, so a state that is not yet
        /// started cannot be finished.
        /// </summary>
        private bool IsWaitingToBegin { get; set; }
        /// <summary>
        /// Becomes true once the recorded state stops being active on the controller. It stays
        /// false while the state is INVALID, so after a finish path resets the state, the finish is
        /// not repeated on later updates.
        /// </summary>
        private bool HasFinished => (activeCinematicFxState != FxState.INVALID) && (DecorationFxStateController != null) && (DecorationFxStateController.IsFxStateActive(activeCinematicFxState) == false);
        
        // EditorTab: Cinematics
        private FxState editorCinematicTrigger;
        /// <summary>
        /// The most recent valid camera with "Cinematic" in its name that the internal brain
        /// activated. Its priority goes to 30 on activation and back to 0 when cameras are torn
        /// down or a newer one arrives.
        /// </summary>
        private ICinemachineCamera lastActivatedCinematic = null;
        #endregion Internal vars

        /// <summary>
        /// Set by each Play method and never cleared in this class, so once it is set IsDonePlaying
        /// follows IsPlaying alone.
        /// </summary>
        public bool WasTriggered { get; private set; }
        /// <summary>
        /// True from a Play call, through the waiting phase, until a finish path sets the state
        /// back to INVALID.
        /// </summary>
        public bool IsPlaying => (activeCinematicFxState != FxState.INVALID);
        public bool IsDonePlaying => (WasTriggered == true) && (IsPlaying == false);
        /// <summary>
        /// Asks the controller whether the given state is playing, but only while some cinematic is
        /// active here; it gives false otherwise or when there is no controller.
        /// </summary>
        public bool IsPlayingState(FxState fxState) => (IsPlaying == true) && (DecorationFxStateController != null) && (DecorationFxStateController.IsFxStatePlaying(fxState) == true);

        #region MonoBehavior methods

        /// <summary>
        /// Collects all child components once, including inactive ones, so anything added under
        /// this object later is not in these lists.
        /// </summary>
        private void Awake()
        {
            if (cinemachineBrain != null)
            {
                // The listener is added before the brain is deactivated, so it fires whenever the
                // brain is turned on later for a cinematic.
                cinemachineBrain.m_CameraActivatedEvent.AddListener(CinemachineCameraActivatedEvent);
            }

            // The embedded brain starts off, so only the world camera brain renders until an
            // internal-brain cinematic starts.
            SetInternalCinemachineBrainActive(isActive: false);

            // vcam list should correspond with # armatures in timeline file
            GetComponentsInChildren<CinemachineVirtualCameraBase>(includeInactive: true, embeddedVCams);
            // The embedded vcams stay off until ManageCamerasForCutscene turns them on together
            // with the internal brain.
            SetCinematicVirtualCamerasActive(isActive: false);

            // entity prefabs
            GetComponentsInChildren<EntityPrefabLink>(includeInactive: true, embeddedEntityPrefabs);
            // Only logs: embedded prefabs with unit or NPC data that lack the alias flag get a
            // warning, other data types are passed over, and nothing is changed.
            foreach (EntityPrefabLink entityPrefab in embeddedEntityPrefabs)
            {
                if (entityPrefab.IsEmbeddedEntityAlias == false)
                {
                    if (entityPrefab.BaseData is UnitData embeddedUnitData)
                    {
                        Log.Warning(LogGroups.GameData, $"[Cinematics] Cinematic '{DebugName}' has an embedded actor unit '{embeddedUnitData.DebugName}' that should be marked as 'EmbeddedEntityAlias'");
                    }
                    else if (entityPrefab.BaseData is InteractableData embeddedInteractableData)
                    {
                        Log.Warning(LogGroups.GameData, $"[Cinematics] Cinematic '{DebugName}' has an embedded actor NPC '{embeddedInteractableData.DebugName}' that should be marked as 'EmbeddedEntityAlias'");
                    }
                }
            }

            // Gathered here so Start can initialize them after every Awake in the scene has run.
            GetComponentsInChildren<WorldEntityFxStateController>(includeInactive: true, embeddedFxStateControllers);

            GetComponentsInChildren<FxCinematicPlayerMarker>(includeInactive:true, playerMarkerList);
            GetComponentsInChildren<AnimatorUpdater>(includeInactive: true, animUpdatorList);
        }


        /// <summary>
        /// Each embedded controller is marked fully initialized and then rebinds its
        /// AnimatorUpdater to the timeline; the null-conditional chain skips controllers that have
        /// no animation service or updater.
        /// </summary>
        private void Start()
        {
            // the AnimatorUpdater & EntityPrefabLink need this to bind to the cinematic animator properly
            foreach (WorldEntityFxStateController fxStateController in embeddedFxStateControllers)
            {
                fxStateController.OnEntityControllerFullyInitialized();
                fxStateController.FxStateAnimationService?.AnimatorUpdater?.OnBindToTimeline();
            }
        }

        #endregion MonoBehavior methods

        /// <summary>
        /// Returns true only if the list is non-empty, the local player has a record, and every
        /// condition whose variable resolves in the asset library queries true. A condition whose
        /// variable is not found is skipped rather than counted false. For example, with two
        /// conditions where the first queries true and the second is missing from the library, the
        /// result is true and the level start cinematic is skipped.
        /// </summary>
        private bool AreAllConditionsTrue(EntityHandle localPlayer, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (requireFalseConditions.Count == 0)
            {
                // No conditions means "not all true", so PlayCinematicForLevelStart still plays.
                return false;
            }

            // A player with no record entry cannot have the conditions set, so the cinematic is
            // allowed to play.
            if (worldStateRo.GetPlayerRecordDBRo().GetHasEntity(localPlayer) == false)
            {
                return false;
            }

            foreach (PlayerRecordCondition requireFalseCondition in requireFalseConditions)
            {
                if (assetLibrary.TryGetData<PlayerRecordVariableData>(requireFalseCondition.PlayerRecordVariable.Guid, out var recordVarData))
                {
                    if (PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(localPlayer, recordVarData, worldEngineRo, worldStateRo, assetLibrary) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Buffers one WorldCommandSetPlayerRecord with value true per condition; the writes go
        /// through the world client's buffer rather than being applied here. The variable's data is
        /// not looked up first.
        /// </summary>
        private void SetAllConditionsTrue(EntityHandle localPlayer, WorldClient worldClient)
        {
            if (requireFalseConditions.Count == 0)
            {
                return;
            }

            // An invalid handle, for example after a unit-driven cinematic that never set
            // localPlayerHandle following a reset, writes nothing.
            if (localPlayer.IsInvalid)
            {
                return;
            }

            foreach (PlayerRecordCondition requireFalseCondition in requireFalseConditions)
            {
                WorldCommandSetPlayerRecord worldCommand = new WorldCommandSetPlayerRecord(localPlayer, requireFalseCondition.PlayerRecordVariable.Guid, setValue: true);
                worldClient.BufferWorldCommand(worldCommand);
            }
        }

        #region IDataViewerCinematicDecoration methods

        public FxCinematicType CinematicType => cinematicType;
        public UnitData CinematicActor => cinematicActorType;
        public List<UnitData> CinematicActorMinionList => cinematicActorMinionList;
        public FxCinematicPlayerManagement PlayerManagement => playerManagement;
        public bool HasCinematic(FxState cineTrigger)
        {
            // A null controller makes the null-conditional chain yield null, which ?? turns into
            // false.
            return (disabled) ? false : DecorationFxStateController?.HasFxState(cineTrigger) ?? false;
        }

        public bool HasCinematicTimeline(FxState cineTrigger)
        {
            return (disabled) ? false : DecorationFxStateController?.HasFxStateTimeline(cineTrigger) ?? false;
        }

        /// <summary>
        /// True when this is enabled and the configured actor type has the same Guid as unitData.
        /// </summary>
        public bool HasCinematicForUnitType(UnitData unitData, FxState cineTrigger)
        {
            if (disabled)
            {
                return false;
            }

            if (cinematicActorType == null)
            {
                return false;
            }

            if (cinematicActorType.Guid != unitData.Guid)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stricter than HasCinematicForUnitType: the live unit must match the actor type, and the
        /// decoration controller must also own the trigger state.
        /// </summary>
        public bool HasCinematicForUnit(WorldUnitController unitController, FxState cineTrigger)
        {
            if (disabled)
            {
                return false;
            }

            if (cinematicActorType == null)
            {
                return false;
            }

            if (unitController.IsUnitType(cinematicActorType) == false)
            {
                return false;
            }

            if ((DecorationFxStateController == null) || DecorationFxStateController.HasFxState(cineTrigger) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the minion type list is checked; the decoration controller and the disabled flag
        /// are not consulted.
        /// </summary>
        public bool HasCinematicForMinionUnit(WorldUnitController unitControllerMinion, FxState cineTrigger)
        {
            if (CinematicActorMinionList.Count == 0)
            {
                return false;
            }

            foreach (UnitData minionUnitType in CinematicActorMinionList)
            {
                if (unitControllerMinion.IsUnitType(minionUnitType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks every registered IDataViewerUnitGeneral viewer and binds each one that matches a
        /// minion type and is a WorldUnitController. It returns true whenever the minion list is
        /// non-empty, whatever the binds did; the binds only take effect while a state is active.
        /// </summary>
        public bool TryBindMinionsToPlayingCinematic(FxState cineTrigger, AppViewersDB viewersDb)
        {
            if (CinematicActorMinionList.Count == 0)
            {
                return false;
            }

            if (viewersDb.TryGetViewers(out IList<IDataViewerUnitGeneral> viewers))
            {
                foreach (IDataViewerUnitGeneral viewer in viewers)
                {
                    foreach (UnitData minionUnitType in CinematicActorMinionList)
                    {
                        if (viewer.IsUnitType(minionUnitType))
                        {
                            if (viewer is WorldUnitController unit)
                            {
                                BindMinionToPlayingCinematic(unit, cineTrigger);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Binds on the first matching type and returns true at that point, whatever
        /// BindMinionToPlayingCinematic reports.
        /// </summary>
        public bool TryBindMinionToPlayingCinematic(WorldUnitController unitControllerMinion, FxState cineTrigger, AppViewersDB viewersDb)
        {
            if (CinematicActorMinionList.Count == 0)
            {
                return false;
            }

            foreach (UnitData minionUnitType in CinematicActorMinionList)
            {
                if (unitControllerMinion.IsUnitType(minionUnitType))
                {
                    BindMinionToPlayingCinematic(unitControllerMinion, cineTrigger);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Needs an active state, a minion FX controller and the decoration controller. It then
        /// looks up the director for cineTrigger (not necessarily the active state), binds the
        /// minion's controller to an available WorldEntityFxStateTrack, puts the minion in Hidden
        /// persistently and exclusively, and records it for cleanup. Returns true once the guards
        /// pass, even if no director is found.
        /// </summary>
        private bool BindMinionToPlayingCinematic(WorldUnitController unitControllerMinion, FxState cineTrigger)
        {
            if (activeCinematicFxState == FxState.INVALID)
            {
                return false;
            }

            if (unitControllerMinion.UnitFxStateController == null)
            {
                return false;
            }

            if (DecorationFxStateController == null)
            {
                return false;
            }

            if (DecorationFxStateController.TryGetFxStateDirector(cineTrigger, out PlayableDirector director))
            {
                VisualEffectsSystem.TryBindAvailableTrack<WorldEntityFxStateTrack>(director, unitControllerMinion.UnitFxStateController);

                // hack to force a more predictable Minion unit model state instead of leaving them in Idle
                if (unitControllerMinion.UnitFxStateController.ActivateFxState(FxState.Hidden, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation) == false)
                {
                    Log.Warning(LogGroups.GameData, $"[Cinematics] Expected Cinematic Actor '{unitControllerMinion.DebugName}' to have an FxState.Hidden slot defined on its prefab");
                }

                // keep track to cleanup bindings
                externalMinionActorList.Add(unitControllerMinion);
            }

            return true;
        }

        #region NPC Dialogue Cinematics

        /// <summary>
        /// An exact string comparison of the ink asset's GUID; it does not look at cinematicType.
        /// </summary>
        public bool HasCinematicForNpcDialogue(string inkAssetGuid)
        {
            if (disabled)
            {
                return false;
            }

            if (inkJSON.AssetGUID != inkAssetGuid)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does something only for NPC cinematics that use the world brain, where it asks the event
        /// system to activate the dialogue camera for the NPC; all other cases are left to the
        /// dialogue controller.
        /// </summary>
        public void ActivateNpcCinematic(WorldClient worldClient, EntityHandle npcHandle, EventSystemState events, AppViewersDB viewersDb)
        {
            if (cinematicType == FxCinematicType.NPC)
            {
                // Dialogue spatial markers/cameras are activated by the Dialogue.DialogueFxStateController, only run ECS event where required
                if (useInternalCameraBrain == false)
                {
                    events.AddEvent(EventActivateNpcDialogueCamera.Create(npcHandle));
                }
            }
        }
        
        /// <summary>
        /// The camera event is limited to NPC cinematics on the world brain, but the full finish
        /// sequence after it runs for every type.
        /// </summary>
        public void DeactivateNpcCinematic(WorldClient worldClient, EventSystemState events, AppViewersDB viewersDb, WorldBoardDB.IReadonly worldBoardDbRo, AudioSystem.State.IAudioRequest audioRequest, VisualEffectsSystem.State.IFxRequest vfxRequest)
        {
            if (cinematicType == FxCinematicType.NPC)
            {
                // Dialogue spatial markers/cameras are activated by the Dialogue.DialogueFxStateController, only run ECS event where required
                if (useInternalCameraBrain == false)
                {
                    events.AddEvent(EventDeactivateNpcDialogueCamera.Create());
                }
            }

            OnCinematicFinished(worldClient, events, viewersDb, worldBoardDbRo, audioRequest, vfxRequest);
        }

        #endregion NPC Dialogue Cinematics

        /// <summary>
        /// A bounds check against the marker list gathered in Awake; an index outside it yields
        /// null and false.
        /// </summary>
        public bool TryGetPlayerMarkerTransform(int index, out Transform marker)
        {
            if ((index >= 0) && (index < playerMarkerList.Count))
            {
                marker = playerMarkerList[index].transform;
                return true;
            }

            marker = null;
            return false;
        }


        #endregion IDataViewerCinematicDecoration methods


        #region Registered IDecoControllerExtensionCinematic methods
        
        /// <summary>
        /// Only Villain cinematics check that the unit is this cinematic's actor and switch it to
        /// cutscene mode and Hidden; other types take any unit. The method then parents the
        /// timeline root to the unit, records the actor, binds its controller to the trigger's
        /// director, records the brain, shifts the active state into prev, and sets the flags.
        /// Playback itself starts on a later ViewsSystemUpdateController call.
        /// </summary>
        public bool PlayCinematicForUnit(WorldUnitController unitController, FxState cineTrigger, CinemachineBrain worldCameraBrain, EventSystemState events, AudioSystem.State.IAudioRequest audioRequest)
        {
            if (unitController.UnitFxStateController == null)
            {
                return false;
            }

            if (DecorationFxStateController == null)
            {
                return false;
            }

            if (cinematicType == FxCinematicType.Villain)
            {
                if (HasCinematicForUnit(unitController, cineTrigger) == false)
                {
                    return false;
                }

                // note: Unit may have been parked in Idle or Combat when walking on top of FxStateCinematic trigger volume, 
                //  and ExternalFxStateUpdate takes care of "resetting" it back to an Idle Rest slot during non-Cinematic scenes

                // block input + display while playing cutscene
                unitController.CutsceneMode = true;

                // hack to force a more predictable Unit model state instead of leaving them in Idle
                if (unitController.UnitFxStateController.ActivateFxState(FxState.Hidden, PredictionId.Invalid, FxStateOption.PersistentActivation | FxStateOption.ExclusiveActivation) == false)
                {
                    Log.Warning(LogGroups.GameData, $"[Cinematics] Expected Cinematic Actor '{unitController.DebugName}' to have an FxState.Hidden slot defined on its prefab");
                }
            }

            // hack to make unit model parentable and controllable from the timeline
            if (rootParentedToRealUnit != null)
            {
                rootParentedToRealUnit.SetParent(unitController.transform);
                rootParentedToRealUnit.localPosition = Vector3.zero;
            }

            // keep this info in case we need to disconnect from cinematic playback via StopCinematic(::)
            externalUnitActorInstance = unitController;
            // Minions bound for an earlier playback are forgotten here, so only those bound after
            // this call are reset on finish.
            externalMinionActorList.Clear();

            // The binding happens now, before the state is activated in OnCinematicStateStarted,
            // so the track already has the actor when the timeline starts.
            if (DecorationFxStateController.TryGetFxStateDirector(cineTrigger, out PlayableDirector director))
            {
                VisualEffectsSystem.TryBindAvailableTrack<WorldEntityFxStateTrack>(director, externalUnitActorInstance.UnitFxStateController);
            }

            // keep this info in case we need to disconnect from cinematic playback via StopCinematic(::)
            externalCameraBrain = worldCameraBrain;

            // If a cinematic was still active, it becomes prev, and that makes
            // OnCinematicStateStarted only switch states and skip its setup.
            prevCinematicFxState = activeCinematicFxState;
            activeCinematicFxState = cineTrigger;

            WasTriggered = true;
            IsWaitingToBegin = true;

            return true;
        }

        #region NPC Dialogue Cinematics

        /// <summary>
        /// No condition, unit or disabled check; it records the player handle so player management
        /// and condition writes later act on this player.
        /// </summary>
        public bool PlayCinematicForNpcDialogue(FxState cineTrigger, EntityHandle localPlayer, CinemachineBrain worldCameraBrain)
        {
            localPlayerHandle = localPlayer;

            // keep this info in case we need to disconnect from cinematic playback via StopCinematic(::)
            externalCameraBrain = worldCameraBrain;

            prevCinematicFxState = activeCinematicFxState;
            activeCinematicFxState = cineTrigger;

            WasTriggered = true;
            IsWaitingToBegin = true;

            return true;
        }

        #endregion NPC Dialogue Cinematics

        #region Level Start Cinematic

        /// <summary>
        /// Skipped when AreAllConditionsTrue holds. Otherwise it always queues CinematicIntro
        /// whatever cinematicType is, which is why the CinematicIntro start branch stops level
        /// audio.
        /// </summary>
        public bool PlayCinematicForLevelStart(CinemachineBrain worldCameraBrain, EntityHandle localPlayer, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (AreAllConditionsTrue(localPlayer, worldEngineRo, worldStateRo, assetLibrary))
            {
                return false;
            }

            localPlayerHandle = localPlayer;

            // keep this info in case we need to disconnect from cinematic playback via StopCinematic(::)
            externalCameraBrain = worldCameraBrain;

            prevCinematicFxState = activeCinematicFxState;
            activeCinematicFxState = FxState.CinematicIntro;

            WasTriggered = true;
            IsWaitingToBegin = true;

            return true;
        }

        #endregion Level Start Cinematic
        
        /// <summary>
        /// If CinematicIntro is active, the external actor and bound minions first get
        /// CinematicIntro exclusively. Then every AnimatorUpdater is rebound to the timeline, and
        /// the normal finish runs. On the Villain type that finish then replaces those states with
        /// Idle.
        /// </summary>
        public void StopCinematic(WorldClient worldClient, EventSystemState events, AppViewersDB viewersDb, WorldBoardDB.IReadonly worldBoardDbRo, AudioSystem.State.IAudioRequest audioRequest, VisualEffectsSystem.State.IFxRequest vfxRequest)
        {
            if (activeCinematicFxState == FxState.CinematicIntro)
            {
                // tell external character to set their own idle state
                if (externalUnitActorInstance != null)
                {
                    if (externalUnitActorInstance.UnitFxStateController != null)
                    {
                        externalUnitActorInstance.UnitFxStateController.ActivateFxState(FxState.CinematicIntro, PredictionId.Invalid, FxStateOption.ExclusiveActivation);
                    }
                }

                foreach (WorldUnitController actor in externalMinionActorList)
                {
                    if (actor.UnitFxStateController != null)
                    {
                        actor.UnitFxStateController.ActivateFxState(FxState.CinematicIntro, PredictionId.Invalid, FxStateOption.ExclusiveActivation);
                    }
                }
            }

            foreach (AnimatorUpdater animUpdater in animUpdatorList)
            {
                animUpdater.OnBindToTimeline();
            }

            OnCinematicFinished(worldClient, events, viewersDb, worldBoardDbRo, audioRequest, vfxRequest);
        }

        /// <summary>
        /// IsWaitingToBegin is cleared before the null guard, so a missing controller ends the wait
        /// instead of retrying every update.
        /// </summary>
        private void OnCinematicStateStarted(EventSystemState events, AppViewersDB viewersDb, WorldBoardDB.IReadonly worldBoardDbRo, AudioSystem.State.IAudioRequest audioRequest, VisualEffectsSystem.State.IFxRequest vfxRequest)
        {
            IsWaitingToBegin = false;

            if (DecorationFxStateController == null)
            {
                return;
            }

            if (prevCinematicFxState != FxState.INVALID)
            {
                // CINEMATIC 4 - BLEND FROM IDLE TO PLAYING
                bool IsInIdleState = DecorationFxStateController.IsFxStateActive(prevCinematicFxState);
            }

            // play it, deactivate everything else
            DecorationFxStateController.ActivateFxState(activeCinematicFxState, PredictionId.Invalid, FxStateOption.ExclusiveActivation);

            // A replaced cinematic means setup already ran for the earlier one, so only the state
            // switch above is applied.
            if (prevCinematicFxState != FxState.INVALID)
            {
                return;

                // NOTE: no need to continue custom cinematic processing as it has been done ahead of time for boss fight, etc.
            }

            switch (activeCinematicFxState)
            {
                // The level audio is stopped here; for LevelStart cinematics, OnCinematicFinished
                // starts background music and ambience again.
                case FxState.CinematicIntro:
                    {
                        // stop any default Level audio clips before we start cutscenes
                        audioRequest.StopAmbience();
                        audioRequest.StopMusic();
                    }
                    break;
                case FxState.CinematicOutro:
                    {
                        // Level complete UI displays over Cinematic outro (when it's available)
                    }
                    break;
            }

            // Tell the game camera(s) that we're starting the cinematic
            ManageCamerasForCutscene(true);

            // Uses localPlayerHandle as it is; for unit cinematics that is whatever the last
            // dialogue or level start call left, or InvalidEntity after a finish.
            ManagePlayersForCutscene(isPlaying: true, localPlayerHandle, viewersDb, worldBoardDbRo, vfxRequest);

            // inform systems (EventCinematicsSystemState, ScreenTransition)
            events.AddEvent(EventCinematicPlaying.Create(true, activeCinematicFxState, playerManagement));

            // hide the World Screens UI for cutscenes
            switch (cinematicType)
            {
                case FxCinematicType.Villain:
                case FxCinematicType.LevelStart:
                case FxCinematicType.NPC:
                    {
                        const bool isVisible = false;
                        events.AddEvent(EventAdjustWorldScreenUIVisibility.Create(isVisible, WorldScreen.VisualToggleType.All));
                    }
                    break;
            }
        }

        /// <summary>
        /// NPC cinematics stop here: states are deactivated, the last cinematic camera keeps
        /// priority 30, and the active state becomes INVALID so HasFinished stays false. Cameras,
        /// players and UI stay in cutscene form until DeactivateNpcCinematic runs
        /// OnCinematicFinished. Other types finish fully here.
        /// </summary>
        private void OnCinematicStateFinished(WorldClient worldClient, EventSystemState events, AppViewersDB viewersDb, WorldBoardDB.IReadonly worldBoardDbRo, AudioSystem.State.IAudioRequest audioRequest, VisualEffectsSystem.State.IFxRequest vfxRequest)
        {
            if (cinematicType == FxCinematicType.NPC)
            {
                // NOTE: terminate early because NPC's are not in loop mode, and we're using an ECS event to end playback - not user input
                if (DecorationFxStateController != null)
                {
                    DecorationFxStateController.DeactivateAllFxStates();
                }

                if ((lastActivatedCinematic != null) && (lastActivatedCinematic.IsValid))
                {
                    // Reapplies the priority CinemachineCameraActivatedEvent gave it;
                    // ManageCamerasForCutscene(false) later drops it to 0.
                    lastActivatedCinematic.Priority = 30;
                }

                activeCinematicFxState = FxState.INVALID;
                return;
            }

            OnCinematicFinished(worldClient, events, viewersDb, worldBoardDbRo, audioRequest, vfxRequest);
        }

        /// <summary>
        /// The order matters: conditions are written and the director is looked up while
        /// localPlayerHandle and activeCinematicFxState still hold their values, and both are reset
        /// only as the last step. Per-type actor cleanup comes before cameras, players and the UI
        /// are restored.
        /// </summary>
        private void OnCinematicFinished(WorldClient worldClient, EventSystemState events, AppViewersDB viewersDb, WorldBoardDB.IReadonly worldBoardDbRo, AudioSystem.State.IAudioRequest audioRequest, VisualEffectsSystem.State.IFxRequest vfxRequest)
        {
            // Set requireFalseConditions TRUE when this cineUnit is finished, if connected
            if (setConditionsTrueOnFinish)
            {
                SetAllConditionsTrue(localPlayerHandle, worldClient);
            }

            // Clear account/world cinematic Dictionary as cutscene sequence has finished,
            //  so camera volumes can be activated again (use key 'cinematicTrigger')
            if (DecorationFxStateController != null)
            {
                DecorationFxStateController.DeactivateAllFxStates();

                // The director is looked up by the active state, so its track bindings are cleared
                // before the state is reset at the end.
                if (DecorationFxStateController.TryGetFxStateDirector(activeCinematicFxState, out PlayableDirector director))
                {
                    VisualEffectsSystem.TryClearTrackBindings<WorldEntityFxStateTrack>(director);
                }
            }

            switch (cinematicType)
            {
                case FxCinematicType.Villain:
                    {
                        // Cutscene mode is cleared first, then the actor is returned to Idle
                        // exclusively, and only after that is the optional post-cinematic
                        // animation started and sampled.
                        if (externalUnitActorInstance != null)
                        {
                            // unblock input - unit is back in the normal expected state
                            externalUnitActorInstance.CutsceneMode = false;

                            // hack to disconnect from Cinematic
                            //  force Unit back to "normal" default state (when Playable duration was drive by length and finished playback)
                            if (externalUnitActorInstance.UnitFxStateController != null)
                            {
                                externalUnitActorInstance.UnitFxStateController.DeactivateAllFxStates();
                                externalUnitActorInstance.UnitFxStateController.ActivateFxState(FxState.Idle, PredictionId.Invalid, FxStateOption.ExclusiveActivation);

                                // Starts the animation with no transition and then evaluates 0.2 s ahead,
                                // so the pose appears right away instead of waiting a frame.
                                if (postCinematicAnimation.IsValid())
                                {
                                    postCinematicAnimation.Play(externalUnitActorInstance.UnitFxStateController.FxStateAnimationService, transitionTime: 0.0f);
                                    externalUnitActorInstance.UnitFxStateController.FxStateAnimationService.SampleService(deltaTime: 0.2f);
                                }
                            }

                            // NOTE: this external Unit is a new instance for the Cinematic & self destructed when we left the Level scene (no teardown needed)
                            externalUnitActorInstance = null;
                        }

                        // Each bound minion is taken out of its cinematic states and returned to
                        // Idle exclusively, and the list is cleared so later cinematics start
                        // empty.
                        foreach (WorldUnitController actor in externalMinionActorList)
                        {
                            // hack to disconnect from Cinematic
                            //  force Unit back to "normal" default state (when Playable duration was drive by length and finished playback)
                            if (actor.UnitFxStateController != null)
                            {
                                actor.UnitFxStateController.DeactivateAllFxStates();
                                actor.UnitFxStateController.ActivateFxState(FxState.Idle, PredictionId.Invalid, FxStateOption.ExclusiveActivation);
                            }
                        }
                        externalMinionActorList.Clear();


                        switch (activeCinematicFxState)
                        {
                            case FxState.CinematicOutro:
                                {
                                    // Level complete UI displays over Cinematic outro (when it's available, tween controlled)
                                }
                                break;
                            // After an intro, combat music starts; an outro leaves audio
                            // unchanged.
                            case FxState.CinematicIntro:
                                {
                                    // play some level music, etc.
                                    // - NOTE: enable music after intro when entity(s) are supposed to be engaged
                                    audioRequest.PlayCombatMusic();
                                }
                                break;
                        }
                    }
                    break;
                // These types only release cutscene mode on an actor, if PlayCinematicForUnit
                // recorded one, and forget it.
                case FxCinematicType.NPC:
                case FxCinematicType.LocalPlayer:
                    {
                        if (externalUnitActorInstance != null)
                        {
                            // unblock input - unit is back in the normal expected state
                            externalUnitActorInstance.CutsceneMode = false;
                        }

                        // NOTE: this external Unit is a new instance for the Cinematic and will destroy itself when we leave the Level scene (no teardown needed)
                        externalUnitActorInstance = null;
                    }
                    break;
                // Restarts the background music and ambience that the CinematicIntro start
                // stopped, which is the state PlayCinematicForLevelStart always queues.
                case FxCinematicType.LevelStart:
                    {
                        if (externalUnitActorInstance != null)
                        {
                            // unblock input - unit is back in the normal expected state
                            externalUnitActorInstance.CutsceneMode = false;
                        }

                        // NOTE: this external Unit is a new instance for the Cinematic and will destroy itself when we leave the Level scene (no teardown needed)
                        externalUnitActorInstance = null;

                        // play some level music, etc.
                        audioRequest.PlayBackgroundMusic();
                        audioRequest.StartAmbience();
                    }
                    break;
            }

            // restore timeline model hack
            if (rootParentedToRealUnit != null)
            {
                // Keeping the world position during reparenting and then zeroing the local
                // position leaves the root at this object's origin.
                rootParentedToRealUnit.SetParent(transform, worldPositionStays: true);
                rootParentedToRealUnit.localPosition = Vector3.zero;
            }

            // Tell the camera(s) that the cinematic has been stopped
            ManageCamerasForCutscene(false);

            // Needs localPlayerHandle before it is reset below, so the same player that was hidden
            // or moved is restored.
            ManagePlayersForCutscene(isPlaying: false, localPlayerHandle, viewersDb, worldBoardDbRo, vfxRequest);

            // let related systems know (EventCinematicsSystemState, ScreenTransition)
            events.AddEvent(EventCinematicPlaying.Create(false, activeCinematicFxState, playerManagement));

            // show the World Screen UI for non-cutscene state
            {
                const bool isVisible = true;
                events.AddEvent(EventAdjustWorldScreenUIVisibility.Create(isVisible, WorldScreen.VisualToggleType.All));
            }

            // hack to disconnect from Cinematic - make sure stale ECS events don't get through
            localPlayerHandle = EntityHandle.InvalidEntity;
            prevCinematicFxState = FxState.INVALID;
            activeCinematicFxState = FxState.INVALID;
        }

        /// <summary>
        /// On start, the internal mode turns off the world brain's GameObject, turns on the
        /// embedded brain and vcams, and binds subtitles to the embedded brain. The world mode
        /// binds subtitles and the decoration controller to the world brain, and binds nothing if
        /// that brain is null. On stop, each mode is reversed, then subtitles are unbound, the last
        /// cinematic camera drops to priority 0 and is forgotten, and the world brain reference is
        /// cleared.
        /// </summary>
        private void ManageCamerasForCutscene(bool isPlaying)
        {
            if (isPlaying == true)
            {
                // CINEMATIC 1 - START CUTSCENE
                if (useInternalCameraBrain == true)
                {
                    // Disable the world Cinematic Camera(s)
                    if (externalCameraBrain != null)
                    {
                        externalCameraBrain.gameObject.SetActive(false);
                    }

                    // Enable the embedded Cinematic Camera(s)
                    SetInternalCinemachineBrainActive(isActive: true);
                    SetCinematicVirtualCamerasActive(isActive: true);

                    // inform subtitle controls to use our camera for coordinate space
                    if ((cinemachineBrain != null) && (subtitleControl != null))
                    {
                        // Subtitles are bound only when both the embedded brain and the subtitle
                        // control exist.
                        subtitleControl.BindCamera(null, cinemachineBrain);
                    }
                }
                else if (externalCameraBrain != null)
                {
                    // inform subtitle controls to use our camera for coordinate space
                    if (subtitleControl != null)
                    {
                        subtitleControl.BindCamera(null, externalCameraBrain);
                    }

                    // handle the default recorded behaviour setting (active/deactive)
                    if (DecorationFxStateController != null)
                    {
                        DecorationFxStateController.BindCamera(externalCameraBrain, null);
                    }
                }
            }
            else // (isPlaying == false)
            {
                if (useInternalCameraBrain == true)
                {
                    // Disable the embedded Cinematic Camera(s)
                    SetInternalCinemachineBrainActive(isActive: false);
                    SetCinematicVirtualCamerasActive(isActive: false);

                    // Enable the world Cinematic Camera(s)
                    if (externalCameraBrain != null)
                    {
                        externalCameraBrain.gameObject.SetActive(true);
                    }
                }
                else
                {
                    // handle the default recorded behaviour setting (active/deactive)
                    if (DecorationFxStateController != null)
                    {
                        DecorationFxStateController.UnbindCamera();
                    }
                }

                // inform subtitle controls to stop using our camera for coordinate space
                if (subtitleControl != null)
                {
                    subtitleControl.UnbindCamera();
                }

                // EditorTab: Cinematics - reset priority after cutscene playback
                if ((lastActivatedCinematic != null) && (lastActivatedCinematic.IsValid))
                {
                    lastActivatedCinematic.Priority = 0;
                }

                // EditorTab: Cinematics - no default camera to cut to, the last one was probably valid
                lastActivatedCinematic = null;

                // forget reference to default world brain
                externalCameraBrain = null;
            }
        }

        /// <summary>
        /// The local helper functions capture viewers, vfxRequest and worldBoardDbRo. Villain
        /// cinematics shrink every combat zone and handle every player; other types handle only the
        /// player given as localPlayerHandle, using marker 0. The parameter localPlayerHandle hides
        /// the field of the same name.
        /// </summary>
        private void ManagePlayersForCutscene(bool isPlaying, EntityHandle localPlayerHandle, AppViewersDB viewers, WorldBoardDB.IReadonly worldBoardDbRo, VisualEffectsSystem.State.IFxRequest vfxRequest)
        {
            #region helper funcs

            // Combat zones shrink to the very small FX scale while the cutscene plays and return
            // to FixVec3.One afterward.
            void SetCombatZoneHiddenForCutscene(bool isHidden)
            {
                if (viewers.TryGetViewers(out IList<IDataViewerCombatZone> combatZones))
                {
                    foreach (IDataViewerCombatZone combatZone in combatZones)
                    {
                        if (isHidden)
                        {
                            combatZone.SetEntityScale(VisualEffectsSystem.FX_VERY_SMALL_SCALE);
                        }
                        else
                        {
                            // normal scale
                            combatZone.SetEntityScale(FixVec3.One);
                        }
                    }
                }
            }

            // The Kwill cosmetic is always scaled; the unit's own scale and cutscene mode change
            // only when the viewer is also an IDataViewerEntityTransform.
            void SetPlayerHiddenForCutscene(IDataViewerUnitPlayer viewer, bool isHidden)
            {
                ManagePlayerKwill(isHidden, viewer.EntityHandle, vfxRequest);

                if (viewer is IDataViewerEntityTransform)
                {
                    if (isHidden)
                    {
                        viewer.SetEntityScale(VisualEffectsSystem.FX_VERY_SMALL_SCALE);
                        viewer.CutsceneMode = true;
                    }
                    else
                    {
                        // normal scale
                        viewer.SetEntityScale(FixVec3.One);
                        viewer.CutsceneMode = false;
                    }
                }
            }

            // Moving hides the Kwill cosmetic and, only if the marker index exists, sets cutscene
            // mode and places the unit at the marker's position and rotation. Restoring shows the
            // Kwill again and reads position and rotation from the world board rather than from a
            // saved value.
            void MovePlayerToMarkerForCutscene(IDataViewerUnitPlayer viewer, bool shouldMoveToMarker, int markerIndex)
            {
                if (shouldMoveToMarker)
                {
                    ManagePlayerKwill(isHidden: true, viewer.EntityHandle, vfxRequest);
                    if (TryGetPlayerMarkerTransform(markerIndex, out Transform marker))
                    {
                        viewer.CutsceneMode = true;
                        // The marker's 3D position is converted with ToFixVec2 before it is passed
                        // on.
                        viewer.SetUnitWorldPositionForCutscene(marker.position.ToFixVec2());
                        viewer.SetUnitRotationForCutscene(marker.rotation);
                    }
                }
                else
                {
                    ManagePlayerKwill(isHidden: false, viewer.EntityHandle, vfxRequest);

                    var curWorldPos = worldBoardDbRo.GetEntityPosition(viewer.EntityHandle);
                    var curWorldRotation = worldBoardDbRo.GetEntityRotation(viewer.EntityHandle);

                    viewer.SetUnitWorldPositionForCutscene(curWorldPos);
                    viewer.SetUnitRotationForCutscene(curWorldRotation);
                    viewer.CutsceneMode = false;
                }
            }

            #endregion helper funcs

            if (cinematicType == FxCinematicType.Villain)
            {
                // hide the Combat Zone and it's random props/decos
                // NOTE: Scale is not ideal - maybe we should put a callback on VisualEffectsSystemState for disabling the active "FullscreenBackSmoke_VT"
                //  prefab, but only while cinematics interrupt combat scene
                SetCombatZoneHiddenForCutscene(isPlaying);

                switch (playerManagement)
                {
                    case FxCinematicPlayerManagement.MoveToMarkerPositions:
                        // move players to our defined cinematic markers 
                        if (viewers.TryGetViewers(out IList<IDataViewerUnitPlayer> playerHandles))
                        {
                            // The player index doubles as the marker index: with three players and
                            // two markers, player 2 finds no marker, so only its Kwill is hidden
                            // and it keeps its place and cutscene mode.
                            for (int i = 0; i < playerHandles.Count; i++)
                            {
                                IDataViewerUnitPlayer viewer = playerHandles[i];

                                MovePlayerToMarkerForCutscene(viewer, shouldMoveToMarker: isPlaying, i);
                            }
                        }
                        break;

                    case FxCinematicPlayerManagement.Hide:
                        // hide players when camera is zoomed close to the boss (because we move the boss node)
                        if (viewers.TryGetViewers(out playerHandles))
                        {
                            foreach (IDataViewerUnitPlayer viewer in playerHandles)
                            {
                                SetPlayerHiddenForCutscene(viewer, isPlaying);
                            }
                        }
                        break;
                }
            }
            else // (cinematicType != FxCinematicType.Villain)
            {
                if (isPlaying)
                {
                    switch (playerManagement)
                    {
                        case FxCinematicPlayerManagement.Hide:
                            // The local player is looked up by handle; if no viewer is registered
                            // under it, for example because of an invalid handle, nothing happens.
                            if (viewers.TryGetViewer(localPlayerHandle, out IDataViewerUnitPlayer viewer))
                            {
                                SetPlayerHiddenForCutscene(viewer, isHidden: true);
                            }
                            break;

                        case FxCinematicPlayerManagement.MoveToMarkerPositions:
                            if (viewers.TryGetViewer(localPlayerHandle, out viewer))
                            {
                                MovePlayerToMarkerForCutscene(viewer, shouldMoveToMarker: true, 0);
                            }
                            break;
                    }
                }
                else // (isPlaying == false)
                {
                    switch (playerManagement)
                    {
                        case FxCinematicPlayerManagement.Hide:
                            if (viewers.TryGetViewer(localPlayerHandle, out IDataViewerUnitPlayer viewer))
                            {
                                SetPlayerHiddenForCutscene(viewer, isHidden: false);
                            }
                            break;

                        case FxCinematicPlayerManagement.MoveToMarkerPositions:
                            if (viewers.TryGetViewer(localPlayerHandle, out viewer))
                            {
                                MovePlayerToMarkerForCutscene(viewer, shouldMoveToMarker: false, 0);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Goes through the active FxStateCosmetic instances, advancing with the player's handle,
        /// and scales those in the Kwill slot to 0.01 or back to 1 on each axis; the using block
        /// disposes the enumerator.
        /// </summary>
        private void ManagePlayerKwill(bool isHidden, EntityHandle playerHandle, VisualEffectsSystem.State.IFxRequest vfxRequest)
        {
            using (var fxControllerInstances = vfxRequest.GetActiveFxInstancesEnumerator<FxStateCosmetic>())
            {
                while (fxControllerInstances.MoveNext(playerHandle))
                {
                    if (fxControllerInstances.Current.IsCosmeticSlotType(CosmeticSlotType.Kwill))
                    {
                        if (isHidden)
                        {
                            GameObjectUtil.SetScale(fxControllerInstances.Current.transform, 0.01f, 0.01f, 0.01f);
                        }
                        else
                        {
                            // normal scale
                            GameObjectUtil.SetScale(fxControllerInstances.Current.transform, 1f, 1f, 1f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switches each embedded vcam's GameObject on or off; an empty list does nothing.
        /// </summary>
        private void SetCinematicVirtualCamerasActive(bool isActive)
        {
            foreach (CinemachineVirtualCameraBase vcam in embeddedVCams)
            {
                vcam.gameObject.SetActive(isActive);
            }
        }

        /// <summary>
        /// Does nothing when no embedded brain is assigned.
        /// </summary>
        private void SetInternalCinemachineBrainActive(bool isActive)
        {
            if (cinemachineBrain != null)
            {
                cinemachineBrain.gameObject.SetActive(isActive);
            }
        }

        /// <summary>
        /// Only valid incoming cameras whose Name contains "Cinematic" (an ordinal, case-sensitive
        /// check) are tracked. For example, if "NpcCinematicA" is active at priority 30 and
        /// "NpcCinematicB" is activated next, A drops to 0 and B rises to 30.
        /// </summary>
        private void CinemachineCameraActivatedEvent(ICinemachineCamera incoming, ICinemachineCamera outgoing)
        {
            if (incoming != null && incoming.IsValid == true)
            {
                // only remember cinematics activation (we keep a unified list)
                if (incoming.Name.Contains("Cinematic"))
                {
                    // disable default priority on last valid activation (new NPC cutscene are reusing the level SpatialMarker node with new data, so last one is still active)
                    if ((lastActivatedCinematic != null) && (lastActivatedCinematic.IsValid))
                    {
                        lastActivatedCinematic.Priority = 0;
                    }

                    // keep scene for cleanup & reactivate custom priority
                    lastActivatedCinematic = incoming;
                    lastActivatedCinematic.Priority = 30;
                }
            }
        }

        #endregion Registered IDecoControllerExtensionCinematic methods

        #region DecorationControllerExtension methods

        /// <summary>
        /// Hands this component to the application binding's viewer registry; UnregisterDataViewers
        /// undoes it.
        /// </summary>
        public override void RegisterDataViewers(ApplicationBinding appBinding)
        {
            // register for scene queries (this gets passed around to all systems - don't to the
            // nuclear option of just passing around the entire DecorationController in the future
            // because it will have authoring reference to a bunch of data)
            appBinding.RegisterAllViewers(this);
        }

        public override void UnregisterDataViewers(ApplicationBinding appBinding)
        {
            appBinding.UnRegisterAllViewers(this);
        }

        /// <summary>
        /// Nothing to do here; the embedded FX state controllers are initialized in Start instead.
        /// </summary>
        public override void OnEntityControllerFullyInitialized()
        {
        }

        public override void OnEntityControllerDeinitialized()
        {
        }

        /// <summary>
        /// The per-update driver. A waiting cinematic starts only when no voting sequence is
        /// active, and otherwise waits for a later update. Finishing is checked only when nothing
        /// is waiting, so a cinematic never starts and finishes in the same update.
        /// </summary>
        public override void ViewsSystemUpdateController(ViewsSystem.Components comps, float deltaTime)
        {
            if (IsWaitingToBegin == true)
            {
                if (comps.vfxRequest.IsActiveVotingSequence() == false)
                {
                    OnCinematicStateStarted(comps.events, comps.viewers, comps.worldBoardDbRo, comps.audioRequest, comps.vfxRequest);
                }
            }
            else if (HasFinished == true)
            {
                OnCinematicStateFinished(comps.worldClient, comps.events, comps.viewers, comps.worldBoardDbRo, comps.audioRequest, comps.vfxRequest);
            }
        }

        #endregion DecorationControllerExtension methods

        /// <summary>
        /// Calls to this method are compiled out unless LANSALIX_DEVELOPMENT is defined where they
        /// are made; the LANSALIX_LOGGING_ENABLED define at the top does not enable them.
        /// </summary>
        [System.Diagnostics.Conditional("LANSALIX_DEVELOPMENT")]
        public void CineTraceLog(string message)
        {
        }
    }
}
