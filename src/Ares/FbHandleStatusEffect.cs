/*
 * Holds a status-effect handle as a four-byte FlatBuffers struct whose only field is an int. The
 * struct view reads it in place, CreateFbHandleStatusEffect writes it into a builder, and UnPack
 * and Pack copy it to and from the mutable FbHandleStatusEffectT.
 */
namespace LansaLix.Ares
{

using global::System;

using FlatBuffers;

public struct FbHandleStatusEffect : IFlatbufferObject
{
  private Struct __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
  public FbHandleStatusEffect __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Offset 0 is the only field, so the whole struct is this one int.
  /// </summary>
  public int Handle { get { return __p.bb.GetInt(__p.bb_pos + 0); } }

  public static Offset<FbHandleStatusEffect> CreateFbHandleStatusEffect(FlatBufferBuilder builder, IFlatBufferContext context, int Handle) {
    builder.Prep(4, 4);
    builder.PutInt(Handle);
    return new Offset<FbHandleStatusEffect>(builder.Offset);
  }
  public FbHandleStatusEffectT UnPack() {
    var _o = new FbHandleStatusEffectT();
    return this.UnPackTo(_o);
  }
  public FbHandleStatusEffectT UnPackTo(FbHandleStatusEffectT _o) {
    _o.Handle = this.Handle;
    return _o;
  }
  public static Offset<FbHandleStatusEffect> Pack(FlatBufferBuilder builder, FbHandleStatusEffectT _o, IFlatBufferContext context) {
    return CreateFbHandleStatusEffect(builder, context, _o.Handle);
  }
}

public class FbHandleStatusEffectT
{
  public int Handle { get; set; }

  public FbHandleStatusEffectT() {
    // A new object starts at handle 0, which is also what Pack writes unless Handle is set first.
    this.Handle = 0;
  }
}

}
