/*
 * Decides once at startup whether the client runs offline. While online in the world, it keeps a
 * local player save file in step with the progress the server has acknowledged, so a later offline
 * session can start from it. Initialize fixes the mode and subscribes to the events that change
 * the save. Update then restarts and steps a manual coroutine that waits for a newer acknowledged
 * frame, folds queued events into the save controller, serializes the save on a worker thread, and
 * streams it to an in-progress file before moving it over the completed one. All of this shares
 * one State object, whose dirty counters decide whether a pass writes anything. When the init
 * state ends, two tasks hold the transition open while they detect and back up a save left by an
 * offline session, or back up the save when running offline.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.EcsEventSystem;
using Event = LansaLix.EcsEventSystem.Event;
using LansaLix.Logging;
using LansaLix.ReplaySystem;
using LansaLix.ReplaySystem.UnityPlayerPrefs;
using LansaLix.SharedDataLoader;
using UnityEngine;
using Debug = UnityEngine.Debug;
using WaitForSeconds = UnityEngine.WaitForSeconds;
using PlayerPrefs = LansaLix.ReplaySystem.UnityPlayerPrefs.PlayerPrefs;
using System.Linq;
using Task = System.Threading.Tasks.Task;

namespace LansaLix
{
    /// <summary>
    /// Runs as an ECS system. Its per-frame work, event handlers and state-transition hooks all
    /// read and change the single State instance reached through Components.offline.
    /// </summary>
    public sealed class OfflineModeSystem : EcsSystem<OfflineModeSystem.Components>
    {
        /// <summary>
        /// Gathers the references this system needs from the application state, so the static
        /// helpers below receive everything through one object.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            public EventSystemState events;
        
            public State offline;
            public WorldClient worldClient;
            public NetworkSystem.State network;
            public AssetLibrary assetLibrary;
            public ClientConfig clientConfig;
            public IPlayerAccountSystemStateReadonly playerAccount;
            public IPlatformSystemStateReadonly platform;
            public ISaveDataFileSystem fileSystem;
            public GameFsmSystem.State gameFsm;
            public EnvironmentConfig.IReadonly environmentConfig;

            /// <summary>
            /// Copies references once from the application state. Player account and environment
            /// config come only as read-only views, so nothing here can change them.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                events = appState.EventSystemState;
                offline = appState.OfflineMode;
                worldClient = appState.WorldClient;
                network = appState.Network;
                assetLibrary = appState.AssetLibrary;
                clientConfig = appState.ClientConfig;
                playerAccount = appState.GetPlayerAccountRo();
                platform = appState.Platform;
                fileSystem = appState.SaveDataFileSystemUtility;
                gameFsm = appState.GameFsm;
                environmentConfig = appState.GetEnvironmentConfigRo();
            }
        }

        /// <summary>
        /// Holds all mutable data shared by the system, its coroutine and its async tasks. Other
        /// code sees it only through IReadonly.
        /// </summary>
        public sealed class State : State.IReadonly
        {
            public bool AllowOldPlayerSave { get; set; } = false;
            public bool DisplayedAnnounceOffline { get; set; }
            public int LatestOnlineSessionCount { get; set; }

            /// <summary>
            /// Only meaningful after SetIsOffline has run. It is read through IsOfflineMode, which
            /// asserts that detection has happened.
            /// </summary>
            private bool isOfflineMode = false;
            public bool HasDetectedOfflineMode { get; private set; } = false;
            public bool IsForcedOfflineByClientConfig { get; set; }
            /// <summary>
            /// Recomputed by Update every frame from ShouldEnableSavingPlayerSave. StopSaving also
            /// sets it to false.
            /// </summary>
            public bool isSavingPlayerSaveEnabled;
            public bool IsPlayerPrefOffline { get; set; }
            public OnlineStatus InternetConnectionAtStartup { get; set; } = OnlineStatus.Unknown;
            public bool IsBackendOnline { get; set; }
            public bool wasMockBackend = false;
            public const string playerPrefStartOffline = "StartOffline";

            /// <summary>
            /// Built lazily by the save coroutine for the current local entity. StopSaving nulls
            /// it, so it is rebuilt for whatever entity is in the world when saving resumes.
            /// </summary>
            public PlayerSaveEntry playerSaveEntry;
            /// <summary>
            /// When true, the next ApplyPlayerSaveModEvents refreshes currency, cosmetics, battle
            /// passes and character name even if no event asked for them. StopSaving sets it and
            /// the apply step clears it, so the first pass after a restart pulls full state from
            /// the world.
            /// </summary>
            public bool refreshPlayerSaveModEvents;
            /// <summary>
            /// Advances only when Update is called on it explicitly: once per frame from the
            /// system's Update, or in a tight loop from the blocking SavePlayerState overload.
            /// </summary>
            public ManualCoroutine savingCoroutine = new ManualCoroutine();
            public BackendPlayerService backendPlayerService;
            /// <summary>
            /// Owns the PlayerSaveFile that gets serialized. Its DirtyCount, compared with the two
            /// dirty counters below, decides whether a save pass writes and whether it counts as
            /// new data.
            /// </summary>
            public MockDataControllerSavePlayerForOffline offlinePlayerSaveController;
            public EventHandlers<Components> eventHandlers = new EventHandlers<Components>(
                    SystemId.OfflineModeSystem, 
                    true, 
                    LogGroups.Engine, 
                    "OfflineModeSystem"
                    );
            /// <summary>
            /// Server frame number of the last save pass. It starts at -1, so any positive
            /// acknowledged frame is newer. StopSaving resets it.
            /// </summary>
            public int lastFrameSaved = -1;
            /// <summary>
            /// Holds copies of the save-changing events, queued only while a controller exists.
            /// ApplyPlayerSaveModEvents drains it, and Update empties it whenever saving is
            /// disabled.
            /// </summary>
            public EventDB queuedPlayerSaveModifyEvents = new EventDB();


            /// <summary>
            /// Handshake between SerializePlayerSaveInThread and SavePlayerState_Part2. The flag is
            /// cleared when serialization starts and set when it ends. An empty error string means
            /// success, anything else is the exception message.
            /// </summary>
            public bool isSerializationDone = false;
            public string serializationError = "";

            /// <summary>
            /// A single reusable buffer for serialized bytes. The writer is bound to this stream in
            /// the constructor, and each serialization rewinds and truncates the stream instead of
            /// creating a new one.
            /// </summary>
            public MemoryStream memoryStream;
            public BinaryWriter binaryWriter;

            public const string latestPlayerSaveDir = "latest-player-save";
            public const string backupPlayerSaveDir = "backup-player-save";
            public const string backupOfflineDir = "backup-offline";
            public const string backupOnlineDir = "backup-online";
            /// <summary>
            /// Backup folders are trimmed to one less than this before a new backup is written.
            /// With 20, up to 19 older files remain and the new one becomes the 20th.
            /// </summary>
            public const int maxNumBackupFiles = 20;

            /// <summary>
            /// The {0} placeholder is filled with playerIdForFileName. A save is first written
            /// under the "_creating" name and then moved to the completed name. The completed file
            /// it replaces is kept as PlayerSave_old.plr, and a cleared save becomes
            /// PlayerSave_deleted.plr.
            /// </summary>
            public const string latestPlayerSaveCompletedFileName = "PlayerSave_{0}.plr";
            public const string latestPlayerSaveInProgressFileName = "PlayerSave_{0}_creating.plr";
            public const string latestPlayerSaveOldFileName = "PlayerSave_old.plr";
            public const string playerSaveDeletedFileName = "PlayerSave_deleted.plr";
            /// <summary>
            /// Both values stay empty until SetPlayerId sees a non-empty player id. After that they
            /// never change for the lifetime of this State.
            /// </summary>
            public string playerIdForFileName = "";
            public string onlineSaveCountPlayerPrefKey = "";

            /// <summary>
            /// Chunk size for streaming the serialized save to disk, one chunk per coroutine step.
            /// For example, 2500 bytes are written as 1024, 1024 and 452 bytes over three steps.
            /// </summary>
            public const int numBytesWritePerFrame = 1024;
            public byte[] writeFileBuffer = new byte[numBytesWritePerFrame];
            public FileStream writeFileStream;
            public bool hasWriteFileStream;
            /// <summary>
            /// The value -1 means nothing has been tried or written yet. "Tried" moves on every
            /// pass that reaches serialization. "Successfully wrote" moves only after the completed
            /// file is in place, so a failed pass is retried with the same dirty count.
            /// </summary>
            public int triedToWriteDirtyCount = -1;
            public int successfullyWroteDirtyCount = -1;

            /// <summary>
            /// Set from the download result in TryToDownloadAndBackupPlayerSave and reset by
            /// ClearWasOffline. While it is true, a second download attempt is refused.
            /// </summary>
            public bool successDownloadingOnlinePlayerSave = false;
            
            /// <summary>
            /// Starts as an empty array rather than null. It is replaced with the raw bytes of the
            /// completed save file when an offline save is detected.
            /// </summary>
            public byte[] playerSaveWasOfflineBytes = Array.Empty<byte>();
            /// <summary>
            /// A completed save that was written outside plain online play, meaning its header's
            /// OfflineType is not None. The other field holds the online save downloaded for the
            /// same player.
            /// </summary>
            public PlayerSaveFile playerSaveWasOffline;
            public PlayerSaveFile playerSaveLastOnline;
            public const string playerSaveBackupOfflineFileName = "PlayerSave_BackupOffline_{0}.plr";
            public const string playerSaveBackupOnlineFileName = "PlayerSave_BackupOnline_{0}.plr";
            /// <summary>
            /// Passed to DownloadPlayerSave as its authentication wait, in seconds.
            /// </summary>
            public const float maxTimeWaitForAuthenticationSecs = 4f;

            /// <summary>
            /// Ensures the cannot-save dialog opens at most once. Nothing in this system resets it.
            /// </summary>
            public bool displayedOfflineSaveFailure;

            public PlayerSaveFile.IReadonly PlayerSaveWasOfflineRo => playerSaveWasOffline;
            public byte[] PlayerSaveWasOfflineBytes => playerSaveWasOfflineBytes;

            /// <summary>
            /// The writer must wrap this exact stream, because serialization writes through
            /// binaryWriter while the file loop reads memoryStream.
            /// </summary>
            public State()
            {
                memoryStream = new MemoryStream();
                binaryWriter = new BinaryWriter(memoryStream);
            }

            /// <summary>
            /// Only the first call that brings a non-empty id has any effect. For example, a mock
            /// backend and id "Abc" give "Mock_" followed by the valid-file-name form of "abc". The
            /// player-pref key then repeats the environment name, as in
            /// "OnlineSaveCount_Mock_Mock_...".
            /// </summary>
            public void SetPlayerId(string playerId, EnvironmentConfig.EnvironmentType environment, bool mockBackend)
            {
                if (string.IsNullOrEmpty(playerIdForFileName) && !string.IsNullOrEmpty(playerId))
                {
                    var environmentName = mockBackend ? "Mock" : environment.ToString();
                    playerIdForFileName = environmentName + "_" + CoreUtilShared.MakeFileNameValid(playerId.ToLower());
                    onlineSaveCountPlayerPrefKey = "OnlineSaveCount_" + environmentName + "_" + playerIdForFileName;
                }
            }

            /// <summary>
            /// Full path of the completed save under the latest-player-save folder.
            /// </summary>
            public string GetPlayerSaveCompletedFilePath()
            {
                var saveDir = GetFullSaveDir();
                var fileName = GetPlayerSaveCompletedFileName();
                return Path.Combine(saveDir, fileName);
            }

            /// <summary>
            /// Uses the same file name as the completed save but in the backup-player-save folder,
            /// so each player has exactly one backup path.
            /// </summary>
            public string GetPlayerSaveBackupFilePath()
            {
                var saveDir = GetFullSaveBackupDir();
                var fileName = GetPlayerSaveCompletedFileName();
                return Path.Combine(saveDir, fileName);
            }
            
            public string GetPlayerSaveCompletedFileName()
            {
                return string.Format(latestPlayerSaveCompletedFileName, playerIdForFileName);
            }
            public string GetPlayerSaveInProgressFileName()
            {
                return string.Format(latestPlayerSaveInProgressFileName, playerIdForFileName);
            }
            /// <summary>
            /// Asserts that SetIsOffline has already run, because before that the flag holds only
            /// its default value.
            /// </summary>
            public bool IsOfflineMode()
            {
                Log.Assert(LogGroups.Engine, HasDetectedOfflineMode);
                return isOfflineMode;
            }
            /// <summary>
            /// Meant to be called once, from Initialize. Any status other than Online counts as
            /// offline, so Unknown also selects offline mode, with a warning.
            /// </summary>
            public void SetIsOffline(OnlineStatus onlineStatus)
            {
                Log.Assert(LogGroups.Engine, !HasDetectedOfflineMode);
                Log.AssertWarning(LogGroups.Engine, onlineStatus != OnlineStatus.Unknown);
                isOfflineMode = onlineStatus != OnlineStatus.Online;
                HasDetectedOfflineMode = true;
                Log.Info(LogGroups.Engine, $"Online status: {onlineStatus}");
            }

            /// <summary>
            /// True between detection of a save left by an offline session and the first World
            /// frame, when Update clears the field. ClearWasOffline also clears it.
            /// </summary>
            public bool WasOffline()
            {
                return playerSaveWasOffline != null;
            }
            public bool WasOfflineSoloRun()
            {
                return playerSaveWasOffline != null && 
                       playerSaveWasOffline.Header.OfflineType == OfflineType.OfflineSoloRun;
            }

            /// <summary>
            /// Resets everything a save pass relies on: the coroutine, the open file, the entry,
            /// the frame marker, and a forced full refresh. Saving can then restart from scratch
            /// without reusing half-written state.
            /// </summary>
            public void StopSaving()
            {
                savingCoroutine.Stop();
                CloseWritingSaveFile();
                isSavingPlayerSaveEnabled = false;

                playerSaveEntry = null;
                refreshPlayerSaveModEvents = true;
                lastFrameSaved = -1;
            }

            /// <summary>
            /// Opens the in-progress file, truncating it if it exists. On failure it logs only when
            /// there is new data, so retries of the same dirty count stay quiet. It returns whether
            /// a stream is available.
            /// </summary>
            public bool OpenWritingSaveFile(string playerSaveFilePath, bool hasNewDataToWrite)
            {
                try
                {
                    Log.Assert(LogGroups.Engine, writeFileStream == null);
                    CloseWritingSaveFile();
                    // While a replay is playing, no real file is opened and the stream stays null.
                    if (!ReplayHelper.Replay.IsPlaying())
                    {
                        writeFileStream = System.IO.File.Open(playerSaveFilePath, FileMode.Create, FileAccess.Write);
                    }
                }
                catch
                {
                    if (hasNewDataToWrite)
                    {
                        Log.Error(LogGroups.Engine, 
                                  $"Failed to open player save file {Path.GetFileName(playerSaveFilePath)}");
                    }
                    CloseWritingSaveFile();
                }

                hasWriteFileStream = writeFileStream != null;
                // The result is passed by ref to the replay system, which records it or supplies
                // the recorded value. That keeps playback on the same branch as the original run.
                ReplayHelper.Replay.RecPlayOfflineModeOpenFileSuccess(ref hasWriteFileStream);
                return hasWriteFileStream;
            }

            /// <summary>
            /// Safe to call repeatedly. It leaves the stream null and the flag false, which the
            /// transition-out wait treats as "no write in progress".
            /// </summary>
            public void CloseWritingSaveFile()
            {
                writeFileStream?.Dispose();
                writeFileStream = null;
                hasWriteFileStream = false;
            }

            /// <summary>
            /// Renames a file inside the save folder. It returns true on success and false on any
            /// exception, logging a warning. Callers such as Part2 stop their pass when it returns
            /// false.
            /// </summary>
            public bool MoveSaveFile(
                string saveOldFileName, 
                string saveNewFileName, 
                bool expectSrcExists=true)
            {
                var saveDir = GetFullSaveDir();
                string srcFilePath = Path.Combine(saveDir, saveOldFileName);
                string destFilePath = Path.Combine(saveDir, saveNewFileName);
                string backupFilePath = Path.Combine(saveDir, latestPlayerSaveOldFileName);
                // With expectSrcExists false, a missing source simply returns false without
                // logging. ClearPlayerSave relies on this when no completed save exists yet.
                if (!expectSrcExists && !global::LansaLix.ReplaySystem.IO.File.Exists(srcFilePath))
                {
                    return false;
                }

                try
                {
                    // For some reason if a file already exists in the destination, then overwrite doesn't work.
                    // For some reason it fails giving the error message:
                    // System.IO.IOException: Could not create hard link/copy file
                    // This is true also for existing file streams opened with ShareDelete
                    // Instead, move the dest existing file to another location first, then move, then delete the backup.
                    if (!ReplayHelper.Replay.IsPlaying())
                    {
                        // When the destination exists, File.Replace swaps in the source and keeps
                        // the previous destination as PlayerSave_old.plr. Otherwise a plain move
                        // is enough.
                        if (System.IO.File.Exists(destFilePath))
                        {
                            // Send in a backup name just in case we can't delete it.
                            System.IO.File.Replace(srcFilePath, destFilePath, backupFilePath);
                        }
                        else
                        {
                            System.IO.File.Move(srcFilePath, destFilePath);
                        }
                    }
                    // Reached only on success. During playback it re-raises any exception recorded
                    // for this point, so playback enters the same catch block as the original run.
                    ReplayHelper.Replay.PlayException();
                    return true;
                }
                catch (Exception e)
                {
                    ReplayHelper.Replay.RecordException(e);
                    // This will occur if OpenWritingSaveFile failed to open the file stream.
                    Log.Warning(LogGroups.Engine, "Failed to replace player save file [DDI] " + e.Message);
                    return false;
                }
            }

            /// <summary>
            /// Returns false with 0 both when the key is not yet known, which logs an error, and
            /// when no count has been stored yet. Part2 treats either case as a starting count of
            /// 0.
            /// </summary>
            public bool TryGetOnlineSaveCount(out int onlineSaveCount)
            {
                if (string.IsNullOrEmpty(onlineSaveCountPlayerPrefKey))
                {
                    Log.Error(LogGroups.Engine, $"{nameof(onlineSaveCountPlayerPrefKey)} not set yet");
                    onlineSaveCount = 0;
                    return false;
                }
                if (!PlayerPrefs.HasKey(onlineSaveCountPlayerPrefKey))
                {
                    onlineSaveCount = 0;
                    return false;
                }

                onlineSaveCount = PlayerPrefs.GetInt(onlineSaveCountPlayerPrefKey);
                return true;
            }

            // Not a property to make it clear that it interacts with PlayerPrefs
            public void SetOnlineSaveCount(int onlineSaveCount)
            {
                // Stores the per-environment, per-player counter in PlayerPrefs, so it survives
                // restarts of the client.
                PlayerPrefs.SetInt(onlineSaveCountPlayerPrefKey, onlineSaveCount);
            }

            /// <summary>
            /// Discards the current save pipeline and renames the completed save to the deleted
            /// name. In offline mode it returns at once and leaves the file alone. Resetting both
            /// dirty counters to -1 makes the next controller's data count as new.
            /// </summary>
            public void ClearPlayerSave()
            {
                if (IsOfflineMode())
                {
                    return;
                }

                StopSaving();
                backendPlayerService = null;
                offlinePlayerSaveController = null;
                triedToWriteDirtyCount = -1;
                successfullyWroteDirtyCount = -1;
                LatestOnlineSessionCount = 0;

                // Replaces any earlier deleted file. A missing completed save is not treated as an
                // error here.
                MoveSaveFile(GetPlayerSaveCompletedFileName(), playerSaveDeletedFileName, expectSrcExists: false);
                ClearWasOffline();
            }

            /// <summary>
            /// Drops the detected offline save and the downloaded online save, together with the
            /// download flag. TryToDownloadAndBackupPlayerSave may then run again.
            /// </summary>
            public void ClearWasOffline()
            {
                successDownloadingOnlinePlayerSave = false;
                playerSaveWasOffline = null;
                playerSaveLastOnline = null;
            }

            /// <summary>
            /// Read-only view for other systems. Every mutator of State stays out of this
            /// interface.
            /// </summary>
            public interface IReadonly
            {
                bool IsOfflineMode();
                string GetPlayerSaveCompletedFilePath();
                string GetPlayerSaveBackupFilePath();
                bool WasOffline();
                bool WasOfflineSoloRun();
                PlayerSaveFile.IReadonly PlayerSaveWasOfflineRo { get; }
                byte[] PlayerSaveWasOfflineBytes { get; }
                bool TryGetOnlineSaveCount(out int onlineSaveCount);
                bool AllowOldPlayerSave { get; }
                OnlineStatus InternetConnectionAtStartup { get; }
                bool IsBackendOnline { get; }
                int LatestOnlineSessionCount { get; }
            }
        }

        /// <summary>
        /// Decides the online/offline mode once. The backend check runs through ThreadUtil with
        /// false passed alongside it, and its result is recorded or replayed. The system then
        /// subscribes to every event that feeds the save pipeline.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.offline.wasMockBackend = comps.clientConfig.IsMockBackend();

            var isBackendOnline = ThreadUtil.CallExternalLibFunc(() =>
            {
                return OfflineModeSystemHelper.IsBackendOnline(comps.environmentConfig.GetEnvironmentType());
            }, false);
            ReplayHelper.Replay.RecPlayIsBackendOnline(ref isBackendOnline);
            comps.offline.IsBackendOnline = isBackendOnline;
            comps.offline.IsPlayerPrefOffline = OfflineModeSystemHelper.IsPlayerPreferenceToStartInOfflineMode();
            comps.offline.InternetConnectionAtStartup = comps.platform.GetOnlineStatus();
            comps.offline.IsForcedOfflineByClientConfig = comps.clientConfig.IsForceOffline();

            var onlineStatus = comps.offline.InternetConnectionAtStartup;
            // Any one of these forces Offline whatever the platform reports. For example, with the
            // backend reachable, no preference and no forced config, the platform status is used
            // as is, and Unknown or Offline still ends up as offline mode.
            if (!comps.offline.IsBackendOnline || 
                comps.offline.IsPlayerPrefOffline ||
                comps.offline.IsForcedOfflineByClientConfig)
            {
                onlineStatus = OnlineStatus.Offline;
            }
            comps.offline.SetIsOffline(onlineStatus);
            Log.Info(LogGroups.Engine, $"IsBackendOnline: {comps.offline.IsBackendOnline}, " +
                                       $"IsPlayerPrefOffline: {comps.offline.IsPlayerPrefOffline}, " +
                                       $"InternetConnectionAtStartup: {comps.offline.InternetConnectionAtStartup}, " +
                                       $"IsForcedOfflineByClientConfig: {comps.offline.IsForcedOfflineByClientConfig}");
            // In offline mode the client config is switched over too, so code reading the config
            // agrees with this decision.
            if (comps.offline.IsOfflineMode())
            {
                comps.clientConfig.ChangeToOfflineMode();
            }
            // The same handler serves six event types. Each one only queues a copy of the event,
            // and the save coroutine applies the queue on its next pass. The remaining two
            // subscriptions handle file I/O failures and run connections directly.
            comps.offline.eventHandlers.Subscribe<EventOnPremiumCurrencyRefreshed>(
                    comps.events, (ev, wasNonInstantlyQueued, handlerComps) =>
                    {
                        HandlePlayerSaveModEvent(ev, handlerComps);
                    }, true);
            comps.offline.eventHandlers.Subscribe<EventOnCosmeticsOwnedUpdated>(
                    comps.events, (ev, wasNonInstantlyQueued, handlerComps) =>
                    {
                        HandlePlayerSaveModEvent(ev, handlerComps);
                    }, true);
            comps.offline.eventHandlers.Subscribe<EventOnPremiumPassesOwnedUpdated>(
                    comps.events, (ev, wasNonInstantlyQueued, handlerComps) =>
                    {
                        HandlePlayerSaveModEvent(ev, handlerComps);
                    }, true);
            comps.offline.eventHandlers.Subscribe<EventOnSaveGameAcknowledged>(
                    comps.events, (ev, wasNonInstantlyQueued, handlerComps) =>
                    {
                        HandlePlayerSaveModEvent(ev, handlerComps);
                    }, true);
            comps.offline.eventHandlers.Subscribe<EventOnRunEnd>(
                    comps.events, (ev, wasNonInstantlyQueued, handlerComps) =>
                    {
                        HandlePlayerSaveModEvent(ev, handlerComps);
                    }, true);
            comps.offline.eventHandlers.Subscribe<EventCharacterRename>(
                    comps.events, (ev, wasNonInstantlyQueued, handlerComps) =>
                    {
                        HandlePlayerSaveModEvent(ev, handlerComps);
                    }, true);
            comps.offline.eventHandlers.Subscribe<EventFileIoFailed>(
                    comps.events, HandleFailedToSaveOfflineProgress,
                    true);
            comps.offline.eventHandlers.Subscribe<EventOnRunConnected>(
                    comps.events, HandleEventOnRunConnected,
                    true);
        }

        /// <summary>
        /// Removes every handler registered in Initialize, through the same EventHandlers object.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
            comps.offline.eventHandlers.UnsubscribeAll(comps.events);
        }

        /// <summary>
        /// Starts both tasks without awaiting them. Each one registers a wait on the game-state
        /// transition before its first await, so the transition stays held until both have
        /// finished.
        /// </summary>
        public override void OnEnterState_InitTransitionOut(Components comps, bool transitionInFailed)
        {
            _ = DetectWasOffline(comps);
            _ = BackupOfflinePlayerSave(comps);
        }
        /// <summary>
        /// Holds the transition out of the world until the save coroutine stops or has no open
        /// file. When the wait ends, the callback stops saving in either case, abandoning any
        /// unfinished write.
        /// </summary>
        public override void OnEnterState_WorldTransitionOut(Components comps, bool transitionInFailed)
        {
            var offline = comps.offline;
            comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForPredicate("WritingPlayerSave", (_) =>
            {
                return !offline.savingCoroutine.IsRunning() || !offline.hasWriteFileStream;
            }, 2, doneCallback: (_, isTimeout, timeOutSecs) =>
            {
                // Give up if you can't save.
                offline.StopSaving();
            }));
        }

        /// <summary>
        /// Runs every frame. It records the player id, queues save events, reads session-count
        /// messages, and then either steps the save coroutine or shuts it down. Events are handled
        /// first so that the pass started this frame sees them.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            comps.offline.SetPlayerId(
                comps.playerAccount.PlayerId, 
                comps.environmentConfig.GetEnvironmentType(), 
                comps.offline.wasMockBackend);

            comps.offline.eventHandlers.HandleEvents(comps.events, comps, false);
            HandleServerMessages(comps);

            // The rules are evaluated again every frame, so leaving the world or losing the local
            // entity stops saving on the very next frame.
            comps.offline.isSavingPlayerSaveEnabled = ShouldEnableSavingPlayerSave(comps, gameState);

            if (comps.offline.isSavingPlayerSaveEnabled)
            {
                // The coroutine runs a single save pass and then ends. Restarting it here whenever
                // it is idle turns it into a loop: one pass per newer acknowledged server frame.
                if (!comps.offline.savingCoroutine.IsRunning())
                {
                    comps.offline.savingCoroutine.Start(
                        SavePlayerState(
                            comps.offline,
                            comps.worldClient,
                            comps.network,
                            comps.playerAccount,
                            comps.assetLibrary));
                }
                comps.offline.savingCoroutine.Update();
            }
            else
            {
                // Clears the queue as well, because the refresh flag set by StopSaving makes the
                // next pass read full state from the world anyway.
                comps.offline.StopSaving();
                comps.offline.queuedPlayerSaveModifyEvents.RemoveAllEvents();
            }

            // On the first World frame, the remembered offline save is dropped and a
            // premium-currency refresh is requested. Later frames skip this because the field is
            // then null.
            if (gameState == GameState.World && comps.offline.playerSaveWasOffline != null)
            {
                comps.offline.playerSaveWasOffline = null;
                comps.events.AddEvent(EventRefreshPremiumCurrency.Create());
            }

            // Lets the offline mock data controller retry a player-save write on every frame.
            if (comps.network.MockDataControllerClientOffline != null)
            {
                comps.network.MockDataControllerClientOffline.RetryWritingPlayerSaveFile();
            }
        }

        /// <summary>
        /// Saving is on only when no client-simulation replay is playing, the client is online, and
        /// the state is World with a valid local entity or WorldTransitionOut. In
        /// WorldTransitionOut the entity check is skipped, so a pending save can finish.
        /// </summary>
        private static bool ShouldEnableSavingPlayerSave(Components comps, GameState gameState)
        {
            if (ReplayHelper.Replay.IsPlayingClientSimulation())
            {
                return false;
            }
            if (comps.offline.IsOfflineMode())
            {
                return false;
            }

            if (gameState != GameState.World && gameState != GameState.WorldTransitionOut)
            {
                return false;
            }

            if (gameState == GameState.World)
            {
                if (comps.network.LocalEntityHandleInWorld.IsInvalid)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// One save pass. It waits for a new acknowledged frame, lazily builds the controller, the
        /// local service and the save entry, applies queued events, saves the character sheet, and
        /// then runs the file-writing part without blocking.
        /// </summary>
        private static IEnumerator SavePlayerState(
            State offline,
            WorldClient worldClient,
            NetworkSystem.State.IReadonly networkRo,
            IPlayerAccountSystemStateReadonly playerAccount,
            AssetLibrary assetLibrary)
        {
            // Polls once per step until the server has acknowledged a frame after the last saved
            // one while the local entity is valid. For example, with lastFrameSaved 40 and an
            // acknowledged frame of 40, it keeps waiting until the value reaches 41.
            while (true)
            {
                var latestSavedFromServer = worldClient.GetMostRecentServerWorldStateFrameAckByClient();
                if (latestSavedFromServer > 0 &&
                    latestSavedFromServer > offline.lastFrameSaved &&
                    networkRo.LocalEntityHandleInWorld.IsValid)
                {
                    break;
                }

                yield return null;
            }

            var worldStateRo = worldClient.GetWorldStateRo();
            // The acknowledged frame is read again rather than reused from the loop. The value
            // read here becomes the marker for the next pass.
            offline.lastFrameSaved = worldClient.GetMostRecentServerWorldStateFrameAckByClient();

            // The first pass builds the controller from the current world state. It sets the
            // success counter to the new DirtyCount, so this initial data is not written until the
            // controller's DirtyCount changes.
            if (offline.offlinePlayerSaveController == null)
            {
                var (playerDataWrapper, characterSheetWrapper) = CreateInitialPlayerSave(worldStateRo, networkRo, playerAccount, offline);
                offline.offlinePlayerSaveController = new MockDataControllerSavePlayerForOffline(
                        new PlayerSaveFile(
                            new PlayerSaveFileHeader(
                                playerAccount.PlayerId, 
                                playerAccount.CurrentCharacterId, 
                                OfflineType.None, 
                                default, 
                                default, 
                                default),
                            playerDataWrapper, 
                            characterSheetWrapper, 
                            new OfflineProgressReport()), 
                        assetLibrary);
                offline.successfullyWroteDirtyCount = offline.offlinePlayerSaveController.DirtyCount;
            }

            // The listener and the request share the same ports object and the value 1. This wires
            // BackendPlayerService to the listener holding the controller, so character-sheet
            // saves reach the controller inside this process.
            if (offline.backendPlayerService == null)
            {
                var httpListenerPorts = new MockNetworkPorts();
                var httpListenerLocal = new HttpListenerLocal(httpListenerPorts);
                httpListenerLocal.Start(1);
                httpListenerLocal.AddController(offline.offlinePlayerSaveController);
                offline.backendPlayerService = new BackendPlayerService(new LocalHttpRequest(httpListenerPorts, 1));
            }

            // Hashes start empty and are cleared for every save component before the entry is
            // built for the current player, character and entity.
            if (offline.playerSaveEntry == null)
            {
                var playerSaveHashes = PlayerSaveHashes.CreateEmpty(networkRo.LocalEntityHandleInWorld);
                playerSaveHashes.ClearSaveHashes(SaveComponentHelper.saveComponentsAll);
                offline.playerSaveEntry = new PlayerSaveEntry(playerAccount.PlayerId, playerAccount.CurrentCharacterId,
                    playerSaveHashes);
            }

            // The entry belongs to a single entity. StopSaving nulls it, so a new local entity
            // gets a new entry on the next pass.
            Log.Assert(LogGroups.Engine, offline.playerSaveEntry.UnitEntHandle == networkRo.LocalEntityHandleInWorld);

            // Queued events must be folded into the controller before the character sheet is saved
            // and the file is serialized.
            ApplyPlayerSaveModEvents(worldStateRo, offline, networkRo);
            
            var saveCharacterSheetCoroutine = CreatePlayerSaveDataHelper.SaveCharacterSheet(
                offline.playerSaveEntry,
                offline.backendPlayerService,
                worldStateRo,
                assetLibrary);
            // Suspends this coroutine until the character-sheet task has finished.
            yield return new UnityTime.WaitForTaskDone(saveCharacterSheetCoroutine);

            // Passes false for blocking, so serialization runs on a worker thread while this
            // coroutine polls each step.
            yield return SavePlayerState_Part2(false, offline);
        }

        /// <summary>
        /// Synchronous save from given player data and character sheet. It throws away the current
        /// pipeline and completed file, builds a new controller with an offline type taken from the
        /// network mode, and pumps the writing part to completion before returning.
        /// </summary>
        public static void SavePlayerState(
            PlayerDataWrapper playerData, 
            CharacterSheetWrapper characterSheet, 
            NetworkSystem.State.IReadonly networkRo,
            State offline, 
            AssetLibrary assetLibrary)
        {
            if (offline.IsOfflineMode())
            {
                // We don't need to update the player save because we don't save in offline mode now.
                return;
            }

            // This also resets both dirty counters to -1, so the new controller's data is treated
            // as new and gets written.
            offline.ClearPlayerSave();
            
            var offlineType = networkRo.CurrentNetworkMode == NetworkMode.OfflineSoloRun
                    ? OfflineType.OfflineSoloRun
                    : OfflineType.None;
            offline.offlinePlayerSaveController = new MockDataControllerSavePlayerForOffline(
                new PlayerSaveFile(
                    new PlayerSaveFileHeader(
                        characterSheet.playerId,
                        characterSheet.characterId,
                        offlineType,
                        0,
                        default,
                        0),
                    playerData,
                    characterSheet,
                    new OfflineProgressReport()),
                assetLibrary);
            // Stepping in a tight loop finishes the whole write inside this call. Blocking
            // serialization has already set its done flag by then, so the polling loop in Part2
            // ends at once.
            offline.savingCoroutine.Start(SavePlayerState_Part2(true, offline));
            while (offline.savingCoroutine.IsRunning())
            {
                offline.savingCoroutine.Update();
            }
        }

        /// <summary>
        /// Writes the controller's save file to disk when its DirtyCount differs from the last
        /// successful write. It gives up quietly on any failure, leaving the success counter
        /// unchanged so a later pass tries again.
        /// </summary>
        private static IEnumerator SavePlayerState_Part2(bool blocking, State offline)
        {
            Log.Assert(LogGroups.Engine, offline.offlinePlayerSaveController != null);
            if (offline.offlinePlayerSaveController == null)
            {
                yield break;
            }

            // Nothing has changed since the last completed write, so the file on disk is already
            // current.
            if (offline.offlinePlayerSaveController.DirtyCount == offline.successfullyWroteDirtyCount)
            {
                yield break;
            }

            // The pass is "new" only when this dirty count has not been attempted before. Retries
            // of a failed write skip the counter bump and suppress error logs.
            var hasNewDataToWrite = offline.triedToWriteDirtyCount != offline.offlinePlayerSaveController.DirtyCount;
            offline.triedToWriteDirtyCount = offline.offlinePlayerSaveController.DirtyCount;

            if (hasNewDataToWrite)
            {
                if (!offline.TryGetOnlineSaveCount(out var onlineSaveCount))
                {
                    onlineSaveCount = 0;
                }

                // Each new dirty count increments the persisted counter once and stamps it into
                // the header with the current UTC time. For example, no stored count gives 1, and
                // a stored 5 gives 6.
                onlineSaveCount++;
                offline.SetOnlineSaveCount(onlineSaveCount);
                var saveTime = SystemTime.DateTime.UtcNow;
                offline.offlinePlayerSaveController.PlayerSaveFile.Header.SetOnlineSaveCount(onlineSaveCount, saveTime);
            }

            // This is either a synchronous wait or a background task. In both cases the loop below
            // watches isSerializationDone before the stream is read.
            SerializePlayerSaveInThread(blocking, offline);
            while (!offline.isSerializationDone)
            {
                yield return null;
            }

            // Serialization failed, so no file is opened, and the dirty count stays unwritten for
            // the next pass.
            if (!string.IsNullOrEmpty(offline.serializationError))
            {
                if (hasNewDataToWrite)
                {
                    Log.Error(LogGroups.Save,
                        "Failed to serialize PlayerSaveFile: " + offline.serializationError);
                }
                yield break;
            }

            var saveDir = GetFullSaveDir();
            try
            {
                if (!global::LansaLix.ReplaySystem.IO.Directory.Exists(saveDir))
                {
                    global::LansaLix.ReplaySystem.IO.Directory.CreateDirectory(saveDir);
                }
            }
            catch (Exception e)
            {
                if (hasNewDataToWrite)
                {
                    Log.Error(LogGroups.Save, $"Failed to create directory: {e}");
                }
                yield break;
            }

            // Writes to the "_creating" name first, so a crash mid-write cannot corrupt the
            // completed file.
            var playerSaveFileName = offline.GetPlayerSaveInProgressFileName();
            var playerSaveFilePath = Path.Combine(saveDir, playerSaveFileName);

            if (!offline.OpenWritingSaveFile(playerSaveFilePath, hasNewDataToWrite))
            {
                yield break;
            }

            // Rewinds the buffer and copies one chunk per step. The stream is null during
            // playback, but reading still happens, so the number of steps matches the recording. A
            // 10,240-byte save takes ten steps, and the eleventh read returns 0.
            offline.memoryStream.Position = 0;
            while (true)
            {
                // For rec play simulation
                var count = offline.memoryStream.Read(offline.writeFileBuffer, 0, offline.writeFileBuffer.Length);
                if (count == 0)
                {
                    break;
                }
                offline.writeFileStream?.Write(offline.writeFileBuffer, 0, count);
                yield return null;
            }
            offline.writeFileStream?.Flush();

            // The file must be closed before it can be renamed.
            offline.CloseWritingSaveFile();

            // If the move fails, the completed file keeps its old content and the success counter
            // is not advanced.
            if (!offline.MoveSaveFile(playerSaveFileName, offline.GetPlayerSaveCompletedFileName()))
            {
                yield break;
            }

            // The controller's data is now fully on disk as the completed save.
            offline.successfullyWroteDirtyCount = offline.offlinePlayerSaveController.DirtyCount;
        }

        /// <summary>
        /// Builds the first player data and character sheet from the world. Ids that cannot be
        /// found become empty arrays. The sheet's arrays are copies made with ToArray, separate
        /// from the player data's arrays.
        /// </summary>
        private static (PlayerDataWrapper, CharacterSheetWrapper) CreateInitialPlayerSave(
            WorldState.IReadonly worldStateRo,
            NetworkSystem.State.IReadonly networkRo,
            IPlayerAccountSystemStateReadonly playerAccountRo,
            State.IReadonly offlineRo)
        {
            var playerDataWrapper = new PlayerDataWrapper
            {
                premiumCurrency = networkRo.PremiumCurrency,
                onlineSessionCount = offlineRo.LatestOnlineSessionCount,
                cosmeticItemIds = GetCosmeticItemIdsFromWorld(networkRo.LocalEntityHandle, worldStateRo),
                battlePassItemIds = GetBattlePassItemIdsFromWorld(networkRo.LocalEntityHandle, worldStateRo)
            };
            // The display name comes from the unit combat database and is stored as JSON through
            // CharacterIdentityWrapper.
            var playerName = worldStateRo.GetUnitCombatDBRo().GetDisplayName(networkRo.LocalEntityHandle);
            var characterIdentityJson = JsonSerializerShared.Serialize(new CharacterIdentityWrapper(
                3,
                playerName));
            var characterSheetWrapper = new CharacterSheetWrapper
            {
                playerId = playerAccountRo.PlayerId,
                characterId = playerAccountRo.CurrentCharacterId,
                characterIdentityJson = characterIdentityJson,
                cosmeticItemIds = playerDataWrapper.cosmeticItemIds.ToArray(),
                battlePassItemIds = playerDataWrapper.battlePassItemIds.ToArray()
            };
            return (playerDataWrapper, characterSheetWrapper);
        }

        /// <summary>
        /// Before the controller exists, events are dropped. The first pass reads this state
        /// directly from the world, so nothing is lost. Copies are queued because the queue
        /// outlives the current event dispatch.
        /// </summary>
        private static void HandlePlayerSaveModEvent(Event ev, Components comps)
        {
            if (comps.offline.offlinePlayerSaveController != null)
            {
                comps.offline.queuedPlayerSaveModifyEvents.AddEvent(ev.CreateCopy());
            }
        }

        /// <summary>
        /// Turns queued events into controller updates. Refresh events only set flags, so several
        /// events of one kind cause a single read from the world, while save-game ids are applied
        /// one by one in queue order.
        /// </summary>
        private static void ApplyPlayerSaveModEvents(WorldState.IReadonly worldStateRo, State offline, NetworkSystem.State.IReadonly networkRo)
        {
            if (offline.offlinePlayerSaveController != null)
            {
                var refreshPremiumCurrency = false;
                var refreshCosmetics = false;
                var refreshBattlePasses = false;
                var refreshCharacterName = false;
                for (var i = 0; i < offline.queuedPlayerSaveModifyEvents.GetNumEvents(); i++)
                {
                    var ev = offline.queuedPlayerSaveModifyEvents[i];
                    // Cosmetics, battle-pass and rename events count only for the local player's
                    // entity. Events for other entities are ignored.
                    switch (ev)
                    {
                        case EventOnPremiumCurrencyRefreshed:
                            refreshPremiumCurrency = true;
                            break;
                        case EventOnCosmeticsOwnedUpdated e:
                            if (e.WorldStateChange.EntityHandle == networkRo.LocalEntityHandle)
                            {
                                refreshCosmetics = true;
                            }
                            break;
                        case EventOnPremiumPassesOwnedUpdated e:
                            if (e.WorldStateChange.EntityHandle == networkRo.LocalEntityHandle)
                            {
                                refreshBattlePasses = true;
                            }
                            break;
                        // The id from the last acknowledgement wins. A later run end in the same
                        // batch resets it to 0.
                        case EventOnSaveGameAcknowledged e:
                            offline.offlinePlayerSaveController.SetSaveGameId(e.SaveGameId);
                            break;
                        case EventOnRunEnd:
                            offline.offlinePlayerSaveController.SetSaveGameId(0);
                            break;
                        case EventCharacterRename e:
                            if (e.WorldStateChange.unitEntityHandle == networkRo.LocalEntityHandle)
                            {
                                refreshCharacterName = true;
                            }
                            break;
                        default:
                            Log.Error(LogGroups.Engine, "Unexpected event type: " + ev.GetType().Name);
                            break;
                    }
                }

                // The forced refresh after a restart applies to all four categories below.
                if (refreshPremiumCurrency || offline.refreshPlayerSaveModEvents)
                {
                    offline.offlinePlayerSaveController.SetPremiumCurrency(networkRo.PremiumCurrency);
                }
                if (refreshCosmetics || offline.refreshPlayerSaveModEvents)
                {
                    // expectToFind is false here, so a missing inventory entry skips the update
                    // without logging an error.
                    if (TryGetCosmeticItemIdsFromWorld(networkRo.LocalEntityHandle, worldStateRo, out var cosmeticItems, expectToFind: false))
                    {
                        offline.offlinePlayerSaveController.SetCosmeticItemIds(cosmeticItems);
                    }
                }
                if (refreshBattlePasses || offline.refreshPlayerSaveModEvents)
                {
                    if (TryGetBattlePassItemIdsFromWorld(networkRo.LocalEntityHandle, worldStateRo, out var battlePassItems, expectToFind: false))
                    {
                        offline.offlinePlayerSaveController.SetBattlePassItemIds(battlePassItems);
                    }
                }
                if (refreshCharacterName || offline.refreshPlayerSaveModEvents)
                {
                    if (worldStateRo.GetUnitCombatDBRo().GetHasEntity(networkRo.LocalEntityHandle))
                    {
                        offline.offlinePlayerSaveController.SetCharacterName(worldStateRo.GetUnitCombatDBRo().GetDisplayName(networkRo.LocalEntityHandle));
                    }
                }
                // Cleared once, after all four categories have had their chance.
                offline.refreshPlayerSaveModEvents = false;

                // A count of 0 is treated as "not received yet" and does not overwrite the
                // controller's value.
                if (offline.LatestOnlineSessionCount != 0)
                {
                    offline.offlinePlayerSaveController.SetOnlineSessionCount(offline.LatestOnlineSessionCount);
                }

                // The offline type is set on every pass, so a save written during an offline solo
                // run is marked as such.
                var offlineType = networkRo.CurrentNetworkMode == NetworkMode.OfflineSoloRun
                    ? OfflineType.OfflineSoloRun
                    : OfflineType.None;
                offline.offlinePlayerSaveController.SetOfflineType(offlineType);
                
            }
            // The queue is emptied even when there is no controller, so events never pile up.
            offline.queuedPlayerSaveModifyEvents.RemoveAllEvents();
        }

        /// <summary>
        /// Never null. Returns an empty array, after logging an error, when the entity has no
        /// inventory entry.
        /// </summary>
        private static string[] GetCosmeticItemIdsFromWorld(EntityHandle localPlayerEntHandle, WorldState.IReadonly worldStateRo)
        {
            return TryGetCosmeticItemIdsFromWorld(localPlayerEntHandle, worldStateRo, out var cosmeticItemIds, expectToFind:true) ? cosmeticItemIds : Array.Empty<string>();
        }

        /// <summary>
        /// Reads cosmetics owned from the inventory database. On a miss it returns false with an
        /// empty array and logs only when expectToFind is true.
        /// </summary>
        private static bool TryGetCosmeticItemIdsFromWorld(EntityHandle localPlayerEntHandle, WorldState.IReadonly worldStateRo, out string[] cosmeticItemsIds, bool expectToFind = true)
        {
            if (worldStateRo.GetInventoryDBRo().GetHasEntity(localPlayerEntHandle))
            {
                cosmeticItemsIds = worldStateRo.GetInventoryDBRo().GetCosmeticsOwned(localPlayerEntHandle).ToArray();
                return true;
            }
            
            if (expectToFind)
            {
                Log.Error(LogGroups.Engine, $"TryGetCosmeticItemIdsFromWorld failed to find {nameof(EntityHandle)} [DDI] {localPlayerEntHandle}");
            }

            cosmeticItemsIds = Array.Empty<string>();
            return false;
        }
        
        /// <summary>
        /// Never null. Returns an empty array, after logging an error, when the entity has no
        /// season entry.
        /// </summary>
        private static string[] GetBattlePassItemIdsFromWorld(EntityHandle localPlayerEntHandle, WorldState.IReadonly worldStateRo)
        {
            return TryGetBattlePassItemIdsFromWorld(localPlayerEntHandle, worldStateRo, out var battlePassItemIds, expectToFind:true) ? battlePassItemIds : Array.Empty<string>();
        }

        /// <summary>
        /// Same pattern as the cosmetics lookup, reading owned premium-pass ids from the season
        /// database.
        /// </summary>
        private static bool TryGetBattlePassItemIdsFromWorld(EntityHandle localPlayerEntHandle, WorldState.IReadonly worldStateRo, out string[] battlePassItemIds, bool expectToFind = true)
        {
            if (worldStateRo.GetSeasonDBRo().GetHasEntity(localPlayerEntHandle))
            {
                battlePassItemIds = worldStateRo.GetSeasonDBRo().GetPremiumPassesOwnedGuids(localPlayerEntHandle).ToArray();
                return true;
            }
            
            if (expectToFind)
            {
                Log.Error(LogGroups.Engine, $"TryGetBattlePassItemIdsFromWorld failed to find {nameof(EntityHandle)} [DDI] {localPlayerEntHandle}");
            }

            battlePassItemIds = Array.Empty<string>();
            return false;
        }

        /// <summary>
        /// Serializes the controller's save file into the shared memory stream. It resets the
        /// stream first and reports through isSerializationDone and serializationError, because
        /// callers poll those fields instead of awaiting this method.
        /// </summary>
        private static async void SerializePlayerSaveInThread(bool blocking, State offline)
        {
            offline.isSerializationDone = false;

            offline.memoryStream.Position = 0;
            offline.memoryStream.SetLength(0);

            var playerSaveFile = offline.offlinePlayerSaveController.PlayerSaveFile;
            // Any exception inside the worker becomes its message string, so the caller only
            // checks whether the string is empty.
            var serializeTask = System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    playerSaveFile.Serialize(offline.binaryWriter);
                    return "";
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            });

            // The blocking path has no await, so the whole method completes before returning. The
            // other path sets the done flag later, from the awaited continuation.
            if (blocking)
            {
                offline.serializationError = TaskUtil.WaitForResult(serializeTask);
            }
            else
            {
                offline.serializationError = await serializeTask.RecPlayAwait(5000);
            }

            offline.isSerializationDone = true;
        }

        /// <summary>
        /// Registers a transition wait tied to a local flag and sets the flag only after detection,
        /// so the init transition cannot finish early.
        /// </summary>
        private static async Task DetectWasOffline(Components comps)
        {
            var detectDone = false;
            comps.gameFsm.prolongingGameStateTransition.AddWait(
                new WaitForPredicate(
                    "DetectWasOffline",
                    _ => detectDone));

            await DetectWasOfflineImpl(comps).RecPlayAwait(5000);
            detectDone = true;
        }

        /// <summary>
        /// Looks for a completed save written outside plain online play. If one exists while
        /// online, it is kept, deserialized, and backed up with a timestamp, and the matching
        /// online save is then downloaded.
        /// </summary>
        private static async Task DetectWasOfflineImpl(Components comps)
        {
            var offline = comps.offline;
            var network = comps.network;
            offline.ClearWasOffline();
            // A missing or unreadable completed file means there is nothing to recover.
            if (!OfflineModeSystemHelper.TryGetCompletedPlayerSaveFile(offline, out var playerSaveWasOffline, out var playerSaveBytes))
            {
                return;
            }
            if (offline.IsOfflineMode())
            {
                return;
            }

            // A header of None means the last save came from online play and holds nothing that
            // needs reconciling.
            if (playerSaveWasOffline.Header.OfflineType == OfflineType.None)
            {
                return;
            }

            offline.playerSaveWasOffline = playerSaveWasOffline;
            Log.Assert(LogGroups.Engine, offline.playerSaveWasOffline != null);
            offline.playerSaveWasOffline?.DeserializeDetails();
            offline.playerSaveWasOfflineBytes = playerSaveBytes;
            if (offline.playerSaveWasOffline != null)
            {
                // The session count stored in the offline save is used until the server sends a
                // newer one.
                offline.LatestOnlineSessionCount = offline.playerSaveWasOffline.PlayerDataRo.GetOnlineSessionCount();
            }

            // Cycle through the 20 most recent offline backups, like a circular log.
            if (offline.playerSaveWasOffline != null)
            {
                // Backups go to a per-player folder, backup-offline/<playerIdForFileName>.
                var playerSaveFilePath = Path.Combine(GetFullSaveDir(), State.backupOfflineDir, offline.playerIdForFileName);
                if (!global::LansaLix.ReplaySystem.IO.Directory.Exists(playerSaveFilePath))
                {
                    global::LansaLix.ReplaySystem.IO.Directory.CreateDirectory(playerSaveFilePath);
                }

                if (!ReplayHelper.Replay.IsPlaying())
                {
                    // During playback the real folder is not trimmed. The write below still goes
                    // through the helper.
                    CoreUtilShared.DeleteExcessFilesInDir(
                        dirPath: playerSaveFilePath,
                        fileTypes: "*.plr",
                        maxNumFiles: State.maxNumBackupFiles - 1);
                }
                // The file name carries a local timestamp of the form yyyy-MM-dd-HH-mm-ss, so
                // backups sort by time and do not overwrite each other.
                OfflineModeSystemHelper.WritePlayerSaveToFile(
                    Path.Combine(playerSaveFilePath, string.Format(State.playerSaveBackupOfflineFileName, SystemTime.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"))),
                    offline.playerSaveWasOffline);
            }

            await TryToDownloadAndBackupPlayerSave(offline, network).RecPlayAwait(5000);
        }

        /// <summary>
        /// Downloads the online save for the player named in the offline save's header and keeps a
        /// timestamped copy under backup-online. It refuses to run without an offline save, or once
        /// a download has already succeeded or produced a save.
        /// </summary>
        public static async Task TryToDownloadAndBackupPlayerSave(State offline, NetworkSystem.State network)
        {
            if (!offline.WasOffline() || 
                offline.successDownloadingOnlinePlayerSave || 
                offline.playerSaveLastOnline != null)
            {
                Log.Error(
                    LogGroups.Engine,
                    "TryToDownloadAndBackupPlayerSave: Invalid state for calling this fn: [DDI] " +
                    $"wasOffline {offline.WasOffline()}, successDownloading {offline.successDownloadingOnlinePlayerSave}, " +
                    $"has playerSave {offline.playerSaveLastOnline != null}");
                return;
            }

            (offline.successDownloadingOnlinePlayerSave, offline.playerSaveLastOnline) = 
                    await DetectWasOfflineImpl_DownloadPlayerSave(
                        offline.playerSaveWasOffline.Header.PlayerId,
                        network).RecPlayAwait(5000);

            // A successful download without a character sheet leaves this null, so no online
            // backup is written.
            if (offline.playerSaveLastOnline != null)
            {
                var playerSaveFilePath = Path.Combine(GetFullSaveDir(), State.backupOnlineDir, offline.playerIdForFileName);
                if (!global::LansaLix.ReplaySystem.IO.Directory.Exists(playerSaveFilePath))
                {
                    global::LansaLix.ReplaySystem.IO.Directory.CreateDirectory(playerSaveFilePath);
                }

                if (!ReplayHelper.Replay.IsPlaying())
                {
                    // Trims the online backup folder the same way as the offline one, again
                    // skipping the trim during playback.
                    CoreUtilShared.DeleteExcessFilesInDir(
                        dirPath: playerSaveFilePath,
                        fileTypes: "*.plr",
                        maxNumFiles: State.maxNumBackupFiles - 1);
                }
                OfflineModeSystemHelper.WritePlayerSaveToFile(
                    Path.Combine(playerSaveFilePath, string.Format(State.playerSaveBackupOnlineFileName, SystemTime.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"))),
                    offline.playerSaveLastOnline);
            }
        }

        /// <summary>
        /// Turns the download result into a PlayerSaveFile with OfflineType None. If the download
        /// fails or has no character sheet, it returns the success flag with a null file. For
        /// example, a success with no sheet gives (true, null).
        /// </summary>
        private static async Task<(bool, PlayerSaveFile)> DetectWasOfflineImpl_DownloadPlayerSave(string playerId, NetworkSystem.State network)
        {
            var (success, _, playerData, crs) = await NetworkSystemHelper.DownloadPlayerSave(playerId, null, network, State.maxTimeWaitForAuthenticationSecs)
                    .RecPlayAwait(5000);
            if (!success || crs == null)
            {
                return (success, null);
            }
            var playerSaveFile = new PlayerSaveFile(
                new PlayerSaveFileHeader(
                    playerId,
                    crs.characterId,
                    OfflineType.None,
                    default,
                    default,
                    default),
                playerData,
                crs,
                new OfflineProgressReport());
            return (true, playerSaveFile);
        }

        /// <summary>
        /// Same holding pattern as DetectWasOffline. The init transition waits until the offline
        /// backup attempt has finished.
        /// </summary>
        private static async Task BackupOfflinePlayerSave(Components comps)
        {
            var detectDone = false;
            comps.gameFsm.prolongingGameStateTransition.AddWait(
                new WaitForPredicate(
                    "BackupOfflinePlayerSave",
                    _ => detectDone));

            await BackupOfflinePlayerSaveImpl(comps).RecPlayAwait(5000);
            detectDone = true;
        }

        /// <summary>
        /// Offline only. It reads the completed save through the save-data file system and copies
        /// it to the single per-player backup path, logging success or failure.
        /// </summary>
        private static async Task BackupOfflinePlayerSaveImpl(Components comps)
        {
            var offline = comps.offline;
            var fileSystem = comps.fileSystem;
            // Note: we don't backup the online progress here.
            if (!offline.IsOfflineMode())
            {
                return;
            }

            // Reading is asynchronous through the file system abstraction, unlike the synchronous
            // read in DetectWasOfflineImpl.
            var (success, playerSaveFile, _) = 
                    await OfflineModeSystemHelper.TryGetCompletedPlayerSaveFileAsync(offline, fileSystem).RecPlayAwait(5000);

            if (!success)
            {
                return;
            }

            try
            {
                // A failure to create the backup folder stops the backup before any write is
                // attempted.
                var backupSaveDir = GetFullSaveBackupDir();
                if (!await fileSystem.DirectoryExists(backupSaveDir).RecPlayAwait(5000))
                {
                    await fileSystem.DirectoryCreate(backupSaveDir).RecPlayAwait(5000);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogGroups.Save, $"Failed to create directory: {e}");
                return;
            }

            // The backup path is fixed per player rather than timestamped, so each offline start
            // writes to the same file.
            if (await OfflineModeSystemHelper.WritePlayerSaveToFileAsync(offline.GetPlayerSaveBackupFilePath(), playerSaveFile, fileSystem)
                                             .RecPlayAwait(5000))
            {
                Log.Info(LogGroups.Engine, "Saved backup of plr file to " + offline.GetPlayerSaveBackupFilePath());
            }
            else
            {
                Log.Warning(LogGroups.Engine, "Failed to save backup of plr file to " + offline.GetPlayerSaveBackupFilePath());
            }
        }

        /// <summary>
        /// Any number of file I/O failures opens the error dialog only once.
        /// </summary>
        private static void HandleFailedToSaveOfflineProgress(EventFileIoFailed ev, bool wasQueued, Components comps)
        {
            if (!comps.offline.displayedOfflineSaveFailure)
            {
                comps.offline.displayedOfflineSaveFailure = true;
                comps.events.AddEvent(
                    EventScreenOpen.Create(ScreenName.ErrorDialog,
                        new SimpleDialogScreenVisual.OpenParams(DialogType.Network_OfflineCannotSave)));
            }
        }

        /// <summary>
        /// Passes run-connected events to the offline mock data controller when one exists.
        /// </summary>
        private static void HandleEventOnRunConnected(EventOnRunConnected ev, bool wasQueued, Components comps)
        {
            if (comps.network.MockDataControllerClientOffline != null)
            {
                comps.network.MockDataControllerClientOffline.AddProgressReportEntry(ev);
            }
        }

        /// <summary>
        /// Drains every pending session-count message each frame. The loop ends when a check
        /// returns null, which also happens when there is no network manager. Only messages whose
        /// player id matches the signed-in id, ignoring case, update the count.
        /// </summary>
        private static void HandleServerMessages(Components comps)
        {
            for (;;)
            {
                var serverMessageOnlineSessionCount = comps.network.NetworkManager?.CheckForServerMessage<ServerMessageOnlineSessionCount>(
                    FbServerMessageType.FbServerMessageOnlineSessionCount);
                if (serverMessageOnlineSessionCount == null)
                {
                    break;
                }

                if (string.IsNullOrEmpty(serverMessageOnlineSessionCount.GetPlayerId()))
                {
                    Log.Warning(LogGroups.Networking, "OfflineModeSystem: ServerMessageOnlineSessionCount playerId empty");
                }
                else if (string.IsNullOrEmpty(comps.playerAccount.PlayerId))
                {
                    Log.Warning(LogGroups.Networking, "OfflineModeSystem: comps.playerAccount.PlayerId empty");
                }
                else if (!serverMessageOnlineSessionCount.GetPlayerId().Equals(comps.playerAccount.PlayerId, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Warning(LogGroups.Networking, "OfflineModeSystem: ServerMessageOnlineSessionCount playerId doesn't match comps.playerAccount.PlayerId");
                }
                else
                {
                    // Later matching messages in the same frame overwrite earlier ones, so the
                    // last one wins.
                    comps.offline.LatestOnlineSessionCount = serverMessageOnlineSessionCount.GetSessionCount();
                }
            }
        }

        /// <summary>
        /// Resolves to an absolute path under Unity's persistent data folder. Every save, temp file
        /// and rotating backup folder hangs off this root.
        /// </summary>
        public static string GetFullSaveDir()
        {
            return Path.GetFullPath(
                Path.Combine(Application.persistentDataPath, State.latestPlayerSaveDir)
            );
        }

        /// <summary>
        /// Absolute path of the folder that holds the single per-player backup written by
        /// BackupOfflinePlayerSaveImpl.
        /// </summary>
        public static string GetFullSaveBackupDir()
        {
            return Path.GetFullPath(
                Path.Combine(Application.persistentDataPath, State.backupPlayerSaveDir)
            );
        }
    }
}
