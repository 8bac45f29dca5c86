/*
 * Top-level game states, most of them as a TransitionIn, main and TransitionOut triple. Init has
 * only an out transition and ShutDown only an in transition. Values are implicit, so declaration
 * order sets the numbers.
 */
namespace LansaLix
{
    public enum GameState
    {
        None,
        Init,
        InitTransitionOut,
        MainMenuTransitionIn,
        MainMenu,
        MainMenuTransitionOut,
        CreditsTransitionIn,
        Credits,
        CreditsTransitionOut,
        LoginQueueTransitionIn,
        LoginQueue,
        LoginQueueTransitionOut,
        WorldTransitionIn,
        World,
        WorldTransitionOut,
        EndRunTransitionIn,
        EndRun,
        EndRunTransitionOut,
        ErrorTransitionIn,
        Error,
        ErrorTransitionOut,
        ShutDownTransitionIn,
        ShutDown,
    }
}
