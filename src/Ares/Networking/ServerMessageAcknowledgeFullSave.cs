/*
 * Holds the server's yes-or-no answer to a full save and converts it to and from a one-field
 * FlatBuffers table. ServerMessage tags it as FbServerMessageAcknowledgeFullSave, calls the nested
 * struct's Pack when sending and calls its UnPack when receiving.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// The server's answer to ClientMessageRequestFullSave: whether the full save succeeded.
    /// </summary>
    public class ServerMessageAcknowledgeFullSave : IServerMessage
    {
        /// <summary>
        /// False after the parameterless constructor, and also after unpacking a table that leaves
        /// the field out.
        /// </summary>
        private bool success;

        public ServerMessageAcknowledgeFullSave() { }

        public ServerMessageAcknowledgeFullSave(bool setSuccess)
        {
            success = setSuccess;
        }

        public bool GetSuccess()
        {
            return success;
        }

        public FbServerMessageType GetServerMessageType()
        {
            return FbServerMessageType.FbServerMessageAcknowledgeFullSave;
        }

        public struct FbServerMessageAcknowledgeFullSave : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();
            public static ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave GetRootAsFbServerMessageAcknowledgeFullSave(ByteBuffer _bb) { return GetRootAsFbServerMessageAcknowledgeFullSave(_bb, new ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave()); }
            /// <summary>
            /// Reads the root offset stored at the buffer's position and points this accessor at
            /// the table it leads to.
            /// </summary>
            public static ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave GetRootAsFbServerMessageAcknowledgeFullSave(ByteBuffer _bb, ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }
            public ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Slot 0 holds one byte, where any nonzero value means true; an absent slot reads as
            /// false.
            /// </summary>
            public bool Success { get { int o = __p.__offset(4); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

            public static Offset<ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave> CreateFbServerMessageAcknowledgeFullSave(FlatBufferBuilder builder,
                IFlatBufferContext context,
                bool success = false)
            {
                // A one-slot table; nothing has to be built beforehand, because the only field is
                // a scalar.
                builder.StartTable(1);
                ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave.AddSuccess(builder, success);
                return ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave.EndFbServerMessageAcknowledgeFullSave(builder);
            }

            public static void StartFbServerMessageAcknowledgeFullSave(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// Because the default is false, the builder leaves out a false value unless defaults
            /// are forced. A false reply therefore takes no field and still reads back false
            /// through Success.
            /// </summary>
            public static void AddSuccess(FlatBufferBuilder builder, bool success) { builder.AddBool(0, success, false); }
            public static Offset<ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave> EndFbServerMessageAcknowledgeFullSave(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave>(o);
            }

            public ServerMessageAcknowledgeFullSave UnPack()
            {
                var _o = new ServerMessageAcknowledgeFullSave();
                UnPackTo(_o);
                return _o;
            }

            public ServerMessageAcknowledgeFullSave UnPackTo(ServerMessageAcknowledgeFullSave _o)
            {
                _o.success = this.Success;
                return _o;
            }
            public static Offset<ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave> Pack(FlatBufferBuilder builder, ServerMessageAcknowledgeFullSave _o, IFlatBufferContext context)
            {
                // A null reply gives the default offset of 0 rather than an empty table.
                if (_o == null)
                    return default(Offset<ServerMessageAcknowledgeFullSave.FbServerMessageAcknowledgeFullSave>);
                return CreateFbServerMessageAcknowledgeFullSave(
                  builder,
                  context,
                  _o.success);
            }
        }
    }
}
