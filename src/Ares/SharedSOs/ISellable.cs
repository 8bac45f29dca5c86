/*
 * Extends IItemable, lists again interfaces IItemable already inherits, and adds sell multipliers
 * and a sellable flag.
 */
namespace LansaLix.Ares.SharedSOs {
public interface ISellable : IItemable, INameable, IDescribeable, IFlavorText, IRarity, IGuid, IAssetAddressIcon {
	System.Collections.Generic.IReadOnlyList<CurrencyMultiplier> SellValueMultipliers { get; }
	bool IsSellable { get; }
}
}
