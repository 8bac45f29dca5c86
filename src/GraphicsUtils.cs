using UnityEngine;

namespace LansaLix
{
    public static class GraphicsExtensions
    {
        public static bool IsSameDisplayCharacteristics(this DisplayInfo displayInfoA, DisplayInfo displayInfoB)
        {
            // Note that we do not test DisplayInfo.name.
            // On MacBook Pro, it is "Built-in Retina Display" at startup, and becomes "MacBook Pro" only after going into fullscreen.
            return displayInfoA.width == displayInfoB.width
                && displayInfoA.height == displayInfoB.height
                && displayInfoA.refreshRate.Equals(displayInfoB.refreshRate);
        }
    }

    public static class GraphicsSettingsSystemHelper
    {
        /// <summary>
        /// A case-insensitive substring match on either the vendor or the device name is enough to
        /// return true.
        /// </summary>
        public static bool IsLowEndGraphicsDevice()
        {
            var v = SystemInfo.graphicsDeviceVendor;
            var n = SystemInfo.graphicsDeviceName;
            // There's no hard distinction between low-end and high-end graphics card,
            // so just have a big list of keywords for low-end graphics card
#pragma warning disable CA1310
            if (v.Contains("intel", System.StringComparison.OrdinalIgnoreCase)
                || n.Contains("intel", System.StringComparison.OrdinalIgnoreCase)
            ) {
                return true;
            }
            return false;
        }
    }

    [System.Serializable]
    public struct WindowSettings
    {
        public const int CurrentVersion = 1;

        public int version; // for migration purpose
        public ResolutionSetting resolution;
        public bool exclusiveWhenInFullScreen;

        public int vSyncCount; // default == 0, vsync off
        // NOTE that if vsync is on, frame limiter will be ignored by unity engine, ironically.
        public int framerateForVsyncCount0; // if vsync is off, limit the fps with this value

        public static WindowSettings CreateDefault()
        {
            // Every field must be assigned below before return, because w is declared without new;
            // a new field left out here stops compilation.
            WindowSettings w;

            w.version = CurrentVersion;
            w.resolution = default;
            w.exclusiveWhenInFullScreen = false;

            w.vSyncCount = 0;
            w.framerateForVsyncCount0 = 60;

            return w;
        }

        // Additional field for accessibility (not serialized)

        public FullscreenOptions FullscreenOption
        {
            get
            {
                if (!resolution.fullScreen)
                {
                    return FullscreenOptions.Windowed;
                }

                if (exclusiveWhenInFullScreen)
                {
                    return FullscreenOptions.Exclusive;
                }
                else
                {
                    return FullscreenOptions.Borderless;
                }
            }
            set
            {
                // Both flags are written together so the getter reads back the same option.
                // Choosing Windowed also clears the exclusive flag, so switching back to
                // fullscreen later comes back as Borderless.
                resolution.fullScreen = value != FullscreenOptions.Windowed;
                exclusiveWhenInFullScreen = value == FullscreenOptions.Exclusive;
            }
        }

        public FullScreenMode FullScreenMode
        {
            get
            {
                if (!resolution.fullScreen)
                {
                    return FullScreenMode.Windowed;
                }

                // Same mapping as FullscreenOption: Exclusive is ExclusiveFullScreen and
                // Borderless is FullScreenWindow.
                if (exclusiveWhenInFullScreen)
                {
                    // Exclusive
                    return FullScreenMode.ExclusiveFullScreen;
                }
                else
                {
                    // Borderless
                    return FullScreenMode.FullScreenWindow;
                }
            }
        }

        public bool IsVSyncOn
        {
            get => vSyncCount != 0;
            // Any nonzero count reads as on, but setting true always stores 1, so a stored count
            // of 2 becomes 1.
            set => vSyncCount = value ? 1 : 0;
        }
        public string GetDebugDesc(bool prettyPrint = false)
        {
            return JsonSerializerShared.Serialize(this, prettyPrint);
        }
    }
} // namespace LansaLix
