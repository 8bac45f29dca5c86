/*
 * Carries a server health request cheat whose only field is a one-byte RequestType, and maps it to
 * a one-field FlatBuffers table. The enum is stored as its raw byte. Pack casts it to byte, and
 * UnPackTo casts the byte back.
 */
using FlatBuffers;

namespace LansaLix.Ares.Networking
{
public class ClientMessageCheatServerHealthRequest : IClientMessageCheat
{
  public ClientMessageCheatServerHealthRequest.RequestType requestType;

  public FbClientMessageCheatType GetClientMessageCheatType()
  {
    return FbClientMessageCheatType.FbClientMessageCheatServerHealthRequest;
  }

  public ClientMessageCheatServerHealthRequest() { }

  public ClientMessageCheatServerHealthRequest(
      ClientMessageCheatServerHealthRequest.RequestType requestType)
  {
    this.requestType = requestType;
  }

  /// <summary>
  /// Backed by byte so each value fits the single table byte; HealthStreamEnable equals the field
  /// default of 0.
  /// </summary>
  public enum RequestType : byte
  { HealthStreamEnable = 0, HealthStreamDisable = 1, HealthReport = 2, };

  public struct FbClientMessageCheatServerHealthRequest : IFlatbufferObject
  {
    private Table __p;
    public ByteBuffer ByteBuffer { get { return __p.bb; } }
    public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
    public static ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest GetRootAsFbClientMessageCheatServerHealthRequest(ByteBuffer _bb) { return GetRootAsFbClientMessageCheatServerHealthRequest(_bb, new ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest()); }
    public static ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest GetRootAsFbClientMessageCheatServerHealthRequest(ByteBuffer _bb, ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
    public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
    public ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

    /// <summary>
    /// Returns the raw byte, not the enum, and returns 0 when the field is absent.
    /// </summary>
    public byte RequestType { get { int o = __p.__offset(4); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }

    public static Offset<ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest> CreateFbClientMessageCheatServerHealthRequest(FlatBufferBuilder builder,
      IFlatBufferContext context,
      byte requestType = 0) {
      builder.StartTable(1);
      // A HealthStreamEnable request is 0, the default, so the builder skips the field. Reading it
      // back still yields 0, which maps to HealthStreamEnable.
      ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest.AddRequestType(builder, requestType);
      return ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest.EndFbClientMessageCheatServerHealthRequest(builder);
    }

    public static void StartFbClientMessageCheatServerHealthRequest(FlatBufferBuilder builder) { builder.StartTable(1); }
    public static void AddRequestType(FlatBufferBuilder builder, byte requestType) { builder.AddByte(0, requestType, 0); }
    public static Offset<ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest> EndFbClientMessageCheatServerHealthRequest(FlatBufferBuilder builder) {
      int o = builder.EndTable();
      return new Offset<ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest>(o);
    }
    public ClientMessageCheatServerHealthRequest UnPack() {
      var _o = new ClientMessageCheatServerHealthRequest();
      return this.UnPackTo(_o);
    }
    public ClientMessageCheatServerHealthRequest UnPackTo(ClientMessageCheatServerHealthRequest _o) {
      // The enum is named in full because, inside this struct, RequestType refers to the byte
      // property. The cast does no range check, so a stored byte of 7 becomes an enum value with
      // no name.
      _o.requestType = (ClientMessageCheatServerHealthRequest.RequestType)this.RequestType;
      return _o;
    }
    public static Offset<ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest> Pack(FlatBufferBuilder builder, ClientMessageCheatServerHealthRequest _o, IFlatBufferContext context) {
      if (_o == null) return new Offset<ClientMessageCheatServerHealthRequest.FbClientMessageCheatServerHealthRequest>();
      return CreateFbClientMessageCheatServerHealthRequest(
        builder,
        context,
        (byte)_o.requestType);
    }
  }
}

}  // namespace LansaLix.Ares.Networking
