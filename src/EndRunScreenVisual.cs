/*
 * Drives the end-of-run results screen. It chooses victory or defeat art and labels, and it shows
 * either a daily-challenge score breakdown or the difficulty tier with an optional authored
 * challenge. It also fills the superlative cards, the party detail panel and the per-player 3D
 * previews, and turns screen input into the public Action callbacks. Initialize must run before
 * Set: it gives the asset and event databases to the sprite helper, previews and superlative
 * cards, hides every preview and label, and copies the hover and detail callbacks into the party
 * panel. Set and SetPlayerPreview then fill in content, while Update watches the background load
 * and the window size each frame.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Highlighters;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    /// <summary>
    /// Screen visual for the run-end scene. Callers read the music references, assign the public
    /// Action fields and pass input through ApplyScreenInput.
    /// </summary>
    public sealed class EndRunScreenVisual : BaseScreenVisual
    {
        /// <summary>
        /// Scene name for this screen, kept beside ResourceName, which GetResourceName returns.
        /// </summary>
        public const string SceneName = "EndRun";

        public const string ResourceName = "EndRunScreenVisual";

        [SerializeField]
        private EventReference victoryScreenMusic;

        [SerializeField]
        private EventReference defeatScreenMusic;

        /// <summary>
        /// Full-screen stage background. Set starts loading its sprite by address, and
        /// addressableSpriteHelper gets this image every frame in Update.
        /// </summary>
        [SerializeField]
        private Image stageBg;
        
        /// <summary>
        /// Scaled uniformly in x and y by UpdateScreenSize. Its z scale stays at 1.
        /// </summary>
        [SerializeField]
        private RectTransform innerScaler;

        [Header("- Top Area")]
        [SerializeField]
        private Image longBannerImage;
        [SerializeField]
        private Sprite longBannerSpriteVictory;
        [SerializeField]
        private Sprite longBannerSpriteDefeat;
        [SerializeField]
        private Image bannerImage;
        [SerializeField]
        private Sprite bannerSpriteVictory;
        [SerializeField]
        private Sprite bannerSpriteDefeat;
        [SerializeField]
        private GameUIButton hubButton;
        [SerializeField]
        private TextMeshProUGUI victoryLabel;
        [SerializeField]
        private TextMeshProUGUI defeatLabel;
        [SerializeField]
        private  GameObject dailyChallengeVictoryScoreContainer;
        [SerializeField]
        private GameObject dailyChallengeDefeatScoreContainer;
        [SerializeField]
        private LocalizeStringEvent dailyChallengeVictoryScoreLocEvent;
        [SerializeField]
        private LocalizeStringEvent dailyChallengeGlyphsScoreLocEvent;
        [SerializeField]
        private LocalizeStringEvent dailyChallengeKwillingsScoreLocEvent;
        [SerializeField]
        private LocalizeStringEvent dailyChallengeHpScoreLocEvent;
        /// <summary>
        /// Every event in this list gets the total daily score as its "count" variable. The four
        /// single events above each show one part of the score, and only on victory.
        /// </summary>
        [SerializeField]
        private List<LocalizeStringEvent> dailyChallengeScoreLocEvents = new();
        /// <summary>
        /// Daily elements that show the daily tooltip on pointer or nav enter. A Y press jumps
        /// focus to them and back; see ApplyScreenInput.
        /// </summary>
        [SerializeField]
        private List<GameUISelectable> dailySelectables = new();
        /// <summary>
        /// Localization keys passed to OnDailyHovered as the tooltip's title and description.
        /// </summary>
        [SerializeField, Localize]
        private string dailyTitleKey = string.Empty;
        [SerializeField, Localize]
        private string dailyDescriptionKey = string.Empty;
        [SerializeField]
        private RectTransform dailyTooltipPos;
        [SerializeField]
        private DifficultyTierVisualData difficultyTierVisualData;
        [SerializeField]
        private Image currentDiveIcon;
        [SerializeField]
        private TextMeshProUGUI currentDiveLabel;
        [SerializeField]
        private LocalizeStringEvent currentDiveLocEvent;
        [SerializeField]
        private GameObject authoredChallengeContainer;
        [SerializeField]
        private LocalizeStringEvent authoredChallengeLocEvent;
        [SerializeField]
        private LocalizedString defaultRankLocString;
        [SerializeField]
        private LocalizedString challengeRankLocString;
        [SerializeField]
        private LocalizedString easyModeLocString;
        /// <summary>
        /// Uniform scale for innerScaler when the window is no larger than the 4:3 reference size;
        /// any larger window uses 1. With the default 0.9, the inner content shrinks to 90%.
        /// </summary>
        [SerializeField]
        private float scaler4_3 = 0.9f;

        [Header("- Run Status & Superlatives")]
        [SerializeField]
        private LocalizeStringEvent subtitleTextLocEvent;
        [SerializeField]
        private LocalizedString unsetRunStatusSubtitleLocString;
        [SerializeField]
        private LocalizedString defeatSubtitleLocString;
        [SerializeField]
        private LocalizedString victorySubtitleLocString;
        /// <summary>
        /// Set fills these by index from the entry list. Element 0 also serves as the no-record
        /// placeholder when there are no entries.
        /// </summary>
        [SerializeField]
        private List<SuperlativeUI> superlativeUIs = new();
        
        [Header("- 3D Models")]
        [SerializeField]
        private List<EndRunPlayerUI> playerUIs = new();
        [SerializeField]
        private List<TextMeshProUGUI> playerLabels = new();

        [Header("- Emote Button")]
        [SerializeField]
        private GameUIButton emoteButton;
        [SerializeField]
        private Sprite defaultEmoteSprite;
        [SerializeField]
        private SpriteState defaultEmoteSpriteState;
        [SerializeField]
        private Sprite activeEmoteSprite;
        [SerializeField]
        private SpriteState activeEmoteSpriteState;

        [SerializeField]
        [Header("Abilities and Inventory")]
        private PartyDetailEntryUI partyDetailEntryUI;
        [SerializeField]
        private GameUIButton viewPartyDetailsButton;

        /// <summary>
        /// Raised from ApplyScreenInput. An unassigned handler is skipped through ?.Invoke.
        /// </summary>
        public Action OnHubButtonPressed;
        public Action OnEmoteButtonPressed;
        /// <summary>
        /// The ability, item, vestige, class, trinket and passive callbacks are not raised in this
        /// class. Initialize copies their current values into partyDetailEntryUI, so they must be
        /// assigned before Initialize.
        /// </summary>
        public Action<AbilityUI, EntityHandle> OnAbilityDetailsRequested;

        public Action<AbilityUI, EntityHandle> OnAbilityHovered;
        
        public Action OnAbilityUnhovered;

        public Action<InventoryItemUI, EntityHandle> OnItemDetailsRequested;

        public Action<InventoryItemUI, EntityHandle> OnItemHovered;

        public Action OnItemUnhovered;

        public Action<VestigeSetState, EntityHandle, Transform> OnVestigeSetHovered;

        public Action OnVestigeSetUnhovered;

        public Action<CharacterClassData, EntityHandle, Transform> OnClassHovered;

        public Action OnClassUnhovered;

        public Action<TrinketData, EntityHandle, Transform> OnTrinketHovered;

        public Action OnTrinketUnhovered;

        public Action<StatusEffectData, WorldHandle.Handle<WorldHandle.StatusEffect>, EntityHandle, Transform>
            OnPassiveHovered;

        public Action OnPassiveUnhovered;

        /// <summary>
        /// Receives dailyTitleKey, dailyDescriptionKey and the world position of dailyTooltipPos.
        /// </summary>
        public Action<string, string, Vector3> OnDailyHovered;

        public Action OnDailyUnhovered;

        public Action OnPartyDetailsButtonPressed;

        /// <summary>
        /// Loads the stage background by address and hands the result to stageBg in Update.
        /// </summary>
        private readonly AddressableSpriteHelper addressableSpriteHelper = new AddressableSpriteHelper();

        /// <summary>
        /// The window size seen last. Update compares against it each frame so that
        /// UpdateScreenSize runs only when the size changes.
        /// </summary>
        private Vector2 lastScreenSize = Vector2.zero;
        
        /// <summary>
        /// The selection saved when a Y press jumps to a daily selectable. While it is null, the
        /// next Y press jumps; otherwise the next press returns here and clears it.
        /// </summary>
        private Selectable lastSelectableGameObject;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        // Return the Hubs button for controller navigation events.
        public override Selectable FirstGamepadSelectable => hubButton.GetSelectable();

        public EventReference GetVictoryScreenMusic()
        {
            return victoryScreenMusic;
        }

        public EventReference GetDefeatScreenMusic()
        {
            return defeatScreenMusic;
        }

        public GameUIButton Autoplay_GetHubButton()
        {
            return hubButton;
        }
        
        /// <summary>
        /// Serializable pair of a quest line's text and whether that quest is complete.
        /// </summary>
        [Serializable]
        public sealed class QuestState
        {
            public bool isComplete;

            public string line = string.Empty;
        }

        private void Awake()
        {
            // Seeds the cached size before the first rescale, so Update does not rescale again on
            // its first frame.
            lastScreenSize = WindowDimensionHelper.CurrentDimensions;
            UpdateScreenSize();
        }

        private void Update()
        {
            // Runs every frame so the helper can put the sprite into stageBg once the load started
            // in Set has a result.
            addressableSpriteHelper.Update(stageBg);
            
            if (lastScreenSize != WindowDimensionHelper.CurrentDimensions)
            {
                lastScreenSize = WindowDimensionHelper.CurrentDimensions;
                UpdateScreenSize();
            }
        }

        private void UpdateScreenSize()
        {
            // The window is checked against the 4:3 reference size: at that size or smaller it
            // uses scaler4_3, and any larger window uses 1.
            var widthScale = WindowDimensionHelper.AreCurrentDimensionsLessThanOrEqualTo(WindowDimensionHelper.Dimensions4_3) ? scaler4_3 : 1f; 
            innerScaler.localScale = new Vector3(widthScale, widthScale, 1);
        }

        public void Initialize(EntityHandle playerEntityHandle, ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb,
            ResourceRegistrySystem.State.IReadonly setResourcesRo, SharedDataLoader.AssetLibrary setAssetLibrary)
        {
            // Each preview gets the shared databases and starts hidden. SetPlayerPreview turns on
            // only the slots that receive a player.
            foreach (var playerUI in playerUIs)
            {
                playerUI.CharacterPreview.Initialize(setClientAssetDb, setEventDb, setResourcesRo, setAssetLibrary);
                playerUI.gameObject.SetActive(false);
            }

            // No owner handle is given here. Set passes the player handle with each background
            // load instead.
            addressableSpriteHelper.Initialize(setClientAssetDb, setEventDb);
            
            // Starts the emote button with its default (closed) sprites.
            SetEmoteScreenOpen(false);

            foreach (var superlativeUi in superlativeUIs)
            {
                // Each superlative card starts inactive, showing its empty display; Set reveals
                // the cards.
                superlativeUi.Initialize(setClientAssetDb, setEventDb, playerEntityHandle);
            }

            // Assigning a delegate field copies its current value, so the screen's callbacks must
            // already be set. Reassigning them after Initialize does not reach partyDetailEntryUI.
            partyDetailEntryUI.OnAbilityDetailsRequested = OnAbilityDetailsRequested;
            partyDetailEntryUI.OnAbilityHovered = OnAbilityHovered;
            partyDetailEntryUI.OnAbilityUnhovered = OnAbilityUnhovered;

            partyDetailEntryUI.OnItemDetailsRequested = OnItemDetailsRequested;
            partyDetailEntryUI.OnItemHovered = OnItemHovered;
            partyDetailEntryUI.OnItemUnhovered = OnItemUnhovered;

            partyDetailEntryUI.OnVestigeSetHovered = OnVestigeSetHovered;
            partyDetailEntryUI.OnVestigeSetUnhovered = OnVestigeSetUnhovered;

            partyDetailEntryUI.OnClassHovered = OnClassHovered;
            partyDetailEntryUI.OnClassUnhovered = OnClassUnhovered;

            partyDetailEntryUI.OnTrinketHovered = OnTrinketHovered;
            partyDetailEntryUI.OnTrinketUnhovered = OnTrinketUnhovered;

            partyDetailEntryUI.OnPassiveHovered = OnPassiveHovered;
            partyDetailEntryUI.OnPassiveUnhovered = OnPassiveUnhovered;

            partyDetailEntryUI.Initialize(setClientAssetDb, setEventDb);

            foreach (var label in playerLabels)
            {
                label.gameObject.SetActive(false);
            }

            // Stays hidden until Set learns there is more than one party member.
            viewPartyDetailsButton.gameObject.SetActive(false);

            // Built here and built again at the end of Set, after the party panel has received its
            // content.
            UpdateNavigation();
        }

        /// <summary>
        /// Update the button navigation grid.
        /// This wants to be a grid which flows horizontally and wraps primarily.
        /// </summary>
        private void UpdateNavigation()
        {
            // Borrows a pooled list. The using declaration returns it to the pool when the method
            // exits.
            using var usingGenericPoolObject = GenericPools.GetList<GameUIButton>(out var buttons);
            // The party panel appends its buttons in grid order, and SetButtonNavigation links
            // them horizontally along that order.
            partyDetailEntryUI.AppendButtonsToListForGridNavigation(ref buttons);
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, buttons);
            // Moving up or down from any party detail button goes to the hub button. Left and
            // right follow the horizontal row (it does not wrap).
            buttons.ForEach(button =>
            {
                // Null entries in the appended list are skipped.
                if (button != null)
                {
                    button.SetOverrideNavigation(hubButton.GetSelectable());
                }
            });
            // Gives the hub button a navigation target inside the party panel, its class button,
            // which pairs with the overrides above that point back to the hub.
            hubButton.SetOverrideNavigation(null, partyDetailEntryUI.GetClassButton().GetSelectable());
        }

        public override void SetVisible(bool visible)
        {
            // Also forwards visibility to every character preview, including slots that
            // SetPlayerPreview never filled.
            base.SetVisible(visible);

            foreach (var playerUI in playerUIs)
            {
                playerUI.CharacterPreview.SetVisible(visible);
            }
        }

        /// <summary>
        /// Fills the screen for one run result and must be called after Initialize. A value in
        /// dailyChallengeScoreBreakdown marks a daily challenge, which replaces the tier and
        /// challenge display.
        /// </summary>
        public void Set(RunEndType runEndType, DifficultyTierData difficultyTierData, ChallengeRunData optionalChallengeRunData,
            DailyChallengeScoreBreakdown? dailyChallengeScoreBreakdown, string bossNameKey, string stageNameKey, string stageBgSpriteAddressWin, string stageBgSpriteAddressLoss,
            int numPartyMembers, EntityHandle playerEntHandle, WorldEngine.IReadonly worldEngineRo,
            WorldState.IReadonly worldStateRo,
            IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> clientUnitStatusEffectStates,
            IReadOnlyList<PlayerSuperlativeEndRunEntry> superlativeEndRunEntries, LocalizationSystem.State.IReadonly localizationRo, 
            SharedDataLoader.AssetLibrary assetLibrary)
        {
            // Stays empty for any RunEndType other than Victory or Defeat, so no background load
            // starts for those.
            var spriteAddress = string.Empty;
            switch (runEndType)
            {
                case RunEndType.Victory:
                    
                    subtitleTextLocEvent.StringReference = victorySubtitleLocString;
                    // Puts the boss name key into the subtitle's "bossName" variable, using the
                    // table that localizationRo finds for that key.
                    LocalizationHelper.SetLocalizedStringVariable(subtitleTextLocEvent, "bossName", bossNameKey, localizationRo.FindTable(bossNameKey));
                    spriteAddress = stageBgSpriteAddressWin;
                    break;
                case RunEndType.Defeat:
                    
                    subtitleTextLocEvent.StringReference = defeatSubtitleLocString;
                    LocalizationHelper.SetLocalizedStringVariable(subtitleTextLocEvent, "stageName", stageNameKey, localizationRo.FindTable(stageNameKey));
                    // Defeat falls back to the victory background when no loss address is given;
                    // for example, an empty loss address loads stageBgSpriteAddressWin.
                    spriteAddress = !string.IsNullOrEmpty(stageBgSpriteAddressLoss) ?  stageBgSpriteAddressLoss : stageBgSpriteAddressWin;
                    break;
                default:
                    
                    subtitleTextLocEvent.StringReference = unsetRunStatusSubtitleLocString;
                    break;
            }

            // Every result except Victory, including an unset one, gets the defeat banners. For an
            // unset result, the two labels below both hide.
            longBannerImage.sprite = runEndType == RunEndType.Victory ? longBannerSpriteVictory : longBannerSpriteDefeat;
            bannerImage.sprite = runEndType == RunEndType.Victory ? bannerSpriteVictory : bannerSpriteDefeat;
            
            victoryLabel.gameObject.SetActive(runEndType == RunEndType.Victory);
            defeatLabel.gameObject.SetActive(runEndType == RunEndType.Defeat);
            
            var isDailyChallenge = dailyChallengeScoreBreakdown.HasValue;
            dailyChallengeVictoryScoreContainer.SetActive(isDailyChallenge && runEndType == RunEndType.Victory);
            dailyChallengeDefeatScoreContainer.SetActive(isDailyChallenge && runEndType == RunEndType.Defeat);
            
            // The tier icon is hidden for the whole of a daily challenge.
            currentDiveIcon.gameObject.SetActive(!isDailyChallenge);
            
            // Reset on every call. Only the authored-challenge branch below turns it back on.
            authoredChallengeContainer.SetActive(false);

            if (isDailyChallenge)
            {
                // HasValue is already known to be true here, so the default is never used.
                var scoreBreakdown = dailyChallengeScoreBreakdown ?? default;
                foreach (var scoreLocEvent in dailyChallengeScoreLocEvents)
                {
                    LocalizationHelper.SetIntVariable(scoreLocEvent, "count", scoreBreakdown.totalScore);
                }

                // The score parts are filled only on victory. On defeat, only the total shown
                // through the list above is set.
                if (runEndType == RunEndType.Victory)
                {
                    LocalizationHelper.SetIntVariable(dailyChallengeVictoryScoreLocEvent, "count", scoreBreakdown.scoreForRunVictory);
                    LocalizationHelper.SetIntVariable(dailyChallengeGlyphsScoreLocEvent, "count", scoreBreakdown.glyphThresholdScore);
                    LocalizationHelper.SetIntVariable(dailyChallengeKwillingsScoreLocEvent, "count", scoreBreakdown.kwillingThresholdScore);
                    LocalizationHelper.SetIntVariable(dailyChallengeHpScoreLocEvent, "count", scoreBreakdown.hpThresholdScore);
                }
            }
            else if (difficultyTierVisualData.TryGetEntryForDifficultyTier(difficultyTierData.Guid, out var difficultyTierVisualEntry))
            {
                // Runs only outside a daily challenge and only when the tier has visual data.
                // Otherwise the icon, color and label keep whatever they held before.
                currentDiveIcon.sprite = difficultyTierVisualEntry.runDetailsSprite;
                currentDiveLabel.color = difficultyTierVisualEntry.rankLabelColor;
                currentDiveLocEvent.StringReference = defaultRankLocString;
                // The rank string reads the tier number from "count"; tier 3, for example, sets
                // count to 3.
                LocalizationHelper.SetIntVariable(currentDiveLocEvent, "count", difficultyTierData.TierNumber);

                if (optionalChallengeRunData != null)
                {
                    // This one fixed challenge Guid keeps the tier icon and color and swaps only
                    // the label to the easy-mode string. Every other challenge gets the challenge
                    // icon, color and rank string, plus its authored name.
                    if (optionalChallengeRunData.Guid == "K7Lj5nIH")
                    {
                        currentDiveLocEvent.StringReference = easyModeLocString;
                    }
                    else
                    {
                        currentDiveIcon.sprite = difficultyTierVisualData.GetChallengeRunDetailsSprite();
                        currentDiveLabel.color = difficultyTierVisualData.GetChallengeRankLabelColor();
                        currentDiveLocEvent.StringReference = challengeRankLocString;

                        // Builds the name from the challenge's own table name and name key.
                        authoredChallengeLocEvent.StringReference =
                            new LocalizedString(optionalChallengeRunData.GetLocTableName(),
                                optionalChallengeRunData.NameKey);
                        authoredChallengeContainer.SetActive(true);
                    }
                }
            }

            // Pairs entries with cards by index, up to the length of the shorter list. Extra
            // entries get no card, and extra cards are left untouched.
            for (var i = 0; i < superlativeEndRunEntries.Count && i < superlativeUIs.Count; i++)
            {
                var superlativeUI = superlativeUIs[i];
                var superlativeEndRunEntry = superlativeEndRunEntries[i];
                superlativeUI.Set(superlativeEndRunEntry);
            }

            if (superlativeEndRunEntries.Count <= 0)
            {
                // With no entries, the first card is shown in its empty state. Its wording depends
                // on whether this was a daily challenge.
                superlativeUIs[0].gameObject.SetActive(true);
                superlativeUIs[0].SetIsDailyChallenge(dailyChallengeScoreBreakdown.HasValue);
            }

            partyDetailEntryUI.Set(playerEntHandle, worldEngineRo, worldStateRo, clientUnitStatusEffectStates, localizationRo, assetLibrary);

            // The party-details button appears only for parties of two or more; a solo run (1)
            // hides it.
            viewPartyDetailsButton.gameObject.SetActive(numPartyMembers > 1);

            // Hidden before the new load starts. Afterwards, stageBg reaches only the helper,
            // through Update.
            stageBg.gameObject.SetActive(false);
            
            if (!string.IsNullOrEmpty(spriteAddress))
            {
                addressableSpriteHelper.StartSpriteLoad(playerEntHandle, spriteAddress);
            }

            // Rebuilt after partyDetailEntryUI.Set, since that call fills the panel whose buttons
            // are linked here.
            UpdateNavigation();
        }
        
        /// <summary>
        /// Shows one player's preview and name in slot locationIndex. An index past the end of
        /// either list is ignored; with three preview slots, for example, index 3 returns with no
        /// change.
        /// </summary>
        public void SetPlayerPreview(EntityHandle playerHandle, string playerName, int locationIndex,
            VisualEffectsSystem.State.IFxRequest vfxState, WorldState.IReadonly worldStateRo)
        {
            if (locationIndex >= playerUIs.Count)
            {
                return;
            }

            if (locationIndex >= playerLabels.Count)
            {
                return;
            }
            
            var playerUI = playerUIs[locationIndex];
            playerUI.gameObject.SetActive(true);
            playerUI.Set(playerHandle, locationIndex == 0, vfxState, worldStateRo);
            
            var playerLabel = playerLabels[locationIndex];
            playerLabel.gameObject.SetActive(true);
            // Surrounding whitespace is trimmed from the name before it is shown.
            playerLabel.SetText(playerName.Trim());
        }

        /// <summary>
        /// Refreshes only the previews that are active and enabled, which are the slots
        /// SetPlayerPreview turned on.
        /// </summary>
        public void UpdatePlayerPreviews(VisualEffectsSystem.State.IFxRequest vfxState, WorldState.IReadonly worldStateRo)
        {
            foreach (var playerUI in playerUIs)
            {
                if (playerUI.isActiveAndEnabled)
                {
                    playerUI.UpdateUI(vfxState, worldStateRo);
                }
            }
        }

        /// <summary>
        /// Plays a one-shot emote, not looping, on the preview showing playerHandle. Nothing
        /// happens if no preview matches.
        /// </summary>
        public void PlayEmote(EntityHandle playerHandle, CosmeticData cosmeticData)
        {
            if (TryGetPlayerUI(playerHandle, out var ui))
            {
                ui.CharacterPreview.PlayEmote(cosmeticData, setPlayEmoteLooping: false);
            }
        }

        /// <summary>
        /// Swaps the emote button's image and its sprite-swap states between the open and closed
        /// looks.
        /// </summary>
        public void SetEmoteScreenOpen(bool isOpen)
        {
            emoteButton.Button.image.sprite = isOpen ? activeEmoteSprite : defaultEmoteSprite;
            emoteButton.Button.spriteState = isOpen ? activeEmoteSpriteState : defaultEmoteSpriteState;
        }

        /// <summary>
        /// Linear search by model entity handle that returns the first match. An invalid handle
        /// matches nothing, even a preview holding an equal handle.
        /// </summary>
        private bool TryGetPlayerUI(EntityHandle playerHandle, out EndRunPlayerUI playerUI)
        {
            foreach (var ui in playerUIs)
            {
                if (playerHandle.IsValid && ui.CharacterPreview.PlayerModelEntHandle == playerHandle)
                {
                    playerUI = ui;
                    return true;
                }
            }

            playerUI = null;
            return false;
        }

        /// <summary>
        /// Handlers are checked in order: hub, emote, party details, the party panel, then the
        /// daily selectables. It returns true at the first one that takes the signal and false when
        /// none does.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (hubButton.TryTrigger(inputSignal))
            {
                OnHubButtonPressed?.Invoke();
                return true;
            }

            // R3Generic opens the emote screen even when the button itself was not triggered.
            if (emoteButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.R3Generic)
            {
                // Close nav when opening emote screen. Opening the emote screen is almost equivalent to closing the run end screen, so it makes sense to clear nav.
                NavigationHelper.ClearNavigationSelectable();
                
                OnEmoteButtonPressed?.Invoke();
                return true;
            }

            // RadialMenu works as a shortcut only while the button is shown, that is, for parties
            // of more than one.
            if (viewPartyDetailsButton.TryTrigger(inputSignal) || (viewPartyDetailsButton.gameObject.activeSelf && inputSignal.InputName == GameInputName.RadialMenu))
            {
                NavigationHelper.ClearNavigationSelectable();
                
                OnPartyDetailsButtonPressed?.Invoke();
                return true;
            }

            if (partyDetailEntryUI.ApplyScreenInput(inputSignal))
            {
                return true;
            }

            // A Y press while any daily selectable is active toggles focus. The first press saves
            // the current selection and jumps to that selectable, and the next press returns to
            // the saved one.
            foreach (var selectable in dailySelectables)
            {
                if (selectable.gameObject.activeInHierarchy && inputSignal.GetDidPressThisFrame(GameInputName.YGeneric))
                {
                    if (lastSelectableGameObject == null)
                    {
                        lastSelectableGameObject = NavigationHelper.GetCurrentSelectedSelectable();
                        NavigationHelper.SetNavigationSelectable(selectable.GetSelectable());
                    }
                    else
                    {
                        NavigationHelper.SetNavigationSelectable(lastSelectableGameObject);
                        lastSelectableGameObject = null;
                    }
                    
                    return true;
                }
               
                // Pointer or nav enter on a daily selectable shows the tooltip, and exit hides it.
                // Any other input on it moves on to the next selectable and, in the end, to false.
                if (selectable.IsGameUIComponent(inputSignal.GameUI))
                {
                    if (inputSignal.InputName == GameInputName.PointerEnter || inputSignal.InputName == GameInputName.NavEnter)
                    {
                        OnDailyHovered?.Invoke(dailyTitleKey, dailyDescriptionKey, dailyTooltipPos.transform.position);
                        return true;
                    }
                    else if (inputSignal.InputName == GameInputName.PointerExit || inputSignal.InputName == GameInputName.NavExit)
                    {
                        OnDailyUnhovered?.Invoke();
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
