using LansaLix.Ares;
using LansaLix.EcsEventSystem;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The end of a run from the start, as the player ends it: lost when the enemies kill the player, to the end of
    /// run's summary, from which the player returns to the hub.
    /// </summary>
    [Collection("EngineLoop")]
    public class RunEndTests
    {
        [Fact]
        public void ThePlayerKilledInTheFirstCombatLosesTheRunAndReturnsFromItsSummaryToTheHub()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartToMainMenu();
                ClientStart.PlayWithName(appState, "Tester");
                // The player starts the battle, then only ends turns.
                EntityHandle zone = CombatFromTheClientTests.StartCombat(appState);
                for (int i = 0; i < 40 && ClientStart.GetGameState() == GameState.World; ++i)
                {
                    EndTurn(appState, zone);
                }
                ClientStart.RunFramesUntil(() => ClientStart.GetGameState() == GameState.EndRun);
                Assert.Equal(GameState.EndRun, ClientStart.GetGameState());
                Assert.Equal(RunEndType.Defeat, appState.WorldClient.GetWorldStateRo().GetRunTrackingDBRo().GetRunEndType());
                ReturnToTheHub(appState);
                ClientStart.Quit();
            }
        }

        // The summary's hub button takes the player to the hub.
        internal static void ReturnToTheHub(ClientApplicationState appState)
        {
            IScreen screen = null;
            ClientStart.RunFramesUntil(() => appState.Screens.IsScreenOpenAndVisible(ScreenName.EndRun, out screen) && screen.GetVisual() is EndRunScreenVisual);
            EndRunScreenVisual endRun = Assert.IsType<EndRunScreenVisual>(screen.GetVisual());
            ClientStart.ClickUntil(endRun.Autoplay_GetHubButton(), () => ClientStart.GetGameState() != GameState.EndRun);
            ClientStart.RunFramesUntil(() => ClientStart.GetGameState() == GameState.World && appState.Network.InitialWorldSyncComplete
                && appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().IsCurrentWorldHub());
            Assert.Equal(GameState.World, ClientStart.GetGameState());
            Assert.True(appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().IsCurrentWorldHub());
        }

        // The end turn button's event; returns once the enemies have acted and it is the player's turn again, or the run
        // has ended.
        private static void EndTurn(ClientApplicationState appState, EntityHandle zone)
        {
            int turn = InProcessServerTests.Turn(appState.WorldClient.GetWorldStateRo(), zone);
            appState.EventSystemState.AddEvent(EventEndCombatTurn.Create());
            ClientStart.RunFramesUntil(() => ClientStart.GetGameState() != GameState.World || (InProcessServerTests.Phase(appState.WorldClient.GetWorldStateRo(), zone) == TurnPhase.PlayerTurn && InProcessServerTests.Turn(appState.WorldClient.GetWorldStateRo(), zone) > turn));
        }
    }
}
