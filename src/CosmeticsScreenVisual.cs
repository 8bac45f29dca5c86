/*
 * Runs a cosmetics selection screen for one character class: slot buttons along the side, a
 * scrolling list of choices for the open slot, and a character preview. Initialize wires every
 * slot button and list item to the hover and select handlers, builds gamepad navigation and clears
 * the screen; Set must follow it and loads the player's wrappers. Set also records a hash of the
 * starting state. Choosing a slot button changes the open slot, and choosing a list item moves
 * wrappers between slots; both end in UpdateDisplayItems, which redraws everything from
 * cosmeticWrappers and lastCosmeticSlotType. ApplyScreenInput closes the screen, reporting whether
 * the hash changed, or hands the wrappers to OnConfirmButtonSelected.
 */
namespace LansaLix {
    using FMODUnity;
    using LansaLix.Ares;
    using LansaLix.Ares.SharedSOs;
    using LansaLix.EcsEventSystem;
    using LansaLix.SharedDataLoader;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Localization;
    using UnityEngine.Localization.Components;
    using UnityEngine.UI;

    public sealed class CosmeticsScreenVisual : BaseScreenVisual {
        public const string SceneName = "Cosmetics";
        public const string ResourceName = "CosmeticsScreenVisual";
        public override string GetResourceName() => ResourceName;
       
        /// <summary>
        /// One side slot button: the slot type it stands for, its UI item, and the sprite shown
        /// while nothing is equipped there.
        /// </summary>
        [Serializable]
        public sealed class CosmeticDefinition {
            [SerializeField] private CosmeticSlotType slotTypeRaw;
            [SerializeField] private InventoryItemUI item;
            [SerializeField] private Sprite defaultSprite;
            public CosmeticSlotType SlotType => slotTypeRaw;
            public InventoryItemUI Item => item;
            public Sprite DefaultSprite => defaultSprite;
        }

        [SerializeField] private CanvasScaler canvasScaler;
        [SerializeField] private GameUIButton xButton;
        [SerializeField] private GameUIButton confirmButton;
        [SerializeField] private CosmeticSlotTypeVisualData cosmeticSlotTypeVisualData;
        [SerializeField] private CharacterPreviewUI characterPreview;
        [SerializeField] private RectTransform backgroundSelectionRt;
        [SerializeField] private RectTransform foregroundSelectionRt;
        [SerializeField] private LocalizeStringEvent foregroundSelectionLocStringEvent;
        /// <summary>
        /// These offsets are added to the y of the open slot button's local position to place the
        /// background and foreground selection markers.
        /// </summary>
        [SerializeField, Range(-100f, 100f)] private float backgroundSelectionOffset;
        [SerializeField, Range(-100f, 100f)] private float foregroundSelectionOffset;
        [SerializeField, Header("Big Menu Buttons")] private Sprite bigButtonDefaultSprite;
        [SerializeField] private SpriteState bigButtonDefaultSpriteState;
        [SerializeField] private Sprite bigButtonActiveSprite;
        [SerializeField] private SpriteState bigButtonActiveSpriteState;
        [SerializeField, Header("Emote Menu Buttons")] private Sprite emoteButtonDefaultSprite;
        [SerializeField] private SpriteState emoteButtonDefaultSpriteState;
        [SerializeField] private Sprite emoteButtonActiveSprite;
        [SerializeField] private SpriteState emoteButtonActiveSpriteState;
        [SerializeField, Header("Cosmetic Menu Buttons")] private Sprite cosmeticButtonDefaultSprite;
        [SerializeField] private SpriteState cosmeticButtonDefaultSpriteState;
        [SerializeField] private Sprite cosmeticButtonActiveSprite;
        [SerializeField] private SpriteState cosmeticButtonActiveSpriteState;
        [SerializeField, Header("Scroll Selection Area")] private ScrollRect scrollRect;
        [SerializeField] private RectTransform innerScrollRt;
        [SerializeField] private LocalizeStringEvent optionsLocStringEvent;
        /// <summary>
        /// Order matters: gamepad navigation lays these out in three columns with empty cells
        /// inserted at fixed indices.
        /// </summary>
        [SerializeField] private List<CosmeticDefinition> cosmeticDefinitions = new List<CosmeticDefinition>();
        /// <summary>
        /// Tint passed to SetManualItem wherever a slot or the "nothing" list entry shows its empty
        /// sprite.
        /// </summary>
        [SerializeField] private Color unsetColor = Color.white;
        /// <summary>
        /// Fixed pool of list cells reused for every slot. Index 0 is the "nothing" entry when the
        /// open slot may be empty, and matching cosmetics beyond the pool's size are not shown.
        /// </summary>
        [SerializeField] private List<InventoryItemUI> selectItems = new List<InventoryItemUI>();
        [SerializeField] private InventoryItemUI selectItemPrefab;
        [SerializeField, Range(0, 1000)] private int numSelectItems;

