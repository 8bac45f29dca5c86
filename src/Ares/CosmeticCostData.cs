/*
 * Asset holding one premium-currency price, shared by cosmetics and bundles.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class CosmeticCostData : BaseData, IGuid
    {
        [SerializeField] private int premiumCurrencyCost;
        public int PremiumCurrencyCost => this.premiumCurrencyCost;
    }
}
