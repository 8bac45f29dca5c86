/*
 * Defines a world command that moves one player into a narrative stage, declared as sendable from
 * a client and flagged as a client cheat. The command only stores the player's entity handle;
 * Resolve hands it and the world objects to WorldGenerationHelper.MoveToNarrativeStage. The nested
 * FlatBuffers struct carries that handle as a table with one inline struct field. Pack writes a
 * command into a builder, and GetRoot followed by UnPack rebuilds a command from a buffer.
 */
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandCheatEnterNarrativeStage : WorldCommand
    {
        /// <summary>
        /// Set by the handle constructor or by UnPackTo; the parameterless constructor leaves it at
        /// its default value.
        /// </summary>
        private EntityHandle playerHandle;

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatEnterNarrativeStage;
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
        /// UnPack uses this constructor and then fills playerHandle through UnPackTo.
        /// </summary>
        public WorldCommandCheatEnterNarrativeStage()
        {
        }

        public WorldCommandCheatEnterNarrativeStage(EntityHandle setPlayerHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid.");
            this.playerHandle = setPlayerHandle;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Resolve itself makes no checks, so a default handle from a buffer that lacked the
            // field reaches MoveToNarrativeStage unchanged.
            WorldGenerationHelper.MoveToNarrativeStage(playerHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
        }


        public struct FbWorldCommandCheatEnterNarrativeStage : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatEnterNarrativeStage GetRootAsFbWorldCommandCheatEnterNarrativeStage(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatEnterNarrativeStage(_bb, new FbWorldCommandCheatEnterNarrativeStage()); }
            /// <summary>
            /// The buffer starts with an int offset relative to Position; adding Position gives the
            /// table's absolute index, e.g. Position 0 and stored value 12 put the table at 12.
            /// </summary>
            public static FbWorldCommandCheatEnterNarrativeStage GetRootAsFbWorldCommandCheatEnterNarrativeStage(ByteBuffer _bb, FbWorldCommandCheatEnterNarrativeStage obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatEnterNarrativeStage __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? PlayerHandle {
                get {
                    // Vtable slot 4 is field 0; __offset returns 0 when the field was not written,
                    // which yields null.
                    int o = __p.__offset(4);
                    return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }
            public static void StartFbWorldCommandCheatEnterNarrativeStage(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            public static Offset<WorldCommandCheatEnterNarrativeStage.FbWorldCommandCheatEnterNarrativeStage> EndFbWorldCommandCheatEnterNarrativeStage(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatEnterNarrativeStage.FbWorldCommandCheatEnterNarrativeStage>(o);
            }
            public WorldCommandCheatEnterNarrativeStage UnPack()
            {
                WorldCommandCheatEnterNarrativeStage _o = new WorldCommandCheatEnterNarrativeStage();
                return this.UnPackTo(_o);
            }
            public WorldCommandCheatEnterNarrativeStage UnPackTo(WorldCommandCheatEnterNarrativeStage _o)
            {
                // A missing handle becomes a default EntityHandle rather than an error.
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }

            public static Offset<WorldCommandCheatEnterNarrativeStage.FbWorldCommandCheatEnterNarrativeStage> Pack(FlatBufferBuilder builder, WorldCommandCheatEnterNarrativeStage _o, IFlatBufferContext context)
            {
                // A null command writes nothing and returns offset 0.
                if (_o == null)
                    return default(Offset<WorldCommandCheatEnterNarrativeStage.FbWorldCommandCheatEnterNarrativeStage>);
                StartFbWorldCommandCheatEnterNarrativeStage(builder);
                // Packing the handle inside this call writes the struct inline between StartTable
                // and EndTable, as FlatBuffers requires for struct fields.
                AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerHandle, context));
                return EndFbWorldCommandCheatEnterNarrativeStage(builder);
            }
        }
    }
}
