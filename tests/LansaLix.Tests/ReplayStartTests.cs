using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using LansaLix.ReplaySystem;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// A start recorded as the client records every start (to the main menu, then quit) plays back through the same
    /// game states in the same client mode, with the playback never out of step with the recording.
    /// </summary>
    [Collection("EngineLoop")]
    public class ReplayStartTests
    {
        private const int MaxFrames = 600;

        [Fact]
        public void RecordedStartPlaysBackThroughTheSameStates()
        {
            string repoRoot = FindRepoRoot();
            string dataPath = Path.Combine(Path.GetTempPath(), "lansalix-replay-start-" + Guid.NewGuid().ToString("N"));
            int port = GetFreeLoopbackPort();
            string previousDataPath = Environment.GetEnvironmentVariable(Application.DataPathVariable);
            string previousAppData = Environment.GetEnvironmentVariable("AppData");
            ErrorLog errors = new ErrorLog();
            Process messagingServer = null;
            try
            {
                CopyFolder(Path.Combine(repoRoot, "host", "StreamingAssets"), Path.Combine(dataPath, "StreamingAssets"));
                CopyFolder(Path.Combine(repoRoot, "host", "Resources"), Path.Combine(dataPath, "Resources"));
                string environmentConfigPath = Path.Combine(dataPath, "StreamingAssets", "EnvironmentConfig.json");
                JObject environmentConfig = JObject.Parse(File.ReadAllText(environmentConfigPath));
                environmentConfig["webSocketConnectionUrl"] = $"ws://127.0.0.1:{port}/";
                File.WriteAllText(environmentConfigPath, environmentConfig.ToString());
                Environment.SetEnvironmentVariable(Application.DataPathVariable, dataPath);
                Environment.SetEnvironmentVariable("AppData", Path.Combine(dataPath, "AppData"));
                messagingServer = StartMessagingServer(repoRoot, port);
                PlayerPrefs.SetInt("StartOffline", 1);
                PlayerPrefs.Save();

                // The client records each start from its first look at the replay; this one is recorded to a known file,
                // after a start that runs what the client runs once a process (static constructors), as both the
                // recorded process and the playing one ran it.
                string replayPath = Path.Combine(dataPath, "start.rec");
                Replay replay = ReplayHelper.Replay;
                replay.Stop();
                RunStartAndQuit(1f / 60f);
                replay.StartRecording(replayPath, new ReplayHeader(Replay.CurrentVersion, ReplayAppType.StandaloneClient), ReplayHelper.MaxRecordingSizeClient);
                List<string> recorded = RunStartAndQuit(1f / 60f);
                Assert.Equal(new[] { "Init", "InitTransitionOut", "MainMenuTransitionIn", "MainMenu" }, recorded.GetRange(0, 4));
                Assert.Equal("ShutDown", recorded[recorded.Count - 1]);
                Assert.True(replay.IsOff());

                // Played back as "-play <file>" plays it, here at another frame rate.
                replay.StartPlaying(replayPath, Replay.ClientReplayType.Playback, 0, false, false, false, false, false, null);
                Assert.True(replay.IsPlaying());
                Log.AddProvider(errors);
                List<string> played = RunStartAndQuit(1f / 25f);

                Assert.Equal(recorded, played);
                Assert.DoesNotContain(errors.Lines, line => line.Contains("out of sync"));
            }
            finally
            {
                Log.RemoveProvider(errors);
                ReplayHelper.Replay.Stop();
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
        /// A playback is started with its own command line ("-play <file>"); the client goes on with the recorded one,
        /// which names the client config the recorded start ran with.
        /// </summary>
        [Fact]
        public void PlaybackHandsOutTheRecordedCommandLine()
        {
            string replayPath = Path.Combine(Path.GetTempPath(), "lansalix-replay-args-" + Guid.NewGuid().ToString("N") + ".rec");
            try
            {
                Replay recording = new Replay();
                recording.StartRecording(replayPath, new ReplayHeader(Replay.CurrentVersion, ReplayAppType.StandaloneClient), 0);
                recording.RecPlayCmdLineArgs(new CommandLineArgs(new[] { "LansaLix.dll", "-client-config", "/data/client-config.json", "-frames", "600" }));
                recording.Stop();

                Replay playback = new Replay();
                playback.StartPlaying(replayPath, Replay.ClientReplayType.Playback, 0, false, false, false, false, false, null);
                CommandLineArgs args = new CommandLineArgs(new[] { "LansaLix.dll", ReplayHelper.PlayCmdLineArg, replayPath });
                playback.RecPlayCmdLineArgs(args);

                Assert.Equal("/data/client-config.json", args.GetArgValue(ClientConfig.CmdLineArg));
                Assert.Equal(600, args.GetArgInt("-frames"));
                Assert.False(args.HasArg(ReplayHelper.PlayCmdLineArg));
            }
            finally
            {
                File.Delete(replayPath);
            }
        }

        /// <summary>
        /// Starts the client, asks it to quit at the main menu, and gives each game state it passed with the client
        /// mode it runs in ("Local Mock").
        /// </summary>
        private static List<string> RunStartAndQuit(float deltaTime)
        {
            List<string> states = new List<string>();
            // Each start is a new process to the client: its seed generator is made again from the (recorded) seed.
            typeof(LansaLix.Ares.RNG).GetField("seedGenRNG", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            EngineLoop.Reset();
            LansaLix.Host.Program.Start();
            for (int frame = 0; frame < MaxFrames && !EngineLoop.QuitRequested; frame++)
            {
                ClientApplicationState appState = GetAppState();
                if (appState != null)
                {
                    string state = appState.GameFsm.gameStateCur.gameState.ToString();
                    if (states.Count == 0 || states[states.Count - 1] != state)
                    {
                        states.Add(state);
                    }
                    if (state == "MainMenu" && !states.Contains("Quit"))
                    {
                        states.Add($"{appState.ClientConfig.serverType} {(appState.ClientConfig.mockBackend ? "Mock" : "Real")}");
                        states.Add("Quit");
                        Application.Quit();
                    }
                }
                EngineLoop.RunFrame(deltaTime);
            }
            Assert.True(EngineLoop.QuitRequested);
            states.RemoveAll(s => s == "Quit");
            return states;
        }

        private static ClientApplicationState GetAppState()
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

        private sealed class ErrorLog : LansaLix.Logging.ILogProvider
        {
            public readonly List<string> Lines = new List<string>();
            public void Verbose(string log, LogOptions options) { }
            public void Debug(string log, LogOptions options) { }
            public void Info(string log, LogOptions options) { }
            public void Warning(string log, LogOptions options) { }
            public void Error(string log, LogOptions options) { lock (Lines) { Lines.Add(log); } }
            public void CloseLog() { }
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
            foreach (string arg in new[] { "run", "--project", Path.Combine(repoRoot, "stubs", "MessagingServer"), "--", prefix })
            {
                startInfo.ArgumentList.Add(arg);
            }
            Process process = Process.Start(startInfo);
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginErrorReadLine();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                if (line.Contains("Listening on"))
                {
                    process.StandardOutput.ReadToEndAsync();
                    return process;
                }
            }
            StopProcess(process);
            throw new InvalidOperationException($"The messaging server did not start on {prefix}");
        }

        private static void StopProcess(Process process)
        {
            if (!process.HasExited)
            {
                process.Kill(true);
                process.WaitForExit(10000);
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
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
