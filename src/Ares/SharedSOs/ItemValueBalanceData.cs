/*
 * Holds three inspector-edited tables that feed item sell values: base amounts per equipment type,
 * multipliers per rarity, and multipliers per item level. Each property hands out the same list
 * instance typed as IReadOnlyList, so callers see later edits to the serialized data but cannot
 * add or remove entries through it.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class ItemValueBalanceData
    {
        [SerializeField] private List<ItemValueEquipmentTypeBalanceData> sellValueEquipmentTypeBaseAmounts = new List<ItemValueEquipmentTypeBalanceData>();
        [SerializeField] private List<ItemValueItemRarityBalanceData> sellValueItemRarityMultipliers = new List<ItemValueItemRarityBalanceData>();
        [SerializeField] private List<CurrencyMultiplier> sellValueItemLevelMultipliers = new List<CurrencyMultiplier>();

        public IReadOnlyList<ItemValueEquipmentTypeBalanceData> SellValueEquipmentTypeBaseAmounts => sellValueEquipmentTypeBaseAmounts;
        public IReadOnlyList<ItemValueItemRarityBalanceData> SellValueItemRarityMultipliers => sellValueItemRarityMultipliers;
        public IReadOnlyList<CurrencyMultiplier> SellValueItemLevelMultipliers => sellValueItemLevelMultipliers;
    }
}
