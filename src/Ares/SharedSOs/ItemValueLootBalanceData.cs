/*
 * Serializable balance tables for item value: currency base amounts listed per equipment type, and
 * currency multipliers listed per item rarity. Each entry pairs a currency type with a fixed-point
 * value. The Default instances supply Gold with a value of one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class CurrencyBaseAmount : IPurchasable
    {
        /// <summary>
        /// A single shared instance is handed to every reader of this field.
        /// </summary>
        public static CurrencyBaseAmount Default = new CurrencyBaseAmount
        {
            currencyType = CurrencyType.Gold,
            baseAmount = FixWrapper.One
        };
        
        [SerializeField]
        private CurrencyType currencyType;
        /// <summary>
        /// A freshly created entry starts at zero, unlike Default, which starts at one.
        /// </summary>
        [SerializeField]
        private FixWrapper baseAmount = FixWrapper.Zero;
        
        public CurrencyType CurrencyType => currencyType;
        public FixedPointy.Fix BaseAmount => baseAmount.ToFix();
        /// <summary>
        /// Applies Fix's explicit conversion to int and then widens to long, so the int range and
        /// that conversion's handling of fractions decide the cost.
        /// </summary>
        public long CurrencyCost => (int)BaseAmount;
    }
    
    [Serializable]
    public sealed class CurrencyMultiplier
    {
        public static CurrencyMultiplier Default = new CurrencyMultiplier
        {
            currencyType = CurrencyType.Gold,
            multiplier = FixWrapper.One
        };

        [SerializeField]
        private CurrencyType currencyType;
        /// <summary>
        /// New entries start at one, which leaves an amount unchanged when it is multiplied.
        /// </summary>
        [SerializeField]
        private FixWrapper multiplier = FixWrapper.One;
        
        public CurrencyType CurrencyType => currencyType;
        public FixedPointy.Fix Multiplier => multiplier.ToFix();
    }

    [Serializable]
    public sealed class ItemValueEquipmentTypeBalanceData
    {
        [SerializeField]
        private EquipmentType equipmentType = EquipmentType.NONE;
        [SerializeField]
        private List<CurrencyBaseAmount> baseAmounts = new List<CurrencyBaseAmount>();
        
        public EquipmentType EquipmentType => equipmentType;
        public IReadOnlyList<CurrencyBaseAmount> BaseAmounts => baseAmounts;
    }
    
    [Serializable]
    public sealed class ItemValueItemRarityBalanceData {
        [SerializeField]
        private RarityType itemRarityType;
        [SerializeField]
        private List<CurrencyMultiplier> multipliers = new List<CurrencyMultiplier>();

        public RarityType ItemRarityType => itemRarityType;
        public IReadOnlyList<CurrencyMultiplier> Multipliers => multipliers;
    }
}
