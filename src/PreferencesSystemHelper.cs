/*
 * Changes one field of the stored window, graphics-quality or accessibility preferences, or sets
 * the keybindings, replay-recording or language preferences, and announces the change on the event
 * system. Each single-field setter reads the current settings group from the preferences state,
 * edits one field, and hands the result to the matching group setter. That setter stores it and
 * queues a change event carrying the stored value. Every path that stores anything first checks
 * PreferencesLoaded, so a call made before preferences are loaded is dropped without storing
 * anything or raising an event.
 */
namespace LansaLix;

using LansaLix.EcsEventSystem;

public static class PreferencesSystemHelper
{

    /// <summary>
    /// Width and height replace the stored resolution's dimensions, and the resolution's fullScreen
    /// flag keeps its stored value.
    /// </summary>
    public static void SetWindowResolution(int width, int height, PreferencesSystem.State preferences, EventSystemState events)
    {
        var windowSettings = preferences.WindowSettings;

        windowSettings.resolution.width = width;
        windowSettings.resolution.height = height;

        SetWindowSettings(windowSettings, preferences, events);
    }

    public static void SetWindowMode(FullscreenOptions fullScreenOption, PreferencesSystem.State preferences, EventSystemState events, GraphicsSettingsSystem.State.IReadonly graphicsRo)
    {
        var windowSettings = preferences.WindowSettings;

        windowSettings.FullscreenOption = fullScreenOption;

        // Swap the resolution for a fullscreen or windowed one if we are changing mode
        if (windowSettings.resolution.fullScreen != graphicsRo.CurrentWindowSettings.resolution.fullScreen)
        {
            // graphicsRo supplies the window settings currently in effect, which can differ from
            // the stored preferences. When the stored resolution's fullScreen flag disagrees with
            // the applied one, the resolution is replaced with what GetToggledFullscreenResolution
            // returns for the stored flag; when they agree, the stored resolution is kept.
            windowSettings.resolution = GraphicsSettingsSystem.GetToggledFullscreenResolution(windowSettings.resolution.fullScreen, graphicsRo);
        }

        SetWindowSettings(windowSettings, preferences, events);
    }

    public static void SetVSyncOn(bool vSyncOn, PreferencesSystem.State preferences, EventSystemState events)
    {
        var windowSettings = preferences.WindowSettings;

        windowSettings.IsVSyncOn = vSyncOn;

        SetWindowSettings(windowSettings, preferences, events);
    }


    public static void SetTargetFramerate(int targetFramerate, PreferencesSystem.State preferences, EventSystemState events)
    {
        var windowSettings = preferences.WindowSettings;

        // The value is stored under framerateForVsyncCount0, and only this field changes, so
        // IsVSyncOn keeps its stored value.
        windowSettings.framerateForVsyncCount0 = targetFramerate;

        SetWindowSettings(windowSettings, preferences, events);
    }

    public static void SetWindowSettings(WindowSettings windowSettings, PreferencesSystem.State preferences, EventSystemState events)
    {
        // This is the shared gate for all window setters: until PreferencesLoaded is true, the new
        // settings are discarded and no EventOnWindowSettingsPrefsChanged is queued.
        if (!preferences.PreferencesLoaded)
        {
            return;
        }

        preferences.WindowSettings = windowSettings;
        events.AddEvent(EventOnWindowSettingsPrefsChanged.Create(preferences.WindowSettings));
    }

    public static void SetMsaa(MsaaType msaa, PreferencesSystem.State preferences, EventSystemState events)
    {
        var graphicsQuality = preferences.GraphicsQuality;
        // overrideMsaa is set together with msaa on every call, even when the chosen value matches
        // the current one.
        graphicsQuality.overrideMsaa = true;
        graphicsQuality.msaa = msaa;
        SetGraphicsQuality(graphicsQuality, preferences, events);
    }

    public static void SetGraphicsQuality(GraphicsQuality graphicsQuality, PreferencesSystem.State preferences, EventSystemState events)
    {
        if (!preferences.PreferencesLoaded)
        {
            return;
        }

        preferences.GraphicsQuality = graphicsQuality;
        events.AddEvent(EventOnGraphicsQualityPrefsChanged.Create(preferences.GraphicsQuality));
    }

    public static void SetIsScreenShakeDisabled(bool isScreenShakeDisabled, PreferencesSystem.State preferences, EventSystemState events)
    {
        var accessibilitySettings = preferences.AccessibilitySettings;
        accessibilitySettings.isScreenShakeDisabled = isScreenShakeDisabled;
        SetAccessibilitySettings(accessibilitySettings, preferences, events);
    }

    public static void SetAccessibilitySettings(AccessibilitySettings accessibilitySettings, PreferencesSystem.State preferences, EventSystemState events)
    {
        if (!preferences.PreferencesLoaded)
        {
            return;
        }

        preferences.AccessibilitySettings = accessibilitySettings;
        events.AddEvent(EventOnAccessibilitySettingsChanged.Create(preferences.AccessibilitySettings));
    }

    public static void SetKeybindings(string keybindingsJson, PreferencesSystem.State preferences, EventSystemState events)
    {
        if (!preferences.PreferencesLoaded)
        {
            return;
        }
        
        preferences.KeybindingsJson = keybindingsJson;
        // The event is created without arguments, so handlers get the new keybindings only by
        // reading KeybindingsJson from the preferences.
        events.AddEvent(EventOnKeybindingsChanged.Create());
    }

    public static void SetRecordFullReplay(bool recordFullReplay, PreferencesSystem.State preferences, EventSystemState events)
    {
        if (!preferences.PreferencesLoaded)
        {
            return;
        }

        // The flag is stored as GatherAdditionalDebuggingData; no separate full-replay field is
        // written.
        preferences.GatherAdditionalDebuggingData = recordFullReplay;

        events.AddEvent(EventOnFullReplayPrefChanged.Create());

    }

    public static void SetLanguageCodeOverride(string languageCode, PreferencesSystem.State preferences, EventSystemState events)
    {
        if (!preferences.PreferencesLoaded)
        {
            return;
        }

        preferences.LanguageCodeOverride = languageCode;

        events.AddEvent(EventOnLanguagePreferenceChanged.Create());
    }
}
