/*
 * Stores ticket counts for five rarities, one int each, and a list of equipment slot types used as
 * a slot filter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class LootFilterData : BaseData
    {
        [SerializeField]
        private int commonTickets;
        public int CommonTickets => commonTickets;
        [SerializeField]
        private int uncommonTickets;
        public int UncommonTickets => uncommonTickets;
        [SerializeField]
        private int rareTickets;
        public int RareTickets => rareTickets;
        [SerializeField]
        private int epicTickets;
        public int EpicTickets => epicTickets;
        [SerializeField]
        private int legendaryTickets;
        public int LegendaryTickets => legendaryTickets;
        [SerializeField]
        private List<EquipmentTypeWrapper> slotFilter = new List<EquipmentTypeWrapper>();
        /// <summary>
        /// Builds a new List&lt;EquipmentType&gt; from the wrappers on every access, so each read
        /// allocates and edits to the returned list never reach slotFilter; an empty filter yields
        /// an empty list.
        /// </summary>
        public List<EquipmentType> SlotFilter => slotFilter.Select(wrapper => wrapper.equipmentType).ToList();
    }
}
