using System;
using System.Collections.Generic;
using FixedPointy;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using UnityEngine;

namespace LansaLix.Ares
{
    public class UnitState : IVerifyHash, ICopyTo<UnitState>, UnitState.IReadonly
    {
        public interface IReadonly : IVerifyHash
        {
            EntityHandle EntityHandle { get; }
            EntityHandle CombatZoneEntityHandle { get; }
            FixVec2 LastWorldPositionInCombat { get; }
            Team Team { get; }
            Fix TargetingRadius { get; }
            Fix MovementRadius { get; }
            bool IsDead { get; }
            bool WasSpawnedDuringCombat { get; }
            bool HasTriggeredDeathEffects { get; }
            bool Invulnerable { get; }
            bool IsInBossPhaseTransition { get; }
            bool IgnoreMovementRadius { get; }
            bool SkipsPauseOnAction { get; }
            bool IsImmobile { get; }
            bool HasRespawnOrb { get; }
            bool IsPreSpawned { get; }
            bool IsInitialWave { get; }
            bool OverrideGlobalPauseOnAction { get; }
            Fix UnitPauseOnActionDuration { get; }
            bool OverrideGlobalMovePathVelocity { get; }
            Fix UnitMovePathVelocity { get; }
            Fix AttackRange { get; }
            string DisplayName { get; }
            string PlayerId { get; }
            string PartyId { get; }
            EntityHandle MostRecentAttackerHandle { get; }
            bool GodModeEnabled { get; }
            bool HasFirstTimeLoot(string lootTableId);
            bool IsSuspended { get; }
            PointerDownMovementState PointerDownMovementState { get; }
            IReadOnlyList<string> GetFirstTimeLootsRo();
            bool HasEndedTurn { get; }
            bool TryGetActionThatCausedDeath(out string actionDataId, out string abilityDataId, out string statusEffectDataId);
            StatEntryListState.IReadonly StatsRo { get; }
            CombatEncounterEnemyScalingModel ScalingModel { get; }
            int ChunkLayer { get; }
            int GroupSuffixIndex { get; }
            AnalyticsReference.IReadonly AnalyticsReferenceRo { get; }

            byte GetMovementContext();
            bool IsMovementLocked { get; }
            bool IsMovementLockedForReason(UnitMovementLock lockReason);

            int DynamicTargetingIndex { get; }
            bool IsCheater { get; }

            int CurrentAiBehaviorDataIndex { get; }
            int NumTurnsTakenThisCombat { get; }
            bool IsUsingGamepad { get; }
        }

        EntityHandle entityHandle = EntityHandle.InvalidEntity;
        public EntityHandle EntityHandle
        {
            get => entityHandle;
            private set => entityHandle = value;
        }
        EntityHandle combatZoneEntityHandle = EntityHandle.InvalidEntity;
        public EntityHandle CombatZoneEntityHandle
        {
            get => combatZoneEntityHandle;
            private set => combatZoneEntityHandle = value;
        }
        FixVec2 lastWorldPositionInCombat = FixVec2.Zero;
        public FixVec2 LastWorldPositionInCombat
        {
            get => lastWorldPositionInCombat;
            private set => lastWorldPositionInCombat = value;
        }
        Team team = Team.Friendly;
        public Team Team
        {
            get => team;
            private set => team = value;
        }
        public bool IsDead => this.GetFunctionalStat("nJj1wHLS") <= 0;
        Fix targetingRadius = new Fix(0.5f);
        public Fix TargetingRadius
        {
            get => targetingRadius;
            private set => targetingRadius = value;
        }
        Fix movementRadius = new Fix(0.5f);
        public Fix MovementRadius
        {
            get => movementRadius;
            private set => movementRadius = value;
        }
        bool wasSpawnedDuringCombat = false;
        public bool WasSpawnedDuringCombat
        {
            get => wasSpawnedDuringCombat;
            private set => wasSpawnedDuringCombat = value;
        }
        bool hasTriggeredDeathEffects = false;
        public bool HasTriggeredDeathEffects
        {
            get => hasTriggeredDeathEffects;
            private set => hasTriggeredDeathEffects = value;
        }
        int initiative = 10;
        public int Initiative
        {
            get => initiative;
            private set => initiative = value;
        }
        bool invulnerable = false;
        public bool Invulnerable
        {
            get => invulnerable;
            private set => invulnerable = value;
        }
        bool isInBossPhaseTransition = false;
        public bool IsInBossPhaseTransition
        {
            get => isInBossPhaseTransition;
            private set => isInBossPhaseTransition = value;
        }

        bool ignoreMovementRadius = false;
        public bool IgnoreMovementRadius
        {
            get => ignoreMovementRadius;
            set => ignoreMovementRadius = value;
        }

        bool skipsPauseOnAction = false;
        public bool SkipsPauseOnAction
        {
            get => skipsPauseOnAction;
            private set => skipsPauseOnAction = value;
        }
        bool isImmobile = false;
        public bool IsImmobile
        {
            get => isImmobile;
            private set => isImmobile = value;
        }
        bool hasRespawnOrb = false;
        public bool HasRespawnOrb
        {
            get => hasRespawnOrb;
            private set => hasRespawnOrb = value;
        }
        bool isPreSpawned = false;
        public bool IsPreSpawned
        {
            get => isPreSpawned;
            private set => isPreSpawned = value;
        }
        bool isInitialWave = false;
        public bool IsInitialWave
        {
            get => isInitialWave;
            private set => isInitialWave = value;
        }
        bool overrideGlobalPauseOnAction = false;
        public bool OverrideGlobalPauseOnAction
        {
            get => overrideGlobalPauseOnAction;
            private set => overrideGlobalPauseOnAction = value;
        }
        Fix unitPauseOnActionDuration = Fix.Zero;
        public Fix UnitPauseOnActionDuration
        {
            get => unitPauseOnActionDuration;
            private set => unitPauseOnActionDuration = value;
        }
        bool overrideGlobalMovePathVelocity = false;
        public bool OverrideGlobalMovePathVelocity
        {
            get => overrideGlobalMovePathVelocity;
            private set => overrideGlobalMovePathVelocity = value;
        }
        Fix unitMovePathVelocity = Fix.Zero;
        public Fix UnitMovePathVelocity
        {
            get => unitMovePathVelocity;
            private set => unitMovePathVelocity = value;
        }
        Fix attackRange = Fix.Ratio(4, 1);
        public Fix AttackRange
        {
            get => attackRange;
            private set => attackRange = value;
        }
        string displayName = string.Empty;
        public string DisplayName
        {
            get => displayName;
            private set => displayName = value;
        }
        string playerId = string.Empty;
        public string PlayerId
        {
            get => playerId;
            private set => playerId = value;
        }
        string characterId = string.Empty;
        public string CharacterId
        {
            get => characterId;
            private set => characterId = value;
        }
        string partyId = string.Empty;
        public string PartyId
        {
            get => partyId;
            private set => partyId = value;
        }
        string partyLeaderId = string.Empty;
        public string PartyLeaderId
        {
            get => partyLeaderId;
            private set => partyLeaderId = value;
        }
        List<string> partyMembers = new List<string>();
        public IReadOnlyList<string> PartyMembers => partyMembers;
        string currentAIState = string.Empty;
        public string CurrentAIState
        {
            get => currentAIState;
            private set => currentAIState = value;
        }
        EntityHandle mostRecentAttackerHandle = EntityHandle.InvalidEntity;
        public EntityHandle MostRecentAttackerHandle
        {
            get => mostRecentAttackerHandle;
            private set => mostRecentAttackerHandle = value;
        }
        bool godModeEnabled = false;
        public bool GodModeEnabled
        {
            get => godModeEnabled;
            private set => godModeEnabled = value;
        }
        CombatEncounterEnemyScalingModel scalingModel;
        public CombatEncounterEnemyScalingModel ScalingModel => scalingModel;
        int chunkLayer;
        public int ChunkLayer => chunkLayer;
        int groupSuffixIndex = -1;
        public int GroupSuffixIndex => groupSuffixIndex;

        List<string> obtainedFirstTimeLootIds = new List<string>();

        public bool HasFirstTimeLoot(string lootTableId)
        {
            return obtainedFirstTimeLootIds.Contains(lootTableId);
        }

