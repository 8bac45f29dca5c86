using System.Linq;
using System.Reflection;
using LansaLix.EcsEventSystem;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The key bindings list from the start: each remappable input shows its default key and has a
    /// row on the settings' key bindings page, and a rebinding made as that page makes it (a row's
    /// remap request, then a key pressed) is kept in the preferences and shown again after a restart.
    /// </summary>
    [Collection("EngineLoop")]
    public class KeyBindingsTests
    {
        [Fact]
        public void TheKeyBindingsListShowsEachKeyAndARebindingIsKeptAcrossARestart()
        {
            using (new ClientStart())
            {
                ClientApplicationState appState = ClientStart.StartToMainMenu();
                KeybindEntry[] rows = appState.Input.RemappableInputs.ToArray();
                Assert.Equal(RebindableKeys.Entries.Select(entry => entry.NameReplacementText), rows.Select(row => row.NameReplacementText));
                string noBinding = appState.GetLocalizationRo().Localize("UI_Settings_NoBinding");
                Assert.All(rows, row => Assert.NotEqual(noBinding, KeyDesc(appState, row)));
                KeybindEntry ability1 = rows.Single(row => row.NameReplacementText == "[KeyRemapLabel_Ability1]");
                Assert.Equal("1", KeyDesc(appState, ability1));
                Assert.Equal("w", KeyDesc(appState, rows.Single(row => row.NameReplacementText == "[KeyRemapLabel_MovementUp]")));

                // The main menu's settings button opens the settings, whose key bindings page shows a row for each
                // remappable input; the settings' X button closes them.
                MainMenuScreenVisual mainMenu = ClientStart.WaitForVisual<MainMenuScreenVisual>(appState, ScreenName.MainMenu);
                ClientStart.ClickUntil((GameUIButton)typeof(MainMenuScreenVisual).GetField("settingsButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mainMenu), () => appState.Screens.IsScreenOpen(ScreenName.Settings));
                SettingsScreenVisual settings = ClientStart.WaitForVisual<SettingsScreenVisual>(appState, ScreenName.Settings);
                KeyBindingsSettingsPage page = settings.GetComponentInChildren<KeyBindingsSettingsPage>(true);
                Assert.Equal(rows.Length, page.GetComponentsInChildren<KeyBindRow>(true).Count(row => row.gameObject.activeSelf));
                ClientStart.ClickUntil((GameUIButton)typeof(SettingsScreenVisual).GetField("xButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(settings), () => !appState.Screens.IsScreenOpen(ScreenName.Settings));

                // The row's remap button asks for the rebind; the next key pressed is taken.
                Keyboard keyboard = UnityEngine.InputSystem.InputSystem.AddDevice<Keyboard>();
                appState.EventSystemState.AddEvent(EventRequestStartInteractiveKeybind.Create(ability1));
                RunFrames(5);
                keyboard[Key.Tab].SetPressed(true);
                keyboard[Key.Tab].SetPressed(false);
                ClientStart.RunFramesUntil(() => !string.IsNullOrEmpty(appState.Preferences.KeybindingsJson));
                Assert.Equal("tab", KeyDesc(appState, ability1));
                JToken keptBinding = Assert.Single(JObject.Parse(appState.Preferences.KeybindingsJson)["bindings"]);
                Assert.Equal("Gameplay/Ability1", (string)keptBinding["action"]);
                Assert.Equal("<Keyboard>/tab", (string)keptBinding["path"]);

                // Quitting saves the preferences; the next start loads the rebinding from them.
                Application.Quit();
                ClientStart.RunFramesUntil(() => EngineLoop.QuitRequested);
                Assert.True(EngineLoop.QuitRequested);

                appState = ClientStart.StartToMainMenu();
                rows = appState.Input.RemappableInputs.ToArray();
                Assert.Equal("tab", KeyDesc(appState, rows.Single(row => row.NameReplacementText == "[KeyRemapLabel_Ability1]")));
                Assert.Equal("2", KeyDesc(appState, rows.Single(row => row.NameReplacementText == "[KeyRemapLabel_Ability2]")));
            }
        }

        /// <summary>The key a row of the key bindings page shows.</summary>
        private static string KeyDesc(ClientApplicationState appState, KeybindEntry row)
        {
            return LocalizationSystemHelper.GetKeybindingDesc(row, appState.GetLocalizationRo(), appState.Input);
        }

        private static void RunFrames(int frames)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                EngineLoop.RunFrame(1f / 60f);
            }
        }
    }
}
