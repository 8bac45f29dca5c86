/*
 * Keeps a player's season state in step across three places: backend save data, the per-player
 * SeasonDB held in WorldState, and the season asset definitions in AssetLibrary. Loader methods
 * copy backend values straight into SeasonDB. Query methods scan reward lists in level or rank
 * order and return the first reward that matches a pending or claimed test. The Claim methods walk
 * every level, ranked tier, villain-kill rank and achievement count the player has reached, and
 * record each unclaimed reward as both claimed and pending; a pending entry is what
 * TryConstructGrantSeasonItemRequestForPendingReward turns into a grant request.
 * HandleSeasonChange and ResetSeason work on save wrappers rather than SeasonDB, wiping seasonal
 * data when the stored season guid differs from the current season's.
 */
#define LANSALIX_LOGGING_ENABLED
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.SharedDataLoader;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using static LansaLix.Ares.Networking.BackendStoreService;
using LansaLix.Ares.SharedSOs;
using LansaLix.ReplaySystem;



namespace LansaLix.Ares
{
	public static class SeasonHelper
	{
		/// <summary>
		/// Value CheatForceSeasonReset writes into SeasonDB in place of a real season guid.
		/// </summary>
		public const string FakeSeasonGuid = "FakeSeasonGuid";
		/// <summary>
		/// Asset guids that IsPremiumSeason1Or2Reward and TryGetNextPendingPremiumSeason1Or2Reward
		/// use to look up these two SeasonData assets directly; the strings are used only as lookup
		/// keys.
		/// </summary>
		public const string SeasonOneDataGuid = "PwBbw0Fl";
		public const string SeasonTwoDataGuid = "6eLfJ0QQ";

		/// <summary>
		/// Stores both guids as given, with no check that they resolve to assets; UpdateSeason
		/// writes the same two SeasonDB fields.
		/// </summary>
		public static void LoadSeasonData(EntityHandle playerHandle, string seasonDataGuid, string seasonSliceDataGuid, WorldState worldState)
		{
			SeasonDB seasonDB = worldState.GetSeasonDB();
			seasonDB.SetCurrentSeasonGuid(playerHandle, seasonDataGuid);
			seasonDB.SetCurrentSeasonSliceGuid(playerHandle, seasonSliceDataGuid);
		}

		public static void LoadSeasonsProgressData(EntityHandle playerHandle, string selectedSeasonGuid, Networking.SeasonProgress[] seasonsProgress, int seasonItemUnlockProgress, WorldState worldState)
		{
			SeasonDB seasonDB = worldState.GetSeasonDB();

			// The selected season is written before the per-season levels; the array entries may
			// cover several seasons, not only the selected one.
			seasonDB.SetSelectedRewardsSeasonGuid(playerHandle, selectedSeasonGuid);

			foreach (var seasonProgress in seasonsProgress)
			{
				// Entries without a season guid are skipped rather than written under an empty
				// key. Every other entry is passed to SeasonDB in array order.
				if (string.IsNullOrEmpty(seasonProgress.progressForSeasonDataGuid))
				{
					continue;
				}
				seasonDB.SetSeasonRewardsProgressLevel(playerHandle,
					seasonProgress.progressForSeasonDataGuid,
					seasonProgress.progressLevelForSeason);
			}

			// The item-unlock progress counter is one value per player, not one per season;
			// TryIncrementSeasonLevelItemUnlockProgress raises it and resets it.
			seasonDB.SetSeasonItemUnlockProgressLevel(playerHandle, seasonItemUnlockProgress);
		}

		public static void LoadPendingSeasonReward(EntityHandle playerHandle, string seasonDataGuid, string seasonRewardDataGuid, WorldState worldState)
		{
			worldState.GetSeasonDB().AddPendingSeasonReward(playerHandle, seasonDataGuid, seasonRewardDataGuid);
		}

		public static void LoadClaimedSeasonReward(EntityHandle playerHandle, string seasonRewardDataGuid, WorldState worldState)
		{
			worldState.GetSeasonDB().AddClaimedSeasonReward(playerHandle, seasonRewardDataGuid);
		}

		public static void LoadPremiumPassesOwned(EntityHandle playerHandle, string[] premiumPassesOwnedGuids, SeasonDB seasonDb, WorldStateChanges worldStateChanges)
		{
			// Each owned pass guid is added before the change event is queued, so anything
			// reacting to the event can already read ownership from SeasonDB.
			foreach (var premiumPassOwnedForSeasonGuid in premiumPassesOwnedGuids)
			{
				seasonDb.AddPremiumPassOwnedGuid(playerHandle, premiumPassOwnedForSeasonGuid);
			}

			// The event carries the same array that was loaded, so listeners receive the full set
			// of pass guids and not only the newly added ones.
			worldStateChanges.Add(new WorldStateChangeLoadedSeasonPremiumPasses(playerHandle, premiumPassesOwnedGuids), false);
		}

		public static void LoadSeasonLevelHistory(EntityHandle playerHandle, Networking.SeasonLevelHistoryEntry[] seasonLevelHistory, WorldState worldState)
		{
			SeasonDB seasonDB = worldState.GetSeasonDB();
			// History entries are appended in array order, one call per entry.
			foreach (var seasonLevelHistoryEntry in seasonLevelHistory)
			{
				seasonDB.AddSeasonLevelHistoryEntry(playerHandle, seasonLevelHistoryEntry.seasonDataGuid, seasonLevelHistoryEntry.seasonLevel);
			}
		}

		public static string CurrentSeasonGuid(GlobalGameData globalGameData)
		{
			// Reads the current season from global game data, not from any per-player record.
			return globalGameData.GetCurrentSeasonData().Guid;
		}

