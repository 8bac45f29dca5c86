/*
 * Shows one store item in detail: title, type, large icon, cost labels, purchase and cancel
 * buttons, and either a character preview or a nameplate image. Set records the entry and
 * ownership and fills the strings. It hides both images until their sprites load and chooses among
 * emote, nameplate, other cosmetic and bundle display. UpdateCostLabels runs from both Set and
 * SetPremiumCurrency. It recomputes affordability and enables purchase only for unowned,
 * affordable items. ApplyScreenInput checks purchase first, then cancel or back, then preview
 * input.
 */
namespace LansaLix
{
  using Ares;
  using Ares.SharedSOs;
  using FMODUnity;
  using SharedDataLoader;
  using TMPro;
  using UI;
  using Unity.Mathematics;
  using UnityEngine;
  using UnityEngine.Localization;
  using UnityEngine.Localization.Components;
  using UnityEngine.UI;

  public sealed class StoreFocusUI : MonoBehaviour
  {
    // Serialized scene references
    [SerializeField] private CosmeticSlotTypeVisualData cosmeticSlotTypeVisualData;
    [SerializeField] private Image icon;
    [SerializeField] private LocalizeStringEvent titleLocEvent;
    [SerializeField] private LocalizeStringEvent typeLocStringEvent;
    [SerializeField] private StoreItemVisualData storeItemVisualData;
    [SerializeField] private LocalizeStringEvent costLocEvent;
    [SerializeField] private TextMeshProUGUI costLabel;
    [SerializeField] private RectTransform costLabelRt;
    [SerializeField] private LocalizeStringEvent originalCostLocEvent;
    [SerializeField] private TextMeshProUGUI originalCostLabel;
    [SerializeField] private RectTransform originalCostLabelRt;
    [SerializeField] private GameUIButton purchaseButton;
    [SerializeField] private GameUIButton cancelButton;
    [SerializeField] private CharacterPreviewUI characterPreview;
    [SerializeField] private Image nameplatePreview;
    
    public System.Action<StoreItemEntry, bool>? OnCosmeticPurchaseRequested;
    public System.Action? OnXButtonPressed;
    
    private readonly AddressableSpriteHelper iconSpriteHelper = new AddressableSpriteHelper();
    private readonly AddressableSpriteHelper nameplateSpriteHelper = new AddressableSpriteHelper();

    /// <summary>
    /// Set from Set. It keeps purchase disabled even when the item is affordable.
    /// </summary>
    private bool isOwned;
    
    private int ownedPremiumCurrency = 0;
    private bool hasInitializedPremiumCurrency = false;
    /// <summary>
    /// The result of the last cost update. It is passed with each purchase request so the screen
    /// can refuse unaffordable items.
    /// </summary>
    private bool isAffordable = false;

    /// <summary>
    /// Gamepad focus starts on purchase when it is enabled and falls back to cancel when the item
    /// cannot be bought.
    /// </summary>
    public Selectable FirstGamepadSelectable => this.purchaseButton.State == GameUIButton.StateType.Enabled ? this.purchaseButton.GetSelectable() : this.cancelButton.GetSelectable();

    public CharacterPreviewUI CharacterPreview => this.characterPreview;
    public StoreItemEntry ItemEntry { get; private set; } = null!;
    
    /// <summary>
    /// Set only starts sprite loads. These per-frame calls hand each helper its target image, with
    /// no fallback sprite.
    /// </summary>
    private void Update()
    {
      this.iconSpriteHelper.Update(this.icon, fallback: null);
      this.nameplateSpriteHelper.Update(this.nameplatePreview, fallback: null);
    }

