using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// A screen that toggles on its input, from the start: one press of the debug console's input opens the console,
    /// and it stays open; the next press closes it.
    /// </summary>
    [Collection("EngineLoop")]
    public class ToggleInputTests
    {
        [Fact]
        public void OnePressOfTheConsoleInputOpensItAndTheNextClosesIt()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartToMainMenu();
                ClientStart.PlayWithName(appState, "Tester");
                ClientStart.RunFramesUntil(() => !appState.Screens.IsScreenOpenAndVisible(ScreenName.Loading, out _));
                AbandonRunTests.Press(appState, GameInputName.DebugConsole);
                for (int i = 0; i < 30; i++)
                {
                    EngineLoop.RunFrame(1f / 60f);
                }
                Assert.True(appState.Screens.IsScreenOpen(ScreenName.DebugConsole));

                AbandonRunTests.Press(appState, GameInputName.DebugConsole);
                ClientStart.RunFramesUntil(() => !appState.Screens.IsScreenOpen(ScreenName.DebugConsole));
                Assert.False(appState.Screens.IsScreenOpen(ScreenName.DebugConsole));
                ClientStart.Quit();
            }
        }
    }
}
