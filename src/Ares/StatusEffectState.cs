using LansaLix.Ares.WorldHandle;
using FixedPointy;
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;

namespace LansaLix.Ares {
	public class StatusEffectState : IVerifyHash, ICopyTo<StatusEffectState>, StatusEffectState.IReadOnly {
		private string              statusDataId                        = string.Empty;
		private int                 stacks                              = 0;
		private int                 pendingStacks                       = 0;
		private int                 turnIndexAdded                      = 0;
		private EntityHandle        combatZoneWhereAddedHandle          = EntityHandle.InvalidEntity;
		private Handle<StatusEffect> instanceHandle                      = Handle<StatusEffect>.Invalid;
		private EntityHandle        sourceUnitEntityHandle              = EntityHandle.InvalidEntity;
		private EntityHandle        contextTargetUnitEntityHandle       = EntityHandle.InvalidEntity;
		private EntityHandle        contextEquipmentHandle              = EntityHandle.InvalidEntity;
		private int                 contextInteger                      = 0;
		private bool                isChanneled                         = false;
		private int                 effectMaxCountdownCount             = 0;
		private bool                isCountdownEffect                   = false;
		private bool                effectCountdownUsesTargeting        = false;
		private bool                effectCountdownIgnoresBalanceScaling= false;
		private Team                team                                = Team.None;

		public string                                   StatusDataId                        => statusDataId;
		public int                                      Stacks                              => stacks;
		public int                                      PendingStacks                       => pendingStacks;
		public int                                      TurnIndexAdded                      => turnIndexAdded;
		public EntityHandle                             CombatZoneWhereAddedHandle          => combatZoneWhereAddedHandle;
		public Handle<StatusEffect>                     InstanceHandle                      => instanceHandle;
		public EntityHandle                             SourceUnitEntityHandle              => sourceUnitEntityHandle;
		public EntityHandle                             ContextTargetUnitEntityHandle       => contextTargetUnitEntityHandle;
		public EntityHandle                             ContextEquipmentHandle              => contextEquipmentHandle;
		public int                                      ContextInteger                      => contextInteger;
		public bool                                     IsChanneled                         => isChanneled;
		public Team                                     Team                                => team;
		public bool                                     IsCountdownEffect                   => isCountdownEffect;
		public int                                      EffectMaxCountdownCount             => effectMaxCountdownCount;
		public bool                                     EffectCountdownUsesTargeting        => effectCountdownUsesTargeting;
		public bool                                     EffectCountdownIgnoresBalanceScaling=> effectCountdownIgnoresBalanceScaling;
		public IReadOnlyList<StatusEffectDynamicStat>   DynamicStats                        => dynamicStats;

		private List<StatusEffectDynamicStat>	dynamicStats	            = new List<StatusEffectDynamicStat>();
		private List<int>                       procEffectCountsPerTurn     = new List<int>();
		private List<int>                       procEffectCountsPerEncounter= new List<int>();
		private List<int>                       pendingProcEffectCounts     = new List<int>();


		public StatusEffectState() {

		}

		public StatusEffectState(
			string setStatusDataId, int setStacks, int setTurnIndexAdded, EntityHandle setCombatZoneWhereAddedHandle,
			Handle<StatusEffect> setInstanceHandle, EntityHandle setSourceUnitEntityHandle, bool setIsChanneled,
			bool setIsCountdownEffect, int setEffectCountdownCount, bool setEffectCountdownUsesTargeting,
			bool setEffectCountdownIgnoresBalanceScaling, bool setAllowProcDuringAbilityResolution, bool isInActiveCombat, Team setTeam = Team.None
			) {
			statusDataId = setStatusDataId;
			stacks = setStacks;
			pendingStacks = isInActiveCombat ? setStacks : 0;
			turnIndexAdded = setTurnIndexAdded;
			combatZoneWhereAddedHandle = setCombatZoneWhereAddedHandle;
			instanceHandle = setInstanceHandle;
			sourceUnitEntityHandle = setSourceUnitEntityHandle;
			isChanneled = setIsChanneled;
			team = setTeam;
			isCountdownEffect = setIsCountdownEffect;
			effectMaxCountdownCount = setEffectCountdownCount;
			effectCountdownUsesTargeting = setEffectCountdownUsesTargeting;
			effectCountdownIgnoresBalanceScaling = setEffectCountdownIgnoresBalanceScaling;
		}

