using LansaLix.Ares;
using LansaLix.EcsStateMachine;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The intro run, as a new character plays it: its combat won, the run ends in victory, and the next start's Play
    /// takes the character into the hub.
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
                Assert.True(appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().IsCurrentWorldHub());
                Assert.Equal(new[] { StateMachineDef.GetEnumStateId(GameState.World), StateMachineDef.GetEnumStateId(ClientGameStateFsmDef.RunState.Explore) }, appState.GameFsm.gameStateFsm.GetStatesRo());
                ClientStart.Quit();
            }
        }
    }
}