    public void Initialize(Ares.EntityHandle setEntHandle, ClientAssetDB setClientAssetDb, LansaLix.EcsEventSystem.EventDB setEventDb, ResourceRegistrySystem.State.IReadonly setResourcesRo, AssetLibrary setAssetLibrary)
    {
      this.characterPreview.Initialize(setClientAssetDb, setEventDb, setResourcesRo, setAssetLibrary);
      this.iconSpriteHelper.Initialize(setClientAssetDb, setEventDb, setEntHandle);
      this.nameplateSpriteHelper.Initialize(setClientAssetDb, setEventDb, setEntHandle);
      // Stays hidden until Set supplies an entry.
      this.SetVisible(false);
      
      // Links purchase and cancel for left and right gamepad navigation.
      NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, this.purchaseButton, this.cancelButton);
    }

    public void SetVisible(bool visible)
    {
      this.gameObject.SetActive(visible);
      this.characterPreview.SetVisible(visible);
    }
    /// <summary>
    /// May arrive before any Set. UpdateCostLabels then takes its no-entry path.
    /// </summary>
    public void SetPremiumCurrency(int setCurrency, bool setHasInitializedPremiumCurrency)
    {
      this.ownedPremiumCurrency = setCurrency;
      this.hasInitializedPremiumCurrency = setHasInitializedPremiumCurrency;
      this.UpdateCostLabels();
    }

    public void Set(StoreItemEntry storeItemEntry, bool setIsOwned)
    {
      this.ItemEntry = storeItemEntry;
      this.isOwned = setIsOwned;
      
      var cosmeticData = storeItemEntry.cosmeticData;
      var cosmeticBundleData = storeItemEntry.cosmeticBundleData;

      // Falls back to an empty string when the entry has neither a cosmetic nor a bundle. A
      // cosmetic takes precedence over a bundle.
      var titleLocString = new LocalizedString();
      if (cosmeticData != null)
      {
        titleLocString = new LocalizedString(cosmeticData.GetLocTableName(), cosmeticData.NameKey);
      }
      else if (cosmeticBundleData != null)
      {
        titleLocString = new LocalizedString(cosmeticBundleData.GetLocTableName(), cosmeticBundleData.NameKey);
      }
      this.titleLocEvent.StringReference = titleLocString;

      // Hide icon until it is loaded (otherwise there is white square until the async load completes)
      this.icon.color = this.nameplatePreview.color = Color.clear;
      
      // The type text defaults to the bundle string. It is replaced only for a cosmetic whose slot
      // type is not None.
      var cosmeticSlotType = cosmeticData?.CosmeticSlotType ?? CosmeticSlotType.None;
      var cosmeticTypeLocString = this.cosmeticSlotTypeVisualData.GetCosmeticBundleLocString();
      if (cosmeticSlotType != CosmeticSlotType.None)
      {
        cosmeticTypeLocString = this.cosmeticSlotTypeVisualData.GetCosmeticSlotTypeLocString(cosmeticSlotType, false);
      }
      this.typeLocStringEvent.StringReference = cosmeticTypeLocString;
      this.UpdateCostLabels();

      this.SetVisible(true);
      // The nameplate image stays off unless the nameplate branch below turns it on.
      this.nameplatePreview.gameObject.SetActive(false);
      // The nameplate branch below turns the preview's object off; every other item needs it on again.
      this.characterPreview.gameObject.SetActive(true);
      
      if (cosmeticData != null)
      {
        this.iconSpriteHelper.StartSpriteLoad(cosmeticData.AssetAddressIconLarge);

        // Emotes clear any cosmetic overrides and play the emote on the default-positioned
        // preview.
        if (CosmeticSlotTypeHelper.IsEmoteSlot(cosmeticData.CosmeticSlotType))
        {
          this.characterPreview.ClearCosmeticOverrides();
          this.characterPreview.SetSpecialPositioning(CharacterPreviewUI.SpecialPositioning.None, true);
          this.characterPreview.PlayEmote(cosmeticData, true);
          this.characterPreview.SetVisible(true);
        }
        else if (cosmeticData.CosmeticSlotType == CosmeticSlotType.Nameplate)
        {
          this.characterPreview.SetSpecialPositioning(CharacterPreviewUI.SpecialPositioning.None, true);
          this.characterPreview.SetVisible(false);
          this.characterPreview.gameObject.SetActive(false);
          
          //set nameplate icon
          this.nameplatePreview.gameObject.SetActive(true);
          this.nameplateSpriteHelper.StartSpriteLoad(cosmeticData.AssetAddressNameplate);
        }
        else
        {
          // Other cosmetics are worn as an override. The preview is positioned for that slot type,
          // and any emote from an earlier item is stopped.
          this.characterPreview.SetCosmeticOverride(cosmeticData);
          this.characterPreview.SetSpecialPositioning(CharacterPreviewUI.GetSpecialPositioningForCosmeticType(cosmeticData.CosmeticSlotType), true);
          this.characterPreview.StopPlayingEmote();
          this.characterPreview.SetVisible(true);
        }
      }
      else if (cosmeticBundleData != null)
      {
        // A bundle applies all of its overrides, positioned for the bundle, and stops any emote.
        this.iconSpriteHelper.StartSpriteLoad(cosmeticBundleData.AssetAddressIconLarge);
        this.characterPreview.SetCosmeticOverrides(cosmeticBundleData);
        this.characterPreview.SetSpecialPositioning(CharacterPreviewUI.GetSpecialPositioningForCosmeticBundle(cosmeticBundleData), true);
        this.characterPreview.StopPlayingEmote();
        this.characterPreview.SetVisible(true);
      }
    }
    