		/// <summary>
		/// Picks the slice the current season is in by the real clock plus the player's cheat hour
		/// shift, then passes the result through the replay helper before returning it.
		/// </summary>
		public static string CurrentSeasonSliceGuid(EntityHandle entityHandle, GlobalGameData globalGameData, SeasonDB.IReadonly seasonDbRo)
		{
			SeasonData seasonData = globalGameData.GetCurrentSeasonData();

			// The cursor starts at the season start and moves forward by each slice's relative
			// start in turn, so each slice offset counts from the previous slice, not from the
			// season start.
			DateTime seasonTimeProgressCursor = seasonData.StartDateTimeUtc.ToDateTime();
			DateTime utcNow = System.DateTime.UtcNow;

			// A non-zero shift moves the clock by whole hours. A negative value moves it back.
			int cheatSeasonTimeShiftInHours = seasonDbRo.GetCheatSeasonTimeShiftHours(entityHandle);
			if (cheatSeasonTimeShiftInHours != 0)
			{
				utcNow += new TimeSpan(cheatSeasonTimeShiftInHours, 0, 0);
			}

			// If no slice start has been reached yet, the default slice is the answer.
			string sliceGuid = seasonData.DefaultSeasonSlice.Guid;
			foreach (var sliceData in seasonData.SeasonSlices)
			{
				DateTimeUtcWrapper relativeStartDateTimeUtc = sliceData.RelativeStartDateTimeUtc;
				// The relative start is split into days, hours, minutes and seconds and rebuilt as
				// a TimeSpan with the (days, hours, minutes, seconds) constructor.
				TimeSpan timeSpanToSlice = new TimeSpan(relativeStartDateTimeUtc.Day, relativeStartDateTimeUtc.Hours, relativeStartDateTimeUtc.Minutes, relativeStartDateTimeUtc.Seconds);
				seasonTimeProgressCursor += timeSpanToSlice;
				// There is no break, so every slice whose cumulative start has passed overwrites
				// the previous choice and the last one reached wins. Example: season start day 0,
				// slices with relative starts of 7 and 7 days give cursors at day 7 and day 14; at
				// day 10 the first slice is chosen, at day 15 the second.
				if (utcNow >= seasonTimeProgressCursor)
				{
					sliceGuid = sliceData.Guid;
				}
			}

			string currentSeasonSliceGuid = seasonDbRo.GetCurrentSeasonSliceGuid(entityHandle);
			// sliceGuid is passed by ref together with the slice guid already stored for the
			// player, so the value returned can be whatever the replay helper leaves in it.
			ReplayHelper.Replay.RecPlayLastPassedSeasonSliceGuid(ref sliceGuid, currentSeasonSliceGuid);

			return sliceGuid;
		}

		/// <summary>
		/// The result is negative once the shifted clock is past the season end. Example: end
		/// 10:00, now 08:00, shift +3 hours gives 11:00, so the result is -1 hour.
		/// </summary>
		public static TimeSpan TimeRemainingThisSeason(EntityHandle playerHandle, SeasonDB.IReadonly seasonDbRo, SeasonData currentSeasonData)
		{
			DateTime utcNow = SystemTime.DateTime.UtcNow;
			int cheatSeasonTimeShiftInHours = seasonDbRo.GetCheatSeasonTimeShiftHours(playerHandle);
			if (cheatSeasonTimeShiftInHours != 0)
			{
				utcNow += new TimeSpan(cheatSeasonTimeShiftInHours, 0, 0);
			}
			return currentSeasonData.EndDateTimeUtc.ToDateTime() - utcNow;
		}

		public static IReadOnlyList<SeasonData> GetAllSeasonDatas(AssetLibrary assetLibrary)
		{
			return assetLibrary.GetDataList<SeasonData>();
		}

		public static bool IsPremiumCurrencyReward(string seasonRewardDataGuid, AssetLibrary assetLibrary)
		{
			// A reward guid that does not resolve to a SeasonRewardData reports false, the same as
			// a reward with no currency code.
			if (assetLibrary.TryGetData(seasonRewardDataGuid, out SeasonRewardData seasonRewardData))
			{
				// A non-zero PremiumCurrencyCode marks a currency reward;
				// TryConstructGrantSeasonItemRequestForPendingReward uses the same field as the
				// IAP item code.
				return seasonRewardData.PremiumCurrencyCode != 0;
			}

			return false;
		}

		/// <summary>
		/// Searches every season asset, level by level, free reward before premium. If the same
		/// reward guid appears in two seasons, the first season in asset-list order is returned.
		/// </summary>
		public static bool TryGetSeasonDataWithReward(string rewardDataGuid, AssetLibrary assetLibrary, out SeasonData seasonData)
		{
			seasonData = null;
			// Only a null or empty guid returns false.
			if (string.IsNullOrEmpty(rewardDataGuid))
			{
				return false;
			}

			foreach (var cachedSeasonData in GetAllSeasonDatas(assetLibrary))
			{
				foreach (var seasonRewardsPerLevel in cachedSeasonData.SeasonRewardListData.SeasonRewardsForLevel)
				{
					SeasonRewardData freeReward = seasonRewardsPerLevel.GetFreeReward();
					SeasonRewardData premiumReward = seasonRewardsPerLevel.GetPremiumReward();
					if (freeReward != null && freeReward.Guid == rewardDataGuid)
					{
						seasonData = cachedSeasonData;
						return true;
					}

					if (premiumReward != null && premiumReward.Guid == rewardDataGuid)
					{
						seasonData = cachedSeasonData;
						return true;
					}
				}
			}

			// When no season lists the reward, the current season is returned and the result is
			// still true. A true result therefore does not mean a match was found.
			seasonData = assetLibrary.GetOrLoadGlobalGameData().GetCurrentSeasonData();
			return true;
		}

		public static SeasonData GetSeasonDataSelectedByPlayer(EntityHandle playerHandle, SeasonDB.IReadonly seasonDbRo, AssetLibrary assetLibrary)
		{
			// The player's selected season guid may be missing or not an asset; in that case the
			// current season is used, so callers always get a SeasonData back.
			if (assetLibrary.TryGetData(seasonDbRo.GetSelectedRewardsSeasonGuid(playerHandle), out SeasonData selectedSeason, false))
			{
				return selectedSeason;
			}

			return assetLibrary.GetOrLoadGlobalGameData().GetCurrentSeasonData();
		}

		public static bool GetPremiumRewardsAvailableForPlayerSelectedSeason(EntityHandle playerHandle, SeasonDB.IReadonly seasonDbRo, AssetLibrary assetLibrary)
		{
			SeasonData selectedSeason = GetSeasonDataSelectedByPlayer(playerHandle, seasonDbRo, assetLibrary);
			// Pass ownership is checked with the selected season's PremiumPassId, so owning
			// another season's pass does not count here.
			return seasonDbRo.GetOwnsPremiumPass(playerHandle, selectedSeason.PremiumPassId);
		}

