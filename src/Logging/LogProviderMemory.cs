/*
 * Keeps log lines in an in-memory list of LogSystem.LogEntry values, each tagged with its level,
 * the default log group and the same day, time and frame prefix the file provider builds, with no
 * size limit. GetLogs hands out the live list itself, so callers see later additions, and CloseLog
 * empties it.
 */
using System.Collections.Generic;
using System;
using System.Threading;

namespace LansaLix.Logging
{
    public class LogProviderMemory : ILogProvider
    {
        private List<LogSystem.LogEntry> _logs = new List<LogSystem.LogEntry>();
        /// <summary>
        /// Day of year at construction, passed to the shared prefix builder so the day counter
        /// matches the file provider's format.
        /// </summary>
        private int _startingDayOfYear;
        private Thread _mainThread;

        public LogProviderMemory()
        {
            this._startingDayOfYear = DateTime.UtcNow.DayOfYear;
            this._mainThread = Thread.CurrentThread;
        }

        public List<LogSystem.LogEntry> GetLogs()
        {
            return this._logs;
        }

        public void Verbose(string log, LogOptions options)
        {
            this._logs.Add(new LogSystem.LogEntry(LogType.Verbose, default(LogGroups), GetLogPrefix("V") + log, options));
        }

        public void Debug(string log, LogOptions options)
        {
            this._logs.Add(new LogSystem.LogEntry(LogType.Debug, default(LogGroups), GetLogPrefix("D") + log, options));
        }

        public void Info(string log, LogOptions options)
        {
            this._logs.Add(new LogSystem.LogEntry(LogType.Info, default(LogGroups), GetLogPrefix("I") + log, options));
        }

        public void Warning(string log, LogOptions options)
        {
            this._logs.Add(new LogSystem.LogEntry(LogType.Warning, default(LogGroups), GetLogPrefix("WARN") + log, options));
        }

        public void Error(string log, LogOptions options)
        {
            this._logs.Add(new LogSystem.LogEntry(LogType.Error, default(LogGroups), GetLogPrefix("ERROR") + log, options));
        }

        public void CloseLog()
        {
            this._logs.Clear();
        }

        private string GetLogPrefix(string levelPrefix)
        {
            return LogProviderFile.GetLogPrefix(levelPrefix, _startingDayOfYear);
        }
    }
}
