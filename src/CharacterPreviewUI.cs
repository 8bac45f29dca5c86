/*
 * Renders a character model into a UI RawImage for one screen location, using a staged preview rig
 * fetched from the resource registry by that location. Callers run Initialize, then Set an
 * appearance or entity handle, then call UpdateUI every frame. UpdateUI builds the model lazily
 * and, when forceUpdateNextFrame is raised or an earlier attachment pass failed, recomputes class,
 * equipment, vfx, tints, face decals, positioning and idle animation. The override setters only
 * record state and raise forceUpdateNextFrame, so their work is batched into the next UpdateUI.
 * Unity's Update separately drives the running-in-circle motion and a wipe state machine that
 * hides the image through a material property while a class change loads.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix {
    /// <summary>
    /// Unity calls Update every frame and OnDestroy on teardown; all other entry points are called
    /// by the owning screen code.
    /// </summary>
    public sealed class CharacterPreviewUI : MonoBehaviour {
        /// <summary>
        /// Owner id for the equipment assets this component loads and unloads, built from screenLoc
        /// in Initialize. It is separate from playerAppearance.ClientAssetOwnerId, which is used
        /// for face decals and for instantiating the player prefab.
        /// </summary>
        private CharPreviewUIOwnerId screenAssetOwnerId = CharPreviewUIOwnerId.Invalid;

        /// <summary>
        /// Degrees of yaw added per unit of horizontal drag in ApplyScreenInput; right-stick input
        /// is further multiplied by 10.
        /// </summary>
        [SerializeField]
        private float characterModelDragSensitivity = 1;

        /// <summary>
        /// Radius of the circle the model runs around in ShowFootstepVfx mode; the circle's centre
        /// sits this far back along local -Z from the start point.
        /// </summary>
        [SerializeField]
        private float runningInCircleRadius = 15;

        /// <summary>
        /// Distance per second travelled along the running circle, turned into an angle step in
        /// UpdateSpecialPositioningDeltaTime.
        /// </summary>
        [SerializeField]
        private float runningInCircleSpeed = 5;

        /// <summary>
        /// Seconds for one full wipe in either direction; it is also used to mirror progress when a
        /// wipe reverses midway.
        /// </summary>
        [SerializeField]
        private float wipeTransitionTimeSecs = 0.5f;

        /// <summary>
        /// Pause after the model finishes loading while hidden, before the wipe back to showing
        /// starts.
        /// </summary>
        [SerializeField]
        private float wipeTransitionExtraTimeHiddenSecs = 0.2f;

        /// <summary>
        /// Longest time the model may stay in HidingModel before it is shown anyway and an error is
        /// logged.
        /// </summary>
        [SerializeField]
        private float wipeTransitionMaxTimeHiddenSecs = 3f;

        /// <summary>
        /// Picks the staging resource and the asset owner id. Party1–Party4 keep only body
        /// equipment and use the portrait idle, ClassSelect uses the combat idle, and Season forces
        /// a wipe on every forced update.
        /// </summary>
        public enum ScreenLoc {
            Test,
            CharacterCustomization,
            Cosmetics,
            Season,
            EndRun1,
            EndRun2,
            EndRun3,
            EndRun4,
            Party1,
            Party2,
            Party3,
            Party4,
            StoreFocus,
            ClassSelect,
        }

        /// <summary>
        /// Camera and pose mode; each value is applied by UpdateSpecialPositioning, and
        /// ShowFootstepVfx is also animated every frame in Update.
        /// </summary>
        public enum SpecialPositioning {
            None,
            FocusOnWeapon, // calculated from weapon cosmetic
            ShowFootstepVfx, // calculated from foot fx cosmetic
        }

        /// <summary>
        /// Chosen by GetIdleAnimType and written to animator bools in UpdateIdleAnim.
        /// </summary>
        public enum IdleAnimType {
            DefaultIdle,
            CombatIdle,
            UiPortrait,
        }

        /// <summary>
        /// Mutable wipe state shared by StartWipeTransition, UpdateWipeTransitionDeltaTime and
        /// ClearWipeTransition. timeSoFar counts seconds in the current state, and while
        /// hasScreenOpened is false every wipe snaps to its end.
        /// </summary>
        public sealed class WipeTransition {
            public WipeTransitionState state;
            public float timeSoFar;
            public bool hasDoneTimeHiddenError;
            public bool hasScreenOpened;
        }

        /// <summary>
        /// Normal cycle: ShowingModel, TransitioningToHiding, HidingModel, ExtraHidingTime,
        /// TransitioningToShowing, then ShowingModel again; a wipe in progress can reverse between
        /// the two transitioning states.
        /// </summary>
        public enum WipeTransitionState {
            ShowingModel,
            TransitioningToHiding,
            HidingModel,
            ExtraHidingTime,
            TransitioningToShowing,
        }

        [SerializeField]
        private ScreenLoc screenLoc;

        [SerializeField]
        private UnityEngine.UI.RawImage displayImage;

        [SerializeField]
        private GameUIGeneric dragRegion;

        /// <summary>
        /// Model yaw in degrees; drag input changes it, and UpdateSpecialPositioning overwrites it
        /// from the per-class settings.
        /// </summary>
        [SerializeField]
        private float characterModelFacingDir;

        /// <summary>
        /// When this is false in the editor, InitPlayerModel removes the custom material, so
        /// materialInstance stays null and wipes change state without animating.
        /// </summary>
        [SerializeField]
        private bool useWipeTransitionInEditor;

        private ClientAssetDB clientAssetDb; // NOTE: this can be null (in templates), Character Customization doesn't use this

        private LansaLix.EcsEventSystem.EventDB eventDb;

        private ResourceRegistrySystem.State.IReadonly resourcesRo;

        private LansaLix.SharedDataLoader.AssetLibrary assetLibrary; // NOTE: this can be null (in templates), Character Customization doesn't use this

        // Make sure to check all vars for reset in Clear()

        private IPlayerAppearance playerAppearance = PlayerAppearanceNull.Null;
        /// <summary>
        /// Staging rig for this screenLoc, holding the unit controller, render texture, camera
        /// positions and lights.
        /// </summary>
        private CharacterPreviewStaging previewStaging;
        private WorldUnitControllerContent playerUnitControllerContent;
        private EquipmentVisualController playerModelEquipmentController;
        private AnimatorUpdater playerModelAnimatorUpdater;
        private bool isPlayerModelInitialized = false;
        /// <summary>
        /// False after a failed equipment, vfx or face decal pass; UpdatePlayerModel then repeats
        /// the full attachment pass every frame until it succeeds.
        /// </summary>
        private bool areAllAttachedSuccessfully = false;

        /// <summary>
        /// Raised by nearly every setter and consumed in UpdatePlayerModel, but it is only cleared
        /// after the early returns there, so a request rejected during a wipe stays pending.
        /// </summary>
        private bool forceUpdateNextFrame = false;
        /// <summary>
        /// Gates Update, so the running motion and wipe timing pause while the preview is hidden.
        /// </summary>
        private bool visible = false;
        /// <summary>
        /// Per-component copy of the display material that carries the wipe property; when it is
        /// null, wipe states switch at once with nothing to animate.
        /// </summary>
        private Material materialInstance = null;
        private int wipeMaterialPropertyIdTexture;
        private int wipeMaterialPropertyIdTransition;
        /// <summary>
        /// When true, wipes jump straight to their end value instead of animating over
        /// wipeTransitionTimeSecs.
        /// </summary>
        private bool instantWipe;
        private WipeTransition wipeTransition = new WipeTransition();

        // Attachable overrides
        private CharacterClassType characterClassTypeOverride = CharacterClassType.NONE;
        /// <summary>
        /// Cosmetics that replace the appearance's own by equipment type or vfx slot; the list is
        /// replaced wholesale by SetCosmeticOverrides.
        /// </summary>
        private readonly List<IEquipmentVisual> cosmeticDataOverrides = new List<IEquipmentVisual>();
        private FixColor3? bodyTintOverride = null;
        private FixColor3? hairPrimaryTintOverride = null;
        private FixColor3? hairSecondaryTintOverride = null;
        /// <summary>
        /// Non-null while a face decal set is loading under the "override" scope; once complete it
        /// becomes faceDecalsImageOverride and is reset to null.
        /// </summary>
        private List<LoadedFaceDecal> loadingFaceDecalOverrideSet = null;
        private Texture2D faceDecalsImageOverride = null;
        private bool useHairOverrides;
        private EquipmentData hairOverride;
        /// <summary>
        /// Visuals whose assets are currently loaded under screenAssetOwnerId; LoadAttachments
        /// diffs each new set against it.
        /// </summary>
        private HashSet<IEquipmentVisual> loadedEquipementVisuals = new HashSet<IEquipmentVisual>();
        /// <summary>
        /// Emote requested by the public PlayEmote; it is cleared to null once the emote has been
        /// stopped.
        /// </summary>
        private CosmeticData emoteToPlayCosmeticData;
        private bool playEmoteLooping;
        private bool stopPlayingEmote;
        /// <summary>
        /// Set once the emote is seen playing; this stops repeated play requests for a non-looping
        /// emote and lets its end be detected.
        /// </summary>
        private bool hasEmoteStartedPlaying;
        /// <summary>
        /// Set on a class change so UpdateAttachedVfx kills old emote fx before the next sync.
        /// </summary>
        private bool resetEmoteFx;
        /// <summary>
        /// ignoreCosmetics and ignoreDefaultCosmetics are applied at different points in
        /// CollectAttachments, so they have different effects.
        /// </summary>
        private bool ignoreCosmetics = false;
        private bool ignoreDefaultCosmetics = false;
        private bool ignoreHelmet = false;
        /// <summary>
        /// Lets GetDesiredCharacterClass switch class when a cosmetic override is restricted to
        /// other classes.
        /// </summary>
        private bool isClassOverriddenByCosmetics = false;

        // Special components
        private SpecialPositioning specialPositioning = SpecialPositioning.None;
        /// <summary>
        /// When true, the next UpdateSpecialPositioning resets facing, camera and running angle
        /// from the per-class settings.
        /// </summary>
        private bool refreshSpecialPositioning;

        private const string faceDecalOverrideScopeName = "override";

        /// <summary>
        /// Current angle on the running circle in radians, kept in [0, 2π).
        /// </summary>
        private float runningInCircleCurAngleRad;

        /// <summary>
        /// Computed only on forced passes in UpdatePlayerModel and kept between frames; while it is
        /// NONE, UpdatePlayerModel logs an error and stops.
        /// </summary>
        private CharacterClassType desiredCharacterClass;

        /// <summary>
        /// Only the three dependencies needed here are checked; assetLibrary may be null and is not
        /// tested.
        /// </summary>
        public bool IsInitialized() {
            return clientAssetDb != null && eventDb != null && resourcesRo != null;
        }

        /// <summary>
        /// Must run before Set. The owner id depends on the serialized screenLoc, and the shader
        /// property ids are cached here for the wipe material.
        /// </summary>
        public void Initialize(ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb, ResourceRegistrySystem.State.IReadonly setResourcesRo, LansaLix.SharedDataLoader.AssetLibrary setAssetLibrary) {
            clientAssetDb = setClientAssetDb;
            eventDb = setEventDb;
            resourcesRo = setResourcesRo;
            assetLibrary = setAssetLibrary;
            screenAssetOwnerId = new CharPreviewUIOwnerId(screenLoc);
            wipeMaterialPropertyIdTexture = Shader.PropertyToID("_m_Texture");
            wipeMaterialPropertyIdTransition = Shader.PropertyToID("_Transition_Wipe");
        }

        /// <summary>
        /// Does nothing when the appearance id is invalid or matches the current one, so the ignore
        /// and wipe flags only take effect when the appearance changes. A new id clears all
        /// per-appearance state before the model is built and fully updated.
        /// </summary>
        public void Set(IPlayerAppearance setPlayerAppearance, VisualEffectsSystem.State.IFxRequest vfxState, LansaLix.Ares.WorldState.IReadonly worldStateRo, bool setIgnoreCosmetics = false, bool setIgnoreDefaultCosmetics = false, bool setIgnoreHelmet = false, bool setIsClassOverriddenByCosmetics = false, bool setInstantWipe = false) {
            Log.Assert(LogGroups.UI, IsInitialized());
            Log.Assert(LogGroups.UI, setPlayerAppearance.Id.IsValid);
            if (IsInitialized()) {
                if (setPlayerAppearance.Id.IsValid && setPlayerAppearance.Id != playerAppearance.Id) {
                    Clear();

                    ignoreCosmetics = setIgnoreCosmetics;
                    ignoreDefaultCosmetics = setIgnoreDefaultCosmetics;
                    ignoreHelmet = setIgnoreHelmet;
                    isClassOverriddenByCosmetics = setIsClassOverriddenByCosmetics;
                    instantWipe = setInstantWipe;

                    // If the appearance is not in the world, it is never stored, so later UpdateUI
                    // calls pass the null appearance and do not retry it; a fresh Set with the
                    // same id does retry.
                    InitPlayerModel(setPlayerAppearance, worldStateRo);
                    UpdatePlayerModel(true, vfxState, worldStateRo);
                }
            }
        }

        /// <summary>
        /// Entity-handle variant: it wraps the handle in a PlayerAppearanceInWorld and defers to
        /// the other Set, and it is skipped when the handle is already shown.
        /// </summary>
        public void Set(EntityHandle setPlayerModelEntHandle, bool isLocalPlayer, VisualEffectsSystem.State.IFxRequest vfxState, LansaLix.Ares.WorldState.IReadonly worldStateRo, bool setIgnoreCosmetics = false, bool setIgnoreDefaultCosmetics = false, bool setIgnoreHelmet = false, bool setIsClassOverriddenByCosmetics = false, bool setInstantWipe = false) {
            Log.Assert(LogGroups.UI, setPlayerModelEntHandle.IsValid);
            UnitCombatDB.IReadonly unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            if (setPlayerModelEntHandle.IsValid && setPlayerModelEntHandle != playerAppearance.PlayerEntHandle) {
                Set(new PlayerAppearanceInWorld(setPlayerModelEntHandle, isLocalPlayer, unitCombatDbRo), vfxState, worldStateRo, setIgnoreCosmetics, setIgnoreDefaultCosmetics, setIgnoreHelmet, setIsClassOverriddenByCosmetics, setInstantWipe);
            }
        }

        /// <summary>
        /// Per-frame driver. It first retries building the model, then runs a forced or unforced
        /// update, then eases the emote height offset.
        /// </summary>
        public void UpdateUI(VisualEffectsSystem.State.IFxRequest vfxState, LansaLix.Ares.WorldState.IReadonly worldStateRo) {
            using (new ProfilingUtils.Sample("CharacterPreviewUI.UpdateUI")) {
                InitPlayerModel(playerAppearance, worldStateRo);

                UpdatePlayerModel(forceUpdateNextFrame, vfxState, worldStateRo);

                float dt = LansaLix.ReplaySystem.UnityTime.Time.deltaTime;
                UpdateEmoteOffsetDeltaTime(dt, vfxState);
            }
        }


        /// <summary>
        /// Only advances while visible, so the wipe timeout and running motion do not progress on a
        /// hidden preview.
        /// </summary>
        private void Update() {
            if (visible) {
                float dt = LansaLix.ReplaySystem.UnityTime.Time.deltaTime;
                UpdateSpecialPositioningDeltaTime(dt);
                UpdateWipeTransitionDeltaTime(dt);
            }
        }

        /// <summary>
        /// Hides the model, unloads every equipment asset loaded under the screen owner and drops
        /// per-appearance references. Tint, hair, class and emote overrides are not reset here, so
        /// they carry over to the next appearance.
        /// </summary>
        public void Clear() {
            SetPlayerModelVisible(false);
            UnloadCosmeticsOverrides((IClientAssetOwnerId)screenAssetOwnerId, loadedEquipementVisuals, clientAssetDb);
            loadedEquipementVisuals.Clear();
            cosmeticDataOverrides.Clear();

            // Has to run before playerAppearance is replaced below, because the unload needs the
            // old appearance's owner id.
            ClearLoadingFaceDecals(playerAppearance.ClientAssetOwnerId);
            faceDecalsImageOverride = null;

            specialPositioning = SpecialPositioning.None;
            refreshSpecialPositioning = true;

            // don't clear materialInstance after the first few wipe transitions, it causes issues if HidingModel too long
            playerUnitControllerContent = null;
            playerModelEquipmentController = null;
            playerModelAnimatorUpdater = null;
            playerAppearance = PlayerAppearanceNull.Null;
            isPlayerModelInitialized = false;

            ClearWipeTransition();
        }

        /// <summary>
        /// Clear runs first, and the material copy made in InitPlayerModel is then released.
        /// </summary>
        private void OnDestroy() {
            Clear();
            CoreUtil.SetMaterialInstance(ref materialInstance, null);
        }

        public IPlayerAppearance PlayerAppearance {
            get { return playerAppearance; }
        }

        public EntityHandle PlayerModelEntHandle {
            get { return playerAppearance.PlayerEntHandle; }
        }

        public LansaLix.Ares.CharacterClassType CharacterClassTypeOverride {
            get { return characterClassTypeOverride; }
        }

        public bool IsVisible() {
            return visible;
        }

        /// <summary>
        /// Showing the preview through SetPlayerModelVisible also resets the wipe and forces a full
        /// update on the next UpdateUI.
        /// </summary>
        public void SetVisible(bool setVisible) {
            visible = setVisible;

            SetPlayerModelVisible(setVisible);
        }

        /// <summary>
        /// Returns true when the input rotated the model. A drag counts only if it is on
        /// dragRegion, while the right stick counts anywhere. With sensitivity 1, a drag of x = 3
        /// adds 3 degrees and a stick value of x = 0.5 adds 5.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal) {
            // rotate character model if dragging character model
            if ((dragRegion.IsGameUIComponent(inputSignal.GameUI) && inputSignal.InputName == GameInputName.Drag) || inputSignal.InputName == GameInputName.RightStickGeneric) {
                characterModelFacingDir += characterModelDragSensitivity * inputSignal.ValueVector2.x * (inputSignal.InputName == GameInputName.RightStickGeneric ? 10 : 1);
                UpdatePlayerModelRotation();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does not rotate anything directly; the forced pass re-runs UpdateSpecialPositioning,
        /// which restores the per-class facing direction.
        /// </summary>
        public void ResetPlayerModelRotation() {
            refreshSpecialPositioning = true;
            forceUpdateNextFrame = true;
        }

        public void SetCosmeticOverride(CosmeticData cosmeticData) {
            SetCosmeticOverrides(new List<CosmeticData> {
                cosmeticData,
            });
        }

        public void SetCosmeticOverrides(CosmeticBundleData cosmeticBundleData) {
            SetCosmeticOverrides(cosmeticBundleData.Cosmetics);
        }

        /// <summary>
        /// Keeps only attached wrappers outside emote slots. The pooled list is copied into
        /// cosmeticDataOverrides before it goes back to the pool, so the copy in
        /// SetCosmeticOverrides is required.
        /// </summary>
        public void SetCosmeticWrapperOverrides(IReadOnlyList<PlayerCosmeticWrapper> cosmeticWrappers) {
            Log.Assert(LogGroups.Engine, playerAppearance.Id.IsValid, "Player handle is invalid, can't set cosmetic wrapper overrides");
            using (GenericPools.GetList(out List<CosmeticData> cosmeticDatas)) {
                foreach (var playerCosmeticWrapper in cosmeticWrappers) {
                    if (playerCosmeticWrapper.IsAttached && !playerCosmeticWrapper.CosmeticSlot.IsEmoteSlot()) {
                        cosmeticDatas.Add(playerCosmeticWrapper.CosmeticData);
                    }
                }

                SetCosmeticOverrides(cosmeticDatas);
            }
        }

        /// <summary>
        /// Replaces all overrides at once; assets are loaded only on the next forced update,
        /// through LoadAttachments.
        /// </summary>
        public void SetCosmeticOverrides<T>(IEnumerable<T> cosmeticDatas) where T : IEquipmentVisual {
            cosmeticDataOverrides.Clear();

            foreach (var cosmeticData in cosmeticDatas) {
                cosmeticDataOverrides.Add(cosmeticData);
            }

            forceUpdateNextFrame = true;
        }

        public void ClearCosmeticOverrides() {
            cosmeticDataOverrides.Clear();

            forceUpdateNextFrame = true;
        }

        // NOTE: this is a RequestHelper thing, not festive hair
        public void SetHairOverride(EquipmentData setHair) {
            // The assert flags misuse in development, and the early return keeps the override
            // unset when dependencies are missing.
            Log.Assert(LogGroups.UI, IsInitialized());
            if (!IsInitialized()) {
                return;
            }

            // No setter shown resets useHairOverrides, and passing null removes the innate hair
            // without adding a replacement (see ApplyHairOverrides).
            useHairOverrides = true;
            hairOverride = setHair;

            forceUpdateNextFrame = true;
        }

        /// <summary>
        /// Passing null falls back to the appearance's own body tint on the next update.
        /// </summary>
        public void SetBodyTintOverride(FixColor3? setBodyTintOverride) {
            bodyTintOverride = setBodyTintOverride;
            forceUpdateNextFrame = true;
        }

        /// <summary>
        /// The hair tint setters take non-nullable colours, so a hair tint override cannot be
        /// cleared back to the default through these methods.
        /// </summary>
        public void SetHairPrimaryTintOverride(FixColor3 setHairPrimaryTintOverride) {
            hairPrimaryTintOverride = setHairPrimaryTintOverride;
            forceUpdateNextFrame = true;
        }

        public void SetHairSecondaryTintOverride(FixColor3 setHairSecondaryTintOverride) {
            hairSecondaryTintOverride = setHairSecondaryTintOverride;
            forceUpdateNextFrame = true;
        }

        /// <summary>
        /// Unloads any set still loading, then starts loading the given placements under the
        /// appearance's owner and the "override" scope. UpdateLoadingPlayerFaceDecalOverrides turns
        /// the result into a texture once every piece has loaded.
        /// </summary>
        public void SetFaceDecalsOverride(IReadOnlyCollection<CharacterFaceDecalPlacement> setFaceDecalsOverride) {
            ClearLoadingFaceDecals(playerAppearance.ClientAssetOwnerId);
            loadingFaceDecalOverrideSet = new List<LoadedFaceDecal>(setFaceDecalsOverride.Count);
            CharacterFaceDecalHelper.LoadCharacterFaceDecalSet(playerAppearance.ClientAssetOwnerId, faceDecalOverrideScopeName, setFaceDecalsOverride, loadingFaceDecalOverrideSet, clientAssetDb, eventDb, assetLibrary);
            forceUpdateNextFrame = true;
        }
        /// <summary>
        /// The unload is skipped for an invalid owner, for example after Clear resets the
        /// appearance, but the pending list is always dropped.
        /// </summary>
        private void ClearLoadingFaceDecals(IClientAssetOwnerId clientAssetOwnerId) {
            if (loadingFaceDecalOverrideSet != null && clientAssetOwnerId.IsValid) {
                CharacterFaceDecalHelper.UnloadCharacterFaceDecalSet(clientAssetOwnerId, faceDecalOverrideScopeName, loadingFaceDecalOverrideSet, clientAssetDb);
            }
            loadingFaceDecalOverrideSet = null;
        }

        /// <summary>
        /// Only records the request; the private PlayEmote starts it during UpdatePlayerModel, and
        /// resetting hasEmoteStartedPlaying lets the same emote play again.
        /// </summary>
        public void PlayEmote(CosmeticData setEmoteToPlayCosmeticData, bool setPlayEmoteLooping = false) {
            emoteToPlayCosmeticData = setEmoteToPlayCosmeticData;
            playEmoteLooping = setPlayEmoteLooping;
            hasEmoteStartedPlaying = false;

            forceUpdateNextFrame = true;
        }

        public void StopPlayingEmote() {
            stopPlayingEmote = true;

            forceUpdateNextFrame = true;
        }

        /// <summary>
        /// NONE means the appearance's own class is used (see GetDesiredCharacterClass).
        /// </summary>
        public void SetCharacterClassTypeOverride(CharacterClassType setCharacterClassType) {
            characterClassTypeOverride = setCharacterClassType;
            forceUpdateNextFrame = true;
        }

        /// <summary>
        /// A repeated value is ignored unless force is set, so the camera and facing are not reset
        /// each time a caller re-applies the same mode.
        /// </summary>
        public void SetSpecialPositioning(SpecialPositioning specialPositioningNew, bool force = false) {
            if (specialPositioning != specialPositioningNew || force) {
                specialPositioning = specialPositioningNew;
                refreshSpecialPositioning = true;
                forceUpdateNextFrame = true;
            }
        }

        public static SpecialPositioning GetSpecialPositioningForCosmeticType(CosmeticSlotType slotType) {
            if (slotType == CosmeticSlotType.Weapon) {
                return SpecialPositioning.FocusOnWeapon;
            }
            if (slotType == CosmeticSlotType.FeetVfx) {
                return SpecialPositioning.ShowFootstepVfx;
            }
            return SpecialPositioning.None;
        }

        /// <summary>
        /// Weapon is checked before FeetVfx, so a bundle that passes both checks gets
        /// FocusOnWeapon.
        /// </summary>
        public static SpecialPositioning GetSpecialPositioningForCosmeticBundle(CosmeticBundleData cosmeticBundleData) {
            if (CosmeticsHelper.IsBundleOnlyCosmeticType(cosmeticBundleData, CosmeticSlotType.Weapon)) {
                return SpecialPositioning.FocusOnWeapon;
            }
            if (CosmeticsHelper.IsBundleOnlyCosmeticType(cosmeticBundleData, CosmeticSlotType.FeetVfx)) {
                return SpecialPositioning.ShowFootstepVfx;
            }
            return SpecialPositioning.None;
        }

        /// <summary>
        /// isPlayerModelInitialized is also set when component lookup failed, so this stricter
        /// check, which also needs every component reference, is what gates UpdatePlayerModel.
        /// </summary>
        public bool IsPlayerModelSuccessfullyInitialized() {
            return isPlayerModelInitialized &&
                playerAppearance.Id.IsValid &&
                previewStaging != null &&
                playerUnitControllerContent != null &&
                playerModelEquipmentController != null &&
                playerModelAnimatorUpdater != null;
        }

        /// <summary>
        /// Builds the preview model for an appearance once. It binds the staging render texture to
        /// displayImage, finds or instantiates the unit content, and caches the three components
        /// that later updates use.
        /// </summary>
        private void InitPlayerModel(IPlayerAppearance setPlayerAppearance, LansaLix.Ares.WorldState.IReadonly worldStateRo) {
            Log.Assert(LogGroups.UI, IsInitialized());
            if (!IsInitialized()) {
                return;
            }

            if (!setPlayerAppearance.Id.IsValid) {
                return;
            }

            // The model for this appearance is already built, so the per-frame call from UpdateUI
            // returns here.
            if (isPlayerModelInitialized && setPlayerAppearance.Id == playerAppearance.Id) {
                return;
            }

            //NOTE: instead of checking for just player stuff, we could always have a "placeholder" player appearance or player entity handle, which could have any common things set e.g. empty forsaken weapon*/bundle
            if (!setPlayerAppearance.IsInWorld(worldStateRo.GetInventoryDBRo())) {
                return;
            }
            // The appearance is stored only after the in-world check, and before the staging
            // lookup that may still fail and be retried next frame.
            playerAppearance = setPlayerAppearance;

            previewStaging = resourcesRo.GetResource<CharacterPreviewStaging>(CharacterPreviewStaging.GetResourceName(screenLoc));
            if (previewStaging == null) {
                return;
            }

            // The wipe shader is removed in the editor unless useWipeTransitionInEditor is set;
            // the default UI shader is left alone.
            if (CoreUtilShared.IsEditor() && !useWipeTransitionInEditor && displayImage.material != null && displayImage.material.shader.name != "UI/Default") {
                displayImage.material = null;
            }

            // Made once and kept through Clear, so later appearances reuse the same material copy
            // and its wipe value.
            if (materialInstance == null && displayImage.material != null && displayImage.material.shader.name != "UI/Default") {
                materialInstance = Instantiate(displayImage.material);
                displayImage.material = materialInstance;
            }
            // The callback copies the image's texture into the wipe material's texture property,
            // so the shader samples the preview render rather than the texture set on the asset.
            previewStaging.RenderTexture.SetImageDest(displayImage, () => {
                if (materialInstance != null) {
                    materialInstance.SetTexture(wipeMaterialPropertyIdTexture, displayImage.texture);
                }
            });

            // Existing content in the staging rig is reused; otherwise the player prefab is
            // instantiated under the appearance's owner, and failure returns with the model still
            // marked as not initialized.
            WorldUnitControllerContent unitControllerContent = previewStaging.PlayerUnitController.GetComponentInChildren<WorldUnitControllerContent>(true);
            if (unitControllerContent == null) {
                if (!clientAssetDb.TryInstantiate(playerAppearance.ClientAssetOwnerId, out var instantiatedPlayer)) {
                    return;
                }
                unitControllerContent = instantiatedPlayer.GetComponentInChildren<WorldUnitControllerContent>(true);
                Log.Assert(LogGroups.UI, unitControllerContent != null);
                if (unitControllerContent != null) {
                    previewStaging.PlayerUnitController.SetUnitContent(unitControllerContent);
                    previewStaging.PlayerUnitController.SetControllerFullyInitialized(null);
                }
            }

            EquipmentVisualController equipmentController = previewStaging.PlayerUnitController.GetComponentInChildren<EquipmentVisualController>(true);
            AnimatorUpdater animatorUpdater = previewStaging.PlayerUnitController.GetComponentInChildren<AnimatorUpdater>(true);
            // All three components must be present to bind the controller and set up equipment;
            // otherwise only an error is logged, and IsPlayerModelSuccessfullyInitialized later
            // blocks updates.
            if (unitControllerContent != null && equipmentController != null && animatorUpdater != null) {
                previewStaging.PlayerUnitController.BindToAppWithoutRegisteringViewers();
                previewStaging.PlayerUnitController.SetCosmeticDisplayEnabled(true);
                equipmentController.Setup(playerAppearance.PlayerEntHandle, screenAssetOwnerId, clientAssetDb, false);

                CharacterFaceDecalController faceDecalController = resourcesRo.GetResource<CharacterFaceDecalController>("CharacterFaceDecalController");
                if (faceDecalController != null) {
                    // The handler raises a forced update only for this appearance's owner id.
                    faceDecalController.FaceDecalTextureUpdated += CharacterFaceDecalController_FaceDecalTextureUpdated;
                }
            } else {
                Log.Error(LogGroups.UI, "CharacterPreviewUI: Failed to create character preview model");
            }

            playerUnitControllerContent = unitControllerContent;
            playerModelEquipmentController = equipmentController;
            playerModelAnimatorUpdater = animatorUpdater;
            // Set even on the failure path, so the per-frame retry in UpdateUI does not keep
            // instantiating.
            isPlayerModelInitialized = true;

            // Must follow the flag above, because SetPlayerModelVisible does nothing while the
            // model is not initialized.
            SetPlayerModelVisible(IsVisible());

            forceUpdateNextFrame = true;
        }

        /// <summary>
        /// Returns true when a pass ran to the end, and false when it was skipped or deferred for a
        /// wipe.
        /// </summary>
        private bool UpdatePlayerModel(bool forceUpdate, VisualEffectsSystem.State.IFxRequest vfxState, LansaLix.Ares.WorldState.IReadonly worldStateRo) {
            using (new ProfilingUtils.Sample("CharacterPreviewUI.UpdatePlayerModel")) {
                Log.Assert(LogGroups.UI, IsInitialized());
                if (!IsInitialized()) {
                    return false;
                }

                LansaLix.Ares.CharacterClassDB.IReadonly characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
                LansaLix.Ares.InventoryDB.IReadonly inventoryDbRo = worldStateRo.GetInventoryDBRo();

                if (!IsPlayerModelSuccessfullyInitialized()) {
                    return false;
                }

                // While wiping to hidden, nothing is changed, so the old look stays on screen and
                // any pending forced update waits.
                if (wipeTransition.state == WipeTransitionState.TransitioningToHiding) {
                    return false;
                }

                if (forceUpdate) {
                    // A class change or the Season screen first starts the hide and returns with
                    // forceUpdateNextFrame still set. Once the state is HidingModel, this branch
                    // is skipped and the changes are applied under cover.
                    if (wipeTransition.state != WipeTransitionState.HidingModel && DoesNeedWipeTransition(characterClassDbRo)) {
                        StartWipeTransition(true);
                        return false;
                    } else if (wipeTransition.state == WipeTransitionState.ShowingModel) {
                        // The first forced pass that needs no wipe marks the screen as opened, and
                        // from then on wipes animate instead of snapping.
                        wipeTransition.hasScreenOpened = true;
                    }
                }

                if (forceUpdate) {
                    // Recomputed only on forced passes; unforced retries reuse the stored class.
                    desiredCharacterClass = GetDesiredCharacterClass(characterClassDbRo);
                    if (desiredCharacterClass != CharacterClassType.NONE && desiredCharacterClass != previewStaging.PlayerUnitController.AnimationClassType) {
                        SetCharacterClass(desiredCharacterClass);
                    }
                }

                if (desiredCharacterClass == CharacterClassType.NONE) {
                    Log.Error(LogGroups.Engine, "desiredCharacterClass not set");
                    return false;
                }

                // Cleared only here, after every early return, so any earlier rejection leaves the
                // request pending for the next frame.
                forceUpdateNextFrame = false;

                // Runs on forced passes and also every frame after a failed attachment or decal
                // load, until everything succeeds.
                if (forceUpdate || !areAllAttachedSuccessfully) {
                    bool attachmentsSuccess = UpdateAttachments(vfxState, worldStateRo);
                    bool faceDecalSuccess = UpdateLoadingPlayerFaceDecalOverrides();
                    areAllAttachedSuccessfully = attachmentsSuccess && faceDecalSuccess;

                    UpdateSpecialPositioning();
                    UpdatePlayerModelRotation();
                    UpdatePlayerBodyTint(attachmentsSuccess, inventoryDbRo);
                    UpdatePlayerHairTints(inventoryDbRo);
                    UpdatePlayerFaceDecals(inventoryDbRo);
                    UpdateIdleAnim();
                }
                // The location update and emote handling run on every completed pass, including
                // unforced ones.
                VisualEffectsSystem.CharacterModelPreview_SetKwillLocation(previewStaging.PlayerUnitController, previewStaging.KwillLocation, vfxState);
                PlayEmote(vfxState);

                // Reveals the model once everything is attached while hidden. The state goes to
                // ExtraHidingTime, then after wipeTransitionExtraTimeHiddenSecs to
                // TransitioningToShowing.
                if (areAllAttachedSuccessfully && wipeTransition.state == WipeTransitionState.HidingModel) {
                    StartWipeTransition(false);
                }

                return true;
            }
        }

        /// <summary>
        /// Picks the explicit override first, otherwise the appearance's class. With cosmetic class
        /// override on, the first override cosmetic whose filter excludes that class replaces it
        /// with that filter's first entry.
        /// </summary>
        private CharacterClassType GetDesiredCharacterClass(CharacterClassDB.IReadonly characterClassDbRo) {
            var desiredChararacterClass = CharacterClassType.NONE;
            if (characterClassTypeOverride != CharacterClassType.NONE) {
                desiredChararacterClass = characterClassTypeOverride;
            } else {
                desiredChararacterClass = playerAppearance.GetCharacterClassType(characterClassDbRo, assetLibrary);
            }

            if (isClassOverriddenByCosmetics) {
                if (TryGetCharacterClassCosmeticsOverride(desiredChararacterClass, out var characterClassTypeCosmeticsOverride)) {
                    desiredChararacterClass = characterClassTypeCosmeticsOverride;
                }
            }
            return desiredChararacterClass;
        }

        /// <summary>
        /// A class swap invalidates emote fx and camera placement, so both are flagged for the next
        /// attachment and positioning steps.
        /// </summary>
        private void SetCharacterClass(CharacterClassType characterClassType) {
            previewStaging.PlayerUnitController.SetUnitClassForAnimation(characterClassType);
            resetEmoteFx = true;
            refreshSpecialPositioning = true;
        }

        /// <summary>
        /// Uses pooled lists for one pass: collect the wanted visuals, load new assets and unload
        /// dropped ones, then apply them to the model and to vfx.
        /// </summary>
        private bool UpdateAttachments(VisualEffectsSystem.State.IFxRequest vfxState, LansaLix.Ares.WorldState.IReadonly worldStateRo) {
            using (new ProfilingUtils.Sample("CharacterPreviewUI.UpdateAttachments")) {
                using (GenericPools.GetList(out List<IEquipmentVisual> activeEquipmentVisuals))
                using (GenericPools.GetList(out List<EquipmentData> innateEquipmentItems)) {
                    CollectAttachments(worldStateRo, activeEquipmentVisuals, innateEquipmentItems);
                    LoadAttachments(activeEquipmentVisuals, innateEquipmentItems);

                    bool attachedEquipmentSuccess = UpdateAttachedEquipment(activeEquipmentVisuals, innateEquipmentItems);
                    bool attachedVfxSuccess = UpdateAttachedVfx(vfxState, activeEquipmentVisuals);

                    return attachedEquipmentSuccess && attachedVfxSuccess;
                }
            }
        }

        /// <summary>
        /// The order of steps matters. ignoreDefaultCosmetics clears the appearance's cosmetics
        /// before overrides are added, so only overrides remain. ignoreCosmetics clears after them,
        /// removing overrides and emote vfx too. Neither flag touches the innate list.
        /// </summary>
        private void CollectAttachments(LansaLix.Ares.WorldState.IReadonly worldStateRo, List<IEquipmentVisual> activeEquipmentVisuals, List<EquipmentData> innateEquipmentItems) {
            using (new ProfilingUtils.Sample("CharacterPreviewUI.CollectAttachments")) {
                LansaLix.Ares.CharacterClassDB.IReadonly characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
                LansaLix.Ares.InventoryDB.IReadonly inventoryDbRo = worldStateRo.GetInventoryDBRo();

                // If the preview class matches the appearance's own class, its real innate gear is
                // used; otherwise that class's default gear is used with the current hair carried
                // over.
                if (playerAppearance.GetCharacterClassType(characterClassDbRo, assetLibrary) == desiredCharacterClass) {
                    CollectInnateEqipmentForCurrentCharacter(worldStateRo, innateEquipmentItems);
                } else {
                    CollectInnateEqipmentForCharacterClass(desiredCharacterClass, innateEquipmentItems); // in case innate items need to be overridden for cosmetic change or other reasons
                    AddCurrentHairToInnateEquipment(worldStateRo, innateEquipmentItems); // preserve current hairstyle if there isn't an innate hairstyle for this class
                }

                using (GenericPools.GetList(out List<CosmeticData> attachedCosmetics)) {
                    playerAppearance.GetAttachedCosmetics(attachedCosmetics, desiredCharacterClass, inventoryDbRo, assetLibrary);
                    activeEquipmentVisuals.AddRange(attachedCosmetics);

                    if (ignoreDefaultCosmetics) {
                        activeEquipmentVisuals.Clear();
                    }

                    // Equipment overrides replace items by EquipmentType, and vfx overrides
                    // replace items by cosmetic slot.
                    ApplyEquipmentOverrides(cosmeticDataOverrides, activeEquipmentVisuals);
                    ApplyVfxOverrides(cosmeticDataOverrides, activeEquipmentVisuals);

                    // Added after the other overrides, so the emote's vfx replaces any override in
                    // the same slot.
                    if (emoteToPlayCosmeticData != null) {
                        using (GenericPools.GetList(out List<CosmeticData> singleElementList)) {
                            singleElementList.Add(emoteToPlayCosmeticData);
                            ApplyVfxOverrides(singleElementList, activeEquipmentVisuals);
                        }
                    }

                    if (useHairOverrides) {
                        ApplyHairOverrides(hairOverride, innateEquipmentItems);
                    }
                    if (ignoreCosmetics) {
                        activeEquipmentVisuals.Clear();
                    }
                    if (ignoreHelmet) {
                        FliterOutHelmet(activeEquipmentVisuals);
                    }
                    // Party screens show only body equipment from the cosmetic list; innate items
                    // are kept.
                    if (IsPartyUiScreen()) {
                        RemoveEquipmentsNotOfType(LansaLix.Ares.EquipmentType.Body, activeEquipmentVisuals);
                    }
                    // Class filters and the asset-address filter run last, so overrides meant for
                    // other classes and entries with no asset are dropped from both lists.
                    FliterOutAttachments(activeEquipmentVisuals, desiredCharacterClass);
                    FliterOutAttachments(innateEquipmentItems, desiredCharacterClass);
                    FilterOutNonVisuals(activeEquipmentVisuals);
                    FilterOutNonVisuals(innateEquipmentItems);
                }
            }
        }

        /// <summary>
        /// Diffs the wanted set against loadedEquipementVisuals. With {A, B} loaded and {B, C}
        /// wanted, A is unloaded, C is loaded and the record becomes {B, C}; B is left alone.
        /// </summary>
        private void LoadAttachments(IReadOnlyList<IEquipmentVisual> activeEquipmentVisuals, IReadOnlyList<EquipmentData> innateEquipmentItems) {
            using (new ProfilingUtils.Sample("CharacterPreviewUI.LoadAttachments")) {
                using (GenericPools.GetHashSet(out HashSet<IEquipmentVisual> allEquipmentVisuals)) {
                    allEquipmentVisuals.UnionWith(activeEquipmentVisuals);
                    allEquipmentVisuals.UnionWith(innateEquipmentItems);

                    using (GenericPools.GetHashSet(out HashSet<IEquipmentVisual> newEquipmentVisuals, allEquipmentVisuals)) {
                        newEquipmentVisuals.ExceptWith(loadedEquipementVisuals);
                        using (GenericPools.GetHashSet(out HashSet<IEquipmentVisual> oldEquipmentVisuals, loadedEquipementVisuals)) {
                            oldEquipmentVisuals.ExceptWith(allEquipmentVisuals);
                            UnloadCosmeticsOverrides((IClientAssetOwnerId)screenAssetOwnerId, oldEquipmentVisuals, clientAssetDb);
                            LoadCosmeticsOverrides((IClientAssetOwnerId)screenAssetOwnerId, newEquipmentVisuals, eventDb, clientAssetDb);
                            loadedEquipementVisuals.Clear();
                            loadedEquipementVisuals.UnionWith(allEquipmentVisuals);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The layer is set after the equipment update so newly attached objects also render on the
        /// CharacterPreview layer used by the preview camera.
        /// </summary>
        private bool UpdateAttachedEquipment(List<IEquipmentVisual> activeEquipmentVisuals, List<EquipmentData> innateEquipmentItems) {
            using (new ProfilingUtils.Sample("CharacterPreviewUI.UpdateAttachedEquipment")) {
                var success = playerModelEquipmentController.UpdateEquipment(activeEquipmentVisuals, innateEquipmentItems);
                GameObjectUtil.SetLayer(previewStaging.PlayerUnitController.gameObject, LayerMask.NameToLayer("CharacterPreview"));
                return success;
            }
        }

        /// <summary>
        /// After a class change, old emote fx are killed once before the vfx cosmetics are synced
        /// to the unit.
        /// </summary>
        private bool UpdateAttachedVfx(VisualEffectsSystem.State.IFxRequest vfxState, List<IEquipmentVisual> activeEquipmentVisuals) {
            if (emoteToPlayCosmeticData != null) {
                if (resetEmoteFx) {
                    previewStaging.PlayerUnitController.KillAllEmoteFx();
                    resetEmoteFx = false;
                }
            }
            using (GenericPools.GetList(out List<CosmeticData> vfxCosmetics)) {
                CollectVfxCosmetics(activeEquipmentVisuals, vfxCosmetics);
                return VisualEffectsSystem.CharacterModelPreview_SyncAttachedCosmeticFxForUnit(previewStaging.PlayerUnitController, vfxCosmetics, vfxState);
            }
        }

        /// <summary>
        /// Only the innate list is kept; the template items collected alongside it are thrown away
        /// with the pooled list.
        /// </summary>
        private void CollectInnateEqipmentForCurrentCharacter(LansaLix.Ares.WorldState.IReadonly worldStateRo, List<EquipmentData> innateEquipmentItems) {
            using (GenericPools.GetList(out List<IEquipmentVisual> templateInnateItems)) {
                playerAppearance.CollectActiveEquipment(worldStateRo, templateInnateItems, innateEquipmentItems, assetLibrary);
            }
        }
        /// <summary>
        /// Replaces the list with at most one body armor and one weapon picked from the global
        /// innate loot lists, filtered by class. Picks that are not EquipmentData are skipped.
        /// </summary>
        private void CollectInnateEqipmentForCharacterClass(CharacterClassType characterClass, List<EquipmentData> innateEquipmentItems) {
            var globalGameDataSO = assetLibrary.GetOrLoadGlobalGameData();
            LootListFilterParams filterParams = new LootListFilterParams {
                characterClass = characterClass,
            };
            RNG rng = new RNG(0); // NOTE: this is just used for WeightedLootData, deterministic seed should be fine

            void AddOneEquipment(LootListData lootList) {
                if (LootHelper.TryPickLootData(lootList, filterParams, out var itemable, rng)) {
                    if (itemable is EquipmentData resultEquipmentData) {
                        innateEquipmentItems.Add(resultEquipmentData);
                    }
                }
            }

            innateEquipmentItems.Clear();
            AddOneEquipment(globalGameDataSO.GetInnateBodyArmorListData());
            AddOneEquipment(globalGameDataSO.GetInnateWeaponListData());
        }

        // We need the hair to be part of the innate equipment because innate equipment can be cosmetic-overridden or hidden; the hairstyle item is inside the body item
        private void AddCurrentHairToInnateEquipment(LansaLix.Ares.WorldState.IReadonly worldStateRo, List<EquipmentData> innateEquipmentItems) {
            // Hair is searched in the Helmet cosmetic slot. The current character's hair item is
            // added only if the class defaults have nothing in that slot.
            var hairData = FindEquipmentVisualInCosmeticSlot(CosmeticSlotType.Helmet, innateEquipmentItems);

            if (hairData == null) {
                using (GenericPools.GetList(out List<EquipmentData> currentInnateEquipmentItems)) {
                    CollectInnateEqipmentForCurrentCharacter(worldStateRo, currentInnateEquipmentItems);
                    var currentHairData = FindEquipmentVisualInCosmeticSlot(CosmeticSlotType.Helmet, currentInnateEquipmentItems);
                    if (currentHairData != null) {
                        innateEquipmentItems.Add(currentHairData);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when nothing is loading and false while a set is still loading or not yet
        /// rendered. On completion it destroys the previous override texture before storing the new
        /// one and drops the pending list.
        /// </summary>
        private bool UpdateLoadingPlayerFaceDecalOverrides() {
            bool success = true;
            var globalGameDataSO = assetLibrary.GetOrLoadGlobalGameData();
            if (loadingFaceDecalOverrideSet != null) {
                success = false;
                if (CharacterFaceDecalHelper.IsCharacterFaceDecalSetCompletelyLoaded(playerAppearance.ClientAssetOwnerId, loadingFaceDecalOverrideSet, clientAssetDb)) {
                    var faceDecalController = resourcesRo.GetResource<CharacterFaceDecalController>("CharacterFaceDecalController");
                    if (faceDecalController != null) {
                        CharacterFaceDecalHelper.CorrectLoadedDecalPositions(loadingFaceDecalOverrideSet, globalGameDataSO);
                        if (faceDecalController.TryGetUncachedDecalImage(playerAppearance.ClientAssetOwnerId, loadingFaceDecalOverrideSet, clientAssetDb, assetLibrary, out var texture)) {
                            if (faceDecalsImageOverride != null) {
                                UnityEngine.Object.Destroy(faceDecalsImageOverride);
                            }
                            faceDecalsImageOverride = texture;
                            loadingFaceDecalOverrideSet = null;
                            success = true;
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Uses the loaded override image first, then the controller's latest decals for this
        /// owner. Failing both, it starts loading the appearance's own placements, which a later
        /// pass picks up as the override image.
        /// </summary>
        private bool UpdatePlayerFaceDecals(LansaLix.Ares.InventoryDB.IReadonly inventoryDbRo) {
            bool faceDecalsAdded = false;
            if (faceDecalsImageOverride != null) {
                previewStaging.PlayerUnitController.SetUnitFaceDecals(faceDecalsImageOverride);
                faceDecalsAdded = true;
            } else {
                var faceDecalController = resourcesRo.GetResource<CharacterFaceDecalController>("CharacterFaceDecalController");
                if (faceDecalController != null) {
                    if (faceDecalController.TryGetLatestDecalsForUnit(playerAppearance.ClientAssetOwnerId, out Texture2D faceDecalImage)) {
                        previewStaging.PlayerUnitController.SetUnitFaceDecals(faceDecalImage);
                        faceDecalsAdded = true;
                    } else {
                        if (playerAppearance.TryGetCharacterFaceDecals(inventoryDbRo, out IReadOnlyList<CharacterFaceDecalPlacement> characterFaceDecals)) {
                            SetFaceDecalsOverride(characterFaceDecals);
                        }
                    }
                }
            }
            return faceDecalsAdded;
        }

        /// <summary>
        /// Subscribed in InitPlayerModel; updates for other owners are ignored.
        /// </summary>
        private void CharacterFaceDecalController_FaceDecalTextureUpdated(IClientAssetOwnerId updatedForUnitHandle) {
            if (updatedForUnitHandle == playerAppearance.ClientAssetOwnerId) {
                forceUpdateNextFrame = true;
            }
        }

        /// <summary>
        /// A non-null override wins over the appearance's tint.
        /// </summary>
        private void UpdatePlayerBodyTint(bool forceUpdate, LansaLix.Ares.InventoryDB.IReadonly inventoryDbRo) {
            FixColor3 bodyTint;
            if (bodyTintOverride != null) {
                bodyTint = bodyTintOverride.Value;
            } else {
                bodyTint = playerAppearance.GetBodyTint(inventoryDbRo, assetLibrary);
            }
            previewStaging.PlayerUnitController.SetUnitBodyTint(bodyTint);
        }

        /// <summary>
        /// Each hair tint comes from its override, else the appearance's tints, else the global
        /// default. If the appearance gives one tint, it becomes the primary and the secondary
        /// stays at the default.
        /// </summary>
        private void UpdatePlayerHairTints(LansaLix.Ares.InventoryDB.IReadonly inventoryDbRo) {
            GlobalGameData gameData = assetLibrary.GetOrLoadGlobalGameData();
            FixColor3 primaryTint = gameData.GetDefaultCharacterPrimaryHairTint();
            FixColor3 secondaryTint = gameData.GetDefaultCharacterSecondaryHairTint();
            IReadOnlyList<FixColor3> defaultHairTints = Array.Empty<FixColor3>();
            if (playerAppearance.IsInWorld(inventoryDbRo) && playerAppearance.TryGetCharacterHairTints(inventoryDbRo, out var hairTints)) {
                defaultHairTints = hairTints;
            }
            if (hairPrimaryTintOverride != null) {
                primaryTint = hairPrimaryTintOverride.Value;
            } else if (defaultHairTints.Count > 0) {
                primaryTint = defaultHairTints[0];
            }

            if (hairSecondaryTintOverride != null) {
                secondaryTint = hairSecondaryTintOverride.Value;
            } else if (defaultHairTints.Count > 1) {
                secondaryTint = defaultHairTints[1];
            }

            previewStaging.PlayerUnitController.SetUnitHairTints(new List<FixColor3>{ primaryTint, secondaryTint });
        }

        /// <summary>
        /// Skipped in footstep mode, where Update keeps the unit at zero yaw and turns the running
        /// transform instead. Both the fixed-point entity rotation and the transform are set.
        /// </summary>
        private void UpdatePlayerModelRotation() {
            if (isPlayerModelInitialized) {
                if (specialPositioning != SpecialPositioning.ShowFootstepVfx) { 
                    previewStaging.PlayerUnitController.SetEntityRotation(characterModelFacingDir.ToFix());
                    previewStaging.PlayerUnitController.transform.localRotation = Quaternion.Euler(0, characterModelFacingDir, 0);
                }      
            }
        }

        /// <summary>
        /// Runs only when refresh is flagged. It restores the per-class facing and default camera
        /// and resets the running angle, then applies the mode-specific facing or camera, which
        /// wins because it comes last.
        /// </summary>
        private void UpdateSpecialPositioning() {
            if (isPlayerModelInitialized && refreshSpecialPositioning) {
                CharacterPreviewSettingsPerClass agentsDefaults = previewStaging.Settings.GetPerClassSettings(desiredCharacterClass);
                characterModelFacingDir = agentsDefaults.InitialFacingDir;

                previewStaging.ClearSpecialCameraPositioning();
                runningInCircleCurAngleRad = 0;

                previewStaging.SetSpecialCameraPositioning(agentsDefaults.DefaultCameraPosition);

                if (specialPositioning == SpecialPositioning.FocusOnWeapon) {
                    characterModelFacingDir = agentsDefaults.FocusOnWeaponFacingDir;
                } else if (specialPositioning == SpecialPositioning.ShowFootstepVfx) {
                    previewStaging.SetSpecialCameraPositioning(agentsDefaults.FootstepVfxCameraPosition);
                }
                refreshSpecialPositioning = false;
            }
        }

        /// <summary>
        /// With speed 5, radius 15 and dt 0.02, the distance is 0.1 and the angle step is 0.1 / 15
        /// ≈ 0.0067 rad. At angle 0 the offset is (0, 0, -15) + (0, 0, 15) = origin, so the circle
        /// starts at the rig's rest point and is centred at z = -15.
        /// </summary>
        private void UpdateSpecialPositioningDeltaTime(float dt) {
            if (specialPositioning == SpecialPositioning.ShowFootstepVfx) {
                var dist = runningInCircleSpeed * dt;
                float circumference = runningInCircleRadius * Mathf.PI * 2;
                var radDiff = (dist / circumference) * Mathf.PI * 2;

                runningInCircleCurAngleRad = (runningInCircleCurAngleRad + radDiff) % (Mathf.PI * 2);

                Vector3 offset = new Vector3(0, 0, -runningInCircleRadius) + new Vector3(runningInCircleRadius * Mathf.Sin(runningInCircleCurAngleRad), 0, runningInCircleRadius * Mathf.Cos(runningInCircleCurAngleRad));
                previewStaging.RunningMovementTransform.localPosition = offset;

                // Adding 90 degrees turns the runner to face along the circle's tangent, and the
                // lights follow the running transform's world yaw.
                var yRot = runningInCircleCurAngleRad * Mathf.Rad2Deg + 90;
                previewStaging.RunningMovementTransform.localRotation = Quaternion.Euler(0, yRot, 0);

                previewStaging.PlayerUnitController.SetEntityRotation(Fix.Zero);
                previewStaging.PlayerUnitController.transform.localRotation = Quaternion.Euler(0, 0, 0);
                previewStaging.SetLightsRotation(previewStaging.RunningMovementTransform.rotation.eulerAngles.y);
            }
        }

        /// <summary>
        /// Lerps the vertical offset from 0 to the class's EmoteOffsetY by the emote blend weight,
        /// and sets it back to 0 when no emote has started. It uses the unit's current animation
        /// class, not desiredCharacterClass.
        /// </summary>
        private void UpdateEmoteOffsetDeltaTime(float dt, VisualEffectsSystem.State.IFxRequest vfxState) {
            if (isPlayerModelInitialized) {
                bool isEmotePlayOrTransitionPlaying = emoteToPlayCosmeticData != null && hasEmoteStartedPlaying;
                float offsetYEmoteTo = 0;
                float emoteBlend = 0;
                if (isEmotePlayOrTransitionPlaying) {
                    var classAgentDefaults = previewStaging.Settings.GetPerClassSettings(previewStaging.PlayerUnitController.AnimationClassType);
                    offsetYEmoteTo = classAgentDefaults.EmoteOffsetY;
                    emoteBlend = VisualEffectsSystem.CharacterModelPreview_GetEmoteBlendWeight(previewStaging.PlayerUnitController, vfxState);
                }

                float emoteOffsetY = Mathf.Lerp(0, offsetYEmoteTo, emoteBlend);
                previewStaging.SetEmoteOffset(emoteOffsetY);
            }
        }

        /// <summary>
        /// ClassSelect and weapon focus are checked before the party screens, so a party screen
        /// focusing a weapon gets the combat idle.
        /// </summary>
        private IdleAnimType GetIdleAnimType() {
            if (IsClassSelectScreen() || specialPositioning == SpecialPositioning.FocusOnWeapon) {
                return IdleAnimType.CombatIdle;
            } else if (IsPartyUiScreen()) {
                return IdleAnimType.UiPortrait;
            } else {
                return IdleAnimType.DefaultIdle;
            }
        }

        private bool IsPartyUiScreen() {
            return screenLoc == ScreenLoc.Party1 || screenLoc == ScreenLoc.Party2 || screenLoc == ScreenLoc.Party3 || screenLoc == ScreenLoc.Party4;
        }

        private bool IsClassSelectScreen() {
            return screenLoc == ScreenLoc.ClassSelect;
        }

        private void UpdateIdleAnim() {
            var idleAnimType = GetIdleAnimType();
            // must use animatorControllerPlayable, playerModelAnimatorUpdater.Animator.SetBool doesn't update immediately
            playerModelAnimatorUpdater.AnimatorControllerPlayable.SetBool("ImmediateTransition", true);
            playerModelAnimatorUpdater.AnimatorControllerPlayable.SetBool("InCombat", idleAnimType == IdleAnimType.CombatIdle);
            playerModelAnimatorUpdater.AnimatorControllerPlayable.SetBool("PortraitIdle", idleAnimType == IdleAnimType.UiPortrait);
            // Speed 1 makes the idle blend into running while the model circles for footstep vfx.
            playerModelAnimatorUpdater.AnimatorControllerPlayable.SetFloat("Speed", specialPositioning == SpecialPositioning.ShowFootstepVfx ? 1 : 0);
        }

        /// <summary>
        /// Requests play each pass until the emote is seen playing, or on every pass when it loops.
        /// A non-looping emote that has played and stopped triggers the stop below, which clears
        /// the request.
        /// </summary>
        private void PlayEmote(VisualEffectsSystem.State.IFxRequest vfxState) {
            if (emoteToPlayCosmeticData != null) {
                if (hasEmoteStartedPlaying == false || playEmoteLooping == true) {
                    VisualEffectsSystem.CharacterModelPreview_ChangeEmotePlayState(true, previewStaging.PlayerUnitController, playerModelEquipmentController, emoteToPlayCosmeticData, vfxState);
                }
            }

            if (emoteToPlayCosmeticData != null) {
                bool isEmotePlaying = VisualEffectsSystem.CharacterModelPreview_IsEmotePlaying(previewStaging.PlayerUnitController, emoteToPlayCosmeticData, vfxState);
                if (isEmotePlaying) {
                    hasEmoteStartedPlaying = true;
                }

                if (isEmotePlaying == false && hasEmoteStartedPlaying == true && playEmoteLooping == false) {
                    stopPlayingEmote = true;
                }
            }
            if (stopPlayingEmote) {
                VisualEffectsSystem.CharacterModelPreview_StopAllEmotes(previewStaging.PlayerUnitController, playerModelEquipmentController, vfxState);
                emoteToPlayCosmeticData = null;
                stopPlayingEmote = false;
            }
        }

        /// <summary>
        /// The parameter shadows the visible field. Showing resets the wipe to fully shown and
        /// forces both a full update and a positioning refresh.
        /// </summary>
        private void SetPlayerModelVisible(bool visible) {
            if (isPlayerModelInitialized && previewStaging != null) {
                previewStaging.SetVisible(visible);
                if (visible) {
                    forceUpdateNextFrame = true;
                    refreshSpecialPositioning = true;
                    ClearWipeTransition();
                }
            }
        }

        /// <summary>
        /// An empty filter passes any class, so only overrides restricted to other classes count.
        /// For a filter of [X, Y] and current class Z, the result is X.
        /// </summary>
        private bool TryGetCharacterClassCosmeticsOverride(CharacterClassType characterClassTypeCurrent, out CharacterClassType characterClassTypeCosmeticsOverride) {
            foreach (var cosmeticDataOverride in cosmeticDataOverrides) {
                if (DoesCosmeticPassCharacterFilter(cosmeticDataOverride, characterClassTypeCurrent) == false) {
                    characterClassTypeCosmeticsOverride = cosmeticDataOverride.CharacterClassFilter[0];
                    return true;
                }
            }
            characterClassTypeCosmeticsOverride = characterClassTypeCurrent;
            return false;
        }

        /// <summary>
        /// Each override with a type removes every item of that type before it is added, so a later
        /// override of the same type replaces an earlier one. Items with type NONE are skipped
        /// here.
        /// </summary>
        private static void ApplyEquipmentOverrides<T, U>(IEnumerable<T> cosmeticDataOverrides, List<U> activeEquipmentVisuals) where T : U where U : IEquipmentVisual {
            foreach (var cosmeticDataOverride in cosmeticDataOverrides) {
                if (cosmeticDataOverride != null) {
                    EquipmentType equipmentType = cosmeticDataOverride.EquipmentType;
                    if (equipmentType != EquipmentType.NONE) {
                        RemoveEquipmentsOfType(equipmentType, activeEquipmentVisuals);
                        activeEquipmentVisuals.Add(cosmeticDataOverride);
                    }
                }
            }
        }

        /// <summary>
        /// Items whose EquipmentType is NONE are treated as hair and all of them are removed; a
        /// null override leaves the model with no hair item.
        /// </summary>
        private static void ApplyHairOverrides(EquipmentData hairOverride, List<EquipmentData> innateEquipmentItems) {
            // remove innate hair
            for (int i = innateEquipmentItems.Count - 1; i >= 0; --i) {
                if (innateEquipmentItems[i].EquipmentType == EquipmentType.NONE) {
                    innateEquipmentItems.RemoveAt(i);
                }
            }

            if (hairOverride != null) {
                innateEquipmentItems.Add(hairOverride);
            }
        }

        /// <summary>
        /// Iterating backwards lets RemoveAt run without skipping the item that shifts into the
        /// removed index.
        /// </summary>
        private static void RemoveEquipmentsOfType<T>(EquipmentType equipmentType, List<T> equipmentVisuals) where T : IEquipmentVisual {
            for (int i = equipmentVisuals.Count - 1; i >= 0; i--) {
                if (equipmentVisuals[i].EquipmentType == equipmentType) {
                    equipmentVisuals.RemoveAt(i);
                }
            }
        }

        private static void RemoveEquipmentsNotOfType<T>(EquipmentType equipmentType, List<T> equipmentVisuals) where T : IEquipmentVisual {
            for (int i = equipmentVisuals.Count - 1; i >= 0; i--) {
                if (equipmentVisuals[i].EquipmentType != equipmentType) {
                    equipmentVisuals.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns the first match in list order, or null when the slot is empty.
        /// </summary>
        private static T FindEquipmentVisualInCosmeticSlot<T>(CosmeticSlotType cosmeticSlotType, List<T> equipmentVisuals) where T : class, IEquipmentVisual {
            for (int i = 0; i < equipmentVisuals.Count; i++) {
                if (equipmentVisuals[i].CosmeticSlotType == cosmeticSlotType) {
                    return equipmentVisuals[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same replacement rule as ApplyEquipmentOverrides, but keyed by vfx cosmetic slot;
        /// overrides in other slots are ignored.
        /// </summary>
        private static void ApplyVfxOverrides<T, U>(IReadOnlyList<T> cosmeticDataOverrides, List<U> activeEquipmentVisuals) where T : U where U : IEquipmentVisual {
            foreach (var cosmeticDataOverride in cosmeticDataOverrides) {
                if (cosmeticDataOverride != null) {
                    CosmeticSlotType slotType = cosmeticDataOverride.CosmeticSlotType;
                    if (slotType.IsVfxSlot()) {
                        RemoveCosmeticsOfSlot(slotType, activeEquipmentVisuals);
                        activeEquipmentVisuals.Add(cosmeticDataOverride);
                    }
                }
            }
        }

        private static void RemoveCosmeticsOfSlot<T>(CosmeticSlotType cosmeticSlotType, List<T> attachedCosmetics) where T : IEquipmentVisual {
            for (int i = attachedCosmetics.Count - 1; i >= 0; i--) {
                if (attachedCosmetics[i].CosmeticSlotType == cosmeticSlotType) {
                    attachedCosmetics.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Only CosmeticData entries in vfx slots are passed on; EquipmentData entries are skipped
        /// even in a vfx slot.
        /// </summary>
        private static void CollectVfxCosmetics(IReadOnlyList<IEquipmentVisual> activeEquipmentVisualsSrc, List<CosmeticData> vfxCosmeticsDest) {
            for (int i = 0; i < activeEquipmentVisualsSrc.Count; i++) {
                if (activeEquipmentVisualsSrc[i].CosmeticSlotType.IsVfxSlot()) {
                    if (activeEquipmentVisualsSrc[i] is CosmeticData equipmentVisual) {
                        vfxCosmeticsDest.Add(equipmentVisual);
                    }
                }
            }
        }

        /// <summary>
        /// An empty filter means the visual fits any class.
        /// </summary>
        private static bool DoesCosmeticPassCharacterFilter(IEquipmentVisual equipmentVisual, CharacterClassType characterClassType) {
            var charFilter = equipmentVisual.CharacterClassFilter;
            return charFilter.Count == 0 || IEnumerableUtility.Contains(charFilter, characterClassType);
        }

        private static void FliterOutAttachments<T>(List<T> attachments, CharacterClassType characterClassType) where T : IEquipmentVisual {
            for (int i = attachments.Count - 1; i >= 0; --i) {
                if (!DoesCosmeticPassCharacterFilter(attachments[i], characterClassType)) {
                    attachments.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Visuals with no asset address have nothing to load or attach.
        /// </summary>
        private static void FilterOutNonVisuals<T>(List<T> attachments) where T : IEquipmentVisual {
            for (int i = attachments.Count - 1; i >= 0; --i) {
                if (string.IsNullOrEmpty(attachments[i].AssetAddress)) {
                    attachments.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes items whose EquipmentType is NONE, the same test ApplyHairOverrides uses for
        /// hair.
        /// </summary>
        private static void FliterOutHelmet<T>(List<T> attachments) where T : IEquipmentVisual {
            for (int i = attachments.Count - 1; i >= 0; --i) {
                if (attachments[i].EquipmentType == EquipmentType.NONE) {
                    attachments.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Skips visuals without an equipment type or asset address, so such entries in the diff
        /// from LoadAttachments are not loaded. Each asset is keyed by its preview identifier under
        /// the given owner.
        /// </summary>
        private static void LoadCosmeticsOverrides<T>(IClientAssetOwnerId clientAssetOwnerId, IEnumerable<T> equipmentVisuals, LansaLix.EcsEventSystem.EventDB eventDb, ClientAssetDB clientAssetDb) where T : IEquipmentVisual {
            Log.Assert(LogGroups.UI, eventDb != null && clientAssetDb != null);
            if (eventDb == null || clientAssetDb == null) {
                return;
            }
            foreach (var equipmentVisual in equipmentVisuals) {
                if (equipmentVisual.HasEquipmentType() && !string.IsNullOrEmpty(equipmentVisual.AssetAddress)) {
                    clientAssetDb.LoadResource(clientAssetOwnerId, eventDb, equipmentVisual.AssetAddress, equipmentVisual.GetAssetPreviewIdentifier());
                }
            }
        }

        /// <summary>
        /// Uses the same filter and preview identifier as the load, so every asset loaded there is
        /// released here under the same key.
        /// </summary>
        private static void UnloadCosmeticsOverrides<T>(IClientAssetOwnerId clientAssetOwnerId, IEnumerable<T> equipmentVisuals, ClientAssetDB clientAssetDb) where T : IEquipmentVisual {
            foreach (var equipmentVisual in equipmentVisuals) {
                Log.Assert(LogGroups.UI, clientAssetDb != null);
                if (clientAssetDb == null) {
                    return;
                }
                if (equipmentVisual.HasEquipmentType() && !string.IsNullOrEmpty(equipmentVisual.AssetAddress)) {
                    clientAssetDb.UnloadResource(clientAssetOwnerId, equipmentVisual.GetAssetPreviewIdentifier());
                }
            }
        }

        /// <summary>
        /// Recomputes the class the same way UpdatePlayerModel does, so it reports a wipe exactly
        /// when the coming pass would swap the animation class; the Season screen always wipes.
        /// </summary>
        private bool DoesNeedWipeTransition(CharacterClassDB.IReadonly characterClassDbRo) {
            var desiredCharacterClass = GetDesiredCharacterClass(characterClassDbRo);
            if (desiredCharacterClass != CharacterClassType.NONE && desiredCharacterClass != previewStaging.PlayerUnitController.AnimationClassType) {
                return true;
            } else if (screenLoc == ScreenLoc.Season) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Without a material, hiding jumps straight to HidingModel and showing to ShowingModel.
        /// When a wipe reverses, elapsed time is mirrored: 0.3 s into a 0.5 s show (value 0.6)
        /// becomes 0.2 s into the hide, which gives 1 - 0.4 = 0.6, so the wipe carries on from
        /// where it is.
        /// </summary>
        private void StartWipeTransition(bool toHide) {
            if (toHide) {
                if (materialInstance == null) {
                    wipeTransition.state = WipeTransitionState.HidingModel;
                    wipeTransition.timeSoFar = 0;
                    return;
                }

                switch (wipeTransition.state) {
                    case WipeTransitionState.ShowingModel:
                        wipeTransition.state = WipeTransitionState.TransitioningToHiding;
                        wipeTransition.timeSoFar = 0;
                        break;
                    case WipeTransitionState.TransitioningToHiding:
                        break;
                    case WipeTransitionState.HidingModel:
                        wipeTransition.timeSoFar = 0;
                        break;
                    case WipeTransitionState.ExtraHidingTime:
                        wipeTransition.state = WipeTransitionState.HidingModel;
                        wipeTransition.timeSoFar = 0;
                        break;
                    case WipeTransitionState.TransitioningToShowing:
                        wipeTransition.state = WipeTransitionState.TransitioningToHiding;
                        wipeTransition.timeSoFar = wipeTransitionTimeSecs - wipeTransition.timeSoFar;
                        break;
                }
            } else {
                if (materialInstance == null) {
                    wipeTransition.state = WipeTransitionState.ShowingModel;
                    return;
                }

                // A show request only acts while hiding or hidden; in any other state it is
                // ignored.
                switch (wipeTransition.state) {
                    case WipeTransitionState.TransitioningToHiding:
                        wipeTransition.state = WipeTransitionState.TransitioningToShowing;
                        wipeTransition.timeSoFar = wipeTransitionTimeSecs - wipeTransition.timeSoFar;
                        break;
                    case WipeTransitionState.HidingModel:
                        wipeTransition.state = WipeTransitionState.ExtraHidingTime;
                        wipeTransition.timeSoFar = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Time is added before the switch. The material value is 1 when fully shown and 0 when
        /// hidden, and it snaps to the end when instantWipe is set or the screen has not opened
        /// yet.
        /// </summary>
        private void UpdateWipeTransitionDeltaTime(float dt) {
            wipeTransition.timeSoFar += dt;

            switch (wipeTransition.state) {
                case WipeTransitionState.TransitioningToHiding: {
                        var normalizedPos = Mathf.Clamp(wipeTransition.timeSoFar / wipeTransitionTimeSecs, 0, 1);
                        if (instantWipe || !wipeTransition.hasScreenOpened) {
                            normalizedPos = 1;
                        }
                        materialInstance?.SetFloat(wipeMaterialPropertyIdTransition, 1 - normalizedPos);
                        if (normalizedPos >= 1) {
                            wipeTransition.state = WipeTransitionState.HidingModel;
                            wipeTransition.timeSoFar = 0;
                        }
                        break;
                    }
                case WipeTransitionState.TransitioningToShowing: {
                        var normalizedPos = Mathf.Clamp(wipeTransition.timeSoFar / wipeTransitionTimeSecs, 0, 1);
                        if (instantWipe || !wipeTransition.hasScreenOpened) {
                            normalizedPos = 1;
                        }
                        materialInstance?.SetFloat(wipeMaterialPropertyIdTransition, normalizedPos);
                        if (normalizedPos >= 1) {
                            wipeTransition.state = WipeTransitionState.ShowingModel;
                            wipeTransition.hasScreenOpened = true;
                        }
                        break;
                    }
                case WipeTransitionState.ExtraHidingTime:
                    if (wipeTransition.timeSoFar >= wipeTransitionExtraTimeHiddenSecs) {
                        wipeTransition.state = WipeTransitionState.TransitioningToShowing;
                        wipeTransition.timeSoFar = 0;
                    }
                    break;
                // After wipeTransitionMaxTimeHiddenSecs the model is shown even if loading is
                // unfinished. The error is logged only once for this component, since nothing
                // shown resets hasDoneTimeHiddenError, and never on party screens.
                case WipeTransitionState.HidingModel:
                    if (wipeTransition.timeSoFar >= wipeTransitionMaxTimeHiddenSecs) {
                        if (wipeTransition.hasDoneTimeHiddenError == false) {
                            wipeTransition.hasDoneTimeHiddenError = true;
                            if (IsPartyUiScreen() == false) {
                                Log.Error(LogGroups.Engine, $"Taken too long to load character preview [DDI] {screenLoc}, {wipeTransition.timeSoFar} secs");
                            }
                        }
                        wipeTransition.state = WipeTransitionState.TransitioningToShowing;
                        wipeTransition.timeSoFar = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns to fully shown and marks the screen as not opened, so wipes snap until a forced
        /// pass in ShowingModel sets hasScreenOpened again.
        /// </summary>
        private void ClearWipeTransition() {
            wipeTransition.state = WipeTransitionState.ShowingModel;
            wipeTransition.timeSoFar = 0;
            wipeTransition.hasScreenOpened = false;
            materialInstance?.SetFloat(wipeMaterialPropertyIdTransition, 1);
        }
    }
}
