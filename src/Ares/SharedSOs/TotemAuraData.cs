using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// An aura of a totem: the status effect it keeps on the units in range whose alignment to the
    /// totem's creator matches TeamAlignment.
    /// </summary>
    [LocTable("SoTotemAuraDataStringTable")]
    public sealed class TotemAuraData : BaseData, INameable, IDescribeable, IAssetAddressIcon
    {
        [SerializeField]
        [Localize(false)]
        private string auraName = string.Empty;

        [Description]
        [Localize(false)]
        [SerializeField]
        private string description = string.Empty;

        [SerializeField]
        private AssetReferenceSprite assetAddressIcon;

        [SerializeField]
        private AssetReference assetAddressTotemAuraFx;

        [SerializeField]
        private StatusEffectData statusEffect;

        [SerializeField]
        private TeamAlignment teamAlignment = TeamAlignment.Friendly;

        /// <summary>
        /// When set, the aura is active only while the totem's creator has a stack of this status
        /// effect.
        /// </summary>
        [SerializeField]
        private StatusEffectData unlockedByStatusEffect;

        [SerializeField]
        private bool useCounterBacking;

        public string NameKey => auraName;
        public string DescriptionKey => description;
        public string DebugName => $"{nameof(TotemAuraData)}-{name} ({NameKey} {Guid})";
        public string AssetAddressIcon => assetAddressIcon?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressTotemAuraFx => assetAddressTotemAuraFx?.RuntimeKey as string ?? string.Empty;
        public StatusEffectData StatusEffect => statusEffect;
        public TeamAlignment TeamAlignment => teamAlignment;
        public bool UseCounterBacking => useCounterBacking;

        public bool TryGetUnlockedByStatusEffect(out StatusEffectData statusEffectData)
        {
            statusEffectData = unlockedByStatusEffect;
            return statusEffectData != null;
        }
    }
}
