/*
 * Represents a ping that carries no data. Both the plain object and its FlatBuffers table have no
 * fields, so only the tag from GetFbMessageType identifies it on the wire.
 */
using FlatBuffers;

namespace LansaLix.Ares.Networking {
    public class ClientRttPing : IFlatBufferMessageData {
        public ClientRttPing() {

        }

        public FbMessageType GetFbMessageType() {
            return FbMessageType.FbClientRttPing;
        }

        public struct FbClientRttPing : IFlatbufferObject {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbClientRttPing GetRootAsFbClientRttPing(ByteBuffer _bb) { return GetRootAsFbClientRttPing(_bb, new FbClientRttPing()); }
            public static FbClientRttPing GetRootAsFbClientRttPing(ByteBuffer _bb, FbClientRttPing obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbClientRttPing __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }


            /// <summary>
            /// Zero slots because the table has no fields; Start and End still emit a vtable, so a
            /// reader can find the table.
            /// </summary>
            public static void StartFbClientRttPing(FlatBufferBuilder builder) { builder.StartTable(0); }
            public static Offset<FbClientRttPing> EndFbClientRttPing(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbClientRttPing>(o);
            }
            public ClientRttPing UnPack() {
                var _o = new ClientRttPing();
                return UnPackTo(_o);
            }
            /// <summary>
            /// Nothing is read from the buffer, so the supplied object is returned unchanged.
            /// </summary>
            public ClientRttPing UnPackTo(ClientRttPing _o) {
                return _o;
            }

            /// <summary>
            /// With no fields to add, Pack goes straight from Start to End; a null message yields
            /// the default offset instead of a table.
            /// </summary>
            public static Offset<FbClientRttPing> Pack(FlatBufferBuilder builder, ClientRttPing _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbClientRttPing>);
                StartFbClientRttPing(builder);
                return EndFbClientRttPing(builder);
            }
        }
    }
}
