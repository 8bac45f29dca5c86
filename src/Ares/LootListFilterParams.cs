/*
 * Filter inputs for sorted item lookups, bundled in one struct; slots is a List reference, so
 * every copy of the struct shares the same list.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
    /// <summary>
    /// parameters passed to IGetItemsProvider.GetItemsSorted
    /// </summary>
    public struct LootListFilterParams
    {
        public EntityHandle playerEntityHandle;
        public CharacterClassType characterClass;
        public RarityType rarity;
        public List<EquipmentType> slots;
        public int challengeRating;
        public WorldEngine.IReadonly worldEngineRo;
        public WorldState.IReadonly worldStateRo;
		public SharedDataLoader.AssetLibrary assetLibrary;
    }
}
