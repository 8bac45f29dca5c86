using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Holds one loot entry of one kind; the inspector can fill several fields, but TryGetLoot
    /// reads only the first non-null one.
    /// </summary>
    [Serializable]
    public sealed class LootData
    {
        [SerializeField] private EquipmentData equipmentData = default;
        [SerializeField] private PlainItemData plainItemData = default;
        [SerializeField] private CurrencyData currencyData = default;
        [SerializeField] private HealthPodData healthPodData = default;
        [SerializeField] private LootListData lootListData = default;
        [SerializeField] private QuestRewardLootPackData questRewardLootPackData = default; // Non-guaranteed reward
        [SerializeField] private PlayerRecordLootPackData playerRecordLootPackData = default; // Reward based on player record

        public LootData() { }

        public LootData(EquipmentData setEquipmentData)
        {
            equipmentData = setEquipmentData;
        }

        public LootData(PlainItemData setPlainItemData)
        {
            plainItemData = setPlainItemData;
        }

        /// <summary>
        /// Try to get item related to the LootDropData
        /// 
        /// The member variables of this class are nullable, so only one item ( of any type ) is sent out. 
        /// </summary>
        /// <param name="item">Item that matches the lootDropData</param>
        /// <param name="type">Type of the item</param>
        /// <returns>true if found an item, false otherwise</returns>
        public bool TryGetLoot( out IItemable item, out Type type )
        {
            item = null;
            type = null;

            // The check order sets the priority: equipment, currency, health pod, plain item,
            // quest reward pack, then player record pack. Reordering changes which item wins when
            // several are set.
            if ( equipmentData != null )
            {
                item = equipmentData;
                type = typeof( EquipmentData );
            }
            else if ( currencyData != null )
            {
                item = currencyData;
                type = typeof( CurrencyData );
            }
            else if ( healthPodData != null )
            {
                item = healthPodData;
                type = typeof( HealthPodData );
            }
            else if ( plainItemData != null )
            {
                item = plainItemData;
                type = typeof( PlainItemData );
            }
            else if ( questRewardLootPackData != null )
            {
                item = questRewardLootPackData;
                type = typeof( QuestRewardLootPackData );
            }
            else if ( playerRecordLootPackData != null )
            {
                item = playerRecordLootPackData;
                type = typeof( PlayerRecordLootPackData );
            }

            // With every field null this returns false and both out values stay null.
            return item != null;
        }

        /// <summary>
        /// Try to get a loot list that is related to the LootDropData
        /// 
        /// Only one type of loot type is allowed to be serialized over the other in this class
        /// </summary>
        /// <param name="lootList">populated lootList if exists</param>
        /// <returns>true if found loot list, false otherwise</returns>
        public bool TryGetLootList( out LootListData lootList )
        {
            bool found = false;
            lootList = null;

            // The loot list is read apart from TryGetLoot, so an entry can yield both an item and
            // a list if both are set.
            if ( lootListData != null )
            {
                lootList = lootListData;
                found = true;
            }

            return found;
        }
    }

}
