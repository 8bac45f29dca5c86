/*
 * Runs the level pass store screen and keeps its currency display in step with network state.
 * Registering the visual sets offline mode and the current currency, wires the close callback, and
 * requests a currency refresh if none has succeeded yet. Each update runs the standard checks,
 * makes the visual visible and raises the store-open event on the first pass, then pushes currency
 * again only when the amount or query flag changes. Closing can come from the close input or from
 * EventCloseLevelPassStoreScreen, and `isClosing` makes the fade and teardown events run once.
 */
#nullable enable
namespace LansaLix
{
  using Ares;
  using Ares.Networking;
  using EcsEventSystem;
  using FMODUnity;

  [ScreenName(ScreenName.LevelPassStore)]
  public sealed class LevelPassStoreScreen : BaseScreen<LevelPassStoreScreenVisual, LevelPassStoreScreen.Components>
  {
    /// <summary>
    /// Holds the last currency hash pushed to the visual and starts at -1. Update compares each new
    /// hash against it and calls SetPremiumCurrency only when they differ.
    /// </summary>
    private int lastPremiumCurrencyHash = -1;
    
    /// <summary>
    /// Set on the first update that passes the standard checks. It is not cleared again in this
    /// class.
    /// </summary>
    private bool isInitialized;

    /// <summary>
    /// Guards CloseScreen against re-entry. InitializeInternal clears it, so a reopened screen can
    /// close again.
    /// </summary>
    private bool isClosing;

    protected override SystemId EventSystemId => SystemId.LevelPassStoreScreen;
    public override ScreenName GetScreenName() => ScreenName.LevelPassStore;
    public override string GetVisualResourceName() => LevelPassStoreScreenVisual.ResourceName;
    public override string GetVisualSceneToLoad() => LevelPassStoreScreenVisual.SceneName;
    public override bool ShouldDrawWorldBehind() => false;
    public override bool DoesBlockInteractions() => false;
    
    protected override LoadingScreen.DisplayParams GetFadeTransitionParams() => DefaultFullScreenFadeTransition;

    protected override void OnRegisterVisual(LevelPassStoreScreenVisual visual, Components comps)
    {
      visual.Initialize(comps.offline.IsOfflineMode());
      visual.SetPremiumCurrency(comps.networkRo.PremiumCurrency, comps.networkRo.HasSuccessfullyQueriedPremiumCurrency);
      // The visual passes null for a direct button click and the button's selected audio event for
      // Escape or the generic back input. The sound and the close run later through AddCallback,
      // which supplies the components as `c`.
      visual.OnXButtonClicked = audioRef =>
      {
        this.AddCallback(c =>
        {
          if (audioRef != null)
          {
            c.events.AddEvent(EventPlaySound.Create(audioRef.Value));
          }

          this.CloseScreen(c);
        });
      };

      // Only requests a refresh when no query has succeeded. Otherwise the value already set on
      // the visual is current.
      if (!comps.networkRo.HasSuccessfullyQueriedPremiumCurrency)
      {
        comps.events.AddEvent(EventRefreshPremiumCurrency.Create(false));
      }
    }

    protected override void InitializeInternal(Components comps, IScreenOpenParams? screenParams = null)
    {
      this.isClosing = false;
      // CloseScreen queues this same event type. If that event comes back to this subscription,
      // `isClosing` makes the second call return at once.
      EventHandlers.Subscribe<EventCloseLevelPassStoreScreen>(comps.events, (_, _, components) => { this.CloseScreen(components); });
    }

    protected override void UpdateInternalWithVisual(LevelPassStoreScreenVisual visual, Components comps)
    {
      // When the standard update reports false, this frame does neither the first-open work nor
      // the currency check.
      if (!this.StandardUpdateWithVisual(visual, comps))
      {
        return;
      }

      if (!this.isInitialized)
      {
        this.isInitialized = true;
        visual.SetVisible(true);
        comps.events.AddEvent(EventOpenStoreScreen.Create());
      }
      
      // Folds the amount and the query flag into one hash. Because the flag enters as 1 or 0, a
      // flag change alone feeds the hash a different input. For example, 120 with false and then
      // 120 with true is not the same input.
      var premiumCurrencyHash = new VerifyHash(null, null);
      premiumCurrencyHash.Advance(comps.networkRo.PremiumCurrency);
      premiumCurrencyHash.Advance(comps.networkRo.HasSuccessfullyQueriedPremiumCurrency ? 1 : 0);
      
      if (this.lastPremiumCurrencyHash != premiumCurrencyHash.hash)
      {
        this.lastPremiumCurrencyHash = premiumCurrencyHash.hash;
        visual.SetPremiumCurrency(comps.networkRo.PremiumCurrency, comps.networkRo.HasSuccessfullyQueriedPremiumCurrency);
      }
    }
    
    private void CloseScreen(Components comps)
    {
      if (this.isClosing)
      {
        return;
      }

      this.isClosing = true;
      // All teardown events are queued from the fade transition's callback. They unload this
      // scene, destroy this screen and the related store screens, close both character preview
      // locations and close the store screen.
      this.DoFadeTransitionToCloseScreen(comps, c =>
      {
        c.events.AddEvent(EventUnloadScene.Create(this.GetVisualSceneToLoad()));
        c.events.AddEvent(EventCloseLevelPassStoreScreen.Create());
        c.events.AddEvent(EventScreenDestroy.Create(this.GetScreenName()));
        c.events.AddEvent(EventScreenDestroy.Create(ScreenName.Store));
        c.events.AddEvent(EventScreenDestroy.Create(ScreenName.StoreBuyItem));
        c.events.AddEvent(EventScreenDestroy.Create(ScreenName.LevelPassStoreDecoration));
        c.events.AddEvent(EventCloseCharacterPreview.Create(CharacterPreviewUI.ScreenLoc.Season));
        c.events.AddEvent(EventCloseCharacterPreview.Create(CharacterPreviewUI.ScreenLoc.StoreFocus));
        c.events.AddEvent(EventCloseStoreScreen.Create());
      });
    }

    /// <summary>
    /// Gets its references from the application state in InitInternal, before the screen uses them.
    /// </summary>
    public sealed class Components : BaseScreen<LevelPassStoreScreenVisual, Components>.Components
    {
      public BackendServiceSwitcher<BackendPlayerService> playerService;
      public IPlayerAccountSystemState playerAccount;
      public PartySystem.State.IReadonly partyRo;
      public UnitCombatDB.IReadonly unitCombatDbRo;

      public override void InitInternal(ClientApplicationState appState, GameState gameState)
      {
        this.playerService = appState.Network.PlayerService;
        this.playerAccount = appState.PlayerAccount;
        this.partyRo = appState.GetPartyRo();
        this.unitCombatDbRo = appState.WorldClient.GetWorldStateRo().GetUnitCombatDBRo();
      }

      public override void DeinitInternal()
      {
        this.unitCombatDbRo = null;
      }
    }
  }
}
