using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using LansaLix.Ares.Networking;
using LansaLix.EcsEventSystem;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The store and the promo codes from the start, offline, with a character created as the main menu's play
    /// creates it: the calls the code redeem screen and the store's buy screen make, answered by the mock backend
    /// and kept in the offline save.
    /// </summary>
    [Collection("EngineLoop")]
    public class StoreAndPromoCodeTests
    {
        private const int MaxFrames = 600;
        private const string PromoHelmetId = "Lfur2Fd6";
        private const string PromoBodyId = "vBYaMWfe";

        [Fact]
        public void APromoCodeIsRedeemedOnceThenRefusedAndItsRewardIsKeptAcrossARestart()
        {
            RunFromTheStart("promo", () =>
            {
                ClientApplicationState appState = StartWithACharacter();
                (RequestResult first, PromoCodeCampaign campaign) = ClaimPromoCode(appState, "HELM");
                Assert.True(first.Success);
                Assert.Equal(new[] { PromoHelmetId, PromoBodyId }, campaign.rewardCosmeticItemIds);

                (RequestResult second, _) = ClaimPromoCode(appState, "HELM");
                Assert.False(second.Success);
                Assert.Equal("PROMO_CODE_CAMPAIGN_CODE_ALREADY_CLAIMED", second.Error.ErrorKey);

                Restart();
                appState = StartToMainMenu();
                PlayerDataWrapper playerData = GetPlayerData(appState);
                Assert.Contains(PromoHelmetId, playerData.cosmeticItemIds);
                Assert.Contains(PromoBodyId, playerData.cosmeticItemIds);
                Assert.False(ClaimPromoCode(appState, "HELM").Item1.Success);
            });
        }

        [Fact]
        public void BuyingACosmeticOfTheStoresSetsLowersTheBalanceAndTheItemIsOwned()
        {
            RunFromTheStart("store", () =>
            {
                ClientApplicationState appState = StartWithACharacter();
                // The store shows the global data's cosmetic sets; the mock backend sells each cosmetic at its cost.
                Ares.SharedSOs.CosmeticData item = appState.AssetLibrary.GetOrLoadGlobalGameData().AllCosmeticSets.SelectMany(set => set.CosmeticDatas).First();
                Assert.True(item.CostData.PremiumCurrencyCost > 0);
                // The code the mock backend pays its season reward currency item (100) for, then the refresh the
                // code redeem screen asks for.
                Assert.True(ClaimPromoCode(appState, "IAP").Item1.Success);
                appState.EventSystemState.AddEvent(EventRefreshPremiumCurrency.Create(false));
                RunFramesUntil(() => appState.Network.PremiumCurrency == 100);

                RequestResult? result = null;
                NetworkSystem.BuyCosmeticItem(appState.PlayerAccount.PlayerId, item.Guid, appState.Network, r => result = r);
                RunFramesUntil(() => result != null);
                Assert.True(result.Value.Success);

                // The buy screen's refresh once the purchase is done.
                appState.EventSystemState.AddEvent(EventRefreshPremiumCurrency.Create(false));
                RunFramesUntil(() => appState.Network.PremiumCurrency == 100 - item.CostData.PremiumCurrencyCost);
                Assert.Contains(item.Guid, GetPlayerData(appState).cosmeticItemIds);
            });
        }


        private static (RequestResult, PromoCodeCampaign) ClaimPromoCode(ClientApplicationState appState, string code)
        {
            (RequestResult, PromoCodeCampaign)? reply = null;
            appState.Network.StoreService.GetDefaultOrNull(appState.Network).ClaimPromoCodeCampaignCode(new BackendStoreService.ClaimPromoCodeCampaignCodeRequestData
            {
                playerId = appState.PlayerAccount.PlayerId,
                promoCodeCampaignCode = code
            }, (result, campaign) => reply = (result, campaign));
            RunFramesUntil(() => reply != null);
            return reply.Value;
        }

        private static PlayerDataWrapper GetPlayerData(ClientApplicationState appState)
        {
            (RequestResult, PlayerDataWrapper)? reply = null;
            appState.Network.PlayerService.GetCur(appState.Network).GetPlayerData(new BackendPlayerService.PlayerRequestData { playerId = appState.PlayerAccount.PlayerId }, 1,
                (result, playerData, reason) => reply = (result, playerData));
            RunFramesUntil(() => reply != null);
            Assert.True(reply.Value.Item1.Success);
            return reply.Value.Item2;
        }

        /// <summary>
        /// The main menu's play with no character: a character of the default class, made through the player service.
        /// </summary>
        private static ClientApplicationState StartWithACharacter()
        {
            ClientApplicationState appState = StartToMainMenu();
            RequestResult? created = null;
            appState.Network.PlayerService.GetCur(appState.Network).CreateCharacterSheet(new BackendPlayerService.PlayerRequestData
            {
                playerId = appState.PlayerAccount.PlayerId,
                characterClassId = appState.AssetLibrary.GetOrLoadGlobalGameData().GetDefaultCharacterClassData().Guid
            }, "Player", (result, characterSheet) => created = result);
            RunFramesUntil(() => created != null);
            Assert.True(created.Value.Success);
            return appState;
        }

        private static void RunFramesUntil(Func<bool> done)
        {
            for (int frame = 0; frame < MaxFrames && !done(); frame++)
            {
                EngineLoop.RunFrame(1f / 60f);
            }
            Assert.True(done());
        }

        /// <summary>Quits as the player quits; the next start reads what was kept.</summary>
        private static void Restart()
        {
            Application.Quit();
            RunFramesUntil(() => EngineLoop.QuitRequested);
        }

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

        /// <summary>
        /// The host's data and a messaging server of the test's own, under a data folder of the test's own.
        /// </summary>
        private static void RunFromTheStart(string name, Action job)
        {
            string repoRoot = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(repoRoot, "host", "Host.csproj")))
            {
                repoRoot = Path.GetDirectoryName(repoRoot.TrimEnd(Path.DirectorySeparatorChar));
            }
            string dataPath = Path.Combine(Path.GetTempPath(), "lansalix-" + name + "-" + Guid.NewGuid().ToString("N"));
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

                ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
                foreach (string argument in new[] { "run", "--project", Path.Combine(repoRoot, "stubs", "MessagingServer"), "--", $"http://127.0.0.1:{port}/" })
                {
                    startInfo.ArgumentList.Add(argument);
                }
                messagingServer = Process.Start(startInfo);
                messagingServer.BeginErrorReadLine();
                string line;
                while ((line = messagingServer.StandardOutput.ReadLine()) != null && !line.Contains("Listening on"))
                {
                }
                Assert.NotNull(line);
                messagingServer.StandardOutput.ReadToEndAsync();

                job();
                Restart();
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
    }
}
