using System.Reflection;
using LansaLix.Ares;
using UnityEngine;
using UnityEngine.Localization.Components;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// Online play from the start (the mock backend and the in-process game server, online): Play with a name takes the
    /// new character into its world; the main menu's online button switches to offline play, kept across a restart; in
    /// the hub, a code redeemed through the pause screen grants its cosmetics once.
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

        [Fact]
        public void ACodeRedeemedInTheHubGrantsItsCosmeticsOnceAndAWrongCodeIsRefused()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartInTheHub(true);
                CodeRedeemScreenVisual redeem = OpenTheRedeemScreen(appState);
                Assert.Equal("Dialog_HttpError_PromoCodeCampaignCodeInvalid", Redeem(appState, redeem, "WRONG", ScreenName.GeneralDialog));
                ClientStart.ClickUntil(ClientStart.WaitForVisual<SimpleDialogScreenVisual>(appState, ScreenName.GeneralDialog).GetButton1(), () => !appState.Screens.IsScreenOpen(ScreenName.GeneralDialog));

                // The mock backend's HELM grants two cosmetics, and the screen closes.
                Submit(redeem, "HELM");
                InventoryDB.IReadonly inventory = appState.WorldClient.GetWorldStateRo().GetInventoryDBRo();
                ClientStart.RunFramesUntil(() => CosmeticsHelper.IsCosmeticOwned(appState.Network.LocalEntityHandle, "Lfur2Fd6", inventory));
                Assert.True(CosmeticsHelper.IsCosmeticOwned(appState.Network.LocalEntityHandle, "vBYaMWfe", inventory));
                Assert.False(appState.Screens.IsScreenOpen(ScreenName.CodeRedeem));

                Assert.Equal("Dialog_HttpError_PromoCodeCampaignAlreadyClaimed", Redeem(appState, OpenTheRedeemScreen(appState), "HELM", ScreenName.ErrorDialog));
                ClientStart.Quit();
            }
        }

        // In the hub, Escape opens the pause screen (pressed again while the world's start still takes it), and its
        // redeem code button the redeem screen.
        private static CodeRedeemScreenVisual OpenTheRedeemScreen(ClientApplicationState appState)
        {
            int frame = 0;
            ClientStart.RunFramesUntil(() =>
            {
                if (frame++ % 30 == 0 && !appState.Screens.IsScreenOpenAndVisible(ScreenName.Loading, out _))
                {
                    AbandonRunTests.Press(appState, GameInputName.EscapeScreen);
                }
                return appState.Screens.IsScreenOpen(ScreenName.Pause);
            });
            ClientStart.ClickUntil(Field<GameUIButton>(ClientStart.WaitForVisual<PauseScreenVisual>(appState, ScreenName.Pause), "redeemCodeButton"), () => appState.Screens.IsScreenOpenAndVisible(ScreenName.CodeRedeem, out _));
            return ClientStart.WaitForVisual<CodeRedeemScreenVisual>(appState, ScreenName.CodeRedeem);
        }

        // The code typed and the redeem button clicked; gives the message of the dialog that answers.
        private static string Redeem(ClientApplicationState appState, CodeRedeemScreenVisual redeem, string code, ScreenName dialog)
        {
            Submit(redeem, code);
            return Field<LocalizeStringEvent>(ClientStart.WaitForVisual<SimpleDialogScreenVisual>(appState, dialog), "titleLocStringEvent").StringReference.TableEntryReference.Key;
        }

        // One click: a second would send the code again.
        private static void Submit(CodeRedeemScreenVisual redeem, string code)
        {
            Field<InputFieldContainer>(redeem, "inputFieldContainer").Text = code;
            ClientStart.ClickUntil(Field<GameUIButton>(redeem, "redeemButton"), () => true);
        }

        private static T Field<T>(object holder, string name)
        {
            return (T)holder.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(holder);
        }
    }
}
