/*
 * Carries a client-sent cheat that drives one quest to completion for a player, and converts it to
 * and from a FlatBuffers table. Resolve starts the quest when it is not active and may be
 * accepted. It then raises every unfinished sub-objective to the progress required for the world's
 * maximum player count. Last, it runs the general quest progress update, flags the player's quest
 * changes for evaluation and queues a player-record-updated change. The nested struct reads the
 * handle and quest guid lazily, and UnPack and Pack copy them to and from the command's private
 * fields.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandCheatCompleteQuest : WorldCommand
    {
        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        private string questGuid = string.Empty;

        public WorldCommandCheatCompleteQuest()
        { }

        /// <summary>
        /// Only the guid is stored; whether it names quest data is checked in Resolve.
        /// </summary>
        public WorldCommandCheatCompleteQuest( EntityHandle setPlayerHandle, string setQuestGuid )
        {
            Log.Assert( LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid" );
            Log.Assert( LogGroups.Gameplay, !string.IsNullOrEmpty( setQuestGuid ), "Expected setQuestGuid to be valid" );

            this.playerHandle = setPlayerHandle;
            this.questGuid = setQuestGuid;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatCompleteQuest;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve( WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            QuestDB questDB = worldState.GetQuestDB();
            // Required progress is taken for the maximum player count set in world generation, not
            // for the number of players present, so the target depends on that configured count.
            int playerCount = worldState.GetWorldGenerationDB().GetMaxPlayerCount();

            // Start the quest if it doesn't already exist
            if ( assetLibrary.TryGetData( questGuid, out SharedSOs.QuestData questData ) )
            {
                // A quest that is already active is not restarted. A quest that cannot be accepted
                // is not started, but the loops below still run if a quest state exists.
                if ( !questDB.IsQuestActive( playerHandle, questGuid ) &&
                     QuestHelper.CanAcceptQuest( playerHandle, questData, worldEngine, worldState, assetLibrary ) )
                {
                    // Failure paths in activating a quest are expected, typically quests
                    // that only activate in specific locations (e.g. biomes, spawns)
                    QuestHelper.StartQuest( playerHandle, questGuid, true, worldEngine, worldState, assetLibrary, worldStateChanges );
                }

                // Go through all objectives and complete them if they are still not complete
                QuestState foundQuest = questDB.FindQuestState( playerHandle, questGuid );

                // A null state leaves nothing to advance, so no sub-objective is touched, but the
                // updates after this block still run.
                if ( foundQuest != null )
                {
                    foreach ( SharedSOs.QuestObjectiveData questObjective in questData.Objectives )
                    {
                        foreach ( SharedSOs.QuestSubObjectiveData questSubObjective in questObjective.SubObjectives )
                        {
                            // Checked again for every sub-objective through the read-only view.
                            // Once the quest is no longer active, the remaining sub-objectives are
                            // skipped instead of the loops being broken.
                            if ( worldState.GetQuestDBRo().IsQuestActive( playerHandle, questGuid ) )
                            {
                                int absoluteProgress = foundQuest.FindAbsoluteProgressForSubObjective( questSubObjective.Id );
                                int requiredProgress = questSubObjective.GetRequiredProgressForPlayerCount( playerCount );

                                // Only unfinished sub-objectives are updated, and each is passed
                                // the required value itself. With progress 3 of 5 the call
                                // receives 5; progress of 5 or more is left alone.
                                if ( absoluteProgress < requiredProgress )
                                {
                                    QuestHelper.UpdateQuestProgressCommand( playerHandle, questGuid, questObjective, 
                                        questSubObjective, requiredProgress, worldEngine, worldState, assetLibrary, worldStateChanges );
                                }
                            }
                        }
                    }
                }
            }

            // Runs whether or not the guid resolved, so an unknown quest guid still triggers the
            // general progress update, the evaluation flag and the record change.
            QuestHelper.UpdateQuestProgress( playerHandle, questDB, worldEngine, worldState, worldStateChanges, assetLibrary );
            questDB.SetShouldEvalQuestChanges( playerHandle );

            // Queued unconditionally at the end of Resolve.
            worldStateChanges.Add( new WorldStateChangePlayerRecordUpdated( playerHandle ) );
        }

        public struct FbWorldCommandCheatCompleteQuest : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer { get { return __p.bb; } }

            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbWorldCommandCheatCompleteQuest GetRootAsFbWorldCommandCheatCompleteQuest( ByteBuffer _bb )
            {
                return GetRootAsFbWorldCommandCheatCompleteQuest( _bb, new FbWorldCommandCheatCompleteQuest() );
            }

            public static FbWorldCommandCheatCompleteQuest GetRootAsFbWorldCommandCheatCompleteQuest( ByteBuffer _bb, FbWorldCommandCheatCompleteQuest obj )
            {
                // Adds the int stored at Position to Position itself to locate the root table.
                return obj.__assign( _bb.GetInt( _bb.Position ) + _bb.Position, _bb );
            }

            public void __init( int _i, ByteBuffer _bb )
            {
                __p = new Table( _i, _bb );
            }

            public FbWorldCommandCheatCompleteQuest __assign( int _i, ByteBuffer _bb )
            {
                __init( _i, _bb );
                return this;
            }

            public EntityHandle.FbEntityHandle? PlayerHandle
            {
                get
                {
                    // Slot 0 at vtable offset 4; returns null when no handle was written.
                    int o = __p.__offset( 4 );
                    if ( o == 0 ) return null;
                    return new EntityHandle.FbEntityHandle().__assign( o + __p.bb_pos, __p.bb );
                }
            }

            public string QuestGuid
            {
                get
                {
                    // Slot 1 at vtable offset 6; returns null when no guid was written.
                    int o = __p.__offset( 6 );
                    return o != 0 ? __p.__string( o + __p.bb_pos ) : null;
                }
            }

            public ArraySegment<byte>? GetQuestGuidBytes()
            {
                return __p.__vector_as_arraysegment( 6 );
            }

            public byte[] GetQuestGuidArray()
            {
                return __p.__vector_as_array<byte>( 6 );
            }

            public static Offset<FbWorldCommandCheatCompleteQuest> CreateFbWorldCommandCheatCompleteQuest( FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle playerHandle = default( EntityHandle ), StringOffset questGuidOffset = default( StringOffset ) )
            {
                // The quest guid string must be built before this call, because strings cannot be
                // created while a table is open; Pack does this first.
                builder.StartTable( 2 );
                AddQuestGuid( builder, questGuidOffset );
                // The handle struct is written inline directly before AddStruct, which the builder
                // requires.
                AddPlayerHandle( builder, EntityHandle.FbEntityHandle.Pack( builder, playerHandle, context ) );
                return EndFbWorldCommandCheatCompleteQuest( builder );
            }

            public static void StartFbWorldCommandCheatCompleteQuest( FlatBufferBuilder builder )
            {
                builder.StartTable( 2 );
            }

            public static void AddPlayerHandle( FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset )
            {
                builder.AddStruct( 0, playerHandleOffset.Value, 0 );
            }

            public static void AddQuestGuid( FlatBufferBuilder builder, StringOffset questGuidOffset )
            {
                // A zero offset matches the default of 0 and is skipped, so Pack with a null guid
                // writes no field and UnPack reads back null.
                builder.AddOffset( 1, questGuidOffset.Value, 0 );
            }

            public static Offset<FbWorldCommandCheatCompleteQuest> EndFbWorldCommandCheatCompleteQuest( FlatBufferBuilder builder )
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatCompleteQuest>( o );
            }

            public WorldCommandCheatCompleteQuest UnPack()
            {
                return UnPackTo( new WorldCommandCheatCompleteQuest() );
            }

            public WorldCommandCheatCompleteQuest UnPackTo( WorldCommandCheatCompleteQuest _o )
            {
                // A missing handle becomes default(EntityHandle) rather than staying
                // InvalidEntity.
                _o.playerHandle = PlayerHandle.HasValue ? PlayerHandle.Value.UnPack() : default( EntityHandle );
                _o.questGuid = QuestGuid;
                return _o;
            }

            public static Offset<FbWorldCommandCheatCompleteQuest> Pack( FlatBufferBuilder builder, WorldCommandCheatCompleteQuest _o, IFlatBufferContext context )
            {
                // A null command produces offset 0 and writes nothing.
                if ( _o == null ) return default( Offset<FbWorldCommandCheatCompleteQuest> );

                StringOffset questGuidOffset = _o.questGuid == null ? default( StringOffset ) : builder.CreateString( _o.questGuid );
                return CreateFbWorldCommandCheatCompleteQuest( builder, context, _o.playerHandle, questGuidOffset );
            }
        }
    }
}
