/*
 * Drives one ability slot in the game UI. SetAbility fills the slot from database queries: icon,
 * ascended frame, cooldown, upgrade pips, crit flames, mana cost and status stack count.
 * SetEmptyAbility clears the slot, and SetEnabled decides whether the slot can be used and which
 * overlay sprite it shows. Update refreshes highlight, flame fade, cooldown alert and hotkey
 * visibility every frame from fields that SetAbility and ApplyScreenInput change. ApplyScreenInput
 * turns input signals into selection and hover changes and reports them through the public Action
 * fields.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using static LansaLix.InputSystem.State;
using Localization = UnityEngine.Localization;
using FMODUnity;
using static LansaLix.LocalizationSystem.State;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using LansaLix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LansaLix
{
    public sealed class AbilityUI : MonoBehaviour
    {
        #region Field - Serialized
        /// <summary>
        /// Gives each upgrade pip its colour from the rarity of that upgrade in SetAbility.
        /// </summary>
        [SerializeField] private RarityVisualData rarityVisualData;
        
        [SerializeField] private Image art;
        [SerializeField] private Image hoverEffect;
        [SerializeField] private Sprite onHoverSprite;
        [SerializeField] private Sprite onSelectedSprite;
        [SerializeField] private TextMeshProUGUI hotkeyText;
        [SerializeField] private TextMeshProUGUI cooldownText;
        [SerializeField] private LocalizeStringEvent cooldownTextLocEvent;
        [SerializeField] private TextMeshProUGUI manaCostText;
        [SerializeField] private LocalizeStringEvent manaCostTextLocEvent;
        [SerializeField] private GameUIButton button;
        /// <summary>
        /// When false, UpdateCritAlpha hides the flames every frame, whatever goalCritAlpha is.
        /// </summary>
        [SerializeField] private bool canShowCritFlames;
        [SerializeField] private Image critFlames;
        [SerializeField] private Animator cooldownAnimator;
        /// <summary>
        /// This colour is used when the adjusted mana amount equals the ability's unadjusted mana
        /// cost, and adjustedManaCostColor is used when the two differ.
        /// </summary>
        [SerializeField] private Color unadjustedManaCostColor;
        [SerializeField] private Color adjustedManaCostColor;
        /// <summary>
        /// When false the stack value stays at -1, so statusCountObj is never shown.
        /// </summary>
        [SerializeField] private bool canShowStatusCount;
        [SerializeField] private GameObject statusCountObj;
        [SerializeField] private LocalizeStringEvent statusCountLocEvent;
        
        // frame visuals
        [Header("Frame Visuals")]
        [SerializeField] private Image frameImage;
        /// <summary>
        /// Ascended abilities use the Mastered sprites. The overlay then picks Enabled or Disabled
        /// from isInteractable in SetEnabled.
        /// </summary>
        [SerializeField] private Sprite frameBackingDefault;
        [SerializeField] private Sprite frameBackingMastered;
        [SerializeField] private Image overlayImage;
        [SerializeField] private Sprite abilityOverlayDefaultDisabled;
        [SerializeField] private Sprite abilityOverlayDefaultEnabled;
        [SerializeField] private Sprite abilityOverlayMasteredDisabled;
        [SerializeField] private Sprite abilityOverlayMasteredEnabled;

        [SerializeField] private Image gamepadSelectionImage;
        [SerializeField] private InputIconContainerUI inputIconContainerX;
        [SerializeField] private InputIconUI inputIconRT;
        #endregion
        
        #region Field - Public
        /// <summary>
        /// The bool is the new selection state. It can be false on a button press, which toggles
        /// selection off in combat and is always false outside combat.
        /// </summary>
        public Action<AbilityUI, bool> OnSelfSelected;
        public Action<AbilityUI> OnSelfDetailsRequested;
        public Action<AbilityUI> OnSelfHovered;
        public Action<AbilityUI> OnSelfNavEnter;
        public Action OnSelfUnhovered;
        public Action OnSelfNavExit;
        #endregion
        
        #region Field - Private
        /// <summary>
        /// The fraction of the remaining gap to goalCritAlpha closed each frame, not scaled by
        /// frame time. With alpha 0, goal 1 and 0.75, the alpha goes 0.75, then 0.9375, then about
        /// 0.984.
        /// </summary>
        [SerializeField, Range(0, 1)] private float critFlameTweenValue = 0.75f;
        
        /// <summary>
        /// Stays null when no binding is found, and RefreshKeybindDisplay then leaves the hotkey
        /// text at "?".
        /// </summary>
        ApplicationBinding appBinding;
        
        /// <summary>
        /// Loads the icon sprite started in SetAbility, and UpdateAssetLoad hands it to art every
        /// frame.
        /// </summary>
        readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();
        
        bool isInCombat;
        bool isHovered;
        bool isSelected;

        /// <summary>
        /// Starts as true until the first SetEnabled call, which comes from SetAbility or
        /// SetEmptyAbility.
        /// </summary>
        bool isInteractable = true;
        bool isAscended;
        bool swapHighlighted;
        bool gamepadHighlighted;
        /// <summary>
        /// Either 0 or 1. UpdateCritAlpha eases the flames toward it rather than setting it
        /// directly.
        /// </summary>
        float goalCritAlpha;

        /// <summary>
        /// Set when a cooldown that was visible reaches zero. UpdateCooldownAlert then fires the
        /// animator trigger every frame until cooldownTriggeredTimer reaches 0.1 seconds.
        /// </summary>
        bool shouldTriggerCooldownAlert;
        float cooldownTriggeredTimer;

        /// <summary>
        /// SetEnabled copies isInteractable onto each of these.
        /// </summary>
        [SerializeField] private List<Selectable> selectables = new();
        /// <summary>
        /// One pip per upgrade slot. Upgrades beyond the list's count have no pip.
        /// </summary>
        [SerializeField] private List<Image> upgradePips = new List<Image>();
        #endregion
        
        #region Property - Public
        public AbilityData AbilityData { get; private set; }
        public Ares.WorldHandle.Handle<Ares.WorldHandle.AbilityInUse> AbilityHandle { get; private set; }
        public int AbilityLocationIndex { get; private set; }
        
        public bool IsHovered() => isHovered;
        /// <summary>
        /// Selection only counts as targeting in combat, because the swap-highlight path in
        /// ApplyScreenInput can set isSelected outside combat.
        /// </summary>
        public bool IsTargeting() => isSelected && isInCombat;
        public GameUIButton GetGameUIButton() => button;
        #endregion
        
        void Start()
        {
            appBinding = gameObject.FindApplicationBinding(true);
            // Registers RefreshKeybindDisplay with the binding, so the hotkey label can replace
            // "?" once the binding is ready.
            appBinding?.NotifyWhenAppBound(RefreshKeybindDisplay);

            // Snaps the flame alpha to the goal so the first frame does not fade from the alpha
            // stored on the prefab. UpdateCritAlpha then sets visibility.
            critFlames.color = critFlames.color.SetAlpha(goalCritAlpha);
            UpdateCritAlpha();

            inputIconContainerX.SetState(InputIconContainerUI.State.Inspect);
        }
        
        #region Update
        void Update()
        {
            // Loads the icon first, then highlight state, flame fade, the cooldown alert and the
            // hotkey label.
            UpdateAssetLoad();
            UpdateHighlight();
            UpdateCritAlpha();
            UpdateCooldownAlert();
            UpdateHotkeyText();
        }

        void UpdateAssetLoad()
        {
            addressableSpriteHelper.Update(art);
        }

        void UpdateHighlight()
        {
            // The gamepad selection frame shows only while the slot is highlighted and not yet
            // selected, and the X prompt icon follows it.
            gamepadSelectionImage.gameObject.SetActive(gamepadHighlighted && !isSelected);
            inputIconContainerX.gameObject.SetActive(gamepadSelectionImage.gameObject.activeSelf);
            // The RT prompt shows in swap mode or combat once the slot is selected or gamepad
            // highlighted, matching the RT branch in ApplyScreenInput.
            inputIconRT.gameObject.SetActive((swapHighlighted || isInCombat) && (isSelected || gamepadHighlighted));
            
            // Swap highlighting overrides normal hover only for a filled slot. An empty slot with
            // an invalid handle falls through to the normal hover logic.
            if (swapHighlighted)
            {
                if (AbilityHandle.IsValid)
                {
                    hoverEffect.gameObject.SetActive(true);
                    hoverEffect.sprite = onHoverSprite;
                    hoverEffect.color = hoverEffect.color.SetAlpha(GlowHelper.GetAlpha(0, 1f, 1f));
                    return;
                }
            }
            
            // The hover effect shows only for an Enabled button that is selected or hovered.
            bool isActive = (isSelected || isHovered) && button.State == GameUIButton.StateType.Enabled;
            hoverEffect.gameObject.SetActive(isActive);
            
            if (!isActive)
                return;
        
            Sprite sprite = null;
            // Selected takes precedence, so a slot that is both selected and hovered shows
            // onSelectedSprite.
            if (isSelected)
                sprite = onSelectedSprite;
            else if (isHovered)
                sprite = onHoverSprite;
            hoverEffect.sprite = sprite;
        }

        void UpdateCritAlpha()
        {
            if (!canShowCritFlames)
            {
                critFlames.gameObject.SetActive(false);
                return;
            }

            // Moves the alpha toward the goal by critFlameTweenValue of the remaining distance,
            // clamped to 0 through 1.
            float alphaCurrent = Mathf.Clamp01(Mathf.Lerp(critFlames.color.a, goalCritAlpha, critFlameTweenValue));
            critFlames.color = critFlames.color.SetAlpha(alphaCurrent);

            // The flames stay active while any alpha remains above zero during a fade out.
            critFlames.gameObject.SetActive(alphaCurrent > 0f);
        }

        void UpdateCooldownAlert()
        {
            if (!shouldTriggerCooldownAlert)
                return;

            // The trigger is set again each frame until about 0.1 seconds of UnityTime have passed
            // since SetAbility reset the timer.
            cooldownAnimator.SetTrigger("activate");
            cooldownTriggeredTimer += UnityTime.Time.deltaTime;

            if (cooldownTriggeredTimer >= .1f)
                shouldTriggerCooldownAlert = false;
        }
        void UpdateHotkeyText()
        {
            // The text hotkey is hidden while a gamepad is in use, and the gamepad prompt icons
            // are used instead.
            hotkeyText.gameObject.SetActive(!NavigationHelper.IsUsingGamepad);
        }
        #endregion

        public void Initialize(ClientAssetDB setClientAssetDb, EventDB setEventDb)
        {
            // Passes the databases to the sprite helper before any SetAbility starts a load
            // through it.
            addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb);
            RefreshKeybindDisplay();
            
            // Cooldown and mana text stay hidden until SetAbility decides whether to show them.
            cooldownText.gameObject.SetActive(false);
            manaCostText.gameObject.SetActive(false);
        }
        
        public void RefreshKeybindDisplay()
        {
            // "?" is shown until the application binding found in Start is bound.
            string hotkeyDesc = "?";
            // Without a binding the label shows "?". With one, the button's hotkey is turned into
            // a localized key description.
            if (appBinding != null)
            {
                IGameUIAccess inputSystemGameUIAccess = appBinding.GetInputSystemGameUIAccess();
                LocalizationSystem.State.IReadonly localizationSystemRo = appBinding.GetLocalizationSystemRo();
                hotkeyDesc = LocalizationSystemHelper.GetKeybindingDesc(
                    button.GetHotkey(),
                    localizationSystemRo,
                    inputSystemGameUIAccess
                    );
            }
            hotkeyText.SetText(hotkeyDesc);
        }

        /// <summary>
        /// Resets every slot visual. SetAbility calls this with clearSelectionStates false, so
        /// hover and selection survive a refresh of the same slot.
        /// </summary>
        public void SetEmptyAbility(int locationIndex, bool clearSelectionStates = true)
        {
            AbilityData = null;
            AbilityHandle = Ares.WorldHandle.Handle<Ares.WorldHandle.AbilityInUse>.Invalid;
            AbilityLocationIndex = locationIndex;
            
            cooldownText.gameObject.SetActive(false);
            manaCostText.gameObject.SetActive(false);
            
            art.gameObject.SetActive(false);
            
            isAscended = false;
            frameImage.sprite = frameBackingDefault;
            overlayImage.sprite = abilityOverlayDefaultDisabled;
            
            for (int i = 0; i < upgradePips.Count; ++i)
                upgradePips[i].gameObject.SetActive(false);
            // A zero goal makes UpdateCritAlpha fade any visible flames out instead of hiding them
            // at once.
            goalCritAlpha = 0;
            
            if (clearSelectionStates)
                isHovered = isSelected = false;
            
            statusCountObj.SetActive(false);
            // SetAbility saved the old value before this reset, so it can still detect losing the
            // highlight.
            gamepadHighlighted = false;
            
            // AbilityData is null at this point, so SetEnabled makes the slot non-interactable and
            // shows the default disabled overlay.
            SetEnabled(false, false);
        }
        
        public void SetAbility(EntityHandle ownerEntHandle,
                               Ares.WorldHandle.Handle<Ares.WorldHandle.AbilityInUse> abilityHandle,
                               int locationIndex,
                               bool isGamepadHighlighted,
                               AbilityData abilityData,
                               AbilityDB.IReadonly abilityDbRo,
                               StatusEffectDB.IReadonly statusEffectDbRo,
                               UnitCombatDB.IReadonly unitCombatDbRo,
                               bool isPlayable,
                               bool isInCombat,
                               bool showCooldowns = true)
        {
            // Both values are cached because SetEmptyAbility clears gamepadHighlighted and hides
            // the cooldown text.
            bool wasGamepadHighlighted = gamepadHighlighted;
            bool cachedShowCooldownTextState = cooldownText.gameObject.activeSelf;
            SetEmptyAbility(locationIndex, false);
            
            AbilityHandle = abilityHandle;
            AbilityData = abilityData;
            
            string abilityIconAssetGuid = abilityData.AssetAddressIcon;
            // A status-effect visual override replaces the icon address, but only when the
            // override object is not null.
            if (AbilityDBHelper.TryGetAbilityVisualOverride(ownerEntHandle, abilityData, statusEffectDbRo,
                    out AbilityDataVisualStateOverride dataStateOverride
                    ) && dataStateOverride != null)
                abilityIconAssetGuid = dataStateOverride.AssetAddressIconOverride;
            addressableSpriteHelper.StartSpriteLoad(ownerEntHandle, abilityIconAssetGuid);

            // An invalid handle counts as not ascended without asking the database.
            isAscended = abilityHandle.IsValid && 
                         abilityDbRo.GetAbilityAscended(ownerEntHandle, abilityHandle);
            frameImage.sprite = isAscended ?
                frameBackingMastered : frameBackingDefault;

            // Outside combat, or when cooldowns are hidden, the cooldown text stays off from the
            // reset above.
            if (showCooldowns && isInCombat)
            {
                int cooldown = abilityDbRo.GetAbilityCooldownTurnCount(ownerEntHandle, abilityHandle);
                LocalizationHelper.SetIntVariable(cooldownTextLocEvent, "amount", cooldown);
                cooldownText.gameObject.SetActive(cooldown > 0);

                // If the previous refresh showed a cooldown of 1 and this one reads 0, the text
                // was active and now hides, so the alert starts.
                if (cachedShowCooldownTextState && cooldown <= 0)
                {
                    shouldTriggerCooldownAlert = true;
                    cooldownTriggeredTimer = 0;
                }
                
            }

            // An invalid handle gives an empty list, so the loop hides every pip.
            IReadOnlyList<AbilityUpgradeState.IReadonly> abilityUpgradeStates = abilityHandle.IsValid ?
                abilityDbRo.GetUpgrades(ownerEntHandle, abilityHandle) : Array.Empty<AbilityUpgradeState.IReadonly>();

            // With 3 pips and 2 upgrades, pips 0 and 1 take their rarity colour and show, and pip
            // 2 hides.
            for (int i = 0; i < upgradePips.Count; ++i)
            {
                if (i < abilityUpgradeStates.Count)
                {
                    RarityType rarity = abilityUpgradeStates[i].GetRarity();
                    upgradePips[i].color = rarityVisualData.GetColor(rarity);
                }
                
                upgradePips[i].gameObject.SetActive(abilityUpgradeStates.Count > i);
            }
            
            abilityDbRo.TryGetAbilityInUseWillCrit(
                ownerEntHandle, abilityHandle, out bool willCrit, false
                );
            // The flames aim for full alpha only when the query reports a crit.
            goalCritAlpha = willCrit ? 1 : 0;
            
            // The mana text shows 0 in its default colour unless the loop finds a mana cost entry.
            LocalizationHelper.SetIntVariable(manaCostTextLocEvent, "count", 0);
            manaCostText.gameObject.SetActive(true);
            using UsingGenericPoolObject<List<AbilityAdjustedResourceCost>> abilityAdjustedResourceCostsDisposable = GenericPools.GetList(out List<AbilityAdjustedResourceCost> abilityAdjustedResourceCosts, UnitResourceDBHelper.GetAbilityAdjustedResourceCosts(abilityData, ownerEntHandle, unitCombatDbRo, abilityDbRo));
            // Only the first ManaPoints entry is used, and the loop breaks after it.
            foreach (AbilityAdjustedResourceCost abilityAdjustedResourceCost in abilityAdjustedResourceCosts)
            {
                if (abilityAdjustedResourceCost.ResourceType != ResourceType.ManaPoints)
                    continue;

                int manaCostUnadjusted = abilityData.GetUnadjustedCostForResource(ResourceType.ManaPoints);
                LocalizationHelper.SetIntVariable(manaCostTextLocEvent, "count", abilityAdjustedResourceCost.Amount);
                // If the ability's data costs 3 mana and the adjusted amount is 2, the text shows
                // 2 in adjustedManaCostColor.
                if (manaCostUnadjusted != abilityAdjustedResourceCost.Amount)
                    manaCostText.color = adjustedManaCostColor;
                else
                    manaCostText.color = unadjustedManaCostColor;
                break;
            }

            string statusEffectNumeralId = abilityData.OptionalStatusEffectNumeralReferenceGuid;
            // -1 marks no value, and the check below hides the counter when the value is negative.
            int statusEffectNumeralValue = -1;
            if (canShowStatusCount && !string.IsNullOrEmpty(statusEffectNumeralId))
            {
                statusEffectNumeralValue = statusEffectDbRo.GetNumStacks(ownerEntHandle, statusEffectNumeralId);
            }
            // A stack count of 0 still shows, because only negative values hide the counter.
            statusCountObj.SetActive(statusEffectNumeralValue >= 0);
            LocalizationHelper.SetIntVariable(statusCountLocEvent, "count", statusEffectNumeralValue);

            gamepadHighlighted = isGamepadHighlighted;
            // Losing the gamepad highlight ends hover and raises OnSelfUnhovered, so listeners see
            // hover end without any input.
            if (wasGamepadHighlighted && !gamepadHighlighted)
            {
                isHovered = false;
                OnSelfUnhovered?.Invoke();
            }

            // Called last, because SetEnabled reads AbilityData and isAscended, which are set
            // above.
            SetEnabled(isPlayable, isInCombat);
        }

        void SetEnabled(bool setIsPlayable, bool setIsInCombat)
        {
            isInCombat = setIsInCombat;
            
            // The slot is usable whenever an ability is set outside combat. In combat it also
            // needs to be playable, so combat with isPlayable false disables it.
            bool makeInteractable = (!setIsInCombat || setIsPlayable) && 
                                     AbilityData != null;
            isInteractable = makeInteractable;
            selectables.ForEach(s => s.interactable = isInteractable);
            
            Sprite enabledSprite = isAscended ?
                abilityOverlayMasteredEnabled : abilityOverlayDefaultEnabled;
            Sprite disabledSprite = isAscended ?
                abilityOverlayMasteredDisabled : abilityOverlayDefaultDisabled;
            overlayImage.sprite = isInteractable ?
                enabledSprite : disabledSprite;
        }

        /// <summary>
        /// Clears both states without raising any event.
        /// </summary>
        public void Deselect()
        {
            isHovered = isSelected = false;
        }
        
        public void SetSwapHighlighted(bool setSwapHighlighted)
        {
            swapHighlighted = setSwapHighlighted;
        }
        
        #region Input
        /// <returns>If input handled</returns>
        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            // The branches run in order and the first match handles the input, so the button press
            // runs before the gamepad and pointer paths.
            if (!button.CanBeActivated())
                return false;
            
            if (isInteractable && button.TryTrigger(inputSignal))
            {
                // Toggles selection in combat, so pressing a selected slot deselects it. Outside
                // combat the result is always false, and the press is still reported.
                isSelected = !isSelected && isInCombat;
                OnSelfSelected?.Invoke(this, isSelected);
                return true;
            }
            
            if (swapHighlighted || isInCombat)
            {
                if (isInteractable && !isSelected && gamepadHighlighted)
                {
                    // RT must be pressed this frame. In swap mode any A signal selects, not only a
                    // fresh press.
                    if (inputSignal.GetDidPressThisFrame(GameInputName.RTGeneric) ||
                        (swapHighlighted && inputSignal.InputName == GameInputName.AGeneric))
                    {
                        isSelected = true;
                        OnSelfSelected?.Invoke(this, isSelected);
                        return true;
                    }
                }
            }
            
            // In combat, tilting the right stick past 0.25 magnitude selects a highlighted slot.
            // For example, (0.2, 0.2) has magnitude about 0.28 and selects.
            if (isInteractable && isInCombat && !isSelected && gamepadHighlighted)
            {
                if (inputSignal.InputName == GameInputName.RightStickGeneric)
                {
                    if (inputSignal.ValueVector2.magnitude > 0.25f)
                    {
                        isSelected = true;
                        OnSelfSelected?.Invoke(this, isSelected);
                        return true;
                    }
                }
            }

            if (gamepadHighlighted)
            {
                // X toggles hover on and off, while B only turns it off.
                bool isPressInfo = inputSignal.GetDidPressThisFrame(GameInputName.XGeneric);
                bool isPressDeselect = inputSignal.InputName == GameInputName.BGeneric;
                if (isHovered && (isPressInfo || isPressDeselect))
                {
                    isHovered = false;
                    OnSelfUnhovered?.Invoke();
                    return true;
                }
                if (!isHovered && isPressInfo)
                {
                    isHovered = true;
                    OnSelfHovered?.Invoke(this);
                    return true;
                }
            }

            // Pointer and navigation events count only when they target this slot's button.
            if (button.IsGameUIComponent(inputSignal.GameUI))
            {
                switch (inputSignal.InputName)
                {
                    case GameInputName.PointerEnter:
                        isHovered = true;
                        OnSelfHovered?.Invoke(this);
                        return true;
                    case GameInputName.NavEnter:
                        isHovered = true;
                        OnSelfNavEnter?.Invoke(this);
                        return true;
                    case GameInputName.PointerExit:
                        isHovered = false;
                        OnSelfUnhovered?.Invoke();
                        return true;
                    case GameInputName.NavExit:
                        isHovered = false;
                        OnSelfNavExit?.Invoke();
                        return true;
                    // A details request also marks the slot as hovered.
                    case GameInputName.Info:
                        isHovered = true;
                        OnSelfDetailsRequested?.Invoke(this);
                        return true;
                }
            }
            
            // Input not matched by any branch is left for other handlers.
            return false;
        }
        #endregion
    }
}
