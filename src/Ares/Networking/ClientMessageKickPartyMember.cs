using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking {
  public class ClientMessageKickPartyMember : IFlatBufferMessageData {
    private string partyId = string.Empty;
    private string partyLeaderPlayerId = string.Empty;
    private string playerId = string.Empty;
    private string characterId = string.Empty;

    public ClientMessageKickPartyMember() {
    }

    public ClientMessageKickPartyMember(string setPartyId, string setPartyLeaderPlayerId, string setPlayerId, string setCharacterId) {
      Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setPartyId));
      Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setPartyLeaderPlayerId));
      Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setPlayerId));
      Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setCharacterId));
      partyId = setPartyId;
      partyLeaderPlayerId = setPartyLeaderPlayerId;
      playerId = setPlayerId;
      characterId = setCharacterId;
    }

    public FbMessageType GetFbMessageType() {
      return FbMessageType.FbClientMessageKickPartyMember;
    }

    public string GetPartyId() {
      return partyId;
    }

    public string GetPartyLeaderPlayerId() {
      return partyLeaderPlayerId;
    }

    public string GetPlayerIdToKick() {
      return playerId;
    }

    public string GetCharacterIdToKick() {
      return characterId;
    }

    public struct FbClientMessageKickPartyMember : IFlatbufferObject {
      private Table __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbClientMessageKickPartyMember GetRootAsFbClientMessageKickPartyMember(ByteBuffer _bb) { return GetRootAsFbClientMessageKickPartyMember(_bb, new FbClientMessageKickPartyMember()); }
      public static FbClientMessageKickPartyMember GetRootAsFbClientMessageKickPartyMember(ByteBuffer _bb, FbClientMessageKickPartyMember obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public FbClientMessageKickPartyMember __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

      public string PartyId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetPartyIdBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
      public ArraySegment<byte>? GetPartyIdBytes() { return __p.__vector_as_arraysegment(4); }
#endif
      public byte[] GetPartyIdArray() { return __p.__vector_as_array<byte>(4); }
      public string PartyLeaderPlayerId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetPartyLeaderPlayerIdBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
      public ArraySegment<byte>? GetPartyLeaderPlayerIdBytes() { return __p.__vector_as_arraysegment(6); }
#endif
      public byte[] GetPartyLeaderPlayerIdArray() { return __p.__vector_as_array<byte>(6); }
      public string PlayerId { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetPlayerIdBytes() { return __p.__vector_as_span<byte>(8, 1); }
#else
      public ArraySegment<byte>? GetPlayerIdBytes() { return __p.__vector_as_arraysegment(8); }
#endif
      public byte[] GetPlayerIdArray() { return __p.__vector_as_array<byte>(8); }
      public string CharacterId { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetCharacterIdBytes() { return __p.__vector_as_span<byte>(10, 1); }
#else
      public ArraySegment<byte>? GetCharacterIdBytes() { return __p.__vector_as_arraysegment(10); }
#endif
      public byte[] GetCharacterIdArray() { return __p.__vector_as_array<byte>(10); }

      public static Offset<FbClientMessageKickPartyMember> CreateFbClientMessageKickPartyMember(FlatBufferBuilder builder,
          IFlatBufferContext context,
          StringOffset partyIdOffset = default(StringOffset),
          StringOffset partyLeaderPlayerIdOffset = default(StringOffset),
          StringOffset playerIdOffset = default(StringOffset),
          StringOffset characterIdOffset = default(StringOffset)) {
        builder.StartTable(4);
        AddCharacterId(builder, characterIdOffset);
        AddPlayerId(builder, playerIdOffset);
        AddPartyLeaderPlayerId(builder, partyLeaderPlayerIdOffset);
        AddPartyId(builder, partyIdOffset);
        return EndFbClientMessageKickPartyMember(builder);
      }

      public static void StartFbClientMessageKickPartyMember(FlatBufferBuilder builder) { builder.StartTable(4); }
      public static void AddPartyId(FlatBufferBuilder builder, StringOffset partyIdOffset) { builder.AddOffset(0, partyIdOffset.Value, 0); }
      public static void AddPartyLeaderPlayerId(FlatBufferBuilder builder, StringOffset partyLeaderPlayerIdOffset) { builder.AddOffset(1, partyLeaderPlayerIdOffset.Value, 0); }
      public static void AddPlayerId(FlatBufferBuilder builder, StringOffset playerIdOffset) { builder.AddOffset(2, playerIdOffset.Value, 0); }
      public static void AddCharacterId(FlatBufferBuilder builder, StringOffset characterIdOffset) { builder.AddOffset(3, characterIdOffset.Value, 0); }
      public static Offset<FbClientMessageKickPartyMember> EndFbClientMessageKickPartyMember(FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new Offset<FbClientMessageKickPartyMember>(o);
      }
      public ClientMessageKickPartyMember UnPack() {
        var _o = new ClientMessageKickPartyMember();
        return UnPackTo(_o);
      }
      public ClientMessageKickPartyMember UnPackTo(ClientMessageKickPartyMember _o) {
        _o.partyId = this.PartyId;
        _o.partyLeaderPlayerId = this.PartyLeaderPlayerId;
        _o.playerId = this.PlayerId;
        _o.characterId = this.CharacterId;
        return _o;
      }

      public static Offset<FbClientMessageKickPartyMember> Pack(FlatBufferBuilder builder, ClientMessageKickPartyMember _o, IFlatBufferContext context) {
        if (_o == null) return default(Offset<FbClientMessageKickPartyMember>);
        var _partyId = _o.partyId == null ? default(StringOffset) : builder.CreateString(_o.partyId);
        var _partyLeaderPlayerId = _o.partyLeaderPlayerId == null ? default(StringOffset) : builder.CreateString(_o.partyLeaderPlayerId);
        var _playerId = _o.playerId == null ? default(StringOffset) : builder.CreateString(_o.playerId);
        var _characterId = _o.characterId == null ? default(StringOffset) : builder.CreateString(_o.characterId);
        return CreateFbClientMessageKickPartyMember(
          builder,
          context,
          _partyId,
          _partyLeaderPlayerId,
          _playerId,
          _characterId);
      }
    }
  }
}
