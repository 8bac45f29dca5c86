/*
 * Carries a player's level-timing analytics into the world as a world command. The constructor
 * takes a unit player handle, the seconds already played on the level and the level entry
 * timestamp, and Resolve writes both numbers into the world's UnitCombatDB for that handle. The
 * nested FlatBuffers struct moves the same three values in and out of a buffer: Pack writes them
 * through CreateFbWorldCommandAnalyticsReferenceResetLevelDuration, and UnPack fills a fresh
 * command through the parameterless constructor. Because of that, the constructor's asserts run
 * only when a command is built directly.
 */
using FlatBuffers;
using LansaLix;

namespace LansaLix.Ares
{
    public class WorldCommandAnalyticsReferenceResetLevelDuration : WorldCommand
    {
        private long levelSavedDuration;    // Duration, in seconds, the user had played on the level before this action
        private long levelStartTimeSeconds; // Timestamp, in seconds, for the last time we entered this level

        private EntityHandle unitPlayerEntHandle = EntityHandle.InvalidEntity; // Unit player reference

        public WorldCommandAnalyticsReferenceResetLevelDuration() { }

        public WorldCommandAnalyticsReferenceResetLevelDuration(EntityHandle setUnitPlayerEntHandle, long setLevelSavedDuration,
            long setLevelStartTimeSeconds)
        {
            // Zero is accepted for both times and only negative values fail the checks below, so a
            // fresh level with 0 saved seconds passes.
            Log.Assert(LogGroups.Gameplay, setUnitPlayerEntHandle.IsValid, "Expected setUnitPlayerEntHandle to be valid", LogOptions.None);
            Log.Assert(LogGroups.Gameplay, setLevelSavedDuration >= 0, "Expected levelSavedDuration to not be less than 0", LogOptions.None);
            Log.Assert(LogGroups.Gameplay, setLevelStartTimeSeconds >= 0, "Expected levelStartTimeSeconds to not be less than 0", LogOptions.None);

            unitPlayerEntHandle = setUnitPlayerEntHandle;
            levelSavedDuration = setLevelSavedDuration;
            levelStartTimeSeconds = setLevelStartTimeSeconds;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandAnalyticsReferenceResetLevelDuration;
        }

        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            // The values are stored as given, with no arithmetic. A command built with 120 and
            // 1000 leaves the player's saved duration at 120 and running start at 1000, replacing
            // whatever UnitCombatDB held for that handle.
            UnitCombatDB worldUnitCombatDB = worldState.GetUnitCombatDB();
            worldUnitCombatDB.SetAnalyticsLevelSavedDuration(unitPlayerEntHandle, levelSavedDuration);
            worldUnitCombatDB.SetAnalyticsLevelRunningStart(unitPlayerEntHandle, levelStartTimeSeconds);
        }

