/*
 * Draws an outer filigree circle sized to the ability width plus smaller concentric rings, one per
 * scaled-distance segment. During a frame, UpdateTargetParameters places the effect along the
 * target direction at most the ability's max range out, decides whether the local player is in
 * range, and lights the inner rings up to the segment count that DamageHelper returns for the
 * local player's position. CreateRings and SetInitialPositionsAndRotations compute the same radius
 * for each ring index. Ring index 0 is never drawn. width is set only in CreateRings, so
 * SetInitialPositionsAndRotations needs GenerateAbilityMeshes to have run first.
 */
using System.Collections.Generic;
using FixedPointy;
using static LansaLix.Ares.SharedSOs.TargetInfo;
using UnityEngine;
using static LansaLix.VisualEffectsSystem;

namespace LansaLix.Ares
{
    public class EnemyScaledRadialDistanceTargetingElement : TargetingElement
    {
        [SerializeField] [AssertNotNull] private RadialFiligrees radialFiligrees;
        /// <summary>
        /// Index i holds the ring for segment i; index 0 is always hidden and indices at or past
        /// numSegments are hidden.
        /// </summary>
        [SerializeField] [AssertNotNull] private List<RadialFiligrees> elementScaledRadialRings = new List<RadialFiligrees>();
        
        /// <summary>
        /// Set by CreateRings and read again when SetInitialPositionsAndRotations computes ring
        /// radii.
        /// </summary>
        private float width;
        private int numSegments;
        private float maxRange;
        
        protected override void InitElement()
        {
            radialFiligrees.AddAssets(TargetAssets);
            
            foreach (var circle in elementScaledRadialRings)
            {
                circle.AddAssets(TargetAssets);
            }
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo)
        {
            
            GenerateTargetingAssets(targetElementInfo.targetingInfo, targetElementInfo.abilityId);
        }

        public override void UpdateTargetParameters(EntityHandle ownerEntityHandle, Components comps, TargetElementInfo targetElementInfo, ref Vector3 targetingPositionDestination)
        {
            base.UpdateTargetParameters(ownerEntityHandle, comps, targetElementInfo, ref targetingPositionDestination);
            // Example: target at 8 with a max range of 5 places the effect 5 along the direction.
            var minimumOfDistAndAbilityMax = Mathf.Min(targetElementInfo.distanceToTargetPos, targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat());
            SetFxPosition(targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * minimumOfDistAndAbilityMax);
            // In range needs the living local player to pass HasTargetInRange from the origin.
            targetElementInfo.isInRange = HasTargetInRange(comps, ownerEntityHandle, comps.networkSystemRo.LocalEntityHandle, targetElementInfo.targetingInfo, targetElementInfo.positionOrigin.ToFixVec2(), true) && !comps.unitCombatDbRo.GetIsDead(targetElementInfo.localPlayerEntityHandle);
            SetTargetingIsInRange(targetElementInfo.isInRange, true);

            var targetingRadius = comps.unitCombatDbRo.GetTargetingRadius(targetElementInfo.localPlayerEntityHandle);
            // Number of segments that apply at the local unit's position, given its targeting
            // radius.
            var numActiveRings = DamageHelper.GetAppliedScaledDistanceSegments(targetElementInfo.positionOrigin.ToFixVec2(), targetElementInfo.localUnitPosition.ToFixVec2(), targetingRadius, targetElementInfo.targetingInfo);
            elementScaledRadialRings[0].gameObject.SetActive(false);
            for (var i = 1; i < elementScaledRadialRings.Count; i++)
            {
                if (i < numSegments)
                {
                    elementScaledRadialRings[i].gameObject.SetActive(true); 
                    // Example: with 2 active segments and the player in range, rings 1 and 2 light
                    // up and ring 3 stays inactive.
                    var shouldBeInRange = i <= numActiveRings && targetElementInfo.isInRange;
                    elementScaledRadialRings[i].SetInRange(shouldBeInRange, 20f);
                }
                else
                {
                    // Rings past this ability's segment count are hidden so leftover rings from a
                    // larger setup do not show.
                    elementScaledRadialRings[i].gameObject.SetActive(false);  
                }
            }
        }

        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            if (!forceUpdate && setIsInRange == IsInRange)
            {
                return;
            }

            base.SetTargetingIsInRange(setIsInRange, forceUpdate);
            radialFiligrees.SetInRange(setIsInRange, maxRange);
            UpdateCombatCenter();
        }

        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
        }
        
        private void GenerateTargetingAssets(IReadonly targetingInfo, string abilityId)
        {
            // Circle Based on Unit's Max Range Circle
            maxRange = targetingInfo.GetWidth().ToFloat();
            radialFiligrees.CreateRadialFiligrees(abilityId, 360, 0, maxRange);

            CreateRings(targetingInfo, abilityId);
        }

        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            var targetingInfo = targetElementInfo.targetingInfo;
            maxRange = targetElementInfo.targetingInfo.GetWidth().ToFloat();
            var unitRootRotation = Quaternion.FromToRotation(Vector3.forward, Vector3.forward);
            // Identity rotation turned 180 degrees about the up axis.
            var reversedUnitRootRotation = unitRootRotation * Quaternion.Euler(Vector3.up * 180f);
            radialFiligrees.SetInitialRadialFiligreeRotations(reversedUnitRootRotation, maxRange);
            radialFiligrees.SetInitialRadialFiligreePositions(Vector3.forward, maxRange);

            numSegments = targetElementInfo.targetingInfo.NumSegments;
            for (var i = 1; i < numSegments && i < elementScaledRadialRings.Count; i++)
            {
                var segmentRange = 0f;
                if (targetingInfo.UseCustomSegments)
                {
                    // Custom entries are percentages of the width, e.g. width 6 and entry 50 give
                    // radius 3; CustomSegments needs an entry at each index below numSegments.
                    segmentRange = width * targetingInfo.CustomSegments[i] / 100;
                }
                else
                {
                    // Equal steps inward: width 6 with 3 segments gives radius 4 for ring 1 and 2
                    // for ring 2; the full width is the outer circle.
                    segmentRange = width/numSegments * (numSegments - i);
                }

                elementScaledRadialRings[i].SetInitialRadialFiligreeRotations(reversedUnitRootRotation, segmentRange);
                elementScaledRadialRings[i].SetInitialRadialFiligreePositions(Vector3.forward, segmentRange);
            }
        }
        
        private void CreateRings(IReadonly targetingInfo, string abilityId)
        {
            // Create Multi-segmented rings
            width = targetingInfo.GetWidth().ToFloat();
            numSegments = targetingInfo.NumSegments;
            // The loop stops at the segment count or at the list length, whichever comes first, so
            // extra segments get no ring.
            for (int i = 1; i < numSegments && i < elementScaledRadialRings.Count; i++)
            {
                var segmentRange = 0f;
                if (targetingInfo.UseCustomSegments)
                {
                    segmentRange = width * targetingInfo.CustomSegments[i] / 100;
                }
                else
                {
                    segmentRange = width/numSegments * (numSegments - i);
                }
                elementScaledRadialRings[i].CreateRadialFiligrees(abilityId, 360, 0, segmentRange);
            }
        }
    }
}
