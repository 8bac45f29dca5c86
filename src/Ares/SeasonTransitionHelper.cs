/*
 * Rewrites a player's data at a season transition: stats, claimed and pending season rewards,
 * quests, tracked quests, player record variable sets and the season level history. Each method
 * changes the wrapper it is given in place, mostly by building a new list and assigning its array
 * back. Some methods read stats that others change. RecordSeasonLevelHistoryEntry reads the stat
 * that ResetLevelAndXP sets to 1. ResetSeasonalClaimedRewards reads two of the stats that
 * SetRankedDifficultyLevelToSeasonTransitionMax clamps. So the call order decides which values
 * they see.
 */
namespace LansaLix.Ares {
	using System.Collections.Generic;
	using System.Linq;
	using LansaLix.Ares.Networking;
	using LansaLix.Ares.SharedSOs;
	using System;

	public static class SeasonTransitionHelper {
		/// <summary>
		/// Dictionary key pairing a record set id with a position in that set; as a struct with
		/// default equality, two keys match when both fields are equal.
		/// </summary>
		public struct PlayerRecordSetIdAndPosition {
			public int SetId;
			public int SetPosition;

			public PlayerRecordSetIdAndPosition(int setId, int setPosition) {
				this.SetId = setId;
				this.SetPosition = setPosition;
			}
		}

		/// <summary>
		/// Sets every stat with the first guid to 1 and every stat with the second guid to 0; all
		/// other stats are untouched.
		/// </summary>
		public static void ResetLevelAndXP(StatsWrapper statsWrapper, SharedDataLoader.AssetLibrary assetLibrary) {
			foreach (Stat stat in statsWrapper.stats) {
				if (stat.statDataGuid == "ggntvzpF") {
					stat.value = 1;
				}
				else if (stat.statDataGuid == "RPXu6D7I") {
					stat.value = 0;
				}
			}
		}

		/// <summary>
		/// Caps each of the three listed stats at the global clamp value, so it can only lower
		/// them: with a clamp of 25, a value of 37 becomes 25 and a value of 10 stays 10.
		/// </summary>
		public static void SetRankedDifficultyLevelToSeasonTransitionMax(StatsWrapper statsWrapper, SharedDataLoader.AssetLibrary assetLibrary) {
			foreach (Stat stat in statsWrapper.stats) {
				if (stat.statDataGuid == "ewyMKwUQ" ||
					stat.statDataGuid == "YhryT6Wf" ||
					stat.statDataGuid == "gQKLeQ3n") {
					stat.value = Math.Min(stat.value, assetLibrary.GetOrLoadGlobalGameData().SeasonTransitionRankedDifficultyLevelClamp);
				}
			}
		}

