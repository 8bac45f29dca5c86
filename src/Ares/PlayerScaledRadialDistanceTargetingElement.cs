/*
 * Shows a scaled radial targeting indicator: an outer circle sized by the targeting width, plus
 * concentric inner rings, one per distance segment. The rings light up to the deepest segment
 * reached by any living enemy in range. GenerateAbilityMeshes builds the circle and rings, and
 * SetInitialPositionsAndRotations places them. UpdateTargetParameters scans enemies in the local
 * player's combat zone on each call to set the in-range flag and the lit depth. Ring radii shrink
 * as the ring index grows, and index 0 of the ring list is only ever hidden.
 */
using FixedPointy;
using UnityEngine;

using System.Collections.Generic;

using LansaLix;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class PlayerScaledRadialDistanceTargetingElement : TargetingElement
    {
        [SerializeField][AssertNotNull] private RadialFiligrees radialFiligrees;
        /// <summary>
        /// Indexed by segment. Only entries 1 through numSegments-1 are built and shown, so
        /// covering every segment needs at least numSegments entries.
        /// </summary>
        [SerializeField][AssertNotNull] private List<RadialFiligrees> elementScaledRadialRings = new List<RadialFiligrees>();

        /// <summary>
        /// Full targeting width. CreateRings sets it, and SetInitialPositionsAndRotations reuses it
        /// for the ring radii, so the rings must be generated before they are placed.
        /// </summary>
        private float width;
        private int numSegments = 0;
        /// <summary>
        /// Outer circle radius, taken from the targeting width.
        /// </summary>
        private float maxRange;

        protected override void InitElement()
        {
            radialFiligrees.AddAssets(TargetAssets);
            foreach (RadialFiligrees radialFiligrees in elementScaledRadialRings)
            {
                radialFiligrees.AddAssets(TargetAssets);
            }
        }


        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo)
        {
            GenerateTargetingAssets(targetElementInfo.targetingInfo, targetElementInfo.abilityId);
        }

        public override void UpdateTargetParameters(EntityHandle ownerEntityHandle, VisualEffectsSystem.Components comps, TargetElementInfo targetElementInfo, ref Vector3 targetingPositionDestination)
        {
            // The fx follows the pointer but never goes past max range. With max range 8 and
            // pointer distance 11, it sits 8 units out.
            float distanceToTargetClamped = Mathf.Min(targetElementInfo.distanceToTargetPos, targetElementInfo.targetingInfo.GetRangeRo().GetMaxRange().ToFloat()); 
            SetFxPosition(targetElementInfo.positionOrigin + targetElementInfo.toTargetPosDir * distanceToTargetClamped);

            EntityHandle combatZoneEntityHandle = comps.unitCombatDbRo.GetCombatZoneEntityHandle(targetElementInfo.localPlayerEntityHandle);
            // Both lists come from a pool and are returned when the using blocks end.
            using (GenericPools.GetList(out List<EntityHandle> combatZoneEnemyUnits, comps.unitCombatDbRo.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Enemy, false, false)))
            using (GenericPools.GetList(out List<EntityHandle> enemyUnitsInRange))
            {
                bool isInRange = false;
                foreach (EntityHandle targetEntityHandle in combatZoneEnemyUnits)
                {
                    // An enemy counts only if it is in range of the origin and alive. Any one such
                    // enemy sets isInRange.
                    if (VisualEffectsSystem.HasTargetInRange(comps, ownerEntityHandle, targetEntityHandle, targetElementInfo.targetingInfo, targetElementInfo.positionOrigin.ToFixVec2(), true)
                    && !comps.unitCombatDbRo.GetIsDead(targetEntityHandle))
                    {
                        isInRange = true;
                        enemyUnitsInRange.Add(targetEntityHandle);
                    }
                }
                targetElementInfo.isInRange = isInRange;

                // The depth is the largest segment count over enemies in range. It stays 0 when
                // none are in range.
                int setSegmentDepth = 0;
                foreach (EntityHandle targetEntityHandle in enemyUnitsInRange)
                {
                    Vector3 entityPosition = comps.worldBoardDbRo.GetEntityPosition(targetEntityHandle).FixVec2ToVector3();
                    Fix entityTargetingRadius = comps.unitCombatDbRo.GetTargetingRadius(targetEntityHandle);

                    // The segment count comes from the origin, the enemy's position and its
                    // targeting radius.
                    int segmentsToTarget = DamageHelper.GetAppliedScaledDistanceSegments(targetElementInfo.positionOrigin.ToFixVec2(), entityPosition.ToFixVec2(), entityTargetingRadius, targetElementInfo.targetingInfo);
                    if (segmentsToTarget > setSegmentDepth)
                    {
                        setSegmentDepth = segmentsToTarget;
                    }
                }

                // The call is forced, because the override below ignores unforced calls.
                SetTargetingIsInRange(targetElementInfo.isInRange, true);
                // Ring 0 is always hidden, and the outer circle stands for the full width.
                elementScaledRadialRings[0].gameObject.SetActive(false);
                for (int i = 1; i < elementScaledRadialRings.Count; i++)
                {
                    if (i < numSegments)
                    {
                        elementScaledRadialRings[i].gameObject.SetActive(true);
                        // Ring i lights when i does not exceed the depth. For example, depth 2
                        // lights rings 1 and 2 and leaves ring 3 dim. Nothing lights when no enemy
                        // is in range.
                        bool activateDepth = i <= setSegmentDepth && targetElementInfo.isInRange;
                        elementScaledRadialRings[i].SetInRange(activateDepth, 0);
                    }
                    else
                    {
                        elementScaledRadialRings[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            // Unforced calls do nothing, so the in-range visuals change only through the forced
            // call in UpdateTargetParameters.
            if (!forceUpdate)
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


        private void GenerateTargetingAssets(TargetInfo.IReadonly targetingInfo, string abilityId)
        {
            maxRange = targetingInfo.GetWidth().ToFloat();
            radialFiligrees.CreateRadialFiligrees(abilityId, 360.0f, 0.0f, maxRange);
            CreateRings(targetingInfo, abilityId);
        }

        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            TargetInfo.IReadonly targetingInfo = targetElementInfo.targetingInfo;
            maxRange = targetElementInfo.targetingInfo.GetWidth().ToFloat();
            Quaternion towardsTargetQuat = Quaternion.FromToRotation(Vector3.forward, Vector3.forward);
            // The identity rotation is turned half a turn about the up axis, so the outer
            // filigrees face backward.
            towardsTargetQuat *= Quaternion.Euler(Vector3.up*180.0f);
            radialFiligrees.SetInitialRadialFiligreeRotations(towardsTargetQuat, maxRange);
            radialFiligrees.SetInitialRadialFiligreePositions(Vector3.forward, maxRange);

            numSegments = targetElementInfo.targetingInfo.NumSegments;
            for (int i = 1; i < numSegments && i < elementScaledRadialRings.Count; i++)
            {
                float delta;
                if (targetingInfo.UseCustomSegments)
                {
                    // Custom segments are percentages of the width: width 10 and value 40 give
                    // radius 4.
                    delta = width * targetingInfo.CustomSegments[i] / 100f;
                }
                else
                {
                    // Even split, with the radius shrinking as i grows. Width 6 and 3 segments
                    // give ring 1 radius 4 and ring 2 radius 2.
                    delta = width / numSegments * (numSegments - i);
                }
                elementScaledRadialRings[i].SetInitialRadialFiligreeRotations(towardsTargetQuat, delta);
                elementScaledRadialRings[i].SetInitialRadialFiligreePositions(Vector3.forward, delta);
            }
        }

        void CreateRings(TargetInfo.IReadonly targetingInfo, string abilityId)
        {
            width = targetingInfo.GetWidth().ToFloat();
            numSegments = targetingInfo.NumSegments;
            // Uses the same radii that SetInitialPositionsAndRotations computes. Both loops stop
            // at the smaller of numSegments and the ring list size.
            for (int i = 1; i < numSegments && i < elementScaledRadialRings.Count; i++)
            {
                float segmentRange;
                if (targetingInfo.UseCustomSegments)
                {
                    segmentRange = width * targetingInfo.CustomSegments[i] / 100f;
                }
                else
                {
                    segmentRange = width / numSegments * (numSegments - i);
                }
                elementScaledRadialRings[i].CreateRadialFiligrees(abilityId, 360f, 0, segmentRange);
            }
        }
    }
}
