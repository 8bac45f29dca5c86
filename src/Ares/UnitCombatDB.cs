/*
 * Holds per-unit combat state for the world state, keyed by EntityHandle, along with party-wide
 * counters: life points, action count, corruption, health lost, damage dealt this turn and the
 * battle start time. Each unit's data lives in a UnitState in the unitStates list, and a handle
 * cache built from that list serves most lookups. Nearly every per-unit accessor goes through
 * FindUnit by way of SetUnitProperty or GetUnitProperty, which log when a handle is missing and
 * fall back to a default value. A unit must be added with RegisterEntity before any per-unit
 * setter takes effect. CopyTo, the verify-hash methods and the nested FlatBuffers struct each walk
 * the same set of fields, so a new field has to be added to all of them to be copied, hashed and
 * serialized.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;

namespace LansaLix.Ares {
  /// <summary>
  /// Implements the world-state system interfaces and its own IReadonly view, so code holding only
  /// IReadonly gets the query half while most setters stay on the concrete class.
  /// </summary>
  public class UnitCombatDB : IWorldStateSystem, IWorldStateSystemReadonly, UnitCombatDB.IReadonly {

    /// <summary>
    /// Read-only view handed to code that should only query units; GetVerifyHash comes in through
    /// IVerifyHash. It still exposes SetBossIsInPhaseTransition and SetDynamicTargetingIndex, so a
    /// holder of this view can change those two per-unit values.
    /// </summary>
    public interface IReadonly : IVerifyHash {
      bool             GetHasEntity(EntityHandle id);
      int              GetMaxPlayerCount();
      int              GetLifePoints();
      int              GetActionCount();
      int              GetCorruption();
      int              GetCombatHealthLost();
      int              GetNumUnits();
      EntityHandle     GetCombatZoneEntityHandle(EntityHandle entHandle);
      int              GetFunctionalStat(EntityHandle entHandle, string statDataGuid);
      int              GetRawStat(EntityHandle entHandle, string statDataGuid);
      Team             GetTeam(EntityHandle entHandle);
      /// <summary>
      /// The extra IReadonly argument is passed on to UnitCombatDBHelper to compute maxHp, so
      /// callers choose which view that value is read from; expectToFind false silences the
      /// missing-unit log.
      /// </summary>
      bool             TryGetHpEnergyShield(EntityHandle unitHandle, out HpEnergyShield hpEnergyShield, UnitCombatDB.IReadonly unitCombatDbRo, bool expectToFind = true);
      bool             GetIsDead(EntityHandle entHandle);
      bool             GetIsNearDeath(EntityHandle entityHandle);
      bool             IsPermanentlyDead(EntityHandle entHandle);
      bool             TryGetHasActionThatCausedDeath(EntityHandle unitHandle, out bool value);
      bool             TryGetActionThatCausedDeath(EntityHandle unitHandle, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, out ActionData actionData, out AbilityData abilityData, out StatusEffectData statusEffectData);
      Fix              GetTargetingRadius(EntityHandle unitHandle);
      Fix              GetMovementRadius(EntityHandle unitHandle);
      IEnumerable<EntityHandle> GetUnitsOnTeam(Team team);
      IEnumerable<EntityHandle> GetUnitsInParty(string partyId);
      bool GetIsBoss(EntityHandle entHandle);
      bool GetIsVillain(EntityHandle entHandle);
      bool GetWasSpawnedDuringCombat(EntityHandle entHandle);
      int              GetInitiative(EntityHandle entHandle);
      bool             GetInvulnerable(EntityHandle entHandle);
      bool             GetIsInBossPhaseTransition(EntityHandle entityHandle);
      void             SetBossIsInPhaseTransition(EntityHandle entityHandle, bool setIsInBossPhaseTransition);
      bool             GetSkipsPauseOnAction(EntityHandle entHandle);
      bool             GetIsImmobile(EntityHandle entHandle);
      bool             HasRespawnOrb(EntityHandle entHandle);
      bool             IsPreSpawned(EntityHandle entHandle);
      bool             GetIsInitialWave(EntityHandle entHandle);
      bool             GetOverrideGlobalPauseOnAction(EntityHandle entHandle);
      Fix              GetUnitPauseOnActionDuration(EntityHandle entHandle);
      bool             GetOverrideGlobalMovePathVelocity(EntityHandle entHandle);
      Fix              GetUnitMovePathVelocity(EntityHandle entHandle);
      Fix              GetAttackRange(EntityHandle entHandle);
      bool             TryGetUnitStateRo(EntityHandle entHandle, out UnitState.IReadonly unitFound);
      string           GetDisplayName(EntityHandle entHandle);
      FixVec2          GetLastWorldPositionInCombat(EntityHandle entHandle);
      EntityHandle     GetEntityHandleByPlayerId(string playerId);
      EntityHandle     GetEntityHandleByPlayerIdCharacterId(string playerId, string characterId);
      string           GetPlayerIdByDisplayName(string displayName);
      bool             HasFirstTimeLoot(EntityHandle entId, string lootTableId);
      IReadOnlyList<string> GetFirstTimeLootsRo(EntityHandle entHandle);
      string           GetPlayerId(EntityHandle entHandle);
      string           GetCharacterId(EntityHandle entHandle);
      string           GetCurrentAIState(EntityHandle unitHandle);
      EntityHandle     GetMostRecentAttackerHandle(EntityHandle entHandle);
      bool             GetGodModeEnabled(EntityHandle entHandle);
      IEnumerable<EntityHandle> GetUnits();
      bool             TryGetStatsRo(EntityHandle entHandle, out StatEntryListState.IReadonly realStatsRo);
      /// <summary>
      /// Team.None means any team; dead and pre-spawned units are left out unless the matching flag
      /// asks for them.
      /// </summary>
      IEnumerable<EntityHandle> GetUnitsInCombatZone(EntityHandle combatZoneEntHandle, Team team = Team.None, bool includingDead = false, bool includingPreSpawned = false);
      IEnumerable<EntityHandle> GetUnitsInCombatZoneIncludingDead(EntityHandle combatZoneEntHandle, Team team = Team.None);
      int              GetNumFriendlyPlayersInCombatZone(EntityHandle combatZoneEntHandle);
      /// <summary>
      /// The world state and asset library are needed only to exclude units that BlightHelper
      /// reports as ground gunk.
      /// </summary>
      int              GetNumEnemyUnitsInCombatZone(EntityHandle combatZoneEntHandle, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, bool includingDead = false, bool includingPrespawned = false);
      bool             GetIsUnitSuspended(EntityHandle entHandle);
      PointerDownMovementState GetPointerDownMovementState(EntityHandle entHandle);
      CombatEncounterEnemyScalingModel GetScalingModel(EntityHandle entHandle);
      int              GetChunkLayer(EntityHandle entHandle);
      int              GetGroupSuffixIndex(EntityHandle entHandle);
      long             GetAnalyticsLevelSavedDurationSeconds(EntityHandle entHandle);
      bool             IsAnalyticsLevelRunningStartResetRequired(EntityHandle entHandle);
      long             GetAnalyticsSecondsSinceLevelRunningStartTime(EntityHandle entHandle);
      bool             GetHasEndedTurnState(EntityHandle entHandle);
      byte             GetMovementContext(EntityHandle entHandle, bool expectToFind = true);
      bool             GetIsMovementLocked(EntityHandle entHandle, bool expectToFind = true);
      bool             GetIsMovementLockedForReason(EntityHandle entHandle, UnitMovementLock lockReason, bool expectToFind = true);
      string           GetPartyId(EntityHandle entHandle);
      string           GetPartyLeaderId(EntityHandle entHandle);
      IReadOnlyList<string> GetPartyMembers(EntityHandle entHandle);
      bool             IsPartyLeader(EntityHandle entHandle);
      int              GetDynamicTargetingIndex(EntityHandle entityHandle);
      void             SetDynamicTargetingIndex(EntityHandle entityHandle, int setDynamicTargetingRadius);
      int              GetScaledStunResist(EntityHandle entityHandle, GlobalGameData globalGameData, WorldGenerationDB.IReadonly worldGenerationDbRo);
      int              GetDamageDealtToEnemiesThisTurn();
      EntityHandle     GetDirectTargetEntityHandle(EntityHandle entityHandle);
      bool             GetDirectTargetIsLocked(EntityHandle entityHandle);
      bool             GetIsDespawned(EntityHandle entityHandle);
      bool             IsCheater(EntityHandle entityHandle);
      IReadOnlyList<PlayerHpState> GetPlayerHpEnergyShieldAtStartOfCombat();
      int              GetAllPlayerHealthLostDeltaFromCombatStart(List<EntityHandle> playersAtCombatEnd, WorldState worldState);
      int              GetCurrentAIBehaviorIndex(EntityHandle entityHandle);
      int              GetNumTurnsTakenThisCombat(EntityHandle entityHandle);
      bool             GetIsUsingGamepad(EntityHandle entityHandle);
      
      /// <summary>
      /// Variant of the verify hash in which each unit contributes its own reduced hash, leaving
      /// out input and missing-frame state, while the party-wide fields are hashed as usual.
      /// </summary>
      int              GetVerifyHashWithoutInputAndMissingFrameState(VerifyHash hash);

    }

    /// <summary>
    /// The party-wide values below are plain numbers set or accumulated by callers; each is copied
    /// in CopyTo, hashed in GetVerifyHashWithoutUnitStates and serialized by FbUnitCombatDB, so a
    /// new one must be added to all three places.
    /// </summary>
    private int maxPlayerCount;
    private int lifePoints;
    private int actionCount;
    private int corruption;
    private int combatHealthLost;
    /// <summary>
    /// Running total for the current turn, cleared only through ResetDamageDealtToEnemiesThisTurn;
    /// AddDamageDealtToEnemiesThisTurn adds whatever it is given without checking sign.
    /// </summary>
    private int damageDealtToEnemiesThisTurn;
    
    /// <summary>
    /// Unix time in seconds; zero means no battle timer is running, and
    /// GetSecondsSinceBattleStartTime returns 0 in that case.
    /// </summary>
    private long battleStartTimeSeconds;

    /// <summary>
    /// Handle-to-UnitState lookup built over unitStates. It is not part of copied world state, so
    /// CopyTo and UnPackTo clear it and InitCache can refill it from the list.
    /// </summary>
    [WsNotCopied]
    private EntityHandleCache<UnitState> unitStatesCache;

    /// <summary>
    /// Owns every registered unit in registration order; removing one keeps the order of the rest.
    /// Entries are added and removed together with unitStatesCache, which must stay in step with
    /// this list.
    /// </summary>
    private List<UnitState>                     unitStates                 = new List<UnitState>();

    // Extra lives a party has for every player on the party
    private List<UnitExtraLivesState>           unitExtraLivesStates       = new List<UnitExtraLivesState>();

    /// <summary>
    /// Snapshot of each player's hp taken by SetPlayerHpAtCombatStart and compared against later by
    /// GetAllPlayerHealthLostDeltaFromCombatStart.
    /// </summary>
    private List<PlayerHpState>                 playerHpAtStartOfCombat    = new List<PlayerHpState>();

    /// <summary>
    /// Hands InitCache to the cache as its fill callback; InitCache adds every unit in unitStates,
    /// so the cache can be rebuilt from the list after being cleared.
    /// </summary>
    public UnitCombatDB() {
      unitStatesCache         = new EntityHandleCache<UnitState>(InitCache);
    }
    
    /// <summary>
    /// Copies every field of this database into copyTo and returns it, so the call can be chained.
    /// The three lists go through a CopyTo helper on the list type; the cache itself is never
    /// copied.
    /// </summary>
    public UnitCombatDB CopyTo(UnitCombatDB copyTo) {
      // Cleared before the lists are copied so copyTo holds no handle entries from its earlier
      // contents.
      copyTo.unitStatesCache.Clear();

      unitStates.CopyTo(copyTo.unitStates);
      copyTo.maxPlayerCount = this.maxPlayerCount;
      copyTo.lifePoints = this.lifePoints;
      unitExtraLivesStates.CopyTo(copyTo.unitExtraLivesStates);
      copyTo.actionCount = this.actionCount;
      copyTo.corruption = this.corruption;
      copyTo.combatHealthLost = this.combatHealthLost;
      copyTo.damageDealtToEnemiesThisTurn = this.damageDealtToEnemiesThisTurn;
      copyTo.battleStartTimeSeconds = this.battleStartTimeSeconds;
      playerHpAtStartOfCombat.CopyTo(copyTo.playerHpAtStartOfCombat);
      
      return copyTo;
    }

    /// <summary>
    /// Folds the unit list and then the party-wide fields into hash. The order of Advance calls
    /// determines the value, so reordering them or inserting a field changes every hash computed
    /// afterwards. GetVerifyHashWithoutUnitStates advances the same hash object, and its return
    /// value is then advanced in once more.
    /// </summary>
    public int GetVerifyHash(VerifyHash hash) {
      hash.AdvanceList(unitStates);
      hash.Advance(GetVerifyHashWithoutUnitStates(hash));
      return hash.hash;
    }

    /// <summary>
    /// Keeps the same order as GetVerifyHash, but each unit contributes its reduced hash instead of
    /// AdvanceList over the full unit list. Two states that differ only in per-unit input or
    /// missing-frame state therefore give the same value.
    /// </summary>
    public int GetVerifyHashWithoutInputAndMissingFrameState(VerifyHash hash) {
      foreach (var unitState in unitStates) {
        hash.Advance(unitState.GetVerifyHashWithoutInputAndMissingFrameState(hash));
      }
      hash.Advance(GetVerifyHashWithoutUnitStates(hash));
      return hash.hash;
    }
    
    /// <summary>
    /// Hashes only the party-wide fields, in a fixed order that both GetVerifyHash and
    /// GetVerifyHashWithoutInputAndMissingFrameState depend on.
    /// </summary>
    public int GetVerifyHashWithoutUnitStates(VerifyHash hash) {
      hash.Advance(maxPlayerCount);
      hash.Advance(lifePoints);
      hash.AdvanceList(unitExtraLivesStates);
      hash.Advance(actionCount);
      hash.Advance(corruption);
      hash.Advance(combatHealthLost);
      hash.Advance(damageDealtToEnemiesThisTurn);
      hash.Advance(battleStartTimeSeconds);
      hash.AdvanceList(playerHpAtStartOfCombat);
      return hash.hash;
    }

    /// <summary>
    /// Fill callback for unitStatesCache that adds each unit under its handle. RegisterEntity's
    /// assert is what guards against two units sharing a handle.
    /// </summary>
    private void InitCache() {
      foreach(var unitState in unitStates) {
        unitStatesCache.Add(unitState.EntityHandle, unitState);
      }
    }

    #region Entity Registration
    
    /// <summary>
    /// Creates an empty UnitState for the handle and adds it to both the list and the cache, so it
    /// can be found at once. A handle that is already registered trips the assert.
    /// </summary>
    public void RegisterEntity(EntityHandle entHandle) {
      Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle), "");
      var unitState = new UnitState();
      unitState.SetEntityHandle(entHandle);
      unitStates.Add(unitState);
      unitStatesCache.Add(unitState.EntityHandle, unitState);
    }
    
    /// <summary>
    /// Removes the unit from both the list and the cache. An unknown handle is ignored without a
    /// log because FindUnit is called with expectToFind false. Removal from the list is linear in
    /// the number of units.
    /// </summary>
    public void UnregisterEntity(EntityHandle entHandle) {
      var unitState = FindUnit(entHandle, false);
      if (unitState != null) {
        unitStates.Remove(unitState);
        unitStatesCache.Remove(unitState.EntityHandle);
      }
    }

    /// <summary>
    /// A presence check that never logs, since FindUnit is told not to expect the unit.
    /// </summary>
    public bool GetHasEntity(EntityHandle entHandle) {
      return FindUnit(entHandle, false) != null;
    }
    
    #endregion
    
    #region Raw Setters / Getters
    public void SetMaxPlayerCount(int setMaxPlayerCount) {
      maxPlayerCount = setMaxPlayerCount;
    }

    public int GetMaxPlayerCount() {
      return maxPlayerCount;
    }

    public void SetLifePoints(int setLifePoints) {
      lifePoints = setLifePoints;
    }

    public int GetLifePoints() {
      return lifePoints;
    }

    /// <summary>
    /// Records extra lives for one unit. A second call for the same handle logs an error and keeps
    /// the first value, so this method cannot change a value once it is set.
    /// </summary>
    public void AddUnitExtraLives(EntityHandle unitHandle, int value) {
      bool valid = true;
      foreach (UnitExtraLivesState extraUnitState in unitExtraLivesStates) {
        if (extraUnitState.UnitHandle == unitHandle) {
          Log.Error(LogGroups.Gameplay, $"Unit extra lives was added to UnitCombatDB twice: {unitHandle}");
          valid = false;
          break;
        }
      }
      if (valid) {
        unitExtraLivesStates.Add(new UnitExtraLivesState().Init(unitHandle, value));
      }
    }

    /// <summary>
    /// Sums the extra lives of every recorded unit and returns 0 when there are none. Example:
    /// entries of 1 and 2 give 3.
    /// </summary>
    public int GetPartyExtraLives() {
      int livesCount = 0;
      foreach (UnitExtraLivesState extraUnitState in unitExtraLivesStates) {
        livesCount += extraUnitState.ExtraLivesValue;
      }
      return livesCount;
    }

    public void IncrementActionCount() {
      actionCount++;
    }

    public int GetActionCount() {
      return actionCount;
    }

    public void SetCorruption(int setCorruption) {
      corruption = setCorruption;
    }

    public int GetCorruption() {
      return corruption;
    }

    public void ResetCombatHealthLost() {
      combatHealthLost = 0;
    }
    
    public void AddCombatHealthLost(int amount) {
      combatHealthLost += amount;
    }

    public int GetCombatHealthLost() {
      return combatHealthLost;
    }

    public void ResetDamageDealtToEnemiesThisTurn() {
      damageDealtToEnemiesThisTurn = 0;
    }
    
    public void AddDamageDealtToEnemiesThisTurn(int amount) {
      damageDealtToEnemiesThisTurn += amount;
    }
    
    public int GetDamageDealtToEnemiesThisTurn() {
      return damageDealtToEnemiesThisTurn;
    }

    public void SetBattleStartTime(long startTimeSeconds) {
      battleStartTimeSeconds = startTimeSeconds;
    }

    /// <summary>
    /// Elapsed seconds from battleStartTimeSeconds to now on ReplaySystem's clock, or 0 while no
    /// start time is set. Example: start 1000 and now 1250 gives 250.
    /// </summary>
    public long GetSecondsSinceBattleStartTime() {
      return battleStartTimeSeconds != 0L ? ReplaySystem.SystemTime.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - battleStartTimeSeconds : 0;
    }

    /// <summary>
    /// Only positive start times count as active, so zero and negative values both read as
    /// inactive.
    /// </summary>
    public bool IsBattleStartTimeActive() {
      return battleStartTimeSeconds > 0L;
    }

    public void ClearBattleStartTime() {
      battleStartTimeSeconds = 0;
    }
    
    /// <summary>
    /// Carries the elapsed battle time across a reload. The time already spent before the save is
    /// kept, and the start is moved so that the same amount has elapsed at currentTimeSeconds.
    /// Example: start 1000, saved at 1300 and loaded at 5000 gives elapsed 300 and a new start of
    /// 4700. Math.Max stops a save time earlier than the start from producing negative elapsed
    /// time.
    /// </summary>
    public void SetBattleStartTimeFromSaveGame(long saveGameSaveTimeSeconds, long currentTimeSeconds) {
      long elapsedTime = Math.Max(saveGameSaveTimeSeconds - battleStartTimeSeconds, 0);
      battleStartTimeSeconds = currentTimeSeconds - elapsedTime;
    }

    /// <summary>
    /// Returns the live list rather than a copy, so it reflects any later SetPlayerHpAtCombatStart
    /// call.
    /// </summary>
    public IReadOnlyList<PlayerHpState> GetPlayerHpEnergyShieldAtStartOfCombat() {
      return playerHpAtStartOfCombat;
    }

    /// <summary>
    /// Replaces the snapshot with one entry for each listed player that is registered. A missing
    /// player is logged by FindUnit and skipped. Only the hp part of HpEnergyShield is kept.
    /// </summary>
    public void SetPlayerHpAtCombatStart(IReadOnlyList<EntityHandle> playersAtCombatStart) {
      playerHpAtStartOfCombat.Clear();
      foreach (EntityHandle entityHandle in playersAtCombatStart) {
        // Passes this instance as the read-only view, so maxHp is read from the same database.
        if (TryGetHpEnergyShield(entityHandle, out HpEnergyShield field, this)) {
          playerHpAtStartOfCombat.Add(new PlayerHpState(entityHandle, field.hp));
        }
      }
    }

    /// <summary>
    /// Adds up the hp each end-of-combat player lost against their start snapshot, ignoring any
    /// gain. Both the snapshot and the current hp are read through worldState's UnitCombatDB view
    /// rather than through this instance directly. Example: start 50 and end 30 adds 20; start 40
    /// and end 45 adds 0. Players with no snapshot add nothing, and a handle listed twice is
    /// counted twice.
    /// </summary>
    public int GetAllPlayerHealthLostDeltaFromCombatStart(List<EntityHandle> playersAtCombatEnd, WorldState worldState) {
      int totalHealthLostDelta = 0;
      UnitCombatDB.IReadonly combatDBReadonly = worldState.GetUnitCombatDBRo();
      IReadOnlyList<PlayerHpState> hpBeforeCombat = combatDBReadonly.GetPlayerHpEnergyShieldAtStartOfCombat();
      foreach (EntityHandle playerHandle in playersAtCombatEnd) {
        foreach (PlayerHpState playerState in hpBeforeCombat) {
          // The hp read here is the same stat that SetPlayerHpAtCombatStart recorded, so the
          // subtraction compares like values.
          if (playerState.UnitHandle == playerHandle && combatDBReadonly.TryGetHpEnergyShield(playerHandle, out HpEnergyShield hpFieldEnd, combatDBReadonly)) {
            totalHealthLostDelta += Math.Max(playerState.Hp - hpFieldEnd.hp, 0);
          }
        }
      }
      return totalHealthLostDelta;
    }

    #endregion

    #region State Helpers

    /// <summary>
    /// Counts every registered unit, including dead, despawned and pre-spawned ones.
    /// </summary>
    public int GetNumUnits() {
      return unitStates.Count;
    }

    #endregion

    #region Property Helpers

    /// <summary>
    /// Every per-handle lookup goes through the cache, not a list scan. When the handle is not
    /// found it logs an error unless expectToFind is false, and returns null either way.
    /// </summary>
    private UnitState FindUnit(EntityHandle entHandle, bool expectToFind = true) {
      if (unitStatesCache.Get(entHandle) is UnitState cachedUnitState) {
        return cachedUnitState;
      }
      if (expectToFind) {
        Log.Error(LogGroups.Gameplay, $"Could not find {entHandle} in {nameof(UnitCombatDB)}");
      }
      return null;
    }

    /// <summary>
    /// A linear scan that returns the first unit whose player id matches, ignoring case. Null or
    /// empty input returns null without scanning. When several units share a player id, only the
    /// first registered is returned.
    /// </summary>
    private UnitState FindUnitByPlayerId(string playerId) {
      if(!string.IsNullOrEmpty(playerId)) {
        foreach (UnitState unitState in unitStates) {
          if (unitState.PlayerId.Equals(playerId, StringComparison.OrdinalIgnoreCase)) {
            return unitState;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Both ids must be non-empty and both must match, ignoring case; the first match in
    /// registration order wins.
    /// </summary>
    private UnitState FindUnitByPlayerIdCharacterId(string playerId, string characterId) {
      if (!string.IsNullOrEmpty(playerId) && !string.IsNullOrEmpty(characterId)) {
        foreach (UnitState unitState in unitStates) {
          if (unitState.PlayerId.Equals(playerId, StringComparison.OrdinalIgnoreCase) && unitState.CharacterId.Equals(characterId, StringComparison.OrdinalIgnoreCase)) {
            return unitState;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// The same case-insensitive, first-match scan as FindUnitByPlayerId, keyed on display name.
    /// </summary>
    private UnitState FindUnitByDisplayName(string displayName) {
      if (!string.IsNullOrEmpty(displayName)) {
        foreach (UnitState unitState in unitStates) {
          if (unitState.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase)) {
            return unitState;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Shared path for per-unit setters. A missing unit is logged by FindUnit and the setter does
    /// not run, so writes to unregistered handles are dropped.
    /// </summary>
    private void SetUnitProperty(EntityHandle entHandle, Action<UnitState> setter) {
      var unitState = FindUnit(entHandle);
      if (unitState != null) {
        setter(unitState);
      }
    }
    
    /// <summary>
    /// Shared path for per-unit getters. It returns fallback when the unit is missing and logs only
    /// if expectToFind is true, so each getter's fallback is exactly what callers see for unknown
    /// handles.
    /// </summary>
    private T GetUnitProperty<T>(EntityHandle entHandle, Func<UnitState,T> getter, T fallback, bool expectToFind = true) {
      var unitState = FindUnit(entHandle, expectToFind);
      if (unitState != null) {
        return getter(unitState);
      }
      return fallback;
    }
    #endregion

    public void SetCombatZoneEntityHandle(EntityHandle entHandle, EntityHandle combatZoneHandle) {
      SetUnitProperty(entHandle, unit => unit.SetCombatZoneEntityHandle(combatZoneHandle));
    }

    public EntityHandle GetCombatZoneEntityHandle(EntityHandle entHandle) {
      // Returns InvalidEntity for an unknown handle.
      return GetUnitProperty(entHandle, unit => unit.CombatZoneEntityHandle, EntityHandle.InvalidEntity);
    }

    public void SetInitialStats(EntityHandle entHandle, StatEntryListData initialStats, bool includeCoreStats) {
      SetUnitProperty(entHandle, unit => unit.SetInitialStats(initialStats, includeCoreStats));
    }

    public void ClearStats(EntityHandle entHandle, bool includeCoreStats) {
      SetUnitProperty(entHandle, unit => unit.ClearStats(includeCoreStats));
    }

    public void SetLastWorldPositionInCombat(EntityHandle entHandle, FixVec2 setLastWorldPositionInCombat) {
      SetUnitProperty(entHandle, unit => unit.SetLastWorldPositionInCombat(setLastWorldPositionInCombat));
    }

    public FixVec2 GetLastWorldPositionInCombat(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.LastWorldPositionInCombat, FixVec2.Zero);
    }

    public byte GetMovementContext(EntityHandle entHandle, bool expectToFind = true) {
      // A missing unit reads as context 0; pass expectToFind false to query without logging.
      return GetUnitProperty<byte>(entHandle, unit => unit.GetMovementContext(), 0, expectToFind);
    }

    /// <summary>
    /// Advances the unit's movement context counter, which GetMovementContext then reports.
    /// </summary>
    public void IncrementMovementContext(EntityHandle entHandle) {
      SetUnitProperty(entHandle, unit => unit.IncrementMovementContext());
    }

    /// <summary>
    /// Locks are tracked per reason. GetIsMovementLocked and GetIsMovementLockedForReason read
    /// them, and ClearAllMovementLocks drops them all at once.
    /// </summary>
    public void AddMovementLock(EntityHandle entHandle, UnitMovementLock lockReason) {
      SetUnitProperty(entHandle, unit => unit.AddMovementLock(lockReason));
    }
    
    public void ClearMovementLock(EntityHandle entHandle, UnitMovementLock lockReason) {
      SetUnitProperty(entHandle, unit => unit.ClearMovementLock(lockReason));
    }

    public void ClearAllMovementLocks(EntityHandle entHandle) {
      SetUnitProperty(entHandle, unit => unit.ClearAllMovementLocks());
    }

    public bool GetIsMovementLocked(EntityHandle entHandle, bool expectToFind = true) {
      return GetUnitProperty(entHandle, unit => unit.IsMovementLocked, false, expectToFind);
    }

    public bool GetIsMovementLockedForReason(EntityHandle entHandle, UnitMovementLock lockReason, bool expectToFind = true) {
      return GetUnitProperty(entHandle, unit => unit.IsMovementLockedForReason(lockReason), false, expectToFind);
    }

    /// <summary>
    /// Seeds the unit's own random sequence. IncrementPersonalRngSeed then advances it and returns
    /// the value UnitState produces, or 0 for a missing unit.
    /// </summary>
    public void InitializePersonalRngSeed(EntityHandle entHandle, int setPersonalRngSeed) {
      SetUnitProperty(entHandle, unit => unit.InitializePersonalRngSeed(setPersonalRngSeed));
    }
    
    public int IncrementPersonalRngSeed(EntityHandle entHandle, bool expectToFind = true) {
      return GetUnitProperty(entHandle, unit => unit.IncrementPersonalRngSeed(), 0, expectToFind);
    }
    
    /// <summary>
    /// A read-modify-write on the raw stat, not the functional one, so any adjustment
    /// GetFunctionalStat applies is not written back. Example: raw 7 with delta -3 stores 4. For a
    /// missing unit GetRawStat logs and returns 0, and SetUnitProperty then drops the write.
    /// </summary>
    public void ModifyStat(EntityHandle entHandle, string statDataGuid, int delta) {
      int value = GetRawStat(entHandle, statDataGuid) + delta;
      SetUnitProperty(entHandle, unit => unit.SetStat(statDataGuid, value));
    }

    public void SetStat(EntityHandle entHandle, string statDataGuid, int value) {
      SetUnitProperty(entHandle, unit => unit.SetStat(statDataGuid, value));
    }
    
    /// <summary>
    /// A handle value of 0 is looked up without logging and yields 0. One stat id gets special
    /// handling below; every other id is answered by UnitState.GetFunctionalStat.
    /// </summary>
    public int GetFunctionalStat(EntityHandle entHandle, string statDataGuid) {
      bool expectToFind = entHandle.Handle != 0;
      UnitState unitState = FindUnit(entHandle, expectToFind);
      if (unitState == null) {
        return 0;
      }

      // For this id, the raw value is read and clamped to the range from 0 up to the functional
      // value of the second id, when that value is positive. Example: raw 120 with a limit of 100
      // gives 100, and raw -5 gives 0. A limit of 0 or less skips the clamp and falls through to
      // the unit's own functional value.
      if (statDataGuid == "3TCx0XPg") {
        int maxHp = GetFunctionalStat(entHandle, "nEzGDgtv");
        if (maxHp > 0) {
          // Can't have more current hp than max hp.
          return Math.Clamp(GetRawStat(entHandle, "3TCx0XPg"), 0, maxHp);
        }
      }

      return unitState.GetFunctionalStat(statDataGuid);
    }

    /// <summary>
    /// Reads the stored value without any functional adjustment; a missing unit logs and returns 0.
    /// </summary>
    public int GetRawStat(EntityHandle entHandle, string statDataGuid) {
      UnitState unitState = FindUnit(entHandle);
      if (unitState == null) {
        return 0;
      }
      return unitState.GetRawStat(statDataGuid);
    }

    /// <summary>
    /// Fills hp and energy shield from the unit's functional stats, and maxHp from
    /// UnitCombatDBHelper through unitCombatDbRo. Returns false with a default struct when the unit
    /// is not registered. Both stats are read straight from UnitState, so this class's special case
    /// in GetFunctionalStat is not applied to them.
    /// </summary>
    public bool TryGetHpEnergyShield(
        EntityHandle unitHandle,
        out HpEnergyShield hpEnergyShield,
        UnitCombatDB.IReadonly unitCombatDbRo,
        bool expectToFind = true
      ) {
      bool success = false;
      hpEnergyShield           = default;

      UnitState unitState = FindUnit(unitHandle, expectToFind);
      if (unitState != null) {
        hpEnergyShield.hp            = unitState.GetFunctionalStat("nJj1wHLS");
        hpEnergyShield.energyShield  = unitState.GetFunctionalStat("A3xbQ1as");
        hpEnergyShield.maxHp         = UnitCombatDBHelper.GetUnitMaxHealth(unitHandle, unitCombatDbRo);
        success = true;
      }
      return success;
    }

    /// <summary>
    /// An unknown handle reads as not dead.
    /// </summary>
    public bool GetIsDead(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.IsDead, false);
    }

    public bool GetIsNearDeath(EntityHandle entHandle) {
      int maxHp    = GetFunctionalStat(entHandle, "frNtAO1z");
      int currentHp = GetFunctionalStat(entHandle, "nJj1wHLS");
      return maxHp > 0 && currentHp <= maxHp;
    }

    /// <summary>
    /// Reports whether a cause of death is recorded; value mirrors the return value. A missing unit
    /// gives false without logging.
    /// </summary>
    public bool TryGetHasActionThatCausedDeath(EntityHandle unitHandle, out bool value) {
      bool success = false;
      value        = false;
      UnitState unit = FindUnit(unitHandle, false);
      if (unit != null) {
        success = unit.TryGetActionThatCausedDeath(out _, out _, out _);
        value   = success;
      }
      return success;
    }

    /// <summary>
    /// Succeeds only when the unit exists, has a recorded cause, the action guid is non-empty and
    /// the asset library resolves that guid to ActionData. The ability and status-effect guids are
    /// optional: each is looked up on its own, and its out value stays null when it does not
    /// resolve, without changing the result.
    /// </summary>
    public bool TryGetActionThatCausedDeath(
        EntityHandle unitHandle,
        LansaLix.SharedDataLoader.AssetLibrary assetLibrary,
        out ActionData actionData,
        out AbilityData abilityData,
        out StatusEffectData statusEffectData
      ) {
      bool success = false;
      actionData = null;
      abilityData = null;
      statusEffectData = null;
      UnitState unit = FindUnit(unitHandle, false);
      if (unit != null
        && unit.TryGetActionThatCausedDeath(out string actionGuid, out string abilityGuid, out string statusEffectGuid)
        && !string.IsNullOrEmpty(actionGuid)
        && assetLibrary.TryGetData(actionGuid, out actionData, true)
      ) {
        if (assetLibrary.TryGetData(abilityGuid, out AbilityData any, false)) {
          abilityData = any;
        }
        if (assetLibrary.TryGetData(statusEffectGuid, out StatusEffectData effectData, false)) {
          statusEffectData = effectData;
        }
        success = true;
      }
      return success;
    }

    /// <summary>
    /// setActionData is dereferenced, so it must not be null. A null ability or status effect is
    /// stored as an empty string. A missing unit is ignored without a log.
    /// </summary>
    public void SetActionThatCausedDeath(EntityHandle unitHandle, ActionData setActionData, AbilityData setAbilityData, StatusEffectData setStatusEffectData) {
      UnitState unit = FindUnit(unitHandle, false);
      if (unit != null) {
        unit.SetActionThatCausedDeath(setActionData.Guid, setAbilityData?.Guid ?? string.Empty, setStatusEffectData?.Guid ?? string.Empty);
      }
    }

    public void ClearActionThatCausedDeath(EntityHandle unitHandle) {
      UnitState unit = FindUnit(unitHandle, false);
      if (unit != null) {
        unit.ClearActionThatCausedDeath();
      }
    }
    
    /// <summary>
    /// Stored per unit; reads fall back to Fix.Zero for unknown handles.
    /// </summary>
    public void SetTargetingRadius(EntityHandle unitHandle, Fix targetingRadius) {
      SetUnitProperty(unitHandle, unit => unit.SetTargetingRadius(targetingRadius));
    }

    public Fix GetTargetingRadius(EntityHandle unitHandle) {
      return GetUnitProperty(unitHandle, unit => unit.TargetingRadius, Fix.Zero);
    }
    
    public void SetMovementRadius(EntityHandle unitHandle, Fix movementRadius) {
      SetUnitProperty(unitHandle, unit => unit.SetMovementRadius(movementRadius));
    }

    /// <summary>
    /// Returns zero whenever the unit's ignore-movement-radius flag is set, and the stored radius
    /// otherwise. Both reads go through FindUnit, so a missing unit logs twice and yields zero.
    /// </summary>
    public Fix GetMovementRadius(EntityHandle unitHandle) {
      Fix moveRadius = GetUnitProperty(unitHandle, unit => unit.MovementRadius, Fix.Zero);
      return GetUnitProperty(unitHandle, unit => unit.IgnoreMovementRadius, false) ? Fix.Zero : moveRadius;
    }

    public void SetHasTriggeredDeathEffects(EntityHandle entHandle, bool setHasTriggeredDeathEffects) {
      SetUnitProperty(entHandle, unit => unit.SetHasTriggeredDeathEffects(setHasTriggeredDeathEffects));
    }

    public bool GetHasTriggeredDeathEffects(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.HasTriggeredDeathEffects, false);
    }

    public void SetTeam(EntityHandle entHandle, Team team) {
      SetUnitProperty(entHandle, unit => unit.SetTeam(team));
    }

    public Team GetTeam(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.Team, Team.None);
    }

    /// <summary>
    /// Boss and villain status come from stats: a functional value above 0 means true, so 0 or a
    /// negative value means false.
    /// </summary>
    public bool GetIsBoss(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.GetFunctionalStat("IkvTI2Oq") > 0, false);
    }

    public bool GetIsVillain(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.GetFunctionalStat("8WFFkqUP") > 0, false);
    }

    public void SetWasSpawnedDuringCombat(EntityHandle entHandle, bool setSpawnedDuringCombat) {
      SetUnitProperty(entHandle, unit => unit.SetWasSpawnedDuringCombat(setSpawnedDuringCombat));
    }

    public bool GetWasSpawnedDuringCombat(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.WasSpawnedDuringCombat, false);
    }
    
    public void SetInitiative(EntityHandle entHandle, int setInitiative) {
      SetUnitProperty(entHandle, unit => unit.SetInitiative(setInitiative));
    }

    public int GetInitiative(EntityHandle entHandle) {
      // An unknown handle reports an initiative of 10.
      return GetUnitProperty(entHandle, unit => unit.Initiative, 10);
    }

    public void SetInvulnerable(EntityHandle entHandle, bool setInvulnerable) {
      SetUnitProperty(entHandle, unit => unit.SetInvulnerable(setInvulnerable));
    }

    public bool GetInvulnerable(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.Invulnerable, false);
    }

    public bool GetIsInBossPhaseTransition(EntityHandle entityHandle) {
      return GetUnitProperty(entityHandle, unit => unit.IsInBossPhaseTransition, false);
    }

    public void SetBossIsInPhaseTransition(EntityHandle entityHandle, bool setIsInBossPhaseTransition) {
      SetUnitProperty(entityHandle, unit => unit.SetIsInBossPhaseTransition(setIsInBossPhaseTransition));
    }

    /// <summary>
    /// Writes the same flag that GetMovementRadius checks and that GetEnemyIsInPhaseTransition
    /// returns.
    /// </summary>
    public void SetIgnoreMovementRadius(EntityHandle entityHandle, bool setEnemyIsInPhaseTransition) {
      SetUnitProperty(entityHandle, unit => unit.SetIgnoreMovementRadius(setEnemyIsInPhaseTransition));
    }

    /// <summary>
    /// Reads IgnoreMovementRadius, the flag set by SetIgnoreMovementRadius.
    /// </summary>
    public bool GetEnemyIsInPhaseTransition(EntityHandle entityHandle) {
      return GetUnitProperty(entityHandle, unit => unit.IgnoreMovementRadius, false);
    }

    public void SetSkipsPauseOnAction(EntityHandle entHandle, bool setSkipsPauseOnAction) {
      SetUnitProperty(entHandle, unit => unit.SetSkipsPauseOnAction(setSkipsPauseOnAction));
    }

    public bool GetSkipsPauseOnAction(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.SkipsPauseOnAction, false);
    }

    public void SetIsImmobile(EntityHandle entHandle, bool setIsImmobile) {
      SetUnitProperty(entHandle, unit => unit.SetIsImmobile(setIsImmobile));
    }

    public bool GetIsImmobile(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.IsImmobile, false);
    }

    /// <summary>
    /// Together with GetIsDead, this flag decides IsPermanentlyDead.
    /// </summary>
    public void SetHasRespawnOrb(EntityHandle entHandle, bool set) {
      SetUnitProperty(entHandle, unit => unit.SetHasRespawnOrb(set));
    }

    public bool HasRespawnOrb(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.HasRespawnOrb, false);
    }

    public void SetIsPreSpawned(EntityHandle entHandle, bool setIsPreSpawned) {
      SetUnitProperty(entHandle, unit => unit.SetIsPreSpawned(setIsPreSpawned));
    }

    public bool IsPreSpawned(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.IsPreSpawned, false);
    }
    
    public void SetIsInitialWave(EntityHandle entHandle, bool setIsInitialWave) {
      SetUnitProperty(entHandle, unit => unit.SetIsInitialWave(setIsInitialWave));
    }

    public bool GetIsInitialWave(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.IsInitialWave, false);
    }

    public void SetOverrideGlobalPauseOnAction(EntityHandle entHandle, bool setOverrideGlobalPauseOnAction) {
      SetUnitProperty(entHandle, unit => unit.SetOverrideGlobalPauseOnAction(setOverrideGlobalPauseOnAction));
    }

    public bool GetOverrideGlobalPauseOnAction(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.OverrideGlobalPauseOnAction, false);
    }

    public void SetUnitPauseOnActionDuration(EntityHandle entHandle, Fix setUnitPauseOnActionDuration) {
      SetUnitProperty(entHandle, unit => unit.SetUnitPauseOnActionDuration(setUnitPauseOnActionDuration));
    }

    public Fix GetUnitPauseOnActionDuration(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.UnitPauseOnActionDuration, Fix.Zero);
    }

    public void SetOverrideGlobalMovePathVelocity(EntityHandle entHandle, bool setOverrideGlobalMovePathVelocity) {
      SetUnitProperty(entHandle, unit => unit.SetOverrideGlobalMovePathVelocity(setOverrideGlobalMovePathVelocity));
    }

    public bool GetOverrideGlobalMovePathVelocity(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.OverrideGlobalMovePathVelocity, false);
    }

    public void SetUnitMovePathVelocity(EntityHandle entHandle, Fix setUnitMovePathVelocity) {
      SetUnitProperty(entHandle, unit => unit.SetUnitMovePathVelocity(setUnitMovePathVelocity));
    }

    public Fix GetUnitMovePathVelocity(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.UnitMovePathVelocity, Fix.Zero);
    }

    public Fix GetAttackRange(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.AttackRange, Fix.Zero);
    }

    public void SetDisplayName(EntityHandle entHandle, string name) {
      SetUnitProperty(entHandle, unit => unit.SetDisplayName(name));
    }

    public string GetDisplayName(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.DisplayName, string.Empty);
    }

    public void SetCurrentAIState(EntityHandle unitHandle, string name) {
      SetUnitProperty(unitHandle, unit => unit.SetCurrentAIState(name));
    }

    public string GetCurrentAIState(EntityHandle unitHandle) {
      return GetUnitProperty(unitHandle, unit => unit.CurrentAIState, string.Empty);
    }

    public EntityHandle GetEntityHandleByPlayerId(string playerId) {
      // Returns InvalidEntity when no unit has that player id, or when the id is null or empty.
      return FindUnitByPlayerId(playerId)?.EntityHandle ?? EntityHandle.InvalidEntity;
    }

    public EntityHandle GetEntityHandleByPlayerIdCharacterId(string playerId, string characterId) {
      return FindUnitByPlayerIdCharacterId(playerId, characterId)?.EntityHandle ?? EntityHandle.InvalidEntity;
    }

    /// <summary>
    /// Returns an empty string when no display name matches.
    /// </summary>
    public string GetPlayerIdByDisplayName(string displayName) {
      return FindUnitByDisplayName(displayName)?.PlayerId ?? string.Empty;
    }

    public void SetPlayerIdCharacterId(EntityHandle entHandle, string playerId, string characterId) {
      SetUnitProperty(entHandle, unit => unit.SetPlayerIdCharacterId(playerId, characterId));
    }

    public string GetPlayerId(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.PlayerId, string.Empty);
    }

    public string GetCharacterId(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.CharacterId, string.Empty);
    }

    public void SetPartyInformation(EntityHandle entHandle, string partyId, string partyLeaderId, List<string> partyMembers) {
      SetUnitProperty(entHandle, unit => unit.SetPartyInformation(partyId, partyLeaderId, partyMembers));
    }
    
    public string GetPartyId(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.PartyId, string.Empty);
    }

    public string GetPartyLeaderId(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.PartyLeaderId, string.Empty);
    }

    public IReadOnlyList<string> GetPartyMembers(EntityHandle entHandle) {
      return GetUnitProperty<IReadOnlyList<string>>(entHandle,unit => unit.PartyMembers, Array.Empty<string>());
    }
    
    /// <summary>
    /// True only when the unit's player id and party leader id are both non-empty and equal,
    /// ignoring case. It does two lookups, so a missing unit logs twice.
    /// </summary>
    public bool IsPartyLeader(EntityHandle entHandle) {
      string entUser = GetUnitProperty(entHandle, unit => unit.PlayerId, string.Empty);
      string leader = GetUnitProperty(entHandle, unit => unit.PartyLeaderId, string.Empty);
      return !string.IsNullOrEmpty(entUser) && !string.IsNullOrEmpty(leader) && entUser.Equals(leader, StringComparison.OrdinalIgnoreCase);
    }   

    /// <summary>
    /// Per-unit set of loot table ids already awarded; an unknown handle reads as not having the
    /// id.
    /// </summary>
    public bool HasFirstTimeLoot(EntityHandle entHandle, string lootTableId) {
      return GetUnitProperty(entHandle, unit => unit.HasFirstTimeLoot(lootTableId), false);
    }

    public void AddFirstTimeLoot(EntityHandle entHandle, string lootTableId) {
      SetUnitProperty(entHandle, unit => unit.AddFirstTimeLoot(lootTableId));
    }

    public void SetMostRecentAttackerHandle(EntityHandle entHandle, EntityHandle mostRecentAttackerHandle) {
      SetUnitProperty(entHandle, unit => unit.SetMostRecentAttackerHandle(mostRecentAttackerHandle));
    }

    public EntityHandle GetMostRecentAttackerHandle(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.MostRecentAttackerHandle, EntityHandle.InvalidEntity);
    }

    public void SetGodModeEnabled(EntityHandle entHandle, bool setGodModeEnabled) {
      SetUnitProperty(entHandle, unit => unit.SetGodModeEnabled(setGodModeEnabled));
    }

    public bool GetGodModeEnabled(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.GodModeEnabled, false);
    }

    public void SetMissingFrameState(EntityHandle entHandle, MissingFrameState setMissingFrameState) {
      SetUnitProperty(entHandle, unit => unit.SetMissingFrameState(setMissingFrameState));
    }

    /// <summary>
    /// Copies the unit's missing-frame state into the caller's object. With a missing unit the
    /// object is left untouched, so callers cannot assume it was written.
    /// </summary>
    public void GetMissingFrameState(EntityHandle entHandle, MissingFrameState setMissingFrameStateOut) {
      if (FindUnit(entHandle) is UnitState unitState) {
        unitState.GetMissingFrameState(setMissingFrameStateOut);
      }
    }
    
    public void SetScalingModel(EntityHandle entHandle, CombatEncounterEnemyScalingModel setScalingModel) {
      SetUnitProperty(entHandle, unit => unit.SetScalingModel(setScalingModel));
    }

    public CombatEncounterEnemyScalingModel GetScalingModel(EntityHandle entHandle) {
      // An unknown handle defaults to GeneralEnemy.
      return GetUnitProperty(entHandle, unit => unit.ScalingModel, CombatEncounterEnemyScalingModel.GeneralEnemy);
    }

    public void SetChunkLayer(EntityHandle entHandle, int setChunkLayer) {
      SetUnitProperty(entHandle, unit => unit.SetChunkLayer(setChunkLayer));
    }

    public int GetChunkLayer(EntityHandle entHandle) {
      // The fallback chunk layer for unknown handles is 1; GetGroupSuffixIndex below falls back to
      // -1.
      return GetUnitProperty(entHandle, unit => unit.ChunkLayer, 1);
    }

    public void SetGroupSuffixIndex(EntityHandle entHandle, int setGroupSuffixIndex) {
      SetUnitProperty(entHandle, unit => unit.SetGroupSuffixIndex(setGroupSuffixIndex));
    }

    public int GetGroupSuffixIndex(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.GroupSuffixIndex, -1);
    }

    public void SetAnalyticsLevelSavedDuration(EntityHandle entHandle, long seconds) {
      SetUnitProperty(entHandle, unit => unit.SetAnalyticsReferenceLevelSavedDuration(seconds));
    }

    public long GetAnalyticsLevelSavedDurationSeconds(EntityHandle entHandle) {
      // Analytics values are read through the unit's read-only analytics reference; a missing unit
      // gives 0 or false.
      return GetUnitProperty(entHandle, unit => unit.AnalyticsReferenceRo.GetLevelSavedDurationSeconds(), 0L);
    }

    public void SetAnalyticsLevelRunningStart(EntityHandle entHandle, long seconds) {
      SetUnitProperty(entHandle, unit => unit.SetAnalyticsReferenceLevelRunningStart(seconds));
    }

    public void ClearAnalyticsLevelRunningStartTime(EntityHandle entHandle) {
      SetUnitProperty(entHandle, unit => unit.ClearAnalyticsReferenceLevelRunningStartTime());
    }

    public bool IsAnalyticsLevelRunningStartResetRequired(EntityHandle entHandle) {
      return GetUnitProperty(entHandle,unit => unit.AnalyticsReferenceRo.IsLevelRunningStartResetRequired(), false);
    }

    public long GetAnalyticsSecondsSinceLevelRunningStartTime(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.AnalyticsReferenceRo.GetSecondsSinceLevelRunningStartTime(), 0L);
    }

    public void SetHasEndedTurnState(EntityHandle entHandle, bool setHasEndedTurn) {
      SetUnitProperty(entHandle, unit => unit.SetHasEndedTurnState(setHasEndedTurn));
    }

    public void SetDynamicTargetingIndex(EntityHandle entHandle, int setDynamicTargetingIndex) {
      SetUnitProperty(entHandle, unit => unit.SetDynamicTargetingIndex(setDynamicTargetingIndex));
    }

    public int GetDynamicTargetingIndex(EntityHandle entityHandle) {
      return GetUnitProperty(entityHandle, unit => unit.DynamicTargetingIndex, -1);
    }
    
    public EntityHandle GetDirectTargetEntityHandle(EntityHandle entityHandle) {
      return GetUnitProperty(entityHandle, unit => unit.DirectTargetEntityHandle, EntityHandle.InvalidEntity);
    }

    public void SetDirectTargetEntityHandle(EntityHandle entHandle, EntityHandle setDirectTargetEntityHandle) {
      SetUnitProperty(entHandle, unit => unit.SetDirectTargetEntityHandle(setDirectTargetEntityHandle));
    }

    public bool GetDirectTargetIsLocked(EntityHandle entityHandle) {
      return GetUnitProperty(entityHandle, unit => unit.DirectTargetIsLocked, false);
    }

    public void SetDirectTargetIsLocked(EntityHandle entityHandle, bool setDirectTargetIsLocked) {
      SetUnitProperty(entityHandle, unit => unit.SetDirectTargetIsLocked(setDirectTargetIsLocked));
    }

    public bool GetIsDespawned(EntityHandle entityHandle) {
      return GetUnitProperty(entityHandle, unit => unit.IsDespawned, false);
    }

    public void SetIsDespawned(EntityHandle entityHandle, bool setDespawned) {
      SetUnitProperty(entityHandle, unit => unit.SetIsDespawned(setDespawned));
    }

    /// <summary>
    /// Queried with expectToFind false, so checking an unregistered handle does not log.
    /// </summary>
    public bool IsCheater(EntityHandle entityHandle) {
      return GetUnitProperty(entityHandle, unit => unit.IsCheater, false, false);
    }

    public void SetIsCheater(EntityHandle entityHandle, bool setCheater) {
      SetUnitProperty(entityHandle, unit => unit.SetIsCheater(setCheater));
    }
    
    public void SetNumTurnsTakenThisCombat(EntityHandle entHandle, int setNumTurnsTakenThisCombat) {
      SetUnitProperty(entHandle, unit => unit.SetNumTurnsTakenThisCombat(setNumTurnsTakenThisCombat));
    }

    public int GetNumTurnsTakenThisCombat(EntityHandle entityHandle) {
      return GetUnitProperty(entityHandle, unit => unit.NumTurnsTakenThisCombat, 0);
    }

    public bool GetIsUsingGamepad(EntityHandle entityHandle) {
      return GetUnitProperty(entityHandle, unit => unit.IsUsingGamepad, false);
    }

    public void SetIsUsingGamepad(EntityHandle entityHandle, bool isUsingGamepad) {
      SetUnitProperty(entityHandle, unit => unit.SetIsUsingGamepad(isUsingGamepad));
    }
    
    public int GetScaledStunResist(EntityHandle entityHandle, GlobalGameData globalGameData, WorldGenerationDB.IReadonly worldGenerationDbRo) {
      return GetFunctionalStat(entityHandle, "XUvtRNhO");
    }

    public bool GetHasEndedTurnState(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.HasEndedTurn, false);
    }

    public int GetCurrentAIBehaviorIndex(EntityHandle entityHandle) {
      return GetUnitProperty(entityHandle, unit => unit.CurrentAiBehaviorDataIndex, 0);
    }

    public void SetCurrentAIBehaviorIndex(EntityHandle entityHandle, int setCurrentAIBehaviorDataIndex) {
      SetUnitProperty(entityHandle, unit => unit.SetCurrentAiBehaviorDataIndex(setCurrentAIBehaviorDataIndex));
    }
    
    /// <summary>
    /// Hands out the unit's live stat list as a read-only view. When the unit is missing it logs an
    /// error and returns false with null.
    /// </summary>
    public bool TryGetStatsRo(EntityHandle entHandle, out StatEntryListState.IReadonly realStatsRo) {
      realStatsRo = null;
      if (FindUnit(entHandle) is UnitState unitState) {
        realStatsRo = unitState.StatsRo;
        return true;
      }
      return false;
    }
    
    /// <summary>
    /// Returns an empty array for a missing unit, so callers can iterate without a null check.
    /// </summary>
    public IReadOnlyList<string> GetFirstTimeLootsRo(EntityHandle entHandle) {
      if (FindUnit(entHandle) is UnitState unitState) {
        return unitState.GetFirstTimeLootsRo();
      }
      return Array.Empty<string>();
    }

    public void ClearAllFirstTimeLoot(EntityHandle entHandle) {
      if (FindUnit(entHandle) is UnitState unitState) {
        unitState.ClearAllFirstTimeLoot();
      }
    }
    
    /// <summary>
    /// A lazy iterator using Enum.HasFlag as team.HasFlag(unit team): a unit matches when all of
    /// its team bits are in the requested team. A unit whose team is the zero value always matches,
    /// because every value contains the zero flag. Requesting a combination of teams returns units
    /// whose single team is any one of them.
    /// </summary>
    public IEnumerable<EntityHandle> GetUnitsOnTeam(Team team) {
      foreach (UnitState unitState in unitStates) {
        if (team.HasFlag(unitState.Team)) {
          yield return unitState.EntityHandle;
        }
      }
    }

    /// <summary>
    /// Matches ignoring case; a null partyId matches no unit. Results are produced lazily.
    /// </summary>
    public IEnumerable<EntityHandle> GetUnitsInParty(string partyId) {
      foreach (UnitState unitState in unitStates) {
        if (unitState.PartyId.Equals(partyId, StringComparison.OrdinalIgnoreCase)) {
          yield return unitState.EntityHandle;
        }
      }
    }
    
    /// <summary>
    /// A lazy iterator whose filters run as the caller enumerates, so registering or unregistering
    /// units during that enumeration makes the List enumerator throw. The dead and pre-spawned
    /// checks each do a cache lookup per unit.
    /// </summary>
    public IEnumerable<EntityHandle> GetUnitsInCombatZone(EntityHandle combatZoneEntHandle, Team team = Team.None, bool includingDead = false, bool includingPreSpawned = false) {
      foreach (UnitState unitState in unitStates) {
        bool correctCombatZone = unitState.CombatZoneEntityHandle == combatZoneEntHandle;
        bool deadOk = includingDead || !GetIsDead(unitState.EntityHandle);
        bool spawnOk = includingPreSpawned || !IsPreSpawned(unitState.EntityHandle);
        // Team.None turns off the team filter; otherwise the test is the same team.HasFlag(unit
        // team) used by GetUnitsOnTeam.
        if (correctCombatZone && deadOk && spawnOk && (team == Team.None || team.HasFlag(unitState.Team))) {
          yield return unitState.EntityHandle;
        }
      }
    }

    /// <summary>
    /// Counts units in the zone whose team includes the Friendly bit, dead and pre-spawned ones
    /// included. The HasFlag direction is the reverse of GetUnitsOnTeam, so a unit whose team is
    /// the zero value is not counted here.
    /// </summary>
    public int GetNumFriendlyPlayersInCombatZone(EntityHandle combatZoneEntHandle) {
      int friendlyPlayers = 0;
      foreach (UnitState unitState in unitStates) {
        if (unitState.CombatZoneEntityHandle == combatZoneEntHandle && unitState.Team.HasFlag(Team.Friendly)) {
          friendlyPlayers++;
        }
      }
      return friendlyPlayers;
    }

    /// <summary>
    /// Counts live, spawned enemy units in the zone, with flags to include dead or pre-spawned
    /// ones. Units that BlightHelper reports as ground gunk are never counted. IsDead and
    /// IsPreSpawned are read straight from UnitState rather than through the handle lookups.
    /// </summary>
    public int GetNumEnemyUnitsInCombatZone(EntityHandle combatZoneEntHandle, WorldState worldState, LansaLix.SharedDataLoader.AssetLibrary assetLibrary, bool includingDead = false, bool includingPrespawned = false) {
      int enemies = 0;
      foreach (UnitState unitState in unitStates(combatZoneEntHandle)) {
        if ((!unitState.IsDead || includingDead)
                && (!unitState.IsPreSpawned || includingPrespawned)
                && !BlightHelper.IsGroundGunk(unitState.EntityHandle, worldState, assetLibrary)
                && unitState.Team.HasFlag(Team.Enemy)) {
          enemies++;
        }
      }
      return enemies;

      // A local iterator that shadows the unitStates field by name. Inside it the field is reached
      // as this.unitStates, and it yields only units in the given zone.
      IEnumerable<UnitState> unitStates(EntityHandle combatZoneEntHandle) {
        foreach (var unitState in this.unitStates) {
          if (unitState.CombatZoneEntityHandle == combatZoneEntHandle) {
            yield return unitState;
          }
        }
      }
    }

    /// <summary>
    /// Includes both dead and pre-spawned units.
    /// </summary>
    public IEnumerable<EntityHandle> GetUnitsInCombatZoneIncludingDead(EntityHandle combatZoneEntHandle, Team team = Team.None) {
      return GetUnitsInCombatZone(combatZoneEntHandle, team, true, true);
    }

    public void SetIsUnitSuspended(EntityHandle entHandle, bool setIsUnitSuspended) {
      SetUnitProperty(entHandle, unit => unit.SetIsSuspended(setIsUnitSuspended));
    }

    public bool GetIsUnitSuspended(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.IsSuspended, false);
    }
    
    public void SetPointerDownMovementState(EntityHandle entHandle, PointerDownMovementState setPointerDownMovementState) {
      SetUnitProperty(entHandle, unit => unit.SetPointerDownMovementState(setPointerDownMovementState));
    }

    public PointerDownMovementState GetPointerDownMovementState(EntityHandle entHandle) {
      return GetUnitProperty(entHandle, unit => unit.PointerDownMovementState, PointerDownMovementState.None);
    }

    /// <summary>
    /// True when the unit is dead and has no respawn orb. An unknown handle is not dead, so it
    /// reads false after logging.
    /// </summary>
    public bool IsPermanentlyDead(EntityHandle entHandle) {
      return GetIsDead(entHandle) && !HasRespawnOrb(entHandle);
    }

    /// <summary>
    /// Scans the list instead of using the cache and never logs. It returns the first unit with the
    /// handle, or false and null when there is none.
    /// </summary>
    public bool TryGetUnitStateRo(EntityHandle entHandle, out UnitState.IReadonly unitFound) {
      unitFound = null;

      foreach (var unitState in unitStates) {
        if (unitState.EntityHandle == entHandle) { 
          unitFound = unitState;
          break;
        }
      }

      return unitFound != null;
    }

    /// <summary>
    /// Yields handles in the order produced by CoreUtilShared.IterateInReverseOrder over the unit
    /// list.
    /// </summary>
    public IEnumerable<EntityHandle> GetUnits() {
      foreach (UnitState.IReadonly unitState in CoreUtilShared.IterateInReverseOrder<UnitState, UnitState.IReadonly>(unitStates)) {
        yield return unitState.EntityHandle;
      }
    }

    /// <summary>
    /// A FlatBuffers view over a serialized UnitCombatDB table with ten fields, plus static
    /// builders and UnPack/Pack to convert to and from the object. Field slot n sits at vtable
    /// offset 4 + 2n, so unit states are slot 0 at offset 4 and player hp at start of combat is
    /// slot 9 at offset 22. Accessors return 0, null or a length of 0 when a field is absent from
    /// the buffer.
    /// </summary>
    public struct FbUnitCombatDB : IFlatbufferObject {
      private Table __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
      public static FbUnitCombatDB GetRootAsFbUnitCombatDB(ByteBuffer _bb) { return GetRootAsFbUnitCombatDB(_bb, new FbUnitCombatDB()); }
      /// <summary>
      /// The buffer starts with a 4-byte offset to the root table, which is read at the current
      /// position and added to it.
      /// </summary>
      public static FbUnitCombatDB GetRootAsFbUnitCombatDB(ByteBuffer _bb, FbUnitCombatDB obj) { return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public FbUnitCombatDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

      /// <summary>
      /// Vector elements are 4-byte offsets to child tables, hence j * 4. j is not range-checked
      /// here, so callers must stay below UnitStatesLength.
      /// </summary>
      public UnitState.FbUnitState? UnitStates(int j) { int o = __p.__offset(4); return o != 0 ? (UnitState.FbUnitState?)(new UnitState.FbUnitState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
      public int UnitStatesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
      public int MaxPlayerCount { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
      public int LifePoints { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
      public UnitExtraLivesState.FbUnitExtraLivesState? UnitExtraLivesStates(int j) { int o = __p.__offset(10); return o != 0 ? (UnitExtraLivesState.FbUnitExtraLivesState?)(new UnitExtraLivesState.FbUnitExtraLivesState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
      public int UnitExtraLivesStatesLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }
      public int ActionCount { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
      public int Corruption { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
      public int CombatHealthLost { get { int o = __p.__offset(16); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
      public int DamageDealtToEnemiesThisTurn { get { int o = __p.__offset(18); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
      /// <summary>
      /// The only 8-byte field; when absent it reads as 0, which UnitCombatDB treats as no battle
      /// start time.
      /// </summary>
      public long BattleStartTimeSeconds { get { int o = __p.__offset(20); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : 0L; } }
      public PlayerHpState.FbPlayerHpState? PlayerHpAtStartOfCombat(int j) { int o = __p.__offset(22); return o != 0 ? (PlayerHpState.FbPlayerHpState?)(new PlayerHpState.FbPlayerHpState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
      public int PlayerHpAtStartOfCombatLength { get { int o = __p.__offset(22); return o != 0 ? __p.__vector_len(o) : 0; } }

      /// <summary>
      /// Builds the whole table in one call. The vectors passed in must already be finished,
      /// because FlatBuffers does not allow building other objects between StartTable and EndTable.
      /// The 8-byte field is added first so the larger value is placed ahead of the 4-byte ones,
      /// which keeps alignment padding down.
      /// </summary>
      public static Offset<FbUnitCombatDB> CreateFbUnitCombatDB(FlatBufferBuilder builder, IFlatBufferContext context,
          VectorOffset unitStatesOffset = default(VectorOffset),
          int maxPlayerCount = 0,
          int lifePoints = 0,
          VectorOffset unitExtraLivesStatesOffset = default(VectorOffset),
          int actionCount = 0,
          int corruption = 0,
          int combatHealthLost = 0,
          int damageDealtToEnemiesThisTurn = 0,
          long battleStartTimeSeconds = 0L,
          VectorOffset playerHpAtStartOfCombatOffset = default(VectorOffset)) {
        // 10 is the field count and must equal the highest slot index plus one.
        builder.StartTable(10);
        FbUnitCombatDB.AddBattleStartTimeSeconds(builder, battleStartTimeSeconds);
        FbUnitCombatDB.AddPlayerHpAtStartOfCombat(builder, playerHpAtStartOfCombatOffset);
        FbUnitCombatDB.AddDamageDealtToEnemiesThisTurn(builder, damageDealtToEnemiesThisTurn);
        FbUnitCombatDB.AddCombatHealthLost(builder, combatHealthLost);
        FbUnitCombatDB.AddCorruption(builder, corruption);
        FbUnitCombatDB.AddActionCount(builder, actionCount);
        FbUnitCombatDB.AddUnitExtraLivesStates(builder, unitExtraLivesStatesOffset);
        FbUnitCombatDB.AddLifePoints(builder, lifePoints);
        FbUnitCombatDB.AddMaxPlayerCount(builder, maxPlayerCount);
        FbUnitCombatDB.AddUnitStates(builder, unitStatesOffset);
        return FbUnitCombatDB.EndFbUnitCombatDB(builder);
      }

      public static void StartFbUnitCombatDB(FlatBufferBuilder builder) { builder.StartTable(10); }
      public static void AddUnitStates(FlatBufferBuilder builder, VectorOffset unitStatesOffset) { builder.AddOffset(0, unitStatesOffset.Value, 0); }
      /// <summary>
      /// FlatBufferBuilder writes back to front, so offsets are added in reverse to leave the
      /// elements in their original order. The Block variant adds the whole array in one call
      /// instead.
      /// </summary>
      public static VectorOffset CreateUnitStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<UnitState.FbUnitState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
      public static VectorOffset CreateUnitStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<UnitState.FbUnitState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
      public static void StartUnitStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
      public static void AddMaxPlayerCount(FlatBufferBuilder builder, int maxPlayerCount) { builder.AddInt(1, maxPlayerCount, 0); }
      public static void AddLifePoints(FlatBufferBuilder builder, int lifePoints) { builder.AddInt(2, lifePoints, 0); }
      public static void AddUnitExtraLivesStates(FlatBufferBuilder builder, VectorOffset unitExtraLivesStatesOffset) { builder.AddOffset(3, unitExtraLivesStatesOffset.Value, 0); }
      /// <summary>
      /// Uses the same reverse-order build as CreateUnitStatesVector.
      /// </summary>
      public static VectorOffset CreateUnitExtraLivesStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<UnitExtraLivesState.FbUnitExtraLivesState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
      public static VectorOffset CreateUnitExtraLivesStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<UnitExtraLivesState.FbUnitExtraLivesState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
      public static void StartUnitExtraLivesStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
      public static void AddActionCount(FlatBufferBuilder builder, int actionCount) { builder.AddInt(4, actionCount, 0); }
      public static void AddCorruption(FlatBufferBuilder builder, int corruption) { builder.AddInt(5, corruption, 0); }
      public static void AddCombatHealthLost(FlatBufferBuilder builder, int combatHealthLost) { builder.AddInt(6, combatHealthLost, 0); }
      public static void AddDamageDealtToEnemiesThisTurn(FlatBufferBuilder builder, int damageDealtToEnemiesThisTurn) { builder.AddInt(7, damageDealtToEnemiesThisTurn, 0); }
      /// <summary>
      /// As with the other Add calls, a value equal to the default is left out of the buffer unless
      /// the builder forces defaults. A reader then gets the default back, so a zero start time
      /// round-trips as 0.
      /// </summary>
      public static void AddBattleStartTimeSeconds(FlatBufferBuilder builder, long battleStartTimeSeconds) { builder.AddLong(8, battleStartTimeSeconds, 0L); }
      public static void AddPlayerHpAtStartOfCombat(FlatBufferBuilder builder, VectorOffset playerHpAtStartOfCombatOffset) { builder.AddOffset(9, playerHpAtStartOfCombatOffset.Value, 0); }
      /// <summary>
      /// Uses the same reverse-order build as CreateUnitStatesVector.
      /// </summary>
      public static VectorOffset CreatePlayerHpAtStartOfCombatVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerHpState.FbPlayerHpState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
      public static VectorOffset CreatePlayerHpAtStartOfCombatVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerHpState.FbPlayerHpState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
      public static void StartPlayerHpAtStartOfCombatVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
      /// <summary>
      /// Finishes the table opened by StartTable(10) and wraps its position as a typed offset, for
      /// use as a root or as a child of another table.
      /// </summary>
      public static Offset<FbUnitCombatDB> EndFbUnitCombatDB(FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new Offset<FbUnitCombatDB>(o);
      }

      /// <summary>
      /// Creates a fresh UnitCombatDB and fills it from the buffer.
      /// </summary>
      public UnitCombatDB UnPack() {
        var _o = new UnitCombatDB();
        return this.UnPackTo(_o);
      }

      /// <summary>
      /// Replaces all three lists with new ones rather than clearing them, and clears the cache so
      /// InitCache can refill it from the new unit list. Absent elements become null entries, which
      /// keeps indices aligned with the buffer.
      /// </summary>
      public UnitCombatDB UnPackTo(UnitCombatDB _o) {
        _o.unitStatesCache.Clear();
        _o.unitStates = new List<UnitState>();
        for (var _j = 0; _j < this.UnitStatesLength; ++_j) { _o.unitStates.Add(this.UnitStates(_j).HasValue ? this.UnitStates(_j).Value.UnPack() : null); }
        _o.maxPlayerCount = this.MaxPlayerCount;
        _o.lifePoints = this.LifePoints;
        _o.unitExtraLivesStates = new List<UnitExtraLivesState>();
        for (var _j = 0; _j < this.UnitExtraLivesStatesLength; ++_j) { _o.unitExtraLivesStates.Add(this.UnitExtraLivesStates(_j).HasValue ? this.UnitExtraLivesStates(_j).Value.UnPack() : null); }
        _o.actionCount = this.ActionCount;
        _o.corruption = this.Corruption;
        _o.combatHealthLost = this.CombatHealthLost;
        _o.damageDealtToEnemiesThisTurn = this.DamageDealtToEnemiesThisTurn;
        _o.battleStartTimeSeconds = this.BattleStartTimeSeconds;
        _o.playerHpAtStartOfCombat = new List<PlayerHpState>();
        for (var _j = 0; _j < this.PlayerHpAtStartOfCombatLength; ++_j) { _o.playerHpAtStartOfCombat.Add(this.PlayerHpAtStartOfCombat(_j).HasValue ? this.PlayerHpAtStartOfCombat(_j).Value.UnPack() : null); }
        return _o;
      }

      /// <summary>
      /// Returns a default offset for a null object. Child tables and vectors are packed first,
      /// each list only when it is non-null, and the parent table is then created from their
      /// offsets. A null list becomes an absent field, which reads back as an empty list after
      /// UnPackTo.
      /// </summary>
      public static Offset<FbUnitCombatDB> Pack(FlatBufferBuilder builder, UnitCombatDB _o, IFlatBufferContext context) {
        if (_o == null) return default(Offset<FbUnitCombatDB>);
        var _unitStates = default(VectorOffset);
        if (_o.unitStates != null) {
          var __unitStates = new Offset<UnitState.FbUnitState>[_o.unitStates.Count];
          for (var _j = 0; _j < __unitStates.Length; ++_j) { __unitStates[_j] = UnitState.FbUnitState.Pack(builder, _o.unitStates[_j], context); }
          _unitStates = CreateUnitStatesVector(builder, context, __unitStates);
        }
        var _unitExtraLivesStates = default(VectorOffset);
        if (_o.unitExtraLivesStates != null) {
          var __unitExtraLivesStates = new Offset<UnitExtraLivesState.FbUnitExtraLivesState>[_o.unitExtraLivesStates.Count];
          for (var _j = 0; _j < __unitExtraLivesStates.Length; ++_j) { __unitExtraLivesStates[_j] = UnitExtraLivesState.FbUnitExtraLivesState.Pack(builder, _o.unitExtraLivesStates[_j], context); }
          _unitExtraLivesStates = CreateUnitExtraLivesStatesVector(builder, context, __unitExtraLivesStates);
        }
        var _playerHpAtStartOfCombat = default(VectorOffset);
        if (_o.playerHpAtStartOfCombat != null) {
          var __playerHpAtStartOfCombat = new Offset<PlayerHpState.FbPlayerHpState>[_o.playerHpAtStartOfCombat.Count];
          for (var _j = 0; _j < __playerHpAtStartOfCombat.Length; ++_j) { __playerHpAtStartOfCombat[_j] = PlayerHpState.FbPlayerHpState.Pack(builder, _o.playerHpAtStartOfCombat[_j], context); }
          _playerHpAtStartOfCombat = CreatePlayerHpAtStartOfCombatVector(builder, context, __playerHpAtStartOfCombat);
        }
        return CreateFbUnitCombatDB(
          builder,
          context,
          _unitStates,
          _o.maxPlayerCount,
          _o.lifePoints,
          _unitExtraLivesStates,
          _o.actionCount,
          _o.corruption,
          _o.combatHealthLost,
          _o.damageDealtToEnemiesThisTurn,
          _o.battleStartTimeSeconds,
          _playerHpAtStartOfCombat);
      }
    }
  }
}
