/*
 * Runs the game-data builder as a separate dotnet process into a temporary folder, then compares
 * its output with what is checked in under host/StreamingAssets, file by file and byte by byte.
 * The temporary folder reaches the source through a symbolic link, so nothing under host/Data is
 * copied. The folder is deleted whether the test passes or not.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace LansaLix.Tests
{
    /// <summary>
    /// The game data as it ships beside the program (the bundle, each chunk's navigation mesh and the ink stories under
    /// their guids) is what the builder, tools/GameData, makes of its source under host/Data.
    /// </summary>
    public class GameDataTests
    {
        /// <summary>
        /// A builder still running after this long fails the test rather than hanging it.
        /// </summary>
        private static readonly TimeSpan BuildTimeout = TimeSpan.FromMinutes(5);
        private static readonly string[] BuiltFolders = { "SharedScriptableObjects", "Navigation", "Addressables" };

        [Fact]
        public void ShippedDataIsWhatTheBuilderMakesOfTheSource()
        {
            string repoRoot = ClientStart.FindRepoRoot();
            string dataPath = Path.Combine(Path.GetTempPath(), "lansalix-gamedata-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            try
            {
                // The builder is given only dataPath, so its source has to appear there as a Data
                // folder.
                Directory.CreateSymbolicLink(Path.Combine(dataPath, "Data"), Path.Combine(repoRoot, "host", "Data"));
                ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
                foreach (string arg in new[] { "run", "--project", Path.Combine(repoRoot, "tools", "GameData"), "--", dataPath })
                {
                    startInfo.ArgumentList.Add(arg);
                }
                using (Process builder = Process.Start(startInfo))
                {
                    // The output is read to its end before waiting, so a full output pipe can't
                    // stall the builder; on a nonzero exit it becomes the failure message.
                    string output = builder.StandardOutput.ReadToEndAsync().Result;
                    Assert.True(builder.WaitForExit((int)BuildTimeout.TotalMilliseconds), "the builder did not finish");
                    Assert.True(builder.ExitCode == 0, output);
                }

                foreach (string folder in BuiltFolders)
                {
                    string shipped = Path.Combine(repoRoot, "host", "StreamingAssets", folder);
                    string built = Path.Combine(dataPath, "StreamingAssets", folder);
                    // Comparing the sorted name lists first makes a missing or extra file fail
                    // before any contents are read.
                    Assert.Equal(FileNames(built), FileNames(shipped));
                    foreach (string name in FileNames(built))
                    {
                        Assert.True(File.ReadAllBytes(Path.Combine(built, name)).SequenceEqual(File.ReadAllBytes(Path.Combine(shipped, name))), $"{folder}/{name} differs from what the builder makes");
                    }
                }
            }
            finally
            {
                Directory.Delete(dataPath, true);
            }
        }

        private static string[] FileNames(string folder)
        {
            // Ordinal sorting makes the order independent of culture and of how the file system
            // lists entries.
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }
    }
}
