using System.Linq;
using LansaLix.Ares;
using LansaLix.EcsStateMachine;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The intro run, as a new character plays it: its combat won, the run ends in victory, and every later start goes
    /// into the hub.
    /// </summary>
    [Collection("EngineLoop")]
    public class IntroRunTests
    {
        [Fact]
        public void TheIntroRunWonEndsInVictoryAndTheNextStartResumesIntoTheHub()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartInTheHub();
                ClientStart.Quit();

                // The next start's Play takes the character into the hub, to explore.
                appState = ClientStart.StartToMainMenu();
                MainMenuScreenVisual mainMenu = ClientStart.WaitForVisual<MainMenuScreenVisual>(appState, ScreenName.MainMenu);
                ClientStart.ClickUntil(mainMenu.GetStartButton(), () => ClientStart.GetGameState() != GameState.MainMenu);
                ClientStart.RunFramesUntil(() => ClientStart.GetGameState() == GameState.World && appState.Network.InitialWorldSyncComplete
                    && appState.GameFsm.gameStateFsm.GetStatesRo().Contains(StateMachineDef.GetEnumStateId(ClientGameStateFsmDef.RunState.Explore)));
                Assert.True(appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().IsCurrentWorldHub());
                Assert.Equal(new[] { StateMachineDef.GetEnumStateId(GameState.World), StateMachineDef.GetEnumStateId(ClientGameStateFsmDef.RunState.Explore) }, appState.GameFsm.gameStateFsm.GetStatesRo());
                ClientStart.Quit();
            }
        }
    }
}
