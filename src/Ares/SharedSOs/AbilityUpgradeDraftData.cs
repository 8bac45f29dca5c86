/*
 * Configures rerolls for an ability upgrade draft: whether they are allowed, their base currency
 * cost with per-reroll increments, and an optional magic find increase per reroll that is gated on
 * a status effect stored by GUID.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

public sealed class AbilityUpgradeDraftData : BaseData
{
    [SerializeField]
    private bool allowReroll;

    [SerializeField]
    [ScriptableObjectToGuid("Magic Find Reroll Increase Required Status Effect Data", typeof(StatusEffectData))]
    private string magicFindRerollIncreaseRequiredStatusEffectDataId = string.Empty;

    [SerializeField]
    private int magicFindIncreaseOnReroll;

    [SerializeField]
    private PurchasableDataCurrencyCost baseRerollCurrencyCost = new PurchasableDataCurrencyCost();

    [SerializeField]
    private List<int> costIncrementsPerReroll = new List<int>();

    public bool AllowReroll => allowReroll;

    /// <summary>
    /// Reports the increase only when the GUID is non-empty, the amount is positive and the asset
    /// library resolves the GUID to a StatusEffectData. Otherwise it returns false with 0 and null.
    /// The checks short-circuit, so the library is not queried when either earlier test fails.
    /// Example: amount 0 with a valid GUID returns false.
    /// </summary>
    public bool TryGetMagicFindIncreaseOnReroll(out int value, out StatusEffectData requiredStatusEffect, AssetLibrary assetLibrary)
    {
        bool result = false;
        value = 0;
        requiredStatusEffect = null;
        StatusEffectData data;
        if (!string.IsNullOrEmpty(magicFindRerollIncreaseRequiredStatusEffectDataId) && magicFindIncreaseOnReroll > 0 && assetLibrary.TryGetData<StatusEffectData>(magicFindRerollIncreaseRequiredStatusEffectDataId, out data, true))
        {
            value = magicFindIncreaseOnReroll;
            requiredStatusEffect = data;
            result = true;
        }

        return result;
    }

    public PurchasableDataCurrencyCost BaseRerollCost => baseRerollCurrencyCost;

    public IReadOnlyList<int> CostIncrementsPerReroll => costIncrementsPerReroll;
}
