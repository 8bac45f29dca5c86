/*
 * Sends gameplay analytics built from read-only world state. Configure runs first: it registers
 * the Firehose provider and event category filters when analytics is enabled and the run is
 * neither autoplayed nor offline, then switches tracking on or off. Each Track method reads the
 * world generation, combat, ability, inventory and quest databases, builds AnalyticsEvent objects
 * and passes them to Analytics.Track under the world engine's analytics identity. Per-unit events
 * go out once for each friendly unit that has a character class. For those units,
 * CollectVestigeData fills caller-owned pooled lists with equipped accessory guids and active
 * vestige set status effects.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.Networking;
using LansaLix.SharedDataLoader;
using WorldHandle = LansaLix.Ares.WorldHandle;

namespace LansaLix.AnalyticsTracking {
	/// <summary>
	/// This class includes the methods associated with tracking of analytics events
	/// </summary>
	public static class AnalyticsHelper {
		/// <summary>
		/// Configures analytics provider
		/// </summary>
		/// <param name="analyticsConfiguration">Analytics configuration</param>
		/// <param name="isCloudMode">Cloud mode or not</param>
		/// <param name="environmentConfig">Environment configuration</param>
		/// <param name="overrideEnableAnalytics">Overriding analytics enablement or not</param>
		/// <param name="isAutoplay">Is run autoplayed or not</param>
		/// <param name="isOfflineMode">Is run in offline mode or not</param>
		public static void Configure(
			HttpRequestBase.AnalyticsConfigurationData analyticsConfiguration,
			bool isCloudMode,
			EnvironmentConfig environmentConfig,
			bool overrideEnableAnalytics,
			bool isAutoplay,
			bool isOfflineMode
		) {
			// The null-conditional with ?? false logs disabled when no configuration was supplied,
			// so logging does not throw before the try block.
			Log.Info(LogGroups.Analytics, $"Configuring analytics - enabled: {analyticsConfiguration?.enabled ?? false}");
			try {
				// Every condition must hold for the provider and filters to be added. Tracking
				// itself is enabled by the separate call after this block, so tracking can be on
				// without any provider or filters added here.
				if (environmentConfig != null && analyticsConfiguration != null && analyticsConfiguration.enabled &&
					!isAutoplay && !isOfflineMode && !String.IsNullOrEmpty(environmentConfig.analyticsStreamName)) {
					// Outside cloud mode no provider is added here, though category filters still
					// are.
					if (isCloudMode) {
						Analytics.AddProvider(new AnalyticsProviderAmazonFirehose(
							analyticsConfiguration.accessKey,
							analyticsConfiguration.secretKey,
							analyticsConfiguration.sessionToken,
							environmentConfig.analyticsStreamName
						));
					}
					// A null category list leaves filtering unconfigured, while an empty list is
					// still passed on.
					if (analyticsConfiguration.allowedEventCategories != null) {
						Analytics.AddEventCategoryFilters(analyticsConfiguration.allowedEventCategories);
					}
				}
				//Enabling analytics in Server if the analytics is enabled in Master Account Settings
				Analytics.EnableTracking((analyticsConfiguration?.enabled ?? false) | overrideEnableAnalytics && !isAutoplay && !isOfflineMode);
			}
			catch (Exception e) {
				// Any exception while configuring is logged and swallowed, so the caller carries
				// on. If it is thrown before EnableTracking, that call is skipped.
				Log.Warning(LogGroups.Analytics, $"Configuring analytics failure - {e}");
			}
		}

		/// <summary>
		/// Emits one ClassStageOutcomeEvent for each friendly unit with a character class, then one
		/// stage-wide StageOutcomeEvent. Both carry the same encounter guid, stage, difficulty and
		/// layer data.
		/// </summary>
		public static void TrackStageOutcome(
			bool didWinStage,
			WorldState worldState,
			WorldEngine worldEngine,
			WorldStateChanges worldStateChanges,
			AssetLibrary assetLibrary,
			EntityHandle lostCombatZoneEntHandle
		) {
			// Read-only views are fetched once and reused by the per-unit loop and the final stage
			// event.
			WorldGenerationDB.IReadonly worldGenDBRo = worldState.GetWorldGenerationDBRo();
			StageRecordDB.IReadonly stageDBRo = worldState.GetStageRecordDBRo();
			CombatZoneDB.IReadonly czDBRo = worldState.GetCombatZoneDBRo();
			QuestDB.IReadonly questDBRo = worldState.GetQuestDBRo();
			AbilityDB.IReadonly abilityDBRo = worldState.GetAbilityDBRo();
			InventoryDB.IReadonly inventoryDBRo = worldState.GetInventoryDBRo();

			// An invalid lost combat zone handle is reported as the literal "none" instead of
			// looking up an encounter.
			string encounterGuid = lostCombatZoneEntHandle.IsValid ? czDBRo.GetEncounterGuid(lostCombatZoneEntHandle) : "none";
			using UsingGenericPoolObject<List<EntityHandle>> friendlyUnitHandles = GenericPools.GetList(out List<EntityHandle> friendlyUnits, worldState.GetUnitCombatDBRo().GetUnitsOnTeam(Team.Friendly));

			// Units without a character class id are skipped entirely and produce no class event.
			foreach (EntityHandle unitOnTeam in friendlyUnits) {
				// The pooled lists declared with using inside this block are returned when the
				// iteration ends, so each unit starts with fresh lists. ToArray copies their
				// contents into the event before that happens.
				if (worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(unitOnTeam, out string selectedOptionCharacterClass)) {
					using UsingGenericPoolObject<List<string>> abilityObj = GenericPools.GetList(out List<string> draftedAbilities, abilityDBRo.GetAbilitiesDraftedInRun(unitOnTeam));
					using UsingGenericPoolObject<List<string>> itemObj = GenericPools.GetList(out List<string> draftedItems);
					using UsingGenericPoolObject<List<string>> vestigeObj = GenericPools.GetList(out List<string> vestigeSetStatusEffects);
					// Fills draftedItems with equipped accessory guids and vestigeSetStatusEffects
					// with the unit's active set status effects. Abilities come straight from the
					// drafted-in-run list above.
					CollectVestigeData(unitOnTeam, inventoryDBRo, worldState, worldEngine, worldStateChanges, assetLibrary, draftedItems, vestigeSetStatusEffects);

					using UsingGenericPoolObject<List<TrinketData>> trinketObj = GenericPools.GetList(out List<TrinketData> equippedTrinkets);
					// Only the first equipped trinket is reported; with none, option2 stays null.
					TrinketData trinket = null;
					if (TrinketsHelper.TryGetPlayerEquippedTrinketsForCurrentClass(unitOnTeam, equippedTrinkets, worldState, assetLibrary)) {
						if (equippedTrinkets != null && equippedTrinkets.Count > 0) {
							trinket = equippedTrinkets[0];
						}
					}

					// value1 and value2 encode ranked and daily challenge as 1 or 0, and
					// selectedOption repeats the character class guid alongside
					// characterClassGuid.
					AnalyticsEvent.ClassStageOutcomeEvent evt = new() {
						isRanked = worldGenDBRo.GetIsRankedRun(),
						difficultyTier = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldGenDBRo.GetRunDifficultyLevel()),
						runType = WorldGenerationHelper.GetRunType(worldGenDBRo).ToString(),
						characterClassGuid = selectedOptionCharacterClass,
						stageGuid = worldGenDBRo.GetStageGuid(),
						value1 = worldGenDBRo.GetIsRankedRun() ? 1 : 0,
						value2 = worldGenDBRo.GetIsDailyChallenge() ? 1 : 0,
						challengeRating = worldGenDBRo.GetRunDifficultyLevel(),
						encounterGuid = encounterGuid,
						maxPlayerCount = worldGenDBRo.GetMaxPlayerCount(),
						duration = stageDBRo.GetSecondsSinceStageStartTime(),
						selectedOption = selectedOptionCharacterClass,
						amount = worldGenDBRo.GetAbsoluteLayerCounter(),
						result = didWinStage,
						itemsArray = draftedItems.ToArray(),
						abilitiesArray = draftedAbilities.ToArray(),
						option2 = trinket?.Guid,
						statusEffectsArray = vestigeSetStatusEffects.ToArray()
					};

					// option1 receives the first completed quest whose data loads and is marked
					// RunOnly; if none matches it stays null.
					IEnumerable<string> runQuestsCompletedInRun = questDBRo.GetRunQuestsCompletedInCurrentRun(unitOnTeam);
					foreach (string questGuid in runQuestsCompletedInRun) {
						if (assetLibrary.TryGetData(questGuid, out QuestData quest) && quest.RunOnly) {
							// for now only track 1 run only quest because schema only supports 1
							evt.option1 = quest.Guid;
							break;
						}
					}

					// Tracked per unit inside the loop, so a party of three classed units yields
					// three class events.
					Analytics.Track(evt, worldEngine.AnalyticsIdentity);
				}
			}

			using UsingGenericPoolObject<List<string>> finalMutatorGuidsObj = GenericPools.GetList(out List<string> finalMutatorGuids, worldGenDBRo.GetStageMutatorsGuids());

			// The stage-wide event is sent even when no friendly unit had a class. Its itemsArray
			// carries the stage mutator guids rather than items.
			Analytics.Track(new AnalyticsEvent.StageOutcomeEvent() {
				isRanked = worldGenDBRo.GetIsRankedRun(),
				difficultyTier = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldGenDBRo.GetRunDifficultyLevel()),
				runType = WorldGenerationHelper.GetRunType(worldGenDBRo).ToString(),
				stageGuid = worldGenDBRo.GetStageGuid(),
				value1 = worldGenDBRo.GetIsRankedRun() ? 1 : 0,
				value2 = worldGenDBRo.GetIsDailyChallenge() ? 1 : 0,
				challengeRating = worldGenDBRo.GetRunDifficultyLevel(),
				encounterGuid = encounterGuid,
				maxPlayerCount = worldGenDBRo.GetMaxPlayerCount(),
				duration = stageDBRo.GetSecondsSinceStageStartTime(),
				amount = worldGenDBRo.GetAbsoluteLayerCounter(),
				itemsArray = finalMutatorGuids.ToArray(),
				result = didWinStage
			}, worldEngine.AnalyticsIdentity);
		}

		/// <summary>
		/// Reports the average damage dealt to enemies this turn per player, using integer
		/// division. For example, 250 damage with 3 players gives 83, and a player count of zero or
		/// less gives 0 instead of dividing.
		/// </summary>
		public static void TrackDamageDealtToEnemiesPerTurn(
			WorldState worldState,
			WorldEngine worldEngine,
			int playerCount,
			AssetLibrary assetLibrary
		) {
			UnitCombatDB.IReadonly unitCombatDBRo = worldState.GetUnitCombatDBRo();

			WorldGenerationDB.IReadonly worldGenDBRo = worldState.GetWorldGenerationDBRo();
			// challengeRating here is the absolute layer of the last unlocked chunk, not the run
			// difficulty level used by the other events.
			Analytics.Track(new AnalyticsEvent.DamageDealtPerTurnEvent() {
				isRanked = worldGenDBRo.GetIsRankedRun(),
				difficultyTier = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldGenDBRo.GetRunDifficultyLevel()),
				runType = WorldGenerationHelper.GetRunType(worldGenDBRo).ToString(),
				challengeRating = worldGenDBRo.GetChunkLayerAbsolute(worldGenDBRo.GetLastUnlockedChunk()),
				amount = playerCount > 0 ? unitCombatDBRo.GetDamageDealtToEnemiesThisTurn() / playerCount : 0
			}, worldEngine.AnalyticsIdentity);
		}

		/// <summary>
		/// Sends one FirstRunOutcomeEvent for each friendly unit that has a character class,
		/// carrying the win flag and run context.
		/// </summary>
		public static void TrackFirstRunOutcome(bool didWin, WorldState worldState, WorldEngine worldEngine, AssetLibrary assetLibrary) {
			using UsingGenericPoolObject<List<EntityHandle>> friendlyUnitHandles = GenericPools.GetList(out List<EntityHandle> friendlyUnits, worldState.GetUnitCombatDBRo().GetUnitsOnTeam(Team.Friendly));

			foreach (EntityHandle unitOnTeam in friendlyUnits) {
				if (worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(unitOnTeam, out string selectedOptionCharacterClass)) {
					WorldGenerationDB.IReadonly worldGenDBRo = worldState.GetWorldGenerationDBRo();
					Analytics.Track(new AnalyticsEvent.FirstRunOutcomeEvent() {
						isRanked = worldGenDBRo.GetIsRankedRun(),
						difficultyTier = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldGenDBRo.GetRunDifficultyLevel()),
						runType = WorldGenerationHelper.GetRunType(worldGenDBRo).ToString(),
						characterClassGuid = selectedOptionCharacterClass,
						result = didWin
					}, worldEngine.AnalyticsIdentity);
				}
			}
		}

		/// <summary>
		/// Like the class stage outcome, sends one event per classed friendly unit with its
		/// accessories, drafted abilities and vestige status effects. Here the layer counter goes
		/// in value4, and the encounter guid comes from the caller.
		/// </summary>
		public static void TrackBattleOutcomeItems(
			bool isWinCondMet,
			string encounterGuid,
			WorldState worldState,
			WorldEngine worldEngine,
			WorldStateChanges worldStateChanges,
			AssetLibrary assetLibrary
		) {
			WorldGenerationDB.IReadonly worldGenDBRo = worldState.GetWorldGenerationDBRo();
			AbilityDB.IReadonly abilityDBRo = worldState.GetAbilityDBRo();
			InventoryDB.IReadonly inventoryDBRo = worldState.GetInventoryDBRo();
			using UsingGenericPoolObject<List<EntityHandle>> friendlyUnitHandles = GenericPools.GetList(out List<EntityHandle> friendlyUnits, worldState.GetUnitCombatDBRo().GetUnitsOnTeam(Team.Friendly));

			foreach (EntityHandle unitOnTeam in friendlyUnits) {
				if (worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(unitOnTeam, out string selectedOptionCharacterClass)) {
					using UsingGenericPoolObject<List<string>> abilityObj = GenericPools.GetList(out List<string> draftedAbilities, abilityDBRo.GetAbilitiesDraftedInRun(unitOnTeam));
					using UsingGenericPoolObject<List<string>> itemObj = GenericPools.GetList(out List<string> draftedItems);
					using UsingGenericPoolObject<List<string>> vestigeObj = GenericPools.GetList(out List<string> vestigeSetStatusEffects);
					// Uses the same collection as the stage outcome, so both events report items
					// and set effects the same way.
					CollectVestigeData(unitOnTeam, inventoryDBRo, worldState, worldEngine, worldStateChanges, assetLibrary, draftedItems, vestigeSetStatusEffects);

					Analytics.Track(new AnalyticsEvent.BattleOutcomeItemsEvent() {
						isRanked = worldGenDBRo.GetIsRankedRun(),
						difficultyTier = DifficultyHelper.GetTierLevel(assetLibrary.GetOrLoadGlobalGameData(), worldGenDBRo.GetRunDifficultyLevel()),
						runType = WorldGenerationHelper.GetRunType(worldGenDBRo).ToString(),
						characterClassGuid = selectedOptionCharacterClass,
						stageGuid = worldGenDBRo.GetStageGuid(),
						challengeRating = worldGenDBRo.GetRunDifficultyLevel(),
						encounterGuid = encounterGuid,
						maxPlayerCount = worldGenDBRo.GetMaxPlayerCount(),
						result = isWinCondMet,
						value4 = worldGenDBRo.GetAbsoluteLayerCounter(),
						itemsArray = draftedItems.ToArray(),
						abilitiesArray = draftedAbilities.ToArray(),
						statusEffectsArray = vestigeSetStatusEffects.ToArray()
					}, worldEngine.AnalyticsIdentity);
				}
			}
		}

		/// <summary>
		/// Appends to the caller's lists without clearing them. Item guids are added once per
		/// matching slot, so a guid can repeat, while status effects are added only if not already
		/// present.
		/// </summary>
		private static void CollectVestigeData(
			EntityHandle unitOnTeam,
			InventoryDB.IReadonly inventoryDBRo,
			WorldState worldState,
			WorldEngine worldEngine,
			WorldStateChanges worldStateChanges,
			AssetLibrary assetLibrary,
			List<string> draftedItems,
			List<string> vestigeSetStatusEffects
		) {
			// Each inventory state of the unit is checked; non-equipment slots and items whose
			// data cannot be resolved are skipped.
			foreach (WorldHandle.Handle<WorldHandle.Inventory> inventoryStateHandle in inventoryDBRo.GetInventoryStates(unitOnTeam)) {
				InventoryLocation inventoryLocation = inventoryDBRo.GetInventoryLocation(unitOnTeam, inventoryStateHandle);

				// Only track accessories (equipment).
				bool isEquipment = inventoryLocation.Type.IsActiveEquipmentLocation()
					&& PaperdollLocationTypeHelper.LocationIndexToPaperdollType(inventoryLocation.Index).IsAccessorySlot();
				// The item guid is recorded before checking for EquipmentData, so accessories
				// without equipment data still appear in draftedItems but add no status effects.
				if (isEquipment
					&& InventoryDBHelper.TryGetItemData(inventoryDBRo.GetItemEntityHandle(unitOnTeam, inventoryStateHandle), worldState,
					assetLibrary, out IItemable itemable)) {
					draftedItems.Add(itemable.Guid);
					if (assetLibrary.TryGetData<EquipmentData>(itemable.Guid, out EquipmentData equip)) {
						IReadOnlyList<VestigeSetData> vestigeSetDatas = equip.GetVestigeSetDatas();
						foreach (VestigeSetData vestigeSetData in vestigeSetDatas) {
							// Only sets for which a tier is currently found contribute. Each
							// tier's status effect guids are merged, skipping duplicates across
							// sets and items.
							if (SetBonusHelper.TryGetSetBonusTier(vestigeSetData.SetBonusStatGuid, unitOnTeam, out VestigeSetTier vestigeSetTier, worldEngine, worldState, assetLibrary, worldStateChanges)) {
								foreach (string statusEffect in vestigeSetTier.TierStatusEffectsGuids) {
									if (!vestigeSetStatusEffects.Contains(statusEffect)) {
										vestigeSetStatusEffects.Add(statusEffect);
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