        [SerializeField, Header("Editor Tooling")] private Vector2 selectItemDimensions = Vector2.zero;

        /// <summary>
        /// The bool tells whether the wrappers differ from the state hashed in Set, and the
        /// optional event is exit audio. The confirm path always passes false.
        /// </summary>
        public Action<bool, EventReference?> OnXButtonClicked;
        /// <summary>
        /// Receives the live wrapper list, whose slots have already been changed in place by the
        /// selections made on this screen.
        /// </summary>
        public Action<CharacterClassType, IReadOnlyList<PlayerCosmeticWrapper>> OnConfirmButtonSelected;
        public Action<CosmeticData, Vector3, TooltipAnchor> OnItemHovered;
        public Action OnItemUnhovered;

        /// <summary>
        /// Holds the same wrapper objects passed to Set, since PlayerCosmeticWrapper is a class, so
        /// SetCosmeticSlot calls here change the caller's wrappers too.
        /// </summary>
        private readonly List<PlayerCosmeticWrapper> cosmeticWrappers = new List<PlayerCosmeticWrapper>();
        private CharacterClassType classType;
        private bool isLocked;
        /// <summary>
        /// The slot whose choices the list shows. It starts at Helmet and is kept across Set calls.
        /// </summary>
        private CosmeticSlotType lastCosmeticSlotType = CosmeticSlotType.Helmet;
        private ClientAssetDB clientAssetDb;
        private EventDB eventDb;
        private EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Hash of the wrappers right after Set. It stays -1 until Set runs.
        /// </summary>
        private int originalCosmeticHash = -1;
        /// <summary>
        /// Last slot button chosen and last list item hovered. FirstGamepadSelectable uses them to
        /// decide where gamepad focus lands.
        /// </summary>
        private InventoryItemUI lastDefinitionItem;
        private InventoryItemUI lastItem;

        // Autoplay Accessors
        public CharacterPreviewUI CharacterPreview => characterPreview;
        public GameUIButton Autoplay_CancelButton => xButton;
        public GameUIButton Autoplay_ConfirmButton => confirmButton;
        public IReadOnlyList<CosmeticDefinition> Autoplay_CosmeticDefinitions => cosmeticDefinitions;
        public IReadOnlyList<InventoryItemUI> Autoplay_SelectItems => selectItems;

        /// <summary>
        /// Prefers the last hovered list item, then the last chosen slot button, then the first
        /// slot button. It returns null when there are no definitions.
        /// </summary>
        public override Selectable FirstGamepadSelectable {
            get {
                if (lastItem != null) {
                    return lastItem.GetGameUIButton().GetSelectable();
                }

                if (lastDefinitionItem != null) {
                    return lastDefinitionItem.GetGameUIButton().GetSelectable();
                }

                var defaultGroup = cosmeticDefinitions.FirstOrDefault();
                return defaultGroup?.Item.GetGameUIButton().GetSelectable();
            }
        }

        private Vector2 lastScreenSize = Vector2.zero;

        /// <summary>
        /// Records the size before the first scaling so Update only rescales when the window size
        /// later changes.
        /// </summary>
        private void Awake() {
            lastScreenSize = WindowDimensionHelper.CurrentDimensions;
            UpdateScreenSize();
        }

        private void Update() {
            if (lastScreenSize != WindowDimensionHelper.CurrentDimensions) {
                lastScreenSize = WindowDimensionHelper.CurrentDimensions;
                UpdateScreenSize();
            }
        }
        
        /// <summary>
        /// CanvasScaler matches height (1) when the window is at least the 16:10 reference and
        /// width (0) otherwise.
        /// </summary>
        private void UpdateScreenSize() {
            canvasScaler.matchWidthOrHeight = WindowDimensionHelper.AreCurrentDimensionsGreaterThanOrEqualTo(WindowDimensionHelper.Dimensions16_10) ? 1f : 0f;
        }

