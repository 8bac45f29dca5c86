/*
 * Appends analytics events to a text file, one JSON object per line. The constructor resolves a
 * full path, creates the folder and opens the file in append mode with AutoFlush on, so each line
 * reaches the file as it is written. Close closes the writer; writing after that throws.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace LansaLix.AnalyticsTracking
{
    /// <summary>
    /// Writes analytics events directly to a file.
    /// </summary>
    public class AnalyticsProviderFile : IAnalyticsProvider
    {
        public string GetAnalyticsFilePath()
        {
            return filePath;
        }

        public AnalyticsProviderFile(string incomingFilePath)
        {
            // A relative path is resolved against the current working directory; the folder part
            // of the full path is then created if it does not exist.
            filePath = Path.GetFullPath(incomingFilePath);
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            fileWriter = new StreamWriter(filePath, true);
            fileWriter.AutoFlush = true;
        }

        /// <summary>
        /// Writes synchronously and returns an already completed task, so awaiting it does not
        /// yield.
        /// </summary>
        public Task Flush(List<IAnalyticsEvent> analyticsEvents)
        {
            foreach(IAnalyticsEvent e in analyticsEvents)
            {
                fileWriter.WriteLine(JsonSerializerShared.Serialize(e));
            }

            return Task.CompletedTask;
        }

        public void Close()
        {
            fileWriter.Close();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("PLAY", "PLAY-0030:Nondeterministic serialization should not occur.", Justification = "This provider workd on the tracked events which are not part of the simulation")]
        string filePath;
        StreamWriter fileWriter;
    }
}
