/*
 * Configures a passive upgrade draft: the choice lists, first-column choices with replacement
 * lists gated on status effects, rerolls with a base cost, cost increments per reroll and an
 * optional magic-find increase, and a pass-and-heal option. Status effects are stored as ID
 * strings and resolved only on request, through an AssetLibrary that the caller passes to the Try
 * methods. Both Try methods set defaults first. They fill their outputs and return true only when
 * the ID is non-empty and resolves to a StatusEffectData.
 */
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Ties a set of replacement draft lists to the status effect they require.
    /// </summary>
    [Serializable]
    public sealed class ReplacementPassiveUpgradeDraftListData
    {
        [AssertNotNull]
        [ScriptableObjectToGuid("Required Status Effect", typeof(StatusEffectData))]
        [SerializeField] string  requiredStatusEffectDataId = string.Empty;
        [SerializeField] List<PassiveUpgradeDraftListData> replacements = new List<PassiveUpgradeDraftListData>();

        /// <summary>
        /// An empty ID or a failed lookup leaves value as an empty array and the effect as null. On
        /// success, value is the serialized replacements list itself.
        /// </summary>
        public bool TryGetReplacement(out IReadOnlyList<PassiveUpgradeDraftListData> value, out StatusEffectData requiredStatusEffect, AssetLibrary assetLibrary)
        {
            var result = false;
            value = Array.Empty<PassiveUpgradeDraftListData>();
            requiredStatusEffect = null;

            if (!string.IsNullOrEmpty(requiredStatusEffectDataId))
            {
                if (assetLibrary.TryGetData(requiredStatusEffectDataId, out StatusEffectData so))
                {
                    value = replacements;
                    requiredStatusEffect = so;
                    result = true;
                }
            }
            
            return result;
        }
    }

    // Derived from data-ares passive upgrade data in dataDefinition workbook
    public sealed class PassiveUpgradeDraftData : BaseData
    {
        [SerializeField] bool allowDuplicateDrafting;

        [SerializeField] List<PassiveUpgradeDraftListData> choices = new List<PassiveUpgradeDraftListData>();
        [SerializeField] List<PassiveUpgradeDraftListData> choicesFirstColumn = new List<PassiveUpgradeDraftListData>();
        [SerializeField] List<ReplacementPassiveUpgradeDraftListData> choicesFirstColumnReplacements = new List<ReplacementPassiveUpgradeDraftListData>();

        [SerializeField] bool allowReroll;
        [ScriptableObjectToGuid("Magic Find Reroll Increase Required Status Effect Data", typeof(StatusEffectData))]
        [SerializeField] string magicFindRerollIncreaseRequiredStatusEffectDataId = string.Empty;
        [SerializeField] PurchasableDataCurrencyCost baseRerollCurrencyCost = new PurchasableDataCurrencyCost();

        [SerializeField] List<int> costIncrementsPerReroll = new List<int>();
        [SerializeField] int magicFindIncreaseOnReroll;

        [SerializeField] bool   allowPassAndHeal;
        [SerializeField] int    healOnPassAmount;

        public bool AllowDuplicateDrafting => allowDuplicateDrafting;
        public IReadOnlyList<PassiveUpgradeDraftListData> Choices => choices;
        public IReadOnlyList<PassiveUpgradeDraftListData> ChoicesFirstColumn => choicesFirstColumn;
        public IReadOnlyList<ReplacementPassiveUpgradeDraftListData> ChoicesFirstColumnReplacements => choicesFirstColumnReplacements;
        
        public bool AllowReroll => allowReroll;
        /// <summary>
        /// Also requires magicFindIncreaseOnReroll to be above zero, so 0 or a negative amount
        /// returns false without querying the library. For example, a set ID, an amount of 5 and an
        /// effect that is found give a value of 5.
        /// </summary>
        public bool TryGetMagicFindIncreaseOnReroll(out int value, out StatusEffectData requiredStatusEffect, AssetLibrary assetLibrary)
        {
            var result = false;
            value = 0;
            requiredStatusEffect = null;
            if (!string.IsNullOrEmpty(magicFindRerollIncreaseRequiredStatusEffectDataId) && magicFindIncreaseOnReroll > 0)
            {
                if (assetLibrary.TryGetData(magicFindRerollIncreaseRequiredStatusEffectDataId, out StatusEffectData so))
                {
                    value = magicFindIncreaseOnReroll;
                    requiredStatusEffect = so;
                    result = true;
                }
            }
            return result;
        }
        
        public PurchasableDataCurrencyCost  BaseRerollCost => baseRerollCurrencyCost;
        public IReadOnlyList<int>           CostIncrementsPerReroll => costIncrementsPerReroll;

        public bool AllowPassAndHeal => allowPassAndHeal;
        public int HealOnPassAmount => healOnPassAmount;
    }
}
