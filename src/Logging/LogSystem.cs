/*
 * Routes every log call through one filter and then to each registered provider, with errors
 * always passing the filter. The level methods all funnel into Write, which applies IsLogged, the
 * ShowRecent ephemeral marking and the ReduceDuplicates set before calling each provider under one
 * lock. Warning and Error then add warning collection, error reporting and the optional throw, but
 * only when Write actually delivered the message. Subclasses build their setup from a LogConfig
 * with the protected helpers for providers, log files and filter settings, while the provider list
 * and the duplicate set are guarded by _threadLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LansaLix.Logging
{
    /// <summary>
    /// Filters messages by group, level and debug setting, then hands them to every provider.
    /// Errors also go to the error reporter, warnings to the warning collector. With no providers
    /// every call does nothing, which is what NullLogSystem relies on.
    /// </summary>
    public abstract class LogSystem
    {
        /// <summary>
        /// One entry kept by a memory provider, so it can be written to a file later.
        /// </summary>
        public struct LogEntry
        {
            public LogType logType;
            public LogGroups logGroup;
            public string log;
            public LogOptions options;

            public LogEntry(LogType setLogType, LogGroups setLogGroup, string setLog, LogOptions setOptions)
            {
                logType = setLogType;
                logGroup = setLogGroup;
                log = setLog;
                options = setOptions;
            }
        }

        public string LogPath { get; protected set; }
        public LogLevel LogLevel { get; set; } = LogLevel.All;

        /// <summary>
        /// Every provider receives each message that passes the filter, in the order added; guarded
        /// by _threadLock, like _reducedDuplicates.
        /// </summary>
        protected List<ILogProvider> _loggers = new List<ILogProvider>();

        /// <summary>
        /// All bits set, so every group passes until SetLogGroups or SetLogSettings narrows the
        /// mask.
        /// </summary>
        private LogGroups _logGroups = (LogGroups)~0;
        private ShowDebugLogs _showDebugLogs = ShowDebugLogs.Show;
        private IAssertReporter _errorReporter;
        private IWarningCollector _warningCollector;
        private IMaliciousBytesHandler _maliciousBytesHandler;
        private bool _errorThrowsException;
        private string _previousLogFilePath;
        /// <summary>
        /// Holds the exact text of each message sent with ReduceDuplicates; a later message with
        /// the same text is dropped, and the set only grows until OnEditorEnteredPlayMode clears
        /// it.
        /// </summary>
        private readonly HashSet<string> _reducedDuplicates = new HashSet<string>();
        private readonly object _threadLock = new object();

        public abstract void Init();

        public abstract void OnError(string msg);

        /// <summary>
        /// Receives exceptions thrown by providers and by the file helpers, so a failing provider
        /// or file operation never stops logging; the base does nothing with them.
        /// </summary>
        protected virtual void LogFormatException(Exception ex, string msg)
        {
        }

        /// <summary>
        /// Editor play mode keeps static state, so the duplicate guard is cleared here.
        /// </summary>
        public virtual void OnEditorEnteredPlayMode()
        {
            lock (_threadLock)
            {
                _reducedDuplicates.Clear();
            }
        }

        #region Providers
        public void AddProvider(ILogProvider logProvider)
        {
            lock (_threadLock)
            {
                // Null and an already added provider are ignored, so no provider receives a
                // message twice.
                if (logProvider != null && !_loggers.Contains(logProvider))
                {
                    _loggers.Add(logProvider);
                }
            }
        }

        public void RemoveProvider(ILogProvider logProvider)
        {
            lock (_threadLock)
            {
                _loggers.Remove(logProvider);
            }
        }

        public bool HasProvider<T>() where T : ILogProvider
        {
            lock (_threadLock)
            {
                // Matches by type, so a subclass of T also counts.
                return _loggers.Any(logger => logger is T);
            }
        }

        /// <summary>
        /// Replaces every provider with the ones given; nulls are skipped.
        /// </summary>
        protected void SetLogProviders(params ILogProvider[] logProviders)
        {
            lock (_threadLock)
            {
                _loggers.Clear();
                foreach (var logProvider in logProviders)
                {
                    if (logProvider != null)
                    {
                        _loggers.Add(logProvider);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the file provider a config asks for. With keepOld, a log left by the previous run
        /// is moved into fileDirNameKeepOld first (trimmed to its last maxNumBytesOfOldToKeep
        /// bytes), and GetPreviousLogFilePath returns where it went.
        /// </summary>
        protected LogProviderFile CreateLogProviderFile(LogConfig config)
        {
            var fileDir = CoreUtilShared.NormalizePath(config.fileDir);
            // With no fixed name a timestamped name is used, so each run writes a fresh file and
            // keepOld only finds an existing file when fileName is set or two runs start in the
            // same second.
            var fileName = !string.IsNullOrEmpty(config.fileName)
                ? config.fileName
                : $"log-{DateTime.Now:yyyy-MM-dd-HH-mm-ss}{config.filePostfix}.log";
            var filePath = Path.Combine(fileDir, fileName);

            if (config.keepOld && File.Exists(filePath))
            {
                try
                {
                    var oldDir = Path.Combine(fileDir, config.fileDirNameKeepOld);
                    Directory.CreateDirectory(oldDir);
                    // For a fileName of game.log this is game-prev.log inside the keep-old folder,
                    // replaced each run because of FileMode.Create.
                    var oldPath = Path.Combine(oldDir, Path.GetFileNameWithoutExtension(fileName) + "-prev" + Path.GetExtension(fileName));
                    var bytes = File.ReadAllBytes(filePath);
                    // A limit of zero or less keeps the whole file; otherwise only the tail is
                    // kept, e.g. a 5000-byte log with a limit of 1000 writes offsets 4000 to 4999.
                    var numBytesToKeep = config.maxNumBytesOfOldToKeep > 0 ? Math.Min(bytes.Length, config.maxNumBytesOfOldToKeep) : bytes.Length;
                    using (var oldStream = new FileStream(oldPath, FileMode.Create, FileAccess.Write))
                    {
                        oldStream.Write(bytes, bytes.Length - numBytesToKeep, numBytesToKeep);
                    }
                    // The old file is deleted only after the copy is written, so a failure before
                    // this leaves it in place at the path the new provider then opens.
                    File.Delete(filePath);
                    _previousLogFilePath = oldPath;
                }
                catch (Exception e)
                {
                    // On any failure _previousLogFilePath keeps its earlier value and a file
                    // provider is still returned.
                    LogFormatException(e, $"Keeping old log {filePath}");
                }
            }

            return new LogProviderFile(filePath, config.appendToFile, config.maxFileSize);
        }

        /// <summary>
        /// Keeps the newest maxNumLogFiles "*.log" files in the folder of logPath and deletes the
        /// rest.
        /// </summary>
        protected void DeleteExcessLogs(string logPath, int maxNumLogFiles)
        {
            if (string.IsNullOrEmpty(logPath))
            {
                return;
            }

            try
            {
                // GetFullPath resolves a relative logPath against the current directory before its
                // folder is taken.
                var logDir = Path.GetDirectoryName(Path.GetFullPath(logPath));
                if (string.IsNullOrEmpty(logDir) || !Directory.Exists(logDir))
                {
                    return;
                }

                // A pattern search covers only the top folder, so the keep-old subfolder is
                // untouched; newest first, so Skip keeps the newest: with seven logs and
                // maxNumLogFiles 5 the two oldest go, and zero or less deletes them all.
                var excessFiles = new DirectoryInfo(logDir).GetFiles("*.log")
                    .OrderByDescending(fileInfo => fileInfo.LastWriteTimeUtc)
                    .Skip(maxNumLogFiles);
                foreach (var fileInfo in excessFiles)
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (IOException)
                    {
                        // A log still held open by another instance stays.
                    }
                }
            }
            catch (Exception e)
            {
                // A failure listing the folder ends the cleanup; a delete failing with anything
                // other than IOException also lands here and stops the remaining deletes.
                LogFormatException(e, $"DeleteExcessLogs {logPath}");
            }
        }

        protected void SetLogSettings(LogConfig config)
        {
            // Replaces all three filter settings at once; the error reporter, warning collector
            // and providers are left as they are.
            _logGroups = config.logGroups;
            LogLevel = config.logLevel;
            _showDebugLogs = config.showDebugLogs;
        }
        #endregion

        #region Settings
        public void SetLogGroups(LogGroups logGroups)
        {
            _logGroups = logGroups;
        }

        public void SetShowDebugLogs(ShowDebugLogs showDebugLogs)
        {
            _showDebugLogs = showDebugLogs;
        }

        public void SetErrorReporter(IAssertReporter errorReporter)
        {
            _errorReporter = errorReporter;
        }

        public void SetWarningCollector(IWarningCollector warningCollector)
        {
            _warningCollector = warningCollector;
        }

        public void SetMaliciousBytesHandler(IMaliciousBytesHandler maliciousBytesHandler)
        {
            _maliciousBytesHandler = maliciousBytesHandler;
        }

        public void FlushCollectedWarnings()
        {
            _warningCollector?.FlushCollectedWarnings();
        }

        public void SetErrorThrowsException(bool set)
        {
            _errorThrowsException = set;
        }

        public string GetPreviousLogFilePath()
        {
            return _previousLogFilePath;
        }

        /// <summary>
        /// The bytes come from the first file provider; null when there is none.
        /// </summary>
        public Task<LogFileBytes> GetLogBytes(int maxLogFileSize)
        {
            LogProviderFile fileProvider;
            lock (_threadLock)
            {
                // Only the provider reference is taken under the lock; the read runs after it is
                // released, so logging on other threads is not held up while bytes are gathered.
                fileProvider = _loggers.OfType<LogProviderFile>().FirstOrDefault();
            }

            return fileProvider != null ? fileProvider.GetLogBytes(maxLogFileSize) : Task.FromResult<LogFileBytes>(null);
        }
        #endregion

        #region Logging
        public void Verbose(LogGroups group, LogOptions options, string message)
        {
            Write(LogType.Verbose, group, options, message);
        }

        public void Debug(LogGroups group, LogOptions options, string message)
        {
            Write(LogType.Debug, group, options, message);
        }

        public void Info(LogGroups group, LogOptions options, string message)
        {
            Write(LogType.Info, group, options, message);
        }

        public void Warning(LogGroups group, LogOptions options, string message)
        {
            // Only a warning Write delivered is collected, so one filtered out by group or level,
            // or dropped as a duplicate, never reaches the collector; DontCollectWarning opts out
            // per call.
            if (Write(LogType.Warning, group, options, message) && (options & LogOptions.DontCollectWarning) == 0)
            {
                _warningCollector?.CollectWarning(message);
            }
        }

        /// <summary>
        /// Errors ignore the group filter and the level. With reportError the reporter gets the
        /// message with the caller's location.
        /// </summary>
        public void Error(LogGroups group, LogOptions options, string message, string methodName, string sourceFile, int lineNumber, bool reportError)
        {
            var fullMessage = $"{message} ({methodName} {Path.GetFileName(sourceFile)}:{lineNumber})";
            // Write refuses an error only when ReduceDuplicates drops a repeat of the same full
            // text, location included, so a repeated error skips OnError, the report and the
            // throw.
            if (!Write(LogType.Error, group, options, fullMessage))
            {
                return;
            }

            OnError(fullMessage);

            if (reportError && _errorReporter != null)
            {
                _errorReporter.Report(new ErrorReported(ErrorReportedType.Error, fullMessage), (options & LogOptions.BlockMainThread) != 0);
            }

            // The throw comes last, after providers, OnError and the reporter have all seen the
            // message.
            if (_errorThrowsException)
            {
                throw new Exception(fullMessage);
            }
        }

        public void LogAType(LogType logType, LogGroups logGroup, string message, LogOptions options, string methodName, string sourceFile, int lineNumber)
        {
            switch (logType)
            {
                case LogType.Verbose:
                    Verbose(logGroup, options, message);
                    break;
                case LogType.Debug:
                    Debug(logGroup, options, message);
                    break;
                case LogType.Info:
                    Info(logGroup, options, message);
                    break;
                case LogType.Warning:
                    Warning(logGroup, options, message);
                    break;
                // Error and any value not listed above end up here, always with reportError set.
                default:
                    Error(logGroup, options, message, methodName, sourceFile, lineNumber, true);
                    break;
            }
        }

        /// <summary>
        /// Bytes that fail to parse may be an attack: the handler decides what happens to the
        /// sender. A handled error is logged as a warning, so a bad client cannot flood error
        /// reports.
        /// </summary>
        public void MaliciousBytesError(LogType logType, string message, LogOptions options, string methodName, string sourceFile, int lineNumber)
        {
            // With no handler, or one returning false, the given type is kept; whatever type
            // results, the message is logged under Networking.
            var handled = _maliciousBytesHandler != null && _maliciousBytesHandler.HandleMaliciousBytesError(message);
            LogAType(handled ? LogType.Warning : logType, LogGroups.Networking, message, options, methodName, sourceFile, lineNumber);
        }

        public void Shutdown()
        {
            lock (_threadLock)
            {
                foreach (var logger in _loggers)
                {
                    // Afterwards the provider list is empty, so later calls log nothing until
                    // providers are added again.
                    logger.CloseLog();
                }

                _loggers.Clear();
            }
        }

        private bool IsLogged(LogType logType, LogGroups group)
        {
            // Errors skip the group, debug and level filters entirely.
            if (logType == LogType.Error)
            {
                return true;
            }

            // A group with several bits passes if any of them is enabled in the mask.
            if ((_logGroups & group) == 0)
            {
                return false;
            }

            if ((logType == LogType.Verbose || logType == LogType.Debug) && _showDebugLogs == ShowDebugLogs.Hide)
            {
                return false;
            }

            // The comparisons rely on LogType's declared order rising from Verbose to Error;
            // ErrorsOnly can return false because errors already returned true, and All or any
            // other level lets everything through.
            switch (LogLevel)
            {
                case LogLevel.DebugInfoWarningsAndErrors:
                    return logType >= LogType.Debug;
                case LogLevel.InfoWarningsAndErrors:
                    return logType >= LogType.Info;
                case LogLevel.WarningsAndErrors:
                    return logType >= LogType.Warning;
                case LogLevel.ErrorsOnly:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns false when the message is filtered out or is a repeat under ReduceDuplicates.
        /// With ShowRecent, debug and verbose lines are marked ephemeral so file providers keep
        /// only the recent ones.
        /// </summary>
        private bool Write(LogType logType, LogGroups group, LogOptions options, string message)
        {
            if (!IsLogged(logType, group))
            {
                return false;
            }

            // ShowRecent still logs the message but marks it Ephemeral, unlike Hide, which
            // IsLogged already filtered out.
            if ((logType == LogType.Verbose || logType == LogType.Debug) && _showDebugLogs == ShowDebugLogs.ShowRecent)
            {
                options |= LogOptions.Ephemeral;
            }

            lock (_threadLock)
            {
                // The duplicate check and delivery share one lock, so two threads logging the same
                // text still deliver it once.
                if ((options & LogOptions.ReduceDuplicates) != 0 && !_reducedDuplicates.Add(message))
                {
                    return false;
                }

                foreach (var logger in _loggers)
                {
                    try
                    {
                        switch (logType)
                        {
                            case LogType.Verbose:
                                logger.Verbose(message, options);
                                break;
                            case LogType.Debug:
                                logger.Debug(message, options);
                                break;
                            case LogType.Info:
                                logger.Info(message, options);
                                break;
                            case LogType.Warning:
                                logger.Warning(message, options);
                                break;
                            default:
                                logger.Error(message, options);
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // A throwing provider is passed on and skipped; the remaining providers
                        // still receive the message and Write still returns true.
                        LogFormatException(e, message);
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
