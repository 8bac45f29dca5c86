/*
 * Tracks what the local player gains during a run. When the world state is entered it takes a
 * snapshot of the world and records the xp and level read then; afterwards it collects lists of
 * unlocked items, abilities and quest progress. OnEnterState_World takes the snapshot and empties
 * the unlock lists. Initialize subscribes three event handlers, which run only when Update calls
 * HandleEvents, and each handler ignores events that did not come from the local entity. The State
 * query methods compare the snapshot against the live world state, or the local player against
 * other players, and append matches to a list the caller supplies.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsEventSystem;
using LansaLix.SharedDataLoader;
using EntityHandle = LansaLix.Ares.EntityHandle;
using WorldEngine = LansaLix.Ares.WorldEngine;
using WorldState = LansaLix.Ares.WorldState;

namespace LansaLix
{
    public class RunTrackingSystem : EcsSystem<RunTrackingSystem.Components>
    {
        /// <summary>
        /// Wires references from the application state in Init; state is the application's
        /// RunTrackingState object, so data recorded here can be read wherever that object is read.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public State state;
            public WorldState.IReadonly worldStateRo;
            public NetworkSystem.State.IReadonly network;
            public EventSystemState events;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                worldStateRo = appState.WorldClient.GetWorldStateRo();
                state = appState.RunTrackingState;
                network = appState.Network;
                events = appState.EventSystemState;
            }

            /// <summary>
            /// Only the world state reference is dropped; state, network and events keep pointing
            /// at the application's objects.
            /// </summary>
            public override void Deinit()
            {
                worldStateRo = null;
            }
        }

        /// <summary>
        /// Holds the run-start snapshot, the baselines and the lists collected during the run, and
        /// answers the comparison queries through IReadonly.
        /// </summary>
        public class State : State.IReadonly
        {
            public EventHandlers<Components> EventHandlers =
                new EventHandlers<Components>(SystemId.RunTrackingSystem, true, LogGroups.Engine);

            /// <summary>
            /// Null until OnEnterState_World runs; the personal-best and vestige queries return
            /// without adding anything while it is null.
            /// </summary>
            public WorldState WorldStateAtRunStart { get; set; }
            public WorldState.IReadonly WorldStateAtRunStartRo => WorldStateAtRunStart;

            /// <summary>
            /// Filled only in OnEnterState_World from the local entity's raw stats; nothing else in
            /// this code updates them.
            /// </summary>
            public int InitialXp { get; set; }
            public int InitialLevel { get; set; }

            /// <summary>
            /// Public fields expose the mutable lists; the getters below return these same list
            /// objects as read-only views, not copies.
            /// </summary>
            public List<AbilityData> UnlockedAbilities = new List<AbilityData>();
            public List<EquipmentData> UnlockedItems = new List<EquipmentData>();
            public List<RunQuestContext> RunQuestContexts = new List<RunQuestContext>();

            public IReadOnlyList<AbilityData> GetUnlockedAbilities()
            {
                return UnlockedAbilities;
            }

            public IReadOnlyList<EquipmentData> GetUnlockedItems()
            {
                return UnlockedItems;
            }

            public IReadOnlyList<RunQuestContext> GetRunQuestContexts()
            {
                return RunQuestContexts;
            }

            public interface IReadonly
            {
                WorldState.IReadonly WorldStateAtRunStartRo { get; }
                int InitialXp { get; }
                int InitialLevel { get; }

                IReadOnlyList<AbilityData> GetUnlockedAbilities();
                IReadOnlyList<EquipmentData> GetUnlockedItems();

                IReadOnlyList<RunQuestContext> GetRunQuestContexts();

                void GetPersonalBestSuperlatives(
                    EntityHandle playerHandle,
                    SuperlativeSetData superlativeSet,
                    WorldEngine.IReadonly worldEngineRo,
                    WorldState.IReadonly worldStateRo,
                    AssetLibrary assetLibrary,
                    List<SuperlativeData> results
                );

                void GetTeamBestSuperlatives(
                    EntityHandle playerHandle,
                    SuperlativeSetData superlativeSet,
                    WorldEngine.IReadonly worldEngineRo,
                    WorldState.IReadonly worldStateRo,
                    AssetLibrary assetLibrary,
                    List<SuperlativeData> results
                );

                void GetVestigesMasteredThisRun(
                    EntityHandle playerHandle,
                    WorldEngine.IReadonly worldEngineRo,
                    WorldState.IReadonly worldStateRo,
                    AssetLibrary assetLibrary,
                    List<EquipmentData> results
                );
            }

            /// <summary>
            /// Adds each superlative in the set whose value for the player in the live world state
            /// is strictly greater than its value in the run-start snapshot. For example, 5 at run
            /// start and 7 now adds it, while 7 and 7 does not. results is only appended to, never
            /// cleared.
            /// </summary>
            public void GetPersonalBestSuperlatives(
                EntityHandle playerHandle,
                SuperlativeSetData superlativeSet,
                WorldEngine.IReadonly worldEngineRo,
                WorldState.IReadonly worldStateRo,
                AssetLibrary assetLibrary,
                List<SuperlativeData> results
            )
            {
                if (WorldStateAtRunStart == null)
                {
                    return;
                }

                foreach (SuperlativeData superlativeData in superlativeSet.Superlatives)
                {
                    int superlativeAtRunStart = SuperlativeHelper.GetSuperlativeValue(
                        playerHandle,
                        superlativeData,
                        false,
                        worldEngineRo,
                        WorldStateAtRunStart,
                        assetLibrary);

                    int currentSuperlativeVal = SuperlativeHelper.GetSuperlativeValue(
                        playerHandle,
                        superlativeData,
                        false,
                        worldEngineRo,
                        worldStateRo,
                        assetLibrary);

                    if (currentSuperlativeVal > superlativeAtRunStart)
                    {
                        results.Add(superlativeData);
                    }
                }
            }

            /// <summary>
            /// Adds each run-scoped superlative where the given player's value is higher than that
            /// of every other player found in the run. A tie counts as a loss: local 10 against
            /// another player's 10 leaves it out. If the player is the only one found, every
            /// eligible superlative is added. This query does not use the run-start snapshot.
            /// </summary>
            public void GetTeamBestSuperlatives(
                EntityHandle playerHandle,
                SuperlativeSetData superlativeSet,
                WorldEngine.IReadonly worldEngineRo,
                WorldState.IReadonly worldStateRo,
                AssetLibrary assetLibrary,
                List<SuperlativeData> results
            )
            {
                using UsingGenericPoolObject<List<EntityHandle>> playerHandlesPool = GenericPools.GetList(out List<EntityHandle> playerHandles);
                // The list is borrowed from a pool and returned when the using scope ends. It is
                // filled from the live unit combat database, so it holds the players present now.
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldStateRo.GetUnitCombatDBRo(), playerHandles);

                foreach (SuperlativeData superlativeData in superlativeSet.Superlatives)
                {
                    // Superlatives that cannot have a time window are always compared; windowed
                    // ones are compared only when their window is Run.
                    if (superlativeData.CanHaveTimeWindow && superlativeData.TimeWindow != SuperlativeTimeWindowType.Run)
                    {
                        // Time windowed superlatives don't get team cmp sheen
                        continue;
                    }

                    int localPlayerSuperlativeVal = SuperlativeHelper.GetSuperlativeValue(
                        playerHandle,
                        superlativeData,
                        true,
                        worldEngineRo,
                        worldStateRo,
                        assetLibrary);

                    bool isPersonalBest = true;
                    // Skips the player itself, and keeps looping after a loss, so every other
                    // player's value is still computed once the answer is settled.
                    foreach (EntityHandle playerHandleToCheck in playerHandles)
                    {
                        if (playerHandleToCheck == playerHandle)
                        {
                            continue;
                        }

                        int playerRecSuperlativeValue = SuperlativeHelper.GetSuperlativeValue(
                            playerHandleToCheck,
                            superlativeData,
                            true,
                            worldEngineRo,
                            worldStateRo,
                            assetLibrary);

                        if (playerRecSuperlativeValue >= localPlayerSuperlativeVal)
                        {
                            isPersonalBest = false;
                        }
                    }

                    if (isPersonalBest)
                    {
                        results.Add(superlativeData);
                    }
                }
            }

            /// <summary>
            /// Adds each equipped accessory that is mastered in the live state but was not mastered
            /// in the run-start snapshot, so only mastery gained during the run counts. The current
            /// check runs first, so the snapshot check runs only for accessories that are mastered
            /// now.
            /// </summary>
            public void GetVestigesMasteredThisRun(
                EntityHandle playerHandle,
                WorldEngine.IReadonly worldEngineRo,
                WorldState.IReadonly worldStateRo,
                AssetLibrary assetLibrary,
                List<EquipmentData> results
            )
            {
                if (WorldStateAtRunStartRo == null)
                {
                    return;
                }

                // The accessory list is taken from the live state, so an accessory unequipped
                // during the run is not checked even if it was mastered in the run.
                IEnumerable<EquipmentData> equippedAccessories = InventoryDBHelper.GetEquippedAccessories(
                    playerHandle,
                    worldStateRo.GetInventoryDBRo(),
                    worldStateRo.GetEquipmentDBRo(),
                    assetLibrary);

                foreach (EquipmentData equippedAccessory in equippedAccessories)
                {
                    bool isMasteredNow = InventoryDBHelper.IsVestigeMastered(
                        playerHandle,
                        equippedAccessory,
                        worldEngineRo,
                        worldStateRo,
                        assetLibrary);

                    if (isMasteredNow == false)
                    {
                        continue;
                    }

                    bool isMasteredAtRunStart = InventoryDBHelper.IsVestigeMastered(
                        playerHandle,
                        equippedAccessory,
                        worldEngineRo,
                        WorldStateAtRunStartRo,
                        assetLibrary);
                
                    if (isMasteredAtRunStart)
                    {
                        continue;
                    }
                
                    results.Add(equippedAccessory);
                }
            }
        }

        /// <summary>
        /// Replaces any earlier snapshot with a new copy of the current world, without physics. The
        /// snapshot queries return nothing until this has run.
        /// </summary>
        public override void OnEnterState_World(Components comps)
        {
            comps.state.WorldStateAtRunStart = new WorldState();
            comps.worldStateRo.CopyTo(comps.state.WorldStateAtRunStart, WorldState.CopyOptions.DontCopyPhysics);
            // Both baselines are raw stats of the local entity, looked up by string key in the
            // live combat database at the same moment the snapshot is taken.
            comps.state.InitialXp = comps.worldStateRo.GetUnitCombatDBRo()
                .GetRawStat(comps.network.LocalEntityHandleInWorld, "RPXu6D7I");
            comps.state.InitialLevel = comps.worldStateRo.GetUnitCombatDBRo()
                .GetRawStat(comps.network.LocalEntityHandleInWorld, "ggntvzpF");
            // Emptying these lists here limits them to unlocks recorded since this world entry.
            comps.state.UnlockedItems.Clear();
            comps.state.UnlockedAbilities.Clear();
        }

        /// <summary>
        /// Handlers registered here run only when HandleEvents is called in Update, not when an
        /// event is raised.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.state.EventHandlers.Subscribe<EventOnItemUnlocked>(comps.events, HandleOnItemUnlocked);
            comps.state.EventHandlers.Subscribe<EventOnAbilityUnlocked>(comps.events, HandleOnAbilityUnlocked);
            comps.state.EventHandlers.Subscribe<EventOnQuestUpdated>(comps.events, HandleOnQuestUpdated);
        }

        /// <summary>
        /// Removes every subscription made in Initialize from the same event system.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
            comps.state.EventHandlers.UnsubscribeAll(comps.events);
        }

        /// <summary>
        /// Queued events are sent to the handlers here, so recorded unlocks and quest progress
        /// change only during Update.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            comps.state.EventHandlers.HandleEvents(comps.events, comps);
        }

        /// <summary>
        /// Adds with no duplicate check, so an item unlocked twice by the local entity appears
        /// twice in the list.
        /// </summary>
        private void HandleOnItemUnlocked(
            EventOnItemUnlocked ev,
            bool wasQueued,
            Components comps
        )
        {
            if (ev.WorldStateChange.SourceEntityHandle != comps.network.LocalEntityHandleInWorld)
            {
                // This is not a unlock from our local entity, skip recording it.
                return;
            }

            comps.state.UnlockedItems.Add(ev.WorldStateChange.EquipmentData);
        }

        /// <summary>
        /// Same local-entity filter as item unlocks; repeated unlocks of one ability are each
        /// added.
        /// </summary>
        private void HandleOnAbilityUnlocked(
            EventOnAbilityUnlocked ev,
            bool wasQueued,
            Components comps
        )
        {
            if (ev.WorldStateChange.SourceEntityHandle != comps.network.LocalEntityHandleInWorld)
            {
                // This is not a unlock from our local entity, skip recording it.
                return;
            }

            comps.state.UnlockedAbilities.Add(ev.WorldStateChange.AbilityData);
        }

        /// <summary>
        /// Keeps one context per quest guid. The first update for a quest adds a context with its
        /// required progress, and later updates pass only the new absolute progress to SetProgress.
        /// For example, updates of 2 and then 5 for one quest leave a single context, last given 5.
        /// </summary>
        private void HandleOnQuestUpdated(
            EventOnQuestUpdated ev,
            bool wasQueued,
            Components comps
        )
        {
            if (ev.WorldStateChange.EntityHandle != comps.network.LocalEntityHandleInWorld)
            {
                // This is not a quest update from our local entity, skip recording it.
                return;
            }

            int newProgress = ev.WorldStateChange.AbsoluteProgress;
            int requiredProgress = ev.WorldStateChange.RequiredProgress;
            string questDataGuid = ev.WorldStateChange.QuestData.Guid;

            // FindIndex returns -1 when no context has this guid, which chooses the add branch.
            int index =
                comps.state.RunQuestContexts.FindIndex(q => q.GetQuestGuid() == questDataGuid);
            if (index == -1)
            {
                comps.state.RunQuestContexts.Add(new RunQuestContext(questDataGuid, newProgress, requiredProgress));
            }
            else
            {
                comps.state.RunQuestContexts[index].SetProgress(newProgress);
            }
        }
    }
}
