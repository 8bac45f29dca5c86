/*
 * Thin visual for the buy item screen that hands nearly all work to a StoreFocusUI. It copies the
 * screen's callbacks into the focus UI, forwards entry, visibility and currency updates, and drops
 * all input while locked. The screen locks it while a purchase request is in flight.
 */
namespace LansaLix
{
  using UI;
  using SharedDataLoader;
  using UnityEngine.UI;

  public sealed class StoreBuyItemScreenVisual : BaseScreenVisual
  {
    public const string ResourceName = "StoreBuyItemScreenVisual";
    
    // Prefab references
    [UnityEngine.SerializeField] private StoreFocusUI storeFocusUI = null!;

    /// <summary>
    /// Read only once, in Initialize. A value assigned after that call is not forwarded.
    /// </summary>
    public System.Action<StoreItemEntry, bool>? OnCosmeticPurchaseRequested;
    public System.Action? OnXButtonPressed;
    
    private bool isLocked = false;

    public override string GetResourceName() => ResourceName;
    public override Selectable FirstGamepadSelectable => this.storeFocusUI.FirstGamepadSelectable;
    public CharacterPreviewUI CharacterPreview => this.storeFocusUI.CharacterPreview;

    /// <summary>
    /// Delegates are copied here by value, which is why the screen assigns both callbacks before
    /// calling Initialize.
    /// </summary>
    public void Initialize(Ares.EntityHandle setEntHandle, ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb, ResourceRegistrySystem.State.IReadonly setResourcesRo, AssetLibrary setAssetLibrary)
    {
      this.storeFocusUI.OnCosmeticPurchaseRequested = this.OnCosmeticPurchaseRequested;
      this.storeFocusUI.OnXButtonPressed = this.OnXButtonPressed;
      this.storeFocusUI.Initialize(setEntHandle, setClientAssetDb, setEventDb, setResourcesRo, setAssetLibrary);
    }

    public void Set(StoreItemEntry entry, bool isOwned)
    {
      this.storeFocusUI.Set(entry, isOwned);
    }

    /// <summary>
    /// Applies visibility to both this visual and the focus UI. The focus UI also hides its
    /// character preview.
    /// </summary>
    public override void SetVisible(bool visible)
    {
      base.SetVisible(visible);
      this.storeFocusUI.SetVisible(visible);
    }

    public void SetPremiumCurrency(int currency, bool hasInitializedPremiumCurrency)
    {
      this.storeFocusUI.SetPremiumCurrency(currency, hasInitializedPremiumCurrency);
    }

    /// <summary>
    /// Only records the flag. ApplyScreenInput reads it to block input.
    /// </summary>
    public override void SetLocked(bool setLocked)
    {
      this.isLocked = setLocked;
    }

    public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
    {
      // While locked, every input is refused here, including close input, so the purchase button
      // cannot send a second request.
      if (this.isLocked)
      {
        return false;
      }

      return this.storeFocusUI.ApplyScreenInput(inputSignal);
    }
  }
}
