/*
 * Defines a client-sendable cheat command that jumps the current run straight to its villain's
 * stage, together with the FlatBuffers table that carries it over the wire. A sender builds it
 * with a valid player handle, and Pack writes that handle as the table's only field. On the
 * receiving side, UnPack rebuilds the command so the engine can call Resolve. Resolve reads only
 * the world-generation database and the asset library to find the target stage, then hands the
 * switch to WorldGenerationHelper.ChangeStage.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Debug command that moves the party straight to the stage of the run's villain. It may be
    /// sent from a client and is flagged as a cheat.
    /// </summary>
    public class WorldCommandCheatAdvanceToVillain : WorldCommand
    {
        /// <summary>
        /// Starts invalid, so a command made with the parameterless constructor (which UnPack uses)
        /// has no player until the buffer supplies one.
        /// </summary>
        private EntityHandle playerHandle = EntityHandle.InvalidEntity;

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatAdvanceToVillain;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        public WorldCommandCheatAdvanceToVillain()
        {
        }

        /// <summary>
        /// Requires a valid handle, which Log.Assert checks before the handle is stored.
        /// </summary>
        public WorldCommandCheatAdvanceToVillain(EntityHandle setPlayerHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid.");
            this.playerHandle = setPlayerHandle;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB.IReadonly genDbRo = worldState.GetWorldGenerationDBRo();
            // Does nothing in the hub or when the current stage is already the villain encounter,
            // so repeating the cheat does not transition again once the villain is reached.
            if (WorldGenerationHelper.IsCurrentWorldHub(genDbRo) || genDbRo.IsCurrentStageVillainEncounter(assetLibrary))
            {
                return;
            }

            string villainGuid = genDbRo.GetVillainGuid();
            // Each condition guards the next. An empty guid, a guid with no VillainData asset, or
            // villain data with no Stage all leave the world unchanged and report no error.
            if (!string.IsNullOrEmpty(villainGuid) && assetLibrary.TryGetData(villainGuid, out VillainData villainData) && villainData.Stage != null)
            {
                // The third argument is the slot that WorldCommandCheatWinBook fills with the next
                // stage's mutator guid; here it is an empty string, so no mutator guid is given.
                WorldGenerationHelper.ChangeStage(true, villainData.Stage.Guid, string.Empty, 0, 0, 0, 0, false, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// A view over a serialized command that holds only a table position inside the buffer.
        /// Every read goes straight to the bytes, so the buffer must stay unchanged while the view
        /// is in use.
        /// </summary>
        public struct FbWorldCommandCheatAdvanceToVillain : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            /// <summary>
            /// Only calls the library's version marker, so this fails to compile against a
            /// FlatBuffers runtime that lacks that marker.
            /// </summary>
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatAdvanceToVillain GetRootAsFbWorldCommandCheatAdvanceToVillain(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatAdvanceToVillain(_bb, new FbWorldCommandCheatAdvanceToVillain()); }
            /// <summary>
            /// The four bytes at the buffer's current position hold the offset to the root table.
            /// Adding that offset to the position gives the table start.
            /// </summary>
            public static FbWorldCommandCheatAdvanceToVillain GetRootAsFbWorldCommandCheatAdvanceToVillain(ByteBuffer _bb, FbWorldCommandCheatAdvanceToVillain obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatAdvanceToVillain __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Field 0 lives at vtable offset 4. A zero offset means the field was never written,
            /// so the property returns null.
            /// </summary>
            public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            public static void StartFbWorldCommandCheatAdvanceToVillain(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// The handle is a struct stored inline in the table, so Pack must build it immediately
            /// before this call while the table is still open.
            /// </summary>
            public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            public static Offset<WorldCommandCheatAdvanceToVillain.FbWorldCommandCheatAdvanceToVillain> EndFbWorldCommandCheatAdvanceToVillain(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatAdvanceToVillain.FbWorldCommandCheatAdvanceToVillain>(o);
            }
            public WorldCommandCheatAdvanceToVillain UnPack()
            {
                WorldCommandCheatAdvanceToVillain _o = new WorldCommandCheatAdvanceToVillain();
                return this.UnPackTo(_o);
            }
            public WorldCommandCheatAdvanceToVillain UnPackTo(WorldCommandCheatAdvanceToVillain _o)
            {
                // An absent handle field unpacks to a default-constructed EntityHandle.
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }

            public static Offset<WorldCommandCheatAdvanceToVillain.FbWorldCommandCheatAdvanceToVillain> Pack(FlatBufferBuilder builder, WorldCommandCheatAdvanceToVillain _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset and writes nothing.
                if (_o == null)
                    return default(Offset<WorldCommandCheatAdvanceToVillain.FbWorldCommandCheatAdvanceToVillain>);
                StartFbWorldCommandCheatAdvanceToVillain(builder);
                // The struct is packed between Start and End so that it lands inline in the table
                // being built.
                AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerHandle, context));
                return EndFbWorldCommandCheatAdvanceToVillain(builder);
            }
        }
    }
}
