/*
 * Defines a cheat command that a client may send to mark every chunk choice as unlocked in the
 * world generation database and then have WorldGenerationHelper update the chunk choice
 * interactables. It stores the requesting player's entity handle. The nested FlatBuffers struct
 * writes that handle as an inline struct field, so the command can be serialized with Pack and
 * rebuilt with UnPack.
 */
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandCheatUnlockAllChunkChoices : WorldCommand
    {
        /// <summary>
        /// Starts as EntityHandle.InvalidEntity when the command is built without arguments.
        /// </summary>
        private EntityHandle requestingPlayerHandle = EntityHandle.InvalidEntity;

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatUnlockAllChunkChoices;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        public WorldCommandCheatUnlockAllChunkChoices()
        {
        }

        public WorldCommandCheatUnlockAllChunkChoices(EntityHandle setRequestingPlayerHandle)
        {
            requestingPlayerHandle = setRequestingPlayerHandle;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            // The flag is written before the helper call, so the database already reports all
            // choices unlocked by the time the helper runs.
            worldState.GetWorldGenerationDB().SetAllChunkChoicesUnlocked(true);

            WorldGenerationHelper.UnlockChunkChoiceInteractablesIfNecessary(worldEngine, worldState, assetLibrary,
                worldStateChanges);
        }

        public struct FbWorldCommandCheatUnlockAllChunkChoices : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatUnlockAllChunkChoices GetRootAsFbWorldCommandCheatUnlockAllChunkChoices(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatUnlockAllChunkChoices(_bb, new FbWorldCommandCheatUnlockAllChunkChoices()); }
            public static FbWorldCommandCheatUnlockAllChunkChoices GetRootAsFbWorldCommandCheatUnlockAllChunkChoices(ByteBuffer _bb, FbWorldCommandCheatUnlockAllChunkChoices obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatUnlockAllChunkChoices __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// The handle is a fixed-size struct stored inline in the table. The accessor therefore
            /// returns a view placed at the field itself instead of following an offset, and it
            /// returns null when the field is absent.
            /// </summary>
            public EntityHandle.FbEntityHandle? RequestingPlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            public static void StartFbWorldCommandCheatUnlockAllChunkChoices(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// Records the struct's current builder offset in slot 0. The call must come right
            /// after the struct is written and while the table is still open.
            /// </summary>
            public static void AddRequestingPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> requestingPlayerHandleOffset) { builder.AddStruct(0, requestingPlayerHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandCheatUnlockAllChunkChoices> EndFbWorldCommandCheatUnlockAllChunkChoices(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatUnlockAllChunkChoices>(o);
            }
            public WorldCommandCheatUnlockAllChunkChoices UnPack() {
                var _o = new WorldCommandCheatUnlockAllChunkChoices();
                this.UnPackTo(_o);
                return _o;
            }
            public WorldCommandCheatUnlockAllChunkChoices UnPackTo(WorldCommandCheatUnlockAllChunkChoices _o) {
                // When the buffer holds no handle, the field becomes default(EntityHandle).
                _o.requestingPlayerHandle = this.RequestingPlayerHandle.HasValue ? this.RequestingPlayerHandle.Value.UnPack() : default(EntityHandle);
                return _o;
            }
            public static Offset<FbWorldCommandCheatUnlockAllChunkChoices> Pack(FlatBufferBuilder builder, WorldCommandCheatUnlockAllChunkChoices _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbWorldCommandCheatUnlockAllChunkChoices>);
                // This table has no Create helper, so Pack opens the table itself. The handle is
                // packed between Start and End because FlatBuffers structs must be written inline
                // just before their field is added.
                StartFbWorldCommandCheatUnlockAllChunkChoices(builder);
                AddRequestingPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.requestingPlayerHandle, context));
                return EndFbWorldCommandCheatUnlockAllChunkChoices(builder);
            }
        }
    }
}
