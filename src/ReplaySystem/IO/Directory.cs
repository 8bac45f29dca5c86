/*
 * Routes a subset of System.IO.Directory through the replay layer. Queries compute the real
 * result, or a default (false or an empty array) during full playback, then pass it by ref to a
 * replay hook that can overwrite it before it is returned. Calls that change the disk do nothing
 * during full playback and call no hook.
 */
using System.IO;

namespace LansaLix.ReplaySystem.IO
{
    public static class Directory
    {
        public static bool Exists(string path)
        {
            bool exists = ReplayHelper.Replay.IsPlayingFull() ? false : System.IO.Directory.Exists(path);
            ReplayHelper.Replay.RecPlayDirectoryExists(ref exists);
            return exists;
        }

        public static string[] GetFiles(string path, string searchPattern)
        {
            // The full-playback default is an empty array rather than null, so callers get a
            // non-null array if the hook leaves the variable as it is.
            string[] files = ReplayHelper.Replay.IsPlayingFull() ? new string[0] : System.IO.Directory.GetFiles(path, searchPattern);
            ReplayHelper.Replay.RecPlayDirectoryGetFiles(ref files);
            return files;
        }

        public static void CreateDirectory(string path)
        {
            if (ReplayHelper.Replay.IsPlayingFull())
                return;
            System.IO.Directory.CreateDirectory(path);
        }

        public static void Delete(string path, bool recursive)
        {
            if (ReplayHelper.Replay.IsPlayingFull())
                return;
            System.IO.Directory.Delete(path, recursive);
        }

        public static void Move(string sourceDirName, string destDirName)
        {
            if (ReplayHelper.Replay.IsPlayingFull())
                return;
            System.IO.Directory.Move(sourceDirName, destDirName);
        }
    }
}
