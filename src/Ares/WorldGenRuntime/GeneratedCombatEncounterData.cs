/*
 * Holds one generated combat encounter: its position and its trigger and fence radii in
 * fixed-point, the enemy value needed to win, its enemy waves, stage and player record updates
 * (with separate ones on loss), and the interactables and loot spawned on victory. Its lists are
 * references, so copies of the struct share them.
 */
using System.Collections.Generic;

using FixedPointy;
using LansaLix.Ares.SharedSOs;
namespace LansaLix.Ares.WorldGenRuntime {
	public struct GeneratedCombatEncounterData
	{
		public string guid;
		public FixVec2 position;
		public Fix triggerRadius;
		public Fix fenceRadius;
		public int enemyValueWinCondition;
		public List<GeneratedCombatEncounterEnemyWaveData> enemyWaves;
		public List<StageRecordUpdate> stageRecordUpdates;
		public List<PlayerRecordVariableData> playerRecordUpdates;
		public List<PlayerRecordVariableData> playerRecordUpdatesOnLoss;
		public List<InteractableData> interactablesToSpawnOnVictory;
		public LootTableData lootToSpawnOnVictory;
		// GENERATION EDITOR ONLY!!! -- this is static data for now, not saved in game files currently
		public BlightData blightData;
		public CombatZoneRingType combatZoneRingType;
		public int runDifficultyLevel;
		public bool isRanked;

	}
}
