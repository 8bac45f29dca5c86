/*
 * Static facade that forwards every logging call to a log system created at startup: a client log
 * system, which ToggleLogSystem can swap for a null one. Setters and log calls all go to whichever
 * system is currently selected. Most log methods carry Conditional attributes, so the compiler
 * removes their calls, argument evaluation included, from callers built without
 * LANSALIX_LOGGING_ENABLED or LANSALIX_DEVELOPMENT; Assert and MaliciousBytesError carry none and
 * always run. The assert variants put the caller's member, file and line, which caller-info
 * attributes supply, into the message.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LansaLix.Logging;

namespace LansaLix
{
    public static class Log
    {
        #region Properties

        /// <summary>
        /// Read from the selected system, so while ToggleLogSystem(false) is in effect these report
        /// the null system's values.
        /// </summary>
        public static string LogPath => _logSystem.LogPath;
        public static LogLevel LogLevel => _logSystem.LogLevel;
        #endregion

        #region Setup
        private static LogSystem _logSystem;
        private static NullLogSystem _nullLogSystem;
        /// <summary>
        /// Keeps the client system while _logSystem points at the null one, so toggling back
        /// restores it along with its settings.
        /// </summary>
        private static LogSystem _activeLogSystem;
        /// <summary>
        /// DesyncTrace logs only while this is -2 or -1; it starts at 0, so tracing stays off until
        /// a caller sets it.
        /// </summary>
        public static int desyncTraceCurrentSimFrame;

        static Log()
        {
            Init();
        }
        
        private static void Init()
        {
            _activeLogSystem = new ClientLogSystem();
            _nullLogSystem = new NullLogSystem();
            // Both systems are created here, but only the client one is initialised.
            _logSystem = _activeLogSystem;
            
            _logSystem.Init();
        }

        public static void ToggleLogSystem(bool isActive)
        {
            // Only the reference is swapped; settings made while the null system is selected land
            // on it and do not carry over to the client system.
            _logSystem = isActive ? _activeLogSystem : _nullLogSystem;
        }
        
        // Used to reset the log system and it's assert guards on Editor enter play mode. 
        // Due to a Unity quirk, form more info see:
        // https://docs.unity3d.com/Manual/DomainReloading.html
        public static void OnEditorEnteredPlayMode()
        {
            // Reaches the selected system, so after ToggleLogSystem(false) the client system's
            // guards are not reset.
            _logSystem.OnEditorEnteredPlayMode();
        }

        public static void NoOp()
        {
            // We need NoOp because COnditional blitz out caller and I cannot get XButton to formulate a Call I can assign to Unity Event without it.
        }

        #endregion
        #region Public Interface
        public static void AddProvider(ILogProvider logProvider)
        {
            _logSystem.AddProvider(logProvider);
        }

        public static void RemoveProvider(ILogProvider logProvider)
        {
            _logSystem.RemoveProvider(logProvider);
        }

        public static Task<LogFileBytes> GetLogBytes(int maxLogFileSize)
        {
            return _logSystem.GetLogBytes(maxLogFileSize);
        }

        public static void SetLogGroups(LogGroups logGroups)
        {
            _logSystem.SetLogGroups(logGroups);
        }

        public static void SetLogLevel(LogLevel logLevel)
        {
            _logSystem.LogLevel = logLevel;
        }

        public static void SetShowDebugLogs(ShowDebugLogs showDebugLogs)
        {
            _logSystem.SetShowDebugLogs(showDebugLogs);
        }

        public static void SetErrorReporter(IAssertReporter errorReporter)
        {
            _logSystem.SetErrorReporter(errorReporter);
        }

        public static void SetWarningCollector(IWarningCollector warningCollector)
        {
            _logSystem.SetWarningCollector(warningCollector);
        }

        public static void SetMaliciousBytesHandler(IMaliciousBytesHandler maliciousBytesHandler)
        {
            _logSystem.SetMaliciousBytesHandler(maliciousBytesHandler);
        }

        public static void FlushCollectedWarnings()
        {
            _logSystem.FlushCollectedWarnings();
        }

        public static void SetErrorThrowsException(bool set)
        {
            _logSystem.SetErrorThrowsException(set);
        }

        public static string GetPreviousLogFilePath()
        {
            return _logSystem.GetPreviousLogFilePath();
        }

        public static bool HasUnityConsoleProvider()
        {
            return _logSystem.HasProvider<LogProviderUnityConsole>();
        }
        #endregion

        #region Log Functions
        /// <summary>
        /// Compiled in only with LANSALIX_DEVELOPMENT at the call site. Output also needs
        /// LANSALIX_LOGGING_ENABLED because of the inner call.
        /// </summary>
        [System.Diagnostics.Conditional("LANSALIX_DEVELOPMENT")]
        public static void Verbose(LogGroups group, string message, LogOptions options = LogOptions.None)
        {
            // The inner call's LANSALIX_LOGGING_ENABLED condition is decided where this file is
            // compiled, not at the caller of Verbose.
            VerboseLoggingEnabled(group, message, options);
        }
        
        [System.Diagnostics.Conditional("LANSALIX_LOGGING_ENABLED")]
        private static void VerboseLoggingEnabled(LogGroups group, string message, LogOptions options)
        {
            _logSystem.Verbose(group, options, message);
        }

        [System.Diagnostics.Conditional("LANSALIX_LOGGING_ENABLED")]
        public static void Debug(LogGroups group, string message, LogOptions options = LogOptions.None)
        {
            _logSystem.Debug(group, options, message);
        }

        [System.Diagnostics.Conditional("LANSALIX_LOGGING_ENABLED")]
        public static void Info(LogGroups group, string message, LogOptions options = LogOptions.None)
        {
            _logSystem.Info(group, options, message);
        }
        
        [System.Diagnostics.Conditional("LANSALIX_LOGGING_ENABLED")]
        public static void Warning(LogGroups group, string message, LogOptions options = LogOptions.None)
        {
            _logSystem.Warning(group, options, message);
        }

        [System.Diagnostics.Conditional("LANSALIX_LOGGING_ENABLED")]
        public static void Error
            (
            LogGroups group, 
            string message, 
            LogOptions options = LogOptions.None, 
            [CallerMemberName] string methodName = "???", 
            [CallerFilePath] string sourceFile = "???", 
            [CallerLineNumber] int lineNumber = 0
            )
        {
            // Member, file and line come from the compiler at the call site; the final true
            // differs from Assert, which passes false.
            _logSystem.Error(group, options, message, methodName, sourceFile, lineNumber, true);
        }

        [System.Diagnostics.Conditional("LANSALIX_LOGGING_ENABLED")]
        public static void LogAType
            (
                LogType logType,
                LogGroups logGroup,
                string message,
                LogOptions options = LogOptions.None,
                [CallerMemberName] string methodName = "???",
                [CallerFilePath] string sourceFile = "???",
                [CallerLineNumber] int lineNumber = 0
                )
        {
            _logSystem.LogAType(logType, logGroup, message, options, methodName, sourceFile, lineNumber);
        }
        
        /// <summary>
        /// Conditional too, so without LANSALIX_LOGGING_ENABLED shutdown never reaches the log
        /// system.
        /// </summary>
        [System.Diagnostics.Conditional("LANSALIX_LOGGING_ENABLED")]
        public static void Shutdown()
        {
            _logSystem.Shutdown();
        }
        
        public static void Assert
            (
            LogGroups group, 
            bool exprTrue, 
            string message = "", 
            LogOptions options = LogOptions.None, 
            [CallerMemberName] string methodName = "???", 
            [CallerFilePath] string sourceFile = "???", 
            [CallerLineNumber] int lineNumber = 0
            )
        {
            // Not conditional, so the expression is evaluated in every build; the message and
            // stack trace are built only when it is false.
            if (!exprTrue)
            {
                string errorMessage = $"Assert at {methodName} {sourceFile} line {lineNumber}" + 
                    (!String.IsNullOrEmpty(message) ? (", " + message) : "");
                errorMessage += Environment.NewLine + Environment.StackTrace;

                // The caller's location is already in the text, so the entry itself is attributed
                // to this method and to this file's own line, taken from the two helpers below.
                _logSystem.Error(group, options, errorMessage, nameof(Assert), GetOwnSourceFile(), GetOwnLineNumber(), false);
            }
        }

        /// <summary>
        /// The compiler fills sourceFile with the path of the file making the call, which for every
        /// call here is this file.
        /// </summary>
        private static string GetOwnSourceFile([CallerFilePath] string sourceFile = "???")
        {
            return sourceFile;
        }

        /// <summary>
        /// Same approach for the line: it returns the line of the call inside this file.
        /// </summary>
        private static int GetOwnLineNumber([CallerLineNumber] int lineNumber = 0)
        {
            return lineNumber;
        }

        /// <summary>
        /// Without LANSALIX_DEVELOPMENT the expression is not even evaluated, so it must have no
        /// side effects the caller relies on.
        /// </summary>
        [System.Diagnostics.Conditional("LANSALIX_DEVELOPMENT")]
        public static void AssertDev
            (
            LogGroups group, 
            bool exprTrue, 
            string message = "", 
            LogOptions options = LogOptions.None, 
            [CallerMemberName] string methodName = "???", 
            [CallerFilePath] string sourceFile = "???", 
            [CallerLineNumber] int lineNumber = 0
        )
        {
            // Passes the caller's location through explicitly, so the message names the caller of
            // AssertDev rather than this line.
            Assert(group, exprTrue, message, options, methodName, sourceFile, lineNumber);
        }

        /// <summary>
        /// Error with a format string, compiled in only with LANSALIX_DEVELOPMENT like AssertDev.
        /// </summary>
        [System.Diagnostics.Conditional("LANSALIX_DEVELOPMENT")]
        public static void ErrorDev(LogGroups group, string format, params object[] args)
        {
            // string.Format runs only in builds where this call is compiled in, and a format that
            // does not fit the args throws FormatException here. The recorded location is this
            // method's own, since it has no caller-info parameters.
            _logSystem.Error(group, LogOptions.None, string.Format(format, args), nameof(ErrorDev), GetOwnSourceFile(), GetOwnLineNumber(), true);
        }
        
        /// <summary>
        /// Same message as Assert, but logged at warning level and removed without
        /// LANSALIX_LOGGING_ENABLED.
        /// </summary>
        [System.Diagnostics.Conditional("LANSALIX_LOGGING_ENABLED")]
        public static void AssertWarning
            (
            LogGroups group, 
            bool exprTrue, 
            string message = "", 
            LogOptions options = LogOptions.None, 
            [CallerMemberName] string methodName = "???", 
            [CallerFilePath] string sourceFile = "???", 
            [CallerLineNumber] int lineNumber = 0
            )
        {
            if (!exprTrue)
            {
                string errorMessage = $"Assert at {methodName} {sourceFile} line {lineNumber}" + 
                                      (!String.IsNullOrEmpty(message) ? (", " + message) : "");
                errorMessage += Environment.NewLine + Environment.StackTrace;

                _logSystem.Warning(group, options, errorMessage);
            }
        }

        [System.Diagnostics.Conditional("LANSALIX_LOGGING_ENABLED")]
        public static void ProdWarningDevError
            (
            LogGroups group, 
            string message, 
            LogOptions options = LogOptions.None, 
            [CallerMemberName] string methodName = "???", 
            [CallerFilePath] string sourceFile = "???", 
            [CallerLineNumber] int lineNumber = 0
            )
        {
            // Decided at run time from the build type rather than by a compile symbol, so the same
            // compiled caller logs an error in development builds and a warning otherwise.
            if (CoreUtilShared.IsDevelopmentBuild())
            {
                _logSystem.Error(group, options, message, methodName, sourceFile, lineNumber, true);
            }
            else
            {
                _logSystem.Warning(group, options, message);
            }
        }

        public static void MaliciousBytesError
        (
            LogType logType,
            string message,
            LogOptions options = LogOptions.None,
            [CallerMemberName] string methodName = "???",
            [CallerFilePath] string sourceFile = "???",
            [CallerLineNumber] int lineNumber = 0
        )
        {
            // No Conditional attribute, so this is forwarded in every build.
            _logSystem.MaliciousBytesError(logType, message, options, methodName, sourceFile, lineNumber);
        }

        // Use this to debug Server desyncs without looping logs to client all the time
        [System.Diagnostics.Conditional("LANSALIX_DEVELOPMENT")]
        public static void DesyncTrace
        (
        string message = "", 
        [CallerMemberName] string methodName = "???", 
        [CallerFilePath] string sourceFile = "???", 
        [CallerLineNumber] int lineNumber = 0
        )
        {
            if (desyncTraceCurrentSimFrame == -2
                || desyncTraceCurrentSimFrame == -1)
            {
                string errorMessage = $"DesyncTrace: [frame {desyncTraceCurrentSimFrame}] {message} at {methodName} {sourceFile} line {lineNumber}";
                // Goes through Log.Info, which is conditional on LANSALIX_LOGGING_ENABLED, so
                // output needs both symbols.
                Log.Info(LogGroups.ServerDebug, errorMessage);
            }
        }
        #endregion
    }
}
