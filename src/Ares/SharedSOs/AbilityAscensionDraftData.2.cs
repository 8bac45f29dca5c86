/*
 * Serialized settings for an ascension draft, covering the reroll switch, a base reroll cost with
 * per-reroll increments, and a backup draft, all exposed as read-only getters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs {
    public sealed class AbilityAscensionDraftData : BaseData {
        public bool AllowReroll => allowReroll;

        [SerializeField] bool allowReroll;
        [SerializeField, AssertNotNull] AbilityDraftData backupAbilityDraft;

        [SerializeField] PurchasableDataCurrencyCost baseRerollCurrencyCost = new();
        public PurchasableDataCurrencyCost BaseRerollCost => baseRerollCurrencyCost;
        
        /// <summary>
        /// Exposed as IReadOnlyList, so callers get no add or remove methods through the property.
        /// </summary>
        [SerializeField] List<int> costIncrementsPerReroll = new();
        public IReadOnlyList<int> CostIncrementsPerReroll => costIncrementsPerReroll;
        public AbilityDraftData BackupAbilityDraft => backupAbilityDraft;
    }
}
