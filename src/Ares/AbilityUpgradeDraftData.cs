/*
 * Configures rerolling for an ability upgrade draft: an allow flag, a base currency cost with
 * per-reroll increments, and an optional magic find bonus per reroll. The bonus applies only
 * together with a required status effect. That effect is stored as a GUID string and resolved on
 * demand through the AssetLibrary passed to TryGetMagicFindIncreaseOnReroll.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class AbilityUpgradeDraftData : BaseData
    {
        public bool AllowReroll => allowReroll;

        public bool TryGetMagicFindIncreaseOnReroll(out int value, out StatusEffectData requiredStatusEffect,AssetLibrary assetLibrary)
        {
            var hasValue = false;
            value = 0;
            requiredStatusEffect = null;
            // The library is consulted only when the GUID is non-empty and the increase is
            // positive. For example, an increase of 3 with a GUID the library resolves returns
            // true with 3 and the effect. An increase of 0, or a GUID it cannot resolve, returns
            // false with 0 and null.
            if (!string.IsNullOrEmpty(magicFindRerollIncreaseRequiredStatusEffectDataId) && magicFindIncreaseOnReroll > 0)
            {
                if (assetLibrary.TryGetData(magicFindRerollIncreaseRequiredStatusEffectDataId,
                        out StatusEffectData requiredStatusEffectData))
                {
                    value = magicFindIncreaseOnReroll;
                    requiredStatusEffect = requiredStatusEffectData;
                    hasValue = true;
                }
            }

            return hasValue;
        }

        public PurchasableDataCurrencyCost BaseRerollCost => baseRerollCurrencyCost;

        public IReadOnlyList<int> CostIncrementsPerReroll => costIncrementsPerReroll;

        [SerializeField] private bool allowReroll = false;

        [SerializeField] private int magicFindIncreaseOnReroll = 0;

        [SerializeField, ScriptableObjectToGuid("Magic Find Reroll Increase Required Status Effect Data", typeof(StatusEffectData))]
        private string magicFindRerollIncreaseRequiredStatusEffectDataId = string.Empty;
        
        [SerializeField] private PurchasableDataCurrencyCost baseRerollCurrencyCost = new();
        [SerializeField] private List<int> costIncrementsPerReroll = new();
    }
}
