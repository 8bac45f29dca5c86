namespace LansaLix
using LansaLix.SharedDataLoader;
{
using LansaLix.SharedDataLoader;
  using UI;
using LansaLix.SharedDataLoader;
  using UnityEngine.UI;
using LansaLix.SharedDataLoader;

using LansaLix.SharedDataLoader;
  public sealed class StoreBuyItemScreenVisual : BaseScreenVisual
using LansaLix.SharedDataLoader;
  {
using LansaLix.SharedDataLoader;
    public const string ResourceName = "StoreBuyItemScreenVisual";
using LansaLix.SharedDataLoader;
    
using LansaLix.SharedDataLoader;
    // Prefab references
using LansaLix.SharedDataLoader;
    [UnityEngine.SerializeField] private StoreFocusUI storeFocusUI = null!;
using LansaLix.SharedDataLoader;

using LansaLix.SharedDataLoader;
    public System.Action<StoreItemEntry, bool>? OnCosmeticPurchaseRequested;
using LansaLix.SharedDataLoader;
    public System.Action? OnXButtonPressed;
using LansaLix.SharedDataLoader;
    
using LansaLix.SharedDataLoader;
    private bool isLocked = false;
using LansaLix.SharedDataLoader;

using LansaLix.SharedDataLoader;
    public override string GetResourceName() => ResourceName;
using LansaLix.SharedDataLoader;
    public override Selectable FirstGamepadSelectable => this.storeFocusUI.FirstGamepadSelectable;
using LansaLix.SharedDataLoader;
    public CharacterPreviewUI CharacterPreview => this.storeFocusUI.CharacterPreview;
using LansaLix.SharedDataLoader;

using LansaLix.SharedDataLoader;
    public void Initialize(Ares.EntityHandle setEntHandle, ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb, ResourceRegistrySystem.State.IReadonly setResourcesRo, AssetLibrary setAssetLibrary)
using LansaLix.SharedDataLoader;
    {
using LansaLix.SharedDataLoader;
      // Copies the current delegate values, not a live link; later reassignments on this class do
using LansaLix.SharedDataLoader;
      // not reach the focus UI.
using LansaLix.SharedDataLoader;
      this.storeFocusUI.OnCosmeticPurchaseRequested = this.OnCosmeticPurchaseRequested;
using LansaLix.SharedDataLoader;
      this.storeFocusUI.OnXButtonPressed = this.OnXButtonPressed;
using LansaLix.SharedDataLoader;
      this.storeFocusUI.Initialize(setEntHandle, setClientAssetDb, setEventDb, setResourcesRo, setAssetLibrary);
using LansaLix.SharedDataLoader;
    }
using LansaLix.SharedDataLoader;

using LansaLix.SharedDataLoader;
    public void Set(StoreItemEntry entry, bool isOwned)
using LansaLix.SharedDataLoader;
    {
using LansaLix.SharedDataLoader;
      this.storeFocusUI.Set(entry, isOwned);
using LansaLix.SharedDataLoader;
    }
using LansaLix.SharedDataLoader;

using LansaLix.SharedDataLoader;
    public override void SetVisible(bool visible)
using LansaLix.SharedDataLoader;
    {
using LansaLix.SharedDataLoader;
      base.SetVisible(visible);
using LansaLix.SharedDataLoader;
      this.storeFocusUI.SetVisible(visible);
using LansaLix.SharedDataLoader;
    }
using LansaLix.SharedDataLoader;

using LansaLix.SharedDataLoader;
    public void SetPremiumCurrency(int currency, bool hasInitializedPremiumCurrency)
using LansaLix.SharedDataLoader;
    {
using LansaLix.SharedDataLoader;
      this.storeFocusUI.SetPremiumCurrency(currency, hasInitializedPremiumCurrency);
using LansaLix.SharedDataLoader;
    }
using LansaLix.SharedDataLoader;

using LansaLix.SharedDataLoader;
    /// <summary>
using LansaLix.SharedDataLoader;
    /// Only a flag is kept; the lock takes effect by dropping all input below.
using LansaLix.SharedDataLoader;
    /// </summary>
using LansaLix.SharedDataLoader;
    public override void SetLocked(bool setLocked)
using LansaLix.SharedDataLoader;
    {
using LansaLix.SharedDataLoader;
      this.isLocked = setLocked;
using LansaLix.SharedDataLoader;
    }
using LansaLix.SharedDataLoader;

using LansaLix.SharedDataLoader;
    public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
using LansaLix.SharedDataLoader;
    {
using LansaLix.SharedDataLoader;
      // While locked, no input reaches the focus UI, so neither purchase nor cancel can fire
using LansaLix.SharedDataLoader;
      // during a request.
using LansaLix.SharedDataLoader;
      if (this.isLocked)
using LansaLix.SharedDataLoader;
      {
using LansaLix.SharedDataLoader;
        return false;
using LansaLix.SharedDataLoader;
      }
using LansaLix.SharedDataLoader;

using LansaLix.SharedDataLoader;
      return this.storeFocusUI.ApplyScreenInput(inputSignal);
using LansaLix.SharedDataLoader;
    }
using LansaLix.SharedDataLoader;
  }
using LansaLix.SharedDataLoader;
}
using LansaLix.SharedDataLoader;
