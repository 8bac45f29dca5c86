/*
 * Spawns loot from a loot table at a world position, either once as shared loot owned by no unit
 * or for a single friendly unit. For each recipient it spawns the table's explicit items and its
 * first-time list, but only the first time a unit gets that table. It also makes one pick from
 * each loot list under a rarity and slot filter, and adds quest items for active sub-objectives
 * whose drop rules pass. Every candidate item must then pass class and player record filters and
 * be lootable before it is spawned. Random rolls come from the world state's RNG.
 */
using System.Collections.Generic;
using FixedPointy;
using JetBrains.Annotations;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
	public static class GenerateLootHelper
	{
		public static void GeneratePlayerSpecificLoot(FixVec2 worldPosition, string lootTableDataId, EntityHandle exclusiveUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// Passing shared as false makes the recipient list hold all friendly units, which the
			// loop then narrows to the given handle.
			GenerateLoot(worldPosition, lootTableDataId, exclusiveUnitHandle, false, worldEngine, worldState, assetLibrary, worldStateChanges);
		}
		
		public static void GenerateSharedLoot(FixVec2 worldPosition, string lootTableDataId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			// The invalid handle stands for no owner, and it also turns off the per-unit filter in
			// the loop.
			GenerateLoot(worldPosition, lootTableDataId, EntityHandle.InvalidEntity, true, worldEngine, worldState, assetLibrary, worldStateChanges);
		}

		private static void GenerateLoot(FixVec2 worldPosition, string lootTableDataId, EntityHandle exclusiveUnitHandle, bool shared, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			if (string.IsNullOrEmpty(lootTableDataId))
			{
				return;
			}

			UnitCombatDB unitCombatDB = worldState.GetUnitCombatDB();
			if (!assetLibrary.TryGetData(lootTableDataId, out LootTableData lootTableData))
			{
				return;
			}

			List<LootData> explicitLootItems = lootTableData.GetExplicitLootItems();
			List<LootListFilterPair> firstTimeItems = lootTableData.GetFirstTimeItems();
			List<LootListFilterPair> lootListDatas = lootTableData.GetLootListDatas();
			// The recipient list is borrowed from a pool through a disposable handle that is
			// released when the method returns.
			using var playersPooledObject = GenericPools.GetList(out List<EntityHandle> players);
			
			if (shared)
			{
				// Shared loot runs the loop once, with the invalid handle as the recipient.
				players.Add(EntityHandle.InvalidEntity);
			}
			else
			{
				players.AddRange(worldState.GetUnitCombatDB().GetUnitsOnTeam(Team.Friendly));
			}
			
			foreach (EntityHandle lootForUnitEntHandle in players)
			{
				// An invalid exclusive handle accepts every entry. Otherwise only the matching
				// friendly unit gets loot, so a handle that is not on the friendly team gets
				// nothing.
				if (exclusiveUnitHandle == EntityHandle.InvalidEntity || lootForUnitEntHandle == exclusiveUnitHandle)
				{
					// Explicit loot
					foreach (LootData explicitLootItem in explicitLootItems)
					{
						GenerateLoot(lootForUnitEntHandle, explicitLootItem, worldPosition, worldEngine, worldState, worldStateChanges, assetLibrary);
					}

					// For shared tables with first-time items this only logs an error; the items
					// themselves are skipped by the valid-handle check below.
					if (lootForUnitEntHandle.IsInvalid && lootTableData.GetFirstTimeItems().Count > 0)
					{
						Log.Error(LogGroups.Gameplay, $"Loot table {lootTableData.name} is being used to generate shared loot, but has first time items. This is invalid.");
					}
					
					// Generate First Time Loot (For Player Entities only)
					if (lootForUnitEntHandle.IsValid && !unitCombatDB.HasFirstTimeLoot(lootForUnitEntHandle, lootTableDataId))
					{
						GenerateLootForLootLists(firstTimeItems, lootForUnitEntHandle, worldPosition, worldEngine, worldState, worldStateChanges, assetLibrary);
						// Marking the table as seen after its first-time items are generated makes
						// later calls for the same unit and table skip them.
						unitCombatDB.AddFirstTimeLoot(lootForUnitEntHandle, lootTableDataId);
						Log.Info(LogGroups.Gameplay, $"Added loot table to the already-seen list for first time loot generation-lootForUnitEntHandle:{lootForUnitEntHandle}-lootTableDataId:{lootTableDataId}");
					}
					
					// Generate Loot for Loot Lists
					GenerateLootForLootLists(lootListDatas, lootForUnitEntHandle, worldPosition, worldEngine, worldState, worldStateChanges, assetLibrary);
					
					// Generate Loot for active Quests
					if (lootForUnitEntHandle.IsValid)
					{
						// Quest drops need a player, so shared loot skips them.
						GenerateLootForQuests(lootForUnitEntHandle, worldPosition, lootTableDataId, worldEngine, worldState, worldStateChanges, assetLibrary);
					}
				}
			}
		}

		private static void GenerateLootForLootLists(List<LootListFilterPair> lootLists, EntityHandle lootForUnitEntHandle, FixVec2 atWorldPosition, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, AssetLibrary assetLibrary)
		{
			// One RNG serves the rarity roll and the pick for every pair, so the pairs draw from
			// it in list order.
			RNG rng = worldState.GetRNG();
			foreach (LootListFilterPair pair in lootLists)
			{
				// The filter params are rebuilt for each pair because each pair has its own filter
				// type, and each rebuild may roll a rarity.
				LootListFilterParams pickTypParameters = ConstructFilterParams(lootForUnitEntHandle, worldEngine, worldState, assetLibrary, pair.LootFilter, rng);
				if (LootHelper.TryPickLootData(pair.LootList, pickTypParameters, out IItemable itemable, rng))
				{
					GenerateLoot(lootForUnitEntHandle, itemable, atWorldPosition, worldEngine, worldState, worldStateChanges, assetLibrary);
				}
			}
		}
		
		private static void GenerateLootForQuests(EntityHandle lootForUnitEntHandle, FixVec2 atWorldPosition, string lootTableDataId, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, AssetLibrary assetLibrary)
		{
			// Gathers the unit's active sub-objectives that drop items into a pooled list.
			using var activeQuestSubObjectivesWithItemDropsPooledObject = GenericPools.GetList(out List<QuestHelper.QuestDataSet> activeQuestSubObjectivesWithItemDrops);
			QuestHelper.GetActiveQuestSubObjectivesWithItemDrops(lootForUnitEntHandle, worldState.GetQuestDBRo(), worldEngine, worldState, assetLibrary, activeQuestSubObjectivesWithItemDrops);
			foreach (var activeQuestSubObjectiveWithItemDrop in activeQuestSubObjectivesWithItemDrops)
			{
				// First check drop chance
				if (worldState.GetRNG().Range(0, 100) >= activeQuestSubObjectiveWithItemDrop.QuestSubObjectiveData.ItemData.DropChance)
				{
					// A roll passes only when it is below DropChance. For example, a DropChance of
					// 30 rejects every roll of 30 or more, and 0 rejects all rolls.
					continue;
				}
				
				// Check for spawned item requirements
				if (!QuestHelper.AreClassRequirementsForSubObjectiveMet(lootForUnitEntHandle, activeQuestSubObjectiveWithItemDrop.QuestSubObjectiveData, worldState.GetCharacterClassDBRo(), assetLibrary))
				{
					continue;
				}
				
				if (!QuestHelper.IsStageRequirementForSubObjectiveMet(lootForUnitEntHandle, activeQuestSubObjectiveWithItemDrop.QuestSubObjectiveData, worldState.GetWorldGenerationDBRo(), worldState.GetUnitCombatDBRo()))
				{
					continue;
				}

				if (!QuestHelper.AreRequiredPlayerRecordConditionsForSubObjectiveMet(activeQuestSubObjectiveWithItemDrop.QuestSubObjectiveData, lootForUnitEntHandle, worldEngine, worldState, assetLibrary))
				{
					continue;
				}
				
				// Ensure loot table is in the list
				if (activeQuestSubObjectiveWithItemDrop.QuestSubObjectiveData.ItemData.LootTables.Find(i => i.Guid == lootTableDataId) == null)
				{
					// Only sub-objectives that list this loot table by Guid drop their item here.
					continue;
				}
				
				// Generate loot
				GenerateLoot(lootForUnitEntHandle, activeQuestSubObjectiveWithItemDrop.QuestSubObjectiveData.ItemData.LootData, atWorldPosition, worldEngine, worldState, worldStateChanges, assetLibrary);
			}
		}

		/// <summary>
		/// Builds the filter for one loot list pick. Class and challenge rating come from the world
		/// state, while rarity and slots depend on the filter type.
		/// </summary>
		private static LootListFilterParams ConstructFilterParams(EntityHandle lootForUnitEntHandle, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary, LootFilterType lootFilter, RNG rng)
		{
			CharacterClassDB.IReadonly characterClassDbRo = worldState.GetCharacterClassDBRo();
			WorldGenerationDB.IReadonly wrldGenDbRo = worldState.GetWorldGenerationDBRo();
			UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
			StatusEffectDB.IReadonly statusEffectDb = worldState.GetStatusEffectDBRo();
			GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
			CharacterClassType characterClass = CharacterClassDBHelper.GetCharacterClassType(lootForUnitEntHandle, characterClassDbRo, assetLibrary);
			wrldGenDbRo.GetMaxPlayerCount();
			LootFilterData filterData = WorldGenerationHelper.GetLootFilterDataForCurrentStage(wrldGenDbRo, assetLibrary);
			// The unit's functional stat becomes loot_luck for the rarity roll; shared loot with
			// an invalid handle uses 0.
			int loot_luck = lootForUnitEntHandle.IsValid ? unitCombatDb.GetFunctionalStat(lootForUnitEntHandle, "o4YdspXs") : 0;
			RarityType rarity = RarityType.None;
			bool foundEffect = statusEffectDb.TryFindStatusEffectInstanceHandle(lootForUnitEntHandle,
				globalGameData.GetKnownStatusEffectsData().FlattenDraftAndItemSpawnRarityStatusEffectDataId,
				out _);
			// If the filter type is None, or the unit carries the status effect named by
			// FlattenDraftAndItemSpawnRarityStatusEffectDataId, rarity stays None and no rarity
			// roll is drawn.
			if (!foundEffect && lootFilter != LootFilterType.None)
			{
				rarity = LootFilterHelper.PickRarityForFiltering(lootFilter, filterData, loot_luck, rng);
			}
			
			// With no filter the slot list is empty; otherwise the current stage's slot filter is
			// used.
			List<EquipmentType> slots = lootFilter == LootFilterType.None ? new List<EquipmentType>() : filterData.SlotFilter;
			
			return new LootListFilterParams
			{
				playerEntityHandle = lootForUnitEntHandle,
				characterClass = characterClass,
				rarity = rarity,
				slots = slots,
				challengeRating = wrldGenDbRo.GetStageChallengeRating(),
				worldEngineRo = worldEngineRo,
				worldStateRo = worldState,
				assetLibrary = assetLibrary
			};
		}

		private static void GenerateLoot(EntityHandle lootForUnitEntHandle, [NotNull]LootData lootData, FixVec2 atWorldPosition, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, AssetLibrary assetLibrary)
		{
			// Loot data that yields no item ends here, and nothing is spawned.
			if (!lootData.TryGetLoot(out IItemable itemable, out _))
			{
				return;
			}
			
			GenerateLoot(lootForUnitEntHandle, itemable, atWorldPosition, worldEngine, worldState, worldStateChanges, assetLibrary);
		}
		
		/// <summary>
		/// The last gate before spawning checks the class filter, then the player record filter,
		/// then whether the item is lootable, and returns silently on the first failure.
		/// </summary>
		private static void GenerateLoot(EntityHandle lootForUnitEntHandle, [NotNull]IItemable item, FixVec2 atWorldPosition, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges, AssetLibrary assetLibrary)
		{
			CharacterClassDB.IReadonly characterClassDbRo = worldState.GetCharacterClassDBRo();
			if (LootFilterHelper.DoesLootFailClassFilterCheckOnClass(lootForUnitEntHandle, item, characterClassDbRo, assetLibrary))
			{
				return;
			}
			
			if (LootFilterHelper.DoesLootFailPlayerRecordFilter(lootForUnitEntHandle, item, worldEngine, worldState, assetLibrary))
			{
				return;
			}
			
			// Items that are not ILootable cannot be spawned and are dropped here.
			if (item is not ILootable lootable)
			{
				return;
			}
			
			// The recipient handle, which is invalid for shared loot, is passed on to the spawned
			// item.
			InteractableHelper.SpawnLootItem(lootForUnitEntHandle, lootable, atWorldPosition, worldEngine, worldState, assetLibrary, worldStateChanges);
		}
	}
}
