/*
 * Computes a daily-challenge run score and manages the run-scoped state of a daily challenge:
 * setting it up for world generation, restoring class and trinkets in the hub, granting an XP
 * boost, counting turns and finding the day offset. Scoring starts from
 * CalculateComponentizedDailyChallengeScore. It sums per-encounter results from the private
 * TryGetScoreForCombatEncounter, leftover-currency points on victory, threshold scores and a quest
 * bonus, then subtracts penalties into a DailyChallengeScoreBreakdown. Per-player values are
 * averaged with integer division over the players found in the run. The setup and restore methods
 * read and write the world-generation, character-class, inventory and boosted-XP databases through
 * the passed WorldState.
 */
namespace LansaLix.Ares
{
    using System;
    using System.Collections.Generic;
    using ReplaySystem;
    using SharedDataLoader;
    using UnityEngine;

    using FixMath = FixedPointy.FixMath;
    using Fix = FixedPointy.Fix;

    using DailyChallenge = Networking.DailyChallenge;
    using CharacterClassDaily = Networking.CharacterClassDaily;
    using StageBookDaily = Networking.StageBookDaily;
    using StageMutatorDaily = Networking.StageMutatorDaily;
    using CombatEncounter = SharedSOs.WorldGen.CombatEncounter;
    using DailyChallengeCurrencyScoringData = SharedSOs.DailyChallengeCurrencyScoringData;
    using DailyChallengeEncounterScoringData = SharedSOs.DailyChallengeEncounterScoringData;
    using DailyChallengeGenericScoringEntry = SharedSOs.DailyChallengeGenericScoringEntry;
    using DailyChallengeGenericThresholdScoringData = SharedSOs.DailyChallengeGenericThresholdScoringData;
    using DailyChallengeScoringData = SharedSOs.DailyChallengeScoringData;
    using QuestData = SharedSOs.QuestData;

    public static class DailyChallengeHelper
    {
        /// <summary>
        /// Figure out score from players currently in the current run
        /// </summary>
        public static int CalculateDailyChallengeScore(EntityHandle playerHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // Builds the whole breakdown and keeps only its total, so this number always matches
            // the breakdown shown for the same state.
            return CalculateComponentizedDailyChallengeScore(playerHandle, worldStateRo, assetLibrary).totalScore;
        }

