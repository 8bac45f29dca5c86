/*
 * Carries the ServerDebugTrace entries for one frame and converts them to and from a FlatBuffers
 * byte array. SerializeToBinary packs the object through the nested FbServerDebugData table, whose
 * Pack turns each trace into an FbServerDebugTrace via ServerDebugTrace.ToFbCommand, builds the
 * offset vector and finishes the buffer. DeserializeFromBinary reads the root table back, and
 * UnPack rebuilds the list with ServerDebugTrace.FromFbCommand. The table has a single field,
 * traces, in vtable slot 0 (field offset 4).
 */
using System.Collections.Generic;
using FlatBuffers;
using LansaLix.Ares;

namespace LansaLix
{
    /// <summary>
    /// The traces one side recorded for a frame; the server sends its own with each world state
    /// frame so the client can compare them with its own (ServerDebug).
    /// </summary>
    public class ServerDebugData
    {
        public List<ServerDebugTrace> traces = new List<ServerDebugTrace>();

        public static ServerDebugData DeserializeFromBinary(byte[] fbBuffer)
        {
            // The array is read in place; UnPack then copies every trace out into new objects.
            var fbByteBuffer = new ByteBuffer(fbBuffer);
            var fbServerDebugData = FbServerDebugData.GetRootAsFbServerDebugData(fbByteBuffer);
            return fbServerDebugData.UnPack();
        }

        public byte[] SerializeToBinary(IFlatBufferContext context = null)
        {
            // 1024 is only the builder's starting size, and the builder grows as traces are added.
            // ToSizedArray returns only the written bytes, not the unused part of the builder's
            // space.
            var flatBufferBuilder = new FlatBufferBuilder(1024);
            FbServerDebugData.FinishFbServerDebugDataBuffer(flatBufferBuilder,
                FbServerDebugData.Pack(flatBufferBuilder, this, context));
            return flatBufferBuilder.DataBuffer.ToSizedArray();
        }

        public struct FbServerDebugData : IFlatbufferObject
        {
          private Table __p;
          public ByteBuffer ByteBuffer { get { return __p.bb; } }
          public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
          public static FbServerDebugData GetRootAsFbServerDebugData(ByteBuffer _bb) { return GetRootAsFbServerDebugData(_bb, new FbServerDebugData()); }
          /// <summary>
          /// The first int at the buffer's position is the offset to the root table, relative to
          /// that position.
          /// </summary>
          public static FbServerDebugData GetRootAsFbServerDebugData(ByteBuffer _bb, FbServerDebugData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
          public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
          public FbServerDebugData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

          /// <summary>
          /// Returns null when the traces field is absent (vtable offset 0). Otherwise element j is
          /// read as a 4-byte offset at j * 4 in the vector and followed to its table; j must be
          /// below TracesLength.
          /// </summary>
          public FbServerDebugTrace? Traces(int j) { int o = __p.__offset(4); return o != 0 ? (FbServerDebugTrace?)(new FbServerDebugTrace()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
          /// <summary>
          /// An absent field reads as length 0, so a buffer without traces unpacks to an empty
          /// list.
          /// </summary>
          public int TracesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

          public static Offset<FbServerDebugData> CreateFbServerDebugData(FlatBufferBuilder builder, IFlatBufferContext context,
              VectorOffset tracesOffset = default(VectorOffset)) {
            builder.StartTable(1);
            AddTraces(builder, tracesOffset);
            return EndFbServerDebugData(builder);
          }

          public static void StartFbServerDebugData(FlatBufferBuilder builder) { builder.StartTable(1); }
          public static void AddTraces(FlatBufferBuilder builder, VectorOffset tracesOffset) { builder.AddOffset(0, tracesOffset.Value, 0); }
          /// <summary>
          /// Offsets are added from last to first because the builder writes back to front, so the
          /// finished vector reads in the original order.
          /// </summary>
          public static VectorOffset CreateTracesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<FbServerDebugTrace>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
          public static void StartTracesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
          public static Offset<FbServerDebugData> EndFbServerDebugData(FlatBufferBuilder builder) {
            int o = builder.EndTable();
            return new Offset<FbServerDebugData>(o);
          }
          public static void FinishFbServerDebugDataBuffer(FlatBufferBuilder builder, Offset<FbServerDebugData> offset) { builder.Finish(offset.Value); }

          public ServerDebugData UnPack() {
            var _o = new ServerDebugData();
            this.UnPackTo(_o);
            return _o;
          }
          public ServerDebugData UnPackTo(ServerDebugData _o) {
            _o.traces = new List<ServerDebugTrace>();
            // A missing element becomes a null entry in the list rather than being dropped.
            for (int _j = 0; _j < this.TracesLength; ++_j) {_o.traces.Add(this.Traces(_j).HasValue ? ServerDebugTrace.FromFbCommand(this.Traces(_j).Value.UnPack()) : null);}
            return _o;
          }

          public static Offset<FbServerDebugData> Pack(FlatBufferBuilder builder, ServerDebugData _o, IFlatBufferContext context) {
            if (_o == null) return default(Offset<FbServerDebugData>);
            var _traces = default(VectorOffset);
            // When traces is null no vector is written and the field stays absent, which UnPackTo
            // reads back as an empty list, not null.
            if (_o.traces != null) {
              var __traces = new Offset<FbServerDebugTrace>[_o.traces.Count];
              // Every trace table is packed before the vector is started, because FlatBuffers
              // cannot build a nested object while a vector is open.
              for (var _j = 0; _j < __traces.Length; ++_j) { __traces[_j] = FbServerDebugTrace.Pack(builder, ServerDebugTrace.ToFbCommand(_o.traces[_j]), context); }
              _traces = CreateTracesVector(builder, context, __traces);
            }
            return CreateFbServerDebugData(builder, context,
              _traces);
          }
        }
    }
}
