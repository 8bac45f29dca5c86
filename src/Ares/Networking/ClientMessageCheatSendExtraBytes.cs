/*
 * Carries a cheat that asks for a count of extra bytes and maps that int to a one-field
 * FlatBuffers table. Pack writes numExtraBytes through CreateFbClientMessageCheatSendExtraBytes.
 * UnPack reads it back through NumExtraBytes, which returns 0 when the field was not stored.
 */
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
public class ClientMessageCheatSendExtraBytes : IClientMessageCheat
{
  public int numExtraBytes;

  public FbClientMessageCheatType GetClientMessageCheatType()
  {
    return FbClientMessageCheatType.FbClientMessageCheatSendExtraBytes;
  }

  public ClientMessageCheatSendExtraBytes() { }

  /// <summary>
  /// Stored unchanged with no range check, so zero or negative counts are kept as given.
  /// </summary>
  public ClientMessageCheatSendExtraBytes(
        int numExtraBytes)
    {
        this.numExtraBytes = numExtraBytes;
    }

  public struct FbClientMessageCheatSendExtraBytes : IFlatbufferObject
  {
    private Table __p;
    public ByteBuffer ByteBuffer { get { return __p.bb; } }
    public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
    public static ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes GetRootAsFbClientMessageCheatSendExtraBytes(ByteBuffer _bb) { return GetRootAsFbClientMessageCheatSendExtraBytes(_bb, new ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes()); }
    public static ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes GetRootAsFbClientMessageCheatSendExtraBytes(ByteBuffer _bb, ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
    public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
    public ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

    /// <summary>
    /// Slot 0, read as a 4-byte int at the field's position in the table.
    /// </summary>
    public int NumExtraBytes { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

    public static Offset<ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes> CreateFbClientMessageCheatSendExtraBytes(FlatBufferBuilder builder,
      IFlatBufferContext context,
      int numExtraBytes = 0) {
      builder.StartTable(1);
      // A count of 0 equals the default and the builder skips it, giving an empty table that still
      // reads back as 0; a count of 16 stores 16 in slot 0.
      ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes.AddNumExtraBytes(builder, numExtraBytes);
      return ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes.EndFbClientMessageCheatSendExtraBytes(builder);
    }

    public static void StartFbClientMessageCheatSendExtraBytes(FlatBufferBuilder builder) { builder.StartTable(1); }
    public static void AddNumExtraBytes(FlatBufferBuilder builder, int numExtraBytes) { builder.AddInt(0, numExtraBytes, 0); }
    public static Offset<ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes> EndFbClientMessageCheatSendExtraBytes(FlatBufferBuilder builder) {
      int o = builder.EndTable();
      return new Offset<ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes>(o);
    }
    public ClientMessageCheatSendExtraBytes UnPack() {
      var _o = new ClientMessageCheatSendExtraBytes();
      return this.UnPackTo(_o);
    }
    /// <summary>
    /// Overwrites the one field of _o and returns the same instance.
    /// </summary>
    public ClientMessageCheatSendExtraBytes UnPackTo(ClientMessageCheatSendExtraBytes _o) {
      _o.numExtraBytes = this.NumExtraBytes;
      return _o;
    }
    public static Offset<ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes> Pack(FlatBufferBuilder builder, ClientMessageCheatSendExtraBytes _o, IFlatBufferContext context) {
      // A null message yields the default offset of 0 and writes nothing to the builder.
      if (_o == null) return new Offset<ClientMessageCheatSendExtraBytes.FbClientMessageCheatSendExtraBytes>();
      return CreateFbClientMessageCheatSendExtraBytes(
        builder,
        context,
        _o.numExtraBytes);
    }
  }
}

}  // namespace LansaLix.Ares.Networking
