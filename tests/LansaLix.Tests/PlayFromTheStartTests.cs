using System;
using System.IO;
using System.Linq;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;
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
                ClientStart.PlayWithName(appState, "Tester");

                Assert.True(File.Exists(appState.OfflineMode.GetPlayerSaveCompletedFilePath()));
                Assert.Equal(GameState.World, ClientStart.GetGameState());
                Assert.True(appState.WorldClient.GetWorldStateRo().GetCharacterClassDBRo().TryGetCharacterClassDataId(appState.Network.LocalEntityHandle, out string classId, false));
                Assert.Equal(appState.AssetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData().Guid, classId);
                ClientStart.Quit();
            }
        }

        [Fact]
        public void ThePlayerWalksWithTheMoveInputRoundTheFirstCombatToTheStagesExit()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartToMainMenu();
                ClientStart.PlayWithName(appState, "Tester");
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

                // At the exit, the mouse resting on it (a pointer resting on another interactable would take the
                // interaction), a press of the interact input takes the player into the stage the exit leads to.
                ClientStart.PointAt(appState, exit);
                EngineLoop.RunFrame(1f / 60f);
                appState.AssetLibrary.TryGetData(worldState.GetInteractableDBRo().GetInteractableDataGuid(exit), out InteractableData exitData, false);
                string nextStage = exitData.StageToTransitionTo.Guid;
                InputAction interact = appState.Input.GameInputEnumToAction(GameInputName.InteractClosest);
                interact.Press();
                EngineLoop.RunFrame(1f / 60f);
                interact.Release();
                ClientStart.RunFramesUntil(() => appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().GetStageGuid() == nextStage);
                Assert.Equal(nextStage, appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().GetStageGuid());
                ClientStart.Quit();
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
    }
}
