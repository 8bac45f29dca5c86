/*
 * Base component for a unit's targeting effects. It maps each RangeMode to the TargetingElement
 * that draws it, so that only the element for the current mode is active, and passes spawn,
 * despawn and ability resets on to every mapped element. The map is built from the serialized list
 * during VFX initialization and cleared on deinit, so range-mode switches, ability clears and
 * spawns reach no element outside that window. Targeting activation and every FX-state query are
 * virtual, with empty or false defaults that subclasses override.
 */
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("")]
    public class FxTargetingController : FxController
    {
        /// <summary>
        /// Designer-assigned elements, each listing the RangeModes it serves; FxTargetingElements
        /// is built from this list.
        /// </summary>
        [SerializeField]
        protected List<TargetingElement> targetingElements = new List<TargetingElement>();
        
        [SerializeField] protected PlayerPingTargetingElement pingTargetingElement;

        /// <summary>
        /// Lookup from range mode to element, filled during VFX initialization. One element may sit
        /// under several keys, so loops over this map can reach the same element more than once.
        /// </summary>
        protected Dictionary<RangeMode, TargetingElement> FxTargetingElements = new Dictionary<RangeMode, TargetingElement>();
        protected TargetElementInfo pingTargetInfo = new TargetElementInfo();
        
        public virtual void SetTargetingActive(string setCurrentIntentAbilityId, IDataViewerEntityTransform sourceDataViewer, AIActionTimingType actionTiming, AIActionIntentType actionIntent, TargetInfo.IReadonly targetingInfo, Vector3 aIIntentTargetWorldPos, float maxAbilityDistance)
        {
            IsTargeting = true;
        }

        public virtual void SetTargetingInactive()
        {
            IsTargeting = false;
        }

        public virtual void SetGamepadWorldPingInactive()
        {
            IsGamepadWorldPinging = false;
        }


        /// <summary>
        /// Mode whose element is currently switched on. It is reset to RangeMode.None on despawn,
        /// and SetTargetingRangeMode reads it to find the element to switch off.
        /// </summary>
        protected RangeMode CurrentRangeMode { get; set; }
        public virtual bool HasTargetInRange => false;

        public bool IsTargeting { get; set; }
        public bool IsGamepadWorldPinging { get; set; }
        public bool IsGamepadWorldPingSelectionActive { get; set; }

        public void ClearAbilities()
        {
            foreach (KeyValuePair<RangeMode, TargetingElement> kvp in FxTargetingElements)
            {
                kvp.Value.ClearAbilities();
            }
        }

        public void UpgradeTargetAbility(string oldAbilityId)
        {
            foreach (KeyValuePair<RangeMode, TargetingElement> kvp in FxTargetingElements)
            {
                kvp.Value.ResetAbility(oldAbilityId);
            }
        }

        /// <summary>
        /// Deactivates the element for the previous mode before activating the one for the new
        /// mode. If both modes map to the same element, that element is switched off and back on. A
        /// mode with no entry leaves nothing active.
        /// </summary>
        public void SetTargetingRangeMode(RangeMode rangeMode)
        {
            if (FxTargetingElements.TryGetValue(CurrentRangeMode, out TargetingElement targetingElement))
            {
                targetingElement.SetActive(false);
            }
            
            CurrentRangeMode = rangeMode;
            
            if (FxTargetingElements.TryGetValue(CurrentRangeMode, out targetingElement))
            {
                targetingElement.SetActive(true);
            }
        }

        private void DisableAllTargetingElements()
        {
            foreach (KeyValuePair<RangeMode, TargetingElement> kvp in FxTargetingElements)
            {
                kvp.Value.SetActive(false);
            }
        }
        
        public virtual void NotifyTurnPhaseAdvanced(TurnPhase newTurnPhase)
        {
            
        }

        #region Binding
        /// <summary>
        /// After the internal bind, registers this instance's handle with the bound viewer's FX
        /// state controller. Registration is skipped when that controller is null or destroyed.
        /// </summary>
        public override void BindEntityController(WorldUnitController unitController, FxHandle handle)
        {
            BindEntityControllerInternal(unitController, handle);
            
            if (!BoundViewerFxStateController.IsNullOrDestroyed())
                BoundViewerFxStateController.RegisterTargetingFxInstance(handle);
        }

        /// <summary>
        /// Reverse order of binding: the registration is overwritten with FxHandle.Invalid before
        /// the internal unbind runs.
        /// </summary>
        public override void UnbindEntityController()
        {
            if (!BoundViewerFxStateController.IsNullOrDestroyed())
                BoundViewerFxStateController.RegisterTargetingFxInstance(FxHandle.Invalid);

            UnbindEntityControllerInternal();
        }
        #endregion

        #region VfxState
        /// <summary>
        /// Default answers report no FX states, so only subclasses that override these take part in
        /// intro, outro or state activation.
        /// </summary>
        public virtual bool HasIntroState => false;
        public virtual bool IsIntroStateActive => false;
        public virtual bool HasOutroState => false;
        public virtual bool IsOutroStateActive => false;
        public virtual bool HasFxState(FxState fxState)
        {
            return false;
        }

        public virtual bool IsFxStateActive(FxState fxState)
        {
            return false;
        }

        public virtual bool IsFxStatePlaying(FxState fxState)
        {
            return false;
        }

        public virtual bool ActivateFxState(FxState fxState, in PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation)
        {
            return false;
        }

        public virtual void DeactivateFxState(FxState fxState)
        {

        }
        #endregion

        #region Spawn/Despawn
        /// <summary>
        /// The IsSpawned guard keeps repeated calls from spawning the elements twice.
        /// </summary>
        public override void Spawn(bool isVisible = false)
        {
            if (!IsSpawned)
                SpawnTargetingInternal(isVisible);
        }

        /// <summary>
        /// Elements are always spawned hidden, with false; only the controller itself gets the
        /// caller's visibility.
        /// </summary>
        protected void SpawnTargetingInternal(bool isVisible)
        {
            foreach (KeyValuePair<RangeMode, TargetingElement> kvp in FxTargetingElements)
            {
                kvp.Value.Spawn(false);
            }

            SpawnInternal(isVisible);
        }

        public override void Despawn(bool isVisible = true)
        {
            if (IsSpawned)
                DespawnTargetingInternal(isVisible);
        }

        /// <summary>
        /// Resetting the mode to None leaves the next SetTargetingRangeMode with no previous
        /// element to switch off. Elements are despawned with true whatever the caller passes.
        /// </summary>
        protected void DespawnTargetingInternal(bool isVisible)
        {
            CurrentRangeMode = RangeMode.None;
            
            foreach (KeyValuePair<RangeMode, TargetingElement> kvp in FxTargetingElements)
            {
                kvp.Value.Despawn(true);
            }

            DespawnInternal(isVisible);
        }
        #endregion
        
        /// <summary>
        /// Runs only while not yet VFX-initialized. It hides this GameObject, rebuilds the map,
        /// initializes each element once per mode it lists, switches every element off and then
        /// finishes the shared init. Dictionary.Add throws on a repeated key.
        /// </summary>
        protected void VfxSystemInitializeTargetingControllerInternal(VisualEffectsSystem.State.IFxRequest fxRequest, in VisualEffectsSystem.Components comps)
        {
            if (!IsVfxInitialized)
            {
                gameObject.SetActive(false);

                FxTargetingElements.Clear();

                // NOTE: We don't pool targeting elements, so we must not have multiple elements for 
                // the same RangeMode.
                foreach (TargetingElement targetingElement in targetingElements)
                {
                    foreach (RangeMode rangeMode in targetingElement.RangeModes)
                    {
                        FxTargetingElements.Add(rangeMode, targetingElement);
                        
                        targetingElement.VfxSystemInitController();
                    }
                }

                // Every element starts switched off; a later SetTargetingRangeMode turns one on.
                DisableAllTargetingElements();

                OnVfxSystemInitInternal(fxRequest, comps);
            }
        }

        /// <summary>
        /// Emptying the map before the shared deinit means range-mode switches and spawns touch no
        /// element until the next initialization.
        /// </summary>
        protected void VfxSystemDeinitializeTargetingControllerInternal()
        {
            if (IsVfxInitialized)
            {
                FxTargetingElements.Clear();

                OnVfxSystemDeinitInternal();
            }
        }
    }
}
