/*
 * Exercises the offline start path through OfflineType.ToNetworkMode and ClientConfig: switching a
 * cloud config to offline mode, and loading a config file that is missing, malformed or valid.
 * Each file test works in its own uniquely named temporary folder and deletes it afterwards.
 */
using System;
using System.IO;
using LansaLix.Ares.Networking;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The offline path as the start takes it: the offline type picks the network mode, the
    /// client config is switched to a local server with the mock backend, and a client config
    /// file that can't be read leaves the caller's fallback in place.
    /// </summary>
    public class OfflineStartTests
    {
        [Fact]
        public void OnlyAnOfflineSoloRunUsesItsOwnNetworkMode()
        {
            Assert.Equal(NetworkMode.Default, OfflineType.None.ToNetworkMode());
            Assert.Equal(NetworkMode.Default, OfflineType.OfflineMode.ToNetworkMode());
            // OfflineMode still maps to Default; only OfflineSoloRun gets a mode of its own.
            Assert.Equal(NetworkMode.OfflineSoloRun, OfflineType.OfflineSoloRun.ToNetworkMode());
        }

        [Fact]
        public void ChangeToOfflineModeTurnsACloudConfigIntoALocalServerWithTheMockBackend()
        {
            ClientConfig config = ClientConfig.CreateDefaultCloud();
            // A port other than the default, so the switch can be seen resetting it.
            config.backendGameLiftPort = 50000;

            config.ChangeToOfflineMode();

            Assert.Equal(ServerConfig.ServerType.Local, config.GetServerType());
            Assert.True(config.IsMockBackend());
            Assert.Equal(BackendGameLiftConfig.DefaultPort, config.backendGameLiftPort);
        }

        [Fact]
        public void LoadFromFileReturnsTheFallbackWhenTheFileIsMissingOrNotJson()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lansalix-clientconfig-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                ClientConfig fallback = ClientConfig.CreateDefaultLocal();
                // Assert.Same checks that the fallback object itself comes back, not a copy.
                Assert.Same(fallback, ClientConfig.LoadFromFile(Path.Combine(dir, "missing.json"), fallback, false));

                string badPath = Path.Combine(dir, "bad.json");
                // The file exists, but its contents can't be parsed as JSON.
                File.WriteAllText(badPath, "{ not json");
                Assert.Same(fallback, ClientConfig.LoadFromFile(badPath, fallback, false));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LoadFromFileReadsTheForcedOfflineSettingFromTheFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lansalix-clientconfig-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string path = Path.Combine(dir, "client.json");
                ClientConfig saved = ClientConfig.CreateDefaultLocal();
                // Values set here, so finding them on the loaded config shows they were read from
                // the file.
                saved.forceOffline = true;
                saved.playerId = "player-offline";
                ClientConfig.SaveConfigToFile(path, saved);

                ClientConfig fallback = ClientConfig.CreateDefaultCloud();
                // The third argument is left out here, unlike the calls above.
                ClientConfig loaded = ClientConfig.LoadFromFile(path, fallback);

                // NotSame shows a new config was built from the file instead of the fallback being
                // returned.
                Assert.NotSame(fallback, loaded);
                Assert.True(loaded.IsForceOffline());
                Assert.Equal("player-offline", loaded.GetPlayerId());
                // Local comes from the saved CreateDefaultLocal config; the fallback was a cloud
                // config.
                Assert.Equal(ServerConfig.ServerType.Local, loaded.GetServerType());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
