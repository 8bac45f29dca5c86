using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Holds one premium price. Cosmetics and bundles reference this asset, so several items may
    /// share one price.
    /// </summary>
    public sealed class CosmeticCostData : BaseData, IGuid
    {
        /// <summary>
        /// used for all cosmetics cost (individual cosmetics, or bundles)
        /// </summary>
        public int PremiumCurrencyCost { get { return premiumCurrencyCost; } }
		
        [SerializeField] private int premiumCurrencyCost;
    }
}
