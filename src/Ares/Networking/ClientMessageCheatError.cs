/*
 * Carries an error cheat with a single causeException flag and maps it to a one-field FlatBuffers
 * table that holds the flag as a byte. Pack writes the flag through
 * CreateFbClientMessageCheatError, and UnPack reads it back through CauseException.
 */
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
public class ClientMessageCheatError : IClientMessageCheat
{
  public bool causeException;

  public FbClientMessageCheatType GetClientMessageCheatType()
  {
    return FbClientMessageCheatType.FbClientMessageCheatError;
  }

  public ClientMessageCheatError() { }

  public ClientMessageCheatError(
        bool setCauseException)
    {
        causeException = setCauseException;
    }

  public struct FbClientMessageCheatError : IFlatbufferObject
  {
    private Table __p;
    public ByteBuffer ByteBuffer { get { return __p.bb; } }
    public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
    public static ClientMessageCheatError.FbClientMessageCheatError GetRootAsFbClientMessageCheatError(ByteBuffer _bb) { return GetRootAsFbClientMessageCheatError(_bb, new ClientMessageCheatError.FbClientMessageCheatError()); }
    public static ClientMessageCheatError.FbClientMessageCheatError GetRootAsFbClientMessageCheatError(ByteBuffer _bb, ClientMessageCheatError.FbClientMessageCheatError obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
    public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
    public ClientMessageCheatError.FbClientMessageCheatError __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

    /// <summary>
    /// Slot 0: any nonzero byte reads true, and a missing field reads false.
    /// </summary>
    public bool CauseException { get { int o = __p.__offset(4); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

    public static Offset<ClientMessageCheatError.FbClientMessageCheatError> CreateFbClientMessageCheatError(FlatBufferBuilder builder,
      IFlatBufferContext context,
      bool causeException = false) {
      builder.StartTable(1);
      // false matches the default and is not stored, so an unset flag adds no field bytes; true is
      // written as 1.
      ClientMessageCheatError.FbClientMessageCheatError.AddCauseException(builder, causeException);
      return ClientMessageCheatError.FbClientMessageCheatError.EndFbClientMessageCheatError(builder);
    }

    public static void StartFbClientMessageCheatError(FlatBufferBuilder builder) { builder.StartTable(1); }
    public static void AddCauseException(FlatBufferBuilder builder, bool causeException) { builder.AddBool(0, causeException, false); }
    public static Offset<ClientMessageCheatError.FbClientMessageCheatError> EndFbClientMessageCheatError(FlatBufferBuilder builder) {
      int o = builder.EndTable();
      return new Offset<ClientMessageCheatError.FbClientMessageCheatError>(o);
    }
    public ClientMessageCheatError UnPack() {
      var _o = new ClientMessageCheatError();
      return this.UnPackTo(_o);
    }
    /// <summary>
    /// Copies the single flag into _o and returns the same instance.
    /// </summary>
    public ClientMessageCheatError UnPackTo(ClientMessageCheatError _o) {
      _o.causeException = this.CauseException;
      return _o;
    }
    public static Offset<ClientMessageCheatError.FbClientMessageCheatError> Pack(FlatBufferBuilder builder, ClientMessageCheatError _o, IFlatBufferContext context) {
      // A null message yields the default offset of 0 and writes nothing to the builder.
      if (_o == null) return new Offset<ClientMessageCheatError.FbClientMessageCheatError>();
      return CreateFbClientMessageCheatError(
        builder,
        context,
        _o.causeException);
    }
  }
}

}  // namespace LansaLix.Ares.Networking
