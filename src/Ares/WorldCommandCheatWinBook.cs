/*
 * Defines a client-sendable cheat command that ends the current book by moving the party to
 * whatever stage the regular next-stage rules choose, plus its FlatBuffers table. It is built with
 * a valid player handle, packed with that handle as its only field, and rebuilt by UnPack before
 * Resolve runs. Resolve asks WorldGenerationHelper.DetermineNextStage for the next stage and an
 * optional mutator, using the world-generation and interactable databases. It then performs the
 * switch with WorldGenerationHelper.ChangeStage.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Debug command that finishes the current book: the party moves on to the stage that the end
    /// of the book leads to (the villain's stage or the tier's interstitial stage). It may be sent
    /// from a client and is flagged as a cheat.
    /// </summary>
    public class WorldCommandCheatWinBook : WorldCommand
    {
        /// <summary>
        /// Starts invalid, so an unpacked command has no player unless the buffer supplies one.
        /// </summary>
        private EntityHandle playerHandle = EntityHandle.InvalidEntity;

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatWinBook;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override bool IsCheatFromClient()
        {
            return true;
        }

        public WorldCommandCheatWinBook()
        {
        }

        /// <summary>
        /// Requires a valid handle, which Log.Assert checks before the handle is stored.
        /// </summary>
        public WorldCommandCheatWinBook(EntityHandle setPlayerHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid.");
            this.playerHandle = setPlayerHandle;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB.IReadonly genDbRo = worldState.GetWorldGenerationDBRo();
            // The command is ignored in the hub. Unlike the villain cheat, it does not check the
            // current stage, so it also runs while the party is on a villain stage.
            if (WorldGenerationHelper.IsCurrentWorldHub(genDbRo))
            {
                return;
            }

            // Passes InvalidEntity and null for the first two inputs. The chosen stage, its
            // mutator and the book data come back together as one tuple.
            var (stageToTransitionTo, stageMutatorData, stageBookData) = WorldGenerationHelper.DetermineNextStage(EntityHandle.InvalidEntity, null, genDbRo, worldState.GetInteractableDBRo(), assetLibrary);
            // When no next stage is found, the command does nothing.
            if (stageToTransitionTo != null)
            {
                // A null mutator is turned into an empty string before ChangeStage, which matches
                // what the villain cheat passes in the same slot.
                WorldGenerationHelper.ChangeStage(true, stageToTransitionTo.Guid, stageMutatorData != null ? stageMutatorData.Guid : string.Empty, 0, 0, 0, 0, false, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// A read-only view over the serialized command at a position in the buffer; the buffer
        /// must outlive the view and stay unchanged.
        /// </summary>
        public struct FbWorldCommandCheatWinBook : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatWinBook GetRootAsFbWorldCommandCheatWinBook(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatWinBook(_bb, new FbWorldCommandCheatWinBook()); }
            /// <summary>
            /// Adds the root offset stored at the buffer's position to that position to find the
            /// table.
            /// </summary>
            public static FbWorldCommandCheatWinBook GetRootAsFbWorldCommandCheatWinBook(ByteBuffer _bb, FbWorldCommandCheatWinBook obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatWinBook __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// A zero vtable offset for field 0 means no handle was written, so the property
            /// returns null.
            /// </summary>
            public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            public static void StartFbWorldCommandCheatWinBook(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// The struct is written inline, so the handle must be packed right before this call,
            /// between Start and End.
            /// </summary>
            public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
            public static Offset<WorldCommandCheatWinBook.FbWorldCommandCheatWinBook> EndFbWorldCommandCheatWinBook(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatWinBook.FbWorldCommandCheatWinBook>(o);
            }
            public WorldCommandCheatWinBook UnPack()
            {
                WorldCommandCheatWinBook _o = new WorldCommandCheatWinBook();
                return this.UnPackTo(_o);
            }
            public WorldCommandCheatWinBook UnPackTo(WorldCommandCheatWinBook _o)
            {
                // An absent handle field becomes a default-constructed EntityHandle.
                _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }

            public static Offset<WorldCommandCheatWinBook.FbWorldCommandCheatWinBook> Pack(FlatBufferBuilder builder, WorldCommandCheatWinBook _o, IFlatBufferContext context)
            {
                // A null command gives the default offset and nothing is written.
                if (_o == null)
                    return default(Offset<WorldCommandCheatWinBook.FbWorldCommandCheatWinBook>);
                StartFbWorldCommandCheatWinBook(builder);
                // The handle is packed inside the open table so that the struct lands inline.
                AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, _o.playerHandle, context));
                return EndFbWorldCommandCheatWinBook(builder);
            }
        }
    }
}
