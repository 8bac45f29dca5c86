using System;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix
{
    // PlayerSeasonWrapper
    // A Wrapper that encapsulates the information about a Player's seasonal progress that is needed by the UI and other systems that need to be season aware.
    // When a new instance of this wrapper is made, the internal values will reflect the player entity's current seaasonal worldstate.
    // This wrapper will contain fully configured instances of all the wrapper types that make up a player's seasona data needed by the UI and other systems.
    public sealed class PlayerSeasonWrapper
    {
        // Villain Rank Progress
        public readonly VillainRankProgressWrapper villainRankProgressWrapper;
        // Season Rank Progress
        public readonly SeasonRankProgressWrapper seasonRankProgressWrapper;
        // Player Rank Progress Solo
        public readonly PlayerRankProgressWrapper soloPlayerRankProgressWrapper;
        // Player Rank Progress Multiplayer
        public readonly PlayerRankProgressWrapper multiplayerPlayerRankProgressWrapper;
        // A list of wrappers that contain a character class, and both its current and previous highest run completed ranks for each class.
        // This is used by the title screen to show what the player's completed highest run with each class for the current season.
        public readonly List<CharacterClassHighestDifficultyRunCompletedWrapper> characterClassHighestDifficultyRunCompletedWrappers = new();
        // A list of wrappers that contain a villain data, and both its current and previous villain kill ranks for each villain.
        public readonly List<VillainHighestDifficultyDefeatedWrapper> villainHighestDifficultyDefeatedWrappers = new();
        // Season Data for the currently active season.
        public readonly SeasonData currentSeasonData;
        // A bool for if certain UI elements like the season pass button should have attention gleam.
        public readonly bool showLevelPassGleam;

        // next Unclaimed Level Pass progression Reward
        public readonly SeasonRewardData nextProgressionRewardData;
        // Whether the item is unlocked yet?
        public readonly bool isNextProgressionRewardPending;
        // The amount of levels until next Progress reward
        public readonly int levelsUntilNextProgressReward;
        
        // next Unclaimed Level Pass cosmetic Reward
        public readonly SeasonRewardData nextCosmeticRewardData;
        //Whether a reward is pending
        public readonly bool isNextCosmeticRewardPending;
        //The amount of levels until next cosmetic reward
        public readonly int levelsUntilNextCosmeticReward; 
        
        
        /// <summary>
        /// Every "current" value is read from currentWorldStateRo and every "previous" value from
        /// worldStateAtRunStartRo, both through the same worldEngineRo. The UI compares the two to
        /// show what changed during the run. Readonly fields that no branch assigns keep their
        /// defaults: null, false or 0.
        /// </summary>
        public PlayerSeasonWrapper(EntityHandle playerEntityHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateAtRunStartRo, WorldState.IReadonly currentWorldStateRo, AssetLibrary assetLibrary)
        {
            // Populate the Run Complete wrapper info for each Character Class.
            var allCharacterClassData = assetLibrary.GetDataList<CharacterClassData>();
            var allVillainData = assetLibrary.GetDataList<VillainData>();
            // This is the current state's database, reused below for ranks, the gleam check and
            // the season level. Values from the run start are read from that state's own database
            // instead.
            var unitCombatDBRo = currentWorldStateRo.GetUnitCombatDBRo();
            // The global data is loaded once and shared by the tier lookups, the gleam check and
            // the season data lookup.
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            characterClassHighestDifficultyRunCompletedWrappers.Clear();
            // We get the max rank completed for each class with out current world state and previous.
            foreach (var characterClassData in allCharacterClassData)
            {
                // The class's max rank is taken from the current world state, and the next line
                // takes it from the state at run start.
                var maxRankRunCompleted = PlayerRecordQuerySystem.GetMaxRankForRunCompletionForCharacterClass(playerEntityHandle, characterClassData, worldEngineRo, currentWorldStateRo, assetLibrary);
                var previousMaxRankRunCompleted = PlayerRecordQuerySystem.GetMaxRankForRunCompletionForCharacterClass(playerEntityHandle, characterClassData, worldEngineRo, worldStateAtRunStartRo, assetLibrary);
                characterClassHighestDifficultyRunCompletedWrappers.Add(new CharacterClassHighestDifficultyRunCompletedWrapper(characterClassData, maxRankRunCompleted, previousMaxRankRunCompleted));
            }

            // Populate the Villain Kill (rank) wrapper info for each Villain.
            villainHighestDifficultyDefeatedWrappers.Clear();
            // We get the max rank completed for each villain based on our current world state and previous.
            foreach (var villainData in allVillainData)
            {
                // The match is case-sensitive. Villains whose names contain "_Temp" get no
                // wrapper, so this list can be shorter than the villain data list.
                if (!villainData.name.Contains("_Temp"))
                {
                    // The query is the same for both world states, so a higher current rank means
                    // a new best in this run.
                    var maxRank = PlayerRecordQuerySystem.GetMaxRankForVillainKill(playerEntityHandle, villainData, worldEngineRo, currentWorldStateRo, assetLibrary);
                    var previousMaxRank = PlayerRecordQuerySystem.GetMaxRankForVillainKill(playerEntityHandle, villainData, worldEngineRo, worldStateAtRunStartRo, assetLibrary);
                    villainHighestDifficultyDefeatedWrappers.Add(new VillainHighestDifficultyDefeatedWrapper(villainData, maxRank, previousMaxRank));
                }
            }

            // Villain Rank Progress
            {
                // Compose the outdated villain kill rank progress that's in worldStateAtRunStart
                var progressWorldStateAtRunStart = ConstructVillainKillRankProgress(playerEntityHandle, worldEngineRo, worldStateAtRunStartRo, assetLibrary);
                // Compose the updated villain kill progress according to the current world state
                var progressCurrent = ConstructVillainKillRankProgress(playerEntityHandle, worldEngineRo, currentWorldStateRo, assetLibrary);
                
                // Query on the next unclaimed reward
                {
                    // The Try result is discarded. The out values are passed on as they come back,
                    // including when nothing was found.
                    SeasonHelper.TryGetNextPendingOrUnclaimedRewardForVillainKillRank(playerEntityHandle,
                        currentWorldStateRo,
                        assetLibrary,
                        out var nextUnclaimedReward,
                        out var canClaimReward,
                        out var rankWhenRewardIsClaimable);               
                    
                    // Apply results
                    villainRankProgressWrapper = new VillainRankProgressWrapper(
                        progressWorldStateAtRunStart,
                        progressCurrent,
                        nextUnclaimedReward,
                        canClaimReward,
                        rankWhenRewardIsClaimable);
                }
            }

            // Season Rank Progress
            {
                // Compose the outdated season rank progress that's in worldStateAtRunStart
                var progressWorldStateAtRunStart = ConstructSeasonRankProgress(playerEntityHandle, worldStateAtRunStartRo, assetLibrary);
                // Compose the updated season progress according to the current world state
                var progressCurrent = ConstructSeasonRankProgress(playerEntityHandle, currentWorldStateRo, assetLibrary);
                // The boolean picks the track. The false call fills the free outputs and the true
                // call fills the premium ones. Both Try results are ignored, so a failed lookup
                // shows only through a null reward.
                SeasonHelper.TryGetNextPendingOrUnclaimedRewardForSeasonLevel(playerEntityHandle,
                    false,
                    currentWorldStateRo,
                    assetLibrary,
                    out SeasonRewardData nextUnclaimedFreeReward,
                    out int rankWhenFreeRewardIsClaimable);
                SeasonHelper.TryGetNextPendingOrUnclaimedRewardForSeasonLevel(playerEntityHandle,
                    true,
                    currentWorldStateRo,
                    assetLibrary,
                    out SeasonRewardData nextUnclaimedPremiumReward,
                    out int rankWhenPremiumRewardIsClaimable);
                
                
                // Query on the next unclaimed reward
                {
                    // The null check guards the Guid access. A missing reward always reads as not
                    // claimable.
                    bool canClaimFreeReward = nextUnclaimedFreeReward != null && SeasonHelper.IsSeasonRewardValidForPlayer(playerEntityHandle, nextUnclaimedFreeReward.Guid, currentWorldStateRo, assetLibrary);
                    bool canClaimPremiumReward = nextUnclaimedPremiumReward != null && SeasonHelper.IsSeasonRewardValidForPlayer(playerEntityHandle, nextUnclaimedPremiumReward.Guid, currentWorldStateRo, assetLibrary);
                    // Pass ownership is read from the current season database.
                    bool premiumPassOwned = SeasonHelper.GetPremiumRewardsAvailableForPlayerSelectedSeason(playerEntityHandle, currentWorldStateRo.GetSeasonDBRo(), assetLibrary);
                    
                    // Apply results
                    seasonRankProgressWrapper = new SeasonRankProgressWrapper(
                        progressWorldStateAtRunStart,
                        progressCurrent, 
                        nextUnclaimedFreeReward,
                        nextUnclaimedPremiumReward,
                        canClaimFreeReward,
                        canClaimPremiumReward,
                        rankWhenFreeRewardIsClaimable,
                        rankWhenPremiumRewardIsClaimable,
                        premiumPassOwned);
                }
            }

            // Player Rank
            {
                // Solo
                {
                    // The stat key is chosen by casting the group type to int, and the same key is
                    // read again from the run-start state below.
                    var rankSolo = unitCombatDBRo.GetFunctionalStat(playerEntityHandle, StatDataGuids.GetRankedDifficultyStat((int)RankedDifficultyGroupType.Solo));
                    // The tier lookup's extra output is not needed here.
                    var difficultyTierSolo = DifficultyHelper.GetDifficultyTierData(globalGameData, rankSolo, out _);

                    // The outdated rank solo that's in worldStateAtRunStart
                    var previousRankSolo = worldStateAtRunStartRo.GetUnitCombatDBRo().GetFunctionalStat(playerEntityHandle, StatDataGuids.GetRankedDifficultyStat((int)RankedDifficultyGroupType.Solo));
                    // The previous tier is resolved against today's global data, not against data
                    // from the run start.
                    var previousDifficultyTierSolo = DifficultyHelper.GetDifficultyTierData(globalGameData, previousRankSolo, out _);

                    // Query on the next unclaimed reward
                    {
                        SeasonHelper.TryGetNextPendingOrUnclaimedRewardForPlayerRank(playerEntityHandle,
                            SeasonRewardType.Solo,
                            currentWorldStateRo,
                            assetLibrary,
                            out SeasonRewardData nextUnclaimedRewardSolo,
                            out bool soloCanClaimReward,
                            out int soloRankWhenRewardIsClaimable);
                            
                        // Apply results
                        soloPlayerRankProgressWrapper = new PlayerRankProgressWrapper(previousDifficultyTierSolo, difficultyTierSolo, nextUnclaimedRewardSolo, soloCanClaimReward, soloRankWhenRewardIsClaimable);
                    }
                }

                // Multiplayer
                {
                    var rankMultiplayer = unitCombatDBRo.GetFunctionalStat(playerEntityHandle, StatDataGuids.GetRankedDifficultyStat((int)RankedDifficultyGroupType.Multiplayer));
                    var difficultyTierMultiplayer = DifficultyHelper.GetDifficultyTierData(globalGameData, rankMultiplayer, out _);

                    // The outdated rank multiplayer that's in worldStateAtRunStart
                    var previousRankMultiplayer = worldStateAtRunStartRo.GetUnitCombatDBRo().GetFunctionalStat(playerEntityHandle, StatDataGuids.GetRankedDifficultyStat((int)RankedDifficultyGroupType.Multiplayer));
                    var previousDifficultyTierMultiplayer = DifficultyHelper.GetDifficultyTierData(globalGameData, previousRankMultiplayer, out _);
                    
                    // Query on the next unclaimed reward
                    {
                        SeasonHelper.TryGetNextPendingOrUnclaimedRewardForPlayerRank(playerEntityHandle,
                            SeasonRewardType.Multiplayer,
                            currentWorldStateRo,
                            assetLibrary,
                            out SeasonRewardData nextUnclaimedRewardMultiplayer,
                            out bool multiplayerCanClaimReward,
                            out int multiplayerRankWhenRewardIsClaimable);
                            
                        // Apply results
                        multiplayerPlayerRankProgressWrapper = new PlayerRankProgressWrapper(previousDifficultyTierMultiplayer, difficultyTierMultiplayer, nextUnclaimedRewardMultiplayer, multiplayerCanClaimReward, multiplayerRankWhenRewardIsClaimable);
                    }
                }
            }

            // Find the next level item the player unlocks
            if (SeasonHelper.TryFindNextPendingSeasonLevelItemUnlockReward(playerEntityHandle, currentWorldStateRo, assetLibrary,
                out var seasonRewardData))
            {
                nextProgressionRewardData = seasonRewardData;
                // On this path levelsUntilNextProgressReward is never assigned and stays 0.
                isNextProgressionRewardPending = true;
            }
            else
            {
                // This is only tried when no reward is pending. The out writes straight into the
                // readonly field, which is allowed inside the constructor, so the field holds
                // whatever the helper assigned even when it returns false.
                if(SeasonHelper.TryGetFirstUnclaimedSeasonLevelItemUnlockReward(playerEntityHandle,
                       worldEngineRo,
                       currentWorldStateRo,
                       assetLibrary,
                       out var nextProgressRewardSeasonData,
                       out _,
                       out levelsUntilNextProgressReward))
                {
                    // The reward exists but is still ahead, so isNextProgressionRewardPending
                    // stays false.
                    nextProgressionRewardData = nextProgressRewardSeasonData;
                }
            }

            // This comes from global game data. Its SeasonRewardListData drives the cosmetic
            // reward search below, so it must be set before that search runs.
            currentSeasonData = globalGameData.GetCurrentSeasonData();
            var seasonDBRo = currentWorldStateRo.GetSeasonDBRo();
            {
                // Should the UI have gleam because it's time to celebrate and share the season achevments?
                showLevelPassGleam = SeasonHelper.ShowSeasonRewardsConfirmationNotification(playerEntityHandle, globalGameData, seasonDBRo, unitCombatDBRo, assetLibrary);
            }

            // Find the next season reward for the player's current season level
            var currentSeasonLevel = unitCombatDBRo.GetFunctionalStat(playerEntityHandle, "ggntvzpF");
            // When no reward is found, nextCosmeticRewardData stays null,
            // isNextCosmeticRewardPending stays false and levelsUntilNextCosmeticReward stays 0.
            if (SeasonHelper.TryGetFirstUnclaimedSeasonRewardForSeasonLevel(playerEntityHandle, 
                currentSeasonData.SeasonRewardListData, 
                seasonDBRo,
                assetLibrary,
                out var nextCosmeticRewardSeasonData,
                out var nextCosmeticRewardSeasonLevel,
                out _))
            {
                nextCosmeticRewardData = nextCosmeticRewardSeasonData;
                //Find how many levels until the next cosmetic reward (including the potential unclaimed)
                levelsUntilNextCosmeticReward = Mathf.Max(nextCosmeticRewardSeasonLevel - currentSeasonLevel, 0);
                isNextCosmeticRewardPending = levelsUntilNextCosmeticReward == 0;
            }
        }

        /// <summary>
        /// Builds villain kill progress from a player record value read as an int. The rank and the
        /// normalized fraction both come from the global villain kill rank list. It is called once
        /// per world state to give a before and after.
        /// </summary>
        private RankProgress ConstructVillainKillRankProgress(EntityHandle playerEntityHandle, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // rank
            var villainKillRankList = assetLibrary.GetOrLoadGlobalGameData().GetVillainKillRankListData();
            var playerRecordFlexVariable = PlayerRecordQuerySystem.GetPlayerRecordVariableValue(playerEntityHandle, "JofB7eJe", worldEngineRo, worldStateRo, assetLibrary);
            var progress = playerRecordFlexVariable.GetInt();
            // Rank is derived from the progress count against the rank list.
            var rank = VillainKillRankHelper.DetermineVillainKillRank(progress, villainKillRankList);

            // progress
            var progressNeededForNextRank = 0;
            // The helper's result is cast to float for RankProgress.
            var normalizedProgressToNextRank = (float) VillainKillRankHelper.DetermineNormalizedProgressNeededForNextRank(progress, villainKillRankList);
            
            // Construct
            var progressInfo = new RankProgress()
            {
                rank = rank,
                progress = progress,
                progressNeededForNextRank = progressNeededForNextRank,
                normalizedProgressToNextRank = normalizedProgressToNextRank
            };

            return progressInfo;
        }

        /// <summary>
        /// Reads the level and raw experience from the given world state and derives progress
        /// toward the next level. It is called once per world state to give a before and after.
        /// </summary>
        private RankProgress ConstructSeasonRankProgress(EntityHandle playerEntityHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Current level is refreshed with the rest of the worldstates, but the progress needs to be recalculated, because it's not a field, its derived.
            var unitCombatDBRo = worldStateRo.GetUnitCombatDBRo();

            // The level is stored as a stat. Only the progress toward the next level is computed
            // here.
            var level = unitCombatDBRo.GetFunctionalStat(playerEntityHandle, "ggntvzpF");
            var rawExperience = unitCombatDBRo.GetFunctionalStat(playerEntityHandle, "RPXu6D7I");
            var playerLevelBalance = assetLibrary.GetOrLoadGlobalGameData().GetPlayerLevelBalanceData();
            // The threshold is fetched without a level argument, so the same XP requirement
            // applies at every level here.
            var xpForNextLevel = playerLevelBalance.GetXpRequiredForLevelUp();
            // Nothing clamps this value. Experience above the threshold gives a negative remainder
            // and a fraction above 1.
            var xpNeededForNextLevel = xpForNextLevel - rawExperience;
            var normalizedXPNeededForNextLevel = 1f;
            if (rawExperience + xpNeededForNextLevel != 0)
            {
                // This equals rawExperience / xpForNextLevel, the share already earned rather than
                // the share still needed. For example, 300 XP against a 1000 threshold leaves 700
                // needed and gives 0.3. When the threshold is 0 the division is skipped and the
                // value stays 1.
                normalizedXPNeededForNextLevel = (float) rawExperience / (float) (rawExperience + xpNeededForNextLevel);
            }

            // Construct
            var wrapper = new RankProgress()
            {
                rank = level,
                progress = rawExperience,
                progressNeededForNextRank = xpNeededForNextLevel,
                normalizedProgressToNextRank = normalizedXPNeededForNextLevel
            };
            
            return wrapper;
        }

        // VillainHighestDifficultyDefeatedWrapper Contains a villain data, and both its current and previous villain kill ranks for each villain.
        public sealed class VillainHighestDifficultyDefeatedWrapper
        {
            /// <summary>
            /// Only the villain reference is readonly. The rank fields stay writable after
            /// construction.
            /// </summary>
            public readonly VillainData villainData;
            public int maxRankDefeated;
            public int previousMaxRankDefeated;

            public VillainHighestDifficultyDefeatedWrapper(VillainData setVillainData, int setMaxRankDefeated, int setPreviousMaxRunDefeated)
            {
                villainData = setVillainData;
                maxRankDefeated = setMaxRankDefeated;
                previousMaxRankDefeated = setPreviousMaxRunDefeated;
            } 
        }

        // A list of wrappers that contain a character class, and both its current and previous highest run completed ranks for each class.
        // This is used by the title screen to show what the player's completed highest run with each class for the current season.
        public sealed class CharacterClassHighestDifficultyRunCompletedWrapper
        {
            /// <summary>
            /// Only the class reference is readonly. The rank fields stay writable after
            /// construction.
            /// </summary>
            public readonly CharacterClassData characterClassData;
            public int maxRankRunCompleted;
            public int previousMaxRankRunCompleted;

            public CharacterClassHighestDifficultyRunCompletedWrapper(CharacterClassData setCharacterClassData, int setMaxRankRunCompleted, int setPreviousMaxRunCompleted)
            {
                characterClassData = setCharacterClassData;
                maxRankRunCompleted = setMaxRankRunCompleted;
                previousMaxRankRunCompleted = setPreviousMaxRunCompleted;
            }
        }

        // VillainRankProgressWrapper Contains the Progress state of Villain Kill Rank.
        public sealed class VillainRankProgressWrapper
        {
            /// <summary>
            /// Both progress values are copies of the RankProgress built in
            /// ConstructVillainKillRankProgress.
            /// </summary>
            public RankProgress previousProgress;
            public RankProgress currentProgress;
            public readonly SeasonRewardData nextUnclaimedReward;
            public bool canClaimReward;
            public int rankWhenRewardIsClaimable;
            
            public VillainRankProgressWrapper(RankProgress setPreviousProgress, RankProgress setCurrentProgress, SeasonRewardData setNextUnclaimedReward, bool setCanClaimReward, int setRankWhenRewardIsClaimable)
            {
                previousProgress = setPreviousProgress;
                currentProgress = setCurrentProgress;
                nextUnclaimedReward = setNextUnclaimedReward;
                canClaimReward = setCanClaimReward;
                rankWhenRewardIsClaimable = setRankWhenRewardIsClaimable;
            }
        }

        // SeasonRankProgressWrapper Contains the Progress state of Season Rank.
        public sealed class SeasonRankProgressWrapper
        {
            /// <summary>
            /// The previous and current values come from the run-start and current world states
            /// respectively.
            /// </summary>
            public RankProgress previousProgress;
            public RankProgress currentProgress;
            /// <summary>
            /// Either reward can be null when nothing is left on that track, and the matching
            /// can-claim flag is then false.
            /// </summary>
            public readonly SeasonRewardData nextUnclaimedFreeReward;
            public readonly SeasonRewardData nextUnclaimedPremiumReward;
            public bool canClaimFreeReward;
            public bool canClaimPremiumReward;
            public int rankWhenFreeRewardIsClaimable;
            public int rankWhenPremiumRewardIsClaimable;
            public bool premiumPassOwned;

            public SeasonRankProgressWrapper(RankProgress setPreviousProgress, RankProgress setCurrentProgress, SeasonRewardData setNextUnclaimedFreeReward, SeasonRewardData setNextUnclaimedPremiumReward, bool setCanClaimFreeReward, bool setCanClaimPremiumReward, int setRankWhenFreeRewardIsClaimable, int setRankWhenPremiumRewardIsClaimable, bool setPremiumPassOwned)
            {
                previousProgress = setPreviousProgress;
                currentProgress = setCurrentProgress;
                nextUnclaimedFreeReward = setNextUnclaimedFreeReward;
                nextUnclaimedPremiumReward = setNextUnclaimedPremiumReward;
                canClaimFreeReward = setCanClaimFreeReward;
                canClaimPremiumReward = setCanClaimPremiumReward;
                rankWhenFreeRewardIsClaimable = setRankWhenFreeRewardIsClaimable;
                rankWhenPremiumRewardIsClaimable = setRankWhenPremiumRewardIsClaimable;
                premiumPassOwned = setPremiumPassOwned;
            }
        }

        // PlayerRankProgressWrapper Contains the Progress state of Player Rank.
        public sealed class PlayerRankProgressWrapper
        {
            /// <summary>
            /// Both tier fields come from DifficultyHelper, from the run-start and current ranks
            /// respectively.
            /// </summary>
            public readonly SeasonRewardData nextUnclaimedReward;
            public bool canClaimReward;
            public int rankWhenRewardIsClaimable;
            public DifficultyTierData previousDifficultyTierData;
            public DifficultyTierData difficultyTierData;

            public PlayerRankProgressWrapper(DifficultyTierData setPreviousDifficultyTierData, DifficultyTierData setDifficultyTierData, SeasonRewardData setNextUnclaimedReward, bool setCanClaimReward, int setRankWhenRewardIsClaimable)
            {
                previousDifficultyTierData = setPreviousDifficultyTierData;
                difficultyTierData = setDifficultyTierData;
                nextUnclaimedReward = setNextUnclaimedReward;
                canClaimReward = setCanClaimReward;
                rankWhenRewardIsClaimable = setRankWhenRewardIsClaimable;
            }
        }
    }
}
