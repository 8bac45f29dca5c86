/*
 * Holds the reroll settings for an ability-ascension draft as serialized Unity fields exposed
 * read-only. These are whether rerolling is allowed, a base currency cost, a list of per-reroll
 * cost increments, and a backup AbilityDraftData that the AssertNotNull attribute marks as
 * required.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class AbilityAscensionDraftData : BaseData
    {
        [SerializeField] private bool allowReroll;
        [SerializeField] private PurchasableDataCurrencyCost baseRerollCurrencyCost = new PurchasableDataCurrencyCost();
        [SerializeField] private List<int> costIncrementsPerReroll = new List<int>();
        [SerializeField, AssertNotNull] private AbilityDraftData backupAbilityDraft;

        public bool AllowReroll => allowReroll;
        public PurchasableDataCurrencyCost BaseRerollCost => baseRerollCurrencyCost;
        public IReadOnlyList<int> CostIncrementsPerReroll => costIncrementsPerReroll;
        public AbilityDraftData BackupAbilityDraft => backupAbilityDraft;
    }
}
