using System;

namespace LansaLix.Ares {
  // Legacy transient command that can no longer be sent from client. Safe to leave here for now as an SDoP command server still expects classes to exist to help with rolling backs/forwards.
  public class WorldCommandPendingQuestRewardGrantFailed : WorldCommand {
    public override FbWorldCommandType GetFbType() {
      return FbWorldCommandType.FbWorldCommandPendingQuestRewardGrantFailed;
    }
    public override bool CanBeSentFromClient() {
      return false;
    }

    private const int maxNumGrantFailures = 10;

    EntityHandle playerHandle = EntityHandle.InvalidEntity;
    string transactionGuid = string.Empty;

    public WorldCommandPendingQuestRewardGrantFailed() {
    }

    public WorldCommandPendingQuestRewardGrantFailed(EntityHandle setPlayerHandle, string setTransactionGuid) {
      playerHandle = setPlayerHandle;
      transactionGuid = setTransactionGuid;
    }

    public override void Resolve(WorldEngine worldEngine, WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
      var questDB = worldState.GetQuestDB();
      questDB.IncrementNumGrantFailuresForPendingQuestReward(playerHandle, transactionGuid);

      if (questDB.TryFindPendingQuestReward(playerHandle, transactionGuid, out var pendingReward)) {
        if (pendingReward.GetNumGrantFailures() > maxNumGrantFailures) {
          Log.Error(LogGroups.Gameplay, $"Could not grant quest reward with transaction guid {transactionGuid} after {maxNumGrantFailures} tries. Giving up.");
          questDB.RemovePendingQuestReward(playerHandle, transactionGuid);
        }
      }
    }

    public override string ToString() {
      return $"{nameof(WorldCommandPendingQuestRewardGrantFailed)}-EntityHandle:{playerHandle}-TransactionGuid:{transactionGuid}";
    }

    #region Flatbuffers Serialization
    public struct FbWorldCommandPendingQuestRewardGrantFailed : FlatBuffers.IFlatbufferObject {
      private FlatBuffers.Table __p;
      public FlatBuffers.ByteBuffer ByteBuffer {
        get {
          return __p.bb;
        }
      }

      public static void ValidateVersion() => FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();

      public static FbWorldCommandPendingQuestRewardGrantFailed GetRootAsFbWorldCommandPendingQuestRewardGrantFailed(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbWorldCommandPendingQuestRewardGrantFailed(_bb, new FbWorldCommandPendingQuestRewardGrantFailed()); }
      public static FbWorldCommandPendingQuestRewardGrantFailed GetRootAsFbWorldCommandPendingQuestRewardGrantFailed(FlatBuffers.ByteBuffer _bb, FbWorldCommandPendingQuestRewardGrantFailed obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
      public FbWorldCommandPendingQuestRewardGrantFailed __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

      public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      public string TransactionGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetTransactionGuidBytes() { return __p.__vector_as_span(6); }
#else
      public ArraySegment<byte>? GetTransactionGuidBytes() { return __p.__vector_as_arraysegment(6); }
#endif
      public byte[] GetTransactionGuidArray() { return __p.__vector_as_array<byte>(6); }

      public static FlatBuffers.Offset<WorldCommandPendingQuestRewardGrantFailed.FbWorldCommandPendingQuestRewardGrantFailed> CreateFbWorldCommandPendingQuestRewardGrantFailed(FlatBuffers.FlatBufferBuilder builder,
          IFlatBufferContext context,
          EntityHandle playerHandle = new EntityHandle(),
          FlatBuffers.StringOffset transactionGuidOffset = default(FlatBuffers.StringOffset)) {
        builder.StartTable(2);
        WorldCommandPendingQuestRewardGrantFailed.FbWorldCommandPendingQuestRewardGrantFailed.AddTransactionGuid(builder, transactionGuidOffset);
        WorldCommandPendingQuestRewardGrantFailed.FbWorldCommandPendingQuestRewardGrantFailed.AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
        return WorldCommandPendingQuestRewardGrantFailed.FbWorldCommandPendingQuestRewardGrantFailed.EndFbWorldCommandPendingQuestRewardGrantFailed(builder);
      }

      public static void StartFbWorldCommandPendingQuestRewardGrantFailed(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
      public static void AddPlayerHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
      public static void AddTransactionGuid(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset transactionGuidOffset) { builder.AddOffset(1, transactionGuidOffset.Value, 0); }
      public static FlatBuffers.Offset<WorldCommandPendingQuestRewardGrantFailed.FbWorldCommandPendingQuestRewardGrantFailed> EndFbWorldCommandPendingQuestRewardGrantFailed(FlatBuffers.FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new FlatBuffers.Offset<WorldCommandPendingQuestRewardGrantFailed.FbWorldCommandPendingQuestRewardGrantFailed>(o);
      }
      public WorldCommandPendingQuestRewardGrantFailed UnPack() {
        var _o = new WorldCommandPendingQuestRewardGrantFailed();
        this.UnPackTo(_o);
        return _o;
      }
      public WorldCommandPendingQuestRewardGrantFailed UnPackTo(WorldCommandPendingQuestRewardGrantFailed _o) {
        _o.playerHandle = PlayerHandle != null ? PlayerHandle.Value.UnPack() : new EntityHandle();
        _o.transactionGuid = TransactionGuid;
        return _o;
      }

      public static FlatBuffers.Offset<WorldCommandPendingQuestRewardGrantFailed.FbWorldCommandPendingQuestRewardGrantFailed> Pack(FlatBuffers.FlatBufferBuilder builder, WorldCommandPendingQuestRewardGrantFailed _o, IFlatBufferContext context) {
        if (_o == null) return default(FlatBuffers.Offset<WorldCommandPendingQuestRewardGrantFailed.FbWorldCommandPendingQuestRewardGrantFailed>);
        var _transactionGuid = _o.transactionGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.transactionGuid);
        return CreateFbWorldCommandPendingQuestRewardGrantFailed(
            builder,
            context,
            _o.playerHandle,
            _transactionGuid);
      }
    }
    #endregion Flatbuffers Serialization
  }
}