        /// <summary>
        /// Must run before Set. It ends with Clear so every slot starts on its empty sprite.
        /// </summary>
        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb, ResourceRegistrySystem.State.IReadonly setResourcesRo, AssetLibrary setAssetLibrary) {
            clientAssetDb = setClientAssetDb;
            eventDb = setEventDb;

            foreach (var cosmeticDefinition in cosmeticDefinitions) {
                InitializeInventoryItem(cosmeticDefinition.Item, clientAssetDb, eventDb, true);
            }

            foreach (var selectItem in selectItems) {
                InitializeInventoryItem(selectItem, clientAssetDb, eventDb, false);
            }
            
            characterPreview.Initialize(setClientAssetDb, setEventDb, setResourcesRo, setAssetLibrary);
            InitializeGamepadNavigation();

            Clear();
        }

        /// <summary>
        /// Builds two navigation layouts with one pooled list, which the using declaration returns
        /// to the pool at the end.
        /// </summary>
        private void InitializeGamepadNavigation() {
            using var pooledList = GenericPools.GetList<GameUIButton>(out var navigationGrid);
            
            // Handle all the definitions
            foreach (var definition in cosmeticDefinitions) {
                navigationGrid.Add(definition.Item.GetGameUIButton());
            }
            
            // Add empty cells so layout is proper
            navigationGrid.Insert(5, null);
            navigationGrid.Insert(20, null);
            
            // Handle Confirm Button
            navigationGrid.Add(confirmButton);
            // The confirm button is appended after the slot buttons, followed by two empty cells.
            navigationGrid.Add(null);
            navigationGrid.Add(null);
            
            NavigationHelper.SetGridButtonNavigationWithNullElements(navigationGrid, 3);
            
            // Handle Select Items
            navigationGrid.Clear();
            
            foreach (var selectItem in selectItems) {
                navigationGrid.Add(selectItem.GetGameUIButton());
            }
            
            // 3 columns and 4 rows per page
            NavigationHelper.SetGridButtonAlternatingRows(navigationGrid, 3, 4);
        }

        /// <summary>
        /// Slot buttons route selection to ItemDefinitionSelected and list cells to ItemSelected.
        /// Pointer hover and gamepad focus share one hover handler, and pointer leave and focus
        /// loss both raise OnItemUnhovered.
        /// </summary>
        private void InitializeInventoryItem(InventoryItemUI inventoryItemUi, ClientAssetDB clientAssetDb, EventDB eventDb, bool isItemDefinition) {
            inventoryItemUi.Initialize(InventoryLocation.None, clientAssetDb, eventDb, setHoldToPressButtonDuration: 1f, setHoldToPressMinimumButtonDuration: 0.2f);
            inventoryItemUi.OnSelfSelected = isItemDefinition ? ItemDefinitionSelected : ItemSelected;
            inventoryItemUi.OnSelfHovered = isItemDefinition ? ItemDefinitionHovered : ItemHovered;
            inventoryItemUi.OnSelfNavEnter = isItemDefinition ? ItemDefinitionHovered : ItemHovered;
            inventoryItemUi.OnSelfUnhovered = ItemUnhovered;
            inventoryItemUi.OnSelfNavExit = ItemUnhovered;
        }

        /// <summary>
        /// Returns every slot button to its empty sprite and empties every list cell. It does not
        /// touch the wrappers.
        /// </summary>
        public void Clear() {
            foreach (var cosmeticDefinition in cosmeticDefinitions) {
                cosmeticDefinition.Item.ResetItem();
                cosmeticDefinition.Item.SetManualItem(cosmeticDefinition.DefaultSprite, 0, unsetColor);
            }

            foreach (var selectItem in selectItems) {
                selectItem.ResetItem();
            }
        }

