using System;
using FlatBuffers;

namespace LansaLix.Ares {
  public class WorldCommandChangeQuestDirty : WorldCommand {
    public struct FbWorldCommandChangeQuestDirty : IFlatbufferObject { private Table __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbWorldCommandChangeQuestDirty GetRootAsFbWorldCommandChangeQuestDirty(ByteBuffer _bb) { return GetRootAsFbWorldCommandChangeQuestDirty(_bb, new FbWorldCommandChangeQuestDirty()); }
      public static FbWorldCommandChangeQuestDirty GetRootAsFbWorldCommandChangeQuestDirty(ByteBuffer _bb, FbWorldCommandChangeQuestDirty obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public FbWorldCommandChangeQuestDirty __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

      public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      public string QuestDataGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetQuestDataGuidBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
      public ArraySegment<byte>? GetQuestDataGuidBytes() { return __p.__vector_as_arraysegment(6); }
#endif
      public byte[] GetQuestDataGuidArray() { return __p.__vector_as_array<byte>(6); }
      public bool Dirty { get { int o = __p.__offset(8); return o != 0 && 0!=__p.bb.Get(o + __p.bb_pos); } }

      public static Offset<FbWorldCommandChangeQuestDirty> CreateFbWorldCommandChangeQuestDirty(FlatBufferBuilder builder, IFlatBufferContext context,
      EntityHandle playerHandle = default,
      StringOffset questDataGuidOffset = default,
      bool dirty = false) {
        builder.StartTable(3);
        FbWorldCommandChangeQuestDirty.AddQuestDataGuid(builder, questDataGuidOffset);
        FbWorldCommandChangeQuestDirty.AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
        FbWorldCommandChangeQuestDirty.AddDirty(builder, dirty);
        return FbWorldCommandChangeQuestDirty.EndFbWorldCommandChangeQuestDirty(builder);
      }

      public static void StartFbWorldCommandChangeQuestDirty(FlatBufferBuilder builder) { builder.StartTable(3); }
      public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
      public static void AddQuestDataGuid(FlatBufferBuilder builder, StringOffset questDataGuidOffset) { builder.AddOffset(1, questDataGuidOffset.Value, 0); }
      public static void AddDirty(FlatBufferBuilder builder, bool dirty) { builder.AddBool(2, dirty, false); }
      public static Offset<FbWorldCommandChangeQuestDirty> EndFbWorldCommandChangeQuestDirty(FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new Offset<FbWorldCommandChangeQuestDirty>(o);
      }
      public WorldCommandChangeQuestDirty UnPack() {
        var _o = new WorldCommandChangeQuestDirty();
        this.UnPackTo(_o);
        return _o;
      }
      public WorldCommandChangeQuestDirty UnPackTo(WorldCommandChangeQuestDirty _o) {
        _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
        _o.questDataGuid = this.QuestDataGuid;
        _o.dirty = this.Dirty;
        return _o;
      }
      public static Offset<FbWorldCommandChangeQuestDirty> Pack(FlatBufferBuilder builder, WorldCommandChangeQuestDirty _o, IFlatBufferContext context) {
        if (_o == null) return default(Offset<FbWorldCommandChangeQuestDirty>);
        var _questDataGuid = _o.questDataGuid == null ? default(StringOffset) : builder.CreateString(_o.questDataGuid);
        return CreateFbWorldCommandChangeQuestDirty(
          builder,
          context,
          _o.playerHandle,
          _questDataGuid,
          _o.dirty);
      }
    }

    private bool dirty;
    public override FbWorldCommandType GetFbType() { return FbWorldCommandType.FbWorldCommandChangeQuestDirty; }
    public override bool CanBeSentFromClient() { return true; }
    public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient() { return playerHandle; }
    private EntityHandle playerHandle = EntityHandle.InvalidEntity;
    private string questDataGuid = String.Empty;

    public WorldCommandChangeQuestDirty() : base() {}
    public WorldCommandChangeQuestDirty(EntityHandle setEntityHandle, string setQuestDataGuid, bool setDirty) : base() {
      playerHandle = setEntityHandle;
      questDataGuid = setQuestDataGuid;
      dirty = setDirty;
    }

    public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary) {
      if (!assetLibrary.TryGetData<SharedSOs.QuestData>(questDataGuid, out var questData)) {
        Log.MaliciousBytesError(LansaLix.Logging.LogType.Error, "WorldCommandChangeQuestDirty: quest not found [DDI] " + questDataGuid);
        return false;
      }

      return true;
    }

    public override void Resolve(WorldEngine worldEngine, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
      QuestHelper.ChangeQuestDirty(playerHandle, questDataGuid, dirty, worldState, worldStateChanges);
    }

    public override string ToString() {
      return $"{nameof(WorldCommandChangeQuestDirty)}-EntityHandle:{playerHandle}-QuestDataGuid:{questDataGuid}-Dirty:{dirty}";
    }
  }
}
