/*
 * Configures a passive upgrade draft: the choice lists, a first column that can be replaced when a
 * status effect is present, reroll rules and costs, and a pass-and-heal option. Conditional parts
 * store a required status effect as a string id and resolve it through an AssetLibrary passed to
 * each Try method. Each Try method first fills its outputs with defaults and overwrites them only
 * when the id is non-empty and the library finds the StatusEffectData.
 * PassiveUpgradeDraftEntryData and PassiveUpgradeRarityBoost are serializable helpers for an
 * upgrade entry and for a rarity override gated the same way.
 */
using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class PassiveUpgradeDraftData : BaseData
    {
        [SerializeField]
        private bool allowDuplicateDrafting;
        public bool AllowDuplicateDrafting => allowDuplicateDrafting;

        [SerializeField]
        private List<PassiveUpgradeDraftListData> choices = new List<PassiveUpgradeDraftListData>();
        public IReadOnlyList<PassiveUpgradeDraftListData> Choices => choices;

        [SerializeField]
        private List<PassiveUpgradeDraftListData> choicesFirstColumn = new List<PassiveUpgradeDraftListData>();
        public IReadOnlyList<PassiveUpgradeDraftListData> ChoicesFirstColumn => choicesFirstColumn;

        [SerializeField]
        private List<ReplacementPassiveUpgradeDraftListData> choicesFirstColumnReplacements = new List<ReplacementPassiveUpgradeDraftListData>();
        public IReadOnlyList<ReplacementPassiveUpgradeDraftListData> ChoicesFirstColumnReplacements => choicesFirstColumnReplacements;

        [SerializeField]
        private bool allowReroll;
        public bool AllowReroll => allowReroll;

        /// <summary>
        /// An empty id makes TryGetMagicFindIncreaseOnReroll return false, and the field defaults
        /// to the empty string.
        /// </summary>
        [SerializeField, ScriptableObjectToGuid("Magic Find Reroll Increase Required Status Effect Data", typeof(StatusEffectData))]
        private string magicFindRerollIncreaseRequiredStatusEffectDataId = string.Empty;

        [SerializeField]
        private int magicFindIncreaseOnReroll;
        /// <summary>
        /// Succeeds only when the id is set, the increase is above 0 and the library resolves the
        /// id. The checks short-circuit, so the library is queried only after both earlier checks
        /// pass. With an increase of 5 and a resolvable id it returns true with value 5; with an
        /// increase of 0 it returns false and value 0 even if the id resolves.
        /// </summary>
        public bool TryGetMagicFindIncreaseOnReroll(out int value, out StatusEffectData requiredStatusEffect, AssetLibrary assetLibrary)
        {
            bool result = false;
            value = 0;
            requiredStatusEffect = null;

            if (!string.IsNullOrEmpty(magicFindRerollIncreaseRequiredStatusEffectDataId) && magicFindIncreaseOnReroll > 0 && assetLibrary.TryGetData(magicFindRerollIncreaseRequiredStatusEffectDataId, out StatusEffectData requiredStatusEffectData))
            {
                value = magicFindIncreaseOnReroll;
                requiredStatusEffect = requiredStatusEffectData;
                result = true;
            }

            return result;
        }

        [SerializeField]
        private PurchasableDataCurrencyCost baseRerollCurrencyCost = new PurchasableDataCurrencyCost();
        public PurchasableDataCurrencyCost BaseRerollCost => baseRerollCurrencyCost;

        [SerializeField]
        private List<int> costIncrementsPerReroll = new List<int>();
        public IReadOnlyList<int> CostIncrementsPerReroll => costIncrementsPerReroll;

        [SerializeField]
        private bool allowPassAndHeal;
        public bool AllowPassAndHeal => allowPassAndHeal;

        [SerializeField]
        private int healOnPassAmount;
        public int HealOnPassAmount => healOnPassAmount;
    }

    [Serializable]
    public sealed class ReplacementPassiveUpgradeDraftListData
    {
        /// <summary>
        /// On failure value is an empty array rather than null, so callers can iterate it without a
        /// check. On success it is the stored replacements list, handed out as read-only but not
        /// copied.
        /// </summary>
        public bool TryGetReplacement(out IReadOnlyList<PassiveUpgradeDraftListData> value, out StatusEffectData requiredStatusEffect, AssetLibrary assetLibrary)
        {
            bool result = false;
            value = Array.Empty<PassiveUpgradeDraftListData>();
            requiredStatusEffect = null;

            if (!string.IsNullOrEmpty(requiredStatusEffectDataId) && assetLibrary.TryGetData(requiredStatusEffectDataId, out StatusEffectData requiredStatusEffectData))
            {
                value = replacements;
                requiredStatusEffect = requiredStatusEffectData;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// TryGetReplacement treats an empty id, which is the default, as no replacement and
        /// returns false.
        /// </summary>
        [SerializeField, AssertNotNull, ScriptableObjectToGuid("Required Status Effect", typeof(StatusEffectData))]
        private string requiredStatusEffectDataId = string.Empty;

        [SerializeField]
        private List<PassiveUpgradeDraftListData> replacements = new List<PassiveUpgradeDraftListData>();
    }

    [Serializable]
    public sealed class PassiveUpgradeDraftEntryData
    {
        [SerializeField, AssertNotNull]
        private StatusEffectData statusEffectData;
        public StatusEffectData StatusEffectData => statusEffectData;

        [SerializeField]
        private List<StatusEffectData> requiredMatchingStatusEffects = new List<StatusEffectData>();
        public IReadOnlyList<StatusEffectData> RequiredMatchingStatusEffects => requiredMatchingStatusEffects;
    }

    [Serializable]
    public sealed class PassiveUpgradeRarityBoost
    {
        [SerializeField, AssertNotNull, ScriptableObjectToGuid("Required Status Effect", typeof(StatusEffectData))]
        private string requiredStatusEffectDataId = string.Empty;

        [SerializeField]
        private RarityType boostedRarity;

        /// <summary>
        /// Same gating as the replacement lookup above; on failure value is RarityType.None, so
        /// None also serves as the no-boost result.
        /// </summary>
        public bool TryGetReplacement(out RarityType value, out StatusEffectData requiredStatusEffect, AssetLibrary assetLibrary)
        {
            bool result = false;
            value = RarityType.None;
            requiredStatusEffect = null;

            if (!string.IsNullOrEmpty(requiredStatusEffectDataId) && assetLibrary.TryGetData(requiredStatusEffectDataId, out StatusEffectData requiredStatusEffectData))
            {
                value = boostedRarity;
                requiredStatusEffect = requiredStatusEffectData;
                result = true;
            }

            return result;
        }
    }
}
