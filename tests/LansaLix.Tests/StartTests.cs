using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The start, as the host runs it: the startup scene, then frames until the client reaches the main menu.
    /// </summary>
    [Collection("EngineLoop")]
    public class StartTests
    {
        private const int MaxFrames = 600;
        private static readonly TimeSpan MessagingServerStartTimeout = TimeSpan.FromSeconds(120);

        [Fact]
        public void StartReachesTheMainMenu()
        {
            string repoRoot = FindRepoRoot();
            string dataPath = Path.Combine(Path.GetTempPath(), "lansalix-start-" + Guid.NewGuid().ToString("N"));
            int port = GetFreeLoopbackPort();
            string previousDataPath = Environment.GetEnvironmentVariable(Application.DataPathVariable);
            string previousAppData = Environment.GetEnvironmentVariable("AppData");
            Process messagingServer = null;
            try
            {
                // The data the start reads: the host's StreamingAssets and Resources, with the WebSocket address
                // pointing at this test's messaging server.
                CopyFolder(Path.Combine(repoRoot, "host", "StreamingAssets"), Path.Combine(dataPath, "StreamingAssets"));
                CopyFolder(Path.Combine(repoRoot, "host", "Resources"), Path.Combine(dataPath, "Resources"));
                string environmentConfigPath = Path.Combine(dataPath, "StreamingAssets", "EnvironmentConfig.json");
                JObject environmentConfig = JObject.Parse(File.ReadAllText(environmentConfigPath));
                environmentConfig["webSocketConnectionUrl"] = $"ws://127.0.0.1:{port}/";
                File.WriteAllText(environmentConfigPath, environmentConfig.ToString());

                Environment.SetEnvironmentVariable(Application.DataPathVariable, dataPath);
                // The client's log and replay folders are named from %AppData%: they go under the temp folder too.
                Environment.SetEnvironmentVariable("AppData", Path.Combine(dataPath, "AppData"));

                messagingServer = StartMessagingServer(repoRoot, port);

                EngineLoop.Reset();
                // The host is started with host/client-config.json (offline: the mock backend and the in-process
                // server), which only the command line names; in this process the player's own preference to start
                // offline leads to the same offline mode.
                PlayerPrefs.SetInt("StartOffline", 1);
                PlayerPrefs.Save();
                LansaLix.Host.Program.Start();
                for (int frame = 0; frame < MaxFrames && !EngineLoop.QuitRequested && GetGameState() != GameState.MainMenu; frame++)
                {
                    EngineLoop.RunFrame(1f / 60f);
                }

                Assert.Equal(GameState.MainMenu, GetGameState());
                Assert.True(OfflineModeSystemHelper.IsPlayerPreferenceToStartInOfflineMode());

                // Asked to quit, the client goes through ShutDown (which stops its in-process servers) and lets
                // the quit go through.
                // The quit then destroys every object, so the last state is read before each frame.
                Application.Quit();
                GameState lastGameState = GetGameState();
                for (int frame = 0; frame < MaxFrames && !EngineLoop.QuitRequested; frame++)
                {
                    lastGameState = GetGameState();
                    EngineLoop.RunFrame(1f / 60f);
                }
                Assert.True(EngineLoop.QuitRequested);
                Assert.Equal(GameState.ShutDown, lastGameState);
            }
            finally
            {
                if (messagingServer != null)
                {
                    StopProcess(messagingServer);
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

        /// <summary>
        /// The current game state, read from the client's own state: AppManager.Inst -> its ClientApp -> the
        /// ClientApplicationState's game state machine.
        /// </summary>
        private static GameState GetGameState()
        {
            AppManager appManager = AppManager.Inst;
            if (appManager == null)
            {
                return GameState.None;
            }
            object clientApp = typeof(AppManager).GetField("_clientApp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(appManager);
            if (clientApp == null)
            {
                return GameState.None;
            }
            ClientApplicationState appState = (ClientApplicationState)typeof(ClientApp).GetField("_applicationState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(clientApp);
            return appState.GameFsm.gameStateCur.gameState;
        }

        private static Process StartMessagingServer(string repoRoot, int port)
        {
            string prefix = $"http://127.0.0.1:{port}/";
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            startInfo.ArgumentList.Add("run");
            startInfo.ArgumentList.Add("--project");
            startInfo.ArgumentList.Add(Path.Combine(repoRoot, "stubs", "MessagingServer"));
            startInfo.ArgumentList.Add("--");
            startInfo.ArgumentList.Add(prefix);
            Process process = Process.Start(startInfo);
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginErrorReadLine();

            // It says so once it listens.
            Stopwatch waited = Stopwatch.StartNew();
            while (waited.Elapsed < MessagingServerStartTimeout)
            {
                var line = process.StandardOutput.ReadLineAsync();
                if (!line.Wait(MessagingServerStartTimeout - waited.Elapsed) || line.Result == null)
                {
                    break;
                }
                if (line.Result.Contains("Listening on"))
                {
                    // What it logs later is read and dropped, so that it never waits on a full pipe.
                    process.StandardOutput.ReadToEndAsync();
                    return process;
                }
            }
            StopProcess(process);
            throw new InvalidOperationException($"The messaging server did not start on {prefix}");
        }

        private static void StopProcess(Process process)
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

        private static string FindRepoRoot()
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
