using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LansaLix.ReplaySystem;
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
        [Fact]
        public void RecordedStartPlaysBackThroughTheSameStates()
        {
            ErrorLog errors = new ErrorLog();
            using ClientStart clientStart = new ClientStart();
            try
            {
                PlayerPrefs.SetInt("StartOffline", 1);
                PlayerPrefs.Save();

                // The client records each start from its first look at the replay; this one is recorded to a known file,
                // after a start that runs what the client runs once a process (static constructors), as both the
                // recorded process and the playing one ran it.
                string replayPath = Path.Combine(clientStart.DataPath, "start.rec");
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
            ClientStart.RunFramesUntil(() =>
            {
                if (EngineLoop.QuitRequested)
                {
                    return true;
                }
                ClientApplicationState appState = ClientStart.GetAppState();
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
                return false;
            }, deltaTime);
            Assert.True(EngineLoop.QuitRequested);
            states.RemoveAll(s => s == "Quit");
            return states;
        }

        internal sealed class ErrorLog : LansaLix.Logging.ILogProvider
        {
            public readonly List<string> Lines = new List<string>();
            public void Verbose(string log, LogOptions options) { }
            public void Debug(string log, LogOptions options) { }
            public void Info(string log, LogOptions options) { }
            public void Warning(string log, LogOptions options) { }
            public void Error(string log, LogOptions options) { lock (Lines) { Lines.Add(log); } }
            public void CloseLog() { }
        }
    }
}
