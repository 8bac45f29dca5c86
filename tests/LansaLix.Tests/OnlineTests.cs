using System.Reflection;
using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// Online play from the start (the mock backend and the in-process game server, online): Play with a name takes the
    /// new character into its world; the main menu's online button switches to offline play, kept across a restart.
    /// </summary>
    [Collection("EngineLoop")]
    public class OnlineTests
    {
        [Fact]
        public void PlayWithANameOnlineTakesTheCharacterIntoItsWorld()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartToMainMenu(true);
                Assert.False(appState.OfflineMode.IsOfflineMode());
                ClientStart.PlayWithName(appState, "Tester");
                ClientStart.RunFramesUntil(() => ClientStart.GetGameState() != GameState.World || appState.Network.InitialWorldSyncComplete
                    && appState.WorldClient.GetWorldStateRo().GetCharacterClassDBRo().TryGetCharacterClassDataId(appState.Network.LocalEntityHandleInWorld, out _, false));
                Assert.Equal(GameState.World, ClientStart.GetGameState());
                ClientStart.Quit();
            }
        }

        [Fact]
        public void TheOfflineChoiceIsKeptAcrossARestart()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartToMainMenu(true);
                MainMenuScreenVisual mainMenu = ClientStart.WaitForVisual<MainMenuScreenVisual>(appState, ScreenName.MainMenu);
                ClientStart.ClickUntil(Field<GameUIButton>(mainMenu, "onlineModeButton"), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.OfflineModal, out _));
                OfflineModalScreenVisual modal = ClientStart.WaitForVisual<OfflineModalScreenVisual>(appState, ScreenName.OfflineModal);
                ClientStart.ClickUntil(Field<GameUIButton>(modal, "offlineButton"), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.GeneralDialog, out _));
                // The dialog's shut down quits; the next start is offline.
                ClientStart.ClickUntil(ClientStart.WaitForVisual<SimpleDialogScreenVisual>(appState, ScreenName.GeneralDialog).GetButton1(), () => EngineLoop.QuitRequested);
                Assert.True(EngineLoop.QuitRequested);
                Assert.True(ClientStart.Restart().OfflineMode.IsOfflineMode());
                ClientStart.Quit();
            }
        }

        private static T Field<T>(object holder, string name)
        {
            return (T)holder.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(holder);
        }
    }
}
