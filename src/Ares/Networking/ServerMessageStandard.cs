/*
 * Represents a server reply whose only content is its union tag, and converts it to and from an
 * empty FlatBuffers table. Pack still writes a real table with no fields. The body that
 * ServerMessage points to is therefore present and unpacks to an instance, not null.
 */
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// A server reply that carries nothing but its kind.
    /// </summary>
    public class ServerMessageStandard : IServerMessage
    {
        public ServerMessageStandard() { }

        public FbServerMessageType GetServerMessageType()
        {
            return FbServerMessageType.FbServerMessageStandard;
        }

        public struct FbServerMessageStandard : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();
            public static ServerMessageStandard.FbServerMessageStandard GetRootAsFbServerMessageStandard(ByteBuffer _bb) { return GetRootAsFbServerMessageStandard(_bb, new ServerMessageStandard.FbServerMessageStandard()); }
            public static ServerMessageStandard.FbServerMessageStandard GetRootAsFbServerMessageStandard(ByteBuffer _bb, ServerMessageStandard.FbServerMessageStandard obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }
            public ServerMessageStandard.FbServerMessageStandard __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// With zero slots the table is only its vtable reference, so Start is followed
            /// directly by End.
            /// </summary>
            public static void StartFbServerMessageStandard(FlatBufferBuilder builder) { builder.StartTable(0); }
            public static Offset<ServerMessageStandard.FbServerMessageStandard> EndFbServerMessageStandard(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ServerMessageStandard.FbServerMessageStandard>(o);
            }

            public ServerMessageStandard UnPack()
            {
                var _o = new ServerMessageStandard();
                UnPackTo(_o);
                return _o;
            }

            /// <summary>
            /// There are no fields, so _o comes back as it was given.
            /// </summary>
            public ServerMessageStandard UnPackTo(ServerMessageStandard _o)
            {
                return _o;
            }
            public static Offset<ServerMessageStandard.FbServerMessageStandard> Pack(FlatBufferBuilder builder, ServerMessageStandard _o, IFlatBufferContext context)
            {
                // Only null gives the default offset of 0; any instance yields a nonzero offset to
                // an empty table.
                if (_o == null)
                    return default(Offset<ServerMessageStandard.FbServerMessageStandard>);
                StartFbServerMessageStandard(builder);
                return EndFbServerMessageStandard(builder);
            }
        }
    }
}
