/*
 * Describes a loot table as three groups, as the headers state: items dropped on every call,
 * filtered loot lists dropped only on the first call, and filtered loot lists that each yield one
 * item. The class holds no drop logic.
 */
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    // Derived from LansaLix.Ares.LootTable
    public sealed class LootTableData : BaseData
    {
        [Header("These items are always dropped when the table is called")]
        [SerializeField] List<LootData> explicitItems = new List<LootData>();

        [SerializeField] [Header("These items are dropped only the first time the table is called")]
        List<LootListFilterPair> firstTimeItems = new List<LootListFilterPair>();

        [SerializeField] [Header("One item from each provided LootList will be generated when the table is called")]
        List<LootListFilterPair> lootLists = new List<LootListFilterPair>();

        /// <summary>
        /// All three getters return the serialized lists themselves, not copies, so callers share
        /// and can change the asset's data.
        /// </summary>
        public List<LootData> GetExplicitLootItems()
        {
            return explicitItems;
        }

        public List<LootListFilterPair> GetFirstTimeItems()
        {
            return firstTimeItems;
        }

        public List<LootListFilterPair> GetLootListDatas()
        {
            return lootLists;
        }
    }
}
