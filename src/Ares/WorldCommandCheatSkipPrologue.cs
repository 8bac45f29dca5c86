/*
 * Defines a cheat command that a client may send to push a player past the world's intro stage,
 * along with its FlatBuffers table. While the world is at that stage, Resolve runs three other
 * commands in turn: apply quest cheat progress data, set the player class, then win the run. Each
 * nested command goes through the same world engine with the same world state and change set, so
 * their effects end up together. Outside the intro stage Resolve does nothing. Pack and UnPack
 * carry the entity handle as the table's only field.
 */
using LansaLix.SharedDataLoader;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class WorldCommandCheatSkipPrologue : WorldCommand
    {
        /// <summary>
        /// Entity passed to each of the three nested commands. It stays InvalidEntity until a
        /// constructor or UnPackTo sets it.
        /// </summary>
        EntityHandle entityHandle = EntityHandle.InvalidEntity;

        public WorldCommandCheatSkipPrologue()
        {
            // no data
        }

        public WorldCommandCheatSkipPrologue( EntityHandle setEntHandle )
        {
            // An invalid handle is only asserted on and is still stored.
            Log.Assert( LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid" );

            entityHandle = setEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatSkipPrologue;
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
            // The stage check uses the generation database and the global game data. Returning
            // here leaves state and the change set untouched.
            if ( !WorldGenerationHelper.IsCurrentWorldIntroStage( worldState.GetWorldGenerationDBRo(), assetLibrary.GetOrLoadGlobalGameData() ) )
                return;

            // Quest progress and player class are applied first, so they are in place before the
            // win cheat runs its completion check.
            WorldCommandCheatApplyQuestCheatProgressData wcApplyCheatQuestData = new WorldCommandCheatApplyQuestCheatProgressData( entityHandle, "zOjf52F8" );
            worldEngine.ResolveWorldCommand( wcApplyCheatQuestData, worldState, worldStateChanges );

            WorldCommandSetPlayerClass castedPlayerClassAssetData = new WorldCommandSetPlayerClass( entityHandle, "9PefGYIw" );
            worldEngine.ResolveWorldCommand( castedPlayerClassAssetData, worldState, worldStateChanges );

            // The win cheat has its own early exits: hub world, no players in the run, or no stage
            // objective. If one applies, the quest progress and class set above stay applied even
            // though the run is not won.
            WorldCommandCheatWinRun wcCheatWinRun = new WorldCommandCheatWinRun( entityHandle );
            worldEngine.ResolveWorldCommand( wcCheatWinRun, worldState, worldStateChanges );
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage( "ReaderWriter", "RWG010:Forbidden member", Justification = "Flatbuffers" )]
        public struct FbWorldCommandCheatSkipPrologue : IFlatbufferObject
        {
#pragma warning disable ReaderWriter101 // keep the offset for safety. It could be used in the future. IDL can be updated.
            private Table __p;
#pragma warning restore ReaderWriter101 //keep the offset for safety. It could be used in the future. IDL can be updated.

            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatSkipPrologue GetRootAsFbWorldCommandCheatSkipPrologue( ByteBuffer _bb ) { return GetRootAsFbWorldCommandCheatSkipPrologue( _bb, new FbWorldCommandCheatSkipPrologue() ); }
            /// <summary>
            /// Reads the leading 32-bit root offset, measured from Position, to find the start of
            /// the table.
            /// </summary>
            public static FbWorldCommandCheatSkipPrologue GetRootAsFbWorldCommandCheatSkipPrologue( ByteBuffer _bb, FbWorldCommandCheatSkipPrologue obj ) { return ( obj.__assign( _bb.GetInt( _bb.Position ) + _bb.Position, _bb ) ); }

            public void __init( int _i, ByteBuffer _bb ) { __p = new Table( _i, _bb ); }
            public FbWorldCommandCheatSkipPrologue __assign( int _i, ByteBuffer _bb ) { __init( _i, _bb ); return this; }

            /// <summary>
            /// Field 0 sits at vtable slot 4. An offset of 0 means the field was not written, and
            /// null is returned.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset( 4 ); return o != 0 ? (EntityHandle.FbEntityHandle?) ( new EntityHandle.FbEntityHandle() ).__assign( o + __p.bb_pos, __p.bb ) : null; } }

            public static void StartFbWorldCommandCheatSkipPrologue( FlatBufferBuilder builder ) { builder.StartTable( 1 ); }
            /// <summary>
            /// FlatBuffers stores structs inline, so the handle's Pack must run right before this
            /// call while the table is open.
            /// </summary>
            public static void AddEntityHandle( FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset ) { builder.AddStruct( 0, entityHandleOffset.Value, 0 ); }
            public static Offset<FbWorldCommandCheatSkipPrologue> EndFbWorldCommandCheatSkipPrologue( FlatBufferBuilder builder )
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatSkipPrologue>( o );
            }

            public WorldCommandCheatSkipPrologue UnPack()
            {
                var _o = new WorldCommandCheatSkipPrologue();
                this.UnPackTo( _o );
                return _o;
            }

            public WorldCommandCheatSkipPrologue UnPackTo( WorldCommandCheatSkipPrologue _o )
            {
                // A missing field becomes a default-constructed EntityHandle, not InvalidEntity.
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }

            public static Offset<FbWorldCommandCheatSkipPrologue> Pack( FlatBufferBuilder builder, WorldCommandCheatSkipPrologue _o, IFlatBufferContext context )
            {
                // A null command gives the zero offset and no table is started.
                if ( _o == null )
                    return default( Offset<FbWorldCommandCheatSkipPrologue> );

                StartFbWorldCommandCheatSkipPrologue( builder );

                //note this uses FbEntityHandle packing
                AddEntityHandle( builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack( builder, _o.entityHandle, context ) );
                return EndFbWorldCommandCheatSkipPrologue( builder );
            }
        }
    }
}