        bool hasEndedTurn;
        public bool HasEndedTurn => hasEndedTurn;
        int currentAiBehaviorDataIndex;
        public int CurrentAiBehaviorDataIndex => currentAiBehaviorDataIndex;

        int numTurnsTakenThisCombat;
        public int NumTurnsTakenThisCombat => numTurnsTakenThisCombat;

        bool isUsingGamepad;
        public bool IsUsingGamepad => isUsingGamepad;

        string actionDataIdThatCausedDeath = string.Empty;
        string abilityDataIdThatCausedDeath = string.Empty;
        string statusEffectDataIdThatCausedDeath = string.Empty;

        public bool TryGetActionThatCausedDeath(out string actionDataId, out string abilityDataId, out string statusEffectDataId)
        {
            bool returnVal = false;

            actionDataId = string.Empty;
            abilityDataId = string.Empty;
            statusEffectDataId = string.Empty;

            if (!string.IsNullOrEmpty(actionDataIdThatCausedDeath))
            {
                actionDataId = actionDataIdThatCausedDeath;
                abilityDataId = abilityDataIdThatCausedDeath;
                statusEffectDataId = statusEffectDataIdThatCausedDeath;
                returnVal = true;
            }
            return returnVal;
        }

        public void SetActionThatCausedDeath(string setActionDataId, string setAbilityDataId, string setStatusEffectDataId)
        {
            if (!string.IsNullOrEmpty(setActionDataId))
            {
                actionDataIdThatCausedDeath = setActionDataId;
                abilityDataIdThatCausedDeath = setAbilityDataId;
                statusEffectDataIdThatCausedDeath = setStatusEffectDataId;
            }
            else
            {
                Log.Assert(LogGroups.Gameplay, string.IsNullOrEmpty(setAbilityDataId), "Expected setAbilityDataId to be null or empty when setActionDataId is null or empty");
                Log.Assert(LogGroups.Gameplay, string.IsNullOrEmpty(setStatusEffectDataId), "Expected setStatusEffectDataId to be null or empty when setActionDataId is null or empty");
            }
        }

        public void ClearActionThatCausedDeath()
        {
            actionDataIdThatCausedDeath = string.Empty;
            abilityDataIdThatCausedDeath = string.Empty;
            statusEffectDataIdThatCausedDeath = string.Empty;
        }

        StatEntryListState stats = new StatEntryListState();

        MissingFrameState missingFrameState = new MissingFrameState();

        int dynamicTargetingIndex;
        public int DynamicTargetingIndex => dynamicTargetingIndex;
        EntityHandle directTargetEntityHandle = EntityHandle.InvalidEntity;
        public EntityHandle DirectTargetEntityHandle => directTargetEntityHandle;

        bool directTargetIsLocked;
        public bool DirectTargetIsLocked => directTargetIsLocked;

        bool isDespawned;

        public bool IsDespawned => isDespawned;

        bool isCheater;
        public bool IsCheater => isCheater;

        AnalyticsReference analyticsReference = new AnalyticsReference();

        public void AddFirstTimeLoot(string lootTableId)
        {
            Log.Assert(LogGroups.Gameplay, !obtainedFirstTimeLootIds.Contains(lootTableId), $"Failed to add first time loot-{nameof(entityHandle)}:{entityHandle}-{nameof(lootTableId)}:{lootTableId}");
            obtainedFirstTimeLootIds.Add(lootTableId);
        }

        public void ClearAllFirstTimeLoot()
        {
            obtainedFirstTimeLootIds.Clear();
        }

        bool isSuspended = false;
        public bool IsSuspended
        {
            get => isSuspended;
            private set => isSuspended = value;
        }
        PointerDownMovementState pointerDownMovementState;
        public PointerDownMovementState PointerDownMovementState
        {
            get => pointerDownMovementState;
            private set => pointerDownMovementState = value;
        }

        public IReadOnlyList<string> GetFirstTimeLootsRo() => obtainedFirstTimeLootIds;

        public void SetCurrentAiBehaviorDataIndex(int setCurrentAIBehaviorDataIndex)
        {
            currentAiBehaviorDataIndex = setCurrentAIBehaviorDataIndex;
        }

        // Copy

        public UnitState CopyTo(UnitState copyTo)
        {
            copyTo.EntityHandle = EntityHandle;
            copyTo.CombatZoneEntityHandle = CombatZoneEntityHandle;
            copyTo.LastWorldPositionInCombat = LastWorldPositionInCombat;
            copyTo.Team = Team;
            copyTo.TargetingRadius = TargetingRadius;
            copyTo.MovementRadius = MovementRadius;
            copyTo.WasSpawnedDuringCombat = WasSpawnedDuringCombat;
            copyTo.HasTriggeredDeathEffects = HasTriggeredDeathEffects;
            copyTo.Initiative = Initiative;
            copyTo.Invulnerable = Invulnerable;
            copyTo.IsInBossPhaseTransition = IsInBossPhaseTransition;
            copyTo.IgnoreMovementRadius = IgnoreMovementRadius;
            copyTo.SkipsPauseOnAction = SkipsPauseOnAction;
            copyTo.IsImmobile = IsImmobile;
            copyTo.HasRespawnOrb = HasRespawnOrb;
            copyTo.IsPreSpawned = IsPreSpawned;
            copyTo.IsInitialWave = IsInitialWave;
            copyTo.OverrideGlobalPauseOnAction = OverrideGlobalPauseOnAction;
            copyTo.UnitPauseOnActionDuration = UnitPauseOnActionDuration;
            copyTo.OverrideGlobalMovePathVelocity = OverrideGlobalMovePathVelocity;
            copyTo.UnitMovePathVelocity = UnitMovePathVelocity;
            copyTo.AttackRange = AttackRange;
            copyTo.DisplayName = DisplayName;
            copyTo.PlayerId = PlayerId;
            copyTo.CharacterId = CharacterId;
            copyTo.PartyId = PartyId;
            copyTo.PartyLeaderId = PartyLeaderId;
            partyMembers.ShallowCopyTo(copyTo.partyMembers);
            copyTo.CurrentAIState = CurrentAIState;
            obtainedFirstTimeLootIds.ShallowCopyTo(copyTo.obtainedFirstTimeLootIds);
            copyTo.hasEndedTurn = hasEndedTurn;
            copyTo.actionDataIdThatCausedDeath = actionDataIdThatCausedDeath;
            copyTo.abilityDataIdThatCausedDeath = abilityDataIdThatCausedDeath;
            copyTo.statusEffectDataIdThatCausedDeath = statusEffectDataIdThatCausedDeath;
            copyTo.dynamicTargetingIndex = dynamicTargetingIndex;
            copyTo.directTargetEntityHandle = directTargetEntityHandle;
            copyTo.directTargetIsLocked = directTargetIsLocked;
            stats.CopyTo(copyTo.stats);
            copyTo.mostRecentAttackerHandle = mostRecentAttackerHandle;
            copyTo.godModeEnabled = godModeEnabled;
            copyTo.isSuspended = isSuspended;
            copyTo.pointerDownMovementState = pointerDownMovementState;
            copyTo.movementContext = movementContext;
            copyTo.movementLocks = movementLocks;
            copyTo.personalRngSeed = personalRngSeed;
            missingFrameState.CopyTo(copyTo.missingFrameState);
            copyTo.scalingModel = scalingModel;
            copyTo.chunkLayer = chunkLayer;
            copyTo.groupSuffixIndex = groupSuffixIndex;
            analyticsReference.CopyTo(copyTo.analyticsReference);
            copyTo.isDespawned = isDespawned;
            copyTo.isCheater = isCheater;
            copyTo.currentAiBehaviorDataIndex = currentAiBehaviorDataIndex;
            copyTo.numTurnsTakenThisCombat = numTurnsTakenThisCombat;
            copyTo.isUsingGamepad = isUsingGamepad;
            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(missingFrameState);
            hash.Advance((int)pointerDownMovementState);
            hash.Advance(GetVerifyHashWithoutInputAndMissingFrameState(hash));
            return hash.hash;
        }

