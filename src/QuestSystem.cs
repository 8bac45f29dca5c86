/*
 * Keeps the local player's quest-log quests and unlocked character classes in step with the player
 * record, raises notification events for newly available quests and newly unlocked classes, and
 * reports finished achievements to the platform. Entering the world fills both sets as a baseline.
 * After that, event handlers only set flags or trigger the achievement sync, and Update does the
 * work. Each Update resets the silence flag, dispatches events and runs deferred callbacks. Then,
 * if the record is dirty, it recomputes both sets into pooled sets, compares them with the stored
 * ones to decide on notifications, and replaces the stored sets.
 */
namespace LansaLix;

using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

public class QuestSystem : EcsSystem<QuestSystem.Components>
{
    public sealed class Components : EcsComponents
    {
        public WorldState.IReadonly worldStateRo;

        public PlayerRecordDBV2.IReadonly playerRecordDbRo;
        public QuestDB.IReadonly questDbRo;
        public State state;

        public EventSystemState events;

        public NetworkSystem.State.IReadonly network;

        public AssetLibrary assetLibrary;
        public WorldEngine.IReadonly worldEngineRo;
        public IPlatformSystemState platformSystemStateRo;

        public override void Init(ClientApplicationState appState, GameState gameState)
        {
            this.worldStateRo = appState.GetWorldClientRo().GetWorldStateRo();
            
            this.playerRecordDbRo = worldStateRo.GetPlayerRecordDBRo();
            this.questDbRo = worldStateRo.GetQuestDBRo();
            this.events = appState.EventSystemState;
            this.state = appState.QuestState;
            network = appState.GetNetworkRo();
            assetLibrary = appState.AssetLibrary;
            worldEngineRo = appState.WorldClient.GetWorldEngineRo();

            this.platformSystemStateRo = appState.Platform;
        }

        public override void Deinit()
        {
            worldStateRo = null;

            this.playerRecordDbRo = null;
            this.questDbRo = null;
        }
    }

    public sealed class State : State.IReadonly
    {
        public interface IReadonly
        {
            bool AreAnyUnfinishedQuestLogQuestsAvailable { get; }
        }

        /// <summary>
        /// Set on world entry and on every EventOnPlayerRecordUpdated; Update recomputes quests and
        /// classes only while this is true and clears it afterwards. It stays set while the local
        /// entity handle is invalid, so the recompute runs on the first Update that has a valid
        /// handle.
        /// </summary>
        public bool playerRecordDirty;

        /// <summary>
        /// Reset to false at the start of each Update, before events are dispatched. An
        /// EventOnPlayerRecordPatchApplied handled in that same Update therefore suppresses the
        /// new-quest and new-class notifications for that Update's recompute only.
        /// </summary>
        public bool shouldQuestNotificationsBeSilenced { get; set; }

        public EventHandlers<Components> eventHandlers = new EventHandlers<Components>(SystemId.QuestSystem, true, LogGroups.Engine);
        
        public DeferredCallbacks<Components> deferredCallbacks { get; } = new DeferredCallbacks<Components>();
        
        /// <summary>
        /// Holds the last computed set of unlocked classes, which is compared with a freshly
        /// computed set to find new unlocks; while it is empty, no notifications are raised.
        /// </summary>
        public HashSet<CharacterClassData> unlockedCharacterClasses = new HashSet<CharacterClassData>();
        /// <summary>
        /// Holds the last computed set of quests shown in the quest log;
        /// AreAnyUnfinishedQuestLogQuestsAvailable reads from it, so it must be refilled before
        /// that flag is computed.
        /// </summary>
        public HashSet<QuestData> availableQuests = new HashSet<QuestData>();
        public bool AreAnyUnfinishedQuestLogQuestsAvailable { get; set; }
        public bool areAnyUnfinishedQuestLogQuestsAvailable;
    }

    public override void Initialize(Components comps)
    {
        comps.state.eventHandlers.Subscribe<EventOnPlayerRecordUpdated>(comps.events, OnEventPlayerRecordUpdated);
        comps.state.eventHandlers.Subscribe<EventOnPlayerRecordPatchApplied>(comps.events, OnEventPlayerRecordPatchApplied);
        comps.state.eventHandlers.Subscribe<EventOnQuestTurnedIn>(comps.events, OnEventQuestTurnedIn);
        comps.state.eventHandlers.Subscribe<EventOnLeveledUp>(comps.events, OnEventOnLevelUp);
        comps.state.eventHandlers.Subscribe<EventOnRunEnd>(comps.events, OnEventOnRunEnd);
        comps.state.eventHandlers.Subscribe<EventOnTrinketsUnlockedUpdated>(comps.events, OnEventOnTrinketsUnlockedUpdated);
    }

