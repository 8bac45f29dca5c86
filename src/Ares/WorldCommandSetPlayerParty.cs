using System;
using FlatBuffers;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {
    public class WorldCommandSetPlayerParty : WorldCommand {
        public override bool CanBeSentFromClient() {
            return false;
        }

        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        private string partyId = string.Empty;
        private string partyLeaderId = string.Empty;
        private List<string> partyMembers = new List<string>();

        public WorldCommandSetPlayerParty() {
        }

        public WorldCommandSetPlayerParty(EntityHandle setEntHandle, string setPartyId, string setPartyLeaderId, List<string> setPartyMembers) {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setPartyId), "Expected setPartyId to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(setPartyLeaderId), "Expected setPartyLeaderId to be valid");
            
            entityHandle = setEntHandle;
            partyId = setPartyId;
            partyLeaderId = setPartyLeaderId;
            partyMembers.Clear();
            partyMembers.AddRange(setPartyMembers);
        }

        public override FbWorldCommandType GetFbType() {
            return FbWorldCommandType.FbWorldCommandSetPlayerParty;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            worldState.GetUnitCombatDB().SetPartyInformation(entityHandle, partyId, partyLeaderId, partyMembers);
            PlayerVotingHelper.CancelPlayerVotingViaPlayerAction(entityHandle, worldState, worldStateChanges, PlayerVotingHelper.EndVoteReason.PlayerPartyChanged);
        }

        public override string ToString() {
            return $"{nameof(WorldCommandSetPlayerParty)}-EntityHandle:{entityHandle}-PartyId:{partyId}";
        }
    #region Auto Generated StructLayoutAttribute
    public struct FbWorldCommandSetPlayerParty : IFlatbufferObject {
      private Table __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbWorldCommandSetPlayerParty GetRootAsFbWorldCommandSetPlayerParty(ByteBuffer _bb) { return GetRootAsFbWorldCommandSetPlayerParty(_bb, new FbWorldCommandSetPlayerParty()); }
      public static FbWorldCommandSetPlayerParty GetRootAsFbWorldCommandSetPlayerParty(ByteBuffer _bb, FbWorldCommandSetPlayerParty obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public FbWorldCommandSetPlayerParty __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }


      public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
      public string PartyId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetPartyIdBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
      public ArraySegment<byte>? GetPartyIdBytes() { return __p.__vector_as_arraysegment(6); }
#endif
      public byte[] GetPartyIdArray() { return __p.__vector_as_array<byte>(6); }
      public string PartyLeaderId { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
      public Span<byte> GetPartyLeaderIdBytes() { return __p.__vector_as_span<byte>(8, 1); }
#else
      public ArraySegment<byte>? GetPartyLeaderIdBytes() { return __p.__vector_as_arraysegment(8); }
#endif
      public byte[] GetPartyLeaderIdArray() { return __p.__vector_as_array<byte>(8); }
      public string PartyMembers(int j) { int o = __p.__offset(10); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
      public int PartyMembersLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }

      public static Offset<FbWorldCommandSetPlayerParty> CreateFbWorldCommandSetPlayerParty(FlatBufferBuilder builder,
          IFlatBufferContext context,
          EntityHandle entityHandle = default,
          StringOffset partyIdOffset = default,
          StringOffset partyLeaderIdOffset = default,
          VectorOffset partyMembersOffset = default) {
        builder.StartTable(4);
        AddPartyMembers(builder, partyMembersOffset);
        AddPartyLeaderId(builder, partyLeaderIdOffset);
        AddPartyId(builder, partyIdOffset);
        AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
        return EndFbWorldCommandSetPlayerParty(builder);
      }

      public static void StartFbWorldCommandSetPlayerParty(FlatBufferBuilder builder) { builder.StartTable(4); }
      public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
      public static void AddPartyId(FlatBufferBuilder builder, StringOffset partyIdOffset) { builder.AddOffset(1, partyIdOffset.Value, 0); }
      public static void AddPartyLeaderId(FlatBufferBuilder builder, StringOffset partyLeaderIdOffset) { builder.AddOffset(2, partyLeaderIdOffset.Value, 0); }
      public static void AddPartyMembers(FlatBufferBuilder builder, VectorOffset partyMembersOffset) { builder.AddOffset(3, partyMembersOffset.Value, 0); }
      public static VectorOffset CreatePartyMembersVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
      public static VectorOffset CreatePartyMembersVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
      public static void StartPartyMembersVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
      public static Offset<FbWorldCommandSetPlayerParty> EndFbWorldCommandSetPlayerParty(FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new Offset<FbWorldCommandSetPlayerParty>(o);
      }
    public WorldCommandSetPlayerParty UnPack() {
      var _o = new WorldCommandSetPlayerParty();
      return UnPackTo(_o);
    }
    public WorldCommandSetPlayerParty UnPackTo(WorldCommandSetPlayerParty _o) {
      _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
      _o.partyId = this.PartyId;
      _o.partyLeaderId = this.PartyLeaderId;
      _o.partyMembers = new List<string>();
      for (var _j = 0; _j < this.PartyMembersLength; ++_j) {_o.partyMembers.Add(this.PartyMembers(_j));}
      return _o;
    }
    public static Offset<FbWorldCommandSetPlayerParty> Pack(FlatBufferBuilder builder, WorldCommandSetPlayerParty _o, IFlatBufferContext context) {
      if (_o == null) return new Offset<FbWorldCommandSetPlayerParty>();
      var _partyId = _o.partyId == null ? new StringOffset() : builder.CreateString(_o.partyId);
      var _partyLeaderId = _o.partyLeaderId == null ? new StringOffset() : builder.CreateString(_o.partyLeaderId);
      var _partyMembers = default(VectorOffset);
      if (_o.partyMembers != null) {
        var __partyMembers = new StringOffset[_o.partyMembers.Count];
        for (var _j = 0; _j < __partyMembers.Length; ++_j) { __partyMembers[_j] = builder.CreateString(_o.partyMembers[_j]); }
        _partyMembers = CreatePartyMembersVector(builder, context, __partyMembers);
      }
      return CreateFbWorldCommandSetPlayerParty(
        builder,
        context,
        _o.entityHandle,
        _partyId,
        _partyLeaderId,
        _partyMembers);
    }
  }
    #endregion
    }
}
