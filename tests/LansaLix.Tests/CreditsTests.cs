using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// Credits, through the scenes that the host builds as blank placeholders: the main menu's Credits button opens
    /// them, and once played they return to the main menu.
    /// </summary>
    [Collection("EngineLoop")]
    public class CreditsTests
    {
        [Fact]
        public void CreditsButtonPlaysTheCreditsAndReturnsToTheMainMenu()
        {
            using (new ClientStart())
            {
                ClientStart.StartToMainMenu();
                MainMenuScreenVisual mainMenu = null;
                ClientStart.RunFramesUntil(() => (mainMenu = Object.FindObjectOfType<MainMenuScreenVisual>()) != null);
                Assert.NotNull(mainMenu);

                // The first input after the window's focus only gives the input its focus back, so the player clicks
                // until the credits open.
                GameUIButton creditsButton = (GameUIButton)typeof(MainMenuScreenVisual).GetField("creditsButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mainMenu);
                int frame = 0;
                ClientStart.RunFramesUntil(() =>
                {
                    if (frame++ % 10 == 0)
                    {
                        creditsButton.Button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                    }
                    return ClientStart.GetGameState() == GameState.Credits;
                });
                Assert.Equal(GameState.Credits, ClientStart.GetGameState());

                ClientStart.RunFramesUntil(() => ClientStart.GetGameState() == GameState.MainMenu);
                Assert.Equal(GameState.MainMenu, ClientStart.GetGameState());
            }
        }
    }
}
