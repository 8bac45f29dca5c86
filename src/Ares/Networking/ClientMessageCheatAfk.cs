/*
 * Defines the cheat whose payload carries no data, plus its FlatBuffers view: an empty table that
 * only marks which union member was chosen.
 */
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
public class ClientMessageCheatAfk : IClientMessageCheat
{
  public FbClientMessageCheatType GetClientMessageCheatType()
  {
    return FbClientMessageCheatType.FbClientMessageCheatAfk;
  }

  public ClientMessageCheatAfk() { }

  /// <summary>
  /// Reads and writes a table with zero fields; only its offset, held by the enclosing union,
  /// carries meaning.
  /// </summary>
  public struct FbClientMessageCheatAfk : IFlatbufferObject
  {
    private Table __p;
    public ByteBuffer ByteBuffer { get { return __p.bb; } }
    public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
    public static ClientMessageCheatAfk.FbClientMessageCheatAfk GetRootAsFbClientMessageCheatAfk(ByteBuffer _bb) { return GetRootAsFbClientMessageCheatAfk(_bb, new ClientMessageCheatAfk.FbClientMessageCheatAfk()); }
    /// <summary>
    /// Adds the root offset read at Position to Position to find the table start.
    /// </summary>
    public static ClientMessageCheatAfk.FbClientMessageCheatAfk GetRootAsFbClientMessageCheatAfk(ByteBuffer _bb, ClientMessageCheatAfk.FbClientMessageCheatAfk obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
    public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
    public ClientMessageCheatAfk.FbClientMessageCheatAfk __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }


    public static void StartFbClientMessageCheatAfk(FlatBufferBuilder builder) { builder.StartTable(0); }
    public static Offset<ClientMessageCheatAfk.FbClientMessageCheatAfk> EndFbClientMessageCheatAfk(FlatBufferBuilder builder) {
      int o = builder.EndTable();
      return new Offset<ClientMessageCheatAfk.FbClientMessageCheatAfk>(o);
    }
    public ClientMessageCheatAfk UnPack() {
      var _o = new ClientMessageCheatAfk();
      return this.UnPackTo(_o);
    }
    /// <summary>
    /// There are no fields to copy, so _o is returned as given.
    /// </summary>
    public ClientMessageCheatAfk UnPackTo(ClientMessageCheatAfk _o) {
      return _o;
    }
    public static Offset<ClientMessageCheatAfk.FbClientMessageCheatAfk> Pack(FlatBufferBuilder builder, ClientMessageCheatAfk _o, IFlatBufferContext context) {
      if (_o == null) return new Offset<ClientMessageCheatAfk.FbClientMessageCheatAfk>();
      // An empty table is still written so the union slot gets a nonzero offset to point to;
      // writing nothing would leave the member looking absent to readers.
      StartFbClientMessageCheatAfk(builder);
      return EndFbClientMessageCheatAfk(builder);
    }
  }
}

}  // namespace LansaLix.Ares.Networking
