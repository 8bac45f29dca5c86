/*
 * Pairs a serialized HelperData with an optional StatusEffectData that gates it, returning the
 * helper data directly and the gate through a try-get accessor.
 */
using UnityEngine;
using System;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class AbilityAdditionalHelperDataWrapper
    {
        [SerializeField]
        private HelperData helperData;
        [Tooltip("This helperData will only be shown if this StatusEffectData is null or is currently applied to the unit doing the drafting")]
        [SerializeField]
        private StatusEffectData requiredToUnlockStatusEffectData;

        public HelperData GetHelperData()
        {
            return helperData;
        }
        /// <summary>
        /// Returns false when no status effect is assigned, and value is then null, so only a true
        /// result gives a usable out value.
        /// </summary>
        public bool TryGetRequiredToUnlockStatusEffectData(out StatusEffectData value)
        {
            value = requiredToUnlockStatusEffectData;
            return value != null;
        }
    }
}
