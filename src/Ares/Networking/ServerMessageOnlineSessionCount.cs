/*
 * Pairs a player id with a session count and converts between that object and a two-field
 * FlatBuffers table. Pack builds the id string, then CreateFbServerMessageOnlineSessionCount opens
 * the table, stores the count and the id in their slots and closes it. On receipt,
 * GetRootAsFbServerMessageOnlineSessionCount positions the struct, and its PlayerId and
 * SessionCount properties read field indexes 0 and 1. UnPackTo copies both onto an instance.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking
{
    public class ServerMessageOnlineSessionCount : IServerMessage
    {
        private int sessionCount;
        /// <summary>
        /// UnPackTo sets this to null when the table holds no id.
        /// </summary>
        private string playerId = "";

        public ServerMessageOnlineSessionCount() { }

        /// <summary>
        /// Stores both values as given, with no check on either.
        /// </summary>
        public ServerMessageOnlineSessionCount(string playerId, int sessionCount)
        {
            this.playerId = playerId;
            this.sessionCount = sessionCount;
        }

        public FbServerMessageType GetServerMessageType()
        {
            return FbServerMessageType.FbServerMessageOnlineSessionCount;
        }

        public string GetPlayerId()
        {
            return playerId;
        }

        public int GetSessionCount()
        {
            return sessionCount;
        }

        public struct FbServerMessageOnlineSessionCount : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }

            public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();

            public static ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount GetRootAsFbServerMessageOnlineSessionCount(ByteBuffer _bb) { return GetRootAsFbServerMessageOnlineSessionCount(_bb, new ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount()); }

            /// <summary>
            /// Adds the root offset read at the buffer's position to that position to find the
            /// table start.
            /// </summary>
            public static ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount GetRootAsFbServerMessageOnlineSessionCount(ByteBuffer _bb, ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }
            public ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public string PlayerId
            {
                get
                {
                    int o = __p.__offset(4);
                    // Vtable offset 4 is field index 0. A result of 0 means no id was written, so
                    // null is returned.
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
            public ArraySegment<byte>? GetPlayerIdBytes()
            {
                return __p.__vector_as_arraysegment(4);
            }

            public byte[] GetPlayerIdArray() { return __p.__vector_as_array<byte>(4); }

            public int SessionCount
            {
                get
                {
                    int o = __p.__offset(6);
                    // Offset 6 is field index 1. The count is not written when it is 0, so a count
                    // of zero and a missing count read back the same.
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            public static Offset<ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount> CreateFbServerMessageOnlineSessionCount(FlatBufferBuilder builder,
                IFlatBufferContext context,
                StringOffset playerIdOffset = default(StringOffset),
                int sessionCount = 0)
            {
                // The count is added before the id, but each Add names its own slot, so the read
                // side finds both in the same places.
                builder.StartTable(2);
                ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount.AddSessionCount(builder, sessionCount);
                ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount.AddPlayerId(builder, playerIdOffset);
                return FbServerMessageOnlineSessionCount.EndFbServerMessageOnlineSessionCount(builder);
            }

            public static void StartFbServerMessageOnlineSessionCount(FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// Slot 0 here matches the offset 4 that PlayerId reads.
            /// </summary>
            public static void AddPlayerId(FlatBufferBuilder builder, StringOffset playerIdOffset) { builder.AddOffset(0, playerIdOffset.Value, 0); }
            /// <summary>
            /// Slot 1 matches offset 6. Example: a count of 3 is stored and reads back as 3, while
            /// 0 equals the default, is skipped, and reads back as 0.
            /// </summary>
            public static void AddSessionCount(FlatBufferBuilder builder, int sessionCount) { builder.AddInt(1, sessionCount, 0); }
            public static Offset<ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount> EndFbServerMessageOnlineSessionCount(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount>(o);
            }

            public ServerMessageOnlineSessionCount UnPack()
            {
                var _o = new ServerMessageOnlineSessionCount();
                UnPackTo(_o);
                return _o;
            }
            public ServerMessageOnlineSessionCount UnPackTo(ServerMessageOnlineSessionCount _o)
            {
                _o.playerId = this.PlayerId;
                _o.sessionCount = this.SessionCount;
                return _o;
            }
            public static Offset<ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount> Pack(FlatBufferBuilder builder, ServerMessageOnlineSessionCount _o, IFlatBufferContext context)
            {
                // A null message yields a zero offset and adds nothing to the builder.
                if (_o == null)
                    return default(Offset<ServerMessageOnlineSessionCount.FbServerMessageOnlineSessionCount>);
                // The string is built here, before the table opens, because FlatBuffers forbids
                // creating it inside an open table. A null id turns into a zero offset, which
                // leaves the field out.
                var _playerId = _o.playerId == null ? default(StringOffset) : builder.CreateString(_o.playerId);
                return CreateFbServerMessageOnlineSessionCount(
                  builder,
                  context,
                  _playerId,
                  _o.sessionCount);
            }
        }
    }
}
