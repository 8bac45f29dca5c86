/*
 * Turns gameplay events into queued notifications on NotificationScreenVisual, acting as a screen
 * that does not block interactions. InitializeInternal subscribes the handlers, and each update
 * UpdateInternalWithVisual dispatches pending events to them, then reports which blocking screens
 * are open and visible. Loading events tagged GameStateTransition stop the visual's notification
 * coroutines at fade-out start. They restart them paused at fade-in complete and unpaused at
 * fade-out complete. The gameplay handlers do nothing while the visual is null and ignore events
 * about any entity other than the local player. Components supplies the asset database and quest
 * state that the visual and the quest handlers read.
 */
using FMODUnity;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;

namespace LansaLix
{
    [ScreenName(ScreenName.Notification)]
    public sealed class NotificationScreen : BaseScreen<NotificationScreenVisual, NotificationScreen.Components>
    {
        protected override SystemId EventSystemId => SystemId.NotificationScreen;

        public override ScreenName GetScreenName() => ScreenName.Notification;
        public override string GetVisualResourceName() => "NotificationScreenVisual";

        public override bool DoesBlockInteractions() => false;
        
        /// <summary>
        /// These handlers run from the EventHandlers.HandleEvents call in UpdateInternalWithVisual,
        /// which passes comps through as their third argument.
        /// </summary>
        protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null)
        {
            EventHandlers.Subscribe<EventLoadingFadeOutStart>(comps.events, HandleEventLoadingFadeOutStart);
            EventHandlers.Subscribe<EventLoadingFadeInComplete>(comps.events, HandleEventLoadingFadeInComplete);
            EventHandlers.Subscribe<EventLoadingFadeOutComplete>(comps.events, HandleEventLoadingFadeOutComplete);

            EventHandlers.Subscribe<EventOnLeveledUp>(comps.events, HandleEventOnLeveledUp);
            EventHandlers.Subscribe<EventOnCombatObjectiveDefeatedUIStart>(comps.events, HandleEventOnCombatObjectiveDefeated);
            EventHandlers.Subscribe<EventOnQuestTurnedIn>(comps.events, HandleEventOnQuestTurnedIn);
            EventHandlers.Subscribe<EventOnQuestNotification>(comps.events, HandleEventOnQuestNotification);
        }

        protected override void OnRegisterVisual(NotificationScreenVisual visual, Components comps)
        {
            // Audio requests from the visual go through AddCallback, so the sound event is added
            // with the callback's components rather than a captured comps. The hook is assigned
            // before Initialize is called on the visual.
            visual.OnRequestPlayAudio = sfx => AddCallback(callbackComps =>
            {
                callbackComps.events.AddEvent(EventPlaySound.Create(sfx));
            });
            
            visual.Initialize(comps.clientAssetDb, comps.events.GetEventDB(), comps.localizationRo);
        }

        protected override void UpdateInternalWithVisual(NotificationScreenVisual visual, Components comps)
        {
            // Events are handled before the blocker flags are computed, so any notification queued
            // this frame is already in the visual when the blocker state is updated.
            EventHandlers.HandleEvents(comps.events, comps);

            bool isUpgradeDraftActive = comps.screens.IsScreenOpenAndVisible(ScreenName.UpgradeDraft, out _);
            bool isSeaBreachActive = comps.screens.IsScreenOpenAndVisible(ScreenName.SeaBreach, out _);
            bool isNpcDialogueActive = comps.screens.IsScreenOpenAndVisible(ScreenName.NpcDialogue, out _);
            bool isUnitSwapActive = comps.screens.IsScreenOpenAndVisible(ScreenName.Swap, out _);
            // The four menu screens collapse into one flag, so the visual always receives exactly
            // five entries.
            bool isPausedMenuOpen = (
                comps.screens.IsScreenOpenAndVisible(ScreenName.Pause, out _) ||
                comps.screens.IsScreenOpenAndVisible(ScreenName.Settings, out _) ||
                comps.screens.IsScreenOpenAndVisible(ScreenName.CodeRedeem, out _) ||
                comps.screens.IsScreenOpenAndVisible(ScreenName.NameChange, out _));
            
            // The array is positional: draft, sea breach, dialogue, swap, pause. Any change to its
            // order or length must be matched in UpdateScreenBlockersActive.
            visual.UpdateScreenBlockersActive(new []
            {
                isUpgradeDraftActive,
                isSeaBreachActive,
                isNpcDialogueActive,
                isUnitSwapActive,
                isPausedMenuOpen
            });
        }

