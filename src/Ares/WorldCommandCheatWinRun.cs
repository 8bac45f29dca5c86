/*
 * Defines a cheat command that a client may send to finish the current stage objective and then
 * check for run completion, along with its FlatBuffers table. Resolve bails out in a hub world,
 * when no players are found in the run, or when the stage has no objective. Otherwise it flags the
 * stage record as cheat-won, adds every record each sub-objective requires on behalf of the first
 * player found, and asks the engine whether the run is complete. A pooled list holds the player
 * handles for the duration of the call.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class WorldCommandCheatWinRun : WorldCommand
    {
        /// <summary>
        /// Handle that Pack writes and UnPackTo restores. Resolve credits the records to the first
        /// player found in the run.
        /// </summary>
        EntityHandle entityHandle     = EntityHandle.InvalidEntity;

        public WorldCommandCheatWinRun()
        {
            // no data
        }

        public WorldCommandCheatWinRun( EntityHandle setEntHandle )
        {
            // An invalid handle is only asserted on and is still stored.
            Log.Assert( LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid" );

            entityHandle = setEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatWinRun;
        }

        /// <summary>
        /// This and IsCheatFromClient both return true, so clients may send the command and it
        /// counts as a cheat.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve( WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            UnitCombatDB.IReadonly combatDbRo = worldState.GetUnitCombatDBRo();
            WorldGenerationDB.IReadonly genDbRo = worldState.GetWorldGenerationDBRo();
            // Writable, because the cheat-win flag is set on it. The other two databases are only
            // read.
            StageRecordDB stageRecordDb = worldState.GetStageRecordDB();

            // The hub check comes first, so nothing else is looked up or changed in a hub world.
            bool isWorldHub = WorldGenerationHelper.IsCurrentWorldHub( genDbRo );
            if ( isWorldHub )
            {
                //You cannot win the run when in a hub world
                return;
            }

            using UsingGenericPoolObject<List<EntityHandle>> playerEntitiesUsingHandle = GenericPools.GetList<EntityHandle>( out List<EntityHandle> playerEntitiesSet );
            // Fills the pooled list with the players in the run, found through the combat
            // database. The list goes back to the pool when Resolve exits, including on the early
            // returns.
            PlayerRecordHelper.FindEntityHandlesForPlayersInRun( combatDbRo, playerEntitiesSet );
            if ( playerEntitiesSet.Count == 0 )
            {
                //Avoid cheat hacking by winning the run in-progress
                return;
            }

            // Objective of the current stage, looked up through the asset library. It is null when
            // the stage has nothing to complete.
            LansaLix.Ares.SharedSOs.WorldGen.StageObjective currentStageObjective = genDbRo.GetStageObjective( assetLibrary );
            if ( currentStageObjective == null )
            {
                //no objective to finish
                return;
            }

            // Set only after all three checks pass, and before any record is added. The flag is
            // therefore already in place when the records and the completion check run.
            stageRecordDb.SetCheatWinRun( true );

            // Each sub-objective is recorded as many times as its Count. For example, Counts of 3
            // and 1 give 4 AddStageRecord calls, and a Count of 0 adds none.
            foreach ( LansaLix.Ares.SharedSOs.WorldGen.StageSubObjective subObjective in currentStageObjective.SubObjectives )
            {
                for ( int i = 0; i < subObjective.Count; i++ )
                {
                    // Every record goes to the first player in the list, at a zero position, for
                    // that sub-objective's stage record variable.
                    StageRecordHelper.AddStageRecord( playerEntitiesSet[0], subObjective.StageRecordVariable, FixedPointy.FixVec2.Zero, worldEngine, worldState, assetLibrary, worldStateChanges );
                }
            }
            // Runs once, after all records are added, so completion is judged on the fully
            // recorded objective.
            WorldEngineHelper.CheckForRunCompletion( worldEngine, worldState, assetLibrary, worldStateChanges );
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage( "ReaderWriter", "RWG010:Forbidden member", Justification = "Flatbuffers" )]
        public struct FbWorldCommandCheatWinRun : IFlatbufferObject
        {
#pragma warning disable ReaderWriter101 // keep the offset for safety. It could be used in the future. IDL can be updated.
            private Table __p;
#pragma warning restore ReaderWriter101 //keep the offset for safety. It could be used in the future. IDL can be updated.

            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatWinRun GetRootAsFbWorldCommandCheatWinRun( ByteBuffer _bb ) { return GetRootAsFbWorldCommandCheatWinRun( _bb, new FbWorldCommandCheatWinRun() ); }
            /// <summary>
            /// Reads the leading 32-bit root offset, measured from Position, and views the table
            /// found there.
            /// </summary>
            public static FbWorldCommandCheatWinRun GetRootAsFbWorldCommandCheatWinRun( ByteBuffer _bb, FbWorldCommandCheatWinRun obj ) { return ( obj.__assign( _bb.GetInt( _bb.Position ) + _bb.Position, _bb ) ); }

            public void __init( int _i, ByteBuffer _bb ) { __p = new Table( _i, _bb ); }
            public FbWorldCommandCheatWinRun __assign( int _i, ByteBuffer _bb ) { __init( _i, _bb ); return this; }

            /// <summary>
            /// Field 0 sits at vtable slot 4. An offset of 0 means the field was not written, and
            /// null is returned.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset( 4 ); return o != 0 ? (EntityHandle.FbEntityHandle?) ( new EntityHandle.FbEntityHandle() ).__assign( o + __p.bb_pos, __p.bb ) : null; } }

            public static void StartFbWorldCommandCheatWinRun( FlatBufferBuilder builder ) { builder.StartTable( 1 ); }
            /// <summary>
            /// FlatBuffers stores structs inline, so the handle must be packed immediately before
            /// this call, inside the open table.
            /// </summary>
            public static void AddEntityHandle( FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset ) { builder.AddStruct( 0, entityHandleOffset.Value, 0 ); }
            public static Offset<FbWorldCommandCheatWinRun> EndFbWorldCommandCheatWinRun( FlatBufferBuilder builder )
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatWinRun>( o );
            }

            public WorldCommandCheatWinRun UnPack()
            {
                var _o = new WorldCommandCheatWinRun();
                this.UnPackTo( _o );
                return _o;
            }

            public WorldCommandCheatWinRun UnPackTo( WorldCommandCheatWinRun _o )
            {
                // A missing field becomes a default-constructed EntityHandle, not InvalidEntity.
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }

            public static Offset<FbWorldCommandCheatWinRun> Pack( FlatBufferBuilder builder, WorldCommandCheatWinRun _o, IFlatBufferContext context )
            {
                // A null command returns the zero offset without starting a table.
                if ( _o == null )
                    return default( Offset<FbWorldCommandCheatWinRun> );

                StartFbWorldCommandCheatWinRun( builder );

                //Note this uses FbEntityHandle packing
                AddEntityHandle( builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack( builder, _o.entityHandle, context ) );
                return EndFbWorldCommandCheatWinRun( builder );
            }
        }
    }
}
