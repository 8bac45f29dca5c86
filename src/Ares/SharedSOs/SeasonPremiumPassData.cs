/*
 * Premium pass asset with a localized notification name from UIStaticStringTable, 128 and 256 icon
 * addressables and a premium currency cost. Icon properties return the RuntimeKey string, or empty
 * when unset.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares.SharedSOs
{
    [LocTable("UIStaticStringTable")]
    public sealed class SeasonPremiumPassData : BaseData, INameable
    {
        [Localize(true)]
        [SerializeField]
        private string notificationDisplayName = string.Empty;

        [SerializeField]
        private AssetReferenceSprite assetAddressIcon128 = null;

        [SerializeField]
        private AssetReferenceSprite assetAddressIcon256 = null;

        [SerializeField]
        private int premiumCurrencyCost = 0;

        public string NameKey => notificationDisplayName;

        public string AssetAddressIcon128 => assetAddressIcon128?.RuntimeKey as string ?? string.Empty;

        public string AssetAddressIcon256 => assetAddressIcon256?.RuntimeKey as string ?? string.Empty;

        public int PremiumCurrencyCost => premiumCurrencyCost;
    }
}
