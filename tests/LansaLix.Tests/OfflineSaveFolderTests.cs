/*
 * Points the engine's data path at a fresh temporary folder through its environment variable,
 * writes a first offline save through OfflineModeSystemHelper, and checks that the completed save
 * file appears. The EngineLoop collection keeps this from running alongside the other tests in
 * that collection, which matters because the environment variable is process-wide.
 */
using System;
using System.IO;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using UnityEngine;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The offline save on a fresh profile: the latest-player-save folder doesn't exist yet, and
    /// the save the offline data controller writes creates it.
    /// </summary>
    [Collection("EngineLoop")]
    public class OfflineSaveFolderTests
    {
        [Fact]
        public void TheFirstOfflineSaveCreatesTheLatestPlayerSaveFolder()
        {
            string dataPath = Path.Combine(Path.GetTempPath(), "lansalix-offlinesave-" + Guid.NewGuid().ToString("N"));
            // The old value is kept so the finally block can put it back for later tests.
            string previousDataPath = Environment.GetEnvironmentVariable(Application.DataPathVariable);
            Environment.SetEnvironmentVariable(Application.DataPathVariable, dataPath);
            try
            {
                OfflineModeSystem.State offline = new OfflineModeSystem.State();
                offline.SetPlayerId("player", EnvironmentConfig.EnvironmentType.Development, true);
                // The save's contents are minimal; the test only checks that a file gets written.
                PlayerSaveFile playerSaveFile = new PlayerSaveFile(new PlayerSaveFileHeader("player", "character", OfflineType.OfflineMode, 0, default, 0),
                    new PlayerDataWrapper(), new CharacterSheetWrapper(), new OfflineProgressReport());
                // The folder must be absent before the write, or the test would not show that the
                // save creates it.
                Assert.False(Directory.Exists(OfflineModeSystem.GetFullSaveDir()));

                Assert.True(OfflineModeSystemHelper.WritePlayerSaveToCompletedFile(playerSaveFile, offline));

                Assert.True(File.Exists(offline.GetPlayerSaveCompletedFilePath()));
            }
            finally
            {
                Environment.SetEnvironmentVariable(Application.DataPathVariable, previousDataPath);
                Directory.Delete(dataPath, true);
            }
        }
    }
}