    public override void OnEnterState_World(Components comps)
    {
        // Marking dirty here makes the first Update recompute as well, but the baseline below is
        // already in place by then, so only changes since entry are reported.
        comps.state.playerRecordDirty = true;
        GetAllUnlockedCharacterClasses(comps, comps.network.LocalEntityHandleInWorld, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary, comps.state.unlockedCharacterClasses);
        QuestHelper.GetAllQuestsWhichShowInQuestLog(comps.network.LocalEntityHandleInWorld, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary, comps.state.availableQuests);
        comps.state.AreAnyUnfinishedQuestLogQuestsAvailable = AreAnyUnfinishedQuestLogQuestsAvailable(comps.state, comps.network.LocalEntityHandleInWorld, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary);
        // Also called from the quest-turned-in, level-up, run-end and trinket handlers; all of
        // those except run-end ignore events about entities other than the local player.
        UpdatePlatformAchievements(comps);
    }

    private void OnEventPlayerRecordUpdated(EventOnPlayerRecordUpdated eventPlayerRecordUpdated, bool wasQueued, Components comps)
    {
        comps.state.playerRecordDirty = true;
    }
    
    private void OnEventPlayerRecordPatchApplied(EventOnPlayerRecordPatchApplied eventPlayerRecordPatchApplied, bool wasQueued, Components comps)
    {
        comps.state.shouldQuestNotificationsBeSilenced = true;
    }

    private void OnEventQuestTurnedIn(EventOnQuestTurnedIn ev, bool wasQueued, Components comps)
    {
        if (ev.WorldStateChange.PlayerUnitHandle == comps.network.LocalEntityHandleInWorld)
        {
            UpdatePlatformAchievements(comps);
        }
    }


    private void OnEventOnLevelUp(EventOnLeveledUp ev, bool wasQueued, Components comps)
    {
        if (ev.WorldStateChange.SourceEntityHandle == comps.network.LocalEntityHandleInWorld)
        {
            UpdatePlatformAchievements(comps);
        }
    }

    private void OnEventOnRunEnd(EventOnRunEnd ev, bool wasQueued, Components comps)
    {
        UpdatePlatformAchievements(comps);
    }

    private void OnEventOnTrinketsUnlockedUpdated(EventOnTrinketsUnlockedUpdated ev, bool wasQueued, Components comps)
    {
        if (ev.WorldStateChange.PlayerUnitHandle == comps.network.LocalEntityHandleInWorld)
        {
            UpdatePlatformAchievements(comps);
        }
    }

    public override void Update(Components comps, GameState gameState)
    {
        // Without a local entity in the world, HandleEvents is not called and the dirty flag is
        // kept for a later Update.
        if (comps.network.LocalEntityHandleInWorld.IsInvalid)
        {
            return;
        }

        comps.state.shouldQuestNotificationsBeSilenced = false;

        // Handlers run here may set playerRecordDirty or shouldQuestNotificationsBeSilenced, which
        // is why the dirty check below comes after dispatch and deferred callbacks.
        comps.state.eventHandlers.HandleEvents(comps.events, comps);

        comps.state.deferredCallbacks.InvokeAll(comps);        

        if (comps.state.playerRecordDirty)
        {
            using var _1 = GenericPools.GetHashSet<QuestData>(out var newAvailableQuests);
            QuestHelper.GetAllQuestsWhichShowInQuestLog(comps.network.LocalEntityHandleInWorld, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary, newAvailableQuests);
            using var _2 = GenericPools.GetHashSet<CharacterClassData>(out var newUnlockedCharacterClasses);
            GetAllUnlockedCharacterClasses(comps, comps.network.LocalEntityHandleInWorld, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary, newUnlockedCharacterClasses);

            // Notifications need a non-empty previous class set and no patch in this Update; the
            // stored sets serve as "before" and the fresh pooled sets as "after".
            if (comps.state.unlockedCharacterClasses.Count > 0 && !comps.state.shouldQuestNotificationsBeSilenced)
            {
                CheckForUnlockedQuests(comps, comps.network.LocalEntityHandleInWorld, comps.worldStateRo, comps.assetLibrary, comps.state.availableQuests, newAvailableQuests);
                CheckForUnlockedCharacterClasses(comps, comps.network.LocalEntityHandleInWorld, comps.worldStateRo, comps.assetLibrary, comps.state.unlockedCharacterClasses, newUnlockedCharacterClasses);
            }

            // The pooled sets are disposed when this block ends, so their contents are copied into
            // the long-lived state sets instead of keeping references to them.
            comps.state.availableQuests.Clear();
            foreach(var quest in newAvailableQuests)
            {
                comps.state.availableQuests.Add(quest);
            }

            comps.state.unlockedCharacterClasses.Clear();
            foreach(var newCharacterClass in newUnlockedCharacterClasses)
            {
                comps.state.unlockedCharacterClasses.Add(newCharacterClass);
            }

            // Computed after the copy above because it iterates state.availableQuests.
            comps.state.AreAnyUnfinishedQuestLogQuestsAvailable = AreAnyUnfinishedQuestLogQuestsAvailable(comps.state, comps.network.LocalEntityHandleInWorld, comps.worldEngineRo, comps.worldStateRo, comps.assetLibrary);
            comps.state.playerRecordDirty = false;
        }        
    }

