/*
 * Classifies a TurnPhase: started is any phase but INITIAL, finished is FINAL, active lies between
 * them, and enemy turn spans its start, main and end phases.
 */
namespace LansaLix.Ares {
    public static class TurnPhaseExtensions {
        public static bool HasCombatStarted(this TurnPhase turnPhase) {
            return turnPhase != TurnPhase.INITIAL;
        }
        
        public static bool IsCombatFinished(this TurnPhase turnPhase) {
            return turnPhase == TurnPhase.FINAL;
        }
        
        /// <summary>
        /// Active means past INITIAL and not yet FINAL.
        /// </summary>
        public static bool IsCombatActive(this TurnPhase turnPhase) {
            return turnPhase.HasCombatStarted() && !turnPhase.IsCombatFinished();
        }

        public static bool IsPlayerTurn(this TurnPhase turnPhase) {
            return turnPhase == TurnPhase.PlayerTurn;
        }

        public static bool IsEnemyTurn(this TurnPhase turnPhase) {
            // Any phase other than these three, PlayerTurn included, returns false.
            return turnPhase == TurnPhase.EndEnemyTurn || 
                turnPhase == TurnPhase.StartEnemyTurn ||
                turnPhase == TurnPhase.EnemyTurn;
        }
    }
}
