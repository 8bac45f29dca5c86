/*
 * Holds a health reply, made of a frame-lag count and a report string, and converts it to and from
 * a FlatBuffers table through the nested struct. To send, Pack builds the report string and then
 * calls CreateFbServerMessageHealthReply, which opens a two-field table, fills it and closes it.
 * To receive, GetRootAsFbServerMessageHealthReply places a view over a ByteBuffer, and UnPack or
 * UnPackTo copies its fields onto an instance. The struct keeps only a Table position, so each
 * property reads the buffer again on every access.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking
{
    public class ServerMessageHealthReply : IServerMessage
    {
        public FbServerMessageType GetServerMessageType()
        {
            return FbServerMessageType.FbServerMessageHealthReply;
        }

        //members
        public int numFramesBehind = -1;
        /// <summary>
        /// Starts empty, but UnPackTo replaces it with null when the table carries no report.
        /// </summary>
        public string healthReport = string.Empty;

        public ServerMessageHealthReply()
        {

        }

        public ServerMessageHealthReply(string setHealthReport)
        {
            healthReport = setHealthReport;
        }
        public ServerMessageHealthReply(int setNumFramesBehind)
        {
            numFramesBehind = setNumFramesBehind;
        }

        public struct FbServerMessageHealthReply : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }

                    public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();

                    public static ServerMessageHealthReply.FbServerMessageHealthReply GetRootAsFbServerMessageHealthReply(ByteBuffer _bb) { return GetRootAsFbServerMessageHealthReply(_bb, new ServerMessageHealthReply.FbServerMessageHealthReply()); }

                    /// <summary>
                    /// The int at the buffer's current position is the root table's offset from
                    /// that position, so the two are added. Example: Position 8 holding 12 puts the
                    /// table at 20.
                    /// </summary>
                    public static ServerMessageHealthReply.FbServerMessageHealthReply GetRootAsFbServerMessageHealthReply(ByteBuffer _bb, ServerMessageHealthReply.FbServerMessageHealthReply obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }
            public ServerMessageHealthReply.FbServerMessageHealthReply __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public int NumFramesBehind
            {
                get
                {
                    // Vtable offsets 4, 6, … belong to field indexes 0, 1, …. A result of 0 means
                    // the field was not written, so the schema default 0 is returned.
                    int o = __p.__offset(4);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            public string HealthReport
            {
                get
                {
                    int o = __p.__offset(6);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }

            /// <summary>
            /// Gives the report's raw UTF-8 bytes from field index 1 without building a string.
            /// </summary>
            public ArraySegment<byte>? GetHealthReportBytes()
            {
                return __p.__vector_as_arraysegment(6);
            }

            public byte[] GetHealthReportArray() { return __p.__vector_as_array<byte>(6); }
            public static Offset<ServerMessageHealthReply.FbServerMessageHealthReply> CreateFbServerMessageHealthReply(FlatBufferBuilder builder,
                IFlatBufferContext context,
                int numFramesBehind = 0,
                StringOffset healthReportOffset = default(StringOffset))
            {
                // The string offset must already exist, because FlatBuffers cannot build a string
                // while a table is open. Adding the report before the count does not change where
                // each lands, since every Add names its slot.
                builder.StartTable(2);
                ServerMessageHealthReply.FbServerMessageHealthReply.AddHealthReport(builder, healthReportOffset);
                ServerMessageHealthReply.FbServerMessageHealthReply.AddNumFramesBehind(builder, numFramesBehind);
                return FbServerMessageHealthReply.EndFbServerMessageHealthReply(builder);
            }

            public static void StartFbServerMessageHealthReply(FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// The third argument is the default, and a value equal to it is skipped, so 0 writes
            /// no bytes.
            /// </summary>
            public static void AddNumFramesBehind(FlatBufferBuilder builder, int numFramesBehind) { builder.AddInt(0, numFramesBehind, 0); }
            /// <summary>
            /// A zero offset, as from default(StringOffset), is skipped and leaves the report
            /// absent.
            /// </summary>
            public static void AddHealthReport(FlatBufferBuilder builder, StringOffset healthReportOffset) { builder.AddOffset(1, healthReportOffset.Value, 0); }
            public static Offset<ServerMessageHealthReply.FbServerMessageHealthReply> EndFbServerMessageHealthReply(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<ServerMessageHealthReply.FbServerMessageHealthReply>(o);
            }

            public ServerMessageHealthReply UnPack()
            {
                var _o = new ServerMessageHealthReply();
                UnPackTo(_o);
                return _o;
            }
            /// <summary>
            /// The nested struct writes the enclosing class's fields directly, and an absent field
            /// overwrites with null or 0.
            /// </summary>
            public ServerMessageHealthReply UnPackTo(ServerMessageHealthReply _o)
            {
                _o.numFramesBehind = this.NumFramesBehind;
                _o.healthReport = this.HealthReport;
                return _o;
            }
            public static Offset<ServerMessageHealthReply.FbServerMessageHealthReply> Pack(FlatBufferBuilder builder, ServerMessageHealthReply _o, IFlatBufferContext context)
            {
                // A null message returns an offset of 0 and writes nothing to the builder.
                if (_o == null)
                    return default(Offset<ServerMessageHealthReply.FbServerMessageHealthReply>);
                // A null report becomes the zero offset and is omitted. An empty string is still
                // written and reads back as empty.
                var _healthReport = _o.healthReport == null ? default(StringOffset) : builder.CreateString(_o.healthReport);
                return CreateFbServerMessageHealthReply(
                  builder,
                  context,
                  _o.numFramesBehind,
                  _healthReport);
            }
        }
    }
}