		public static bool TryIncrementSelectedSeasonRewardsProgressLevel(EntityHandle playerHandle, int amount, WorldState worldState, AssetLibrary assetLibrary)
		{
			SeasonDB seasonDB = worldState.GetSeasonDB();
			// The level and the max both come from the player-selected season, not the current
			// season.
			int currentSeasonProgressLevel = seasonDB.GetSelectedSeasonRewardsProgressLevel(playerHandle);
			int maxXPLevel = GetSeasonDataSelectedByPlayer(playerHandle, seasonDB, assetLibrary).SeasonRewardListData.GetMaxLevel();
			// Only the level before the increment is compared with the max, so the whole amount is
			// applied whenever the player is still below it.
			if (currentSeasonProgressLevel >= maxXPLevel)
			{
				return false; //we're done, stop leveling up
			}

			seasonDB.IncrementSelectedSeasonRewardsProgressLevel(playerHandle, amount);
			return true;
		}

		public static bool TrySetPlayerSelectedRewardsSeason(EntityHandle playerHandle, string selectedSeasonDataGuid, SeasonDB seasonDb, AssetLibrary assetLibrary)
		{
			//Sanity check that the guid we're marking as selected is for a valid season
			if (!assetLibrary.TryGetData(selectedSeasonDataGuid, out SeasonData _, false))
			{
				Log.Error(LogGroups.Engine, $"Attempted to select invalid Season Guid '{selectedSeasonDataGuid}' for player {playerHandle} season rewards");
				return false;
			}

			if (!seasonDb.GetHasEntity(playerHandle))
			{
				return false;
			}

			seasonDb.SetSelectedRewardsSeasonGuid(playerHandle, selectedSeasonDataGuid);
			return true;
		}

		/// <summary>
		/// Returns the first reward, in list order, that IsInnerSeasonRewardClaimed reports as
		/// unclaimed. Within a level the free reward is tried before the premium one.
		/// </summary>
		public static bool TryGetFirstUnclaimedSeasonRewardForSeasonLevel(EntityHandle playerHandle,
													SeasonRewardListData seasonRewardListData,
													SeasonDB.IReadonly seasonDbRo,
													AssetLibrary assetLibrary,
													out SeasonRewardData outReward,
													out int outLevel,
													out bool isPremiumReward)
		{
			outReward = null;
			outLevel = -1;
			isPremiumReward = false;

			IReadOnlyList<SeasonRewardsForLevel> seasonRewardList = seasonRewardListData.SeasonRewardsForLevel;
			// Premium eligibility comes from the player-selected season's pass, whichever season
			// the passed list belongs to.
			bool premiumRewardAvailable = GetPremiumRewardsAvailableForPlayerSelectedSeason(playerHandle, seasonDbRo, assetLibrary);
			foreach (SeasonRewardsForLevel rewardsPerLevel in seasonRewardList)
			{
				int rewardsLevel = rewardsPerLevel.Level;
				SeasonRewardData freeReward = rewardsPerLevel.GetFreeReward();
				SeasonRewardData premiumReward = rewardsPerLevel.GetPremiumReward();
				// A reward that is still pending counts as unclaimed under
				// IsInnerSeasonRewardClaimed, so a pending reward can be returned here.
				if (freeReward != null && !IsInnerSeasonRewardClaimed(playerHandle, freeReward, seasonDbRo))
				{
					outReward = freeReward;
					outLevel = rewardsLevel;
					isPremiumReward = false;
					break;
				}

				if (premiumRewardAvailable && premiumReward != null && !IsInnerSeasonRewardClaimed(playerHandle, premiumReward, seasonDbRo))
				{
					outReward = premiumReward;
					outLevel = rewardsLevel;
					isPremiumReward = true;
					break;
				}
			}

			// Both out values are set together when a match is found, so this reports whether the
			// loop broke on a match.
			return outLevel != -1 && outReward != null;
		}

