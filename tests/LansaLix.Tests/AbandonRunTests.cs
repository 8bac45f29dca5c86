using System.Linq;
using System.Reflection;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.EcsStateMachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// A run ended as the player ends it from the pause screen: in the battle of a run started from the hub, the
    /// pause screen's abandon, confirmed in the dialog it opens, ends the run in the end of run's summary, from which
    /// the player returns to the hub, and from there starts a second run. In the intro the pause screen refuses the
    /// abandon.
    /// </summary>
    [Collection("EngineLoop")]
    public class AbandonRunTests
    {
        [Fact]
        public void TheRunAbandonedInBattleFromThePauseScreenEndsInItsSummaryAndTheHubItReturnsToStartsTheNextRun()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartInTheHub();
                ClientStart.StartARunFromTheHub(appState);
                CombatFromTheClientTests.StartCombat(appState);

                // Escape opens the pause screen; its abandon asks first, and the player confirms.
                Press(appState, GameInputName.EscapeScreen);
                PauseScreenVisual pause = ClientStart.WaitForVisual<PauseScreenVisual>(appState, ScreenName.Pause);
                ClientStart.ClickUntil(pause.Autoplay_GetAbandonRunOrPartyButton(), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.GeneralDialog, out _));
                SimpleDialogScreenVisual dialog = ClientStart.WaitForVisual<SimpleDialogScreenVisual>(appState, ScreenName.GeneralDialog);
                ClientStart.ClickUntil(dialog.GetButton1(), () => ClientStart.GetGameState() == GameState.EndRun);
                Assert.Equal(GameState.EndRun, ClientStart.GetGameState());
                Assert.Equal(RunEndType.Defeat, appState.WorldClient.GetWorldStateRo().GetRunTrackingDBRo().GetRunEndType());
                RunEndTests.ReturnToTheHub(appState);
                ClientStart.StartARunFromTheHub(appState);
                Assert.False(appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().IsCurrentWorldHub());
                ClientStart.Quit();
            }
        }

        [Fact]
        public void ThePauseScreenRefusesTheAbandonInTheIntro()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartToMainMenu();
                ClientStart.PlayWithName(appState, "Tester");
                // The pause screen reads the player's party as it opens: the player is in the intro, alone in a party.
                ClientStart.RunFramesUntil(() => !appState.Screens.IsScreenOpenAndVisible(ScreenName.Loading, out _) && appState.Party.IsInSoloParty());
                Press(appState, GameInputName.EscapeScreen);
                PauseScreenVisual pause = ClientStart.WaitForVisual<PauseScreenVisual>(appState, ScreenName.Pause);

                // The abandon is off, and a click on it asks nothing.
                GameUIButton abandon = pause.Autoplay_GetAbandonRunOrPartyButton();
                Assert.Equal(GameUIButton.StateType.Disabled, abandon.State);
                abandon.Button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                for (int i = 0; i < 30; i++)
                {
                    EngineLoop.RunFrame(1f / 60f);
                }
                Assert.False(appState.Screens.IsScreenOpen(ScreenName.GeneralDialog));
                Assert.True(appState.Screens.IsScreenOpenAndVisible(ScreenName.Pause, out _));
                ClientStart.Quit();
            }
        }

        [Fact]
        public void PlayAfterThePauseScreensMainMenuEntersTheHubWhereTheNextRunStarts()
        {
            ReplayStartTests.ErrorLog errors = new ReplayStartTests.ErrorLog();
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartInTheHub();
                ClientStart.RunFramesUntil(() => !appState.Screens.IsScreenOpenAndVisible(ScreenName.Loading, out _) && appState.Party.IsInSoloParty());
                Log.AddProvider(errors);
                try
                {
                    // Escape opens the pause screen; its main menu, then the main menu's Play, which enters the hub again.
                    Press(appState, GameInputName.EscapeScreen);
                    PauseScreenVisual pause = ClientStart.WaitForVisual<PauseScreenVisual>(appState, ScreenName.Pause);
                    ClientStart.ClickUntil((GameUIButton)typeof(PauseScreenVisual).GetField("mainMenuButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pause), () => ClientStart.GetGameState() != GameState.World);
                    ClientStart.ClickPlay(appState);
                    ClientStart.RunFramesUntil(() => ClientStart.GetGameState() == GameState.World && appState.Network.InitialWorldSyncComplete && !appState.Screens.IsScreenOpenAndVisible(ScreenName.Loading, out _)
                        && appState.GameFsm.gameStateFsm.GetStatesRo().Contains(StateMachineDef.GetEnumStateId(ClientGameStateFsmDef.RunState.Explore)));
                    ClientStart.StartARunFromTheHub(appState);
                }
                finally
                {
                    Log.RemoveProvider(errors);
                }
                Assert.False(appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().IsCurrentWorldHub());
                // Nothing is left of the hub the player went to the main menu from: the backend's player session there.
                Assert.DoesNotContain(errors.Lines, line => line.Contains("MockGameLiftBackend.cs line 259"));
                ClientStart.Quit();
            }
        }

        // An input action pressed for one frame (with a key's control, when given).
        internal static void Press(ClientApplicationState appState, GameInputName input, InputControl control = null)
        {
            InputAction action = appState.Input.GameInputEnumToAction(input);
            action.Press(null, control);
            EngineLoop.RunFrame(1f / 60f);
            action.Release();
        }
    }
}
