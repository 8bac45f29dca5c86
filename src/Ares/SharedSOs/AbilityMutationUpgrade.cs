using System;
using UnityEngine;

#if LANSALIX_LOGGING_ENABLED
using LansaLix.Logging;
#else
using Log_Guard = System.Diagnostics.ConditionalAttribute;
#endif


namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class AbilityMutationUpgrade
    {
        [SerializeField]
        private StatusEffectData statusEffectThatAppliesUpgrade;
        [SerializeField]
        private TargetInfo replacementTargetInfo;


        public StatusEffectData StatusEffectThatAppliesUpgrade => statusEffectThatAppliesUpgrade;
        public TargetInfo.IReadonly ReplacementTargetInfoRo => replacementTargetInfo;


        public AbilityMutationUpgrade()
        {}

        public AbilityMutationUpgrade(StatusEffectData setStatusEffectThatAppliesUpgrade, TargetInfo setReplacementTargetInfo)
        {
            statusEffectThatAppliesUpgrade = setStatusEffectThatAppliesUpgrade;
            replacementTargetInfo = setReplacementTargetInfo;
        }
    }
}
