/*
 * Defines FbHandleInven as a four-byte FlatBuffers struct with one int handle. The struct view
 * reads the int in place, CreateFbHandleInven writes it, and UnPack and Pack convert it to and
 * from FbHandleInvenT.
 */
namespace LansaLix.Ares
{

using global::System;

using FlatBuffers;

public struct FbHandleInven : IFlatbufferObject
{
  private Struct __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
  public FbHandleInven __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public int Handle { get { return __p.bb.GetInt(__p.bb_pos + 0); } }

  public static Offset<FbHandleInven> CreateFbHandleInven(FlatBufferBuilder builder, IFlatBufferContext context, int Handle) {
    // Aligns to 4 bytes and writes the int. The returned offset is the struct's start, for the
    // enclosing table or vector under construction to record.
    builder.Prep(4, 4);
    builder.PutInt(Handle);
    return new Offset<FbHandleInven>(builder.Offset);
  }
  public FbHandleInvenT UnPack() {
    var _o = new FbHandleInvenT();
    return this.UnPackTo(_o);
  }
  public FbHandleInvenT UnPackTo(FbHandleInvenT _o) {
    _o.Handle = this.Handle;
    return _o;
  }
  public static Offset<FbHandleInven> Pack(FlatBufferBuilder builder, FbHandleInvenT _o, IFlatBufferContext context) {
    return CreateFbHandleInven(builder, context, _o.Handle);
  }
}

public class FbHandleInvenT
{
  public int Handle { get; set; }

  public FbHandleInvenT() {
    this.Handle = 0;
  }
}

}
