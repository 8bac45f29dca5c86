/*
 * Drives an animated hazard tied to an enemy ability. Awake hashes the configured animator names,
 * and SetTargetingActive stores the owner, targeting data and target point and marks the
 * controller dirty. The next update triggers the growth phase chosen by the owner's dynamic
 * targeting index, along with bubbles and growth audio. Updates after that check whether the local
 * player is inside the targeted area and flip the in-range animator flag and sound on each change.
 * Death, outro and hidden requests play the death state and keep the outro active for a fixed
 * delay, and updates stop until the next activation.
 */
using System.Collections;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.SharedSOs;
using LansaLix.ReplaySystem.UnityTime;
using UnityEngine;
using WaitForSeconds = LansaLix.ReplaySystem.UnityTime.WaitForSeconds;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxTargetingController Gunk")]
    public sealed class FxTargetingControllerGunk : FxTargetingController
    {
        [SerializeField] private List<string> gunkPhaseAnimationNames = new List<string>();
        [SerializeField] private Animator gunkAnimator;
        [SerializeField] private AnimationClip spawnAnimation;
        [SerializeField] private AnimationClip introAnimation;
        [SerializeField] private AnimationClip deathAnimation;
        [SerializeField] private FMODUnity.EventReference growAudioEventLight;
        [SerializeField] private FMODUnity.EventReference growAudioEventHeavy;
        [SerializeField] private FMODUnity.EventReference inRangeAudioEvent;
        [SerializeField] private float despawnDelay = 2.0f;
        [SerializeField] private string inRangeName = "InRange";
        [SerializeField] private string deathName = "IsDead";
        [SerializeField] private int heavyEventThreshold = 2;
        [SerializeField] private Transform bubblesVFX;

        /// <summary>
        /// One hash per phase name, in the same order and count as gunkPhaseAnimationNames. A 0
        /// marks a blank name and means no trigger.
        /// </summary>
        private readonly List<int> phaseAnimationIds = new List<int>();
        /// <summary>
        /// Set by activation. The next update plays the growth phase and returns, so range checks
        /// start one update later.
        /// </summary>
        private bool isDirty;
        private TargetInfo.IReadonly targetingInfo;
        private EntityHandle ownerEntityHandle;
        private FixVec2 aIIntentTargetWorldPos;
        private bool hasTargetInRange;
        private bool shouldLerpMaterial;
        private int spawnAnimationId;
        private int introAnimationId;
        private int inRangeAnimationId;
        private AnimatorUpdater gunkAnimatorUpdater;
        /// <summary>
        /// Set by the death and outro states; it halts every update until SetTargetingActive clears
        /// it.
        /// </summary>
        private bool isDeadOrDying;
        private bool isOutroStateActive;
        public override bool HasTargetInRange => hasTargetInRange;

        /// <summary>
        /// Also clears the animator's death flag so a reused instance leaves its death state. It
        /// relies on gunkAnimatorUpdater having been fetched in Awake.
        /// </summary>
        public override void SetTargetingActive(string setIntentAbilityId, IDataViewerEntityTransform sourceDataViewer, AIActionTimingType actionTiming, AIActionIntentType actionIntent, TargetInfo.IReadonly setTargetingInfo, Vector3 setAIIntentTargetWorldPos, float maxAbilityDistance)
        {
            isDeadOrDying = false;
            isDirty = true;
            targetingInfo = setTargetingInfo;
            ownerEntityHandle = sourceDataViewer.EntityHandle;
            aIIntentTargetWorldPos = setAIIntentTargetWorldPos.ToFixVec2();
            gunkAnimatorUpdater.AnimatorControllerPlayable.SetBool(deathName, false);
        }

        public override void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
            VfxSystemUpdateControllerInternal(comps, deltaTime);

            if (ownerEntityHandle.IsInvalid || targetingInfo == null || isDeadOrDying)
                return;
            
            UnitCombatDB.IReadonly unitCombatDBRo = comps.unitCombatDbRo;
            if (unitCombatDBRo.GetHasEntity(ownerEntityHandle) && unitCombatDBRo.GetIsDead(ownerEntityHandle))
                return;

            if (isDirty)
            {
                var entityStatusList = targetingInfo.GetTargetingParamsFixVec2();
                // The owner's dynamic targeting index selects the phase trigger. A phase whose
                // name was blank (id 0) triggers nothing and plays no audio.
                int turnsBeforeUse = unitCombatDBRo.GetDynamicTargetingIndex(ownerEntityHandle);
            
                if (turnsBeforeUse < entityStatusList.Count && phaseAnimationIds[turnsBeforeUse] != 0)
                {
                    gunkAnimatorUpdater.AnimatorControllerPlayable.SetTrigger(phaseAnimationIds[turnsBeforeUse]);

                    if (bubblesVFX != null)
                    {
                        // Bubbles are hidden only for the phase named Empty and shown for every
                        // other phase.
                        if (phaseAnimationIds[turnsBeforeUse] == Animator.StringToHash("Empty"))
                        {
                            bubblesVFX.gameObject.SetActive(false);
                        }
                        else
                        {
                            bubblesVFX.gameObject.SetActive(true);
                        }
                    }
                    Log.Info(LogGroups.Gameplay, "Gunk grow animation started");
                    if (FMODUnity.RuntimeManager.IsValid)
                    {
                        // Example with the default threshold of 2: an index of 1 plays the heavy
                        // sound and 3 plays the light one. If no heavy event is set, the light one
                        // is used.
                        if (turnsBeforeUse <= heavyEventThreshold && !growAudioEventHeavy.IsNull)
                        {
                            FMODUnity.RuntimeManager.PlayOneShot(growAudioEventHeavy, AudioEventPosition);
                        }
                        else if (!growAudioEventLight.IsNull)
                        {
                            FMODUnity.RuntimeManager.PlayOneShot(growAudioEventLight, AudioEventPosition);
                        }
                    }
                }
                isDirty = false;
                return;
            }
            UpdateRange(comps);
        }

        /// <summary>
        /// Caches the updater and hashes names once. Blank phase names still add a 0 so list
        /// indices stay aligned with the names.
        /// </summary>
        private void Awake()
        {
            gunkAnimatorUpdater = gunkAnimator.GetComponent<AnimatorUpdater>();
            foreach (string animationName in gunkPhaseAnimationNames)
            {
                if (!string.IsNullOrEmpty(animationName))
                {
                    phaseAnimationIds.Add(Animator.StringToHash(animationName));
                }
                else
                {
                    phaseAnimationIds.Add(0);
                }
            }
            if (spawnAnimation != null)
            {
                spawnAnimationId = Animator.StringToHash(spawnAnimation.name);
            }
            if (introAnimation != null)
            {
                introAnimationId = Animator.StringToHash(introAnimation.name);
            }
            if (!string.IsNullOrEmpty(inRangeName))
            {
                inRangeAnimationId = Animator.StringToHash(inRangeName);
            }
        }

        /// <summary>
        /// Checks whether the local player's entity lies in the owner's targeting area at the
        /// stored point. The animator and audio change only when the result flips: out to in sets
        /// InRange true and plays the in-range sound, while in to out only clears the flag.
        /// </summary>
        private void UpdateRange(in VisualEffectsSystem.Components comps)
        {
            if (targetingInfo == null || ownerEntityHandle.IsInvalid || !comps.worldBoardDbRo.GetHasEntity(ownerEntityHandle))
                return;
            bool isCurrentlyInRange;
            FixVec2 direction;
            isCurrentlyInRange = TargetSelector.ContainsTarget(ownerEntityHandle, Team.Enemy, comps.networkSystemRo.LocalEntityHandleInWorld, targetingInfo, false, aIIntentTargetWorldPos, out direction, comps.worldClient.GetWorldStateRo());
            if (isCurrentlyInRange != hasTargetInRange)
            {
                if (inRangeAnimationId != 0)
                {
                    if (isCurrentlyInRange)
                    {
                        gunkAnimatorUpdater.AnimatorControllerPlayable.SetBool(inRangeAnimationId, true);
                        if (FMODUnity.RuntimeManager.IsValid && !inRangeAudioEvent.IsNull)
                        {
                            FMODUnity.RuntimeManager.PlayOneShot(inRangeAudioEvent, AudioEventPosition);
                        }
                    }
                    else
                    {
                        gunkAnimatorUpdater.AnimatorControllerPlayable.SetBool(inRangeAnimationId, false);
                    }
                }
                else
                {
                    Log.Warning(LogGroups.Gameplay, "Gunk is missing its InRange animation");
                }
                Log.Info(LogGroups.Gameplay, $"Updating gunk range. Inrange: {isCurrentlyInRange}");
                hasTargetInRange = isCurrentlyInRange;
            }
        }

        /// <summary>
        /// Reports Outro, Hidden and Died as supported; Spawn and Intro are still handled by
        /// ActivateFxState.
        /// </summary>
        public override bool HasFxState(FxState fxState)
        {
            switch (fxState)
            {
                case FxState.Outro:
                case FxState.Hidden:
                case FxState.Died:
                    return true;
            }
            return false;
        }

        public override bool HasOutroState => true;

        public override bool IsOutroStateActive => isOutroStateActive;

        /// <summary>
        /// Spawn and Intro play their state directly and fail when the clip or its hash is missing.
        /// Died, Outro and Hidden all start the same death sequence, which fails unless
        /// deathAnimation is assigned.
        /// </summary>
        public override bool ActivateFxState(FxState fxState, in PredictionId predictionId, FxStateOption options = FxStateOption.ExclusiveActivation)
        {
            switch (fxState)
            {
                case FxState.Spawn:
                    if (spawnAnimation != null && spawnAnimationId != 0)
                    {
                        gunkAnimatorUpdater.AnimatorControllerPlayable.Play(spawnAnimationId);
                        return true;
                    }
                    return false;
                case FxState.Intro:
                    if (introAnimation != null && introAnimationId != 0)
                    {
                        gunkAnimatorUpdater.AnimatorControllerPlayable.Play(introAnimationId);
                        return true;
                    }
                    return false;

                case FxState.Died:
                case FxState.Outro:
                case FxState.Hidden:
                    if (deathAnimation != null)
                    {
                        isDeadOrDying = true;
                        isOutroStateActive = true;
                        if (!string.IsNullOrEmpty(deathName))
                        {
                            gunkAnimatorUpdater.AnimatorControllerPlayable.SetBool(deathName, true);
                            Log.Info(LogGroups.Gameplay, "Gunk death animation started");
                        }
                        else
                        {
                            Log.Warning(LogGroups.Gameplay, "Gunk is missing death animation");
                        }
                        // The outro stays active for despawnDelay seconds, and then
                        // IsOutroStateActive turns false.
                        StartCoroutine(DespawnDelay());
                        return true;
                    }
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Waits with the replay system's WaitForSeconds. With the default of 2, IsOutroStateActive
        /// stays true for two seconds after the death request.
        /// </summary>
        private IEnumerator DespawnDelay()
        {
            yield return new WaitForSeconds(despawnDelay);
            isOutroStateActive = false;
            Log.Info(LogGroups.Gameplay, "Gunk death animation finished");
        }
    }
}
