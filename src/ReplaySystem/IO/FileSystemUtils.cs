using System.IO;
using System.Text;

namespace LansaLix.ReplaySystem.IO
{
    /// <summary>
    /// Writes that reach the disk before returning: the data goes to a temporary file that is
    /// flushed and then moved over the target, so a crash leaves either the old or the new file.
    /// With backup, the old file is kept beside it with ".bak" added.
    /// </summary>
    public static class FileSystemUtils
    {
        public static void WriteAllBytesAndFlush(string path, byte[] bytes, bool backup)
        {
            var tempPath = path + ".tmp";
            using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush(true);
            }

            if (System.IO.File.Exists(path))
            {
                System.IO.File.Replace(tempPath, path, backup ? path + ".bak" : null);
            }
            else
            {
                System.IO.File.Move(tempPath, path);
            }
        }

        public static void WriteAllTextAndFlush(string path, string textToWrite, bool backup)
        {
            WriteAllBytesAndFlush(path, new UTF8Encoding(false).GetBytes(textToWrite), backup);
        }
    }
}
