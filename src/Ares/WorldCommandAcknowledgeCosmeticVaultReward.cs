using System;

namespace LansaLix.Ares {
  public class WorldCommandAcknowledgeCosmeticVaultReward : WorldCommand {
    public override FbWorldCommandType GetFbType() {
      return FbWorldCommandType.FbWorldCommandAcknowledgeCosmeticVaultReward;
    }
    public override bool CanBeSentFromClient() {
      return false;
    }

    EntityHandle playerHandle = EntityHandle.InvalidEntity;
    string cosmeticDataGuid = string.Empty;

    public WorldCommandAcknowledgeCosmeticVaultReward() {

    }

    public WorldCommandAcknowledgeCosmeticVaultReward(EntityHandle setPlayerHandle, string setCosmeticDataGuid) {
      Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid.");
      Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setCosmeticDataGuid), "Expected setCosmeticDataGuid to be valid.");
      playerHandle = setPlayerHandle;
      cosmeticDataGuid = setCosmeticDataGuid;
    }

    public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
      CosmeticVaultHelper.ReceivedPendingCosmeticVaultReward(playerHandle, cosmeticDataGuid, worldEngine, worldState, assetLibrary, worldStateChanges);
    }

    public override string ToString() {
      return $"{nameof(WorldCommandAcknowledgeCosmeticVaultReward)}-EntityHandle:{playerHandle}-CosmeticDataGuid:{cosmeticDataGuid}";
    }

    #region Flatbuffers Serialization
    public struct FbWorldCommandAcknowledgeCosmeticVaultReward : FlatBuffers.IFlatbufferObject {
      private FlatBuffers.Table __p;
      public FlatBuffers.ByteBuffer ByteBuffer {
        get {
          return __p.bb;
        }
      }

      public static void ValidateVersion() => FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();

      public static FbWorldCommandAcknowledgeCosmeticVaultReward GetRootAsFbWorldCommandAcknowledgeCosmeticVaultReward(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandAcknowledgeCosmeticVaultReward(_bb, new FbWorldCommandAcknowledgeCosmeticVaultReward()); }
      public static FbWorldCommandAcknowledgeCosmeticVaultReward GetRootAsFbWorldCommandAcknowledgeCosmeticVaultReward(FlatBuffers.ByteBuffer _bb, FbWorldCommandAcknowledgeCosmeticVaultReward obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
      public FbWorldCommandAcknowledgeCosmeticVaultReward __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

      public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      public string CosmeticDataGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetCosmeticDataGuidBytes() { return __p.__vector_as_span(6); }
#else
      public ArraySegment<byte>? GetCosmeticDataGuidBytes() { return __p.__vector_as_arraysegment(6); }
#endif
      public byte[] GetCosmeticDataGuidArray() { return __p.__vector_as_array<byte>(6); }

      public static FlatBuffers.Offset<WorldCommandAcknowledgeCosmeticVaultReward.FbWorldCommandAcknowledgeCosmeticVaultReward> CreateFbWorldCommandAcknowledgeCosmeticVaultReward(FlatBuffers.FlatBufferBuilder builder,
          IFlatBufferContext context,
          EntityHandle playerHandle = new EntityHandle(),
          FlatBuffers.StringOffset cosmeticDataGuidOffset = default(FlatBuffers.StringOffset)) {
        builder.StartTable(2);
        WorldCommandAcknowledgeCosmeticVaultReward.FbWorldCommandAcknowledgeCosmeticVaultReward.AddCosmeticDataGuid(builder, cosmeticDataGuidOffset);
        WorldCommandAcknowledgeCosmeticVaultReward.FbWorldCommandAcknowledgeCosmeticVaultReward.AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
        return WorldCommandAcknowledgeCosmeticVaultReward.FbWorldCommandAcknowledgeCosmeticVaultReward.EndFbWorldCommandAcknowledgeCosmeticVaultReward(builder);
      }

      public static void StartFbWorldCommandAcknowledgeCosmeticVaultReward(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
      public static void AddPlayerHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
      public static void AddCosmeticDataGuid(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset cosmeticDataGuidOffset) { builder.AddOffset(1, cosmeticDataGuidOffset.Value, 0); }
      public static FlatBuffers.Offset<WorldCommandAcknowledgeCosmeticVaultReward.FbWorldCommandAcknowledgeCosmeticVaultReward> EndFbWorldCommandAcknowledgeCosmeticVaultReward(FlatBuffers.FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new FlatBuffers.Offset<WorldCommandAcknowledgeCosmeticVaultReward.FbWorldCommandAcknowledgeCosmeticVaultReward>(o);
      }
      public WorldCommandAcknowledgeCosmeticVaultReward UnPack() {
        var _o = new WorldCommandAcknowledgeCosmeticVaultReward();
        this.UnPackTo(_o);
        return _o;
      }
      public WorldCommandAcknowledgeCosmeticVaultReward UnPackTo(WorldCommandAcknowledgeCosmeticVaultReward _o) {
        _o.playerHandle = PlayerHandle != null ? PlayerHandle.Value.UnPack() : new EntityHandle();
        _o.cosmeticDataGuid = CosmeticDataGuid;
        return _o;
      }

      public static FlatBuffers.Offset<WorldCommandAcknowledgeCosmeticVaultReward.FbWorldCommandAcknowledgeCosmeticVaultReward> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandAcknowledgeCosmeticVaultReward _o, IFlatBufferContext context) {
        if (_o == null) return default(FlatBuffers.Offset<WorldCommandAcknowledgeCosmeticVaultReward.FbWorldCommandAcknowledgeCosmeticVaultReward>);
        var _cosmeticDataGuid = _o.cosmeticDataGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.cosmeticDataGuid);
        return CreateFbWorldCommandAcknowledgeCosmeticVaultReward(
            builder,
            context,
            _o.playerHandle,
            _cosmeticDataGuid);
      }
    }
    #endregion Flatbuffers Serialization
  }
}
