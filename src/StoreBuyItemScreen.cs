/*
 * Drives the store buy item popup. EventOpenStoreBuyItemScreen opens it, raises the screen-open
 * and gamepad-layer events, and fills the visual with the entry. A purchase locks the visual,
 * sends BuyCosmeticItem, and adds a loading wait that holds until the result callback sets
 * `requestDone`. A successful result closes the screen, reports the obtained cosmetic and
 * refreshes currency. Every update pushes currency only when it changes and refreshes the
 * character preview.
 */
namespace LansaLix
{
  using Ares;
  using Ares.Networking;
  using EcsEventSystem;
  using SharedDataLoader;

  [ScreenName(ScreenName.StoreBuyItem)]
  public sealed class StoreBuyItemScreen : BaseScreen<StoreBuyItemScreenVisual, StoreBuyItemScreen.Components>
  {
    /// <summary>
    /// The last currency hash pushed to the visual. It starts at -1, and the update loop compares
    /// against it just as the level pass store screen does.
    /// </summary>
    private int lastPremiumCurrencyHash = -1;
    public override ScreenName GetScreenName() => ScreenName.StoreBuyItem;
    public override string GetVisualResourceName() => StoreBuyItemScreenVisual.ResourceName;
    protected override SystemId EventSystemId => SystemId.StoreBuyItemScreen;

    protected override void InitializeInternal(Components comps, IScreenOpenParams? screenParams = null)
    {
      EventHandlers.Subscribe<EventOpenStoreBuyItemScreen>(comps.events, this.HandleEventOpenStoreBuyItemScreen);
    }

    protected override void OnRegisterVisual(StoreBuyItemScreenVisual visual, Components comps)
    {
      this.screenStateHelper.SetMustClose();
      
      // Closing is a pair of events: the screen close and removal of the gamepad UI layer added
      // when the screen opened.
      visual.OnXButtonPressed = () =>
      {
        this.AddCallback(c =>
        {
          c.events.AddEvent(EventScreenClose.Create(this.GetScreenName()));
          c.events.AddEvent(EventGamepadUILayerRemoved.Create());
        });
      };

      visual.OnCosmeticPurchaseRequested = (entry, isAffordable) =>
      {
        this.screenStateHelper.Lock(visual); //Calling Lock is required, as the request takes a while to finish depending on network,
                                             // don't want people to click on this multiple times and send po
        this.AddCallback(d =>
        {
          // An unaffordable request makes no network call. It only undoes the lock taken above.
          if (!isAffordable)
          {
            this.screenStateHelper.Unlock(visual);
            return;
          }
          
          // The single cosmetic's Guid wins over the bundle's. If neither exists, the result is
          // empty and no request is sent.
          var cosmeticDataId = entry.cosmeticData?.Guid ?? entry.cosmeticBundleData?.Guid ?? string.Empty;
          if (!string.IsNullOrEmpty(cosmeticDataId))
          {
            // Shared by the result callback and the wait predicate below. The loading wait stays
            // open until the deferred success or failure work sets it.
            var requestDone = false;
            NetworkSystem.BuyCosmeticItem(d.playerAccount.PlayerId, cosmeticDataId, d.network,
              result =>
              {
                // Unlocks as soon as any result arrives, successful or not, before the deferred
                // work runs.
                this.screenStateHelper.Unlock(visual);
                this.AddCallback(c =>
                {
                  requestDone = true;
                  if (result.Success)
                  {
                    // This reuses the close path, so the screen-close and layer-removal events are
                    // queued before the notify and refresh events.
                    visual.OnXButtonPressed?.Invoke(); //will always close screen
                    c.events.AddEvent(EventNotifyObtainedCosmeticDatas.Create(cosmeticDataId));
                    c.events.AddEvent(EventRefreshPremiumCurrency.Create(false));
                  }
                });
              });

            d.screens.LoadingWaits.AddWait(new WaitForPredicate("OnStartCosmeticPurchase", _ =>
            {
              return requestDone;
            }));
          }
        });
      };

      // Must come after both callbacks are assigned. Initialize copies the current delegate values
      // into StoreFocusUI, so callbacks assigned later would not reach it.
      visual.Initialize(comps.networkRo.LocalEntityHandle, comps.clientAssetDb, comps.events.GetEventDB(), comps.resources, comps.assetLibrary);
      visual.SetPremiumCurrency(comps.networkRo.PremiumCurrency, comps.networkRo.HasSuccessfullyQueriedPremiumCurrency);
    }

    protected override void UpdateInternalWithVisual(StoreBuyItemScreenVisual visual, Components comps)
    {
      if (!this.StandardUpdateWithVisual(visual, comps))
      {
        return;
      }
      
      var premiumCurrencyHash = new VerifyHash(null, null);
      premiumCurrencyHash.Advance(comps.networkRo.PremiumCurrency);
      premiumCurrencyHash.Advance(comps.networkRo.HasSuccessfullyQueriedPremiumCurrency ? 1 : 0);
      
      if (this.lastPremiumCurrencyHash != premiumCurrencyHash.hash)
      {
        this.lastPremiumCurrencyHash = premiumCurrencyHash.hash;
        visual.SetPremiumCurrency(comps.networkRo.PremiumCurrency, comps.networkRo.HasSuccessfullyQueriedPremiumCurrency);
      }
      
      // Re-sets and updates the preview on every frame with the local entity in the world.
      visual.CharacterPreview.Set(comps.networkRo.LocalEntityHandleInWorld, true, comps.vfxState, comps.worldStateRo, false, false, false, true, true);
      visual.CharacterPreview.UpdateUI(comps.vfxState, comps.worldStateRo);
    }

    private void HandleEventOpenStoreBuyItemScreen(EventOpenStoreBuyItemScreen ev, bool wasQueued, Components comps)
    {
      comps.events.AddEvent(EventScreenOpen.Create(this.GetScreenName()));
      comps.events.AddEvent(EventGamepadUILayerAdded.Create(this.GetScreenName()));

      // The visual may not be registered yet. In that case the open events are still raised, but
      // no entry is shown.
      var visual = this.GetVisualSpecific();
      if (visual != null)
      {
        visual.Set(ev.StoreItemEntry, ev.IsOwned);
      }
    }

    public sealed class Components : BaseScreen<StoreBuyItemScreenVisual, Components>.Components
    {
      public AssetLibrary assetLibrary;
      public ClientAssetDB clientAssetDb;
      public IPlayerAccountSystemState playerAccount;
      public NetworkSystem.State network;
      public VisualEffectsSystem.State.IFxRequest vfxState;
      public WorldState.IReadonly worldStateRo;

      public override void InitInternal(ClientApplicationState appState, GameState gameState)
      {
        this.assetLibrary = appState.AssetLibrary;
        this.clientAssetDb = appState.ClientAssetDB;
        this.playerAccount = appState.PlayerAccount;
        this.network = appState.Network;
        this.vfxState = appState.VisualEffectsState;
        this.worldStateRo = appState.WorldClient.GetWorldStateRo();
      }

      public override void DeinitInternal()
      {
        this.worldStateRo = null;
      }
    }
  }
}
