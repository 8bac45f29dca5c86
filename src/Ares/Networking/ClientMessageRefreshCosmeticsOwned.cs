using FlatBuffers;
using System;

namespace LansaLix.Ares.Networking {
  public class ClientMessageRefreshCosmeticsOwned : IFlatBufferMessageData {
    private string playerId = string.Empty;
    private string seasonRewardDataId = string.Empty;

    public ClientMessageRefreshCosmeticsOwned() {
    }

    public ClientMessageRefreshCosmeticsOwned(string setPlayerId) {
      Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setPlayerId));
      playerId = setPlayerId;
    }

    public ClientMessageRefreshCosmeticsOwned(string setPlayerId, string setSeasonRewardDataId) {
      Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setPlayerId));
      Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setSeasonRewardDataId));
      playerId = setPlayerId;
      seasonRewardDataId = setSeasonRewardDataId;
    }

    public FbMessageType GetFbMessageType() {
      return FbMessageType.FbClientMessageRefreshCosmeticsOwned;
    }

    public string GetPlayerId() {
      return playerId;
    }

    public string GetSeasonRewardDataId() {
      return seasonRewardDataId;
    }

    public struct FbClientMessageRefreshCosmeticsOwned : IFlatbufferObject {
      private Table __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbClientMessageRefreshCosmeticsOwned GetRootAsFbClientMessageRefreshCosmeticsOwned(ByteBuffer _bb) { return GetRootAsFbClientMessageRefreshCosmeticsOwned(_bb, new FbClientMessageRefreshCosmeticsOwned()); }
      public static FbClientMessageRefreshCosmeticsOwned GetRootAsFbClientMessageRefreshCosmeticsOwned(ByteBuffer _bb, FbClientMessageRefreshCosmeticsOwned obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public FbClientMessageRefreshCosmeticsOwned __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

      public string PlayerId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetPlayerIdBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
      public ArraySegment<byte>? GetPlayerIdBytes() { return __p.__vector_as_arraysegment(4); }
#endif
      public byte[] GetPlayerIdArray() { return __p.__vector_as_array<byte>(4); }
      public string SeasonRewardDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetSeasonRewardDataIdBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
      public ArraySegment<byte>? GetSeasonRewardDataIdBytes() { return __p.__vector_as_arraysegment(6); }
#endif
      public byte[] GetSeasonRewardDataIdArray() { return __p.__vector_as_array<byte>(6); }

      public static Offset<FbClientMessageRefreshCosmeticsOwned> CreateFbClientMessageRefreshCosmeticsOwned(FlatBufferBuilder builder,
          IFlatBufferContext context,
          StringOffset playerIdOffset = default(StringOffset),
          StringOffset seasonRewardDataIdOffset = default(StringOffset)) {
        builder.StartTable(2);
        AddSeasonRewardDataId(builder, seasonRewardDataIdOffset);
        AddPlayerId(builder, playerIdOffset);
        return EndFbClientMessageRefreshCosmeticsOwned(builder);
      }

      public static void StartFbClientMessageRefreshCosmeticsOwned(FlatBufferBuilder builder) { builder.StartTable(2); }
      public static void AddPlayerId(FlatBufferBuilder builder, StringOffset playerIdOffset) { builder.AddOffset(0, playerIdOffset.Value, 0); }
      public static void AddSeasonRewardDataId(FlatBufferBuilder builder, StringOffset seasonRewardDataIdOffset) { builder.AddOffset(1, seasonRewardDataIdOffset.Value, 0); }
      public static Offset<FbClientMessageRefreshCosmeticsOwned> EndFbClientMessageRefreshCosmeticsOwned(FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new Offset<FbClientMessageRefreshCosmeticsOwned>(o);
      }
      public ClientMessageRefreshCosmeticsOwned UnPack() {
        var _o = new ClientMessageRefreshCosmeticsOwned();
        return UnPackTo(_o);
      }
      public ClientMessageRefreshCosmeticsOwned UnPackTo(ClientMessageRefreshCosmeticsOwned _o) {
        _o.playerId = this.PlayerId;
        _o.seasonRewardDataId = this.SeasonRewardDataId;
        return _o;
      }

      public static Offset<FbClientMessageRefreshCosmeticsOwned> Pack(FlatBufferBuilder builder, ClientMessageRefreshCosmeticsOwned _o, IFlatBufferContext context) {
        if (_o == null) return default(Offset<FbClientMessageRefreshCosmeticsOwned>);
        var _playerId = _o.playerId == null ? default(StringOffset) : builder.CreateString(_o.playerId);
        var _seasonRewardDataId = _o.seasonRewardDataId == null ? default(StringOffset) : builder.CreateString(_o.seasonRewardDataId);
        return CreateFbClientMessageRefreshCosmeticsOwned(
          builder,
          context,
          _playerId,
          _seasonRewardDataId);
      }
    }
  }
}