        /// <summary>
        /// Order matters: encounter, currency and threshold parts are filled first, and the total
        /// at the end is built from those fields. Fields not assigned here, such as the text keys
        /// or threshold scores skipped because victory is required, keep their default values from
        /// the struct.
        /// </summary>
        public static DailyChallengeScoreBreakdown CalculateComponentizedDailyChallengeScore(EntityHandle playerHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            RunTrackingDB.IReadonly runTrackingDbRo = worldStateRo.GetRunTrackingDBRo();
            DailyChallengeScoringData scoringData = assetLibrary.GetOrLoadGlobalGameData().GetDailyChallengeScoringData();

            // This is the configured maximum party size, not the number of player entities found
            // later. The per-encounter health cap and penalty scale with it, while the currency,
            // quest and threshold averages divide by the players actually found.
            int numPlayersInRun = worldStateRo.GetWorldGenerationDBRo().GetMaxPlayerCount();
            DailyChallengeScoreBreakdown breakdown = default;
            breakdown.scoreForEncounters = 0;
            breakdown.scoreForRunVictory = 0;
            breakdown.scoreReductionForTurnsSpent = 0;
            breakdown.healthLostThisEncounter = 0;
            breakdown.scoreReductionForHealthLost = 0;
            breakdown.scoreForNoDamageTaken = 0;

            // Calculate score from encounters
            foreach (CompletedEncounterDetails.IReadonly details in runTrackingDbRo.GetCompletedEncounterDetails())
            {
                // Encounters whose CombatEncounter asset or scoring entry for its challenge type
                // and tier cannot be found add nothing and are not counted in numEncountersWon.
                if (TryGetScoreForCombatEncounter(details, scoringData, numPlayersInRun, assetLibrary, out int pointsForVictory, out int turnsSpentThatReducedScore, out int turnsSpentScorePenalty, out int healthLostThatReducedScore, out int healthLostScorePenalty, out int noDamageTakenBonus))
                {
                    breakdown.scoreForEncounters += pointsForVictory;
                    breakdown.numEncountersWon++;
                    breakdown.turnsSpentThatReducedScore += turnsSpentThatReducedScore;
                    breakdown.scoreReductionForTurnsSpent += turnsSpentScorePenalty;
                    breakdown.healthLostThisEncounter += healthLostThatReducedScore;
                    breakdown.scoreReductionForHealthLost += healthLostScorePenalty;
                    breakdown.scoreForNoDamageTaken += noDamageTakenBonus;
                }
            }

            // Calculate score from leftover currencies
            breakdown.scoreForLeftoverGold = 0;
            breakdown.scoreForLeftoverRunCurrency = 0;

            // Leftover currency is scored only on a victory, and only for currencies that have a
            // scoring entry. Otherwise both scores stay 0.
            var runEndType = runTrackingDbRo.GetRunEndType();
            if (runEndType == RunEndType.Victory)
            {
                if (scoringData.TryGetScoringDataForCurrency(CurrencyType.Run, out DailyChallengeCurrencyScoringData runCurrencyScoringData))
                {
                    breakdown.leftoverRunCurrency = CalculateAverageLeftoverCurrency(CurrencyType.Run, worldStateRo);
                    // The averaged leftover amount is converted to fixed point, multiplied by the
                    // per-currency rate and converted back to int. For example, 0.5 points per
                    // unit with 30 leftover gives 15.
                    breakdown.scoreForLeftoverRunCurrency += (int)(runCurrencyScoringData.PointsPerLeftoverCurrency * (Fix)breakdown.leftoverRunCurrency) ;
                }

                if (scoringData.TryGetScoringDataForCurrency(CurrencyType.Gold, out DailyChallengeCurrencyScoringData goldCurrencyScoringData))
                {
                    breakdown.leftoverGold = CalculateAverageLeftoverCurrency(CurrencyType.Gold, worldStateRo);
                    breakdown.scoreForLeftoverGold += (int)(goldCurrencyScoringData.PointsPerLeftoverCurrency * (Fix)breakdown.leftoverGold);
                }
            }

            // Thresholds for totals achieved during the current run
            using (GenericPools.GetList<EntityHandle>(out List<EntityHandle> playersInRun))
            {
                // The pooled list is returned to the pool when the using block ends, including
                // through the return below. Callees get the list only for the duration of this
                // block.
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldStateRo.GetUnitCombatDBRo(), playersInRun);
                AddThresholdScores(worldStateRo, scoringData, playersInRun, runEndType == RunEndType.Victory, ref breakdown);
                AddQuestRunScore(playersInRun, scoringData, worldStateRo, assetLibrary, ref breakdown);

                // Subtract penalty for loss (or retreat)
                breakdown.scoreReductionForRunLoss = 0;
                if (runEndType == RunEndType.Victory)
                {
                    breakdown.scoreForRunVictory = scoringData.PointsForRunVictory;
                }
                else if (runEndType == RunEndType.Defeat)
                {
                    breakdown.scoreReductionForRunLoss = scoringData.PointPenaltyForRunLoss;
                }

                // Victory points for each encounter are added in full here. The turn and health
                // penalties that were kept separate per encounter are subtracted on the next line
                // together with the run-loss penalty.
                breakdown.totalScore = breakdown.scoreForRunVictory +
                    breakdown.scoreForLeftoverGold + breakdown.scoreForLeftoverRunCurrency +
                    breakdown.scoreForEncounters +
                    breakdown.kwillingThresholdScore + breakdown.glyphThresholdScore + breakdown.hpThresholdScore + breakdown.questCompletionScore + breakdown.scoreForNoDamageTaken;
                // Only Defeat sets a run-loss penalty. Any other non-victory end type leaves both
                // the victory bonus and the loss penalty at 0.
                breakdown.totalScore -= breakdown.scoreReductionForRunLoss + breakdown.scoreReductionForTurnsSpent + breakdown.scoreReductionForHealthLost;

                // Make sure this never drops below 0, we want to preserve "no run started yet" for the UI which just uses 0, and if
                // someone loses on their first level they should only get 0, not a negative score.
                breakdown.totalScore = Math.Max(breakdown.totalScore, 0);
                return breakdown;
            }
        }

