/*
 * Routes a subset of System.IO.File through the replay layer. Exists and the reads get the real
 * value, or a default during full playback, and hand it by ref to a replay hook that may overwrite
 * it, so the caller receives whatever the hook leaves. Writes, copies, moves and deletes return
 * early during full playback, so these calls leave the disk untouched then.
 */
using System.IO;

namespace LansaLix.ReplaySystem.IO
{
    public static class File
    {
        public static bool Exists(string path)
        {
            bool exists = ReplayHelper.Replay.IsPlayingFull() ? false : System.IO.File.Exists(path);
            ReplayHelper.Replay.RecPlayFileExists(ref exists);
            return exists;
        }

        public static void Delete(string path)
        {
            if (ReplayHelper.Replay.IsPlayingFull())
                return;
            System.IO.File.Delete(path);
        }

        public static string ReadAllText(string path)
        {
            // The full-playback default is an empty string, and the hook can replace it with
            // another string.
            string s = ReplayHelper.Replay.IsPlayingFull() ? "" : System.IO.File.ReadAllText(path);
            ReplayHelper.Replay.RecPlayFileReadAllText(ref s);
            return s;
        }

        public static byte[] ReadAllBytes(string path)
        {
            // Unlike ReadAllText, the full-playback default here is null, so a caller gets null if
            // the hook leaves the variable unchanged.
            byte[] bytes = ReplayHelper.Replay.IsPlayingFull() ? null : System.IO.File.ReadAllBytes(path);
            ReplayHelper.Replay.RecPlayFileReadAllBytes(ref bytes);
            return bytes;
        }

        /// <summary>
        /// Write paths call no replay hook, so nothing about them is recorded or played back; the
        /// only replay effect is that they skip writing during full playback.
        /// </summary>
        public static void WriteAllText(string path, string contents)
        {
            if (ReplayHelper.Replay.IsPlayingFull())
                return;
            System.IO.File.WriteAllText(path, contents);
        }

        public static void WriteAllTextAndFlush(string path, string textToWrite, bool backup)
        {
            if (ReplayHelper.Replay.IsPlayingFull())
                return;
            FileSystemUtils.WriteAllTextAndFlush(path, textToWrite, backup);
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            if (ReplayHelper.Replay.IsPlayingFull())
                return;
            System.IO.File.WriteAllBytes(path, bytes);
        }

        public static void WriteAllBytesAndFlush(string path, byte[] bytes, bool backup)
        {
            if (ReplayHelper.Replay.IsPlayingFull())
                return;
            FileSystemUtils.WriteAllBytesAndFlush(path, bytes, backup);
        }

        public static void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            if (ReplayHelper.Replay.IsPlayingFull())
                return;
            System.IO.File.Copy(sourceFileName, destFileName, overwrite);
        }

        public static void Move(string sourceFileName, string destFileName)
        {
            if (ReplayHelper.Replay.IsPlayingFull())
                return;
            System.IO.File.Move(sourceFileName, destFileName);
        }
    }
}
