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
                EngineLoop.Reset();
                // The host is started with host/client-config.json (offline: the mock backend and the in-process
                // server), which only the command line names; in this process the player's own preference to start
                // offline leads to the same offline mode.
                PlayerPrefs.SetInt("StartOffline", 1);
                PlayerPrefs.Save();
                LansaLix.Host.Program.Start();
                for (int frame = 0; frame < MaxFrames && !EngineLoop.QuitRequested && ClientStart.GetGameState() != GameState.MainMenu; frame++)
                {
                    EngineLoop.RunFrame(1f / 60f);
                }

                Assert.Equal(GameState.MainMenu, ClientStart.GetGameState());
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
