/*
 * Describes how an AI unit moves for one action: a preferred distance, whether it may move to
 * reach its target, a distance cap, an optional custom move-to arc, percent and facing arc,
 * threat-avoidance and spread radii, and the behavior type it moves relative to. Each getter
 * converts its FixWrapper to a Fix on every call. AIActionDataWrapper hands this object out for
 * movement actions and for abilities timed as next-turn direct attacks.
 */
using System;
using UnityEngine;
using cFix = FixedPointy.Fix;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class AIMovementData
    {
        [SerializeField]
        private FixWrapper preferredDistance = new FixWrapper(-1);
        /// <summary>
        /// Defaults to true, so a newly created entry may move toward its target unless the flag is
        /// cleared.
        /// </summary>
        [SerializeField]
        private bool canMoveToReachTarget = true;
        [SerializeField]
        private FixWrapper movementDistanceCap;
        [SerializeField]
        private bool isCustomMoveToBehavior;
        [SerializeField]
        private FixWrapper moveToArc;
        [SerializeField]
        private FixWrapper moveToPercent;
        [SerializeField]
        private bool isCustomMoveToFacingBehavior;
        [SerializeField]
        private FixWrapper moveToFacingArc;
        [SerializeField]
        private AIStateMovementBehaviorFlag aiStateMovementBehaviorFlag;
        [SerializeField]
        private FixWrapper threatAvoidanceRadius = new FixWrapper(3);
        [SerializeField]
        private AIBehaviorType aiMovementBehaviorTarget;
        [SerializeField]
        private FixWrapper spreadBehaviorPreferredRadius = new FixWrapper(3);

        public cFix GetPreferredDistance() { return preferredDistance.ToFix(); }
        public bool GetCanMoveToReachTarget() { return canMoveToReachTarget; }
        public cFix GetMovementDistanceCap() { return movementDistanceCap.ToFix(); }
        /// <summary>
        /// The arc and percent getters return their values whatever this flag says, so callers must
        /// check the flag themselves.
        /// </summary>
        public bool IsCustomMoveToBehavior() { return isCustomMoveToBehavior; }
        public cFix GetCustomMoveToArc() { return moveToArc.ToFix(); }
        public cFix GetCustomMoveToPercent() { return moveToPercent.ToFix(); }
        public cFix GetCustomMoveToFacingArc() { return moveToFacingArc.ToFix(); }
        public bool GetIsCustomMoveToFacingBehavior() { return isCustomMoveToFacingBehavior; }
        public AIStateMovementBehaviorFlag GetAIStateMovementBehaviorFlag() { return aiStateMovementBehaviorFlag; }
        public cFix ThreatAvoidanceRadius { get { return threatAvoidanceRadius.ToFix(); } }
        public AIBehaviorType AiMovementBehaviorTarget => aiMovementBehaviorTarget;
        public cFix GetSpreadBehaviorPreferredRadius() { return spreadBehaviorPreferredRadius.ToFix(); }
    }

}
