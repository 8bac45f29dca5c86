/*
 * Asks for the game to enter a given state with its parameters; the property defaults to
 * GameStateAndParams.None.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventSetGameState : Event<EventSetGameState>
    {
        public GameStateAndParams GameStateAndParams { get; private set; } = GameStateAndParams.None;

        public static EventSetGameState Create(GameStateAndParams gameState)
        {
            // Transition states are rejected by assertion, so only non-transition states may be
            // requested, and CreateCopy runs this check again.
            Log.Assert(LogGroups.Engine, !gameState.gameState.IsTransition());

            EventSetGameState evt = Event.GetFromPool<EventSetGameState>();
            evt.GameStateAndParams = gameState;

            return evt;
        }

        public override Event CreateCopy()
        {
            return Create(GameStateAndParams);
        }

        public override string ToString()
        {
            return $"{nameof(EventSetGameState)}-{GameStateAndParams.gameState}";
        }
    }
}
