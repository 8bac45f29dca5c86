/*
 * Runs a tabbed logbook screen that shows one of seven inner areas at a time: quests, season,
 * milestones, collection, victory board, leaderboard and superlatives. Initialize copies the
 * screen's public callbacks into the inner areas, initializes every area, pushes the player data
 * wrappers in, and opens the Season tab. The Set*Wrapper methods refresh data, recompute the tab
 * gleam flags and then reapply the current tab. SetNextTab is the one path that changes area
 * visibility, tab button states and gleams. ApplyScreenInput sends input first to tab switching,
 * then to the visible inner area, then to closing the screen, and uses a reduced handler while an
 * end-of-run animation plays.
 */
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class LogbookScreenVisual : BaseScreenVisual
    {
        public sealed override string GetResourceName() => ResourceName;

        public const string SceneName = "Logbook";
        public const string ResourceName = "LogbookScreenVisual";

        /// <summary>
        /// The numeric order matters. ApplyScreenInput cycles tabs by integer value, treating 1 to
        /// 7 as a ring. NONE (0) is only the start-up value and is never a cycling target. Adding
        /// or reordering members changes the cycle and the Leaderboard skip.
        /// </summary>
        public enum Tab
        {
            NONE,
            Quests,
            Season,
            Milestones,
            Collection,
            VictoryBoard,
            Leaderboard,
            Superlatives
        }

        [SerializeField] private CanvasScaler canvasScaler = default;
        /// <summary>
        /// Canvas scaler match value used when the window is below the 4:3 reference. At or above
        /// it the scaler uses 1, which matches height fully.
        /// </summary>
        [SerializeField] private float scaler5_4 = 0.8f;
        /// <summary>
        /// Dimensions last applied. Update compares against them every frame, so the scaler is
        /// recomputed only when the size actually changes.
        /// </summary>
        private Vector2 lastScreenSize = Vector2.zero;

        [SerializeField] private GameUIButton xButton = default;

        [Header("Top Area")]
        [SerializeField] private ArtemisTextButton questsButton = default;
        [SerializeField] private ArtemisTextButton seasonButton = default;
        [SerializeField] private ArtemisTextButton milestonesButton = default;
        [SerializeField] private ArtemisTextButton collectionButton = default;
        [SerializeField] private ArtemisTextButton victoryBoardButton = default;
        [SerializeField] private ArtemisTextButton leaderboardButton = default;
        [SerializeField] private ArtemisTextButton superlativesButton = default;
        [SerializeField] private Image questsGleam = default;
        [SerializeField] private Image seasonGleam = default;
        [SerializeField] private Image milestonesGleam = default;
        [SerializeField] private Image collectionGleam = default;
        [SerializeField] private Image victoryBoardGleam = default;
        [SerializeField] private Image leaderboardGleam = default;
        [SerializeField] private Image superlativesGleam = default;

        [Header("Inner Area")]
        [SerializeField] private QuestsInnerAreaUI questsInnerAreaUI = default;
        [SerializeField] private SeasonInnerAreaUI seasonInnerAreaUI = default;
        [SerializeField] private MilestonesInnerAreaUI milestonesInnerAreaUI = default;
        [SerializeField] private CollectionInnerAreaUI collectionInnerAreaUI = default;
        [SerializeField] private VictoryBoardInnerAreaUI victoryBoardInnerAreaUI = default;
        [SerializeField] private LeaderboardInnerAreaUI leaderboardInnerAreaUI = default;
        [SerializeField] private SuperlativeInnerAreaUI superlativesInnerAreaUI = default;

        /// <summary>
        /// Raised when the screen should close. It carries the close sound to play, or null when
        /// the X button itself was triggered through TryTrigger.
        /// </summary>
        public Action<EventReference?> OnXButtonSelected;

        /// <summary>
        /// Invoked on every SetNextTab call, including calls that reapply the same tab, so
        /// listeners can drop hover state before areas are shown or hidden.
        /// </summary>
        public Action OnGenericUnhover;
        /// <summary>
        /// Initialize copies these callbacks into the inner areas once. A delegate assignment
        /// copies the current invocation list, so handlers must be set before Initialize. Later
        /// assignments or += on these fields do not reach the inner areas.
        /// </summary>
        public Action<QuestSetContainerButtonUI> OnQuestSetContainerButtonSelected;
        public Action<QuestSetButtonUI> OnQuestSetButtonSelected;
        public Action<QuestData, bool> OnQuestTrackQuestSelected;
        public Action<IItemable, InventoryItemUI> OnQuestItemRewardHovered;
        public Action<AbilityData, InventoryItemUI> OnQuestAbilityRewardHovered;
        public Action<CosmeticData, InventoryItemUI> OnQuestCosmeticRewardHovered;
        public Action<long, HoverItemValueType, InventoryItemUI> OnQuestValueRewardHovered;
        public Action OnQuestRewardUnhovered;
        public Action<SeasonRewardData> OnSeasonRewardSelected;
        public Action<SeasonRewardData, string, string, Vector3> OnSeasonRewardHovered;
        public Action OnSeasonRewardUnhovered;
        public Action<CardUI> OnCollectionCardXGenericPressed;
        public Action<CardUI> OnCollectionVestigeIconGamepadCloseInputPressed;
        public Action<AbilityData, AbilityUpgradeData> OnCollectionAugmentSelected;
        public Action<InventoryItemUI, CollectionInnerAreaUI.Mode> OnCollectionItemSelected;
        public Action<InventoryItemUI, CollectionInnerAreaUI.Mode> OnCollectionItemHovered;
        public Action<VestigeSetState, CardUI> OnCollectionVestigeIconHovered;
        public Action OnCollectionVestigeIconUnhovered;
        public Action<CardUI> OnCollectionCardHovered;
        public Action OnCollectionElementUnhovered;
        public Action<QuestData, Vector3, Vector3, TooltipAnchor> OnVictoryBoardQuestHovered;
        public Action OnVictoryBoardQuestUnhovered;
        public Action<SeasonRewardData, CosmeticData> OnVictoryBoardRewardSelected;
        public Action<CosmeticData, Vector3> OnVictoryBoardRewardHovered;
        public Action OnVictoryBoardRewardUnhovered;
        public Action OnInitializeLeaderboard;
        public LogbookScreen.OnLeaderboardRefreshPageRequestedDelegate OnLeaderboardRefreshPageRequested;
        public Action<SuperlativeSetButtonUI> OnSuperlativeSetButtonSelected;

        /// <summary>
        /// Read-only view of the inspector-assigned record list, so callers cannot add or remove
        /// entries.
        /// </summary>
        public IReadOnlyList<PlayerRecordVariableData> OnScreenOpenPlayerRecords => this.onScreenOpenPlayerRecords;
        [Header("Other Properties")]
        [SerializeField] private List<PlayerRecordVariableData> onScreenOpenPlayerRecords = new List<PlayerRecordVariableData>();

        /// <summary>
        /// Forwards the season area's unlock sound, so callers do not need a reference to that
        /// area.
        /// </summary>
        public EventReference OnCosmeticUnlockAudio => this.seasonInnerAreaUI.OnCosmeticUnlockAudio;

        /// <summary>
        /// Stays NONE until Initialize ends. The Set*Wrapper calls made inside Initialize therefore
        /// reapply NONE, which hides every inner area before Season is opened.
        /// </summary>
        private Tab currentTab = Tab.NONE;
        /// <summary>
        /// When true, Initialize disables the leaderboard button. SetNextTab then refuses the
        /// Leaderboard tab, and shoulder cycling skips it.
        /// </summary>
        private bool isOfflineMode = false;

        /// <summary>
        /// Gleam flags cached by the Set*Wrapper methods and applied by SetNextTab. Milestones,
        /// Collection, Leaderboard and Superlatives are always passed false, so they never gleam.
        /// </summary>
        private bool showQuestsGleam = false;
        private bool showSeasonGleam = false;
        private bool showVictoryBoardGleam = false;

        /// <summary>
        /// One-shot guard for InitializeLeaderboardEntries. Nothing here resets it, so
        /// OnInitializeLeaderboard fires at most once per instance.
        /// </summary>
        private bool isLeaderboardInitialized = false;

        private void Awake()
        {
            // Seeds the cached size and applies the scaler once, so the screen is scaled correctly
            // before the first Update.
            this.lastScreenSize = WindowDimensionHelper.CurrentDimensions;
            UpdateScreenSize();
        }

        private void Update()
        {
            if (this.lastScreenSize != WindowDimensionHelper.CurrentDimensions)
            {
                this.lastScreenSize = WindowDimensionHelper.CurrentDimensions;
                UpdateScreenSize();
            }
        }

        private void UpdateScreenSize()
        {
            // At or above the 4:3 reference the result is 1, which matches height only. Below it
            // the result is scaler5_4, 0.8 by default, which weights matching 80% toward height
            // and 20% toward width.
            this.canvasScaler.matchWidthOrHeight = WindowDimensionHelper.AreCurrentDimensionsGreaterThanOrEqualTo(WindowDimensionHelper.Dimensions4_3) ? 1f : this.scaler5_4;
        }

        /// <summary>
        /// Call this only after the public callbacks are assigned. The order is: wire callbacks,
        /// initialize each inner area, push data through the Set*Wrapper methods, disable the
        /// leaderboard when offline, then open Season.
        /// </summary>
        public void Initialize
        (
            EntityHandle entityHandle,
            bool setIsOfflineMode,
            PlayerQuestsWrapper playerQuestsWrapper,
            PlayerCollectionsWrapper playerCollectionsWrapper,
            PlayerSeasonWrapper playerSeasonWrapper,
            PlayerSuperlativeWrapper playerSuperlativeWrapper,
            IReadOnlyList<CharacterClassData> characterClassDataList, 
            ClientAssetDB clientAssetDb, 
            EventDB eventDb, 
            Ares.WorldState.IReadonly worldStateRo,
            Ares.WorldEngine.IReadonly worldEngineRo,
            QuestSystem.State.IReadonly questSystemStateRo, 
            LocalizationSystem.State.IReadonly localizationRo,
            AssetLibrary assetLibrary
        )
        {
            this.isOfflineMode = setIsOfflineMode;

            questsInnerAreaUI.OnQuestSetContainerButtonSelected = this.OnQuestSetContainerButtonSelected;
            questsInnerAreaUI.OnQuestSetButtonSelected = this.OnQuestSetButtonSelected;
            questsInnerAreaUI.OnTrackQuestSelected = this.OnQuestTrackQuestSelected;
            questsInnerAreaUI.OnItemRewardHovered = this.OnQuestItemRewardHovered;
            questsInnerAreaUI.OnAbilityRewardHovered = this.OnQuestAbilityRewardHovered;
            questsInnerAreaUI.OnCosmeticRewardHovered = this.OnQuestCosmeticRewardHovered;
            questsInnerAreaUI.OnValueRewardHovered = this.OnQuestValueRewardHovered;
            questsInnerAreaUI.OnRewardUnhovered = this.OnQuestRewardUnhovered;

            // Unlike the other wiring, this lambda reads OnXButtonSelected when it runs, so it
            // also sees handlers assigned after Initialize. It closes the screen with the X
            // button's selected sound.
            seasonInnerAreaUI.OnHomeButtonPressed = () => OnXButtonSelected?.Invoke(xButton.GetButtonSelectedAudioEvent());
            seasonInnerAreaUI.OnRewardSelected = this.OnSeasonRewardSelected;
            seasonInnerAreaUI.OnRewardHovered = this.OnSeasonRewardHovered;
            seasonInnerAreaUI.OnRewardUnhovered = this.OnSeasonRewardUnhovered;

            collectionInnerAreaUI.OnCardXGenericPressed = this.OnCollectionCardXGenericPressed;
            collectionInnerAreaUI.OnVestigeIconGamepadCloseInputPressed = this.OnCollectionVestigeIconGamepadCloseInputPressed;
            collectionInnerAreaUI.OnAugmentSelected = this.OnCollectionAugmentSelected;
            // Navigation entering a collection item is reported through the same handler as a
            // pointer hover on that item.
            collectionInnerAreaUI.OnItemNavEntered = this.OnCollectionItemHovered;
            collectionInnerAreaUI.OnItemSelected = this.OnCollectionItemSelected;
            collectionInnerAreaUI.OnItemHovered = this.OnCollectionItemHovered;
            collectionInnerAreaUI.OnVestigeIconHovered = this.OnCollectionVestigeIconHovered;
            collectionInnerAreaUI.OnVestigeIconUnhovered = this.OnCollectionVestigeIconUnhovered;
            collectionInnerAreaUI.OnCardHovered = this.OnCollectionCardHovered;
            collectionInnerAreaUI.OnElementUnhovered = this.OnCollectionElementUnhovered;

            victoryBoardInnerAreaUI.OnVictoryGridQuestHovered = this.OnVictoryBoardQuestHovered;
            victoryBoardInnerAreaUI.OnVictoryGridQuestUnhovered = this.OnVictoryBoardQuestUnhovered;
            victoryBoardInnerAreaUI.OnVictoryRewardSelected = this.OnVictoryBoardRewardSelected;
            victoryBoardInnerAreaUI.OnVictoryRewardHovered = this.OnVictoryBoardRewardHovered;
            victoryBoardInnerAreaUI.OnVictoryRewardUnhovered = this.OnVictoryBoardRewardUnhovered;

            leaderboardInnerAreaUI.OnLeaderboardRefreshPageRequested = this.OnLeaderboardRefreshPageRequested;

            superlativesInnerAreaUI.OnSuperlativeSetButtonSelected = this.OnSuperlativeSetButtonSelected;

            this.questsInnerAreaUI.Initialize(
                playerQuestsWrapper,
                clientAssetDb,
                eventDb,
                localizationRo,
                this.isOfflineMode
                );

            this.milestonesInnerAreaUI.Initialize(
                entityHandle,
                playerQuestsWrapper,
                clientAssetDb,
                eventDb
                );

            this.collectionInnerAreaUI.Initialize(
                entityHandle,
                playerCollectionsWrapper,
                characterClassDataList,
                clientAssetDb,
                eventDb,
                localizationRo
                );

            this.seasonInnerAreaUI.Initialize(
                entityHandle,
                playerSeasonWrapper,
                clientAssetDb,
                eventDb
                );

            this.victoryBoardInnerAreaUI.Initialize(
                entityHandle,
                clientAssetDb,
                eventDb
                );

            this.leaderboardInnerAreaUI.Initialize(
                localizationRo
                );

            this.superlativesInnerAreaUI.Initialize(
                playerSuperlativeWrapper
                );

            // Each of these calls SetNextTab(currentTab) while currentTab is still NONE. This
            // hides all areas and computes the gleam flags before the first real tab is shown.
            SetQuestsWrapper(playerQuestsWrapper, entityHandle, worldStateRo, worldEngineRo, questSystemStateRo, assetLibrary);
            SetSeasonWrapper(playerSeasonWrapper, entityHandle, worldStateRo, assetLibrary);
            SetSuperlativesWrapper(playerSuperlativeWrapper);
            // Disabled after the Set calls, because SetTabActive preserves a Disabled state. The
            // SetNextTab below therefore keeps the leaderboard unreachable.
            if(this.isOfflineMode)
            {
                this.leaderboardButton.SetState(GameUIButton.StateType.Disabled);
            }

            // currentTab is NONE here, so doingSameTab is false and the season area's current
            // selectable is reset.
            SetNextTab(Tab.Season); 
        }

        public void ExpandSelectedQuestData(PlayerQuestsWrapper playerQuestsWrapper, QuestData questData)
        {
            questsInnerAreaUI.ExpandSelectedQuestData(playerQuestsWrapper, questData);
        }

        /// <summary>
        /// Refreshes the quests and victory board areas and recomputes both of their gleams. It
        /// then reapplies the current tab, so new gleams appear without switching tabs, and no
        /// scroll or filter reset runs.
        /// </summary>
        public void SetQuestsWrapper(
            PlayerQuestsWrapper playerQuestsWrapper,
            EntityHandle playerEntityHandle,
            Ares.WorldState.IReadonly worldStateRo,
            Ares.WorldEngine.IReadonly worldEngineRo,
            QuestSystem.State.IReadonly questSystemStateRo,
            AssetLibrary assetLibrary
            )
        {
            // The current season's achievement reward list is used twice: once for the victory
            // board display and once for the gleam scan below.
            var victoryBoardRewards = assetLibrary.GetOrLoadGlobalGameData().GetCurrentSeasonData().SeasonAchievementRewardListData;

            this.questsInnerAreaUI.Set(playerQuestsWrapper, this.isOfflineMode);
            this.questsInnerAreaUI.UpdateGamepadNavigationData();

            this.victoryBoardInnerAreaUI.Set(playerQuestsWrapper, victoryBoardRewards, worldStateRo.GetSeasonDBRo());

            // The quest gleam needs both conditions: quests are untracked, and at least one
            // unfinished quest-log quest is available. Untracked quests alone do not gleam when
            // nothing is left to do.
            this.showQuestsGleam = ObjectivesHelper.AreQuestsUntracked(playerEntityHandle, questSystemStateRo, worldEngineRo, worldStateRo, assetLibrary) && questSystemStateRo.AreAnyUnfinishedQuestLogQuestsAvailable;

            var LocalVictoryBoardState = worldStateRo.GetSeasonDBRo();

            // Cleared before the scan so a true value from an earlier call does not persist.
            this.showVictoryBoardGleam = false;
            var numQuestsCompletedForVictoryBoard = QuestClientHelper.GetNumVictoryBoardQuestsCompleted(playerQuestsWrapper);
            // The gleam shows if any level's reward is claimed, is also pending, and has a
            // completed count reaching that level. Null rewards are skipped, and the scan stops at
            // the first match. Example: levels 5 and 10 with 7 completed. If level 5's reward is
            // claimed and pending, the gleam shows. If only level 10's is, 7 < 10 gives no gleam.
            foreach (var achievementLevel in victoryBoardRewards.SeasonRewardsForAchievementLevel)
            {
                var victoryReward = achievementLevel.GetReward();
                if (victoryReward != null)
                {
                    if (LocalVictoryBoardState.IsSeasonRewardClaimed(playerEntityHandle, victoryReward.Guid) && LocalVictoryBoardState.IsSeasonRewardPending(playerEntityHandle, victoryReward.Guid) && numQuestsCompletedForVictoryBoard >= achievementLevel.Level)
                    {
                        this.showVictoryBoardGleam = true;
                        break;
                    }
                }
            }

            // Reapplies the same tab so the recomputed gleam images update.
            SetNextTab(currentTab);
        }

        public void SetSeasonWrapper(PlayerSeasonWrapper playerSeasonWrapper, EntityHandle playerEntityHandle, Ares.WorldState.IReadonly worldStateRo,
            AssetLibrary assetLibrary)
        {
            this.seasonInnerAreaUI.Set(playerSeasonWrapper);
            // && binds tighter than ||. The gleam shows when the next solo reward is pending, or
            // the next multiplayer reward is pending, or the wrapper flags a pending progression
            // or cosmetic reward. Example: if a solo reward is found but outPending is false,
            // evaluation moves on to the multiplayer lookup. If solo is pending, the multiplayer
            // lookup is never run. The reward out value is reused and discarded.
            this.showSeasonGleam = SeasonHelper.TryGetNextPendingOrUnclaimedRewardForPlayerRank(playerEntityHandle, SeasonRewardType.Solo, worldStateRo, assetLibrary, out SeasonRewardData reward, out bool outPending, out _) && outPending
                || SeasonHelper.TryGetNextPendingOrUnclaimedRewardForPlayerRank(playerEntityHandle, SeasonRewardType.Multiplayer, worldStateRo, assetLibrary, out reward, out bool outPendingMP, out _) && outPendingMP
                               || playerSeasonWrapper.isNextProgressionRewardPending || playerSeasonWrapper.isNextCosmeticRewardPending;
            // Reapplies the same tab so the new season gleam shows.
            SetNextTab(currentTab);
        }

        public void SetSuperlativesWrapper(PlayerSuperlativeWrapper playerSuperlativeWrapper)
        {
            superlativesInnerAreaUI.Set(playerSuperlativeWrapper);
            // Superlatives has no gleam. Reapplying the tab only refreshes button states and
            // visibility.
            SetNextTab(currentTab);
        }

        public void SetCollectionsWrapper(PlayerCollectionsWrapper playerCollectionsWrapper)
        {
            // Unlike the other setters, this does not call SetNextTab, so gleams, visibility and
            // button states are left as they were.
            this.collectionInnerAreaUI.RefreshCollectionsWrapper(playerCollectionsWrapper);
        }

        public void SetCollectionVestigeOrConsumableHovered(EquipmentData equipmentData, EntityHandle itemEntHandle, bool isMastered, EquipmentDataLocalizationContext localizationContext)
        {
            this.collectionInnerAreaUI.SetCollectionVestigeOrConsumableHovered(equipmentData, itemEntHandle, isMastered, localizationContext);
        }
        
        public void SetCollectionAbilityHovered(AbilityData abilityData, AbilityUpgradeData abilityUpgradeData, AbilityDataLocalizationContext localizationContext)
        {
            this.collectionInnerAreaUI.SetCollectionAbilityHovered(abilityData, abilityUpgradeData, localizationContext);
        }

        /// <summary>
        /// Returns the flags as last computed by the Set*Wrapper methods. Nothing is recomputed
        /// here.
        /// </summary>
        public void GetGleamStatus(out bool outQuestGleam, out bool outSeasonGleam, out bool outVictoryBoardGleam)
        {
            outQuestGleam = this.showQuestsGleam;
            outSeasonGleam = this.showSeasonGleam;
            outVictoryBoardGleam = this.showVictoryBoardGleam;
        }

        public void SetNextTab(Tab nextTab)
        {
            // A disabled leaderboard is refused outright. currentTab stays unchanged, and
            // OnGenericUnhover is not fired.
            if (nextTab == Tab.Leaderboard && leaderboardButton.State == GameUIButton.StateType.Disabled)
            {
                return;
            }
            
            // Compared before currentTab is overwritten. Reapplying the same tab keeps scroll
            // positions, filters and season selection.
            bool doingSameTab = nextTab == this.currentTab;
            this.currentTab = nextTab;
            OnGenericUnhover?.Invoke();
            // All seven tabs are refreshed on every call, even for the same tab, so each area's
            // visibility and gleam matches currentTab and the cached flags.
            this.SetTabActive(this.questsButton, this.questsGleam, this.questsInnerAreaUI.gameObject, Tab.Quests, this.showQuestsGleam);
            this.SetTabActive(this.seasonButton, this.seasonGleam, this.seasonInnerAreaUI.gameObject, Tab.Season, this.showSeasonGleam);
            this.SetTabActive(this.milestonesButton, this.milestonesGleam, this.milestonesInnerAreaUI.gameObject, Tab.Milestones, false);
            this.SetTabActive(this.collectionButton, this.collectionGleam, this.collectionInnerAreaUI.gameObject, Tab.Collection, false);
            this.SetTabActive(this.victoryBoardButton, this.victoryBoardGleam, this.victoryBoardInnerAreaUI.gameObject, Tab.VictoryBoard, this.showVictoryBoardGleam);
            this.SetTabActive(this.leaderboardButton, this.leaderboardGleam, this.leaderboardInnerAreaUI.gameObject, Tab.Leaderboard, false);
            this.SetTabActive(this.superlativesButton, this.superlativesGleam, this.superlativesInnerAreaUI.gameObject, Tab.Superlatives, false);

            // Per-tab resets run only on an actual switch. Milestones and VictoryBoard need no
            // reset.
            if (!doingSameTab)
            {
                switch (this.currentTab)
                {
                    case Tab.Collection:
                        this.collectionInnerAreaUI.CheckFilterChanged(true);
                        break;
                    case Tab.Leaderboard:
                        this.leaderboardInnerAreaUI.CheckFilterChanged(true);
                        break;
                    case Tab.Quests:
                        this.questsInnerAreaUI.ResetScrollbars(true);
                        break;
                    case Tab.Superlatives:
                        this.superlativesInnerAreaUI.ResetScrollbars(true);
                        break;
                    case Tab.Season:
                        this.seasonInnerAreaUI.ResetCurrentSelectable();
                        break;
                    case Tab.Milestones:
                    case Tab.VictoryBoard:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Button state rules: active tabs become Activated; inactive tabs keep Disabled if they
        /// had it, otherwise they become Enabled. A previously Activated tab therefore drops back
        /// to Enabled. The gleam shows only on an inactive, non-disabled tab. Example: an active
        /// quests tab hides its gleam even when flagged, while an inactive flagged season tab shows
        /// it.
        /// </summary>
        private void SetTabActive(ArtemisTextButton button, Image gleamImage, GameObject innerArea, Tab tab, bool showGleam)
        {
            bool isTabActive = this.currentTab == tab;
            var isDisabled = button.State == GameUIButton.StateType.Disabled;
            showGleam &= (isDisabled == false && isTabActive == false);
            button.SetState(isTabActive ? GameUIButton.StateType.Activated : isDisabled ? GameUIButton.StateType.Disabled : GameUIButton.StateType.Enabled);
            innerArea.SetActive(isTabActive);
            gleamImage.enabled = showGleam;
        }
        
        public void RefreshTimerLabels(TimeSpan dailyQuestTimeRemaining)
        {
            // Skipped while the quests area is hidden. activeSelf reads only the object's own
            // flag, not its parents'.
            if(!questsInnerAreaUI.gameObject.activeSelf)
            {
                return;
            }
            questsInnerAreaUI.RefreshTimerLabels(dailyQuestTimeRemaining);
        }

        public int GetNumLeaderboardEntriesPerPage(int numPlayers)
        {
            // Page size is decided by the leaderboard area from the player count.
            return leaderboardInnerAreaUI.GetNumUIEntriesPerPage(numPlayers);
        }

        public void SetLeaderboardSpinnerActive(bool active)
        {
            leaderboardInnerAreaUI.SetLeaderboardSpinnerActive(active);
        }

        public void SetLeaderboardEntries(DailyChallengeLeaderboardWrapper wrapper, int playerCountOption, string localPlayerId, bool isTodaysChallenge)
        {
            leaderboardInnerAreaUI.Set(wrapper, playerCountOption, localPlayerId, isTodaysChallenge);
        }

        public void SetLeaderboardErrorState()
        {
            leaderboardInnerAreaUI.SetLeaderboardErrorState();
        }

        public void ClearSearchCache()
        {
            this.collectionInnerAreaUI.ClearSearchCache();
        }

        /// <summary>
        /// While IsAnimationInProgress is true, ApplyScreenInput routes all input to the reduced
        /// handler below. PlayEndRunSequence hands the controller this screen plus the season,
        /// victory board and collection areas.
        /// </summary>
        [SerializeField] private LogbookScreenAnimationController animationController = default;
        public void PlayEndRunSequence(bool isDailyChallenge, PlayerSeasonWrapper playerSeasonWrapper, PlayerQuestsWrapper playerQuestsWrapper, List<EquipmentData> vestigesMastered)
        {
            this.animationController.PlayEndRunSequence(isDailyChallenge, playerSeasonWrapper, playerQuestsWrapper, vestigesMastered, this, seasonInnerAreaUI, victoryBoardInnerAreaUI, collectionInnerAreaUI);
        }

        public void InitializeLeaderboardEntries()
        {
            // The guard makes repeated tab visits request leaderboard data only once.
            if (!isLeaderboardInitialized)
            {
                isLeaderboardInitialized = true;
                OnInitializeLeaderboard?.Invoke();
            }
        }

        /// <summary>
        /// Reduced input handling. If the season or victory board area is visible, it receives the
        /// input and its result is returned as-is, even when false. In that case the X button and
        /// close inputs are not checked. Tab switching is never available here.
        /// </summary>
        bool ApplyScreenInputDuringAnimationSequence(InputSignal inputSignal)
        {
            if (seasonInnerAreaUI.gameObject.activeSelf)
            {
                return seasonInnerAreaUI.ApplyScreenInput(inputSignal);
            }
            if (victoryBoardInnerAreaUI.gameObject.activeSelf)
            {
                return victoryBoardInnerAreaUI.ApplyScreenInput(inputSignal);
            }

            // The X button passes null for the sound. The close inputs below pass the X button's
            // selected sound.
            if (xButton.TryTrigger(inputSignal))
            {
                OnXButtonSelected?.Invoke(null);
                return true;
            }
            if (inputSignal.InputName == GameInputName.LogbookScreen || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
            {
                OnXButtonSelected?.Invoke(xButton.GetButtonSelectedAudioEvent());
                return true;
            }

            return false;
        }

        public sealed override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (animationController.IsAnimationInProgress)
            { 
                return ApplyScreenInputDuringAnimationSequence(inputSignal);
            }
            
            // Shoulder buttons cycle through tabs with wraparound and return true even when the
            // leaderboard is skipped.
            if (inputSignal.InputName == GameInputName.LBGeneric || inputSignal.InputName == GameInputName.RBGeneric)
            {
                bool goingRight = inputSignal.InputName == GameInputName.RBGeneric;
                // Gives 8 names including NONE, so valid targets are 1 through 7.
                var topTabCount = Enum.GetNames(typeof(Tab)).Length;
                var tabTabValue = (int)this.currentTab + (goingRight ? 1 : -1);
                // Example: from Quests (1) going left gives 0, which wraps to 7 (Superlatives).
                // From Superlatives going right gives 8, which wraps to 1. From NONE going left
                // gives -1, which wraps to 7.
                if(tabTabValue < 1)
                {
                    tabTabValue = topTabCount - 1;
                }
                if(tabTabValue >= topTabCount)
                {
                    tabTabValue = 1;
                }
                // One step is enough because Leaderboard (6) sits between 5 and 7. Example: from
                // VictoryBoard going right, 6 becomes 7. From Superlatives going left, 6 becomes
                // 5. No rewrap is needed.
                if(tabTabValue == (int)Tab.Leaderboard && leaderboardButton.State == GameUIButton.StateType.Disabled)
                {
                    // Skip over disabled tab
                    tabTabValue += goingRight ? 1 : -1;
                }
                Tab nextTab = (Tab)tabTabValue;
                SetNextTab(nextTab);
                // Here leaderboard data is requested after switching. The button path below
                // requests it before switching. Both go through the one-shot guard.
                if(nextTab == Tab.Leaderboard)
                {
                    InitializeLeaderboardEntries();
                }
                // Read after SetNextTab so the selectable comes from the new tab. Milestones gives
                // null.
                NavigationHelper.SetNavigationSelectable(FirstGamepadSelectable);
                return true;
            }

            // Tab buttons are checked before the inner areas, so a tab button trigger wins over
            // any area's own handling.
            if(seasonButton.TryTrigger(inputSignal))
            {
                SetNextTab(Tab.Season);
                return true;
            }

            if(questsButton.TryTrigger(inputSignal))
            {
                SetNextTab(Tab.Quests);
                return true;
            }

            if (milestonesButton.TryTrigger(inputSignal))
            {
                SetNextTab(Tab.Milestones);
                return true;
            }

            if (collectionButton.TryTrigger(inputSignal))
            {
                SetNextTab(Tab.Collection);
                return true;
            }

            if(victoryBoardButton.TryTrigger(inputSignal))
            {
                SetNextTab(Tab.VictoryBoard);
                return true;
            }

            if(leaderboardButton.TryTrigger(inputSignal))
            {
                InitializeLeaderboardEntries();
                SetNextTab(Tab.Leaderboard);
                return true;
            }

            if (superlativesButton.TryTrigger(inputSignal))
            {
                SetNextTab(Tab.Superlatives);
                return true;
            }

            // SetNextTab leaves only the current tab's area active, so this chain reaches that
            // area. If the area returns false, the input falls through to the close checks.
            if (this.questsInnerAreaUI.gameObject.activeSelf)
            {
                if (this.questsInnerAreaUI.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            else if (this.milestonesInnerAreaUI.gameObject.activeSelf)
            {
                if (this.milestonesInnerAreaUI.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            else if (this.collectionInnerAreaUI.gameObject.activeSelf)
            {
                if (this.collectionInnerAreaUI.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            else if (this.seasonInnerAreaUI.gameObject.activeSelf)
            {
                if (this.seasonInnerAreaUI.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            else if (this.victoryBoardInnerAreaUI.gameObject.activeSelf)
            {
                if (this.victoryBoardInnerAreaUI.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            else if (this.leaderboardInnerAreaUI.gameObject.activeSelf)
            {
                if (this.leaderboardInnerAreaUI.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }
            else if (this.superlativesInnerAreaUI.gameObject.activeSelf)
            {
                if (this.superlativesInnerAreaUI.ApplyScreenInput(inputSignal))
                {
                    return true;
                }
            }

            if (xButton.TryTrigger(inputSignal))
            {
                OnXButtonSelected?.Invoke(null);
                return true;
            }
            if (inputSignal.InputName == GameInputName.LogbookScreen || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
            {
                // While the collection area is consuming inputs, closing is suppressed. The input
                // is still reported as handled.
                if (!this.collectionInnerAreaUI.IsConsumingInputs())
                {
                    OnXButtonSelected?.Invoke(this.xButton.GetButtonSelectedAudioEvent());
                }
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Milestones has no starting selectable and gives null. NONE falls to the default, the
        /// quests area's selectable.
        /// </summary>
        public override Selectable  FirstGamepadSelectable
        {
            get
            {
                Selectable selectableToReturn;
            
                switch (this.currentTab)
                {
                    case Tab.Quests:
                        selectableToReturn =  this.questsInnerAreaUI.GetFirstGamepadSelectable();
                        break;
                    case Tab.Season:
                        selectableToReturn =  this.seasonInnerAreaUI.GetFirstGamepadSelectable();
                        break;
                    case Tab.Milestones:
                        selectableToReturn =   null;
                        break;
                    case Tab.Collection:
                        selectableToReturn =  this.collectionInnerAreaUI.GetFirstGamepadSelectable();
                        break;
                    case Tab.VictoryBoard:
                        selectableToReturn =  this.victoryBoardInnerAreaUI.GetFirstGamepadSelectable();
                        break;
                    case Tab.Leaderboard:
                        selectableToReturn =  this.leaderboardInnerAreaUI.GetFirstGamepadSelectable();
                        break;
                    case Tab.Superlatives:
                        selectableToReturn =  this.superlativesInnerAreaUI.GetFirstGamepadSelectable();
                        break;
                    default:
                        selectableToReturn =  this.questsInnerAreaUI.GetFirstGamepadSelectable();
                        break;
                }

                return selectableToReturn;
            }
        }
        
    }
}
