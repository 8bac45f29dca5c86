/*
 * Draws a radial targeting indicator: a circle of filigrees at the aimed point and a range ring
 * around the caster. GenerateAbilityMeshes and SetInitialPositionsAndRotations derive the two
 * radii from the ability's targeting data, then build or place the filigrees. UpdateAbility moves
 * both parents on each call and forces the in-range look to be reapplied. In totem radial-distance
 * mode the target circle stays on the origin, and the range ring is neither created nor placed.
 */
using FixedPointy;
using UnityEngine;


using LansaLix;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class PlayerRadialDistanceTargetingElement : TargetingElement
    {
        [SerializeField][AssertNotNull] private RadialFiligrees rangeAssets;
        [SerializeField][AssertNotNull] private RadialFiligrees targetAssets;

        [SerializeField][AssertNotNull] private Transform targetParentTransform;
        [SerializeField][AssertNotNull] private Transform rangeParentTransform;

        /// <summary>
        /// Radius of the target circle, half the targeting width, so a width of 4 gives 2.
        /// </summary>
        private float targetWidth;
        /// <summary>
        /// Radius of the range ring, taken from the maximum range.
        /// </summary>
        private float rangeWidth;


        protected override void InitElement()
        {
            rangeAssets.AddAssets(TargetAssets);
            targetAssets.AddAssets(TargetAssets);
        }


        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo)
        {
            targetWidth = targetElementInfo.targetingInfo.GetWidth().ToFloat() * 0.5f;
            rangeWidth = targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat();
            GenerateTargetingAssets(targetElementInfo.targetingInfo, targetElementInfo.abilityId);
        }
        
        public override void UpdateAbility(TargetElementInfo targetElementInfo)
        {
            float distToTarget = targetElementInfo.distanceToTargetPos;
            // The aimed point is the origin plus the direction scaled by the distance. For
            // example, origin (0,0,0), direction (1,0,0) and distance 5 give (5,0,0).
            Vector3 targetTransformPosition = targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * distToTarget;

            bool isTotemTargeting = targetElementInfo.targetingInfo.GetRangeMode() == RangeMode.TotemRadialDistance;
            targetParentTransform.position = isTotemTargeting ? targetElementInfo.positionOrigin : targetTransformPosition;
            rangeParentTransform.position = targetElementInfo.positionOrigin;

            if (!isTotemTargeting)
            {
                // Turns the target circle to face back toward the origin. This is skipped in totem
                // mode, where the circle sits on the origin.
                targetParentTransform.rotation = Quaternion.LookRotation(-targetElementInfo.toTargetPosDir, Vector3.up);
            }

            // Passes the current flag with force, so the filigree radii are reapplied on every
            // update even when the in-range state has not changed.
            SetTargetingIsInRange(IsInRange,true);

        }

        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            // Without force, an unchanged state returns early and leaves the assets untouched.
            if (!forceUpdate && setIsInRange == IsInRange)
            {
                return;
            }
            base.SetTargetingIsInRange(setIsInRange, forceUpdate);

            targetAssets.SetInRange(IsInRange, targetWidth);
            rangeAssets.SetInRange(IsInRange, rangeWidth);

            UpdateCombatCenter();
        }


        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }


        private void GenerateTargetingAssets(TargetInfo.IReadonly targetingInfo, string abilityId)
        {
            float minRange = targetingInfo.GetRangeRo().GetMinRange().ToFloat();
            targetAssets.CreateRadialFiligrees(abilityId, 360.0f, 0.0f, targetWidth);
            if (targetingInfo.GetRangeMode() != RangeMode.TotemRadialDistance)
            {
                // The range ring receives the minimum range as well as the maximum radius. Totem
                // mode builds no range ring.
                rangeAssets.CreateRadialFiligrees(abilityId, 360.0f, minRange, rangeWidth);
            }
        }


        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            targetWidth = targetElementInfo.targetingInfo.GetWidth().ToFloat() * 0.5f;
            // A rotation from forward to forward is the identity, so the filigrees start
            // unrotated.
            Quaternion towardsTargetQuat = Quaternion.FromToRotation(Vector3.forward, Vector3.forward);
            targetAssets.SetInitialRadialFiligreeRotations(towardsTargetQuat, targetWidth);
            targetAssets.SetInitialRadialFiligreePositions(Vector3.forward, targetWidth);

            if (targetElementInfo.targetingInfo.GetRangeMode() != RangeMode.TotemRadialDistance)
            {
                rangeWidth = targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat();
                rangeAssets.SetInitialRadialFiligreeRotations(towardsTargetQuat, rangeWidth);
                rangeAssets.SetInitialRadialFiligreePositions(Vector3.forward, rangeWidth);
            }
        }
    }


}
