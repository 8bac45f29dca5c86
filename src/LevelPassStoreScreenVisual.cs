/*
 * Shows the level pass store: an offline flag, a currency label with a loading spinner, and a
 * close button. Close input from the button, Escape or the generic back input goes to
 * OnXButtonClicked. The owning screen handles the sound and the close.
 */
namespace LansaLix
{
  using System;
  using FMODUnity;
  using UI;
  using UnityEngine;
  using UnityEngine.Localization;
  using UnityEngine.Localization.Components;

  public sealed class LevelPassStoreScreenVisual : BaseScreenVisual
  {
    public const string SceneName = "LevelPassStore";
    public const string ResourceName = "LevelPassStoreScreenVisual";

    [SerializeField] private LocalizeStringEvent currencyLocEvent;
    [SerializeField] private LocalizedString currencyDisplayLocString;
    [SerializeField] private GameUIButton xButton;
    [SerializeField] private Spinner currencySpinner;
    
    /// <summary>
    /// Receives the audio event to play on close, or null when the button was clicked directly.
    /// </summary>
    public Action<EventReference?> OnXButtonClicked;

    private bool isOfflineMode;

    public override string GetResourceName() => ResourceName;

    public void Initialize(bool setIsOfflineMode)
    {
      this.isOfflineMode = setIsOfflineMode;
      // Starts the label with an empty string reference until the first currency value arrives.
      this.currencyLocEvent.StringReference = new LocalizedString();
      this.SetVisible(true);
    }

    public void SetPremiumCurrency(int currency, bool hasInitializedPremiumCurrency)
    {
      // The spinner shows while the currency has not been queried. The label then switches between
      // the display string and an empty string. The `count` variable is set in both states.
      this.currencySpinner.gameObject.SetActive(!hasInitializedPremiumCurrency);
      this.currencyLocEvent.StringReference = hasInitializedPremiumCurrency
        ? this.currencyDisplayLocString
        : new LocalizedString();
      LocalizationHelper.SetLongVariable(this.currencyLocEvent, "count", currency);
    }

    public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
    {
      if (this.xButton.TryTrigger(inputSignal))
      {
        // A direct button click passes null. Escape or back, handled below, passes the button's
        // selected audio event instead.
        this.OnXButtonClicked?.Invoke(null);
        return true;
      }

      if (inputSignal.InputName is GameInputName.EscapeScreen or GameInputName.BGeneric)
      {
        this.OnXButtonClicked?.Invoke(this.xButton.GetButtonSelectedAudioEvent());
        return true;
      }

      return false;
    }
  }
}
