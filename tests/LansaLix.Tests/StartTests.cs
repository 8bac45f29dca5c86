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
        private const int MaxFrames = 600;

        [Fact]
        public void StartReachesTheMainMenu()
        {
            using (new ClientStart())
            {
                ClientStart.StartToMainMenu(MaxFrames);
                Assert.True(OfflineModeSystemHelper.IsPlayerPreferenceToStartInOfflineMode());

                // Asked to quit, the client goes through ShutDown (which stops its in-process servers) and lets
                // the quit go through.
                // The quit then destroys every object, so the last state is read before each frame.
                Application.Quit();
                GameState lastGameState = ClientStart.GetGameState();
                for (int frame = 0; frame < MaxFrames && !EngineLoop.QuitRequested; frame++)
                {
                    lastGameState = ClientStart.GetGameState();
                    EngineLoop.RunFrame(1f / 60f);
                }
                Assert.True(EngineLoop.QuitRequested);
                Assert.Equal(GameState.ShutDown, lastGameState);
            }
        }
    }
}
