/*
 * Carries a delay cheat with an int delayMs and a blocking flag, and maps it to a two-field
 * FlatBuffers table. Pack passes the class fields to CreateFbClientMessageCheatDelay. UnPack reads
 * them back through the DelayMs and Blocking accessors, which return 0 and false for fields that
 * were not stored.
 */
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
public class ClientMessageCheatDelay : IClientMessageCheat
{
  public int delayMs;
  public bool blocking;

  public FbClientMessageCheatType GetClientMessageCheatType()
  {
    return FbClientMessageCheatType.FbClientMessageCheatDelay;
  }

  public ClientMessageCheatDelay() { }

  /// <summary>
  /// timeMs is stored unchanged with no range check, so negative values pass through.
  /// </summary>
  public ClientMessageCheatDelay(
        int timeMs,
        bool blocking)
    {
        delayMs = timeMs;
        this.blocking = blocking;
    }

  public struct FbClientMessageCheatDelay : IFlatbufferObject
  {
    private Table __p;
    public ByteBuffer ByteBuffer { get { return __p.bb; } }
    public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
    public static ClientMessageCheatDelay.FbClientMessageCheatDelay GetRootAsFbClientMessageCheatDelay(ByteBuffer _bb) { return GetRootAsFbClientMessageCheatDelay(_bb, new ClientMessageCheatDelay.FbClientMessageCheatDelay()); }
    public static ClientMessageCheatDelay.FbClientMessageCheatDelay GetRootAsFbClientMessageCheatDelay(ByteBuffer _bb, ClientMessageCheatDelay.FbClientMessageCheatDelay obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
    public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
    public ClientMessageCheatDelay.FbClientMessageCheatDelay __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

    /// <summary>
    /// Slot 0 is a 4-byte int. Slot 1, read below, is a single byte where any nonzero value reads
    /// as true.
    /// </summary>
    public int DelayMs { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
    public bool Blocking { get { int o = __p.__offset(6); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

    public static Offset<ClientMessageCheatDelay.FbClientMessageCheatDelay> CreateFbClientMessageCheatDelay(FlatBufferBuilder builder,
      IFlatBufferContext context,
      int delayMs = 0,
      bool blocking = false) {
      builder.StartTable(2);
      // The builder skips values equal to their defaults. Pack of (0, false) therefore writes an
      // empty table, yet the reader still yields 0 and false. Pack of (250, true) stores 250 in
      // slot 0 and 1 in slot 1.
      ClientMessageCheatDelay.FbClientMessageCheatDelay.AddDelayMs(builder, delayMs);
      ClientMessageCheatDelay.FbClientMessageCheatDelay.AddBlocking(builder, blocking);
      return ClientMessageCheatDelay.FbClientMessageCheatDelay.EndFbClientMessageCheatDelay(builder);
    }

    public static void StartFbClientMessageCheatDelay(FlatBufferBuilder builder) { builder.StartTable(2); }
    public static void AddDelayMs(FlatBufferBuilder builder, int delayMs) { builder.AddInt(0, delayMs, 0); }
    public static void AddBlocking(FlatBufferBuilder builder, bool blocking) { builder.AddBool(1, blocking, false); }
    public static Offset<ClientMessageCheatDelay.FbClientMessageCheatDelay> EndFbClientMessageCheatDelay(FlatBufferBuilder builder) {
      int o = builder.EndTable();
      return new Offset<ClientMessageCheatDelay.FbClientMessageCheatDelay>(o);
    }
    public ClientMessageCheatDelay UnPack() {
      var _o = new ClientMessageCheatDelay();
      return this.UnPackTo(_o);
    }
    /// <summary>
    /// Overwrites both fields of _o and returns the same instance.
    /// </summary>
    public ClientMessageCheatDelay UnPackTo(ClientMessageCheatDelay _o) {
      _o.delayMs = this.DelayMs;
      _o.blocking = this.Blocking;
      return _o;
    }
    public static Offset<ClientMessageCheatDelay.FbClientMessageCheatDelay> Pack(FlatBufferBuilder builder, ClientMessageCheatDelay _o, IFlatBufferContext context) {
      if (_o == null) return new Offset<ClientMessageCheatDelay.FbClientMessageCheatDelay>();
      return CreateFbClientMessageCheatDelay(
        builder,
        context,
        _o.delayMs,
        _o.blocking);
    }
  }
}

}  // namespace LansaLix.Ares.Networking
