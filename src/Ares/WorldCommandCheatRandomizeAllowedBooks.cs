/*
 * Defines a cheat command that a client may send. When resolved, it reseeds the world-generation
 * database with the carried seed and turns on that database's allow-all-stages flag. It carries a
 * player unit handle and the seed. The nested FlatBuffers struct serializes it: Pack writes the
 * two private fields into a table, and UnPack builds the command with the parameterless
 * constructor and then fills those fields.
 */
using LansaLix.Ares;
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandCheatRandomizeAllowedBooks : WorldCommand
    {
        /// <summary>
        /// Starts as InvalidEntity, so a command made with the parameterless constructor holds an
        /// invalid handle until UnPackTo assigns one.
        /// </summary>
        private EntityHandle playerUnitHandle = EntityHandle.InvalidEntity;
        private int rngSeed;

        //for deserialization use only
        public WorldCommandCheatRandomizeAllowedBooks()
        {
        }

        /// <summary>
        /// Log.Assert checks that the handle is valid, but the handle and seed are stored whatever
        /// the result.
        /// </summary>
        public WorldCommandCheatRandomizeAllowedBooks(EntityHandle setPlayerUnitHandle, int setRngSeed)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            this.playerUnitHandle = setPlayerUnitHandle;
            this.rngSeed = setRngSeed;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatRandomizeAllowedBooks;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }

        /// <summary>
        /// Returns true, marking this command as a cheat as well as client-sendable through
        /// CanBeSentFromClient above.
        /// </summary>
        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Uses the writable database, because both calls below change it in place. No
            // WorldStateChange is added to worldStateChanges.
            WorldGenerationDB worldGenerationDb = worldState.GetWorldGenerationDB();

            worldGenerationDb.SetRNGSeed(rngSeed);
            worldGenerationDb.CheatSetAllowAllStages(true);
        }

        public override string ToString()
        {
            return $"{nameof(WorldCommandCheatRandomizeAllowedBooks)}-PlayerUnitHandle:{playerUnitHandle}";
        }

        /// <summary>
        /// Reads and writes a two-slot table. Slot 0 is the player handle struct and slot 1 is the
        /// int seed.
        /// </summary>
        public struct FbWorldCommandCheatRandomizeAllowedBooks : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandCheatRandomizeAllowedBooks GetRootAsFbWorldCommandCheatRandomizeAllowedBooks(ByteBuffer _bb) { return GetRootAsFbWorldCommandCheatRandomizeAllowedBooks(_bb, new FbWorldCommandCheatRandomizeAllowedBooks()); }
            /// <summary>
            /// The first int at the buffer position is the offset to the root table. For example,
            /// Position 0 with a stored 12 places the table at byte 12.
            /// </summary>
            public static FbWorldCommandCheatRandomizeAllowedBooks GetRootAsFbWorldCommandCheatRandomizeAllowedBooks(ByteBuffer _bb, FbWorldCommandCheatRandomizeAllowedBooks obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandCheatRandomizeAllowedBooks __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// A vtable offset of 0 means the field was never written, so the getter returns null
            /// instead of reading a struct.
            /// </summary>
            public EntityHandle.FbEntityHandle? PlayerUnitHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// An absent seed reads as 0. AddRngSeed uses 0 as its default, so a seed of 0 is left
            /// out of the buffer and still reads back as 0.
            /// </summary>
            public int RngSeed { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            public static Offset<FbWorldCommandCheatRandomizeAllowedBooks> CreateFbWorldCommandCheatRandomizeAllowedBooks(FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle playerUnitHandle = default,
                int rngSeed = 0)
            {
                // The table opens with two slots before any field is added, because both Add calls
                // must fall between StartTable and EndTable. The handle struct is packed inline
                // inside that span.
                builder.StartTable(2);
                FbWorldCommandCheatRandomizeAllowedBooks.AddRngSeed(builder, rngSeed);
                FbWorldCommandCheatRandomizeAllowedBooks.AddPlayerUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerUnitHandle, context));
                return FbWorldCommandCheatRandomizeAllowedBooks.EndFbWorldCommandCheatRandomizeAllowedBooks(builder);
            }

            public static void StartFbWorldCommandCheatRandomizeAllowedBooks(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddPlayerUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerUnitHandleOffset) { builder.AddStruct(0, playerUnitHandleOffset.Value, 0); }
            public static void AddRngSeed(FlatBufferBuilder builder, int rngSeed) { builder.AddInt(1, rngSeed, 0); }
            public static Offset<FbWorldCommandCheatRandomizeAllowedBooks> EndFbWorldCommandCheatRandomizeAllowedBooks(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandCheatRandomizeAllowedBooks>(o);
            }
            public WorldCommandCheatRandomizeAllowedBooks UnPack()
            {
                var _o = new WorldCommandCheatRandomizeAllowedBooks();
                return this.UnPackTo(_o);
            }
            public WorldCommandCheatRandomizeAllowedBooks UnPackTo(WorldCommandCheatRandomizeAllowedBooks _o)
            {
                var __PlayerUnitHandle = this.PlayerUnitHandle;
                // A missing handle becomes a default-constructed EntityHandle, not the
                // InvalidEntity the field initializer gives.
                _o.playerUnitHandle = __PlayerUnitHandle.HasValue ? __PlayerUnitHandle.Value.UnPack() : new EntityHandle();
                _o.rngSeed = this.RngSeed;
                return _o;
            }
            public static Offset<FbWorldCommandCheatRandomizeAllowedBooks> Pack(FlatBufferBuilder builder, WorldCommandCheatRandomizeAllowedBooks _o, IFlatBufferContext context)
            {
                // A null command yields the default offset, and no table is written.
                if (_o == null) return default(Offset<FbWorldCommandCheatRandomizeAllowedBooks>);
                return CreateFbWorldCommandCheatRandomizeAllowedBooks(
                    builder,
                    context,
                    _o.playerUnitHandle,
                    _o.rngSeed);
            }
        }
    }
}
