using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// A screen that toggles on its input, from the start: one press of the debug console's input opens the console,
    /// and it stays open; the next press closes it. The same for the radial menu, with the gamepad's select in the hub.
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

        [Fact]
        public void OnePressOfTheRadialMenuInputOpensItAndTheNextClosesIt()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.JoinTheHub();
                ClientStart.RunFramesUntil(() => !appState.Screens.IsScreenOpenAndVisible(ScreenName.Loading, out _));
                Gamepad gamepad = Gamepad.current ?? UnityEngine.InputSystem.InputSystem.AddDevice<Gamepad>();
                gamepad.enabled = true;
                InputControl select = new InputControl { name = "select", path = "<Gamepad>/select", device = gamepad };
                // The gamepad's first input only makes it the device in use, and the next only gives the window its focus
                // back: the player presses until the menu opens.
                CombatFromTheClientTests.PressUntil(appState.Input.GameInputEnumToAction(GameInputName.RadialMenu), select, () => appState.Screens.IsScreenOpenAndVisible(ScreenName.RadialMenu, out _));
                for (int i = 0; i < 60; i++)
                {
                    EngineLoop.RunFrame(1f / 60f);
                }
                Assert.True(appState.Screens.IsScreenOpenAndVisible(ScreenName.RadialMenu, out _));

                AbandonRunTests.Press(appState, GameInputName.RadialMenu, select);
                ClientStart.RunFramesUntil(() => !appState.Screens.IsScreenOpenAndVisible(ScreenName.RadialMenu, out _));
                Assert.False(appState.Screens.IsScreenOpenAndVisible(ScreenName.RadialMenu, out _));
                // The gamepad is put away, so that a later start doesn't take it for the device in use.
                gamepad.enabled = false;
                ClientStart.Quit();
            }
        }
    }
}
