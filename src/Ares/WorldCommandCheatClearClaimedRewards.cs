/*
 * Defines a cheat command that a client may send to clear the season rewards an entity has
 * claimed, along with the FlatBuffers table that carries the command over the wire. A command is
 * either built from a valid entity handle or created empty and then filled by UnPack. Pack writes
 * the handle as the table's only field, and UnPack reads it back. Resolve hands the stored handle
 * to the world state's season database, which does the clearing.
 */
using FixedPointy;
using LansaLix.SharedDataLoader;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class WorldCommandCheatClearClaimedRewards : WorldCommand
    {
        /// <summary>
        /// Entity whose claimed rewards are cleared. It stays InvalidEntity until a constructor or
        /// UnPackTo sets it.
        /// </summary>
        EntityHandle entityHandle = EntityHandle.InvalidEntity;

        /// <summary>
        /// Empty constructor used by UnPack, which fills entityHandle right after.
        /// </summary>
        public WorldCommandCheatClearClaimedRewards()
        {
            // no data
        }

        public WorldCommandCheatClearClaimedRewards( EntityHandle setEntHandle )
        {
            // An invalid handle only trips the assert, and the value is still stored.
            Log.Assert( LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid" );
            entityHandle = setEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatClearClaimedRewards;
        }

        /// <summary>
        /// This and IsCheatFromClient both return true, so clients may send this command and it
        /// counts as a cheat when they do.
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
            // Takes the writable season database rather than a read-only view, because the clear
            // changes it. worldStateChanges is not written here.
            SeasonDB seasonDb = worldState.GetSeasonDB();
            seasonDb.CheatClearClaimedSeasonRewards( entityHandle );
        }
        
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "ReaderWriter", "RWG010:Forbidden member", Justification = "Flatbuffers" )]
        public struct FbWorldCommandCheatClearClaimedRewards : IFlatbufferObject
        {
#pragma warning disable ReaderWriter101 // keep the offset for safety. It could be used in the future. IDL can be updated.
            private Table __p;
#pragma warning restore ReaderWriter101 //keep the offset for safety. It could be used in the future. IDL can be updated.

            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatClearClaimedRewards GetRootAsFbWorldCommandCheatClearClaimedRewards( ByteBuffer _bb ) { return GetRootAsFbWorldCommandCheatClearClaimedRewards( _bb, new FbWorldCommandCheatClearClaimedRewards() ); }
            /// <summary>
            /// The buffer starts with a 32-bit offset to the root table, measured from the current
            /// Position. The table therefore begins at that offset plus Position.
            /// </summary>
            public static FbWorldCommandCheatClearClaimedRewards GetRootAsFbWorldCommandCheatClearClaimedRewards( ByteBuffer _bb, FbWorldCommandCheatClearClaimedRewards obj ) { return ( obj.__assign( _bb.GetInt( _bb.Position ) + _bb.Position, _bb ) ); }

            public void __init( int _i, ByteBuffer _bb ) { __p = new Table( _i, _bb ); }
            public FbWorldCommandCheatClearClaimedRewards __assign( int _i, ByteBuffer _bb ) { __init( _i, _bb ); return this; }

            /// <summary>
            /// Slot 4 in the vtable is field 0. __offset returns 0 when the field was left out, and
            /// that yields null instead of a struct view.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset( 4 ); return o != 0 ? (EntityHandle.FbEntityHandle?) ( new EntityHandle.FbEntityHandle() ).__assign( o + __p.bb_pos, __p.bb ) : null; } }

            public static void StartFbWorldCommandCheatClearClaimedRewards( FlatBufferBuilder builder ) { builder.StartTable( 1 ); }
            /// <summary>
            /// FlatBuffers stores structs inline, so the struct's Pack must run immediately before
            /// this call, while the table is open.
            /// </summary>
            public static void AddEntityHandle( FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset ) { builder.AddStruct( 0, entityHandleOffset.Value, 0 ); }
            public static Offset<FbWorldCommandCheatClearClaimedRewards> EndFbWorldCommandCheatClearClaimedRewards( FlatBufferBuilder builder )
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatClearClaimedRewards>( o );
            }

            public WorldCommandCheatClearClaimedRewards UnPack()
            {
                var _o = new WorldCommandCheatClearClaimedRewards();
                this.UnPackTo( _o );
                return _o;
            }

            public WorldCommandCheatClearClaimedRewards UnPackTo( WorldCommandCheatClearClaimedRewards _o )
            {
                // A missing field becomes a default-constructed EntityHandle, not InvalidEntity.
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }

            public static Offset<FbWorldCommandCheatClearClaimedRewards> Pack( FlatBufferBuilder builder, WorldCommandCheatClearClaimedRewards _o, IFlatBufferContext context )
            {
                // A null command yields the zero offset and no table is started.
                if ( _o == null )
                    return default( Offset<FbWorldCommandCheatClearClaimedRewards> );

                StartFbWorldCommandCheatClearClaimedRewards( builder );

                //note this uses FbEntityHandle packing
                AddEntityHandle( builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack( builder, _o.entityHandle, context ) );
                return EndFbWorldCommandCheatClearClaimedRewards( builder );
            }
        }
    }
}
