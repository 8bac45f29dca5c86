/*
 * Takes periodic snapshots of the world state during the world phase, turns each into a save file,
 * and has the server confirm it. Each frame, Update decides whether saving is allowed and drives a
 * ManualCoroutine. The coroutine flags State as ready, and State.SetWorldStateToSave then copies a
 * snapshot on qualifying frames. The coroutine serializes that snapshot on a background task,
 * writes the bytes to disk in 1024-byte steps, sends the server the save's id and waits for a
 * matching reply. Files move from an in-progress name to a not-acknowledged name to the completed
 * name, so a half-written file never takes the completed name. A static helper finds save files by
 * id or player session, builds headers from the world databases, and produces save bytes outside
 * the running system.
 */
using LansaLix.Ares;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LansaLix.Ares.Networking;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using LansaLix.ReplaySystem.UnityPlayerPrefs;
using LansaLix.SharedDataLoader;

namespace LansaLix
{
    public sealed class SaveGameSystem : EcsSystem<SaveGameSystem.Components>
    {
        /// <summary>
        /// References copied from the application state in Init, so the static coroutine and
        /// helpers can take them as plain parameters.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public EventSystemState   events;
            public SaveGameSystem.State saveGame;
            public WorldClient        worldClient;
            public NetworkSystem.State network;
            public GameFsmSystem.State gameFsm;
            public AssetLibrary       assetLibrary;
            public ClientConfig.IReadonly clientConfigRo;
            public IPlayerAccountSystemStateReadonly playerAccount;
            public string buildNumber;
            public string commitHash;
            public OfflineModeSystem.State.IReadonly offlineRo;
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                events         = appState.EventSystemState;
                saveGame       = appState.SaveGame;
                worldClient    = appState.WorldClient;
                network        = appState.Network;
                gameFsm        = appState.GameFsm;
                assetLibrary   = appState.AssetLibrary;
                clientConfigRo = appState.ClientConfig;
                playerAccount  = appState.GetPlayerAccountRo();
                buildNumber    = appState.BuildNumber;
                commitHash     = appState.CommitHash;
                offlineRo      = appState.OfflineMode;
            }
        };

        /// <summary>
        /// All mutable save state. Update, the saving coroutine, the background serialization task
        /// and SetWorldStateToSave share it; IReadonly exposes only the directory lookup to the
        /// helper class.
        /// </summary>
        public sealed class State : State.IReadonly
        {
            public bool isSavingGameEnabled;
            /// <summary>
            /// This advances only when Update calls savingCoroutine.Update, so each yield inside
            /// SaveAWorldState pauses until the next system update.
            /// </summary>
            public ManualCoroutine  savingCoroutine = new ManualCoroutine();
            /// <summary>
            /// The ids drawn from this start at 1, which keeps 0 free to mean "no save" in
            /// TryGetSaveGame.
            /// </summary>
            public LansaLix.Ares.RNG saveGameIdRng;
            public EventHandlers<Components> eventHandlers = new EventHandlers<Components>(SystemId.SaveGameSystem, true, LogGroups.Engine, nameof(SaveGameSystem));
            public const string LocalModePref = "LocalModeSaveGamesEnabled";
            public bool hasSavedFirstSaveGame;
            /// <summary>
            /// Handshake flag. The coroutine sets it while it waits and clears it once it takes a
            /// snapshot, so SetWorldStateToSave cannot overwrite worldStateToSave during
            /// serialization.
            /// </summary>
            public bool isReadyForANewWorldStateToSave = false;
            /// <summary>
            /// Starts at -1, so even a snapshot taken at frame 0 counts as new in
            /// HasNewWorldStateToSave.
            /// </summary>
            public int  worldStateSavedFrame = -1;
            public WorldState worldStateToSave = null;
            public int        worldStateToSaveFrame = 0;
            public int        worldStateToSaveVerifyHash = 0;
            public int        worldStateToSaveId = 0;
            /// <summary>
            /// True whenever no serialization is pending. SerializeWorldStateInThread clears it
            /// before returning to the coroutine and sets it again after the background task
            /// finishes.
            /// </summary>
            public bool isSerializationDone = true;
            /// <summary>
            /// Empty string means success; otherwise it holds the message of the exception thrown
            /// while serializing.
            /// </summary>
            public string serializationError = "";
            /// <summary>
            /// Reused across saves: each serialization truncates and rewrites it through
            /// worldStateToSaveWriter, and the coroutine then reads it back in chunks.
            /// </summary>
            public MemoryStream worldStateToSaveBytes = new MemoryStream();
            public BinaryWriter worldStateToSaveWriter;

            /// <summary>
            /// File lifecycle: bytes go to the "creating" name, which is renamed to "notack" once
            /// written and to SaveGame.sav after the server replies. File.Replace leaves the
            /// overwritten file under the "old" name, and DeleteSaveGame moves files to the
            /// "removed" name.
            /// </summary>
            public const string saveGameTopDir                      = "save-game";
            public const string saveGameDevDir                      = "dev";
            public const string saveGameFailedDir                   = "failed";
            public const string saveGameSavedDir                    = "saved";
            public const string saveGameCompletedFileName           = "SaveGame.sav";
            public const string saveGameInProgressFileName          = "SaveGame_creating.sav";
            public const string saveGameNotAckFileName              = "SaveGame_notack.sav";
            public const string saveGameBackupFileName              = "SaveGame_old.sav";
            public const string saveGameRemovedFileName             = "SaveGame_removed.sav";

            /// <summary>
            /// Bytes copied to disk per coroutine step. For example, a 307,200-byte save takes 300
            /// writing steps plus one final step whose read returns 0.
            /// </summary>
            public const int numBytesWritePerFrame = 1024;
            public byte[] writeFileBuffer = new byte[numBytesWritePerFrame];
            public FileStream writeFileStream;
            /// <summary>
            /// Stays empty unless several clients may run on one machine; then it names a
            /// per-player subdirectory.
            /// </summary>
            private string saveGameDevPlayerDir = "";
            public const int maxTimeWaitForAcknowledgementSecs = 20;
            /// <summary>
            /// The save id that HandleSaveGameFailure looks up. With the default of 0,
            /// TryGetSaveGame finds nothing and no file is moved.
            /// </summary>
            private int lastSendToServerSaveGameId = 0;
            /// <summary>
            /// HandleSaveGameFailure trims the failed directory to one less than this before moving
            /// a file in, leaving room for the new file.
            /// </summary>
            private const int maxNumFailedSaveGameFiles = 5;

            public State()
            {
                saveGameIdRng = new RNG(RNG.GetRandomSeed());
                worldStateToSaveWriter = new BinaryWriter(worldStateToSaveBytes);
            }

            public bool HasNewWorldStateToSave()
            {
                // True only when a snapshot exists and the coroutine has not yet taken that
                // snapshot's frame.
                return worldStateToSave != null && worldStateToSaveFrame != worldStateSavedFrame;
            }

            public void SetSaveGameDevPlayerDir(ClientConfig.IReadonly clientConfigRo)
            {
                // The player id is made filename-valid so that it can be used as a directory name.
                if(clientConfigRo.IsSupportMultipleClientsRunning())
                    saveGameDevPlayerDir = CoreUtilShared.MakeFileNameValid(clientConfigRo.GetPlayerId());
            }

            public string GetFullSaveGameDir()
            {
                // Example: with a dev player dir "p1" this returns
                // <persistentDataPath>/save-game/dev/p1; with none, it returns just
                // <persistentDataPath>/save-game.
                string baseDir = GetFullSaveGameTopDir();
                // When running multiple clients the save games can collide. This keeps them separate
                if(!string.IsNullOrEmpty(saveGameDevPlayerDir))
                    baseDir = Path.Combine(baseDir, saveGameDevDir, saveGameDevPlayerDir);
                return baseDir;
            }

            /// <summary>
            /// Stops the coroutine, releases any half-written file handle, and clears both flags so
            /// SetWorldStateToSave ignores frames until saving resumes. A leftover in-progress file
            /// stays on disk; the next OpenWritingSaveFile truncates it through FileMode.Create.
            /// </summary>
            public void StopSaving()
            {
                savingCoroutine.Stop();
                CloseWritingSaveFile();
                isSavingGameEnabled = false;
                isReadyForANewWorldStateToSave = false;
            }

            /// <summary>
            /// On any failure the stream is left null, and the coroutine checks for null to abandon
            /// that save cycle.
            /// </summary>
            public void OpenWritingSaveFile(string saveGameFilePath)
            {
                try
                {
                    // The close after the assert still releases any stream left open, so a stale
                    // handle is not kept if the assert doesn't stop execution.
                    Log.Assert(LogGroups.Engine, writeFileStream == null);
                    CloseWritingSaveFile();
                    writeFileStream = File.Open(saveGameFilePath, FileMode.Create, FileAccess.Write);
                }
                catch
                {
                    Log.Error(LogGroups.Engine, "Failed to open save game file "+Path.GetFileName(saveGameFilePath));
                    CloseWritingSaveFile();
                }
            }

            public void CloseWritingSaveFile()
            {
                writeFileStream?.Dispose();
                writeFileStream = null;
            }

            /// <summary>
            /// Copies a snapshot only while saving is enabled and the coroutine is waiting. The
            /// frame must be a multiple of SaveGameFreq.SimFramesPerSave or, before the first save,
            /// of SimFramesPerSaveFirst. Physics data is left out of the copy.
            /// </summary>
            public void SetWorldStateToSave(WorldState.IReadonly worldStateRo, int frame, int verifyHash)
            {
                if (!isSavingGameEnabled)
                    return;

                if (!isReadyForANewWorldStateToSave)
                    return;

                bool readyToSaveAtThisPeriod = frame % SaveGameFreq.SimFramesPerSave == 0;
                bool readyToSaveFirstTime = (frame % SaveGameFreq.SimFramesPerSaveFirst) == 0 && !hasSavedFirstSaveGame;
                if (!readyToSaveAtThisPeriod && !readyToSaveFirstTime)
                    return;

                // Reuses the snapshot object from earlier saves instead of allocating a new one
                // each time.
                worldStateToSave = worldStateToSave ?? new WorldState();
                worldStateRo.CopyTo(worldStateToSave, WorldState.CopyOptions.DontCopyPhysics);
                worldStateToSaveFrame = frame;
                worldStateToSaveVerifyHash = verifyHash;
                // Each snapshot gets a fresh random id; the coroutine matches the server's reply
                // against it.
                worldStateToSaveId = saveGameIdRng.Next(1, Int32.MaxValue);
                Log.Assert(LogGroups.Engine, worldStateToSaveId != 0);
                // This is set when the snapshot is taken, not when the file is written, and
                // StopSaving does not reset it. After the first snapshot, only the regular period
                // applies.
                hasSavedFirstSaveGame = true;
            }

            public void SetLastSaveGameIdSentToServer(int saveGameId)
            {
                lastSendToServerSaveGameId = saveGameId;
            }

            /// <summary>
            /// Moves the file that holds the last id sent to the server into the failed directory.
            /// Example: .../SaveGame_notack.sav with id 1234 becomes
            /// failed/SaveGame_notack_failed_1234.sav. If neither file's header matches the id,
            /// nothing happens.
            /// </summary>
            public void HandleSaveGameFailure()
            {
                if (SaveGameSystemHelper.TryGetSaveGame(lastSendToServerSaveGameId, this, out string saveGameFilePath, out SaveGameHeader saveGameHeader))
                {
                    string failedDir = GetFullSaveGameFailedDir();
                    if (!Directory.Exists(failedDir))
                        Directory.CreateDirectory(failedDir);
                    CoreUtilShared.DeleteExcessFilesInDir(failedDir, "*.sav", maxNumFailedSaveGameFiles - 1);
                    string newFileName = Path.Combine(failedDir, string.Format("{0}_failed_{1}.sav", Path.GetFileNameWithoutExtension(saveGameFilePath), lastSendToServerSaveGameId));
                    // Both arguments are absolute paths, and Path.Combine returns a rooted second
                    // argument unchanged, so MoveSaveFile moves the file out of the save directory
                    // as intended.
                    MoveSaveFile(saveGameFilePath, newFileName);
                }
            }

            /// <summary>
            /// Names are resolved against the current save directory. If the destination exists,
            /// File.Replace swaps it in and keeps the old destination as SaveGame_old.sav;
            /// otherwise File.Move is used. Any exception is logged and returns false. With
            /// expectSrcExists false, a missing source returns false quietly.
            /// </summary>
            public bool MoveSaveFile(string saveOldFileName, string saveNewFileName, bool expectSrcExists = true)
            {
                string saveGameDir = GetFullSaveGameDir();
                string saveOldFilePath = Path.Combine(saveGameDir, saveOldFileName);
                string saveNewFilePath = Path.Combine(saveGameDir, saveNewFileName);
                string saveBackupFilePath = Path.Combine(saveGameDir, saveGameBackupFileName);
                if(!expectSrcExists && !File.Exists(saveOldFilePath))
                    return false;
                try
                {
                    if (File.Exists(saveNewFilePath))
                        File.Replace(saveOldFilePath, saveNewFilePath, saveBackupFilePath);
                    else
                        File.Move(saveOldFilePath, saveNewFilePath);
                    return true;
                }
                catch (Exception e)
                {
                    Log.Warning(LogGroups.Engine, "SaveGame: Failed to replace save file [DDI] " + e.Message);
                    return false;
                }
            }

            /// <summary>
            /// If both files exist, the second move replaces the first. SaveGame_removed.sav then
            /// holds the completed save, and the not-acknowledged one ends up as SaveGame_old.sav.
            /// </summary>
            public void DeleteSaveGame()
            {
                MoveSaveFile(saveGameNotAckFileName, saveGameRemovedFileName, false);
                MoveSaveFile(saveGameCompletedFileName, saveGameRemovedFileName, false);
            }
            public interface IReadonly
            {
                string GetFullSaveGameDir();
            }
        };

        /// <summary>
        /// The dev directory is set here, before any save path is built.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.saveGame.SetSaveGameDevPlayerDir(comps.clientConfigRo);
            comps.saveGame.eventHandlers.Subscribe<EventCheatSaveGame>(
                comps.events, HandleEventCheatSaveGame, queueable: true);
        }

        public override void Deinitialize(Components comps)
        {
            comps.saveGame.eventHandlers.UnsubscribeAll(comps.events);
        }

        /// <summary>
        /// Saving stops on leaving a world, whatever the value of transitionInFailed.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            comps.saveGame.StopSaving();
        }

        public override void OnEnterState_EndRun(Components comps)
        {
            // remove the game save when the player reaches the end of the run
            comps.saveGame.DeleteSaveGame();
        }

        /// <summary>
        /// Event handling runs first. The enable check is repeated every frame, so any failed check
        /// stops saving right away.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            comps.saveGame.eventHandlers.HandleEvents(comps.events, comps, false);

            comps.saveGame.isSavingGameEnabled = ShouldEnableSavingGames(comps, gameState);
            if (comps.saveGame.isSavingGameEnabled)
            { 
                // A finished cycle, whether it succeeded or ended early, is restarted here, so the
                // next save begins waiting for a snapshot on the following update.
                if(!comps.saveGame.savingCoroutine.IsRunning())
                    comps.saveGame.savingCoroutine.Start(SaveAWorldState(comps.saveGame, comps.worldClient, comps.network, comps.playerAccount, comps.events, comps.buildNumber, comps.commitHash, comps.assetLibrary));
                comps.saveGame.savingCoroutine.Update();
                return;
            }

            // If we're no longer saving because this save wasn't valid and we have a coroutine currently running we don't want that anymore
            comps.saveGame.StopSaving();
        }

        /// <summary>
        /// Every check must pass. On a local server, saving also needs either offline mode or the
        /// local-mode preference.
        /// </summary>
        private static bool ShouldEnableSavingGames(Components comps, GameState gameState)             
        {
            if (ReplayHelper.Replay.IsPlayingClientSimulation())
                return false;

            // we don't do save games in local mode unless you set a dev cheat
            if (comps.clientConfigRo.GetServerType() == ServerConfig.ServerType.Local && !comps.offlineRo.IsOfflineMode() && !IsLocalModeSaveGamesEnabled())
                return false;

            // If player is in auto-play mode then do not create a save game
            if (comps.clientConfigRo.IsAutoplay())
                return false;

             if (gameState != GameState.World) // only bother creating a save game during the world phase of the game
                return false;

            // Ideally in theory we wouldn't start saving until the client app starts sending updates, but it's hard to pinpoint exactly when we should start/stop,
            // so just watching whether the client has created its player entity seems safe enough.
            if (comps.network.LocalEntityHandleInWorld.IsInvalid) 
                return false;

            // No saves are made while the current world is the hub.
            if (WorldGenerationHelper.IsCurrentWorldHub(comps.worldClient.GetWorldStateRo().GetWorldGenerationDBRo())) 
                return false;

            return true;
        }

        /// <summary>
        /// One save cycle. Each yield return null ends the step until the next Update.
        /// Serialization errors, a file that can't be opened, a failed rename, a server error or a
        /// timeout each end the cycle early; on a timeout the not-acknowledged file stays on disk.
        /// </summary>
        private static IEnumerator SaveAWorldState(State saveGame, WorldClient worldClient, NetworkSystem.State network, IPlayerAccountSystemStateReadonly playerAccount, EventSystemState events, string buildNumber, string commitHash, AssetLibrary assetLibrary)
        {
            saveGame.isReadyForANewWorldStateToSave = true;

            // Wait until a new world state is ready
            while (!saveGame.HasNewWorldStateToSave())
                yield return null;

            saveGame.isReadyForANewWorldStateToSave = false; // main thread is busy then
            // Recording the frame makes HasNewWorldStateToSave false until SetWorldStateToSave
            // copies a later frame.
            saveGame.worldStateSavedFrame = saveGame.worldStateToSaveFrame;

            // The header and body come from the copied snapshot, not from the live world.
            SaveGameFile saveGameFile = SaveGameSystemHelper.CreateSaveGameFromWorldState(saveGame.worldStateToSave, saveGame.worldStateToSaveVerifyHash, saveGame.worldStateToSaveFrame, saveGame.worldStateToSaveId, network, playerAccount, buildNumber, commitHash, assetLibrary);
            // An async void method runs synchronously up to its first await, so
            // isSerializationDone is already false when this returns, and the loop below waits for
            // the task.
            SerializeWorldStateInThread(saveGameFile, saveGame);
            while (!saveGame.isSerializationDone)
                yield return null;
            if (!string.IsNullOrEmpty(saveGame.serializationError))
            {
                Log.Warning(LogGroups.Engine, "SaveGame: Failed to serialize SaveGameFile [DDI] " + saveGame.serializationError);
                yield break;
            }
                 
            // We write to a bogus file name first. When we finish the save we replace the real file
            // That way we never have a case where we've half done a save game and it's the most recent save
            string fullSaveGameDir = saveGame.GetFullSaveGameDir();
            if (!Directory.Exists(fullSaveGameDir))
                Directory.CreateDirectory(fullSaveGameDir);
            string saveGameFileCreatingPath = Path.Combine(fullSaveGameDir, State.saveGameInProgressFileName);
            saveGame.OpenWritingSaveFile(saveGameFileCreatingPath);
            // A null stream means OpenWritingSaveFile failed and already logged the error.
            if (saveGame.writeFileStream == null)
                yield break;
         
            // Write it out a little bit at a time so as not to hitch too much
            saveGame.worldStateToSaveBytes.Position = 0;
            while (true)
            {
                // Read returns 0 only once the whole serialized length has been consumed, which
                // ends the loop.
                int numBytesToWrite = saveGame.worldStateToSaveBytes.Read(saveGame.writeFileBuffer, 0, saveGame.writeFileBuffer.Length);
                if (numBytesToWrite == 0)
                    break;
                saveGame.writeFileStream.Write(saveGame.writeFileBuffer, 0, numBytesToWrite);
                yield return null;
            }
            // The handle must be released before the file is renamed.
            saveGame.CloseWritingSaveFile();

            // finished with the save, so replace the actual save game file
            if (!saveGame.MoveSaveFile(State.saveGameInProgressFileName, State.saveGameNotAckFileName))
                yield break;

            // Tells the server the frame, verify hash and id of the save now on disk.
            worldClient.SendMessageToServer(new ClientMessageSetLatestSaveGame(saveGameFile.Header.Frame, saveGameFile.Header.VerifyHash, saveGameFile.Header.SaveGameId));

            // Continue to check for errors so we don't sit here forever as if everything were fine
            // Ideally, we'd catch all errors, but it's hard to know when a given SetLatestSaveGame request went through then
            const int maxTimeWaitForAcknowledgementSecs = 20;
            // Converts the timeout to simulation frames; at 30 updates per second this would be
            // 600 frames.
            const int maxNumFramesWaitForAcknowledgement = maxTimeWaitForAcknowledgementSecs * SimUpdateRate.UpdatesPerSecond;
            // The deadline counts server world-state frames the client has acknowledged, not wall
            // time. If that count stops advancing, the loop keeps waiting.
            int frameToGiveUp = worldClient.GetMostRecentServerWorldStateFrameAckByClient() + maxNumFramesWaitForAcknowledgement;
            while (true)
            {
                // The ?. yields null when there is no network manager. Replies whose id differs
                // from this save's id are ignored below.
                ServerMessageSetLatestSaveGameReply latestSaveGameMessage = network.NetworkManager?.CheckForServerMessage<ServerMessageSetLatestSaveGameReply>(FbServerMessageType.FbServerMessageSetLatestSaveGameReply);
                if (latestSaveGameMessage != null && latestSaveGameMessage.GetSaveGameId() == saveGameFile.Header.SaveGameId)
                {
                    if (latestSaveGameMessage.HasError())
                    {
                        Log.Warning(LogGroups.Engine, "SaveGame: Server had error saving [DDI] " + latestSaveGameMessage.GetErrorMsg());
                        yield break;
                    }
                    break;
                }

                // Times out only once the acknowledged frame is strictly past the deadline.
                if (worldClient.GetMostRecentServerWorldStateFrameAckByClient() > frameToGiveUp)
                {
                    Log.Warning(LogGroups.Engine, "SaveGame: Didn't receive acknowledgement from server");
                    yield break;
                }
                yield return null;
            }

            events.AddEvent(EventOnSaveGameAcknowledged.Create(saveGameFile.Header.SaveGameId));

            // verified that the server has received the save, so move the save game file again to hide the fact that we're in the middle of saving
            saveGame.MoveSaveFile(State.saveGameNotAckFileName, State.saveGameCompletedFileName);
        }

        /// <summary>
        /// Runs synchronously until the await, so the flag and buffer are reset before the
        /// coroutine resumes. The serializer then runs on the thread pool and writes into the
        /// shared stream. Exceptions inside it come back as a message string, and the done flag is
        /// set after the error is stored.
        /// </summary>
        private static async void SerializeWorldStateInThread(SaveGameFile saveGameFile, State saveGame)
        {
            saveGame.isSerializationDone = false;
            saveGame.worldStateToSaveBytes.Position = 0; // rewind so we're ready to write it out
            // Truncating matters when the previous save was longer. Example: after a 5000-byte
            // save, a 3000-byte save would otherwise leave 2000 stale bytes that the chunked
            // writer would copy out.
            saveGame.worldStateToSaveBytes.SetLength(0); // prepare pre-allocated stream to be reused
            // Who knows what could go wrong no matter how hard you tried, so we guard it in a try-catch
            // Also need the awaitable task to be replay-friendly
            saveGame.serializationError = await Task.Run(() => 
            {
                try
                {
                    saveGameFile.Serialize(saveGame.worldStateToSaveWriter);
                    return "";
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }).RecPlayAwait(5000);
            saveGame.isSerializationDone = true;
        }

        public static bool IsLocalModeSaveGamesEnabled()
        {
            // A missing preference reads as 0, which means disabled; any non-zero value means
            // enabled.
            return PlayerPrefs.GetInt(State.LocalModePref, 0) != 0;
        }

        public static void SetLocalModeSaveGamesEnabled(bool enabled)
        {
            PlayerPrefs.SetInt(State.LocalModePref, enabled ? 1 : 0);
        }

        private static void HandleEventCheatSaveGame(EventCheatSaveGame ev, bool wasQueued, Components comps)
        {
        }

        /// <summary>
        /// Always an absolute path under Unity's persistent data path.
        /// </summary>
        public static string GetFullSaveGameTopDir()
        {
            // Paths.IsUserDir() is hardcoded to only allow certain top level directory, so we can't add a "save-games" top level dir
            return Path.GetFullPath(Path.Combine(UnityEngine.Application.persistentDataPath, State.saveGameTopDir));
        }

        public static string GetFullSaveGameFailedDir()
        {
            // The failed directory sits under the top directory, not under the per-player dev
            // directory.
            return Path.Combine(GetFullSaveGameTopDir(), State.saveGameFailedDir);
        }
    }

    public static class SaveGameSystemHelper
    {
        /// <summary>
        /// Checks the completed file first, then the not-acknowledged file; a header must
        /// deserialize and carry the same id. Id 0 skips both checks, and on false both outputs are
        /// null.
        /// </summary>
        public static bool TryGetSaveGame(int saveGameId, SaveGameSystem.State.IReadonly saveGameSystemRo, out string saveGameFilePath, out SaveGameHeader saveGameHeader)
        {
            if (saveGameId != 0)
            {
                string saveGameDir = saveGameSystemRo.GetFullSaveGameDir();
                saveGameFilePath = Path.Combine(saveGameDir, SaveGameSystem.State.saveGameCompletedFileName);
                if (SaveGameFile.TryDeserializeHeader(saveGameFilePath, out saveGameHeader) && saveGameHeader.SaveGameId == saveGameId)
                    return true;
                saveGameFilePath = Path.Combine(saveGameDir, SaveGameSystem.State.saveGameNotAckFileName);
                if (SaveGameFile.TryDeserializeHeader(saveGameFilePath, out saveGameHeader) && saveGameHeader.SaveGameId == saveGameId)
                    return true;
            }
            saveGameFilePath = null;
            saveGameHeader = null;
            return false;
        }

        /// <summary>
        /// Reads the whole matching file into memory through the replay-aware file API.
        /// </summary>
        public static bool TryGetSaveGameFile(int saveGameId, SaveGameSystem.State.IReadonly saveGameSystemRo, out byte[] saveGameBytes)
        {
            if (TryGetSaveGame(saveGameId, saveGameSystemRo, out string saveGameFilePath, out SaveGameHeader saveGameHeader))
            {
                saveGameBytes = ReplaySystem.IO.File.ReadAllBytes(saveGameFilePath);
                return true;
            }
            saveGameBytes = null;
            return false;
        }

        public static bool TryGetForcedSaveGameHeader(string forceSaveGameFilePath, out SaveGameHeader saveGameHeader)
        {
            // A null, empty or whitespace path is rejected before any file access.
            if (!string.IsNullOrWhiteSpace(forceSaveGameFilePath) && SaveGameFile.TryDeserializeHeader(forceSaveGameFilePath, out saveGameHeader))
                return true;
            saveGameHeader = null;
            return false;
        }

        /// <summary>
        /// The return value always equals success; both are false and the bytes null unless the
        /// header could be read.
        /// </summary>
        public static bool TryGetForcedSaveGame(string forceSaveGameFilePath, out byte[] saveGameBytes, out bool success)
        {
            saveGameBytes = null;
            success = false;
            if (TryGetForcedSaveGameHeader(forceSaveGameFilePath, out SaveGameHeader saveGameHeader))
            {
                saveGameBytes = ReplaySystem.IO.File.ReadAllBytes(forceSaveGameFilePath);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Same lookup order as TryGetSaveGame, but matches the player session id with
        /// case-sensitive string equality, and has no special value that skips the checks.
        /// </summary>
        public static bool TryGetSaveGameForPlayerSession(string playerSessionId, SaveGameSystem.State.IReadonly saveGameSystemRo, out string saveGameFilePath, out SaveGameHeader saveGameHeader)
        {
            string saveGameDir = saveGameSystemRo.GetFullSaveGameDir();
            saveGameFilePath = Path.Combine(saveGameDir, SaveGameSystem.State.saveGameCompletedFileName);
            if (SaveGameFile.TryDeserializeHeader(saveGameFilePath, out saveGameHeader) && saveGameHeader.PlayerSessionId == playerSessionId)
                return true;
            saveGameFilePath = Path.Combine(saveGameDir, SaveGameSystem.State.saveGameNotAckFileName);
            if (SaveGameFile.TryDeserializeHeader(saveGameFilePath, out saveGameHeader) && saveGameHeader.PlayerSessionId == playerSessionId)
                return true;
            saveGameFilePath = null;
            saveGameHeader = null;
            return false;
        }

        /// <summary>
        /// Gathers run metadata from the snapshot's databases and party members into a
        /// SaveGameHeader, which is paired with the world state in a new SaveGameFile.
        /// </summary>
        public static SaveGameFile CreateSaveGameFromWorldState(WorldState.IReadonly worldStateRo, int verifyHash, int frame, int saveGameId, NetworkSystem.State.IReadonly network, IPlayerAccountSystemStateReadonly playerAccount, string buildNumber, string commitHash, AssetLibrary assetLibrary)
        {
            CharacterClassDB.IReadonly characterClassDBRo = worldStateRo.GetCharacterClassDBRo();
            WorldGenerationDB.IReadonly worldGenDBRo = worldStateRo.GetWorldGenerationDBRo();
            CombatZoneDB.IReadonly combatZoneDBRo = worldStateRo.GetCombatZoneDBRo();
            UnitCombatDB.IReadonly ucRo = worldStateRo.GetUnitCombatDBRo();

            // The account's player id is used except during client-simulation replay, when the id
            // recorded for the local entity replaces it.
            string playerId = playerAccount.PlayerId;
            // In a local run during sim the player id comes from what was recorded during the capture run.
            // When running in editor by default file-sim recording is enabled. If you want to use persistent save games during local runs, then do not play a replay.
            if (ReplayHelper.Replay.IsPlayingClientSimulation())
                playerId = ucRo.GetPlayerId(network.LocalEntityHandle);

            string characterClassGuid;
            // Falls back to an empty string when the local entity has no character class.
            characterClassGuid = characterClassDBRo.TryGetCharacterClassDataId(network.LocalEntityHandle, out string _characterClassGuid, true) ? _characterClassGuid : string.Empty;

            bool isRankedRun = worldGenDBRo.GetIsRankedRun();
            bool isDailyChallenge = worldGenDBRo.GetIsDailyChallenge();
            string challengeRunGuid = worldGenDBRo.GetChallengeRunDataGuid();
            int runDifficultyLevel = worldGenDBRo.GetRunDifficultyLevel();
            string stageGuid = worldGenDBRo.GetStageGuid();
            int numVisitedStages = worldGenDBRo.GetVisitedStages().Count;
            int numChunkLevelsUnlocked = ChunkHelper.GetNumChunkLevelsUnlockedInCurrentStage(worldGenDBRo, combatZoneDBRo);
            int numChunkLevelsTotal = ChunkHelper.GetTotalNumChunkLevelsInCurrentStage(worldGenDBRo, assetLibrary);
            // Counts as a boss zone when no unfinished combat remains in the combat zone database.
            bool isBossZone = !CombatZoneDBHelper.IsAnyUnfinishedCombat(combatZoneDBRo);
            string villain = worldGenDBRo.GetVillainGuid();
            string ithBook0Used = WorldGenerationHelper.GetIthStageBookUsedThisRun(0, worldGenDBRo, assetLibrary);
            string ithBook1Used = WorldGenerationHelper.GetIthStageBookUsedThisRun(1, worldGenDBRo, assetLibrary);
            string ithBook0Mutator = WorldGenerationHelper.GetIthBookMutator(0, worldGenDBRo);
            string ithBook1Mutator = WorldGenerationHelper.GetIthBookMutator(1, worldGenDBRo);
            bool isInHub = WorldGenerationHelper.IsCurrentWorldHub(worldGenDBRo);
            string partyId = ucRo.GetPartyId(network.LocalEntityHandle);

            // The three lists come from a pool and go back to it when the using blocks end.
            using (GenericPools.GetList<string>(out List<string> playerIdsOfFullPartyMembers))
            using (GenericPools.GetList<string>(out List<string> displayNames))
            using (GenericPools.GetList<EntityHandle>(out List<EntityHandle> partyMembers))
            {
                PlayerRecordHelper.FindEntityHandlesForPlayersInRun(ucRo, partyMembers);
                foreach (EntityHandle handle in partyMembers)
                {
                    string otherPlayerId = ucRo.GetPlayerId(handle);
                    // The local player is excluded case-insensitively. Display names are added in
                    // the same order as ids, so the two lists stay index-aligned.
                    if (!otherPlayerId.Equals(playerId, StringComparison.OrdinalIgnoreCase))
                    {
                        playerIdsOfFullPartyMembers.Add(otherPlayerId);
                        displayNames.Add(ucRo.GetDisplayName(handle));
                    }
                }
                return new SaveGameFile(new SaveGameHeader(10, 0, playerId, network.CurrentPlayerSessionId,
                    verifyHash, frame, saveGameId, null, buildNumber, characterClassGuid, isRankedRun, isDailyChallenge, challengeRunGuid, runDifficultyLevel, stageGuid,
                    numVisitedStages, numChunkLevelsUnlocked, numChunkLevelsTotal, isBossZone, villain, ithBook0Used, ithBook1Used, ithBook0Mutator,
                    ithBook1Mutator, commitHash, isInHub, partyId, playerIdsOfFullPartyMembers, displayNames),
                    worldStateRo);
            }
        }

        /// <summary>
        /// Need this alternative to stimulate saving games that doesn't apply to the current application state, e.g. for automated tests
        /// </summary>
        public static bool TryGetSaveGameBytes(GameFsmSystem.State.IReadonly gameFsm, WorldClient.IReadonly worldClient, NetworkSystem.State.IReadonly network, IPlayerAccountSystemStateReadonly playerAccount, string buildNumber, string commitHash, AssetLibrary assetLibrary, out byte[] saveGameBytes)
        {
            // On failure the output is an empty array, not null.
            saveGameBytes = Array.Empty<byte>();
            // Accepts EndRun as well as World, unlike ShouldEnableSavingGames, which allows only
            // World.
            if (gameFsm.GetGameState() != GameState.World && gameFsm.GetGameState() != GameState.EndRun)
                return false;
            // Frame 0 is treated as no acknowledged server state yet.
            int frame = worldClient.GetMostRecentServerWorldStateFrameAckByClient();
            if (frame == 0)
                return false;
            // Verify hash and id are both passed as 1.
            var saveGameFile = CreateSaveGameFromWorldState(worldClient.GetWorldStateRo(), 1, frame, 1, network, playerAccount, buildNumber, commitHash, assetLibrary); // id doesn't matter
            using var stream = new BinaryWriter(new MemoryStream());
            saveGameFile.Serialize(stream);
            // ToArray copies the serialized bytes out of the stream.
            saveGameBytes = (stream.BaseStream as MemoryStream).ToArray(); // efficiency optimization would need changes in serialization
            return true;
        }

        /// <summary>
        /// Calls to this method are dropped at build time unless the LANSALIX_CHEATS symbol is
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("LANSALIX_CHEATS")]
        public static void CheatSaveGameToFile(string saveGameFileName, GameFsmSystem.State gameFsm, WorldClient worldClient, NetworkSystem.State network, IPlayerAccountSystemStateReadonly playerAccount, SaveGameSystem.State.IReadonly saveGameSystemRo, string buildNumber, string commitHash, AssetLibrary assetLibrary)
        {
            string fullSaveGamePath = "";
            // Example: "../foo" becomes "foo", then "foo.sav". The suffix check is case-sensitive,
            // so "a.SAV" becomes "a.SAV.sav".
            saveGameFileName = Path.GetFileName(saveGameFileName);
            saveGameFileName = CoreUtilShared.MakeFileNameValid(saveGameFileName);
            if (string.IsNullOrWhiteSpace(saveGameFileName))
                saveGameFileName = "SaveGame-00.sav";
            if (!saveGameFileName.EndsWith(".sav"))
                saveGameFileName += ".sav";
            fullSaveGamePath = Path.Combine(SaveGameSystem.GetFullSaveGameTopDir(), SaveGameSystem.State.saveGameSavedDir, saveGameFileName);
            string saveDirPath = Path.Combine(SaveGameSystem.GetFullSaveGameTopDir(), SaveGameSystem.State.saveGameSavedDir);
            if (!ReplaySystem.IO.Directory.Exists(saveDirPath))
                ReplaySystem.IO.Directory.CreateDirectory(saveDirPath);
            // When no commit hash was supplied, tries the git HEAD hash and ignores any failure,
            // leaving it empty.
            if (string.IsNullOrEmpty(commitHash))
            {
                try { commitHash = GitUtil.GetHeadCommitHash(); }
                catch { }
            }
            if (!TryGetSaveGameBytes(gameFsm, worldClient, network, playerAccount, buildNumber, commitHash, assetLibrary, out byte[] saveGameBytes))
            {
                Log.Warning(LogGroups.Engine, $"Cheat save game not saved because we're in game state {gameFsm.GetGameState()}");
                return;
            }
            // The file goes to the shared "saved" directory under the top directory, not the
            // per-player dev directory.
            ReplaySystem.IO.File.WriteAllBytes(fullSaveGamePath, saveGameBytes);
            Log.Info(LogGroups.Engine, "SaveGame cheat saved file: " + fullSaveGamePath);
        }
    }
}