		public StatusEffectState CopyTo(StatusEffectState copyTo) {
			copyTo.statusDataId = statusDataId;
			copyTo.stacks = stacks;
			copyTo.pendingStacks = pendingStacks;
			copyTo.turnIndexAdded = turnIndexAdded;
			copyTo.combatZoneWhereAddedHandle = combatZoneWhereAddedHandle;
			copyTo.instanceHandle = instanceHandle;
			copyTo.sourceUnitEntityHandle = sourceUnitEntityHandle;
			copyTo.contextTargetUnitEntityHandle = contextTargetUnitEntityHandle;
			copyTo.contextEquipmentHandle = contextEquipmentHandle;
			copyTo.contextInteger = contextInteger;
			copyTo.isChanneled = isChanneled;
			copyTo.effectMaxCountdownCount = effectMaxCountdownCount;
			copyTo.isCountdownEffect = isCountdownEffect;
			copyTo.effectCountdownUsesTargeting = effectCountdownUsesTargeting;
			copyTo.effectCountdownIgnoresBalanceScaling = effectCountdownIgnoresBalanceScaling;
			copyTo.team = team;
			CoreUtilShared.ShallowCopyTo(procEffectCountsPerTurn, copyTo.procEffectCountsPerTurn);
			CoreUtilShared.ShallowCopyTo(procEffectCountsPerEncounter, copyTo.procEffectCountsPerEncounter);
			CoreUtilShared.ShallowCopyTo(pendingProcEffectCounts, copyTo.pendingProcEffectCounts);

			CoreUtilShared.CopyTo(dynamicStats, copyTo.dynamicStats);
			return copyTo;
		}

		public int GetVerifyHash(VerifyHash hash) {
			hash.Advance(statusDataId);
			hash.Advance(stacks);
			hash.Advance(pendingStacks);
			hash.Advance(turnIndexAdded);
			hash.Advance(combatZoneWhereAddedHandle);
			hash.Advance(instanceHandle);
			hash.Advance(sourceUnitEntityHandle);
			hash.Advance(contextTargetUnitEntityHandle);
			hash.Advance(contextEquipmentHandle);
			hash.Advance(contextInteger);
			hash.Advance(isChanneled);
			hash.Advance(isCountdownEffect);
			hash.Advance(effectMaxCountdownCount);
			hash.Advance(effectCountdownUsesTargeting);
			hash.Advance(effectCountdownIgnoresBalanceScaling);
			hash.Advance((byte)team);
			hash.AdvanceList(procEffectCountsPerTurn);
			hash.AdvanceList(procEffectCountsPerEncounter);
			hash.AdvanceList(pendingProcEffectCounts);
			hash.AdvanceList(dynamicStats);
			return hash.hash;
		}

		public void AddStacks(int newStacks) {
			stacks += newStacks;
			pendingStacks += newStacks;
		}

		public void RemoveStacks(int stacksToRemove) {
			stacks = Math.Max(stacks - stacksToRemove, 0);
		}

		public void RemoveAllStacks() {
			stacks = 0;
			pendingStacks = 0;
		}

		public void ApplyPendingStacks() {
			pendingStacks = 0;
		}

