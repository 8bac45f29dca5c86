/*
 * Carries the battle start time in seconds as a world command, which stores it in the unit combat
 * database when resolved. The command is marked as not sendable from clients. The nested
 * FlatBuffers struct decodes the 64-bit time from a received buffer into a new command and packs a
 * command back into a one-field table.
 */
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandSetBattleStarted : WorldCommand
    {
        /// <summary>
        /// The parameterless constructor leaves this at 0. UnPackTo replaces it with the wire
        /// value, which is also 0 when the field is absent.
        /// </summary>
        private long battleStartTimeSeconds;

        public WorldCommandSetBattleStarted()
        {
        }

        /// <summary>
        /// The value is stored exactly as given, with no range check.
        /// </summary>
        public WorldCommandSetBattleStarted(long startTimeSeconds)
        {
            battleStartTimeSeconds = startTimeSeconds;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSetBattleStarted;
        }

        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            worldState.GetUnitCombatDB().SetBattleStartTime(battleStartTimeSeconds);
        }


        // NOTE: This gets used on the server when it receives a command on the wire.
        public struct FbWorldCommandSetBattleStarted : IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandSetBattleStarted GetRootAsFbWorldCommandSetBattleStarted(ByteBuffer _bb) { return GetRootAsFbWorldCommandSetBattleStarted(_bb, new FbWorldCommandSetBattleStarted()); }
            /// <summary>
            /// The int at the buffer's current position is the root table offset relative to that
            /// position. Adding Position gives the table's absolute start.
            /// </summary>
            public static FbWorldCommandSetBattleStarted GetRootAsFbWorldCommandSetBattleStarted(ByteBuffer _bb, FbWorldCommandSetBattleStarted obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbWorldCommandSetBattleStarted __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Field slot 0 sits at vtable offset 4 and is read as an 8-byte long. A missing field
            /// yields 0.
            /// </summary>
            public long BattleStartTimeSeconds { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }

            public static Offset<FbWorldCommandSetBattleStarted> CreateFbWorldCommandSetBattleStarted(FlatBufferBuilder builder, IFlatBufferContext context, long battleStartTimeSeconds = 0)
            {
                // Reserves one slot, adds the time and closes the table. StartTable must come
                // first, because the Add call writes into the table that is currently open.
                builder.StartTable(1);
                AddBattleStartTimeSeconds(builder, battleStartTimeSeconds);
                return EndFbWorldCommandSetBattleStarted(builder);
            }

            public static void StartFbWorldCommandSetBattleStarted(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// A time of 0 equals the default, so it is not written, and it decodes back to 0
            /// through the getter's fallback.
            /// </summary>
            public static void AddBattleStartTimeSeconds(FlatBufferBuilder builder, long battleStartTimeSeconds) { builder.AddLong(0, battleStartTimeSeconds, 0); }
            public static Offset<FbWorldCommandSetBattleStarted> EndFbWorldCommandSetBattleStarted(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandSetBattleStarted>(o);
            }

            public WorldCommandSetBattleStarted UnPack()
            {
                var _o = new WorldCommandSetBattleStarted();
                return UnPackTo(_o);
            }
            public WorldCommandSetBattleStarted UnPackTo(WorldCommandSetBattleStarted _o)
            {
                _o.battleStartTimeSeconds = BattleStartTimeSeconds;
                return _o;
            }

            public static Offset<FbWorldCommandSetBattleStarted> Pack(FlatBufferBuilder builder, WorldCommandSetBattleStarted _o, IFlatBufferContext context)
            {
                // A null command packs to the default offset instead of producing a table.
                if (_o == null) return default(Offset<FbWorldCommandSetBattleStarted>);
                return CreateFbWorldCommandSetBattleStarted(builder, context, _o.battleStartTimeSeconds);
            }
        }

    }
}
