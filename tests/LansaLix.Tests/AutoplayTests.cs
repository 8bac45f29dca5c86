using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// Autoplay as a load-test bot runs it: the host started with a client config that asks for backend load testing
    /// plays on its own from the main menu. The client config is only named on the command line, so the host runs as its
    /// own program, in the start's data folder and with its messaging service; the bot's steps and the game states it
    /// passes are in its log.
    /// </summary>
    [Collection("EngineLoop")]
    public class AutoplayTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(3);

        [Fact]
        public void BackendLoadTestingPlaysIntoTheHubChatsEntersARunAndLogsOut()
        {
            using ClientStart start = new ClientStart();
            // The bot's player has a character whose intro run is done, so that Play takes it into the hub.
            ClientStart.StartInTheHub();
            ClientStart.Quit();

            // The host's offline config, with the bot's waits cut short. The offline player's save is named for the
            // environment, or "Mock" with the mock flag: without it the host reads the save the start above wrote (offline,
            // it plays against the mock backend all the same). The bot enters the run (a zero chance reads as the default,
            // so "never" is a negative one) and logs out of it.
            JObject clientConfig = JObject.Parse(File.ReadAllText(Path.Combine(start.RepoRoot, "host", "client-config.json")));
            clientConfig["mockBackend"] = false;
            clientConfig["autoplayConfig"] = new JObject
            {
                ["autoplayType"] = (int)AutoplayType.BackendLoadTesting,
                ["pingBackendFrequencySecs"] = 1,
                ["backendLoadTestingConfig"] = new JObject
                {
                    ["chatFreqencySecsMin"] = 1,
                    ["chatFreqencySecsMax"] = 1,
                    ["enterRunTimeSecsMin"] = 3,
                    ["enterRunTimeSecsMax"] = 3,
                    ["chanceToLogOutInsteadOfEnteringRun"] = -1,
                    ["abandonRunTimeSecsMin"] = 1,
                    ["abandonRunTimeSecsMax"] = 1,
                    ["chanceToLogOutInsteadOfAbandoningRun"] = 1
                }
            };
            string clientConfigPath = Path.Combine(start.DataPath, "client-config.json");
            File.WriteAllText(clientConfigPath, clientConfig.ToString());

            // The host is built with the tests, which reference it; it takes the start's data folder from the
            // environment.
            Process host = ClientStart.StartProject(Path.Combine(start.RepoRoot, "host"), true, "-client-config", clientConfigPath);
            try
            {
                StringBuilder log = new StringBuilder();
                Action<string> keep = line =>
                {
                    if (line.Contains("Autoplay") || line.Contains("New Game State") || line.Contains("loadtest"))
                    {
                        log.AppendLine(line);
                    }
                };
                Assert.True(ClientStart.WaitForLine(host, "Autoplay: PressPlay", Timeout, keep), "The bot never pressed play:\n" + log);
                Assert.True(ClientStart.WaitForLine(host, "Autoplay: InHub", Timeout, keep), "The bot never reached the hub:\n" + log);
                Assert.True(ClientStart.WaitForLine(host, "Autoplay: chat", Timeout, keep), "The bot never chatted:\n" + log);
                Assert.True(ClientStart.WaitForLine(host, "Autoplay: InHub.EnterRun", Timeout, keep), "The bot never entered a run:\n" + log);
                Assert.True(ClientStart.WaitForLine(host, "Autoplay: InRun", Timeout, keep), "The bot never reached the run:\n" + log);
                // Logged out, the bot is back in the main menu, where it plays again.
                Assert.True(ClientStart.WaitForLine(host, "New Game State: *** MainMenu ***", Timeout, keep), "The bot never logged out:\n" + log);
                Assert.True(ClientStart.WaitForLine(host, "Autoplay: PressPlay", Timeout, keep), "The bot never pressed play again:\n" + log);
                Assert.Contains("HandleRequest_LoadTest - POST", log.ToString());
                Assert.DoesNotContain("failed to ping the backend", log.ToString());
            }
            finally
            {
                ClientStart.StopProcess(host);
            }
        }
    }
}