    private static void CheckForUnlockedQuests(Components comps, EntityHandle playerHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, HashSet<QuestData> previouslyAvailableQuests, HashSet<QuestData> availableQuests)
    {
        // At most one EventOnNewQuestsAvailable is queued per call, however many quests are new.
        // Example: before is {Q1} and after is {Q1, Q2, Q3}, where Q2 has NotificationLevel None
        // and Q3 is a non-milestone quest with a level set. Q2 is skipped, Q3 sets the flag, the
        // loop stops, and one event is queued.
        var foundQuestToNotifyAbout = false;
        foreach (var availableQuest in availableQuests)
        {
            if (!previouslyAvailableQuests.Contains(availableQuest) 
                    && availableQuest.NotificationLevel != QuestNotificationLevel.None
                    && !QuestHelper.IsMilestoneQuest(availableQuest, assetLibrary))
            {
                foundQuestToNotifyAbout = true;
                break;
            }
        }

        if (foundQuestToNotifyAbout)
        {
             comps.events.AddEvent(EventOnNewQuestsAvailable.Create());
        }
    }

    public static void GetAllUnlockedCharacterClasses(Components comps, EntityHandle playerHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, HashSet<CharacterClassData> results)
    {
        // Results are cleared first, so a reused or pooled set never keeps classes from an earlier
        // call.
        results.Clear();
        foreach (var characterData in assetLibrary.GetDataList<CharacterClassData>())
        {
            // A class counts as unlocked only if it is not force-locked and every one of its
            // player-record conditions holds for playerHandle.
            if (!characterData.IsForceLocked && PlayerRecordQuerySystem.AreAllPlayerRecordConditionsTrue(playerHandle, characterData.PlayerRecordConditions, worldEngineRo, worldStateRo, assetLibrary))
            {
                results.Add(characterData);
            }
        }
    }

    private static void CheckForUnlockedCharacterClasses(Components comps, EntityHandle playerHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, HashSet<CharacterClassData> previouslyUnlockedClasses, HashSet<CharacterClassData> unlockedClasses)
    {
        // While the current world is the intro stage, no class events are raised here. Update
        // still replaces the stored set afterwards, so classes first seen during this stage are
        // never reported by a later comparison.
        if (WorldGenerationHelper.IsCurrentWorldIntroStage(worldStateRo.GetWorldGenerationDBRo(), assetLibrary.GetOrLoadGlobalGameData()))
        {
            // Bugfix for unlocking new classes from prior runs showing a popup before you activated them. They are now activated when you return to the lobby.
            return;
        }

        foreach (var unlockedClass in unlockedClasses)
        {
            // One EventOnCharacterClassUnlocked is queued per class that is present now but was
            // absent before; classes that disappear raise nothing.
            if (!previouslyUnlockedClasses.Contains(unlockedClass))
            {                
                comps.events.AddEvent(EventOnCharacterClassUnlocked.Create(unlockedClass));
            }
        }
    }

