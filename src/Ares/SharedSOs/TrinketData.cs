using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// A trinket a player unlocks with trinket currency and equips per class: while equipped its
    /// status effect is on the player and each of its vestige sets counts one set bonus.
    /// </summary>
    [LocTable("SoTrinketDataStringTable")]
    public sealed class TrinketData : BaseData, INameable, IDescribeable
    {
        [SerializeField]
        [Localize(false)]
        private string trinketName = string.Empty;

        [Description]
        [Localize(false)]
        [SerializeField]
        private string description = string.Empty;

        [SerializeField]
        private AssetReferenceSprite assetAddressIcon64;

        [SerializeField]
        private AssetReferenceSprite assetAddressIcon128;

        [SerializeField]
        private AssetReferenceSprite assetAddressIcon256;

        /// <summary>
        /// Work in progress trinkets are left out of drafts, daily challenges and favorites.
        /// </summary>
        [SerializeField]
        private bool isWorkInProgress;

        [SerializeField]
        private int trinketCurrencyCost;

        [ScriptableObjectToGuid("Trinket Status Effect", typeof(StatusEffectData))]
        [SerializeField]
        private string statusEffectDataId = string.Empty;

        /// <summary>
        /// When set, the trinket's numeral shows the stacks of this status effect.
        /// </summary>
        [ScriptableObjectToGuid("Trinket Status Effect Numeral Reference", typeof(StatusEffectData))]
        [SerializeField]
        private string trinketStatusEffectNumeralReferenceGuid = string.Empty;

        [SerializeField]
        private List<VestigeSetData> vestigeSetDatas = new List<VestigeSetData>();

        [SerializeField]
        private List<HelperData> additionalHelperDatas = new List<HelperData>();

        public string NameKey => trinketName;
        public string DescriptionKey => description;
        public string DebugName => $"{nameof(TrinketData)}-{name} ({NameKey} {Guid})";
        public string AssetAddressIcon64 => assetAddressIcon64?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressIcon128 => assetAddressIcon128?.RuntimeKey as string ?? AssetAddressIcon64;
        public string AssetAddressIcon256 => assetAddressIcon256?.RuntimeKey as string ?? AssetAddressIcon128;
        public bool IsWorkInProgress => isWorkInProgress;
        public int TrinketCurrencyCost => trinketCurrencyCost;
        public string TrinketStatusEffectNumeralReferenceGuid => trinketStatusEffectNumeralReferenceGuid;
        public IReadOnlyList<VestigeSetData> VestigeSetDatas => vestigeSetDatas;
        public IReadOnlyList<HelperData> AdditionalHelperDatas => additionalHelperDatas;

        public bool TryGetStatusEffectData(out StatusEffectData statusEffectData, AssetLibrary assetLibrary)
        {
            return assetLibrary.TryGetData(statusEffectDataId, out statusEffectData, false);
        }
    }
}
