/*
 * Cheat command a client may send: it throws away a player's current daily quests and rolls a
 * fresh set for a given day. Resolve first removes every active daily quest and resets the
 * completion player records of every registry daily quest. It then fires the player-record update
 * trigger and takes the two sections of the daily quest set, filtering each to quests the player
 * can accept. From each section it starts up to a configured number through ShuffleDailiesInList.
 * Both rolls draw from the shared world RNG, whose state is saved before and restored after, with
 * a reset to the day value between the solo and multiplayer rolls. The nested struct serializes
 * the player handle and the day.
 */
using System.Collections.Generic;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /*
     * Resets all of the current daily quests meant for this day and replaces them with a new set.
     */
    public class WorldCommandShuffleDailyQuests : WorldCommand
    {
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandShuffleDailyQuests;
        }
        
        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Together with CanBeSentFromClient returning true, this lets a client issue the command
        /// while it is reported as a cheat.
        /// </summary>
        public override bool IsCheatFromClient()
        {
            return true;
        }

        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Written to questDB as the day the dailies were last refreshed, and passed to rng.Reset
        /// before the multiplayer picks.
        /// </summary>
        private int          currentDay;

        public WorldCommandShuffleDailyQuests()
        {
        }

        /// <summary>
        /// The handle is stored without a validity check.
        /// </summary>
        public WorldCommandShuffleDailyQuests(EntityHandle setPlayerHandle, int setCurrentDay)
        {
            playerHandle = setPlayerHandle;
            currentDay = setCurrentDay;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            QuestDB questDB = worldState.GetQuestDB();
            RNG rng = worldState.GetRNG();
            

            QuestRegistry questDataRegistry = assetLibrary.GetQuestRegistry();
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // Captured before any random draw here so that RestoreState at the end can put the
            // shared RNG back to this point.
            uint saveState = rng.GetState();

            //
            // Go through my current dailies and reset them
            //
            ClearCurrentDailyQuests(worldEngine, worldState, assetLibrary, worldStateChanges);

            // Update the player with our new day.
            InteractableHelper.HandlePlayerRecordUpdateTrigger(playerHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(playerHandle));

            //
            // OK.  I have no active dailies anymore.  Time to find the set and roll 3 new.
            //
            using (GenericPools.GetList(out List<QuestData> availableSoloDailies))
            using (GenericPools.GetList(out List<QuestData> availableMultiplayerDailies))
            {
                QuestSetData dailyQuestSetData = globalGameData.GetDailyQuestSetData();
                // Exactly two sections are required: index 0 for solo and index 1 for multiplayer.
                // Any other count logs and returns with the old dailies already cleared and no new
                // ones started.
                if (dailyQuestSetData.Sections.Count != 2)
                {
                    Log.Error(LogGroups.Gameplay, "The daily quest set must have 2 sections - the first for standard dailies, the 2nd for multiplayer-styled dailies.");
                    return;
                }

                // First Quest Section is things like "Slay Monsters in an Expedition"
                QuestSetSection soloQuestSetSection = dailyQuestSetData.Sections[0];
                // Copies the section's quests into the pooled list, so the filtering and removal
                // below leave the section's own Quests collection untouched.
                availableSoloDailies.AddRange(soloQuestSetSection.Quests);

                // 2nd Quest Section is things like "Attune to a Shrine with a Party Member"
                QuestSetSection multiplayerQuestSetSection = dailyQuestSetData.Sections[1];
                availableMultiplayerDailies.AddRange(multiplayerQuestSetSection.Quests);

                // Filter out anything that we're not allowed to take.
                availableSoloDailies.RemoveAll(i => QuestHelper.CanAcceptQuestFromInteractable(playerHandle, EntityHandle.InvalidEntity, i, worldEngine, worldState, assetLibrary)==false);
                // A quest stays only if CanAcceptQuestFromInteractable returns true when asked
                // with InvalidEntity as the interactable.
                availableMultiplayerDailies.RemoveAll(i => QuestHelper.CanAcceptQuestFromInteractable(playerHandle, EntityHandle.InvalidEntity, i, worldEngine, worldState, assetLibrary)==false);

                //
                //  Shuffle the available daily quests.
                //
                ShuffleDailiesInList(availableSoloDailies, assetLibrary.GetOrLoadGlobalGameData().GetNumDailyQuestsPerDay(), worldEngine, worldState, assetLibrary, worldStateChanges);

                // Resetting with currentDay before the multiplayer picks ties those draws to the
                // day value instead of to the solo draws made just before.
                rng.Reset(currentDay);
                ShuffleDailiesInList(availableMultiplayerDailies, assetLibrary.GetOrLoadGlobalGameData().GetNumMultiplayerDayQuestsPerDay(), worldEngine, worldState, assetLibrary, worldStateChanges);

                //
                // Done!  Record that we did this today.
                //
                questDB.SetDailyQuestDayLastRefreshed(playerHandle, currentDay);
                // Puts back the state captured at the start, so neither the solo draws nor the day
                // reset leave the shared RNG changed after this command.
                rng.RestoreState(saveState);
            }
        }

        /// <summary>
        /// Removes every active quest flagged Daily from both the player's quest list and tracked
        /// list. It then resets the completion player records of every daily quest in the registry,
        /// whether active or not.
        /// </summary>
        private void ClearCurrentDailyQuests(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            QuestDB questDB = worldState.GetQuestDB();
            
            using (GenericPools.GetList(out List<QuestData> currentActiveQuests))
            {
                // Fills the pooled list with the player's active quests. The removals below change
                // questDB, not this list, so the foreach is not disturbed.
                QuestHelper.GetQuestDataForAllActiveQuests(playerHandle, questDB, worldEngine, worldState, assetLibrary, currentActiveQuests, null, false);
                foreach (QuestData quest in currentActiveQuests)
                {
                    if (quest.Daily)
                    {
                        questDB.RemoveQuest(playerHandle, quest.Guid);
                        // Tracked state is dropped as well, so a removed daily does not stay
                        // tracked.
                        questDB.RemoveTrackedQuest(playerHandle, quest.Guid);
                    }
                }

                // Just in case, let's reset out existing quests BY forcefully loading and resetting out all of our daily quests...  This is for cases where we want to reset
                // all dailies outside of a daily quest completion.
                foreach (QuestData questData in assetLibrary.GetQuestRegistry().GetDailyQuests())
                {
                    foreach (PlayerRecordVariableData record in questData.CompletionPlayerRecords)
                    {
                        PlayerRecordHelper.ResetPlayerRecord(playerHandle, record, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Starts up to numToShuffle quests picked at random from availableDailyQuests, consuming
        /// the list as it goes. Each pick removes that quest and any other quest in the same
        /// mutually exclusive list. Iterations after the list runs empty do nothing. For example,
        /// with numToShuffle 3 and two candidates sharing one exclusive list, the first pick
        /// removes both and only one quest starts.
        /// </summary>
        private void ShuffleDailiesInList(List<QuestData> availableDailyQuests, int numToShuffle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            QuestRegistry questRegistry = assetLibrary.GetQuestRegistry();
            RNG rng = worldState.GetRNG();
            
            //
            // We now have our sections.  Time to actually pick some shit.
            //
            for (int i = 0; i < numToShuffle; ++i)
            {
                // Choose a Random Daily to add / reset
                if (availableDailyQuests.Count > 0)
                {
                    // The index output is discarded. Remove below drops the first entry equal to
                    // the picked quest.
                    QuestData questData = availableDailyQuests.RandomElement(rng, out int _);
                    availableDailyQuests.Remove(questData);

                    // If this quest has any siblings, remove them as well.
                    if (questRegistry.TryGetMutuallyExclusiveQuestListForDailyQuest(questData, out var questList))
                    {
                        // Drops every remaining quest whose exclusive list compares equal with ==
                        // to the picked quest's list. Quests with no such list are kept.
                        availableDailyQuests.RemoveAll(i => questRegistry.TryGetMutuallyExclusiveQuestListForDailyQuest(i, out var otherQuestList) && questList == otherQuestList);
                    }

                    // After the quest is started, ChangeQuestDirty marks it dirty for this player.
                    QuestHelper.StartQuest(playerHandle, questData.Guid, true, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                    QuestHelper.ChangeQuestDirty(playerHandle, questData.Guid, true, worldState, worldStateChanges);
                }
            }
        }
        
        public override string ToString()
        {
            // Only the player handle is printed; the day is not part of the text.
            return $"{nameof(WorldCommandShuffleDailyQuests)}-EntityHandle:{playerHandle}";
        }

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Member Design", "CA1051:VisibleFieldsShouldBeCapitalized")]
        public struct FbWorldCommandShuffleDailyQuests: IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static WorldCommandShuffleDailyQuests.FbWorldCommandShuffleDailyQuests GetRootAsFbWorldCommandShuffleDailyQuests(ByteBuffer _bb) { return GetRootAsFbWorldCommandShuffleDailyQuests(_bb, new WorldCommandShuffleDailyQuests.FbWorldCommandShuffleDailyQuests()); }
            public static WorldCommandShuffleDailyQuests.FbWorldCommandShuffleDailyQuests GetRootAsFbWorldCommandShuffleDailyQuests(ByteBuffer _bb, WorldCommandShuffleDailyQuests.FbWorldCommandShuffleDailyQuests obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb);  }
            public WorldCommandShuffleDailyQuests.FbWorldCommandShuffleDailyQuests __assign(int _i, ByteBuffer _bb) { __init(_i, _bb);  return this; }

            public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Field 1, at vtable slot 6. An absent field reads as 0, the same as a stored day 0.
            /// </summary>
            public int CurrentDay { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            public static Offset<WorldCommandShuffleDailyQuests.FbWorldCommandShuffleDailyQuests> CreateFbWorldCommandShuffleDailyQuests(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle playerHandle = default,
                int currentDay = 0) {
                builder.StartTable(2);
                // The day is added before the handle, and the builder's add order does not change
                // slot numbers. The handle struct is packed inside the open table right before
                // AddStruct, because FlatBuffers writes structs inline.
                AddCurrentDay(builder, currentDay);
                AddPlayerHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
                return EndFbWorldCommandShuffleDailyQuests(builder);
            }

            public static void StartFbWorldCommandShuffleDailyQuests(FlatBufferBuilder builder) {  builder.StartTable(2); }
            public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            /// <summary>
            /// AddInt skips writing when currentDay equals the default 0, which the reader returns
            /// for an absent field anyway.
            /// </summary>
            public static void AddCurrentDay(FlatBufferBuilder builder, int currentDay) { builder.AddInt(1, currentDay, 0); }
            public static Offset<WorldCommandShuffleDailyQuests.FbWorldCommandShuffleDailyQuests> EndFbWorldCommandShuffleDailyQuests(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandShuffleDailyQuests.FbWorldCommandShuffleDailyQuests>(o);
            }
            public WorldCommandShuffleDailyQuests UnPack() {
                var _o = new WorldCommandShuffleDailyQuests();
                return this.UnPackTo(_o);
            }
            /// <summary>
            /// An absent handle becomes new EntityHandle() rather than InvalidEntity, and an absent
            /// day becomes 0.
            /// </summary>
            public WorldCommandShuffleDailyQuests UnPackTo(WorldCommandShuffleDailyQuests _o) { var __this = _o; __this.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();  _o.currentDay = this.CurrentDay;  return _o; }
            public static Offset<WorldCommandShuffleDailyQuests.FbWorldCommandShuffleDailyQuests> Pack(FlatBufferBuilder builder, WorldCommandShuffleDailyQuests _o, IFlatBufferContext context)
            {
                // A null command gives the zero offset, and nothing is written.
                if (_o == null) return default(Offset<WorldCommandShuffleDailyQuests.FbWorldCommandShuffleDailyQuests>);
                return CreateFbWorldCommandShuffleDailyQuests(builder, context, _o.playerHandle, _o.currentDay);
            }
        }
    }
}
