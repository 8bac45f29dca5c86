/*
 * Pairs a list of loot ticket rewards with two filters: the status effects and the player record
 * conditions that all must hold.
 */
using LansaLix.SharedDataLoader;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class LootListData : BaseData
    {
        // -- Filter --
        [SerializeField] List<StatusEffectData>    requireAllStatusEffectsFilter    = new List<StatusEffectData>();
        [SerializeField] List<PlayerRecordCondition>  requireAllPlayerRecordConditions = new List<PlayerRecordCondition>();

        // -- Rewards --
        [SerializeField] List<LootTicketData> lootTickets = new List<LootTicketData>();

        public IReadOnlyList<StatusEffectData>   RequireAllStatusEffectsFilter    { get => requireAllStatusEffectsFilter; }
        public IReadOnlyList<PlayerRecordCondition> RequireAllPlayerRecordConditions { get => requireAllPlayerRecordConditions; }
        /// <summary>
        /// Unlike the two filters, which are exposed as read-only views, LootTickets returns the
        /// serialized list itself, so changes to it alter this asset's data.
        /// </summary>
        public List<LootTicketData> LootTickets { get => lootTickets; }
    }
}
