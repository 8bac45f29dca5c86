/*
 * Sellable contract: the inherited identity and display interfaces plus a sellable flag and
 * read-only sell multipliers.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public interface ISellable : IItemable, INameable, IDescribeable, IFlavorText, IRarity, IGuid, IAssetAddressIcon
    {
        IReadOnlyList<CurrencyMultiplier> SellValueMultipliers { get; }
        bool IsSellable { get; }
    }
}
