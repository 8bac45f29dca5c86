using System;

namespace LansaLix.Ares {
  // Transient command that is never sent to sdop and processed instantly on game client and server. Only used on initial login and dev tools.
  // Careful adding new fields. Serialization is only done in debug for replays.
  public class WorldCommandUpdateSeason : WorldCommand {
    public override FbWorldCommandType GetFbType() {
      return FbWorldCommandType.FbWorldCommandUpdateSeason;
    }
    public override bool CanBeSentFromClient() {
      return false;
    }

    private EntityHandle playerHandle = EntityHandle.InvalidEntity;
    private string currentSeasonGuid = string.Empty;
    private string currentSeasonSliceGuid = string.Empty;

    public WorldCommandUpdateSeason() {

    }

    public WorldCommandUpdateSeason(EntityHandle setPlayerHandle, string setCurrentSeasonGuid, string setCurrentSeasonSliceGuid) {
      Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid.");
      Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setCurrentSeasonGuid), "Expected setCurrentSeasonGuid to be valid.");
      Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setCurrentSeasonSliceGuid), "Expected setCurrentSeasonSliceGuid to be valid.");
      playerHandle = setPlayerHandle;
      currentSeasonGuid = setCurrentSeasonGuid;
      currentSeasonSliceGuid = setCurrentSeasonSliceGuid;
    }

    public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
      SeasonHelper.UpdateSeason(playerHandle, currentSeasonGuid, currentSeasonSliceGuid, worldEngine, worldState, assetLibrary, worldStateChanges);
    }

    public override string ToString() {
      return $"{nameof(WorldCommandUpdateSeason)}-EntityHandle:{playerHandle}";
    }

    #region Flatbuffers Serialization
    public struct FbWorldCommandUpdateSeason : FlatBuffers.IFlatbufferObject {
      private FlatBuffers.Table __p;
      public FlatBuffers.ByteBuffer ByteBuffer {
        get {
          return __p.bb;
        }
      }

      public static void ValidateVersion() => FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();

      public static FbWorldCommandUpdateSeason GetRootAsFbWorldCommandUpdateSeason(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandUpdateSeason(_bb, new FbWorldCommandUpdateSeason()); }
      public static FbWorldCommandUpdateSeason GetRootAsFbWorldCommandUpdateSeason(FlatBuffers.ByteBuffer _bb, FbWorldCommandUpdateSeason obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
      public FbWorldCommandUpdateSeason __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

      public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      public string CurrentSeasonGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetCurrentSeasonGuidBytes() { return __p.__vector_as_span(6); }
#else
      public ArraySegment<byte>? GetCurrentSeasonGuidBytes() { return __p.__vector_as_arraysegment(6); }
#endif
      public byte[] GetCurrentSeasonGuidArray() { return __p.__vector_as_array<byte>(6); }
      public string CurrentSeasonSliceGuid { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetCurrentSeasonSliceGuidBytes() { return __p.__vector_as_span(8); }
#else
      public ArraySegment<byte>? GetCurrentSeasonSliceGuidBytes() { return __p.__vector_as_arraysegment(8); }
#endif
      public byte[] GetCurrentSeasonSliceGuidArray() { return __p.__vector_as_array<byte>(8); }

      public static FlatBuffers.Offset<WorldCommandUpdateSeason.FbWorldCommandUpdateSeason> CreateFbWorldCommandUpdateSeason(FlatBuffers.FlatBufferBuilder builder,
          IFlatBufferContext context,
          EntityHandle playerHandle = new EntityHandle(),
          FlatBuffers.StringOffset currentSeasonGuidOffset = default(FlatBuffers.StringOffset),
          FlatBuffers.StringOffset currentSeasonSliceGuidOffset = default(FlatBuffers.StringOffset)) {
        builder.StartTable(3);
        WorldCommandUpdateSeason.FbWorldCommandUpdateSeason.AddCurrentSeasonSliceGuid(builder, currentSeasonSliceGuidOffset);
        WorldCommandUpdateSeason.FbWorldCommandUpdateSeason.AddCurrentSeasonGuid(builder, currentSeasonGuidOffset);
        WorldCommandUpdateSeason.FbWorldCommandUpdateSeason.AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
        return WorldCommandUpdateSeason.FbWorldCommandUpdateSeason.EndFbWorldCommandUpdateSeason(builder);
      }

      public static void StartFbWorldCommandUpdateSeason(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(3); }
      public static void AddPlayerHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
      public static void AddCurrentSeasonGuid(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset currentSeasonGuidOffset) { builder.AddOffset(1, currentSeasonGuidOffset.Value, 0); }
      public static void AddCurrentSeasonSliceGuid(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset currentSeasonSliceGuidOffset) { builder.AddOffset(2, currentSeasonSliceGuidOffset.Value, 0); }
      public static FlatBuffers.Offset<WorldCommandUpdateSeason.FbWorldCommandUpdateSeason> EndFbWorldCommandUpdateSeason(FlatBuffers.FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new FlatBuffers.Offset<WorldCommandUpdateSeason.FbWorldCommandUpdateSeason>(o);
      }
      public WorldCommandUpdateSeason UnPack() {
        var _o = new WorldCommandUpdateSeason();
        this.UnPackTo(_o);
        return _o;
      }
      public WorldCommandUpdateSeason UnPackTo(WorldCommandUpdateSeason _o) {
        _o.playerHandle = PlayerHandle != null ? PlayerHandle.Value.UnPack() : new EntityHandle();
        _o.currentSeasonGuid = CurrentSeasonGuid;
        _o.currentSeasonSliceGuid = CurrentSeasonSliceGuid;
        return _o;
      }

      public static FlatBuffers.Offset<WorldCommandUpdateSeason.FbWorldCommandUpdateSeason> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandUpdateSeason _o, IFlatBufferContext context) {
        if (_o == null) return default(FlatBuffers.Offset<WorldCommandUpdateSeason.FbWorldCommandUpdateSeason>);
        var _currentSeasonGuid = _o.currentSeasonGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.currentSeasonGuid);
        var _currentSeasonSliceGuid = _o.currentSeasonSliceGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.currentSeasonSliceGuid);
        return CreateFbWorldCommandUpdateSeason(
            builder,
            context,
            _o.playerHandle,
            _currentSeasonGuid,
            _currentSeasonSliceGuid);
      }
    }
    #endregion Flatbuffers Serialization
  }
}
