/*
 * Configures an item draft as a Unity data asset. It lists the choices offered, each drawing from
 * a loot list at a rarity with a ticket multiplier, and sets whether drafting costs currency, how
 * the draft is consumed and the reroll rules. Reroll cost is described by a base cost, a list of
 * per-reroll increments and the GUID of a multiplier stat. The magic-find increase on reroll is
 * handed out only through TryGetMagicFindIncreaseOnReroll.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    public sealed class ItemDraftData : BaseData
    {
        [SerializeField] private bool doesDraftCostCurrency;
        [SerializeField, ScriptableObjectToGuid("Magic Find Reroll Increase Required Status Effect Data", typeof(StatusEffectData))]
        private string magicFindRerollIncreaseRequiredStatusEffectDataId = string.Empty;
        [SerializeField] private PurchasableDataCurrencyCost baseRerollCurrencyCost = new PurchasableDataCurrencyCost();
        [SerializeField, ScriptableObjectToGuid("Reroll Multiplier Stat", typeof(StatData))]
        private string multiplierStatGuid = string.Empty;
        [SerializeField] private List<int> costIncrementsPerReroll = new List<int>();
        [SerializeField] private List<ItemDraftChoice> choices = new List<ItemDraftChoice>();
        [SerializeField] private DraftConsumptionType consumptionType;
        [SerializeField] private bool allowReroll;
        [SerializeField, Tooltip("Will pull items from list regardless of rarity. Used for Drafts with matching LootList count to choices (e.g. Fading Stories).")] private bool ignoreRarityRoll;
        [SerializeField] private int magicFindIncreaseOnReroll;
        [SerializeField] private bool doNotUpgradeRarity;

        public bool DoesDraftCostCurrency => doesDraftCostCurrency;
        /// <summary>
        /// Enumerates the serialized choice list directly, in stored order.
        /// </summary>
        public IEnumerable<ItemDraftChoice> Choices => choices;
        public DraftConsumptionType ConsumptionType => consumptionType;
        public bool AllowReroll => allowReroll;
        public bool IgnoreRarityRoll => ignoreRarityRoll;
        public string MultiplierStatGuid => multiplierStatGuid;

        /// <summary>
        /// Succeeds only when a required status effect id is set, the increase is above zero and
        /// the id resolves through the asset library; otherwise both out values stay at their
        /// defaults.
        /// </summary>
        public bool TryGetMagicFindIncreaseOnReroll(out int value, out StatusEffectData requiredStatusEffect, AssetLibrary assetLibrary)
        {
            bool success = false;
            value = default;
            requiredStatusEffect = default;
            if (!string.IsNullOrEmpty(magicFindRerollIncreaseRequiredStatusEffectDataId) && magicFindIncreaseOnReroll > 0 &&
                assetLibrary.TryGetData(magicFindRerollIncreaseRequiredStatusEffectDataId, out StatusEffectData statusEffect, true))
            {
                value = magicFindIncreaseOnReroll;
                requiredStatusEffect = statusEffect;
                success = true;
            }
            return success;
        }

        public bool DoNotUpgradeRarity => doNotUpgradeRarity;
        public PurchasableDataCurrencyCost BaseRerollCost => baseRerollCurrencyCost;
        /// <summary>
        /// Exposes the serialized list itself, so changes made through it alter the asset's data.
        /// </summary>
        public List<int> CostIncrementsPerReroll => costIncrementsPerReroll;
    }

    [Serializable]
    public class ItemDraftChoice
    {
        [SerializeField] private LootListData lootList;
        [SerializeField] private RarityType rarity;
        /// <summary>
        /// Defaults to Fix.One and is converted from the wrapper on each read.
        /// </summary>
        [SerializeField] private FixWrapper ticketMultiplier = new FixWrapper(Fix.One);

        public LootListData LootList => lootList;
        public RarityType Rarity => rarity;
        public Fix TicketMultiplier => ticketMultiplier.ToFix();
    }
}
