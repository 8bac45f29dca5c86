using System;
using UnityEngine;

#if LANSALIX_LOGGING_ENABLED
using LansaLix.Logging;
#else
using Log_Guard = System.Diagnostics.ConditionalAttribute;
#endif

using cFix = FixedPointy.Fix;
using cFixVec3 = FixedPointy.FixVec3;


namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class AIAbilityData
    {
        [SerializeField]
        private AbilityData abilityData;
        [SerializeField]
        private bool abilityMustReachTarget = true;
        [SerializeField]
        private bool playAnimationIfNoTargetsHit = true;
        [SerializeField]
        private AIActionTimingType timing;
        [SerializeField]
        private AIActionIntentTargetOnHitBehavior intentTargetOnHitBehavior = AIActionIntentTargetOnHitBehavior.AimAtAttacker;
        [SerializeField]
        private bool aimAtAttackerOnAllyKilled;
        [SerializeField]
        private FixWrapper aiTargetOverlapAvoidanceWeight = FixWrapper.Zero;
        [SerializeField]
        private FixWrapper aiTargetOverlapRadius = new FixWrapper(1f);
        [SerializeField]
        private AIActionIntentType intent;
        [SerializeField]
        private StatusEffectData countdownStatusEffect;
        [SerializeField]
        private AIStateTargetBehaviorFlag aiStateTargetBehaviorFlag;


        public AbilityData GetAbility() => abilityData;
        public bool GetAbilityMustReachTarget() => abilityMustReachTarget;
        public bool GetPlayAnimationIfNoTargetsHit() => playAnimationIfNoTargetsHit;
        public AIActionTimingType GetTiming() => timing;
        public AIActionIntentTargetOnHitBehavior GetIntentTargetOnHitBehavior() => intentTargetOnHitBehavior;
        public AIActionIntentType GetIntent() => intent;
        public StatusEffectData CountdownStatusEffect => countdownStatusEffect;
        public bool HasCountdownStatusEffect => countdownStatusEffect != null;
        public AIStateTargetBehaviorFlag GetAIStateTargetBehaviorFlag() => aiStateTargetBehaviorFlag;
        public cFix GetThreatOverlapAvoidanceWeight() { return aiTargetOverlapAvoidanceWeight.ToFix(); }
        public cFix GetThreatOverlapRadius() { return aiTargetOverlapRadius.ToFix(); }
        public bool AimAtAttackerOnAllyKilled => aimAtAttackerOnAllyKilled;
    }

}
