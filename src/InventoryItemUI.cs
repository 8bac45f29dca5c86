/*
 * A MonoBehaviour slot that shows one entry (equipment, cosmetic, bundle, trinket, ability, class,
 * stage book, villain, quest, decal or a hand-supplied sprite) and turns screen input into
 * callbacks for the screen that owns it. Callers run Initialize, then one of the Set… methods.
 * Most of those methods call ResetItem when the new data object differs by reference from the
 * stored one, then start a sprite load through addressableSpriteHelper, which Update advances each
 * frame into icon. ApplyScreenInput reads each InputSignal against the hover, drag, swap and
 * gamepad-highlight flags and picks which On… action to invoke. Update redraws the highlight,
 * hold-progress and click-icon visuals from those same flags.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.EcsEventSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using LansaLix.UI;

namespace LansaLix {
    public sealed class InventoryItemUI : MonoBehaviour {

        [SerializeField] private bool useHoverEffect = true;
        [SerializeField] private CurrencyVisualData currencyVisualData;
        /// <summary>
        /// World positions of these four anchors are exposed through the
        /// Left/Right/Top/BottomTooltipPos properties.
        /// </summary>
        [SerializeField, AssertNotNull] private Transform leftTooltipPos;
        [SerializeField, AssertNotNull] private Transform rightTooltipPos;
        [SerializeField, AssertNotNull] private Transform topTooltipPos;
        [SerializeField, AssertNotNull] private Transform bottomTooltipPos;
        [SerializeField] private RarityVisualData rarityVisualData;
        [SerializeField] private GameObject gleam;
        [SerializeField] private Image rarityBackground;
        [SerializeField] private Image icon;
        [SerializeField] private Image hoverEffect;
        [SerializeField] private GameUIButton button;
        [SerializeField] private Image clickIcon;
        [SerializeField] private LocalizeStringEvent valueLabelLocEvent;
        [SerializeField] private Image gamepadSelectionImage;
        [SerializeField] private InputIconContainerUI inputIconContainerX;
        /// <summary>
        /// Gates the hold-to-drop prompt in three places: the initial visibility set in Initialize,
        /// the per-frame visibility in UpdateHighlight, and the HoldToDrop state chosen in
        /// SetEquipment.
        /// </summary>
        [SerializeField] private bool canShowXHold;
        [SerializeField] private InputIconContainerUI inputIconContainerXHold;
        [SerializeField] private InputIconUI inputIconRT;
        /// <summary>
        /// Only has an effect together with a non-negative stack count passed to SetEquipment.
        /// </summary>
        [SerializeField] private bool canShowStatusCount;
        [SerializeField] private GameObject statusCountObj;
        [SerializeField] private LocalizeStringEvent statusCountLocEvent;

        /// <summary>
        /// Hidden by ResetItem and shown only through SetHudMasteryFrame.
        /// </summary>
        [SerializeField, Header("Don't use this ref in Logbook due to animations, safe elsewhere")]
        private GameObject hudMasteryFrame;

        public InventoryLocation InventoryLocation { get; private set; } = InventoryLocation.None;
        public Handle<Inventory> InventoryHandle { get; private set; } = Handle<Inventory>.Invalid;
        public EntityHandle ItemEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Also filled by SetCosmeticData and SetCosmeticBundleData through SetBaseItem, so it is
        /// non-null for those as well as for equipment; the trinket, ability, decal, quest, class,
        /// stage book and villain setters leave it null.
        /// </summary>
        public IItemable ItemData { get; private set; }
        /// <summary>
        /// Each of these is cleared by ResetItem and compared by reference in its own setter to
        /// decide whether the art changed and the slot must be reset.
        /// </summary>
        public AbilityData AbilityData { get; private set; }
        public CharacterClassData CharacterClassData { get; private set; }
        public StageBookData StageBookData { get; private set; }
        public VillainData VillainData { get; private set; }
        public CosmeticData CosmeticData { get; private set; }
        public CosmeticBundleData CosmeticBundleData { get; private set; }
        public TrinketData TrinketData { get; private set; }
        public QuestData VictoryBoardQuestData { get; private set; }
        public CharacterFaceDecalData DecalData { get; private set; }

        /// <summary>
        /// Gates selection in ApplyScreenInput and the RT prompt in UpdateHighlight; ResetItem does
        /// not touch it.
        /// </summary>
        public bool AllowClicks { get; set; } = true;

        public Vector3 LeftTooltipPos => leftTooltipPos.position;
        public Vector3 RightTooltipPos => rightTooltipPos.position;
        public Vector3 TopTooltipPos => topTooltipPos.position;
        public Vector3 BottomTooltipPos => bottomTooltipPos.position;

        /// <summary>
        /// Single delegate fields set by the owner, raised from ApplyScreenInput; OnSelfUnhovered
        /// is also raised from OnApplicationFocus.
        /// </summary>
        public Action<InventoryItemUI> OnSelfSelected;
        public Action<InventoryItemUI> OnSelfDetailsRequested;
        public Action<InventoryItemUI> OnSelfHovered;
        public Action OnSelfUnhovered;
        public Action<InventoryItemUI> OnSelfNavEnter;
        public Action OnSelfNavExit;
        public Action<InventoryItemUI> OnSelfDragBegin;
        public Action<InventoryItemUI> OnSelfDragEnd;
        public Action<InventoryItemUI> OnSelfPinged;
        public Action<InventoryItemUI> OnSelfGamepadDrop;

        /// <summary>
        /// Only SetHoverItemValueType gives these a value; ResetItem returns them to None and 0.
        /// </summary>
        public long HoverItemValue { get; private set; }
        public HoverItemValueType HoverItemValueType { get; private set; }
        /// <summary>
        /// When true, SetEquipment never offers the hold-to-drop prompt, even for droppable
        /// equipment.
        /// </summary>
        public bool ForceCannotDrop { get; private set; }

        public GameUIButton GetGameUIButton() {
            return button;
        }

        public Image GetIcon() {
            return icon;
        }

        public bool IsHovered { get; private set; }
        public bool IsGamepadHighlighted => gamepadHighlighted;

        private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();
        private bool isDragging;
        /// <summary>
        /// While true, UpdateHighlight draws a glow instead of the normal hover effect and hides
        /// the hold prompt, X hold tracking and drag input are ignored, and A selects the slot.
        /// </summary>
        private bool swapHighlighted;
        private bool gamepadHighlighted;
        /// <summary>
        /// Defaults that Initialize replaces; passed both to the input signal's hold checks and to
        /// the hold icon, so the prompt and the trigger use the same thresholds.
        /// </summary>
        private float holdToPressButtonDuration = 1f;
        private float holdToPressMinimumButtonDuration = 0.2f;
        /// <summary>
        /// Progress of the current X hold: copied from PolledDuration while between the two
        /// thresholds, zeroed when the hold resets, fires or the item is reset.
        /// </summary>
        private double pressedInspectDuration;
        /// <summary>
        /// Set when a hold-to-drop fires so that a button trigger handled later, before the next
        /// Update, does not also select the slot; Update clears it last.
        /// </summary>
        private bool didTriggerHoldThisFrame;
        
        /// <summary>
        /// Advances the sprite load first, then redraws the visuals from the flags that
        /// ApplyScreenInput and the setters changed.
        /// </summary>
        private void Update() {
            UpdateAssetLoad();
            UpdateHighlight();
            UpdateHoldVisuals();
            UpdateClickIcon();

            didTriggerHoldThisFrame = false;
        }

        public void UpdateAssetLoad() {
            addressableSpriteHelper.Update(icon);
        }
        
        private void UpdateHighlight() {
            gamepadSelectionImage.gameObject.SetActive(gamepadHighlighted);
            inputIconContainerX.gameObject.SetActive(gamepadHighlighted);
            // The hold prompt needs gamepad highlight and canShowXHold, and is hidden in swap
            // mode, matching ApplyScreenInput's rule that X holds are ignored during a swap.
            inputIconContainerXHold.gameObject.SetActive(gamepadHighlighted && canShowXHold && !swapHighlighted);
            // The RT prompt is shown only for EquipmentData with CanConsume; the RT selection path
            // in ApplyScreenInput does not check that itself.
            inputIconRT.gameObject.SetActive(AllowClicks && gamepadHighlighted && ItemData is EquipmentData {CanConsume: true});

            // In swap mode a slot holding an item, ability or cosmetic shows the hover image as a
            // glow (alpha from GlowHelper) only while not hovered and skips the normal rule. An
            // empty slot falls through to the normal rule.
            if (swapHighlighted) {
                if (ItemData != null || AbilityData != null || CosmeticData != null) {
                    hoverEffect.color = hoverEffect.color.SetAlpha(
                        GlowHelper.GetAlpha(0f, 1f, 1f));
                    hoverEffect.gameObject.SetActive(!IsHovered);
                    return;
                }
            }

            var shouldShowHoverEffect = (IsHovered && (button.State == GameUIButton.StateType.Enabled) && useHoverEffect);
            hoverEffect.gameObject.SetActive(shouldShowHoverEffect);
        }
        
        private void UpdateHoldVisuals() {
            inputIconContainerXHold.SetHoldDuration(pressedInspectDuration, holdToPressButtonDuration, holdToPressMinimumButtonDuration);
        }

        private void UpdateClickIcon() {
            // The click icon is hidden by a clear colour while a gamepad is in use; whether it is
            // active at all is decided separately by SetEquipment and ResetItem.
            clickIcon.color = NavigationHelper.IsUsingGamepad ? Color.clear : Color.white;
        }

        /// <summary>
        /// Sets up what later calls rely on: the databases that addressableSpriteHelper receives
        /// and the hold thresholds that ApplyScreenInput and the hold icon use.
        /// </summary>
        public void Initialize(InventoryLocation setInvLocation, ClientAssetDB setClientAssetDb, EventDB setEventDb, 
            float setHoldToPressButtonDuration = 1f, float setHoldToPressMinimumButtonDuration = .2f) {
            InventoryLocation = setInvLocation;
            addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb);
            inputIconContainerX.SetState(InputIconContainerUI.State.Inspect);
            inputIconContainerXHold.SetState(InputIconContainerUI.State.NONE);
            // Sets only the starting visibility; UpdateHighlight recomputes it every frame.
            inputIconContainerXHold.gameObject.SetActive(canShowXHold);
            holdToPressButtonDuration = setHoldToPressButtonDuration;
            holdToPressMinimumButtonDuration = setHoldToPressMinimumButtonDuration;
            didTriggerHoldThisFrame = false;
        }

        /// <summary>
        /// Returns the slot to empty. It clears every data property, handle and hover value, hides
        /// the icon, labels and frames, clears the pending sprite load, disables the button and
        /// removes the gleam and gamepad highlight. swapHighlighted and AllowClicks are left as
        /// they were.
        /// </summary>
        public void ResetItem() {
            InventoryHandle = Handle<Inventory>.Invalid;
            ItemEntityHandle = EntityHandle.InvalidEntity;
            ItemData = null;
            AbilityData = null;
            CharacterClassData = null;
            StageBookData = null;
            VillainData = null;
            CosmeticData = null;
            CosmeticBundleData = null;
            TrinketData = null;
            VictoryBoardQuestData = null;
            DecalData = null;
            HoverItemValueType = HoverItemValueType.None;
            HoverItemValue = 0;
            // The setters that skip SetBaseItem (trinket, quest, class, stage book, villain) keep
            // this Common colour after a reset.
            rarityBackground.color = rarityVisualData.GetColor(RarityType.Common);
            icon.sprite = null;
            icon.gameObject.SetActive(false);
            IsHovered = false;
            isDragging = false;
            hoverEffect.gameObject.SetActive(false);
            clickIcon.gameObject.SetActive(false);
            valueLabelLocEvent.gameObject.SetActive(false);
            addressableSpriteHelper.Clear();
            hudMasteryFrame.SetActive(false);
            statusCountObj.SetActive(false);
            inputIconContainerXHold.SetState(InputIconContainerUI.State.NONE);
            pressedInspectDuration = 0;
            ForceCannotDrop = false;
            SetButtonState(false);
            SetGleamActive(false);
            SetGamepadHighlighted(false);
            didTriggerHoldThisFrame = false;
        }

        /// <summary>
        /// Sets both the GameUIButton state, which UpdateHighlight reads to allow the hover effect,
        /// and the underlying Button's interactability.
        /// </summary>
        public void SetButtonState(bool interactable) {
            button.SetState(interactable ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled, false);
            button.Button.interactable = interactable;
        }

        /// <summary>
        /// A quantity of 0 or 1 hides the label, so earlier text does not stay on screen. The
        /// localised string chooses how to format the value; for 25000 it gets count=25000,
        /// thousands=25 and tenthousands=2.5.
        /// </summary>
        private void SetQuantity(long quantity) {
            if (quantity > 1) {
                var thousandsValue = quantity / 1000f;
                var tenThousandsValue = (quantity / 10000f);

                LocalizationHelper.SetFloatVariable(valueLabelLocEvent, "tenthousands", tenThousandsValue);
                LocalizationHelper.SetFloatVariable(valueLabelLocEvent, "thousands", thousandsValue);
                LocalizationHelper.SetLongVariable(valueLabelLocEvent, "count", quantity);

                valueLabelLocEvent.gameObject.SetActive(true);
            } else {
                valueLabelLocEvent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The first match wins, in this order: cosmetic (small icon), bundle, equipment, shines
        /// amount, trinket currency. If nothing matches, or the trinket visual entry is missing,
        /// the slot keeps its previous content because nothing calls ResetItem.
        /// </summary>
        public void SetSeasonReward(SeasonRewardData seasonRewardData, EntityHandle entityHandle) {
            if (seasonRewardData.CosmeticData != null) {
                SetCosmeticData(entityHandle, seasonRewardData.CosmeticData, false);
                return;
            }
            
            if (seasonRewardData.CosmeticBundleData != null) {
                SetCosmeticBundleData(entityHandle, seasonRewardData.CosmeticBundleData);
                return;
            }
            
            if (seasonRewardData.EquipmentData != null) {
                // An invalid inventory handle and a stack count of -1 mean no status count is
                // shown.
                SetEquipment(Handle<Inventory>.Invalid, -1, entityHandle, seasonRewardData.EquipmentData, false);
                return;
            }

            if (seasonRewardData.CurrencyAmount > 0) {
                var visualEntry = currencyVisualData.ShinesVisualEntry;
                // The amount goes through SetQuantity; for example 25000 shows the label, while 1
                // would hide it.
                SetManualItem(visualEntry.Sprite64, seasonRewardData.CurrencyAmount);

            } else if (seasonRewardData.TrinketCurrencyAmount > 0 &&
                       currencyVisualData.TryGetCurrencyVisualEntry(CurrencyType.Trinket, out CurrencyVisualEntry trinketVisualEntry)) {
                // Trinket currency shows only the sprite, without the amount.
                SetManualItem(trinketVisualEntry.Sprite64);
            }
        }

        /// <summary>
        /// itemData must be non-null because its icon address is read unconditionally. Passing the
        /// same object again skips ResetItem and the sprite reload, so only the handles, drop flag,
        /// stack count and click icon are refreshed.
        /// </summary>
        public void SetEquipment(Handle<Inventory> setInventoryHandle, int optionalStackCount, EntityHandle setItemEntHandle, IItemable itemData, bool setForceCannotDrop) {
            var artChanged = (itemData != ItemData);
            if (artChanged) {
                ResetItem();
            }

            InventoryHandle = setInventoryHandle;
            ForceCannotDrop = setForceCannotDrop;
            ItemEntityHandle = setItemEntHandle;
            SetBaseItem(itemData, itemData.AssetAddressIcon, artChanged);
            var equipmentCanConsume = false;
          
            if (itemData is EquipmentData equipmentData) {
                equipmentCanConsume = equipmentData.CanConsume;
                // HoldToDrop requires CanDrop, no ForceCannotDrop and canShowXHold; anything else
                // sets NONE.
                inputIconContainerXHold.SetState((equipmentData.CanDrop && !ForceCannotDrop && canShowXHold) ? InputIconContainerUI.State.HoldToDrop : InputIconContainerUI.State.NONE);
                // A count of -1 hides the counter, but the count variable is still written.
                statusCountObj.SetActive(optionalStackCount >= 0 && canShowStatusCount);
                LocalizationHelper.SetIntVariable(statusCountLocEvent, "count", optionalStackCount);
            }
            
            // Only consumable equipment shows the click icon; any other IItemable hides it.
            clickIcon.gameObject.SetActive(equipmentCanConsume);
            SetButtonState(true);
        }

        /// <summary>
        /// useLargeSize only changes which icon address is loaded. SetBaseItem also stores
        /// cosmeticData in ItemData and colours the background by its rarity.
        /// </summary>
        public void SetCosmeticData(EntityHandle ownerEntHandle, CosmeticData cosmeticData, bool useLargeSize) {
            var artChanged = (cosmeticData != CosmeticData);
            if (artChanged) {
                ResetItem();
            }

            InventoryHandle = Handle<Inventory>.Invalid;
            ItemEntityHandle = ownerEntHandle;
            SetBaseItem(cosmeticData, useLargeSize ? cosmeticData.AssetAddressIconLarge : cosmeticData.AssetAddressIcon, artChanged);
            CosmeticData = cosmeticData;
            SetButtonState(true);
        }
        
        public void SetCosmeticBundleData(EntityHandle ownerEntHandle, CosmeticBundleData cosmeticBundleData) {
            var artChanged = (cosmeticBundleData != CosmeticBundleData);
            if (artChanged) {
                ResetItem();
            }

            InventoryHandle = Handle<Inventory>.Invalid;
            ItemEntityHandle = ownerEntHandle;
            // Bundles always use the large icon address.
            SetBaseItem(cosmeticBundleData, cosmeticBundleData.AssetAddressIconLarge, artChanged);
            CosmeticBundleData = cosmeticBundleData;
            SetButtonState(true);
        }

        /// <summary>
        /// Skips SetBaseItem, so ItemData stays null and the background keeps whatever colour the
        /// slot already had (Common after a reset).
        /// </summary>
        public void SetTrinketData(EntityHandle ownerEntHandle, TrinketData trinketData) {
            var artChanged = (trinketData != TrinketData);
            if (artChanged) {
                ResetItem();
            }

            InventoryHandle = Handle<Inventory>.Invalid;
            ItemEntityHandle = ownerEntHandle;
            
            if (artChanged) {
                icon.gameObject.SetActive(false);
                addressableSpriteHelper.StartSpriteLoad(ItemEntityHandle, trinketData.AssetAddressIcon128);
            }
            
            TrinketData = trinketData;
            SetButtonState(true);
        }

        public void SetVictoryBoardQuestData(EntityHandle ownerEntHandle, QuestData victoryBoardQuestData) {
            var artChanged = (victoryBoardQuestData != VictoryBoardQuestData);
            if (artChanged) {
                ResetItem();
            }

            InventoryHandle = Handle<Inventory>.Invalid;
            ItemEntityHandle = ownerEntHandle;
            
            if (artChanged) {
                icon.gameObject.SetActive(false);
                var assetAddress = victoryBoardQuestData.AssetAddressVictoryBoardIcon;
                // A null or empty address starts no load, so the icon stays hidden after a reset.
                if (!string.IsNullOrEmpty(victoryBoardQuestData.AssetAddressVictoryBoardIcon)) {
                   addressableSpriteHelper.StartSpriteLoad(ItemEntityHandle, assetAddress); 
                }
            }
            
            VictoryBoardQuestData = victoryBoardQuestData;
            SetButtonState(true);
        }

        /// <summary>
        /// The quantity label is refreshed even when the item is unchanged; 0 or 1 hides it.
        /// </summary>
        public void SetStatelessItem(EntityHandle ownerEntHandle, IItemable itemData, long quantity) {
            var artChanged = (itemData != ItemData);
            if (artChanged) {
                ResetItem();
            }

            InventoryHandle = Handle<Inventory>.Invalid;
            ItemEntityHandle = ownerEntHandle;
            SetQuantity(quantity);
            SetBaseItem(itemData, itemData.AssetAddressIcon, artChanged);
            SetButtonState(true);
        }

        public void SetDecal(EntityHandle ownerEntHandle, CharacterFaceDecalData decalData) {
            var artChanged = (decalData != DecalData);
            if (artChanged) {
                ResetItem();
            }

            InventoryHandle = Handle<Inventory>.Invalid;
            ItemEntityHandle = ownerEntHandle;
            DecalData = decalData;
            // Decals use the RarityType.None colour instead of Common.
            rarityBackground.color = rarityVisualData.GetColor(RarityType.None);
            if (artChanged) {
                icon.gameObject.SetActive(false);
                addressableSpriteHelper.StartSpriteLoad(ItemEntityHandle, decalData.AssetAddressIcon);
            }
            
            SetButtonState(true);
        }
        
        /// <summary>
        /// Callers set ItemEntityHandle before calling this, because the sprite load is owned by
        /// that handle. The rarity colour is applied on every call, while the icon is hidden and
        /// reloaded only when the art changed.
        /// </summary>
        private void SetBaseItem(IItemable itemData, string assetAddressIcon, bool artChanged) {
            ItemData = itemData;
            rarityBackground.color = rarityVisualData.GetColor(itemData.Rarity);
            if (artChanged) {
                icon.gameObject.SetActive(false);
                addressableSpriteHelper.StartSpriteLoad(ItemEntityHandle, assetAddressIcon);
            }

            SetButtonState(true);
        }

        /// <summary>
        /// Always resets, with no art-change check and no sprite load: the sprite is shown at once,
        /// tinted white unless a colour is given, and the default quantity of 0 hides the label.
        /// </summary>
        public void SetManualItem(Sprite sprite, long quantity = 0, Color? color = null) {
            ResetItem();

            rarityBackground.color = rarityVisualData.GetColor(RarityType.Common);
            icon.sprite = sprite;
            icon.color = color ?? Color.white;
            icon.gameObject.SetActive(true);
            SetQuantity(quantity);
            SetButtonState(true);
        }
        
        /// <summary>
        /// The hover type and value are assigned after SetManualItem because its ResetItem would
        /// otherwise clear them back to None and 0.
        /// </summary>
        public void SetHoverItemValueType(HoverItemValueType setHoverItemValueType, Sprite sprite, long quantity) {
            SetManualItem(sprite, quantity);
            HoverItemValueType = setHoverItemValueType;
            HoverItemValue = quantity;
            SetButtonState(true);
        }

        /// <summary>
        /// Unlike the sprite overload, this does not reset: data properties and the quantity label
        /// from earlier content stay as they were while the new icon loads.
        /// </summary>
        public void SetManualItem(EntityHandle ownerEntHandle, string assetAddressIcon) {
            rarityBackground.color = rarityVisualData.GetColor(RarityType.Common);
            icon.gameObject.SetActive(false);
            addressableSpriteHelper.StartSpriteLoad(ownerEntHandle, assetAddressIcon);
            SetButtonState(true);
        }
        
        /// <summary>
        /// Same as SetEquipment for the icon and rarity, but without drop, stack-count or
        /// click-icon handling.
        /// </summary>
        public void SetUnlockedItem(EntityHandle ownerEntHandle, EquipmentData equipmentData) {
            var artChanged = (equipmentData != ItemData);
            if (artChanged) {
                ResetItem();
            }

            InventoryHandle = Handle<Inventory>.Invalid;
            ItemEntityHandle = ownerEntHandle;
            SetBaseItem(equipmentData, equipmentData.AssetAddressIcon, artChanged);
            SetButtonState(true);
        }
        
        /// <summary>
        /// Skips SetBaseItem, so ItemData stays null; the rarity comes from abilityData instead.
        /// </summary>
        public void SetUnlockedAbility(EntityHandle ownerEntHandle, AbilityData abilityData) {
            var artChanged = (abilityData != AbilityData);
            if (artChanged) {
                ResetItem();
            }

            InventoryHandle = Handle<Inventory>.Invalid;
            ItemEntityHandle = ownerEntHandle;
            AbilityData = abilityData;
            rarityBackground.color = rarityVisualData.GetColor(abilityData.Rarity);
            if (artChanged) {
                icon.gameObject.SetActive(false);
                addressableSpriteHelper.StartSpriteLoad(ItemEntityHandle, abilityData.AssetAddressIcon);
            }

            SetButtonState(true);
        }

        /// <summary>
        /// This setter and the stage book and villain setters load against an IClientAssetOwnerId
        /// and never assign InventoryHandle or ItemEntityHandle. Those handles are cleared only
        /// when the art changed and ResetItem ran.
        /// </summary>
        public void SetCharacterClassData(IClientAssetOwnerId clientAssetOwnerId, CharacterClassData characterClassData) {
            var artChanged = (characterClassData != CharacterClassData);
            if (artChanged) {
                ResetItem();
            }

            CharacterClassData = characterClassData;
            if (artChanged) {
                addressableSpriteHelper.StartSpriteLoad(clientAssetOwnerId, characterClassData.AssetAddressIcon64);
            }

            SetButtonState(true);
        }
        
        public void SetStageBookData(IClientAssetOwnerId clientAssetOwnerId, StageBookData stageBookData) {
            var artChanged = (stageBookData != StageBookData);
            if (artChanged) {
                ResetItem();
            }

            StageBookData = stageBookData;
            if (artChanged) {
                addressableSpriteHelper.StartSpriteLoad(clientAssetOwnerId, stageBookData.AssetAddressIcon);
            }

            SetButtonState(true);
        }

        public void SetVillainData(IClientAssetOwnerId clientAssetOwnerId, VillainData villainData) {
            var artChanged = (villainData != VillainData);
            if (artChanged) {
                ResetItem();
            }

            VillainData = villainData;
            if (artChanged) {
                addressableSpriteHelper.StartSpriteLoad(clientAssetOwnerId, villainData.AssetAddressIcon);
            }

            SetButtonState(true);
        }

        /// <summary>
        /// Only stores the flag; UpdateHighlight and ApplyScreenInput read it on their next run.
        /// </summary>
        public void SetSwapHighlighted(bool setSwapHighlighted) {
            swapHighlighted = setSwapHighlighted;
        }

        public bool GetSwapHighlighted() {
            return swapHighlighted;
        }
        
        public void SetGleamActive(bool setGleamActive) {
            gleam.SetActive(setGleamActive);
        }

        /// <summary>
        /// Dropping the highlight clears IsHovered without raising OnSelfUnhovered, unlike
        /// OnApplicationFocus.
        /// </summary>
        public void SetGamepadHighlighted(bool setGamepadHighlighted) {
            var wasGamepadHighlighted = gamepadHighlighted;
            gamepadHighlighted = setGamepadHighlighted;
            
            // unhover when unhighlighting via gamepad
            if (wasGamepadHighlighted && !gamepadHighlighted) {
                IsHovered = false;
            }
        }

        public void SetHudMasteryFrame(bool isMastered) {
            hudMasteryFrame.SetActive(isMastered);
        }
        
        /// <summary>
        /// Unity calls this when the application gains or loses focus; on loss, a hovered slot is
        /// unhovered and the owner is notified.
        /// </summary>
        public void OnApplicationFocus(bool hasFocus) {
            if (!hasFocus) {
                if (IsHovered) {
                    IsHovered = false;
                    OnSelfUnhovered?.Invoke();
                }
            }
        }
        
        /// <summary>
        /// Returns true when the signal is consumed. Checks run in a fixed order, and an earlier
        /// match ends the call: X hold progress (never consumes), hold-to-drop, selection, X tap
        /// hover toggle, button-scoped pointer, nav and drag events, then ping (never consumes).
        /// </summary>
        public bool ApplyScreenInput(InputSignal inputSignal) {
            // Inspect Polled
            if (inputSignal.InputName == GameInputName.XGeneric && !swapHighlighted) {
                // A reset hold zeroes the progress; otherwise the progress is updated only while
                // the polled time lies between the minimum and full thresholds.
                if (inputSignal.GetDidHoldActionResetValueForUI(GameInputName.XGeneric, holdToPressMinimumButtonDuration, holdToPressButtonDuration)) {
                    pressedInspectDuration = 0;
                }
                else if (inputSignal.IsWithinThreshold(holdToPressMinimumButtonDuration, holdToPressButtonDuration)) {
                    pressedInspectDuration = inputSignal.PolledDuration;
                }
            }  
            
            if (IsHovered || gamepadHighlighted) {
                // HoldToPress triggered
                if (inputSignal.GetDidTriggerHoldActionThisFrame(GameInputName.XGeneric, holdToPressButtonDuration)) {
                    if (!swapHighlighted) {
                        OnSelfGamepadDrop?.Invoke(this);
                        pressedInspectDuration = 0;
                        didTriggerHoldThisFrame = true;
                        return true;
                    }
                }
            }            
                        
            // Click or RB
            var shouldSelectItem = (!didTriggerHoldThisFrame && button.TryTrigger(inputSignal)) ||
                                   (gamepadHighlighted && inputSignal.GetDidPressThisFrame(GameInputName.RTGeneric)) ||
                                   (gamepadHighlighted && swapHighlighted && inputSignal.InputName == GameInputName.AGeneric);
            
            // Even a valid selection is dropped while dragging or when AllowClicks is false, and
            // the checks below continue.
            if (AllowClicks && !isDragging && shouldSelectItem) {
                IsHovered = true;
                OnSelfSelected?.Invoke(this);
                return true;
            }
            
            // Hover via A Press on Console
            if (gamepadHighlighted && !inputSignal.HasHitMinHoldThreshold(holdToPressMinimumButtonDuration)
                && inputSignal.GetDidReleaseThisFrame(GameInputName.XGeneric)) {
                IsHovered = !IsHovered;
                if (IsHovered) {
                    OnSelfHovered?.Invoke(this);
                }
                else {
                    OnSelfUnhovered?.Invoke();
                }

                return true;
            }

            // Every case below applies only to signals aimed at this slot's button.
            if (button.IsGameUIComponent(inputSignal.GameUI)) {
                switch (inputSignal.InputName) {
                    // Clears hover and notifies, but breaks instead of returning, so the signal
                    // stays unconsumed and the ping check still runs.
                    case GameInputName.NavExit:
                        IsHovered = false;
                        OnSelfNavExit?.Invoke();
                        break;

                    // Right Click/Info
                    case GameInputName.Info:
                        // While dragging, Info is ignored and left unconsumed.
                        if (!isDragging) {
                            IsHovered = true;
                            OnSelfDetailsRequested?.Invoke(this);
                            return true;
                        }

                        break;

                    // On Hover
                    case GameInputName.PointerEnter:
                        IsHovered = true;
                        OnSelfHovered?.Invoke(this);
                        return true;

                    // Stop hover
                    case GameInputName.PointerExit:
                        IsHovered = false;
                        OnSelfUnhovered?.Invoke();
                        return true;

                    // On Nav Enter
                    case GameInputName.NavEnter:
                        IsHovered = true;
                        OnSelfNavEnter?.Invoke(this);
                        return true;

                    // Drag Start LMB
                    case GameInputName.DragBegin:
                        // Drags start only with the left button, outside swap mode and not already
                        // dragging. isDragging then blocks selection and Info until DragEnd.
                        if (!swapHighlighted && !isDragging && inputSignal.IsWhichButton(PointerEventData.InputButton.Left)) {
                            IsHovered = false;
                            isDragging = true;
                            OnSelfDragBegin?.Invoke(this);
                            return true;
                        }

                        break;
                    // Drag Release
                    case GameInputName.DragEnd:
                        // Only ends a drag that this slot began.
                        if (!swapHighlighted && isDragging) {
                            IsHovered = false;
                            isDragging = false;
                            OnSelfDragEnd?.Invoke(this);
                            return true;
                        }

                        break;
                }
            }
            
            // Pings are reported for hovered or highlighted slots, but the method still returns
            // false.
            if (IsHovered || gamepadHighlighted) {
                if (inputSignal.InputName == GameInputName.PingClickDown) {
                    OnSelfPinged?.Invoke(this);
                }
            }

            return false;
        }
    }
}
