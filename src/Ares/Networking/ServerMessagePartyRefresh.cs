/*
 * Represents a party refresh that carries no data, encoded as a FlatBuffers table with no fields.
 * Pack opens and closes an empty table. UnPack returns a fresh instance because there is nothing
 * to copy, so only GetServerMessageType sets this message apart from others.
 */
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
    public class ServerMessagePartyRefresh : IServerMessage
    {
        public ServerMessagePartyRefresh() { }

        public FbServerMessageType GetServerMessageType()
        {
            return FbServerMessageType.FbServerMessagePartyRefresh;
        }

        public struct FbServerMessagePartyRefresh : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }

                    public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();

                    public static ServerMessagePartyRefresh.FbServerMessagePartyRefresh GetRootAsFbServerMessagePartyRefresh(ByteBuffer _bb) { return GetRootAsFbServerMessagePartyRefresh(_bb, new ServerMessagePartyRefresh.FbServerMessagePartyRefresh()); }

                    /// <summary>
                    /// Adds the root offset read at the buffer's position to that position to reach
                    /// the table.
                    /// </summary>
                    public static ServerMessagePartyRefresh.FbServerMessagePartyRefresh GetRootAsFbServerMessagePartyRefresh(ByteBuffer _bb, ServerMessagePartyRefresh.FbServerMessagePartyRefresh obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }
            public ServerMessagePartyRefresh.FbServerMessagePartyRefresh __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }
            /// <summary>
            /// Declares zero field slots, so the table holds no values.
            /// </summary>
            public static void StartFbServerMessagePartyRefresh(FlatBufferBuilder builder) { builder.StartTable(0); }
            public static Offset<ServerMessagePartyRefresh.FbServerMessagePartyRefresh> EndFbServerMessagePartyRefresh(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ServerMessagePartyRefresh.FbServerMessagePartyRefresh>(o);
            }

            public ServerMessagePartyRefresh UnPack()
            {
                var _o = new ServerMessagePartyRefresh();
                UnPackTo(_o);
                return _o;
            }
            public ServerMessagePartyRefresh UnPackTo(ServerMessagePartyRefresh _o)
            {
                // Returns the object unchanged because the table has no fields to read.
                return _o;
            }

            public static Offset<ServerMessagePartyRefresh.FbServerMessagePartyRefresh> Pack(FlatBufferBuilder builder, ServerMessagePartyRefresh _o, IFlatBufferContext context)
            {
                // A null message returns a zero offset and writes nothing.
                if (_o == null)
                    return default(Offset<ServerMessagePartyRefresh.FbServerMessagePartyRefresh>);
                // There is no Create helper for an empty table, so Start and End are called
                // directly.
                StartFbServerMessagePartyRefresh(builder);
                return FbServerMessagePartyRefresh.EndFbServerMessagePartyRefresh(builder);
            }
        }
    }
}
