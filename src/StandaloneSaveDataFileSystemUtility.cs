/*
 * Implements the save-data file interface synchronously. Each method does its I/O on the calling
 * thread through the ReplaySystem IO wrappers and returns a task that has already completed.
 * Awaiting callers therefore resume at once, and any exception is thrown from the call itself
 * rather than stored in the task. Every method is virtual, so a subclass can replace single
 * operations.
 */
using System.Threading.Tasks;

namespace LansaLix
{
    /// <summary>
    /// File implementation for all supported targets.
    /// </summary>
    public class StandaloneSaveDataFileSystemUtility : ISaveDataFileSystem
    {
        public virtual Task DirectoryCreate(string path)
        {
            LansaLix.ReplaySystem.IO.Directory.CreateDirectory(path);
            return Task.CompletedTask;
        }

        public virtual Task FileCopy(string fromPath, string toPath, bool overwrite = false)
        {
            LansaLix.ReplaySystem.IO.File.Copy(fromPath, toPath, overwrite);
            return Task.CompletedTask;
        }

        public virtual Task FileMove(string fromPath, string toPath)
        {
            LansaLix.ReplaySystem.IO.File.Move(fromPath, toPath);
            return Task.CompletedTask;
        }

        public virtual Task FileDelete(string path)
        {
            LansaLix.ReplaySystem.IO.File.Delete(path);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Determines if a file exists.
        /// </summary>
        public virtual Task<bool> FileExists(string path)
        {
            // The result is computed now and wrapped in a completed task.
            return Task.FromResult(LansaLix.ReplaySystem.IO.File.Exists(path));
        }

        /// <summary>
        /// Reads entire file to string.
        /// </summary>
        public virtual Task<string> ReadAllText(string path)
        {
            return Task.FromResult(LansaLix.ReplaySystem.IO.File.ReadAllText(path));
        }

        /// <summary>
        /// Reads entire file to byte array.
        /// </summary>
        public virtual Task<byte[]> ReadAllBytes(string path)
        {
            return Task.FromResult(LansaLix.ReplaySystem.IO.File.ReadAllBytes(path));
        }

        /// <summary>
        /// Writes entire file from string.
        /// </summary>
        public virtual Task WriteAllText(string path, string textToWrite)
        {
            LansaLix.ReplaySystem.IO.File.WriteAllText(path, textToWrite);
            return Task.CompletedTask;
        }

        public virtual Task WriteAllTextAndFlush(string path, string textToWrite, bool backup)
        {
            // The backup flag is handed to the wrapper unchanged; its handling lives there.
            LansaLix.ReplaySystem.IO.File.WriteAllTextAndFlush(path, textToWrite, backup);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes entire file from byte array.
        /// </summary>
        public virtual Task WriteAllBytes(string path, byte[] bytes)
        {
            LansaLix.ReplaySystem.IO.File.WriteAllBytes(path, bytes);
            return Task.CompletedTask;
        }

        public virtual Task WriteAllBytesAndFlush(string path, byte[] bytes, bool backup)
        {
            LansaLix.ReplaySystem.IO.File.WriteAllBytesAndFlush(path, bytes, backup);
            return Task.CompletedTask;
        }

        public virtual Task<bool> DirectoryExists(string path)
        {
            return Task.FromResult(LansaLix.ReplaySystem.IO.Directory.Exists(path));
        }

        public virtual Task DirectoryDelete(string path, bool recursive)
        {
            LansaLix.ReplaySystem.IO.Directory.Delete(path, recursive);
            return Task.CompletedTask;
        }

        public virtual Task FileCreateEmpty(string path, int reserveSize = 0)
        {
            // This call goes straight to System.IO rather than through a wrapper, so it checks
            // replay state itself and creates nothing during full replay playback.
            if (!LansaLix.ReplaySystem.ReplayHelper.Replay.IsPlayingFull()) {
                // Create makes a zero-length file, or truncates an existing one, and Close
                // releases the handle at once so later calls can open the file.
                System.IO.File.Create(path).Close();
            }
            return Task.CompletedTask;
        }
    }
}
