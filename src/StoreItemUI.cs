/*
 * Drives one slot of the store grid. It shows either a single cosmetic or a bundle, with its name,
 * slot type, class icon, price and ownership, and it reports presses on its button. Set fills the
 * slot from a StoreItemEntry and an ownership flag. SetPremiumCurrency stores the player's
 * balance. Both end in UpdateCostLabels, so the price row is laid out again whenever the entry or
 * the balance changes. The two icons load through AddressableSpriteHelper instances: Initialize
 * must give them their databases before Set starts a load, and Update polls them every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix {
   public sealed class StoreItemUI : MonoBehaviour {
      [SerializeField] CosmeticSlotTypeVisualData cosmeticSlotTypeVisualData;
      [SerializeField] GameUIButton button;
      [SerializeField] Image cosmeticIcon;
      [SerializeField] LocalizeStringEvent nameLocEvent;
      [SerializeField] LocalizeStringEvent typeLocEvent;
      [SerializeField] GameObject ownershipIndictaor;
      [SerializeField] StoreItemVisualData storeItemVisualData;
      [SerializeField] LocalizeStringEvent costLocEvent;
      [SerializeField] TextMeshProUGUI costLabel;
      [SerializeField] RectTransform costLabelRt;
      [SerializeField] LocalizeStringEvent originalCostLocEvent;
      [SerializeField] TextMeshProUGUI originalCostLabel;
      [SerializeField] RectTransform originalCostRt;
      [SerializeField] RectTransform currencyRt;
      [SerializeField] Image classIcon;
      /// <summary>
      /// Horizontal gap, in UI units, that UpdateCostLabels puts between the cost label, the
      /// original-cost label and the currency icon.
      /// </summary>
      [SerializeField, Range(0, 100)] float costElementSpacing = 20;
      /// <summary>
      /// The item icon and the class icon each have their own helper, so each tracks its own sprite
      /// load; Update drives both.
      /// </summary>
      readonly AddressableSpriteHelper addressableSpriteHelperCosmeticIcon = new AddressableSpriteHelper();
      readonly AddressableSpriteHelper addressableSpriteHelperClassIcon = new AddressableSpriteHelper();

      public GameUIButton Button => this.button;
      public StoreItemEntry ItemEntry { get; private set; }
      /// <summary>
      /// Raised by ApplyScreenInput with the current entry and its ownership flag;
      /// StoreScreenVisual.Initialize assigns it.
      /// </summary>
      public Action<StoreItemEntry, bool> OnSelected;

      /// <summary>
      /// Cached state read by UpdateCostLabels and passed through to storeItemVisualData.SetState;
      /// hasInitializedPremiumCurrency separates a known balance from one not yet queried.
      /// </summary>
      int ownedPremiumCurrency;
      bool isOwned;
      bool hasInitializedPremiumCurrency;

      /// <summary>
      /// Polling each frame lets a helper put a sprite on its Image once the load completes; the
      /// target Image is passed in on every call rather than stored.
      /// </summary>
      private void Update() {
         this.addressableSpriteHelperCosmeticIcon.Update(this.cosmeticIcon);
         this.addressableSpriteHelperClassIcon.Update(this.classIcon);
      }

      /// <summary>
      /// Must run before Set, because Set may call StartSpriteLoad on either helper.
      /// </summary>
      public void Initialize(EntityHandle setEntHandle, ClientAssetDB setClientAssetDb, EventDB setEventDb) {
         this.addressableSpriteHelperCosmeticIcon.Initialize(setClientAssetDb, setEventDb, setEntHandle);
         this.addressableSpriteHelperClassIcon.Initialize(setClientAssetDb, setEventDb, setEntHandle);
      }

      /// <summary>
      /// Relabels at once; before the first Set, ItemEntry is null, so UpdateCostLabels only hides
      /// the cost labels and the ownership indicator.
      /// </summary>
      public void SetPremiumCurrency(int setCurrency, bool setHasInitializedPremiumCurrency) {
         this.ownedPremiumCurrency = setCurrency;
         this.hasInitializedPremiumCurrency = setHasInitializedPremiumCurrency;
         this.UpdateCostLabels();
      }

      public void Set(StoreItemEntry storeItemEntry, bool setIsOwned, AssetLibrary assetLibrary) {
         this.ItemEntry = storeItemEntry;
         this.isOwned = setIsOwned;
         CosmeticData cosmeticData = storeItemEntry.cosmeticData;
         CosmeticBundleData cosmeticBundleData = storeItemEntry.cosmeticBundleData;
         
         // Makes the icon transparent and hides the class icon first, so nothing of the previous
         // item stays visible when no new sprite is loaded.
         this.cosmeticIcon.color = Color.clear;
         this.classIcon.gameObject.SetActive(false);
         string iconAssetAddress = string.Empty;
         LocalizedString nameLocString = new LocalizedString();
         LocalizedString typeLocString = new LocalizedString();
         // Bundle data takes precedence: when an entry carries both, only the bundle's icon, name
         // and class filter are used. Bundles get one fixed type label instead of a per-slot
         // label.
         if (cosmeticBundleData != null) {
            iconAssetAddress = cosmeticBundleData.AssetAddressIconStore;
            nameLocString = new LocalizedString(cosmeticBundleData.GetLocTableName(), cosmeticBundleData.NameKey);
            typeLocString = this.cosmeticSlotTypeVisualData.GetCosmeticBundleLocString();
            this.SetClassFilters(cosmeticBundleData.CharacterClassFilter, assetLibrary);
         } else if (cosmeticData != null) {
            iconAssetAddress = cosmeticData.AssetAddressIconStore;
            nameLocString = new LocalizedString(cosmeticData.GetLocTableName(), cosmeticData.NameKey);
            this.SetClassFilters(cosmeticData.CharacterClassFilter, assetLibrary);
            CosmeticSlotType cosmeticSlotType = cosmeticData.CosmeticSlotType;
            // CosmeticSlotType.None keeps the empty LocalizedString created above, so no type text
            // is looked up. Every other slot type gets its label from the visual data.
            switch (cosmeticSlotType) {
               case CosmeticSlotType.None: break;
               default:
                  typeLocString = this.cosmeticSlotTypeVisualData.GetCosmeticSlotTypeLocString(cosmeticSlotType, false);
                  break;
            }
         }

         // An empty address skips the load and leaves the icon transparent. This happens for an
         // entry with neither bundle nor cosmetic data.
         if (!string.IsNullOrEmpty(iconAssetAddress)) {
            this.addressableSpriteHelperCosmeticIcon.StartSpriteLoad(iconAssetAddress);
         }

         this.nameLocEvent.StringReference = nameLocString;
         this.typeLocEvent.StringReference = typeLocString;
         this.UpdateCostLabels();

         // RefreshItems deactivates every slot before filling it, so only slots that get an entry
         // here become visible.
         this.gameObject.SetActive(true);
      }

      /// <summary>
      /// SetState picks the texts and which labels are active; this method then places the price
      /// row at negative x offsets, stepping leftward. Example: costLabelRt at x = -10, a cost text
      /// 42.3 wide and spacing 20 give xOffset = 10 + 42.3 + 20 = 72.3, so the original-cost label
      /// goes to x = -72.3. If that label is active and its width rounds up to 30, xOffset becomes
      /// 122.3 and the currency icon goes to x = -122.3.
      /// </summary>
      private void UpdateCostLabels() {
         if (this.ItemEntry == null) {
            this.costLabel.gameObject.SetActive(false);
            this.originalCostLabel.gameObject.SetActive(false);
            this.ownershipIndictaor.SetActive(false);
            return;
         }

         int currentCost = this.ItemEntry.currentCost;
         int originalCost = this.ItemEntry.originalCost;
         this.storeItemVisualData.SetState((costLocEvent, costLabel), (originalCostLocEvent, originalCostLabel), this.isOwned, this.hasInitializedPremiumCurrency, this.ownedPremiumCurrency, originalCost, currentCost);
         this.costLabelRt.sizeDelta = new Vector2(Mathf.CeilToInt(this.costLabel.preferredWidth), this.costLabelRt.sizeDelta.y);
         float xOffset = Mathf.CeilToInt(Mathf.Abs(this.costLabelRt.anchoredPosition.x));
         xOffset += this.costLabel.preferredWidth + this.costElementSpacing;
         this.originalCostRt.sizeDelta = new Vector2(Mathf.CeilToInt(this.originalCostLabel.preferredWidth), this.originalCostRt.sizeDelta.y);
         this.originalCostRt.anchoredPosition = new Vector2(-xOffset, this.originalCostRt.anchoredPosition.y);
         // The original-cost label takes room in the row only when SetState left it active;
         // otherwise the currency icon sits straight after the cost label.
         if (this.originalCostLabel.gameObject.activeSelf) {
            xOffset += this.originalCostRt.sizeDelta.x + this.costElementSpacing;
         }
         this.currencyRt.anchoredPosition = new Vector2(-xOffset, this.currencyRt.anchoredPosition.y);
         // Owned items hide the currency icon and show the ownership indicator instead.
         this.currencyRt.gameObject.SetActive(!this.isOwned);
         this.ownershipIndictaor.SetActive(this.isOwned);
      }

      /// <summary>
      /// For an empty list, FirstOrDefault passes the enum's default value. When
      /// TryGetCharacterClassData finds no data for the class, the class icon stays hidden.
      /// </summary>
      private void SetClassFilters(IReadOnlyList<CharacterClassType> classFilters, AssetLibrary assetLibrary) {
         // We will only use the first class type provided for simplicity
         if (CharacterClassTypeHelper.TryGetCharacterClassData(classFilters.FirstOrDefault(), assetLibrary, out CharacterClassData characterClassData)) {
            this.addressableSpriteHelperClassIcon.StartSpriteLoad(characterClassData.AssetAddressIcon48);
            this.classIcon.gameObject.SetActive(true);
         } else {
            this.classIcon.gameObject.SetActive(false);
         }
      }

      /// <summary>
      /// Returns true only when an entry has been set and the button consumed the signal;
      /// StoreScreenVisual then stops offering the signal to anything else.
      /// </summary>
      public bool ApplyScreenInput(InputSignal inputSignal) {
         if (ItemEntry != null && button.TryTrigger(inputSignal)) {
            this.OnSelected?.Invoke(this.ItemEntry, this.isOwned);
            return true;
         }
         return false;
      }
   }
}
