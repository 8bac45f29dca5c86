/*
 * Writes prefixed log lines to a file, optionally rotating to numbered files once a size limit is
 * passed, and can package recent history into an in-memory zip that fits a byte limit. Write
 * passes each line to an ephemeral buffer and to a summary of essential and summary-flagged lines,
 * and only non-ephemeral lines reach the file. The ephemeral buffer records file positions while
 * ephemeral lines are pending. GetLogBytes snapshots the rotated paths and that buffer, then on a
 * worker thread reads every file, cuts history where the buffered window begins, and zips the
 * summary, the file bytes and the buffered lines. It shrinks the copied range until the archive
 * fits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using LansaLix.ReplaySystem;

namespace LansaLix.Logging
{
    /// <summary>
    /// Keeps a window of recent lines, ephemeral and normal, only while at least one ephemeral line
    /// is inside it, so file bytes from the first entry's position onward can be replaced by the
    /// buffered lines, which include the ephemeral ones never written to the file.
    /// </summary>
    public sealed class LogFileEphemeralEntries
    {
        public struct Entry
        {
            public string log;
            public LogOptions options;
            /// <summary>
            /// Index into the rotated files followed by the current one, and the stream position
            /// before this line was written; together they mark where the buffered window starts on
            /// disk.
            /// </summary>
            public int fileIndex;
            public long filePos;

            public Entry(string setLog, LogOptions setOptions, int setFileIndex, long setFilePos)
            {
                this.log = setLog;
                this.options = setOptions;
                this.fileIndex = setFileIndex;
                this.filePos = setFilePos;
            }
        }

        /// <summary>
        /// Snapshot handed to the worker thread, so later Add calls cannot change what is being
        /// zipped.
        /// </summary>
        public sealed class Copy
        {
            public List<Entry> entries;
            public int numBytes;

            public Copy(LogFileEphemeralEntries ephemeral)
            {
                this.entries = new List<Entry>(ephemeral.entries);
                this.numBytes = ephemeral.numBytes;
            }
        }

        private ResizeableCircularBuffer<Entry> entries = new ResizeableCircularBuffer<Entry>();
        private int numEphemeral;
        /// <summary>
        /// Sum of the buffered lines' string lengths, counted in characters rather than encoded
        /// bytes.
        /// </summary>
        private int numBytes;
        /// <summary>
        /// Stamped on each new entry; Write advances it after each rotation.
        /// </summary>
        private int curFileIndex;

        /// <summary>
        /// Trimming limit for numBytes: 100 * 1024 = 102,400 characters.
        /// </summary>
        private const int MaxBufferSize = 100 * 1024;

        public void SetFileIndex(int fileIndex)
        {
            this.curFileIndex = fileIndex;
        }

        private void ClearBuffer()
        {
            this.entries.Clear(false);
            this.numEphemeral = 0;
            this.numBytes = 0;
        }

        /// <summary>
        /// Write calls this before writing the line, so Position is where this line starts in the
        /// file; with no open file nothing is recorded.
        /// </summary>
        public void Add(string log, LogOptions options, FileStream fileStream)
        {
            if (fileStream != null)
            {
                // A normal line only matters once an ephemeral line has opened a window, so an
                // empty buffer stays empty until then.
                if (this.entries.IsEmpty && !options.IsEphemeral())
                {
                    return;
                }

                // Add new entry.
                entries.PushBack(new Entry(log, options, this.curFileIndex, fileStream.Position));
                numBytes += log.Length;
                if (options.IsEphemeral())
                {
                    ++numEphemeral;
                }

                // Remove oldest entries.
                while (numBytes > MaxBufferSize)
                {
                    this.RemoveOldestEntry();
                }

                // Trimming may drop every ephemeral entry; the window is then emptied, so a
                // non-empty buffer always holds at least one ephemeral entry.
                if (numEphemeral == 0)
                {
                    this.ClearBuffer();
                }
            }
        }

        private void RemoveOldestEntry()
        {
            if (this.entries.IsEmpty)
            {
                return;
            }

            var oldestEntry = this.entries.PopFront();
            if (oldestEntry.options.IsEphemeral())
            {
                --this.numEphemeral;
            }

            this.numBytes -= oldestEntry.log.Length;
        }

        public Copy CopyBuffer()
        {
            return new Copy(this);
        }
    }

    /// <summary>
    /// Collects lines flagged Essential or Summary for the header of the zipped log; the lock is
    /// needed because CreateString runs on the worker thread in GetLogBytesInThread while Write may
    /// still be adding.
    /// </summary>
    public sealed class LogFileSummary
    {
        private string[] essentialEntries = new string[MaxNumEssential];
        private CircularBuffer.CircularBuffer<string> summaryEntries = new CircularBuffer.CircularBuffer<string>(MaxNumSummary);
        private int numEssentialEntriesWritten;
        private int numSummaryEntriesWritten;

        private const int MaxNumEssential = 30;
        private const int MaxNumSummary = 500;

        private System.Text.StringBuilder sb = new System.Text.StringBuilder(4096);
        private readonly object threadLock = new object();

        public void Add(string message, LogOptions options)
        {
            lock (this.threadLock)
            {
                // Essential wins when both flags are set. Only the first 30 essential lines are
                // stored, but the counter keeps growing so the footer can report how many were
                // dropped.
                if ((options & LogOptions.Essential) != 0)
                {
                    if (this.numEssentialEntriesWritten < this.essentialEntries.Length)
                    {
                        this.essentialEntries[this.numEssentialEntriesWritten] = message;
                    }

                    ++this.numEssentialEntriesWritten;
                }
                else if ((options & LogOptions.Summary) != 0)
                {
                    // The summary buffer has room for 500, and CreateString labels what it holds
                    // as the last entries.
                    this.summaryEntries.PushBack(message);
                    ++this.numSummaryEntriesWritten;
                }
            }
        }

        public string CreateString(bool essential = true, bool summary = true)
        {
            lock (this.threadLock)
            {
                this.sb.Clear();

                if (essential)
                {
                    this.sb.AppendLine(">>>> Essential:");
                    var numToWrite = Math.Min(this.numEssentialEntriesWritten, MaxNumEssential);
                    for (var i = 0; i < numToWrite; i++)
                    {
                        this.sb.AppendLine(this.essentialEntries[i]);
                    }

                    // Example: 45 essential lines give 30 lines followed by "(First 30 of 45
                    // Essential logs)".
                    if (numToWrite < this.numEssentialEntriesWritten)
                    {
                        this.sb.AppendLine(string.Format("(First {0} of {1} Essential logs)", numToWrite, this.numEssentialEntriesWritten));
                    }
                }

                if (summary)
                {
                    this.sb.AppendLine(">>>> Summary:");
                    var numToWrite = Math.Min(this.numSummaryEntriesWritten, MaxNumSummary);
                    for (var i = 0; i < numToWrite; i++)
                    {
                        this.sb.AppendLine(this.summaryEntries[i]);
                    }

                    if (numToWrite < this.numSummaryEntriesWritten)
                    {
                        this.sb.AppendLine(string.Format("(Last {0} of {1} Summary logs)", numToWrite, this.numSummaryEntriesWritten));
                    }
                }

                // This header precedes the raw file bytes that TryZipLogBytesInThread writes right
                // after this text.
                this.sb.AppendLine(">>>> Log:");

                return this.sb.ToString();
            }
        }
    }

    public class LogProviderFile : ILogProvider
    {
        private string _filePath;
        private FileStream _fileStream;
        private string _originalFilePath;
        /// <summary>
        /// Shared sink over Stream.Null used whenever no file is open, so writes after CloseLog are
        /// discarded; CloseLog never closes it.
        /// </summary>
        private static StreamWriter writerNone = new StreamWriter(Stream.Null);
        private StreamWriter _fileWriter = writerNone;
        private int _maxFileSizeBytes = 0;
        private int _fileSequence = 0;
        private bool _append;
        /// <summary>
        /// Paths of files closed by rotation, oldest first; an entry's fileIndex is its position in
        /// this list, and the current file takes index Count.
        /// </summary>
        private List<string> _previousLogFilePaths = new List<string>();
        private LogFileSummary _summary = new LogFileSummary();
        private LogFileEphemeralEntries _ephemeral = new LogFileEphemeralEntries();
        /// <summary>
        /// Day of year at construction, the base for the day counter in every prefix.
        /// </summary>
        private int _startingDayOfYear;

        public LogProviderFile(string filePath, bool append = false, int maxFileSizeBytes = 0)
        {
            this._originalFilePath = Path.GetFullPath(filePath);
            this._append = append;
            this._maxFileSizeBytes = maxFileSizeBytes;
            this._startingDayOfYear = DateTime.UtcNow.DayOfYear;
            this._ephemeral.SetFileIndex(0);
            // With rotation on, even the first file gets a sequence number: "logs/game.log"
            // becomes "logs/game.0.log".
            this._filePath = maxFileSizeBytes > 0 ? GetFilePathWithNextSequence(_originalFilePath) : _originalFilePath;
            this.InitializeStreamWriter();
        }

        public string GetFilePath()
        {
            return this._filePath;
        }

        public void Verbose(string log, LogOptions options)
        {
            this.Write(GetLogPrefix("V") + log, options);
        }

        public void Debug(string log, LogOptions options)
        {
            this.Write(GetLogPrefix("D") + log, options);
        }

        public void Info(string log, LogOptions options)
        {
            this.Write(GetLogPrefix("I") + log, options);
        }

        public void Warning(string log, LogOptions options)
        {
            this.Write(GetLogPrefix("WARN") + log, options);
        }

        public void Error(string log, LogOptions options)
        {
            this.Write(GetLogPrefix("ERROR") + log, options);
        }

        /// <summary>
        /// The ephemeral buffer sees every line first; ephemeral lines go nowhere else.
        /// </summary>
        public void Write(string log, LogOptions options)
        {
            _ephemeral.Add(log, options, _fileStream);
            if (options.IsEphemeral())
            {
                return;
            }

            _summary.Add(log, options);
            
            _fileWriter.WriteLine(log);

            // Position is current because AutoFlush is on. Rotation happens after the write that
            // crosses the limit, so a file can exceed the limit by up to one line.
            if (_maxFileSizeBytes > 0 && _fileStream != null && _fileStream.Position > _maxFileSizeBytes)
            {
                CloseLog();
                var prevFilePath = _filePath;
                _previousLogFilePaths.Add(prevFilePath);
                // Set before the new file opens, so entries added from now on carry the new file's
                // index.
                _ephemeral.SetFileIndex(_previousLogFilePaths.Count);
                _filePath = GetFilePathWithNextSequence(_originalFilePath);
                InitializeStreamWriter();
                // These banner lines pass through Write again and land in the new file.
                Verbose("*************************************************", LogOptions.None);
                Verbose("New sequenced log file started. Previous file: " + prevFilePath, LogOptions.None);
                Verbose("*************************************************", LogOptions.None);
            }
        }

        /// <summary>
        /// Also nulls the stream, which stops ephemeral recording and makes GetLogBytes return
        /// null.
        /// </summary>
        public void CloseLog()
        {
            if (_fileWriter != writerNone)
            {
                _fileWriter.Close();
                _fileWriter = writerNone;
            }
            _fileStream?.Close();
            _fileStream = null;
        }

        private string GetLogPrefix(string levelPrefix)
        {
            return GetLogPrefix(levelPrefix, _startingDayOfYear);
        }

        /// <summary>
        /// Example: started on day 100, now day 102 at 14:03:07 UTC, frame 1234 and level "I" give
        /// "2T14:03:07 34 I ".
        /// </summary>
        public static string GetLogPrefix(string levelPrefix, int startingDayOfYear)
        {
            var frameStr = "--";
            // Falls back to "--" when the Unity call throws.
            try
            {
                frameStr = (UnityEngine.Time.frameCount % 100).ToString("D2");
            }
            catch
            {
            }

            var diffDay = (DateTime.UtcNow.DayOfYear - startingDayOfYear).ToString();
            var time = DateTime.UtcNow.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            return diffDay + "T" + time + " " + frameStr + " " + levelPrefix + " ";
        }

        private void InitializeStreamWriter()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            // FileShare.Read lets FileStreams open the same file for reading while it is still
            // being written.
            _fileStream = new FileStream(_filePath, _append ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            _fileWriter = new StreamWriter(_fileStream);
            if (_append)
            {
                _fileStream.Position = _fileStream.Length;
            }

            // Without AutoFlush, Position would lag behind the written text, and both the rotation
            // check and the ephemeral positions would be off.
            _fileWriter.AutoFlush = true;
        }

        private string GetFilePathWithNextSequence(string filePath)
        {
            // Example: sequence 3 and "game.log" give ".3.log", and ChangeExtension swaps ".log"
            // for it, yielding "game.3.log".
            string addPostfix = string.Format(".{0}{1}", _fileSequence++, Path.GetExtension(filePath));
            return Path.ChangeExtension(filePath, addPostfix);
        }

        /// <summary>
        /// Holds read-only streams over the logs in order, each with the length to include, plus
        /// numBytes: a size estimate of everything to zip, buffered line characters plus included
        /// file bytes.
        /// </summary>
        public sealed class FileStreams : IDisposable
        {
            public List<FileStream> fileStreams = new List<FileStream>(8);
            public List<long> fileLengths = new List<long>(8);
            public LogFileEphemeralEntries.Copy ephemeralEntries;
            public long numBytes;

            public FileStreams(LogFileEphemeralEntries.Copy setEphemeralEntries)
            {
                this.ephemeralEntries = setEphemeralEntries;
                this.numBytes = setEphemeralEntries.numBytes;
            }

            public bool HasEphemeral { get { return this.ephemeralEntries.entries.Count > 0; } }
            public int EphemeralFileIndex { get { return this.ephemeralEntries.entries[0].fileIndex; } }
            public long EphemeralFilePos { get { return this.ephemeralEntries.entries[0].filePos; } }

            public void Add(string filePath)
            {
                // Files after the one where the window starts are skipped, since their content is
                // in the buffered entries. Example: window in file 1 at 5000, files of 8000, 12000
                // and 3000 bytes: the first is taken whole, the second capped at 5000, the third
                // skipped.
                if (this.HasEphemeral && this.EphemeralFileIndex < this.fileStreams.Count)
                {
                    return;
                }

                // FileShare.ReadWrite is needed because the current file is still open for
                // writing.
                var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var fileLength = fileStream.Length;
                if (this.HasEphemeral && this.EphemeralFileIndex == this.fileStreams.Count)
                {
                    fileLength = this.EphemeralFilePos;
                }

                this.numBytes += fileLength;
                this.fileStreams.Add(fileStream);
                this.fileLengths.Add(fileLength);
            }

            public void Add(IEnumerable<string> filePaths)
            {
                foreach (var filePath in filePaths)
                {
                    this.Add(filePath);
                }
            }

            public void Dispose()
            {
                foreach (var fileStream in this.fileStreams)
                {
                    fileStream.Dispose();
                }

                this.fileStreams.Clear();
                this.numBytes = 0;
            }
        }

        /// <summary>
        /// Returns null when the limit is not positive, no file is open, the worker reports an
        /// error or nothing fits.
        /// </summary>
        public async Task<LogFileBytes> GetLogBytes(int maxLogFileSize)
        {
            if (maxLogFileSize <= 0 || this._fileStream == null)
            {
                return null;
            }

            // Snapshot all the file names.
            List<string> previousLogFilePaths;
            LogFileEphemeralEntries.Copy ephemeralEntries;
            // The using scope spans the await, so the pooled list stays valid while the worker
            // reads it.
            using (GenericPools.GetList(out previousLogFilePaths, this._previousLogFilePaths))
            {
                // Copied on this thread so the worker sees a fixed set of entries.
                ephemeralEntries = this._ephemeral.CopyBuffer();
                var result = await Task.Run(() => GetLogBytesInThread(this._filePath, previousLogFilePaths, maxLogFileSize, this._summary, ephemeralEntries)).RecPlayAwait(5000);
                if (result != null && result.HasError)
                {
                    Log.Warning(LogGroups.Engine, "Failed to get log file [DDI]: " + result.ErrorMsg, LogOptions.None);
                    return null;
                }
                return result;
            }
        }

        /// <summary>
        /// Any exception, such as a file that cannot be opened, is returned as a LogFileBytes built
        /// from its message instead of propagating.
        /// </summary>
        private static LogFileBytes GetLogBytesInThread(string filePath, List<string> previousLogFilePaths, int maxLogFileSize, LogFileSummary summary, LogFileEphemeralEntries.Copy ephemeralEntries)
        {
            try
            {
                using (var fileStreamsSrc = new FileStreams(ephemeralEntries))
                {
                    fileStreamsSrc.Add(previousLogFilePaths);
                    fileStreamsSrc.Add(filePath);
                    
                    var zipEntryName = Path.GetFileName(filePath);
                    var zipPath = Path.ChangeExtension(filePath, ".zip");
                    var summaryStr = summary.CreateString();

                    byte[] bytes;
                    long numBytesNeeded;

                    // Try to copy as much as we'd like (1st pass).
                    if (TryZipLogBytesInThread(fileStreamsSrc, 0, zipEntryName, maxLogFileSize, summaryStr, out bytes, out numBytesNeeded))
                    {
                        return new LogFileBytes(zipPath, true, bytes);
                    }

                    // Second pass logic.
                    // Determine a percentage based on how many bytes we got back.  Use that percentage to copy that much from the end.
                    // Any amount copied that does not fit, copy again based on percentage until all the files can be copied.
                    summaryStr = summary.CreateString();
                    {
                        // The summary string just above was rebuilt from the live summary, so
                        // lines added since the first pass are included.
                        var percentFactor = 100f;
                        for (int i = 0; i < 3; ++i)
                        {
                            // numBytes divided by the compressed size estimates how many source
                            // bytes fit per zipped byte, and each retry also cuts the previous
                            // factor by 10% and then 20%. Example: 1,000,000 bytes zipping to
                            // 200,000 with a 100,000 limit give factor 5 and a target of 495,000;
                            // if that zips to 110,000, min(4.5, 9.09) gives 4.5 and a target of
                            // 445,500.
                            percentFactor = Math.Min(percentFactor * (1f - (i * 0.1f)), (float)fileStreamsSrc.numBytes / (float)numBytesNeeded);
                            var targetNumBytes = (long)(maxLogFileSize * (percentFactor * 0.99f));
                            // Reading starts that many bytes before the end, moved forward by the
                            // summary length; a negative position acts like 0, and one past all
                            // files leaves only the summary and buffered lines.
                            if (TryZipLogBytesInThread(fileStreamsSrc, fileStreamsSrc.numBytes - targetNumBytes + summaryStr.Length, zipEntryName, maxLogFileSize, summaryStr, out bytes, out numBytesNeeded))
                            {
                                return new LogFileBytes(zipPath, true, bytes);
                            }
                        }
                    }

                    // All three retries were too large; default here is null.
                    return default;
                }
            }
            catch (Exception ex)
            {
                return new LogFileBytes(filePath, ex.Message);
            }
        }

        /// <summary>
        /// Builds a one-entry zip in memory; numBytes is the archive size whether or not it fits,
        /// so the caller can scale the next attempt, and bytesDest is empty on failure.
        /// </summary>
        private static bool TryZipLogBytesInThread(FileStreams fileStreamsSrc, long posSrc, string zipEntryName, int maxNumBytesDest, string summaryText, out byte[] bytesDest, out long numBytes)
        {
            using(var msDest = new MemoryStream())
            {
                // leaveOpen keeps msDest usable after the archive is disposed, which is when the
                // archive is finalized and its length complete.
                using(var zipDest = new System.IO.Compression.ZipArchive(msDest, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true))
                {
                    using(var zippedStream = zipDest.CreateEntry(zipEntryName, System.IO.Compression.CompressionLevel.Fastest).Open())
                    {
                        // Write Summary.
                        using (var writerDest = new StreamWriter(zippedStream, System.Text.Encoding.UTF8, bufferSize: 1024)) // 1024 is default size.
                        {
                            if (summaryText.Length > 0)
                            {
                                writerDest.Write(summaryText);
                                // Flush is required before raw file bytes are copied straight into
                                // zippedStream, or the buffered summary would land after them.
                                writerDest.Flush();
                            }

                            // Write as much history as possible.
                            long numBytesInFiles = 0;
                            for (int fileStreamIndex = 0; fileStreamIndex < fileStreamsSrc.fileStreams.Count; ++fileStreamIndex)
                            {
                                var fsSrc = fileStreamsSrc.fileStreams[fileStreamIndex];
                                var fileLength = fileStreamsSrc.fileLengths[fileStreamIndex];
                                
                                // If it's to be included...
                                if (posSrc < numBytesInFiles + fileLength)
                                {
                                    // Determine how much to skip from the start of this file.
                                    long numBytesSkip = 0;
                                    if (posSrc > numBytesInFiles)
                                    {
                                        numBytesSkip = posSrc - numBytesInFiles;
                                    }

                                    // Determine how many bytes remain to write.
                                    var numBytesRemaining = fileLength - numBytesSkip;

                                    // Only the capped length is copied, so in the file where the
                                    // window starts, bytes from its position onward are left out
                                    // and replaced by the buffered lines below.
                                    fsSrc.Position = numBytesSkip;
                                    CoreUtilShared.CopyStream(fsSrc, zippedStream, numBytesRemaining);
                                }
                                
                                numBytesInFiles += fileLength;
                            }

                            // These include normal and ephemeral lines in order, restoring the
                            // tail cut from the files.
                            if (fileStreamsSrc.ephemeralEntries.entries.Count > 0)
                            {
                                writerDest.WriteLine("--- Log set to only show recent debug logs.  Recent Debug and Verbose logs start here ---");
                                foreach (var entry in fileStreamsSrc.ephemeralEntries.entries)
                                {
                                    writerDest.WriteLine(entry.log);
                                }
                            }
                        }
                    }
                }
                
                // Read after all the usings close, so it counts the finished archive.
                numBytes = msDest.Length;
                if (numBytes > maxNumBytesDest)
                {
                    bytesDest = new byte[0];
                    return false;
                }
                
                bytesDest = msDest.ToArray();
                return true;
            }
        }
    }
}
