/*
 * Keeps the objective tracker in sync with the local player's world state. It subscribes to world,
 * quest, combat, keybinding and language events. Most of them go through HandleGenericEvent, which
 * drops events for other entities and rebuilds the whole tracker in UpdateObjectiveVisuals. Quest
 * updates, unlocks and new-quest events may also add an EventOnQuestNotification to the same event
 * queue. Queued events are processed in UpdateInternalWithVisual once the local entity handle is
 * valid. The three list fields are reused buffers that are cleared on every rebuild before being
 * handed to the visual's Set.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using SharedSOs = LansaLix.Ares.SharedSOs;

namespace LansaLix {

[ScreenName(ScreenName.Objective)]
public sealed class ObjectiveScreen : BaseScreen<ObjectiveScreenVisual, ObjectiveScreen.Components> {
    /// <summary>
    /// InitInternal caches read-only views from the app state. DeinitInternal nulls only the
    /// world-state and DB views, leaving worldClient, assetLibrary, globalGameData,
    /// clientUnitStateRo and questSystemStateRo set.
    /// </summary>
    public sealed class Components : BaseScreen<ObjectiveScreenVisual, Components>.Components {
        public WorldClient worldClient;
        public WorldGenerationDB.IReadonly worldGenerationDbRo;
        public StageRecordDB.IReadonly stageRecordDbRo;
        public QuestDB.IReadonly questDbRo;
        public WorldState.IReadonly worldStateRo;
        public AssetLibrary assetLibrary;
        public SharedSOs.GlobalGameData globalGameData;
        public ClientUnitState.IReadOnly clientUnitStateRo;
        public QuestSystem.State.IReadonly questSystemStateRo;
        public override void InitInternal(ClientApplicationState appState, GameState gameState) {
            worldClient = appState.WorldClient;
            worldStateRo = worldClient.GetWorldStateRo();
            worldGenerationDbRo = worldClient.GetWorldStateRo().GetWorldGenerationDBRo();
            stageRecordDbRo = worldClient.GetWorldStateRo().GetStageRecordDBRo();
            questDbRo = worldClient.GetWorldStateRo().GetQuestDBRo();
            assetLibrary = appState.GetAssetLibrary();
            // UpdateObjectiveVisuals reads the logbook unlock condition from this global data.
            globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            clientUnitStateRo = appState.EventOrchestration.ClientUnitStateRo;
            questSystemStateRo = appState.QuestState;
        }

        public override void DeinitInternal() {
            worldStateRo = null;
            worldGenerationDbRo = null;
            stageRecordDbRo = null;
            questDbRo = null;
        }
    }

    protected override SystemId EventSystemId => SystemId.ObjectiveScreen;
    public override ScreenName GetScreenName() => ScreenName.Objective;
    public override string GetVisualResourceName() => nameof(ObjectiveScreenVisual);
    public override bool DoesBlockInteractions() => false;
    readonly List<string> activeQuestIds = new();
    /// <summary>
    /// Filled by CollectQuestInformation with one entry per tracked quest the helper reports on
    /// each rebuild.
    /// </summary>
    readonly List<ActiveQuestInfo> activeQuestInfos = new();
    /// <summary>
    /// Pairs each quest with its item-draft context handle, filled by
    /// CollectPendingItemDraftQuestRewards on each rebuild.
    /// </summary>
    readonly List<(SharedSOs.QuestData questData, EntityHandle itemDraftContextHandle)> pendingItemDraftRewardsForQuests = new();

    /// <summary>
    /// Each lambda receives the Components passed at dispatch and chooses which handle identifies
    /// the player for that event type. Events with no player source (screen sync, keybindings,
    /// language) pass networkRo.LocalEntityHandleInWorld and then face the same local-entity check
    /// as the others.
    /// </summary>
    protected override void InitializeInternal(Components comps, IScreenOpenParams screenParams = null) {
        EventHandlers.Subscribe(comps.events, (EventStageRecordUpdated ev, bool _, Components b) => {
            HandleGenericEvent(ev.SourceEntityHandle, b);
        });
        EventHandlers.Subscribe(comps.events, (EventOnPlayerRecordUpdated ev, bool _, Components c) => {
            HandleGenericEvent(ev.WorldStateChange.PlayerUnitHandle, c);
        });
        EventHandlers.Subscribe(comps.events, (EventOnQuestStarted ev, bool _, Components d) => {
            HandleGenericEvent(ev.WorldStateChange.PlayerEntityHandle, d);
        });
        EventHandlers.Subscribe(comps.events, (EventOnQuestTurnedIn ev, bool _, Components e) => {
            HandleGenericEvent(ev.WorldStateChange.PlayerUnitHandle, e);
        });
        EventHandlers.Subscribe(comps.events, (EventOnQuestFailed ev, bool _, Components f) => {
            HandleGenericEvent(ev.WorldStateChange.PlayerEntityHandle, f);
        });
        EventHandlers.Subscribe(comps.events, (EventOnQuestTrackingChanged ev, bool _, Components g) => {
            HandleGenericEvent(ev.WorldStateChange.PlayerEntityHandle, g);
        });
        EventHandlers.Subscribe(comps.events, (EventOnQuestDirtyChanged ev, bool _, Components h) => {
            HandleGenericEvent(ev.WorldStateChange.PlayerEntityHandle, h);
        });
        // These events use named handlers because they can raise a notification and not only
        // refresh the tracker.
        EventHandlers.Subscribe<EventOnQuestUpdated>(comps.events, HandleEventOnQuestUpdated);
        EventHandlers.Subscribe<EventOnAbilityUnlocked>(comps.events, HandleEventOnAbilityUnlocked);
        EventHandlers.Subscribe<EventOnItemUnlocked>(comps.events, HandleEventOnItemUnlocked);
        EventHandlers.Subscribe<EventOnCharacterClassUnlocked>(comps.events, HandleEventOnCharacterClassUnlocked);
        EventHandlers.Subscribe<EventOnNewQuestsAvailable>(comps.events, HandleEventOnNewQuestsAvailable);
        EventHandlers.Subscribe(comps.events, (EventOnUnitCharacterSheetLoaded ev, bool wasQueued, Components i) => {
            HandleGenericEvent(ev.WorldStateChange.CharacterUnitEntityHandle, i);
        });
        EventHandlers.Subscribe(comps.events, (EventScreenWorldSync ev, bool wasQueued, Components j) => {
            HandleGenericEvent(j.networkRo.LocalEntityHandleInWorld, j);
        });
        EventHandlers.Subscribe(comps.events, (EventOnItemDraftQuestRewardAvailable ev, bool _, Components l) => {
            HandleGenericEvent(ev.WorldStateChange.PlayerUnitHandle, l);
        });
        EventHandlers.Subscribe(comps.events, (EventOnItemDraftComplete ev, bool _, Components m) => {
            HandleGenericEvent(ev.WorldStateChange.PlayerUnitHandle, m);
        });
        // Entering and leaving combat trigger a rebuild, so the isInCombat value passed to the
        // visual follows the player's state.
        EventHandlers.Subscribe(comps.events, (EventOnUnitEnterCombat ev, bool _, Components o) => {
            HandleGenericEvent(ev.WorldStateChange.UnitEntityHandle, o);
        });
        EventHandlers.Subscribe(comps.events, (EventOnUnitExitCombat ev, bool _, Components p) => {
            HandleGenericEvent(ev.WorldStateChange.UnitEntityHandle, p);
        });
        EventHandlers.Subscribe(comps.events, (EventOnInteractiveKeybindStateChange ev, bool _, Components q) => {
            HandleGenericEvent(q.networkRo.LocalEntityHandleInWorld, q);
        });
        EventHandlers.Subscribe(comps.events, (EventRequestResetKeybinding ev, bool _, Components r) => {
            HandleGenericEvent(r.networkRo.LocalEntityHandleInWorld, r);
        });
        EventHandlers.Subscribe(comps.events, (EventRequestResetAllKeybindings ev, bool _, Components s) => {
            HandleGenericEvent(s.networkRo.LocalEntityHandleInWorld, s);
        });
        EventHandlers.Subscribe(comps.events, (EventOnCurrentLanguageChanged ev, bool _, Components t) => {
            HandleGenericEvent(t.networkRo.LocalEntityHandleInWorld, t);
        });
    }

    protected override void UpdateInternalWithVisual(ObjectiveScreenVisual visual, Components comps) {
        // Until the local entity handle is valid nothing is processed, so queued events wait for a
        // later update.
        if (comps.networkRo.LocalEntityHandle.IsInvalid) {
            return;
        }

        // EXPLANATION:
        // Push through any events that we may have queued.
        // Otherwise we will run out of time for this screen, and stop servicing events.
        EventHandlers.HandleEvents(comps.events, comps, false);
    }

    /// <summary>
    /// Rebuilds only for the local player while a visual exists. For example, an event whose handle
    /// is another player's unit returns at the equality check without touching the tracker.
    /// </summary>
    void HandleGenericEvent(EntityHandle playerEntHandle, Components comps) {
        if (playerEntHandle.IsInvalid) {
            return;
        }
        if (playerEntHandle != comps.networkRo.LocalEntityHandle) {
            return;
        }
        ObjectiveScreenVisual visual = GetVisualSpecific();
        if (visual == null) {
            return;
        }
        UpdateObjectiveVisuals(visual, comps);
    }

    /// <summary>
    /// The tracker is rebuilt for every update that passes the player and visual checks. The
    /// notification is an extra step that applies only in some cases.
    /// </summary>
    void HandleEventOnQuestUpdated(EventOnQuestUpdated ev, bool wasQueued, Components comps) {
        WorldStateChangeQuestUpdated stateChange = ev.WorldStateChange;
        EntityHandle playerEntHandle = stateChange.EntityHandle;
        if (playerEntHandle.IsInvalid) {
            return;
        }
        if (playerEntHandle != comps.networkRo.LocalEntityHandle) {
            return;
        }
        ObjectiveScreenVisual visual = GetVisualSpecific();
        if (visual == null) {
            return;
        }
        SharedSOs.QuestData questData = stateChange.QuestData;
        // Suppressed changes, and quests whose notification level is not All, skip the
        // notification but still refresh.
        if (!stateChange.SuppressNotification && questData.NotificationLevel == QuestNotificationLevel.All) {
            // Passive quests that are not composite notify on any update. Other quests notify only
            // when progress reaches the requirement: an objective at 3 of 5 gives none, while 5 of
            // 5 does.
            if ((questData.Passive && !stateChange.IsCompositeObjective) || stateChange.AbsoluteProgress >= stateChange.RequiredProgress) {
                // isComplete asks whether the whole quest is finished, which can differ from this
                // one objective reaching its count.
                bool isComplete = QuestHelper.QuestFinished(playerEntHandle, questData, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
                bool isMilestoneQuest = QuestHelper.IsMilestoneQuest(questData, comps.assetLibrary);
                QuestNotificationInfo notificationInfo = new QuestNotificationInfo(isComplete, isMilestoneQuest, stateChange);
                comps.events.AddEvent(EventOnQuestNotification.Create(notificationInfo));
            }
        }
        UpdateObjectiveVisuals(visual, comps);
    }

    void HandleEventOnAbilityUnlocked(EventOnAbilityUnlocked ev, bool wasQueued, Components comps) {
        WorldStateChangeAbilityUnlocked stateChange = ev.WorldStateChange;
        SharedSOs.AbilityData abilityData = stateChange.AbilityData;
        EntityHandle playerEntHandle = stateChange.SourceEntityHandle;
        if (playerEntHandle.IsInvalid) {
            return;
        }
        if (playerEntHandle != comps.networkRo.LocalEntityHandle) {
            return;
        }
        ObjectiveScreenVisual visual = GetVisualSpecific();
        if (visual == null) {
            return;
        }
        // Unlocks only raise a notification. The tracker is not rebuilt here.
        QuestNotificationInfo notificationInfo = new QuestNotificationInfo(abilityData);
        comps.events.AddEvent(EventOnQuestNotification.Create(notificationInfo));
    }

    void HandleEventOnItemUnlocked(EventOnItemUnlocked ev, bool wasQueued, Components comps) {
        WorldStateChangeItemUnlocked stateChange = ev.WorldStateChange;
        SharedSOs.EquipmentData equipmentData = stateChange.EquipmentData;
        EntityHandle playerEntHandle = stateChange.SourceEntityHandle;
        if (playerEntHandle.IsInvalid) {
            return;
        }
        if (playerEntHandle != comps.networkRo.LocalEntityHandle) {
            return;
        }
        ObjectiveScreenVisual visual = GetVisualSpecific();
        if (visual == null) {
            return;
        }
        QuestNotificationInfo notificationInfo = new QuestNotificationInfo(equipmentData);
        comps.events.AddEvent(EventOnQuestNotification.Create(notificationInfo));
    }

    void HandleEventOnNewQuestsAvailable(EventOnNewQuestsAvailable ev, bool wasQueued, Components comps) {
        // Unlike the quest and unlock handlers, this one has no player-handle filter, so any such
        // event raises a notification while the visual exists.
        ObjectiveScreenVisual visual = GetVisualSpecific();
        if (visual == null) {
            return;
        }
        QuestNotificationInfo notificationInfo = new QuestNotificationInfo();
        comps.events.AddEvent(EventOnQuestNotification.Create(notificationInfo));
    }

    /// <summary>
    /// There is no player-handle filter here either; only a missing visual stops the notification.
    /// </summary>
    void HandleEventOnCharacterClassUnlocked(EventOnCharacterClassUnlocked ev, bool wasQueued, Components comps) {
        SharedSOs.CharacterClassData characterClassData = ev.CharacterClassData;
        ObjectiveScreenVisual visual = GetVisualSpecific();
        if (visual == null) {
            return;
        }
        QuestNotificationInfo notificationInfo = new QuestNotificationInfo(characterClassData);
        comps.events.AddEvent(EventOnQuestNotification.Create(notificationInfo));
    }

    void UpdateObjectiveVisuals(ObjectiveScreenVisual visual, Components comps) {
        // All buffers are cleared first, so entries from the previous rebuild cannot carry over
        // into this one.
        activeQuestIds.Clear();
        activeQuestInfos.Clear();
        pendingItemDraftRewardsForQuests.Clear();
        EntityHandle playerEntHandle = comps.networkRo.LocalEntityHandle;
        // The tracked-ID list is borrowed from a pool only for this using block and is filled by
        // GetAllTrackedQuests before the helpers read it.
        using (GenericPools.GetList<string>(out List<string> trackedQuestIds)) {
            comps.questDbRo.GetAllTrackedQuests(playerEntHandle, trackedQuestIds);
            ObjectivesHelper.CollectQuestInformation(playerEntHandle, trackedQuestIds, activeQuestInfos, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary, comps.questDbRo);
            ObjectivesHelper.CollectPendingItemDraftQuestRewards(playerEntHandle, pendingItemDraftRewardsForQuests, comps.worldStateRo, comps.assetLibrary);
            SharedSOs.PlayerRecordCondition logbookUnlockCondition = comps.globalGameData.GetLogbookUnlockCondition();
            // A null unlock condition counts as met, so the logbook is treated as unlocked.
            bool conditionMet = logbookUnlockCondition == null || PlayerRecordQuerySystem.MakeConditionQuery(playerEntHandle, logbookUnlockCondition, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            // allQuestsUntracked can be true only once the logbook condition is met. Before that
            // it is false whatever the quest state.
            bool allQuestsUntracked = conditionMet && ObjectivesHelper.AreQuestsUntracked(playerEntHandle, comps.questSystemStateRo, comps.worldClient.GetWorldEngineRo(), comps.worldStateRo, comps.assetLibrary);
            // The player counts as in combat only when the lookup succeeds and reports true; a
            // failed lookup means not in combat.
            bool isInCombat = comps.clientUnitStateRo.TryGetUnitIsInCombat(playerEntHandle, out bool isInCombatResult, true) && isInCombatResult;
            // The visual receives the reused lists themselves, whose contents change on the next
            // rebuild.
            visual.Set(activeQuestInfos, pendingItemDraftRewardsForQuests, allQuestsUntracked, isInCombat, comps.localizationRo);
        }
    }
}

} // namespace LansaLix