        /// <summary>
        /// Searches the run to see if the given encounter has been completed before calculating the score.
        /// </summary>
        public static bool TryGetScoreForCombatEncounter(
            EntityHandle playerUnitHandle, string encounterGuid, int numPlayers, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary,
            out int pointsForVictoryAfterReductions, out int turnsSpentThisEncounterThatReduceScore,
            out int healthLostThisEncounterThatReducedScore)
        {
            // All out values start at 0 so a caller gets zeros whenever false is returned.
            bool encounterCompleted = false;
            pointsForVictoryAfterReductions = 0;
            turnsSpentThisEncounterThatReduceScore = 0;
            healthLostThisEncounterThatReducedScore = 0;

            RunTrackingDB.IReadonly runTrackingDbRo = worldStateRo.GetRunTrackingDBRo();
            DailyChallengeScoringData scoringData = assetLibrary.GetOrLoadGlobalGameData().GetDailyChallengeScoringData();

            foreach (CompletedEncounterDetails.IReadonly details in runTrackingDbRo.GetCompletedEncounterDetails())
            {
                // Only the first completed entry with a matching guid is used. The break stops the
                // search even when that entry cannot be scored, so the method then returns false.
                if (details.GetEncounterGuid() == encounterGuid)
                {
                    if (TryGetScoreForCombatEncounter(details, scoringData, numPlayers, assetLibrary, out int pointsForVictory, out turnsSpentThisEncounterThatReduceScore, out int reductionForTurnsSpent, out healthLostThisEncounterThatReducedScore, out int reductionForHealthLost, out int scoreForNoDamageTaken))
                    {
                        // This total subtracts the health penalty computed from the capped health
                        // lost, matching what the run score subtracts for the same encounter.
                        pointsForVictoryAfterReductions = pointsForVictory - reductionForTurnsSpent - reductionForHealthLost + scoreForNoDamageTaken;
                        encounterCompleted = true;
                    }

                    break;
                }
            }

            return encounterCompleted;
        }

        /// <summary>
        /// Worked example: 100 victory points, 5 points per turn, 3 waves and 7 turns gives 4
        /// penalised turns and a 20-point turn penalty. If 2 players lose 15 HP with a 0.5
        /// multiplier and a cap of 20 per player, the cap is 40, and the penalty is ceiling(15 ×
        /// 0.5 / 2 = 3.75) = 4.
        /// </summary>
        private static bool TryGetScoreForCombatEncounter(CompletedEncounterDetails.IReadonly encounterDetails, DailyChallengeScoringData scoringData, int numPlayers, AssetLibrary assetLibrary,
            out int pointsForVictory, out int turnsSpentThisEncounterThatReduceScore, out int reductionForTurnsSpent,
            out int healthLostThisEncounterThatReducedScore, out int reductionForHealthLost, out int scoreForNoDamageTaken)
        {
            bool calculatedEncounterScore = false;
            pointsForVictory = 0;
            turnsSpentThisEncounterThatReduceScore = 0;
            reductionForTurnsSpent = 0;
            healthLostThisEncounterThatReducedScore = 0;
            reductionForHealthLost = 0;
            scoreForNoDamageTaken = 0;

            if (assetLibrary.TryGetData<CombatEncounter>(encounterDetails.GetEncounterGuid(), out CombatEncounter encounterData) &&
                scoringData.TryGetScoringDataForEncounter(encounterData.challengeType, encounterDetails.GetTier(), out DailyChallengeEncounterScoringData encounterScoringData))
            {
                pointsForVictory = encounterScoringData.PointsForVictory;

                // Boss encounters get a fixed turn allowance from the scoring data. Every other
                // encounter allows one turn per enemy wave before turns start costing points.
                int numTurnsThatDontReduceScore = encounterData.challengeType == CombatEncounterChallengeType.Boss ? scoringData.VillainTurnsBeforeTurnPenaltyApplies :  encounterData.enemyWaves.waves.Length;
                turnsSpentThisEncounterThatReduceScore = Math.Max(encounterDetails.GetTurnsToComplete() - numTurnsThatDontReduceScore, 0);
                // The turn penalty is capped at the encounter's victory points, so turns alone can
                // at most cancel that encounter's win value.
                reductionForTurnsSpent = Math.Min(turnsSpentThisEncounterThatReduceScore * encounterScoringData.PointsReducedPerTurn, encounterScoringData.PointsForVictory);

                // The health loss counted is capped at the per-player maximum times the player
                // count. For example, a 20 HP cap with 2 players means losing 50 HP counts as 40.
                healthLostThisEncounterThatReducedScore = Math.Min(encounterDetails.GetHealthDeltaFromCombatStart(), encounterScoringData.MaxHpLostTracked * numPlayers);
                // The capped loss is multiplied in fixed point, divided by the player count and
                // rounded up, so any fractional penalty costs a whole point.
                reductionForHealthLost = (int)FixMath.Ceiling((FixedPointy.Fix)healthLostThisEncounterThatReducedScore * encounterScoringData.PenaltyPerHpLostMultiplier / numPlayers);

                // The bonus depends on the capped value, which is 0 exactly when the recorded
                // health delta is 0.
                if (healthLostThisEncounterThatReducedScore == 0)
                {
                    scoreForNoDamageTaken = encounterScoringData.NoDamageTakenBonus;
                }

                calculatedEncounterScore = true;
            }

            return calculatedEncounterScore;
        }