		/// <summary>
		/// Builds the claimed reward list from nothing and replaces the old one, so any old claim
		/// not re-derived by one of the three passes below is dropped; pending rewards are then cut
		/// down to those that are claimed again.
		/// </summary>
		public static void ResetSeasonalClaimedRewards(PlayerDataWrapper playerDataWrapper, SharedDataLoader.AssetLibrary assetLibrary) {
			IReadOnlyList<DifficultyTierData> difficultyTierDatas = assetLibrary.GetDataList<DifficultyTierData>();

			SeasonsWrapper seasonsWrapper = playerDataWrapper.Seasons;
			List<Networking.ClaimedSeasonReward> newClaimedRewards = new List<Networking.ClaimedSeasonReward>();

			foreach (Networking.SeasonProgress seasonSeasonProgress in seasonsWrapper.season.allRewardSeasonsProgress)
			{
				// Progress entries whose season data cannot be found add no rewards.
				if (assetLibrary.TryGetData(seasonSeasonProgress.progressForSeasonDataGuid, out SeasonData seasonData, true))
				{
					SeasonRewardListData seasonRewards = seasonData.SeasonRewardListData;
					int maxSeasonLevel = seasonRewards.GetMaxLevel();
					// Array.Find returns null when no id matches, so the pass counts as owned only
					// when its id appears in battlePassItemIds.
					bool hasPremiumSeasonPass = playerDataWrapper.battlePassItemIds != null && Array.Find(playerDataWrapper.battlePassItemIds, x => x == seasonData.PremiumPassId) != null;

					// unlock for each player level
					for (int i = 1; i <= maxSeasonLevel; i++) {
						// Free rewards are claimed only up to the progress level, while premium
						// rewards, when the pass is owned, are claimed for every level through
						// maxSeasonLevel; with progress 3 and a maximum of 5, free rewards come
						// from levels 1 to 3 and premium from 1 to 5. Levels with no reward entry
						// are skipped.
						if (seasonRewards.TryGetSeasonRewardsForLevel(i, out SeasonRewardsForLevel rewards)) {
							SeasonRewardData freeReward = rewards.GetFreeReward();
							if (freeReward != null && i <= seasonSeasonProgress.progressLevelForSeason) {
								newClaimedRewards.Add(new Networking.ClaimedSeasonReward(freeReward.Guid));
							}

							// unlock premium reward if player has premium pass
							if (hasPremiumSeasonPass) {
								SeasonRewardData premiumReward = rewards.GetPremiumReward();
								if (premiumReward != null) {
									newClaimedRewards.Add(new Networking.ClaimedSeasonReward(premiumReward.Guid));
								}
							}
						}
					}
				}
			}

			// unlock rewards for ANY season progress level (ex. shared items, such as board cosmetics) to keep validation happy on client
			SeasonItemUnlockRewardListData itemUnlockRewardListData = assetLibrary.GetOrLoadGlobalGameData().GetItemUnlockRewardListData();
			// These rewards are kept only if already present in the old claimedSeasonRewards,
			// which can still be read here because it is not overwritten until the end of the
			// method.
			for (int itemRewardUnlockIndex = 0; itemRewardUnlockIndex < itemUnlockRewardListData.ItemUnlockRewards.Count; itemRewardUnlockIndex++) {
				SeasonItemUnlockRewardsForLevel itemReward = itemUnlockRewardListData.ItemUnlockRewards[itemRewardUnlockIndex];
				SeasonRewardData reward = itemReward.GetReward();
				// if it was already claimed
				if (reward != null && Array.Find(seasonsWrapper.season.claimedSeasonRewards, x => x.seasonRewardDataGuid == reward.Guid) != null) {
					newClaimedRewards.Add(new Networking.ClaimedSeasonReward(reward.Guid));
				}
			}

			// repopulate difficulty tier rewards
			int soloRankedDifficulty = 0;
			int mpRankedDifficulty = 0;
			// If several stats share a guid the last one wins; these are read from
			// playerDataWrapper.Stats, so clamping them beforehand changes which tiers qualify.
			foreach (Stat stat in playerDataWrapper.Stats.stats) {
				if (stat.statDataGuid == "gQKLeQ3n") {
					soloRankedDifficulty = stat.value;
				}

				if (stat.statDataGuid == "YhryT6Wf") {
					mpRankedDifficulty = stat.value;
				}
			}
			// A tier's reward is claimed when its StartingThreshold is at or below the matching
			// difficulty stat and the reward has no cosmetic or the player owns that cosmetic;
			// with thresholds 0, 10 and 20 and a solo value of 15, the first two tiers qualify.
			foreach (DifficultyTierData difficultyTierData in difficultyTierDatas) {
				if (difficultyTierData.StartingThreshold <= soloRankedDifficulty) {
					if (difficultyTierData.SoloSeasonReward != null) {
						if (difficultyTierData.SoloSeasonReward.CosmeticData == null || playerDataWrapper.cosmeticItemIds.Contains(difficultyTierData.SoloSeasonReward.CosmeticData.Guid)) {
							newClaimedRewards.Add(new Networking.ClaimedSeasonReward(difficultyTierData.SoloSeasonReward.Guid));
						}
					}
				}

				if (difficultyTierData.StartingThreshold <= mpRankedDifficulty) {
					if (difficultyTierData.MpSeasonReward != null) {
						if (difficultyTierData.MpSeasonReward.CosmeticData == null || playerDataWrapper.cosmeticItemIds.Contains(difficultyTierData.MpSeasonReward.CosmeticData.Guid)) {
							newClaimedRewards.Add(new Networking.ClaimedSeasonReward(difficultyTierData.MpSeasonReward.Guid));
						}
					}
				}
			}

			List<Networking.PendingSeasonReward> pendingRewards = new List<Networking.PendingSeasonReward>(seasonsWrapper.season.pendingSeasonRewards);
			// Walks backwards so RemoveAt does not shift entries not yet visited; a pending reward
			// stays only if its guid is in the new claimed list.
			for (int i = pendingRewards.Count - 1; i >= 0; i--) {
				if (newClaimedRewards.Find(claimedReward => claimedReward.seasonRewardDataGuid == pendingRewards[i].seasonRewardDataGuid) == null) {
					pendingRewards.RemoveAt(i);
				}
			}

			seasonsWrapper.season.pendingSeasonRewards = pendingRewards.ToArray();
			seasonsWrapper.season.claimedSeasonRewards = newClaimedRewards.ToArray();
		}