    private void UpdateCostLabels()
    {
      // Without an entry, both cost labels are hidden and purchase is disabled. This keeps an
      // early SetPremiumCurrency call harmless.
      if (this.ItemEntry == null)
      {
        this.isAffordable = false;
        
        this.costLabel.gameObject.SetActive(false);
        this.originalCostLabel.gameObject.SetActive(false);
        this.purchaseButton.SetState(GameUIButton.StateType.Disabled);
        this.purchaseButton.Button.interactable = false;
        return;
      }

      var currentCost = this.ItemEntry.currentCost;
      var originalCost = this.ItemEntry.originalCost;
      // SetState fills both labels from ownership, currency state and the two costs, and returns
      // whether the item is affordable.
      this.isAffordable = this.storeItemVisualData.SetState((this.costLocEvent, this.costLabel), (this.originalCostLocEvent, this.originalCostLabel), this.isOwned, this.hasInitializedPremiumCurrency, this.ownedPremiumCurrency, originalCost, currentCost);
      
      // The background image has horizontal padding around the currency text; size the labels to their text
      // so the button keeps a constant size with the text between the two paddings
      this.costLabelRt.sizeDelta = new Vector2(Mathf.CeilToInt(this.costLabel.preferredWidth), this.costLabelRt.sizeDelta.y);
      // Width is rounded up, so a preferred width of 83.2 becomes 84 and the text is not clipped.
      this.originalCostLabelRt.sizeDelta = new Vector2(Mathf.CeilToInt(this.originalCostLabel.preferredWidth), this.originalCostLabelRt.sizeDelta.y);
      
      // Purchase is enabled only when the item is not owned and is affordable. Both the visual
      // state and interactability follow this value.
      var buttonState = !this.isOwned && this.isAffordable;
      this.purchaseButton.SetState(buttonState ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled);
      this.purchaseButton.Button.interactable = buttonState;
    }

    public bool ApplyScreenInput(InputSignal inputSignal)
    {
      // Purchase is only considered once an entry exists. Cancel, Escape and back are checked
      // next, and the character preview gets input only if neither matched.
      if (this.ItemEntry != null && this.purchaseButton.TryTrigger(inputSignal))
      {
        this.OnCosmeticPurchaseRequested?.Invoke(this.ItemEntry, this.isAffordable);
        return true;
      }
      else if (this.cancelButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
      {
        this.OnXButtonPressed?.Invoke();
        return true;
      }
      else if (this.characterPreview.ApplyScreenInput(inputSignal))
      {
        return true;
      }
      
      return false;
    }
  }
}
