/*
 * Reads, writes and deletes serialized player save files, and decides whether to start offline.
 * The sync methods work through the replay-system File and Directory types, and the async ones
 * through an ISaveDataFileSystem. The byte-level readers feed the PlayerSaveFile readers, which
 * deserialize the bytes. The "completed" variants resolve their path from the offline state and
 * delegate. A remote status object drives the backend check, and a persisted "StartOffline"
 * preference links SetOfflineModeAndShutDown to the next launch's
 * IsPlayerPreferenceToStartInOfflineMode.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.ReplaySystem;
using File = LansaLix.ReplaySystem.IO.File;

namespace LansaLix
{
    public static class OfflineModeSystemHelper
    {
         public static async Task<(bool Success, byte[] PlayerSaveBytes)> TryGetPlayerSaveFileBytesAsync(string filePath, ISaveDataFileSystem fileSystem)
        {
            // The existence check comes first, so a missing file returns failure without logging,
            // while a read error is logged and also ends in failure.
            if (await fileSystem.FileExists(filePath).RecPlayAwait())
            {
                try
                {
                    var saveBytes = await fileSystem.ReadAllBytes(filePath);
                    return (true, saveBytes);
                }
                catch (Exception e)
                {
                    Log.Error(LogGroups.Save, $"Failed to read player save file: {e}");
                }
            }

            // On failure the bytes are an empty array rather than null, so callers may read Length
            // safely.
            return (false, Array.Empty<byte>());
        }

        public static bool TryGetPlayerSaveFile(string filePath, out byte[] playerSaveBytes)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    var saveBytes = File.ReadAllBytes(filePath);
                    playerSaveBytes = saveBytes;
                    return true;
                }
                catch (Exception e)
                {
                    Log.Error(LogGroups.Save, $"Failed to read player save file: {e}");
                }
            }
            // Reached both when the file is absent and when reading throws, and the out value is
            // set to an empty array in either case.
            playerSaveBytes = Array.Empty<byte>();
            return false;
        }

        public static async Task<(bool Success, PlayerSaveFile PlayerSaveFile, byte[] PlayerSaveBytes)> TryGetPlayerSaveFileAsync(string filePath, ISaveDataFileSystem fileSystem)
        {
            var (fileExists, saveFileBytes) = await TryGetPlayerSaveFileBytesAsync(filePath, fileSystem).RecPlayAwait();
            // Success needs both the read and a non-null Deserialize result. On either failure
            // both the save and the bytes come back null, unlike the byte-only readers.
            if (fileExists)
            {
                var save = PlayerSaveFile.Deserialize(saveFileBytes);
                if (save != null)
                {
                    return (fileExists, save, saveFileBytes);
                }
            }
            return (false, null, null);
        }

        public static bool TryGetPlayerSaveFile(string filePath, out PlayerSaveFile playerSaveFile, out byte[] playerSaveBytes)
        {
            // If reading succeeds but Deserialize returns null, this returns false with
            // playerSaveFile null, yet playerSaveBytes still holds the bytes that were read.
            if (TryGetPlayerSaveFile(filePath, out playerSaveBytes))
            {
                var save = PlayerSaveFile.Deserialize(playerSaveBytes);
                if (save != null)
                {
                    playerSaveFile = save;
                    return true;
                }
            }
            playerSaveFile = null;
            return false;
        }

        public static Task<(bool Success, PlayerSaveFile PlayerSaveFile, byte[] PlayerSaveBytes)> TryGetCompletedPlayerSaveFileAsync(OfflineModeSystem.State.IReadonly offlineRo, ISaveDataFileSystem fileSystem)
        {
            return TryGetPlayerSaveFileAsync(offlineRo.GetPlayerSaveCompletedFilePath(), fileSystem);
        }

        public static bool TryGetCompletedPlayerSaveFile(OfflineModeSystem.State.IReadonly offlineRo, out PlayerSaveFile playerSaveFile, out byte[] playerSaveBytes)
        {
            return TryGetPlayerSaveFile(offlineRo.GetPlayerSaveCompletedFilePath(), out playerSaveFile, out playerSaveBytes);
        }

        public static byte[] WritePlayerSaveToBytes(PlayerSaveFile playerSaveFile)
        {
            // ToArray is taken inside both using blocks, after Serialize has written the whole
            // save into the memory stream.
            using (MemoryStream m = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(m))
                {
                    playerSaveFile.Serialize(writer);
                    return m.ToArray();
                }
            }
        }

        public static async Task<bool> WritePlayerSaveToFileAsync(string filePath, PlayerSaveFile playerSaveFile, ISaveDataFileSystem fileSystem)
        {
            try
            {
                byte[] saveBytes = WritePlayerSaveToBytes(playerSaveFile);
                // Any exception from serializing or writing is caught below and reported as false
                // instead of being thrown.
                await fileSystem.WriteAllBytesAndFlush(filePath, saveBytes, backup: false);
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Save, $"Failed to write player save file: [DDI] {e}");
                return false;
            }
            return true;
        }

        public static bool WritePlayerSaveToFile(string filePath, PlayerSaveFile playerSaveFile)
        {
            try
            {
                byte[] saveBytes = WritePlayerSaveToBytes(playerSaveFile);
                // The parent directory is created before writing so a first save into a new folder
                // can succeed, and this sync path is the only one that does so.
                ReplaySystem.IO.Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllBytesAndFlush(filePath, saveBytes, backup: false);
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Save, $"Failed to write player save file: [DDI] {e}");
                return false;
            }
            return true;
        }

        public static bool WritePlayerSaveToCompletedFile(PlayerSaveFile playerSaveFile, OfflineModeSystem.State.IReadonly offlineRo)
        {
            return WritePlayerSaveToFile(offlineRo.GetPlayerSaveCompletedFilePath(), playerSaveFile);
        }

        public static bool DeletePlayerSaveCompletedFile(OfflineModeSystem.State.IReadonly offlineRo)
        {
            try
            {
                string filePath = offlineRo.GetPlayerSaveCompletedFilePath();
                // A file that is already absent counts as success, so deleting twice returns true
                // both times.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Save, $"Failed to delete player save file: [DDI] {e}");
                return false;
            }
            return true;
        }

        public static bool IsBackendOnline(EnvironmentConfig.EnvironmentType environment)
        {
            try
            {
                var client = new Amazon.S3.AmazonS3Client(new Amazon.Runtime.AnonymousAWSCredentials(), Amazon.RegionEndpoint.USEast1);
                // Milliseconds passed to Task.Wait, which blocks the calling thread for up to one
                // second.
                var timeout = 1000;

                var response = client.GetObjectAsync(new Amazon.S3.Model.GetObjectRequest()
                {
                    BucketName = "artemis-status",
                    Key = $"check/{environment.ToString().ToLower()}-status.txt"
                });

                if (response.Wait(timeout))
                {
                    using (Amazon.S3.Model.GetObjectResponse objectResponse = response.GetAwaiter().GetResult())
                    {
                        if (objectResponse.HttpStatusCode == System.Net.HttpStatusCode.OK)
                        {
                            using (StreamReader reader = new StreamReader(objectResponse.ResponseStream))
                            {
                                // The result of TryParse is ignored. An unparsable body leaves
                                // status at 0 and reports offline, and only a body parsing to
                                // exactly 1 reports online.
                                int.TryParse(reader.ReadToEnd(), out int status);
                                Log.Info(LogGroups.Networking, $"Backend status check successful - status: {status}.");
                                return (status == 1);
                            }
                        }
                        // A non-OK status code, a timeout or any exception falls through to the
                        // final return, so the backend is treated as online.
                        Log.Info(LogGroups.Networking, $"Backend status check failed - response.HttpStatusCode: {objectResponse.HttpStatusCode}.");
                    }
                }
                else
                {
                    Log.Info(LogGroups.Networking, "Backend status check timeout.");
                }
            }
            catch(Exception e)
            {
                Log.Error(LogGroups.Networking, e.ToString());
            }

            return true;
        }

        public static void SetOfflineModeAndShutDown(bool setDoesStartOffline)
        {
            // The preference is saved before quitting so that the next launch reads it through
            // IsPlayerPreferenceToStartInOfflineMode.
            LansaLix.ReplaySystem.UnityPlayerPrefs.PlayerPrefs.SetInt("StartOffline", setDoesStartOffline ? 1 : 0);
            ClientApplicationHelper.QuitGame();
        }

        public static bool IsPlayerPreferenceToStartInOfflineMode()
        {
            // If the preference was never set, the default of 0 means the game starts online.
            return LansaLix.ReplaySystem.UnityPlayerPrefs.PlayerPrefs.GetInt("StartOffline", 0) == 1;
        }
    }
}
