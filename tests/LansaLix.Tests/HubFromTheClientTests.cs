using System;
using System.Linq;
using System.Reflection;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.EcsStateMachine;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The hub's jobs from the client, as a player does them: walk with the move input to an interactable and press
    /// interact; class select and character customization open from theirs, and what is picked there is kept on the
    /// character and in the save; the run-start interaction takes the client into the run's first stage; the trinket
    /// vendor's interaction opens the trinkets screen; talking to the guide shows its lines on the dialogue screen and raises
    /// the initial quest's objective, and talking to it again turns the quest in through the turn-in's button.
    /// </summary>
    [Collection("EngineLoop")]
    public class HubFromTheClientTests
    {
        [Fact]
        public void ClassSelectOpensFromItsInteractableAndTheClassPickedIsKept()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.JoinTheHub();
                InteractWith(appState, SequencingEventCommand.ForInstigatorClient_OpenUiScreen, nameof(ScreenName.ClassSelect), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.ClassSelect, out _));
                ClassSelectScreenVisual classSelect = ClientStart.WaitForVisual<ClassSelectScreenVisual>(appState, ScreenName.ClassSelect);
                CharacterClassData otherClass = appState.AssetLibrary.GetDataList<CharacterClassData>().First(data => data != appState.AssetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData());

                // The other class's button, then confirm: the class is the character's, and the screen closes.
                ClientStart.ClickUntil(classSelect.Autoplay_ClassButtons.Single(button => button.CharacterClassData == otherClass).Button, () => true);
                ClientStart.ClickUntil(classSelect.Autoplay_ConfirmButton, () => !appState.Screens.IsScreenOpenAndVisible(ScreenName.ClassSelect, out _));
                WorldState.IReadonly worldState = appState.WorldClient.GetWorldStateRo();
                Assert.True(worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(appState.Network.LocalEntityHandle, out string classId, false));
                Assert.Equal(otherClass.Guid, classId);
                // The pictures the screen showed were loaded for the player, their owner.
                Assert.True(appState.ClientAssetDB.HasAnySprite(appState.Network.LocalEntityHandleInWorld));

                // Kept in the save: the next start's character is of that class.
                string characterId = appState.PlayerAccount.CurrentCharacterId;
                ClientStart.Quit();
                appState = ClientStart.StartToMainMenu();
                Assert.Equal(otherClass.Guid, GetCharacterSheet(appState, characterId).CharacterClass.Id);
                ClientStart.Quit();
            }
        }

        [Fact]
        public void CustomizationOpensFromItsInteractableAndTheLookPickedIsKept()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.JoinTheHub();
                InteractWith(appState, SequencingEventCommand.ForInstigatorClient_OpenUiScreen, nameof(ScreenName.CharacterCustomization), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.CharacterCustomization, out _));
                CharacterCustomizationScreenVisual customization = ClientStart.WaitForVisual<CharacterCustomizationScreenVisual>(appState, ScreenName.CharacterCustomization);
                EquipmentData hairstyle = appState.AssetLibrary.GetDataList<EquipmentData>().Last(equipment => equipment.EquipmentType == EquipmentType.Hair);

                // The hair tab, a hairstyle, then confirm: the character wears it, and the screen closes.
                ClientStart.ClickUntil(customization.Autoplay_HairButton.GetGameUIButton(), () => true);
                ClientStart.ClickUntil(customization.Autoplay_HairPanel.Autoplay_HairButtons.Single(button => button.ItemData == (object)hairstyle).GetGameUIButton(), () => customization.GetHair() == hairstyle);
                ClientStart.ClickUntil(customization.Autoplay_ConfirmButton, () => !appState.Screens.IsScreenOpenAndVisible(ScreenName.CharacterCustomization, out _));
                WorldState.IReadonly worldState = appState.WorldClient.GetWorldStateRo();
                EntityHandle player = appState.Network.LocalEntityHandle;
                Assert.Contains(worldState.GetInventoryDBRo().GetInventoryStates(player, InventoryLocationType.Innate), inventory =>
                    worldState.GetEquipmentDBRo().GetEquipmentDataId(worldState.GetInventoryDBRo().GetItemEntityHandle(player, inventory)) == hairstyle.Guid);

                // Kept in the save: the next start's character has the hairstyle in its inventory.
                string characterId = appState.PlayerAccount.CurrentCharacterId;
                ClientStart.Quit();
                appState = ClientStart.StartToMainMenu();
                Assert.Contains(hairstyle.Guid, GetCharacterSheet(appState, characterId).inventoryJson);
                ClientStart.Quit();
            }
        }

        [Fact]
        public void TheHubsRunStartTakesTheClientIntoTheRunsFirstStage()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.JoinTheHub();
                string firstStage = appState.AssetLibrary.GetOrLoadGlobalGameData().GetStandardRunConfigurationData().InitialStage.Guid;
                ClientStart.StartARunFromTheHub(appState);
                Assert.Equal(GameState.World, ClientStart.GetGameState());
                Assert.Equal(firstStage, appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().GetStageGuid());
                ClientStart.Quit();
            }
        }

        [Fact]
        public void TheTrinketVendorOpensTheTrinketsScreen()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.JoinTheHub();
                InteractWith(appState, SequencingEventCommand.ForInstigatorClient_OpenUiScreen, nameof(ScreenName.Trinkets), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.Trinkets, out _));
                ClientStart.WaitForVisual<TrinketsScreenVisual>(appState, ScreenName.Trinkets);
                ClientStart.Quit();
            }
        }

        [Fact]
        public void TalkingToTheGuideShowsItsLinesAndTalkingAgainTurnsInTheInitialQuest()
        {
            using (new ClientStart())
            {
                // The intro started the initial quest; in the hub its one objective is to talk to the guide.
                ClientApplicationState appState = ClientStart.StartInTheHub();
                WorldState.IReadonly worldState = appState.WorldClient.GetWorldStateRo();
                EntityHandle player = appState.Network.LocalEntityHandle;
                QuestData initialQuest = appState.AssetLibrary.GetOrLoadGlobalGameData().GetInitialQuest();
                QuestSubObjectiveData talkToTheGuide = initialQuest.Objectives[0].SubObjectives.Single();
                Func<bool> completed = () => PlayerRecordQuerySystem.GetPlayerRecordVariableValue(player, initialQuest.CompletionPlayerRecords.Single().Guid, appState.WorldClient.GetWorldEngineRo(), worldState, appState.AssetLibrary).GetBool();
                const string talk = "Welcome to the hub. Runs start from the gate, and the vendor beside me trades in trinkets.";
                Assert.Equal(0, worldState.GetQuestDBRo().FindQuestSubObjectiveProgress(player, initialQuest.Guid, talkToTheGuide.Id));
                Assert.True(worldState.GetQuestDBRo().GetIsQuestTracked(player, initialQuest.Guid));

                // The first talk opens the guide's talk on its first line, under the guide's name, which the chat shows from the guide; the interact input
                // shows the next, and once more closes the screen. The objective is 1 of 1.
                InteractWith(appState, SequencingEventCommand.ForInstigatorClient_HandleQuest, string.Empty, () => ShownLine(appState) == talk);
                Assert.Equal(talk, ShownLine(appState));
                Assert.Equal("Guide", ((UnityEngine.Localization.Components.LocalizeStringEvent)typeof(NpcDialogueScreenVisual).GetField("speakerTitleLabelLocEvent", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(ClientStart.WaitForVisual<NpcDialogueScreenVisual>(appState, ScreenName.NpcDialogue))).GetComponent<TMPro.TMP_Text>().text);
                Assert.Contains(ClientStart.WaitForVisual<ChatScreenVisual>(appState, ScreenName.Chat).GetComponentsInChildren<TMPro.TMP_Text>(), label => label.text == "Guide: " + talk);
                Assert.Equal(1, worldState.GetQuestDBRo().FindQuestSubObjectiveProgress(player, initialQuest.Guid, talkToTheGuide.Id));
                Assert.Equal(1, talkToTheGuide.GetRequiredProgressForPlayerCount(1));
                Advance(appState, () => ShownLine(appState) != talk);
                Assert.Equal("Talk to me again when you have looked around.", ShownLine(appState));
                Advance(appState, () => ShownLine(appState) == null);
                Assert.Null(ShownLine(appState));

                // Talked to again, the guide begins the turn-in: its line, then the turn-in view, whose button turns the quest
                // in (its completion record set, the quest finished and no longer tracked); advanced, the accept's line closes the
                // screen. No severe error and no exception dialog came on the way.
                InteractWith(appState, SequencingEventCommand.ForInstigatorClient_HandleQuest, string.Empty, () => !string.IsNullOrEmpty(ShownLine(appState)));
                Assert.Equal("You have found your way around the hub.", ShownLine(appState));
                NpcDialogueScreenVisual dialogue = ClientStart.WaitForVisual<NpcDialogueScreenVisual>(appState, ScreenName.NpcDialogue);
                Advance(appState, () => dialogue.DialogueType == NpcDialogueType.NpcQuestEnd);
                Assert.Equal("Here is what I promised you. Good luck out there.", ShownLine(appState));
                ClientStart.ClickUntil(dialogue.GetQuestTurnInButton(), () => dialogue.DialogueType == NpcDialogueType.NpcText);
                Assert.Equal("Come back to me after your next run.", ShownLine(appState));
                ClientStart.RunFramesUntil(completed);
                Assert.True(completed());
                Assert.True(QuestHelper.QuestFinished(player, initialQuest, appState.WorldClient.GetWorldEngineRo(), worldState, appState.AssetLibrary));
                Assert.False(worldState.GetQuestDBRo().GetIsQuestTracked(player, initialQuest.Guid));
                Advance(appState, () => ShownLine(appState) == null);
                Assert.Null(ShownLine(appState));
                Assert.False(appState.ErrorTracking.FirstError.IsSevere(), appState.ErrorTracking.FirstError.message);
                Assert.False(appState.Screens.IsScreenOpen(ScreenName.DesyncDialog));

                // On the next visit to the hub, the guide has its talk again (it can repeat), with no error.
                ClientStart.Quit();
                appState = ClientStart.Restart();
                ClientStart.ClickPlay(appState);
                ClientStart.RunFramesUntil(() => ClientStart.GetGameState() == GameState.World && appState.Network.InitialWorldSyncComplete
                    && appState.GameFsm.gameStateFsm.GetStatesRo().Contains(StateMachineDef.GetEnumStateId(ClientGameStateFsmDef.RunState.Explore)));
                InteractWith(appState, SequencingEventCommand.ForInstigatorClient_HandleQuest, string.Empty, () => !string.IsNullOrEmpty(ShownLine(appState)));
                Assert.Equal(talk, ShownLine(appState));
                Assert.False(appState.ErrorTracking.FirstError.IsSevere(), appState.ErrorTracking.FirstError.message);
                ClientStart.Quit();
            }
        }

        [Fact]
        public void EscapeOpensThePauseScreenAfterTheLogbookIsOpenedAndClosedWithItsKey()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartInTheHub();
                ClientStart.RunFramesUntil(() => !appState.Screens.IsScreenOpenAndVisible(ScreenName.Loading, out _));

                // The logbook's key opens it, and pressed again closes it (its fade out done).
                AbandonRunTests.Press(appState, GameInputName.LogbookScreen, CombatFromTheClientTests.Key("l"));
                ClientStart.WaitForVisual<LogbookScreenVisual>(appState, ScreenName.Logbook);
                AbandonRunTests.Press(appState, GameInputName.LogbookScreen, CombatFromTheClientTests.Key("l"));
                ClientStart.RunFramesUntil(() => !appState.Screens.IsScreenOpen(ScreenName.Logbook) && !appState.Screens.IsScreenOpenAndVisible(ScreenName.Loading, out _));
                Assert.False(appState.Screens.IsScreenOpen(ScreenName.Logbook));

                // One press of Escape opens the pause screen.
                AbandonRunTests.Press(appState, GameInputName.EscapeScreen, CombatFromTheClientTests.Key("escape"));
                ClientStart.WaitForVisual<PauseScreenVisual>(appState, ScreenName.Pause);
                ClientStart.Quit();
            }
        }

        // Walks with the move input to the hub's interactable whose interaction sends the command, presses interact, and
        // waits until the interaction has done its part.
        internal static void InteractWith(ClientApplicationState appState, SequencingEventCommand command, string param, Func<bool> done)
        {
            WorldState.IReadonly worldState = appState.WorldClient.GetWorldStateRo();
            EntityHandle player = appState.Network.LocalEntityHandle;
            EntityHandle interactable = worldState.GetInteractableDBRo().GetInteractables().Single(entity =>
                InteractableHelper.TryGetInteractionStateTransition(entity, player, InteractionStateTransitionTrigger.PlayerInput, worldState.GetInteractableDBRo(), appState.AssetLibrary, out _, out _, out InteractionStateTransition transition)
                && transition.GetSequencingEvents().Any(sequencingEvent => sequencingEvent.GetCommand() == command && sequencingEvent.GetParamString1() == param));
            WalkTo(appState, interactable);
            // The player's mouse rests on the interactable: one under the pointer takes the interaction, and out of reach
            // it does nothing (the pointer, at the window's corner while no mouse has moved, can rest on another).
            ClientStart.RunFramesUntil(() =>
            {
                ClientStart.PointAt(appState, interactable);
                return appState.Interactables.currentClosestMouseHoveredEntity == interactable;
            });
            Assert.True(appState.Interactables.currentClosestMouseHoveredEntity == interactable, $"the interactable is not hovered, the player is at {worldState.GetWorldBoardDBRo().GetEntityPosition(player)}");
            InputAction interact = appState.Input.GameInputEnumToAction(GameInputName.InteractClosest);
            interact.Press();
            EngineLoop.RunFrame(1f / 60f);
            interact.Release();
            ClientStart.RunFramesUntil(done);
        }

        // The player presses interact once, with the dialogue screen open, and waits until the dialogue has moved on.
        private static void Advance(ClientApplicationState appState, Func<bool> done)
        {
            AbandonRunTests.Press(appState, GameInputName.InteractClosest, CombatFromTheClientTests.Key("f"));
            ClientStart.RunFramesUntil(done);
        }

        // The line the dialogue screen shows (in its quest view, the quest's text); null while the screen is closed.
        private static string ShownLine(ClientApplicationState appState)
        {
            if (!appState.Screens.IsScreenOpenAndVisible(ScreenName.NpcDialogue, out IScreen screen))
            {
                return null;
            }
            NpcDialogueScreenVisual dialogue = (NpcDialogueScreenVisual)screen.GetVisual();
            string label = dialogue.DialogueType.IsQuest() ? "questBodyLabel" : "dialogueBodyLabel";
            return ((TMPro.TMP_Text)typeof(NpcDialogueScreenVisual).GetField(label, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialogue)).text;
        }

        // Holds the move input towards the interactable, first along Y, then straight at it, until the player sees itself in
        // its interact range: in the client's predicted world state, which the server's reaches some frames later (more under
        // load). Once the player has stopped (the server's world state has come to it), it steps back towards the interactable
        // if a long frame carried it out of range.
        private static void WalkTo(ClientApplicationState appState, EntityHandle interactable)
        {
            WorldState.IReadonly worldState = appState.WorldClient.GetPredictedWorldStateRo();
            InputAction move = appState.Input.GameInputEnumToAction(GameInputName.MoveInDir);
            Func<FixVec2> position = () => worldState.GetWorldBoardDBRo().GetEntityPosition(appState.Network.LocalEntityHandle);
            Func<bool> inRange = () => WorldEngineHelper.AreEntitiesWithinProximityInteractRange(appState.Network.LocalEntityHandle, interactable, EntityType.Interactable, worldState, appState.AssetLibrary, out _);
            Func<bool> stopped = () => appState.WorldClient.GetWorldStateRo().GetWorldBoardDBRo().GetEntityPosition(appState.Network.LocalEntityHandle) == position();
            FixVec2 target = worldState.GetWorldBoardDBRo().GetEntityPosition(interactable);
            move.Press(new Vector2(0f, Math.Sign((float)(target.Y - position().Y))));
            ClientStart.RunFramesUntil(() => inRange() || FixMath.Abs(target.Y - position().Y) < Fix.One);
            move.Release();
            ClientStart.RunFramesUntil(stopped);
            for (int walk = 0; walk < 3 && !inRange(); walk++)
            {
                FixVec2 toTarget = target - position();
                move.Press(new Vector2(toTarget.X.ToFloat(), toTarget.Y.ToFloat()).normalized);
                ClientStart.RunFramesUntil(inRange);
                move.Release();
                ClientStart.RunFramesUntil(stopped);
            }
            Assert.True(inRange() && stopped(), $"the player stopped at {position()}, the interactable is at {target}");
        }

        private static CharacterSheetWrapper GetCharacterSheet(ClientApplicationState appState, string characterId)
        {
            (RequestResult, CharacterSheetWrapper)? reply = null;
            appState.Network.PlayerService.GetCur(appState.Network).GetCharacterSheet(new BackendPlayerService.PlayerRequestData { playerId = appState.PlayerAccount.PlayerId, characterId = characterId },
                (result, characterSheet, reason) => reply = (result, characterSheet));
            ClientStart.RunFramesUntil(() => reply != null);
            Assert.True(reply.Value.Item1.Success);
            return reply.Value.Item2;
        }
    }
}