        /// <summary>
        /// Copies the wrappers, then shows each attached one on the first slot button with a
        /// matching slot type. Emote slots get no background. Attached wrappers whose slot has no
        /// button are kept but not shown.
        /// </summary>
        public void Set(EntityHandle setOwnerEntHandle, IReadOnlyList<PlayerCosmeticWrapper> setCosmeticDatas, CharacterClassType setClassType) {
            Clear();

            cosmeticWrappers.Clear();
            ownerEntHandle = setOwnerEntHandle;
            classType = setClassType;
            
            foreach (var cosmeticData in setCosmeticDatas) {
                cosmeticWrappers.Add(cosmeticData);
                
                if (!cosmeticData.IsAttached) {
                    continue;
                }

                var currCosmeticSlotType = cosmeticData.CosmeticSlot;
                InventoryItemUI visualItem = null;
                
                foreach (var cosmeticDefinition in cosmeticDefinitions) {
                    if (cosmeticDefinition.SlotType == currCosmeticSlotType) {
                        visualItem = cosmeticDefinition.Item;
                        break;
                    }
                }
                
                if (visualItem != null) {
                    visualItem.SetCosmeticData(ownerEntHandle, cosmeticData.CosmeticData, !CosmeticSlotTypeHelper.IsEmoteSlot(currCosmeticSlotType));
                }
            }
            
            characterPreview.SetCosmeticWrapperOverrides(cosmeticWrappers);
            // The result becomes the baseline that ApplyScreenInput compares with
            // GetCurrentCosmeticHash when reporting whether anything changed on close.
            var verifyHash = new VerifyHash(null);
            verifyHash.AdvanceList(cosmeticWrappers);
            originalCosmeticHash = verifyHash.hash;
            
            // Redraws the list for whichever slot was open before this call.
            UpdateDisplayItems();
        }
        
        private int GetCurrentCosmeticHash() {
            var verifyHash = new VerifyHash(null);
            verifyHash.AdvanceList(cosmeticWrappers);
            return verifyHash.hash;
        }

        public override void SetVisible(bool visible) {
            base.SetVisible(visible);
            characterPreview.SetVisible(visible);
        }

        /// <summary>
        /// Only stores the flag. While it is set, ApplyScreenInput handles no input and returns
        /// false.
        /// </summary>
        public override void SetLocked(bool setLocked) {
            isLocked = setLocked;
        }

