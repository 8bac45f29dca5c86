/*
 * A reward asset with one group of fields for level pass rewards and another for item unlock
 * rewards. Two predicates report which group has any content. A reward can satisfy both predicates
 * or neither.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class SeasonRewardData : BaseData
    {
        public int PremiumCurrencyCode => premiumCurrencyCode;
        public int CurrencyAmount => currencyAmount;
        public CosmeticData CosmeticData => cosmeticData;
        public CosmeticBundleData CosmeticBundleData => cosmeticBundleData;
        
        public int TrinketCurrencyAmount => trinketCurrencyAmount;
        public EquipmentData EquipmentData => equipmentData;

        [Header("Level Pass Rewards")]
        [SerializeField] private int premiumCurrencyCode = 0;
        [SerializeField] private int currencyAmount = 0;
        [Space]
        [SerializeField] private CosmeticData cosmeticData;
        [SerializeField] private CosmeticBundleData cosmeticBundleData;
        
        [Header("Item Unlock Rewards")]
        [Space]
        [SerializeField] private int trinketCurrencyAmount = 0;
        [Space]
        [SerializeField] private EquipmentData equipmentData;
        
        /// <summary>
        /// Counts any nonzero premium currency code, negative included, or an assigned cosmetic or
        /// bundle. currencyAmount is ignored, so a reward with only currencyAmount 100 returns
        /// false.
        /// </summary>
        public bool IsBattlePassReward()
        {
            return (PremiumCurrencyCode != 0) || 
                   CosmeticData != null || 
                   CosmeticBundleData != null;
        }

        /// <summary>
        /// Requires a strictly positive trinket amount, so 0 or a negative amount counts only if
        /// equipment is assigned.
        /// </summary>
        public bool IsItemUnlockReward()
        {
            return trinketCurrencyAmount > 0 || equipmentData != null;
        }
    }
}