        public int GetVerifyHashWithoutInputAndMissingFrameState(VerifyHash hash)
        {
            hash.Advance(EntityHandle);
            hash.Advance(CombatZoneEntityHandle);
            hash.Advance(LastWorldPositionInCombat);
            hash.Advance((int)Team);
            hash.Advance(TargetingRadius);
            hash.Advance(MovementRadius);
            hash.Advance(WasSpawnedDuringCombat);
            hash.Advance(HasTriggeredDeathEffects);
            hash.Advance(Initiative);
            hash.Advance(Invulnerable);
            hash.Advance(IsInBossPhaseTransition);
            hash.Advance(IgnoreMovementRadius);
            hash.Advance(SkipsPauseOnAction);
            hash.Advance(IsImmobile);
            hash.Advance(HasRespawnOrb);
            hash.Advance(IsPreSpawned);
            hash.Advance(IsInitialWave);
            hash.Advance(OverrideGlobalPauseOnAction);
            hash.Advance(UnitPauseOnActionDuration);
            hash.Advance(OverrideGlobalMovePathVelocity);
            hash.Advance(UnitMovePathVelocity);
            hash.Advance(AttackRange);
            hash.Advance(DisplayName);
            hash.Advance(PlayerId);
            hash.Advance(CharacterId);
            hash.Advance(PartyId);
            hash.Advance(PartyLeaderId);
            hash.AdvanceList(partyMembers);
            hash.Advance(CurrentAIState);
            hash.AdvanceList(obtainedFirstTimeLootIds);
            hash.Advance(hasEndedTurn);
            hash.Advance(actionDataIdThatCausedDeath);
            hash.Advance(abilityDataIdThatCausedDeath);
            hash.Advance(statusEffectDataIdThatCausedDeath);
            hash.Advance(dynamicTargetingIndex);
            hash.Advance(directTargetEntityHandle);
            hash.Advance(directTargetIsLocked);
            hash.Advance(stats);
            hash.Advance(mostRecentAttackerHandle);
            hash.Advance(godModeEnabled);
            hash.Advance(isSuspended);
            hash.Advance((int)movementContext);
            hash.Advance((int)movementLocks);
            hash.Advance(personalRngSeed);
            hash.Advance((int)scalingModel);
            hash.Advance(chunkLayer);
            hash.Advance(groupSuffixIndex);
            hash.Advance(analyticsReference);
            hash.Advance(isDespawned);
            hash.Advance(isCheater);
            hash.Advance(currentAiBehaviorDataIndex);
            hash.Advance(numTurnsTakenThisCombat);
            hash.Advance(isUsingGamepad);
            return hash.hash;
        }

        // FlatBuffer