    private static bool AreAnyUnfinishedQuestLogQuestsAvailable(State state, EntityHandle playerHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
    {
        foreach (var questData in state.availableQuests)
        {
            // A quest counts if it is not run-only, not a milestone and not a season achievement,
            // and the player either can accept it or already has it active. The first match
            // returns true, and an empty set gives false.
            if (!questData.RunOnly
                && !QuestHelper.IsMilestoneQuest(questData, assetLibrary)
                && questData.QuestType != QuestType.Season_Achievement
                && (QuestHelper.CanAcceptQuest(playerHandle, questData, worldEngineRo, worldStateRo, assetLibrary)
                || worldStateRo.GetQuestDBRo().IsQuestActive(playerHandle, questData.Guid)))
            {
                return true;
            }
        }
        return false;
    }

    private static void UpdatePlatformAchievements(Components comps)
    {
        // Skip platform achievements if this is guest play
        if (comps.network.LocalEntityHandleInWorld.IsInvalid)
        {
            return;
        }

        // Each guard returns without marking anything; the sync runs again on the next world entry
        // or triggering event.
        if (!comps.platformSystemStateRo.IsInitialized)
        {
            return;
        }

        if (comps.platformSystemStateRo.InitializationFailed)
        {
            return;
        }

        if (!comps.platformSystemStateRo.SupportsFeature(PlatformFeature.Achievements))
        {
            return;
        }

        // Quest-based achievements are handled first, then simplified ones. Both lists hold only
        // items the platform does not already report as finished, so earlier ones are not marked
        // again.
        using var _1 = GenericPools.GetList<QuestData>(out var achievementQuestsNotRepresentedInPlatform);
        GetAchievementQuestsNotRepresentedInPlatform(comps, achievementQuestsNotRepresentedInPlatform);
        foreach (var achievementQuest in achievementQuestsNotRepresentedInPlatform)
        {
            comps.platformSystemStateRo.MarkAchievementFinished(achievementQuest.QuestAchievementData);
        }

        using var _2 = GenericPools.GetList<SimplifiedAchievementData>(out var simplifiedAchievementsNotRepresentedInPlatform);
        GetSimplifiedAchievementsNotRepresentedInPlatform(comps, simplifiedAchievementsNotRepresentedInPlatform);
        foreach (var simplifiedAchievement in simplifiedAchievementsNotRepresentedInPlatform)
        {
            comps.platformSystemStateRo.MarkAchievementFinished(simplifiedAchievement.AchievementData);
        }
    }

    private static void GetSimplifiedAchievementsNotRepresentedInPlatform(Components comps, List<SimplifiedAchievementData> results)
    {
        var assetLibrary = comps.assetLibrary;
        var player = comps.network.LocalEntityHandleInWorld;
        var worldEngineRo = comps.worldEngineRo;
        var worldStateRo = comps.worldStateRo;

        var allSimplifiedAchievements = comps.assetLibrary.GetDataList<SimplifiedAchievementData>();

        foreach (var simplifiedAchievementData in allSimplifiedAchievements)
        {
            // Achievements the platform already reports as finished are skipped before the
            // player-record query runs.
            if (comps.platformSystemStateRo.IsAchievementFinished(simplifiedAchievementData.AchievementData))
            {
                continue;
            }

            // An achievement counts as complete when the boolean query on
            // PlayerRecordForCompletion returns true for the local player.
            if (PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(player, simplifiedAchievementData.PlayerRecordForCompletion, worldEngineRo, worldStateRo, assetLibrary))
            {
                results.Add(simplifiedAchievementData);
            }
        }
    }

    private static void GetAchievementQuestsNotRepresentedInPlatform(Components comps, List<QuestData> results)
    {
        var assetLibrary = comps.assetLibrary;
        var player = comps.network.LocalEntityHandleInWorld;
        var worldEngineRo = comps.worldEngineRo;
        var worldStateRo = comps.worldStateRo;

        var globalGameData = comps.assetLibrary.GetOrLoadGlobalGameData();
        var achievementQuestSet = globalGameData.GetAchievementQuestSetData();
        var allAchievementQuests = achievementQuestSet.Sections;

        // Walks every quest in every section of the global achievement quest set. A quest is added
        // only if it is flagged as an achievement quest, is not yet finished on the platform, and
        // has been finished by the local player.
        foreach (var questSetSection in allAchievementQuests)
        {
            foreach (QuestData questData in questSetSection.Quests)
            {
                if (questData.QuestAchievementData.IsAchievementQuest
                    && !comps.platformSystemStateRo.IsAchievementFinished(questData.QuestAchievementData)
                    && QuestHelper.QuestFinished(player, questData, worldEngineRo, worldStateRo, assetLibrary))
                {
                    results.Add(questData);
                }
            }
        }
    }
}
