/*
 * Serializable upgrade option that holds a status effect, its rarity (Common by default) and an
 * optional status effect required to unlock it.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
    public class MainAbilityUpgradeWrapper
    {
        [SerializeField] private StatusEffectData statusEffectData;
        [SerializeField] private RarityType rarity = RarityType.Common;

        [Tooltip("This bonus will only be chosen in the draft if this StatusEffectData is null, or is currently applied to the unit doing the drafting")]
        [SerializeField] private StatusEffectData requiredToUnlockStatusEffectData;

        public StatusEffectData GetStatusEffectData()
        {
            return statusEffectData;
        }

        public RarityType GetRarity()
        {
            return rarity;
        }

        /// <summary>
        /// Always sets the out value to the stored field, so the out value is null exactly when the
        /// method returns false.
        /// </summary>
        public bool TryGetRequiredToUnlockStatusEffectData(out StatusEffectData value)
        {
            bool outHasData = requiredToUnlockStatusEffectData != null;
            value = requiredToUnlockStatusEffectData;
            return outHasData;
        }

    }
}
