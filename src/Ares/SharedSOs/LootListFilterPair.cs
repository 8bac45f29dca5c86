using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// This associates a LootListFilterType with a specific Loot List
    /// </summary>
    [Serializable]
    public class LootListFilterPair
    {
        /// <summary>
        /// Pairs one loot list with one filter type; both default to null or the enum default when
        /// left unset.
        /// </summary>
        [SerializeField] private LootListData lootList = default;
        [SerializeField] private LootFilterType lootFilter = default;

        public LootListData LootList => lootList;
        public LootFilterType LootFilter => lootFilter;
    }

}