        /// <summary>
        /// Sums the currency of every player found in the run and divides with integer division, so
        /// 7 and 4 average to 5. An empty run returns 0 before dividing.
        /// </summary>
        private static int CalculateAverageLeftoverCurrency(CurrencyType currencyType, WorldState.IReadonly worldStateRo)
        {
            using (GenericPools.GetList<EntityHandle>(out List<EntityHandle> playersInRun))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(worldStateRo.GetUnitCombatDBRo(), playersInRun);

                if (playersInRun.Count == 0)
                {
                    return 0;
                }

                int totalCurrency = 0;
                foreach (var entHandle in playersInRun)
                {
                    totalCurrency += (int)worldStateRo.GetInventoryDBRo().GetCurrencyAmount(entHandle, currencyType);
                }

                return (totalCurrency / playersInRun.Count);
            }
        }

        /// <summary>
        /// Each player contributes the completion score at most once, for the first run-only quest
        /// found among their completed quests. The sum is then averaged. For example, a score of 30
        /// with 2 of 3 players qualifying gives 60 / 3 = 20.
        /// </summary>
        private static void AddQuestRunScore(List<EntityHandle> playersInRun, DailyChallengeScoringData scoringData,
            WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, ref DailyChallengeScoreBreakdown breakdown)
        {
            QuestDB.IReadonly questDbRo = worldStateRo.GetQuestDBRo();
            int pointsForQuestCompletion = scoringData.QuestCompletionScoringData.Score;
            // The text key is set even when no player completed a quest, so the UI label is
            // available regardless of the score.
            breakdown.questCompletionScoreTextKey = scoringData.QuestCompletionScoringData.LocalizedScoreNameKey;

            int totalCompletionScore = 0;
            foreach (var entHandle in playersInRun)
            {
                var completedQuestIds = questDbRo.GetRunQuestsCompletedInCurrentRun(entHandle);
                foreach (var questId in completedQuestIds)
                {
                    if (assetLibrary.TryGetData(questId, out QuestData questData) && questData.RunOnly)
                    {
                        totalCompletionScore += pointsForQuestCompletion;
                        // Only count once per player
                        break;
                    }
                }
            }
            breakdown.questCompletionScore = totalCompletionScore / playersInRun.Count;
        }

        /// <summary>
        /// The same pooled list is reused for all three checks. The later blocks clear it first so
        /// one check's values do not leak into the next. Each check runs on victory, or always when
        /// its scoring data does not require victory.
        /// </summary>
        private static void AddThresholdScores(WorldState.IReadonly worldStateRo, DailyChallengeScoringData scoringData, List<EntityHandle> playersInRun, bool isVictory,
            ref DailyChallengeScoreBreakdown breakdown)
        {
            using (GenericPools.GetList<int>(out List<int> playerValuesForThreshold))
            {
                // Gold
                if (isVictory || !scoringData.GlyphThresholdScoringData.VictoryRequired)
                {
                    foreach (var playerHandle in playersInRun)
                    {
                        int value = (int)worldStateRo.GetInventoryDBRo().GetCurrencyAmount(playerHandle, CurrencyType.Gold);
                        playerValuesForThreshold.Add(value);
                    }
                    // The gold amounts are scored with the glyph threshold data and written to the
                    // glyph fields. The run-currency amounts below use the kwillings data.
                    CalculateAverageScoreForThresholdValue(worldStateRo, playerValuesForThreshold, scoringData.GlyphThresholdScoringData, out breakdown.glyphThresholdScore, out breakdown.glyphThresholdScoreTextKey);
                }

                // Run currency
                if (isVictory || !scoringData.KwillingsThresholdScoringData.VictoryRequired)
                {
                    playerValuesForThreshold.Clear();
                    foreach (var playerHandle in playersInRun)
                    {
                        int value = (int)worldStateRo.GetInventoryDBRo().GetCurrencyAmount(playerHandle, CurrencyType.Run);
                        playerValuesForThreshold.Add(value);
                    }
                    CalculateAverageScoreForThresholdValue(worldStateRo, playerValuesForThreshold, scoringData.KwillingsThresholdScoringData, out breakdown.kwillingThresholdScore, out breakdown.kwillingThresholdScoreTextKey);
                }

                // HP
                if (isVictory || !scoringData.HpThresholdScoringData.VictoryRequired)
                {
                    playerValuesForThreshold.Clear();
                    foreach (var playerHandle in playersInRun)
                    {
                        // The stat identifier is passed to the unit combat database as given. The
                        // value read feeds the HP threshold score.
                        int value = worldStateRo.GetUnitCombatDBRo().GetFunctionalStat(playerHandle, "nJj1wHLS");
                        playerValuesForThreshold.Add(value);
                    }
                    CalculateAverageScoreForThresholdValue(worldStateRo, playerValuesForThreshold, scoringData.HpThresholdScoringData, out breakdown.hpThresholdScore, out breakdown.hpThresholdScoreTextKey);
                }
            }
        }

        /// <summary>
        /// The scores of all players are summed and then divided by the player count with integer
        /// division. For example, per-player scores of 25 and 5 give 15. The name key is left as
        /// set by the last player that changed it.
        /// </summary>
        private static void CalculateAverageScoreForThresholdValue(WorldState.IReadonly worldStateRo,
            List<int> playerValues, DailyChallengeGenericThresholdScoringData scoringData, out int score, out string scoreNameKey)
        {
            score = 0;
            scoreNameKey = string.Empty;

            foreach (var value in playerValues)
            {
                // In cumulative mode every threshold the value reaches adds its score. With
                // entries at 10 (5 points) and 50 (20 points), a value of 60 scores 25.
                if (scoringData.IsCumulative)
                {
                    scoreNameKey = scoringData.LocalizedCumulativeScoreNameKey;
                    foreach (var entry in scoringData.Entries)
                    {
                        if (value >= entry.Threshold)
                        {
                            score += entry.Score;
                        }
                    }
                }
                else
                {
                    // In non-cumulative mode only the highest threshold reached counts, whatever
                    // the order of the entries, so the same value of 60 scores 20. When thresholds
                    // are equal, the later entry wins because the comparison is >=. A value below
                    // every threshold scores 0.
                    int highestValueMet = 0;
                    int scoreForValueMet = 0;
                    foreach (var entry in scoringData.Entries)
                    {
                        if (value >= entry.Threshold && entry.Threshold >= highestValueMet)
                        {
                            highestValueMet = entry.Threshold;
                            scoreForValueMet = entry.Score;
                            // This overwrites the key from earlier players, so a later player who
                            // meets any threshold decides the label.
                            scoreNameKey = entry.LocalizedNonCumulativeScoreNameOverrideKey;
                        }
                    }

                    score += scoreForValueMet;
                }
            }

            score /= playerValues.Count;
        }

        public static void SetupCurrentDailyChallengeForWorldGen(
            DailyChallenge dailyChallenge, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB worldGenerationDB = worldState.GetWorldGenerationDB();
            // Both dates are stored as Unix seconds on the active challenge.
            // ShouldDailyChallengeGiveXpBoost later compares the start value against the stored
            // value.
            var startDate = new DateTimeOffset(dailyChallenge.startDateUtc).ToUnixTimeSeconds();
            var endDate = new DateTimeOffset(dailyChallenge.endDateUtc).ToUnixTimeSeconds();

            // Make sure books and classes are in the correct order
            Array.Sort(dailyChallenge.stageBooks, (StageBookDaily i, StageBookDaily j) => i.order.CompareTo(j.order));
            // Both guid lists and the trinket list are built from the sorted arrays. Entry i of
            // the class list therefore lines up with entry i of the trinket list, and the order
            // field decides the position.
            Array.Sort(dailyChallenge.characterClasses, (CharacterClassDaily i, CharacterClassDaily j) => i.order.CompareTo(j.order));

            // Build options
            var activeDailyChallenge = new ActiveDailyChallenge(
                dailyChallenge.seed, dailyChallenge.partySize, startDate, endDate,
                new List<string>(Array.ConvertAll(dailyChallenge.stageMutators, (StageMutatorDaily i) => i.guid)),
                dailyChallenge.villain.guid,
                new List<string>(Array.ConvertAll(dailyChallenge.characterClasses, (CharacterClassDaily i) => i.guid)),
                new List<string>(Array.ConvertAll(dailyChallenge.characterClasses, (CharacterClassDaily i) => i.trinketGuid)),
                new List<string>(Array.ConvertAll(dailyChallenge.stageBooks, (StageBookDaily i) => i.guid)));

            // Setup the world
            WorldGenerationHelper.SetVillainForRun(dailyChallenge.villain.guid, worldEngine, worldState, assetLibrary, worldStateChanges);
            // The challenge options are stored and the world is flagged as a daily challenge only
            // after the villain has been set for the run.
            worldGenerationDB.SetCurrentDailyChallenge(activeDailyChallenge);
            worldGenerationDB.SetIsDailyChallenge(true);

            // Add mutators to the world state (this needs to be loaded after the villain is loaded, as the villain can have mutators that need to be added before this)
            foreach (var mutatorId in activeDailyChallenge.GetStageMutatorGuids())
            {
                // Mutators are read back from the stored options rather than the incoming payload,
                // so the world gets the same list that was recorded.
                Log.Info(LogGroups.Gameplay, $"Adding daily challenge mutator: { mutatorId }");
                worldGenerationDB.AddDailyChallengeMutator(mutatorId);
            }
        }

        /// <summary>
        /// Restore the character class and starting trinket, since the player may have chosen different ones on the dailies madlib
        /// </summary>
        public static void RestoreCharacterClassAfterDailyChallengeIfNecessary(
            EntityHandle playerHandle, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            // Restoration happens only once the player is back in the hub, so a class chosen for
            // the challenge stays in effect during the run.
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            CharacterClassDB characterClassDb = worldState.GetCharacterClassDB();

            // Don't restore if we're not actually in the hub
            if (!WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDbRo))
            {
                return;
            }

            if (characterClassDb.TryGetCharacterClassIdForDailyChallengeRestoration(playerHandle, out string dailyChallengeClassId))
            {
                // The class change goes through the world engine as a command, so its effects are
                // recorded in worldStateChanges like any other player class change.
                var worldCommand = new WorldCommandSetPlayerClass(playerHandle, dailyChallengeClassId);
                worldEngine.ResolveWorldCommand(worldCommand, worldState, worldStateChanges);
                // The stored restoration id is cleared only after the command has been resolved
                // with it.
                characterClassDb.SetCharacterClassForDailyChallengeRestoration(playerHandle, string.Empty);
            }
        }

        /// <summary>
        /// Restore the starting trinkets, since the player may have chosen different ones on the dailies madlib
        /// </summary>
        public static void RestoreTrinketsAfterDailyChallengeIfNecessary(EntityHandle playerHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            InventoryDB inventoryDb = worldState.GetInventoryDB();

            // Don't restore if we're not actually in the hub
            if (!WorldGenerationHelper.IsCurrentWorldHub(worldState.GetWorldGenerationDBRo()))
            {
                return;
            }

            // Only the presence of a trinket backup is checked here. Reading and applying the
            // backup is left to TrinketsHelper.
            if (inventoryDb.TryGetCurrentTrinketsForDailyChallengeRestoration(playerHandle, out _))
            {
                TrinketsHelper.RestoreTrinketsFromDailiesBackup(playerHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        public static void SetupDailyChallengeXpBoostIfNecessary(WorldEngine worldEngine, WorldState worldState,
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            WorldGenerationDB.IReadonly worldGenerationDbRo = worldState.GetWorldGenerationDBRo();
            BoostedXpDB boostedXpDb = worldState.GetBoostedXpDB();
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();

            // No boost is handled unless the current run is a daily challenge that counts as
            // started and an active challenge record exists.
            if (!WorldGenerationHelper.IsCurrentRunDailyChallengeThatCountsAsStarted(worldGenerationDbRo))
            {
                return;
            }

            if (!worldGenerationDbRo.TryGetCurrentDailyChallenge(out ActiveDailyChallenge.IReadonly dailyChallenge))
            {
                return;
            }

            using (GenericPools.GetList<EntityHandle>(out List<EntityHandle> playersInRun))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(unitCombatDbRo, playersInRun);
                foreach (var player in playersInRun)
                {
                    if (ShouldDailyChallengeGiveXpBoost(player, dailyChallenge, worldState, out long startDateSeconds))
                    {
                        // Recording this challenge's start time together with the flag makes
                        // ShouldDailyChallengeGiveXpBoost return false for the same challenge
                        // afterwards, because it needs a strictly later start time.
                        boostedXpDb.SetBoostXpForDailyChallenge(player, true);
                        boostedXpDb.SetStartTimeSecondsForLastDailyChallengeXpBoost(player, startDateSeconds);
                        Log.Info(LogGroups.Gameplay, $"Setting daily challenge XP boost for {player} {startDateSeconds}");
                    }
                }
            }
        }

        /// <summary>
        /// The start time is always output, but the result is true only when the player already has
        /// a stored start time and this challenge started strictly after it.
        /// </summary>
        public static bool ShouldDailyChallengeGiveXpBoost(EntityHandle playerHandle, ActiveDailyChallenge.IReadonly dailyChallenge, WorldState.IReadonly worldStateRo, out long dailyChallengeStartDateSeconds)
        {
            dailyChallengeStartDateSeconds = dailyChallenge.GetStartTimeSeconds();

            return worldStateRo.GetBoostedXpDBRo().TryGetStartTimeSecondsForLastDailyChallengeXpBoost(playerHandle, out long lastDailyChallengeStartTime) &&
                dailyChallengeStartDateSeconds > lastDailyChallengeStartTime;
        }

        /// <summary>
        /// An invalid combat zone handle, or a zone without combat state, counts as 0 turns.
        /// </summary>
        public static int GetNumTurnsPlayedThatCouldApplyScorePenalty(EntityHandle combatZoneEntHandle, CombatZoneDB.IReadonly combatZoneDbRo)
        {
            if (combatZoneEntHandle.IsInvalid)
            {
                return 0;
            }

            int turns = 0;
            if (combatZoneDbRo.TryGetCombatStateRo(combatZoneEntHandle, out CombatState.IReadonly combatStateRo))
            {
                TurnPhaseStateMachine.IReadonly turnStateRo = combatStateRo.GetTurnPhaseStateMachineRo();;
                turns = turnStateRo.GetCurrentTurn();

                // Before the player-turn phase, the current turn has not actually been played yet,
                // so it does not count.
                if (turnStateRo.GetCurrentTurnPhase() < TurnPhase.PlayerTurn)
                {
                    turns--;
                }
            }
            // This clamp keeps a first turn that is still before its player phase from reporting -1.
            return Math.Max(turns, 0);
        }

        /// <summary>
        /// Returns the whole days from the current daily day to the challenge start date, or 0 when
        /// no challenge is active. A challenge that started on an earlier day gives a negative
        /// value.
        /// </summary>
        public static int GetDayOffsetOfCurrentDailyChallenge(WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var dayOffset = 0;
            if (worldStateRo.GetWorldGenerationDBRo().TryGetCurrentDailyChallenge(out var dailyChallenge))
            {
                // Get time from where the start date offset (the point at which dailies switch days) should be
                var dailyQuestRefreshTime = assetLibrary.GetOrLoadGlobalGameData().GetDailyQuestRefreshTimeUtc();
                var now = SystemTime.DateTime.UtcNow;
                // Only the hour of the refresh time is compared and added, so its minutes have no
                // effect on when the day switches.
                if (now.Hour < dailyQuestRefreshTime.Hours)
                {
                    // Before the refresh time, actually count as the previous day
                    now = now.AddDays(-1);
                }
                // Worked example: with an 8-hour refresh and the clock at 05:00 on day D, the
                // current day counts as D-1 and starts at D-1 08:00. A challenge starting at D+1
                // 08:00 is then 2 days ahead.
                var offsetDate = now.Date.AddHours(dailyQuestRefreshTime.Hours);

                // Calcaulate the day difference
                dayOffset = (dailyChallenge.GetStartDateUtc() - offsetDate).Days;
            }

            return dayOffset;
        }
    }
}
