using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.SharedDataLoader;
using LansaLix.Ares;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FlatBuffers;
using FixedPointy;

namespace LansaLix.Ares {
	/// <summary>
	/// Holds the procedurally generated level state for a run. It implements the world-state
	/// interfaces so the state can be hashed, copied into another instance, and serialized to a
	/// FlatBuffer table with identical content on every side.
	/// </summary>
	public class WorldGenerationDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, WorldGenerationDB.IReadonly {
		/// <summary>
		/// FlatBuffer view and builder for WorldGenerationDB. The accessors read directly from the
		/// underlying ByteBuffer without copying. Each field's vtable offset is 4 + 2 × its field
		/// id. For example, id 39 (NumEncountersCompletedThisStage) sits at 4 + 78 = 82.
		/// </summary>
		public struct FbWorldGenerationDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            /// <summary>
            /// Calling this fails to compile if the linked FlatBuffers runtime does not provide the
            /// 1.12.0 constant that this code was generated against.
            /// </summary>
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldGenerationDB GetRootAsFbWorldGenerationDB(ByteBuffer _bb) { return GetRootAsFbWorldGenerationDB(_bb, new FbWorldGenerationDB()); }
            /// <summary>
            /// The first int at the buffer's position is the offset of the root table relative to
            /// that position, so the table starts at position + offset.
            /// </summary>
            public static FbWorldGenerationDB GetRootAsFbWorldGenerationDB(ByteBuffer _bb, FbWorldGenerationDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldGenerationDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// A zero vtable offset means the field was not written. Scalars then fall back to
            /// their default, and tables, structs and strings to null.
            /// </summary>
            public RNG.FbRNG? Rng { get { int o = __p.__offset(4); return o != 0 ? (RNG.FbRNG?)(new RNG.FbRNG()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
            public int RngSeed { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            /// <summary>
            /// Vector elements are 4-byte offsets, so element j is at 4 × j past the vector start.
            /// j is not range checked; callers must keep it below ActiveStageChunksLength.
            /// </summary>
            public ActiveStageChunk.FbActiveStageChunk? ActiveStageChunks(int j) { int o = __p.__offset(8); return o != 0 ? (ActiveStageChunk.FbActiveStageChunk?)(new ActiveStageChunk.FbActiveStageChunk()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int ActiveStageChunksLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string StageGuid { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            /// <summary>
            /// Returns null when the string is absent. Otherwise it returns a view onto the
            /// buffer's bytes without copying.
            /// </summary>
            public ArraySegment<byte>? GetStageGuidBytes() { return __p.__vector_as_arraysegment(10); }
            public byte[] GetStageGuidArray() { return __p.__vector_as_array<byte>(10); }
            public string StageObjectiveGuid { get { int o = __p.__offset(12); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetStageObjectiveGuidBytes() { return __p.__vector_as_arraysegment(12); }
            public byte[] GetStageObjectiveGuidArray() { return __p.__vector_as_array<byte>(12); }
            public int StageChallengeRating { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            /// <summary>
            /// SpawnPosition is a struct stored inline in the table, so it is read at the field
            /// position itself, not through __indirect as table fields are.
            /// </summary>
            public FixedPointy.FixVec2.FbFixVec2? SpawnPosition { get { int o = __p.__offset(16); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.Fix.FbFix? SpawnRotation { get { int o = __p.__offset(18); return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public int MaxPlayerCount { get { int o = __p.__offset(20); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public EntityHandle.FbEntityHandle? LastUnlockedChunk { get { int o = __p.__offset(22); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public string StageMutators(int j) { int o = __p.__offset(24); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int StageMutatorsLength { get { int o = __p.__offset(24); return o != 0 ? __p.__vector_len(o) : 0; } }
            public bool AllChunkChoicesUnlocked { get { int o = __p.__offset(26); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public bool CheatAllowAllStages { get { int o = __p.__offset(28); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public int CurrentTier { get { int o = __p.__offset(30); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public bool IsRanked { get { int o = __p.__offset(32); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IsDailyChallenge { get { int o = __p.__offset(34); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public int RunDifficultyLevel { get { int o = __p.__offset(36); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public string ChallengeRunDataGuid { get { int o = __p.__offset(38); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetChallengeRunDataGuidBytes() { return __p.__vector_as_arraysegment(38); }
            public byte[] GetChallengeRunDataGuidArray() { return __p.__vector_as_array<byte>(38); }
            public WorldGenPartyInformation.FbWorldGenPartyInformation? PartyInformation { get { int o = __p.__offset(40); return o != 0 ? (WorldGenPartyInformation.FbWorldGenPartyInformation?)(new WorldGenPartyInformation.FbWorldGenPartyInformation()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
            public PendingChunkChoice.FbPendingChunkChoice? PendingChunkChoices(int j) { int o = __p.__offset(42); return o != 0 ? (PendingChunkChoice.FbPendingChunkChoice?)(new PendingChunkChoice.FbPendingChunkChoice()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int PendingChunkChoicesLength { get { int o = __p.__offset(42); return o != 0 ? __p.__vector_len(o) : 0; } }
            public PendingVillain.FbPendingVillain? PendingVillains(int j) { int o = __p.__offset(44); return o != 0 ? (PendingVillain.FbPendingVillain?)(new PendingVillain.FbPendingVillain()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int PendingVillainsLength { get { int o = __p.__offset(44); return o != 0 ? __p.__vector_len(o) : 0; } }
            public ActiveDailyChallenge.FbActiveDailyChallenge? ActiveDailyChallenges(int j) { int o = __p.__offset(46); return o != 0 ? (ActiveDailyChallenge.FbActiveDailyChallenge?)(new ActiveDailyChallenge.FbActiveDailyChallenge()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int ActiveDailyChallengesLength { get { int o = __p.__offset(46); return o != 0 ? __p.__vector_len(o) : 0; } }
            public ActiveDailyChallenge.FbActiveDailyChallenge? CurrentDailyChallenge { get { int o = __p.__offset(48); return o != 0 ? (ActiveDailyChallenge.FbActiveDailyChallenge?)(new ActiveDailyChallenge.FbActiveDailyChallenge()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
            public UsedSocketContent.FbUsedSocketContent? UsedSocketContents(int j) { int o = __p.__offset(50); return o != 0 ? (UsedSocketContent.FbUsedSocketContent?)(new UsedSocketContent.FbUsedSocketContent()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int UsedSocketContentsLength { get { int o = __p.__offset(50); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string UsedEncounters(int j) { int o = __p.__offset(52); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int UsedEncountersLength { get { int o = __p.__offset(52); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string UsedChunks(int j) { int o = __p.__offset(54); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int UsedChunksLength { get { int o = __p.__offset(54); return o != 0 ? __p.__vector_len(o) : 0; } }
            public UsedGameplayTag.FbUsedGameplayTag? UsedGameplayTags(int j) { int o = __p.__offset(56); return o != 0 ? (UsedGameplayTag.FbUsedGameplayTag?)(new UsedGameplayTag.FbUsedGameplayTag()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int UsedGameplayTagsLength { get { int o = __p.__offset(56); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string VisitedStages(int j) { int o = __p.__offset(58); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int VisitedStagesLength { get { int o = __p.__offset(58); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string SeenStageChoices(int j) { int o = __p.__offset(60); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int SeenStageChoicesLength { get { int o = __p.__offset(60); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string SelectedVisitedStageMutators(int j) { int o = __p.__offset(62); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int SelectedVisitedStageMutatorsLength { get { int o = __p.__offset(62); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string VillainGuid { get { int o = __p.__offset(64); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetVillainGuidBytes() { return __p.__vector_as_arraysegment(64); }
            public byte[] GetVillainGuidArray() { return __p.__vector_as_array<byte>(64); }
            public int EncounterCountUntilForcedRandomUnitSpawn { get { int o = __p.__offset(66); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public int EncounterCountUntilAllowRandomUnitSpawn { get { int o = __p.__offset(68); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public int CurrentRandomUnitSpawnCount { get { int o = __p.__offset(70); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public int FinalVillainChallengeFightSpawnAttemptCounter { get { int o = __p.__offset(72); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public bool FinalVillainChallengeFightOptionSeen { get { int o = __p.__offset(74); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public int AbsoluteLayerCounter { get { int o = __p.__offset(76); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public string DailyChallengeMutatorDataGuids(int j) { int o = __p.__offset(78); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int DailyChallengeMutatorDataGuidsLength { get { int o = __p.__offset(78); return o != 0 ? __p.__vector_len(o) : 0; } }
            public int DayOfYearRunStarted { get { int o = __p.__offset(80); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public int NumEncountersCompletedThisStage { get { int o = __p.__offset(82); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            /// <summary>
            /// Writes the complete table in one go. Every string, vector and sub-table offset
            /// passed in must already have been created on this builder before the call, because
            /// FlatBuffers cannot start another object while a table is open. Pack does all of that
            /// before calling here.
            /// </summary>
            public static Offset<WorldGenerationDB.FbWorldGenerationDB> CreateFbWorldGenerationDB(FlatBufferBuilder builder, IFlatBufferContext context,
                Offset<RNG.FbRNG> rngOffset = default(Offset<RNG.FbRNG>),
                int rngSeed = 0,
                VectorOffset activeStageChunksOffset = default(VectorOffset),
                StringOffset stageGuidOffset = default(StringOffset),
                StringOffset stageObjectiveGuidOffset = default(StringOffset),
                int stageChallengeRating = 0,
                FixedPointy.FixVec2 spawnPosition = default(FixedPointy.FixVec2),
                FixedPointy.Fix spawnRotation = default(FixedPointy.Fix),
                int maxPlayerCount = 0,
                EntityHandle lastUnlockedChunk = default(EntityHandle),
                VectorOffset stageMutatorsOffset = default(VectorOffset),
                bool allChunkChoicesUnlocked = false,
                bool cheatAllowAllStages = false,
                int currentTier = 0,
                bool isRanked = false,
                bool isDailyChallenge = false,
                int runDifficultyLevel = 0,
                StringOffset challengeRunDataGuidOffset = default(StringOffset),
                Offset<WorldGenPartyInformation.FbWorldGenPartyInformation> partyInformationOffset = default(Offset<WorldGenPartyInformation.FbWorldGenPartyInformation>),
                VectorOffset pendingChunkChoicesOffset = default(VectorOffset),
                VectorOffset pendingVillainsOffset = default(VectorOffset),
                VectorOffset activeDailyChallengesOffset = default(VectorOffset),
                Offset<ActiveDailyChallenge.FbActiveDailyChallenge> currentDailyChallengeOffset = default(Offset<ActiveDailyChallenge.FbActiveDailyChallenge>),
                VectorOffset usedSocketContentsOffset = default(VectorOffset),
                VectorOffset usedEncountersOffset = default(VectorOffset),
                VectorOffset usedChunksOffset = default(VectorOffset),
                VectorOffset usedGameplayTagsOffset = default(VectorOffset),
                VectorOffset visitedStagesOffset = default(VectorOffset),
                VectorOffset seenStageChoicesOffset = default(VectorOffset),
                VectorOffset selectedVisitedStageMutatorsOffset = default(VectorOffset),
                StringOffset villainGuidOffset = default(StringOffset),
                int encounterCountUntilForcedRandomUnitSpawn = 0,
                int encounterCountUntilAllowRandomUnitSpawn = 0,
                int currentRandomUnitSpawnCount = 0,
                int finalVillainChallengeFightSpawnAttemptCounter = 0,
                bool finalVillainChallengeFightOptionSeen = false,
                int absoluteLayerCounter = 0,
                VectorOffset dailyChallengeMutatorDataGuidsOffset = default(VectorOffset),
                int dayOfYearRunStarted = 0,
                int numEncountersCompletedThisStage = 0) {
            // Reserves 40 vtable slots, field ids 0 to 39. Adding a field means raising this
            // number here and in StartFbWorldGenerationDB.
            builder.StartTable(40);
            // Fields are added with the 4-byte values and offsets first and the 1-byte bools last.
            // This ordering keeps alignment padding inside the table small, and the binary layout
            // depends on it.
            WorldGenerationDB.FbWorldGenerationDB.AddNumEncountersCompletedThisStage(builder, numEncountersCompletedThisStage);
            WorldGenerationDB.FbWorldGenerationDB.AddDayOfYearRunStarted(builder, dayOfYearRunStarted);
            WorldGenerationDB.FbWorldGenerationDB.AddDailyChallengeMutatorDataGuids(builder, dailyChallengeMutatorDataGuidsOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddAbsoluteLayerCounter(builder, absoluteLayerCounter);
            WorldGenerationDB.FbWorldGenerationDB.AddFinalVillainChallengeFightSpawnAttemptCounter(builder, finalVillainChallengeFightSpawnAttemptCounter);
            WorldGenerationDB.FbWorldGenerationDB.AddCurrentRandomUnitSpawnCount(builder, currentRandomUnitSpawnCount);
            WorldGenerationDB.FbWorldGenerationDB.AddEncounterCountUntilAllowRandomUnitSpawn(builder, encounterCountUntilAllowRandomUnitSpawn);
            WorldGenerationDB.FbWorldGenerationDB.AddEncounterCountUntilForcedRandomUnitSpawn(builder, encounterCountUntilForcedRandomUnitSpawn);
            WorldGenerationDB.FbWorldGenerationDB.AddVillainGuid(builder, villainGuidOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddSelectedVisitedStageMutators(builder, selectedVisitedStageMutatorsOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddSeenStageChoices(builder, seenStageChoicesOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddVisitedStages(builder, visitedStagesOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddUsedGameplayTags(builder, usedGameplayTagsOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddUsedChunks(builder, usedChunksOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddUsedEncounters(builder, usedEncountersOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddUsedSocketContents(builder, usedSocketContentsOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddCurrentDailyChallenge(builder, currentDailyChallengeOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddActiveDailyChallenges(builder, activeDailyChallengesOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddPendingVillains(builder, pendingVillainsOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddPendingChunkChoices(builder, pendingChunkChoicesOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddPartyInformation(builder, partyInformationOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddChallengeRunDataGuid(builder, challengeRunDataGuidOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddRunDifficultyLevel(builder, runDifficultyLevel);
            WorldGenerationDB.FbWorldGenerationDB.AddCurrentTier(builder, currentTier);
            WorldGenerationDB.FbWorldGenerationDB.AddStageMutators(builder, stageMutatorsOffset);
            // LastUnlockedChunk, SpawnRotation and SpawnPosition are structs. They must be packed
            // inline while the table is open, unlike table and string fields, which are built
            // beforehand.
            WorldGenerationDB.FbWorldGenerationDB.AddLastUnlockedChunk(builder, EntityHandle.FbEntityHandle.Pack(builder, lastUnlockedChunk, context));
            WorldGenerationDB.FbWorldGenerationDB.AddMaxPlayerCount(builder, maxPlayerCount);
            WorldGenerationDB.FbWorldGenerationDB.AddSpawnRotation(builder, FixedPointy.Fix.FbFix.Pack(builder, spawnRotation, context));
            WorldGenerationDB.FbWorldGenerationDB.AddSpawnPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, spawnPosition, context));
            WorldGenerationDB.FbWorldGenerationDB.AddStageChallengeRating(builder, stageChallengeRating);
            WorldGenerationDB.FbWorldGenerationDB.AddStageObjectiveGuid(builder, stageObjectiveGuidOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddStageGuid(builder, stageGuidOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddActiveStageChunks(builder, activeStageChunksOffset);
            WorldGenerationDB.FbWorldGenerationDB.AddRngSeed(builder, rngSeed);
            WorldGenerationDB.FbWorldGenerationDB.AddRng(builder, rngOffset);
            // Bools are written last because they are the smallest fields. Each one is omitted
            // when it equals its default of false.
            WorldGenerationDB.FbWorldGenerationDB.AddFinalVillainChallengeFightOptionSeen(builder, finalVillainChallengeFightOptionSeen);
            WorldGenerationDB.FbWorldGenerationDB.AddIsDailyChallenge(builder, isDailyChallenge);
            WorldGenerationDB.FbWorldGenerationDB.AddIsRanked(builder, isRanked);
            WorldGenerationDB.FbWorldGenerationDB.AddCheatAllowAllStages(builder, cheatAllowAllStages);
            WorldGenerationDB.FbWorldGenerationDB.AddAllChunkChoicesUnlocked(builder, allChunkChoicesUnlocked);
            return WorldGenerationDB.FbWorldGenerationDB.EndFbWorldGenerationDB(builder);
        }

            public static void StartFbWorldGenerationDB(FlatBufferBuilder builder) { builder.StartTable(40); }
            public static void AddRng(FlatBufferBuilder builder, Offset<RNG.FbRNG> rngOffset) { builder.AddOffset(0, rngOffset.Value, 0); }
            /// <summary>
            /// AddInt skips writing a value that equals the default (0) unless the builder forces
            /// defaults, so 0 costs no space and reads back as 0.
            /// </summary>
            public static void AddRngSeed(FlatBufferBuilder builder, int rngSeed) { builder.AddInt(1, rngSeed, 0); }
            public static void AddActiveStageChunks(FlatBufferBuilder builder, VectorOffset activeStageChunksOffset) { builder.AddOffset(2, activeStageChunksOffset.Value, 0); }
            /// <summary>
            /// Elements are pushed in reverse because the builder writes from back to front. The
            /// finished vector therefore reads in the same order as data.
            /// </summary>
            public static VectorOffset CreateActiveStageChunksVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveStageChunk.FbActiveStageChunk>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Block variant. It copies the offset array as-is instead of pushing elements one by
            /// one; the caller supplies them in the final order.
            /// </summary>
            public static VectorOffset CreateActiveStageChunksVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveStageChunk.FbActiveStageChunk>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            /// <summary>
            /// After this, exactly numElems offsets must be added in reverse order, followed by
            /// EndVector.
            /// </summary>
            public static void StartActiveStageChunksVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddStageGuid(FlatBufferBuilder builder, StringOffset stageGuidOffset) { builder.AddOffset(3, stageGuidOffset.Value, 0); }
            public static void AddStageObjectiveGuid(FlatBufferBuilder builder, StringOffset stageObjectiveGuidOffset) { builder.AddOffset(4, stageObjectiveGuidOffset.Value, 0); }
            public static void AddStageChallengeRating(FlatBufferBuilder builder, int stageChallengeRating) { builder.AddInt(5, stageChallengeRating, 0); }
            /// <summary>
            /// The offset passed here must come from the struct's Pack called inside this open
            /// table; structs cannot be created ahead of the table.
            /// </summary>
            public static void AddSpawnPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> spawnPositionOffset) { builder.AddStruct(6, spawnPositionOffset.Value, 0); }
            public static void AddSpawnRotation(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> spawnRotationOffset) { builder.AddStruct(7, spawnRotationOffset.Value, 0); }
            public static void AddMaxPlayerCount(FlatBufferBuilder builder, int maxPlayerCount) { builder.AddInt(8, maxPlayerCount, 0); }
            public static void AddLastUnlockedChunk(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> lastUnlockedChunkOffset) { builder.AddStruct(9, lastUnlockedChunkOffset.Value, 0); }
            public static void AddStageMutators(FlatBufferBuilder builder, VectorOffset stageMutatorsOffset) { builder.AddOffset(10, stageMutatorsOffset.Value, 0); }
            public static VectorOffset CreateStageMutatorsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateStageMutatorsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartStageMutatorsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddAllChunkChoicesUnlocked(FlatBufferBuilder builder, bool allChunkChoicesUnlocked) { builder.AddBool(11, allChunkChoicesUnlocked, false); }
            public static void AddCheatAllowAllStages(FlatBufferBuilder builder, bool cheatAllowAllStages) { builder.AddBool(12, cheatAllowAllStages, false); }
            public static void AddCurrentTier(FlatBufferBuilder builder, int currentTier) { builder.AddInt(13, currentTier, 0); }
            public static void AddIsRanked(FlatBufferBuilder builder, bool isRanked) { builder.AddBool(14, isRanked, false); }
            public static void AddIsDailyChallenge(FlatBufferBuilder builder, bool isDailyChallenge) { builder.AddBool(15, isDailyChallenge, false); }
            public static void AddRunDifficultyLevel(FlatBufferBuilder builder, int runDifficultyLevel) { builder.AddInt(16, runDifficultyLevel, 0); }
            public static void AddChallengeRunDataGuid(FlatBufferBuilder builder, StringOffset challengeRunDataGuidOffset) { builder.AddOffset(17, challengeRunDataGuidOffset.Value, 0); }
            public static void AddPartyInformation(FlatBufferBuilder builder, Offset<WorldGenPartyInformation.FbWorldGenPartyInformation> partyInformationOffset) { builder.AddOffset(18, partyInformationOffset.Value, 0); }
            public static void AddPendingChunkChoices(FlatBufferBuilder builder, VectorOffset pendingChunkChoicesOffset) { builder.AddOffset(19, pendingChunkChoicesOffset.Value, 0); }
            public static VectorOffset CreatePendingChunkChoicesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PendingChunkChoice.FbPendingChunkChoice>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreatePendingChunkChoicesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PendingChunkChoice.FbPendingChunkChoice>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartPendingChunkChoicesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddPendingVillains(FlatBufferBuilder builder, VectorOffset pendingVillainsOffset) { builder.AddOffset(20, pendingVillainsOffset.Value, 0); }
            public static VectorOffset CreatePendingVillainsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PendingVillain.FbPendingVillain>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreatePendingVillainsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PendingVillain.FbPendingVillain>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartPendingVillainsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddActiveDailyChallenges(FlatBufferBuilder builder, VectorOffset activeDailyChallengesOffset) { builder.AddOffset(21, activeDailyChallengesOffset.Value, 0); }
            public static VectorOffset CreateActiveDailyChallengesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveDailyChallenge.FbActiveDailyChallenge>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateActiveDailyChallengesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveDailyChallenge.FbActiveDailyChallenge>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartActiveDailyChallengesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddCurrentDailyChallenge(FlatBufferBuilder builder, Offset<ActiveDailyChallenge.FbActiveDailyChallenge> currentDailyChallengeOffset) { builder.AddOffset(22, currentDailyChallengeOffset.Value, 0); }
            public static void AddUsedSocketContents(FlatBufferBuilder builder, VectorOffset usedSocketContentsOffset) { builder.AddOffset(23, usedSocketContentsOffset.Value, 0); }
            public static VectorOffset CreateUsedSocketContentsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<UsedSocketContent.FbUsedSocketContent>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateUsedSocketContentsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<UsedSocketContent.FbUsedSocketContent>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartUsedSocketContentsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddUsedEncounters(FlatBufferBuilder builder, VectorOffset usedEncountersOffset) { builder.AddOffset(24, usedEncountersOffset.Value, 0); }
            public static VectorOffset CreateUsedEncountersVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateUsedEncountersVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartUsedEncountersVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddUsedChunks(FlatBufferBuilder builder, VectorOffset usedChunksOffset) { builder.AddOffset(25, usedChunksOffset.Value, 0); }
            public static VectorOffset CreateUsedChunksVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateUsedChunksVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartUsedChunksVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddUsedGameplayTags(FlatBufferBuilder builder, VectorOffset usedGameplayTagsOffset) { builder.AddOffset(26, usedGameplayTagsOffset.Value, 0); }
            public static VectorOffset CreateUsedGameplayTagsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<UsedGameplayTag.FbUsedGameplayTag>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateUsedGameplayTagsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<UsedGameplayTag.FbUsedGameplayTag>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartUsedGameplayTagsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddVisitedStages(FlatBufferBuilder builder, VectorOffset visitedStagesOffset) { builder.AddOffset(27, visitedStagesOffset.Value, 0); }
            public static VectorOffset CreateVisitedStagesVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateVisitedStagesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartVisitedStagesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddSeenStageChoices(FlatBufferBuilder builder, VectorOffset seenStageChoicesOffset) { builder.AddOffset(28, seenStageChoicesOffset.Value, 0); }
            public static VectorOffset CreateSeenStageChoicesVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateSeenStageChoicesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartSeenStageChoicesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddSelectedVisitedStageMutators(FlatBufferBuilder builder, VectorOffset selectedVisitedStageMutatorsOffset) { builder.AddOffset(29, selectedVisitedStageMutatorsOffset.Value, 0); }
            public static VectorOffset CreateSelectedVisitedStageMutatorsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateSelectedVisitedStageMutatorsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartSelectedVisitedStageMutatorsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddVillainGuid(FlatBufferBuilder builder, StringOffset villainGuidOffset) { builder.AddOffset(30, villainGuidOffset.Value, 0); }
            public static void AddEncounterCountUntilForcedRandomUnitSpawn(FlatBufferBuilder builder, int encounterCountUntilForcedRandomUnitSpawn) { builder.AddInt(31, encounterCountUntilForcedRandomUnitSpawn, 0); }
            public static void AddEncounterCountUntilAllowRandomUnitSpawn(FlatBufferBuilder builder, int encounterCountUntilAllowRandomUnitSpawn) { builder.AddInt(32, encounterCountUntilAllowRandomUnitSpawn, 0); }
            public static void AddCurrentRandomUnitSpawnCount(FlatBufferBuilder builder, int currentRandomUnitSpawnCount) { builder.AddInt(33, currentRandomUnitSpawnCount, 0); }
            public static void AddFinalVillainChallengeFightSpawnAttemptCounter(FlatBufferBuilder builder, int finalVillainChallengeFightSpawnAttemptCounter) { builder.AddInt(34, finalVillainChallengeFightSpawnAttemptCounter, 0); }
            public static void AddFinalVillainChallengeFightOptionSeen(FlatBufferBuilder builder, bool finalVillainChallengeFightOptionSeen) { builder.AddBool(35, finalVillainChallengeFightOptionSeen, false); }
            public static void AddAbsoluteLayerCounter(FlatBufferBuilder builder, int absoluteLayerCounter) { builder.AddInt(36, absoluteLayerCounter, 0); }
            public static void AddDailyChallengeMutatorDataGuids(FlatBufferBuilder builder, VectorOffset dailyChallengeMutatorDataGuidsOffset) { builder.AddOffset(37, dailyChallengeMutatorDataGuidsOffset.Value, 0); }
            public static VectorOffset CreateDailyChallengeMutatorDataGuidsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateDailyChallengeMutatorDataGuidsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartDailyChallengeMutatorDataGuidsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddDayOfYearRunStarted(FlatBufferBuilder builder, int dayOfYearRunStarted) { builder.AddInt(38, dayOfYearRunStarted, 0); }
            public static void AddNumEncountersCompletedThisStage(FlatBufferBuilder builder, int numEncountersCompletedThisStage) { builder.AddInt(39, numEncountersCompletedThisStage, 0); }
            /// <summary>
            /// Closes the table opened by StartTable; all fields must have been added between the
            /// two calls.
            /// </summary>
            public static Offset<WorldGenerationDB.FbWorldGenerationDB> EndFbWorldGenerationDB(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<WorldGenerationDB.FbWorldGenerationDB>(o);
            }
            /// <summary>
            /// Allocates a fresh instance, which also creates its empty cache, and fills it from
            /// the buffer.
            /// </summary>
            public WorldGenerationDB UnPack() {
                var _o = new WorldGenerationDB();
                this.UnPackTo(_o);
                return _o;
            }
            /// <summary>
            /// Overwrites every synchronized field of the target, replacing its lists with new
            /// ones. The target's activeStageChunkCache is cleared first, so it is rebuilt from
            /// the unpacked chunk list.
            /// </summary>
            public WorldGenerationDB UnPackTo(WorldGenerationDB _o) {
                // Absent sub-tables unpack as null. rng, partyInformation and
                // currentDailyChallenge can therefore be null after this, unlike on a newly
                // constructed instance.
                _o.rng = this.Rng.HasValue ? this.Rng.Value.UnPack() : null;
                _o.rngSeed = this.RngSeed;
                _o.activeStageChunkCache.Clear();
                _o.activeStageChunks = new List<ActiveStageChunk>();
                // Each element is read twice from the buffer. A missing element is added as null,
                // which keeps indices aligned with the serialized vector.
                for (var _j = 0; _j < this.ActiveStageChunksLength; ++_j) {_o.activeStageChunks.Add(this.ActiveStageChunks(_j).HasValue ? this.ActiveStageChunks(_j).Value.UnPack() : null);}
                _o.stageGuid = this.StageGuid;
                _o.stageObjectiveGuid = this.StageObjectiveGuid;
                _o.stageChallengeRating = this.StageChallengeRating;
                // Absent structs unpack to their default value, so a spawn position of zero and a
                // missing one look the same.
                _o.spawnPosition = this.SpawnPosition.HasValue ? this.SpawnPosition.Value.UnPack() : default(FixedPointy.FixVec2);
                _o.spawnRotation = this.SpawnRotation.HasValue ? this.SpawnRotation.Value.UnPack() : default(FixedPointy.Fix);
                _o.maxPlayerCount = this.MaxPlayerCount;
                _o.lastUnlockedChunk = this.LastUnlockedChunk.HasValue ? this.LastUnlockedChunk.Value.UnPack() : default(EntityHandle);
                _o.stageMutators = new List<string>();
                // String vectors are always replaced with a new list. An absent vector gives an
                // empty list, not null.
                for (var _j = 0; _j < this.StageMutatorsLength; ++_j) {_o.stageMutators.Add(this.StageMutators(_j));}
                _o.allChunkChoicesUnlocked = this.AllChunkChoicesUnlocked;
                _o.cheatAllowAllStages = this.CheatAllowAllStages;
                _o.currentTier = this.CurrentTier;
                _o.isRanked = this.IsRanked;
                _o.isDailyChallenge = this.IsDailyChallenge;
                _o.runDifficultyLevel = this.RunDifficultyLevel;
                _o.challengeRunDataGuid = this.ChallengeRunDataGuid;
                _o.partyInformation = this.PartyInformation.HasValue ? this.PartyInformation.Value.UnPack() : null;
                _o.pendingChunkChoices = new List<PendingChunkChoice>();
                for (var _j = 0; _j < this.PendingChunkChoicesLength; ++_j) {_o.pendingChunkChoices.Add(this.PendingChunkChoices(_j).HasValue ? this.PendingChunkChoices(_j).Value.UnPack() : null);}
                _o.pendingVillains = new List<PendingVillain>();
                for (var _j = 0; _j < this.PendingVillainsLength; ++_j) {_o.pendingVillains.Add(this.PendingVillains(_j).HasValue ? this.PendingVillains(_j).Value.UnPack() : null);}
                _o.activeDailyChallenges = new List<ActiveDailyChallenge>();
                for (var _j = 0; _j < this.ActiveDailyChallengesLength; ++_j) {_o.activeDailyChallenges.Add(this.ActiveDailyChallenges(_j).HasValue ? this.ActiveDailyChallenges(_j).Value.UnPack() : null);}
                _o.currentDailyChallenge = this.CurrentDailyChallenge.HasValue ? this.CurrentDailyChallenge.Value.UnPack() : null;
                _o.usedSocketContents = new List<UsedSocketContent>();
                for (var _j = 0; _j < this.UsedSocketContentsLength; ++_j) {_o.usedSocketContents.Add(this.UsedSocketContents(_j).HasValue ? this.UsedSocketContents(_j).Value.UnPack() : null);}
                _o.usedEncounters = new List<string>();
                for (var _j = 0; _j < this.UsedEncountersLength; ++_j) {_o.usedEncounters.Add(this.UsedEncounters(_j));}
                _o.usedChunks = new List<string>();
                for (var _j = 0; _j < this.UsedChunksLength; ++_j) {_o.usedChunks.Add(this.UsedChunks(_j));}
                _o.usedGameplayTags = new List<UsedGameplayTag>();
                for (var _j = 0; _j < this.UsedGameplayTagsLength; ++_j) {_o.usedGameplayTags.Add(this.UsedGameplayTags(_j).HasValue ? this.UsedGameplayTags(_j).Value.UnPack() : null);}
                _o.visitedStages = new List<string>();
                for (var _j = 0; _j < this.VisitedStagesLength; ++_j) {_o.visitedStages.Add(this.VisitedStages(_j));}
                _o.seenStageChoices = new List<string>();
                for (var _j = 0; _j < this.SeenStageChoicesLength; ++_j) {_o.seenStageChoices.Add(this.SeenStageChoices(_j));}
                _o.selectedVisitedStageMutators = new List<string>();
                for (var _j = 0; _j < this.SelectedVisitedStageMutatorsLength; ++_j) {_o.selectedVisitedStageMutators.Add(this.SelectedVisitedStageMutators(_j));}
                _o.villainGuid = this.VillainGuid;
                _o.encounterCountUntilForcedRandomUnitSpawn = this.EncounterCountUntilForcedRandomUnitSpawn;
                _o.encounterCountUntilAllowRandomUnitSpawn = this.EncounterCountUntilAllowRandomUnitSpawn;
                _o.currentRandomUnitSpawnCount = this.CurrentRandomUnitSpawnCount;
                _o.finalVillainChallengeFightSpawnAttemptCounter = this.FinalVillainChallengeFightSpawnAttemptCounter;
                _o.finalVillainChallengeFightOptionSeen = this.FinalVillainChallengeFightOptionSeen;
                _o.absoluteLayerCounter = this.AbsoluteLayerCounter;
                _o.dailyChallengeMutatorDataGuids = new List<string>();
                for (var _j = 0; _j < this.DailyChallengeMutatorDataGuidsLength; ++_j) {_o.dailyChallengeMutatorDataGuids.Add(this.DailyChallengeMutatorDataGuids(_j));}
                _o.dayOfYearRunStarted = this.DayOfYearRunStarted;
                _o.numEncountersCompletedThisStage = this.NumEncountersCompletedThisStage;
                return _o;
            }
            /// <summary>
            /// Serializes this instance. A null instance gives a zero offset, which a parent table
            /// stores as an absent field.
            /// </summary>
            public static Offset<WorldGenerationDB.FbWorldGenerationDB> Pack(FlatBufferBuilder builder, WorldGenerationDB _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<WorldGenerationDB.FbWorldGenerationDB>);
                // Sub-objects, strings and vectors are all built before CreateFbWorldGenerationDB
                // opens the table, as the builder requires. Null fields become zero offsets and so
                // are omitted.
                var _rng = _o.rng == null ? default(Offset<RNG.FbRNG>) : RNG.FbRNG.Pack(builder, _o.rng, context);
                var _activeStageChunks = default(VectorOffset);
                if (_o.activeStageChunks != null) {
                    var __activeStageChunks = new Offset<ActiveStageChunk.FbActiveStageChunk>[_o.activeStageChunks.Count];
                    // Each chunk is packed in list order. The reversed push in
                    // CreateActiveStageChunksVector then restores this same order in the buffer.
                    for (var _j = 0; _j < __activeStageChunks.Length; ++_j) { __activeStageChunks[_j] = ActiveStageChunk.FbActiveStageChunk.Pack(builder, _o.activeStageChunks[_j], context); }
                    _activeStageChunks = CreateActiveStageChunksVector(builder, context, __activeStageChunks);
                }
                var _stageGuid = _o.stageGuid == null ? default(StringOffset) : builder.CreateString(_o.stageGuid);
                var _stageObjectiveGuid = _o.stageObjectiveGuid == null ? default(StringOffset) : builder.CreateString(_o.stageObjectiveGuid);
                var _stageMutators = default(VectorOffset);
                if (_o.stageMutators != null) {
                    var __stageMutators = new StringOffset[_o.stageMutators.Count];
                    // Each string is written separately, so duplicates in the list occupy space
                    // repeatedly.
                    for (var _j = 0; _j < __stageMutators.Length; ++_j) { __stageMutators[_j] = builder.CreateString(_o.stageMutators[_j]); }
                    _stageMutators = CreateStageMutatorsVector(builder, context, __stageMutators);
                }
                var _challengeRunDataGuid = _o.challengeRunDataGuid == null ? default(StringOffset) : builder.CreateString(_o.challengeRunDataGuid);
                var _partyInformation = _o.partyInformation == null ? default(Offset<WorldGenPartyInformation.FbWorldGenPartyInformation>) : WorldGenPartyInformation.FbWorldGenPartyInformation.Pack(builder, _o.partyInformation, context);
                var _pendingChunkChoices = default(VectorOffset);
                if (_o.pendingChunkChoices != null) {
                    var __pendingChunkChoices = new Offset<PendingChunkChoice.FbPendingChunkChoice>[_o.pendingChunkChoices.Count];
                    for (var _j = 0; _j < __pendingChunkChoices.Length; ++_j) { __pendingChunkChoices[_j] = PendingChunkChoice.FbPendingChunkChoice.Pack(builder, _o.pendingChunkChoices[_j], context); }
                    _pendingChunkChoices = CreatePendingChunkChoicesVector(builder, context, __pendingChunkChoices);
                }
                var _pendingVillains = default(VectorOffset);
                if (_o.pendingVillains != null) {
                    var __pendingVillains = new Offset<PendingVillain.FbPendingVillain>[_o.pendingVillains.Count];
                    for (var _j = 0; _j < __pendingVillains.Length; ++_j) { __pendingVillains[_j] = PendingVillain.FbPendingVillain.Pack(builder, _o.pendingVillains[_j], context); }
                    _pendingVillains = CreatePendingVillainsVector(builder, context, __pendingVillains);
                }
                var _activeDailyChallenges = default(VectorOffset);
                if (_o.activeDailyChallenges != null) {
                    var __activeDailyChallenges = new Offset<ActiveDailyChallenge.FbActiveDailyChallenge>[_o.activeDailyChallenges.Count];
                    for (var _j = 0; _j < __activeDailyChallenges.Length; ++_j) { __activeDailyChallenges[_j] = ActiveDailyChallenge.FbActiveDailyChallenge.Pack(builder, _o.activeDailyChallenges[_j], context); }
                    _activeDailyChallenges = CreateActiveDailyChallengesVector(builder, context, __activeDailyChallenges);
                }
                var _currentDailyChallenge = _o.currentDailyChallenge == null ? default(Offset<ActiveDailyChallenge.FbActiveDailyChallenge>) : ActiveDailyChallenge.FbActiveDailyChallenge.Pack(builder, _o.currentDailyChallenge, context);
                var _usedSocketContents = default(VectorOffset);
                if (_o.usedSocketContents != null) {
                    var __usedSocketContents = new Offset<UsedSocketContent.FbUsedSocketContent>[_o.usedSocketContents.Count];
                    for (var _j = 0; _j < __usedSocketContents.Length; ++_j) { __usedSocketContents[_j] = UsedSocketContent.FbUsedSocketContent.Pack(builder, _o.usedSocketContents[_j], context); }
                    _usedSocketContents = CreateUsedSocketContentsVector(builder, context, __usedSocketContents);
                }
                var _usedEncounters = default(VectorOffset);
                if (_o.usedEncounters != null) {
                    var __usedEncounters = new StringOffset[_o.usedEncounters.Count];
                    for (var _j = 0; _j < __usedEncounters.Length; ++_j) { __usedEncounters[_j] = builder.CreateString(_o.usedEncounters[_j]); }
                    _usedEncounters = CreateUsedEncountersVector(builder, context, __usedEncounters);
                }
                var _usedChunks = default(VectorOffset);
                if (_o.usedChunks != null) {
                    var __usedChunks = new StringOffset[_o.usedChunks.Count];
                    for (var _j = 0; _j < __usedChunks.Length; ++_j) { __usedChunks[_j] = builder.CreateString(_o.usedChunks[_j]); }
                    _usedChunks = CreateUsedChunksVector(builder, context, __usedChunks);
                }
                var _usedGameplayTags = default(VectorOffset);
                if (_o.usedGameplayTags != null) {
                    var __usedGameplayTags = new Offset<UsedGameplayTag.FbUsedGameplayTag>[_o.usedGameplayTags.Count];
                    for (var _j = 0; _j < __usedGameplayTags.Length; ++_j) { __usedGameplayTags[_j] = UsedGameplayTag.FbUsedGameplayTag.Pack(builder, _o.usedGameplayTags[_j], context); }
                    _usedGameplayTags = CreateUsedGameplayTagsVector(builder, context, __usedGameplayTags);
                }
                var _visitedStages = default(VectorOffset);
                if (_o.visitedStages != null) {
                    var __visitedStages = new StringOffset[_o.visitedStages.Count];
                    for (var _j = 0; _j < __visitedStages.Length; ++_j) { __visitedStages[_j] = builder.CreateString(_o.visitedStages[_j]); }
                    _visitedStages = CreateVisitedStagesVector(builder, context, __visitedStages);
                }
                var _seenStageChoices = default(VectorOffset);
                if (_o.seenStageChoices != null) {
                    var __seenStageChoices = new StringOffset[_o.seenStageChoices.Count];
                    for (var _j = 0; _j < __seenStageChoices.Length; ++_j) { __seenStageChoices[_j] = builder.CreateString(_o.seenStageChoices[_j]); }
                    _seenStageChoices = CreateSeenStageChoicesVector(builder, context, __seenStageChoices);
                }
                var _selectedVisitedStageMutators = default(VectorOffset);
                if (_o.selectedVisitedStageMutators != null) {
                    var __selectedVisitedStageMutators = new StringOffset[_o.selectedVisitedStageMutators.Count];
                    for (var _j = 0; _j < __selectedVisitedStageMutators.Length; ++_j) { __selectedVisitedStageMutators[_j] = builder.CreateString(_o.selectedVisitedStageMutators[_j]); }
                    _selectedVisitedStageMutators = CreateSelectedVisitedStageMutatorsVector(builder, context, __selectedVisitedStageMutators);
                }
                var _villainGuid = _o.villainGuid == null ? default(StringOffset) : builder.CreateString(_o.villainGuid);
                var _dailyChallengeMutatorDataGuids = default(VectorOffset);
                if (_o.dailyChallengeMutatorDataGuids != null) {
                    var __dailyChallengeMutatorDataGuids = new StringOffset[_o.dailyChallengeMutatorDataGuids.Count];
                    for (var _j = 0; _j < __dailyChallengeMutatorDataGuids.Length; ++_j) { __dailyChallengeMutatorDataGuids[_j] = builder.CreateString(_o.dailyChallengeMutatorDataGuids[_j]); }
                    _dailyChallengeMutatorDataGuids = CreateDailyChallengeMutatorDataGuidsVector(builder, context, __dailyChallengeMutatorDataGuids);
                }
                // Scalars and structs are passed by value here and written inside the table by
                // CreateFbWorldGenerationDB.
                return CreateFbWorldGenerationDB(
                  builder,
                  context,
                  _rng,
                  _o.rngSeed,
                  _activeStageChunks,
                  _stageGuid,
                  _stageObjectiveGuid,
                  _o.stageChallengeRating,
                  _o.spawnPosition,
                  _o.spawnRotation,
                  _o.maxPlayerCount,
                  _o.lastUnlockedChunk,
                  _stageMutators,
                  _o.allChunkChoicesUnlocked,
                  _o.cheatAllowAllStages,
                  _o.currentTier,
                  _o.isRanked,
                  _o.isDailyChallenge,
                  _o.runDifficultyLevel,
                  _challengeRunDataGuid,
                  _partyInformation,
                  _pendingChunkChoices,
                  _pendingVillains,
                  _activeDailyChallenges,
                  _currentDailyChallenge,
                  _usedSocketContents,
                  _usedEncounters,
                  _usedChunks,
                  _usedGameplayTags,
                  _visitedStages,
                  _seenStageChoices,
                  _selectedVisitedStageMutators,
                  _villainGuid,
                  _o.encounterCountUntilForcedRandomUnitSpawn,
                  _o.encounterCountUntilAllowRandomUnitSpawn,
                  _o.currentRandomUnitSpawnCount,
                  _o.finalVillainChallengeFightSpawnAttemptCounter,
                  _o.finalVillainChallengeFightOptionSeen,
                  _o.absoluteLayerCounter,
                  _dailyChallengeMutatorDataGuids,
                  _o.dayOfYearRunStarted,
                  _o.numEncountersCompletedThisStage);
            }
        }

		/// <summary>
		/// These initial values apply to a new instance. When the instance is filled by UnPackTo,
		/// every field is overwritten with what the buffer holds. A field absent from the buffer
		/// reads as 0, false or null there rather than as the values below.
		/// </summary>
		private RNG rng = new RNG(0);
		private int rngSeed = 0;
		private List<ActiveStageChunk> activeStageChunks = new List<ActiveStageChunk>();
		/// <summary>
		/// Empty strings are written to the buffer as real strings and read back as "". A missing
		/// string field unpacks as null instead, so readers of an unpacked instance can see null.
		/// </summary>
		private string stageGuid = string.Empty;
		private string stageObjectiveGuid = string.Empty;
		private FixedPointy.FixVec2 spawnPosition;
		private FixedPointy.Fix spawnRotation;
		/// <summary>
		/// Defaults to 1 here, while the FlatBuffer default is 0. A serialized 0 is omitted and
		/// read back as 0, so every value survives a round trip, but a new instance and one
		/// unpacked from an empty table differ.
		/// </summary>
		private int maxPlayerCount = 1;
		private int stageChallengeRating = 1;
		/// <summary>
		/// EntityHandle.InvalidEntity means no chunk has been unlocked yet.
		/// </summary>
		private EntityHandle lastUnlockedChunk = EntityHandle.InvalidEntity;
		private List<string> stageMutators = new List<string>();
		private List<PendingChunkChoice> pendingChunkChoices = new List<PendingChunkChoice>();
		private List<PendingVillain> pendingVillains = new List<PendingVillain>();
		private List<ActiveDailyChallenge> activeDailyChallenges = new List<ActiveDailyChallenge>();
		/// <summary>
		/// Starts non-null, so TryGetCurrentDailyChallenge has an object to hand out before any
		/// challenge is set.
		/// </summary>
		private ActiveDailyChallenge currentDailyChallenge = new ActiveDailyChallenge();
		private List<string> dailyChallengeMutatorDataGuids = new List<string>();
		private List<UsedSocketContent> usedSocketContents = new List<UsedSocketContent>();
		private List<string> usedEncounters = new List<string>();
		private List<UsedGameplayTag> usedGameplayTags = new List<UsedGameplayTag>();
		private List<string> visitedStages = new List<string>();
		private List<string> seenStageChoices = new List<string>();
		private List<string> selectedVisitedStageMutators = new List<string>();
		private bool isRanked;
		private bool isDailyChallenge;
		private int runDifficultyLevel;
		private string challengeRunDataGuid = string.Empty;
		private int currentTier = 0;
		private WorldGenPartyInformation partyInformation = new WorldGenPartyInformation();
		private string villainGuid = string.Empty;
		private int encounterCountUntilForcedRandomUnitSpawn = 0;
		private int encounterCountUntilAllowRandomUnitSpawn = 0;
		private int currentRandomUnitSpawnCount = 0;
		private int finalVillainChallengeFightSpawnAttemptCounter = 0;
		private bool finalVillainChallengeFightOptionSeen = false;
		private int absoluteLayerCounter = 0;
		private List<string> usedChunks = new List<string>();
		private int dayOfYearRunStarted = 0;
		private int numEncountersCompletedThisStage = 0;
		private bool allChunkChoicesUnlocked = false;
		private bool cheatAllowAllStages = false;

		/// <summary>
		/// The cache is derived data. It is excluded from world-state copying and is also absent
		/// from the hash and the FlatBuffer table. It must be rebuilt from activeStageChunks rather
		/// than transferred.
		/// </summary>
		[WsNotCopied]
		private readonly EntityHandleCache<ActiveStageChunk> activeStageChunkCache;

		/// <summary>
		/// The cache is given InitCache as its fill routine, so it can repopulate itself from
		/// activeStageChunks after it has been cleared.
		/// </summary>
		public WorldGenerationDB() {
			activeStageChunkCache = new EntityHandleCache<ActiveStageChunk>(InitCache);
		}

		/// <summary>
		/// Rebuilds the handle-to-chunk map from the list, which is the source of truth. If a
		/// handle appears twice, the behaviour depends on EntityHandleCache.Add; RegisterEntity
		/// keeps handles unique in the list.
		/// </summary>
		private void InitCache() {
			foreach (var chunk in activeStageChunks) {
				activeStageChunkCache.Add(chunk.GetEntityHandle(), chunk);
			}
		}

		/// <summary>
		/// Feeds every synchronized field into the running hash and returns the result, so client
		/// and server can compare their world-generation state. The order of the Advance calls is
		/// part of the result. Reordering, adding or removing a call changes the hash for identical
		/// state, so both sides must run the same sequence. The order here differs from the
		/// FlatBuffer field order on purpose-free grounds of its own and need not match it. Only
		/// activeStageChunkCache is left out, because it is rebuilt from activeStageChunks.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash) {
			hash.AdvanceList(activeStageChunks);
			hash.Advance(stageGuid);
			hash.Advance(stageObjectiveGuid);
			hash.Advance(spawnPosition);
			hash.Advance(spawnRotation);
			hash.Advance(maxPlayerCount);
			hash.Advance(rng);
			hash.Advance(lastUnlockedChunk);
			hash.AdvanceList(usedSocketContents);
			hash.AdvanceList(usedEncounters);
			hash.Advance(rngSeed);
			hash.AdvanceList(stageMutators);
			hash.AdvanceList(dailyChallengeMutatorDataGuids);
			hash.Advance(stageChallengeRating);
			hash.Advance(allChunkChoicesUnlocked);
			hash.Advance(cheatAllowAllStages);
			hash.AdvanceList(usedChunks);
			hash.AdvanceList(pendingChunkChoices);
			hash.AdvanceList(pendingVillains);
			hash.AdvanceList(activeDailyChallenges);
			hash.Advance(currentDailyChallenge);
			hash.AdvanceList(usedGameplayTags);
			hash.AdvanceList(visitedStages);
			hash.AdvanceList(seenStageChoices);
			hash.AdvanceList(selectedVisitedStageMutators);
			hash.Advance(isRanked);
			hash.Advance(isDailyChallenge);
			hash.Advance(runDifficultyLevel);
			hash.Advance(challengeRunDataGuid);
			hash.Advance(currentTier);
			hash.Advance(villainGuid);
			hash.Advance(encounterCountUntilForcedRandomUnitSpawn);
			hash.Advance(encounterCountUntilAllowRandomUnitSpawn);
			hash.Advance(currentRandomUnitSpawnCount);
			hash.Advance(finalVillainChallengeFightSpawnAttemptCounter);
			hash.Advance(finalVillainChallengeFightOptionSeen);
			hash.Advance(absoluteLayerCounter);
			hash.Advance(partyInformation);
			hash.Advance(dayOfYearRunStarted);
			hash.Advance(numEncountersCompletedThisStage);
			return hash.hash;
		}

		/// <summary>
		/// Copies all synchronized state into an existing instance and returns that instance. Lists
		/// of mutable objects are copied element by element with CopyTo. Lists of strings are
		/// copied shallowly. rng, currentDailyChallenge and partyInformation are copied into the
		/// target's existing objects, so the target keeps its own instances rather than sharing
		/// this one's.
		/// </summary>
		public WorldGenerationDB CopyTo(WorldGenerationDB copyTo) {
			// The target's cache holds handles that map to its old ActiveStageChunk objects. Those
			// objects are replaced or overwritten by the list copy below. Clearing it first means
			// no lookup can return a stale chunk. InitCache, given to the cache in the
			// constructor, re-adds entries from the copied list.
			copyTo.activeStageChunkCache.Clear();
			CoreUtilShared.CopyTo(activeStageChunks, copyTo.activeStageChunks);
			copyTo.stageGuid = stageGuid;
			copyTo.stageObjectiveGuid = stageObjectiveGuid;
			copyTo.spawnPosition = spawnPosition;
			copyTo.spawnRotation = spawnRotation;
			copyTo.maxPlayerCount = maxPlayerCount;
			// Writes into the target's RNG instance instead of assigning the reference. Otherwise
			// advancing one state's generator would also advance the copy's generator.
			rng.CopyTo(copyTo.rng);
			copyTo.rngSeed = rngSeed;
			copyTo.lastUnlockedChunk = lastUnlockedChunk;
			CoreUtilShared.CopyTo(usedSocketContents, copyTo.usedSocketContents);
			// A shallow copy is enough for string lists. The elements cannot change, so sharing
			// them between source and target does not couple the two states.
			CoreUtilShared.ShallowCopyTo(usedEncounters, copyTo.usedEncounters);
			CoreUtilShared.ShallowCopyTo(stageMutators, copyTo.stageMutators);
			CoreUtilShared.ShallowCopyTo(dailyChallengeMutatorDataGuids, copyTo.dailyChallengeMutatorDataGuids);
			copyTo.stageChallengeRating = stageChallengeRating;
			copyTo.allChunkChoicesUnlocked = allChunkChoicesUnlocked;
			copyTo.cheatAllowAllStages = cheatAllowAllStages;
			CoreUtilShared.ShallowCopyTo(usedChunks, copyTo.usedChunks);
			CoreUtilShared.CopyTo(pendingChunkChoices, copyTo.pendingChunkChoices);
			CoreUtilShared.CopyTo(pendingVillains, copyTo.pendingVillains);
			CoreUtilShared.CopyTo(activeDailyChallenges, copyTo.activeDailyChallenges);
			currentDailyChallenge.CopyTo(copyTo.currentDailyChallenge);
			CoreUtilShared.CopyTo(usedGameplayTags, copyTo.usedGameplayTags);
			CoreUtilShared.ShallowCopyTo(visitedStages, copyTo.visitedStages);
			CoreUtilShared.ShallowCopyTo(seenStageChoices, copyTo.seenStageChoices);
			CoreUtilShared.ShallowCopyTo(selectedVisitedStageMutators, copyTo.selectedVisitedStageMutators);
			copyTo.isRanked = isRanked;
			copyTo.isDailyChallenge = isDailyChallenge;
			copyTo.runDifficultyLevel = runDifficultyLevel;
			copyTo.challengeRunDataGuid = challengeRunDataGuid;
			copyTo.currentTier = currentTier;
			copyTo.villainGuid = villainGuid;
			copyTo.encounterCountUntilForcedRandomUnitSpawn = encounterCountUntilForcedRandomUnitSpawn;
			copyTo.encounterCountUntilAllowRandomUnitSpawn = encounterCountUntilAllowRandomUnitSpawn;
			copyTo.currentRandomUnitSpawnCount = currentRandomUnitSpawnCount;
			copyTo.finalVillainChallengeFightSpawnAttemptCounter = finalVillainChallengeFightSpawnAttemptCounter;
			copyTo.finalVillainChallengeFightOptionSeen = finalVillainChallengeFightOptionSeen;
			copyTo.absoluteLayerCounter = absoluteLayerCounter;
			// Copies into the target's own party object. As a result, a later SetPartyInformation
			// on either instance does not affect the other.
			partyInformation.CopyTo(copyTo.partyInformation);
			copyTo.dayOfYearRunStarted = dayOfYearRunStarted;
			copyTo.numEncountersCompletedThisStage = numEncountersCompletedThisStage;
			return copyTo;
		}

		#region WorldGenerationDB API
		/// <summary>
		/// Returns the live generator. Drawing from it advances the synchronized state and changes
		/// the hash.
		/// </summary>
		public RNG GetRNG() {
			return rng;
		}

		/// <summary>
		/// Stores the seed and resets the generator from it, so both the serialized seed and the
		/// RNG state reflect the same starting point. Setting rngSeed alone would leave the
		/// generator on its old sequence.
		/// </summary>
		public void SetRNGSeed(int seed) {
			rngSeed = seed;
			rng.Reset(seed);
		}

		public int GetRNGSeed() {
			return rngSeed;
		}

		public string GetStageGuid() {
			return stageGuid;
		}

		public void SetStageGuid(string setStageGuid) {
			stageGuid = setStageGuid;
		}

		public void SetStageChallengeRating(int setStageChallengeRating) {
			stageChallengeRating = setStageChallengeRating;
		}

		public int GetStageChallengeRating() {
			return stageChallengeRating;
		}

		public void SetStageObjective(string setStageObjectiveGuid)
		{
			stageObjectiveGuid = setStageObjectiveGuid;
		}

		public string GetStageObjectiveGuid() {
			return stageObjectiveGuid;
		}

		/// <summary>
		/// Returns null when no objective guid is set or when the asset library has no
		/// StageObjective for it. Callers need to handle both cases.
		/// </summary>
		public StageObjective GetStageObjective(AssetLibrary assetLibrary)
		{
			if (string.IsNullOrEmpty(stageObjectiveGuid))
			{
				return null;
			}
			if(assetLibrary.TryGetData<StageObjective>(stageObjectiveGuid, out var stageObjective, true))
			{
				return stageObjective;
			}
			return null;
		}

		public void SetSpawnPosition(FixedPointy.FixVec2 setSpawnPosition) {
			spawnPosition = setSpawnPosition;
		}

		public void SetSpawnRotation(FixedPointy.Fix setSpawnRotation) {
			spawnRotation = setSpawnRotation;
		}

		/// <summary>
		/// Builds a new list on every call. Changing the result does not register or remove chunks.
		/// </summary>
		public List<EntityHandle> GetActiveStageChunks() {
			var result = new List<EntityHandle>();
			foreach (var chunk in activeStageChunks) {
				result.Add(chunk.GetEntityHandle());
			}
			return result;
		}

		/// <summary>
		/// Delegates used by the per-chunk get and set helpers below, so that each public accessor
		/// only states which chunk property to touch.
		/// </summary>
		delegate T ActiveStageChunkPropertyRetrievalDelegate<T>(ActiveStageChunk chunk);
		delegate void ActiveStageChunkPropertySetterDelegate(ActiveStageChunk chunk);
		delegate T StageProgressionPropertyRetrievalDelegate<T>(SharedSOs.StageProgressionDefinition data);

		/// <summary>
		/// Returns defaultValue when no chunk is registered for the handle. The callers use -1 for
		/// layers, false for flags, an empty string for tags, and a fresh empty list for
		/// connections.
		/// </summary>
		private T GetPropertyFromActiveStageChunk<T>(EntityHandle chunkHandle, ActiveStageChunkPropertyRetrievalDelegate<T> propertyRetriever, T defaultValue) {
			var activeStageChunk = ActiveStageChunkWithHandle(chunkHandle);
			if (activeStageChunk != null) {
				return propertyRetriever(activeStageChunk);
			}
			return defaultValue;
		}

		/// <summary>
		/// Silently does nothing for an unregistered handle. A setter called before RegisterEntity
		/// has no effect.
		/// </summary>
		private void SetPropertyOnActiveStageChunk(EntityHandle chunkHandle, ActiveStageChunkPropertySetterDelegate propertySetter) {
			var activeStageChunk = ActiveStageChunkWithHandle(chunkHandle);
			if (activeStageChunk != null) {
				propertySetter(activeStageChunk);
			}
		}

		public int GetMaxPlayerCount() {
			return maxPlayerCount;
		}
		public void SetMaxPlayerCount(int setMaxPlayerCount) {
			maxPlayerCount = setMaxPlayerCount;
		}

		public void AddOutgoingBridgeToChunk(EntityHandle chunkEntityHandle, EntityHandle outgoingBridgeEntityHandle,
			StageWalkDirection direction) {
			SetPropertyOnActiveStageChunk(chunkEntityHandle, chunk => {
				chunk.AddOutgoingBridge(new ActiveStageChunkConnection(outgoingBridgeEntityHandle, direction));
			});
		}

		public void AddOutgoingChunkToChunk(EntityHandle chunkEntityHandle, EntityHandle outgoingChunkEntityHandle, StageWalkDirection direction) {
			SetPropertyOnActiveStageChunk(chunkEntityHandle, chunk => {
				chunk.AddOutgoingChunk(new ActiveStageChunkConnection(outgoingChunkEntityHandle, direction));
			});
		}

		/// <summary>
		/// Does nothing if the handle is already registered, so repeated calls never create a
		/// second chunk for the same handle. The list and the cache are updated together so that
		/// lookups agree with serialization and hashing.
		/// </summary>
		public void RegisterEntity(EntityHandle entityHandle) {
			if (!GetHasEntity(entityHandle)) {
				var activeStageChunk = new ActiveStageChunk(entityHandle,
					new List<string>(),
					new List<ActiveStageChunkConnection>(),
					new List<ActiveStageChunkConnection>(),
					false, false, -1, 0, 0);
				activeStageChunks.Add(activeStageChunk);
				activeStageChunkCache.Add(entityHandle, activeStageChunk);
			}
		}

		/// <summary>
		/// Removes the chunk from both the list and the cache so they stay consistent. An unknown
		/// handle is ignored.
		/// </summary>
		public void UnregisterEntity(EntityHandle entityHandle) {
			var activeStageChunk = ActiveStageChunkWithHandle(entityHandle);
			if (activeStageChunk != null) {
				activeStageChunks.Remove(activeStageChunk);
				activeStageChunkCache.Remove(entityHandle);
			}
		}

		public bool GetHasEntity(EntityHandle entityHandle) {
			return ActiveStageChunkWithHandle(entityHandle) != null;
		}

		/// <summary>
		/// All per-chunk lookups go through the cache rather than scanning activeStageChunks. The
		/// cache must therefore be kept in step with the list whenever the list changes.
		/// </summary>
		private ActiveStageChunk ActiveStageChunkWithHandle(EntityHandle entityHandle) {
			return activeStageChunkCache.Get(entityHandle);
		}

		public void SetChunkIsUnlocked(EntityHandle chunkEntityHandle, bool isUnlocked) {
			SetPropertyOnActiveStageChunk(chunkEntityHandle, chunk => {
				chunk.SetIsUnlocked(isUnlocked);
			});
		}

		public bool GetChunkIsUnlocked(EntityHandle chunkEntityHandle) {
			return GetPropertyFromActiveStageChunk(chunkEntityHandle, chunk => {
				return chunk.IsUnlocked();
			}, false);
		}

		public bool GetChunkOutgoingConnectionsUnlocked(EntityHandle chunkEntityHandle) {
			return GetPropertyFromActiveStageChunk(chunkEntityHandle, chunk => {
				return chunk.AreOutgoingConnectionsUnlocked();
			}, false);
		}

		public void SetChunkOutgoingConnectionsUnlocked(EntityHandle chunkEntityHandle, bool unlocked) {
			SetPropertyOnActiveStageChunk(chunkEntityHandle, chunk => {
				chunk.SetAreOutgoingConnectionsUnlocked(unlocked);
			});
		}

		/// <summary>
		/// The fallback list is newly allocated on each call, so a caller that receives it for an
		/// unknown handle can never alter shared state through it.
		/// </summary>
		public IReadOnlyList<ActiveStageChunkConnection> GetOutgoingBridgesForChunk(EntityHandle chunkEntityHandle) {
			return GetPropertyFromActiveStageChunk(chunkEntityHandle, chunk => {
				return chunk.GetOutgoingBridges();
			}, new List<ActiveStageChunkConnection>());
		}

		public IReadOnlyList<ActiveStageChunkConnection> GetOutgoingChunksForChunk(EntityHandle chunkEntityHandle) {
			return GetPropertyFromActiveStageChunk(chunkEntityHandle, chunk => {
				return chunk.GetOutgoingChunks();
			}, new List<ActiveStageChunkConnection>());
		}

		public int GetNumOutgoingChunksForChunk(EntityHandle chunkEntityHandle) {
			return GetPropertyFromActiveStageChunk(chunkEntityHandle, chunk => {
				return chunk.GetOutgoingChunks().Count;
			}, 0);
		}

		public FixedPointy.FixVec2 GetSpawnPosition() {
			return spawnPosition;
		}

		public FixedPointy.Fix GetSpawnRotation() {
			return spawnRotation;
		}

		public EntityHandle GetLastUnlockedChunk() {
			return lastUnlockedChunk;
		}

		public void SetLastUnlockedChunk(EntityHandle chunkEntityHandle) {
			lastUnlockedChunk = chunkEntityHandle;
		}

		/// <summary>
		/// Returns -1 when the handle is unknown. That value is distinct from any layer index
		/// starting at 0.
		/// </summary>
		public int GetChunkLayerRelativeToStageStart(EntityHandle chunkEntityHandle) {
			return GetPropertyFromActiveStageChunk(chunkEntityHandle, chunk => {
				return chunk.GetRelativeLayer();
			}, -1);
		}

		public void SetChunkLayerRelativeToStageStart(EntityHandle chunkHandle, int layer) {
			SetPropertyOnActiveStageChunk(chunkHandle, chunk => {
				chunk.SetRelativeLayer(layer);
			});
		}

		public void ResetNumEncountersCompletedThisStage() {
			numEncountersCompletedThisStage = 0;
		}

		public void IncrementNumEncountersCompletedThisStage() {
			// Counts up without a limit; ResetNumEncountersCompletedThisStage returns it to 0.
			numEncountersCompletedThisStage = numEncountersCompletedThisStage + 1;
		}

		public int GetNumEncountersCompletedThisStage() {
			return numEncountersCompletedThisStage;
		}

		/// <summary>
		/// Counts layers over the whole run; nothing in this class resets it.
		/// </summary>
		public void IncrementAbsoluteLayerCounter() {
			absoluteLayerCounter++;
		}

		public int GetAbsoluteLayerCounter() {
			return absoluteLayerCounter;
		}

		/// <summary>
		/// Returns -1 for an unknown handle, the same as the relative layer lookup.
		/// </summary>
		public int GetChunkLayerAbsolute(EntityHandle chunkEntityHandle) {
			return GetPropertyFromActiveStageChunk(chunkEntityHandle, chunk => {
				return chunk.GetAbsoluteLayer();
			}, -1);
		}

		public void SetChunkLayerAbsolute(EntityHandle chunkEntityHandle, int layer) {
			SetPropertyOnActiveStageChunk(chunkEntityHandle, chunk => {
				chunk.SetAbsoluteLayer(layer);
			});
		}

		public int GetCurrentTier() {
			return currentTier;
		}

		/// <summary>
		/// Raises the tier by exactly one; SetCurrentTier can jump to any value.
		/// </summary>
		public void IncrementCurrentTier() {
			currentTier = currentTier + 1;
		}

		public void SetCurrentTier(int tier) {
			currentTier = tier;
		}

		public string GetChunkGameplayTag(EntityHandle chunkEntityHandle) {
			return GetPropertyFromActiveStageChunk(chunkEntityHandle, chunk => {
				return chunk.GetGameplayTag();
			}, string.Empty);
		}

		public void SetChunkGameplayTag(EntityHandle chunkHandle, string gameplayTag) {
			SetPropertyOnActiveStageChunk(chunkHandle, chunk => {
				chunk.SetGameplayTag(gameplayTag);
			});
		}

		public List<UsedSocketContent> GetUsedSocketContents() {
			// Returns the live list, so edits by the caller change this state, and with it the
			// hash, without going through a setter.
			return usedSocketContents;
		}
		public void SetUsedSocketContents(List<UsedSocketContent> setUsedSocketContents) {
			// Copies the list but not its elements. The UsedSocketContent objects are still shared
			// with the caller, so mutating one of them changes this state.
			usedSocketContents = new List<UsedSocketContent>(setUsedSocketContents);
		}

		public List<string> GetUsedEncounters() {
			// Returns the live list, not a copy, including through IReadonly.
			return usedEncounters;
		}

		public void SetUsedEncounters(List<string> setUsedEncounters) {
			// Takes a copy of the list, so the caller can keep editing its own list without
			// changing this state.
			usedEncounters = new List<string>(setUsedEncounters);
		}

		public void SetStageMutators(List<string> setStageMutators) {
			// Stores the caller's list itself, not a copy. Later changes the caller makes to that
			// list, or calls to AddStageMutatorsGuid here, affect both. Contrast this with
			// SetUsedEncounters and SetUsedSocketContents, which copy.
			this.stageMutators = setStageMutators;
		}

		public IReadOnlyList<string> GetStageMutatorsGuids() {
			return stageMutators;
		}

		/// <summary>
		/// Keeps stageMutators free of duplicates with a linear Contains check. For example, adding
		/// "a", "b", then "a" again leaves the list as ["a", "b"].
		/// </summary>
		public void AddStageMutatorsGuid(string setStageMutatorGuid) {
			if (stageMutators.Contains(setStageMutatorGuid))
				return;
			stageMutators.Add(setStageMutatorGuid);
		}

		public IReadOnlyList<string> GetDailyChallengeMutatorGuids() {
			return dailyChallengeMutatorDataGuids;
		}

		/// <summary>
		/// Unlike AddStageMutatorsGuid, this does not check for duplicates. The same guid added
		/// twice appears twice and is serialized and hashed twice.
		/// </summary>
		public void AddDailyChallengeMutator(string setDailyChallengeMutatorDataGuid) {
			dailyChallengeMutatorDataGuids.Add(setDailyChallengeMutatorDataGuid);
		}

		/// <summary>
		/// Keeps one UsedGameplayTag entry per tag string, matched with ordinal == on the value
		/// GetGameplayTag returns. A new entry is added to the list first and then incremented, so
		/// after the first use its count is one more than what the constructor set.
		/// </summary>
		public void IncrementGameplayTagUsed(string gameplayTag) {
			foreach (var usedGameplayTag in usedGameplayTags) {
				if (gameplayTag == usedGameplayTag.GetGameplayTag()) {
					usedGameplayTag.IncrementCount();
					return;
				}
			}
			var newUsedGameplayTag = new UsedGameplayTag(gameplayTag);
			usedGameplayTags.Add(newUsedGameplayTag);
			newUsedGameplayTag.IncrementCount();
		}

		/// <summary>
		/// Returns 0 for a tag that has never been recorded. This includes after
		/// ClearUsedGameplayTags.
		/// </summary>
		public int GetCountGameplayTagUsed(string gameplayTag) {
			foreach (var usedGameplayTag in usedGameplayTags) {
				if (gameplayTag == usedGameplayTag.GetGameplayTag()) {
					return usedGameplayTag.GetCount();
				}
			}
			return 0;
		}

		public bool GetChunkChoiceMadeOnChunk(EntityHandle chunkHandle) {
			return GetPropertyFromActiveStageChunk(chunkHandle, i => {
				return i.GetChunkChoiceMadeOnThisChunk();
			}, false);
		}

		public void SetChunkChoiceMadeOnChunk(EntityHandle chunkHandle, bool chunkChoiceMade) {
			SetPropertyOnActiveStageChunk(chunkHandle, i => {
				i.SetChunkChoiceMadeOnThisChunk(chunkChoiceMade);
			});
		}

		public bool GetAllChunkChoicesUnlocked() {
			return allChunkChoicesUnlocked;
		}

		public bool GetAllowAllStagesCheat() {
			return cheatAllowAllStages;
		}

		public void CheatSetAllowAllStages(bool setAllowAllStages) {
			this.cheatAllowAllStages = setAllowAllStages;
		}

		public void SetAllChunkChoicesUnlocked(bool setAllChunkChoicesUnlocked) {
			allChunkChoicesUnlocked = setAllChunkChoicesUnlocked;
		}

		/// <summary>
		/// Duplicates are allowed; the same guid can be recorded more than once.
		/// </summary>
		public void AddUsedChunk(string chunkGuid) {
			usedChunks.Add(chunkGuid);
		}

		/// <summary>
		/// RemoveAll drops every occurrence of each listed guid, not just one. For example,
		/// usedChunks ["x", "y", "x"] with chunkGuids ["x"] becomes ["y"]. The Contains check costs
		/// O(n·m).
		/// </summary>
		public void RemoveChunksFromUsedList(List<string> chunkGuids) {
			usedChunks.RemoveAll(i => chunkGuids.Contains(i));
		}

		public void ClearUsedChunks() {
			usedChunks.Clear();
		}

		public IReadOnlyCollection<string> GetUsedChunks() {
			return usedChunks;
		}

		/// <summary>
		/// Appends without checking for duplicates, so a stage visited twice is listed twice.
		/// </summary>
		public void AddVisitedStage(string stageGuid) {
			this.visitedStages.Add(stageGuid);
		}

		public IReadOnlyList<string> GetVisitedStages() {
			return visitedStages;
		}

		/// <summary>
		/// Appends without checking for duplicates.
		/// </summary>
		public void AddSeenStageChoice(string stageGuid) {
			this.seenStageChoices.Add(stageGuid);
		}

		public IReadOnlyList<string> GetSeenStageChoices() {
			return seenStageChoices;
		}

		/// <summary>
		/// Appends without checking for duplicates.
		/// </summary>
		public void AddSelectedVisitedStageMutator(string mutatorGuid) {
			selectedVisitedStageMutators.Add(mutatorGuid);
		}

		public IReadOnlyList<string> GetSelectedVisitedStageMutators() {
			return selectedVisitedStageMutators;
		}

		public void ClearUsedGameplayTags() {
			usedGameplayTags.Clear();
		}

		/// <summary>
		/// Appends a new choice even if one with the same interactable or chunk guid already
		/// exists. The lookups then find only the earliest one.
		/// </summary>
		public void AddPendingChunkChoice(EntityHandle interactableHandle, string chunkGuid, string gameplayTag, List<string> combatRewardInteractables) {
			pendingChunkChoices.Add(new PendingChunkChoice(interactableHandle, chunkGuid, gameplayTag, combatRewardInteractables));
		}

		/// <summary>
		/// Linear scan that returns the first choice bound to this interactable. Choices added with
		/// the same handle after it are never found by this lookup.
		/// </summary>
		public bool TryGetPendingChunkChoiceForInteractable(EntityHandle interactableHandle, out PendingChunkChoice.IReadonly result) {
			foreach (var pendingChunkChoice in pendingChunkChoices) {
				if (pendingChunkChoice.GetInteractableHandle() == interactableHandle) {
					result = pendingChunkChoice;
					return true;
				}
			}
			result = null;
			return false;
		}

		/// <summary>
		/// Updates every pending choice whose chunk guid matches, not just the first one. The
		/// lookups below, by contrast, return only the first match.
		/// </summary>
		public void SetInteractableForPendingChunkChoice(string chunkGuid, EntityHandle interactableHandle) {
			foreach (var chunkChoice in pendingChunkChoices) {
				if (chunkChoice.GetChunkGuid() == chunkGuid) {
					chunkChoice.SetInteractableHandle(interactableHandle);
				}
			}
		}

		/// <summary>
		/// Returns the first choice in insertion order whose chunk guid matches. The result is the
		/// mutable object, unlike the IReadonly overload used by interactable lookups.
		/// </summary>
		public bool TryGetPendingChunkChoiceForChunkGuid(string chunkGuid, out PendingChunkChoice result) {
			foreach (var pendingChunkChoice in pendingChunkChoices) {
				if (pendingChunkChoice.GetChunkGuid() == chunkGuid) {
					result = pendingChunkChoice;
					return true;
				}
			}
			result = null;
			return false;
		}

		/// <summary>
		/// Exposes the live list through a read-only view of the elements. Entries still change
		/// when setters on this class modify them.
		/// </summary>
		public IReadOnlyList<PendingChunkChoice.IReadonly> GetPendingChunkChoices() {
			return pendingChunkChoices;
		}

		/// <summary>
		/// Overload distinguished only by the out parameter type. It gives the chunk guid of the
		/// first matching choice, and null when there is no match.
		/// </summary>
		public bool TryGetPendingChunkChoiceForInteractable(EntityHandle interactableHandle, out string chunkGuid) {
			foreach (var pendingChunkChoice in pendingChunkChoices) {
				if (pendingChunkChoice.GetInteractableHandle() == interactableHandle) {
					chunkGuid = pendingChunkChoice.GetChunkGuid();
					return true;
				}
			}
			chunkGuid = null;
			return false;
		}

		/// <summary>
		/// Appends without checking whether the villain is already pending.
		/// </summary>
		public void AddPendingVillain(string villainGuid) {
			var newPendingVillain = new PendingVillain(villainGuid);
			pendingVillains.Add(newPendingVillain);
		}

		/// <summary>
		/// Matches on the exact villain guid and returns the first pending entry. AddPendingVillain
		/// does not prevent duplicates.
		/// </summary>
		public bool TryFindPendingVillain(string villainGuid, out PendingVillain.IReadonly result) {
			foreach (var pendingVillain in pendingVillains) {
				if (villainGuid == pendingVillain.GetVillainGuid()) {
					result = pendingVillain;
					return true;
				}
			}
			result = null;
			return false;
		}

		public void ClearPendingVillains() {
			pendingVillains.Clear();
		}

		public void SetIsRanked(bool setIsRanked) {
			isRanked = setIsRanked;
		}

		public bool GetIsRankedRun() {
			return isRanked;
		}

		public void SetActiveDailyChallenges(List<ActiveDailyChallenge> setActiveDailyChallenges) {
			// Takes a shallow copy: the list is new, but the ActiveDailyChallenge objects are
			// shared with the caller.
			activeDailyChallenges = new List<ActiveDailyChallenge>(setActiveDailyChallenges);
		}

		public IReadOnlyList<ActiveDailyChallenge> GetActiveDailyChallenges() {
			return activeDailyChallenges;
		}

		/// <summary>
		/// Returns the first challenge whose party size matches, and null when none does. Any later
		/// entries with the same size are ignored.
		/// </summary>
		public ActiveDailyChallenge.IReadonly GetActiveDailyChallenge(int partySize) {
			foreach (var activeDailyChallenge in activeDailyChallenges) {
				if (activeDailyChallenge.GetPartySize() == partySize) {
					return activeDailyChallenge;
				}
			}
			return null;
		}

		public void SetCurrentDailyChallenge(ActiveDailyChallenge setCurrentDailyChallenge) {
			// Stores the reference. CopyTo later copies into the target's instance, so only this
			// instance becomes aliased to the caller's object.
			currentDailyChallenge = setCurrentDailyChallenge;
		}

		/// <summary>
		/// Always sets result, even when this is not a daily challenge run. The field starts as a
		/// new ActiveDailyChallenge, so result is non-null unless a null was set or unpacked.
		/// Callers must check the return value, which is the isDailyChallenge flag, and not whether
		/// result is null.
		/// </summary>
		public bool TryGetCurrentDailyChallenge(out ActiveDailyChallenge.IReadonly result) {
			result = currentDailyChallenge;
			return isDailyChallenge;
		}

		public void SetIsDailyChallenge(bool setIsDailyChallenge) {
			isDailyChallenge = setIsDailyChallenge;
		}

		public bool GetIsDailyChallenge() {
			return isDailyChallenge;
		}

		public int GetRunDifficultyLevel() {
			return runDifficultyLevel;
		}

		public void SetRunDifficultyLevel(int setRunDifficultyLevel) {
			runDifficultyLevel = setRunDifficultyLevel;
		}

		public string GetChallengeRunDataGuid() {
			return challengeRunDataGuid;
		}

		public void SetChallengeRunDataGuid(string setChallengeRunDataGuid) {
			challengeRunDataGuid = setChallengeRunDataGuid;
		}

		public void ClearPendingChunkChoices() {
			pendingChunkChoices.Clear();
		}

		public void SetVillainGuid(string setVillainGuid) {
			villainGuid = setVillainGuid;
		}

		public string GetVillainGuid() {
			return villainGuid;
		}

		public void SetEncounterCountUntilForcedRandomUnitSpawn(int setValue) {
			encounterCountUntilForcedRandomUnitSpawn = setValue;
		}

		public int GetEncounterCountUntilForcedRandomUnitSpawn() {
			return encounterCountUntilForcedRandomUnitSpawn;
		}

		public void SetEncounterCountUntilAllowRandomUnitSpawn(int setValue) {
			encounterCountUntilAllowRandomUnitSpawn = setValue;
		}

		public int GetEncounterCountUntilAllowRandomUnitSpawn() {
			return encounterCountUntilAllowRandomUnitSpawn;
		}

		public void SetCurrentRandomUnitSpawnCount(int setValue) {
			currentRandomUnitSpawnCount = setValue;
		}

		public int GetCurrentRandomUnitSpawnCount() {
			return currentRandomUnitSpawnCount;
		}

		public void SetPartyInformation(WorldGenPartyInformation setPartyInformation) {
			// Stores the caller's object by reference; mutating it afterwards changes this state
			// and its hash.
			partyInformation = setPartyInformation;
		}

		public WorldGenPartyInformation.IReadonly GetPartyInformation() {
			return partyInformation;
		}

		public void SetDayOfYearRunStarted(int dayOfYear) {
			dayOfYearRunStarted = dayOfYear;
		}

		public int GetDayOfYearRunStarted() {
			return dayOfYearRunStarted;
		}

		public int GetFinalVillainChallengeFightSpawnAttemptCounter() {
			return finalVillainChallengeFightSpawnAttemptCounter;
		}

		public void SetFinalVillainChallengeFightSpawnAttemptCounter(int setCounter) {
			finalVillainChallengeFightSpawnAttemptCounter = setCounter;
		}

		public bool GetFinalVillainChallengeFightOptionSeen() {
			return finalVillainChallengeFightOptionSeen;
		}

		public void SetFinalVillainChallengeFightOptionSeen(bool seen) {
			this.finalVillainChallengeFightOptionSeen = seen;
		}
		#endregion 

		#region WorldGenerationDB.IReadonly
		/// <summary>
		/// Read-only view of the world-generation state. GetUsedSocketContents and
		/// GetUsedEncounters still return the live lists, so code holding only this interface can
		/// change them.
		/// </summary>
		public interface IReadonly {
			string GetStageGuid();
			int GetRNGSeed();
			string GetStageObjectiveGuid();
			List<EntityHandle> GetActiveStageChunks();
			FixedPointy.FixVec2 GetSpawnPosition();
			FixedPointy.Fix GetSpawnRotation();
			bool GetHasEntity(EntityHandle entityHandle);
			int GetMaxPlayerCount();
			IReadOnlyList<string> GetStageMutatorsGuids();
			int GetStageChallengeRating();
			IReadOnlyList<ActiveStageChunkConnection> GetOutgoingBridgesForChunk(EntityHandle chunkEntityHandle);
			IReadOnlyList<ActiveStageChunkConnection> GetOutgoingChunksForChunk(EntityHandle chunkEntityHandle);
			int GetNumOutgoingChunksForChunk(EntityHandle chunkEntityHandle);
			bool GetChunkIsUnlocked(EntityHandle chunkEntityHandle);
			bool GetChunkOutgoingConnectionsUnlocked(EntityHandle chunkEntityHandle);
			int GetChunkLayerRelativeToStageStart(EntityHandle chunkHandle);
			int GetChunkLayerAbsolute(EntityHandle chunkHandle);
			int GetCurrentTier();
			EntityHandle GetLastUnlockedChunk();
			string GetVillainGuid();
			int GetEncounterCountUntilForcedRandomUnitSpawn();
			int GetFinalVillainChallengeFightSpawnAttemptCounter();
			bool GetFinalVillainChallengeFightOptionSeen();
			int GetCurrentRandomUnitSpawnCount();
			/// <summary>
			/// The result is always assigned; the return value, not a null check, tells whether the
			/// run is a daily challenge.
			/// </summary>
			bool TryGetCurrentDailyChallenge(out ActiveDailyChallenge.IReadonly result);
			StageObjective GetStageObjective(AssetLibrary assetLibrary);
			/// <summary>
			/// Returns the live list, not a copy.
			/// </summary>
			List<UsedSocketContent> GetUsedSocketContents();
			List<string> GetUsedEncounters();
			int GetCountGameplayTagUsed(string gameplayTag);
			string GetChunkGameplayTag(EntityHandle chunkEntityHandle);
			bool GetChunkChoiceMadeOnChunk(EntityHandle chunkHandle);
			bool GetAllChunkChoicesUnlocked();
			IReadOnlyCollection<string> GetUsedChunks();
			IReadOnlyList<string> GetVisitedStages();
			IReadOnlyList<string> GetSeenStageChoices();
			IReadOnlyList<string> GetSelectedVisitedStageMutators();
			IReadOnlyList<PendingChunkChoice.IReadonly> GetPendingChunkChoices();
			bool TryGetPendingChunkChoiceForInteractable(EntityHandle interactableHandle, out PendingChunkChoice.IReadonly result);
			bool GetIsRankedRun();
			bool GetIsDailyChallenge();
			bool GetAllowAllStagesCheat();
			int GetRunDifficultyLevel();
			string GetChallengeRunDataGuid();
			bool TryFindPendingVillain(string villainGuid, out PendingVillain.IReadonly result);
			IReadOnlyList<ActiveDailyChallenge> GetActiveDailyChallenges();
			ActiveDailyChallenge.IReadonly GetActiveDailyChallenge(int partySize);
			int GetAbsoluteLayerCounter();
			IReadOnlyList<string> GetDailyChallengeMutatorGuids();
			WorldGenPartyInformation.IReadonly GetPartyInformation();
			int GetDayOfYearRunStarted();
			int GetNumEncountersCompletedThisStage();
		}
		#endregion
	}
}
