/*
 * Groups loot items and abilities in one asset and exposes both as read-only views of the
 * serialized lists rather than copies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class CollectionListData : BaseData
    {
        [SerializeField]
        private List<LootData> items = new List<LootData>();
        [SerializeField]
        private List<AbilityData> abilities = new List<AbilityData>();

        public IReadOnlyList<LootData> Items => items;
        public IReadOnlyList<AbilityData> Abilities => abilities;
    }
}
