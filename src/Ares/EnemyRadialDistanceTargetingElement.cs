/*
 * Shows a full circle of radial filigrees whose radius is the ability width, centred on a point
 * along the direction to the target. Both GenerateAbilityMeshes and
 * SetInitialPositionsAndRotations read the width into maxRange. UpdateAbility puts the effect root
 * at the origin and the filigree parent at the target point, then forces the cached in-range state
 * back onto the assets. The retarget effect scales the whole filigree set.
 */
using FixedPointy;
using static LansaLix.Ares.SharedSOs.TargetInfo;
using UnityEngine;

namespace LansaLix.Ares
{
    public class EnemyRadialDistanceTargetingElement : TargetingElement
    {
        [SerializeField] [AssertNotNull] private RadialFiligrees targetAssets;
        [SerializeField] [AssertNotNull] private Transform targetParent;

        /// <summary>
        /// Local copy of the in-range state, kept in step with the base class by
        /// SetTargetingIsInRange and applied again on every UpdateAbility.
        /// </summary>
        private bool isInRange;
        private float maxRange;

        protected override void InitElement()
        {
            targetAssets.AddAssets(TargetAssets);
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo)
        {
            GenerateTargetingAssets(targetElementInfo.targetingInfo, targetElementInfo.abilityId);
        }

        public override void UpdateAbility(TargetElementInfo targetElementInfo)
        {
            // Example: origin (0,0,0), direction (0,0,1) and distance 4 put the circle at (0,0,4).
            var newPosition = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * targetElementInfo.distanceToTargetPos;
            
            SetFxPosition(targetElementInfo.positionOrigin);
            targetParent.position = newPosition;
            
            // Forced so the assets get the state again every frame, even when it has not changed.
            SetTargetingIsInRange(isInRange, true);
        }

        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            if (!forceUpdate && setIsInRange == isInRange)
            {
                return;
            }

            base.SetTargetingIsInRange(setIsInRange, forceUpdate);
            // Cached after the base call so the early-out check above compares against the last
            // state applied.
            isInRange = setIsInRange;
            
            // The asset call also receives the ring radius.
            targetAssets.SetInRange(setIsInRange, maxRange);
            UpdateCombatCenter();
        }

        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }
        
        private void GenerateTargetingAssets(IReadonly targetingInfo, string abilityId)
        {
            // The ability's width is used as the circle radius.
            maxRange = targetingInfo.GetWidth().ToFloat();
            targetAssets.CreateRadialFiligrees(abilityId, 360, 0, maxRange);
        }

        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            maxRange = targetElementInfo.targetingInfo.GetWidth().ToFloat();
            // FromToRotation of a vector onto itself is the identity rotation.
            var unitRootRotation = Quaternion.FromToRotation(Vector3.forward, Vector3.forward);
            targetAssets.SetInitialRadialFiligreeRotations(unitRootRotation, maxRange);
            targetAssets.SetInitialRadialFiligreePositions(Vector3.forward, maxRange);
        }

        public override void UpdateRetargetFx()
        {
            if (!isPlayingRetargetFx)
            {
                return;
            }
            
            // Advances the retarget animation by the frame time and resets the scale to one once
            // the duration has passed.
            elapsedCurveTime += Time.deltaTime;
            if (elapsedCurveTime > retargetFxDuration)
            {
                isPlayingRetargetFx = false;
                targetAssets.transform.localScale = Vector3.one;
                return;
            }
            var normalizedTime = Mathf.Clamp(elapsedCurveTime / retargetFxDuration, 0, 1f);
            var proportionalRetargetScale = retargetAnimCurve.Evaluate(normalizedTime);
            targetAssets.transform.localScale = new Vector3(proportionalRetargetScale, proportionalRetargetScale, proportionalRetargetScale);
        }
    }
}
