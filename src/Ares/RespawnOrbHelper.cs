/*
 * Manages respawn orbs, which are enemy-team units that stand in for a dead unit and, when
 * activated, bring it back into its combat with part of its health. SpawnRespawnOrb creates the
 * orb, registers it in RespawnOrbDB with a link to the unit it revives, and flags that unit as
 * having an orb; RemoveOrb undoes all three steps. ActivateRespawnOrb removes the orb first and
 * revives the unit only if the unit is valid, dead, and in a combat whose current turn phase is
 * active. The zone-wide helpers find orbs through the combat zone of each orb's linked unit.
 */
using FixedPointy;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LansaLix.Ares
{
	public static class RespawnOrbHelper
	{
		public static void SpawnRespawnOrb(FixVec2 spawnPos, EntityHandle unitToRespawnEntHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			SharedSOs.UnitData respawnOrbUnitData = assetLibrary.GetOrLoadGlobalGameData().GetRespawnOrbUnitData();
			// Without the configured orb unit data, nothing is spawned or registered and the unit
			// never gets the orb flag.
			if (respawnOrbUnitData == null)
			{
				Log.Error(LogGroups.Gameplay, "GlobalGameData.respawnOrb isn't set so the respawn orb won't be spawned");
				return;
			}

			// The orb is placed exactly at spawnPos, with no search for a valid position and no
			// spawn AI block run.
			EntityHandle respawnOrbEntityHandle = SpawnUnitHelper.SpawnUnit(
				worldPositionOrigin: spawnPos,
				worldPosition: spawnPos,
				rotation: Fix.Zero,
				team: Team.Enemy,
				scriptableObjectGuid: respawnOrbUnitData.Guid,
				isSpawningInBattle: false, // keeps the zero facing
				scalingModel: SharedSOs.WorldGen.CombatEncounterEnemyScalingModel.GeneralEnemy,
				chunkLayerOfUnit: -1,
				groupSuffixIndex: -1, // Default
				isInitialWave: false,
				prespawn: false,
				findValidSpawnPosition: false,
				executeSpawnAIBlock: false,
				worldEngine: worldEngine,
				worldState: worldState,
				assetLibrary: assetLibrary,
				worldStateChanges: worldStateChanges
			);

			RespawnOrbDB respawnOrbDB = worldState.GetRespawnOrbDB();

			// These calls register the orb and link it to the unit, so later lookups by orb handle
			// (activation, removal and zone queries) find that unit.
			respawnOrbDB.RegisterEntity(respawnOrbEntityHandle);
			respawnOrbDB.SetUnitToRespawnEntHandle(respawnOrbEntityHandle, unitToRespawnEntHandle);

			worldState.GetUnitCombatDB().SetHasRespawnOrb(unitToRespawnEntHandle, true);
		}

		public static void ActivateRespawnOrb(EntityHandle respawnOrbEntHandle, bool activatedByPlayer, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			RespawnOrbDB.IReadonly respawnOrbDBRo = worldState.GetRespawnOrbDBRo();
			CombatZoneDB.IReadonly combatZoneDBRo = worldState.GetCombatZoneDBRo();
			WorldBoardDB.IReadonly worldBoardDBRo = worldState.GetWorldBoardDBRo();
			UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
			UnitResourceDB unitResourceDB = worldState.GetUnitResourceDB();
			SharedSOs.GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

			// The link is read before RemoveOrb unregisters the orb, and the orb stays removed
			// even if a check below stops the revival.
			EntityHandle unitToRespawnEntHandle = respawnOrbDBRo.GetUnitToRespawnEntHandle(respawnOrbEntHandle);
			RemoveOrb(respawnOrbEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

			if (unitToRespawnEntHandle.IsInvalid)
			{
				Log.Warning(LogGroups.Gameplay, $"{nameof(ActivateRespawnOrb)}: {respawnOrbEntHandle} player not found");
				return;
			}

			EntityHandle combatZoneEntHandle = unitCombatDB.GetCombatZoneEntityHandle(unitToRespawnEntHandle);
			if (combatZoneEntHandle.IsInvalid)
			{
				Log.Warning(LogGroups.Gameplay, $"{nameof(ActivateRespawnOrb)}: {respawnOrbEntHandle}, player {unitToRespawnEntHandle} isn't in a combat so it can't be respawned back into combat");
				return;
			}

			if (!unitCombatDB.GetIsDead(unitToRespawnEntHandle))
			{
				Log.Warning(LogGroups.Gameplay, $"{nameof(ActivateRespawnOrb)}: {respawnOrbEntHandle}, player {unitToRespawnEntHandle} isn't dead so it won't be respawned back into combat");
				return;
			}

			if (!combatZoneDBRo.TryGetCombatStateRo(combatZoneEntHandle, out CombatState.IReadonly combatStateRo) ||
				!combatStateRo.GetTurnPhaseStateMachineRo().GetCurrentTurnPhase().IsCombatActive())
			{
				Log.Warning(LogGroups.Gameplay, $"{nameof(ActivateRespawnOrb)}: {respawnOrbEntHandle}, player {unitToRespawnEntHandle}, combat {combatZoneEntHandle} isn't active so the player won't be respawned back into combat");
				return;
			}

			FixVec2 position = worldBoardDBRo.GetEntityPosition(unitToRespawnEntHandle);
			// The unit is revived at the position the world board still holds for it.
			UnitCombatDBHelper.TryToRespawnUnit(unitToRespawnEntHandle, position, false, worldEngine, worldState, assetLibrary, worldStateChanges);

			// The percent comes from the unit's functional stat 80BENuzN, is scaled when a player
			// triggered the orb, and is then clamped to 1..100. For example, stat 25 with
			// multiplier 2 gives 50, and a max health of 137 then yields ceiling(68.5) = 69. A
			// stat of 0 still clamps to 1%, so 137 gives ceiling(1.37) = 2.
			int respawnPercent = unitCombatDB.GetFunctionalStat(unitToRespawnEntHandle, "80BENuzN");
			if (activatedByPlayer)
			{
				respawnPercent *= globalGameData.GetRespawnHpPercentMultiplier();
			}

			respawnPercent = Math.Clamp(respawnPercent, 1, 100);
			int respawnHp = (int)FixMath.Ceiling(UnitCombatDBHelper.GetUnitMaxHealth(unitToRespawnEntHandle, unitCombatDB) * Fix.Ratio(respawnPercent, 100));

			// Reset Hp to 0 or it will heal the base max hp
			StatHelper.ModifyStatAbsolute(unitToRespawnEntHandle,
				statDataGuid: "nJj1wHLS",
				value: 0,
				GameplayChangeContext.Respawn,
				worldEngine,
				worldState,
				assetLibrary,
				worldStateChanges);

			PlayerRecordUpdateParameters playerRecordUpdateParameters = new PlayerRecordUpdateParameters(worldEngine, worldState, assetLibrary, false);
			// The heal has no source entity, and the revived unit is its target.
			DamageHelper.ApplyHeal(respawnHp, EntityHandle.InvalidEntity, unitToRespawnEntHandle, null, null, null, null, null, playerRecordUpdateParameters, GameplayChangeContext.Respawn, worldEngine, worldState, assetLibrary, worldStateChanges, out _, false, false);

			// Every other friendly unit in the zone procs its OnAllyRevived status effects, with
			// the revived unit passed along.
			foreach (EntityHandle allyEntHandle in unitCombatDB.GetUnitsInCombatZone(combatZoneEntHandle, Team.Friendly, false, false))
			{
				if (allyEntHandle != unitToRespawnEntHandle)
				{
					CombatEngineHelper.ProcAllStatusEffects(allyEntHandle, unitToRespawnEntHandle, ProcType.OnAllyRevived, 0, null, false, worldEngine, worldState, assetLibrary, worldStateChanges, false);
				}
			}

			// Resources are refreshed the same way as at turn start.
			CombatEngineHelper.RefreshResourcesOnTurnStart(unitToRespawnEntHandle, unitCombatDB, unitResourceDB, combatZoneDBRo, worldStateChanges);
		}

		public static void ActivateAllRespawnOrbs(EntityHandle zoneEntHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// The orbs are copied into a pooled list first because each activation unregisters its
			// orb from RespawnOrbDB, which the lazy query reads. Orbs activated this way pass
			// activatedByPlayer false, so the percent is not multiplied.
			using (GenericPools.GetList<EntityHandle>(out List<EntityHandle> respawnOrbs, GetRespawnOrbsInCombatZone(zoneEntHandle, worldState.GetUnitCombatDBRo(), worldState.GetRespawnOrbDBRo())))
			{
				foreach (EntityHandle respawnOrbEntHandle in respawnOrbs)
				{
					ActivateRespawnOrb(respawnOrbEntHandle, false, worldEngine, worldState, assetLibrary, worldStateChanges);
				}
			}
		}

		public static void RemoveOrb(EntityHandle respawnOrbEntHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			RespawnOrbDB respawnOrbDB = worldState.GetRespawnOrbDB();
			EntityHandle unitToRespawnEntHandle = respawnOrbDB.GetUnitToRespawnEntHandle(respawnOrbEntHandle);

			// despawn the orb
			SpawnUnitHelper.DestroyUnit(respawnOrbEntHandle, false, worldEngine, worldState, assetLibrary, worldStateChanges);
			respawnOrbDB.UnregisterEntity(respawnOrbEntHandle);

			// An orb with no linked unit is still destroyed and unregistered; only the flag reset
			// is skipped.
			if (unitToRespawnEntHandle.IsValid)
			{
				worldState.GetUnitCombatDB().SetHasRespawnOrb(unitToRespawnEntHandle, false);
			}
		}

		public static IEnumerable<EntityHandle> GetRespawnOrbsInCombatZone(EntityHandle zoneEntHandle, UnitCombatDB.IReadonly unitCombatDBRo, RespawnOrbDB.IReadonly respawnOrbDBRo)
		{
			Log.Assert(LogGroups.Gameplay, zoneEntHandle.IsValid);
			// An invalid zone fails the assert and then yields an empty sequence.
			if (zoneEntHandle.IsInvalid)
			{
				yield break;
			}

			// This is a lazy iterator: orbs are matched by the combat zone of their linked unit,
			// not of the orb, and the DB is read only as the caller enumerates.
			foreach (EntityHandle respawnOrb in respawnOrbDBRo.GetRespawnOrbs())
			{
				EntityHandle unitToRespawnCombatZoneEntHandle = unitCombatDBRo.GetCombatZoneEntityHandle(respawnOrbDBRo.GetUnitToRespawnEntHandle(respawnOrb));
				Log.Assert(LogGroups.Gameplay, unitToRespawnCombatZoneEntHandle.IsValid);
				if (unitToRespawnCombatZoneEntHandle == zoneEntHandle)
				{
					yield return respawnOrb;
				}
			}
		}

		public static int CountRespawnOrbsInCombatZone(EntityHandle zoneEntHandle, UnitCombatDB.IReadonly unitCombatDBRo, RespawnOrbDB.IReadonly respawnOrbDBRo)
		{
			// Each call counts by running the full filtered enumeration again.
			return GetRespawnOrbsInCombatZone(zoneEntHandle, unitCombatDBRo, respawnOrbDBRo).Count();
		}

		public static void RemoveAllOrbsInCombatZone(EntityHandle zoneEntHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// This uses the same copy-first pattern as ActivateAllRespawnOrbs, because RemoveOrb
			// unregisters orbs during the loop.
			using (GenericPools.GetList<EntityHandle>(out List<EntityHandle> respawnOrbEntHandles, GetRespawnOrbsInCombatZone(zoneEntHandle, worldState.GetUnitCombatDBRo(), worldState.GetRespawnOrbDBRo())))
			{
				foreach (EntityHandle respawnOrbEntHandle in respawnOrbEntHandles)
				{
					RemoveOrb(respawnOrbEntHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
				}
			}
		}
	}
}
