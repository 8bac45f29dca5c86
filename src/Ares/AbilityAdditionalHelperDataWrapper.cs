/*
 * Pairs a helper entry with an optional status effect that gates it; callers ask for that status
 * effect through a Try method, which returns false when none is assigned.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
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
        /// Always writes the field to value, even when it returns false, so callers get null rather
        /// than an unassigned result.
        /// </summary>
        public bool TryGetRequiredToUnlockStatusEffectData(out StatusEffectData value)
        {
            value = requiredToUnlockStatusEffectData;
            return value != null;
        }
    }
}
