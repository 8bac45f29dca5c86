/*
 * Status effect visual for a unit. It turns on the asset root that matches the unit's size and
 * maps the effect's stack count to FxStates on itself and on each child FxExtensionStatusEffect.
 * An optional shader property is set to 1 on the bound entity's renderer materials while active
 * and back to 0 when the effect is killed or stopped. An internal state tracks whether that
 * property is applied. Play either applies it at once or, with the
 * ApplyShaderParamAfterTimelineCompletes filter, defers it until VfxSystemUpdateController sees
 * the director stop. VfxSystemInitController must run before stacks change, because it resolves
 * the property ID and collects the extensions. Despawn resets the state and the status effect
 * data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using LansaLix.Ares.SharedSOs;
using static LansaLix.VisualEffectsSystem;


namespace LansaLix.Ares
{
    [AddComponentMenu("FxStatusEffect")]
    public class FxStatusEffect : FxStateController
    {
        [Space]
        [SerializeField]
        private FxPlaybackMode playbackMode = FxPlaybackMode.LinkedToStatusEffect;

        [SerializeField]
        [Tooltip("Optional Timeline Director (its playable asset field can be left blank, if not needed)")]
        private PlayableDirector timelineDirector;

        /// <summary>
        /// ApplyShaderParamAfterTimelineCompletes defers the shader property until the director
        /// stops; None applies it as soon as Play runs.
        /// </summary>
        [SerializeField]
        [Tooltip("Optional conditions needed for this effect to play")]
        private FxTriggerFilters triggerFilter;

        /// <summary>
        /// The filter is exposed through UnitTypeFilters; this class does not check it when
        /// binding.
        /// </summary>
        [Tooltip("Unit(s) this Fx asset is intended for (if not set, this asset can be used on any Unit)")]
        [Space]
        [SerializeField]
        private List<UnitData> unitTypeFilters = new List<UnitData>();

        [SerializeField]
        [Tooltip("DISABLED: needs to be reimplemented")]
        private Material materialOverride;

        /// <summary>
        /// Turned into a property ID in VfxSystemInitController. When empty, the ID stays at its
        /// current value, 0 unless set before, and at 0 no material is touched.
        /// </summary>
        [SerializeField]
        [Tooltip("Optional Status Effect Shader Param (toggled ON(1) - OFF(0) when spawned)")]
        private string shaderParamNameAffix = string.Empty;

        /// <summary>
        /// Every entry whose inclusive Min..Max range contains the new stack count is applied, in
        /// list order, so overlapping ranges all take effect. An entry with INVALID clears states,
        /// and a later matching entry can activate new ones.
        /// </summary>
        [Space]
        [SerializeField]
        [Tooltip("Optional FxState Per Stacks\n\n " +
                 "Activates At/Between Min/Max stacks\n\n " +
                 "Trigger FxState.INVALID clears all previous States\n\n " +
                 "Exclusive  TRUE, deactivate previous States\n \t     " +
                 "FALSE, coexist with previous States")]
        private List<StackCountStates> stackCountFxStates = new List<StackCountStates>();

        [Header("Visuals")]
        [Tooltip("Root for embedded visual assets")]
        [SerializeField]
        [AssertNotNull]
        private Transform visualsRoot;

        /// <summary>
        /// SetGenericFxSize turns on exactly one of the five size roots and turns off the rest. All
        /// five must be assigned, because they are used without null checks.
        /// </summary>
        [Tooltip("Optional Assets for Small sized Units should be embedded under this root (toggled on when spawned)")]
        [SerializeField]
        [AssertNotNull]
        private Transform smallAssetsRoot;

        [Tooltip("Optional Assets for Medium sized Units are embedded under this root (toggled on when spawned)")]
        [SerializeField]
        [AssertNotNull]
        private Transform mediumAssetsRoot;

        [Tooltip("Optional Assets for Large sized Units are embedded under this root (toggled on when spawned)")]
        [SerializeField]
        [AssertNotNull]
        private Transform largeAssetsRoot;

        [Tooltip("Optional Assets for XLarge sized Units are embedded under this root (toggled on when spawned)")]
        [SerializeField]
        [AssertNotNull]
        private Transform extraLargeAssetsRoot;

        [Tooltip("Optional Assets for XXLarge sized Units are embedded under this root (toggled on when spawned)")]
        [SerializeField]
        [AssertNotNull]
        private Transform extraExtraLargeAssetsRoot;

        [Space]
        [Tooltip("Exposed in Editor Play Mode for testing")]
        [SerializeField]
        private WorldUnitController editorUnitController;

        [Tooltip("Exposed in Editor Play Mode for testing")]
        [SerializeField]
        private WorldUnitControllerContent editorUnitControllerContent;

        #region PUBLIC INTERFACE

        public StatusEffectData StatusEffectData
        {
            get => statusEffectData;
            set => statusEffectData = value;
        }

        public FxPlaybackMode StatusEffectPlaybackMode => playbackMode;
        public FxTriggerFilters StatusEffectTriggerFilter => triggerFilter;
        public List<UnitData> UnitTypeFilters => unitTypeFilters;
        public Material OverrideMaterial => materialOverride;

        /// <summary>
        /// Compares by Guid; returns false if either side is null, including when both are.
        /// </summary>
        public bool Matches(StatusEffectData statusEffectDataQuery)
        {
            if (statusEffectData != null && statusEffectDataQuery != null && statusEffectData.Guid == statusEffectDataQuery.Guid)
            {
                return true;
            }
            return false;
        }

        public void OnStatusEffectStacksAdded(int newStacksAmount)
        {
            UpdateFxState(newStacksAmount);
        }

        /// <summary>
        /// States are updated before the zero check, so a matching entry for 0 stacks still applies
        /// before Kill. Example: going from 1 stack to 0 runs UpdateFxState(0) and then Kill.
        /// </summary>
        public void OnStatusEffectStacksRemoved(int newStacksAmount)
        {
            UpdateFxState(newStacksAmount);

            if (newStacksAmount <= 0)
            {
                Kill();
            }
        }

        /// <summary>
        /// Example: with entries {1..2, state A, exclusive} and {3..5, state B, not exclusive}, 4
        /// stacks activates B persistently and 2 stacks activates A with ExclusiveActivation. A
        /// count that matches no entry, such as 6, changes nothing.
        /// </summary>
        private void UpdateFxState(int newStacksAmount)
        {
            foreach (StackCountStates countState in stackCountFxStates)
            {
                if (newStacksAmount >= countState.stackCountMin && newStacksAmount <= countState.stackCountMax)
                {
                    if (countState.triggerFxState == FxState.INVALID)
                    {
                        DeactivateAllFxStates();

                        // Each extension gets the same clear or activation so child effects follow
                        // this controller's state.
                        for (int i_ext = 0; i_ext < fxStatusEffectExtensions.Count; i_ext++)
                        {
                            FxExtensionStatusEffect itrFxStatusExt = fxStatusEffectExtensions[i_ext];
                            itrFxStatusExt.DeactivateAllFxStates();
                        }
                    }
                    else
                    {
                        // Stack states are always persistent; the entry's exclusive flag adds
                        // ExclusiveActivation.
                        FxStateOption stateOption = FxStateOption.PersistentActivation;
                        if (countState.exclusive)
                        {
                            stateOption |= FxStateOption.ExclusiveActivation;
                        }

                        ActivateFxState(countState.triggerFxState, PredictionId.Invalid, stateOption);

                        for (int i_ext = 0; i_ext < fxStatusEffectExtensions.Count; i_ext++)
                        {
                            FxExtensionStatusEffect itrFxStatusExt = fxStatusEffectExtensions[i_ext];
                            itrFxStatusExt.ActivateFxState(countState.triggerFxState, PredictionId.Invalid, stateOption);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies the shader property to the entity's current renderers, but only in Playing,
        /// not while it waits for the timeline.
        /// </summary>
        public void OnRefreshStatusEffectVisuals()
        {
            if (state == InternalState.Playing)
            {
                ApplyStatusEffectToRenderers();
            }
        }

        private void ApplyStatusEffectToRenderers()
        {
            foreach (Renderer entityRenderer in BoundEntityControllerRenderers)
            {
                SetMaterialProperties(entityRenderer);
            }
        }

        private void RemoveStatusEffectFromRenderers()
        {
            foreach (Renderer entityRenderer in BoundEntityControllerRenderers)
            {
                ClearMaterialProperties(entityRenderer);
            }
        }

        /// <summary>
        /// Writes 1 to the property on each material, trying float first and then int; materials
        /// with neither are skipped. Reading Renderer.materials gives the renderer its own material
        /// instances, so shared materials are not changed.
        /// </summary>
        private void SetMaterialProperties(Renderer visualsRenderer)
        {
            if (visualsRenderer != null)
            {
                foreach (Material mat in visualsRenderer.materials)
                {
                    if (affixPropertyID != 0)
                    {
                        if (mat.HasFloat(affixPropertyID))
                        {
                            mat.SetFloat(affixPropertyID, 1.0f);
                        }
                        else if (mat.HasInt(affixPropertyID))
                        {
                            mat.SetInt(affixPropertyID, 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as SetMaterialProperties but writes 0; used by Kill and Stop.
        /// </summary>
        private void ClearMaterialProperties(Renderer visualsRenderer)
        {
            if (visualsRenderer != null)
            {
                foreach (Material mat in visualsRenderer.materials)
                {
                    if (affixPropertyID != 0)
                    {
                        if (mat.HasFloat(affixPropertyID))
                        {
                            mat.SetFloat(affixPropertyID, 0.0f);
                        }
                        else if (mat.HasInt(affixPropertyID))
                        {
                            mat.SetInt(affixPropertyID, 0);
                        }
                    }
                }
            }
        }

        // Required overriden Interface Method for Hierarchical FxControllers
        public override void OnAnimationServiceClipFinished(string stateName, AnimationClip clip)
        {
            // When the Intro clip finishes, this effect and each extension switch to Idle with
            // exclusive, non-persistent activation. When the Outro clip finishes, the visuals root
            // is hidden. Other state names are ignored.
            if (stateName == "Intro")
            {
                ActivateFxState(FxState.Idle, PredictionId.Invalid,
                    FxStateOption.ExclusiveActivation);

                for (int i_ch = 0; i_ch < fxStatusEffectExtensions.Count; i_ch++)
                {
                    FxExtensionStatusEffect itrFxEffectCh = fxStatusEffectExtensions[i_ch];
                    itrFxEffectCh.ActivateFxState(FxState.Idle, PredictionId.Invalid,
                        FxStateOption.ExclusiveActivation);
                }
            }
            else if (stateName == "Outro")
            {
                if (visualsRoot != null)
                {
                    visualsRoot.gameObject.SetActive(false);
                }
            }
        }

        public override void BindEntityController(WorldUnitController unitController,
            FxHandle handle)
        {
            // The size root is chosen before the base binding; unitController must be non-null,
            // because GenericSize is read first.
            SetGenericFxSize(unitController.GenericSize);
            BindEntityControllerInternal(unitController, handle);
        }

        public override void UnbindEntityController()
        {
            UnbindEntityControllerInternal();
        }

        public override PlayableDirector Director => timelineDirector;

        public override void Spawn(bool isVisible = true)
        {
            base.Spawn(isVisible);

            // The clip-finished listener, and the zero fade time, are set only when the animation
            // service is initialized; otherwise the Intro and Outro clip handling never runs.
            if (FxStateAnimationService.IsInitialized)
            {
                FxStateAnimationService.ServiceOutputFadeTime = 0.0f;
                FxStateAnimationService.NotifyClipFinished.AddListener(OnAnimationServiceClipFinished);
            }
        }

        /// <summary>
        /// Hides visuals and removes the listener added in Spawn. After the base despawn it resets
        /// state to NONE and drops the status effect data, so Matches returns false until new data
        /// is assigned.
        /// </summary>
        public override void Despawn(bool isVisible = true)
        {
            if (visualsRoot != null)
            {
                visualsRoot.gameObject.SetActive(false);
            }

            if (FxStateAnimationService.IsInitialized)
            {
                FxStateAnimationService.NotifyClipFinished.RemoveListener(OnAnimationServiceClipFinished);
            }

            base.Despawn(isVisible);
            
            state = InternalState.NONE;
            statusEffectData = null;
        }

        public override void Play()
        {
            if (visualsRoot != null)
            {
                visualsRoot.gameObject.SetActive(true);
            }

            // With the timeline filter, the shader property waits for VfxSystemUpdateController;
            // otherwise it is applied now, before base.Play.
            if (triggerFilter == FxTriggerFilters.ApplyShaderParamAfterTimelineCompletes)
            {
                state = InternalState.WaitingForTimeline;
            }
            else
            {
                state = InternalState.Playing;
                ApplyStatusEffectToRenderers();
            }

            base.Play();
        }

        /// <summary>
        /// Clears the shader property in every case and marks the effect Dying; Stop, by contrast,
        /// clears it only if it was applied.
        /// </summary>
        public override void Kill(ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting)
        {
            base.Kill(behavior);
            
            RemoveStatusEffectFromRenderers();
            state = InternalState.Dying;
        }

        public override void Stop()
        {
            base.Stop();

            if (state == InternalState.Playing)  // Only remove if it was being applied
            {
                RemoveStatusEffectFromRenderers();
            }

            // Set after the check above, so a deferred effect that is stopped never gets the
            // property applied by a later update.
            state = InternalState.Dying;
        }

        public override void VfxSystemInitController(State.IFxRequest fxRequest = null, Components comps = null)
        {
            base.VfxSystemInitController(fxRequest, comps);

            // Get AffixPropName ID once from Shader
            if (!string.IsNullOrEmpty(shaderParamNameAffix))
            {
                affixPropertyID = Shader.PropertyToID(shaderParamNameAffix);
            }
            
            // Clearing first keeps repeated init calls from duplicating extensions. Inactive
            // children are included, so hidden extensions still follow stack states.
            fxStatusEffectExtensions.Clear();
            GetComponentsInChildren<FxExtensionStatusEffect>(includeInactive: true, fxStatusEffectExtensions);
        }

        public override void VfxSystemUpdateController(Components comps, float deltaTime)
        {
            // Polls every update. Example: with the timeline filter, Play sets WaitingForTimeline,
            // and the first update after the director stops applies the property and sets Playing.
            if (state == InternalState.WaitingForTimeline && !IsDirectorPlaying())
            {
                state = InternalState.Playing;
                ApplyStatusEffectToRenderers();
            }

            base.VfxSystemUpdateController(comps, deltaTime);
        }

        public override void SetGenericFxSize(GenericEntitySize size)
        {
            smallAssetsRoot.gameObject.SetActive(size == GenericEntitySize.Small);
            mediumAssetsRoot.gameObject.SetActive(size == GenericEntitySize.Medium);
            largeAssetsRoot.gameObject.SetActive(size == GenericEntitySize.Large);
            extraLargeAssetsRoot.gameObject.SetActive(size == GenericEntitySize.ExtraLarge);
            extraExtraLargeAssetsRoot.gameObject.SetActive(size == GenericEntitySize.ExtraExtraLarge);
        }

        #endregion // PUBLIC INTERFACE

        #region INTERNALS

        public enum FxPlaybackMode
        {
            OneShot,
            LinkedToStatusEffect
        }

        public enum FxTriggerFilters
        {
            None,
            ApplyShaderParamAfterTimelineCompletes
        }

        /// <summary>
        /// NONE after despawn, Playing while the shader property is applied, WaitingForTimeline
        /// while it is deferred, Dying after Kill or Stop.
        /// </summary>
        public enum InternalState
        {
            NONE,
            Playing,
            WaitingForTimeline,
            Dying
        }

        /// <summary>
        /// Both stackCountMin and stackCountMax are inclusive bounds.
        /// </summary>
        [Serializable]
        public struct StackCountStates
        {
            public int stackCountMin;
            public int stackCountMax;

            public FxState triggerFxState;
            public bool exclusive;
        }

        /// <summary>
        /// Filled by VfxSystemInitController; stack changes and the Intro clip ending are repeated
        /// on each entry.
        /// </summary>
        private List<FxExtensionStatusEffect> fxStatusEffectExtensions = new List<FxExtensionStatusEffect>();
        
        private StatusEffectData statusEffectData;
        /// <summary>
        /// 0 means no shader property; set from shaderParamNameAffix during init.
        /// </summary>
        private int affixPropertyID;
        private InternalState state;

        #endregion
    }
}
