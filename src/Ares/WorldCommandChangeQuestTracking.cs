using System;
using FlatBuffers;

namespace LansaLix.Ares {
  public class WorldCommandChangeQuestTracking : WorldCommand {
    public struct FbWorldCommandChangeQuestTracking : IFlatbufferObject { private Table __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbWorldCommandChangeQuestTracking GetRootAsFbWorldCommandChangeQuestTracking(ByteBuffer _bb) { return GetRootAsFbWorldCommandChangeQuestTracking(_bb, new FbWorldCommandChangeQuestTracking()); }
      public static FbWorldCommandChangeQuestTracking GetRootAsFbWorldCommandChangeQuestTracking(ByteBuffer _bb, FbWorldCommandChangeQuestTracking obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public FbWorldCommandChangeQuestTracking __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

      public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      public string QuestDataGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetQuestDataGuidBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
      public ArraySegment<byte>? GetQuestDataGuidBytes() { return __p.__vector_as_arraysegment(6); }
#endif
      public byte[] GetQuestDataGuidArray() { return __p.__vector_as_array<byte>(6); }
      public bool Track { get { int o = __p.__offset(8); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }

      public static Offset<FbWorldCommandChangeQuestTracking> CreateFbWorldCommandChangeQuestTracking(FlatBufferBuilder builder, IFlatBufferContext context,
      EntityHandle playerHandle = default,
      StringOffset questDataGuidOffset = default,
      bool track = false) {
        builder.StartTable(3);
        FbWorldCommandChangeQuestTracking.AddQuestDataGuid(builder, questDataGuidOffset);
        FbWorldCommandChangeQuestTracking.AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
        FbWorldCommandChangeQuestTracking.AddTrack(builder, track);
        return FbWorldCommandChangeQuestTracking.EndFbWorldCommandChangeQuestTracking(builder);
      }

      public static void StartFbWorldCommandChangeQuestTracking(FlatBufferBuilder builder) { builder.StartTable(3); }
      public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
      public static void AddQuestDataGuid(FlatBufferBuilder builder, StringOffset questDataGuidOffset) { builder.AddOffset(1, questDataGuidOffset.Value, 0); }
      public static void AddTrack(FlatBufferBuilder builder, bool track) { builder.AddBool(2, track, false); }
      public static Offset<FbWorldCommandChangeQuestTracking> EndFbWorldCommandChangeQuestTracking(FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new Offset<FbWorldCommandChangeQuestTracking>(o);
      }
      public WorldCommandChangeQuestTracking UnPack() {
        var _o = new WorldCommandChangeQuestTracking();
        this.UnPackTo(_o);
        return _o;
      }
      public WorldCommandChangeQuestTracking UnPackTo(WorldCommandChangeQuestTracking _o) {
        _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
        _o.questDataGuid = this.QuestDataGuid;
        _o.track = this.Track;
        return _o;
      }
      public static Offset<FbWorldCommandChangeQuestTracking> Pack(FlatBufferBuilder builder, WorldCommandChangeQuestTracking _o, IFlatBufferContext context) {
        if (_o == null) return default(Offset<FbWorldCommandChangeQuestTracking>);
        var _questDataGuid = _o.questDataGuid == null ? default(StringOffset) : builder.CreateString(_o.questDataGuid);
        return CreateFbWorldCommandChangeQuestTracking(
          builder,
          context,
          _o.playerHandle,
          _questDataGuid,
          _o.track);
      }
    }

    private bool track;
    public override FbWorldCommandType GetFbType() { return FbWorldCommandType.FbWorldCommandChangeQuestTracking; }
    public override bool CanBeSentFromClient() { return true; }
    public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient() { return playerHandle; }
    private EntityHandle playerHandle = EntityHandle.InvalidEntity;
    private string questDataGuid = String.Empty;

    public WorldCommandChangeQuestTracking() : base() {}
    public WorldCommandChangeQuestTracking(EntityHandle setEntityHandle, string setQuestDataGuid, bool setTrack) : base() {
      playerHandle = setEntityHandle;
      questDataGuid = setQuestDataGuid;
      track = setTrack;
    }

    public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary) {
      if (!assetLibrary.TryGetData<SharedSOs.QuestData>(questDataGuid, out var questData)) {
        Log.MaliciousBytesError(LansaLix.Logging.LogType.Error, "WorldCommandChangeQuestTracking: quest not found [DDI] " + questDataGuid);
        return false;
      }

      return true;
    }

    public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
      QuestHelper.ChangeQuestTracking(playerHandle, questDataGuid, track, worldEngine, worldState, assetLibrary, worldStateChanges);
    }

    public override string ToString() {
      return $"{nameof(WorldCommandChangeQuestTracking)}-EntityHandle:{playerHandle}-QuestDataGuid:{questDataGuid}-Track:{track}";
    }
  }
}