		public int GetEffectiveStacks(AbilityDB.IReadonly abilityDbRo, SharedSOs.StatusEffectData statusEffectData) {
			string       abilityDataId;
			EntityHandle executorEntityHandle;
			FixVec2      executionPosition;
			FixVec2      executionDirection;
			abilityDbRo.GetCurrentAbilityAndExecutor(out abilityDataId, out executorEntityHandle, out executionPosition, out executionDirection);
			bool abilityResolutionInProgress = !string.IsNullOrEmpty(abilityDataId);
			if (!abilityResolutionInProgress || statusEffectData == null)
				return stacks;
			if (!statusEffectData.AllowInstantApplicationDuringAbilities)
				return Math.Max(stacks - pendingStacks, 0);
			else
				return stacks;
		}

		public void SetContextTargetUnit(EntityHandle setContextTargetUnitEntityHandle ) {
			contextTargetUnitEntityHandle = setContextTargetUnitEntityHandle;
		}

		public void SetContextEquipmentHandle( EntityHandle setContextEquipmentHandle ) {
			contextEquipmentHandle = setContextEquipmentHandle;
		}

		public void SetContextInteger(int contextInt ) {
			contextInteger = contextInt;
		}

		public void ApplyPendingProcEffectCount() {
			for(int i = 0; i < pendingProcEffectCounts.Count; ++i) {
				procEffectCountsPerTurn[i] += pendingProcEffectCounts[i];
				procEffectCountsPerEncounter[i] += pendingProcEffectCounts[i];
			}
			pendingProcEffectCounts.Clear();
		}

		public void IncrementProcEffectCount( int procEffectIndex ) {
			while ( procEffectCountsPerTurn.Count <= procEffectIndex ) {
				procEffectCountsPerTurn.Add( 0 );
				procEffectCountsPerEncounter.Add( 0 );
				pendingProcEffectCounts.Add( 0 );
			}
			++procEffectCountsPerTurn[ procEffectIndex ];
			++procEffectCountsPerEncounter[ procEffectIndex ];
		}

		public void IncrementPendingProcEffectCount( int procEffectIndex ) {
			while ( pendingProcEffectCounts.Count <= procEffectIndex ) {
				pendingProcEffectCounts.Add( 0 );
				procEffectCountsPerTurn.Add( 0 );
				procEffectCountsPerEncounter.Add( 0 );
			}
			++pendingProcEffectCounts[ procEffectIndex ];
		}

		public int GetProcEffectCountForTurn( int procEffectIndex ) {
			if ( procEffectIndex >= procEffectCountsPerTurn.Count )
				return 0;
			return procEffectCountsPerTurn[ procEffectIndex ];
		}

		public void ClearProcEffectCountsForTurn() {
			procEffectCountsPerTurn.Clear();
			pendingProcEffectCounts.Clear();
		}

		public int GetProcEffectCountForEncounter( int procEffectIndex ) {
			if ( procEffectIndex >= procEffectCountsPerEncounter.Count )
				return 0;
			return procEffectCountsPerEncounter[ procEffectIndex ];
		}

		public void ClearProcEffectCountsForEncounter() {
			procEffectCountsPerEncounter.Clear();
		}

		public void AddDynamicStat( StatusEffectDynamicStat dynamicStat ) {
			dynamicStats.Add(dynamicStat);
		}


		public interface IReadOnly : IVerifyHash {
			string                                  StatusDataId                { get; }
			int                                     Stacks                      { get; }
			int                                     PendingStacks               { get; }
			int                                     TurnIndexAdded              { get; }
			Team                                    Team                        { get; }
			EntityHandle                            CombatZoneWhereAddedHandle  { get; }
			Handle<StatusEffect>                    InstanceHandle              { get; }
			EntityHandle                            SourceUnitEntityHandle      { get; }
			EntityHandle                            ContextTargetUnitEntityHandle   { get; }
			EntityHandle                            ContextEquipmentHandle      { get; }
			int                                     ContextInteger                 { get; }
			bool                                    IsCountdownEffect           { get; }
			int                                     EffectMaxCountdownCount     { get; }
			bool                                    EffectCountdownUsesTargeting { get; }
			bool                                    EffectCountdownIgnoresBalanceScaling { get; }

