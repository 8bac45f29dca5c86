/*
 * Drives one party slot, shown either as a member card (name, HP, mana, currencies, rank, class
 * icon, nameplate and a live character preview) or as a plus button wired to the friends
 * callbacks, with a cancel-search button while matchmaking. Callers run Initialize once, then push
 * state through the Set methods. Most setters write straight to widgets, but mana fill and
 * nameplate alpha only store targets that Update eases toward each frame. Nameplate and class
 * sprites load through two addressable helpers whose last requested keys are cached to skip repeat
 * loads. ApplyScreenInput routes input signals to the buttons, raises the public callbacks and
 * records hover state that Update reads for the highlight.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using static LansaLix.Ares.WorldState;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class CharacterPartyDisplayUI : MonoBehaviour
    {
        public enum VisualType
        {
            PartyMember,
            PlusButton
        }
        
        /// <summary>
        /// Sentinel for the last-key caches that differs from null and empty, so the first
        /// nameplate call, even with an empty key, still runs its change branch and applies the
        /// default sprite.
        /// </summary>
        private const string UnsetAddressableQualifier = "UNSET";

        [SerializeField] private DifficultyTierVisualData difficultyTierVisualData;

        [Header("Top Level")]
        [SerializeField] private GameObject playerContainer;
        [SerializeField] private GameUIButton plusButton;
        [SerializeField] private GameUIButton cancelSearchButton;
        [SerializeField] private GameObject cancelSearchObject;
        [SerializeField] private LocalizedString partyButtonTitleLocString;
        [SerializeField] private LocalizedString partyButtonDescriptionLocString;
        [SerializeField] private Transform partyTooltipPos;

        [Header("Nameplate Area")]
        [SerializeField] private Sprite defaultNameplateSprite;
        [SerializeField] private Image nameplateImage;
        [SerializeField] private CanvasGroup nameplateCanvasGroup;
        
        [Header("Profile Area")] 
        [SerializeField] private CharacterPreviewUI characterPreview;
        [SerializeField] private GameObject characterFallback;
        [SerializeField] private RectTransform characterNameRt;
        [SerializeField, FormerlySerializedAs("characterName")] private TextMeshProUGUI characterNameLabel;
        [SerializeField] private Image profileBg;
        [SerializeField] private Image profileRimBackground;
        [SerializeField] private Image profileRimForeground;
        [SerializeField] private Image classIcon;

        [Header("Stats Area")] 
        [SerializeField] private GameObject inRunStats;
        [SerializeField] private GameObject hpManaObject;
        [SerializeField] private HpBarUI hpBarUI;
        [SerializeField] private Image manaBar;
        [SerializeField] private LocalizeStringEvent glyphCurrencyLabelLocEvent;
        [SerializeField] private LocalizeStringEvent runCurrencyLabelLocEvent;
        [SerializeField] private GameObject leaderContainer;
        [SerializeField] private Image turnStatusImage;

        [Header("Rank Area")] 
        [SerializeField] private UnitLevelRankDisplayUI unitLevelRankDisplayUI;

        [Header("Interaction")] 
        [SerializeField] private GameUIButton playerInteractButton;
        [SerializeField] private Image selectionHover;
        [SerializeField] private InputIconContainerUI inspectInputIconContainer;
        
        /// <summary>
        /// Raised by ApplyScreenInput; each is null-checked, so unsubscribed callbacks are skipped.
        /// </summary>
        public Action OnCancelSearchSelected;
        public Action OnFriendsButtonSelected;
        /// <summary>
        /// Receives the localized tooltip title, description and the world position of
        /// partyTooltipPos.
        /// </summary>
        public Action<string, string, Vector3> OnFriendsButtonHovered;
        public Action OnFriendsButtonUnhovered;
        public Action<string, string> OnPlayerInteractButtonSelected;
        
        /// <summary>
        /// Set from the appearance passed to SetCharacterRender; stays invalid until then.
        /// </summary>
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        
        private readonly AddressableSpriteHelper addressableSpriteHelperClassIcon = new AddressableSpriteHelper();
        private readonly AddressableSpriteHelper addressableSpriteHelperNameplate = new AddressableSpriteHelper();
        /// <summary>
        /// Target fill for the mana bar, written by SetMana and approached gradually in Update.
        /// </summary>
        private float nextManaFill;
        /// <summary>
        /// Last keys requested from the sprite helpers, compared in the SetAddressable methods to
        /// avoid restarting a load for the same key.
        /// </summary>
        private string lastAddressableNameplate = UnsetAddressableQualifier;
        private string lastAddressableClass = UnsetAddressableQualifier;
        /// <summary>
        /// Set by pointer or nav enter/exit on the interact button; Update combines it with gamepad
        /// selection to show the hover highlight.
        /// </summary>
        private bool isHoveredOrNavigated;
        /// <summary>
        /// Target for the nameplate alpha, 1 when shown and 0 when hidden; Update fades toward it.
        /// </summary>
        private bool displayBanner = true;
        private string characterName = string.Empty;
        private string playerId = string.Empty;
        /// <summary>
        /// When true the slot is treated as the local player, so the interact button gets no input
        /// and is left out of navigation.
        /// </summary>
        private bool isPlayer;

        public void Initialize(
            ClientAssetDB setClientAssetDb,
            EventDB setEventDb,
            ResourceRegistrySystem.State.IReadonly setResourcesRo,
            AssetLibrary setAssetLibrary)
        {
            // A 1/1 HP value with no shield so the bar starts full rather than empty before real
            // data arrives.
            var noHp = new HpEnergyShield
            {
                hp = 1,
                maxHp = 1,
                energyShield = 0
            };
            hpBarUI.Set(noHp, noHp, HpBarUI.Flags.None);
            manaBar.fillAmount = 0f;
            characterPreview.Initialize(setClientAssetDb, setEventDb, setResourcesRo, setAssetLibrary);
            addressableSpriteHelperNameplate.Initialize(setClientAssetDb, setEventDb);
            addressableSpriteHelperClassIcon.Initialize(setClientAssetDb, setEventDb);
            // Runs after the preview is initialized, so the fallback portrait and tier-0 colors
            // show until SetCharacterRender is called.
            SetCharacterRenderVisibility(false);
            
            inspectInputIconContainer.SetState(InputIconContainerUI.State.Inspect);
        }

        private void Update()
        {
            if (!Mathf.Approximately(manaBar.fillAmount, nextManaFill))
            {
                // Eases toward the target at a rate scaled by frame time; with fill 0, target 1
                // and a 0.016 s frame, t is 0.032 and the fill becomes 0.032.
                manaBar.fillAmount = Mathf.Lerp(manaBar.fillAmount, nextManaFill, ReplaySystem.UnityTime.Time.deltaTime * 2f);
            }

            var targetAlpha = displayBanner ? 1f : 0f;
            if (!Mathf.Approximately(nameplateCanvasGroup.alpha, targetAlpha))
            {
                // Fixed half-step per frame, so the fade is frame-rate dependent: alpha goes 0,
                // 0.5, 0.75, 0.875 toward 1 until Approximately stops it.
                nameplateCanvasGroup.alpha = Mathf.Lerp(nameplateCanvasGroup.alpha, targetAlpha, 0.5f);
            }

            // Each helper is handed its image every frame so a sprite that finishes loading is
            // applied.
            addressableSpriteHelperNameplate.Update(nameplateImage);
            addressableSpriteHelperClassIcon.Update(classIcon);
            
            // On gamepad the highlight also requires the interact button to be the current
            // navigation selection; with mouse, hover alone is enough.
            selectionHover.gameObject.SetActive(
                isHoveredOrNavigated &&
                (!NavigationHelper.IsUsingGamepad ||
                NavigationHelper.IsCurrentlySelectedInNavigation(playerInteractButton.GetSelectable()))
                );
        }

        public void SetVisualType(
            VisualType visualType,
            bool isMatchmakingInProgress)
        {
            bool isPlayer = visualType == VisualType.PartyMember;
            bool isPlus = visualType == VisualType.PlusButton;
            playerContainer.SetActive(isPlayer || isPlus);
            // Evaluates true only for PlusButton, and the plus button is hidden while matchmaking,
            // when the cancel-search object is shown instead.
            plusButton.gameObject.SetActive(((!isPlayer) || isPlus) && !isMatchmakingInProgress);
            cancelSearchObject.SetActive(isMatchmakingInProgress);
        }

        public void SetCharacterName(
            string setCharacterName,
            string setPlayerId,
            bool setIsLeader,
            bool setIsPlayer)
        {
            characterNameLabel.SetText(setCharacterName);
            // Reads preferredWidth after SetText so the name rect is resized to fit the new text
            // while its height is kept.
            characterNameRt.sizeDelta = new Vector2(characterNameLabel.preferredWidth, characterNameRt.sizeDelta.y);
            leaderContainer.SetActive(setIsLeader);
            // Stored for OnPlayerInteractButtonSelected and for the isPlayer checks in navigation
            // and input.
            characterName = setCharacterName;
            playerId = setPlayerId;
            isPlayer = setIsPlayer;
        }

        public void SetInRun(bool isInRun)
        {
            inRunStats.SetActive(isInRun);
            unitLevelRankDisplayUI.gameObject.SetActive(isInRun);
        }
        
        public void SetDisplayBanner(bool setDisplayBanner)
        {
            displayBanner = setDisplayBanner;
        }
        
        public void SetHpEnergyShield(HpEnergyShield currentHpEnergyShield,
            HpEnergyShield predictedHpEnergyShield,
            bool isPlayerTurn,
            bool isAltHeld)
        {
            HpBarUI.Flags flags = HpBarUI.Flags.None;
            // Flags are OR-ed, so a player turn with Alt held gives IsPlayerTurn | IsAltHeld.
            flags |= isPlayerTurn ? HpBarUI.Flags.IsPlayerTurn : 0;
            flags |= isAltHeld ? HpBarUI.Flags.IsAltHeld : 0;
            hpBarUI.Set(currentHpEnergyShield, predictedHpEnergyShield, flags);
        }
        
        public void SetRunCurrency(long val)
        {
            LocalizationHelper.SetLongVariable(runCurrencyLabelLocEvent, "count", val);
        }
        
        public void SetGlyphCurrency(long val)
        {
            LocalizationHelper.SetLongVariable(glyphCurrencyLabelLocEvent, "count", val);
        }

        public void SetLevel(int level, string difficultyLevelGuid)
        {
            unitLevelRankDisplayUI.Set(level, difficultyLevelGuid);
            DifficultyTierVisualEntry difficultyTierVisualEntry;
            // An unknown tier GUID falls back to the first entry; if that is null too, the
            // background and rims are left unchanged.
            if (!difficultyTierVisualData.TryGetEntryForDifficultyTier(difficultyLevelGuid, out difficultyTierVisualEntry))
            {
                difficultyTierVisualEntry = difficultyTierVisualData.GetFirstOrDefault();
            }

            if (difficultyTierVisualEntry != null)
            {
                profileBg.color = difficultyTierVisualEntry.profileBgColor;
                // Both rim layers get the same tier sprite.
                profileRimBackground.sprite = profileRimForeground.sprite = difficultyTierVisualEntry.profileRimSprite;
            }
        }

        public void SetMana(int mana, int manaPerTurn)
        {
            // Only sets the target; Update animates the bar. For example, mana 3 of 4 gives 0.75,
            // mana 6 of 4 clamps to 1, and a manaPerTurn of 0 gives 0 without dividing.
            nextManaFill = manaPerTurn > 0 ? Mathf.Clamp01((float)mana / manaPerTurn) : 0f;
        }

        public void SetEndedTurn(bool endedTurn)
        {
            turnStatusImage.gameObject.SetActive(endedTurn);
        }
        
        public void SetCharacterRender(
            IPlayerAppearance playerAppearance,
            VisualEffectsSystem.State.IFxRequest vfxState,
            IReadonly worldStateRo)
        {
            // Shows the preview before filling it so it is active when Set runs; Clear drops any
            // earlier appearance first.
            SetCharacterRenderVisibility(true);
            EntityHandle = playerAppearance.PlayerEntHandle;
            characterPreview.Clear();
            characterPreview.Set(playerAppearance, vfxState, worldStateRo, false);
        }

        public void UpdateCharacterRender(
            VisualEffectsSystem.State.IFxRequest vfxState,
            global::LansaLix.Ares.WorldState.IReadonly worldStateRo)
        {
            // Refreshes only when the preview holds an appearance that the inventory DB reports as
            // in the world; otherwise the last render stays.
            if (characterPreview.IsInitialized() &&
                characterPreview.PlayerAppearance.IsInWorld(worldStateRo.GetInventoryDBRo()))
            {
                characterPreview.UpdateUI(vfxState, worldStateRo);
            }
        }

        public void SetAddressableClass(string setAddressableClass, EntityHandle entHandle)
        {
            // An invalid handle clears the load and hides the icon.
            if (entHandle.IsInvalid)
            {
                addressableSpriteHelperClassIcon.Clear();
                classIcon.gameObject.SetActive(false);
                return;
            }

            // A null or empty key leaves the current icon and cache untouched.
            if (string.IsNullOrEmpty(setAddressableClass))
            {
                return;
            }
            
            if (!Equals(setAddressableClass, lastAddressableClass))
            {
                addressableSpriteHelperClassIcon.Clear();
                addressableSpriteHelperClassIcon.StartSpriteLoad(entHandle, setAddressableClass);
                classIcon.gameObject.SetActive(true);
                lastAddressableClass = setAddressableClass;
            }
            else
            {
                // Same key as before: the load is not restarted, only the icon is made visible
                // again.
                classIcon.gameObject.SetActive(true);
            }
        }

        public void SetAddressableNameplate(string setAddressableNameplate, EntityHandle entHandle)
        {
            // Resets to the default sprite and the sentinel so the next valid call reloads even an
            // unchanged key.
            if (entHandle.IsInvalid)
            {
                addressableSpriteHelperNameplate.Clear();
                nameplateImage.sprite = defaultNameplateSprite;
                lastAddressableNameplate = UnsetAddressableQualifier;
                return;
            }
            
            if (!Equals(setAddressableNameplate, lastAddressableNameplate))
            {
                addressableSpriteHelperNameplate.Clear();
                // An empty key shows the default sprite and is cached as empty, so repeated empty
                // calls do nothing more.
                if (string.IsNullOrEmpty(setAddressableNameplate))
                {
                    nameplateImage.sprite = defaultNameplateSprite;
                }
                else
                {
                    addressableSpriteHelperNameplate.StartSpriteLoad(entHandle, setAddressableNameplate);
                }

                lastAddressableNameplate = setAddressableNameplate;
            }
        }

        public void SetCharacterRenderVisibility(bool isVisible)
        {
            hpManaObject.SetActive(isVisible);
            characterPreview.SetVisible(isVisible);
            characterPreview.gameObject.SetActive(isVisible);
            // The fallback is the inverse of the preview, so exactly one of the two is shown.
            characterFallback.SetActive(!isVisible);

            // When hiding, profile colors and rims are reset to the tier-0 entry if one exists.
            if (!isVisible &&
                difficultyTierVisualData.TryGetEntryForDifficultyTier(0, out var difficultyTierVisualEntry))
            {
                profileBg.color = difficultyTierVisualEntry.profileBgColor;
                profileRimBackground.sprite = profileRimForeground.sprite = difficultyTierVisualEntry.profileRimSprite;
            }
        }

        /// <summary>
        /// Returns the button navigation should start on, or null if the slot is inactive. Later
        /// assignments win, so the plus or cancel-search button takes priority over the interact
        /// button.
        /// </summary>
        public GameUIButton GetFirstNavigationButton()
        {
            GameUIButton setGameUIButton = null;
            
            if (gameObject.activeSelf)
            {
                if (!isPlayer)
                {
                    setGameUIButton = playerInteractButton;
                }
                
                if (plusButton.gameObject.activeSelf)
                {
                    setGameUIButton = plusButton;
                }
                else if (cancelSearchObject.activeSelf && cancelSearchButton.gameObject.activeSelf)
                {
                    setGameUIButton = cancelSearchButton;
                }
            }

            return setGameUIButton;
        }
        
        /// <summary>
        /// Appends in the same order GetFirstNavigationButton checks, with the interact button
        /// first; nothing is added when the slot is inactive.
        /// </summary>
        public void GetNavigationButtons(List<GameUIButton> refGameButtons)
        {
            if (gameObject.activeSelf)
            {
                if (!isPlayer)
                {
                    refGameButtons.Add(playerInteractButton);
                }
                
                if (plusButton.gameObject.activeSelf)
                {
                    refGameButtons.Add(plusButton);
                }
                else if (cancelSearchObject.activeSelf && cancelSearchButton.gameObject.activeSelf)
                {
                    refGameButtons.Add(cancelSearchButton);
                }
            }
        }

        public bool ApplyScreenInput(InputSignal inputSignal)
        {
            // Cancel search is checked first. D-pad up with nothing selected also triggers it
            // while searching, as a shortcut.
            if (cancelSearchButton.TryTrigger(inputSignal) ||
                (cancelSearchObject.activeSelf &&
                 inputSignal.InputName == GameInputName.DPadUpGeneric && NavigationHelper.GetCurrentSelectedObject() == null))
            {
                OnCancelSearchSelected?.Invoke();
                return true;
            }
            
            // Same shortcut for the plus button; it is hidden during matchmaking, so the two
            // shortcuts cannot both apply.
            if (plusButton.TryTrigger(inputSignal) ||
                (plusButton.gameObject.activeSelf &&
                 inputSignal.InputName == GameInputName.DPadUpGeneric && NavigationHelper.GetCurrentSelectedObject() == null))
            {
                OnFriendsButtonSelected?.Invoke();
                return true;
            }

            // Hover on the plus button opens or closes the friends tooltip; other input types on
            // it fall through.
            if (plusButton.IsGameUIComponent(inputSignal.GameUI))
            {
                switch (inputSignal.InputName)
                {
                    case GameInputName.PointerEnter:
                    case GameInputName.NavEnter:
                    {
                        OnFriendsButtonHovered?.Invoke(
                            partyButtonTitleLocString.GetLocalizedString(),
                            partyButtonDescriptionLocString.GetLocalizedString(),
                            partyTooltipPos.transform.position);
                        return true;
                    }

                    case GameInputName.PointerExit:
                    case GameInputName.NavExit:
                    {
                        OnFriendsButtonUnhovered?.Invoke();
                        return true;
                    }
                }
            }

            // Interact input is handled only for slots that are not the local player.
            if (!isPlayer)
            {
                if (playerInteractButton.TryTrigger(inputSignal))
                {
                    OnPlayerInteractButtonSelected?.Invoke(characterName, playerId);
                    return true;
                }
                
                if (playerInteractButton.IsGameUIComponent(inputSignal.GameUI))
                {
                    switch (inputSignal.InputName)
                    {
                        case GameInputName.PointerEnter:
                        case GameInputName.NavEnter:
                        {
                            // Only the flag changes here; Update turns it into the visible
                            // highlight.
                            isHoveredOrNavigated = true;
                            return true;
                        }

                        case GameInputName.PointerExit:
                        case GameInputName.NavExit:
                        {
                            isHoveredOrNavigated = false;
                            return true;
                        }
                    }
                }
            }

            // False means the signal was not consumed by this slot.
            return false;
        }
    }
}