        public struct FbUnitState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbUnitState GetRootAsFbUnitState(ByteBuffer _bb) { return GetRootAsFbUnitState(_bb, new FbUnitState()); }
            public static FbUnitState GetRootAsFbUnitState(ByteBuffer _bb, FbUnitState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbUnitState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? CombatZoneEntityHandle { get { int o = __p.__offset(6); return o != 0 ? (EntityHandle.FbEntityHandle?)new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.FixVec2.FbFixVec2? LastWorldPositionInCombat { get { int o = __p.__offset(8); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)new FixedPointy.FixVec2.FbFixVec2().__assign(o + __p.bb_pos, __p.bb) : null; } }
            public byte Team { get { int o = __p.__offset(10); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public FixedPointy.Fix.FbFix? TargetingRadius { get { int o = __p.__offset(12); return o != 0 ? (FixedPointy.Fix.FbFix?)new FixedPointy.Fix.FbFix().__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.Fix.FbFix? MovementRadius { get { int o = __p.__offset(14); return o != 0 ? (FixedPointy.Fix.FbFix?)new FixedPointy.Fix.FbFix().__assign(o + __p.bb_pos, __p.bb) : null; } }
            public bool WasSpawnedDuringCombat { get { int o = __p.__offset(16); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool HasTriggeredDeathEffects { get { int o = __p.__offset(18); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public int Initiative { get { int o = __p.__offset(20); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public bool Invulnerable { get { int o = __p.__offset(22); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IsInBossPhaseTransition { get { int o = __p.__offset(24); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IgnoreMovementRadius { get { int o = __p.__offset(26); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool SkipsPauseOnAction { get { int o = __p.__offset(28); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IsImmobile { get { int o = __p.__offset(30); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool HasRespawnOrb { get { int o = __p.__offset(32); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IsPreSpawned { get { int o = __p.__offset(34); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IsInitialWave { get { int o = __p.__offset(36); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool OverrideGlobalPauseOnAction { get { int o = __p.__offset(38); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public FixedPointy.Fix.FbFix? UnitPauseOnActionDuration { get { int o = __p.__offset(40); return o != 0 ? (FixedPointy.Fix.FbFix?)new FixedPointy.Fix.FbFix().__assign(o + __p.bb_pos, __p.bb) : null; } }
            public bool OverrideGlobalMovePathVelocity { get { int o = __p.__offset(42); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public FixedPointy.Fix.FbFix? UnitMovePathVelocity { get { int o = __p.__offset(44); return o != 0 ? (FixedPointy.Fix.FbFix?)new FixedPointy.Fix.FbFix().__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.Fix.FbFix? AttackRange { get { int o = __p.__offset(46); return o != 0 ? (FixedPointy.Fix.FbFix?)new FixedPointy.Fix.FbFix().__assign(o + __p.bb_pos, __p.bb) : null; } }
            public string DisplayName { get { int o = __p.__offset(48); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetDisplayNameBytes() { return __p.__vector_as_span<byte>(48, 1); }
#else
            public ArraySegment<byte>? GetDisplayNameBytes() { return __p.__vector_as_arraysegment(48); }
#endif
            public byte[] GetDisplayNameArray() { return __p.__vector_as_array<byte>(48); }
            public string PlayerId { get { int o = __p.__offset(50); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetPlayerIdBytes() { return __p.__vector_as_span<byte>(50, 1); }
#else
            public ArraySegment<byte>? GetPlayerIdBytes() { return __p.__vector_as_arraysegment(50); }
#endif
            public byte[] GetPlayerIdArray() { return __p.__vector_as_array<byte>(50); }
            public string CharacterId { get { int o = __p.__offset(52); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetCharacterIdBytes() { return __p.__vector_as_span<byte>(52, 1); }
#else
            public ArraySegment<byte>? GetCharacterIdBytes() { return __p.__vector_as_arraysegment(52); }
#endif
            public byte[] GetCharacterIdArray() { return __p.__vector_as_array<byte>(52); }
            public string PartyId { get { int o = __p.__offset(54); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetPartyIdBytes() { return __p.__vector_as_span<byte>(54, 1); }
#else
            public ArraySegment<byte>? GetPartyIdBytes() { return __p.__vector_as_arraysegment(54); }
#endif
            public byte[] GetPartyIdArray() { return __p.__vector_as_array<byte>(54); }
            public string PartyLeaderId { get { int o = __p.__offset(56); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetPartyLeaderIdBytes() { return __p.__vector_as_span<byte>(56, 1); }
#else
            public ArraySegment<byte>? GetPartyLeaderIdBytes() { return __p.__vector_as_arraysegment(56); }
#endif
            public byte[] GetPartyLeaderIdArray() { return __p.__vector_as_array<byte>(56); }
            public string PartyMembers(int j) { int o = __p.__offset(58); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int PartyMembersLength { get { int o = __p.__offset(58); return o != 0 ? __p.__vector_len(o) : 0; } }
            public string ObtainedFirstTimeLootIds(int j) { int o = __p.__offset(60); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int ObtainedFirstTimeLootIdsLength { get { int o = __p.__offset(60); return o != 0 ? __p.__vector_len(o) : 0; } }
            public bool HasEndedTurn { get { int o = __p.__offset(62); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public string ActionDataIdThatCausedDeath { get { int o = __p.__offset(64); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetActionDataIdThatCausedDeathBytes() { return __p.__vector_as_span<byte>(64, 1); }
#else
            public ArraySegment<byte>? GetActionDataIdThatCausedDeathBytes() { return __p.__vector_as_arraysegment(64); }
#endif
            public byte[] GetActionDataIdThatCausedDeathArray() { return __p.__vector_as_array<byte>(64); }
            public string AbilityDataIdThatCausedDeath { get { int o = __p.__offset(66); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetAbilityDataIdThatCausedDeathBytes() { return __p.__vector_as_span<byte>(66, 1); }
#else
            public ArraySegment<byte>? GetAbilityDataIdThatCausedDeathBytes() { return __p.__vector_as_arraysegment(66); }
#endif
            public byte[] GetAbilityDataIdThatCausedDeathArray() { return __p.__vector_as_array<byte>(66); }
            public string StatusEffectDataIdThatCausedDeath { get { int o = __p.__offset(68); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetStatusEffectDataIdThatCausedDeathBytes() { return __p.__vector_as_span<byte>(68, 1); }
#else
            public ArraySegment<byte>? GetStatusEffectDataIdThatCausedDeathBytes() { return __p.__vector_as_arraysegment(68); }
#endif
            public byte[] GetStatusEffectDataIdThatCausedDeathArray() { return __p.__vector_as_array<byte>(68); }
            public int DynamicTargetingIndex { get { int o = __p.__offset(70); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public EntityHandle.FbEntityHandle? DirectTargetEntityHandle { get { int o = __p.__offset(72); return o != 0 ? (EntityHandle.FbEntityHandle?)new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb) : null; } }
            public bool DirectTargetIsLocked { get { int o = __p.__offset(74); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IsDespawned { get { int o = __p.__offset(76); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IsCheater { get { int o = __p.__offset(78); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public StatEntryListState.FbStatEntryListState? Stats { get { int o = __p.__offset(80); return o != 0 ? (StatEntryListState.FbStatEntryListState?)new StatEntryListState.FbStatEntryListState().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
            public EntityHandle.FbEntityHandle? MostRecentAttackerHandle { get { int o = __p.__offset(82); return o != 0 ? (EntityHandle.FbEntityHandle?)new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb) : null; } }
            public bool GodModeEnabled { get { int o = __p.__offset(84); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IsSuspended { get { int o = __p.__offset(86); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public byte PointerDownMovementState { get { int o = __p.__offset(88); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public byte MovementContext { get { int o = __p.__offset(90); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public byte MovementLocks { get { int o = __p.__offset(92); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public int PersonalRngSeed { get { int o = __p.__offset(94); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public MissingFrameState.FbMissingFrameState? MissingFrameState { get { int o = __p.__offset(96); return o != 0 ? (MissingFrameState.FbMissingFrameState?)new MissingFrameState.FbMissingFrameState().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
            public byte ScalingModel { get { int o = __p.__offset(98); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public int ChunkLayer { get { int o = __p.__offset(100); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public int GroupSuffixIndex { get { int o = __p.__offset(102); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public AnalyticsReference.FbAnalyticsReference? AnalyticsReference { get { int o = __p.__offset(104); return o != 0 ? (AnalyticsReference.FbAnalyticsReference?)new AnalyticsReference.FbAnalyticsReference().__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
            public string CurrentAIState { get { int o = __p.__offset(106); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
            public Span<byte> GetCurrentAIStateBytes() { return __p.__vector_as_span<byte>(106, 1); }
#else
            public ArraySegment<byte>? GetCurrentAIStateBytes() { return __p.__vector_as_arraysegment(106); }
#endif
            public byte[] GetCurrentAIStateArray() { return __p.__vector_as_array<byte>(106); }
            public int CurrentAiBehaviorDataIndex { get { int o = __p.__offset(108); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public int NumTurnsTakenThisCombat { get { int o = __p.__offset(110); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public bool IsUsingGamepad { get { int o = __p.__offset(112); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }

            public static Offset<UnitState.FbUnitState> CreateFbUnitState(FlatBufferBuilder builder,
                IFlatBufferContext context,
                EntityHandle entityHandle = default,
                EntityHandle combatZoneEntityHandle = default,
                FixedPointy.FixVec2 lastWorldPositionInCombat = default,
                byte team = 0,
                FixedPointy.Fix targetingRadius = default,
                FixedPointy.Fix movementRadius = default,
                bool wasSpawnedDuringCombat = false,
                bool hasTriggeredDeathEffects = false,
                int initiative = 0,
                bool invulnerable = false,
                bool isInBossPhaseTransition = false,
                bool ignoreMovementRadius = false,
                bool skipsPauseOnAction = false,
                bool isImmobile = false,
                bool hasRespawnOrb = false,
                bool isPreSpawned = false,
                bool isInitialWave = false,
                bool overrideGlobalPauseOnAction = false,
                FixedPointy.Fix unitPauseOnActionDuration = default,
                bool overrideGlobalMovePathVelocity = false,
                FixedPointy.Fix unitMovePathVelocity = default,
                FixedPointy.Fix attackRange = default,
                StringOffset displayNameOffset = default,
                StringOffset playerIdOffset = default,
                StringOffset characterIdOffset = default,
                StringOffset partyIdOffset = default,
                StringOffset partyLeaderIdOffset = default,
                VectorOffset partyMembersOffset = default,
                VectorOffset obtainedFirstTimeLootIdsOffset = default,
                bool hasEndedTurn = false,
                StringOffset actionDataIdThatCausedDeathOffset = default,
                StringOffset abilityDataIdThatCausedDeathOffset = default,
                StringOffset statusEffectDataIdThatCausedDeathOffset = default,
                int dynamicTargetingIndex = 0,
                EntityHandle directTargetEntityHandle = default,
                bool directTargetIsLocked = false,
                bool isDespawned = false,
                bool isCheater = false,
                Offset<StatEntryListState.FbStatEntryListState> statsOffset = default,
                EntityHandle mostRecentAttackerHandle = default,
                bool godModeEnabled = false,
                bool isSuspended = false,
                byte pointerDownMovementState = 0,
                byte movementContext = 0,
                byte movementLocks = 0,
                int personalRngSeed = 0,
                Offset<MissingFrameState.FbMissingFrameState> missingFrameStateOffset = default,
                byte scalingModel = 0,
                int chunkLayer = 0,
                int groupSuffixIndex = 0,
                Offset<AnalyticsReference.FbAnalyticsReference> analyticsReferenceOffset = default,
                StringOffset currentAIStateOffset = default,
                int currentAiBehaviorDataIndex = 0,
                int numTurnsTakenThisCombat = 0,
                bool isUsingGamepad = false)
            {
                builder.StartTable(55);
                UnitState.FbUnitState.AddNumTurnsTakenThisCombat(builder, numTurnsTakenThisCombat);
                UnitState.FbUnitState.AddCurrentAiBehaviorDataIndex(builder, currentAiBehaviorDataIndex);
                UnitState.FbUnitState.AddCurrentAIState(builder, currentAIStateOffset);
                UnitState.FbUnitState.AddAnalyticsReference(builder, analyticsReferenceOffset);
                UnitState.FbUnitState.AddGroupSuffixIndex(builder, groupSuffixIndex);
                UnitState.FbUnitState.AddChunkLayer(builder, chunkLayer);
                UnitState.FbUnitState.AddMissingFrameState(builder, missingFrameStateOffset);
                UnitState.FbUnitState.AddPersonalRngSeed(builder, personalRngSeed);
                UnitState.FbUnitState.AddMostRecentAttackerHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, mostRecentAttackerHandle, context));
                UnitState.FbUnitState.AddStats(builder, statsOffset);
                UnitState.FbUnitState.AddDirectTargetEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, directTargetEntityHandle, context));
                UnitState.FbUnitState.AddDynamicTargetingIndex(builder, dynamicTargetingIndex);
                UnitState.FbUnitState.AddStatusEffectDataIdThatCausedDeath(builder, statusEffectDataIdThatCausedDeathOffset);
                UnitState.FbUnitState.AddAbilityDataIdThatCausedDeath(builder, abilityDataIdThatCausedDeathOffset);
                UnitState.FbUnitState.AddActionDataIdThatCausedDeath(builder, actionDataIdThatCausedDeathOffset);
                UnitState.FbUnitState.AddObtainedFirstTimeLootIds(builder, obtainedFirstTimeLootIdsOffset);
                UnitState.FbUnitState.AddPartyMembers(builder, partyMembersOffset);
                UnitState.FbUnitState.AddPartyLeaderId(builder, partyLeaderIdOffset);
                UnitState.FbUnitState.AddPartyId(builder, partyIdOffset);
                UnitState.FbUnitState.AddCharacterId(builder, characterIdOffset);
                UnitState.FbUnitState.AddPlayerId(builder, playerIdOffset);
                UnitState.FbUnitState.AddDisplayName(builder, displayNameOffset);
                UnitState.FbUnitState.AddAttackRange(builder, FixedPointy.Fix.FbFix.Pack(builder, attackRange, context));
                UnitState.FbUnitState.AddUnitMovePathVelocity(builder, FixedPointy.Fix.FbFix.Pack(builder, unitMovePathVelocity, context));
                UnitState.FbUnitState.AddUnitPauseOnActionDuration(builder, FixedPointy.Fix.FbFix.Pack(builder, unitPauseOnActionDuration, context));
                UnitState.FbUnitState.AddInitiative(builder, initiative);
                UnitState.FbUnitState.AddMovementRadius(builder, FixedPointy.Fix.FbFix.Pack(builder, movementRadius, context));
                UnitState.FbUnitState.AddTargetingRadius(builder, FixedPointy.Fix.FbFix.Pack(builder, targetingRadius, context));
                UnitState.FbUnitState.AddLastWorldPositionInCombat(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, lastWorldPositionInCombat, context));
                UnitState.FbUnitState.AddCombatZoneEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, combatZoneEntityHandle, context));
                UnitState.FbUnitState.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                UnitState.FbUnitState.AddIsUsingGamepad(builder, isUsingGamepad);
                UnitState.FbUnitState.AddScalingModel(builder, scalingModel);
                UnitState.FbUnitState.AddMovementLocks(builder, movementLocks);
                UnitState.FbUnitState.AddMovementContext(builder, movementContext);
                UnitState.FbUnitState.AddPointerDownMovementState(builder, pointerDownMovementState);
                UnitState.FbUnitState.AddIsSuspended(builder, isSuspended);
                UnitState.FbUnitState.AddGodModeEnabled(builder, godModeEnabled);
                UnitState.FbUnitState.AddIsCheater(builder, isCheater);
                UnitState.FbUnitState.AddIsDespawned(builder, isDespawned);
                UnitState.FbUnitState.AddDirectTargetIsLocked(builder, directTargetIsLocked);
                UnitState.FbUnitState.AddHasEndedTurn(builder, hasEndedTurn);
                UnitState.FbUnitState.AddOverrideGlobalMovePathVelocity(builder, overrideGlobalMovePathVelocity);
                UnitState.FbUnitState.AddOverrideGlobalPauseOnAction(builder, overrideGlobalPauseOnAction);
                UnitState.FbUnitState.AddIsInitialWave(builder, isInitialWave);
                UnitState.FbUnitState.AddIsPreSpawned(builder, isPreSpawned);
                UnitState.FbUnitState.AddHasRespawnOrb(builder, hasRespawnOrb);
                UnitState.FbUnitState.AddIsImmobile(builder, isImmobile);
                UnitState.FbUnitState.AddSkipsPauseOnAction(builder, skipsPauseOnAction);
                UnitState.FbUnitState.AddIgnoreMovementRadius(builder, ignoreMovementRadius);
                UnitState.FbUnitState.AddIsInBossPhaseTransition(builder, isInBossPhaseTransition);
                UnitState.FbUnitState.AddInvulnerable(builder, invulnerable);
                UnitState.FbUnitState.AddHasTriggeredDeathEffects(builder, hasTriggeredDeathEffects);
                UnitState.FbUnitState.AddWasSpawnedDuringCombat(builder, wasSpawnedDuringCombat);
                UnitState.FbUnitState.AddTeam(builder, team);
                return UnitState.FbUnitState.EndFbUnitState(builder);
            }

            public static void StartFbUnitState(FlatBufferBuilder builder) { builder.StartTable(55); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddCombatZoneEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> combatZoneEntityHandleOffset) { builder.AddStruct(1, combatZoneEntityHandleOffset.Value, 0); }
            public static void AddLastWorldPositionInCombat(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> lastWorldPositionInCombatOffset) { builder.AddStruct(2, lastWorldPositionInCombatOffset.Value, 0); }
            public static void AddTeam(FlatBufferBuilder builder, byte team) { builder.AddByte(3, team, 0); }
            public static void AddTargetingRadius(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> targetingRadiusOffset) { builder.AddStruct(4, targetingRadiusOffset.Value, 0); }
            public static void AddMovementRadius(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> movementRadiusOffset) { builder.AddStruct(5, movementRadiusOffset.Value, 0); }
            public static void AddWasSpawnedDuringCombat(FlatBufferBuilder builder, bool wasSpawnedDuringCombat) { builder.AddBool(6, wasSpawnedDuringCombat, false); }
            public static void AddHasTriggeredDeathEffects(FlatBufferBuilder builder, bool hasTriggeredDeathEffects) { builder.AddBool(7, hasTriggeredDeathEffects, false); }
            public static void AddInitiative(FlatBufferBuilder builder, int initiative) { builder.AddInt(8, initiative, 0); }
            public static void AddInvulnerable(FlatBufferBuilder builder, bool invulnerable) { builder.AddBool(9, invulnerable, false); }
            public static void AddIsInBossPhaseTransition(FlatBufferBuilder builder, bool isInBossPhaseTransition) { builder.AddBool(10, isInBossPhaseTransition, false); }
            public static void AddIgnoreMovementRadius(FlatBufferBuilder builder, bool ignoreMovementRadius) { builder.AddBool(11, ignoreMovementRadius, false); }
            public static void AddSkipsPauseOnAction(FlatBufferBuilder builder, bool skipsPauseOnAction) { builder.AddBool(12, skipsPauseOnAction, false); }
            public static void AddIsImmobile(FlatBufferBuilder builder, bool isImmobile) { builder.AddBool(13, isImmobile, false); }
            public static void AddHasRespawnOrb(FlatBufferBuilder builder, bool hasRespawnOrb) { builder.AddBool(14, hasRespawnOrb, false); }
            public static void AddIsPreSpawned(FlatBufferBuilder builder, bool isPreSpawned) { builder.AddBool(15, isPreSpawned, false); }
            public static void AddIsInitialWave(FlatBufferBuilder builder, bool isInitialWave) { builder.AddBool(16, isInitialWave, false); }
            public static void AddOverrideGlobalPauseOnAction(FlatBufferBuilder builder, bool overrideGlobalPauseOnAction) { builder.AddBool(17, overrideGlobalPauseOnAction, false); }
            public static void AddUnitPauseOnActionDuration(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> unitPauseOnActionDurationOffset) { builder.AddStruct(18, unitPauseOnActionDurationOffset.Value, 0); }
            public static void AddOverrideGlobalMovePathVelocity(FlatBufferBuilder builder, bool overrideGlobalMovePathVelocity) { builder.AddBool(19, overrideGlobalMovePathVelocity, false); }
            public static void AddUnitMovePathVelocity(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> unitMovePathVelocityOffset) { builder.AddStruct(20, unitMovePathVelocityOffset.Value, 0); }
            public static void AddAttackRange(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> attackRangeOffset) { builder.AddStruct(21, attackRangeOffset.Value, 0); }
            public static void AddDisplayName(FlatBufferBuilder builder, StringOffset displayNameOffset) { builder.AddOffset(22, displayNameOffset.Value, 0); }
            public static void AddPlayerId(FlatBufferBuilder builder, StringOffset playerIdOffset) { builder.AddOffset(23, playerIdOffset.Value, 0); }
            public static void AddCharacterId(FlatBufferBuilder builder, StringOffset characterIdOffset) { builder.AddOffset(24, characterIdOffset.Value, 0); }
            public static void AddPartyId(FlatBufferBuilder builder, StringOffset partyIdOffset) { builder.AddOffset(25, partyIdOffset.Value, 0); }
            public static void AddPartyLeaderId(FlatBufferBuilder builder, StringOffset partyLeaderIdOffset) { builder.AddOffset(26, partyLeaderIdOffset.Value, 0); }
            public static void AddPartyMembers(FlatBufferBuilder builder, VectorOffset partyMembersOffset) { builder.AddOffset(27, partyMembersOffset.Value, 0); }
            public static VectorOffset CreatePartyMembersVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreatePartyMembersVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartPartyMembersVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddObtainedFirstTimeLootIds(FlatBufferBuilder builder, VectorOffset obtainedFirstTimeLootIdsOffset) { builder.AddOffset(28, obtainedFirstTimeLootIdsOffset.Value, 0); }
            public static VectorOffset CreateObtainedFirstTimeLootIdsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateObtainedFirstTimeLootIdsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartObtainedFirstTimeLootIdsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddHasEndedTurn(FlatBufferBuilder builder, bool hasEndedTurn) { builder.AddBool(29, hasEndedTurn, false); }
            public static void AddActionDataIdThatCausedDeath(FlatBufferBuilder builder, StringOffset actionDataIdThatCausedDeathOffset) { builder.AddOffset(30, actionDataIdThatCausedDeathOffset.Value, 0); }
            public static void AddAbilityDataIdThatCausedDeath(FlatBufferBuilder builder, StringOffset abilityDataIdThatCausedDeathOffset) { builder.AddOffset(31, abilityDataIdThatCausedDeathOffset.Value, 0); }
            public static void AddStatusEffectDataIdThatCausedDeath(FlatBufferBuilder builder, StringOffset statusEffectDataIdThatCausedDeathOffset) { builder.AddOffset(32, statusEffectDataIdThatCausedDeathOffset.Value, 0); }
            public static void AddDynamicTargetingIndex(FlatBufferBuilder builder, int dynamicTargetingIndex) { builder.AddInt(33, dynamicTargetingIndex, 0); }
            public static void AddDirectTargetEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> directTargetEntityHandleOffset) { builder.AddStruct(34, directTargetEntityHandleOffset.Value, 0); }
            public static void AddDirectTargetIsLocked(FlatBufferBuilder builder, bool directTargetIsLocked) { builder.AddBool(35, directTargetIsLocked, false); }
            public static void AddIsDespawned(FlatBufferBuilder builder, bool isDespawned) { builder.AddBool(36, isDespawned, false); }
            public static void AddIsCheater(FlatBufferBuilder builder, bool isCheater) { builder.AddBool(37, isCheater, false); }
            public static void AddStats(FlatBufferBuilder builder, Offset<StatEntryListState.FbStatEntryListState> statsOffset) { builder.AddOffset(38, statsOffset.Value, 0); }
            public static void AddMostRecentAttackerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> mostRecentAttackerHandleOffset) { builder.AddStruct(39, mostRecentAttackerHandleOffset.Value, 0); }
            public static void AddGodModeEnabled(FlatBufferBuilder builder, bool godModeEnabled) { builder.AddBool(40, godModeEnabled, false); }
            public static void AddIsSuspended(FlatBufferBuilder builder, bool isSuspended) { builder.AddBool(41, isSuspended, false); }
            public static void AddPointerDownMovementState(FlatBufferBuilder builder, byte pointerDownMovementState) { builder.AddByte(42, pointerDownMovementState, 0); }
            public static void AddMovementContext(FlatBufferBuilder builder, byte movementContext) { builder.AddByte(43, movementContext, 0); }
            public static void AddMovementLocks(FlatBufferBuilder builder, byte movementLocks) { builder.AddByte(44, movementLocks, 0); }
            public static void AddPersonalRngSeed(FlatBufferBuilder builder, int personalRngSeed) { builder.AddInt(45, personalRngSeed, 0); }
            public static void AddMissingFrameState(FlatBufferBuilder builder, Offset<MissingFrameState.FbMissingFrameState> missingFrameStateOffset) { builder.AddOffset(46, missingFrameStateOffset.Value, 0); }
            public static void AddScalingModel(FlatBufferBuilder builder, byte scalingModel) { builder.AddByte(47, scalingModel, 0); }
            public static void AddChunkLayer(FlatBufferBuilder builder, int chunkLayer) { builder.AddInt(48, chunkLayer, 0); }
            public static void AddGroupSuffixIndex(FlatBufferBuilder builder, int groupSuffixIndex) { builder.AddInt(49, groupSuffixIndex, 0); }
            public static void AddAnalyticsReference(FlatBufferBuilder builder, Offset<AnalyticsReference.FbAnalyticsReference> analyticsReferenceOffset) { builder.AddOffset(50, analyticsReferenceOffset.Value, 0); }
            public static void AddCurrentAIState(FlatBufferBuilder builder, StringOffset currentAIStateOffset) { builder.AddOffset(51, currentAIStateOffset.Value, 0); }
            public static void AddCurrentAiBehaviorDataIndex(FlatBufferBuilder builder, int currentAiBehaviorDataIndex) { builder.AddInt(52, currentAiBehaviorDataIndex, 0); }
            public static void AddNumTurnsTakenThisCombat(FlatBufferBuilder builder, int numTurnsTakenThisCombat) { builder.AddInt(53, numTurnsTakenThisCombat, 0); }
            public static void AddIsUsingGamepad(FlatBufferBuilder builder, bool isUsingGamepad) { builder.AddBool(54, isUsingGamepad, false); }
            public static Offset<UnitState.FbUnitState> EndFbUnitState(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<UnitState.FbUnitState>(o);
            }

            public UnitState UnPack()
            {
                UnitState _o = new UnitState();
                return UnPackTo(_o);
            }

            public UnitState UnPackTo(UnitState _o)
            {
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(EntityHandle);
                _o.combatZoneEntityHandle = this.CombatZoneEntityHandle.HasValue ? this.CombatZoneEntityHandle.Value.UnPack() : default(EntityHandle);
                _o.lastWorldPositionInCombat = this.LastWorldPositionInCombat.HasValue ? this.LastWorldPositionInCombat.Value.UnPack() : default(FixedPointy.FixVec2);
                _o.team = (Team)this.Team;
                _o.targetingRadius = this.TargetingRadius.HasValue ? this.TargetingRadius.Value.UnPack() : default(FixedPointy.Fix);
                _o.movementRadius = this.MovementRadius.HasValue ? this.MovementRadius.Value.UnPack() : default(FixedPointy.Fix);
                _o.wasSpawnedDuringCombat = this.WasSpawnedDuringCombat;
                _o.hasTriggeredDeathEffects = this.HasTriggeredDeathEffects;
                _o.initiative = this.Initiative;
                _o.invulnerable = this.Invulnerable;
                _o.isInBossPhaseTransition = this.IsInBossPhaseTransition;
                _o.ignoreMovementRadius = this.IgnoreMovementRadius;
                _o.skipsPauseOnAction = this.SkipsPauseOnAction;
                _o.isImmobile = this.IsImmobile;
                _o.hasRespawnOrb = this.HasRespawnOrb;
                _o.isPreSpawned = this.IsPreSpawned;
                _o.isInitialWave = this.IsInitialWave;
                _o.overrideGlobalPauseOnAction = this.OverrideGlobalPauseOnAction;
                _o.unitPauseOnActionDuration = this.UnitPauseOnActionDuration.HasValue ? this.UnitPauseOnActionDuration.Value.UnPack() : default(FixedPointy.Fix);
                _o.overrideGlobalMovePathVelocity = this.OverrideGlobalMovePathVelocity;
                _o.unitMovePathVelocity = this.UnitMovePathVelocity.HasValue ? this.UnitMovePathVelocity.Value.UnPack() : default(FixedPointy.Fix);
                _o.attackRange = this.AttackRange.HasValue ? this.AttackRange.Value.UnPack() : default(FixedPointy.Fix);
                _o.displayName = this.DisplayName;
                _o.playerId = this.PlayerId;
                _o.characterId = this.CharacterId;
                _o.partyId = this.PartyId;
                _o.partyLeaderId = this.PartyLeaderId;
                _o.partyMembers = new System.Collections.Generic.List<string>();
                for (var _j = 0; _j < this.PartyMembersLength; ++_j) { _o.partyMembers.Add(this.PartyMembers(_j)); }
                _o.obtainedFirstTimeLootIds = new System.Collections.Generic.List<string>();
                for (var _j = 0; _j < this.ObtainedFirstTimeLootIdsLength; ++_j) { _o.obtainedFirstTimeLootIds.Add(this.ObtainedFirstTimeLootIds(_j)); }
                _o.hasEndedTurn = this.HasEndedTurn;
                _o.actionDataIdThatCausedDeath = this.ActionDataIdThatCausedDeath;
                _o.abilityDataIdThatCausedDeath = this.AbilityDataIdThatCausedDeath;
                _o.statusEffectDataIdThatCausedDeath = this.StatusEffectDataIdThatCausedDeath;
                _o.dynamicTargetingIndex = this.DynamicTargetingIndex;
                _o.directTargetEntityHandle = this.DirectTargetEntityHandle.HasValue ? this.DirectTargetEntityHandle.Value.UnPack() : default(EntityHandle);
                _o.directTargetIsLocked = this.DirectTargetIsLocked;
                _o.isDespawned = this.IsDespawned;
                _o.isCheater = this.IsCheater;
                _o.stats = this.Stats.HasValue ? this.Stats.Value.UnPack() : null;
                _o.mostRecentAttackerHandle = this.MostRecentAttackerHandle.HasValue ? this.MostRecentAttackerHandle.Value.UnPack() : default(EntityHandle);
                _o.godModeEnabled = this.GodModeEnabled;
                _o.isSuspended = this.IsSuspended;
                _o.pointerDownMovementState = (PointerDownMovementState)this.PointerDownMovementState;
                _o.movementContext = this.MovementContext;
                _o.movementLocks = (UnitMovementLock)this.MovementLocks;
                _o.personalRngSeed = this.PersonalRngSeed;
                _o.missingFrameState = this.MissingFrameState.HasValue ? this.MissingFrameState.Value.UnPack() : null;
                _o.scalingModel = (CombatEncounterEnemyScalingModel)this.ScalingModel;
                _o.chunkLayer = this.ChunkLayer;
                _o.groupSuffixIndex = this.GroupSuffixIndex;
                _o.analyticsReference = this.AnalyticsReference.HasValue ? this.AnalyticsReference.Value.UnPack() : null;
                _o.currentAIState = this.CurrentAIState;
                _o.currentAiBehaviorDataIndex = this.CurrentAiBehaviorDataIndex;
                _o.numTurnsTakenThisCombat = this.NumTurnsTakenThisCombat;
                _o.isUsingGamepad = this.IsUsingGamepad;
                return _o;
            }
            public static Offset<UnitState.FbUnitState> Pack(FlatBufferBuilder builder, UnitState _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<UnitState.FbUnitState>);
                var _displayName = _o.displayName == null ? default(StringOffset) : builder.CreateString(_o.displayName);
                var _playerId = _o.playerId == null ? default(StringOffset) : builder.CreateString(_o.playerId);
                var _characterId = _o.characterId == null ? default(StringOffset) : builder.CreateString(_o.characterId);
                var _partyId = _o.partyId == null ? default(StringOffset) : builder.CreateString(_o.partyId);
                var _partyLeaderId = _o.partyLeaderId == null ? default(StringOffset) : builder.CreateString(_o.partyLeaderId);
                var _partyMembers = default(VectorOffset);
                if (_o.partyMembers != null) {
                    var __partyMembers = new StringOffset[_o.partyMembers.Count];
                    for (var _j = 0; _j < __partyMembers.Length; ++_j) { __partyMembers[_j] = builder.CreateString(_o.partyMembers[_j]); }
                    _partyMembers = UnitState.FbUnitState.CreatePartyMembersVector(builder, context, __partyMembers);
                }
                var _obtainedFirstTimeLootIds = default(VectorOffset);
                if (_o.obtainedFirstTimeLootIds != null) {
                    var __obtainedFirstTimeLootIds = new StringOffset[_o.obtainedFirstTimeLootIds.Count];
                    for (var _j = 0; _j < __obtainedFirstTimeLootIds.Length; ++_j) { __obtainedFirstTimeLootIds[_j] = builder.CreateString(_o.obtainedFirstTimeLootIds[_j]); }
                    _obtainedFirstTimeLootIds = UnitState.FbUnitState.CreateObtainedFirstTimeLootIdsVector(builder, context, __obtainedFirstTimeLootIds);
                }
                var _actionDataIdThatCausedDeath = _o.actionDataIdThatCausedDeath == null ? default(StringOffset) : builder.CreateString(_o.actionDataIdThatCausedDeath);
                var _abilityDataIdThatCausedDeath = _o.abilityDataIdThatCausedDeath == null ? default(StringOffset) : builder.CreateString(_o.abilityDataIdThatCausedDeath);
                var _statusEffectDataIdThatCausedDeath = _o.statusEffectDataIdThatCausedDeath == null ? default(StringOffset) : builder.CreateString(_o.statusEffectDataIdThatCausedDeath);
                var _stats = _o.stats == null ? default(Offset<StatEntryListState.FbStatEntryListState>) : StatEntryListState.FbStatEntryListState.Pack(builder, _o.stats, context);
                var _missingFrameState = _o.missingFrameState == null ? default(Offset<MissingFrameState.FbMissingFrameState>) : LansaLix.Ares.MissingFrameState.FbMissingFrameState.Pack(builder, _o.missingFrameState, context);
                var _analyticsReference = _o.analyticsReference == null ? default(Offset<AnalyticsReference.FbAnalyticsReference>) : LansaLix.Ares.AnalyticsReference.FbAnalyticsReference.Pack(builder, _o.analyticsReference, context);
                var _currentAIState = _o.currentAIState == null ? default(StringOffset) : builder.CreateString(_o.currentAIState);
                return CreateFbUnitState(
                  builder,
                  context,
                  _o.entityHandle,
                  _o.combatZoneEntityHandle,
                  _o.lastWorldPositionInCombat,
                  (byte)_o.team,
                  _o.targetingRadius,
                  _o.movementRadius,
                  _o.wasSpawnedDuringCombat,
                  _o.hasTriggeredDeathEffects,
                  _o.initiative,
                  _o.invulnerable,
                  _o.isInBossPhaseTransition,
                  _o.ignoreMovementRadius,
                  _o.skipsPauseOnAction,
                  _o.isImmobile,
                  _o.hasRespawnOrb,
                  _o.isPreSpawned,
                  _o.isInitialWave,
                  _o.overrideGlobalPauseOnAction,
                  _o.unitPauseOnActionDuration,
                  _o.overrideGlobalMovePathVelocity,
                  _o.unitMovePathVelocity,
                  _o.attackRange,
                  _displayName,
                  _playerId,
                  _characterId,
                  _partyId,
                  _partyLeaderId,
                  _partyMembers,
                  _obtainedFirstTimeLootIds,
                  _o.hasEndedTurn,
                  _actionDataIdThatCausedDeath,
                  _abilityDataIdThatCausedDeath,
                  _statusEffectDataIdThatCausedDeath,
                  _o.dynamicTargetingIndex,
                  _o.directTargetEntityHandle,
                  _o.directTargetIsLocked,
                  _o.isDespawned,
                  _o.isCheater,
                  _stats,
                  _o.mostRecentAttackerHandle,
                  _o.godModeEnabled,
                  _o.isSuspended,
                  (byte)_o.pointerDownMovementState,
                  _o.movementContext,
                  (byte)_o.movementLocks,
                  _o.personalRngSeed,
                  _missingFrameState,
                  (byte)_o.scalingModel,
                  _o.chunkLayer,
                  _o.groupSuffixIndex,
                  _analyticsReference,
                  _currentAIState,
                  _o.currentAiBehaviorDataIndex,
                  _o.numTurnsTakenThisCombat,
                  _o.isUsingGamepad);
            }
        }

        // Actions

        public void SetEntityHandle(EntityHandle setEntityHandle)
        {
            EntityHandle = setEntityHandle;
        }

        public void SetCombatZoneEntityHandle(EntityHandle setCombatZoneHandle)
        {
            combatZoneEntityHandle = setCombatZoneHandle;
        }

        public void SetLastWorldPositionInCombat(FixVec2 setLastWorldPositionInCombat)
        {
            lastWorldPositionInCombat = setLastWorldPositionInCombat;
        }

        byte movementContext;
        public const int NumBitsToRepresentMovementContext = 3;
        public byte GetMovementContext()
        {
            return movementContext;
        }
        public void IncrementMovementContext()
        {
            movementContext++;
            if (movementContext >= (1 << NumBitsToRepresentMovementContext))
            {
                movementContext = 0;
            }
        }

        UnitMovementLock movementLocks;

        public void AddMovementLock(UnitMovementLock lockReason) => movementLocks |= lockReason;
        public void ClearMovementLock(UnitMovementLock lockReason) => movementLocks = (UnitMovementLock)((byte)movementLocks & ~(byte)lockReason);
        public void ClearAllMovementLocks() => movementLocks = UnitMovementLock.None;
        public bool IsMovementLockedForReason(UnitMovementLock lockReason) => (movementLocks & lockReason) != 0;
        public bool IsMovementLocked => (byte)movementLocks != 0;


        int personalRngSeed;

        public void InitializePersonalRngSeed(int setPersonalRngSeed) => personalRngSeed = setPersonalRngSeed;

        public int IncrementPersonalRngSeed()
        {
            personalRngSeed++;
            return personalRngSeed;
        }

        public void SetTeam(Team team)
        {
            Team = team;
        }

        public void SetTargetingRadius(Fix targetingRadius)
        {
            TargetingRadius = targetingRadius;
        }

        public void SetMovementRadius(Fix movementRadius)
        {
            MovementRadius = movementRadius;
        }

        public void SetWasSpawnedDuringCombat(bool setWasSpawnedDuringCombat)
        {
            WasSpawnedDuringCombat = setWasSpawnedDuringCombat;
        }

        public void SetHasTriggeredDeathEffects(bool setHasTriggeredDeathEffects)
        {
            HasTriggeredDeathEffects = setHasTriggeredDeathEffects;
        }

        public void SetInitiative(int setInitiative)
        {
            Initiative = setInitiative;
        }

        public void SetInvulnerable(bool setInvulnerable)
        {
            Invulnerable = setInvulnerable;
        }

        public void SetIsInBossPhaseTransition(bool setIsInBossPhaseTransition)
        {
            isInBossPhaseTransition = setIsInBossPhaseTransition;
        }

        public void SetIgnoreMovementRadius(bool setIsEnemyInPhaseTransition)
        {
            ignoreMovementRadius = setIsEnemyInPhaseTransition;
        }

        public void SetSkipsPauseOnAction(bool setSkipsPauseOnAction)
        {
            SkipsPauseOnAction = setSkipsPauseOnAction;
        }

        public void SetIsImmobile(bool setIsImmobile)
        {
            IsImmobile = setIsImmobile;
        }

        public void SetHasRespawnOrb(bool set)
        {
            HasRespawnOrb = set;
        }

        public void SetIsPreSpawned(bool setIsPreSpawned)
        {
            IsPreSpawned = setIsPreSpawned;
        }

        public void SetIsInitialWave(bool setIsInitialWave)
        {
            IsInitialWave = setIsInitialWave;
        }

        public void SetOverrideGlobalPauseOnAction(bool setOverrideGlobalPauseOnAction)
        {
            OverrideGlobalPauseOnAction = setOverrideGlobalPauseOnAction;
        }

        public void SetUnitPauseOnActionDuration(Fix setUnitPauseOnActionDuration)
        {
            unitPauseOnActionDuration = setUnitPauseOnActionDuration;
        }

        public void SetOverrideGlobalMovePathVelocity(bool setOverrideGlobalMovePathVelocity)
        {
            OverrideGlobalMovePathVelocity = setOverrideGlobalMovePathVelocity;
        }

        public void SetUnitMovePathVelocity(Fix setUnitMovePathVelocity)
        {
            unitMovePathVelocity = setUnitMovePathVelocity;
        }

        public void SetDisplayName(string setDisplayName)
        {
            DisplayName = setDisplayName;
        }

        public void SetPlayerIdCharacterId(string setPlayerId, string setCharacterId)
        {
            playerId = setPlayerId;
            characterId = setCharacterId;
        }

        public void SetPartyInformation(string setPartyId, string setPartyLeaderId, List<string> setPartyMembers)
        {
            partyId = setPartyId;
            partyLeaderId = setPartyLeaderId;
            partyMembers.Clear();
            partyMembers.AddRange(setPartyMembers);
        }

        public void SetCurrentAIState(string setCurrentAIState)
        {
            CurrentAIState = setCurrentAIState;
        }

        public void GetMissingFrameState(MissingFrameState missingFrameStateOut)
        {
            missingFrameState.CopyTo(missingFrameStateOut);
        }

        public void SetMissingFrameState(MissingFrameState setMissingFrameState)
        {
            setMissingFrameState.CopyTo(missingFrameState);
        }

        public void SetInitialStats(StatEntryListData setStatDatas, bool includeCoreStats)
        {
            foreach (var statEntryData in setStatDatas.StatEntries)
            {
                if (includeCoreStats || !statEntryData.StatData.IsCoreStat())
                {
                    SetStat(statEntryData.StatData.Guid, statEntryData.Value);
                }
            }
        }

        public void ClearStats(bool includeCoreStats)
        {
            stats.Clear(includeCoreStats);
        }

        public void SetStat(string statDataGuid, int value)
        {
            stats.SetStat(statDataGuid, value);
        }

        public int GetFunctionalStat(string statDataGuid)
        {
            var value = stats.GetStat(statDataGuid);
            if (StatDataGuids.TryGetStatMinMax(statDataGuid, out var statMinMax))
            {
                return Math.Clamp(value, statMinMax.Min, statMinMax.Max);
            }
            else
            {
                return value;
            }
        }

        public int GetRawStat(string statDataGuid)
        {
            return stats.GetStat(statDataGuid);
        }

        public StatEntryListState.IReadonly StatsRo => stats;
        public AnalyticsReference.IReadonly AnalyticsReferenceRo => analyticsReference;

        public void SetMostRecentAttackerHandle(EntityHandle setMostRecentAttackerHandle)
        {
            mostRecentAttackerHandle = setMostRecentAttackerHandle;
        }

        public void SetGodModeEnabled(bool setGodModeEnabled)
        {
            godModeEnabled = setGodModeEnabled;
        }

        public void SetIsSuspended(bool setIsSuspended)
        {
            isSuspended = setIsSuspended;
        }

        public void SetPointerDownMovementState(PointerDownMovementState setPointerDownMovementState)
        {
            pointerDownMovementState = setPointerDownMovementState;
        }

        public void SetScalingModel(CombatEncounterEnemyScalingModel setScalingModel)
        {
            scalingModel = setScalingModel;
        }
        public void SetChunkLayer(int setChunkLayer)
        {
            chunkLayer = setChunkLayer;
        }
        public void SetGroupSuffixIndex(int setGroupSuffixIndex)
        {
            groupSuffixIndex = setGroupSuffixIndex;
        }

        public void SetAnalyticsReferenceLevelSavedDuration(long seconds)
        {
            analyticsReference.SetLevelSavedDuration(seconds);
        }

        public void SetAnalyticsReferenceLevelRunningStart(long seconds)
        {
            analyticsReference.SetLevelRunningStart(seconds);
        }

        public void ClearAnalyticsReferenceLevelRunningStartTime()
        {
            analyticsReference.ClearLevelRunningStart();
        }

        public void SetHasEndedTurnState(bool setHasEndedTurn)
        {
            hasEndedTurn = setHasEndedTurn;
        }

        public void SetDynamicTargetingIndex(int setDynamicTargetingIndex)
        {
            dynamicTargetingIndex = setDynamicTargetingIndex;
        }

        public void SetDirectTargetEntityHandle(EntityHandle setDirectTargetEntityHandle)
        {
            directTargetEntityHandle = setDirectTargetEntityHandle;
        }

        public void SetDirectTargetIsLocked(bool setDirectTargetIsLocked)
        {
            directTargetIsLocked = setDirectTargetIsLocked;
        }

        public void SetIsDespawned(bool setIsDespawned)
        {
            isDespawned = setIsDespawned;
        }

        public void SetIsCheater(bool setIsCheater)
        {
            isCheater = setIsCheater;
        }

        public void SetNumTurnsTakenThisCombat(int setNumTurnsTakenThisCombat)
        {
            numTurnsTakenThisCombat = setNumTurnsTakenThisCombat;
        }

        public void SetIsUsingGamepad(bool setIsUsingGamepad)
        {
            isUsingGamepad = setIsUsingGamepad;
        }
    }
}
