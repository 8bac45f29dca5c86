/*
 * Configuration asset for one item draft: whether it costs currency, how it is consumed, whether
 * and at what cost it can be rerolled, and its list of choices, each drawing from a loot list at a
 * rarity with a ticket multiplier. Most values are exposed through getter-only properties, but
 * CostIncrementsPerReroll returns the stored List itself, so changes to it change the asset's
 * data.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
	public sealed class ItemDraftData : BaseData
	{
	    [SerializeField]
	    bool doesDraftCostCurrency;
	    [SerializeField]
	    DraftConsumptionType consumptionType;
	    [SerializeField]
	    bool allowReroll;
	    [Tooltip("Will pull items from list regardless of rarity. Used for Drafts with matching LootList count to choices (e.g. Fading Stories).")]
	    [SerializeField]
	    bool ignoreRarityRoll = false;
	    [SerializeField, ScriptableObjectToGuid("Reroll Multiplier Stat", typeof(StatData))]
	    string multiplierStatGuid = string.Empty;
	    [SerializeField, ScriptableObjectToGuid("Magic Find Reroll Increase Required Status Effect Data", typeof(StatusEffectData))]
	    string magicFindRerollIncreaseRequiredStatusEffectDataId = string.Empty;
	    [SerializeField]
	    int magicFindIncreaseOnReroll = 0;
	    [SerializeField]
	    bool doNotUpgradeRarity = false;
	    [SerializeField]
	    PurchasableDataCurrencyCost baseRerollCurrencyCost = new PurchasableDataCurrencyCost();
	    [SerializeField]
	    List<int> costIncrementsPerReroll = new List<int>();
	    [SerializeField]
	    List<ItemDraftChoice> choices = new List<ItemDraftChoice>();

	    public bool DoesDraftCostCurrency => doesDraftCostCurrency;
	    public IEnumerable<ItemDraftChoice> Choices => choices;
	    public DraftConsumptionType ConsumptionType => consumptionType;
	    public bool AllowReroll => allowReroll;
	    public bool IgnoreRarityRoll => ignoreRarityRoll;
	    public string MultiplierStatGuid => multiplierStatGuid;

	    public bool TryGetMagicFindIncreaseOnReroll(out int value, out StatusEffectData requiredStatusEffect, AssetLibrary assetLibrary)
	    {
	        bool success = false;
	        value = 0;
	        requiredStatusEffect = null;
	        // Succeeds only when a required status effect id is set, the increase is positive and
	        // the id resolves in assetLibrary; otherwise value stays 0 and requiredStatusEffect
	        // null, e.g. an increase of 0 returns false even when an effect is set.
	        if (!String.IsNullOrEmpty(magicFindRerollIncreaseRequiredStatusEffectDataId) && magicFindIncreaseOnReroll > 0 &&
	            assetLibrary.TryGetData(magicFindRerollIncreaseRequiredStatusEffectDataId, out StatusEffectData effect))
	        {
	            value = magicFindIncreaseOnReroll;
	            requiredStatusEffect = effect;
	            success = true;
	        }
	        return success;
	    }
	    public bool DoNotUpgradeRarity => doNotUpgradeRarity;
	    public PurchasableDataCurrencyCost BaseRerollCost => baseRerollCurrencyCost;
	    public List<int> CostIncrementsPerReroll => costIncrementsPerReroll;

	}

	[Serializable]
	public class ItemDraftChoice
	{
	    [SerializeField]
	    LootListData lootList;
	    [SerializeField]
	    RarityType rarity;
	    /// <summary>
	    /// Defaults to Fix.One, a multiplier of one.
	    /// </summary>
	    [SerializeField]
	    FixWrapper ticketMultiplier = new FixWrapper(Fix.One);

	    public LootListData LootList => lootList;
	    public RarityType Rarity => rarity;
	    /// <summary>
	    /// Converted from the serialized FixWrapper on each read.
	    /// </summary>
	    public Fix TicketMultiplier => ticketMultiplier.ToFix();
	}
}
