using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The player's jobs from the start, through the UI: Play with a name creates the character of the default class,
    /// saves it and enters the first run; the move input walks the player to the stage's exit.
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

        [Fact]
        public void ThePlayerWalksWithTheMoveInputRoundTheFirstCombatToTheStagesExit()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartToMainMenu();
                PlayWithName(appState, "Tester");
                Assert.Equal(GameState.World, ClientStart.GetGameState());

                // The exit lies beyond the first combat's arena, straight ahead of the spawn point: the player walks
                // round the arena with the move input.
                InputAction move = appState.Input.GameInputEnumToAction(GameInputName.MoveInDir);
                Walk(appState, move, new Vector2(1f, 0f), position => position.X > 16);
                Walk(appState, move, new Vector2(0f, 1f), position => position.Y > 15);
                Walk(appState, move, new Vector2(-1f, 0f), position => position.X < 12);
                WorldState.IReadonly worldState = appState.WorldClient.GetWorldStateRo();
                EntityHandle exit = worldState.GetInteractableDBRo().GetInteractables().Single(interactable =>
                    appState.AssetLibrary.TryGetData(worldState.GetInteractableDBRo().GetInteractableDataGuid(interactable), out InteractableData data, false) && data.StageToTransitionTo != null);
                Assert.True(WorldEngineHelper.AreEntitiesWithinProximityInteractRange(appState.Network.LocalEntityHandle, exit, EntityType.Interactable, worldState, appState.AssetLibrary, out _));

                // At the exit, a press of the interact input takes the player into the stage the exit leads to.
                appState.AssetLibrary.TryGetData(worldState.GetInteractableDBRo().GetInteractableDataGuid(exit), out InteractableData exitData, false);
                string nextStage = exitData.StageToTransitionTo.Guid;
                InputAction interact = appState.Input.GameInputEnumToAction(GameInputName.InteractClosest);
                interact.Press();
                EngineLoop.RunFrame(1f / 60f);
                interact.Release();
                ClientStart.RunFramesUntil(() => appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().GetStageGuid() == nextStage);
                Assert.Equal(nextStage, appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().GetStageGuid());
                Quit();
            }
        }

        // Holds the move input in a direction until the player's unit is where the condition asks.
        private static void Walk(ClientApplicationState appState, InputAction move, Vector2 direction, Func<FixVec2, bool> arrived)
        {
            Func<FixVec2> position = () => appState.WorldClient.GetWorldStateRo().GetWorldBoardDBRo().GetEntityPosition(appState.Network.LocalEntityHandle);
            move.Press(direction);
            ClientStart.RunFramesUntil(() => arrived(position()));
            move.Release();
            Assert.True(arrived(position()), $"the player stopped at {position()}");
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
