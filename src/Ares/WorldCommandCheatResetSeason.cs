/*
 * Builds a world command that, when resolved, passes one entity handle with the world state and
 * change list to SeasonHelper.CheatForceSeasonReset and does no other work itself. The handle
 * comes either from the validating constructor or from the nested FlatBuffers table, whose UnPack
 * fills a parameterless instance and whose Pack writes the handle into a one-field table. The
 * command reports itself as sendable from a client and as a client cheat.
 */
using FlatBuffers;
using LansaLix;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandCheatResetSeason : WorldCommand
    {
        /// <summary>
        /// Starts as InvalidEntity; only the handle constructor or UnPackTo replaces it.
        /// </summary>
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;

        public WorldCommandCheatResetSeason()
        {
        }

        public WorldCommandCheatResetSeason(EntityHandle setEntHandle)
        {
            // The validity check runs only on this path; an instance filled by UnPackTo keeps
            // whatever handle the buffer supplied.
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            entityHandle = setEntHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatResetSeason;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }
        
        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // All of the work, including every state edit and change record, is delegated to the
            // helper; the engine and asset library arguments are not passed on.
            SeasonHelper.CheatForceSeasonReset(entityHandle, worldState, worldStateChanges);
        }

        public struct FbWorldCommandCheatResetSeason : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatResetSeason GetRootAsFbWorldCommandCheatResetSeason(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatResetSeason(_bb, new FbWorldCommandCheatResetSeason()); }
            /// <summary>
            /// The root table's position is the relative offset stored at the buffer's Position
            /// plus that Position, so a stored 8 at Position 4 gives byte 12.
            /// </summary>
            public static FbWorldCommandCheatResetSeason GetRootAsFbWorldCommandCheatResetSeason(ByteBuffer _bb, FbWorldCommandCheatResetSeason obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatResetSeason __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Reads field slot 0 (vtable offset 4); a zero result from __offset means the field is
            /// absent, and null is returned.
            /// </summary>
            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
 
            public static void StartFbWorldCommandCheatResetSeason(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatResetSeason> EndFbWorldCommandCheatResetSeason(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatResetSeason>(o);
            }
            public WorldCommandCheatResetSeason UnPack()
            {
                WorldCommandCheatResetSeason __o = new WorldCommandCheatResetSeason();
                return UnPackTo(__o);
            }
            public WorldCommandCheatResetSeason UnPackTo(WorldCommandCheatResetSeason _o)
            {
                // An absent handle is replaced by a default-constructed EntityHandle, which
                // differs from the InvalidEntity used as the field's initial value.
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }
            
            public static Offset<FbWorldCommandCheatResetSeason> Pack(FlatBufferBuilder builder, WorldCommandCheatResetSeason _o, IFlatBufferContext context)
            {
                // A null command produces the default offset without opening a table.
                if (_o == null) return default(Offset<FbWorldCommandCheatResetSeason>);
                StartFbWorldCommandCheatResetSeason(builder);
                // The handle struct is serialized inline inside the open table, which FlatBuffers
                // requires, and is stored in slot 0.
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.entityHandle, context));
                return EndFbWorldCommandCheatResetSeason(builder);
            }
        }
    }
}
