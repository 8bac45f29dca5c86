using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The player's jobs from the start, through the UI: Play with a name creates the character of the default class,
    /// saves it and enters the first run.
    /// </summary>
    [Collection("EngineLoop")]
    public class PlayFromTheStartTests
    {
        [Fact]
        public void PlayWithANameCreatesTheCharacterOfTheDefaultClassSavesItAndEntersTheFirstRun()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartToMainMenu();
                PlayWithName(appState, "Tester");

                Assert.True(File.Exists(appState.OfflineMode.GetPlayerSaveCompletedFilePath()));
                Assert.Equal(GameState.World, ClientStart.GetGameState());
                Assert.True(appState.WorldClient.GetWorldStateRo().GetCharacterClassDBRo().TryGetCharacterClassDataId(appState.Network.LocalEntityHandle, out string classId, false));
                Assert.Equal(appState.AssetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData().Guid, classId);
                Quit();
            }
        }

        // The main menu's Play asks for a name the first time; with the name entered, Play again starts.
        private static void PlayWithName(ClientApplicationState appState, string characterName)
        {
            MainMenuScreenVisual mainMenu = null;
            ClientStart.RunFramesUntil(() => (mainMenu = UnityEngine.Object.FindObjectOfType<MainMenuScreenVisual>()) != null);
            GameUIButton playButton = mainMenu.GetStartButton();
            GameObject inputHolder = (GameObject)typeof(MainMenuScreenVisual).GetField("inputHolder", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mainMenu);
            ClickUntil(playButton, () => inputHolder.activeSelf);
            Assert.True(inputHolder.activeSelf);
            mainMenu.GetCharacterNameInputField().Text = characterName;
            ClickUntil(playButton, () => ClientStart.GetGameState() != GameState.MainMenu);
            ClientStart.RunFramesUntil(() => ClientStart.GetGameState() == GameState.World);
        }

        // The player quits; the next start begins from nothing.
        private static void Quit()
        {
            Application.Quit();
            ClientStart.RunFramesUntil(() => EngineLoop.QuitRequested);
            Assert.True(EngineLoop.QuitRequested);
        }

        // The first input after the window's focus only gives the input its focus back, so the player clicks until
        // the button has done its part.
        private static void ClickUntil(GameUIButton button, Func<bool> condition)
        {
            int frame = 0;
            ClientStart.RunFramesUntil(() =>
            {
                if (frame++ % 10 == 0)
                {
                    button.Button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                }
                return condition();
            });
        }
    }
}