		/// <summary>
		/// Removes quests and tracked quest ids whose quest set has
		/// ResetProgressOnSeasonTransition; an entry whose quest data or quest set cannot be
		/// resolved is kept.
		/// </summary>
		public static void RemoveSeasonalQuestProgress(QuestsWrapper questWrapper, SharedDataLoader.AssetLibrary assetLibrary) {
			List<Quest> newQuests = new List<Quest>(questWrapper.quests);
			List<string> newTrackedQuestDataIds = new List<string>(questWrapper.trackedQuests);

			// remove quests
			for (int i = newQuests.Count - 1; i >= 0; i--) {
				Quest quest = newQuests[i];

				if (assetLibrary.TryGetData(quest.dataId, out QuestData questData, false) && 
					assetLibrary.GetQuestRegistry().TryGetQuestSetForQuest(questData, out QuestSetData questSet) &&
					questSet.ResetProgressOnSeasonTransition) {
					newQuests.RemoveAt(i);
				}
			}

			// remove tracked quests
			for (int i = newTrackedQuestDataIds.Count - 1; i >= 0; i--) {
				var questDataId = newTrackedQuestDataIds[i];

				if (assetLibrary.TryGetData(questDataId, out QuestData questData, false) &&
					assetLibrary.GetQuestRegistry().TryGetQuestSetForQuest(questData, out QuestSetData questSet) &&
					questSet.ResetProgressOnSeasonTransition) {
					newTrackedQuestDataIds.RemoveAt(i);
				}
			}

			questWrapper.quests = newQuests.ToArray();
			questWrapper.trackedQuests = newTrackedQuestDataIds.ToArray();
		}

