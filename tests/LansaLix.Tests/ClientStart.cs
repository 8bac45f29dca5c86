using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.EcsStateMachine;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// What a test of the start sets up around the host, as a player's machine has it: the data the start reads (the
    /// host's StreamingAssets and Resources, in a folder of the test's own) and the messaging service, on a free
    /// loopback port that the environment config is pointed at. Disposed, it stops the service and puts the
    /// environment back.
    /// </summary>
    internal sealed class ClientStart : IDisposable
    {
        private static readonly TimeSpan MessagingServerStartTimeout = TimeSpan.FromSeconds(120);
        // The client waits on real I/O (the messaging service, in-process servers), so a frame loop is bounded by time.
        private static readonly TimeSpan FrameLoopTimeout = TimeSpan.FromSeconds(60);

        public readonly string RepoRoot;
        public readonly string DataPath;
        private readonly string previousDataPath;
        private readonly string previousAppData;
        private readonly Process messagingServer;

        /// <summary>
        /// The mock backend keeps its players' data under the local application data folder: the test run has one of its own
        /// from its start, so that another run on the machine, at the same time or before, neither reads nor writes it.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseOwnLocalDataFolder()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "lansalix-localdata-" + Guid.NewGuid().ToString("N")));
        }

        public ClientStart()
        {
            RepoRoot = FindRepoRoot();
            DataPath = Path.Combine(Path.GetTempPath(), "lansalix-start-" + Guid.NewGuid().ToString("N"));
            int port = GetFreeLoopbackPort();
            previousDataPath = Environment.GetEnvironmentVariable(Application.DataPathVariable);
            previousAppData = Environment.GetEnvironmentVariable("AppData");

            CopyFolder(Path.Combine(RepoRoot, "host", "StreamingAssets"), Path.Combine(DataPath, "StreamingAssets"));
            CopyFolder(Path.Combine(RepoRoot, "host", "Resources"), Path.Combine(DataPath, "Resources"));
            string environmentConfigPath = Path.Combine(DataPath, "StreamingAssets", "EnvironmentConfig.json");
            JObject environmentConfig = JObject.Parse(File.ReadAllText(environmentConfigPath));
            environmentConfig["webSocketConnectionUrl"] = $"ws://127.0.0.1:{port}/";
            environmentConfig["apiRootCore"] = environmentConfig["apiRootOther"] = $"http://127.0.0.1:{port}/";
            File.WriteAllText(environmentConfigPath, environmentConfig.ToString());

            Environment.SetEnvironmentVariable(Application.DataPathVariable, DataPath);
            // The client's log and replay folders are named from %AppData%: they go under the temp folder too.
            Environment.SetEnvironmentVariable("AppData", Path.Combine(DataPath, "AppData"));

            messagingServer = StartMessagingServer(RepoRoot, port);
        }

        public void Dispose()
        {
            StopProcess(messagingServer);
            Environment.SetEnvironmentVariable(Application.DataPathVariable, previousDataPath);
            Environment.SetEnvironmentVariable("AppData", previousAppData);
            try
            {
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The client's own state: AppManager.Inst -> its ClientApp -> the ClientApplicationState; null before the
        /// client is woken.
        /// </summary>
        public static ClientApplicationState GetAppState()
        {
            AppManager appManager = AppManager.Inst;
            if (appManager == null)
            {
                return null;
            }
            object clientApp = typeof(AppManager).GetField("_clientApp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(appManager);
            if (clientApp == null)
            {
                return null;
            }
            return (ClientApplicationState)typeof(ClientApp).GetField("_applicationState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(clientApp);
        }

        /// <summary>The current game state, or None before the client is woken.</summary>
        public static GameState GetGameState()
        {
            ClientApplicationState appState = GetAppState();
            return appState == null ? GameState.None : appState.GameFsm.gameStateCur.gameState;
        }

        /// <summary>
        /// Starts the host offline (host/client-config.json chooses offline play on the command line; in this process
        /// the player's own preference to start offline leads to the same mode) and runs frames until the main menu.
        /// Online, the start is the README's online one: host/client-config-online.json on the command line and the
        /// preference off.
        /// </summary>
        public static ClientApplicationState StartToMainMenu(bool online = false)
        {
            EngineLoop.Reset();
            PlayerPrefs.SetInt("StartOffline", online ? 0 : 1);
            PlayerPrefs.Save();
            // Online, a new user: the mock backend keeps its players and parties under the user's local data.
            foreach (string folder in new[] { MockDataController.CreateBaseInventorySavePath(), MockDataController.CreateBasePartySavePath() })
            {
                if (online && Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            // The command line the client reads is this process's; the runtime keeps it in this field.
            typeof(Environment).GetField("s_commandLineArgs", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, online
                ? new[] { "LansaLix", ClientConfig.CmdLineArg, Path.Combine(FindRepoRoot(), "host", "client-config-online.json") }
                : new[] { "LansaLix" });
            return Restart();
        }

        /// <summary>Starts the host again as it was last started, with the player's preferences as they were kept.</summary>
        public static ClientApplicationState Restart()
        {
            EngineLoop.Reset();
            LansaLix.Host.Program.Start();
            RunFramesUntil(() => EngineLoop.QuitRequested || GetGameState() == GameState.MainMenu);
            Assert.Equal(GameState.MainMenu, GetGameState());
            return GetAppState();
        }

        /// <summary>Runs frames of the given delta time until the condition holds, checked before each frame.</summary>
        public static void RunFramesUntil(Func<bool> condition, float deltaTime = 1f / 60f)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!condition() && waited.Elapsed < FrameLoopTimeout)
            {
                EngineLoop.RunFrame(deltaTime);
            }
        }

        /// <summary>
        /// The main menu's play with no character: a character of the default class, made through the player service.
        /// </summary>
        public static ClientApplicationState StartWithACharacter(out CharacterSheetWrapper characterSheet)
        {
            ClientApplicationState appState = StartToMainMenu();
            (RequestResult, CharacterSheetWrapper)? created = null;
            appState.Network.PlayerService.GetCur(appState.Network).CreateCharacterSheet(new BackendPlayerService.PlayerRequestData
            {
                playerId = appState.PlayerAccount.PlayerId,
                characterClassId = appState.AssetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData().Guid
            }, "Player", (result, sheet) => created = (result, sheet));
            RunFramesUntil(() => created != null);
            Assert.True(created?.Item1.Success);
            characterSheet = created.Value.Item2;
            return appState;
        }

        /// <summary>
        /// The main menu's play for a character whose intro run is done: the character joins the hub; the hub's world
        /// is the client's once its first sync has come, the character is loaded into it and the world is shown, as the
        /// player waits before walking: a move held while the world still loads goes on at the server, and the player
        /// is seen to jump past where it would have stopped.
        /// </summary>
        public static ClientApplicationState JoinTheHub()
        {
            ClientApplicationState appState = StartWithACharacter(out CharacterSheetWrapper characterSheet);
            LoadWorldSystemHelper.JoinHubWithCharacter(characterSheet.characterId, "Player", string.Empty, false, appState.PlayerAccount, appState.Preferences, appState.Party, appState.EventSystemState);
            RunFramesUntil(() => GetGameState() == GameState.World && appState.Network.InitialWorldSyncComplete
                && appState.WorldClient.GetWorldStateRo().GetCharacterClassDBRo().TryGetCharacterClassDataId(appState.Network.LocalEntityHandleInWorld, out _, false));
            Assert.True(appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().IsCurrentWorldHub());
            return appState;
        }

        /// <summary>
        /// In the hub, the player takes the run start's interaction; the run's world is the client's once its first sync
        /// has come and the character is loaded into it.
        /// </summary>
        public static void StartARunFromTheHub(ClientApplicationState appState)
        {
            HubFromTheClientTests.InteractWith(appState, SequencingEventCommand.ForInstigatorClient_PartyStartVote, nameof(PartyVoteType.JoinGame), () => !appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().IsCurrentWorldHub());
            RunFramesUntil(() => GetGameState() == GameState.World && appState.Network.InitialWorldSyncComplete
                && !appState.WorldClient.GetWorldStateRo().GetWorldGenerationDBRo().IsCurrentWorldHub()
                && appState.WorldClient.GetWorldStateRo().GetCharacterClassDBRo().TryGetCharacterClassDataId(appState.Network.LocalEntityHandleInWorld, out _, false));
        }

        /// <summary>
        /// From the host's start, a new character plays the intro run to its end as a player does: Play with a name, the
        /// intro's combat won, and the end of run summary's hub button. The player quits; on the next start Play takes the
        /// character into the hub, to explore.
        /// </summary>
        public static ClientApplicationState StartInTheHub(bool online = false)
        {
            ClientApplicationState appState = StartToMainMenu(online);
            PlayWithName(appState, "Tester");
            CombatFromTheClientTests.WinCombat(appState, CombatFromTheClientTests.StartCombat(appState));
            RunFramesUntil(() => GetGameState() == GameState.EndRun);
            Assert.Equal(RunEndType.Victory, appState.WorldClient.GetWorldStateRo().GetRunTrackingDBRo().GetRunEndType());
            RunEndTests.ReturnToTheHub(appState);
            Quit();

            appState = Restart();
            ClickPlay(appState);
            RunFramesUntil(() => GetGameState() == GameState.World && appState.Network.InitialWorldSyncComplete
                && appState.GameFsm.gameStateFsm.GetStatesRo().Contains(StateMachineDef.GetEnumStateId(ClientGameStateFsmDef.RunState.Explore)));
            return appState;
        }

        // The main menu's Play, clicked once the loading screen is gone until its spinner takes the input, as the player
        // then waits: a later click asks for the placement again, which leaves a second player session in the hub.
        public static void ClickPlay(ClientApplicationState appState)
        {
            GameUIButton playButton = WaitForVisual<MainMenuScreenVisual>(appState, ScreenName.MainMenu).GetStartButton();
            RunFramesUntil(() => !appState.Screens.IsScreenOpen(ScreenName.Loading));
            ClickUntil(playButton, () => appState.Screens.IsScreenOpen(ScreenName.Loading) || GetGameState() != GameState.MainMenu);
        }

        // The main menu's Play asks for a name the first time; with the name entered, Play again starts.
        public static void PlayWithName(ClientApplicationState appState, string characterName)
        {
            MainMenuScreenVisual mainMenu = null;
            RunFramesUntil(() => (mainMenu = UnityEngine.Object.FindObjectOfType<MainMenuScreenVisual>()) != null);
            GameUIButton playButton = mainMenu.GetStartButton();
            GameObject inputHolder = (GameObject)typeof(MainMenuScreenVisual).GetField("inputHolder", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mainMenu);
            ClickUntil(playButton, () => inputHolder.activeSelf);
            Assert.True(inputHolder.activeSelf);
            mainMenu.GetCharacterNameInputField().Text = characterName;
            ClickPlay(appState);
            RunFramesUntil(() => GetGameState() == GameState.World);
        }

        // The player rests the mouse on an entity: the pointer on its place on the ground, through the world camera.
        public static Mouse PointAt(ClientApplicationState appState, EntityHandle entity)
        {
            FixVec2 at = appState.WorldClient.GetWorldStateRo().GetWorldBoardDBRo().GetEntityPosition(entity);
            Mouse mouse = Mouse.current ?? UnityEngine.InputSystem.InputSystem.AddDevice<Mouse>();
            mouse.position.value = appState.GetResourceRegistryRo().GetResource<WorldController>("WorldController").GetCamera().WorldToScreenPoint(new Vector3(at.X.ToFloat(), 0f, at.Y.ToFloat()));
            return mouse;
        }

        // The first input after the window's focus only gives the input its focus back, so the player clicks until
        // the button has done its part.
        public static void ClickUntil(GameUIButton button, Func<bool> condition)
        {
            int frame = 0;
            RunFramesUntil(() =>
            {
                if (frame++ % 10 == 0)
                {
                    button.Button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                }
                return frame > 1 && condition();
            });
        }

        /// <summary>Runs frames until the screen is open and shown, and gives its visual.</summary>
        public static T WaitForVisual<T>(ClientApplicationState appState, ScreenName screenName) where T : BaseScreenVisual
        {
            IScreen screen = null;
            RunFramesUntil(() => appState.Screens.IsScreenOpenAndVisible(screenName, out screen) && screen.GetVisual() is T);
            Assert.True(screen?.GetVisual() is T, $"{screenName} did not open");
            return (T)screen.GetVisual();
        }

        /// <summary>Quits as the player quits (the in-process servers stop); a next start reads what was kept.</summary>
        public static void Quit()
        {
            Application.Quit();
            RunFramesUntil(() => EngineLoop.QuitRequested);
            Assert.True(EngineLoop.QuitRequested);
        }

        private static Process StartMessagingServer(string repoRoot, int port)
        {
            string prefix = $"http://127.0.0.1:{port}/";
            Process process = StartProject(Path.Combine(repoRoot, "stubs", "MessagingServer"), false, prefix);
            // It says so once it listens.
            if (WaitForLine(process, "Listening on", MessagingServerStartTimeout))
            {
                // What it logs later is read and dropped, so that it never waits on a full pipe.
                process.StandardOutput.ReadToEndAsync();
                return process;
            }
            StopProcess(process);
            throw new InvalidOperationException($"The messaging server did not start on {prefix}");
        }

        /// <summary>
        /// Runs a project of the repo as its own program (the given arguments are its command line); the caller reads its
        /// output.
        /// </summary>
        public static Process StartProject(string projectPath, bool noBuild, params string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            startInfo.ArgumentList.Add("run");
            if (noBuild)
            {
                startInfo.ArgumentList.Add("--no-build");
            }
            startInfo.ArgumentList.Add("--project");
            startInfo.ArgumentList.Add(projectPath);
            startInfo.ArgumentList.Add("--");
            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            Process process = Process.Start(startInfo);
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Reads the program's output until a line holds the text, the program ends or the time is up; each line read
        /// is handed to onLine.
        /// </summary>
        public static bool WaitForLine(Process process, string text, TimeSpan timeout, Action<string> onLine = null)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (waited.Elapsed < timeout)
            {
                var line = process.StandardOutput.ReadLineAsync();
                if (!line.Wait(timeout - waited.Elapsed) || line.Result == null)
                {
                    break;
                }
                onLine?.Invoke(line.Result);
                if (line.Result.Contains(text))
                {
                    return true;
                }
            }
            return false;
        }

        public static void StopProcess(Process process)
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill(true);
                    process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }

        private static int GetFreeLoopbackPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string FindRepoRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "host", "Host.csproj")))
            {
                dir = dir.Parent;
            }
            Assert.NotNull(dir);
            return dir.FullName;
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
