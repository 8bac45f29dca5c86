/*
 * Mirrors a four-byte FlatBuffers struct holding one int handle. FbHandleAbilityInUse reads the
 * value in place from a ByteBuffer, CreateFbHandleAbilityInUse writes it into a builder, and
 * UnPack and Pack move it to and from the mutable FbHandleAbilityInUseT.
 */
namespace LansaLix.Ares
{

using global::System;

using FlatBuffers;

public struct FbHandleAbilityInUse : IFlatbufferObject
{
  private Struct __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
  public FbHandleAbilityInUse __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Read straight from the buffer at the position given to __init on every access, with nothing
  /// cached.
  /// </summary>
  public int Handle { get { return __p.bb.GetInt(__p.bb_pos + 0); } }

  public static Offset<FbHandleAbilityInUse> CreateFbHandleAbilityInUse(FlatBufferBuilder builder, IFlatBufferContext context, int Handle) {
    // Prep pads the builder to 4-byte alignment and reserves room for the int. Because the builder
    // fills backwards, builder.Offset after PutInt marks the struct's first byte.
    builder.Prep(4, 4);
    builder.PutInt(Handle);
    return new Offset<FbHandleAbilityInUse>(builder.Offset);
  }
  public FbHandleAbilityInUseT UnPack() {
    var _o = new FbHandleAbilityInUseT();
    return this.UnPackTo(_o);
  }
  public FbHandleAbilityInUseT UnPackTo(FbHandleAbilityInUseT _o) {
    _o.Handle = this.Handle;
    return _o;
  }
  public static Offset<FbHandleAbilityInUse> Pack(FlatBufferBuilder builder, FbHandleAbilityInUseT _o, IFlatBufferContext context) {
    return CreateFbHandleAbilityInUse(builder, context, _o.Handle);
  }
}

public class FbHandleAbilityInUseT
{
  public int Handle { get; set; }

  public FbHandleAbilityInUseT() {
    this.Handle = 0;
  }
}

}
