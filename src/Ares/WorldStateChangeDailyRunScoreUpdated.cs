/*
 * Reports a player's updated daily-run score: the new total, the amount just added, and the turn
 * count and health lost this encounter that reduced it, all fixed at construction.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeDailyRunScoreUpdated : WorldStateChange
    {
        /// <summary>
        /// Unlike most handles in these changes, this one has no InvalidEntity initializer and
        /// relies on the constructor's assignment.
        /// </summary>
        public EntityHandle PlayerUnitHandle { get; private set; }
        public int NewTotalScore { get; private set; }
        public int ScoreAdded { get; private set; }
        public int TurnCountThatReducedScore { get; private set; }
        /// <summary>
        /// Get-only, so it can be set only in the constructor, unlike the private-set siblings.
        /// </summary>
        public int HealthLostThisEncounterThatReduceScore { get; }

        public WorldStateChangeDailyRunScoreUpdated(
            EntityHandle setPlayerUnitHandle, 
            int setNewTotalScore, 
            int setScoreAdded, 
            int setTurnCountThatReducedScore,
            int setHealthLostThisEncounterThatReduceScore)
        {
            // Every input is checked: the handle must be valid and all four counts zero or more,
            // so zero values such as a first score of 0 pass.
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, $"Expected {nameof(setPlayerUnitHandle)} to be valid");
            Log.Assert(LogGroups.Gameplay, (setNewTotalScore >= 0), $"Expected {nameof(setNewTotalScore)} to be zero or positive");
            Log.Assert(LogGroups.Gameplay, (setScoreAdded >= 0), $"Expected {nameof(setScoreAdded)} to be zero or positive");
            Log.Assert(LogGroups.Gameplay, (setTurnCountThatReducedScore >= 0), $"Expected {nameof(setTurnCountThatReducedScore)} to be zero or positive");
            Log.Assert(LogGroups.Gameplay, (setHealthLostThisEncounterThatReduceScore >= 0), $"Expected {nameof(setHealthLostThisEncounterThatReduceScore)} to be zero or positive");

            PlayerUnitHandle = setPlayerUnitHandle;
            NewTotalScore = setNewTotalScore;
            ScoreAdded = setScoreAdded;
            TurnCountThatReducedScore = setTurnCountThatReducedScore;
            HealthLostThisEncounterThatReduceScore = setHealthLostThisEncounterThatReduceScore;
        }
    }
}
