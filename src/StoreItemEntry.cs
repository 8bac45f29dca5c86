/*
 * Plain data for one store item: a cosmetic or a bundle, its current and original cost, and promo
 * text that defaults to empty.
 */
namespace LansaLix
{
  using Ares.SharedSOs;

  public sealed class StoreItemEntry
  {
    public CosmeticData? cosmeticData;
    public CosmeticBundleData? cosmeticBundleData;
    
    public int currentCost;
    public int originalCost;
    public string promoText = string.Empty;
  }
}
