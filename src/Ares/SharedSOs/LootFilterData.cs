/*
 * Holds ticket counts for each rarity, from common to legendary, and a list of allowed equipment
 * types. The equipment types are serialized through a wrapper and unwrapped when read.
 */
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    // Derived from LootTicketData LootTicketTable.Rows.Filter
    public sealed class LootFilterData : BaseData
    {
        // -- Tickets --
        [SerializeField] int commonTickets;
        [SerializeField] int uncommonTickets;
        [SerializeField] int rareTickets;
        [SerializeField] int epicTickets;
        [SerializeField] int legendaryTickets;

        // -- Filter --
        [SerializeField] List<EquipmentTypeWrapper> slotFilter = new List<EquipmentTypeWrapper>();

        public int CommonTickets => commonTickets;
        public int UncommonTickets => uncommonTickets;
        public int RareTickets => rareTickets;
        public int EpicTickets => epicTickets;
        public int LegendaryTickets => legendaryTickets;
        /// <summary>
        /// Builds a new list on every read by copying each wrapper's equipmentType in order.
        /// Changing the returned list does not change the asset, and an empty slotFilter gives an
        /// empty list.
        /// </summary>
        public List<EquipmentType> SlotFilter
        {
            get
            {
                List<EquipmentType> equipmentTypes = new List<EquipmentType>();
                foreach (var slot in slotFilter)
                {
                    equipmentTypes.Add(slot.equipmentType);
                }
                return equipmentTypes;
            }
        }
    }
}
