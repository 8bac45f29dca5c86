using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using LansaLix.EcsEventSystem;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The key bindings list from the start: each remappable input shows its default key, and a
    /// rebinding made as the settings' key bindings page makes it (a row's remap request, then a
    /// key pressed) is kept in the preferences and shown again after a restart.
    /// </summary>
    [Collection("EngineLoop")]
    public class KeyBindingsTests
    {
        private const int MaxFrames = 600;

        [Fact]
        public void TheKeyBindingsListShowsEachKeyAndARebindingIsKeptAcrossARestart()
        {
            string repoRoot = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(repoRoot, "host", "Host.csproj")))
            {
                repoRoot = Path.GetDirectoryName(repoRoot.TrimEnd(Path.DirectorySeparatorChar));
            }
            string dataPath = Path.Combine(Path.GetTempPath(), "lansalix-keybindings-" + Guid.NewGuid().ToString("N"));
            string previousDataPath = Environment.GetEnvironmentVariable(Application.DataPathVariable);
            string previousAppData = Environment.GetEnvironmentVariable("AppData");
            Process messagingServer = null;
            try
            {
                foreach (string folder in new[] { "StreamingAssets", "Resources" })
                {
                    string from = Path.Combine(repoRoot, "host", folder);
                    foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                    {
                        string target = Path.Combine(dataPath, folder, Path.GetRelativePath(from, file));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(file, target);
                    }
                }
                TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
                portFinder.Start();
                int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
                portFinder.Stop();
                string environmentConfigPath = Path.Combine(dataPath, "StreamingAssets", "EnvironmentConfig.json");
                JObject environmentConfig = JObject.Parse(File.ReadAllText(environmentConfigPath));
                environmentConfig["webSocketConnectionUrl"] = $"ws://127.0.0.1:{port}/";
                File.WriteAllText(environmentConfigPath, environmentConfig.ToString());
                Environment.SetEnvironmentVariable(Application.DataPathVariable, dataPath);
                Environment.SetEnvironmentVariable("AppData", Path.Combine(dataPath, "AppData"));
                messagingServer = StartMessagingServer(repoRoot, port);

                ClientApplicationState appState = StartToMainMenu();
                KeybindEntry[] rows = appState.Input.RemappableInputs.ToArray();
                Assert.Equal(RebindableKeys.Entries.Select(entry => entry.NameReplacementText), rows.Select(row => row.NameReplacementText));
                string noBinding = appState.GetLocalizationRo().Localize("UI_Settings_NoBinding");
                Assert.All(rows, row => Assert.NotEqual(noBinding, KeyDesc(appState, row)));
                KeybindEntry ability1 = rows.Single(row => row.NameReplacementText == "[KeyRemapLabel_Ability1]");
                Assert.Equal("1", KeyDesc(appState, ability1));
                Assert.Equal("w", KeyDesc(appState, rows.Single(row => row.NameReplacementText == "[KeyRemapLabel_MovementUp]")));

                // The row's remap button asks for the rebind; the next key pressed is taken.
                Keyboard keyboard = UnityEngine.InputSystem.InputSystem.AddDevice<Keyboard>();
                appState.EventSystemState.AddEvent(EventRequestStartInteractiveKeybind.Create(ability1));
                RunFrames(5);
                keyboard[Key.Tab].SetPressed(true);
                keyboard[Key.Tab].SetPressed(false);
                for (int frame = 0; frame < MaxFrames && string.IsNullOrEmpty(appState.Preferences.KeybindingsJson); frame++)
                {
                    EngineLoop.RunFrame(1f / 60f);
                }
                Assert.Equal("tab", KeyDesc(appState, ability1));
                JToken keptBinding = Assert.Single(JObject.Parse(appState.Preferences.KeybindingsJson)["bindings"]);
                Assert.Equal("Gameplay/Ability1", (string)keptBinding["action"]);
                Assert.Equal("<Keyboard>/tab", (string)keptBinding["path"]);

                // Quitting saves the preferences; the next start loads the rebinding from them.
                Application.Quit();
                for (int frame = 0; frame < MaxFrames && !EngineLoop.QuitRequested; frame++)
                {
                    EngineLoop.RunFrame(1f / 60f);
                }
                Assert.True(EngineLoop.QuitRequested);

                appState = StartToMainMenu();
                rows = appState.Input.RemappableInputs.ToArray();
                Assert.Equal("tab", KeyDesc(appState, rows.Single(row => row.NameReplacementText == "[KeyRemapLabel_Ability1]")));
                Assert.Equal("2", KeyDesc(appState, rows.Single(row => row.NameReplacementText == "[KeyRemapLabel_Ability2]")));
            }
            finally
            {
                if (messagingServer != null)
                {
                    messagingServer.Kill(true);
                    messagingServer.WaitForExit(10000);
                    messagingServer.Dispose();
                }
                Environment.SetEnvironmentVariable(Application.DataPathVariable, previousDataPath);
                Environment.SetEnvironmentVariable("AppData", previousAppData);
                try
                {
                    Directory.Delete(dataPath, true);
                }
                catch (IOException)
                {
                }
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

        /// <summary>
        /// Starts the host offline and runs frames until the main menu; the client's own state is
        /// read from AppManager.Inst -> its ClientApp.
        /// </summary>
        private static ClientApplicationState StartToMainMenu()
        {
            EngineLoop.Reset();
            PlayerPrefs.SetInt("StartOffline", 1);
            PlayerPrefs.Save();
            LansaLix.Host.Program.Start();
            ClientApplicationState appState = null;
            for (int frame = 0; frame < MaxFrames && appState?.GameFsm.gameStateCur.gameState != GameState.MainMenu; frame++)
            {
                EngineLoop.RunFrame(1f / 60f);
                object clientApp = AppManager.Inst == null ? null : typeof(AppManager).GetField("_clientApp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AppManager.Inst);
                appState = clientApp == null ? null : (ClientApplicationState)typeof(ClientApp).GetField("_applicationState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(clientApp);
            }
            Assert.Equal(GameState.MainMenu, appState?.GameFsm.gameStateCur.gameState);
            return appState;
        }

        private static Process StartMessagingServer(string repoRoot, int port)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (string argument in new[] { "run", "--project", Path.Combine(repoRoot, "stubs", "MessagingServer"), "--", $"http://127.0.0.1:{port}/" })
            {
                startInfo.ArgumentList.Add(argument);
            }
            Process process = Process.Start(startInfo);
            process.BeginErrorReadLine();
            // It says so once it listens; what it logs later is read and dropped.
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("Listening on"))
            {
            }
            Assert.NotNull(line);
            process.StandardOutput.ReadToEndAsync();
            return process;
        }
    }
}
