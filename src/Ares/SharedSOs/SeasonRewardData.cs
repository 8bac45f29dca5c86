/*
 * Reward asset with two groups of fields: level pass rewards (premium currency code and amount,
 * cosmetic, cosmetic bundle) and item unlock rewards (trinket currency, equipment). Two predicates
 * classify a reward by whether any field of its group is set, so one asset can match both groups
 * or neither.
 */
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class SeasonRewardData : BaseData
    {
        [Header("Level Pass Rewards")]
        [SerializeField]
        private int premiumCurrencyCode = 0;

        [SerializeField]
        private int currencyAmount = 0;

        [Space]
        [SerializeField]
        private CosmeticData cosmeticData = null;

        [SerializeField]
        private CosmeticBundleData cosmeticBundleData = null;

        [Header("Item Unlock Rewards")]
        [Space]
        [SerializeField]
        private int trinketCurrencyAmount = 0;

        [Space]
        [SerializeField]
        private EquipmentData equipmentData = null;


        public int PremiumCurrencyCode => premiumCurrencyCode;

        public int CurrencyAmount => currencyAmount;

        public CosmeticData CosmeticData => cosmeticData;

        public CosmeticBundleData CosmeticBundleData => cosmeticBundleData;

        public int TrinketCurrencyAmount => trinketCurrencyAmount;

        public EquipmentData EquipmentData => equipmentData;

        /// <summary>
        /// Tests the code and not currencyAmount; e.g. code 0 with amount 500 and no cosmetic or
        /// bundle returns false.
        /// </summary>
        public bool IsBattlePassReward()
        {
            return (PremiumCurrencyCode != 0 || CosmeticData != null || CosmeticBundleData != null);
        }

        public bool IsItemUnlockReward()
        {
            // A trinket amount of zero or less does not count; e.g. -5 with no equipment returns
            // false.
            return (trinketCurrencyAmount > 0 || equipmentData != null);
        }
    }
}
