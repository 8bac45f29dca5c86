/*
 * Decides whether a health orb pickup should appear when an enemy unit is damaged or killed, and
 * later turns those decisions into real pickups. The damage and kill entry points first apply
 * shared eligibility checks, then roll percentage chances from the attacker's stats with an RNG
 * seeded from the attacker's personal seed. A successful roll only records the target's position
 * and combat zone in the HealthOrbDB queue. TriggerSpawnAnyQueuedHealthOrbs must then run to spawn
 * each queued entry, re-checking the per-zone cap and choosing the final spawn point at that time,
 * and it empties the queue afterwards.
 */
using FixedPointy;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares {
    public static class HealthOrbHelper {
        /// <summary>
        /// On damage, a trigger-point spawn takes priority, and the attacker's plain on-hit chance
        /// is rolled only when that path queued nothing, so one hit queues at most one orb.
        /// </summary>
        public static void CheckQueueSpawnHealthOrbOnDamage(EntityHandle attackerUnitHandle, EntityHandle targetUnitHandle, int previousUnitHP, WorldEngine worldEngine, WorldState worldState,
            SharedDataLoader.AssetLibrary assetLibrary) {
            // IncrementPersonalRngSeed is called before any condition check, so it runs even when
            // no orb can spawn; this one RNG is then shared by the trigger-point roll, the on-hit
            // roll and the spawn point search.
            var rng = new RNG(worldState.GetUnitCombatDB().IncrementPersonalRngSeed(attackerUnitHandle, true));
            var healthOrbDb = worldState.GetHealthOrbDB();
            var scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            var healthOrbData = assetLibrary.GetOrLoadGlobalGameData().GetHealthOrbData();
            
            if (!CheckSpawnConditions(targetUnitHandle, healthOrbData.GetPickupData(), scriptableObjectDbRo, unitCombatDbRo, combatZoneDbRo, assetLibrary)) {
                return;
            }

            if (CheckQueueSpawnHealthOrbAtTriggerPoint(
                    attackerUnitHandle,
                    targetUnitHandle,
                    previousUnitHP,
                    assetLibrary, 
                    healthOrbDb,
                    rng,
                    worldEngine, 
                    worldState)) {
                // The target triggered a health orb spawn, so we don't also roll the attacker's regular spawn chance here.
                return;
            }
            
            // Attacker's Health Orb spawn chance
            var attackerHealthOrbSpawnChance = unitCombatDbRo.GetFunctionalStat(attackerUnitHandle, StatDataGuids.ChanceSpawnHealthOrbOnEnemyHit);
            // rng.Range(0, 100) is turned into a whole Fix percentage and compared with the stat;
            // for example a stat of 15 passes only on rolls 0 to 14.
            if (Fix.Ratio(rng.Range(0, 100), 1) < attackerHealthOrbSpawnChance) {
                QueueSpawn(
                    targetUnitHandle, 
                    healthOrbData, 
                    healthOrbDb, 
                    rng, 
                    worldEngine, 
                    worldState);
            }
        }
        
        /// <summary>
        /// Returns true only when a trigger point was crossed, the chance roll passed and
        /// QueueSpawn actually queued an orb; every other outcome returns false, so the caller
        /// falls back to the ordinary on-hit roll.
        /// </summary>
        private static bool CheckQueueSpawnHealthOrbAtTriggerPoint(EntityHandle attackerUnitHandle, EntityHandle targetUnitHandle, int previousUnitHP, SharedDataLoader.AssetLibrary assetLibrary, HealthOrbDB healthOrbDb, RNG rng,
            WorldEngine worldEngine, WorldState worldState) {
            var healthOrbData = assetLibrary.GetOrLoadGlobalGameData().GetHealthOrbData();
            var scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();

            if (!CheckSpawnConditions(targetUnitHandle, healthOrbData.GetPickupData(), scriptableObjectDbRo, unitCombatDbRo, combatZoneDbRo, assetLibrary)) {
                return false;
            }

            // The trigger point count comes from the target's UnitData asset, found through its
            // guid; a missing guid or asset is logged and treated as no trigger.
            if (!scriptableObjectDbRo.TryGetGuid(targetUnitHandle, out var targetUnitNameId, false)) {
                Log.Error(LogGroups.Gameplay, $"Failed to find UnitData Guid for {targetUnitHandle}");
                return false;
            }

            if (!assetLibrary.TryGetData<UnitData>(targetUnitNameId, out var unitData, true)) {
                Log.Error(LogGroups.Gameplay, $"Failed to find UnitData for {targetUnitHandle}");
                return false;
            }

            int numHealthOrbSpawnTriggerPoints = unitData.GetHealthOrbSpawnTriggerPoints();
            // If the target unit has trigger points, then check if it's time to spawn
            if (numHealthOrbSpawnTriggerPoints > 0) {
                var targetCurHp = unitCombatDbRo.GetFunctionalStat(targetUnitHandle, "nJj1wHLS");
                var maxHp = UnitCombatDBHelper.GetUnitMaxHealth(targetUnitHandle, unitCombatDbRo);
                // Max HP is split into numHealthOrbSpawnTriggerPoints + 1 equal sections; with 100
                // max HP and 3 trigger points each section is 25 HP, so the trigger points sit at
                // 25, 50 and 75.
                var trigerPointHp = maxHp / (numHealthOrbSpawnTriggerPoints + 1);

                // These are section indices before and after the hit; going from 60 to 40 HP with
                // 25-HP sections moves from index 2 to index 1, which counts as a crossing.
                var attackPointsCrossed = previousUnitHP / trigerPointHp; // Floor
                var healPointsCrossed = targetCurHp / trigerPointHp; // Floor

                // No health orb checks for heals that go from a low health section, to a higher section without crossing a trigger point,
                // solely so that the unit doesn't jump from section 1 to 3 and trigger anything.
                // Or the trigger point changed like in the case of spider autospawns.
                if ((attackPointsCrossed > numHealthOrbSpawnTriggerPoints && healPointsCrossed == attackPointsCrossed - 1) || attackPointsCrossed <= healPointsCrossed) {
                    return false;
                }

                // Attacker's Health Orb spawn trigger point chance
                var attackerHealthOrbTriggerChance = unitCombatDbRo.GetFunctionalStat(attackerUnitHandle, StatDataGuids.ChanceSpawnHealthOrbOnEnemyTriggerPoint);
                if (Fix.Ratio(rng.Range(0, 100), 1) < attackerHealthOrbTriggerChance) {
                    // We want to return true only if the spawn actually worked.
                    return QueueSpawn(
                        targetUnitHandle, 
                        healthOrbData, 
                        healthOrbDb, 
                        rng, 
                        worldEngine, 
                        worldState);
                }
            }
            // Also the result for units with no trigger points.
            return false;
        }
        
        /// <summary>
        /// On a kill only the attacker's on-kill chance is rolled; there is no trigger-point step.
        /// </summary>
        public static void CheckQueueSpawnHealthOrbOnKill(EntityHandle attackerUnitHandle, EntityHandle targetUnitHandle, WorldEngine worldEngine, WorldState worldState,
            SharedDataLoader.AssetLibrary assetLibrary) {
            var rng = new RNG(worldState.GetUnitCombatDB().IncrementPersonalRngSeed(attackerUnitHandle, true));
            var healthOrbDb = worldState.GetHealthOrbDB();
            var scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var combatZoneDbRo = worldState.GetCombatZoneDBRo();
            var healthOrbData = assetLibrary.GetOrLoadGlobalGameData().GetHealthOrbData();

            if (!CheckSpawnConditions(targetUnitHandle, healthOrbData.GetPickupData(), scriptableObjectDbRo, unitCombatDbRo, combatZoneDbRo, assetLibrary)) {
                return;
            }

            var adjacentSpawnPointChance = unitCombatDbRo.GetFunctionalStat(attackerUnitHandle, StatDataGuids.ChanceSpawnHealthOrbOnEnemyKilled);
            if (Fix.Ratio(rng.Range(0, 100), 1) < adjacentSpawnPointChance) {
                QueueSpawn(
                    targetUnitHandle, 
                    healthOrbData, 
                    healthOrbDb, 
                    rng, 
                    worldEngine, 
                    worldState);
            }
        }
        
        // Forcefully spawn any pending health orbs that have been queued.
        public static void TriggerSpawnAnyQueuedHealthOrbs(WorldState worldState, SharedDataLoader.AssetLibrary assetLibrary, WorldEngine worldEngine, WorldStateChanges worldStateChanges) {
            var healthOrbDb = worldState.GetHealthOrbDB();
            var healthOrbData = assetLibrary.GetOrLoadGlobalGameData().GetHealthOrbData();
            // Each entry is spawned from the position recorded when it was queued, not from the
            // target's current position.
            var healthOrbQueuedSpawns = healthOrbDb.GetHealthOrbQueuedSpawns();
            foreach (var healthOrbQueuedSpawn in healthOrbQueuedSpawns) {
                DoSpawn(
                    healthOrbQueuedSpawn.CreatorUnitHandle,
                    healthOrbQueuedSpawn.TargetPos,
                    healthOrbQueuedSpawn.CombatZoneHandle,
                    healthOrbData, 
                    worldEngine, 
                    worldState, 
                    assetLibrary, 
                    worldStateChanges);
            }
            // The queue is cleared after the loop, so entries that DoSpawn rejected because the
            // zone was at its cap are dropped rather than retried.
            healthOrbDb.ClearQueuedHealthOrbSpawns();
        }
        
        // Check all conditions required to potentially spawn a Health Orb pickup.
        private static bool CheckSpawnConditions(EntityHandle targetUnitHandle, PickupData healthOrbPickupData, ScriptableObjectDB.IReadonly scriptableObjectDbRo, UnitCombatDB.IReadonly unitCombatDbRo,
            CombatZoneDB.IReadonly combatZoneDbRo, SharedDataLoader.AssetLibrary assetLibrary) {
            // Check target isn't a healthOrb
            if (!scriptableObjectDbRo.TryGetGuid(targetUnitHandle, out var targetNameId)) {
                // A target without a guid can't be compared with the orb guid, so it is rejected.
                return false;
            }
            var healthOrbGuid = healthOrbPickupData.Guid;
            // Stops hits on an orb pickup entity itself from spawning more orbs.
            if (targetNameId == healthOrbGuid) {
                return false;
            }
            
            // Check target is enemy
            if (unitCombatDbRo.GetTeam(targetUnitHandle) != Team.Enemy) {
                return false;
            }

            // Check the target's combat isn't already won
            if (WorldEngineHelper.IsWinConditionMet(unitCombatDbRo.GetCombatZoneEntityHandle(targetUnitHandle), combatZoneDbRo, unitCombatDbRo, scriptableObjectDbRo, assetLibrary)) {
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Counts only pickups in the zone whose guid equals the orb guid; pickups without a guid
        /// are skipped, and entries still waiting in the queue are not counted.
        /// </summary>
        private static int GetNumHealthOrbs(EntityHandle combatZoneEntHandle, string healthOrbGuid, PickupDB.IReadonly pickupDbRo, ScriptableObjectDB.IReadonly scriptableObjectDbRo) {
            Log.Assert(LogGroups.Gameplay, combatZoneEntHandle.IsValid, "Invalid combat zone while attempting to count health orbs");
            var currentHealthOrbs = 0;
            foreach (var pickup in pickupDbRo.GetPickupsInCombatZone(combatZoneEntHandle)) {
                if (scriptableObjectDbRo.TryGetGuid(pickup, out var pickUpId)) {
                    if (pickUpId == healthOrbGuid) {
                        currentHealthOrbs++;
                    }
                }
            }
            return currentHealthOrbs;
        }
        
        private static bool QueueSpawn(EntityHandle targetUnitHandle, HealthOrbData healthOrbData,
            HealthOrbDB healthOrbDb, RNG rng, WorldEngine worldEngine, WorldState worldState) {
            var unitCombatDbRo = worldState.GetUnitCombatDBRo();
            var worldBoardDbRo = worldState.GetWorldBoardDBRo();
            var didSpawn = false;
            // Only this position and the zone are stored; the spawn point found by
            // CanSpawnOrQueueHealthOrb is discarded here because DoSpawn searches again later.
            var targetPos = worldBoardDbRo.GetEntityPosition(targetUnitHandle);
            var combatZoneHandle = unitCombatDbRo.GetCombatZoneEntityHandle(targetUnitHandle);
            if (CanSpawnOrQueueHealthOrb(
                    targetPos,
                    combatZoneHandle,
                    healthOrbData, 
                    rng, 
                    worldEngine, 
                    worldState, 
                    out _)) {
                healthOrbDb.QueueHealthOrbSpawn(targetUnitHandle, targetPos, combatZoneHandle);
                didSpawn = true;
            } else {
                Log.Warning(LogGroups.Gameplay, "Failed to find a valid spawn position to queue for Health Orb");
            }
            
            return didSpawn;
        }
        
        private static bool DoSpawn(EntityHandle creatorUnitHandle, FixVec2 targetPos, EntityHandle combatZoneHandle,
            HealthOrbData healthOrbData, 
            WorldEngine worldEngine, 
            WorldState worldState, 
            SharedDataLoader.AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            var didSpawn = false;
            // A fresh RNG seeded from the creator, not the one used when queuing, so the final
            // spawn point can differ from the one found at queue time.
            var rng = new RNG(worldState.GetUnitCombatDB().IncrementPersonalRngSeed(creatorUnitHandle, true));
            if (CanSpawnOrQueueHealthOrb(
                    targetPos,
                    combatZoneHandle,
                    healthOrbData, 
                    rng, 
                    worldEngine, 
                    worldState, 
                    out var spawnPoint)) {
                var healthOrbPickupGuid = healthOrbData.GetPickupData().Guid;
                PickupHelper.SpawnPickup(creatorUnitHandle, spawnPoint, spawnPoint, Fix.Zero, healthOrbPickupGuid, worldState, assetLibrary, worldStateChanges);
                didSpawn = true;
            } else {
                Log.Warning(LogGroups.Gameplay, "Failed to find a valid spawn position for Health Orb");
            }
            return didSpawn;
        }
        
        // Check if there's room for a spawn, and whether a spawn position can be found.
        private static bool CanSpawnOrQueueHealthOrb(FixVec2 targetPos, EntityHandle combatZoneHandle, HealthOrbData healthOrbData, RNG rng, WorldEngine worldEngine, 
            WorldState worldState, out FixVec2 spawnPos) {
            var pickUpDbRo = worldState.GetPickupDBRo();
            var scriptableObjectDbRo = worldState.GetScriptableObjectDBRo();
            var worldBoardDbRo = worldState.GetWorldBoardDBRo();
            
            Log.Assert(LogGroups.Gameplay, combatZoneHandle.IsValid, "Invalid combat zone while attempting to spawn health orb");
            spawnPos = FixVec2.Zero;
            var minRange = healthOrbData.GetMinRange();
            var maxRange = healthOrbData.GetMaxRange();
            var healthOrbGuid = healthOrbData.GetPickupData().Guid;
            var healthOrbCap = healthOrbData.GetMaxHealthOrbs();

            // Returns false when the zone already holds at least GetMaxHealthOrbs orbs; with a cap
            // of 3 and 3 orbs present, nothing spawns or queues.
            if (GetNumHealthOrbs(combatZoneHandle, healthOrbGuid, pickUpDbRo, scriptableObjectDbRo) >= healthOrbCap) {
                return false;
            }

            // Try for a spawn point for the health orb pickup in the combat zone
            if (PickupHelper.TryFindPickupSpawnPoint(minRange, maxRange, targetPos, Fix.Zero, combatZoneHandle, rng, false, worldEngine, worldState, out spawnPos)) {
                return true;
            }
            
            // Try again with the alternate search mode if we failed the first time.
            if (PickupHelper.TryFindPickupSpawnPoint(minRange, maxRange, targetPos, Fix.Zero, combatZoneHandle, rng, true, worldEngine, worldState, out spawnPos)) {
                return true;
            }
            
            // Spawn in the center if we failed to find a valid spawn.
            spawnPos = worldBoardDbRo.GetEntityPosition(combatZoneHandle);
            return true;
        }
    }
}