			void                                    ApplyPendingStacks();
			int                                     GetEffectiveStacks(AbilityDB.IReadonly abilityDbRo, SharedSOs.StatusEffectData statusEffectData);
			IReadOnlyList<StatusEffectDynamicStat>  DynamicStats                { get; }
		}

		public struct FbStatusEffectState : FlatBuffers.IFlatbufferObject
		{
		  private FlatBuffers.Table __p;

		  public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
		  public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
		  public static StatusEffectState.FbStatusEffectState GetRootAsFbStatusEffectState(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbStatusEffectState(_bb, new StatusEffectState.FbStatusEffectState()); }
		  public static StatusEffectState.FbStatusEffectState GetRootAsFbStatusEffectState(FlatBuffers.ByteBuffer _bb, StatusEffectState.FbStatusEffectState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
		  public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
		  public StatusEffectState.FbStatusEffectState __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

		  public string StatusDataId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
		#if ENABLE_SPAN_T
		  public Span<byte> GetStatusDataIdBytes() { return __p.__vector_as_span<byte>(4, 1); }
		#else
		  public ArraySegment<byte>? GetStatusDataIdBytes() { return __p.__vector_as_arraysegment(4); }
		#endif
		  public byte[] GetStatusDataIdArray() { return __p.__vector_as_array<byte>(4); }
		  public int Stacks { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
		  public int PendingStacks { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
		  public int TurnIndexAdded { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
		  public EntityHandle.FbEntityHandle? CombatZoneWhereAddedHandle { get { int o = __p.__offset(12); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
		  public FbHandleStatusEffect? InstanceHandle { get { int o = __p.__offset(14); return o != 0 ? (FbHandleStatusEffect?)(new FbHandleStatusEffect()).__assign(o + __p.bb_pos, __p.bb) : null; } }
		  public EntityHandle.FbEntityHandle? SourceUnitEntityHandle { get { int o = __p.__offset(16); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
		  public EntityHandle.FbEntityHandle? ContextTargetUnitEntityHandle { get { int o = __p.__offset(18); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
		  public EntityHandle.FbEntityHandle? ContextEquipmentHandle { get { int o = __p.__offset(20); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
		  public int ContextInteger { get { int o = __p.__offset(22); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
		  public bool IsChanneled { get { int o = __p.__offset(24); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
		  public int EffectMaxCountdownCount { get { int o = __p.__offset(26); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
		  public bool IsCountdownEffect { get { int o = __p.__offset(28); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
		  public bool EffectCountdownUsesTargeting { get { int o = __p.__offset(30); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
		  public bool EffectCountdownIgnoresBalanceScaling { get { int o = __p.__offset(32); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
		  public byte Team { get { int o = __p.__offset(34); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
		  public int ProcEffectCountsPerTurn(int j) { int o = __p.__offset(36); return o != 0 ? __p.bb.GetInt(__p.__vector(o) + j * 4) : 0; }
		  public int ProcEffectCountsPerTurnLength { get { int o = __p.__offset(36); return o != 0 ? __p.__vector_len(o) : 0; } }
		#if ENABLE_SPAN_T
		  public Span<byte> GetProcEffectCountsPerTurnBytes() { return __p.__vector_as_span<byte>(36, 4); }
		#else
		  public ArraySegment<byte>? GetProcEffectCountsPerTurnBytes() { return __p.__vector_as_arraysegment(36); }
		#endif
		  public int[] GetProcEffectCountsPerTurnArray() { return __p.__vector_as_array<int>(36); }
		  public int ProcEffectCountsPerEncounter(int j) { int o = __p.__offset(38); return o != 0 ? __p.bb.GetInt(__p.__vector(o) + j * 4) : 0; }
		  public int ProcEffectCountsPerEncounterLength { get { int o = __p.__offset(38); return o != 0 ? __p.__vector_len(o) : 0; } }
		#if ENABLE_SPAN_T
		  public Span<byte> GetProcEffectCountsPerEncounterBytes() { return __p.__vector_as_span<byte>(38, 4); }
		#else
		  public ArraySegment<byte>? GetProcEffectCountsPerEncounterBytes() { return __p.__vector_as_arraysegment(38); }
		#endif
		  public int[] GetProcEffectCountsPerEncounterArray() { return __p.__vector_as_array<int>(38); }
		  public int PendingProcEffectCounts(int j) { int o = __p.__offset(40); return o != 0 ? __p.bb.GetInt(__p.__vector(o) + j * 4) : 0; }
		  public int PendingProcEffectCountsLength { get { int o = __p.__offset(40); return o != 0 ? __p.__vector_len(o) : 0; } }
		#if ENABLE_SPAN_T
		  public Span<byte> GetPendingProcEffectCountsBytes() { return __p.__vector_as_span<byte>(40, 4); }
		#else
		  public ArraySegment<byte>? GetPendingProcEffectCountsBytes() { return __p.__vector_as_arraysegment(40); }
		#endif
		  public int[] GetPendingProcEffectCountsArray() { return __p.__vector_as_array<int>(40); }
		  public StatusEffectDynamicStat.FbStatusEffectDynamicStat? DynamicStats(int j) { int o = __p.__offset(42); return o != 0 ? (StatusEffectDynamicStat.FbStatusEffectDynamicStat?)(new StatusEffectDynamicStat.FbStatusEffectDynamicStat()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
		  public int DynamicStatsLength { get { int o = __p.__offset(42); return o != 0 ? __p.__vector_len(o) : 0; } }

		  public static FlatBuffers.Offset<StatusEffectState.FbStatusEffectState> CreateFbStatusEffectState(FlatBuffers.FlatBufferBuilder builder,
			  IFlatBufferContext context,
			  FlatBuffers.StringOffset statusDataIdOffset = default(FlatBuffers.StringOffset),
			  int stacks = 0,
			  int pendingStacks = 0,
			  int turnIndexAdded = 0,
			  EntityHandle combatZoneWhereAddedHandle = default,
			  FbHandleStatusEffectT instanceHandle = null,
			  EntityHandle sourceUnitEntityHandle = default,
			  EntityHandle contextTargetUnitEntityHandle = default,
			  EntityHandle contextEquipmentHandle = default,
			  int contextInteger = 0,
			  bool isChanneled = false,
			  int effectMaxCountdownCount = 0,
			  bool isCountdownEffect = false,
			  bool effectCountdownUsesTargeting = false,
			  bool effectCountdownIgnoresBalanceScaling = false,
			  byte team = 0,
			  FlatBuffers.VectorOffset procEffectCountsPerTurnOffset = default(FlatBuffers.VectorOffset),
			  FlatBuffers.VectorOffset procEffectCountsPerEncounterOffset = default(FlatBuffers.VectorOffset),
			  FlatBuffers.VectorOffset pendingProcEffectCountsOffset = default(FlatBuffers.VectorOffset),
			  FlatBuffers.VectorOffset dynamicStatsOffset = default(FlatBuffers.VectorOffset)) {
			builder.StartTable(20);
			AddDynamicStats(builder, dynamicStatsOffset);
			AddPendingProcEffectCounts(builder, pendingProcEffectCountsOffset);
			AddProcEffectCountsPerEncounter(builder, procEffectCountsPerEncounterOffset);
			AddProcEffectCountsPerTurn(builder, procEffectCountsPerTurnOffset);
			AddEffectMaxCountdownCount(builder, effectMaxCountdownCount);
			AddContextInteger(builder, contextInteger);
			AddContextEquipmentHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, contextEquipmentHandle, context));
			AddContextTargetUnitEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, contextTargetUnitEntityHandle, context));
			AddSourceUnitEntityHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, sourceUnitEntityHandle, context));
			AddInstanceHandle(builder, FbHandleStatusEffect.Pack(builder, instanceHandle, context));
			AddCombatZoneWhereAddedHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, combatZoneWhereAddedHandle, context));
			AddTurnIndexAdded(builder, turnIndexAdded);
			AddPendingStacks(builder, pendingStacks);
			AddStacks(builder, stacks);
			AddStatusDataId(builder, statusDataIdOffset);
			AddTeam(builder, team);
			AddEffectCountdownIgnoresBalanceScaling(builder, effectCountdownIgnoresBalanceScaling);
			AddEffectCountdownUsesTargeting(builder, effectCountdownUsesTargeting);
			AddIsCountdownEffect(builder, isCountdownEffect);
			AddIsChanneled(builder, isChanneled);
			return EndFbStatusEffectState(builder);
		  }

		  public static void StartFbStatusEffectState(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(20); }
		  public static void AddStatusDataId(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset statusDataIdOffset) { builder.AddOffset(0, statusDataIdOffset.Value, 0); }
		  public static void AddStacks(FlatBuffers.FlatBufferBuilder builder, int stacks) { builder.AddInt(1, stacks, 0); }
		  public static void AddPendingStacks(FlatBuffers.FlatBufferBuilder builder, int pendingStacks) { builder.AddInt(2, pendingStacks, 0); }
		  public static void AddTurnIndexAdded(FlatBuffers.FlatBufferBuilder builder, int turnIndexAdded) { builder.AddInt(3, turnIndexAdded, 0); }
		  public static void AddCombatZoneWhereAddedHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> combatZoneWhereAddedHandleOffset) { builder.AddStruct(4, combatZoneWhereAddedHandleOffset.Value, 0); }
		  public static void AddInstanceHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FbHandleStatusEffect> instanceHandleOffset) { builder.AddStruct(5, instanceHandleOffset.Value, 0); }
		  public static void AddSourceUnitEntityHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> sourceUnitEntityHandleOffset) { builder.AddStruct(6, sourceUnitEntityHandleOffset.Value, 0); }
		  public static void AddContextTargetUnitEntityHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> contextTargetUnitEntityHandleOffset) { builder.AddStruct(7, contextTargetUnitEntityHandleOffset.Value, 0); }
		  public static void AddContextEquipmentHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<EntityHandle.FbEntityHandle> contextEquipmentHandleOffset) { builder.AddStruct(8, contextEquipmentHandleOffset.Value, 0); }
		  public static void AddContextInteger(FlatBuffers.FlatBufferBuilder builder, int contextInteger) { builder.AddInt(9, contextInteger, 0); }
		  public static void AddIsChanneled(FlatBuffers.FlatBufferBuilder builder, bool isChanneled) { builder.AddBool(10, isChanneled, false); }
		  public static void AddEffectMaxCountdownCount(FlatBuffers.FlatBufferBuilder builder, int effectMaxCountdownCount) { builder.AddInt(11, effectMaxCountdownCount, 0); }
		  public static void AddIsCountdownEffect(FlatBuffers.FlatBufferBuilder builder, bool isCountdownEffect) { builder.AddBool(12, isCountdownEffect, false); }
		  public static void AddEffectCountdownUsesTargeting(FlatBuffers.FlatBufferBuilder builder, bool effectCountdownUsesTargeting) { builder.AddBool(13, effectCountdownUsesTargeting, false); }
		  public static void AddEffectCountdownIgnoresBalanceScaling(FlatBuffers.FlatBufferBuilder builder, bool effectCountdownIgnoresBalanceScaling) { builder.AddBool(14, effectCountdownIgnoresBalanceScaling, false); }
		  public static void AddTeam(FlatBuffers.FlatBufferBuilder builder, byte team) { builder.AddByte(15, team, 0); }
		  public static void AddProcEffectCountsPerTurn(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset procEffectCountsPerTurnOffset) { builder.AddOffset(16, procEffectCountsPerTurnOffset.Value, 0); }
		  public static FlatBuffers.VectorOffset CreateProcEffectCountsPerTurnVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddInt(data[i]); return builder.EndVector(); }
		  public static FlatBuffers.VectorOffset CreateProcEffectCountsPerTurnVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
		  public static void StartProcEffectCountsPerTurnVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
		  public static void AddProcEffectCountsPerEncounter(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset procEffectCountsPerEncounterOffset) { builder.AddOffset(17, procEffectCountsPerEncounterOffset.Value, 0); }
		  public static FlatBuffers.VectorOffset CreateProcEffectCountsPerEncounterVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddInt(data[i]); return builder.EndVector(); }
		  public static FlatBuffers.VectorOffset CreateProcEffectCountsPerEncounterVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
		  public static void StartProcEffectCountsPerEncounterVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
		  public static void AddPendingProcEffectCounts(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset pendingProcEffectCountsOffset) { builder.AddOffset(18, pendingProcEffectCountsOffset.Value, 0); }
		  public static FlatBuffers.VectorOffset CreatePendingProcEffectCountsVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddInt(data[i]); return builder.EndVector(); }
		  public static FlatBuffers.VectorOffset CreatePendingProcEffectCountsVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
		  public static void StartPendingProcEffectCountsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
		  public static void AddDynamicStats(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset dynamicStatsOffset) { builder.AddOffset(19, dynamicStatsOffset.Value, 0); }
		  public static FlatBuffers.VectorOffset CreateDynamicStatsVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<StatusEffectDynamicStat.FbStatusEffectDynamicStat>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
		  public static FlatBuffers.VectorOffset CreateDynamicStatsVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<StatusEffectDynamicStat.FbStatusEffectDynamicStat>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
		  public static void StartDynamicStatsVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
		  public static FlatBuffers.Offset<StatusEffectState.FbStatusEffectState> EndFbStatusEffectState(FlatBuffers.FlatBufferBuilder builder) {
			int o = builder.EndTable();
			return new FlatBuffers.Offset<StatusEffectState.FbStatusEffectState>(o);
		  }
		  public StatusEffectState UnPack() {
			var _o = new StatusEffectState();
			this.UnPackTo(_o);
			return _o;
		  }
		  public StatusEffectState UnPackTo(StatusEffectState _o) {
			_o.statusDataId = this.StatusDataId;
			_o.stacks = this.Stacks;
			_o.pendingStacks = this.PendingStacks;
			_o.turnIndexAdded = this.TurnIndexAdded;
			_o.combatZoneWhereAddedHandle = this.CombatZoneWhereAddedHandle.HasValue ? this.CombatZoneWhereAddedHandle.Value.UnPack() : default(EntityHandle);
			_o.instanceHandle = (Handle<StatusEffect>)(this.InstanceHandle.HasValue ? this.InstanceHandle.Value.UnPack() : null);
			_o.sourceUnitEntityHandle = this.SourceUnitEntityHandle.HasValue ? this.SourceUnitEntityHandle.Value.UnPack() : default(EntityHandle);
			_o.contextTargetUnitEntityHandle = this.ContextTargetUnitEntityHandle.HasValue ? this.ContextTargetUnitEntityHandle.Value.UnPack() : default(EntityHandle);
			_o.contextEquipmentHandle = this.ContextEquipmentHandle.HasValue ? this.ContextEquipmentHandle.Value.UnPack() : default(EntityHandle);
			_o.contextInteger = this.ContextInteger;
			_o.isChanneled = this.IsChanneled;
			_o.effectMaxCountdownCount = this.EffectMaxCountdownCount;
			_o.isCountdownEffect = this.IsCountdownEffect;
			_o.effectCountdownUsesTargeting = this.EffectCountdownUsesTargeting;
			_o.effectCountdownIgnoresBalanceScaling = this.EffectCountdownIgnoresBalanceScaling;
			_o.team = (Team)this.Team;
			_o.procEffectCountsPerTurn = new List<int>();
			for (var _j = 0; _j < this.ProcEffectCountsPerTurnLength; ++_j) {_o.procEffectCountsPerTurn.Add(this.ProcEffectCountsPerTurn(_j));}
			_o.procEffectCountsPerEncounter = new List<int>();
			for (var _j = 0; _j < this.ProcEffectCountsPerEncounterLength; ++_j) {_o.procEffectCountsPerEncounter.Add(this.ProcEffectCountsPerEncounter(_j));}
			_o.pendingProcEffectCounts = new List<int>();
			for (var _j = 0; _j < this.PendingProcEffectCountsLength; ++_j) {_o.pendingProcEffectCounts.Add(this.PendingProcEffectCounts(_j));}
			_o.dynamicStats = new List<StatusEffectDynamicStat>();
			for (var _j = 0; _j < this.DynamicStatsLength; ++_j) {_o.dynamicStats.Add(this.DynamicStats(_j).HasValue ? this.DynamicStats(_j).Value.UnPack() : null);}
			return _o;
		  }
		  public static FlatBuffers.Offset<StatusEffectState.FbStatusEffectState> Pack(FlatBuffers.FlatBufferBuilder builder, StatusEffectState _o, IFlatBufferContext context) {
			if (_o == null) return default(FlatBuffers.Offset<StatusEffectState.FbStatusEffectState>);
			var _statusDataId = _o.statusDataId == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.statusDataId);
			var _ProcEffectCountsPerTurn = default(FlatBuffers.VectorOffset);
			if (_o.procEffectCountsPerTurn != null) {
			  var __ProcEffectCountsPerTurn = _o.procEffectCountsPerTurn.ToArray();
			  _ProcEffectCountsPerTurn = CreateProcEffectCountsPerTurnVector(builder, context, __ProcEffectCountsPerTurn);
			}
			var _ProcEffectCountsPerEncounter = default(FlatBuffers.VectorOffset);
			if (_o.procEffectCountsPerEncounter != null) {
			  var __ProcEffectCountsPerEncounter = _o.procEffectCountsPerEncounter.ToArray();
			  _ProcEffectCountsPerEncounter = CreateProcEffectCountsPerEncounterVector(builder, context, __ProcEffectCountsPerEncounter);
			}
			var _PendingProcEffectCounts = default(FlatBuffers.VectorOffset);
			if (_o.pendingProcEffectCounts != null) {
			  var __PendingProcEffectCounts = _o.pendingProcEffectCounts.ToArray();
			  _PendingProcEffectCounts = CreatePendingProcEffectCountsVector(builder, context, __PendingProcEffectCounts);
			}
			var _DynamicStats = default(FlatBuffers.VectorOffset);
			if (_o.dynamicStats != null) {
			  var __DynamicStats = new FlatBuffers.Offset<StatusEffectDynamicStat.FbStatusEffectDynamicStat>[_o.dynamicStats.Count];
			  for (var _j = 0; _j < __DynamicStats.Length; ++_j) { __DynamicStats[_j] = StatusEffectDynamicStat.FbStatusEffectDynamicStat.Pack(builder, _o.dynamicStats[_j], context); }
			  _DynamicStats = CreateDynamicStatsVector(builder, context, __DynamicStats);
			}
			return CreateFbStatusEffectState(
			  builder,
			  context,
			  _statusDataId,
			  _o.stacks,
			  _o.pendingStacks,
			  _o.turnIndexAdded,
			  _o.combatZoneWhereAddedHandle,
			  (FbHandleStatusEffectT)_o.instanceHandle,
			  _o.sourceUnitEntityHandle,
			  _o.contextTargetUnitEntityHandle,
			  _o.contextEquipmentHandle,
			  _o.contextInteger,
			  _o.isChanneled,
			  _o.effectMaxCountdownCount,
			  _o.isCountdownEffect,
			  _o.effectCountdownUsesTargeting,
			  _o.effectCountdownIgnoresBalanceScaling,
			  (byte)_o.team,
			  _ProcEffectCountsPerTurn,
			  _ProcEffectCountsPerEncounter,
			  _PendingProcEffectCounts,
			  _DynamicStats);
		  }
		}

	}
}
