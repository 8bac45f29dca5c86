/*
 * Carries a stage start time in seconds as a world command, which records it in the stage record
 * database when resolved. The command is marked as not sendable from clients. The nested
 * FlatBuffers struct reads the time from a received buffer, unpacks it into a new command, and
 * packs a command into a one-field table holding the long.
 */
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandSetStageStarted : WorldCommand
    {
        /// <summary>
        /// Stays 0 until the second constructor or UnPackTo sets it; a wire field that is absent
        /// also unpacks as 0.
        /// </summary>
        private long stageStartTimeSeconds;

        public WorldCommandSetStageStarted()
        {
        }

        public WorldCommandSetStageStarted(long startTimeSeconds)
        {
            stageStartTimeSeconds = startTimeSeconds;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSetStageStarted;
        }

        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Writes to the stage record database, not the unit combat database that the battle
            // start command uses.
            worldState.GetStageRecordDB().SetStageStartTime(stageStartTimeSeconds);
        }


        // NOTE: This gets used on the server when it receives a command on the wire.
        public struct FbWorldCommandSetStageStarted : IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandSetStageStarted GetRootAsFbWorldCommandSetStageStarted(ByteBuffer _bb) { return GetRootAsFbWorldCommandSetStageStarted(_bb, new FbWorldCommandSetStageStarted()); }
            /// <summary>
            /// The root int read at Position is relative to that position, so adding the two
            /// locates the table within the buffer.
            /// </summary>
            public static FbWorldCommandSetStageStarted GetRootAsFbWorldCommandSetStageStarted(ByteBuffer _bb, FbWorldCommandSetStageStarted obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbWorldCommandSetStageStarted __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slot 0 is at vtable offset 4 and is read as a long at the table position plus that
            /// offset. The getter returns 0 when the field is missing.
            /// </summary>
            public long StageStartTimeSeconds { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }

            public static Offset<FbWorldCommandSetStageStarted> CreateFbWorldCommandSetStageStarted(FlatBufferBuilder builder, IFlatBufferContext context, long stageStartTimeSeconds = 0)
            {
                builder.StartTable(1);
                AddStageStartTimeSeconds(builder, stageStartTimeSeconds);
                return EndFbWorldCommandSetStageStarted(builder);
            }

            public static void StartFbWorldCommandSetStageStarted(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// Zero matches the default 0 and is omitted from the buffer. It still round-trips,
            /// because the getter falls back to 0.
            /// </summary>
            public static void AddStageStartTimeSeconds(FlatBufferBuilder builder, long stageStartTimeSeconds) { builder.AddLong(0, stageStartTimeSeconds, 0); }
            public static Offset<FbWorldCommandSetStageStarted> EndFbWorldCommandSetStageStarted(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandSetStageStarted>(o);
            }

            /// <summary>
            /// UnPack builds a fresh command. UnPackTo can fill an existing one and overwrites only
            /// its start time.
            /// </summary>
            public WorldCommandSetStageStarted UnPack()
            {
                var _o = new WorldCommandSetStageStarted();
                return UnPackTo(_o);
            }
            public WorldCommandSetStageStarted UnPackTo(WorldCommandSetStageStarted _o)
            {
                _o.stageStartTimeSeconds = StageStartTimeSeconds;
                return _o;
            }

            public static Offset<FbWorldCommandSetStageStarted> Pack(FlatBufferBuilder builder, WorldCommandSetStageStarted _o, IFlatBufferContext context)
            {
                // A null command yields the default offset, and no table is written.
                if (_o == null) return default(Offset<FbWorldCommandSetStageStarted>);
                return CreateFbWorldCommandSetStageStarted(builder, context, _o.stageStartTimeSeconds);
            }
        }

    }
}
