/*
 * Runs a draft screen where the player picks one card from ability upgrades, passive status
 * effects, abilities, items or ascension choices, and reports the pick through public actions.
 * Initialize wires every card's callbacks and stores the event DB. Set then fills the cards for
 * one mode and raises tryLoadNextUpdate, so the next Update plays the intro video and starts
 * IntroVideoPlayCoroutine. When the video ends, that coroutine sets IsDraftDoneOpening, and Update
 * counts down the draft lock timer. ApplyScreenInput ignores all input until the video has
 * stopped, opening is done, the timer has run out and the screen is unlocked. After that, card
 * presses route through InnerOnCardSelected, which raises the action for the current mode with the
 * handles stored by Set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Highlighters;
using QFSW.QC;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.ReplaySystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix
{
    /// <summary>
    /// Most of the layout logic reads cards[0], cards[1] and cards[2] directly, so the serialized
    /// card list needs at least three entries.
    /// </summary>
    public sealed class UpgradeDraftScreenVisual : BaseScreenVisual
    {
        /// <summary>
        /// Chooses the title, which input list fills the cards and which selection action fires.
        /// Ability and AbilityCheat share a title and card fill and differ only in the action
        /// raised.
        /// </summary>
        public enum DraftMode
        {
            AbilityUpgrade,
            StatusEffectPassive,
            Ability,
            AbilityCheat,
            Item,
            AbilityAscension,
        }

		/// <summary>
		/// The name GetResourceName reports for this screen.
		/// </summary>
		public const string ResourceName = "UpgradeDraftScreenVisual";

        [SerializeField]
        private EventReference onPurchaseAudio;

        [SerializeField]
        private EventReference onCardHoverAudio;

        [Header("Text")]
        [SerializeField]
        private LocalizedString upgradeTitleTextLocString;

        [SerializeField]
        private LocalizedString passiveTitleTextLocString;

        [SerializeField]
        private LocalizedString abilityUnlockForRunTitleTextLocString;

        [SerializeField]
        private LocalizedString itemDraftTitleTextLocString;

        [SerializeField]
        private LocalizedString abilityAscensionTitleTextLocString;

        [Header("Video")]
        [SerializeField]
        private VideoPlayer videoPlayer;

        [SerializeField]
        private Animation videoAnimation;

        [SerializeField]
        private VideoClip introVideo;

        [SerializeField]
        private EventReference introAudio;

        [SerializeField]
        private VideoClip outroVideo;

        [SerializeField]
        private EventReference outroAudio;

        [Header("Main Section")]
        [SerializeField]
        private LocalizeStringEvent screenTitleLocEvent;

        [SerializeField]
        private TextMeshProUGUI screenNoneAvailableText;

        [SerializeField]
        private GameUIButton leaveButton;

        [SerializeField]
        private GameUIButton rerollButton;

        [SerializeField]
        private GameUIButton passButton;

        [SerializeField]
        private TextMeshProUGUI rerollCostText;

        [SerializeField]
        private LocalizeStringEvent rerollCostTextLocEvent;

        [SerializeField]
        private CurrencyVisualData currencyVisualData;

        [SerializeField]
        private GameObject rerollContainer;

        [SerializeField]
        private GameObject passContainer;

        [SerializeField]
        private LocalizeStringEvent passHealthTextLocEvent;

        [SerializeField]
        private CanvasGroup tweenableCanvas;

        /// <summary>
        /// Seconds of extra input lockout after the intro. The coroutine arms it when the intro
        /// starts, but Update only counts it down once opening is done and no video plays.
        /// </summary>
        [SerializeField]
        [Range(0, 2)]
        private float draftLockTimerMax = 1f;

        [SerializeField]
        private InputIconContainerUI selectHudInputIconContainer;

        /// <summary>
        /// In AbilityAscension mode, card 0 shows the ability being ascended and is disabled, and
        /// the choices start at card 1.
        /// </summary>
        [SerializeField]
        private List<CardUI> cards = new List<CardUI>();

        [Header("Ascensions Section")]
        [SerializeField]
        private RectTransform cardContainerRt;

        [SerializeField]
        [Range(0, 2000)]
        private float containerWidthDefault;

        [SerializeField]
        [Range(0, 2000)]
        private float containerWidthAscensions;

        [SerializeField]
        [Range(0, 1000)]
        private float containerPosYDefault;

        [SerializeField]
        [Range(0, 1000)]
        private float containerPosYAscensions;

        /// <summary>
        /// Turned on only in AbilityAscension mode and off in every other mode, each time Set runs.
        /// </summary>
        [SerializeField]
        private List<GameObject> ascensionOnlyElements = new List<GameObject>();

        [Header("Bottom Positioning")]
        [SerializeField]
        private RectTransform bottomAreaRt;

        /// <summary>
        /// UpdateNavigation uses bottomOffsetShop when any active card has a cost area, and this
        /// default offset otherwise.
        /// </summary>
        [SerializeField]
        private float bottomOffsetDefault;

        [SerializeField]
        private float bottomOffsetShop;

        /// <summary>
        /// Initialized in Initialize with the video player, the canvas and the outro clip, and
        /// deinitialized in OnDestroyInternal.
        /// </summary>
        private readonly VideoPlayerHelper videoPlayerHelper = new VideoPlayerHelper();

        public Action<EntityHandle, AbilityUpgradeData, WorldHandle.Handle<WorldHandle.AbilityInUse>> OnAbilityUpgradeSelected;

        public Action<EntityHandle, StatusEffectData> OnStatusEffectPassiveSelected;

        public Action<EntityHandle, AbilityData> OnAbilitySelected;

        public Action<AbilityData> OnAbilityCheatSelected;

        /// <summary>
        /// The first handle is draftContextHandle, not the interactable handle, and the second is
        /// the chosen card's item entity.
        /// </summary>
        public Action<EntityHandle, EntityHandle> OnItemSelected;

        public Action<EntityHandle, AbilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>> OnAbilityAscensionSelected;

        /// <summary>
        /// The bool is true when the hovered card is the last active card in the row, as computed
        /// by IsRightmostCard.
        /// </summary>
        public Action<CardUI, bool> OnCardHovered;

        // Notice there's no card parameter included. This is because we're going to operate under the assumption that the card was unhovered.
        public Action OnCardUnhovered;

        public Action<CardUI> OnCardXGenericPressed;

        public Action<VestigeSetState, CardUI, bool> OnVestigeIconHovered;

        public Action OnVestigeIconUnhovered;

        public Action<CardUI> OnVestigeIconGamepadCloseInputPressed;

        public Action OnLeaveSelected;

        /// <summary>
        /// Both reroll and pass receive the interactable handle first and the draft context handle
        /// second.
        /// </summary>
        public Action<EntityHandle, EntityHandle> OnRerollSelected;

        public Action<EntityHandle, EntityHandle> OnPassSelected;

        public Action OnIntroAnimationCompleted;

	    public override string GetResourceName()
	    {
		    return ResourceName;
	    }

        /// <summary>
        /// Returns null while locked or before the intro has finished. Otherwise it returns the
        /// first active, affordable card from left to right and falls back to the leave button.
        /// Card 0 is skipped in ascension mode because it only displays the ascended ability. For
        /// example, in an item draft where card 0 is too expensive and card 1 is affordable, card 1
        /// is returned.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                if (isLocked)
                {
                    return null;
                }

                if (IsVisible() && IsDraftDoneOpening)
                {
                    if (mode != DraftMode.AbilityAscension && cards[0].gameObject.activeSelf && cards[0].IsAffordable)
                    {
                        return cards[0].Button.GetSelectable();
                    }

                    if (cards[1].gameObject.activeSelf && cards[1].IsAffordable)
                    {
                        return cards[1].Button.GetSelectable();
                    }

                    if (cards[2].gameObject.activeSelf && cards[2].IsAffordable)
                    {
                        return cards[2].Button.GetSelectable();
                    }

                    return leaveButton.GetSelectable();
                }

                return null;
            }
        }

        /// <summary>
        /// Set to true when the intro finishes. This class never resets it.
        /// </summary>
        public bool ForceCheckMouseOverCards { get; set; }
        /// <summary>
        /// Cleared by every Set call and set again only when the intro coroutine sees the video
        /// stop, so input and gamepad focus wait for each new intro.
        /// </summary>
        public bool IsDraftDoneOpening { get; private set; }
        public bool IsTweenableActive => this.tweenableCanvas.gameObject.activeSelf;

        /// <summary>
        /// Stored by Set and passed back out through the selection, reroll and pass actions.
        /// </summary>
        private EntityHandle interactableHandle = EntityHandle.InvalidEntity;
        private EntityHandle draftContextHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Event DB from Initialize, used by Update to play the intro after Set.
        /// </summary>
        private EcsEventSystem.EventDB localEventDb;

        private List<ItemDraftHelper.DraftableItemDesc> itemDraftEntries;
        private List<StatusEffectData> passiveStatusEffects;
        private List<AbilityUpgradeData> abilityUpgradeDatas;
        private List<AbilityData> abilityDatas;

        private DraftMode mode;

        /// <summary>
        /// Set at the end of Set and cleared inside SetContainerActive, so the intro plays once, on
        /// the first Update after Set.
        /// </summary>
        private bool tryLoadNextUpdate;
        private bool isLocked;

        private Coroutine introVideoPlayCoroutine;

        public bool IsVideoPlaying => videoPlayerHelper.IsPlaying();
        public bool IsOutroVideoPlaying => IsVideoPlaying && videoPlayer.clip == outroVideo;

        private float draftLockTimeRemaining;

        /// <summary>
        /// While the tweenable canvas is inactive, the screen hides itself every frame and skips
        /// the intro start and the timer. Set activates the canvas before raising the flag, which
        /// lets the intro begin.
        /// </summary>
        private void Update()
        {
            if (!IsTweenableActive)
            {
                SetVisible(false);
                return;
            }

            if (tryLoadNextUpdate)
            {
                this.SetContainerActive(true, localEventDb);
            }

            // Counts down only after opening is complete and no video is playing. For example,
            // with draftLockTimerMax at 1 and 60 frames per second, input opens about 60 frames
            // after the intro ends.
            if (IsTweenableActive && !this.IsVideoPlaying && this.IsDraftDoneOpening && this.draftLockTimeRemaining > 0)
            {
                this.draftLockTimeRemaining -= UnityTime.Time.deltaTime;
            }
        }

        /// <summary>
        /// Checks every card, including hidden ones, and returns true as soon as one reports
        /// loading.
        /// </summary>
        public bool IsAnyEntryLoading
        {
            get
            {
	            foreach (var card in cards)
	            {
		            if (card.IsLoading)
		            {
			            return true;
		            }
	            }

	            return false;
            }
        }

        public EventReference OnPurchaseAudio => onPurchaseAudio;

        public EventReference OnCardHoverAudio => onCardHoverAudio;

        /// <summary>
        /// These read-only views are null until Set first runs in a mode that assigns them. Each
        /// keeps the last list it was given, even after the mode changes.
        /// </summary>
        public IReadOnlyList<ItemDraftHelper.DraftableItemDesc> ItemDraftEntries => itemDraftEntries;

        public IReadOnlyList<StatusEffectData> PassiveStatusEffects => passiveStatusEffects;

        public IReadOnlyList<AbilityUpgradeData> AbilityUpgradeDatas => abilityUpgradeDatas;

        public IReadOnlyList<AbilityData> AbilityDatas => abilityDatas;
	
        /// <summary>
        /// Must run before Set so that every card has its callbacks and the event DB is available
        /// for the intro. Each lambda captures its own foreach card, so the callbacks report the
        /// card that raised them. Choosing a vestige icon counts as choosing its card. Leaving a
        /// vestige icon re-raises the card's hover, so the card stays hovered.
        /// </summary>
        public void Initialize(ClientAssetDB setClientAssetDb, EcsEventSystem.EventDB setEventDb, LocalizationSystem.State.IReadonly setLocalizationRo)
        {
            localEventDb = setEventDb;

            videoPlayerHelper.Initialize(videoPlayer, tweenableCanvas, new[] { outroVideo });

            foreach (var card in cards)
            {
                card.OnVestigeIconSelected = (_) => InnerOnCardSelected(card);
                card.OnVestigeIconHovered = (set) => InnerOnVestigeIconHovered(set, card);
                card.OnVestigeIconUnhovered = (_) =>
                {
                    OnVestigeIconUnhovered?.Invoke();
                    InnerOnCardHovered(card);
                };
                card.OnVestigeIconGamepadCloseInputPressed = (vestigeIcon) => OnVestigeIconGamepadCloseInputPressed?.Invoke(card);

                card.OnCardSelected = InnerOnCardSelected;
                card.OnCardHovered = InnerOnCardHovered;
                card.OnCardUnhovered = () => InnerOnCardUnhovered(card);
                // This copies the delegate held by OnCardXGenericPressed at this moment, so
                // handlers assigned to that action after Initialize never reach the cards.
                card.OnCardXGenericPressed = OnCardXGenericPressed;
                card.Initialize(setClientAssetDb, setEventDb, setLocalizationRo);
                // The gamepad hint flags are combined bitwise, and the same set is applied to
                // every card.
                card.SetGamepadHints(CardUI.GamepadHintFlags.ShowBHints | CardUI.GamepadHintFlags.ShowXHints | CardUI.GamepadHintFlags.OnlyXYHintIfVestige | CardUI.GamepadHintFlags.OnlyHintIfHovered | CardUI.GamepadHintFlags.OnlyBIfVestigeSet);
            }

            this.selectHudInputIconContainer.SetState(InputIconContainerUI.State.HudInspect);
        }

        /// <summary>
        /// Stops the video helper and any intro coroutine still running when the screen is
        /// destroyed.
        /// </summary>
        protected override void OnDestroyInternal()
        {
            videoPlayerHelper.Deinitialize();
            this.KillCoroutine();
        }

        /// <summary>
        /// Reports ignoring pointer-over-UI only when the PlayerMovement flag is set in the given
        /// mask.
        /// </summary>
        public override bool DoesIgnorePointerOverUI(IgnorePointerOverUI ignore)
        {
            return (ignore & IgnorePointerOverUI.PlayerMovement) != 0;
        }

        /// <summary>
        /// Stopping a finished or stopped coroutine is skipped through the null check. The field is
        /// always cleared afterward.
        /// </summary>
        private void KillCoroutine()
        {
            if (introVideoPlayCoroutine != null)
            {
                this.StopCoroutine(introVideoPlayCoroutine);
            }

            introVideoPlayCoroutine = null;
        }

        /// <summary>
        /// With true, it plays the intro clip and audio with the "AbilityUnlockScreen_Intro"
        /// animation and restarts the opening coroutine. With false, it plays the outro with
        /// "AbilityUnlockScreen_Outro" and starts no coroutine. It calls SetVisible(true) in both
        /// cases so the outro is visible while it plays.
        /// </summary>
        public void SetContainerActive(bool setActive, EcsEventSystem.EventDB eventDb)
        {
            string suffix = setActive ? "Intro" : "Outro";
            var videoClip = setActive ? introVideo : outroVideo;
            var screenAudio = setActive ? introAudio : outroAudio;

            SetVisible(true);
            videoPlayerHelper.PlayVideo(videoClip, videoAnimation, $"AbilityUnlockScreen_{suffix}", eventDb, screenAudio);
            // Clearing the flag here stops Update from restarting the video on every frame.
            tryLoadNextUpdate = false;

            if (setActive)
            {
                // Stops any earlier intro coroutine first, so only one can set IsDraftDoneOpening
                // or raise OnIntroAnimationCompleted.
                this.KillCoroutine();
                this.introVideoPlayCoroutine = StartCoroutine(this.IntroVideoPlayCoroutine());
            }
        }

        /// <summary>
        /// Waits one frame, then waits for the video to start, arms the lock timer and waits for
        /// the video to stop. Only then does it mark opening done and raise the completion action.
        /// The timer is set at the video's start, but Update holds its value until opening is done,
        /// so the full lock runs after the video.
        /// </summary>
        private IEnumerator IntroVideoPlayCoroutine()
        {
            yield return null;

            yield return CoroutineHelper.WaitUntil(() => videoPlayerHelper.IsPlaying());
            draftLockTimeRemaining = draftLockTimerMax;
            yield return CoroutineHelper.WaitUntil(() => !videoPlayerHelper.IsPlaying());

            this.ForceCheckMouseOverCards = true;
            this.IsDraftDoneOpening = true;

            OnIntroAnimationCompleted?.Invoke();
        }

        /// <summary>
        /// Rebuilds the screen for a new draft: title, layout, reroll and pass controls, the cards
        /// for the chosen mode and navigation. It then re-arms the intro. Only the list that
        /// matches setMode is stored and shown, but every list must be non-null because each Count
        /// is read.
        /// </summary>
        public void Set(DraftMode setMode, EntityHandle setPlayerHandle, EntityHandle setInteractableHandle, EntityHandle setDraftContextHandle, List<AbilityUpgradeData> setAbilityUpgradeDatas, List<AbilityData> setAbilityDatas, List<ItemDraftHelper.DraftableItemDesc> setItems, List<StatusEffectData> setPassiveStatusEffects, List<RarityType> setPassiveRarities, bool setIsRerollAllowed, (CurrencyType, int) setRerollCost, bool setIsPassAndHealAllowed, int setHealOnPassAmount, Dictionary<AbilityUpgradeData, WorldHandle.Handle<WorldHandle.AbilityInUse>> setUpgradeMap, WorldHandle.Handle<WorldHandle.AbilityInUse> setAbilityInUseToAscend, AbilityData setAbilityToAscend, LocalizationSystem.State.IReadonly localizationRo, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            var inventoryDb = worldStateRo.GetInventoryDBRo();

            mode = setMode;
            interactableHandle = setInteractableHandle;
            draftContextHandle = setDraftContextHandle;

            var isAscensionCase = false;

            switch (this.mode)
            {
                case DraftMode.AbilityUpgrade:
                    this.screenTitleLocEvent.StringReference = upgradeTitleTextLocString;
                    break;
                case DraftMode.StatusEffectPassive:
                    this.screenTitleLocEvent.StringReference = passiveTitleTextLocString;
                    break;
                case DraftMode.Ability:
                case DraftMode.AbilityCheat:
                    this.screenTitleLocEvent.StringReference = abilityUnlockForRunTitleTextLocString;
                    break;
                case DraftMode.Item:
                    this.screenTitleLocEvent.StringReference = itemDraftTitleTextLocString;
                    break;
                case DraftMode.AbilityAscension:
                    this.screenTitleLocEvent.StringReference = abilityAscensionTitleTextLocString;
                    isAscensionCase = true;
                    break;
            }

            foreach (var ascensionOnlyElement in ascensionOnlyElements)
            {
                ascensionOnlyElement.SetActive(isAscensionCase);
            }

            // Ascension mode uses its own container width and vertical position. The height is
            // kept.
            this.cardContainerRt.sizeDelta = new Vector2((isAscensionCase ? containerWidthAscensions : containerWidthDefault), this.cardContainerRt.sizeDelta.y);
            this.cardContainerRt.anchoredPosition = new Vector2(0, isAscensionCase ? containerPosYAscensions : containerPosYDefault);


            // Counts how many input lists are non-empty. For example, three upgrades with
            // everything else empty gives 1, so hasSelection is true. All lists empty gives 0,
            // which shows the none-available text and hides reroll and pass.
            var numNonZeroCountModes = (setAbilityUpgradeDatas.Count > 0 ? 1 : 0) + (setAbilityDatas.Count > 0 ? 1 : 0) + (setItems.Count > 0 ? 1 : 0) + (setPassiveStatusEffects.Count > 0 ? 1 : 0);
            var hasSelection = numNonZeroCountModes > 0;

            this.screenNoneAvailableText.gameObject.SetActive(!hasSelection);
            this.leaveButton.gameObject.SetActive(!hasSelection 
                                                  || setAbilityUpgradeDatas.Count > 0 
                                                  || setItems.Count > 0
                                                  || setAbilityDatas.Count > 0
                                                  || setPassiveStatusEffects.Count > 0);

            // Compares the player's balance in the reroll currency with the cost. The currency's
            // enum name is lowercased into an icon tag resolved through localization; for example,
            // CurrencyType.Run produces "[runcurrencyicon]".
            var isRerollAffordable = inventoryDb.GetCurrencyAmount(setPlayerHandle, setRerollCost.Item1) >= setRerollCost.Item2;
            var rerollCurrencyName = Enum.GetName(typeof(CurrencyType), setRerollCost.Item1).ToLowerInvariant();
            var rerollCostVariable = localizationRo.ApplyParameters($"[{rerollCurrencyName}currencyicon]", null);
            LocalizationHelper.SetStringVariable(rerollCostTextLocEvent, "icon", rerollCostVariable);
            LocalizationHelper.SetIntVariable(rerollCostTextLocEvent, "cost", setRerollCost.Item2);
            // Unaffordable rerolls take the shared unaffordable color instead of the currency's
            // own color.
            this.rerollCostText.color = isRerollAffordable ? currencyVisualData.GetCurrencyColor(setRerollCost.Item1) : currencyVisualData.CostUnaffordableColor;

            this.rerollButton.SetState(isRerollAffordable ? GameUIButton.StateType.Enabled : GameUIButton.StateType.Disabled, forceRefresh: false);
            this.rerollButton.Button.interactable = (this.rerollButton.State == GameUIButton.StateType.Enabled); // doing this so the button doesn't visibly flicker.
            // Shown only when rerolls are allowed, the cost is not negative and there is something
            // to draft. A cost of 0 still shows it, while a cost of -1 hides it.
            this.rerollContainer.SetActive(setIsRerollAllowed && setRerollCost.Item2 >= 0 && hasSelection);

            // Pass-and-heal is shown only when it is allowed, the heal amount is positive and
            // there is a selection. The health variable is set either way.
            this.passContainer.SetActive(setIsPassAndHealAllowed && setHealOnPassAmount > 0 && hasSelection);

            LocalizationHelper.SetIntVariable(this.passHealthTextLocEvent, "health", setHealOnPassAmount);

            // More than one non-empty list is logged, but filling still follows the mode alone.
            if (hasSelection && numNonZeroCountModes != 1)
            {
                Log.Error(LogGroups.Gameplay, $"{nameof(UpgradeDraftScreenVisual)} must either be given status effects or abilities or items, but not all 3");
            }

            // Clears and hides every card first, so each branch below re-shows only the cards it
            // fills and no card keeps data from an earlier draft.
            foreach (var card in cards)
            {
                card.Clear();
                card.gameObject.SetActive(false);
            }

            // Each branch fills at most as many cards as exist. Entries beyond the card count are
            // not shown.
            switch (mode)
            {
                case DraftMode.AbilityUpgrade:
                    abilityUpgradeDatas = setAbilityUpgradeDatas;

                    for (var i = 0; i < setAbilityUpgradeDatas.Count && i < cards.Count; ++i)
                    {
                        var abilityUpgradeData = setAbilityUpgradeDatas[i];
                        var card = cards[i];

                        // An upgrade with no map entry, or whose ability in use can't be found,
                        // leaves its card hidden. For example, if the second upgrade is missing,
                        // cards 0 and 2 show and card 1 stays hidden.
                        if (setUpgradeMap.TryGetValue(abilityUpgradeData, out var abilityInUseEntityHandle))
                        {
                            // A pooled localization context is taken only when the upgrade carries
                            // a status effect. Otherwise the scope is null, and a using statement
                            // on null simply skips disposal.
                            var (statusEffectScope, statusEffectLocalizationContext) = abilityUpgradeData.StatusEffect != null
                                ? (StatusEffectDataLocalizationContext.GetFromPool(abilityUpgradeData.StatusEffect, setPlayerHandle, setPlayerHandle, worldStateRo, assetLibrary, out var localizationContext), localizationContext)
                                : (null, null);
                            using (statusEffectScope)
                            {
                                if (AbilityDBHelper.TryGetAbilityInUse(setPlayerHandle, abilityInUseEntityHandle, worldStateRo.GetAbilityDBRo(), assetLibrary, out var abilityData))
                                {
                                    var canAdvanceQuest = QuestHelper.CanAugmentDraftAdvanceAnyQuest(setPlayerHandle, abilityUpgradeData, worldEngineRo, worldStateRo, assetLibrary);
                                    card.Set(abilityUpgradeData, abilityInUseEntityHandle, abilityData, setPlayerHandle, canAdvanceQuest, statusEffectLocalizationContext);
                                    card.gameObject.SetActive(true);
                                }
                            }
                        }
                    }

                    break;

                case DraftMode.StatusEffectPassive:
                    passiveStatusEffects = setPassiveStatusEffects;

                    for (var i = 0; i < setPassiveStatusEffects.Count && i < cards.Count; ++i)
                    {
                        var card = cards[i];
                        // The pooled context is disposed at the end of each iteration.
                        // setPassiveRarities is read at the same index, so it needs an entry for
                        // every passive shown.
                        using var _ = StatusEffectDataLocalizationContext.GetFromPool(setPassiveStatusEffects[i], setPlayerHandle, setPlayerHandle, worldStateRo, assetLibrary, out var localizationContext);
                        card.Set(setPassiveStatusEffects[i], null, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, false, setPassiveRarities[i], setPlayerHandle, localizationContext);
                        card.gameObject.SetActive(true);
                    }

                    break;

                case DraftMode.Ability:
                case DraftMode.AbilityCheat:
                case DraftMode.AbilityAscension:
                    abilityDatas = setAbilityDatas;

                    for (var i = 0; i < setAbilityDatas.Count && i < cards.Count; ++i)
                    {
                        // In ascension mode, ability i goes to card i + 1, keeping card 0 for the
                        // ability being ascended. Two choices therefore fill cards 1 and 2.
                        var cardIndex = i;
                        if (mode == DraftMode.AbilityAscension) cardIndex++;

                        var abilityData = setAbilityDatas[i];
                        using var _ = AbilityDataLocalizationContext.GetFromPool(abilityData, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, setPlayerHandle, setPlayerHandle, DamagePreviewType.AbilityData, worldStateRo, localizationRo, assetLibrary, out var localizationContext);
                        
                        var card = cards[cardIndex];
                        var canAdvanceQuest = QuestHelper.CanAbilityDraftAdvanceAnyQuest(setPlayerHandle, abilityData, worldEngineRo, worldStateRo, assetLibrary);
                        if (mode == DraftMode.AbilityAscension)
                        {
                            card.SetForAscension(abilityData, setAbilityToAscend, setAbilityInUseToAscend, setPlayerHandle, canAdvanceQuest, localizationContext);
                        }
                        else
                        {
                            card.Set(abilityData, setPlayerHandle, false, canAdvanceQuest, localizationContext);
                        }
                        card.gameObject.SetActive(true);
                    }

                    // Card 0 shows the ability being ascended with no quest flag, then is
                    // disabled. This happens only when that ability is provided.
                    if (mode == DraftMode.AbilityAscension && setAbilityToAscend != null)
                    {
                        var card = cards[0];
                        using var _2 = AbilityDataLocalizationContext.GetFromPool(setAbilityToAscend, WorldHandle.Handle<WorldHandle.AbilityInUse>.Invalid, setPlayerHandle, setPlayerHandle, DamagePreviewType.AbilityData, worldStateRo, localizationRo, assetLibrary, out var localizationContext);
                        card.Set(setAbilityToAscend, setPlayerHandle, false, false, localizationContext);
                        card.DisableForAscension();
                        card.gameObject.SetActive(true);
                    }

                    break;

                case DraftMode.Item:
                    itemDraftEntries = setItems;
                    // Items go through UpdateDraftItems, which also refreshes prices and purchased
                    // flags after a purchase.
                    UpdateDraftItems(setPlayerHandle, worldEngineRo, worldStateRo, assetLibrary);
                    break;
            }

            // Must run after the cards are activated, because navigation reads each card's
            // activeSelf and affordability.
            UpdateNavigation();

            // Re-arms the opening: the intro plays on the next Update. Unlocking and clearing
            // IsDraftDoneOpening keep input closed until the new intro ends.
            tryLoadNextUpdate = true;
            tweenableCanvas.gameObject.SetActive(true);
            SetVisible(true);
            isLocked = false;

            IsDraftDoneOpening = false;
        }

        /// <summary>
        /// Refreshes item card affordability and drafted state against the current world state. Any
        /// other mode logs a warning and changes nothing.
        /// </summary>
        public void UpdatePurchasedState(EntityHandle setPlayerHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            if (this.mode != DraftMode.Item)
            {
                Log.Warning(LogGroups.UI, $"We can only update the purchased state for item drafts.");
                return;
            }

            this.UpdateDraftItems(setPlayerHandle, worldEngineRo, worldStateRo, assetLibrary);
        }

        /// <summary>
        /// For each item entry, it checks affordability against the player's Run currency and marks
        /// the item as drafted when its entity is in the active draft's drafted list for
        /// draftContextHandle. Equipment cards also get stat entries and a mastery flag, while
        /// other items get an empty stat array and false. Cards beyond the entry count are not
        /// touched here.
        /// </summary>
        private void UpdateDraftItems(EntityHandle setPlayerHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            var inventoryDb = worldStateRo.GetInventoryDBRo();
            var itemDraftDb = worldStateRo.GetItemDraftDBRo();
            var unitCombatDb = worldStateRo.GetUnitCombatDBRo();

            // A null list means Set never ran in Item mode, so an error is logged and nothing is
            // updated.
            if (this.itemDraftEntries == null)
            {
                Log.Error(LogGroups.UI, $"Trying to update the purchased state of an item draft, but the item draft has no items.");
                return;
            }

            for (var i = 0; i < this.itemDraftEntries.Count && i < this.cards.Count; ++i)
            {
                var card = cards[i];
                var dataIItemable = this.itemDraftEntries[i].ItemData;
                var draftItemEntityHandle = this.itemDraftEntries[i].ItemEntityHandle;

                var itemDraftPrice = this.itemDraftEntries[i].Cost;
                var isItemAffordable = inventoryDb.GetCurrencyAmount(setPlayerHandle, CurrencyType.Run) >= itemDraftPrice;

                // A pooled list is taken on each iteration and returned at the end of that
                // iteration. If no drafted items are found for the draft, the card is shown as not
                // drafted.
                using var _ = GenericPools.GetList(out List<EntityHandle> draftedItems);
                var start0 = false;
                if (itemDraftDb.TryGetDraftedItemsForActiveDraft(setPlayerHandle, this.draftContextHandle, draftedItems))
                {
                    start0 = draftedItems.Contains(draftItemEntityHandle);
                }

                if (dataIItemable is EquipmentData equipmentData)
                {
                    using var __ = EquipmentDataLocalizationContext.GetFromPool(setPlayerHandle, equipmentData, draftItemEntityHandle, DamagePreviewType.EquipmentData, worldStateRo, assetLibrary, out var localizationContext);
                    var isVisible = InventoryDBHelper.IsVestigeMastered(setPlayerHandle, equipmentData, worldEngineRo, worldStateRo, assetLibrary);
                    card.Set(equipmentData, draftItemEntityHandle, equipmentData.GetEquipmentAttributeStatEntries(), isVisible, itemDraftPrice, isItemAffordable, start0, setPlayerHandle, unitCombatDb, localizationContext);
                }
                else
                {
                    using var __ = GenericItemDataLocalizationContext.GetFromPool(dataIItemable, draftItemEntityHandle, out var localizationContext);
                    card.Set(dataIItemable, draftItemEntityHandle, Array.Empty<StatEntryData>(), false, itemDraftPrice, isItemAffordable, start0, setPlayerHandle, unitCombatDb, localizationContext);
                }

                card.gameObject.SetActive(true);
            }

            this.UpdateNavigation();
        }

        /// <summary>
        /// Positions the bottom area, then builds two horizontal navigation chains: reroll, pass
        /// and leave, skipping hidden containers, and the selectable cards. It then links the
        /// bottom buttons to the first selectable card and every card to the leave button.
        /// </summary>
        private void UpdateNavigation()
        {
            var atLeastOneCardHasCostArea = false;

            foreach(var card in cards)
            {
                if(card.gameObject.activeSelf)
                {
                    atLeastOneCardHasCostArea |= card.HasCostArea();
                }
            }

            // The shop offset is used as soon as any active card has a cost area. Hidden cards are
            // ignored.
            this.bottomAreaRt.anchoredPosition = new Vector2(0.0f, atLeastOneCardHasCostArea ? bottomOffsetShop : bottomOffsetDefault);

            var hasReroll = this.rerollContainer.activeSelf;
            var hasPass = this.passContainer.activeSelf;
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, hasReroll ? this.rerollButton : null, hasPass ? this.passButton : null, this.leaveButton);

            // A card joins navigation only when it is active and affordable. Card 0 never joins in
            // ascension mode, matching FirstGamepadSelectable.
            var hasCardOne = cards[0].IsAffordable && cards[0].gameObject.activeSelf && mode != DraftMode.AbilityAscension;
            var hasCardTwo = cards[1].IsAffordable && cards[1].gameObject.activeSelf;
            var hasCardThree = cards[2].IsAffordable && cards[2].gameObject.activeSelf;
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Horizontal, hasCardOne ? cards[0].Button : null, hasCardTwo ? cards[1].Button : null, hasCardThree ? cards[2].Button : null);

            var topmostDraftCard = hasCardOne ? cards[0].Button : hasCardTwo ? cards[1].Button : hasCardThree ? cards[2].Button : null;
            // When no card can be selected, the method returns here, and the override links set by
            // an earlier call stay unchanged.
            if (topmostDraftCard == null)
            {
                return;
            }

            this.rerollButton.SetOverrideNavigation(topmostDraftCard.GetSelectable(), null, null, null);
            this.passButton.SetOverrideNavigation(topmostDraftCard.GetSelectable(), null, null, null);
            this.leaveButton.SetOverrideNavigation(topmostDraftCard.GetSelectable(), null, null, null);

            foreach (var card in cards)
            {
                // Every card, including hidden or unaffordable ones, gets the leave button as its
                // override target.
                card.Button.SetOverrideNavigation(null, this.leaveButton.GetSelectable(), null, null);
            }
        }

        /// <summary>
        /// While locked, ApplyScreenInput ignores all input and FirstGamepadSelectable returns
        /// null. Set always unlocks.
        /// </summary>
        public override void SetLocked(bool setLocked)
        {
            isLocked = setLocked;
        }

        /// <summary>
        /// Scans from the end of the list for the last active card and returns whether it is the
        /// given card. With cards 0 and 1 active and card 2 hidden, card 1 is rightmost. The result
        /// is false when no card is active.
        /// </summary>
        private bool IsRightmostCard(CardUI card)
        {
            var returnValue = false;
            for (var loopIndex = cards.Count - 1; loopIndex >= 0; loopIndex--)
            {
                if (cards[loopIndex].gameObject.activeSelf)
                {
                    returnValue = cards[loopIndex] == card;
                    break;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Raises OnCardHovered for the first card whose hover matches the given UI component and
        /// stops there. Unlike InnerOnCardHovered, it does not set IsHovered.
        /// </summary>
        public void TryForceCheckMouseOverCards(IGameUIComponent gameUI)
        {
            foreach (var card in cards)
            {
                if (card.DoesHoverMatch(gameUI))
                {
                    this.OnCardHovered?.Invoke(card, this.IsRightmostCard(card));
                    return;
                }
            }
        }

        /// <summary>
        /// Unaffordable cards ignore selection. Each case also requires the matching data to be
        /// present, so a mode/data mismatch does nothing. AbilityCheat raises only the ability
        /// data, with no interactable handle.
        /// </summary>
        private void InnerOnCardSelected(CardUI card)
        {
            if (!card.IsAffordable)
            {
                return;
            }

            // Each card exposes all four data slots, and the mode decides which one is read.
            var abilityUpgradeData = card.AbilityUpgradeData;
            var passiveStatusEffectData = card.PassiveStatusEffectData;
            var abilityData = card.AbilityData;
            var itemData = card.ItemData;

            switch (mode)
            {
                case DraftMode.AbilityUpgrade when abilityUpgradeData != null:
                    OnAbilityUpgradeSelected?.Invoke(interactableHandle, abilityUpgradeData, card.AbilityInUseHandle);
                    break;

                case DraftMode.StatusEffectPassive when passiveStatusEffectData != null:
                    OnStatusEffectPassiveSelected?.Invoke(interactableHandle, passiveStatusEffectData);
                    break;

                case DraftMode.Ability when abilityData != null:
                    OnAbilitySelected?.Invoke(interactableHandle, abilityData);
                    break;

                case DraftMode.AbilityCheat when abilityData != null:
                    OnAbilityCheatSelected?.Invoke(abilityData);
                    break;

                // Passes the ability-in-use handle stored on the card when it was set up for
                // ascension.
                case DraftMode.AbilityAscension when abilityData != null:
                    OnAbilityAscensionSelected?.Invoke(interactableHandle, abilityData, card.AbilityInUseHandle);
                    break;

                case DraftMode.Item when itemData != null:
                    OnItemSelected?.Invoke(draftContextHandle, card.ItemEntityHandle);
                    break;
            }
        }

        /// <summary>
        /// Marks the card as hovered before notifying, so listeners see the updated state.
        /// </summary>
        private void InnerOnCardHovered(CardUI card)
        {
            card.IsHovered = true;
            OnCardHovered?.Invoke(card, this.IsRightmostCard(card));
        }

        /// <summary>
        /// Clears only this card's hover flag. Listeners are not told which card was left.
        /// </summary>
        private void InnerOnCardUnhovered(CardUI card)
        {
            card.IsHovered = false;
            OnCardUnhovered?.Invoke();
        }

        /// <summary>
        /// Hovering a vestige icon also counts as hovering its card.
        /// </summary>
        private void InnerOnVestigeIconHovered(VestigeSetState vestigeSetState, CardUI card)
        {
            card.IsHovered = true;
            OnVestigeIconHovered?.Invoke(vestigeSetState, card, this.IsRightmostCard(card));
        }

        /// <summary>
        /// Input is refused while a video plays, before opening is done, during the lock countdown
        /// or while locked, in that order. After that, each card gets the signal first, so a card
        /// that handles BGeneric consumes it before it can mean leave. Returns true when something
        /// consumed the signal.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (IsVideoPlaying)
            {
                return false;
            }

            if (!this.IsDraftDoneOpening)
            {
                return false;
            }

            if (this.draftLockTimeRemaining > 0)
            {
                return false;
            }

            if (isLocked)
            {
                return false;
            }

            foreach (var card in cards)
            {
                if (card.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            // Escape and BGeneric leave even when the leave button itself was not triggered.
            if (leaveButton.TryTrigger(inputSignal)
                || inputSignal.InputName == GameInputName.EscapeScreen
                || inputSignal.InputName == GameInputName.BGeneric)
            {
                OnLeaveSelected?.Invoke();
                return true;
            }

            // Reroll and pass are tried only after leave, so a signal that matches leave never
            // reaches them.
            if (rerollButton.TryTrigger(inputSignal))
            {
                OnRerollSelected?.Invoke(interactableHandle, draftContextHandle);
                return true;
            }

            if (passButton.TryTrigger(inputSignal))
            {
                OnPassSelected?.Invoke(interactableHandle, draftContextHandle);
                return true;
            }

            return false;
        }
    }
}
