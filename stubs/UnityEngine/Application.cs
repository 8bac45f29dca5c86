// Stand-in for Unity's UnityEngine.Application (the engine can't be had here). The data folders sit under a base
// folder: the environment variable LANSALIX_DATA_PATH when it is set, else the program's own folder
// (AppContext.BaseDirectory). persistentDataPath = <base>/PersistentData, streamingAssetsPath =
// <base>/StreamingAssets, dataPath = <base>. OpenURL opens nothing.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32,
        Stadia = 34,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37,
        PS5 = 38,
        LinuxServer = 41,
        WindowsServer = 42,
        OSXServer = 43
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Hindi = 42,
        Unknown = 43
    }

    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1,
        Full = 2
    }

    public static class Application
    {
        public const string DataPathVariable = "LANSALIX_DATA_PATH";

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;
        public static event Action unloading;
        public static event Action<bool> focusChanged;

        private static string BaseFolder
        {
            get
            {
                string fromEnv = Environment.GetEnvironmentVariable(DataPathVariable);
                string folder = string.IsNullOrEmpty(fromEnv) ? AppContext.BaseDirectory : fromEnv;
                return Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
        }

        public static string dataPath => BaseFolder;

        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(BaseFolder, "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath => Path.Combine(BaseFolder, "StreamingAssets");
        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(BaseFolder, "TemporaryCache");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// isPlaying is always true, and isEditor and isBatchMode are always false here however the
        /// program is run, whereas Unity reports the real state.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isBatchMode => false;
        public static bool isFocused { get; private set; } = true;

        /// <summary>
        /// Only the three desktop players are ever reported, picked from the host operating system,
        /// and any system other than Windows or macOS counts as Linux.
        /// </summary>
        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>
        /// version starts as "0.0.0" and identifier as empty unless something sets them, whereas
        /// Unity takes both from the player settings.
        /// </summary>
        public static string version { get; set; } = "0.0.0";
        public static string identifier { get; set; } = string.Empty;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Always English here, unlike Unity, which reports the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        private static readonly StackTraceLogType[] s_StackTraceTypes = { StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly };
        public static StackTraceLogType GetStackTraceLogType(LogType logType) => s_StackTraceTypes[(int)logType];

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    bool allowed;
                    try { allowed = handler(); }
                    catch (Exception e) { Debug.LogException(e); allowed = true; }
                    if (!allowed) return;
                }
            }
            ExitCode = exitCode;
            EngineLoop.RequestQuit();
        }

        /// <summary>The exit code given to Quit.</summary>
        public static int ExitCode { get; private set; }

        public static void OpenURL(string url) { }

        public static void Unload() => unloading?.Invoke();

        internal static bool HasLogListeners => logMessageReceived != null || logMessageReceivedThreaded != null;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            // As in Unity, logMessageReceived is raised on the main thread only.
            if (EngineLoop.IsMainThread)
                logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void RaiseQuitting() => quitting?.Invoke();

        // A new start of the player (EngineLoop.Reset) asks no earlier start's handlers, as a new process would.
        internal static void ResetQuitHandlers() => wantsToQuit = null;

        /// <summary>
        /// Tells the behaviours and focusChanged that the window gained or lost focus (the host calls it;
        /// Unity does it when the window's focus changes).
        /// </summary>
        public static void SetFocus(bool focus)
        {
            isFocused = focus;
            EngineLoop.SendToAll("OnApplicationFocus", focus);
            focusChanged?.Invoke(focus);
        }

        /// <summary>Tells the behaviours that the application was paused or resumed (OnApplicationPause).</summary>
        public static void SetPaused(bool paused) => EngineLoop.SendToAll("OnApplicationPause", paused);
    }

    public class UnityException : SystemException
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;
        private bool m_IsDone;

        public bool isDone => m_IsDone;
        public float progress { get; protected set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone) value(this);
                else m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        internal void SetProgress(float value) => progress = value;

        internal void Complete()
        {
            if (m_IsDone) return;
            progress = 1f;
            m_IsDone = true;
            Action<AsyncOperation> handlers = m_Completed;
            m_Completed = null;
            handlers?.Invoke(this);
        }

        internal static AsyncOperation Completed()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
