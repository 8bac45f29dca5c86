/*
 * Describes one upgrade option: the status effect it grants, its rarity (Common by default), and
 * an optional status effect that must be present for the option to be offered.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public class MainAbilityUpgradeWrapper
    {
        [SerializeField] private StatusEffectData statusEffectData = default;
        [SerializeField] private RarityType rarity = RarityType.Common;
        [SerializeField, Tooltip("This bonus will only be chosen in the draft if this StatusEffectData is null, or is currently applied to the unit doing the drafting")]
        private StatusEffectData requiredToUnlockStatusEffectData = default;

        public StatusEffectData GetStatusEffectData() { return statusEffectData; }
        public RarityType GetRarity() { return rarity; }
        /// <summary>
        /// The out value is always assigned, null when no gating effect is set, and the return is
        /// false exactly in that case, so a false result means the option has no requirement.
        /// </summary>
        public bool TryGetRequiredToUnlockStatusEffectData(out StatusEffectData value)
        {
            bool found = requiredToUnlockStatusEffectData != null;
            value = requiredToUnlockStatusEffectData;
            return found;
        }
    }
}
