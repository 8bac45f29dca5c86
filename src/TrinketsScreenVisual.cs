/*
 * Drives the trinket collection screen. It keeps the source entries whose Guid appears in
 * trinketDataOrder, sorted by that order, then derives a filtered view from currentFilter and
 * pages it across a fixed set of selection slots. Initialize must run first to wire slot
 * callbacks, the card, dropdown options and grid navigation; SetSrcList and Set then rebuild the
 * view and recreate the pagination helper, while Update renders the page whenever the helper flags
 * a refresh. FocusTrinket records the focused entry, jumps to its page and fills the right-hand
 * detail panel. ApplyScreenInput routes input in a fixed priority order and reports favorite,
 * action, filter, tooltip, close and audio requests through the public Action events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using TrinketData = LansaLix.Ares.SharedSOs.TrinketData;

namespace LansaLix
{
    public sealed class TrinketsScreenVisual : BaseScreenVisual
    {
        // CONSTANTS
        public const string SceneName = "Trinkets";
        public const string ResourceName = "TrinketsScreenVisual";

        // REFS
        [SerializeField]
        private GameUIButton xButton = default;
        [SerializeField]
        private CurrencyVisualData currencyVisualData = default;

        [Header("Header Area")]
        [SerializeField]
        private LocalizeStringEvent currencyLocEvent = default;
        [SerializeField]
        private ArtemisDropdown filterDropdown = default;
        [SerializeField]
        private LocalizedString keyTitleLocString = default;
        [SerializeField]
        private LocalizedString keyDescriptionLocString = default;
        [SerializeField]
        private GameUISelectable keyTooltipInteractable = default;
        [SerializeField]
        private Transform keyTooltipPosition = default;

        [SerializeField]
        private List<TrinketSelectionUI> trinketSelectionUIs = new();
        [Header("Pagination Area")]
        [SerializeField]
        private LocalizeStringEvent paginationLocEvent = default;
        [SerializeField]
        private GameUIButton leftButton = default;
        [SerializeField]
        private GameUIButton rightButton = default;

        [Header("Right Area")]
        [SerializeField]
        private GameObject rightArea = default;
        [SerializeField]
        private CheckboxUI favoriteCheckbox = default;
        [SerializeField]
        private CardUI cardUI = default;
        [SerializeField]
        private GameUIButton unlockButton = default;
        [SerializeField]
        private GameObject unlockBanner = default;
        [SerializeField]
        private TextMeshProUGUI unlockCostLabel = default;
        [SerializeField]
        private LocalizeStringEvent unlockCostLocEvent = default;
        [SerializeField]
        private LocalizeStringEvent unlockOrEquipLocString = default;
        [SerializeField]
        private LocalizedString unlockLocString = default;
        [SerializeField]
        private LocalizedString equipLocString = default;
        [SerializeField]
        private LocalizedString unequipLocString = default;

        [Header("Trinkets -- this list is not shared data but the guids will determine what the actual sort will be")]
        [SerializeField]
        private List<Ares.SharedSOs.TrinketData> trinketDataOrder = new();

        // REF-ABLE DATA
        [Header("Audio")]
        [SerializeField]
        private FMODUnity.EventReference closeAudio = default;
        [SerializeField]
        private FMODUnity.EventReference unlockAudio = default;
        [SerializeField]
        private FMODUnity.EventReference equipAudio = default;
        [SerializeField]
        private FMODUnity.EventReference unequipAudio = default;

        // EVENTS
        public System.Action<TrinketData> OnFavoriteButtonSelected = default;
        public System.Action<TrinketData> OnActionButtonPressed = default;
        public System.Action<FilterType> OnFilterTypeChanged = default;
        /// <summary>
        /// Arguments are the localized key title, the localized key description and the world
        /// position of keyTooltipPosition.
        /// </summary>
        public System.Action<string, string, Vector3> OnKeyTooltipHovered = default;
        /// <summary>
        /// Passes the slot that was selected together with the unlock button.
        /// </summary>
        public System.Action<TrinketSelectionUI, GameUIButton> OnTrinketGamepadSelected = default;
        public System.Action<TrinketSelectionUI> OnTrinketGamepadNavEnter = default;
        public System.Action OnKeyTooltipUnhovered = default;
        public System.Action<CardUI> OnCardHovered = default;
        public System.Action OnCardUnhovered = default;
        public System.Action OnCloseButtonPressed = default;
        public System.Action<FMODUnity.EventReference> OnAudioRequested = default;

        // INTERNAL STATE
        private EntityHandle playerEntHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Entry shown in the right panel, or null when nothing is focused. It survives Set calls,
        /// so refiltering keeps the same trinket focused even if the new filter hides it.
        /// </summary>
        private TrinketVisualEntry lastTrinketEntry = default;
        /// <summary>
        /// Sorted copy of the source entries; every refilter in Set starts again from this list.
        /// </summary>
        private readonly List<TrinketVisualEntry> originalTrinketVisualEntries = new();
        /// <summary>
        /// Current filtered view; page p shows entries from p * ItemsPerPage onward.
        /// </summary>
        private readonly List<TrinketVisualEntry> trinketVisualEntries = new();
        /// <summary>
        /// Null until the first Set, then replaced by a new helper on every Set; Update,
        /// RenderCurrentPage and FocusTrinket check for null.
        /// </summary>
        private PaginationHelper paginationHelper = null;
        /// <summary>
        /// Starts at -1; cached so SetSrcList and OnUpdateFilterType can rerun Set without a fresh
        /// amount, and read by FocusTrinket's affordability check.
        /// </summary>
        private long lastCurrencyAmount = -1;
        /// <summary>
        /// Makes Set choose an initial focus only once; later calls keep the existing focus.
        /// </summary>
        private bool hasFirstSet = false;
        /// <summary>
        /// Defaults to All, the first enum member. Only OnUpdateFilterType assigns it, and Update
        /// compares it with the dropdown's option index cast to FilterType.
        /// </summary>
        private FilterType currentFilter = default;

        /// <summary>
        /// Empty until Initialize fills it from the enum cache; its order is the dropdown's option
        /// order.
        /// </summary>
        private IReadOnlyList<EnumValuesCache<FilterType>.Elem<FilterType>> filterDropdownList = Array.Empty<EnumValuesCache<FilterType>.Elem<FilterType>>();

        #region inherited
        public override string GetResourceName() { return ResourceName; }

        /// <summary>
        /// Walks the slots in list order, skipping inactive ones. It returns the button of the
        /// first slot reporting itself selected, otherwise the first active slot's button,
        /// otherwise the filter dropdown, as when the filtered view is empty and no slot is active.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                TrinketSelectionUI firstTrinketSelectionUI = null;
                foreach (TrinketSelectionUI trinketSelectionUI in trinketSelectionUIs)
                {
                    if (!trinketSelectionUI.gameObject.activeSelf)
                    {
                        continue;
                    }

                    if (firstTrinketSelectionUI == null)
                    {
                        firstTrinketSelectionUI = trinketSelectionUI;
                    }

                    if (trinketSelectionUI.IsSelected())
                    {
                        return trinketSelectionUI.GetItem().GetGameUIButton().GetSelectable();
                    }
                }

                // we can't find a selected one
                return (firstTrinketSelectionUI != null) ? firstTrinketSelectionUI.GetItem().GetGameUIButton().GetSelectable() : this.filterDropdown.GetSelectable();
            }
        }
        #endregion

        #region unity methods
        /// <summary>
        /// Both checks poll every frame. Because currentFilter changes only in OnUpdateFilterType,
        /// OnFilterTypeChanged keeps firing each frame until a listener calls that method with the
        /// new value.
        /// </summary>
        private void Update()
        {
            if (this.paginationHelper?.RefreshNextTick ?? false)
            {
                this.RenderCurrentPage();
            }

            if (this.filterDropdown.CurrentOptionIndex != (int)this.currentFilter)
            {
                this.OnFilterTypeChanged?.Invoke((FilterType)this.filterDropdown.CurrentOptionIndex);
            }
        }
        #endregion

        #region set and present data
        /// <summary>
        /// Must run before SetSrcList or Set, since it stores the player handle and sets up the
        /// slot callbacks, card, dropdown options and grid navigation those methods rely on.
        /// </summary>
        public void Initialize(EntityHandle setEntityHandle, ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo)
        {
            this.playerEntHandle = setEntityHandle;

            this.filterDropdownList = new EnumValuesCache<FilterType>().GetListRo();

            this.favoriteCheckbox.Set(false);
            this.unlockBanner.SetActive(false);

            foreach (TrinketSelectionUI ui in this.trinketSelectionUIs)
            {
                // The foreach variable is fresh per iteration in C#, so each lambda reports its
                // own slot rather than the last one.
                ui.OnSelected = _ => this.OnTrinketGamepadSelected?.Invoke(ui, this.unlockButton);
                ui.OnNavEnter = _ => this.OnTrinketGamepadNavEnter?.Invoke(ui);
                ui.Initialize(this.playerEntHandle, setClientAssetDb, setEventDb);
            }
            this.cardUI.Initialize(setClientAssetDb, setEventDb, setLocalizationRo);
            this.cardUI.OnCardHovered = this.OnCardHovered;
            this.cardUI.OnCardUnhovered = this.OnCardUnhovered;
            // Kept hidden until a trinket is focused; FocusTrinket turns it back on.
            this.cardUI.gameObject.SetActive(false);

            // setup filterDropdown
            this.filterDropdown.SetOptions(this.filterDropdownList.Select((EnumValuesCache<FilterType>.Elem<FilterType> e) => setLocalizationRo.Localize($"UI_TrinketsScreen_FilterType_{e.name}")));
            this.filterDropdown.Close();

            // setup unlockButton
            this.unlockButton.SetState(GameUIButton.StateType.Disabled);
            this.unlockButton.Button.interactable = false;

            this.rightArea.SetActive(false);

            using UsingGenericPoolObject<List<GameUIButton>> trinketButtonList = GenericPools.GetList(out List<GameUIButton> buttonList);
            foreach (TrinketSelectionUI ui in this.trinketSelectionUIs)
            {
                buttonList.Add(ui.GetItem().GetGameUIButton());
            }
            // Passes Count / 4 with integer division, e.g. 12 slots give 3 and 10 slots give 2,
            // matching the first four slots being treated as the top row below.
            NavigationHelper.SetGridButtonNavigationRowFirst(buttonList, buttonList.Count / 4);

            // Lazy query over the first four slots; it is enumerated once by the loop and again by
            // Last() below.
            IEnumerable<GameUIButton> topRowButtons = this.trinketSelectionUIs.Take(4).Select((TrinketSelectionUI ui) => ui.GetItem().GetGameUIButton());
            foreach (GameUIButton button in topRowButtons)
            {
                button.SetOverrideNavigation(this.filterDropdown.GetSelectable());
            }

            // Gives the dropdown an override target of the last top-row button, so navigation can
            // pass between the header and the grid.
            this.filterDropdown.SetOverrideNavigation(null, topRowButtons.Last().GetSelectable());
        }

        /// <summary>
        /// Example: with order [A, B, C] and source [C, X, A], X is dropped and the result is [A,
        /// C]. Set then refilters using the cached currency amount.
        /// </summary>
        public void SetSrcList(IReadOnlyList<TrinketVisualEntry> srcTrinketVisualEntries, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            this.originalTrinketVisualEntries.Clear();
            foreach (TrinketVisualEntry entry in srcTrinketVisualEntries)
            {
                string guid = entry.trinketData.Guid;
                if (this.trinketDataOrder.Exists((Ares.SharedSOs.TrinketData e) => e.Guid == guid))
                {
                    this.originalTrinketVisualEntries.Add(entry);
                }
            }
            // Sorts by each entry's index of matching Guid in trinketDataOrder; every entry kept
            // above has a match.
            this.originalTrinketVisualEntries.Sort((TrinketVisualEntry a, TrinketVisualEntry b) => IEnumerableUtility.IndexOf(this.trinketDataOrder, (Ares.SharedSOs.TrinketData e) => e.Guid == a.trinketData.Guid).CompareTo(
                       IEnumerableUtility.IndexOf(this.trinketDataOrder, (Ares.SharedSOs.TrinketData e) => e.Guid == b.trinketData.Guid)));

            this.Set(this.lastCurrencyAmount, worldStateRo, assetLibrary);  // this will refilter and set refreshNextTick to true
        }

        /// <summary>
        /// Updates the currency label, syncs the dropdown to currentFilter, rebuilds the filtered
        /// view and pagination while keeping the current page, and then settles the focus.
        /// </summary>
        public void Set(long currencyAmount, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            LocalizationHelper.SetLongVariable(this.currencyLocEvent, "count", currencyAmount);
            this.filterDropdown.SetCurrentOption(IEnumerableUtility.IndexOf(this.filterDropdownList, (EnumValuesCache<FilterType>.Elem<FilterType> e) => e.value == this.currentFilter));

            // Assigning rather than adding replaces any earlier handler, so repeated Set calls do
            // not stack submissions.
            this.filterDropdown.OnDropdownSubmit = (int selectedIndex) => this.OnFilterTypeChanged?.Invoke((FilterType)selectedIndex);

            this.trinketVisualEntries.Clear();
            foreach (TrinketVisualEntry entry in this.originalTrinketVisualEntries)
            {
                // All, and any other value, falls through to the else branch and keeps every
                // entry.
                bool shouldAdd = false;
                if (this.currentFilter == FilterType.Unlocked)
                {
                    shouldAdd = entry.isUnlocked;
                }
                else if (this.currentFilter == FilterType.Favorites)
                {
                    shouldAdd = entry.isFavorite;
                }
                else
                {
                    shouldAdd = true;
                }

                if (shouldAdd)
                {
                    this.trinketVisualEntries.Add(entry);
                }
            }

            // Reads the previous page before the helper is replaced; with no helper yet this gives
            // -1, and Max clamps it to page 0.
            int lastPage = this.paginationHelper?.CurrentPage ?? -1;
            this.paginationHelper = new PaginationHelper(this.leftButton, this.rightButton, this.paginationLocEvent);
            // One page holds as many entries as there are selection slots.
            this.paginationHelper.Initialize(this.trinketSelectionUIs.Count, this.trinketVisualEntries.Count);
            this.paginationHelper.SetPage(Mathf.Max(lastPage, 0), true); // reset to first/current page

            // Stored before the focus step below, so FocusTrinket's affordability check sees the
            // new amount.
            this.lastCurrencyAmount = currencyAmount;

            if (!this.hasFirstSet)
            {
                this.hasFirstSet = true;

                // Clears focus first, which also moves to the first entry's page; the loop then
                // focuses the first equipped entry in the filtered view. If none is equipped,
                // nothing stays focused.
                this.FocusTrinket(null, worldStateRo, assetLibrary);
                foreach (TrinketVisualEntry entry in this.trinketVisualEntries)
                {
                    if (this.lastTrinketEntry != null)
                    {
                        if ((object)entry.trinketData != (object)this.lastTrinketEntry.trinketData)
                        {
                            continue;
                        }

                        this.FocusTrinket(entry, worldStateRo, assetLibrary);
                        return;
                    }

                    if (entry.isEquipped)
                    {
                        this.FocusTrinket(entry, worldStateRo, assetLibrary);
                        return;
                    }
                }
            }
            else
            {
                // Refocuses the same entry even when the new filter excludes it. IndexOf then
                // returns -1, and -1 / ItemsPerPage truncates to page 0.
                if (this.lastTrinketEntry != null)
                {
                    this.FocusTrinket(this.lastTrinketEntry, worldStateRo, assetLibrary);
                }
            }
        }

        /// <summary>
        /// Passing null hides the detail panel after moving to the first entry's page. The same
        /// entry passed again skips rebuilding the card but still refreshes the flags, cost and
        /// button state.
        /// </summary>
        public void FocusTrinket(TrinketVisualEntry setEntry, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            this.rightArea.SetActive(false);
            // Reference equality, so a different entry object for the same trinket counts as a new
            // selection.
            bool wasPreviouslySelectedTrinket = this.lastTrinketEntry == setEntry;
            this.lastTrinketEntry = setEntry;

            if (this.paginationHelper != null && this.trinketVisualEntries.Count > 0)
            {
                // Example: index 13 with 12 items per page gives page 1; with no focus the first
                // entry is used, which gives page 0.
                int selectedPage = this.trinketVisualEntries.IndexOf(this.lastTrinketEntry ?? this.trinketVisualEntries[0]) / this.paginationHelper.ItemsPerPage;
                this.paginationHelper.SetPage(selectedPage, false);
            }

            if (this.lastTrinketEntry == null)
            {
                return;
            }

            this.rightArea.SetActive(true);
            this.cardUI.gameObject.SetActive(true);   // we need to set the card active to set it

            // The card is refilled only when focus moves to a different entry. The using
            // declaration returns the pooled localization context when this if block ends.
            if (!wasPreviouslySelectedTrinket)
            {
                using UsingGenericPoolObject<TrinketDataLocalizationContext> localizationContext = TrinketDataLocalizationContext.GetFromPool(playerEntHandle, this.lastTrinketEntry.trinketData, DamagePreviewType.TrinketData, worldStateRo, assetLibrary, out var trinketDataLocContext);
                this.cardUI.Set(this.lastTrinketEntry.trinketData, playerEntHandle, trinketDataLocContext);
                this.cardUI.SetGamepadHints(CardUI.GamepadHintFlags.ShowXHints | CardUI.GamepadHintFlags.BHintHide);
            }

            this.favoriteCheckbox.Set(this.lastTrinketEntry.isFavorite);
            this.unlockBanner.SetActive(!this.lastTrinketEntry.isUnlocked);
            LocalizationHelper.SetIntVariable(this.unlockCostLocEvent, "count", this.lastTrinketEntry.trinketData.TrinketCurrencyCost);

            // Unlocked trinkets are always interactable because the button then equips or
            // unequips. For a locked one costing 50, 40 currency disables it and shows the
            // unaffordable color, while exactly 50 enables it, since the check is >=.
            bool isInteractable = this.lastTrinketEntry.isUnlocked || this.lastCurrencyAmount >= this.lastTrinketEntry.trinketData.TrinketCurrencyCost;
            this.unlockCostLabel.color = isInteractable ? Color.white : this.currencyVisualData.CostUnaffordableColor;
            this.unlockButton.SetState(isInteractable ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled);
            this.unlockButton.Button.interactable = isInteractable;

            // Locked shows unlock, unlocked and equipped shows unequip, and unlocked but not
            // equipped shows equip.
            this.unlockOrEquipLocString.StringReference = !this.lastTrinketEntry.isUnlocked ? this.unlockLocString :
                this.lastTrinketEntry.isEquipped ? this.unequipLocString : this.equipLocString;

            this.UpdateTrinketSelection();
        }

        /// <summary>
        /// Clears the refresh flag first, so one request renders once. Slot i shows entry currPage
        /// * itemsPerPage + i, e.g. page 2 with 12 slots puts entry 24 in slot 0; slots past the
        /// end of the view are deactivated.
        /// </summary>
        private void RenderCurrentPage()
        {
            if (this.paginationHelper == null)
            {
                return;
            }

            this.paginationHelper.RefreshNextTick = false;
            int currPage = this.paginationHelper.CurrentPage;
            int itemsPerPage = this.paginationHelper.ItemsPerPage;
            int baseIndex = itemsPerPage * currPage;

            for (int i = 0; i < this.trinketSelectionUIs.Count; ++i)
            {
                TrinketSelectionUI trinketUI = this.trinketSelectionUIs[i];
                int index = baseIndex + i;
                if (index < this.trinketVisualEntries.Count)
                {
                    TrinketVisualEntry trinketEntry = this.trinketVisualEntries[index];
                    trinketUI.Set(trinketEntry);
                }
                else
                {
                    trinketUI.gameObject.SetActive(false);
                }
            }

            this.UpdateTrinketSelection();

            // Runs after slots are shown or hidden, so FirstGamepadSelectable sees the current
            // page's active slots.
            NavigationHelper.SetNavigationSelectable(this.FirstGamepadSelectable);
        }

        /// <summary>
        /// Passes the focused entry, possibly null, to every slot.
        /// </summary>
        private void UpdateTrinketSelection()
        {
            foreach (TrinketSelectionUI ui in this.trinketSelectionUIs)
            {
                ui.SetSelected(this.lastTrinketEntry);
            }
        }

        /// <summary>
        /// The only place currentFilter changes. Set rebuilds the view with the cached currency,
        /// and navigation then moves to the first slot of the new view or to the dropdown when it
        /// is empty.
        /// </summary>
        public void OnUpdateFilterType(FilterType setFilterType, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            this.currentFilter = setFilterType;
            this.Set(this.lastCurrencyAmount, worldStateRo, assetLibrary);

            NavigationHelper.SetNavigationSelectable(this.FirstGamepadSelectable);
        }
        #endregion

        #region input
        /// <summary>
        /// Handlers are tried in order and the first one to consume the signal returns true. The
        /// dropdown comes first, so an open dropdown swallows input; then paging; then favorite and
        /// action, which need a focused trinket; then slots, key tooltip, card, X card selection, B
        /// card deselection and finally close.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (this.filterDropdown.TryClose(inputSignal) || this.filterDropdown.ApplyScreenInput(inputSignal, null))
            {
                return true;
            }

            // LT and RT each require a press this frame.
            if (this.leftButton.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.LTGeneric))
            {
                this.paginationHelper?.PaginateLeft();
                return true;
            }
            else if (this.rightButton.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.RTGeneric))
            {
                this.paginationHelper?.PaginateRight();
                return true;
            }

            if (this.lastTrinketEntry != null)
            {
                // The Y button toggles favorite as if the checkbox were clicked; the owner of the
                // event applies the change.
                if (this.favoriteCheckbox.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.YGeneric))
                {
                    this.OnFavoriteButtonSelected?.Invoke(this.lastTrinketEntry.trinketData);
                    return true;
                }
                else if (this.unlockButton.TryTrigger(inputSignal))
                {
                    this.OnActionButtonPressed?.Invoke(this.lastTrinketEntry.trinketData);
                    return true;
                }
            }

            foreach (TrinketSelectionUI trinketUI in this.trinketSelectionUIs)
            {
                if (trinketUI.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            // Only pointer enter and exit on the key element are handled here; other signals on it
            // fall through.
            if (this.keyTooltipInteractable.IsGameUIComponent(inputSignal.GameUI))
            {
                if (inputSignal.InputName == GameInputName.PointerEnter)
                {
                    this.OnKeyTooltipHovered?.Invoke(this.keyTitleLocString.GetLocalizedString(), this.keyDescriptionLocString.GetLocalizedString(), this.keyTooltipPosition.position);
                    return true;
                }
                else if (inputSignal.InputName == GameInputName.PointerExit)
                {
                    this.OnKeyTooltipUnhovered?.Invoke();
                    return true;
                }
            }

            if (this.cardUI.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            // Only works while the card is active, i.e. after a trinket has been focused.
            if (inputSignal.GetDidPressThisFrame(GameInputName.XGeneric) && this.cardUI.gameObject.activeSelf)
            {
                // select card for manual hover
                NavigationHelper.SetNavigationSelectable(this.cardUI.Button.GetSelectable());
                return true;
            }

            // deselect card if it's currently navigation-selected and we're using gamepad, otherwise software navigation will be all messed up
            // this can happen if we click the buy button, unlocking the trinket before opening the menu, and then we trigger the B button while _still manually hovering the card_ 
            if (inputSignal.InputName == GameInputName.BGeneric && this.cardUI.IsAnyElementNavigationSelected(out var _, out var _))
            {
                NavigationHelper.SetNavigationSelectable(this.FirstGamepadSelectable);
                return true;
            }

            // B reaches this point only when the card holds no navigation selection, so the first
            // B press leaves the card and a second one closes the screen.
            if (this.xButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
            {
                this.OnCloseButtonPressed?.Invoke();
                this.OnAudioRequested?.Invoke(this.closeAudio);
                return true;
            }

            // False lets the caller handle the signal elsewhere.
            return false;
        }
        #endregion

        #region accessors
        /// <summary>
        /// Not played by this class; only closeAudio is sent through OnAudioRequested here.
        /// </summary>
        public FMODUnity.EventReference UnlockAudio { get { return this.unlockAudio; } }
        public FMODUnity.EventReference EquipAudio { get { return this.equipAudio; } }
        public FMODUnity.EventReference UnequipAudio { get { return this.unequipAudio; } }
        #endregion

        #region nested
        /// <summary>
        /// Update and the dropdown submit handler cast option indices straight to this enum, so
        /// dropdown index i means the member with value i.
        /// </summary>
        public enum FilterType
        {
            All,
            Unlocked,
            Favorites
        }
        #endregion
    }
}
