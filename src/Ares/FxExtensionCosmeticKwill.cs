/*
 * Drives a cosmetic whose position is steered by an optional bot brain. It gates display on
 * player-record conditions and hides the activated state unless the owner is the local player.
 * Each views update runs the bot brain against a shared blackboard, moves the component toward the
 * blackboard's position goal with its interpolator, and matches the parent effect's rotation to
 * the owner. Init wires the blackboard to the parent's animation service and the bot brain's
 * defaults, and deinit clears it. Bot updates for remote-player owners are spread across frames.
 */
using System.Collections.Generic;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares {
    [AddComponentMenu("FxExtension Cosmetic Kwill")]
    public class FxExtensionCosmeticKwill : FxExtensionCosmetic {
        [Space]
        [SerializeField]
        private List<PlayerRecordCondition> requiredPlayerRecordConditions = new();
        [SerializeField]
        [ColorUsage(true, true)]
        private Color primaryColor;
        [ColorUsage(true, true)]
        [SerializeField]
        private Color secondaryColor;
        [SerializeField]
        [ColorUsage(true, true)]
        private Color tertiaryColor;
        [SerializeField]
        [Space]
        private BotBrain optionalBotBrain;
        [SerializeField]
        private float defaultPositionOffsetUp;
        private bool isBoundToLocalPlayer;
        /// <summary>
        /// Shared with the bot brain on every update and kept for the component's lifetime; it is
        /// cleared on deinit, not replaced.
        /// </summary>
        private BotBlackboard blackboard = new BotBlackboard();
        /// <summary>
        /// Per-instance offset from the fx request, used to spread remote players' bot updates
        /// across frames.
        /// </summary>
        private int loadBalancingFrameCounter;

        public Color PrimaryColor => primaryColor;
        public Color SecondaryColor => secondaryColor;
        public Color TertiaryColor => tertiaryColor;
        public BotBrain OptionalBotBrain => optionalBotBrain;
        public float DefaultPositionOffsetUp => defaultPositionOffsetUp;
        public BotBlackboard Blackboard => blackboard;

        public override bool AreAllRequiredConditionsTrue(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary) {
            // With no conditions, the cosmetic always qualifies.
            if (requiredPlayerRecordConditions.Count > 0) {
                // A viewer with no player record passes without any condition being checked.
                if (!worldStateRo.GetPlayerRecordDBRo().GetHasEntity(boundViewerEntityHandle)) {
                    return true;
                }

                foreach (var playerRecordCondition in requiredPlayerRecordConditions) {
                    // A condition whose variable data is not in the asset library is skipped; any
                    // found condition that queries false fails the whole check.
                    if (assetLibrary.TryGetData<LansaLix.Ares.PlayerRecordVariableData>(playerRecordCondition.PlayerRecordVariable.Guid, out var playerRecordVariableData)) {
                        if (!PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(boundViewerEntityHandle, playerRecordVariableData, worldEngineRo, worldStateRo, assetLibrary)) {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public override FxState OnFxStateChangeRequest(FxState newFxState) {
            // Only the local player's cosmetic can become Activated; for any other owner that
            // request turns into Hidden, and other states pass through.
            if (!isBoundToLocalPlayer && newFxState == FxState.Activated) {
                newFxState = FxState.Hidden;
            }
            return newFxState;
        }

        public override void OnBindEntityController(WorldUnitController unitCtrlOwner) {
            OnBindEntityControllerInternal(unitCtrlOwner);
            isBoundToLocalPlayer = unitCtrlOwner is WorldLocalPlayerUnitController;
        }

        public override void OnUnbindEntityController() {
            isBoundToLocalPlayer = false;
            base.OnUnbindEntityController();
        }

        public override void OnSpawn(bool isVisible = true) {
            OnSpawnInternal(isVisible);
            if (OptionalBotBrain != null) {
                // The bot brain starts from a reset blackboard on every spawn.
                OptionalBotBrain.ResetBotBrain(Blackboard);
            }
        }

        public override void OnVfxSystemInitController(FxController parent, VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null) {
            OnVfxSystemInitCosmeticInternal(parent, fxRequest, comps);

            // parentFxCosmetic is set only when the init parent was an FxStateCosmetic.
            if (parentFxCosmetic != (Object)null) {
                Blackboard.AnimationService = parentFxCosmetic.FxStateAnimationService;
            }

            if (optionalBotBrain != null) {
                blackboard.SetInterpolatorDefaults(optionalBotBrain.DefaultInterpMethod, optionalBotBrain.DefaultInterpConstant);
                blackboard.ResetInterpolator();
                // The current and default upward offsets both start at the configured value.
                blackboard.SetFloat(BotBlackboard.POS_OFFSET_UP, DefaultPositionOffsetUp);
                blackboard.SetFloat(BotBlackboard.POS_OFFSET_UP_DEFAULT, DefaultPositionOffsetUp);
                blackboard.BotEntityType = EntityType.Cosmetic;
                blackboard.iBotFxStateController = parentFxCosmetic;
            }

            // Falls back to 0 when no fx request is passed.
            loadBalancingFrameCounter = fxRequest?.GetKwillLoadBalancingFrameCounter() ?? 0;
        }

        public override void OnVfxSystemDeinitController() {
            // Cleared before the cosmetic deinit drops the parent reference.
            blackboard.Clear();
            OnVfxSystemDeinitCosmeticInternal();
        }

        public override void OnViewsSystemUpdateController(ViewsSystem.Components comps, float deltaTime) {
            SyncWithOwnerVisibility();
            ViewsSystemUpdateControllerInternal(comps, deltaTime);
            bool execKwillBots = true;
            // For remote-player owners, the bot runs only on frames where the frame count plus the
            // offset is a multiple of 4, one frame in four; with offset 1 it runs on frames 3, 7
            // and 11. Every other owner runs it each frame.
            if (boundUnitController  != (Object)null && boundUnitController is IDataViewerUnitRemotePlayer && ((UnityTime.Time.frameCount + loadBalancingFrameCounter) % 4 != 0) ) {
                execKwillBots = false;
            }
            if (OptionalBotBrain != null & execKwillBots) {
                OptionalBotBrain.UpdateBotBrain(comps, EntityHandle.InvalidEntity, boundViewerEntityHandle, Blackboard);
            }

            // Movement happens only while a goal is pending, and the upward offset is added to the
            // goal's y before interpolating.
            if (Blackboard.TryGetBool(BotBlackboard.HAS_POS_GOAL, out var hasPosGoal) && hasPosGoal && Blackboard.TryGetVector(BotBlackboard.POS_GOAL, out var posGoal)) {
                if (Blackboard.TryGetFloat(BotBlackboard.POS_OFFSET_UP, out var up)) {
                    posGoal.y += up;
                }

                var inAccuracyMargin =
                    Blackboard.Interpolator.AsVector(transform.position, posGoal, UnityTime.Time.deltaTime, out var nextPosition);
                // The goal is cleared once the interpolator reports the position within its
                // accuracy margin, so movement stops until the bot sets a new goal.
                Blackboard.SetBool(BotBlackboard.HAS_POS_GOAL, !inAccuracyMargin);

                transform.position = nextPosition;
            }

            // The owner's rotation is copied to the parent effect on each update.
            if (boundUnitController != (Object)null && boundUnitController.transform != null && parentFxCosmetic != (Object)null) {
                parentFxCosmetic.SetFxRotation(boundUnitController.transform.rotation);
            }
        }

        protected void SyncWithOwnerVisibility() {
            using (new ProfilingUtils.Sample("FxExtensionCosmeticKwill.SyncWithOwnerVisibility")) {
                // Acts only while the cosmetic is hidden: it takes the owner's entity visibility,
                // forced to false when the viewer's fx state controller exists and cannot
                // interact.
                if (!parentFxCosmetic.IsVisible && parentFxCosmetic.BoundUnitController != null) {
                    var visible = parentFxCosmetic.BoundUnitController.GetEntityVisible();
                    if (!parentFxCosmetic.BoundViewerFxStateController.IsNullOrDestroyed()) {
                        if (!parentFxCosmetic.BoundViewerFxStateController.CanInteract) {
                            visible = false;
                        }
                    }

                    parentFxCosmetic.SetVisible(visible);
                }
            }
        }
    }
}