        /// <summary>
        /// Rebuilds the screen from the open slot and the wrappers. It highlights the matching slot
        /// button, refills the list with cosmetics that fit the slot and class, marks the one
        /// equipped in the open slot, and resets gamepad focus.
        /// </summary>
        private void UpdateDisplayItems() {
            var cosmeticSlotTypeLocString = cosmeticSlotTypeVisualData.GetCosmeticSlotTypeLocString(lastCosmeticSlotType, false);
            optionsLocStringEvent.StringReference = cosmeticSlotTypeLocString;
            
            // When true, the slot cannot be left empty, so no "nothing" entry is offered and the
            // list fills from index 0.
            var doesRequireDefaultAttached = CosmeticSlotTypeHelper.DoesRequireDefaultAttached(lastCosmeticSlotType);
            
            foreach (var cosmeticDefinition in cosmeticDefinitions) {
                var isEmote = CosmeticSlotTypeHelper.IsEmoteSlot(cosmeticDefinition.SlotType);
                var isMatch = (cosmeticDefinition.SlotType == lastCosmeticSlotType);
                var gameUiButton = cosmeticDefinition.Item.GetGameUIButton();
                
                // Background
                if (isMatch) {
                    gameUiButton.Button.image.sprite = isEmote ? emoteButtonActiveSprite : bigButtonActiveSprite;
                    gameUiButton.Button.spriteState = isEmote ? emoteButtonActiveSpriteState : bigButtonActiveSpriteState;

                    var itemPosition = cosmeticDefinition.Item.transform.localPosition;
                    backgroundSelectionRt.localPosition = new Vector3(itemPosition.x, itemPosition.y + backgroundSelectionOffset);
                    foregroundSelectionRt.localPosition = new Vector3(itemPosition.x, itemPosition.y + foregroundSelectionOffset);
                    foregroundSelectionLocStringEvent.StringReference = cosmeticSlotTypeLocString;
                    // The selection markers follow the open slot button but are hidden for emote
                    // slots.
                    backgroundSelectionRt.gameObject.SetActive(!CosmeticSlotTypeHelper.IsEmoteSlot(lastCosmeticSlotType));
                    foregroundSelectionRt.gameObject.SetActive(!CosmeticSlotTypeHelper.IsEmoteSlot(lastCosmeticSlotType));
                }
                else {
                    gameUiButton.Button.image.sprite = isEmote ? emoteButtonDefaultSprite : bigButtonDefaultSprite;
                    gameUiButton.Button.spriteState = isEmote ? emoteButtonDefaultSpriteState : bigButtonDefaultSpriteState;
                }
            }

            // The first select item is the "nothing" item that will have no sprite
            if (!doesRequireDefaultAttached) {
                selectItems[0].ResetItem();
            }
            
            // Okay, identical emotes go in the same spot
            var visualSlotType = lastCosmeticSlotType;
            
            // All emote slots list cosmetics whose data type is Emote1. For example, opening
            // Emote3 still lists the Emote1-typed emotes, and only the highlight depends on
            // Emote3.
            if (CosmeticSlotTypeHelper.IsEmoteSlot(visualSlotType)) {
                visualSlotType = CosmeticSlotType.Emote1;
            }

            // Every cell is emptied and drawn unselected first, so cells left over from a longer
            // list for another slot show nothing.
            foreach (var select in selectItems) {
                select.ResetItem();
                var gameUiButton = select.GetGameUIButton();
                gameUiButton.Button.image.sprite = cosmeticButtonDefaultSprite;
                gameUiButton.Button.spriteState = cosmeticButtonDefaultSpriteState;
            }

            var itemIndex = doesRequireDefaultAttached ? 0 : 1;
            var isCategoryActive = false;
            
            foreach (var cosmeticWrapper in cosmeticWrappers) {
                if (cosmeticWrapper.CosmeticData.CosmeticSlotType != visualSlotType) {
                    continue;
                }

                var characterClasses = cosmeticWrapper.CosmeticData.CharacterClassFilter;

                // An empty class filter means the cosmetic fits every class.
                if (characterClasses.Count > 0 && !characterClasses.Contains(classType)) {
                    continue;
                }

                // Matching cosmetics beyond the configured select items are not listed.
                if (itemIndex >= selectItems.Count) {
                    break;
                }

                var item = selectItems[itemIndex];
                item.gameObject.SetActive(true);
                item.SetCosmeticData(ownerEntHandle, cosmeticWrapper.CosmeticData, false);

                // Compared with the wrapper's current slot, not the visual slot, so only the emote
                // equipped in this exact emote slot is highlighted.
                if (cosmeticWrapper.CosmeticSlot == lastCosmeticSlotType) {
                    isCategoryActive = true;
                    var itemGameUiButton = item.GetGameUIButton();
                    itemGameUiButton.Button.image.sprite = cosmeticButtonActiveSprite;
                    itemGameUiButton.Button.spriteState = cosmeticButtonActiveSpriteState;
                }
                
                itemIndex += 1;
            }

            if (!doesRequireDefaultAttached) {
                var firstSelectItem = selectItems[0];

                // Find the "nothing" sprite for the header
                foreach (var cosmeticDefinition in cosmeticDefinitions) {
                    if (cosmeticDefinition.SlotType == lastCosmeticSlotType) {
                        firstSelectItem.SetManualItem(cosmeticDefinition.DefaultSprite, 0, unsetColor);
                    }
                }

                // If nothing is equipped in an optional slot, the "nothing" entry is shown as the
                // active choice.
                if (!isCategoryActive) {
                    var firstSelectItemGameUiButton = firstSelectItem.GetGameUIButton();
                    firstSelectItemGameUiButton.Button.image.sprite = cosmeticButtonActiveSprite;
                    firstSelectItemGameUiButton.Button.spriteState = cosmeticButtonActiveSpriteState;
                }
            }
            
            // The preview is positioned by the visual slot type, so all emote slots use the same
            // positioning.
            characterPreview.SetSpecialPositioning(CharacterPreviewUI.GetSpecialPositioningForCosmeticType(visualSlotType));
            
            // Lastly, reset the gamepad selectable
            NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable);
        }

        /// <summary>
        /// Switches to this slot button's category, then moves gamepad focus into the list. It
        /// overrides the focus that UpdateDisplayItems just set.
        /// </summary>
        private void ItemDefinitionSelected(InventoryItemUI ui) {
            // Set the item definition and then try to match it with a "selected" item
            lastDefinitionItem = ui;
            ItemSelected(ui);
            
            if (ui.ItemData is CosmeticData selectedCosmetic) {
                foreach (var select in selectItems) {
                    // Matched by reference, so focus goes to the list cell holding the very
                    // CosmeticData instance shown on the slot button.
                    if (ReferenceEquals(select.ItemData, ui.ItemData)) {
                        NavigationHelper.SetNavigationSelectable(select.GetGameUIButton().GetSelectable());
                        break;
                    }
                }
            }
            else {
                // This is a "header" element - select the item for the gamepad to be on first
                var first = selectItems.FirstOrDefault();

                if (first != null) {
                    NavigationHelper.SetNavigationSelectable(first.GetGameUIButton().GetSelectable());
                }
            }
        }

        /// <summary>
        /// List cells are handled by TryDisplayItemInteracted. Anything else is looked up among the
        /// slot buttons, and choosing the slot that is already open does nothing.
        /// </summary>
        private void ItemSelected(InventoryItemUI ui) {
            if (TryDisplayItemInteracted(ui)) {
                return;
            }

            var newSelectedCosmeticSlotType = lastCosmeticSlotType;

            foreach (var cosmeticDefinition in cosmeticDefinitions) {
                if (ReferenceEquals(ui, cosmeticDefinition.Item)) {
                    newSelectedCosmeticSlotType = cosmeticDefinition.SlotType;
                    break;
                }
            }

            if (newSelectedCosmeticSlotType != lastCosmeticSlotType) {
                // If we are switching between two emote slots, the scroll position won't be 
                // reset in the next step. This looked odd in the guild as only the second panel
                // was visible with emotes.
                var switchBetweenEmotes = CosmeticSlotTypeHelper.IsEmoteSlot(lastCosmeticSlotType) &&
                                          CosmeticSlotTypeHelper.IsEmoteSlot(newSelectedCosmeticSlotType);
                lastCosmeticSlotType = newSelectedCosmeticSlotType;

                if (!switchBetweenEmotes) {
                    scrollRect.verticalNormalizedPosition = 1.0f;
                }

                // The emote played is the one shown on the chosen emote slot button, looping.
                // Non-emote slots stop any playing emote.
                if (CosmeticSlotTypeHelper.IsEmoteSlot(newSelectedCosmeticSlotType) && ui.ItemData is CosmeticData cosmeticData) { 
                    characterPreview.PlayEmote(cosmeticData, setPlayEmoteLooping: true);
                }
                else {
                    characterPreview.StopPlayingEmote();
                }

                UpdateDisplayItems();
            }
        }

        /// <summary>
        /// Returns false for anything that is not a list cell, and for empty cells other than index
        /// 0. Index 0 with no data is the "nothing" choice and unequips the open slot.
        /// </summary>
        private bool TryDisplayItemInteracted(InventoryItemUI ui) {
            // Handle when one is presented by the next generation of items (ui actually a select item)
            if (!selectItems.Contains(ui)) {
                return false;
            }
            
            // It's not the null generic slot - that's at the first spot and we know if it's the "definition" based, so pass through.
            if (ui.ItemData == null) {
                if (selectItems.IndexOf(ui) != 0) {
                    return false;
                }
            }
                
            // Unequip the selected item
            var originalWrapper = cosmeticWrappers.Find(wrapper => wrapper.CosmeticSlot == lastCosmeticSlotType);
            originalWrapper?.SetCosmeticSlot(CosmeticSlotType.None);
                
            // Reset all the old definition items
            foreach (var cosmeticDefinition in cosmeticDefinitions) {
                if (ReferenceEquals(cosmeticDefinition.Item.ItemData, ui.ItemData) 
                    && cosmeticDefinition.SlotType != lastCosmeticSlotType 
                    && !CosmeticSlotTypeHelper.DoesRequireDefaultAttached(cosmeticDefinition.SlotType)) {
                    cosmeticDefinition.Item.SetManualItem(cosmeticDefinition.DefaultSprite, 0, unsetColor);
                }
            }
                
            // Equip the new wrapper
            if (ui.ItemData is CosmeticData cosmeticData) {
                // The first wrapper holding this exact CosmeticData instance moves into the open
                // slot, even if it was attached elsewhere.
                var replacementWrapper = cosmeticWrappers.Find(wrapper => ReferenceEquals(wrapper.CosmeticData, cosmeticData));
                replacementWrapper?.SetCosmeticSlot(lastCosmeticSlotType);
            }
                
            characterPreview.SetCosmeticWrapperOverrides(cosmeticWrappers);
                
            if (CosmeticSlotTypeHelper.IsEmoteSlot(lastCosmeticSlotType) && ui.ItemData is CosmeticData innerCosmeticData) { 
                characterPreview.PlayEmote(innerCosmeticData, setPlayEmoteLooping: true);
            }
            else {
                characterPreview.StopPlayingEmote();
            }
                
            // Only the open slot's button is redrawn, showing either the chosen cosmetic or the
            // empty sprite for the "nothing" choice.
            foreach (var cosmeticDefinition in cosmeticDefinitions) {
                if (cosmeticDefinition.SlotType == lastCosmeticSlotType) {
                    if (ui.ItemData is CosmeticData selectedCosmeticData) {
                        var showBackground = !CosmeticSlotTypeHelper.IsEmoteSlot(cosmeticDefinition.SlotType);
                        cosmeticDefinition.Item.SetCosmeticData(ownerEntHandle, selectedCosmeticData, showBackground);
                    }
                    else {
                        cosmeticDefinition.Item.SetManualItem(cosmeticDefinition.DefaultSprite, 0, unsetColor);
                    }
                }
            }
                
            UpdateDisplayItems();
            return true;
        }

        private void ItemDefinitionHovered(InventoryItemUI ui) {
            CosmeticItemHovered(ui);
        }

        /// <summary>
        /// Besides raising the tooltip, it records the hovered cell so the B input can back out of
        /// the list first, and it scrolls the list so the cell stays in view.
        /// </summary>
        private void ItemHovered(InventoryItemUI ui) {
            CosmeticItemHovered(ui);

            // Need to handle when we hit the "header" elements to reset gamepad navigation
            lastItem = ui;
            
            if (scrollRect == null || ui.transform is not RectTransform uiRt) {
                return;
            }
            
            scrollRect.FrameElementInViewportForGamepad(uiRt);
        }

        /// <summary>
        /// Raises a tooltip only for items that hold CosmeticData, placed at the item's top tooltip
        /// position and anchored middle-bottom.
        /// </summary>
        private void CosmeticItemHovered(InventoryItemUI ui) {
            if (ui.ItemData is CosmeticData cosmeticData) {
                var editedPosition = ui.TopTooltipPos;
                var tooltipAnchor = TooltipAnchor.MiddleBottom;
                OnItemHovered?.Invoke(cosmeticData, editedPosition, tooltipAnchor);
            }
        }

        private void ItemUnhovered() {
            OnItemUnhovered?.Invoke();
        }

        /// <summary>
        /// Hands over the wrappers and then closes with changed set to false. The close carries the
        /// X button's selected audio only when playAudio is true.
        /// </summary>
        public void TriggerConfirmButton(bool playAudio) {
            OnConfirmButtonSelected?.Invoke(classType, cosmeticWrappers);
            
            EventReference? exitAudio = playAudio ? xButton.GetButtonSelectedAudioEvent() : null;
            OnXButtonClicked?.Invoke(false, exitAudio);
        }

        /// <summary>
        /// Checks handlers in a fixed order and stops at the first that consumes the input. The
        /// checks run in this order: B, the X button, Escape, Confirm, slot buttons, list cells,
        /// then the preview.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps) {
            if (isLocked) {
                return false;
            }
            
            // B works in two steps: the first press leaves the list by clearing lastItem and
            // refocusing, and a later press closes the screen.
            if (inputSignal.InputName == GameInputName.BGeneric) {
                // Do not exit if we are considering on-the-fly replacement choices
                if (lastItem != null) {
                    lastItem = null;
                    NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable);
                    return true;
                }
                
                var didItemsChange = (originalCosmeticHash != GetCurrentCosmeticHash());
                OnXButtonClicked?.Invoke(didItemsChange, null);
                return true;
            }
            
            if (xButton.TryTrigger(inputSignal)) {
                var didItemsChange = (originalCosmeticHash != GetCurrentCosmeticHash());
                OnXButtonClicked?.Invoke(didItemsChange, null);
                return true;
            }

            if (inputSignal.InputName == GameInputName.EscapeScreen) {
                var didItemsChange = (originalCosmeticHash != GetCurrentCosmeticHash());
                // Only Escape closes the screen with the X button's audio; B and the X button pass
                // null.
                OnXButtonClicked?.Invoke(didItemsChange, xButton.GetButtonSelectedAudioEvent());
                return true;
            }

            if (confirmButton.TryTrigger(inputSignal)) {
                TriggerConfirmButton(false);
                return true;
            }

            foreach (var cosmeticDefinition in cosmeticDefinitions) {
                if (cosmeticDefinition.Item.ApplyScreenInput(inputSignal)) {
                    return true;
                }
            }

            foreach (var selectItem in selectItems) {
                if (selectItem.ApplyScreenInput(inputSignal)) {
                    return true;
                }
            }

            if (characterPreview.ApplyScreenInput(inputSignal)) {
                return true;
            }

            return false;
        }
    }
}
