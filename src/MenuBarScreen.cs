/*
 * Runs the in-game menu bar: its buttons toggle six menu screens (stat details, logbook,
 * cosmetics, level pass store, emotes, pause) by raising open or close events, and the open/close
 * handlers keep a local list of which of them are open. Button presses from the visual are
 * deferred through AddCallback so the work runs with the screen's Components, while each update
 * first processes subscribed events, then latches logbook unlock and prologue completion,
 * recomputes the logbook gleam and drives a short lock countdown after every open or close. Escape
 * closes one open menu screen or, when none is open, tries closable game screens before falling
 * back to the pause toggle. Tutorial state can lift the bar above the tutorial layer and lets it
 * keep reading inputs while other screens consume them.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using UnityEngine;
using QuestClientHelper = LansaLix.QuestClientHelper;

namespace LansaLix
{
    [ScreenName(ScreenName.MenuBar)]
    public sealed class MenuBarScreen : BaseScreen<MenuBarScreenVisual, MenuBarScreen.Components>
    {
        /// <summary>
        /// Holds the read-only views and services the screen reads while updating; InitInternal
        /// fills them from the application state when the screen starts.
        /// </summary>
        public sealed class Components : BaseScreen<MenuBarScreenVisual, Components>.Components
        {
            /// <summary>
            /// Source of most database views below, so it is assigned first in InitInternal.
            /// </summary>
            public LansaLix.Ares.WorldState.IReadonly worldStateRo;
            public ScreenSystem.State.IReadonly       screensRo;

            public LansaLix.Ares.QuestDB.IReadonly       questDbRo;
            public LansaLix.Ares.SeasonDB.IReadonly      seasonDbRo;
            public LansaLix.Ares.UnitCombatDB.IReadonly  unitCombatDbRo;
            public LansaLix.Ares.CombatZoneDB.IReadonly  combatZoneDbRo;
            public QuestSystem.State.IReadonly            questSystemStateRo;
            public LansaLix.Ares.WorldEngine.IReadonly   worldEngineRo;
            public VisualEffectsSystem.State.IFxRequest   vfxState;
            public AppViewersDB                           viewersDb;
            public LansaLix.Ares.WorldBoardDB.IReadonly  worldBoardDbRo;
            public LansaLix.Ares.WorldClient             worldClient;
            public IPlayerAccountSystemStateReadonly      playerAccountSystemState;
            public RunTrackingSystem.State.IReadonly      runTrackingSystemStateRo;
            public LansaLix.SharedDataLoader.AssetLibrary assetLibrary;
            public LansaLix.Ares.SharedSOs.GlobalGameData globalGameData;

            /// <summary>
            /// Several database views are derived from the world state fetched on the first line,
            /// so that line must run before them. The global game data is loaded once here through
            /// the asset library and reused each update for the logbook and prologue conditions.
            /// </summary>
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                this.worldStateRo  = appState.WorldClient.GetWorldStateRo();
                this.screensRo     = appState.GetScreensRo();
                this.questDbRo     = this.worldStateRo.GetQuestDBRo();
                this.seasonDbRo    = this.worldStateRo.GetSeasonDBRo();
                this.unitCombatDbRo= this.worldStateRo.GetUnitCombatDBRo();
                this.combatZoneDbRo= this.worldStateRo.GetCombatZoneDBRo();
                this.questSystemStateRo = appState.QuestState;
                this.worldEngineRo = appState.WorldClient.GetWorldEngineRo();
                this.vfxState      = appState.VisualEffectsState;
                this.viewersDb     = appState.AppViewersDB;
                this.worldBoardDbRo= this.worldStateRo.GetWorldBoardDBRo();
                this.worldClient   = appState.WorldClient;
                this.playerAccountSystemState = appState.PlayerAccount;
                this.assetLibrary  = appState.AssetLibrary;
                this.runTrackingSystemStateRo = appState.RunTrackingState;
                this.globalGameData = appState.AssetLibrary.GetOrLoadGlobalGameData();
            }
            /// <summary>
            /// Only the world state and the views derived from it are cleared here; the other
            /// fields keep their references.
            /// </summary>
            public override void DeinitInternal()
            {
                this.worldStateRo     = null;
                this.questDbRo        = null;
                this.seasonDbRo       = null;
                this.unitCombatDbRo   = null;
                this.combatZoneDbRo   = null;
            }
        }

        protected override SystemId EventSystemId => SystemId.MenuBarScreen;

        /// <summary>
        /// Ticks to wait after a menu screen opens or closes before the visual lock is released;
        /// see the countdown in UpdateInternalWithVisual.
        /// </summary>
        public const int NumTicksBetweenScreenOpens = 4;

        /// <summary>
        /// Menu screens this bar believes are open, in the order their open events were handled;
        /// filled by HandleScreenOpened and emptied by HandleScreenClosed, CloseAllMenuScreens and
        /// DeinitializeInternal.
        /// </summary>
        private readonly List<ScreenName>    openedScreens       = new List<ScreenName>();
        /// <summary>
        /// -1 means no countdown is running; a positive value counts down once per update.
        /// </summary>
        private          int                 numTicksToUnlockScreen = -1;
        /// <summary>
        /// Latched: once the logbook condition is met it stays true and the condition is no longer
        /// queried.
        /// </summary>
        private          bool                hasUnlockedLogbook  = false;
        /// <summary>
        /// Latched like hasUnlockedLogbook, using the prologue-complete condition.
        /// </summary>
        private          bool                hasCompletedPrologue= false;
        /// <summary>
        /// Last gleam state sent to the visual, kept so the visual is only touched when the state
        /// changes.
        /// </summary>
        private          bool                isShowingLogbookButtonNotification = false;
        /// <summary>
        /// Set from the tutorial state; while true the bar sorts above the tutorial and keeps
        /// reading inputs even when another screen consumes them.
        /// </summary>
        private          bool                highlightStatButtonForTutorial = false;
        
        /// <summary>
        /// Becomes true whenever the tutorial highlight flips, and stays true until
        /// ClearSortOrderChanged is called, so a caller can notice that GetSortScreenName now gives
        /// a different answer.
        /// </summary>
        private bool sortOrderChanged = false;

        /// <summary>
        /// Factories for the event that opens each menu screen; the keys must match
        /// MenuScreensToCloseEvents, which InnerHandleScreenToggled asserts for the screen being
        /// toggled.
        /// </summary>
        private static readonly Dictionary<ScreenName, Func<LansaLix.EcsEventSystem.Event>> MenuScreensToOpenEvents =
            new Dictionary<ScreenName, Func<LansaLix.EcsEventSystem.Event>>()
            {
                [ScreenName.StatDetails]     = EventOpenStatDetailsScreen.Create,
                [ScreenName.Logbook]         = EventOpenLogbookScreen.Create,
                [ScreenName.Cosmetics]       = EventOpenCosmeticsScreen.Create,
                [ScreenName.LevelPassStore]  = EventOpenLevelPassStoreScreen.Create,
                [ScreenName.EmotePlay]       = EventOpenEmotePlayScreen.Create,
                [ScreenName.Pause]           = EventOpenPauseScreen.Create
            };

        /// <summary>
        /// Factories for the matching close events; also used to close the other open screens when
        /// one opens and to close one screen on escape.
        /// </summary>
        private static readonly Dictionary<ScreenName, Func<LansaLix.EcsEventSystem.Event>> MenuScreensToCloseEvents =
            new Dictionary<ScreenName, Func<LansaLix.EcsEventSystem.Event>>()
            {
                [ScreenName.StatDetails]     = EventCloseStatDetailsScreen.Create,
                [ScreenName.Logbook]         = EventCloseLogbookScreen.Create,
                [ScreenName.Cosmetics]       = EventCloseCosmeticsScreen.Create,
                [ScreenName.LevelPassStore]  = EventCloseLevelPassStoreScreen.Create,
                [ScreenName.EmotePlay]       = EventCloseEmotePlayScreen.Create,
                [ScreenName.Pause]           = EventClosePauseScreen.Create
            };

        public override ScreenName GetScreenName()
        {
            return ScreenName.MenuBar;
        }

        public override string GetVisualResourceName()
        {
            return "MenuBarScreenVisual";
        }

        /// <summary>
        /// The bar never blocks interactions with screens beneath it.
        /// </summary>
        public override bool DoesBlockInteractions()
        {
            return false;
        }
        
        /// <summary>
        /// While the tutorial highlights the stat button the bar sorts as AboveTutorial so that
        /// button stays reachable over the tutorial overlay.
        /// </summary>
        public override ScreenName GetSortScreenName()
        {
            if (highlightStatButtonForTutorial)
            {
                return ScreenName.AboveTutorial;
            }

            return ScreenName.MenuBar;
        }
        
        public bool GetSortOrderChanged()
        {
            return sortOrderChanged;
        }

        /// <summary>
        /// Wires the visual's button, escape and hover callbacks; each one goes through AddCallback
        /// so the actual work receives the Components, then the visual is initialized and painted
        /// from the current open list.
        /// </summary>
        protected override void OnRegisterVisual(MenuBarScreenVisual visual, Components comps)
        {
            visual.OnStatDetailsButtonSelected = () => OuterHandleScreenToggled(visual, ScreenName.StatDetails);
            visual.OnLogbookButtonSelected     = () => OuterHandleScreenToggled(visual, ScreenName.Logbook);
            visual.OnCosmeticsButtonSelected   = () => OuterHandleScreenToggled(visual, ScreenName.Cosmetics);
            visual.OnLevelPassStoreButtonSelected = () => OuterHandleScreenToggled(visual, ScreenName.LevelPassStore);
            visual.OnEmoteButtonSelected       = () => OuterHandleScreenToggled(visual, ScreenName.EmotePlay);

            visual.OnEscapeKeyPressed = () =>
                AddCallback(delegate(Components a)
                {
                    this.OnEscapeKeyPressed(a);
                });
            // The same position is passed twice to the hover event, with the tooltip anchored at
            // the middle bottom.
            visual.OnButtonHovered = delegate(string title, string description, Sprite sprite, Vector3 pos)
            {
                AddCallback(delegate(Components b)
                {
                    b.events.AddEvent(EventHoverUI.Create(b.networkRo.LocalEntityHandleInWorld, title, description, sprite, pos, pos, TooltipAnchor.MiddleBottom));
                });
            };
            visual.OnButtonUnhovered = delegate
            {
                AddCallback(delegate(Components c)
                {
                    c.events.AddEvent(EventUnhoverUI.Create());
                });
            };
            
            visual.Initialize();
            RefreshVisuals(visual);
        }

        /// <summary>
        /// Subscribes an open handler and a close handler for each of the six menu screens, so the
        /// open list follows the events whether they came from this bar or from elsewhere. An NPC
        /// dialogue opening or a request to clean up scene world screens closes every menu screen.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventCloseStatDetailsScreen>(comps.events, 
                delegate(EventCloseStatDetailsScreen _, bool _, Components components)
                {
                    HandleScreenClosed(ScreenName.StatDetails, components);
                });

            EventHandlers.Subscribe<EventOpenStatDetailsScreen>(comps.events,
                delegate(EventOpenStatDetailsScreen _, bool _, Components components)
                {
                    HandleScreenOpened(ScreenName.StatDetails, components);
                });

            EventHandlers.Subscribe<EventCloseLogbookScreen>(comps.events,
                delegate(EventCloseLogbookScreen _, bool _, Components components)
                {
                    HandleScreenClosed(ScreenName.Logbook, components);
                });

            EventHandlers.Subscribe<EventOpenLogbookScreen>(comps.events,
                delegate(EventOpenLogbookScreen _, bool _, Components components)
                {
                    HandleScreenOpened(ScreenName.Logbook, components);
                });

            EventHandlers.Subscribe<EventCloseCosmeticsScreen>(comps.events,
                delegate(EventCloseCosmeticsScreen _, bool _, Components components)
                {
                    HandleScreenClosed(ScreenName.Cosmetics, components);
                });

            EventHandlers.Subscribe<EventOpenCosmeticsScreen>(comps.events,
                delegate(EventOpenCosmeticsScreen _, bool _, Components components)
                {
                    HandleScreenOpened(ScreenName.Cosmetics, components);
                });

            EventHandlers.Subscribe<EventCloseLevelPassStoreScreen>(comps.events,
                delegate(EventCloseLevelPassStoreScreen _, bool _, Components components)
                {
                    HandleScreenClosed(ScreenName.LevelPassStore, components);
                });

            EventHandlers.Subscribe<EventOpenLevelPassStoreScreen>(comps.events,
                delegate(EventOpenLevelPassStoreScreen _, bool _, Components components)
                {
                    HandleScreenOpened(ScreenName.LevelPassStore, components);
                });

            EventHandlers.Subscribe<EventCloseEmotePlayScreen>(comps.events,
                delegate(EventCloseEmotePlayScreen _, bool _, Components components)
                {
                    HandleScreenClosed(ScreenName.EmotePlay, components);
                });

            EventHandlers.Subscribe<EventOpenEmotePlayScreen>(comps.events,
                delegate(EventOpenEmotePlayScreen _, bool _, Components components)
                {
                    HandleScreenOpened(ScreenName.EmotePlay, components);
                });

            EventHandlers.Subscribe<EventClosePauseScreen>(comps.events,
                delegate(EventClosePauseScreen _, bool _, Components components)
                {
                    HandleScreenClosed(ScreenName.Pause, components);
                });

            EventHandlers.Subscribe<EventOpenPauseScreen>(comps.events,
                delegate(EventOpenPauseScreen _, bool _, Components components)
                {
                    HandleScreenOpened(ScreenName.Pause, components);
                });

            EventHandlers.Subscribe<EventOnTutorialStateChanged>(comps.events, HandleOnTutorialStateChanged);

            EventHandlers.Subscribe<EventOpenNpcDialogueScreen>(comps.events, CloseAllMenuScreens);
            EventHandlers.Subscribe<EventRequestCleanupOwnSceneWorldScreens>(comps.events, CloseAllMenuScreens);
        }

        /// <summary>
        /// Dropping all subscriptions and clearing the open list means a later initialize starts
        /// with no menu screen considered open.
        /// </summary>
        protected override void DeinitializeInternal(Components comps)
        {
            EventHandlers.UnsubscribeAll(comps.events);
            openedScreens.Clear();
        }

        protected override void UpdateInternalWithVisual(MenuBarScreenVisual visual, Components comps)
        {
            // Subscribed handlers run here, so opens and closes raised since the last update are
            // reflected in openedScreens before the checks below.
            EventHandlers.HandleEvents(comps.events, comps, false);

            EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandleInWorld;
            // Inputs are disabled first so that an early return for a missing local player leaves
            // them off; they are re-enabled further down.
            visual.SetCanReadInputs(false);
            if (localPlayerHandle.IsInvalid == true)
            {
                return;
            }

            if (this.hasUnlockedLogbook == false)
            {
                PlayerRecordCondition condition = comps.globalGameData.GetLogbookUnlockCondition();
                // A null condition counts as met, so a game data asset without a logbook condition
                // unlocks the logbook on the first update with a valid player.
                if (condition == null || PlayerRecordQuerySystem.MakeConditionQuery(localPlayerHandle, condition, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary))
                {
                    this.hasUnlockedLogbook = true;
                    visual.SetLogbookUnlocked(true);
                    this.RefreshVisuals();
                }
            }

            if (this.hasCompletedPrologue == false)
            {
                PlayerRecordCondition condition = comps.globalGameData.GetPrologueCompleteCondition();
                // Same rule as the logbook: no prologue condition means the prologue counts as
                // complete.
                if (condition == null || PlayerRecordQuerySystem.MakeConditionQuery(localPlayerHandle, condition, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary))
                {
                    this.hasCompletedPrologue = true;
                    visual.SetPrologueComplete(true);
                    this.RefreshVisuals();
                }
            }

            UpdateLogbookButtonGleam(visual, comps);

            // The bar reads inputs unless another screen is consuming them; the tutorial highlight
            // overrides that so the stat button can still be pressed.
            visual.SetCanReadInputs(comps.screensRo.IsAnyOtherScreenConsumingInputs(ScreenName.MenuBar) == false || highlightStatButtonForTutorial);

            // The helper's own timer takes precedence; when it unlocks, any running countdown is
            // cancelled by resetting to -1.
            if (screenStateHelper.UnlockIfTimerExpired(visual) == true)
            {
                numTicksToUnlockScreen = -1;
                RefreshVisuals(visual);
            }
            else if (numTicksToUnlockScreen > 0)
            {
                numTicksToUnlockScreen--;
                if (numTicksToUnlockScreen <= 0)
                {
                    screenStateHelper.Unlock(visual);

                    numTicksToUnlockScreen = -1;
                    RefreshVisuals(visual);
                }
            }
        }

        /// <summary>
        /// Called from the visual's buttons: the visual is locked and repainted at once, and the
        /// toggle itself is deferred until Components are available. If the toggle is ignored no
        /// open or close event follows, so the countdown is not started and the lock is released
        /// only through the helper's timer.
        /// </summary>
        public void OuterHandleScreenToggled(MenuBarScreenVisual visual, ScreenName toggledScreen)
        {
            screenStateHelper.Lock(visual);
            RefreshVisuals(visual);
            AddCallback(delegate(Components comps)
            {
                InnerHandleScreenToggled(toggledScreen, comps);
            });
        }

        /// <summary>
        /// Raises the close event if the screen is in the open list, otherwise the open event; the
        /// list is not changed here but by the handlers when those events are processed.
        /// </summary>
        public void InnerHandleScreenToggled(ScreenName toggledScreen, Components comps)
        {
            Log.Assert(LogGroups.UI, MenuScreensToOpenEvents.ContainsKey(toggledScreen), "");
            Log.Assert(LogGroups.UI, MenuScreensToCloseEvents.ContainsKey(toggledScreen), "");

            // Toggles are dropped while another screen consumes inputs, except for MainMenu or
            // while the tutorial highlights the stat button.
            if (toggledScreen != ScreenName.MainMenu && comps.screensRo.IsAnyOtherScreenConsumingInputs(ScreenName.MenuBar) && !highlightStatButtonForTutorial)
            {
                return;
            }
            
            if (openedScreens.Contains(toggledScreen))
            {
                var eventToSend = MenuScreensToCloseEvents[toggledScreen]();
                comps.events.AddEvent(eventToSend);
            }
            else
            {
                var eventToSend = MenuScreensToOpenEvents[toggledScreen]();
                comps.events.AddEvent(eventToSend);
            }
        }

        /// <summary>
        /// Decides whether the logbook button gleams. Nothing is checked until the logbook is
        /// unlocked, the prologue is complete and the local player is valid. Out of combat the
        /// checks run in order and each later one only runs while nothing earlier asked for the
        /// gleam: untracked quests with unfinished quest log quests available, then a claimed but
        /// still pending cosmetic achievement reward, then a ready season achievement reward or
        /// pending progression or cosmetic reward. In combat the gleam is always turned off.
        /// </summary>
        private void UpdateLogbookButtonGleam(MenuBarScreenVisual visual, Components comps)
        {
            if (this.hasUnlockedLogbook == false)
            {
                return;
            }

            if (this.hasCompletedPrologue == false)
            {
                return;
            }

            EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandleInWorld;
            if (localPlayerHandle.IsInvalid)
            {
                return;
            }

            WorldState.IReadonly    worldState   = comps.worldStateRo;
            SeasonDB.IReadonly      seasonDbRo   = worldState.GetSeasonDBRo();
            LansaLix.SharedDataLoader.AssetLibrary assetLibrary = comps.assetLibrary;
            GlobalGameData          gameData     = assetLibrary.GetOrLoadGlobalGameData();
            bool                    isInCombat   = CombatEngineHelper.IsUnitInCombat(comps.networkRo.LocalEntityHandleInWorld, comps.unitCombatDbRo, comps.combatZoneDbRo);

            bool showNotification = false;

            if (isInCombat == false)
            {
                // True only when quests are untracked and there are still unfinished quest log
                // quests available to pick.
                bool hasSpentQuestResources = ObjectivesHelper.AreQuestsUntracked(localPlayerHandle, comps.questSystemStateRo, comps.worldEngineRo, worldState, assetLibrary) &&
                                              comps.questSystemStateRo.AreAnyUnfinishedQuestLogQuestsAvailable;
                showNotification |= hasSpentQuestResources;

                if (showNotification == false)
                {
                    // Stays 0 when there is no world state from the start of the run or the player
                    // has no quest entity in it, in which case only reward levels of 0 or below
                    // can pass the level check.
                    int currentBoardQuestsCompleted = 0;

                    WorldState.IReadonly runStateRo = comps.runTrackingSystemStateRo.WorldStateAtRunStartRo;
                    if (runStateRo != null &&
                        runStateRo.GetQuestDBRo().GetHasEntity(comps.networkRo.LocalEntityHandleInWorld))
                    {
                        currentBoardQuestsCompleted = QuestClientHelper.GetNumVictoryBoardQuestsCompleted(new PlayerQuestsWrapper(comps.networkRo.LocalEntityHandleInWorld,
                            comps.questSystemStateRo, null, comps.worldClient.GetWorldEngineRo(),
                            comps.worldStateRo, comps.assetLibrary));
                    }

                    bool hasPurchasedCosmeticAchievementReward = false;
                    foreach (SeasonRewardsForAchievementLevel level in gameData.GetCurrentSeasonData().SeasonAchievementRewardListData.SeasonRewardsForAchievementLevel)
                    {
                        SeasonRewardData reward = level.GetReward();
                        if (reward == null)
                            continue;

                        // A reward counts only when it is both claimed and pending and the player
                        // has completed at least as many victory board quests as its level; for
                        // example a level 3 reward with 2 quests completed does not count.
                        if (seasonDbRo.IsSeasonRewardClaimed(localPlayerHandle, reward.Guid) == true &&
                            seasonDbRo.IsSeasonRewardPending(localPlayerHandle, reward.Guid) == true &&
                            currentBoardQuestsCompleted >= level.Level)
                        {
                            hasPurchasedCosmeticAchievementReward = true;
                            break;
                        }
                    }

                    showNotification |= hasPurchasedCosmeticAchievementReward;
                }

                if (showNotification == false)
                {
                    PlayerSeasonWrapper playerSeasonWrapper = new PlayerSeasonWrapper(localPlayerHandle, comps.worldEngineRo, worldState, comps.worldStateRo, comps.assetLibrary);

                    // Solo is checked first; the multiplayer lookup only runs when no ready solo
                    // reward was found, and a reward that exists but is not ready does not count.
                    bool hasUnclaimedAchievementSeasonReward = (SeasonHelper.TryGetNextPendingOrUnclaimedRewardForPlayerRank(localPlayerHandle, SeasonRewardType.Solo, worldState, comps.assetLibrary, out SeasonRewardData soloReward, out bool isSoloRewardReady, out int _) && isSoloRewardReady) ||
                                                               (SeasonHelper.TryGetNextPendingOrUnclaimedRewardForPlayerRank(localPlayerHandle, SeasonRewardType.Multiplayer, worldState, comps.assetLibrary, out SeasonRewardData multiplayerReward, out bool isMultiplayerRewardReady, out int _) && isMultiplayerRewardReady);
                    bool hasUnclaimedProgressionSeasonReward = playerSeasonWrapper.isNextProgressionRewardPending || playerSeasonWrapper.isNextCosmeticRewardPending;

                    showNotification |= hasUnclaimedAchievementSeasonReward || hasUnclaimedProgressionSeasonReward;
                }
            }

            // Only do the visual update when we need to so that we don't spam the animator stuff
            if (this.isShowingLogbookButtonNotification != showNotification)
            {
                this.isShowingLogbookButtonNotification = showNotification;
                visual.SetLogbookGleamActive(this.isShowingLogbookButtonNotification);
                RefreshVisuals(visual);
            }
        }

        /// <summary>
        /// Starts the unlock countdown, raises close events for every other open menu screen so
        /// only one stays open, then records the new screen, clears any tooltip and repaints the
        /// selection.
        /// </summary>
        private void HandleScreenOpened(ScreenName openedScreen, Components comps)
        {
            MenuBarScreenVisual visual = GetVisualSpecific();

            numTicksToUnlockScreen = NumTicksBetweenScreenOpens;

            foreach (ScreenName screen in openedScreens)
            {
                Func<LansaLix.EcsEventSystem.Event> closeEventMap;
                if (screen != openedScreen &&
                    MenuScreensToCloseEvents.TryGetValue(screen, out closeEventMap) == true)
                {
                    var closeEvent = closeEventMap();
                    comps.events.AddEvent(closeEvent);
                }
            }

            openedScreens.Add(openedScreen);
            comps.events.AddEvent(EventUnhoverUI.Create());
            RefreshVisuals(visual);
        }

        /// <summary>
        /// List.Remove only drops the first matching entry and does nothing when the screen is
        /// absent, for example after CloseAllMenuScreens already cleared the list.
        /// </summary>
        private void HandleScreenClosed(ScreenName screen, Components comps)
        {
            MenuBarScreenVisual visual = GetVisualSpecific();

            numTicksToUnlockScreen = NumTicksBetweenScreenOpens;

            openedScreens.Remove(screen);
            comps.events.AddEvent(EventUnhoverUI.Create());
            RefreshVisuals(visual);
        }

        /// <summary>
        /// With any menu screen open, escape closes just the first open one that has a close event.
        /// Otherwise it works through other screens: only the first of Swap, UpgradeDraft and
        /// SeaBreach found open and visible is considered, and it is closed only if it is not
        /// already closing (and, for Swap, no modification is required). When that does not happen,
        /// escape falls through to deactivating abilities.
        /// </summary>
        private void OnEscapeKeyPressed(Components comps)
        {
            if (openedScreens.Count > 0)
            {
                foreach (ScreenName screen in openedScreens)
                {
                    Func<LansaLix.EcsEventSystem.Event> closeEvent;
                    if (MenuScreensToCloseEvents.TryGetValue(screen, out closeEvent))
                    {
                        var eventToSend = closeEvent();
                        comps.events.AddEvent(eventToSend);
                        // Breaking after one close event means each escape press closes a single
                        // menu screen.
                        break;
                    }
                }

                comps.events.AddEvent(EventUnhoverUI.Create());
                RefreshVisuals();
            }
            else
            {
                EntityHandle localPlayerHandle = comps.networkRo.LocalEntityHandleInWorld;
                if (comps.screensRo.IsScreenOpenAndVisible(ScreenName.Swap, out IScreen swapScreenInterface) == true)
                {
                    if (swapScreenInterface is SwapScreen swapScreen &&
                        swapScreen.IsClosing == false && swapScreen.RequiresModificationTaken == false)
                    {
                        comps.events.AddEvent(EventCloseSwapScreen.Create(localPlayerHandle, true));
                        return;
                    }
                }
                else if (comps.screensRo.IsScreenOpenAndVisible(ScreenName.UpgradeDraft, out IScreen upgradeDraftScreenInterface) == true)
                {
                    if (upgradeDraftScreenInterface is UpgradeDraftScreen upgradeDraftScreen &&
                        upgradeDraftScreen.IsClosing == false)
                    {
                        comps.events.AddEvent(EventCloseUpgradeDraftScreen.Create(localPlayerHandle));
                        return;
                    }
                }
                else if (comps.screensRo.IsScreenOpenAndVisible(ScreenName.SeaBreach, out IScreen seaBreachScreenInterface) == true)
                {
                    if (seaBreachScreenInterface is SeaBreachScreen seaBreachScreen &&
                        seaBreachScreen.IsClosing == false)
                    {
                        comps.events.AddEvent(EventCloseSeaBreachScreen.Create(localPlayerHandle));
                        return;
                    }
                }

                AbilityHandScreen abilityHandScreen = comps.screens.FindScreen(ScreenName.AbilityHand) as AbilityHandScreen;
                // While the ability hand is targeting, escape only cancels the ability; otherwise
                // it also toggles the pause screen.
                if (abilityHandScreen != null && abilityHandScreen.IsTargeting() == true)
                {
                    comps.events.AddEvent(EventAbilityDeactivate.Create(true, false));
                }
                else
                {
                    comps.events.AddEvent(EventAbilityDeactivate.Create(true, false));
                    InnerHandleScreenToggled(ScreenName.Pause, comps);
                }
            }
        }

        /// <summary>
        /// Raises close events for the five non-pause menu screens that the screen system reports
        /// open, then empties the open list right away instead of waiting for the close handlers.
        /// </summary>
        private void CloseAllMenuScreens(LansaLix.EcsEventSystem.Event ev, bool wasQueued, Components comps)
        {
            ScreenSystem.State.IReadonly screensRo = comps.screensRo;
            EventSystemState             events    = comps.events;
            if (screensRo.IsScreenOpen(ScreenName.StatDetails) == true)
            {
                events.AddEvent(EventCloseStatDetailsScreen.Create());
            }

            if (screensRo.IsScreenOpen(ScreenName.Logbook) == true)
            {
                events.AddEvent(EventCloseLogbookScreen.Create());
            }

            if (screensRo.IsScreenOpen(ScreenName.Cosmetics) == true)
            {
                events.AddEvent(EventCloseCosmeticsScreen.Create());
            }

            if (screensRo.IsScreenOpen(ScreenName.LevelPassStore) == true)
            {
                events.AddEvent(EventCloseLevelPassStoreScreen.Create());
            }

            if (screensRo.IsScreenOpen(ScreenName.EmotePlay) == true)
            {
                events.AddEvent(EventCloseEmotePlayScreen.Create());
            }

            openedScreens.Clear();
            RefreshVisuals();
        }

        /// <summary>
        /// Uses the given visual or looks it up; when no visual exists yet nothing is painted.
        /// </summary>
        private void RefreshVisuals(MenuBarScreenVisual visual = null)
        {
            if (visual == null)
            {
                visual = GetVisualSpecific();
            }

            if (visual != null)
            {
                bool isUpgradeDraftOpen = openedScreens.Contains(ScreenName.UpgradeDraft);
                visual.RefreshMenuSelection(openedScreens, isUpgradeDraftOpen, highlightStatButtonForTutorial);
            }
        }

        /// <summary>
        /// Ignored while there is no local player. Records the tutorial's stat button highlight and
        /// marks the sort order as changed only when the value actually flips, so repeated
        /// identical states leave the flag as it was.
        /// </summary>
        private void HandleOnTutorialStateChanged(EventOnTutorialStateChanged ev, bool wasQueued, Components comps)
        {
            if (comps.networkRo.LocalEntityHandleInWorld.IsInvalid == true)
            {
                return;
            }

            bool oldHighlightStatButtonForTutorial = highlightStatButtonForTutorial;
            
            this.highlightStatButtonForTutorial = ev.CurrentState.HighlightStatScreenButton;

            this.sortOrderChanged |= oldHighlightStatButtonForTutorial != this.highlightStatButtonForTutorial; 

            RefreshVisuals();
        }

        public void ClearSortOrderChanged()
        {
            this.sortOrderChanged = false;
        }
    }
}
