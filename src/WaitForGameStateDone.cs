/*
 * Waits while the game FSM stays in the given state and finishes on the first update where the
 * current state differs. If the state already differs on the first update, the wait completes at
 * once.
 */
namespace LansaLix
{
    public class WaitForGameStateDone : LoadingWait
    {
        private GameState _gameState;
        
        public WaitForGameStateDone(GameState gameState, LoadingScreen.Tags tags, LoadingScreen.DisplayParams screenStyle, LoadingWait.DoneCallback doneCallback = null)
            : base(doneCallback, tags, screenStyle)
        {
            _gameState = gameState;
        }
        
        public WaitForGameStateDone(GameState gameState, LoadingScreen.Tags tags, LoadingWait.DoneCallback doneCallback = null, LoadingScreen.DisplayStyle screenStyle = LoadingScreen.DisplayStyle.FullScreen)
            : this(gameState, tags, LoadingScreen.DisplayParams.CreateDefault(screenStyle), doneCallback)
        {
        }

        protected override void UpdateInternal(LoadingWaitList.Components comps)
        {
            // Tests only for inequality, so any transition away ends the wait, whatever the next
            // state is.
            if (comps.appState.GetGameFsmRo().GetGameState() != _gameState)
                SetDone();
        }

        public override string ToString() => $"{base.ToString()} [{_gameState}]";
    }
}
