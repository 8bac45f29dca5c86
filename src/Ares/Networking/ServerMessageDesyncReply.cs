/*
 * Holds the server's reply to a reported desync, a frame number and a report string, and converts
 * it to and from a two-field FlatBuffers table. ServerMessage wraps it in its union. The nested
 * struct's Pack writes the string before opening the table, and UnPackTo copies both fields
 * straight back.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// The server's answer to a desync the client reported: the frame it is about and the
    /// server's report for that frame.
    /// </summary>
    public class ServerMessageDesyncReply : IServerMessage
    {
        /// <summary>
        /// -1 matches the default used by AddDesyncFrame and DesyncFrame, so a frame that was never
        /// set is not written and still reads back as -1.
        /// </summary>
        private int desyncFrame = -1;
        /// <summary>
        /// Starts empty, but unpacking a table without the string sets it to null, and packing null
        /// writes no string. An empty string is still written and reads back empty.
        /// </summary>
        private string desyncReport = string.Empty;

        public ServerMessageDesyncReply() { }

        public ServerMessageDesyncReply(int setDesyncFrame, string setDesyncReport)
        {
            desyncFrame = setDesyncFrame;
            desyncReport = setDesyncReport;
        }

        public int GetDesyncFrame()
        {
            return desyncFrame;
        }

        public string GetDesyncReport()
        {
            return desyncReport;
        }

        public FbServerMessageType GetServerMessageType()
        {
            return FbServerMessageType.FbServerMessageDesyncReply;
        }

        public struct FbServerMessageDesyncReply : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();
            public static ServerMessageDesyncReply.FbServerMessageDesyncReply GetRootAsFbServerMessageDesyncReply(ByteBuffer _bb) { return GetRootAsFbServerMessageDesyncReply(_bb, new ServerMessageDesyncReply.FbServerMessageDesyncReply()); }
            public static ServerMessageDesyncReply.FbServerMessageDesyncReply GetRootAsFbServerMessageDesyncReply(ByteBuffer _bb, ServerMessageDesyncReply.FbServerMessageDesyncReply obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }
            public ServerMessageDesyncReply.FbServerMessageDesyncReply __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// An absent slot reads as -1; for example, a frame of -1 given to AddDesyncFrame is
            /// left out and comes back as -1 here.
            /// </summary>
            public int DesyncFrame { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : -1; } }
            public string DesyncReport { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            /// <summary>
            /// Gives the report's raw UTF-8 bytes without building a string, or null when the field
            /// is absent.
            /// </summary>
            public ArraySegment<byte>? GetDesyncReportBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetDesyncReportArray() { return __p.__vector_as_array<byte>(6); }

            public static Offset<ServerMessageDesyncReply.FbServerMessageDesyncReply> CreateFbServerMessageDesyncReply(FlatBufferBuilder builder,
                IFlatBufferContext context,
                int desyncFrame = -1,
                StringOffset desyncReportOffset = default(StringOffset))
            {
                // The report string must already be in the buffer, since the builder cannot create
                // a string while this table is open.
                builder.StartTable(2);
                ServerMessageDesyncReply.FbServerMessageDesyncReply.AddDesyncReport(builder, desyncReportOffset);
                ServerMessageDesyncReply.FbServerMessageDesyncReply.AddDesyncFrame(builder, desyncFrame);
                return ServerMessageDesyncReply.FbServerMessageDesyncReply.EndFbServerMessageDesyncReply(builder);
            }

            public static void StartFbServerMessageDesyncReply(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddDesyncFrame(FlatBufferBuilder builder, int desyncFrame) { builder.AddInt(0, desyncFrame, -1); }
            public static void AddDesyncReport(FlatBufferBuilder builder, StringOffset desyncReportOffset) { builder.AddOffset(1, desyncReportOffset.Value, 0); }
            public static Offset<ServerMessageDesyncReply.FbServerMessageDesyncReply> EndFbServerMessageDesyncReply(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ServerMessageDesyncReply.FbServerMessageDesyncReply>(o);
            }

            public ServerMessageDesyncReply UnPack()
            {
                var _o = new ServerMessageDesyncReply();
                UnPackTo(_o);
                return _o;
            }

            public ServerMessageDesyncReply UnPackTo(ServerMessageDesyncReply _o)
            {
                _o.desyncFrame = this.DesyncFrame;
                _o.desyncReport = this.DesyncReport;
                return _o;
            }
            public static Offset<ServerMessageDesyncReply.FbServerMessageDesyncReply> Pack(FlatBufferBuilder builder, ServerMessageDesyncReply _o, IFlatBufferContext context)
            {
                if (_o == null)
                    return default(Offset<ServerMessageDesyncReply.FbServerMessageDesyncReply>);
                // The string is built before CreateFbServerMessageDesyncReply opens the table. A
                // null report becomes the default offset, which AddDesyncReport leaves out because
                // it equals the default of 0.
                var _desyncReport = _o.desyncReport == null ? default(StringOffset) : builder.CreateString(_o.desyncReport);
                return CreateFbServerMessageDesyncReply(
                  builder,
                  context,
                  _o.desyncFrame,
                  _desyncReport);
            }
        }
    }
}
