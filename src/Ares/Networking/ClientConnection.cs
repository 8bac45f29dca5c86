/*
 * Holds whether a client connection is the local one and its entity id, and converts it to and
 * from an 8-byte FlatBuffers struct through the nested type: Pack writes both fields into a
 * builder, UnPack reads them back.
 */
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
    public struct ClientConnection
    {
        private bool isLocalClient;
        private int entId;

        public ClientConnection(bool setIsLocalClient, int setEntId)
        {
            isLocalClient = setIsLocalClient;
            entId = setEntId;
        }

        public bool GetIsLocalClient()
        {
            return isLocalClient;
        }

        public int GetEntityId()
        {
            return entId;
        }
        
        public struct FbClientConnection : IFlatbufferObject
        {
            private Struct __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
            public FbClientConnection __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Byte 0 holds the flag, true when nonzero; bytes 1 to 3 are padding.
            /// </summary>
            public bool IsLocalClient { get { return 0 != __p.bb.Get(__p.bb_pos + 0); } }
            public int EntId { get { return __p.bb.GetInt(__p.bb_pos + 4); } }

            public static Offset<FbClientConnection> CreateFbClientConnection(FlatBufferBuilder builder, IFlatBufferContext context, bool IsLocalClient, int EntId)
            {
                // The builder writes backwards, so after aligning to 4 and reserving 8 bytes it
                // puts the id, 3 pad bytes, then the flag, leaving the flag at offset 0 and the id
                // at offset 4.
                builder.Prep(4, 8);
                builder.PutInt(EntId);
                builder.Pad(3);
                builder.PutBool(IsLocalClient);
                return new Offset<FbClientConnection>(builder.Offset);
            }

            public ClientConnection UnPack()
            {
                return this.UnPackTo(new ClientConnection());
            }
            
            /// <summary>
            /// ClientConnection is a struct, so _o is a copy; only the returned value carries the
            /// read fields.
            /// </summary>
            public ClientConnection UnPackTo(ClientConnection _o)
            {
                _o.isLocalClient = this.IsLocalClient;
                _o.entId = this.EntId;
                return _o;
            }
            
            public static Offset<FbClientConnection> Pack(FlatBufferBuilder builder, ClientConnection _o, IFlatBufferContext context)
            {
                return CreateFbClientConnection(builder, context, _o.isLocalClient, _o.entId);
            }
        };
    }
}
