/*
 * Defines the serializable settings for where and how logs are written, plus a flag test for
 * LogOptions. LogConfig is copied field by field, optionally with a different file postfix, and
 * NormalizePaths lets the caller rewrite its directory path.
 */
using System;
using LansaLix.Logging;

namespace LansaLix
{
    #region Options
    [Serializable]
    public sealed class LogConfig
    {
        /// <summary>
        /// All bits set, so every log group is on by default.
        /// </summary>
        public LogGroups logGroups = (LogGroups)~0;
        public ShowDebugLogs showDebugLogs = ShowDebugLogs.Show;
        public bool logToFile = true;
        /// <summary>
        /// Holds an environment-variable token and Windows separators; NormalizePaths lets the
        /// caller expand it, and it is the only field that call touches.
        /// </summary>
        public string fileDir = "%AppData%\\..\\LocalLow\\LansaLix\\Inkbound\\debug-logs";
        public string fileName = "";
        public string filePostfix = "";
        public LogLevel logLevel;
        public bool appendToFile = false;
        public int maxFileSize;
        public bool keepOld = false;
        public int maxNumBytesOfOldToKeep;
        public string fileDirNameKeepOld = "";
        public LogConfig Copy(string logFilePostfixOverride = null)
        {
            return CopyTo(new LogConfig(), logFilePostfixOverride);
        }

        public LogConfig CopyTo(LogConfig copyTo, string logFilePostfixOverride = null)
        {
            copyTo.logGroups = logGroups;
            copyTo.logLevel = logLevel;
            copyTo.showDebugLogs = showDebugLogs;
            copyTo.logToFile = logToFile;
            copyTo.fileDir = fileDir;
            copyTo.fileName = fileName;
            // Only null keeps the source postfix; an empty-string override replaces it with an
            // empty one.
            copyTo.filePostfix = logFilePostfixOverride ?? filePostfix;
            copyTo.appendToFile = appendToFile;
            copyTo.maxFileSize = maxFileSize;
            copyTo.keepOld = keepOld;
            copyTo.maxNumBytesOfOldToKeep = maxNumBytesOfOldToKeep;
            copyTo.fileDirNameKeepOld = fileDirNameKeepOld;
            return copyTo;
        }

        public void NormalizePaths(Func<string, string> normalizeFn)
        {
            fileDir = normalizeFn(fileDir);
        }
    }

    public static class LogOptionsExtensions
    {
        public static bool IsEphemeral(this LogOptions logOptions)
        {
            return (logOptions & LogOptions.Ephemeral) != 0;
        }
    }
    #endregion
}
