/*
 * Carries a server-set maximum player count as a world command and applies it to the unit combat
 * database when resolved. The nested FlatBuffers struct reads the count from a received buffer and
 * unpacks it into a new command. Pack writes a command's count back as a one-field table. The
 * count is the only state that crosses the wire.
 */
using FlatBuffers;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public class WorldCommandMaxPlayerCount : WorldCommand
    {
        /// <summary>
        /// The parameterless constructor leaves this at 1, but UnPackTo overwrites it with the wire
        /// value, which reads as 0 when the field is absent from the buffer.
        /// </summary>
        private int maxPlayerCount = 1;

        public WorldCommandMaxPlayerCount()
        {
        }

        public WorldCommandMaxPlayerCount(int setMaxPlayerCount)
        {
            // The assertion only accepts counts above zero. Commands decoded from the wire skip
            // this constructor, so unpacked values are not checked here.
            Log.Assert(LogGroups.Gameplay, setMaxPlayerCount > 0, "Expected maxPlayerCount to be greater than 0");

            maxPlayerCount = setMaxPlayerCount;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandMaxPlayerCount;
        }

        /// <summary>
        /// Returning false marks this as a command clients may not send.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            worldState.GetUnitCombatDB().SetMaxPlayerCount(maxPlayerCount);
        }


        // NOTE: This gets used on the server when it receives a command on the wire.
        public struct FbWorldCommandMaxPlayerCount : IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandMaxPlayerCount GetRootAsFbWorldCommandMaxPlayerCount(ByteBuffer _bb) { return GetRootAsFbWorldCommandMaxPlayerCount(_bb, new FbWorldCommandMaxPlayerCount()); }
            /// <summary>
            /// The first int at the buffer's current position is the root table's offset relative
            /// to that position. For example, if Position is 0 and that int holds 12, the table
            /// starts at byte 12.
            /// </summary>
            public static FbWorldCommandMaxPlayerCount GetRootAsFbWorldCommandMaxPlayerCount(ByteBuffer _bb, FbWorldCommandMaxPlayerCount obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbWorldCommandMaxPlayerCount __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable offset 4 is field slot 0, the slot AddMaxPlayerCount writes. An offset of 0
            /// means the field was not stored, and the getter then returns 0.
            /// </summary>
            public int MaxPlayerCount { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            public static Offset<FbWorldCommandMaxPlayerCount> CreateFbWorldCommandMaxPlayerCount(FlatBufferBuilder builder, IFlatBufferContext context, int maxPlayerCount = 0)
            {
                builder.StartTable(1);
                AddMaxPlayerCount(builder, maxPlayerCount);
                return EndFbWorldCommandMaxPlayerCount(builder);
            }

            public static void StartFbWorldCommandMaxPlayerCount(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// Under FlatBuffers default handling, a count equal to the default 0 is not written at
            /// all. The reader's fallback of 0 reproduces it.
            /// </summary>
            public static void AddMaxPlayerCount(FlatBufferBuilder builder, int maxPlayerCount) { builder.AddInt(0, maxPlayerCount, 0); }
            public static Offset<FbWorldCommandMaxPlayerCount> EndFbWorldCommandMaxPlayerCount(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandMaxPlayerCount>(o);
            }

            public WorldCommandMaxPlayerCount UnPack()
            {
                var _o = new WorldCommandMaxPlayerCount();
                return UnPackTo(_o);
            }
            public WorldCommandMaxPlayerCount UnPackTo(WorldCommandMaxPlayerCount _o)
            {
                _o.maxPlayerCount = MaxPlayerCount;
                return _o;
            }

            public static Offset<FbWorldCommandMaxPlayerCount> Pack(FlatBufferBuilder builder, WorldCommandMaxPlayerCount _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbWorldCommandMaxPlayerCount>);
                return CreateFbWorldCommandMaxPlayerCount(builder, context, _o.maxPlayerCount);
            }
        }
    }
}
