/*
 * Wraps one cheat request as a tagged union and converts it to and from a FlatBuffers table. The
 * outer class holds the union as a type tag plus an object value. The nested struct is a read view
 * over a table in a ByteBuffer, with a one-byte tag in slot 0 and, in slot 1, an offset to the
 * chosen cheat's own table. Pack writes the chosen cheat's table first and then this table around
 * it. UnPack reads the tag and switches on it to rebuild the matching cheat object.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares.Networking
{

public class ClientMessageCheat : IFlatBufferMessageData
{
  /// <summary>
  /// Stays null after the parameterless constructor, and GetClientMessageCheatType and GetCheat
  /// dereference it. Set it first, through the other constructor or UnPackTo.
  /// </summary>
  public FbClientMessageCheatTypeUnion cheat;

  public ClientMessageCheat() {
  }

  public ClientMessageCheat(
      IClientMessageCheat setClientMessageCheat)
  {
    // The tag is taken from the cheat itself, so Type and Value cannot disagree; a null argument
    // throws NullReferenceException here.
    cheat = new FbClientMessageCheatTypeUnion()
    {
      Type = setClientMessageCheat.GetClientMessageCheatType(),
      Value = setClientMessageCheat
    };
  }

  public FbMessageType GetFbMessageType()
  {
    return FbMessageType.FbClientMessageCheat;
  }

  public FbClientMessageCheatType GetClientMessageCheatType()
  {
    return cheat.Type;
  }

  /// <summary>
  /// Returns null rather than throwing when the stored value is not a T, so callers should check
  /// GetClientMessageCheatType first or test the result.
  /// </summary>
  public T GetCheat<T>()
    where T : class, IClientMessageCheat
  {
    return cheat.Value as T;
  }

  public struct FbClientMessageCheat : IFlatbufferObject
  {
    private Table __p;
    public ByteBuffer ByteBuffer { get { return __p.bb; } }
    public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
    public static ClientMessageCheat.FbClientMessageCheat GetRootAsFbClientMessageCheat(ByteBuffer _bb) { return GetRootAsFbClientMessageCheat(_bb, new ClientMessageCheat.FbClientMessageCheat()); }
    /// <summary>
    /// The int at Position is the root offset, relative to Position; adding the two gives the
    /// absolute start of the table.
    /// </summary>
    public static ClientMessageCheat.FbClientMessageCheat GetRootAsFbClientMessageCheat(ByteBuffer _bb, ClientMessageCheat.FbClientMessageCheat obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
    public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
    public ClientMessageCheat.FbClientMessageCheat __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

    /// <summary>
    /// Slot 0 holds the tag, and a missing field reads as NONE.
    /// </summary>
    public FbClientMessageCheatType CheatType { get { int o = __p.__offset(4); return o != 0 ? (FbClientMessageCheatType)__p.bb.Get(o + __p.bb_pos) : FbClientMessageCheatType.NONE; } }
    /// <summary>
    /// Slot 1 holds an offset to the member table; the result is null when the field is absent.
    /// </summary>
    public TTable? Cheat<TTable>() where TTable : struct, IFlatbufferObject { int o = __p.__offset(6); return o != 0 ? (TTable?)__p.__union<TTable>(o + __p.bb_pos) : null; }
    /// <summary>
    /// Each CheatAs accessor calls Value on the nullable result, so it throws
    /// InvalidOperationException when slot 1 is absent. Call it only after CheatType names that
    /// member.
    /// </summary>
    public ClientMessageCheatDelay.FbClientMessageCheatDelay CheatAsFbClientMessageCheatDelay() { return Cheat<ClientMessageCheatDelay.FbClientMessageCheatDelay>().Value; }
    public ClientMessageCheatError.FbClientMessageCheatError CheatAsFbClientMessageCheatError() { return Cheat<ClientMessageCheatError.FbClientMessageCheatError>().Value; }
    public ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest CheatAsFbClientMessageCheatServerHealthRequest() { return Cheat<ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest>().Value; }
    public ClientMessageCheatAfk.FbClientMessageCheatAfk CheatAsFbClientMessageCheatAfk() { return Cheat<ClientMessageCheatAfk.FbClientMessageCheatAfk>().Value; }
    public ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes CheatAsFbClientMessageCheatSendExtraBytes() { return Cheat<ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes>().Value; }

    public static Offset<ClientMessageCheat.FbClientMessageCheat> CreateFbClientMessageCheat(FlatBufferBuilder builder,
      IFlatBufferContext context,
      FbClientMessageCheatType cheat_type = FbClientMessageCheatType.NONE,
      int cheatOffset = 0) {
      // The offset is added before the one-byte tag so the larger field comes first and padding
      // stays small; readers find each field by slot, not by write order.
      builder.StartTable(2);
      ClientMessageCheat.FbClientMessageCheat.AddCheat(builder, cheatOffset);
      ClientMessageCheat.FbClientMessageCheat.AddCheatType(builder, cheat_type);
      return ClientMessageCheat.FbClientMessageCheat.EndFbClientMessageCheat(builder);
    }

    public static void StartFbClientMessageCheat(FlatBufferBuilder builder) { builder.StartTable(2); }
    public static void AddCheatType(FlatBufferBuilder builder, FbClientMessageCheatType cheatType) { builder.AddByte(0, (byte)cheatType, 0); }
    public static void AddCheat(FlatBufferBuilder builder, int cheatOffset) { builder.AddOffset(1, cheatOffset, 0); }
    public static Offset<ClientMessageCheat.FbClientMessageCheat> EndFbClientMessageCheat(FlatBufferBuilder builder) {
      int o = builder.EndTable();
      return new Offset<ClientMessageCheat.FbClientMessageCheat>(o);
    }
    public ClientMessageCheat UnPack() {
      var _o = new ClientMessageCheat();
      return this.UnPackTo(_o);
    }
    public ClientMessageCheat UnPackTo(ClientMessageCheat _o) {
      // A fresh union is always made, so any earlier cheat held by _o is replaced.
      _o.cheat = new FbClientMessageCheatTypeUnion();
      _o.cheat.Type = this.CheatType;
      switch (this.CheatType) {
        case FbClientMessageCheatType.FbClientMessageCheatDelay:
          _o.cheat.Value = this.Cheat<ClientMessageCheatDelay.FbClientMessageCheatDelay>().HasValue ? this.Cheat<ClientMessageCheatDelay.FbClientMessageCheatDelay>().Value.UnPack() : null;
          break;
        case FbClientMessageCheatType.FbClientMessageCheatError:
          _o.cheat.Value = this.Cheat<ClientMessageCheatError.FbClientMessageCheatError>().HasValue ? this.Cheat<ClientMessageCheatError.FbClientMessageCheatError>().Value.UnPack() : null;
          break;
        case FbClientMessageCheatType.FbClientMessageCheatServerHealthRequest:
          _o.cheat.Value = this.Cheat<ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest>().HasValue ? this.Cheat<ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest>().Value.UnPack() : null;
          break;
        case FbClientMessageCheatType.FbClientMessageCheatAfk:
          _o.cheat.Value = this.Cheat<ClientMessageCheatAfk.FbClientMessageCheatAfk>().HasValue ? this.Cheat<ClientMessageCheatAfk.FbClientMessageCheatAfk>().Value.UnPack() : null;
          break;
        case FbClientMessageCheatType.FbClientMessageCheatSendExtraBytes:
          _o.cheat.Value = this.Cheat<ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes>().HasValue ? this.Cheat<ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes>().Value.UnPack() : null;
          break;
        // NONE or an unknown tag keeps Type but leaves Value null.
        default: break;
      }
      return _o;
    }
    public static Offset<ClientMessageCheat.FbClientMessageCheat> Pack(FlatBufferBuilder builder, ClientMessageCheat _o, IFlatBufferContext context) {
      // A null message yields the default offset of 0.
      if (_o == null) return new Offset<ClientMessageCheat.FbClientMessageCheat>();
      var _cheat_type = _o.cheat == null ? FbClientMessageCheatType.NONE : _o.cheat.Type;
      // The member's table is packed before CreateFbClientMessageCheat starts this one, because
      // the builder does not allow a table to be started while another is open. With no union the
      // offset is 0, which equals the field default, so slot 1 is not written.
      var _cheat = _o.cheat == null ? 0 : FbClientMessageCheatTypeUnion.Pack(builder, _o.cheat, context);
      return CreateFbClientMessageCheat(
        builder,
        context,
        _cheat_type,
        _cheat);
    }
  }
}

}  // namespace LansaLix.Ares.Networking
