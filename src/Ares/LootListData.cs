/*
 * Describes one loot list: the status effects and player record conditions it requires, and the
 * loot tickets it holds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class LootListData : BaseData
    {
        [SerializeField]
        private List<StatusEffectData> requireAllStatusEffectsFilter = new List<StatusEffectData>();
        public IReadOnlyList<StatusEffectData> RequireAllStatusEffectsFilter => requireAllStatusEffectsFilter;
        [SerializeField]
        private List<PlayerRecordCondition> requireAllPlayerRecordConditions = new List<PlayerRecordCondition>();
        public IReadOnlyList<PlayerRecordCondition> RequireAllPlayerRecordConditions => requireAllPlayerRecordConditions;
        [SerializeField]
        private List<LootTicketData> lootTickets = new List<LootTicketData>();
        /// <summary>
        /// Unlike the two filters above, which are exposed as IReadOnlyList, this returns the live
        /// List, so callers can add or remove tickets in the asset itself.
        /// </summary>
        public List<LootTicketData> LootTickets => lootTickets;
    }
}