        private void HandleEventLoadingFadeOutStart(EventLoadingFadeOutStart ev, bool wasQueued, Components comps)
        {
            // Loading fades without the GameStateTransition flag leave notifications running.
            if (!ev.Tags.HasFlag(LoadingScreen.Tags.GameStateTransition))
            {
                return;
            }
            
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                visual.StopNotificationCoroutines();
            }
        }
        
        private void HandleEventLoadingFadeInComplete(EventLoadingFadeInComplete ev, bool wasQueued, Components comps)
        {
            if (!ev.Tags.HasFlag(LoadingScreen.Tags.GameStateTransition))
            {
                return;
            }
            
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                // After fade-in completes, the coroutines restart in a paused state. They are
                // unpaused only when HandleEventLoadingFadeOutComplete later runs with the same
                // tag.
                visual.SetPauseNotifications(true);
                visual.StartNotificationCoroutines();
            }
        }

        private void HandleEventLoadingFadeOutComplete(EventLoadingFadeOutComplete ev, bool wasQueued, Components comps)
        {
            if (!ev.Tags.HasFlag(LoadingScreen.Tags.GameStateTransition))
            {
                return;
            }
            
            var visual = GetVisualSpecific();
            if (visual != null)
            {
                // The second restart, after the first one in HandleEventLoadingFadeInComplete,
                // happens with pausing cleared.
                visual.SetPauseNotifications(false);
                visual.StartNotificationCoroutines();
            }
        }
        
        private void HandleEventOnLeveledUp(EventOnLeveledUp ev, bool wasQueued, Components comps)
        {
            NotificationScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            WorldStateChangeLevelUp worldStateChange = ev.WorldStateChange;
            // Level-ups of other entities in the world are ignored.
            if (worldStateChange.SourceEntityHandle != comps.networkRo.LocalEntityHandleInWorld)
            {
                return;
            }
            visual.QueueLevelUpNotification();
            
            // The level-up sound is raised here as an EventPlaySound directly, not through the
            // visual's OnRequestPlayAudio hook.
            EventReference sfx = visual.GetLevelUpSound();
            var eventPlaySound = EventPlaySound.Create(sfx);
            comps.events.AddEvent(eventPlaySound);
        }
        
        private void HandleEventOnCombatObjectiveDefeated(EventOnCombatObjectiveDefeatedUIStart ev, bool wasQueued, Components comps)
        {
            NotificationScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            WorldStateChangeCombatObjectiveDefeatedUIStart worldStateChange = ev.WorldStateChange;
            if (worldStateChange.PlayerUnitHandle != comps.networkRo.LocalEntityHandleInWorld)
            {
                return;
            }
            // The XP shown is base plus boosted: 100 gained and 50 boosted queue a victory showing
            // 150.
            visual.QueueVictoryNotification(worldStateChange.XpGained + worldStateChange.BoostedXpGained);
        }
        
        private void HandleEventOnQuestTurnedIn(EventOnQuestTurnedIn ev, bool wasQueued, Components comps)
        {
            NotificationScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            WorldStateChangeQuestTurnedIn worldStateChange = ev.WorldStateChange;
            if (worldStateChange.PlayerUnitHandle != comps.networkRo.LocalEntityHandleInWorld)
            {
                return;
            }

            // A turned-in quest is announced only if its NotificationLevel is not None and quest
            // notifications are not silenced.
            if (worldStateChange.QuestData.NotificationLevel != QuestNotificationLevel.None && !comps.questSystemStateRo.shouldQuestNotificationsBeSilenced)
            {
                visual.QueueQuestCompleteNotification(worldStateChange.QuestData);
            }
        }

        private void HandleEventOnQuestNotification(EventOnQuestNotification ev, bool wasQueued, Components comps)
        {
            NotificationScreenVisual visual = GetVisualSpecific();
            if (visual == null)
            {
                return;
            }

            // if quest notifications are silenced don't draw any notifications
            if (comps.questSystemStateRo.shouldQuestNotificationsBeSilenced)
            {
                return;
            }

            QuestNotificationInfo notificationInfo = ev.QuestNotificationInfo;
            switch (notificationInfo.NotificationType)
            {
                // this is used for Quests, Objectives, and Sub-Objectives progress updates
                case QuestNotificationType.QuestUpdated:
                {
                    QuestData quest = notificationInfo.QuestData;
                    QuestObjectiveData objective = notificationInfo.Objective;
                    QuestSubObjectiveData subObjective = notificationInfo.SubObjective;

                    if (quest != null)
                    {
                        bool isTopLevelQuestComplete = notificationInfo.IsTopLevelQuestCompleted;
                        int subObjectiveProgress = notificationInfo.NumComplete;
                        int subObjectiveRequired = notificationInfo.NumRequired;
                        // For example, 3 of 3 counts as complete, and so does 0 of 0, since 0 >=
                        // 0. A count is shown by default only when more than one is required, so 2
                        // of 5 shows a count but 0 of 1 does not.
                        bool didSubObjectiveComplete = subObjectiveProgress >= subObjectiveRequired;
                        bool showCount = subObjectiveRequired > 1;
                        
                        // Milestone Quests always show the count if valid, and in the absence of a valid subobjective we default back to the quest
                        // for passive quests, they also default back to the quest if the objective is still incomplete
                        if ((notificationInfo.IsMilestoneQuest || (quest.Passive && !didSubObjectiveComplete)) && subObjective != null)
                        {
                            // For milestone quests, and for passive quests still in progress, the
                            // sub-objective's ShowCount replaces the default, even when only one
                            // is required.
                            showCount = subObjective.ShowCount;
                        }

                        // Exactly one notification is queued per update, in priority order: quest
                        // complete, then objective complete, then count toast, then plain toast.
                        if (isTopLevelQuestComplete)
                        {
                            // quest is complete
                            visual.QueueQuestCompleteNotification(quest);
                        }
                        else if (didSubObjectiveComplete)
                        {
                            // objective is complete
                            if (objective != null && subObjective != null)
                            {
                                visual.QueueObjectiveCompleteNotification(quest, objective, subObjective);
                            }
                        }
                        else if (showCount)
                        {
                            // Besides the counts, the count toast receives the milestone flag and
                            // ProgressDelta.
                            visual.QueueToastCountNotification(quest, objective, subObjective, notificationInfo.IsMilestoneQuest, notificationInfo.ProgressDelta,
                                subObjectiveProgress, subObjectiveRequired);
                        }
                        else
                        {
                            visual.QueueToastNotification(quest, objective, subObjective);
                        }
                    }

                    // A QuestUpdated notification with no QuestData queues nothing.
                    break;
                }
                case QuestNotificationType.AbilityUnlocked:
                {
                    if (notificationInfo.AbilityData != null)
                    {
                        // Each unlock passes the local player's entity handle, which the visual
                        // receives as the addressable handle.
                        visual.QueueAbilityUnlockNotification(notificationInfo.AbilityData, comps.networkRo.LocalEntityHandleInWorld);
                    }

                    break;
                }
                case QuestNotificationType.EquipmentUnlocked:
                {
                    if (notificationInfo.EquipmentData != null)
                    {
                        visual.QueueEquipmentUnlockNotification(notificationInfo.EquipmentData, comps.networkRo.LocalEntityHandleInWorld);
                    }

                    break;
                }
                case QuestNotificationType.CharacterClassUnlocked:
                {
                    if (notificationInfo.CharacterClassData != null)
                    {
                        visual.QueueCharacterClassUnlockNotification(notificationInfo.CharacterClassData,  comps.networkRo.LocalEntityHandleInWorld);
                    }

                    break;
                }
                // Nothing is queued for new quests here, and notification types not listed in this
                // switch reach no case and are ignored.
                case QuestNotificationType.NewQuestsUnlocked:
                {
                    break;
                }
            }
        }
        
        /// <summary>
        /// InitInternal copies the client asset database and quest state from the application
        /// state. The asset database is used when the visual is initialized, and the quest state is
        /// read for the silencing check in both quest handlers.
        /// </summary>
        public sealed class Components : BaseScreen<NotificationScreenVisual, Components>.Components
        {
            public ClientAssetDB clientAssetDb;
            public QuestSystem.State questSystemStateRo;
            
            public override void InitInternal(ClientApplicationState appState, GameState gameState)
            {
                clientAssetDb = appState.ClientAssetDB;
                questSystemStateRo = appState.QuestState;
            }
        }
    }
}
