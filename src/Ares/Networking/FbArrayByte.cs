/*
 * Wraps a byte array in a one-field FlatBuffers table. FbArrayByte is the managed object, and
 * FbFbArrayByte is a view over a serialized buffer. Pack writes the bytes as a vector first and
 * then a table that holds its offset. UnPack reads that vector back into a new array. A null
 * object packs to a default offset, and a null array packs a table without the field. Since a
 * missing field reads back as an empty array, a null array comes back empty after a round trip.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
/// <summary>
/// A byte array as its own table, so a message can carry a whole file (a save) as one field. It
/// converts to and from byte[]; a null array stays null.
/// </summary>
public class FbArrayByte
{
  /// <summary>
  /// It defaults to empty, so an object built with the parameterless constructor and then packed
  /// writes an empty vector. Passing null to the other constructor still stores null.
  /// </summary>
  public byte[] bytes = Array.Empty<byte>();

  public FbArrayByte() { }

  public FbArrayByte(byte[] setBytes)
  {
    this.bytes = setBytes;
  }

  public static explicit operator FbArrayByte(byte[] setBytes)
  {
    // The explicit casts keep null as null in both directions instead of wrapping it or throwing.
    return setBytes == null ? null : new FbArrayByte(setBytes);
  }

  public static explicit operator byte[](FbArrayByte arrayByte)
  {
    return arrayByte?.bytes;
  }

  public struct FbFbArrayByte : IFlatbufferObject
  {
    private Table __p;
    public ByteBuffer ByteBuffer { get { return __p.bb; } }
    public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
    public static FbArrayByte.FbFbArrayByte GetRootAsFbFbArrayByte(ByteBuffer _bb) { return GetRootAsFbFbArrayByte(_bb, new FbArrayByte.FbFbArrayByte()); }
    /// <summary>
    /// The buffer starts with an int offset to the root table, counted from the current position.
    /// That is why it is added to Position.
    /// </summary>
    public static FbArrayByte.FbFbArrayByte GetRootAsFbFbArrayByte(ByteBuffer _bb, FbArrayByte.FbFbArrayByte obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
    public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
    public FbArrayByte.FbFbArrayByte __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

    /// <summary>
    /// Slot 4 is the vtable entry of the table's first and only field. An offset of 0 means the
    /// field was not written, so every index reads as 0 and BytesLength is 0.
    /// </summary>
    public byte Bytes(int j) { int o = __p.__offset(4); return o != 0 ? __p.bb.Get(__p.__vector(o) + j * 1) : (byte)0; }
    public int BytesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
    public ArraySegment<byte>? GetBytesBytes() { return __p.__vector_as_arraysegment(4); }
    public byte[] GetBytesArray() { return __p.__vector_as_array<byte>(4); }

    public static Offset<FbArrayByte.FbFbArrayByte> CreateFbFbArrayByte(FlatBufferBuilder builder,
      IFlatBufferContext context,
      VectorOffset bytesOffset = default(VectorOffset)) {
      // Reserves one field slot, matching the single bytes field.
      builder.StartTable(1);
      FbArrayByte.FbFbArrayByte.AddBytes(builder, bytesOffset);
      return FbArrayByte.FbFbArrayByte.EndFbFbArrayByte(builder);
    }

    public static void StartFbFbArrayByte(FlatBufferBuilder builder) { builder.StartTable(1); }
    public static void AddBytes(FlatBufferBuilder builder, VectorOffset bytesOffset) { builder.AddOffset(0, bytesOffset.Value, 0); }
    /// <summary>
    /// Bytes have element size and alignment of 1, and the whole array is written in one Add.
    /// Passing a null data throws here, which is why Pack checks for null first.
    /// </summary>
    public static VectorOffset CreateBytesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, byte[] data) { builder.StartVector(1, data.Length, 1); builder.Add(data); return builder.EndVector(); }
    public static Offset<FbArrayByte.FbFbArrayByte> EndFbFbArrayByte(FlatBufferBuilder builder) {
      int o = builder.EndTable();
      return new Offset<FbArrayByte.FbFbArrayByte>(o);
    }
    public FbArrayByte UnPack() {
      var _o = new FbArrayByte();
      return this.UnPackTo(_o);
    }
    public FbArrayByte UnPackTo(FbArrayByte _o) {
      // When the read gives null because no vector was written, it falls back to an empty array so
      // callers never see null after unpacking.
      _o.bytes = this.GetBytesArray() ?? Array.Empty<byte>();
      return _o;
    }
    public static Offset<FbArrayByte.FbFbArrayByte> Pack(FlatBufferBuilder builder, FbArrayByte _o, IFlatBufferContext context) {
      if (_o == null) return new Offset<FbArrayByte.FbFbArrayByte>();
      // A default VectorOffset has value 0. AddOffset then leaves the field out, so the table is
      // written without bytes.
      var _bytes = _o.bytes == null ? default(VectorOffset) : CreateBytesVectorBlock(builder, context, _o.bytes);
      return CreateFbFbArrayByte(
        builder,
        context,
        _bytes);
    }
  }
}

}  // namespace LansaLix.Ares.Networking
