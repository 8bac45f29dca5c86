using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// Online play from the start (the mock backend and the in-process game server, online): Play with a name takes the
    /// new character into its world.
    /// </summary>
    [Collection("EngineLoop")]
    public class OnlineTests
    {
        [Fact]
        public void PlayWithANameOnlineTakesTheCharacterIntoItsWorld()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartToMainMenu(true);
                Assert.False(appState.OfflineMode.IsOfflineMode());
                ClientStart.PlayWithName(appState, "Tester");
                ClientStart.RunFramesUntil(() => ClientStart.GetGameState() != GameState.World || appState.Network.InitialWorldSyncComplete
                    && appState.WorldClient.GetWorldStateRo().GetCharacterClassDBRo().TryGetCharacterClassDataId(appState.Network.LocalEntityHandleInWorld, out _, false));
                Assert.Equal(GameState.World, ClientStart.GetGameState());
                ClientStart.Quit();
            }
        }
    }
}
