using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking {
  public class ClientMessageRefreshPartyMembership : IFlatBufferMessageData {
    private string partyId = string.Empty;

    public ClientMessageRefreshPartyMembership() {
    }

    public ClientMessageRefreshPartyMembership(string setPartyId) {
      Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setPartyId));
      partyId = setPartyId;
    }

    public FbMessageType GetFbMessageType() {
      return FbMessageType.FbClientMessageRefreshPartyMembership;
    }

    public string GetPartyId() {
      return partyId;
    }

    public struct FbClientMessageRefreshPartyMembership : IFlatbufferObject {
      private Table __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbClientMessageRefreshPartyMembership GetRootAsFbClientMessageRefreshPartyMembership(ByteBuffer _bb) { return GetRootAsFbClientMessageRefreshPartyMembership(_bb, new FbClientMessageRefreshPartyMembership()); }
      public static FbClientMessageRefreshPartyMembership GetRootAsFbClientMessageRefreshPartyMembership(ByteBuffer _bb, FbClientMessageRefreshPartyMembership obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public FbClientMessageRefreshPartyMembership __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

      public string PartyId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetPartyIdBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
      public ArraySegment<byte>? GetPartyIdBytes() { return __p.__vector_as_arraysegment(4); }
#endif
      public byte[] GetPartyIdArray() { return __p.__vector_as_array<byte>(4); }

      public static Offset<FbClientMessageRefreshPartyMembership> CreateFbClientMessageRefreshPartyMembership(FlatBufferBuilder builder,
          IFlatBufferContext context,
          StringOffset partyIdOffset = default(StringOffset)) {
        builder.StartTable(1);
        AddPartyId(builder, partyIdOffset);
        return EndFbClientMessageRefreshPartyMembership(builder);
      }

      public static void StartFbClientMessageRefreshPartyMembership(FlatBufferBuilder builder) { builder.StartTable(1); }
      public static void AddPartyId(FlatBufferBuilder builder, StringOffset partyIdOffset) { builder.AddOffset(0, partyIdOffset.Value, 0); }
      public static Offset<FbClientMessageRefreshPartyMembership> EndFbClientMessageRefreshPartyMembership(FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new Offset<FbClientMessageRefreshPartyMembership>(o);
      }
      public ClientMessageRefreshPartyMembership UnPack() {
        var _o = new ClientMessageRefreshPartyMembership();
        return UnPackTo(_o);
      }
      public ClientMessageRefreshPartyMembership UnPackTo(ClientMessageRefreshPartyMembership _o) {
        _o.partyId = this.PartyId;
        return _o;
      }

      public static Offset<FbClientMessageRefreshPartyMembership> Pack(FlatBufferBuilder builder, ClientMessageRefreshPartyMembership _o, IFlatBufferContext context) {
        if (_o == null) return default(Offset<FbClientMessageRefreshPartyMembership>);
        var _partyId = _o.partyId == null ? default(StringOffset) : builder.CreateString(_o.partyId);
        return CreateFbClientMessageRefreshPartyMembership(
          builder,
          context,
          _partyId);
      }
    }
  }
}
