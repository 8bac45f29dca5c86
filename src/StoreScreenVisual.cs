/*
 * Store visual with a fixed pool of StoreItemUI slots, one cosmetic set per page, class and
 * hide-owned filter checkboxes, and pagination buttons. Initialize wires the slot callbacks,
 * creates the PaginationHelper and clears the filters. SetCosmeticSets replaces the page list and
 * returns to page 0. RefreshItems fills the slots from the set on the current page.
 * ApplyScreenInput turns pagination input, filter toggles and slot presses into helper calls or
 * into the OnStoreItemSelected and OnFilterUpdated callbacks that StoreScreen assigns. Until
 * Initialize runs, RefreshNextTick reads false and SetCosmeticSets and RefreshItems skip their
 * pagination work.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using System.Linq;

namespace LansaLix {
   public sealed class StoreScreenVisual : BaseScreenVisual {
      public const string ResourceName = "StoreScreenVisual";
      public override string GetResourceName() => ResourceName;

      [SerializeField] List<StoreItemUI> storeItems = new List<StoreItemUI>();

      /// <summary>
      /// Pairs a class with its checkbox. StoreScreen.RefreshCosmeticSets reads the checked entries
      /// as the class filter.
      /// </summary>
      [Serializable]
      public sealed class ClassRadioButton {
         [SerializeField] public CharacterClassType classType;
         [SerializeField] public CheckboxUI checkbox;
      }

      [SerializeField, Header("Center Area")] LocalizeStringEvent setLocEvent;
      [SerializeField, Header("Filter")] List<ClassRadioButton> classRadioButtons = new List<ClassRadioButton>();
      [SerializeField] CheckboxUI hideFullyOwnedCosmeticPagesCheckbox;
      [SerializeField, Header("Pagination")] GameUIButton leftAllButton;
      [SerializeField] GameUIButton leftOneButton, rightOneButton;
      [SerializeField] GameUIButton rightAllButton;
      [SerializeField] LocalizeStringEvent paginationLocEvent;

      /// <summary>
      /// The slot whose button last raised a selection. FirstGamepadSelectable returns focus to it.
      /// RefreshItems clears it, because the slot may then hold a different item.
      /// </summary>
      StoreItemUI lastSelectedStoreItem;

      /// <summary>
      /// Prefers the last selected slot, then the first slot; returns null only when there are no
      /// slots.
      /// </summary>
      public override Selectable FirstGamepadSelectable {
         get {
            if (this.lastSelectedStoreItem != null) {
               return this.lastSelectedStoreItem.Button.GetSelectable();
            }
            if (storeItems.Count > 0) {
               return storeItems[0].Button.GetSelectable();
            }
            return null;
         }
      }

      public System.Action<StoreItemEntry, bool> OnStoreItemSelected;
      public System.Action<bool> OnFilterUpdated;

      public IReadOnlyList<ClassRadioButton> RadioButtons => this.classRadioButtons;
      public List<CosmeticSetData> CosmeticSetDatas { get; } = new List<CosmeticSetData>();
      /// <summary>
      /// Reads false until Initialize creates the pagination helper.
      /// </summary>
      public bool RefreshNextTick => this.paginationHelper?.RefreshNextTick ?? false;

      PaginationHelper paginationHelper;
      /// <summary>
      /// Count of the list applied last. Together with SequenceEqual it lets SetCosmeticSets skip
      /// an identical list, so the current page is not reset.
      /// </summary>
      int lastSetCount = -1;

      public void Initialize(EntityHandle setEntHandle, ClientAssetDB setClientAssetDb, EventDB setEventDb) {
         foreach (StoreItemUI item in this.storeItems) {
            // Records which slot raised the selection before forwarding it, so
            // FirstGamepadSelectable can come back to that slot.
            item.OnSelected = (StoreItemEntry storeItem, bool owned) => {
               this.lastSelectedStoreItem = item;
               this.OnStoreItemSelected?.Invoke(storeItem, owned);
            };
            item.Initialize(setEntHandle, setClientAssetDb, setEventDb);
         }

         this.paginationHelper = new PaginationHelper(leftAllButton, leftOneButton, rightOneButton, rightAllButton, paginationLocEvent);

         // Filters start cleared, which matches the false hide-owned flag StoreScreen uses when
         // the store opens.
         this.hideFullyOwnedCosmeticPagesCheckbox.Set(false);
         foreach(var radioButton in this.classRadioButtons) {
            radioButton.checkbox.Set(false);
         }         
         // Joins the class checkboxes, then the hide-owned checkbox, into one horizontal
         // navigation row in list order.
         using(GenericPools.GetList(out List<GameUIButton> list)) {
            foreach (var radioButton in this.classRadioButtons) {
               list.Add(radioButton.checkbox.Button);
            }
            list.Add(hideFullyOwnedCosmeticPagesCheckbox.Button);
            NavigationHelper.SetButtonNavigation(axis: NavigationHelper.Axis.Horizontal, list);
         }
      }

      /// <summary>
      /// Each set is one page, so page size is 1; for example, sets A, B and C become pages 0 to 2.
      /// An identical list returns early and keeps the current page; any other list restarts at
      /// page 0 with a forced render.
      /// </summary>
      public void SetCosmeticSets(IReadOnlyList<CosmeticSetData> setCosmeticSetDatas) {
         if (this.lastSetCount == setCosmeticSetDatas.Count && this.CosmeticSetDatas.SequenceEqual(setCosmeticSetDatas)) {
            return;
         }
         this.lastSetCount = setCosmeticSetDatas.Count;
         this.CosmeticSetDatas.Clear();
         this.CosmeticSetDatas.AddRange(setCosmeticSetDatas);
         this.paginationHelper?.Initialize(1, this.CosmeticSetDatas.Count);
         this.paginationHelper?.SetPage(0, forceRender: true);
      }

      public void SetPremiumCurrency(int currency, bool hasInitializedPremiumCurrency) {
         foreach (StoreItemUI item in this.storeItems) {
            item.SetPremiumCurrency(currency, hasInitializedPremiumCurrency);
         }
      }

      /// <summary>
      /// Does nothing when there are no sets or no helper. Otherwise it clears RefreshNextTick and
      /// uses the current page index as the set index, logging an error when that index is out of
      /// range.
      /// </summary>
      public void RefreshItems(AssetLibrary assetLibrary, EntityHandle playerEntityHandle, InventoryDB.IReadonly inventoryDbRo, GamepadUIContextSystem.State.IReadonly gamepadContextSystemRo) {
         if(this.CosmeticSetDatas.Count <= 0) {
            return;
         }
         if(this.paginationHelper == null) {
            return;
         }
         this.paginationHelper.RefreshNextTick = false;
         this.lastSelectedStoreItem = null;
         int set = this.paginationHelper.CurrentPage;
         if(set < 0 || set >= this.CosmeticSetDatas.Count) {
            Log.Error(LogGroups.UI, $"Trying to access set index {set} but we only have {this.CosmeticSetDatas.Count} sets");
            return;
         }
         var setData = this.CosmeticSetDatas[set];
         this.setLocEvent.StringReference = new LocalizedString(setData.GetLocTableName(), setData.NameKey);
         List<CosmeticData> cosmeticDatas = setData.CosmeticDatas;
         List<CosmeticBundleData> cosmeticBundleDatas = setData.CosmeticBundleDatas;
         // The set's single cosmetics fill slots first, then its bundles. Slots left over stay
         // inactive, and items beyond the slot count are not shown. Example: with 6 slots, 4
         // cosmetics and 3 bundles, slots 0–3 get the cosmetics and slots 4–5 get bundles 0–1
         // (bundleIndex = i − 4); bundle 2 gets no slot.
         for (int i = 0; i < this.storeItems.Count; ++i) {
            StoreItemUI activeStoreItem = this.storeItems[i];
            activeStoreItem.gameObject.SetActive(false);
            int bundleIndex = i-cosmeticDatas.Count;
            if (i < cosmeticDatas.Count) {
               CosmeticData cosmeticData = cosmeticDatas[i];
               // With no CostData the item is priced at 0. Current and original cost are set equal
               // here.
               int cost = cosmeticData.CostData != null ? cosmeticData.CostData.PremiumCurrencyCost : 0;
               StoreItemEntry storeItemEntry = new StoreItemEntry {
                  cosmeticData = cosmeticData,
                  currentCost = cost,
                  originalCost = cost,
               };
               bool isOwned = CosmeticsHelper.IsCosmeticOwned(playerEntityHandle, cosmeticData.Guid, inventoryDbRo);
               activeStoreItem.Set(storeItemEntry, isOwned, assetLibrary);
            } else if (bundleIndex >= 0 && bundleIndex < cosmeticBundleDatas.Count) {
               CosmeticBundleData bundleData = cosmeticBundleDatas[bundleIndex];
               int cost = bundleData.CostData != null ? bundleData.CostData.PremiumCurrencyCost : 0;
               StoreItemEntry storeItemEntry = new StoreItemEntry {
                  cosmeticBundleData = bundleData,
                  currentCost = cost,
                  originalCost = cost,
               };
               bool isOwned = CosmeticsHelper.IsCosmeticOwned(playerEntityHandle, bundleData.Guid, inventoryDbRo);
               activeStoreItem.Set(storeItemEntry, isOwned, assetLibrary);
            }
         }
         // Builds grid navigation over all slots, inactive ones included, with rows = slot count /
         // 2 using integer division (8 slots give 4 rows). Focus moves only while the gamepad
         // context is in UI mode.
         NavigationHelper.SetGridButtonNavigationRowFirst(this.storeItems.Select(i => i.Button).ToList(), numRows: this.storeItems.Count / 2);
         if (gamepadContextSystemRo.Mode == GamepadUIContextSystem.Mode.UI) {
            NavigationHelper.SetNavigationSelectable(this.FirstGamepadSelectable);
         }
      }

      /// <summary>
      /// Checks run in a fixed order and the first match returns true, so pagination takes the
      /// signal before filters and slots. The stick clicks compare InputName only.
      /// </summary>
      public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps) {
         // Left and right stick clicks and the triggers page without needing the on-screen buttons
         // focused; LT and RT require a fresh press.
         if (this.leftAllButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.L3Generic) {
            this.paginationHelper?.PaginateLeftAll();
            return true;
         }
         if (this.leftOneButton.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.LTGeneric)) {
            this.paginationHelper?.PaginateLeft();
            return true;
         }
         if (this.rightOneButton.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.RTGeneric)) {
            this.paginationHelper?.PaginateRight();
            return true;
         }
         if (this.rightAllButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.R3Generic) {
            this.paginationHelper?.PaginateRightAll();
            return true;
         }
         // Y swaps focus between the slot grid and the first class checkbox; when no slot is
         // focused, focus goes to the first slot.
         if (inputSignal.GetDidPressThisFrame(GameInputName.YGeneric)) {
            bool inStoreItemArea = false;
            foreach (var storeItem in this.storeItems) {
               if (NavigationHelper.IsCurrentlySelectedInNavigation(storeItem.Button.GetSelectable())) {
                  inStoreItemArea = true;
                  break;
               }
            }
            if (inStoreItemArea) {
               NavigationHelper.SetNavigationSelectable(this.classRadioButtons[0].checkbox.Button.GetSelectable());
            } else {
               NavigationHelper.SetNavigationSelectable(this.storeItems[0].Button.GetSelectable());
            }
            return true;
         }
         // Both the hide-owned toggle and the class toggles report only the hide-owned flag;
         // StoreScreen reads the class checkboxes itself when it rebuilds the list.
         if (this.hideFullyOwnedCosmeticPagesCheckbox.TryTrigger(inputSignal)) {
            this.OnFilterUpdated?.Invoke(this.hideFullyOwnedCosmeticPagesCheckbox.IsChecked);
            return true;
         }
         foreach(var classRadioButton in this.classRadioButtons) {
            if (classRadioButton.checkbox.TryTrigger(inputSignal)) {
               this.OnFilterUpdated?.Invoke(this.hideFullyOwnedCosmeticPagesCheckbox.IsChecked);
               return true;
            }
         }
         // Slots are tried last; a slot with no entry yet does not consume the signal.
         foreach(var storeItemUi in this.storeItems) {
            if (storeItemUi.ApplyScreenInput(inputSignal)) {
               return true;
            }
         }
         return false;
      }
   }
}