		/// <summary>
		/// Scans levels 1 to 200 of the player-selected season on one track, free or premium. It
		/// stops at the first reward that is pending or not yet claimed. When none matches, result
		/// stays null and the level stays -1.
		/// </summary>
		public static void TryGetNextPendingOrUnclaimedRewardForSeasonLevel(EntityHandle playerHandle, bool premium, WorldState.IReadonly worldStateRo,
			AssetLibrary assetLibrary, out SeasonRewardData result, out int levelWhenRewardIsClaimable)
		{
			assetLibrary.GetOrLoadGlobalGameData();
			SeasonDB.IReadonly seasonDB = worldStateRo.GetSeasonDBRo();
			SeasonData selectedSeason = GetSeasonDataSelectedByPlayer(playerHandle, seasonDB, assetLibrary);
			const int maxLevel = 200;
			result = null;
			levelWhenRewardIsClaimable = -1;

			for (int i = 1; i <= maxLevel; i++)
			{
				// Levels with no rewards entry are skipped, so the reported level is the level
				// number itself, not a list index.
				if (selectedSeason.SeasonRewardListData.TryGetSeasonRewardsForLevel(i, out SeasonRewardsForLevel rewardForLevel))
				{
					SeasonRewardData levelReward = premium ? rewardForLevel.GetPremiumReward() : rewardForLevel.GetFreeReward();
					if (levelReward != null)
					{
						bool isPending = seasonDB.IsSeasonRewardPending(playerHandle, levelReward.Guid);
						bool isClaimed = seasonDB.IsSeasonRewardClaimed(playerHandle, levelReward.Guid);
						// A reward that is both claimed and pending still matches, because the
						// pending test comes first.
						if (isPending || !isClaimed)
						{
							result = levelReward;
							levelWhenRewardIsClaimable = i;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks only the premium track, season one before season two, levels 1 through each
		/// season's max level. It returns false if neither season asset resolves or neither lists
		/// the reward.
		/// </summary>
		public static bool IsPremiumSeason1Or2Reward(string seasonRewardDataGuid, AssetLibrary assetLibrary)
		{
			{
				if (assetLibrary.TryGetData(SeasonOneDataGuid, out SeasonData seasonOneData, false))
				{
					int maxSeasonLevel = seasonOneData.SeasonRewardListData.GetMaxLevel();
					for (var rewardLevel = 1; rewardLevel <= maxSeasonLevel; rewardLevel++)
					{
						if (seasonOneData.SeasonRewardListData.TryGetSeasonRewardsForLevel(rewardLevel, out SeasonRewardsForLevel rewardForLevel))
						{
							SeasonRewardData premiumReward = rewardForLevel.GetPremiumReward();
							if (premiumReward != null && premiumReward.Guid == seasonRewardDataGuid)
							{
								return true;
							}
						}
					}
				}
			}

			{
				if (assetLibrary.TryGetData(SeasonTwoDataGuid, out SeasonData seasonTwoData, false))
				{
					int maxSeasonLevel = seasonTwoData.SeasonRewardListData.GetMaxLevel();
					for (var rewardLevel = 1; rewardLevel <= maxSeasonLevel; rewardLevel++)
					{
						if (seasonTwoData.SeasonRewardListData.TryGetSeasonRewardsForLevel(rewardLevel, out SeasonRewardsForLevel rewardForLevel))
						{
							SeasonRewardData premiumReward = rewardForLevel.GetPremiumReward();
							if (premiumReward != null && premiumReward.Guid == seasonRewardDataGuid)
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the first pending premium reward from season one, then season two, for a player
		/// who has a SeasonDB entity. On failure the out guid is empty rather than null.
		/// </summary>
		public static bool TryGetNextPendingPremiumSeason1Or2Reward(EntityHandle playerHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out string seasonRewardDataGuid)
		{
			SeasonDB.IReadonly seasondDBRo = worldStateRo.GetSeasonDBRo();
			if (seasondDBRo.GetHasEntity(playerHandle))
			{
				// The level range here is capped by the player-level balance max, not by each
				// season's reward max; levels with no rewards entry are skipped.
				int maxPlayerLevel = assetLibrary.GetOrLoadGlobalGameData().GetPlayerLevelBalanceData().GetMaxLevel();

				{
					if (assetLibrary.TryGetData(SeasonOneDataGuid, out SeasonData seasonOneData, false))
					{
						for (var playerLevel = 1; playerLevel <= maxPlayerLevel; playerLevel++)
						{
							if (seasonOneData.SeasonRewardListData.TryGetSeasonRewardsForLevel(playerLevel, out SeasonRewardsForLevel freeRewardForLevel))
							{
								SeasonRewardData premiumReward = freeRewardForLevel.GetPremiumReward();
								if (premiumReward != null && seasondDBRo.IsSeasonRewardPending(playerHandle, premiumReward.Guid))
								{
									seasonRewardDataGuid = premiumReward.Guid;
									return true;
								}
							}
						}
					}
				}

				{
					if (assetLibrary.TryGetData(SeasonTwoDataGuid, out SeasonData seasonTwoData, false))
					{
						for (var playerLevel = 1; playerLevel <= maxPlayerLevel; playerLevel++)
						{
							if (seasonTwoData.SeasonRewardListData.TryGetSeasonRewardsForLevel(playerLevel, out SeasonRewardsForLevel freeRewardForLevel))
							{
								SeasonRewardData premiumReward = freeRewardForLevel.GetPremiumReward();
								if (premiumReward != null && seasondDBRo.IsSeasonRewardPending(playerHandle, premiumReward.Guid))
								{
									seasonRewardDataGuid = premiumReward.Guid;
									return true;
								}
							}
						}
					}
				}
			}

			seasonRewardDataGuid = string.Empty;
			return false;
		}

		/// <summary>
		/// Walks the ranked tiers from index 0 on the chosen solo or multiplayer reward column. It
		/// returns the first reward that is pending or unclaimed, with rank set to its list index.
		/// </summary>
		public static bool TryGetNextPendingOrUnclaimedRewardForPlayerRank(EntityHandle playerHandle, SeasonRewardType seasonRewardType, WorldState.IReadonly worldStateRo,
			AssetLibrary assetLibrary, out SeasonRewardData result, out bool canClaim, out int rankWhenRewardIsClaimable)
		{
			GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
			SeasonDB.IReadonly seasonDB = worldStateRo.GetSeasonDBRo();

			DifficultyData rankedDifficultyData = globalGameData.RankedDifficultyData;
			for (int i = 0; i < rankedDifficultyData.DifficultyLevelData.Count; i++)
			{
				DifficultyTierData tierData = rankedDifficultyData.DifficultyLevelData[i];
				SeasonRewardData tierReward = seasonRewardType == SeasonRewardType.Solo ? tierData.SoloSeasonReward : tierData.MpSeasonReward;

				if (tierReward != null)
				{
					bool isPending = seasonDB.IsSeasonRewardPending(playerHandle, tierReward.Guid);
					bool isClaimed = seasonDB.IsSeasonRewardClaimed(playerHandle, tierReward.Guid);

					if (isPending || !isClaimed)
					{
						// canClaim is true only for a pending reward. An unclaimed reward that is
						// not pending still returns true but with canClaim false, marking it as
						// the next one to earn.
						canClaim = isPending;
						result = tierReward;
						rankWhenRewardIsClaimable = i;
						return true;
					}
				}
			}

			canClaim = false;
			result = null;
			rankWhenRewardIsClaimable = -1;
			return false;
		}

		/// <summary>
		/// Same scan as the ranked version, over the villain-kill rank list; the rank reported is
		/// the list index.
		/// </summary>
		public static bool TryGetNextPendingOrUnclaimedRewardForVillainKillRank(EntityHandle playerHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out SeasonRewardData result, out bool canClaim, out int rankWhenRewardIsClaimable)
		{
			GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
			SeasonDB.IReadonly seasonDB = worldStateRo.GetSeasonDBRo();
			VillainKillRankListData villainKillRankListData = globalGameData.GetVillainKillRankListData();
			for (int villainKillRank = 0; villainKillRank < villainKillRankListData.VillainKillRankData.Count; ++villainKillRank)
			{
				SeasonRewardData villainRankReward = villainKillRankListData.VillainKillRankData[villainKillRank].SeasonReward;

				if (villainRankReward != null)
				{
					bool isPending = seasonDB.IsSeasonRewardPending(playerHandle, villainRankReward.Guid);
					bool isClaimed = seasonDB.IsSeasonRewardClaimed(playerHandle, villainRankReward.Guid);
					if (isPending || !isClaimed)
					{
						canClaim = isPending;
						result = villainRankReward;
						rankWhenRewardIsClaimable = villainKillRank;
						return true;
					}
				}
			}

			canClaim = false;
			result = null;
			rankWhenRewardIsClaimable = -1;
			return false;
		}

		/// <summary>
		/// isPremiumReward selects exactly one track. A missing level entry or a null reward on
		/// that track does nothing.
		/// </summary>
		private static void ClaimUnclaimedSeasonRewardsForSeasonLevel(EntityHandle playerHandle, SeasonData seasonData, int progressLevel, bool isPremiumReward, SeasonDB seasonDb, WorldStateChanges worldStateChanges)
		{
			if (seasonData.SeasonRewardListData.TryGetSeasonRewardsForLevel(progressLevel, out SeasonRewardsForLevel rewardsForLevel))
			{
				SeasonRewardData freeReward = rewardsForLevel.GetFreeReward();
				SeasonRewardData premiumReward = rewardsForLevel.GetPremiumReward();
				if (isPremiumReward && premiumReward != null)
				{
					ClaimRewardIfUnclaimed(playerHandle, premiumReward, seasonData, seasonDb);
				}
				else if (!isPremiumReward && freeReward != null)
				{
					ClaimRewardIfUnclaimed(playerHandle, freeReward, seasonData, seasonDb);
				}
			}
		}

		private static void ClaimUnclaimedSeasonRewardsForVillainKillRankLevel(EntityHandle playerHandle, VillainKillRankListData villainKillRankListData, SeasonData seasonData, int villainRank, SeasonDB seasonDb, WorldStateChanges worldStateChanges)
		{
			// The range guard stops a rank outside the list, such as -1 or a count past the end,
			// from indexing it.
			if ((villainRank < 0) || (villainRank >= villainKillRankListData.VillainKillRankData.Count))
			{
				return;
			}

			SeasonRewardData villainRankReward = villainKillRankListData.VillainKillRankData[villainRank].SeasonReward;
			if (villainRankReward != null)
			{
				ClaimRewardIfUnclaimed(playerHandle, villainRankReward, seasonData, seasonDb);
			}
		}

		private static void ClaimUnclaimedSeasonRewardsForPlayerDifficultyTier(EntityHandle playerHandle, DifficultyData difficultyData, int difficultyTier, SeasonRewardType seasonRewardType, SeasonData seasonData, SeasonDB seasonDb, WorldStateChanges worldStateChanges)
		{
			// The range guard applies to tier indices, since callers loop from 0 up to a tier
			// level derived from stats.
			if ((difficultyTier < 0) || (difficultyTier >= difficultyData.DifficultyLevelData.Count))
			{
				return;
			}

			DifficultyTierData difficultyTierData = difficultyData.DifficultyLevelData[difficultyTier];
			SeasonRewardData seasonReward = seasonRewardType == SeasonRewardType.Solo ? difficultyTierData.SoloSeasonReward : difficultyTierData.MpSeasonReward;
			if (seasonReward != null)
			{
				ClaimRewardIfUnclaimed(playerHandle, seasonReward, seasonData, seasonDb);
			}
		}

		private static void ClaimUnclaimedSeasonRewardsForAchievementLevel(EntityHandle playerHandle, SeasonData seasonData, int progressLevel, SeasonDB seasonDb, WorldStateChanges worldStateChanges)
		{
			// Achievement levels are looked up by number; a level with no entry or no reward is
			// skipped.
			if (seasonData.SeasonAchievementRewardListData.TryGetSeasonRewardsForAchievementLevel(progressLevel, out SeasonRewardsForAchievementLevel rewardForLevel))
			{
				SeasonRewardData reward = rewardForLevel.GetReward();
				if (reward != null)
				{
					ClaimRewardIfUnclaimed(playerHandle, reward, seasonData, seasonDb);
				}
			}
		}

		/// <summary>
		/// Marks the reward claimed and queues a pending entry tagged with the season guid in one
		/// step. The claimed check makes repeat calls for the same reward do nothing, so the claim
		/// loops can run again without creating duplicate pending entries.
		/// </summary>
		public static void ClaimRewardIfUnclaimed(EntityHandle playerHandle, SeasonRewardData seasonRewardData, SeasonData seasonData, SeasonDB seasonDb)
		{
			if (!seasonDb.HasSeasonRewardBeenClaimed(playerHandle, seasonRewardData.Guid))
			{
				seasonDb.AddClaimedSeasonReward(playerHandle, seasonRewardData.Guid);
				seasonDb.AddPendingSeasonReward(playerHandle, seasonData.Guid, seasonRewardData.Guid);
			}
		}

		public static void ClaimUnclaimedSeasonRewardsForAllPlayersInRun(WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			using UsingGenericPoolObject<List<EntityHandle>> usingList = GenericPools.GetList(out List<EntityHandle> playersInRun);
			// Players are found through the unit combat DB; the null argument is passed through as
			// given.
			PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldState.GetUnitCombatDBRo(), playersInRun, null);
			foreach (EntityHandle playerHandle in playersInRun)
			{
				ClaimUnclaimedSeasonRewards(playerHandle, worldEngineRo, worldState, assetLibrary, worldStateChanges);
			}
		}

		/// <summary>
		/// Brings every reward the player has already reached into the claimed-and-pending state:
		/// season levels across all season assets, then ranked solo and multiplayer tiers,
		/// villain-kill ranks and achievement counts for the current season only.
		/// </summary>
		public static void ClaimUnclaimedSeasonRewards(EntityHandle playerHandle, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			SeasonDB seasonDb = worldState.GetSeasonDB();
			UnitCombatDB unitCombatDb = worldState.GetUnitCombatDB();
			GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

			// loop through all seasons
			foreach (SeasonData seasonData in GetAllSeasonDatas(assetLibrary))
			{
				// Premium ownership is checked per season, so the premium loop below runs only for
				// seasons whose pass the player owns.
				bool ownsPremiumPass = seasonDb.GetOwnsPremiumPass(playerHandle, seasonData.PremiumPassId);
				int playerLevel = unitCombatDb.GetFunctionalStat(playerHandle, "ggntvzpF");
				// Levels run from 1 through the player's level, read from a functional stat. The
				// same level is applied to every season asset, not only the current one.
				for (int level = 1; level <= playerLevel; ++level)
				{
					ClaimUnclaimedSeasonRewardsForSeasonLevel(playerHandle, seasonData, level, false, seasonDb, worldStateChanges);
				}
				if (ownsPremiumPass)
				{
					for (int level = 1; level <= playerLevel; ++level)
					{
						ClaimUnclaimedSeasonRewardsForSeasonLevel(playerHandle, seasonData, level, true, seasonDb, worldStateChanges);
					}
				}
			}

			// ranked solo and MP
			SeasonData currentSeason = globalGameData.GetCurrentSeasonData();
			int tierRankForMultiplayer = unitCombatDb.GetFunctionalStat(playerHandle, "YhryT6Wf");
			int levelForMultiplayer = DifficultyHelper.GetTierLevel(globalGameData, tierRankForMultiplayer);
			int tierRankForSolo = unitCombatDb.GetFunctionalStat(playerHandle, "gQKLeQ3n");
			int levelForSolo = DifficultyHelper.GetTierLevel(globalGameData, tierRankForSolo);
			// Loops include tier 0 and the tier level itself. Example: a solo tier level of 2
			// claims tiers 0, 1 and 2. Values past the tier list are dropped by the range guard.
			for (int i = 0; i <= levelForSolo; ++i)
			{
				ClaimUnclaimedSeasonRewardsForPlayerDifficultyTier(playerHandle, globalGameData.RankedDifficultyData, i, SeasonRewardType.Solo, currentSeason, seasonDb, worldStateChanges);
			}
			for (int i = 0; i <= levelForMultiplayer; ++i)
			{
				ClaimUnclaimedSeasonRewardsForPlayerDifficultyTier(playerHandle, globalGameData.RankedDifficultyData, i, SeasonRewardType.Multiplayer, currentSeason, seasonDb, worldStateChanges);
			}

			// villain kill ranks
			int villainKillsTotal = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerHandle, "JofB7eJe", worldEngineRo, worldState, assetLibrary).GetInt();
			// The villain-kill total is turned into a rank, and ranks 0 through that rank
			// inclusive are claimed. Example: a rank of 1 claims ranks 0 and 1.
			int villainRankTotal = VillainKillRankHelper.DetermineVillainKillRank(villainKillsTotal, globalGameData.GetVillainKillRankListData());
			for (int i = 0; i <= villainRankTotal; ++i)
			{
				ClaimUnclaimedSeasonRewardsForVillainKillRankLevel(playerHandle, globalGameData.GetVillainKillRankListData(), currentSeason, i, seasonDb, worldStateChanges);
			}

			// season achievements
			{
				// The achievement level is the count of finished season achievement quests, so
				// achievement levels 1 through that count are claimed.
				int currentSeasonPlayerAchievementLevel = GetCurrentSeasonPlayerAchievementLevel(playerHandle, worldEngineRo, worldState, assetLibrary);
				for (int progressLevel = 1; progressLevel <= currentSeasonPlayerAchievementLevel; ++progressLevel)
				{
					ClaimUnclaimedSeasonRewardsForAchievementLevel(playerHandle, currentSeason, progressLevel, seasonDb, worldStateChanges);
				}
			}
		}

		public static bool TryConstructGrantSeasonItemRequestForPendingReward(string playerId, PendingSeasonReward.IReadonly pendingReward, AssetLibrary assetLibrary, out GrantItemsRequest result)
		{
			result = null;
			// Both guids on the pending entry must resolve to assets, or no request is built.
			if (!assetLibrary.TryGetData(pendingReward.GetSeasonDataGuid(), out SeasonData seasonData))
			{
				return false;
			}

			if (!assetLibrary.TryGetData(pendingReward.GetSeasonRewardDataGuid(), out SeasonRewardData seasonRewardData))
			{
				return false;
			}

			var cosmeticItemIds = new List<string>();
			var iapItemCodes = new List<int>();

			CosmeticData cosmeticData = seasonRewardData.CosmeticData;
			CosmeticBundleData cosmeticBundleData = seasonRewardData.CosmeticBundleData;
			// Precedence is bundle, then single cosmetic, then currency code. A reward with a
			// bundle grants only the bundle's cosmetics, even if it also has a currency code.
			if (cosmeticBundleData != null)
			{
				foreach (var cosmetic in cosmeticBundleData.Cosmetics)
				{
					cosmeticItemIds.Add(cosmetic.Guid);
				}
			}
			else if (cosmeticData != null)
			{
				cosmeticItemIds.Add(cosmeticData.Guid);
			}
			else if (seasonRewardData.PremiumCurrencyCode != 0)
			{
				iapItemCodes.Add(seasonRewardData.PremiumCurrencyCode);
			}

			// A reward with none of the three still returns true with empty arrays. grantId is the
			// pending entry's transaction guid.
			result = new GrantItemsRequest
			{
				cosmeticItemIds = cosmeticItemIds.ToArray(),
				iapItemCodes = iapItemCodes.ToArray(),
				playerId = playerId,
				grantId = pendingReward.GetTransactionGuid(),
			};
			return true;
		}

		public static bool IsSeasonRewardValidForPlayer(EntityHandle playerHandle, string seasonRewardDataId, WorldState.IReadonly worldState, AssetLibrary assetLibrary)
		{
			// Valid means currently pending for this player. A reward that is claimed but no
			// longer pending reports false.
			foreach (PendingSeasonReward.IReadonly pendingReward in worldState.GetSeasonDBRo().GetPendingSeasonRewards(playerHandle))
			{
				if (pendingReward.GetSeasonRewardDataGuid() == seasonRewardDataId)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true if any reward at levels 0 through the player's selected-season progress
		/// level is still unclaimed under IsInnerSeasonRewardClaimed. Premium rewards count only
		/// when the player owns that season's pass.
		/// </summary>
		public static bool ShowSeasonRewardsConfirmationNotification(EntityHandle playerHandle, GlobalGameData globalGameData, SeasonDB.IReadonly seasonDbRo, UnitCombatDB.IReadonly unitCombatDbRo, AssetLibrary assetLibrary)
		{
			SeasonData selectedSeason = GetSeasonDataSelectedByPlayer(playerHandle, seasonDbRo, assetLibrary);
			int maxProgressLevel = seasonDbRo.GetSelectedSeasonRewardsProgressLevel(playerHandle);

			bool premiumRewardsAvailable = GetPremiumRewardsAvailableForPlayerSelectedSeason(playerHandle, seasonDbRo, assetLibrary);
			SeasonRewardListData seasonRewardListData = selectedSeason.SeasonRewardListData;

			for (int i = 0; i <= maxProgressLevel; i++)
			{
				// Levels with no rewards entry are skipped, so starting at 0 only matters if the
				// list has a level 0.
				if (seasonRewardListData.TryGetSeasonRewardsForLevel(i, out SeasonRewardsForLevel rewardForLevel))
				{
					SeasonRewardData freeReward = rewardForLevel.GetFreeReward();
					if (freeReward != null && !IsInnerSeasonRewardClaimed(playerHandle, freeReward, seasonDbRo))
					{
						return true;
					}

					if (premiumRewardsAvailable)
					{
						SeasonRewardData premiumReward = rewardForLevel.GetPremiumReward();
						if (premiumReward != null && !IsInnerSeasonRewardClaimed(playerHandle, premiumReward, seasonDbRo))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// A pending entry takes precedence: a reward that is pending reports false even if it is
		/// also in the claimed list. Since ClaimRewardIfUnclaimed adds both, a newly claimed reward
		/// reads as unclaimed here until its pending entry is gone. A reward in neither list also
		/// reports false.
		/// </summary>
		public static bool IsInnerSeasonRewardClaimed(EntityHandle playerHandle, SeasonRewardData reward, SeasonDB.IReadonly seasonDbRo)
		{
			foreach (PendingSeasonReward.IReadonly pendingReward in seasonDbRo.GetPendingSeasonRewards(playerHandle))
			{
				if (pendingReward.GetSeasonRewardDataGuid() == reward.Guid)
				{
					return false;
				}
			}

			foreach (ClaimedSeasonReward.IReadonly claimedReward in seasonDbRo.GetClaimedSeasonRewards(playerHandle))
			{
				if (claimedReward.GetSeasonRewardDataGuid() == reward.Guid)
				{
					return true;
				}
			}

			return false;
		}

		public static int GetMaxSeasonLevelWithRewards(SeasonData seasonData)
		{
			// The result is the largest Level field among the entries, whatever their order. An
			// empty list gives 0.
			int maxLevelWithRewards = 0;
			for (int i = 0; i < seasonData.SeasonRewardListData.SeasonRewardsForLevel.Count; i++)
			{
				maxLevelWithRewards = Math.Max(seasonData.SeasonRewardListData.SeasonRewardsForLevel[i].Level, maxLevelWithRewards);
			}

			return maxLevelWithRewards;
		}

		public static int GetCurrentSeasonPlayerAchievementLevel(EntityHandle playerHandle, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary)
		{
			// The level is a count of finished quests, not the position of the last one. Example:
			// finishing 3 of 10 season achievement quests gives level 3.
			int questsFinished = 0;
			IReadOnlyList<QuestData> seasonAchievementQuests = assetLibrary.GetQuestRegistry().GetSeasonAchievementQuests();
			foreach (QuestData seasonAchievementQuest in seasonAchievementQuests)
			{
				if (QuestHelper.QuestFinished(playerHandle, seasonAchievementQuest, worldEngineRo, worldState, assetLibrary))
				{
					questsFinished++;
				}
			}

			return questsFinished;
		}

		/// <summary>
		/// Returns true whenever an unlock reward is still available, whether or not this increment
		/// reaches its threshold. It returns false if the current season asset does not resolve or
		/// nothing is left to unlock.
		/// </summary>
		public static bool TryIncrementSeasonLevelItemUnlockProgress(EntityHandle playerHandle, int amount, WorldEngine.IReadonly worldEngine, WorldState worldState, AssetLibrary assetLibrary)
		{
			string currentSeasonGuid = CurrentSeasonGuid(assetLibrary.GetOrLoadGlobalGameData());
			if (!assetLibrary.TryGetData(currentSeasonGuid, out SeasonData currentSeasonData))
			{
				return false;
			}

			if (TryGetFirstUnclaimedSeasonLevelItemUnlockReward(playerHandle, worldEngine, worldState, assetLibrary, out SeasonRewardData rewardData, out int totalLevelUpCountToUnlock, out _))
			{
				SeasonDB seasonDb = worldState.GetSeasonDB();
				int newLevel = seasonDb.IncrementSeasonItemUnlockProgressLevel(playerHandle, amount);
				// Reaching the threshold claims the reward under the current season and sets
				// progress to 0. Example: LevelUpCount 5, progress 4, amount 3 gives 7, which is
				// at least 5, so the reward is claimed and progress becomes 0, not 2.
				if (newLevel >= totalLevelUpCountToUnlock)
				{
					seasonDb.AddClaimedSeasonReward(playerHandle, rewardData.Guid);
					seasonDb.AddPendingSeasonReward(playerHandle, currentSeasonData.Guid, rewardData.Guid);

					seasonDb.SetSeasonItemUnlockProgressLevel(playerHandle, 0);
				}

				return true;
			}

			return false;
		}

		public static bool TryGetFirstUnclaimedSeasonLevelItemUnlockReward(EntityHandle playerHandle, WorldEngine.IReadonly worldEngine, WorldState.IReadonly worldState, AssetLibrary assetLibrary,
			out SeasonRewardData rewardData, out int totalLevelUpCountToUnlock, out int remainingLevelUpCountToUnlock)
		{
			rewardData = null;
			totalLevelUpCountToUnlock = 0;
			remainingLevelUpCountToUnlock = 0;
			SeasonDB.IReadonly seasonDbRo = worldState.GetSeasonDBRo();
			SeasonItemUnlockRewardListData unlockRewards = assetLibrary.GetOrLoadGlobalGameData().GetItemUnlockRewardListData();

			// The first reward in list order that is not already unlocked is the target; later
			// entries wait until it is claimed.
			for (int i = 0; i < unlockRewards.ItemUnlockRewards.Count; i++)
			{
				SeasonItemUnlockRewardsForLevel rewardsPerUnlockLevel = unlockRewards.ItemUnlockRewards[i];
				SeasonRewardData reward = rewardsPerUnlockLevel.GetReward();
				if (reward != null && !IsSeasonLevelItemUnlockRewardAlreadyUnlocked(playerHandle, reward, worldEngine, worldState, assetLibrary))
				{
					rewardData = reward;
					totalLevelUpCountToUnlock = rewardsPerUnlockLevel.LevelUpCount;
					// Remaining is the reward's LevelUpCount minus the stored progress. Example: 5
					// - 2 = 3.
					remainingLevelUpCountToUnlock = rewardsPerUnlockLevel.LevelUpCount - seasonDbRo.GetSeasonItemUnlockProgressLevel(playerHandle);
					return true;
				}
			}

			return false;
		}

		public static bool TryFindNextPendingSeasonLevelItemUnlockReward(EntityHandle playerHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out SeasonRewardData rewardData)
		{
			rewardData = null;
			SeasonDB.IReadonly seasonDbRo = worldStateRo.GetSeasonDBRo();
			SeasonItemUnlockRewardListData unlockRewards = assetLibrary.GetOrLoadGlobalGameData().GetItemUnlockRewardListData();

			// Returns the first reward in list order that is pending; pending status alone
			// decides, whether or not the reward is also claimed.
			for (int i = 0; i < unlockRewards.ItemUnlockRewards.Count; i++)
			{
				SeasonRewardData reward = unlockRewards.ItemUnlockRewards[i].GetReward();
				if (reward != null && seasonDbRo.IsSeasonRewardPending(playerHandle, reward.Guid))
				{
					rewardData = reward;
					break;
				}
			}

			return rewardData != null;
		}

		private static bool IsSeasonLevelItemUnlockRewardAlreadyUnlocked(EntityHandle playerHandle, SeasonRewardData reward, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
		{
			// A reward that is not an item-unlock reward reports false here.
			// TryGetFirstUnclaimedSeasonLevelItemUnlockReward therefore treats it as still to
			// unlock.
			bool isItemUnlockReward = reward.IsItemUnlockReward();
			if (!isItemUnlockReward)
			{
				return false;
			}

			bool isClaimed = worldStateRo.GetSeasonDBRo().HasSeasonRewardBeenClaimed(playerHandle, reward.Guid);
			if (isClaimed)
			{
				return true;
			}

			// An unclaimed reward counts as unlocked only if it has equipment data that the
			// inventory already reports as unlocked.
			return reward.EquipmentData != null && InventoryDBHelper.IsItemUnlocked(playerHandle, reward.EquipmentData, worldEngineRo, worldStateRo, assetLibrary);
		}

		public static void UpdateSeason(EntityHandle playerHandle, string currentSeasonGuid, string currentSeasonSliceGuid, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			SeasonDB seasonDb = worldState.GetSeasonDB();
			QuestDB questDb = worldState.GetQuestDB();

			// The new guids are written before quest evaluation, so quest progress sees the new
			// season and slice.
			seasonDb.SetCurrentSeasonGuid(playerHandle, currentSeasonGuid);
			seasonDb.SetCurrentSeasonSliceGuid(playerHandle, currentSeasonSliceGuid);

			// The evaluation flag is set before UpdateQuestProgress so that the update
			// re-evaluates this player's quests.
			questDb.SetShouldEvalQuestChanges(playerHandle);
			QuestHelper.UpdateQuestProgress(playerHandle, questDb, worldEngine, worldState, worldStateChanges, assetLibrary);

			worldStateChanges.Add(new WorldStateChangePlayerRecordUpdated(playerHandle), false);
		}

		/// <summary>
		/// Compares the season guid stored in the save wrapper with the current season asset's
		/// guid. Only on a mismatch does it compute the current slice and call ResetSeason, which
		/// rewrites the wrappers in place through the ref parameters.
		/// </summary>
		public static void HandleSeasonChange(EntityHandle playerHandle, ref PlayerDataWrapper playerDataWrapper, ref CharacterSheetWrapper characterSheetWrapper, ref SaveComponent saveComponentsModified,
			bool isOffline, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
		{
			using (new ProfilingUtils.Sample("HandleSeasonChange", ""))
			{
				GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
				SeasonData currentSeasonData = globalGameData.GetCurrentSeasonData();

				string seasonGuid = playerDataWrapper.Seasons.season.currentSeasonGuid;
				string currentSeasonGuid = currentSeasonData.Guid;
				if (seasonGuid != currentSeasonGuid)
				{
					Log.Info(LogGroups.Gameplay, $"Changing seasom from {seasonGuid} to {currentSeasonGuid}");
					// The slice is computed from the SeasonDB read view, which supplies the cheat
					// shift and the stored slice guid for the replay helper.
					string currentSeasonSliceGuid = CurrentSeasonSliceGuid(playerHandle, globalGameData, worldStateRo.GetSeasonDBRo());
					ResetSeason(currentSeasonGuid, currentSeasonSliceGuid, ref playerDataWrapper, ref characterSheetWrapper, ref saveComponentsModified, assetLibrary);
				}
			}
		}

		//season reset
		public static void ResetSeason(string currentSeasonGuid, string currentSeasonSliceGuid, ref PlayerDataWrapper playerDataWrapper, ref CharacterSheetWrapper characterSheetWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
		{
			// An empty stored guid means no season has been recorded yet, so the wipe is skipped
			// and only the new guids are written.
			if (!string.IsNullOrEmpty(playerDataWrapper.Seasons.season.currentSeasonGuid))
			{
				Log.Info(LogGroups.Gameplay, $"Doing a data wipe switching from season {playerDataWrapper.Seasons.season.currentSeasonGuid} to {currentSeasonGuid}");
				// History is recorded before level and XP are reset, so the entry is built from
				// the stats of the season being left.
				SeasonTransitionHelper.RecordSeasonLevelHistoryEntry(playerDataWrapper.Seasons, playerDataWrapper.Stats);
				SeasonTransitionHelper.ResetLevelAndXP(playerDataWrapper.Stats, assetLibrary);
				SeasonTransitionHelper.SetRankedDifficultyLevelToSeasonTransitionMax(playerDataWrapper.Stats, assetLibrary);
				SeasonTransitionHelper.ResetSeasonalClaimedRewards(playerDataWrapper, assetLibrary);
				SeasonTransitionHelper.RemoveSeasonalQuestProgress(characterSheetWrapper.Quests, assetLibrary);
				SeasonTransitionHelper.RemoveSeasonalPlayerRecords(characterSheetWrapper.Records, assetLibrary);
				// Seasonal records are removed from both the character sheet and the player data
				// wrappers.
				SeasonTransitionHelper.RemoveSeasonalPlayerRecords(playerDataWrapper.Records, assetLibrary);
			}

			playerDataWrapper.Seasons.season.currentSeasonGuid = currentSeasonGuid;
			playerDataWrapper.Seasons.season.currentSeasonSliceGuid = currentSeasonSliceGuid;
			// Every save component is flagged as modified, including on a first assignment with no
			// wipe.
			saveComponentsModified |= SaveComponentHelper.saveComponentsAll;
		}

		public static void CheatForceSeasonReset(EntityHandle playerHandle, WorldState worldState, WorldStateChanges worldStateChanges)
		{
			// Only the SeasonDB current guid changes; the season guid in the save wrappers is not
			// touched here.
			worldState.GetSeasonDB().SetCurrentSeasonGuid(playerHandle, FakeSeasonGuid);
		}
	}
}
