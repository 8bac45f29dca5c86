/*
 * Carries a daily challenge score split into parts; most score fields sit beside the count or
 * amount they relate to, such as encounters won or leftover gold.
 */
namespace LansaLix.Ares
{
    public struct DailyChallengeScoreBreakdown
    {
        public int totalScore;

        public int numEncountersWon;
        public int scoreForEncounters;

        public int scoreForLeftoverGold;
        public int leftoverGold;

        public int scoreForLeftoverRunCurrency;
        public int leftoverRunCurrency;

        public int scoreForRunVictory;

        /// <summary>
        /// Reductions have their own fields, each paired with its input, such as turns spent here
        /// and health lost further down.
        /// </summary>
        public int scoreReductionForTurnsSpent;
        public int turnsSpentThatReducedScore;

        public int scoreReductionForRunLoss;

        /// <summary>
        /// Each threshold score is paired with a text key string, which is null in a default
        /// struct.
        /// </summary>
        public int glyphThresholdScore;
        public string glyphThresholdScoreTextKey;

        public int kwillingThresholdScore;
        public string kwillingThresholdScoreTextKey;

        public int hpThresholdScore;
        public string hpThresholdScoreTextKey;

        public int questCompletionScore;
        public string questCompletionScoreTextKey;

        public int healthLostThisEncounter;
        public int scoreReductionForHealthLost;

        public int scoreForNoDamageTaken;
    }
}
