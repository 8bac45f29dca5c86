using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The start, as the host runs it: the startup scene, then frames until the client reaches the main menu.
    /// </summary>
    [Collection("EngineLoop")]
    public class StartTests
    {
        [Fact]
        public void StartReachesTheMainMenu()
        {
            using (new ClientStart())
            {
                ClientStart.StartToMainMenu();
                Assert.True(OfflineModeSystemHelper.IsPlayerPreferenceToStartInOfflineMode());

                // Asked to quit, the client goes through ShutDown (which stops its in-process servers) and lets
                // the quit go through.
                // The quit then destroys every object, so the last state is read before each frame.
                Application.Quit();
                GameState lastGameState = ClientStart.GetGameState();
                ClientStart.RunFramesUntil(() =>
                {
                    lastGameState = EngineLoop.QuitRequested ? lastGameState : ClientStart.GetGameState();
                    return EngineLoop.QuitRequested;
                });
                Assert.True(EngineLoop.QuitRequested);
                Assert.Equal(GameState.ShutDown, lastGameState);
            }
        }
    }
}
