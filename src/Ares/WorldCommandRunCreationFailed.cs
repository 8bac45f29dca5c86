using System;
using FlatBuffers;
using LansaLix;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {
    public class WorldCommandRunCreationFailed : WorldCommand
    {
        public override bool CanBeSentFromClient()
        {
            return true;
        }

        public override EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
        {
            return playerHandle;
        }
        public override FbWorldCommandType GetFbType() {
            return FbWorldCommandType.FbWorldCommandRunCreationFailed;
        }

        private EntityHandle playerHandle = EntityHandle.InvalidEntity;
        private string partyId = string.Empty;
        bool failedForEntireParty;
        bool partyMembersMissing;
        string failureReasonKey = string.Empty;


        public EntityHandle GetPlayerHandle()
        {
            return playerHandle;
        }

        public string GetPartyId()
        {
            return partyId;
        }
        public WorldCommandRunCreationFailed() {
            
        }
        public WorldCommandRunCreationFailed(EntityHandle setPlayerHandle, string setPartyId, bool setFailedForEntireParty, bool setPartyMembersMissing, string setFailureReasonKey) {
            Log.Assert(LogGroups.Gameplay, setPlayerHandle.IsValid, "Expected setPlayerHandle to be valid.");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setPartyId), "Expected setPartyId to be valid.");

            playerHandle = setPlayerHandle;
            partyId = setPartyId;
            failedForEntireParty = setFailedForEntireParty;
            partyMembersMissing = setPartyMembersMissing;
            failureReasonKey = setFailureReasonKey;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            if(failedForEntireParty)
            {
                PlayerVotingHelper.EndChannelingForEntirePartyForGamePlacementFailure(partyId, partyMembersMissing, failureReasonKey, worldState, worldStateChanges);
            }
            else
            {
                PlayerVotingHelper.EndChannelingForGamePlacementFailure(playerHandle, partyId, false, partyMembersMissing, failureReasonKey, worldState, worldStateChanges);
            }
        }

        public override bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary) {
            UnitCombatDB.IReadonly unitDB = worldStateRo.GetUnitCombatDBRo();
            bool hasPlayerEntity = unitDB.GetHasEntity(playerHandle);
            string playerPartyId = unitDB.GetPartyId(playerHandle);
            bool isValid = hasPlayerEntity && playerPartyId == partyId;

            Log.Info(LogGroups.Gameplay, $"Validating WorldCommandRunCreationFailed. PlayerHandle:{playerHandle}-HasEntity:{hasPlayerEntity}-PlayerPartyId:{playerPartyId}-PartyId:{partyId}");

            // Check playerHandle is legit.
            if(!hasPlayerEntity) {
                Log.MaliciousBytesError(LogType.Error, $"WorldCommandRunCreationFailed: playerHandle not found [DDI] {playerHandle}");
            } 
            else if(playerPartyId != partyId) {
                Log.MaliciousBytesError(LogType.Error, $"WorldCommandRunCreationFailed: player in partyId [DDI] {playerPartyId}, not {partyId}");
            }

            return isValid;
        }

        public override string ToString() {
            return $"{nameof(WorldCommandRunCreationFailed)}-PlayerHandle:{playerHandle}-PartyId:{partyId}";
        }

        #region Auto Generated StructLayoutAttribute
    public struct FbWorldCommandRunCreationFailed : IFlatbufferObject {
      private Table __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbWorldCommandRunCreationFailed GetRootAsFbWorldCommandRunCreationFailed(ByteBuffer _bb) { return GetRootAsFbWorldCommandRunCreationFailed(_bb, new FbWorldCommandRunCreationFailed()); }
      public static FbWorldCommandRunCreationFailed GetRootAsFbWorldCommandRunCreationFailed(ByteBuffer _bb, FbWorldCommandRunCreationFailed obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public FbWorldCommandRunCreationFailed __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }


      public EntityHandle.FbEntityHandle? PlayerHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      public string PartyId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetPartyIdBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
      public ArraySegment<byte>? GetPartyIdBytes() { return __p.__vector_as_arraysegment(6); }
#endif
      public byte[] GetPartyIdArray() { return __p.__vector_as_array<byte>(6); }
      public bool FailedForEntireParty { get { int o = __p.__offset(8); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
      public bool PartyMembersMissing { get { int o = __p.__offset(10); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
      public string FailureReasonKey { get { int o = __p.__offset(12); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetFailureReasonKeyBytes() { return __p.__vector_as_span<byte>(12, 1); }
#else
      public ArraySegment<byte>? GetFailureReasonKeyBytes() { return __p.__vector_as_arraysegment(12); }
#endif
      public byte[] GetFailureReasonKeyArray() { return __p.__vector_as_array<byte>(12); }

      public static Offset<FbWorldCommandRunCreationFailed> CreateFbWorldCommandRunCreationFailed(FlatBufferBuilder builder,
          IFlatBufferContext context,
          EntityHandle playerHandle = default,
          StringOffset partyIdOffset = default,
          bool failedForEntireParty = false,
          bool partyMembersMissing = false,
          StringOffset failureReasonKeyOffset = default) {
        builder.StartTable(5);
        AddFailureReasonKey(builder, failureReasonKeyOffset);
        AddPartyId(builder, partyIdOffset);
        AddPlayerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, playerHandle, context));
        AddPartyMembersMissing(builder, partyMembersMissing);
        AddFailedForEntireParty(builder, failedForEntireParty);
        return EndFbWorldCommandRunCreationFailed(builder);
      }

      public static void StartFbWorldCommandRunCreationFailed(FlatBufferBuilder builder) { builder.StartTable(5); }
      public static void AddPlayerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> playerHandleOffset) { builder.AddStruct(0, playerHandleOffset.Value, 0); }
      public static void AddPartyId(FlatBufferBuilder builder, StringOffset partyIdOffset) { builder.AddOffset(1, partyIdOffset.Value, 0); }
      public static void AddFailedForEntireParty(FlatBufferBuilder builder, bool failedForEntireParty) { builder.AddBool(2, failedForEntireParty, false); }
      public static void AddPartyMembersMissing(FlatBufferBuilder builder, bool partyMembersMissing) { builder.AddBool(3, partyMembersMissing, false); }
      public static void AddFailureReasonKey(FlatBufferBuilder builder, StringOffset failureReasonKeyOffset) { builder.AddOffset(4, failureReasonKeyOffset.Value, 0); }
      public static Offset<FbWorldCommandRunCreationFailed> EndFbWorldCommandRunCreationFailed(FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new Offset<FbWorldCommandRunCreationFailed>(o);
      }
    public WorldCommandRunCreationFailed UnPack() {
      var _o = new WorldCommandRunCreationFailed();
      return UnPackTo(_o);
    }
    public WorldCommandRunCreationFailed UnPackTo(WorldCommandRunCreationFailed _o) {
      _o.playerHandle = this.PlayerHandle.HasValue ? this.PlayerHandle.Value.UnPack() : new EntityHandle();
      _o.partyId = this.PartyId;
      _o.failedForEntireParty = this.FailedForEntireParty;
      _o.partyMembersMissing = this.PartyMembersMissing;
      _o.failureReasonKey = this.FailureReasonKey;
      return _o;
    }
    public static Offset<FbWorldCommandRunCreationFailed> Pack(FlatBufferBuilder builder, WorldCommandRunCreationFailed _o, IFlatBufferContext context) {
      if (_o == null) return new Offset<FbWorldCommandRunCreationFailed>();
      var _partyId = _o.partyId == null ? new StringOffset() : builder.CreateString(_o.partyId);
      var _failureReasonKey = _o.failureReasonKey == null ? new StringOffset() : builder.CreateString(_o.failureReasonKey);
      return CreateFbWorldCommandRunCreationFailed(
        builder,
        context,
        _o.playerHandle,
        _partyId,
        _o.failedForEntireParty,
        _o.partyMembersMissing,
        _failureReasonKey);
    }
  }
        #endregion
    }
}
