/*
 * A premium pass asset with a localized display name, two icon sizes and a premium currency cost.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace LansaLix.Ares
{
    [LocTable("UIStaticStringTable")]
    public sealed class SeasonPremiumPassData : BaseData, INameable
    {
        public string NameKey => notificationDisplayName;
        
        /// <summary>
        /// This and the next property return an empty string when the sprite reference is unset or
        /// its key is not a string.
        /// </summary>
        public string AssetAddressIcon128 => assetAddressIcon128?.RuntimeKey as string ?? string.Empty;
        public string AssetAddressIcon256 => assetAddressIcon256?.RuntimeKey as string ?? string.Empty;
        
        public int PremiumCurrencyCost => premiumCurrencyCost;

        [SerializeField, Localize(true)] private string notificationDisplayName   = string.Empty;
        [SerializeField] private AssetReferenceSprite assetAddressIcon128;
        [SerializeField] private AssetReferenceSprite assetAddressIcon256;

        /// <summary>
        /// Defaults to 0 when not set in the inspector.
        /// </summary>
        [SerializeField] private int premiumCurrencyCost = 0;
    }
}
