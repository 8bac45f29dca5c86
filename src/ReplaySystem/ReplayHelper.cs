using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace LansaLix.ReplaySystem
{
    public static class ReplayHelper
    {
        // good rule of thumb: keep recording size under 100MB for upload-ability
        public const int MaxRecordingSizeServer = 30 * 1024 * 1024;
        public const int MaxRecordingSizeClient = 300 * 1024 * 1024;

        // number of replay files that persist on a replay-enabled machine, excluding uploaded cloud replays 
        public const int MaxNumReplayFiles = 20;

        public const string ReplayDirWindows = @"%AppData%\..\LocalLow\LansaLix\Inkbound\replay";

        public const string PlayCmdLineArg = "-play";
        public const string SkipIdleCmdLineArg = "-skipIdle";
        public const string SimulationIndexCmdLineArg = "-playSimulationIndex";

        private static Replay replay;
        public static Replay Replay
        {
            get
            {
                if (replay == null)
                {
                    replay = new Replay();
                    // If there are any command line args that instruct to start recording or playback...
                    CommandLineArgs cmdLineArgs = CommandLineArgs.GetRuntimeArgs(false);
                    if (ShouldStartReplayImmediately(cmdLineArgs))
                    {
                        StartReplay(cmdLineArgs);
                    }
                }

                return replay;
            }
        }

        // Call once at the start of game on each application instance.
        // There are two major modes of operation: Recording and Playback. Recording is the default.
        private static void StartReplay(CommandLineArgs cmdLineArgs)
        {
            if (Replay.GetMode() != Replay.Mode.Off)
            {
                return;
            }

            // one of the command line args signals to start playing back a replay
            if (cmdLineArgs.HasArg(PlayCmdLineArg))
            {
                string replayFilePath = GetReplayFileToPlay(cmdLineArgs);
                int clientSimIndex = cmdLineArgs.GetArgInt(SimulationIndexCmdLineArg, 0);
                bool skipIdle = cmdLineArgs.HasArg(SkipIdleCmdLineArg);
                ReplayAppType appType = GetAppType(cmdLineArgs);
                Replay.ClientReplayType clientReplayType = ReplayAppTypeUtil.IsClient(appType) ? (cmdLineArgs.HasArg(SimulationIndexCmdLineArg) ? Replay.ClientReplayType.ConstantInputSim : Replay.ClientReplayType.Playback) : Replay.ClientReplayType.None;
                Replay.StartPlaying(replayFilePath, clientReplayType, clientSimIndex, skipIdle, false, false, IsReplayCompressed(replayFilePath), false, null);
            }
            // otherwise, start recording the current game session
            else
            {
                ReplayAppType appType = GetAppType(cmdLineArgs);
                if (ReplayAppTypeUtil.DoesSupportReplay(appType))
                {
                    string replayFilePostfix = GetReplayFilePostfix(appType, cmdLineArgs);
                    string replayName = CreateReplayFilename(appType, replayFilePostfix);
                    string replayPath = Path.Combine(GetReplayDir(appType), replayName);
                    ReplayHeader header = new ReplayHeader(2, appType);
                    int maxRecordingSize = ReplayAppTypeUtil.IsServer(appType) ? MaxRecordingSizeServer : MaxRecordingSizeClient;
                    Replay.StartRecording(replayPath, header, maxRecordingSize);
                    DeleteExcessReplays(appType, ReplayAppTypeUtil.IsClient(appType));
                }
            }
        }

        private static bool ShouldStartReplayImmediately(CommandLineArgs cmdLineArgs)
        {
            ReplayAppType appType = GetAppType(cmdLineArgs);
            if (!ReplayAppTypeUtil.DoesSupportReplay(appType))
            {
                return false;
            }
            if (appType == ReplayAppType.EditorClient
                && !EditorPlayMode.IsPlaying) // for the Unity Editor, only start replay when we first enter play mode (avoid starting replay when in edit mode)
            {
                return false;
            }
            return true;
        }

        private static ReplayAppType GetAppType(CommandLineArgs cmdLineArgs)
        {
            bool isLinuxPlatform = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
            bool isServerBuild = false;
            bool isCloudServerBuild = false;
            bool isClientReplayDisabled = false;
            bool isServerReplayDisabled = false;
            bool isEditor = false;
            bool isSteam = false;
            bool isHeadless = false;
#if UNITY_SERVER
            isServerBuild = true;
#endif
#if UNITY_EDITOR
            isEditor = true;
#endif
#if STEAMWORKS_WIN || STEAMWORKS_LIN_OSX
            isSteam = true;
#endif
#if HEADLESS_BUILD
            isHeadless = true;
#endif

            if (isServerBuild)
            {
                // server binaries can be launched by either Windows or Linux
                if (isCloudServerBuild)
                {
                    return isLinuxPlatform ? ReplayAppType.LinuxCloudServer : ReplayAppType.WinCloudServer;
                }
                if (isServerReplayDisabled)
                {
                    return ReplayAppType.None;
                }
                if (isLinuxPlatform)
                {
                    return CoreUtilShared.IsRunningInWsl() ? ReplayAppType.WslDesktopServer : ReplayAppType.LinuxDesktopServer;
                }
                return ReplayAppType.WinDesktopServer;
            }

            if (isClientReplayDisabled)
            {
                return ReplayAppType.None;
            }
            if (isEditor)
            {
                return ReplayAppType.EditorClient;
            }
            if (isSteam)
            {
                return ReplayAppType.SteamClient;
            }
            if (isHeadless)
            {
                return ReplayAppType.HeadlessClient;
            }
            return ReplayAppType.StandaloneClient;
        }

        private static string GetReplayFilePostfix(ReplayAppType appType, CommandLineArgs cmdLineArgs)
        {
            if (!ReplayAppTypeUtil.IsClient(appType))
            {
                return string.Empty;
            }

            if (cmdLineArgs.HasArg(ClientConfig.CmdLineArg))
            {
                var idx = ClientConfig.LoadFromFile(ClientConfig.GetConfigFilePath(cmdLineArgs),
                                                   ClientConfig.GetDefaultFallback(), false)
                                       .logConfig.filePostfix;
                return idx;
            }

            return string.Empty;
        }

        public static string CreateReplayFilename(ReplayAppType appType, string replayFilePostfix)
        {
            if (ReplayAppTypeUtil.IsCloud(appType))
            {
                return "replay.rec";
            }

            return string.Format("Replay-{0}-{1}{2}.rec", System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), appType, replayFilePostfix);
        }

        public static string GetReplayDir(ReplayAppType appType)
        {
            if (ReplayAppTypeUtil.IsWsl(appType))
            {
                return CoreUtilShared.NormalizePathForWSL(ReplayDirWindows);
            }
            else
            {
                return CoreUtilShared.NormalizePath(ReplayDirWindows);
            }
        }

        private static string GetReplayFileToPlay(CommandLineArgs cmdLineArgs)
        {
            return cmdLineArgs.GetArgValue(PlayCmdLineArg, string.Empty);
        }

        public static string GetMostRecentReplayFilePath()
        {
            string replayDir = ReplayHelper.GetReplayDir(ReplayAppType.WinDesktopServer);
            if (!Directory.Exists(replayDir))
            {
                return "";
            }
            var mostRecentFile = new DirectoryInfo(replayDir).GetFiles("*.rec")
                                                             .OrderByDescending(fi => fi.LastWriteTime)
                                                             .FirstOrDefault();
            return mostRecentFile?.FullName ?? "";
        }

        // Create a compressed copy of the current replay file, to be uploaded for backup.
        public static string CreateReplayFileForUpload(out int replayByteCount)
        {
            string sourcePath = Replay.GetReplayFilePath();
            Replay.Flush();
            string uploadPath = "";
            replayByteCount = 0;
            if (File.Exists(sourcePath))
            {
                string directory = Path.GetDirectoryName(sourcePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    uploadPath = Path.Combine(directory, "upload-" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".rec");
                    using FileStream outStream = File.Open(uploadPath, FileMode.Create);
                    var compressedBytes = Replay.CreateCompressedCopy();
                    replayByteCount = compressedBytes.Length;
                    outStream.Write(compressedBytes);
                    outStream.Close();
                }
            }
            else
            {
                Log.Info(LogGroups.Replay, $"Replay file does not exist: {sourcePath}");
            }

            return uploadPath;
        }

        private static void DeleteExcessReplays(ReplayAppType appType, bool suppressLogs = false)
        {
            if (ReplayAppTypeUtil.IsCloud(appType))
            {
                // never delete excess replays in Cloud mode since those get uploaded and removed at app shutdown anyway
                return;
            }
            string replayDir = GetReplayDir(appType);
            if (Directory.Exists(replayDir))
            {
                // all *.rec files, sorted descending by last write time
                try
                {
                    var matchingFiles = new DirectoryInfo(replayDir).GetFiles("*.rec")
                                                                     .OrderByDescending(fi => fi.LastWriteTime)
                                                                     .Skip(MaxNumReplayFiles);
                    foreach (FileInfo fileInfo in matchingFiles)
                    {
                        try
                        {
                            fileInfo.Delete();
                            if (!suppressLogs)
                            {
                                Log.Info(LogGroups.Engine, "Deleted old replay file: " + fileInfo.FullName);
                            }
                        }
                        catch (IOException)
                        {
                            // ignore exceptions
                        }
                    }
                }
                catch (IOException ioe)
                {
                    if (!suppressLogs)
                    {
                        Log.Warning(LogGroups.Engine, $"DeleteExcessReplays: {replayDir} {ioe}");
                    }
                }
            }
        }

        // Is the Replay file compressed?
        public static bool IsReplayCompressed(string replayFilePath)
        {
            if (!File.Exists(replayFilePath))
            {
                return false;
            }
            Replay replay = new Replay();
            replay.StartPlaying(replayFilePath, Replay.ClientReplayType.None, 0, false, true, true, true, true, null);
            bool replayIsPlaying = replay.GetMode() == Replay.Mode.Playing;
            replay.Stop();
            return replayIsPlaying;
        }
    }
}
