using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LansaLix.ReplaySystem;
using UnityEngine.Windows;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace LansaLix {
  public static class GatherAndReportCrashDump {
    private const string OldCrashesDirName = "OldCrashes";

    /// <summary>
    /// Editor runs skip reporting. Reports at most one crash per launch: the newest recent dump is
    /// moved to OldCrashes, the previous log and replay are copied beside it, the folder is zipped
    /// and sent.
    /// </summary>
    public static async Task ReportCrashDumpFromPreviousSession(ErrorTrackingState errorTrackingState,
      NetworkSystem.State.IReadonly networkRo) {
      if (CoreUtilShared.IsEditor()) {
        return;
      }
      
      string newCrashDumpDir = FindNewCrashDump();
      // With nothing to report, leftover dump folders are still swept into OldCrashes.
      if (string.IsNullOrEmpty(newCrashDumpDir)) {
        ClearCrashesDir();
        return;
      }

      Log.Info(LogGroups.Engine, "Reporting crash dump: " + newCrashDumpDir);

      // We want to wait until we know if we're logged in or not before
      // reporting.  We can also time out after a certain amount of time.
      await CoreUtilShared.WaitUntil(
        () => networkRo.AuthTokenRetrievalComplete, 1000, -1).RecPlayAwait(5000);

      // The dump leaves the crash folder before ClearCrashesDir runs, or that sweep would move it
      // away first. An empty result means the move failed and nothing is reported.
      newCrashDumpDir = MoveToOldCrashesDir(newCrashDumpDir);
      if (string.IsNullOrEmpty(newCrashDumpDir)) {
        return;
      }

      ClearCrashesDir();
      CopyPreviousLogFile(newCrashDumpDir);
      CopyPreviousReplayFile(newCrashDumpDir);
      bool isReplayPlayingFull = ReplayHelper.Replay.IsPlayingFull();
      // Replay state is read here, before zipping runs on a worker thread.
      string zippedCrashDump = await Task.Run(() => ZipCrashDump(newCrashDumpDir, isReplayPlayingFull)).RecPlayAwait(5000);
      string errorMessage = GetErrorMessage(newCrashDumpDir);
      errorTrackingState.ReportCrashDump(errorMessage, zippedCrashDump);
      
      Log.Info(LogGroups.Engine, "Reporting crash dump done");
    }

    private static string FindNewCrashDump() {
      string crashDumpDir = string.Empty;
      // Any directories in the crashDumpDir with the specified
      // directory name were from previous runs.  Ignore the
      // OldCrashes directory we created to put old crashes for
      // reporting that weren't reported yet.
      if (!ReplayHelper.Replay.IsPlayingFull() && Directory.Exists(CrashReporting.crashReportFolder)) {
        // Newest first, so the first folder with a .dmp file and no more than 7 days old is taken.
        foreach (var dirInfo in new DirectoryInfo(CrashReporting.crashReportFolder)
                   .GetDirectories()
                   .OrderByDescending(di => di.LastWriteTime)) {
          if (dirInfo.Name == OldCrashesDirName || IsTooOld(dirInfo) || !HasCrashDumpFile(dirInfo)) {
            continue;
          }
          crashDumpDir = dirInfo.FullName;
          break;
        }
      }
      // Runs even during replay playback, so the chosen folder is recorded or replayed through
      // ref.
      ReplayHelper.Replay.RecPlayCrashDumpDir(ref crashDumpDir);
      return crashDumpDir;
    }

    private static bool HasCrashDumpFile(DirectoryInfo dirInfo) {
      Log.Assert(LogGroups.Engine, !ReplayHelper.Replay.IsPlayingFull());
      return dirInfo.GetFiles("*.dmp").Length != 0;
    }

    private static bool IsTooOld(DirectoryInfo dirInfo) {
      Log.Assert(LogGroups.Engine, !ReplayHelper.Replay.IsPlayingFull());
      const int DaysTillTooOld = 7;
      // Whole days only: a folder 7 days and 23 hours old still counts, at 8 days it is too old.
      return (DateTime.Now - dirInfo.CreationTime).Days > DaysTillTooOld;
    }

    private static string MoveToOldCrashesDir(string crashDumpDirSrc) {
      string oldCrashesDir = Path.Combine(CrashReporting.crashReportFolder, OldCrashesDirName);
      string crashDumpDirDest = Path.Combine(oldCrashesDir, Path.GetFileName(crashDumpDirSrc));
      try {
        if (!ReplaySystem.IO.Directory.Exists(oldCrashesDir)) {
          ReplaySystem.IO.Directory.CreateDirectory(oldCrashesDir);
        }

        // If the destination already exists the source is left in place but the destination path
        // is still returned.
        if (!ReplaySystem.IO.Directory.Exists(crashDumpDirDest)) {
          ReplaySystem.IO.Directory.Move(crashDumpDirSrc, crashDumpDirDest);
        }

        // Both paths go through the replay hooks so a recorded exception is thrown again at the
        // same point on playback.
        ReplayHelper.Replay.PlayException();
      }
      catch (Exception exception) {
        ReplayHelper.Replay.RecordException(exception);
        return string.Empty;
      }

      return crashDumpDirDest;
    }

    private static void ClearCrashesDir() {
      string oldCrashesDir = Path.Combine(CrashReporting.crashReportFolder, OldCrashesDirName);
      try {
        // Clean up any directories that our last run crashed (so we don't
        // leave old crashes around all over).
        if (!ReplayHelper.Replay.IsPlayingFull()) {
          foreach (var dirInfo in new DirectoryInfo(CrashReporting.crashReportFolder).GetDirectories()) {
            if (dirInfo.Name == OldCrashesDirName || !HasCrashDumpFile(dirInfo)) {
              continue;
            }
            
            Log.Info(LogGroups.Engine, "Deleting old crash dump: " + dirInfo.Name);
            
            // If the OldCrashes directory already has a crashdump with this name (which is unlikely unless we had
            // recursive crashes), we will just throw it out.
            string dirInfoSrc = Path.Combine(oldCrashesDir, dirInfo.Name);
            if (!Directory.Exists(dirInfoSrc)) {
              Directory.Move(dirInfo.FullName, dirInfoSrc);
            }
            else {
              Directory.Delete(dirInfo.FullName, true);
            }
          }
        }

        ReplayHelper.Replay.PlayException();
      }
      catch (Exception exception) {
        ReplayHelper.Replay.RecordException(exception);
      }
    }

    private static void CopyPreviousLogFile(string dirDest) {
      string logFilePath = Log.GetPreviousLogFilePath();
      if (!ReplaySystem.IO.File.Exists(logFilePath)) {
        return;
      }

      string logFileDest = Path.Combine(dirDest, Path.GetFileName(logFilePath));
      try {
        ReplaySystem.IO.File.Copy(logFilePath, logFileDest, false);
        ReplayHelper.Replay.PlayException();
      }
      catch (Exception exception) {
        ReplayHelper.Replay.RecordException(exception);
      }
    }

    private static void CopyPreviousReplayFile(string dirDest) {
      // A missing or single .rec file gives an empty path and no copy.
      string replayFilePath = new DirectoryInfo(ReplayHelper.GetReplayDir(ReplayAppType.StandaloneClient))
                                .GetFiles("*.rec")
                                .OrderByDescending(fi => fi.LastWriteTime)
                                .Skip(1) // If we are recording a replay, it will be the first entry. Get the second entry which will be the previous replay file.
                                .FirstOrDefault()?.FullName ?? "";
      ReplayHelper.Replay.RecPlayPrevReplayFile(ref replayFilePath);
      if (string.IsNullOrEmpty(replayFilePath)) {
        return;
      }
      string replayFileDest = Path.Combine(dirDest, Path.GetFileName(replayFilePath));
      try {
        ReplaySystem.IO.File.Copy(replayFilePath, replayFileDest, false);
        ReplayHelper.Replay.PlayException();
      }
      catch (Exception exception) {
        ReplayHelper.Replay.RecordException(exception);
      }
    }

    private static string ZipCrashDump(string crashDumpDir, bool isReplayPlayingFull) {
      // The zip goes beside the folder, e.g. OldCrashes/abc becomes OldCrashes/abc.zip. On replay
      // playback no file is written but the path is still returned.
      string zippedCrashDump = Path.Combine(Path.GetDirectoryName(crashDumpDir),
        Path.GetFileName(crashDumpDir) + ".zip");
      if (!isReplayPlayingFull) {
        System.IO.Compression.ZipFile.CreateFromDirectory(crashDumpDir, zippedCrashDump,
          System.IO.Compression.CompressionLevel.Fastest, false);
      }
      return zippedCrashDump;
    }

    private static string GetErrorMessage(string crashDumpDir) {
      string DefaultErrorMessage = "Hard crash";
      if (ReplayHelper.Replay.IsPlayingFull()) {
        return DefaultErrorMessage;
      }
      
      string playerLogPath = Path.Combine(crashDumpDir, "Player.log");
      if (!File.Exists(playerLogPath)) {
        return DefaultErrorMessage;
      }

      string[] lines = File.ReadAllLines(playerLogPath);
      int numErrors = 0;
      int numStackFrames = 0;
      int numExceptions = 0;
      string errorFirstLine = "";
      StringBuilder errorMessage = new StringBuilder();
      // Keeps at most one of each: the first ERROR line, the line before the first stack-frame
      // notice, and the first Mono JIT line. The headline comes from the JIT line if one is seen,
      // otherwise from whichever of the first two came first.
      for (int i = 0; i < lines.Length; i++) {
        // We want to capture the first ERROR.
        if (numErrors == 0 && Regex.IsMatch(lines[i], @"^\s*ERROR:", RegexOptions.IgnoreCase)) {
          if (numExceptions == 0) {
            errorFirstLine = lines[i];
          }
          errorMessage.AppendLine(lines[i]);
          numErrors++;
        }

        // We want to capture the stack frames for crashdump messages.
        if (numStackFrames == 0 &&
            Regex.IsMatch(lines[i], @"Obtained \d* stack frames", RegexOptions.IgnoreCase)) {
          if (numExceptions == 0) {
            // If the stack-frame notice is the first line, index -1 throws.
            errorFirstLine = lines[i - 1];
          }
          errorMessage.AppendLine(lines[i - 1]);
          numStackFrames++;
        }

        if (numExceptions == 0 && lines[i].Contains("(Mono JIT Code)")) {
          errorFirstLine = lines[i];
          errorMessage.AppendLine(lines[i]);
          numExceptions++;
        }
      }

      if (errorMessage.Length == 0) {
        return DefaultErrorMessage;
      }

      // Prepend the first ERROR in the message to the crash dump message.  This will
      // help our backend partition on the first ERROR (which is better than partitioning
      // on Hard crash).
      errorFirstLine = $"{DefaultErrorMessage}: {errorFirstLine}\n";
      errorMessage.Insert(0, errorFirstLine);
      DefaultErrorMessage = errorMessage.ToString();
      // Strips 16-digit hex runs such as addresses so the same crash gives the same message across
      // runs.
      DefaultErrorMessage = Regex.Replace(DefaultErrorMessage,"[0-9a-fA-F]{16}", string.Empty);
      return DefaultErrorMessage;
    }
  }
}
