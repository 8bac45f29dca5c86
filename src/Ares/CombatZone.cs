using System;
using System.Collections.Generic;
using UnityEngine;
using FlatBuffers;
using LansaLix;
using FixedPointy;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares {
	public class CombatZone : IVerifyHash, ICopyTo<CombatZone>
	{
		public enum CombatZoneRadius
		{
			TriggerRadius,
			FenceRadius
		}
		
		public EntityHandle GetEntityHandle()
		{
			return entityHandle;
		}

		public string GetEncounterGuid()
		{
			return encounterGuid;
		}

		public Fix GetTriggerRadius()
		{
			return triggerRadius;
		}

		public Fix GetFenceRadius()
		{
			return fenceRadius;
		}

		public int GetNumEnemyWavesSpawned()
		{
			return numEnemyWavesSpawned;
		}

		public IReadOnlyList<CombatEncounterEnemyWaveGenerated> GetEnemyWaves()
		{
			return enemyWaves;
		}

		public CombatState GetCombatState()
		{
			return state;
		}

		public IReadOnlyList<StageRecordUpdate> GetStageRecordUpdates()
		{
			return stageRecordUpdates;
		}

		public IReadOnlyList<string> GetPlayerRecordUpdates()
		{
			return playerRecordUpdates;
		}

		public IReadOnlyList<string> GetPlayerRecordUpdatesOnLoss()
		{
			return playerRecordUpdatesOnLoss;
		}

		public CombatState.IReadonly GetCombatStateRo()
		{
			return state;
		}

		public IReadOnlyList<string> GetInteractablesToSpawnOnVictory()
		{
			return interactablesToSpawnOnVictory;
		}

		public void ClearInteractablesToSpawnOnVictory()
		{
			interactablesToSpawnOnVictory.Clear();
		}

		public string GetLootToSpawnOnVictory()
		{
			return lootToSpawnOnVictory;
		}

		public string GetBlightDataGuid()
		{
			return blightDataGuid;
		}
		
		public IReadOnlyList<int> GetBlightEffectIndices()
		{
			return blightEffectIndices;
		}

		public CombatZoneRingType GetCombatZoneRingType()
		{
			return combatZoneRingType;
		}

		private EntityHandle entityHandle = EntityHandle.InvalidEntity;
		private string encounterGuid = string.Empty;
		private Fix triggerRadius;
		private Fix fenceRadius;
		private int numEnemyWavesSpawned;
		private List<CombatEncounterEnemyWaveGenerated> enemyWaves = new List<CombatEncounterEnemyWaveGenerated>();
		private CombatState state = new CombatState();
		private List<StageRecordUpdate> stageRecordUpdates = new List<StageRecordUpdate>();
		private List<string> playerRecordUpdates = new List<string>();
		private List<string> playerRecordUpdatesOnLoss = new List<string>();
		private List<string> interactablesToSpawnOnVictory = new List<string>();
		private string lootToSpawnOnVictory = string.Empty;
		private string blightDataGuid = string.Empty;
		private List<int> blightEffectIndices = new List<int>();
		private CombatZoneRingType combatZoneRingType;

		public CombatZone()
		{

		}

		public CombatZone(EntityHandle setEntityHandle)
		{
			entityHandle = setEntityHandle;
		}

		public void Init(string setEncounterGuid, Fix setTriggerRadius, Fix setFenceRadius, int setEnemyValueWinCondition,
			IReadOnlyList<CombatEncounterEnemyWaveGenerated> setEnemyWaves, IReadOnlyList<StageRecordUpdate> setStageRecordUpdates,
			IReadOnlyList<string> setPlayerRecordUpdates, IReadOnlyList<string> setPlayerRecordUpdatesOnLoss, IReadOnlyList<string> setInteractablesToSpawnOnVictory, 
			string setLootToSpawnOnVictory, string setBlightDataGuid, CombatZoneRingType setCombatZoneRingType)
		{
			encounterGuid = setEncounterGuid;
			triggerRadius = setTriggerRadius;
			fenceRadius = setFenceRadius;
			numEnemyWavesSpawned = 0;

			setEnemyWaves.CopyTo(this.enemyWaves);
			setStageRecordUpdates.CopyTo(this.stageRecordUpdates);
			CoreUtilShared.ShallowCopyTo<string>(setPlayerRecordUpdates, this.playerRecordUpdates);
			CoreUtilShared.ShallowCopyTo<string>(setPlayerRecordUpdatesOnLoss, this.playerRecordUpdatesOnLoss);
			CoreUtilShared.ShallowCopyTo<string>(setInteractablesToSpawnOnVictory, this.interactablesToSpawnOnVictory);
			this.lootToSpawnOnVictory = setLootToSpawnOnVictory;
			this.blightDataGuid = setBlightDataGuid;
			this.combatZoneRingType = setCombatZoneRingType;
		}
		
		public CombatZone CopyTo(CombatZone copyTo)
        {
			copyTo.entityHandle = this.entityHandle;
			copyTo.encounterGuid = this.encounterGuid;
			copyTo.triggerRadius = this.triggerRadius;
			copyTo.fenceRadius = this.fenceRadius;
			copyTo.numEnemyWavesSpawned = this.numEnemyWavesSpawned;
			this.enemyWaves.CopyTo(copyTo.enemyWaves);
			this.stageRecordUpdates.CopyTo(copyTo.stageRecordUpdates);
			CoreUtilShared.ShallowCopyTo<string>(this.playerRecordUpdates, copyTo.playerRecordUpdates);
			CoreUtilShared.ShallowCopyTo<string>(this.playerRecordUpdatesOnLoss, copyTo.playerRecordUpdatesOnLoss);
			CoreUtilShared.ShallowCopyTo<string>(this.interactablesToSpawnOnVictory, copyTo.interactablesToSpawnOnVictory);
			copyTo.lootToSpawnOnVictory = this.lootToSpawnOnVictory;
			this.state.CopyTo(copyTo.state);
			copyTo.blightDataGuid = this.blightDataGuid;
			CoreUtilShared.ShallowCopyTo<int>(blightEffectIndices, copyTo.blightEffectIndices);
			copyTo.combatZoneRingType = combatZoneRingType;
			
			return copyTo;
        }

		public int GetVerifyHash(VerifyHash hash) {
			hash.Advance(entityHandle, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 104);
			hash.Advance(encounterGuid, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 105);
			hash.Advance(triggerRadius, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 106);
			hash.Advance(fenceRadius, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 107);
			hash.Advance(numEnemyWavesSpawned, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 108);
			hash.AdvanceList(enemyWaves, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 109);
			hash.Advance(state, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 110);
			hash.AdvanceList(stageRecordUpdates, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 111);
			hash.AdvanceList(playerRecordUpdates, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 112);
			hash.AdvanceList(playerRecordUpdatesOnLoss, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 113);
			hash.AdvanceList(interactablesToSpawnOnVictory, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 114);
			hash.Advance(lootToSpawnOnVictory, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 115);
			hash.Advance(blightDataGuid, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 116);
			hash.AdvanceList(blightEffectIndices, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 117);
			hash.Advance((int)combatZoneRingType, "GetVerifyHash", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\WorldEngine\\CombatZoneDB.cs", 118);

			return hash.hash;
		}

		public void IncrNumEnemyWavesSpawned()
		{
			++numEnemyWavesSpawned;
		}

		public void AddBlightEffectIndex(int index)
		{
			blightEffectIndices.Add(index);
		}

		public void AddInteractableToSpawnOnVictory(string interactableGuid)
		{
			interactablesToSpawnOnVictory.Add(interactableGuid);
		}

		public struct FbCombatZone : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbCombatZone GetRootAsFbCombatZone(ByteBuffer _bb) { return GetRootAsFbCombatZone(_bb, new FbCombatZone()); }
			public static FbCombatZone GetRootAsFbCombatZone(ByteBuffer _bb, FbCombatZone obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbCombatZone __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public string EncounterGuid { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
			public Span<byte> GetEncounterGuidBytes() { return __p.__vector_as_span<byte>(6, 1); }
#else
			public ArraySegment<byte>? GetEncounterGuidBytes() { return __p.__vector_as_arraysegment(6); }
#endif
			public byte[] GetEncounterGuidArray() { return __p.__vector_as_array<byte>(6); }
			public FixedPointy.Fix.FbFix? TriggerRadius { get { int o = __p.__offset(8); return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public FixedPointy.Fix.FbFix? FenceRadius { get { int o = __p.__offset(10); return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public int NumEnemyWavesSpawned { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
			public CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated? EnemyWaves(int j) { int o = __p.__offset(14); return o != 0 ? (CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated?)(new CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
			public int EnemyWavesLength { get { int o = __p.__offset(14); return o != 0 ? __p.__vector_len(o) : 0; } }
			public CombatState.FbCombatState? State { get { int o = __p.__offset(16); return o != 0 ? (CombatState.FbCombatState?)(new CombatState.FbCombatState()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
			public StageRecordUpdate.FbStageRecordUpdate? StageRecordUpdates(int j) { int o = __p.__offset(18); return o != 0 ? (StageRecordUpdate.FbStageRecordUpdate?)(new StageRecordUpdate.FbStageRecordUpdate()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
			public int StageRecordUpdatesLength { get { int o = __p.__offset(18); return o != 0 ? __p.__vector_len(o) : 0; } }
			public string PlayerRecordUpdates(int j) { int o = __p.__offset(20); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
			public int PlayerRecordUpdatesLength { get { int o = __p.__offset(20); return o != 0 ? __p.__vector_len(o) : 0; } }
			public string PlayerRecordUpdatesOnLoss(int j) { int o = __p.__offset(22); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
			public int PlayerRecordUpdatesOnLossLength { get { int o = __p.__offset(22); return o != 0 ? __p.__vector_len(o) : 0; } }
			public string InteractablesToSpawnOnVictory(int j) { int o = __p.__offset(24); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
			public int InteractablesToSpawnOnVictoryLength { get { int o = __p.__offset(24); return o != 0 ? __p.__vector_len(o) : 0; } }
			public string LootToSpawnOnVictory { get { int o = __p.__offset(26); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
			public Span<byte> GetLootToSpawnOnVictoryBytes() { return __p.__vector_as_span<byte>(26, 1); }
#else
			public ArraySegment<byte>? GetLootToSpawnOnVictoryBytes() { return __p.__vector_as_arraysegment(26); }
#endif
			public byte[] GetLootToSpawnOnVictoryArray() { return __p.__vector_as_array<byte>(26); }
			public string BlightDataGuid { get { int o = __p.__offset(28); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
			public Span<byte> GetBlightDataGuidBytes() { return __p.__vector_as_span<byte>(28, 1); }
#else
			public ArraySegment<byte>? GetBlightDataGuidBytes() { return __p.__vector_as_arraysegment(28); }
#endif
			public byte[] GetBlightDataGuidArray() { return __p.__vector_as_array<byte>(28); }
			public int BlightEffectIndices(int j) { int o = __p.__offset(30); return o != 0 ? __p.bb.GetInt(__p.__vector(o) + j * 4) : 0; }
			public int BlightEffectIndicesLength { get { int o = __p.__offset(30); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
			public Span<int> GetBlightEffectIndicesBytes() { return __p.__vector_as_span<int>(30, 4); }
#else
			public ArraySegment<byte>? GetBlightEffectIndicesBytes() { return __p.__vector_as_arraysegment(30); }
#endif
			public int[] GetBlightEffectIndicesArray() { return __p.__vector_as_array<int>(30); }
			public byte CombatZoneRingType { get { int o = __p.__offset(32); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }

			public static Offset<CombatZone.FbCombatZone> CreateFbCombatZone(FlatBufferBuilder builder, IFlatBufferContext context,
				EntityHandle entityHandle = default(EntityHandle),
				StringOffset encounterGuidOffset = default(StringOffset),
				Fix triggerRadius = default(Fix),
				Fix fenceRadius = default(Fix),
				int numEnemyWavesSpawned = 0,
				VectorOffset enemyWavesOffset = default(VectorOffset),
				Offset<CombatState.FbCombatState> stateOffset = default(Offset<CombatState.FbCombatState>),
				VectorOffset stageRecordUpdatesOffset = default(VectorOffset),
				VectorOffset playerRecordUpdatesOffset = default(VectorOffset),
				VectorOffset playerRecordUpdatesOnLossOffset = default(VectorOffset),
				VectorOffset interactablesToSpawnOnVictoryOffset = default(VectorOffset),
				StringOffset lootToSpawnOnVictoryOffset = default(StringOffset),
				StringOffset blightDataGuidOffset = default(StringOffset),
				VectorOffset blightEffectIndicesOffset = default(VectorOffset),
				byte combatZoneRingType = 0) {
				builder.StartTable(15);
				AddBlightEffectIndices(builder, blightEffectIndicesOffset);
				AddBlightDataGuid(builder, blightDataGuidOffset);
				AddLootToSpawnOnVictory(builder, lootToSpawnOnVictoryOffset);
				AddInteractablesToSpawnOnVictory(builder, interactablesToSpawnOnVictoryOffset);
				AddPlayerRecordUpdatesOnLoss(builder, playerRecordUpdatesOnLossOffset);
				AddPlayerRecordUpdates(builder, playerRecordUpdatesOffset);
				AddStageRecordUpdates(builder, stageRecordUpdatesOffset);
				AddState(builder, stateOffset);
				AddEnemyWaves(builder, enemyWavesOffset);
				AddNumEnemyWavesSpawned(builder, numEnemyWavesSpawned);
				AddFenceRadius(builder, FixedPointy.Fix.FbFix.Pack(builder, fenceRadius, context));
				AddTriggerRadius(builder, FixedPointy.Fix.FbFix.Pack(builder, triggerRadius, context));
				AddEncounterGuid(builder, encounterGuidOffset);
				AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
				AddCombatZoneRingType(builder, combatZoneRingType);
				return EndFbCombatZone(builder);
			}

			public static void StartFbCombatZone(FlatBufferBuilder builder) { builder.StartTable(15); }
			public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
			public static void AddEncounterGuid(FlatBufferBuilder builder, StringOffset encounterGuidOffset) { builder.AddOffset(1, encounterGuidOffset.Value, 0); }
			public static void AddTriggerRadius(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> triggerRadiusOffset) { builder.AddStruct(2, triggerRadiusOffset.Value, 0); }
			public static void AddFenceRadius(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> fenceRadiusOffset) { builder.AddStruct(3, fenceRadiusOffset.Value, 0); }
			public static void AddNumEnemyWavesSpawned(FlatBufferBuilder builder, int numEnemyWavesSpawned) { builder.AddInt(4, numEnemyWavesSpawned, 0); }
			public static void AddEnemyWaves(FlatBufferBuilder builder, VectorOffset enemyWavesOffset) { builder.AddOffset(5, enemyWavesOffset.Value, 0); }
			public static VectorOffset CreateEnemyWavesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateEnemyWavesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartEnemyWavesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddState(FlatBufferBuilder builder, Offset<CombatState.FbCombatState> stateOffset) { builder.AddOffset(6, stateOffset.Value, 0); }
			public static void AddStageRecordUpdates(FlatBufferBuilder builder, VectorOffset stageRecordUpdatesOffset) { builder.AddOffset(7, stageRecordUpdatesOffset.Value, 0); }
			public static VectorOffset CreateStageRecordUpdatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<StageRecordUpdate.FbStageRecordUpdate>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateStageRecordUpdatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<StageRecordUpdate.FbStageRecordUpdate>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartStageRecordUpdatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddPlayerRecordUpdates(FlatBufferBuilder builder, VectorOffset playerRecordUpdatesOffset) { builder.AddOffset(8, playerRecordUpdatesOffset.Value, 0); }
			public static VectorOffset CreatePlayerRecordUpdatesVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreatePlayerRecordUpdatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartPlayerRecordUpdatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddPlayerRecordUpdatesOnLoss(FlatBufferBuilder builder, VectorOffset playerRecordUpdatesOnLossOffset) { builder.AddOffset(9, playerRecordUpdatesOnLossOffset.Value, 0); }
			public static VectorOffset CreatePlayerRecordUpdatesOnLossVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreatePlayerRecordUpdatesOnLossVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartPlayerRecordUpdatesOnLossVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddInteractablesToSpawnOnVictory(FlatBufferBuilder builder, VectorOffset interactablesToSpawnOnVictoryOffset) { builder.AddOffset(10, interactablesToSpawnOnVictoryOffset.Value, 0); }
			public static VectorOffset CreateInteractablesToSpawnOnVictoryVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateInteractablesToSpawnOnVictoryVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartInteractablesToSpawnOnVictoryVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddLootToSpawnOnVictory(FlatBufferBuilder builder, StringOffset lootToSpawnOnVictoryOffset) { builder.AddOffset(11, lootToSpawnOnVictoryOffset.Value, 0); }
			public static void AddBlightDataGuid(FlatBufferBuilder builder, StringOffset blightDataGuidOffset) { builder.AddOffset(12, blightDataGuidOffset.Value, 0); }
			public static void AddBlightEffectIndices(FlatBufferBuilder builder, VectorOffset blightEffectIndicesOffset) { builder.AddOffset(13, blightEffectIndicesOffset.Value, 0); }
			public static VectorOffset CreateBlightEffectIndicesVector(FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddInt(data[i]); return builder.EndVector(); }
			public static VectorOffset CreateBlightEffectIndicesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartBlightEffectIndicesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddCombatZoneRingType(FlatBufferBuilder builder, byte combatZoneRingType) { builder.AddByte(14, combatZoneRingType, 0); }
			public static Offset<CombatZone.FbCombatZone> EndFbCombatZone(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<CombatZone.FbCombatZone>(o);
			}
			public CombatZone UnPack() {
				var _o = new CombatZone();
				return this.UnPackTo(_o);
			}
			public CombatZone UnPackTo(CombatZone _o) {
				var _ = _o;
				_.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
				_.encounterGuid = this.EncounterGuid;
				_.triggerRadius = this.TriggerRadius.HasValue ? this.TriggerRadius.Value.UnPack() : new FixedPointy.Fix();
				_.fenceRadius = this.FenceRadius.HasValue ? this.FenceRadius.Value.UnPack() : new FixedPointy.Fix();
				_.numEnemyWavesSpawned = this.NumEnemyWavesSpawned;
				_.enemyWaves = new List<CombatEncounterEnemyWaveGenerated>();
				for (var _j = 0; _j < this.EnemyWavesLength; ++_j) {_.enemyWaves.Add(this.EnemyWaves(_j).HasValue ? this.EnemyWaves(_j).Value.UnPack() : null);}
				_.state = this.State.HasValue ? this.State.Value.UnPack() : null;
				_.stageRecordUpdates = new List<StageRecordUpdate>();
				for (var _j = 0; _j < this.StageRecordUpdatesLength; ++_j) {_.stageRecordUpdates.Add(this.StageRecordUpdates(_j).HasValue ? this.StageRecordUpdates(_j).Value.UnPack() : null);}
				_.playerRecordUpdates = new List<string>();
				for (var _j = 0; _j < this.PlayerRecordUpdatesLength; ++_j) {_.playerRecordUpdates.Add(this.PlayerRecordUpdates(_j));}
				_.playerRecordUpdatesOnLoss = new List<string>();
				for (var _j = 0; _j < this.PlayerRecordUpdatesOnLossLength; ++_j) {_.playerRecordUpdatesOnLoss.Add(this.PlayerRecordUpdatesOnLoss(_j));}
				_.interactablesToSpawnOnVictory = new List<string>();
				for (var _j = 0; _j < this.InteractablesToSpawnOnVictoryLength; ++_j) {_.interactablesToSpawnOnVictory.Add(this.InteractablesToSpawnOnVictory(_j));}
				_.lootToSpawnOnVictory = this.LootToSpawnOnVictory;
				_.blightDataGuid = this.BlightDataGuid;
				_.blightEffectIndices = new List<int>();
				for (var _j = 0; _j < this.BlightEffectIndicesLength; ++_j) {_.blightEffectIndices.Add(this.BlightEffectIndices(_j));}
				_.combatZoneRingType = (CombatZoneRingType)this.CombatZoneRingType;
				return _o;
			}
			public static Offset<CombatZone.FbCombatZone> Pack(FlatBufferBuilder builder, CombatZone _o, IFlatBufferContext context) {
				if (_o == null) return default(Offset<CombatZone.FbCombatZone>);
				var _encounterGuid = _o.encounterGuid == null ? default(StringOffset) : builder.CreateString(_o.encounterGuid);
				var _enemyWaves = default(VectorOffset);
				if (_o.enemyWaves != null) {
					var __enemyWaves = new Offset<CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated>[_o.enemyWaves.Count];
					for (var _j = 0; _j < __enemyWaves.Length; ++_j) { __enemyWaves[_j] = CombatEncounterEnemyWaveGenerated.FbCombatEncounterEnemyWaveGenerated.Pack(builder, _o.enemyWaves[_j], context); }
					_enemyWaves = CreateEnemyWavesVector(builder, context, __enemyWaves);
				}
				var _state = _o.state == null ? default(Offset<CombatState.FbCombatState>) : CombatState.FbCombatState.Pack(builder, _o.state, context);
				var _stageRecordUpdates = default(VectorOffset);
				if (_o.stageRecordUpdates != null) {
					var __stageRecordUpdates = new Offset<StageRecordUpdate.FbStageRecordUpdate>[_o.stageRecordUpdates.Count];
					for (var _j = 0; _j < __stageRecordUpdates.Length; ++_j) { __stageRecordUpdates[_j] = StageRecordUpdate.FbStageRecordUpdate.Pack(builder, _o.stageRecordUpdates[_j], context); }
					_stageRecordUpdates = CreateStageRecordUpdatesVector(builder, context, __stageRecordUpdates);
				}
				var _playerRecordUpdates = default(VectorOffset);
				if (_o.playerRecordUpdates != null) {
					var __playerRecordUpdates = new StringOffset[_o.playerRecordUpdates.Count];
					for (var _j = 0; _j < __playerRecordUpdates.Length; ++_j) { __playerRecordUpdates[_j] = builder.CreateString(_o.playerRecordUpdates[_j]); }
					_playerRecordUpdates = CreatePlayerRecordUpdatesVector(builder, context, __playerRecordUpdates);
				}
				var _playerRecordUpdatesOnLoss = default(VectorOffset);
				if (_o.playerRecordUpdatesOnLoss != null) {
					var __playerRecordUpdatesOnLoss = new StringOffset[_o.playerRecordUpdatesOnLoss.Count];
					for (var _j = 0; _j < __playerRecordUpdatesOnLoss.Length; ++_j) { __playerRecordUpdatesOnLoss[_j] = builder.CreateString(_o.playerRecordUpdatesOnLoss[_j]); }
					_playerRecordUpdatesOnLoss = CreatePlayerRecordUpdatesOnLossVector(builder, context, __playerRecordUpdatesOnLoss);
				}
				var _interactablesToSpawnOnVictory = default(VectorOffset);
				if (_o.interactablesToSpawnOnVictory != null) {
					var __interactablesToSpawnOnVictory = new StringOffset[_o.interactablesToSpawnOnVictory.Count];
					for (var _j = 0; _j < __interactablesToSpawnOnVictory.Length; ++_j) { __interactablesToSpawnOnVictory[_j] = builder.CreateString(_o.interactablesToSpawnOnVictory[_j]); }
					_interactablesToSpawnOnVictory = CreateInteractablesToSpawnOnVictoryVector(builder, context, __interactablesToSpawnOnVictory);
				}
				var _lootToSpawnOnVictory = _o.lootToSpawnOnVictory == null ? default(StringOffset) : builder.CreateString(_o.lootToSpawnOnVictory);
				var _blightDataGuid = _o.blightDataGuid == null ? default(StringOffset) : builder.CreateString(_o.blightDataGuid);
				var _blightEffectIndices = default(VectorOffset);
				if (_o.blightEffectIndices != null) {
					var __blightEffectIndices = _o.blightEffectIndices.ToArray();
					_blightEffectIndices = CreateBlightEffectIndicesVector(builder, context, __blightEffectIndices);
				}
				return CreateFbCombatZone(
					builder,
					context,
					_o.entityHandle,
					_encounterGuid,
					_o.triggerRadius,
					_o.fenceRadius,
					_o.numEnemyWavesSpawned,
					_enemyWaves,
					_state,
					_stageRecordUpdates,
					_playerRecordUpdates,
					_playerRecordUpdatesOnLoss,
					_interactablesToSpawnOnVictory,
					_lootToSpawnOnVictory,
					_blightDataGuid,
					_blightEffectIndices,
					(byte)_o.combatZoneRingType);
			}
		}
	}
}
