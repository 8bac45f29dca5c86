/*
 * Cosmetic version of the state controller that is attached to a world unit and keeps its own
 * visibility matched to that unit. During ViewsSystem updates it rebinds to the unit and its fx
 * state controller when either binding is missing. An optional FxExtensionCosmetic, found among
 * the children at VFX init, can replace requested states, gate required conditions, and receive
 * bind and per-update callbacks. The class also exposes pool sizes for an optional spawnable fx
 * and the CosmeticData it represents; Despawn clears that data and resets the layer to 0.
 * DisableUpdateHandlers suspends the per-update sync until the next Spawn.
 */
using DG.Tweening;
using System;
using LansaLix.Playables;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxState Cosmetic")]
    public class FxStateCosmetic : FxStateController
    {
        [Space]
        [SerializeField, Tooltip("")]
        private ComponentReferenceFxController optionalSpawnableFx = null;

        [SerializeField, Tooltip("")]
        private int poolStartSize = 1;

        /// <summary>
        /// Public, yet still serialized and exposed read-only through SpawnablePoolGrowSize.
        /// </summary>
        [SerializeField, Tooltip("")]
        public int poolGrowSize = 0;

        [Space]
        [SerializeField, Tooltip("Use custom extension logic when syncing this emotes visibility with attached entity")]
        private bool hasCustomVisibilityControl = false;

        [SerializeField, Tooltip("Skip checking child particle systems when testing if this emote is actively playing")]
        private bool isPlayingIgnoresParticles = false;

        /// <summary>
        /// Looked up on each VFX init and null when the children hold none; every use here checks
        /// for null.
        /// </summary>
        protected FxExtensionCosmetic fxCosmeticExtension = null;

        /// <summary>
        /// Writes of the current value return early, so a log line marks only a real change, and
        /// only while a bound unit with a GameObject exists.
        /// </summary>
        public bool DisableUpdateHandlers
        {
            get { return _disableUpdateHandler; }
            set
            {
                if (_disableUpdateHandler == value)
                {
                    return;
                }

                _disableUpdateHandler = value;

                if (BoundUnitController != null && BoundUnitController.gameObject != null)
                {
                    Log.Info(LogGroups.GameData, $"[VfxSystem] FxCosmetic DisableUpdateHandlers( {_disableUpdateHandler} ) - {DebugName} on player {BoundViewerEntityHandle} {BoundUnitController.gameObject.name}");
                }
            }
        }

        private bool _disableUpdateHandler = false;

        public string AssetAddressOptionalSpawnableFx => optionalSpawnableFx?.AssetGUID ?? string.Empty;
        public int SpawnablePoolStartSize => poolStartSize;
        public int SpawnablePoolGrowSize => poolGrowSize;
        public bool IsPlayingIgnoresParticles => isPlayingIgnoresParticles;
        public CosmeticData CosmeticData { get; set; }
        public string CosmeticDataGuid => CosmeticData == null ? string.Empty : CosmeticData.Guid;
        /// <summary>
        /// Matches on Guid and returns false when no CosmeticData is assigned.
        /// </summary>
        public bool IsCosmeticType(CosmeticData cosmeticData) => CosmeticData != null && CosmeticData.Guid == cosmeticData.Guid;
        public bool IsCosmeticSlotType(CosmeticSlotType slotType) => CosmeticData != null && CosmeticData.CosmeticSlotType == slotType;
        /// <summary>
        /// Returns true when there is no extension, so cosmetics without one always pass.
        /// </summary>
        public bool AreAllRequiredConditionsTrue(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary) => fxCosmeticExtension == null || fxCosmeticExtension.AreAllRequiredConditionsTrue(worldEngineRo, worldStateRo, assetLibrary);
        /// <summary>
        /// The base bind runs before the extension is told about the unit.
        /// </summary>
        public override void BindEntityController(WorldUnitController unitController, FxHandle handle)
        {
            BindEntityControllerInternal(unitController, handle);

            if (fxCosmeticExtension != null)
            {
                fxCosmeticExtension.OnBindEntityController(unitController);
            }

            if (unitController.gameObject != null)
            {
                Log.Info(LogGroups.GameData, $"[VfxSystem] FxCosmetic BindEntityController - {DebugName} to player {BoundViewerEntityHandle} {unitController.gameObject.name}");
            }
        }

        /// <summary>
        /// Logs before UnbindEntityControllerInternal while the bound unit's name is still
        /// reachable, and calls only the internal unbind rather than the base override.
        /// </summary>
        public override void UnbindEntityController()
        {
            if (BoundUnitController != null && BoundUnitController.gameObject != null)
            {
                Log.Info(LogGroups.GameData, $"[VfxSystem] FxCosmetic UnbindEntityController - {DebugName} from player {BoundViewerEntityHandle} {BoundUnitController.gameObject.name}");
            }

            UnbindEntityControllerInternal();
        }

        /// <summary>
        /// Unity's overloaded == makes this true for a destroyed component, so the call does
        /// nothing after destruction.
        /// </summary>
        public override void SetVisible(bool isVisible)
        {
            if (this == null)
            {
                return;
            }

            // Acts only when the state differs, so per-frame calls with an unchanged value neither
            // toggle nor log.
            if (gameObject.activeSelf != isVisible)
            {
                if (BoundUnitController != null && BoundUnitController.gameObject != null)
                {
                    Log.Info(LogGroups.GameData, $"[VfxSystem] FxCosmetic SetVisible({isVisible}) - {DebugName} (bound: {BoundViewerEntityHandle} {BoundUnitController.gameObject.name}) (disabled: {_disableUpdateHandler}) (Id: {SpawnId})");
                }

                SetVisibleInternal(isVisible);
            }
        }

        /// <summary>
        /// Resets the field directly, without the setter's log, so a disable left over from a
        /// previous spawn does not carry over.
        /// </summary>
        public override void Spawn(bool isVisible = true)
        {
            base.Spawn(isVisible);
            ClearParticleSystems();
            _disableUpdateHandler = false;
        }

        /// <summary>
        /// Forgets the cosmetic and moves the object back to layer 0 before the base despawn; the
        /// layer is left alone when it is already 0.
        /// </summary>
        public override void Despawn(bool isVisible = true)
        {
            CosmeticData = null;

            if (gameObject != null && gameObject.layer != 0)
            {
                GameObjectUtil.SetLayer(gameObject, 0);
            }

            base.Despawn(isVisible);
        }

        public override void VfxSystemInitController(VisualEffectsSystem.State.IFxRequest fxRequest = null, VisualEffectsSystem.Components comps = null)
        {
            // This lookup runs before the base's IsVfxInitialized guard, so it repeats even when
            // initialization itself is skipped.
            fxCosmeticExtension = GetComponentInChildren<FxExtensionCosmetic>();
            base.VfxSystemInitController(fxRequest, comps);
        }

        public override void VfxSystemDeinitController()
        {
            base.VfxSystemDeinitController();
        }

        public virtual void ViewsSystemUpdateController(ViewsSystem.Components comps, float deltaTime)
        {
            ViewsSystemUpdateControllerInternal(comps, deltaTime);
        }

        protected void ViewsSystemUpdateControllerInternal(ViewsSystem.Components comps, float deltaTime)
        {
            // Skips both the visibility sync and the extension's update.
            if (DisableUpdateHandlers)
            {
                return;
            }

            SyncWithOwnerVisibility(comps);
            fxCosmeticExtension?.OnViewsSystemUpdateController(comps, deltaTime);
        }

        protected void SyncWithOwnerVisibility(ViewsSystem.Components comps)
        {
            // The using declaration disposes the sample when the method exits, early returns
            // included.
            using var profile = new ProfilingUtils.Sample("FxStateCosmetic.SyncWithOwnerVisibility");
            if(hasCustomVisibilityControl)
            {
                return;
            }

            // If no unit is bound but the handle is valid, the unit is looked up and bound; if the
            // handle is invalid, nothing below runs because BoundUnitController stays null.
            if (BoundUnitController == null)
            {
                if(BoundViewerEntityHandle.IsValid)
                {
                    WorldUnitController worldUnitContoller = comps.entitiesSystem.GetWorldUnitController(BoundViewerEntityHandle);
                    if(worldUnitContoller == null)
                    {
                        // skip all rest of this update if not bound and valid handle not found
                        return;
                    }

                    BindEntityController(worldUnitContoller, FxHandle.Invalid);
                    Log.Info(LogGroups.GameData, $"[VfxSystem] FxCosmetic BindEntityController on UPDATE - {DebugName} to player {BoundViewerEntityHandle}");
                }
            }

            if (BoundUnitController != null)
            {
                // Restores a lost viewer fx state controller from the unit's
                // UnitFxStateController.
                if (BoundViewerFxStateController.IsNullOrDestroyed())
                {
                    WorldUnitFxStateController worldUnitFxStateController = BoundUnitController.UnitFxStateController;
                    if (worldUnitFxStateController != null)
                    {
                        BindEntityFxStateController(worldUnitFxStateController, FxHandle.Invalid);
                        Log.Info(LogGroups.GameData, $"[VfxSystem] FxCosmetic BindEntityFxStateController on UPDATE - {DebugName} to player {BoundViewerEntityHandle}");
                    }
                }

                // Example: the unit reports visible but the viewer controller exists with
                // CanInteract false, so the cosmetic hides; if that controller is still missing,
                // only the unit's visibility counts.
                bool isVisible = BoundUnitController.GetEntityVisible();
                if (!BoundViewerFxStateController.IsNullOrDestroyed()
                    && !BoundViewerFxStateController.CanInteract)
                {
                    isVisible = false;
                }
                SetVisible(isVisible);
            }
        }

        /// <summary>
        /// Because Play and Kill call this virtual method, the extension can also replace the
        /// Spawn, Intro and Outro states they request.
        /// </summary>
        public override bool ActivateFxState(FxState fxState, PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation)
        {
            if(fxCosmeticExtension != null)
            {
                fxState = fxCosmeticExtension.OnFxStateChangeRequest(fxState);
            }
            return base.ActivateFxState(fxState, predictionId, options);
        }
    }
}
