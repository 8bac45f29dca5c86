// The start. Unity is the host that would load this client; it can't be had here, so this program does the engine's
// part and no more: it runs the [RuntimeInitializeOnLoadMethod] methods, builds the startup scene's objects (an
// AppManager object held inactive and the GameStartup that wakes it), gives the window's focus to the client once it
// is woken, and runs the Unity stand-in's frame loop (paced as the player paces it) until Application.Quit, or for
// the number of frames given with -frames N, after which it asks the client to quit. The rest of the command line
// reaches the client as Environment.GetCommandLineArgs, as Unity passes it on.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace LansaLix.Host
{
    public static class Program
    {
        // Frames to let the client run through its shutdown once it was asked to quit.
        private const int MaxShutdownFrames = 600;

        public static int Main(string[] args)
        {
            int frames = -1;
            int framesArg = Array.IndexOf(args, "-frames");
            if (framesArg >= 0 && framesArg + 1 < args.Length)
            {
                frames = int.Parse(args[framesArg + 1]);
            }

            Start();
            while (!EngineLoop.QuitRequested && (frames < 0 || Time.frameCount < frames))
            {
                EngineLoop.RunFrame();
            }

            if (!EngineLoop.QuitRequested)
            {
                Application.Quit();
                for (int i = 0; i < MaxShutdownFrames && !EngineLoop.QuitRequested; i++)
                {
                    EngineLoop.RunFrame();
                }
            }
            return EngineLoop.QuitRequested ? Application.ExitCode : 1;
        }

        /// <summary>
        /// What Unity does before the first frame: the load-time methods and the startup scene.
        /// </summary>
        public static void Start()
        {
            // The client names its log and replay folders from %AppData%, which Windows sets; elsewhere it is set here,
            // under the persistent data folder, so that they don't land in the working folder.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AppData")))
            {
                Environment.SetEnvironmentVariable("AppData", System.IO.Path.Combine(Application.persistentDataPath, "AppData"));
            }
            Assembly product = Assembly.Load("Assembly-CSharp");
            // The player's console log: the client logs to its own file, so its lines are passed on to the console
            // too, as a player started with "-logFile -" prints them.
            LansaLix.Log.AddProvider(new ConsoleLogProvider());
            RunInitializeOnLoadMethods(product, RuntimeInitializeLoadType.BeforeSceneLoad);
            BuildStartupScene(product);
            RunInitializeOnLoadMethods(product, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        private static void RunInitializeOnLoadMethods(Assembly product, RuntimeInitializeLoadType loadType)
        {
            foreach (MethodInfo method in product.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == loadType))
            {
                method.Invoke(null, null);
            }
        }

        /// <summary>
        /// The startup scene: its art (the loading image, the cross-scene prefabs) is missing here, so those stay
        /// blank placeholders (see Placeholders, which also builds the scenes loaded later).
        /// </summary>
        private static void BuildStartupScene(Assembly product)
        {
            Placeholders.Install(product);
            GameObject appManagerObject = new GameObject("AppManager");
            appManagerObject.SetActive(false);
            Component appManager = appManagerObject.AddComponent(product.GetType("LansaLix.AppManager", true));
            SetField(appManager, "_crossScenePrefabs", Placeholders.BuildCrossScenePrefabList());

            GameObject loadingScreenImage = new GameObject("LoadingScreenImage");
            loadingScreenImage.SetActive(false);

            GameObject startupObject = new GameObject("GameStartup");
            Type gameStartupType = product.GetType("LansaLix.GameStartup", true);
            Component gameStartup = startupObject.AddComponent(gameStartupType);
            SetField(gameStartup, "appManager", appManager);
            SetField(gameStartup, "loadingScreenImage", loadingScreenImage.transform);

            BuildLoadingScreenPlaceholder(product);
            BuildFallbackCameraPlaceholder(product);
            LoadLocalizationSettings();
            startupObject.AddComponent<WindowFocus>().appManagerObject = appManagerObject;
        }

        /// <summary>
        /// The player's window gains the focus once it shows the started client, and Unity then sends
        /// OnApplicationFocus(true): here at the end of the frame in which GameStartup woke the AppManager.
        /// </summary>
        private sealed class WindowFocus : MonoBehaviour
        {
            internal GameObject appManagerObject;

            private void LateUpdate()
            {
                if (!appManagerObject.activeInHierarchy)
                {
                    return;
                }
                Application.SetFocus(true);
                Destroy(this);
            }
        }

        /// <summary>
        /// The project's localization settings are engine content too: their locales ship as
        /// StreamingAssets/Locales.txt, one locale code a line, the first being the project locale. Their string tables
        /// are placeholders: a Msg table, in each locale, holds a chat line's formats, made of the arguments the client
        /// gives them (the sender's name and the text).
        /// </summary>
        private static void LoadLocalizationSettings()
        {
            UnityEngine.Localization.Tables.SharedTableData msg = ScriptableObject.CreateInstance<UnityEngine.Localization.Tables.SharedTableData>();
            msg.TableCollectionName = "Msg";
            msg.TableCollectionNameGuid = new Guid("6d736700-0000-0000-0000-000000000001");
            string text = "{" + MsgLocArg.Text.GetArgName() + "}";
            string fromName = "{" + MsgLocArg.UnitName.GetArgName() + "}: " + text;
            string localesPath = System.IO.Path.Combine(Application.streamingAssetsPath, "Locales.txt");
            foreach (string code in System.IO.File.ReadAllLines(localesPath).Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                UnityEngine.Localization.Locale locale = UnityEngine.Localization.Locale.CreateLocale(code);
                UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.AddLocale(locale);
                UnityEngine.Localization.Tables.StringTable table = ScriptableObject.CreateInstance<UnityEngine.Localization.Tables.StringTable>();
                table.SharedData = msg;
                table.LocaleIdentifier = locale.Identifier;
                foreach ((MsgLocKey key, string format) in new[] { (MsgLocKey.RawText, text), (MsgLocKey.ChatFormatNoParse, text), (MsgLocKey.ChatFormatDevTeam, text), (MsgLocKey.ChatFormatFromName, fromName), (MsgLocKey.ChatFormatFromNameNpc, fromName) })
                {
                    table.AddEntry(key.GetKey(), format);
                }
                UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.AddTable(table);
            }
        }

        /// <summary>
        /// The camera that shows while no world camera does is engine content of the start too: a blank placeholder
        /// camera under a root with an ApplicationBinding, through which it registers itself.
        /// </summary>
        private static void BuildFallbackCameraPlaceholder(Assembly product)
        {
            GameObject root = new GameObject("FallbackCameraRoot");
            root.AddComponent(product.GetType("LansaLix.ApplicationBinding", true));

            GameObject cameraObject = new GameObject("FallbackCamera");
            cameraObject.transform.SetParent(root.transform);
            Component fallbackCamera = cameraObject.AddComponent(product.GetType("LansaLix.FallbackCamera", true));
            SetField(fallbackCamera, "fallbackCamera", cameraObject.AddComponent<Camera>());
        }

        /// <summary>
        /// The loading screen's scene (its canvases, art and spinners) is engine content that is missing here. Every
        /// game state change waits for the loading screen's visual, so a blank placeholder stands in for that scene:
        /// a root with the scene's ApplicationBinding and the visual, holding empty objects for the parts its fields
        /// name. It draws nothing.
        /// </summary>
        private static void BuildLoadingScreenPlaceholder(Assembly product)
        {
            GameObject root = new GameObject("LoadingScreen");
            root.AddComponent(product.GetType("LansaLix.ApplicationBinding", true));

            GameObject visualObject = new GameObject("LoadingScreenVisual");
            visualObject.SetActive(false);
            visualObject.transform.SetParent(root.transform);
            Component visual = visualObject.AddComponent(product.GetType("LansaLix.LoadingScreenVisual", true));

            GameObject fullScreen = new GameObject("FullScreen");
            fullScreen.transform.SetParent(visualObject.transform);
            SetField(visual, "fullScreenCanvasGroup", fullScreen.AddComponent<CanvasGroup>());
            GameObject fullScreenArt = new GameObject("FullScreenArt");
            fullScreenArt.transform.SetParent(fullScreen.transform);
            SetField(visual, "fullScreenArt", fullScreenArt);
            foreach (string spinnerField in new[] { "spinnerForeground", "spinnerBackground", "spinnerFullScreen" })
            {
                GameObject spinnerObject = new GameObject(spinnerField);
                spinnerObject.SetActive(false);
                spinnerObject.transform.SetParent(visualObject.transform);
                Component spinner = spinnerObject.AddComponent(product.GetType("LansaLix.Spinner", true));
                SetField(spinner, "image", spinnerObject.AddComponent<UnityEngine.UI.Image>());
                SetField(visual, spinnerField, spinner);
            }
            visualObject.SetActive(true);
        }

        /// <summary>
        /// Prints the client's log lines: info and warnings to standard output, errors (their first line; the rest,
        /// such as a stack trace, stays in the client's log file) to standard error. Verbose and debug lines stay in
        /// the file.
        /// </summary>
        private sealed class ConsoleLogProvider : LansaLix.Logging.ILogProvider
        {
            public void Verbose(string log, LansaLix.LogOptions options) { }
            public void Debug(string log, LansaLix.LogOptions options) { }
            public void Info(string log, LansaLix.LogOptions options) => Console.Out.WriteLine(log);
            public void Warning(string log, LansaLix.LogOptions options) => Console.Out.WriteLine("Warning: " + FirstLine(log));
            public void Error(string log, LansaLix.LogOptions options) => Console.Error.WriteLine("Error: " + FirstLine(log));
            public void CloseLog() => Console.Out.Flush();

            private static string FirstLine(string log)
            {
                int end = log.IndexOf('\n');
                return end < 0 ? log : log.Substring(0, end).TrimEnd('\r');
            }
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
