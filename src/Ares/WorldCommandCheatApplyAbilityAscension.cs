/*
 * Carries a client-sent cheat that ascends one of a player unit's abilities, and converts it to
 * and from a FlatBuffers table for transport. The command holds only a unit handle and the guid of
 * the ascension ability data. Resolve turns the guid back into asset data and lets
 * AbilityAscensionHelper find and ascend a matching ability in use. The nested struct reads fields
 * lazily from a ByteBuffer, UnPack copies them into a fresh command through its private fields,
 * and Pack writes the guid string first and then the table with the handle struct inline.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandCheatApplyAbilityAscension : WorldCommand
    {
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Stored as a guid rather than the asset so it can be written as a FlatBuffers string;
        /// Resolve looks the asset up again from it.
        /// </summary>
        private string abilityAscensionGuid = string.Empty;

        public WorldCommandCheatApplyAbilityAscension()
        { }

        /// <summary>
        /// The ability data must be non-null, because its Guid is read straight away; only that
        /// guid is kept.
        /// </summary>
        public WorldCommandCheatApplyAbilityAscension( EntityHandle setPlayerUnitHandle, SharedSOs.AbilityData setAbilityAscension )
        {
            Log.Assert( LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid" );

            this.playerUnitHandle = setPlayerUnitHandle;
            this.abilityAscensionGuid = setAbilityAscension.Guid;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatApplyAbilityAscension;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        /// <summary>
        /// Does nothing if the guid has no AbilityData in the asset library, or if no ability in
        /// use on the unit supports this ascension. The two checks short-circuit left to right, so
        /// the search runs only after the lookup succeeds. No error is logged on either failure.
        /// </summary>
        public override void Resolve( WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            AbilityDB abilityDb = worldState.GetAbilityDB();

            if ( assetLibrary.TryGetData( abilityAscensionGuid, out SharedSOs.AbilityData abilityAscensionData )
                 && AbilityAscensionHelper.TryFindAbilityInUseThatSupportsAscension( playerUnitHandle, abilityAscensionData, abilityDb, assetLibrary, out WorldHandle.Handle<WorldHandle.AbilityInUse> abilityInUse ) )
            {
                // EntityHandle.InvalidEntity is passed for the second entity argument, and the
                // found ability in use is passed along with the resolved ascension data.
                AbilityAscensionHelper.AscendAbility( playerUnitHandle, EntityHandle.InvalidEntity, abilityInUse, abilityAscensionData, worldEngine, worldState, assetLibrary, worldStateChanges );
            }
        }

        public struct FbWorldCommandCheatApplyAbilityAscension : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer { get { return __p.bb; } }

            public static void ValidateVersion()
            {
                // Calling this constant method ties the code to the FlatBuffers runtime version it
                // names; it does no other work at run time.
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbWorldCommandCheatApplyAbilityAscension GetRootAsFbWorldCommandCheatApplyAbilityAscension( ByteBuffer _bb )
            {
                return GetRootAsFbWorldCommandCheatApplyAbilityAscension( _bb, new FbWorldCommandCheatApplyAbilityAscension() );
            }

            public static FbWorldCommandCheatApplyAbilityAscension GetRootAsFbWorldCommandCheatApplyAbilityAscension( ByteBuffer _bb, FbWorldCommandCheatApplyAbilityAscension obj )
            {
                // The first int at the buffer's position is the offset from that position to the
                // root table, so the table starts at that value plus Position.
                return obj.__assign( _bb.GetInt( _bb.Position ) + _bb.Position, _bb );
            }

            public void __init( int _i, ByteBuffer _bb )
            {
                __p = new Table( _i, _bb );
            }

            public FbWorldCommandCheatApplyAbilityAscension __assign( int _i, ByteBuffer _bb )
            {
                __init( _i, _bb );
                return this;
            }

            public EntityHandle.FbEntityHandle? PlayerUnitHandle
            {
                get
                {
                    // Vtable offset 4 is field slot 0, the handle. __offset returns 0 when the
                    // field was never written, and that case yields null.
                    int o = __p.__offset( 4 );
                    if ( o == 0 ) return null;
                    return new EntityHandle.FbEntityHandle().__assign( o + __p.bb_pos, __p.bb );
                }
            }

            public string AbilityAscensionGuid
            {
                get
                {
                    // Vtable offset 6 is slot 1, the guid string; an absent field reads back as
                    // null, not as an empty string.
                    int o = __p.__offset( 6 );
                    return o != 0 ? __p.__string( o + __p.bb_pos ) : null;
                }
            }

            public ArraySegment<byte>? GetAbilityAscensionGuidBytes()
            {
                return __p.__vector_as_arraysegment( 6 );
            }

            public byte[] GetAbilityAscensionGuidArray()
            {
                return __p.__vector_as_array<byte>( 6 );
            }

            public static Offset<FbWorldCommandCheatApplyAbilityAscension> CreateFbWorldCommandCheatApplyAbilityAscension( FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle playerUnitHandle = default( EntityHandle ), StringOffset abilityAscensionGuidOffset = default( StringOffset ) )
            {
                // Two slots are reserved. The string offset must already exist, because
                // FlatBuffers does not allow strings to be created while a table is open; this is
                // why Pack creates it before calling here.
                builder.StartTable( 2 );
                AddAbilityAscensionGuid( builder, abilityAscensionGuidOffset );
                // The handle struct is packed inline as the argument, so it is written immediately
                // before AddStruct, which the builder requires for structs.
                AddPlayerUnitHandle( builder, EntityHandle.FbEntityHandle.Pack( builder, playerUnitHandle, context ) );
                return EndFbWorldCommandCheatApplyAbilityAscension( builder );
            }

            public static void StartFbWorldCommandCheatApplyAbilityAscension( FlatBufferBuilder builder )
            {
                builder.StartTable( 2 );
            }

            public static void AddPlayerUnitHandle( FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset )
            {
                builder.AddStruct( 0, playerUnitHandleOffset.Value, 0 );
            }

            public static void AddAbilityAscensionGuid( FlatBufferBuilder builder, StringOffset abilityAscensionGuidOffset )
            {
                // With a default of 0, a zero StringOffset is not written, so a null guid leaves
                // the field absent.
                builder.AddOffset( 1, abilityAscensionGuidOffset.Value, 0 );
            }

            public static Offset<FbWorldCommandCheatApplyAbilityAscension> EndFbWorldCommandCheatApplyAbilityAscension( FlatBufferBuilder builder )
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatApplyAbilityAscension>( o );
            }

            public WorldCommandCheatApplyAbilityAscension UnPack()
            {
                return UnPackTo( new WorldCommandCheatApplyAbilityAscension() );
            }

            public WorldCommandCheatApplyAbilityAscension UnPackTo( WorldCommandCheatApplyAbilityAscension _o )
            {
                // Assigns unconditionally, so a missing handle becomes default(EntityHandle)
                // instead of keeping the InvalidEntity that the field starts with.
                _o.playerUnitHandle = PlayerUnitHandle.HasValue ? PlayerUnitHandle.Value.UnPack() : default( EntityHandle );
                _o.abilityAscensionGuid = AbilityAscensionGuid;
                return _o;
            }

            public static Offset<FbWorldCommandCheatApplyAbilityAscension> Pack( FlatBufferBuilder builder, WorldCommandCheatApplyAbilityAscension _o, IFlatBufferContext context )
            {
                // A null command yields an offset of 0 without writing anything to the builder.
                if ( _o == null ) return default( Offset<FbWorldCommandCheatApplyAbilityAscension> );

                StringOffset abilityAscensionGuidOffset = _o.abilityAscensionGuid == null ? default( StringOffset ) : builder.CreateString( _o.abilityAscensionGuid );
                return CreateFbWorldCommandCheatApplyAbilityAscension( builder, context, _o.playerUnitHandle, abilityAscensionGuidOffset );
            }
        }
    }
}
