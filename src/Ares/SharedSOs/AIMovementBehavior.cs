/*
 * Holds the weights used to score candidate movement positions and exposes each one as a Fix,
 * converting the serialized FixWrapper with ToFix on every read. MaxScore combines three of these
 * weights into one total.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public class AIMovementBehavior
    {
        /// <summary>
        /// The defaults are given as floats and wrapped when the object is constructed. With them,
        /// MaxScore is 0.625 + 0.25 + 0.25 = 1.125.
        /// </summary>
        [SerializeField]
        private FixWrapper distanceFromPreferredRadiusScoreWeight = new FixWrapper(0.625f);
        [SerializeField]
        private FixWrapper distanceFromPreferredPositionScoreWeight = new FixWrapper(0.25f);
        [SerializeField]
        private FixWrapper distanceBehindTargetPosPlaneScoreWeight = new FixWrapper(0.25f);
        [SerializeField]
        private FixWrapper distanceFromBestGlobalPathScoreWeight = new FixWrapper(0.25f);
        [SerializeField]
        private FixWrapper threatAvoidanceWeight = new FixWrapper(2f);
        [SerializeField]
        private FixWrapper spreadBehaviorWeight = new FixWrapper(1f);
        [SerializeField]
        private FixWrapper swarmBehaviorWeight = new FixWrapper(100f);
        [SerializeField]
        private FixWrapper centerPreferenceWeight = new FixWrapper(1f);

        public FixedPointy.Fix DistanceFromPreferredRadiusScoreWeight { get { return distanceFromPreferredRadiusScoreWeight.ToFix(); } }
        public FixedPointy.Fix DistanceFromPreferredPositionScoreWeight { get { return distanceFromPreferredPositionScoreWeight.ToFix(); } }
        public FixedPointy.Fix DistanceBehindTargetPosPlaneScoreWeight { get { return distanceBehindTargetPosPlaneScoreWeight.ToFix(); } }
        public FixedPointy.Fix DistanceFromBestGlobalPathScoreWeight { get { return distanceFromBestGlobalPathScoreWeight.ToFix(); } }
        public FixedPointy.Fix ThreatAvoidanceWeight { get { return threatAvoidanceWeight.ToFix(); } }
        /// <summary>
        /// Only the radius, preferred-position and behind-plane weights are added here. The path,
        /// threat, spread, swarm and center weights are not part of this total, so changing them
        /// leaves MaxScore unchanged.
        /// </summary>
        public FixedPointy.Fix MaxScore { get { return distanceFromPreferredRadiusScoreWeight.ToFix() + distanceFromPreferredPositionScoreWeight.ToFix() + distanceBehindTargetPosPlaneScoreWeight.ToFix(); } }
        public FixedPointy.Fix SpreadBehaviorWeight { get { return spreadBehaviorWeight.ToFix(); } }
        public FixedPointy.Fix SwarmBehaviorWeight { get { return swarmBehaviorWeight.ToFix(); } }
        public FixedPointy.Fix CenterPreferenceWeight { get { return centerPreferenceWeight.ToFix(); } }
    }
}
