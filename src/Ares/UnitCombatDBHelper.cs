using System;
using FixedPointy;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public static class UnitCombatDBHelper
    {
        public static void TryToRespawnUnit(EntityHandle entityHandle, FixVec2 spawnPosition, bool checkLifePoints, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var unitCombatDB = worldState.GetUnitCombatDB();

            if (checkLifePoints)
            {
                var unitTeam = unitCombatDB.GetTeam(entityHandle);
                if (unitTeam.HasFlag(Team.Friendly))
                {
                    if (unitCombatDB.GetLifePoints() < unitCombatDB.GetMaxPlayerCount())
                    {
#if LANSALIX_LOGGING_ENABLED
                        Log.Warning(LogGroups.Gameplay, $"There was an attempt to respawn a unit when there weren't enough life points");
#endif
                        return;
                    }
                }
            }

            FixVec2 initialPosition = worldState.GetWorldBoardDBRo().GetEntityInitialPosition(entityHandle);
            using var _ = GenericPools.GetList(out List<RemovedStatusEffectInfo> removedStatusEffects);
            SpawnUnitHelper.ClearUnitForRespawn(entityHandle, spawnPosition, removedStatusEffects, worldEngine, worldState, assetLibrary, worldStateChanges);
            SpawnUnitHelper.SetupUnitWhenSpawning(entityHandle, spawnPosition, initialPosition, Fix.Zero, true, false, false, false, false, removedStatusEffects, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        public static InputState CreateInputStateForMissingCommandFrame(EntityHandle unitEntityHandle, WorldState worldState)
        {
            var prediction = new InputState();

            using (GenericPools.Get(out MissingFrameState missingFrameState))
            {
                worldState.GetUnitCombatDB().GetMissingFrameState(unitEntityHandle, missingFrameState);
                if (missingFrameState.NumMissingFramesSoFar <= 6)
                {
                    // in a normal case of a missing frame (e.g. somebody with bad connection), repeat the previous input state
                    missingFrameState.PrevInputState.CopyTo(prediction);
                    return prediction;
                }

                return prediction;
            }
        }

        public static int GetUnitMaxHealth(EntityHandle unitHandle, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            int healthBase = unitCombatDbRo.GetFunctionalStat(unitHandle, "VOj3zfre");
            int healthPercent = 100 + unitCombatDbRo.GetFunctionalStat(unitHandle, "ogsnL3Pq");
            int rawMaxHealth = healthBase * healthPercent;

            // Apply FixMath.SimpleToIntCeiling logic to use integer calculations where possible
            int hasRemainderIfLessThan100 = (rawMaxHealth % 100 == 0) ? 0 : 1;
            int maxHealth = rawMaxHealth / 100;

            if (hasRemainderIfLessThan100 > 0 && healthPercent > 100)
            {
                maxHealth += 1;
            }

            return maxHealth;
        }

        public static bool GetUnitIsPlayer(UnitCombatDB.IReadonly unitCombatDbRo, EntityHandle unitHandle)
        {
            return GetUnitIsPlayer(unitCombatDbRo, unitHandle, out string _);
        }

        public static bool GetUnitIsPlayer(UnitCombatDB.IReadonly unitCombatDbRo, EntityHandle unitHandle, out string playerId)
        {
            playerId = string.Empty;
            if (unitHandle.IsValid && unitCombatDbRo.GetHasEntity(unitHandle))
            {
                playerId = unitCombatDbRo.GetPlayerId(unitHandle);
                if (!string.IsNullOrEmpty(playerId))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool GetUnitIsVisible(EntityHandle unitHandle, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            bool isVisible = false;
            if (unitHandle.IsValid && unitCombatDbRo.GetHasEntity(unitHandle))
            {
                bool initialWave = unitCombatDbRo.GetIsInitialWave(unitHandle);
                bool preSpawned = unitCombatDbRo.IsPreSpawned(unitHandle);
                if (!initialWave || !preSpawned)
                {
                    isVisible = true;
                }
            }

            return isVisible;
        }

        public static bool AreAnyPlayersAliveInCombatZone(UnitCombatDB.IReadonly unitCombatDbRo, EntityHandle combatZoneEntityHandle)
        {
            var livingPlayers = unitCombatDbRo.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Friendly, false, false);
            foreach (var player in livingPlayers)
            {
                return true;
            }

            return false;
        }

        public static HpEnergyShield GetHpEnergyShieldStats(EntityHandle unitHandle, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            if (!unitCombatDbRo.GetHasEntity(unitHandle))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to get unit stats for {unitHandle}, but unit is not in {nameof(UnitCombatDB)}. Falling back to default empty struct for stats.");
                return default;
            }

            var stats = new HpEnergyShield
            {
                hp = unitCombatDbRo.GetFunctionalStat(unitHandle, "nJj1wHLS"),
                energyShield = unitCombatDbRo.GetFunctionalStat(unitHandle, "A3xbQ1as"),
                maxHp = GetUnitMaxHealth(unitHandle, unitCombatDbRo)
            };

            return stats;
        }

        public static bool ShouldDisplayAsCheater(EntityHandle unitHandle, bool isLocalPlayer, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            return !isLocalPlayer && unitCombatDbRo.IsCheater(unitHandle);
        }

        public static bool ShouldDisplayAsCheater(EntityHandle unitHandle, EntityHandle localPlayerEntHandle, UnitCombatDB.IReadonly unitCombatDbRo)
        {
            return ShouldDisplayAsCheater(unitHandle, localPlayerEntHandle == unitHandle, unitCombatDbRo);
        }
    }
}
