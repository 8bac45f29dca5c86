/*
 * Holds inspector-set overrides for an ability's name, description and art, and implements the
 * naming, description, GUID and rarity interfaces. The GUID and rarity are not authored here. They
 * are copied from an AbilityData by SetRarityAndGuid, so that call must come before Guid or Rarity
 * is read.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares
{
    [Serializable]
    public class AbilityDataVisualStateOverride : IDescribeable, INameable, IGuid, IRarity
    {
        [SerializeField, Localize(false)]
        private string abilityNameOverride = string.Empty;

        [SerializeField, Description, Localize(false)]
        private string descriptionOverride = string.Empty;

        [SerializeField]
        private AssetReferenceSprite assetAddressArtOverride;

        [SerializeField]
        private AssetReferenceSprite assetAddressArtLargeOverride;

        /// <summary>
        /// The attribute ties this string to a StatusEffectData; the string is returned unchanged
        /// by OverrideRequiredStatusEffect.
        /// </summary>
        [SerializeField, ScriptableObjectToGuid(typeof(StatusEffectData))]
        private string overrideRequiredStatusEffect;

        /// <summary>
        /// This field and the next lack SerializeField and are private, so Unity does not save
        /// them. They hold an empty string and the default rarity until SetRarityAndGuid runs.
        /// </summary>
        private string id = string.Empty;
        private RarityType rarity;

        public void SetRarityAndGuid(AbilityData abilityData)
        {
            rarity = abilityData.Rarity;
            id = abilityData.Guid;
        }

        public string NameKey => abilityNameOverride;
        public string DescriptionKey => descriptionOverride;
        /// <summary>
        /// Returns an empty string when no reference is set or when its RuntimeKey is not a string.
        /// </summary>
        public string AssetAddressIconOverride => assetAddressArtOverride?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressIconLargeOverride => assetAddressArtLargeOverride?.RuntimeKey as string ?? string.Empty;
        public string OverrideRequiredStatusEffect => overrideRequiredStatusEffect;
        public string Guid => id;
        public RarityType Rarity => rarity;
    }
}