        public struct FbWorldCommandAnalyticsReferenceResetLevelDuration : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandAnalyticsReferenceResetLevelDuration GetRootAsFbWorldCommandAnalyticsReferenceResetLevelDuration(ByteBuffer _bb) { return GetRootAsFbWorldCommandAnalyticsReferenceResetLevelDuration(_bb, new FbWorldCommandAnalyticsReferenceResetLevelDuration()); }
            /// <summary>
            /// The four bytes at the buffer's Position hold the root table's offset relative to
            /// that Position, so the table starts at Position plus that int.
            /// </summary>
            public static FbWorldCommandAnalyticsReferenceResetLevelDuration GetRootAsFbWorldCommandAnalyticsReferenceResetLevelDuration(ByteBuffer _bb, FbWorldCommandAnalyticsReferenceResetLevelDuration obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandAnalyticsReferenceResetLevelDuration __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Field slot n is looked up at vtable offset 4 + 2n, so slots 0, 1 and 2 sit at 4, 6
            /// and 8. A zero lookup means the field is absent, and the accessor then returns null
            /// or 0.
            /// </summary>
            public EntityHandle.FbEntityHandle? UnitPlayerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public long LevelSavedDuration { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
            public long LevelStartTimeSeconds { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }

            public static Offset<FbWorldCommandAnalyticsReferenceResetLevelDuration> CreateFbWorldCommandAnalyticsReferenceResetLevelDuration(FlatBufferBuilder builder, IFlatBufferContext context,
               EntityHandle unitPlayerEntHandle = default,
               long levelSavedDuration = 0,
               long levelStartTimeSeconds = 0)
            {
                // The longs are added first and the handle struct last, packed inside the
                // AddUnitPlayerEntHandle call, because FlatBufferBuilder requires a struct to be
                // written immediately before AddStruct records it.
                builder.StartTable(3);
                FbWorldCommandAnalyticsReferenceResetLevelDuration.AddLevelStartTimeSeconds(builder, levelStartTimeSeconds);
                FbWorldCommandAnalyticsReferenceResetLevelDuration.AddLevelSavedDuration(builder, levelSavedDuration);
                FbWorldCommandAnalyticsReferenceResetLevelDuration.AddUnitPlayerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, unitPlayerEntHandle, context));
                return FbWorldCommandAnalyticsReferenceResetLevelDuration.EndFbWorldCommandAnalyticsReferenceResetLevelDuration(builder);
            }

            public static void StartFbWorldCommandAnalyticsReferenceResetLevelDuration(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddUnitPlayerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> unitPlayerEntHandleOffset) { builder.AddStruct(0, unitPlayerEntHandleOffset.Value, 0); }
            /// <summary>
            /// AddLong skips a value equal to its default 0 unless the builder forces defaults, and
            /// the reader returns 0 for an absent field, so a zero duration still round-trips.
            /// </summary>
            public static void AddLevelSavedDuration(FlatBufferBuilder builder, long levelSavedDuration) { builder.AddLong(1, levelSavedDuration, 0); }
            public static void AddLevelStartTimeSeconds(FlatBufferBuilder builder, long levelStartTimeSeconds) { builder.AddLong(2, levelStartTimeSeconds, 0); }
            public static Offset<FbWorldCommandAnalyticsReferenceResetLevelDuration> EndFbWorldCommandAnalyticsReferenceResetLevelDuration(FlatBufferBuilder builder)
            {
                return new Offset<FbWorldCommandAnalyticsReferenceResetLevelDuration>(builder.EndTable());
            }

            public WorldCommandAnalyticsReferenceResetLevelDuration UnPack()
            {
                var _o = new WorldCommandAnalyticsReferenceResetLevelDuration();
                return this.UnPackTo(_o);
            }
            public WorldCommandAnalyticsReferenceResetLevelDuration UnPackTo(WorldCommandAnalyticsReferenceResetLevelDuration _o)
            {
                // A missing handle field yields default(EntityHandle), not the InvalidEntity the
                // field is initialized to.
                _o.unitPlayerEntHandle = UnitPlayerEntHandle == null ? default : UnitPlayerEntHandle.Value.UnPack();
                _o.levelSavedDuration = LevelSavedDuration;
                _o.levelStartTimeSeconds = LevelStartTimeSeconds;
                return _o;
            }
            public static Offset<WorldCommandAnalyticsReferenceResetLevelDuration.FbWorldCommandAnalyticsReferenceResetLevelDuration> Pack(FlatBufferBuilder builder, WorldCommandAnalyticsReferenceResetLevelDuration _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset instead of building a table.
                if (_o == null) return default(Offset<WorldCommandAnalyticsReferenceResetLevelDuration.FbWorldCommandAnalyticsReferenceResetLevelDuration>);
                return CreateFbWorldCommandAnalyticsReferenceResetLevelDuration(builder, context,
                  _o.unitPlayerEntHandle,
                  _o.levelSavedDuration,
                  _o.levelStartTimeSeconds);
            }
        }
    }
}