		/// <summary>
		/// Decodes every stored variable set, zeroes the values that do not carry over, and writes
		/// back only the sets that still hold data.
		/// </summary>
		public static void RemoveSeasonalPlayerRecords(RecordsWrapper recordsWrapper, SharedDataLoader.AssetLibrary assetLibrary) {
			List<IPlayerRecordVariableSet> variableSets = new List<IPlayerRecordVariableSet>();
			/// Parse out the variable sets from the player_records.json file //
			foreach (RecordVariableSet ps in recordsWrapper.variableSets) {
				// Sets with any other data type are not added here, so they are absent from the
				// array written back at the end.
				switch (ps.setDataType) {
					case PlayerRecordVariableDataType.Byte:
						variableSets.Add(new PlayerRecordByteVariableSet(ps.setId, ps.base64EncodedData));
						break;
					case PlayerRecordVariableDataType.Bool:
						variableSets.Add(new PlayerRecordBoolVariableSet(ps.setId, ps.base64EncodedData));
						break;
					case PlayerRecordVariableDataType.Integer:
						variableSets.Add(new PlayerRecordIntegerVariableSet(ps.setId, ps.base64EncodedData));
						break;
				}
			}
			///////////////////////////////////////////////////////////////////////

			IReadOnlyList<PlayerRecordVariableData> recordVariables = assetLibrary.GetDataList<PlayerRecordVariableData>();
			/// Create a quick lookup of the season-transition variable lifetimes //
			Dictionary<PlayerRecordSetIdAndPosition, PlayerRecordVariableData> playerRecordVariables = new Dictionary<PlayerRecordSetIdAndPosition, PlayerRecordVariableData>();
			// Only Perpetual variables enter the lookup, and for duplicate set and position pairs
			// the first one listed is kept.
			foreach (var prv in recordVariables) {
				PlayerRecordSetIdAndPosition varSet = new PlayerRecordSetIdAndPosition(prv.SetId, prv.SetPosition);
				if (prv.Lifetime == PlayerRecordVariableLifetime.Perpetual) {
					if (!playerRecordVariables.ContainsKey(varSet)) {
						playerRecordVariables.Add(varSet, prv);
					}
				}
			}
			///////////////////////////////////////////////////////////////////////

			// Clear out the variable sets
			foreach (IPlayerRecordVariableSet ps in variableSets) {
				for(int i = 0; i < ps.NumElements(); i++) {
					// An element is zeroed unless a Perpetual variable is defined at that set and
					// position with ResetOnSeasonTranstion false; position 4 backed by such a
					// variable keeps its value, while position 5 with no Perpetual definition is
					// cleared.
					if (!playerRecordVariables.TryGetValue(new PlayerRecordSetIdAndPosition(ps.SetId, i), out PlayerRecordVariableData variableData) || variableData.ResetOnSeasonTranstion) {
						switch (ps.DataType) {
							case PlayerRecordVariableDataType.Byte:
								// The type check covers a set whose DataType does not match its
								// concrete class; such a set is left as it is.
								if (ps is PlayerRecordByteVariableSet byteVariableSet) {
									byteVariableSet.SetValue(i, 0);
								}
								break;
							case PlayerRecordVariableDataType.Integer:
								if (ps is PlayerRecordIntegerVariableSet intVariableSet) {
									intVariableSet.SetValue(i, 0);
								}
								break;
							case PlayerRecordVariableDataType.Bool:
								if (ps is PlayerRecordBoolVariableSet boolVariableSet) {
									boolVariableSet.SetValue(i, false);
								}
								break;
						}
					}					
				}
			}

			List<RecordVariableSet> newVariableSets = new List<RecordVariableSet>();
			foreach (var ps in variableSets) {
				// Sets left with no data after compaction are dropped rather than stored empty.
				ps.CompactData();
				if (ps.HasAnyData()) {
					newVariableSets.Add(new RecordVariableSet() {
						setId = ps.SetId,
						setDataType = ps.DataType,
						base64EncodedData = ps.ToBase64()
					});
				}
			}

			recordsWrapper.variableSets = newVariableSets.ToArray();
		}

		/// <summary>
		/// Appends the value of the stat that ResetLevelAndXP sets to 1, tagged with the current
		/// season guid, so it must run before that reset to keep the value reached; with no current
		/// season it changes nothing.
		/// </summary>
		public static void RecordSeasonLevelHistoryEntry(SeasonsWrapper seasonsWrapper, StatsWrapper statsWrapper) {
			if (string.IsNullOrEmpty(seasonsWrapper.season.currentSeasonGuid)) {
				return;
			}

			List<Networking.SeasonLevelHistoryEntry> newHistoryEntries = new List<Networking.SeasonLevelHistoryEntry>(seasonsWrapper.season.seasonLevelHistory);

			// find our current level
			foreach (Stat stat in statsWrapper.stats) {
				if (stat.statDataGuid == "ggntvzpF") {
					Networking.SeasonLevelHistoryEntry newHistoryEntry = new Networking.SeasonLevelHistoryEntry(seasonsWrapper.season.currentSeasonGuid, stat.value);
					newHistoryEntries.Add(newHistoryEntry);
					// Only the first matching stat is recorded; if none matches, the history is
					// reassigned with its old entries.
					break;
				}
			}

			seasonsWrapper.season.seasonLevelHistory = newHistoryEntries.ToArray();
		}
	}
}
