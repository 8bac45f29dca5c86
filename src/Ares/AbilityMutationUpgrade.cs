/*
 * Links a status effect to a replacement TargetInfo. Readers get the TargetInfo only through its
 * IReadonly view.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
    [Serializable]
    public sealed class AbilityMutationUpgrade
    {
        public StatusEffectData StatusEffectThatAppliesUpgrade => statusEffectThatAppliesUpgrade;
        public TargetInfo.IReadonly ReplacementTargetInfoRo => replacementTargetInfo;

        [SerializeField] private StatusEffectData statusEffectThatAppliesUpgrade;
        [SerializeField] private TargetInfo replacementTargetInfo;

        /// <summary>
        /// The parameterless constructor leaves both fields null; the other constructor sets both
        /// together.
        /// </summary>
        public AbilityMutationUpgrade()
        {
        }

        public AbilityMutationUpgrade(StatusEffectData setStatusEffectThatAppliesUpgrade, TargetInfo setReplacementTargetInfo)
        {
            statusEffectThatAppliesUpgrade = setStatusEffectThatAppliesUpgrade;
            replacementTargetInfo = setReplacementTargetInfo;
        }
    }
}
