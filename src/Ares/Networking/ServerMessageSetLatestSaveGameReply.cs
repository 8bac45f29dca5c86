/*
 * Reports the outcome of setting the latest save game: a save id, plus an error text whose
 * presence marks failure. The object converts to a two-field FlatBuffers table through the nested
 * struct. Pack builds the error string, and CreateFbServerMessageSetLatestSaveGameReply stores it
 * along with the id. On receipt, GetRootAsFbServerMessageSetLatestSaveGameReply positions the
 * view, and UnPackTo restores both fields. HasError judges only the error text.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking
{
    public class ServerMessageSetLatestSaveGameReply : IServerMessage
    {
        public ServerMessageSetLatestSaveGameReply() { }

        /// <summary>
        /// Stores both values as given. A null or empty errorMsg makes HasError return false.
        /// </summary>
        public ServerMessageSetLatestSaveGameReply(int saveGameId, string errorMsg)
        {
            this.saveGameId = saveGameId;
            this.errorMsg = errorMsg;
        }

        public FbServerMessageType GetServerMessageType()
        {
            return FbServerMessageType.FbServerMessageSetLatestSaveGameReply;
        }

        public int GetSaveGameId()
        {
            return saveGameId;
        }

        /// <summary>
        /// Null and empty both count as no error. Example: a table without the error field unpacks
        /// to null, and one written with "" unpacks to "". Both give false.
        /// </summary>
        public bool HasError()
        {
            return !String.IsNullOrEmpty(errorMsg);
        }

        public string GetErrorMsg()
        {
            return errorMsg;
        }

        /// <summary>
        /// Defaults to 0, and the table also reads 0 when no id was written, so a zero id looks the
        /// same as a missing one.
        /// </summary>
        private int saveGameId;
        /// <summary>
        /// Starts empty, but UnPackTo sets it to null when no error text was stored.
        /// </summary>
        private string errorMsg = string.Empty;


        public struct FbServerMessageSetLatestSaveGameReply : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();
            public static ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply GetRootAsFbServerMessageSetLatestSaveGameReply(ByteBuffer _bb) { return GetRootAsFbServerMessageSetLatestSaveGameReply(_bb, new ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply()); }

            /// <summary>
            /// Adds the root offset read at the buffer's position to that position to find the
            /// table.
            /// </summary>
            public static ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply GetRootAsFbServerMessageSetLatestSaveGameReply(ByteBuffer _bb, ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }
            public ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public int SaveGameId
            {
                get
                {
                    // Offset 4 is field index 0. A result of 0 means the id is absent, and 0 is
                    // returned.
                    int o = __p.__offset(4);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            public string ErrorMsg
            {
                get
                {
                    int o = __p.__offset(6);
                    // Returns null when no error string was written.
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }

            public ArraySegment<byte>? GetErrorMsgBytes()
            {
                return __p.__vector_as_arraysegment(6);
            }

            public byte[] GetErrorMsgArray() { return __p.__vector_as_array<byte>(6); }

            public static Offset<ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply> CreateFbServerMessageSetLatestSaveGameReply(FlatBufferBuilder builder,
                IFlatBufferContext context,
                int saveGameId = 0,
                StringOffset errorMsgOffset = default(StringOffset))
            {
                // The error offset must already exist, since no string can be built inside an open
                // table. Adding the error before the id does not change slot positions.
                builder.StartTable(2);
                FbServerMessageSetLatestSaveGameReply.AddErrorMsg(builder, errorMsgOffset);
                FbServerMessageSetLatestSaveGameReply.AddSaveGameId(builder, saveGameId);
                return FbServerMessageSetLatestSaveGameReply.EndFbServerMessageSetLatestSaveGameReply(builder);
            }

            public static void StartFbServerMessageSetLatestSaveGameReply(FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// An id of 0 equals the default and is not written.
            /// </summary>
            public static void AddSaveGameId(FlatBufferBuilder builder, int saveGameId) { builder.AddInt(0, saveGameId, 0); }
            /// <summary>
            /// A zero offset is skipped, leaving the error field absent.
            /// </summary>
            public static void AddErrorMsg(FlatBufferBuilder builder, StringOffset errorMsgOffset) { builder.AddOffset(1, errorMsgOffset.Value, 0); }
            public static Offset<ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply> EndFbServerMessageSetLatestSaveGameReply(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply>(o);
            }

            public ServerMessageSetLatestSaveGameReply UnPack()
            {
                var _o = new ServerMessageSetLatestSaveGameReply();
                UnPackTo(_o);
                return _o;
            }
            public ServerMessageSetLatestSaveGameReply UnPackTo(ServerMessageSetLatestSaveGameReply _o)
            {
                _o.saveGameId = this.SaveGameId;
                _o.errorMsg = this.ErrorMsg;
                return _o;
            }
            public static Offset<ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply> Pack(FlatBufferBuilder builder, ServerMessageSetLatestSaveGameReply _o, IFlatBufferContext context)
            {
                if (_o == null)
                    return default(Offset<ServerMessageSetLatestSaveGameReply.FbServerMessageSetLatestSaveGameReply>);
                // Only a null message is omitted. An empty message is stored as an empty string
                // and unpacks as "".
                var _errorMsg = _o.errorMsg == null ? default(StringOffset) : builder.CreateString(_o.errorMsg);
                return CreateFbServerMessageSetLatestSaveGameReply(
                  builder,
                  context,
                  _o.saveGameId,
                  _errorMsg);
            }
        }
    }
}
