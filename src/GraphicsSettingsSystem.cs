/*
 * Keeps the window's resolution, vsync, frame-rate cap and MSAA in step with the player's
 * preferences and with the monitor the window sits on. Components pulls the shared state objects
 * from the application state, and State holds the supported resolution and frame-rate lists plus
 * the tracked window settings; the static methods all work on that passed-in state rather than on
 * fields of the system. Each frame, Update dispatches queued preference events, applies graphics
 * quality once its resource has loaded, and polls the screen for changes made outside the game. A
 * preference change calls Screen.SetResolution and then starts a coroutine that waits two frames
 * and reads back what was applied. A monitor change rebuilds the lists and retries the nearest
 * supported resolution until it holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LansaLix.ReplaySystem;
using LansaLix.ReplaySystem.UnityScreen;
using LansaLix.ReplaySystem.UnityTime;
using UnityEngine;
using LansaLix.Logging;
using Screen = LansaLix.ReplaySystem.UnityScreen.Screen;
using QualitySettings = LansaLix.ReplaySystem.UnityScreen.QualitySettings;
using Application = LansaLix.ReplaySystem.UnityScreen.Application;

namespace LansaLix
{
    /// <summary>
    /// Stateless system: everything it remembers lives in State, which is reached through
    /// Components, so Initialize, Update and Deinitialize all take the same Components instance.
    /// </summary>
    public sealed class GraphicsSettingsSystem : EcsSystem<GraphicsSettingsSystem.Components>
    {
        public sealed class Components : EcsComponents
        {
            public State graphics;
            public PreferencesSystem.State prefs;
            public EcsEventSystem.EventSystemState events;
            public IPlatformSystemStateReadonly platform;
            public ResourceRegistrySystem.State resources;

            /// <summary>
            /// Only stores references to objects owned by the application state; nothing is created
            /// here, so the graphics State outlives this system and keeps its lists across
            /// reinitialisation.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                prefs = appState.Preferences;
                graphics = appState.GraphicsSettings;
                events = appState.EventSystemState;
                platform = appState.Platform;
                resources = appState.ResourceRegistry;
            }
        }

        /// <summary>
        /// Implements its own read-only interface so callers outside the system can query
        /// resolutions and refresh rates without touching the mutable lists and coroutine handles.
        /// </summary>
        public class State : State.IReadonly
        {
            public interface IReadonly
            {
                ResolutionSetting SystemResolution { get; }
                ResolutionSetting SupportedFullScreenMax { get; }
                IReadOnlyList<ResolutionSetting> SupportedResolutions { get; }
                IReadOnlyList<ResolutionSetting> SupportedFullScreenResolutions { get; }
                IReadOnlyList<ResolutionSetting> SupportedWindowedResolutions { get; }
                IReadOnlyList<int> TargetFramerates { get; }
                WindowSettings CurrentWindowSettings { get; }
                int GetRefreshRate(ResolutionSetting resolution, int refreshRateFallback);

                bool IsMonitorResolutionChangeCoroutineRunning();
            }

            /// <summary>
            /// Always offered when resolution changing is supported, provided each passes the size,
            /// duplicate and monitor-width checks in AddSupportedResolution.
            /// </summary>
            public static ResolutionSetting[] resolutionsSpecial = new[]
            {
                ResolutionSetting.Create(1280, 720, true),
                ResolutionSetting.Create(1920, 1080, true),
            };

            /// <summary>
            /// Candidate frame-rate caps; RefreshResolutions adds only those strictly below the
            /// highest rate already collected, so a 144 Hz maximum yields 20, 30, 60 and 75 but not
            /// 144 again or 240.
            /// </summary>
            public static int[] targetFrameratesSpecial = new[]
            {
                20,
                30,
                60,
                75,
                144,
                240,
            };

            public ResolutionSetting SystemResolution { get; set; }
            public ResolutionSetting SupportedFullScreenMax { get; set; }
            /// <summary>
            /// Kept sorted by ascending width after RefreshResolutions, so index 0 is the narrowest
            /// full-screen mode.
            /// </summary>
            public List<ResolutionSetting> supportedFullScreenResolutions = new List<ResolutionSetting>(20);
            /// <summary>
            /// Kept sorted by descending width, so FindBestWindowedResolution's first match and its
            /// index-0 fallback are the largest candidates.
            /// </summary>
            public List<ResolutionSetting> supportedWindowedResolutions = new List<ResolutionSetting>(20);
            /// <summary>
            /// Filled alongside supportedFullScreenResolutions; every entry receives the system
            /// refresh rate passed into AddSupportedResolution, not a per-mode rate.
            /// </summary>
            public Dictionary<ResolutionSetting, int> refreshRates = new Dictionary<ResolutionSetting, int>();
            /// <summary>
            /// Unique values in descending order, maintained by AddTargetFramerate.
            /// </summary>
            public List<int> targetFramerates = new List<int>();
            public WindowSettings currentWindowSettings; //Need to keep track of whether the player has asked for exclusive, even when in windowed mode
            /// <summary>
            /// Last display seen by UpdateCurrentResolution; a difference from the current display
            /// triggers a full rebuild of the supported lists.
            /// </summary>
            public UnityEngine.DisplayInfo monitorDisplayInfo;
            /// <summary>
            /// Non-null while a preference change is waiting to be read back;
            /// DetectAndHandleExternalResolutionChange and TryToSetMonitorChangeResolution both
            /// back off while it is set.
            /// </summary>
            public Coroutine waitForResolutionChangeCoroutine;
            public CoroutineController tryMonitorResolutionChangeCoroutine;
            public EcsEventSystem.EventHandlers<Components> eventHandlers = new(SystemId.GraphicsSettingsSystem, true, LogGroups.Engine, "GraphicsSettingsSystem");
            /// <summary>
            /// Passed by ref to the replay recorder each frame so recording and playback see the
            /// same screen resolution.
            /// </summary>
            public UnityEngine.Resolution resolutionPrev;
            
            /// <summary>
            /// Alias for the full-screen list; windowed sizes are reached only through
            /// SupportedWindowedResolutions.
            /// </summary>
            public IReadOnlyList<ResolutionSetting> SupportedResolutions
            {
                get { return SupportedFullScreenResolutions; }
            }

            public IReadOnlyList<ResolutionSetting> SupportedFullScreenResolutions
            {
                get { return supportedFullScreenResolutions; }
            }

            public IReadOnlyList<ResolutionSetting> SupportedWindowedResolutions
            {
                get { return supportedWindowedResolutions; }
            }

            public IReadOnlyList<int> TargetFramerates
            {
                get { return targetFramerates; }
            }

            public WindowSettings CurrentWindowSettings
            {
                get { return currentWindowSettings; }
            }

            /// <summary>
            /// The fullScreen flag is forced to true before the lookup, so a windowed query can
            /// match an entry added in its full-screen form; unknown sizes return the caller's
            /// fallback.
            /// </summary>
            public int GetRefreshRate(ResolutionSetting resolution, int refreshRateFallback)
            {
                resolution.fullScreen = true;

                int refreshRate;
                if (!refreshRates.TryGetValue(resolution, out refreshRate))
                {
                    return refreshRateFallback;
                }
                else
                {
                    return refreshRate;
                }
            }

            /// <summary>
            /// Clearing the handle even when nothing was running matters, because a null handle is
            /// what tells the other methods that no preference change is in flight.
            /// </summary>
            public void StopResolutionChangeCoroutine()
            {
                if (waitForResolutionChangeCoroutine != null)
                {
                    GlobalMonoBehavior.Inst.StopCoroutine(waitForResolutionChangeCoroutine);
                }

                waitForResolutionChangeCoroutine = null;
            }

            public void StopMonitorResolutionChangeCoroutine()
            {
                // Unlike the other stop method, the controller reference is left in place;
                // IsMonitorResolutionChangeCoroutineRunning then relies on IsRunning to report
                // false.
                tryMonitorResolutionChangeCoroutine?.Stop();
            }

            public bool IsMonitorResolutionChangeCoroutineRunning()
            {
                return tryMonitorResolutionChangeCoroutine != null && tryMonitorResolutionChangeCoroutine.IsRunning();
            }
            
            public GraphicsSettingsResources graphicsSettingsResources = null;
        }

        /// <summary>
        /// Subscribes before the first resolution read. On this first call the stored monitor info
        /// still holds its default value, so unless that matches the real display the supported
        /// lists are built here.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.graphics.eventHandlers.Subscribe<EcsEventSystem.EventOnPreferencesLoaded>(comps.events, HandleEventPreferencesLoaded, true);
            comps.graphics.eventHandlers.Subscribe<EcsEventSystem.EventOnWindowSettingsPrefsChanged>(comps.events, HandleEventWindowSettingsPrefsChanged, true);
            comps.graphics.eventHandlers.Subscribe<EcsEventSystem.EventOnGraphicsQualityPrefsChanged>(comps.events, HandleEventGraphicsQualityPrefsChanged, true);

            UpdateCurrentResolution(false, comps.graphics, comps.prefs, comps.events, comps.platform);
        }

        public override void Deinitialize(Components comps)
        {
            // Unsubscribes before stopping the coroutines, so no late event can restart one after
            // teardown.
            comps.graphics.eventHandlers.UnsubscribeAll(comps.events);
            comps.graphics.StopResolutionChangeCoroutine();
            comps.graphics.StopMonitorResolutionChangeCoroutine();
        }

        /// <summary>
        /// Events run first, so a preference change handled this frame starts its wait coroutine
        /// before the external-change poll; the poll then sees the handle set and skips.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            comps.graphics.eventHandlers.HandleEvents(comps.events, comps);
            
            InitGraphicsQuality(comps);
            DetectAndHandleExternalResolutionChange(comps);
            
            // Record current screen resolution
            ReplayHelper.Replay.RecPlayScreenResolution(ref comps.graphics.resolutionPrev);
        }

        /// <summary>
        /// Rebuilds every resolution and frame-rate list from scratch for the current display.
        /// Example: a 1920x1080 60 Hz monitor reporting 1280x720, 1600x1200, 1920x1080 and
        /// 2560x1440 keeps 1280x720 and 1920x1080. 1600x1200 is dropped for its aspect ratio and
        /// 2560x1440 for being wider than the monitor. Only 1280x720 becomes windowed, since 1920
        /// is not at most 80% of 1920.
        /// </summary>
        static void RefreshResolutions(State graphics, IPlatformSystemStateReadonly platform)
        {
            graphics.SystemResolution = ResolutionSetting.Create(Screen.mainWindowDisplayInfo.width, Screen.mainWindowDisplayInfo.height, true);
            int systemAspectRatio = graphics.SystemResolution.GetAspectRatio();
            int systemRefreshRate = (int)Screen.mainWindowDisplayInfo.refreshRate.value;

            // All four collections are cleared together, which keeps the list and dictionary in
            // sync for the later Dictionary.Add.
            graphics.supportedFullScreenResolutions.Clear();
            graphics.supportedWindowedResolutions.Clear();
            graphics.refreshRates.Clear();
            graphics.targetFramerates.Clear();

            Log.Info(LogGroups.Engine, $"GraphicsSettingsSystem Init: systemResolution [{graphics.SystemResolution}], systemAspectRatio [{systemAspectRatio}], systemRefreshRate [{systemRefreshRate}]", LogOptions.Essential);

            if (DoesSupportChangingResolution(platform))
            {
                LogDebug("GraphicsSettingsSystem Init: Adding Unity reported resolutions:");
                foreach (var unityRes in Screen.resolutions)
                {
                    // Only modes matching the monitor's aspect ratio are accepted here.
                    ResolutionSetting res = ResolutionSetting.Create(unityRes, true);

                    if (AddSupportedResolution(res, systemRefreshRate, graphics, systemAspectRatio, false))
                    {
                        // Runs only when the size was newly added, so if the reported list repeats
                        // a size at several refresh rates, only the first occurrence's rate enters
                        // the frame-rate list.
                        AddTargetFramerate(unityRes.refreshRate, graphics);
                    }
                }

                if (graphics.supportedFullScreenResolutions.Count == 0)
                {
                    LogDebug("GraphicsSettingsSystem Init: Adding system resolution:");
                    // force skips the minimum-size and monitor-width checks, and -1 skips the
                    // aspect check, so an empty list gets at least the system resolution and
                    // First() below cannot throw.
                    AddSupportedResolution(graphics.SystemResolution, systemRefreshRate, graphics, -1, true);
                }
                
                graphics.SupportedFullScreenMax = graphics.supportedFullScreenResolutions.OrderByDescending(res => res.width).First();

                if (graphics.supportedWindowedResolutions.Count == 0)
                {
                    // Example: a 1920x1080 maximum gives 1440x810 and 960x540; both are at most
                    // 80% of the system width, so both become windowed sizes and are also added to
                    // the full-screen list.
                    LogDebug("GraphicsSettingsSystem Init: Adding workaround window resolutions");
                    float[] windowSizeMultipliers = new [] { .75f, .5f };
                    foreach (float windowSizeMultiply in windowSizeMultipliers)
                    {
                        AddSupportedResolution(ResolutionSetting.Create((int)(graphics.SupportedFullScreenMax.width * windowSizeMultiply), (int)(graphics.SupportedFullScreenMax.height * windowSizeMultiply), false), graphics.GetRefreshRate(graphics.SupportedFullScreenMax, systemRefreshRate), graphics, -1, false);
                    }
                }

                LogDebug("GraphicsSettingsSystem Init: Adding special resolutions:");
                foreach (ResolutionSetting resolution in State.resolutionsSpecial)
                {
                    AddSupportedResolution(resolution, systemRefreshRate, graphics);
                }

                if (graphics.supportedWindowedResolutions.Count == 0)
                {
                    //Add a fallback
                    LogDebug("GraphicsSettingsSystem Init: Adding fallback windows resolution");
                    // Last resort that makes the windowed list non-empty, which
                    // FindBestWindowedResolution and FindNearestSupportedResolution need for their
                    // index-0 access.
                    graphics.supportedWindowedResolutions.Add(ResolutionSetting.Create(graphics.SupportedFullScreenMax, false));
                }

                // Recomputed because the special resolutions may have been added since the first
                // maximum was taken.
                graphics.SupportedFullScreenMax = graphics.supportedFullScreenResolutions.OrderByDescending(res => res.width).First();
                var maxSupportedWindowedResolution = graphics.supportedWindowedResolutions.OrderByDescending(res => res.width).First();
                LogDebug($"GraphicsSettingsSystem Init: Max windowed resolution [{maxSupportedWindowedResolution}]");

                graphics.supportedFullScreenResolutions.Sort((resA, resB) =>
                {
                    return resA.width.CompareTo(resB.width);
                });

                graphics.supportedWindowedResolutions.Sort((resA, resB) =>
                {
                    return resB.width.CompareTo(resA.width);
                });

                // Guarantees at least one entry, so Max() below cannot throw on an empty list.
                AddTargetFramerate(systemRefreshRate, graphics);

                var maxFpsAdded = graphics.targetFramerates.Max();
                foreach (int targetFramerate in State.targetFrameratesSpecial)
                {
                    if (targetFramerate < maxFpsAdded)
                    {
                        AddTargetFramerate(targetFramerate, graphics);
                    }
                }
            }
            else
            {
                //On fixed resolution platforms, just add the resolutions we know about
                graphics.supportedFullScreenResolutions.Add(ResolutionSetting.Create(graphics.SystemResolution, true));
                graphics.supportedWindowedResolutions.Add(ResolutionSetting.Create(graphics.SystemResolution, false));
                graphics.SupportedFullScreenMax = graphics.supportedFullScreenResolutions[0];
                graphics.refreshRates.Add(graphics.SupportedFullScreenMax, systemRefreshRate);
                graphics.targetFramerates.Add(systemRefreshRate);
            }
        }

        /// <summary>
        /// Filters run in a fixed order: minimum size, aspect ratio, duplicate, then monitor width.
        /// force bypasses only the size and width checks. An accepted resolution goes into the
        /// full-screen list, also into the windowed list when narrow enough, and into refreshRates
        /// and the frame-rate list.
        /// </summary>
        static bool AddSupportedResolution(ResolutionSetting resolution, int refreshRate, State graphics, int requiredAspectRatio = -1, bool force = false)
        {
            if (!IsValidResolution(resolution.width, resolution.height) && !force)
            {
                LogDebug($"GraphicsSettingsSystem Init: Supported resolution filtered out [{resolution}], aspect ratio [{resolution.GetAspectRatio()}] (Is too small)");
                return false;
            }

            if (requiredAspectRatio > 0 && resolution.GetAspectRatio() != requiredAspectRatio)
            {
                LogDebug($"GraphicsSettingsSystem Init: Supported resolution filtered out [{resolution}], aspect ratio [{resolution.GetAspectRatio()}] (Has a different aspect ratio than monitor)");
                return false;
            }

            // This duplicate check keeps the later refreshRates.Add from throwing on an existing
            // key, since both collections receive the same entries and are cleared together.
            if (graphics.supportedFullScreenResolutions.Contains(resolution))
            {
                LogDebug($"GraphicsSettingsSystem Init: Supported resolution filtered out [{resolution}], aspect ratio [{resolution.GetAspectRatio()}] (Is a duplicate)");
                return false;
            }

            if (resolution.width > graphics.SystemResolution.width && !force)
            {
                LogDebug($"GraphicsSettingsSystem Init: Supported resolution filtered out [{resolution}], aspect ratio [{resolution.GetAspectRatio()}] (Larger than monitor resolution)");
                return false;
            }

            LogDebug($"GraphicsSettingsSystem Init: Supported resolution [{resolution}], refresh rate [{refreshRate}]");
            graphics.supportedFullScreenResolutions.Add(resolution);

            if (IsResolutionSmallEnoughForWindowed(resolution, graphics))
            {
                // The windowed copy is re-created with fullScreen false, while the full-screen
                // list keeps the resolution exactly as passed in.
                graphics.supportedWindowedResolutions.Add(ResolutionSetting.Create(resolution, false));
            }

            graphics.refreshRates.Add(resolution, refreshRate);

            AddTargetFramerate(refreshRate, graphics);

            return true;
        }

        /// <summary>
        /// Keeps the list unique and sorted from highest to lowest; for example, adding 144 to [60,
        /// 30] gives [144, 60, 30], and adding 60 again changes nothing.
        /// </summary>
        static void AddTargetFramerate(int framerate, State graphics)
        {
            if (!graphics.targetFramerates.Contains(framerate))
            {
                graphics.targetFramerates.Add(framerate);
                graphics.targetFramerates.Sort((fpsA, fpsB) =>
                {
                    return fpsB.CompareTo(fpsA);
                });
            }
        }

        /// <summary>
        /// False in the editor and on platforms reporting a fixed resolution; in both cases the
        /// lists hold only the system size and preference changes are ignored.
        /// </summary>
        static bool DoesSupportChangingResolution(IPlatformSystemStateReadonly platform)
        {
            return !CoreUtilShared.IsEditor() && !platform.IsFixedResolution();
        }

        /// <summary>
        /// Polls only while no preference change or monitor retry is pending, so resolution changes
        /// the game itself made are not mistaken for external ones.
        /// </summary>
        static void DetectAndHandleExternalResolutionChange(Components comps)
        {
            if (DoesSupportChangingResolution(comps.platform)
                && comps.graphics.waitForResolutionChangeCoroutine == null
                && !comps.graphics.IsMonitorResolutionChangeCoroutineRunning())
            {
                UpdateCurrentResolution(true, comps.graphics, comps.prefs, comps.events, comps.platform);
            }
        }

        /// <summary>
        /// Rebuilds the lists when the display changes, then compares what the screen reports with
        /// the tracked settings. A game-initiated read (false) adopts the screen's values and
        /// raises a window-changed event. An outside change (true) is only written into preferences
        /// when the size is supported; otherwise nothing changes and the same difference is seen
        /// again on the next poll.
        /// </summary>
        static void UpdateCurrentResolution(bool wasSetFromOutsideGame, State graphics, PreferencesSystem.State prefs, EcsEventSystem.EventSystemState events, IPlatformSystemStateReadonly platform)
        {
            if (!GraphicsExtensions.IsSameDisplayCharacteristics(graphics.monitorDisplayInfo, Screen.mainWindowDisplayInfo))
            {
                Log.Info(LogGroups.Engine, $"Monitor changed from [{graphics.monitorDisplayInfo.width} x {graphics.monitorDisplayInfo.height}] to [{Screen.mainWindowDisplayInfo.width} x {Screen.mainWindowDisplayInfo.height}]");
                graphics.monitorDisplayInfo = Screen.mainWindowDisplayInfo;

                RefreshResolutions(graphics, platform);

                events.AddEvent(EcsEventSystem.EventOnWindowOptionsChanged.Create());

                if (wasSetFromOutsideGame)
                {
                    // Only outside changes start the retry coroutine; an internal read after a
                    // monitor change just adopts whatever the screen reports.
                    TryToSetMonitorChangeResolution(graphics, prefs, events, platform);
                }
            }

            // Starts from the tracked settings so any field the screen doesn't report is carried
            // over unchanged into the comparison.
            WindowSettings windowSettingsUnity = graphics.currentWindowSettings;
            windowSettingsUnity.version = 1;
            windowSettingsUnity.resolution = ResolutionSetting.Create(Screen.width, Screen.height, Screen.fullScreen);
            // Outside full screen the screen cannot report exclusivity, so the previously tracked
            // choice is kept.
            windowSettingsUnity.exclusiveWhenInFullScreen = Screen.fullScreen ? Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen : graphics.currentWindowSettings.exclusiveWhenInFullScreen;
            windowSettingsUnity.vSyncCount = QualitySettings.vSyncCount;
            windowSettingsUnity.framerateForVsyncCount0 = Application.targetFrameRate;

            if (!windowSettingsUnity.Equals(graphics.currentWindowSettings))
            {
                if (!wasSetFromOutsideGame)
                {
                    Log.Info(LogGroups.Engine, $"Updating currentWindowSettings to [{windowSettingsUnity.GetDebugDesc(false)}]");
                    graphics.currentWindowSettings = windowSettingsUnity;
                    events.AddEvent(EcsEventSystem.EventOnWindowChanged.Create(graphics.currentWindowSettings));
                }
                else if (IsSupportedResolution(windowSettingsUnity.resolution, graphics))
                {
                    // In this branch currentWindowSettings is not updated directly; the change
                    // goes through preferences instead.
                    PreferencesSystemHelper.SetWindowSettings(windowSettingsUnity, prefs, events);
                }
            }
        }

        /// <summary>
        /// Leaving full screen picks a windowed size that fits the monitor, entering full screen
        /// always jumps to the widest supported full-screen mode, and any other request only
        /// changes the flag.
        /// </summary>
        public static ResolutionSetting GetToggledFullscreenResolution(bool fullScreenDesired, State.IReadonly graphicsRo)
        {
            ResolutionSetting resolutionCurrent = graphicsRo.CurrentWindowSettings.resolution;
            ResolutionSetting resolutionDesired = ResolutionSetting.Create(resolutionCurrent, fullScreenDesired);
            if (resolutionCurrent.fullScreen && !resolutionDesired.fullScreen)
            {
                //This is a little odd, but we have a special case for windowed in case they move their monitor
                var toggled = FindBestWindowedResolution(resolutionDesired, graphicsRo);
                if (!toggled.Equals(resolutionDesired))
                {
                    Log.Info(LogGroups.Engine, $"Shrinking screen resolution when going from full screen to windowed from [{resolutionDesired.GetDebugDesc()}] to [{toggled}]");
                }

                return toggled;
            }
            else if (!resolutionCurrent.fullScreen && resolutionDesired.fullScreen)
            {
                return graphicsRo.SupportedFullScreenMax;
            }
            else
            {
                return resolutionDesired;
            }
        }

        /// <summary>
        /// Applies both groups of saved settings once preferences are available, since the quality
        /// handler is a no-op until its resource has loaded.
        /// </summary>
        static void HandleEventPreferencesLoaded(EcsEventSystem.EventOnPreferencesLoaded ev, bool wasQueued, Components comps)
        {
            HandlePrefsChanged(comps, comps.prefs.WindowSettings);
            HandleGraphicsQualityPrefsChanged(comps, comps.prefs.GraphicsQuality);
        }

        static void HandleEventWindowSettingsPrefsChanged(EcsEventSystem.EventOnWindowSettingsPrefsChanged ev, bool wasQueued, Components comps)
        {
            HandlePrefsChanged(comps, ev.WindowSettings);
        }

        static void HandleEventGraphicsQualityPrefsChanged(EcsEventSystem.EventOnGraphicsQualityPrefsChanged ev, bool wasQueued, Components comps)
        {
            // Reads quality from the preferences state rather than from the event, so the current
            // stored value is what gets applied.
            HandleGraphicsQualityPrefsChanged(comps, comps.prefs.GraphicsQuality);
        }
        
        /// <summary>
        /// Applies stored window settings to the screen, then restarts the read-back coroutine so
        /// currentWindowSettings catches up two frames later. Any monitor retry in progress is
        /// stopped, because an explicit preference takes over.
        /// </summary>
        static void HandlePrefsChanged(Components comps, WindowSettings settingsPref)
        {
            if (!DoesSupportChangingResolution(comps.platform))
            {
                return;
            }

            // Settings from before version 1, or with no width, are replaced with defaults: the
            // nearest supported size to the widest full-screen mode, vsync on and a cap from the
            // current resolution's refresh rate (60 if unknown). These are written back to
            // preferences and not applied in this call.
            if (settingsPref.version < 1 || settingsPref.resolution.width == 0)
            {
                WindowSettings windowDefaults = WindowSettings.CreateDefault();
                windowDefaults.version = 1;
                windowDefaults.resolution = comps.graphics.SupportedFullScreenMax;
                windowDefaults.resolution.fullScreen = true;
                windowDefaults.resolution = FindNearestSupportedResolution(windowDefaults.resolution, comps.graphics);
                windowDefaults.framerateForVsyncCount0 = comps.graphics.GetRefreshRate(comps.graphics.currentWindowSettings.resolution, 60);
                windowDefaults.IsVSyncOn = true;
                PreferencesSystemHelper.SetWindowSettings(windowDefaults, comps.prefs, comps.events);

                Log.Info(LogGroups.Engine, $"Old screen settings version {settingsPref.version}.  Setting defaults: {windowDefaults.GetDebugDesc(false)}");
                return;
            }

            // Where full screen is forced, a windowed preference first inherits the current mode;
            // if the window is also windowed now, it falls back to the nearest supported size to
            // the widest full-screen mode.
            if (comps.platform.IsForcedFullscreen())
            {
                if (!settingsPref.resolution.fullScreen)
                {
                    settingsPref.resolution.fullScreen = comps.graphics.currentWindowSettings.resolution.fullScreen;
                }

                if (!settingsPref.resolution.fullScreen)
                {
                    settingsPref.resolution = comps.graphics.SupportedFullScreenMax;
                    settingsPref.resolution.fullScreen = true;
                    settingsPref.resolution = FindNearestSupportedResolution(settingsPref.resolution, comps.graphics);
                }
            }

            // The screen is touched only when size or full-screen mode differs from what is
            // tracked, which avoids resizing for a vsync or frame-rate-only change.
            if (!settingsPref.resolution.Equals(comps.graphics.currentWindowSettings.resolution)
            || settingsPref.FullScreenMode != comps.graphics.currentWindowSettings.FullScreenMode)
            {
                Log.Info(LogGroups.Engine, $"Setting screen resolution to [{settingsPref.GetDebugDesc(false)}]");
                if (IsValidResolution(settingsPref.resolution.width, settingsPref.resolution.height))
                {
                    Screen.SetResolution(settingsPref.resolution.width, settingsPref.resolution.height, settingsPref.FullScreenMode);
                }
                else
                {
                    Log.Info(LogGroups.Engine, $"Not setting screen resolution to [{settingsPref.GetDebugDesc(false)}] because it's too small");
                }
            }
            else if (!IsValidResolution(settingsPref.resolution.width, settingsPref.resolution.height))
            {
                var resNear = FindNearestSupportedResolution(settingsPref.resolution, comps.graphics);
                Log.Info(LogGroups.Engine, $"Screen resolution in preferences [{settingsPref.GetDebugDesc(false)}] is too small, so setting it to the nearest supported resolution [{resNear.GetDebugDesc()}]");
                //Set the fullscreen but not to full res
                Screen.SetResolution(resNear.width, resNear.height, settingsPref.FullScreenMode);
            }
            
            int[] validVSyncValues = {
                0,
                1,
                2,
                3,
                4
            };

            // Values outside 0 to 4 leave the current vsync count in place and only log a warning.
            if (IEnumerableUtility.IndexOf(validVSyncValues, settingsPref.vSyncCount) >= 0)
            {
                QualitySettings.vSyncCount = settingsPref.vSyncCount;
                Log.Info(LogGroups.Engine, $"Setting VSync count to: {settingsPref.vSyncCount}");
            }
            else
            {
                Log.Warning(LogGroups.Engine, $"Did not set VSync to invalid value: {settingsPref.vSyncCount}.  Valid values: {String.Join(", ", validVSyncValues)}");
            }

            bool wasTargetFramerateSet = false;
            // A cap below 5 leaves Application.targetFrameRate unchanged; the warning is logged
            // only when vsync is on.
            if (settingsPref.framerateForVsyncCount0 >= 5) //A lower value is invalid
            {
                Application.targetFrameRate = settingsPref.framerateForVsyncCount0;
                wasTargetFramerateSet = true;
                Log.Info(LogGroups.Engine, $"Setting target framerate when VSync is off: {settingsPref.framerateForVsyncCount0}");
            }
            else if (settingsPref.vSyncCount > 0)
            {
                Log.Warning(LogGroups.Engine, $"Did not set target framerate when VSync is off to invalid value: {settingsPref.framerateForVsyncCount0}.  Value cannot be less than: {5}");
            }

            if (wasTargetFramerateSet)
            {
                // Adds a custom cap to the frame-rate list so it appears among the offered choices
                // even if it was not in the built list.
                AddTargetFramerate(Application.targetFrameRate, comps.graphics);
            }

            comps.graphics.StopResolutionChangeCoroutine();
            comps.graphics.StopMonitorResolutionChangeCoroutine();
            // No callback is passed; success is only logged, and the handle blocks external-change
            // polling until the coroutine clears it.
            comps.graphics.waitForResolutionChangeCoroutine = GlobalMonoBehavior.Inst.StartCoroutine(WaitForResolutionChangeCoroutine(settingsPref, null, comps.graphics, comps.prefs, comps.events, comps.platform));
        }

        /// <summary>
        /// Waits two frames for the new mode to settle, then reads it back with a game-initiated
        /// update and reports whether the result equals the requested settings. It can run on its
        /// own or nested inside the monitor retry loop.
        /// </summary>
        static IEnumerator WaitForResolutionChangeCoroutine(WindowSettings resolutionPref, Action<bool> completedCallback, State graphics, PreferencesSystem.State prefs, EcsEventSystem.EventSystemState events, IPlatformSystemStateReadonly platform)
        {
            yield return null;
            yield return null;

            UpdateCurrentResolution(false, graphics, prefs, events, platform);
            if (!graphics.currentWindowSettings.resolution.fullScreen)
            {
                //Unity doesn't store the value of exclusive if it's not fullscreen, so we maintain the preference manually here
                graphics.currentWindowSettings.exclusiveWhenInFullScreen = resolutionPref.exclusiveWhenInFullScreen;
            }

            var resolutionSetSuccessfully = graphics.currentWindowSettings.Equals(resolutionPref);
            if (!resolutionSetSuccessfully)
            {
                Log.Info(LogGroups.Engine, $"Screen resolution wasn't set to [{resolutionPref.GetDebugDesc(false)}] it was set to [{graphics.currentWindowSettings.GetDebugDesc(false)}]");
            }

            if (completedCallback != null)
            {
                completedCallback(resolutionSetSuccessfully);
            }

            // Only reached when the coroutine finishes; if it is stopped early,
            // StopResolutionChangeCoroutine clears the handle instead.
            graphics.waitForResolutionChangeCoroutine = null;
        }

        /// <summary>
        /// Starts the retry loop after an outside monitor change unless a preference change is
        /// already being read back; any earlier retry loop is stopped first so only one runs.
        /// </summary>
        static void TryToSetMonitorChangeResolution(State graphics, PreferencesSystem.State prefs, EcsEventSystem.EventSystemState events, IPlatformSystemStateReadonly platform)
        {
            if (graphics.waitForResolutionChangeCoroutine != null)
            {
                //Don't mess with things if we're already setting a resolution
                return;
            }

            graphics.StopMonitorResolutionChangeCoroutine();
            graphics.tryMonitorResolutionChangeCoroutine = GlobalMonoBehavior.Inst.StartCoroutineController(TryToSetMonitorChangeResolutionCoroutine(graphics, prefs, events, platform));
        }

        /// <summary>
        /// Repeatedly applies the nearest supported size and reads it back, saving it to
        /// preferences only after three consecutive successful reads; any failure resets the count.
        /// The nested read-back is yielded directly rather than started, so its handle stays null,
        /// and the assertion checks that no preference change started in between.
        /// </summary>
        static IEnumerator TryToSetMonitorChangeResolutionCoroutine(State graphics, PreferencesSystem.State prefs, EcsEventSystem.EventSystemState events, IPlatformSystemStateReadonly platform)
        {
            yield return null;
            yield return null;

            //If the monitor changed resolution, set our window to the nearest resolution
            WindowSettings settings = graphics.currentWindowSettings;
            settings.resolution = FindNearestSupportedResolution(settings.resolution, graphics);

            int numSuccesses = 0;
            const int maxTries = 10;
            for (int i = 0; i < 13; ++i)
            {
                Log.Assert(LogGroups.Engine, graphics.waitForResolutionChangeCoroutine == null);

                Log.Info(LogGroups.Engine, $"Monitor resolution changed: Setting window to nearest supported resolution [{settings.resolution.GetDebugDesc()}] try {i + 1}/{maxTries}");

                Screen.SetResolution(settings.resolution.width, settings.resolution.height, settings.FullScreenMode);

                bool wasSuccessful = false;
                yield return WaitForResolutionChangeCoroutine(settings, delegate (bool result) { wasSuccessful = result; }, graphics, prefs, events, platform);
                if (wasSuccessful)
                {
                    ++numSuccesses;
                    const int minSuccesses = 3;
                    if (numSuccesses >= minSuccesses)
                    {
                        PreferencesSystemHelper.SetWindowSettings(settings, prefs, events);
                        break;
                    }
                }
                else
                {
                    numSuccesses = 0;
                }

                // Half a second between attempts gives the display time to settle before the next
                // retry.
                yield return new ReplaySystem.UnityTime.WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// The windowed flag is ignored by forcing fullScreen true, because membership is checked
        /// only against the full-screen list.
        /// </summary>
        static bool IsSupportedResolution(ResolutionSetting resolution, State.IReadonly graphicsRo)
        {
            resolution.fullScreen = true; //Ensure matching of fullScreen values;
            foreach (ResolutionSetting resSupported in graphicsRo.SupportedFullScreenResolutions)
            {
                if (resSupported.Equals(resolution))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps the desired size if it is narrow enough for a window. Otherwise it takes the
        /// widest windowed size with the desired aspect ratio, then the widest with the monitor's
        /// ratio, then the widest windowed size of any ratio. This relies on the descending sort
        /// and on the list not being empty.
        /// </summary>
        static ResolutionSetting FindBestWindowedResolution(ResolutionSetting resolutionDesired, State.IReadonly graphicsRo)
        {
            if (IsResolutionSmallEnoughForWindowed(resolutionDesired, graphicsRo))
            {
                return resolutionDesired;
            }

            foreach (ResolutionSetting resSupported in graphicsRo.SupportedWindowedResolutions)
            {
                if (resSupported.GetAspectRatio() == resolutionDesired.GetAspectRatio())
                {
                    return resSupported;
                }
            }

            foreach (ResolutionSetting resSupported in graphicsRo.SupportedWindowedResolutions)
            {
                if (resSupported.GetAspectRatio() == graphicsRo.SystemResolution.GetAspectRatio())
                {
                    return resSupported;
                }
            }


            return graphicsRo.SupportedWindowedResolutions[0];
        }

        /// <summary>
        /// Chooses by height alone from the list matching the requested mode; the strict comparison
        /// keeps the earlier entry on ties. Example: full-screen list [1280x720, 1920x1080] and a
        /// height of 1000 gives differences 280 and 80, so 1920x1080 is chosen. The result then
        /// takes the requested fullScreen flag.
        /// </summary>
        static ResolutionSetting FindNearestSupportedResolution(ResolutionSetting resolutionCurrent, State.IReadonly graphicsRo)
        {
            IReadOnlyList<ResolutionSetting> resolutions = resolutionCurrent.fullScreen ? graphicsRo.SupportedFullScreenResolutions : graphicsRo.SupportedWindowedResolutions;
            ResolutionSetting resolutionNear = resolutions[0];
            int smallestHeightDiff = Math.Abs(resolutionNear.height - resolutionCurrent.height);

            foreach (ResolutionSetting resSupported in resolutions)
            {
                int heightDiff = Math.Abs(resSupported.height - resolutionCurrent.height);
                if (heightDiff < smallestHeightDiff)
                {
                    smallestHeightDiff = heightDiff;
                    resolutionNear = resSupported;
                }
            }

            resolutionNear.fullScreen = resolutionCurrent.fullScreen;

            return resolutionNear;
        }

        /// <summary>
        /// A size counts as windowed only when its width is at most 1/1.25 = 80% of the monitor
        /// width; on a 1920-wide monitor that allows widths up to 1536.
        /// </summary>
        static bool IsResolutionSmallEnoughForWindowed(ResolutionSetting resolution, State.IReadonly graphicsRo)
        {
            const float minScale = 1.25f;
            return (float)resolution.width / (float)graphicsRo.SystemResolution.width <= 1f / minScale;
        }

        /// <summary>
        /// Diagnostic text: the tracked window settings, then one line per display in the layout
        /// with size, refresh rate and work area.
        /// </summary>
        public static string DumpDisplayInfo(State.IReadonly graphicsRo)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("current res: [" + graphicsRo.CurrentWindowSettings.GetDebugDesc(false) + "]");

            var layout = new List<UnityEngine.DisplayInfo>();
            Screen.GetDisplayLayout(layout);
            foreach (var display in layout)
            {
                sb.AppendLine($"display {display.name}: [{display.width} x {display.height}], refresh rate {display.refreshRate.value.ToString("f2")}, work area {display.workArea}");
            }

            return sb.ToString();
        }

        static bool IsValidResolution(int width, int height)
        {
            // Minimum accepted size is 320x200; smaller preference values are never applied
            // directly.
            return width >= 320 && height >= 200;
        }

        static void LogDebug(string msg)
        {
        }

        /// <summary>
        /// Called every frame, so the resource lookup repeats until it succeeds; after that,
        /// quality is applied once here and later only through preference events.
        /// </summary>
        static void InitGraphicsQuality(Components comps)
        {
            if (comps.graphics.graphicsSettingsResources == null)
            {
                comps.graphics.graphicsSettingsResources = comps.resources.GetResource<GraphicsSettingsResources>("GraphicsSettingsResources");
                if (comps.graphics.graphicsSettingsResources != null)
                {
                    HandleGraphicsQualityPrefsChanged(comps, comps.prefs.GraphicsQuality);
                }
            }
        }

        static void HandleGraphicsQualityPrefsChanged(Components comps, GraphicsQuality graphicsQuality)
        {
            if (comps.graphics.graphicsSettingsResources == null)
            {
                return;
            }

            // In the editor the pipeline asset is left unchanged.
            if (CoreUtilShared.IsEditor())
            {
                Log.Info(LogGroups.Engine, "Setting graphics quality: Setting to default values in the Editor.  They may only be overridden in a standalone build.");
                return;
            }

            // The MSAA enum value is cast straight to a sample count on the pipeline asset, so its
            // numeric values must be valid sample counts.
            comps.graphics.graphicsSettingsResources.pipelineAsset.msaaSampleCount = (int)graphicsQuality.Msaa;
            Log.Info(LogGroups.Engine, $"Setting graphics quality: MSAA: {graphicsQuality.Msaa}");
        }
    }
}
