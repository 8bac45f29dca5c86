/*
 * Groups three kinds of loot content for a table: plain LootData items and two lists of
 * LootListFilterPair entries, each reached through its own getter method.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using LansaLix.Utility;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class LootTableData : BaseData
    {
        [SerializeField, Header("These items are always dropped when the table is called")]
        private List<LootData> explicitItems = new List<LootData>();
        /// <summary>
        /// Each getter returns the stored list itself, not a copy, so a caller's changes alter the
        /// asset's data; the lists start empty rather than null.
        /// </summary>
        public List<LootData> GetExplicitLootItems()
        {
            return explicitItems;
        }

        [SerializeField, Header("These items are dropped only the first time the table is called")]
        private List<LootListFilterPair> firstTimeItems = new List<LootListFilterPair>();
        public List<LootListFilterPair> GetFirstTimeItems()
        {
            return firstTimeItems;
        }

        [SerializeField, Header("One item from each provided LootList will be generated when the table is called")]
        private List<LootListFilterPair> lootLists = new List<LootListFilterPair>();
        public List<LootListFilterPair> GetLootListDatas()
        {
            return lootLists;
        }
    }
}
