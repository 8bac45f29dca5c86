/*
 * Holds inspector-set settings for an ability draft: whether rerolls are allowed, a base reroll
 * currency cost, a list of per-reroll cost increments, and the draft's choices. Every member is a
 * serialized field exposed read-only. Nothing here computes a reroll price or picks abilities.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class AbilityDraftData : BaseData
    {
        public bool AllowReroll => allowReroll;

        public PurchasableDataCurrencyCost BaseRerollCost => baseRerollCurrencyCost;

        public IReadOnlyList<int> CostIncrementsPerReroll => costIncrementsPerReroll;

        public IReadOnlyList<AbilityDraftChoice> Choices => choices;

        [SerializeField] private bool allowReroll = false;
        [SerializeField] private PurchasableDataCurrencyCost baseRerollCurrencyCost = new();
        [SerializeField] private List<int> costIncrementsPerReroll = new();
        [SerializeField] private List<AbilityDraftChoice> choices = new();
    }

    /// <summary>
    /// Each choice pairs an ability list with a rarity, a list of integer slot choices and a filter
    /// type, all plain serialized values.
    /// </summary>
    [System.Serializable]
    public class AbilityDraftChoice
    {
        public AbilityListData AbilityList => abilityList;

        public RarityType Rarity => rarity;

        public IReadOnlyList<int> SlotChoices => slotChoices;
        public AbilityDraftFilterType AbilityDraftFilter => abilityDraftFilter;

        [SerializeField] private AbilityListData abilityList;
        [SerializeField] private RarityType rarity;
        [SerializeField] private List<int> slotChoices = new();
        [SerializeField] private AbilityDraftFilterType abilityDraftFilter;
    }
}
