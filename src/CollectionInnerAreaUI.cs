/*
 * Shows the player's collection of abilities, vestiges, consumables and augments as a paged grid,
 * with filter controls on the left and a details card with optional lore on the right. Initialize
 * makes a working copy of the unfiltered collections wrapper, fills the dropdowns, wires the slot
 * and card callbacks and the gamepad navigation, then forces a first filter pass.
 * CheckFilterChanged hashes the mode and filter values; on a new hash, or when forced, it recopies
 * the original data into the working copy, removes the entries that fail the filter and resets the
 * pager to page 0. Update runs that check every frame and redraws the page when the pager asks for
 * it. ApplyScreenInput routes each input signal through the controls in a fixed priority order,
 * and the animation helpers find pages and slots for given vestiges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.UI;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace LansaLix
{
    public sealed class CollectionInnerAreaUI : MonoBehaviour
    {
        /// <summary>
        /// The integer values must match the order of the mode dropdown options built in Initialize
        /// (Ability, Vestige, Consumable, Augment). CheckFilterChanged casts the dropdown's
        /// CurrentOptionIndex straight to Mode, and Initialize selects the option with (int)
        /// initialMode, so reordering either side changes which mode is shown.
        /// </summary>
        public enum Mode
        {
            Ability,
            Vestige,
            Consumable,
            Augment
        }
        
        [SerializeField] private RarityVisualData rarityVisualData;
        /// <summary>
        /// Mode and mode-dropdown option that Initialize selects before the first filter pass.
        /// </summary>
        [SerializeField] private Mode initialMode = Mode.Vestige;
        [SerializeField, Header("Filter Buttons")] private ArtemisDropdown modeFilterDropdown;
        [SerializeField] private LocalizedString allFilterLocString;
        [SerializeField] private LocalizedString noClassFilterLocString;
        [SerializeField] private InputFieldContainer textFilterInputFieldContainer; 
        [SerializeField] private ArtemisDropdown characterClassFilterDropdown;
        [SerializeField] private ArtemisDropdown rarityFilterDropdown;
        [SerializeField] private CheckboxUI masteryCheckbox;
        [SerializeField] private InputIconContainerUI filterInputIconContainer;
        [SerializeField, Header("Pagination Area")] private LocalizedString abilityHeaderLocString;
        [SerializeField] private LocalizedString vestigeHeaderLocString;
        [SerializeField] private LocalizedString consumableHeaderLocString;
        [SerializeField] private LocalizedString augmentHeaderLocString;
        /// <summary>
        /// Takes one of the three sprites below. Augment mode reuses abilityBgSprite.
        /// </summary>
        [SerializeField] private Image mainBgImage;
        [SerializeField] private Sprite abilityBgSprite;
        [SerializeField] private Sprite vestigeBgSprite;
        [SerializeField] private Sprite consumableBgSprite;
        /// <summary>
        /// The slot counts of these three lists are the items per page of their modes. Ability uses
        /// abilityCollectionItems, Augment uses augmentCollectionItems, and Vestige and Consumable
        /// share collectionItems. GetFirstGamepadSelectable reads element 0, so each list needs at
        /// least one slot.
        /// </summary>
        [SerializeField] private List<AbilityCollectionItemUI> abilityCollectionItems = new();
        [SerializeField] private List<CollectionItemUI> collectionItems = new();
        [SerializeField] private List<AugmentCollectionItemUI> augmentCollectionItems = new();
        [SerializeField] private GameUIButton leftButton;
        [SerializeField] private GameUIButton rightButton;
        [SerializeField] private LocalizeStringEvent headerLocEvent;
        [SerializeField] private LocalizeStringEvent paginationLocEvent;
        [SerializeField, Header("Details Area")] private CardUI cardUI;
        [SerializeField] private ArtemisTextButton loreButton;
        [SerializeField] private LocalizedString loreReadLocString;
        [SerializeField] private LocalizedString loreCloseLocString;
        [SerializeField] private GameObject loreFullContainer;
        [SerializeField] private LocalizeStringEvent loreLocEvent;
        [Header("End Run Animation"), SerializeField] private CollectionInnerAreaUIAnimationController animationController;

        /// <summary>
        /// Invalid until Initialize stores the player's handle, which is then passed to every slot
        /// and to the card.
        /// </summary>
        private EntityHandle playerEntHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Hash of the filter values that were last applied. CheckFilterChanged compares it with a
        /// fresh hash so it can skip refiltering when nothing changed.
        /// </summary>
        private int lastFilterHash = -1;
        /// <summary>
        /// Grid selectable remembered when focus leaves the grid for the card or the filter column.
        /// GetFirstGamepadSelectable returns it so focus lands back on the same slot, and the code
        /// clears it after that return.
        /// </summary>
        private Selectable lastSelectable;
        /// <summary>
        /// Holds text-match results across filter passes. Only ClearSearchCache empties it.
        /// </summary>
        private readonly CollectionSearchCache searchCache = new();
        /// <summary>
        /// Parallel to the rarity dropdown options: option i filters by element i.
        /// </summary>
        private readonly List<RarityType> rarityFilterTypes = new();
        /// <summary>
        /// Parallel to the class dropdown options: index 0 is NONE (all), index 1 is NoSelection
        /// (classless items), and every other entry is one class.
        /// </summary>
        private readonly List<CharacterClassType> characterClassFilterTypes = new();
        /// <summary>
        /// Filter-column buttons, top to bottom, used for vertical gamepad navigation.
        /// </summary>
        private readonly List<GameUIButton> verticalButtons = new();

        /// <summary>
        /// Initialize copies the current values of OnCardXGenericPressed, OnCardHovered,
        /// OnElementUnhovered and OnAugmentSelected into the card and slots, so those must be
        /// assigned before Initialize. The vestige-icon events and the item events are read through
        /// lambdas or wrapper methods at call time.
        /// </summary>
        public Action<CardUI> OnCardXGenericPressed;
        public Action<CardUI> OnVestigeIconGamepadCloseInputPressed;
        public Action<AbilityData, AbilityUpgradeData> OnAugmentSelected;
        public Action<InventoryItemUI, Mode> OnItemNavEntered;
        public Action<InventoryItemUI, Mode> OnItemSelected;
        public Action<InventoryItemUI, Mode> OnItemHovered;
        public Action<VestigeSetState, CardUI> OnVestigeIconHovered;
        public Action OnVestigeIconUnhovered;
        public Action<CardUI> OnCardHovered;
        public Action OnElementUnhovered;
        
        /// <summary>
        /// Reread from the mode dropdown on every CheckFilterChanged call.
        /// </summary>
        private Mode mode;
        private PaginationHelper paginationHelper;
        /// <summary>
        /// Unfiltered source data. It is never filtered itself and is the base for every filter
        /// pass and for the animation page lookups.
        /// </summary>
        private PlayerCollectionsWrapper originalPlayerCollectionsWrapper;
        /// <summary>
        /// Working copy that the filters trim in place. It is refreshed from the original before
        /// each pass, so removals from earlier passes do not pile up.
        /// </summary>
        private PlayerCollectionsWrapper currentPlayerCollectionsWrapper;
        private LocalizationSystem.State.IReadonly localizationRo;
        /// <summary>
        /// True while gamepad focus is in the filter column. Y toggles it, and B also toggles it
        /// while it is true.
        /// </summary>
        private bool inLeftArea;

        /// <summary>
        /// Picks focus in priority order: the mode dropdown when in the filter column, then the
        /// remembered grid selectable, then the first slot of the current mode's list. Vestige and
        /// Consumable both reach collectionItems through the default arm.
        /// </summary>
        public Selectable GetFirstGamepadSelectable()
        {
            if (inLeftArea)
            {
                return modeFilterDropdown.GetSelectable();
            }
            
            if (lastSelectable != null)
            {
                return lastSelectable;
            }

            var selectable = mode switch
            {
                Mode.Ability => abilityCollectionItems[0].FirstGamepadSelectable,
                Mode.Augment => augmentCollectionItems[0].FirstGamepadSelectable,
                _ => collectionItems[0].FirstGamepadSelectable
            };
            
            return selectable;
        }

        /// <summary>
        /// Lets the owner know when the text filter field is taking input, so other handling can
        /// step aside.
        /// </summary>
        public bool IsConsumingInputs()
        {
            return textFilterInputFieldContainer.IsConsumingInputs();
        }

        /// <summary>
        /// Runs every frame. Both helpers are polled rather than event driven.
        /// </summary>
        private void Update()
        {
            UpdatePagination();
            UpdateLoreButton();
        }

        private void UpdatePagination()
        {
            // Nothing happens until Initialize has created the pager.
            if (paginationHelper == null)
            {
                return;
            }
            
            // just in case a mod state change happens without us noticing
            CheckFilterChanged(false);
            
            // RenderCurrentPage clears this flag, so each refresh request draws the page once.
            if (paginationHelper.RefreshNextTick)
            {
                RenderCurrentPage();
            }
        }

        private void UpdateLoreButton()
        {
            // Each frame, the label follows the lore container's visibility: the close string
            // while it is open, the read string otherwise.
            if (loreButton.TryGetLabel(out _, out var locEvent))
            {
                locEvent.StringReference = loreFullContainer.activeSelf ? loreCloseLocString : loreReadLocString;
            }
        }
        
        /// <summary>
        /// Order matters here. The card and slot callbacks are assigned before their own Initialize
        /// calls, and the pager is created last. CheckFilterChanged returns early while the pager
        /// is null, so the forced pass at the end runs only once the dropdowns and wrappers are
        /// ready.
        /// </summary>
        public void Initialize(EntityHandle setPlayerEntHandle, PlayerCollectionsWrapper setPlayerCollectionsWrapper, IReadOnlyList<CharacterClassData> characterClassDataList, ClientAssetDB setClientAssetDb, EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo)
        {
            mode = initialMode;
            playerEntHandle = setPlayerEntHandle;
            originalPlayerCollectionsWrapper = setPlayerCollectionsWrapper;
            // Fresh working copy, so filtering never changes the caller's wrapper.
            currentPlayerCollectionsWrapper = new PlayerCollectionsWrapper();
            originalPlayerCollectionsWrapper.CopyTo(currentPlayerCollectionsWrapper);
            localizationRo = setLocalizationRo;
            // These lambdas read this component's events when they fire, so later reassignment
            // still takes effect.
            cardUI.OnVestigeIconHovered = set => OnVestigeIconHovered?.Invoke(set, cardUI);
            cardUI.OnVestigeIconUnhovered = (fromNavExit) =>
            {
                OnVestigeIconUnhovered?.Invoke();
                // A mouse-style unhover of a vestige icon hands hover back to the card. An unhover
                // caused by navigation exit does not.
                if (!fromNavExit)
                {
                    OnCardHovered?.Invoke(cardUI);
                }
            };
            cardUI.OnVestigeIconGamepadCloseInputPressed = _ => OnVestigeIconGamepadCloseInputPressed?.Invoke(cardUI);
            cardUI.OnCardHovered = OnCardHovered;
            cardUI.OnCardUnhovered = OnElementUnhovered;
            cardUI.OnCardXGenericPressed = OnCardXGenericPressed;
            cardUI.Initialize(setClientAssetDb, setEventDb, setLocalizationRo);
            // The card, lore panel and lore button stay hidden until an item is hovered.
            cardUI.gameObject.SetActive(false);
            loreFullContainer.SetActive(false);
            loreButton.gameObject.SetActive(false);

            // The pooled list is released when Initialize returns. The four headers are added in
            // Mode enum order.
            using var modeOptionsScopedObject = GenericPools.GetList(out List<string> modeOptions);
            
            // modes
            modeOptions.Add(abilityHeaderLocString.GetLocalizedString());
            modeOptions.Add(vestigeHeaderLocString.GetLocalizedString());
            modeOptions.Add(consumableHeaderLocString.GetLocalizedString());
            modeOptions.Add(augmentHeaderLocString.GetLocalizedString());
            
            modeFilterDropdown.SetOptions(modeOptions);
            modeFilterDropdown.SetCurrentOption((int) initialMode);
            modeFilterDropdown.Close();

            // rarities
            rarityFilterTypes.Clear();
            // One option per RarityType value in Enum.GetValues order, which sorts by underlying
            // value. RarityType.None gets the "all" label, and an entry with no name key gets an
            // empty string.
            var rarityOptions = new List<string>();
            foreach (RarityType rarityType in Enum.GetValues(typeof(RarityType)))
            {
                rarityFilterTypes.Add(rarityType);
                var localizationKey = rarityVisualData.GetNameKey(rarityType)?.GetLocalizedString() ?? string.Empty;
                if (rarityType == RarityType.None)
                {
                    localizationKey = allFilterLocString.GetLocalizedString();
                }
                rarityOptions.Add(localizationKey);
            }
            
            rarityFilterDropdown.SetOptions(rarityOptions);
            // Option 0 is the first value from Enum.GetValues. The filter treats RarityType.None
            // as "no rarity filter".
            rarityFilterDropdown.SetCurrentOption(0);
            rarityFilterDropdown.Close();

            // character classes
            characterClassFilterTypes.Clear();
            // The first two entries are fixed: "all" maps to NONE and "no class" maps to
            // NoSelection. The class entries follow them.
            var characterClassOptions = new List<string>();
            characterClassFilterTypes.Add(CharacterClassType.NONE);
            characterClassOptions.Add(allFilterLocString.GetLocalizedString());
            characterClassFilterTypes.Add(CharacterClassType.NoSelection);
            characterClassOptions.Add(noClassFilterLocString.GetLocalizedString());
            foreach (var characterClassType in CharacterClassTypeHelper.AllCharacterClasses)
            {
                // starter classes appear only in character select and logbook shouldn't care about them
                if (characterClassType == CharacterClassType.C06_StarterClass)
                {
                    continue;
                }
                
                characterClassFilterTypes.Add(characterClassType);
                // Finds the class data for this type. When none exists, an empty key is passed to
                // Localize.
                var localizationKey = setLocalizationRo.Localize(characterClassDataList.FirstOrDefault(item => item.ClassType == characterClassType)?.NameKey ?? string.Empty);
                characterClassOptions.Add(localizationKey);
            }
            
            characterClassFilterDropdown.SetOptions(characterClassOptions);
            characterClassFilterDropdown.SetCurrentOption(0);
            characterClassFilterDropdown.Close();

            // Mastery starts unchecked, and the icon container starts in Inspect state to match
            // grid focus.
            masteryCheckbox.Set(false);
            filterInputIconContainer.SetState(InputIconContainerUI.State.Inspect);
            foreach (var item in collectionItems)
            {
                // Entering a slot by navigation and selecting it both raise OnItemSelected, tagged
                // with the current mode.
                item.OnItemNavEntered = InnerOnItemSelected;
                item.OnItemSelected = InnerOnItemSelected;
                item.OnItemHovered = InnerOnItemHovered;
                item.OnItemUnhovered = OnElementUnhovered;
                item.Initialize(playerEntHandle, setClientAssetDb, setEventDb);
                // Every slot starts hidden until RenderCurrentPage fills it.
                item.gameObject.SetActive(false);
            }
            
            foreach (var item in abilityCollectionItems)
            {
                item.OnItemNavEntered = InnerOnItemSelected;
                item.OnItemSelected = InnerOnItemSelected;
                item.OnItemHovered = InnerOnItemHovered;
                item.OnItemUnhovered = OnElementUnhovered;
                item.Initialize(playerEntHandle, setClientAssetDb, setEventDb);
                item.gameObject.SetActive(false);
            }
            
            foreach (var item in augmentCollectionItems)
            {
                // Only augment slots forward augment picks. Their value is copied now, as
                // described at the events above.
                item.OnAugmentSelected = OnAugmentSelected;
                item.OnItemNavEntered = InnerOnItemSelected;
                item.OnItemSelected = InnerOnItemSelected;
                item.OnItemHovered = InnerOnItemHovered;
                item.OnItemUnhovered = OnElementUnhovered;
                item.Initialize(playerEntHandle, setClientAssetDb, setEventDb);
                item.gameObject.SetActive(false);
            }
            
            // navigation
            verticalButtons.Clear();
            // Filter column, top to bottom: mode, text field, class, rarity, mastery.
            verticalButtons.Add(modeFilterDropdown);
            verticalButtons.Add(textFilterInputFieldContainer.Button);
            verticalButtons.Add(characterClassFilterDropdown);
            verticalButtons.Add(rarityFilterDropdown);
            verticalButtons.Add(masteryCheckbox.Button);
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, verticalButtons);
            NavigationHelper.SetGridButtonAlternatingRows(collectionItems.Select(i => i.Button).ToList(), 4, 5);
            
            // Augment layout: the ability buttons form one vertical column, and all augment
            // buttons form a grid two buttons wide.
            using (GenericPools.GetList(out List<GameUIButton> abilityVerticalButtons))
            using (GenericPools.GetList(out List<GameUIButton> abilityHorizontalButtons))
            {
                foreach (var item in augmentCollectionItems)
                {
                    abilityVerticalButtons.Add(item.AbilityItem.Button);
                    abilityHorizontalButtons.AddRange(item.AugmentItems);
                }

                // The loop visits one index per grid row (count / 2). For row i, i / 5 picks the
                // ability button and i * 2 picks the first augment button of that row. For
                // example, i = 7 gives ability index 1 and augment index 14.
                var half = abilityHorizontalButtons.Count / 2;
                NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, abilityVerticalButtons);
                NavigationHelper.SetGridButtonNavigationWithNullElements(abilityHorizontalButtons, 2);
                for (var i = 0; i < half; i++)
                {
                    GameUIButton verticalButton = null;
                    GameUIButton horizontalButton = null;

                    var index = i / 5;
                    if (index >= 0 && index < abilityVerticalButtons.Count)
                    {
                        verticalButton = abilityVerticalButtons[index];
                    }
                    
                    index = i * 2;
                    if (index >= 0 && index < abilityHorizontalButtons.Count)
                    {
                        horizontalButton = abilityHorizontalButtons[index];
                    }

                    // That augment button gets an override pointing at its ability button. Only
                    // rows where i % 5 == 0 (i = 0, 5, 10, …) set the reverse override from the
                    // ability button, so each ability button links to one augment button.
                    if (verticalButton != null && horizontalButton != null)
                    {
                        horizontalButton.SetOverrideNavigation(null, null, verticalButton.GetSelectable(), null);
                        if (i % 5 == 0)
                        {
                            verticalButton.SetOverrideNavigation(null, null, null, horizontalButton.GetSelectable());
                        }
                    }
                }
                
                // Ability layout: each ability slot adds its default button, then its ascension
                // buttons. The list is arranged row first, with one row per ability slot.
                using (GenericPools.GetList(out List<GameUIButton> gridButtons))
                {
                    foreach (var item in abilityCollectionItems)
                    {
                        gridButtons.Add(item.DefaultAbilityItem.Button);
                        gridButtons.AddRange(item.AscensionItems.Select(ui => ui.Button));
                    }

                    NavigationHelper.SetGridButtonNavigationRowFirst(gridButtons, abilityCollectionItems.Count);
                }
            }

            // pagination
            paginationHelper = new PaginationHelper(leftButton, rightButton, paginationLocEvent);
            // The forced pass fills the working copy and sets page 0 even though no filter value
            // has been compared yet.
            CheckFilterChanged(true);
        }

        public void RefreshCollectionsWrapper(PlayerCollectionsWrapper setPlayerCollectionsWrapper)
        {
            originalPlayerCollectionsWrapper = setPlayerCollectionsWrapper;
            currentPlayerCollectionsWrapper = new PlayerCollectionsWrapper();
            originalPlayerCollectionsWrapper.CopyTo(currentPlayerCollectionsWrapper);
            // Like Initialize this forces the filters to re-run, so the new data is filtered and
            // the pagination counts match it.
            CheckFilterChanged(true);
            // Draws now rather than waiting for Update to see the refresh flag.
            RenderCurrentPage();
        }

        /// <summary>
        /// Hides the card, the lore and every slot in all three lists, then fills only the current
        /// mode's slots from the working copy.
        /// </summary>
        public void RenderCurrentPage()
        {
            if (paginationHelper == null || currentPlayerCollectionsWrapper == null)
            {
                return;
            }
            // Clearing this flag stops Update from drawing the same page again and makes
            // IsPageSetup return true.
            paginationHelper.RefreshNextTick = false;
            cardUI.gameObject.SetActive(false);
            loreFullContainer.SetActive(false);
            loreButton.gameObject.SetActive(false);
            
            var currentPage = paginationHelper.CurrentPage;
            var itemsPerPage = paginationHelper.ItemsPerPage;
            var numItems = paginationHelper.NumItems;
            // First element on the page. For example, 20 items per page on page 2 starts at
            // element 40 and can fill elements 40 to 59.
            var index = itemsPerPage * currentPage;
            
            foreach (var item in collectionItems)
            {
                item.gameObject.SetActive(false);
            }
            
            foreach (var item in abilityCollectionItems)
            {
                item.gameObject.SetActive(false);
            }
            
            foreach (var item in augmentCollectionItems)
            {
                item.gameObject.SetActive(false);
            }

            // With an empty filter result, every slot stays hidden and navigation focus is not
            // moved.
            if (numItems <= 0)
            {
                return;
            }
            
            var vestiges = currentPlayerCollectionsWrapper.vestigeWrappers;
            var abilities = currentPlayerCollectionsWrapper.abilityWrappers;
            var consumables = currentPlayerCollectionsWrapper.consumableWrappers;

            if (mode == Mode.Ability)
            {
                for (var i = 0; i < abilityCollectionItems.Count; i++)
                {
                    var ui = abilityCollectionItems[i];
                    var elementIndex = index + i;
                    if (elementIndex < abilities.Count)
                    {
                        ui.Set(abilities[elementIndex]);
                        ui.gameObject.SetActive(true);
                    }
                    else
                    {
                        ui.gameObject.SetActive(false);
                    }
                }
            }
            else if (mode == Mode.Augment)
            {
                // Augment mode pages through the same ability list as Ability mode, one ability
                // per augment slot.
                for (var i = 0; i < augmentCollectionItems.Count; i++)
                {
                    var ui = augmentCollectionItems[i];
                    var elementIndex = index + i;
                    if (elementIndex < abilities.Count)
                    {
                        ui.Set(abilities[elementIndex]);
                        ui.gameObject.SetActive(true);
                    }
                    else
                    {
                        ui.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                for (var i = 0; i < collectionItems.Count; i++)
                {
                    var ui = collectionItems[i];
                    var elementIndex = index + i;
                    // Vestige and consumable slots with an element are reactivated; slots past the
                    // end stay hidden.
                    if (mode == Mode.Vestige && elementIndex < vestiges.Count)
                    {
                        // Only the list for the current mode is read. In Vestige mode, consumables
                        // are ignored.
                        ui.Set(vestiges[elementIndex]);
                        ui.gameObject.SetActive(true);
                    }
                    else if (mode == Mode.Consumable && elementIndex < consumables.Count)
                    {
                        ui.Set(consumables[elementIndex]);
                        ui.gameObject.SetActive(true);
                    }
                    else
                    {
                        ui.gameObject.SetActive(false);
                    }
                }
            }

            // Focus moves into the grid only when the user is not in the filter column.
            if (!inLeftArea)
            {
                NavigationHelper.SetNavigationSelectable(GetFirstGamepadSelectable());
            }
        }

        /// <summary>
        /// Lets the owner drop stored text-match results. Nothing else in this class clears them.
        /// </summary>
        public void ClearSearchCache()
        {
            searchCache.Clear();
        }

        private void InnerOnItemSelected(InventoryItemUI ui)
        {
            OnItemSelected?.Invoke(ui, mode);
        }

        private void InnerOnItemHovered(InventoryItemUI ui)
        {
            OnItemHovered?.Invoke(ui, mode);
        }

        /// <summary>
        /// Shows the card for a vestige or consumable. The lore button appears only for mastered
        /// items, and it uses the item's flavor-text key in its own localization table.
        /// </summary>
        public void SetCollectionVestigeOrConsumableHovered(EquipmentData equipmentData, EntityHandle itemEntHandle, bool isMastered, EquipmentDataLocalizationContext localizationContext)
        {
            cardUI.gameObject.SetActive(true);
            loreFullContainer.SetActive(false);
            loreButton.gameObject.SetActive(false);
            cardUI.Set(equipmentData, itemEntHandle, equipmentData.GetEquipmentAttributeStatEntries(), isMastered, -1, isAffordable: true, isPurchased: false, ownerEntHandle: playerEntHandle, unitCombatDbRo: null, localizationContext: localizationContext);
            cardUI.SetGamepadHints(CardUI.GamepadHintFlags.ShowBHints | CardUI.GamepadHintFlags.ShowXHints);
            if (isMastered)
            {
                SetLore(new LocalizedString(equipmentData.GetLocTableName(), equipmentData.FlavorTextKey));
            }
            else
            {
                SetLore(null);
            }
        }

        /// <summary>
        /// Abilities that have ascensions show the upgrade card when upgrade data is given and the
        /// base card otherwise. Abilities without ascensions go through SetForAscension with no
        /// upgrade data. Abilities never get lore.
        /// </summary>
        public void SetCollectionAbilityHovered(AbilityData abilityData, AbilityUpgradeData abilityUpgradeData, AbilityDataLocalizationContext localizationContext)
        {
            cardUI.gameObject.SetActive(true);
            loreFullContainer.SetActive(false);
            loreButton.gameObject.SetActive(false);
            if (abilityData.Ascensions.Count > 0)
            {
                if (abilityUpgradeData != null)
                {
                    cardUI.Set(abilityUpgradeData, LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.AbilityInUse>.Invalid, abilityData, playerEntHandle, false, localizationContext);
                }
                else
                {
                    cardUI.Set(abilityData, playerEntHandle, false, false, localizationContext: localizationContext);
                }
            }
            else
            {
                cardUI.SetForAscension(abilityData, null, LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.AbilityInUse>.Invalid, playerEntHandle, false, localizationContext);
            }
            
            cardUI.SetGamepadHints(CardUI.GamepadHintFlags.ShowBHints | CardUI.GamepadHintFlags.ShowXHints | CardUI.GamepadHintFlags.NoInspectHintIfAnyElementSelected);
            SetLore(null);
        }

        /// <summary>
        /// A null string hides the lore button and gives the lore event an empty LocalizedString
        /// rather than a null reference.
        /// </summary>
        private void SetLore(LocalizedString locString)
        {
            loreButton.gameObject.SetActive(locString != null);
            loreLocEvent.StringReference = locString ?? new();
        }
        
        /// <summary>
        /// The header, background and filter enabled states are updated on every call, even when
        /// the hash turns out unchanged. Refiltering and the page reset happen only on a new hash
        /// or when forced.
        /// </summary>
        public void CheckFilterChanged(bool forceFilterChanged)
        {
            if (originalPlayerCollectionsWrapper == null || currentPlayerCollectionsWrapper == null || paginationHelper == null)
            {
                return;
            }

            // The dropdown index becomes the Mode directly; see the Mode enum for the required
            // order.
            mode = (Mode) modeFilterDropdown.CurrentOptionIndex;
            switch (mode)
            {
                case Mode.Vestige:
                    headerLocEvent.StringReference = vestigeHeaderLocString;
                    mainBgImage.sprite = vestigeBgSprite;
                    break;
                case Mode.Ability:
                    headerLocEvent.StringReference = abilityHeaderLocString;
                    mainBgImage.sprite = abilityBgSprite;
                    break;
                case Mode.Consumable:
                    headerLocEvent.StringReference = consumableHeaderLocString;
                    mainBgImage.sprite = consumableBgSprite;
                    break;
                case Mode.Augment:
                    headerLocEvent.StringReference = augmentHeaderLocString;
                    mainBgImage.sprite = abilityBgSprite;
                    break;
            }
            
            // Rarity is disabled for Ability and Augment, class is disabled for Consumable, and
            // mastery is enabled only for Vestige. These match the filter methods, which ignore
            // the filters that are disabled in their mode.
            rarityFilterDropdown.SetState(mode == Mode.Ability || mode == Mode.Augment ? GameUIButton.StateType.Disabled : GameUIButton.StateType.Enabled);
            rarityFilterDropdown.Button.interactable = rarityFilterDropdown.State == GameUIButton.StateType.Enabled; 
            characterClassFilterDropdown.SetState(mode == Mode.Consumable ? GameUIButton.StateType.Disabled : GameUIButton.StateType.Enabled);
            characterClassFilterDropdown.Button.interactable = characterClassFilterDropdown.State == GameUIButton.StateType.Enabled; 
            masteryCheckbox.Button.SetState(mode == Mode.Vestige ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled);
            masteryCheckbox.Button.Button.interactable = masteryCheckbox.Button.State == GameUIButton.StateType.Enabled;

            // Lowercased and trimmed. An empty term matches everything in the filter methods.
            var searchTerm = textFilterInputFieldContainer.Text.ToLower().Trim();
            
            var rarityIndex = rarityFilterDropdown.CurrentOptionIndex;
            Log.Assert(LogGroups.UI, rarityIndex < rarityFilterTypes.Count);
            var rarityType = rarityFilterTypes[rarityIndex];
            
            var characterClassIndex = characterClassFilterDropdown.CurrentOptionIndex;
            Log.Assert(LogGroups.UI, characterClassIndex < characterClassFilterTypes.Count);
            var characterClassType = characterClassFilterTypes[characterClassIndex];
            var onlyMastered = masteryCheckbox.IsChecked;
            // The hash covers all five inputs, so changing any of them triggers a refilter on the
            // next poll.
            var verifyHash = new VerifyHash(null);
            verifyHash.Advance((int) mode);
            verifyHash.Advance(searchTerm);
            verifyHash.Advance((int) rarityType);
            verifyHash.Advance((int) characterClassType);
            verifyHash.Advance(onlyMastered);
            var filterHash = verifyHash.hash;
            // On an unforced call with an unchanged hash, the pager and the current page are left
            // alone.
            if (lastFilterHash == filterHash && !forceFilterChanged)
            {
                return;
            }

            lastFilterHash = filterHash;
            // Restores the full data before RemoveAll, so each pass filters the complete
            // collection.
            originalPlayerCollectionsWrapper.CopyTo(currentPlayerCollectionsWrapper);

            if (mode == Mode.Vestige)
            {
                currentPlayerCollectionsWrapper.vestigeWrappers.RemoveAll(item => !DoesVestigePassFilter(item, searchTerm, rarityType, characterClassType, onlyMastered));
                paginationHelper.Initialize(collectionItems.Count, currentPlayerCollectionsWrapper.vestigeWrappers.Count);
            }
            else if (mode == Mode.Ability)
            {
                currentPlayerCollectionsWrapper.abilityWrappers.RemoveAll(item => !DoesAbilityPassFilter(item, searchTerm, characterClassType));
                paginationHelper.Initialize(abilityCollectionItems.Count, currentPlayerCollectionsWrapper.abilityWrappers.Count);
            }
            else if (mode == Mode.Consumable)
            {
                currentPlayerCollectionsWrapper.consumableWrappers.RemoveAll(item => !DoesConsumablePassFilter(item, searchTerm, rarityType));
                paginationHelper.Initialize(collectionItems.Count, currentPlayerCollectionsWrapper.consumableWrappers.Count);
            }
            else if (mode == Mode.Augment)
            {
                currentPlayerCollectionsWrapper.abilityWrappers.RemoveAll(item => !DoesAbilityPassFilter(item, searchTerm, characterClassType));
                paginationHelper.Initialize(augmentCollectionItems.Count, currentPlayerCollectionsWrapper.abilityWrappers.Count);
            }
            
            // Any refilter goes back to the first page.
            paginationHelper.SetPage(0);
        }

        /// <summary>
        /// An entry must pass all four tests. For class, NoSelection keeps only vestiges with an
        /// empty CharacterClassFilter, NONE keeps every vestige, and any other class keeps vestiges
        /// whose filter contains it.
        /// </summary>
        private bool DoesVestigePassFilter(PlayerCollectionsWrapper.VestigeWrapper item, string searchTerm, RarityType rarityType, CharacterClassType characterClassType, bool onlyMastered)
        {
            var hasSearchTerm = string.IsNullOrEmpty(searchTerm) || searchCache.HasSearchTerm(item.equipmentData, searchTerm, localizationRo);
            var passesRarity = rarityType ==  RarityType.None || item.equipmentData.Rarity == rarityType;
            var passesClass = characterClassType == CharacterClassType.NoSelection? item.equipmentData.CharacterClassFilter.Count == 0 : characterClassType == CharacterClassType.NONE || item.equipmentData.CharacterClassFilter.Contains(characterClassType);
            var passesMastery = !onlyMastered || item.isMastered;
            return hasSearchTerm && passesRarity && passesClass && passesMastery;
        }
        
        /// <summary>
        /// Passes the text test when the ability or any of its ascensions matches. The loop exits
        /// at once when the ability itself matches, including when the term is empty. For class,
        /// NoSelection keeps abilities whose class is NONE, NONE keeps all abilities, and any other
        /// class requires an exact match.
        /// </summary>
        private bool DoesAbilityPassFilter(PlayerCollectionsWrapper.AbilityWrapper item, string searchTerm, CharacterClassType characterClassType)
        {
            var hasSearchTerm = string.IsNullOrEmpty(searchTerm) || searchCache.HasSearchTerm(item.abilityData, searchTerm, localizationRo);
            var hasAscensionSearchTerm = false;
            foreach (var ascenionAbilityWrapper in item.ascenionAbilityWrappers)
            {
                if (hasSearchTerm)
                {
                    break;
                }

                hasAscensionSearchTerm = string.IsNullOrEmpty(searchTerm) || searchCache.HasSearchTerm(ascenionAbilityWrapper.abilityData, searchTerm, localizationRo);
                if (hasAscensionSearchTerm)
                {
                    break;
                }
            }

            var passesClassFilter = characterClassType == CharacterClassType.NoSelection ? item.abilityData.CharacterClassType == CharacterClassType.NONE : characterClassType == CharacterClassType.NONE || item.abilityData.CharacterClassType == characterClassType;
            return (hasSearchTerm || hasAscensionSearchTerm) && passesClassFilter;
        }
        
        /// <summary>
        /// Consumables are tested only on text and rarity; class and mastery do not apply.
        /// </summary>
        private bool DoesConsumablePassFilter(PlayerCollectionsWrapper.ConsumableWrapper item, string searchTerm, RarityType rarityType)
        {
            var hasSearchTerm = string.IsNullOrEmpty(searchTerm) || searchCache.HasSearchTerm(item.consumableData, searchTerm, localizationRo);
            var passesRarity = rarityType ==  RarityType.None || item.consumableData.Rarity == rarityType;
            return hasSearchTerm && passesRarity;
        }
        
        // animation
        public bool ShouldAnimate(List<EquipmentData> vestigesMasteredThisRun)
        {
            // The animation controller decides from the vestiges mastered this run.
            return animationController.ShouldAnimate(vestigesMasteredThisRun);
        }

        public void Animate(List<EquipmentData> vestigesMasteredThisRun, Action onAnimationFinished)
        {
            // Passes this component so the controller can call the page and slot helpers below.
            animationController.BeginAnimation(vestigesMasteredThisRun, this, onAnimationFinished);
        }
        
        /// <summary>
        /// Jumps to the first page that holds one of the given vestiges, then runs the normal
        /// pagination poll. That poll first calls CheckFilterChanged(false), so a changed filter
        /// hash would reset the page to 0.
        /// </summary>
        public void PrepareForAnimation(List<EquipmentData> vestigesMasteredThisRun)
        {
            using (GenericPools.GetList(out List<int> pages))
            {
                GetPagesForVestigesWithoutFiltering(vestigesMasteredThisRun, pages);
                if (pages.Count > 0)
                {
                    paginationHelper?.SetPage(pages[0], false);
                    UpdatePagination();
                }
            }
        }
        
        /// <summary>
        /// Page numbers count positions in the unfiltered vestige list, using the current
        /// ItemsPerPage. For example, with 20 per page a match at index 45 gives page 2. Repeated
        /// pages are skipped, and results is appended to, not cleared.
        /// </summary>
        public void GetPagesForVestigesWithoutFiltering(List<EquipmentData> vestiges, List<int> results)
        {
            if (paginationHelper == null)
            {
                return;
            }
            
            if (originalPlayerCollectionsWrapper == null)
            {
                return;
            }

            var collection = originalPlayerCollectionsWrapper.vestigeWrappers;
            for (var i = 0; i < collection.Count; i++)
            {
                if (vestiges.Contains(collection[i].equipmentData))
                {
                    var page = i / paginationHelper.ItemsPerPage;
                    if (!results.Contains(page))
                    {
                        results.Add(page);
                    }
                }
            }
        }

        public void SetPage(int page)
        {
            if (paginationHelper == null)
            {
                return;
            }
            // IsPageSetup returns false while a redraw requested by the pager is still pending.
            paginationHelper.SetPage(page, false);
        }

        public bool IsPageSetup()
        {
            if (paginationHelper == null)
            {
                return false;
            }
            return !paginationHelper.RefreshNextTick;
        }

        /// <summary>
        /// Appends every vestige or consumable slot whose data is in the list, whether the slot is
        /// visible or not. The results list is not cleared first.
        /// </summary>
        public void GetCollectionItemUIsRequiringAnimation(List<EquipmentData> vestiges, List<CollectionItemUI> results)
        {
            foreach (var ui in collectionItems)
            {
                if (vestiges.Contains(ui.ItemData))
                {
                    results.Add(ui);
                }
            }
        }

        /// <summary>
        /// Finds the grid slot that shows the card's data. In Ability mode it can return an
        /// ascension's own selectable. In Augment mode an upgrade match returns the whole slot's
        /// first selectable. It returns null when no slot matches, and GetFirstGamepadSelectable
        /// then falls back to the first slot.
        /// </summary>
        private Selectable GetCurrentCardSelectable()
        {
            switch (mode)
            {
                case Mode.Vestige:
                case Mode.Consumable:
                    foreach (var item in collectionItems)
                    {
                        if (item.ItemData == cardUI.ItemData)
                        {
                            return item.FirstGamepadSelectable;
                        }
                    }
                    break;
                
                case Mode.Ability:
                    foreach (var item in abilityCollectionItems)
                    {
                        if (item.DefaultAbilityItem.AbilityData == cardUI.AbilityData)
                        {
                            return item.FirstGamepadSelectable;
                        }

                        foreach (var ascenItem in item.AscensionItems)
                        {
                            if (ascenItem.AbilityData == cardUI.AbilityData)
                            {
                                return ascenItem.FirstGamepadSelectable;
                            }
                        }
                    }
                    break;
                
                case Mode.Augment:
                    foreach (var item in augmentCollectionItems)
                    {
                        if (item.AbilityItem.AbilityData == cardUI.AbilityData)
                        {
                            return item.FirstGamepadSelectable;
                        }
                        
                        foreach (var ascenData in item.AbilityUpgradeDatas)
                        {
                            if (ascenData == cardUI.AbilityUpgradeData)
                            {
                                return item.FirstGamepadSelectable;
                            }
                        }
                    }
                    break;
            }

            return null;
            
        }
        
        /// <summary>
        /// Returns true when the signal is consumed. The order is: animation block, text field,
        /// slots, dropdowns, mastery, paging, B back from the card, the card itself, X into the
        /// card, lore, then the filter-column toggle. Earlier handlers take precedence.
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            if (animationController.IsAnimationInProgress)
            {
                // intentionally block all input
                return false;
            }
            
            // The text field goes first so typed input does not reach the shortcuts below.
            if (textFilterInputFieldContainer.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            foreach (var item in collectionItems)
            {
                if (item.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            
            foreach (var item in abilityCollectionItems)
            {
                if (item.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            foreach (var item in augmentCollectionItems)
            {
                if (item.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            
            // TryClose runs before the dropdown's own input, so an open dropdown closes before the
            // signal does anything else.
            if (modeFilterDropdown.TryClose(inputSignal) || modeFilterDropdown.ApplyScreenInput(inputSignal))
            {
                return true;
            }
            
            if (rarityFilterDropdown.TryClose(inputSignal) || rarityFilterDropdown.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            if (characterClassFilterDropdown.TryClose(inputSignal) || characterClassFilterDropdown.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            if (masteryCheckbox.TryTrigger(inputSignal))
            {
                return true;
            }

            // LT and RT each need a press this frame.
            if (leftButton.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.LTGeneric))
            {
                // The pager can still be null before Initialize.
                paginationHelper?.PaginateLeft();
                return true;
            }
            
            if (rightButton.TryTrigger(inputSignal) || inputSignal.GetDidPressThisFrame(GameInputName.RTGeneric))
            {
                paginationHelper?.PaginateRight();
                return true;
            }
            
            // go from card ui back navigation to the list
            if (inputSignal.GetDidPressThisFrame(GameInputName.BGeneric) &&
                cardUI.IsAnyElementNavigationSelected(out _, out _))
            {
                OnElementUnhovered?.Invoke();
                NavigationHelper.SetNavigationSelectable(GetFirstGamepadSelectable());
                // The focus call above may have used the remembered slot; clearing it afterwards
                // means later lookups fall back to the first slot.
                lastSelectable = null;
                return true;
            }
            
            // handle card ui last, since a selectable there may be selected when trying to navigate away
            if (cardUI.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            // X moves focus into the visible card only when it has tooltips. The grid slot for the
            // card is remembered first, so focus can return to it.
            if (inputSignal.GetDidPressThisFrame(GameInputName.XGeneric) && 
                cardUI.gameObject.activeSelf &&
                cardUI.HasAnyTooltips())
            {
                OnElementUnhovered?.Invoke();
                lastSelectable = GetCurrentCardSelectable();
                NavigationHelper.SetNavigationSelectable(cardUI.Button.GetSelectable());
                return true;
            }
            
            // R3 toggles lore only while the lore button is visible. The container's visibility
            // also drives the button label through UpdateLoreButton.
            if (loreButton.TryTrigger(inputSignal) || 
                (loreButton.gameObject.activeSelf && inputSignal.InputName == GameInputName.R3Generic))
            {
                loreFullContainer.SetActive(!loreFullContainer.activeSelf);
                return true;
            }

            // Toggles focus between the grid and the filter column. For example, Y in the grid
            // remembers the card's slot and moves focus to the mode dropdown. Pressing Y again, or
            // B, returns focus to that slot and then clears the memory.
            if (inputSignal.GetDidPressThisFrame(GameInputName.YGeneric) || 
                (inLeftArea && inputSignal.InputName == GameInputName.BGeneric))
            {
                // making sure to close out any open dropdowns
                modeFilterDropdown.Close();
                // All three dropdowns are closed, so none stays open after focus leaves the
                // column.
                rarityFilterDropdown.Close();
                characterClassFilterDropdown.Close();
                
                OnElementUnhovered?.Invoke();
                if (!inLeftArea)
                {
                    lastSelectable = GetCurrentCardSelectable();
                }
                inLeftArea = !inLeftArea;
                filterInputIconContainer.SetState(inLeftArea? InputIconContainerUI.State.Navigation : InputIconContainerUI.State.Inspect);
                NavigationHelper.SetNavigationSelectable(GetFirstGamepadSelectable());
                if (!inLeftArea)
                {
                    lastSelectable = null;
                }

                return true;
            }
            // Unhandled signals are left for the caller.
            return false;
        }
    }
}
