/*
 * Describes one ability upgrade as a wrapper around a status effect. Its name key, description key
 * and both icon addresses are read from that status effect rather than stored here. The class adds
 * its own rarity, an optional status effect required to unlock it, and a duplicates flag. Each of
 * these has a setter routed through EditorOnlySetter.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares
{
    public class AbilityUpgradeData : BaseData, INameable, IDescribeable, IRarity, IAssetAddressIcon,
        IAssetAddressIconLarge
    {
        public StatusEffectData StatusEffect
        {
            set => EditorOnlySetter.Set(ref statusEffect, value);
            get => statusEffect;
        }

        public RarityType Rarity
        {
            set => EditorOnlySetter.Set(ref rarity, value);
            get => rarity;
        }

        public StatusEffectData StatusEffectRequiredToUnlock
        {
            set => EditorOnlySetter.Set(ref statusEffectRequiredToUnlock, value);
            get => statusEffectRequiredToUnlock;
        }

        public bool AllowDuplicates
        {
            set => EditorOnlySetter.Set(ref allowDuplicates, value);
            get => allowDuplicates;
        }

        /// <summary>
        /// When the status effect is unset, these four getters return an empty string instead of
        /// throwing. As a result, DebugName still formats for a misconfigured asset.
        /// </summary>
        public string NameKey => statusEffect != null ? this.statusEffect.NameKey : string.Empty;

        // Eventually we want to create localized data from the game, but using debug for now
        public string DebugName => $"AbilityUpgradeData-{base.name} ({NameKey} {Guid})";

        public string DescriptionKey => statusEffect != null ? this.statusEffect.DescriptionKey : string.Empty;

        public string AssetAddressIcon => statusEffect != null ? this.statusEffect.AssetAddressIcon : string.Empty;
        public string AssetAddressIconLarge => statusEffect != null ? this.statusEffect.AssetAddressIconLarge : string.Empty;

        [SerializeField, AssertNotNull] private StatusEffectData statusEffect;
        [SerializeField] private RarityType rarity;
        [SerializeField] private StatusEffectData statusEffectRequiredToUnlock;

        [SerializeField] private bool allowDuplicates = false;
    }
}
