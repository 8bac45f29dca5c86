// Stand-in for Unity's platform services (Screen, Display, Cursor, SystemInfo, QualitySettings, SortingLayer,
// ScreenCapture; the engine can't be had here). There is no window: the screen keeps the size
// that is set (1920x1080 at first) and reports what the machine is.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public struct RefreshRate : IEquatable<RefreshRate>, IComparable<RefreshRate>
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0.0 : (double)numerator / denominator;
        public bool Equals(RefreshRate other) => value == other.value;
        public override bool Equals(object obj) => obj is RefreshRate r && Equals(r);
        public override int GetHashCode() => value.GetHashCode();
        public int CompareTo(RefreshRate other) => value.CompareTo(other.value);
        public override string ToString() => value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    public struct Resolution
    {
        private int m_Width;
        private int m_Height;
        private RefreshRate m_RefreshRate;

        public int width { get => m_Width; set => m_Width = value; }
        public int height { get => m_Height; set => m_Height = value; }
        public RefreshRate refreshRateRatio { get => m_RefreshRate; set => m_RefreshRate = value; }

        [Obsolete("Resolution.refreshRate is obsolete. Use refreshRateRatio instead.")]
        public int refreshRate
        {
            get => (int)Math.Round(m_RefreshRate.value);
            set => m_RefreshRate = new RefreshRate { numerator = (uint)value, denominator = 1 };
        }

        public override string ToString() => string.Format("{0} x {1} @ {2}Hz", m_Width, m_Height, m_RefreshRate);
    }

    public struct DisplayInfo : IEquatable<DisplayInfo>
    {
        public ulong handle;
        public int width;
        public int height;
        public RefreshRate refreshRate;
        public RectInt workArea;
        public string name;

        public bool Equals(DisplayInfo other) => handle == other.handle && width == other.width && height == other.height && refreshRate.Equals(other.refreshRate) && workArea.Equals(other.workArea) && name == other.name;
        public override bool Equals(object obj) => obj is DisplayInfo d && Equals(d);
        public override int GetHashCode() => HashCode.Combine(handle, width, height, name);
    }

    public static class Screen
    {
        private static int s_Width = 1920;
        private static int s_Height = 1080;
        private static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;
        private static readonly RefreshRate s_Rate = new RefreshRate { numerator = 60, denominator = 1 };

        /// <summary>
        /// Fixed at 1920x1080 and 60 Hz whatever SetResolution is given, whereas Unity reports the
        /// real monitor.
        /// </summary>
        private static DisplayInfo MainDisplay => new DisplayInfo
        {
            handle = 1,
            width = 1920,
            height = 1080,
            refreshRate = s_Rate,
            workArea = new RectInt(0, 0, 1920, 1080),
            name = "Display 1",
        };

        public static int width => s_Width;
        public static int height => s_Height;
        public static bool fullScreen
        {
            get => s_Mode != FullScreenMode.Windowed;
            set => s_Mode = value ? (s_Mode == FullScreenMode.Windowed ? FullScreenMode.FullScreenWindow : s_Mode) : FullScreenMode.Windowed;
        }

        public static FullScreenMode fullScreenMode { get => s_Mode; set => s_Mode = value; }
        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRateRatio = s_Rate };
        /// <summary>
        /// Always these three sizes at 60 Hz, unlike Unity, which lists the modes the monitor
        /// supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRateRatio = s_Rate },
            new Resolution { width = 1600, height = 900, refreshRateRatio = s_Rate },
            new Resolution { width = 1920, height = 1080, refreshRateRatio = s_Rate },
        };
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static DisplayInfo mainWindowDisplayInfo => MainDisplay;

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        /// <summary>
        /// The preferred refresh rate is ignored, so currentResolution stays at 60 Hz; Unity asks
        /// for that rate. The overloads with a rate below do the same.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            s_Width = Math.Max(1, width);
            s_Height = Math.Max(1, height);
            s_Mode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate) => SetResolution(width, height, fullscreenMode);
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate) => SetResolution(width, height, fullscreenMode);

        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.Add(MainDisplay);
        }
    }

    public class Display
    {
        private static readonly Display s_Main = new Display();
        public static Display main => s_Main;
        /// <summary>
        /// Always active, and both Activate overloads do nothing, whereas Unity opens the display.
        /// </summary>
        public bool active => true;
        public void Activate() { }
        public void Activate(int width, int height, RefreshRate refreshRate) { }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// Ignored here: there is no cursor to change, while Unity sets the cursor image.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// processorFrequency, graphicsMemorySize, graphicsDeviceID and graphicsShaderLevel are
        /// fixed at 0, whereas Unity reports the machine's values.
        /// </summary>
        public static int processorFrequency => 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => unsupportedIdentifier;
        public static int graphicsDeviceID => 0;
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsShaderLevel => 0;
    }

    public static class QualitySettings
    {
        private static readonly string[] s_Names = { "Low", "Medium", "High" };
        private static int s_Level = 2;

        public static string[] names => (string[])s_Names.Clone();
        public static int vSyncCount { get; set; } = 1;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
    }

    public struct SortingLayer
    {
        private int m_Id;
        /// <summary>
        /// Only the one layer exists here, unlike Unity, which uses the project's sorting layers.
        /// </summary>
        private static readonly string[] s_Names = { "Default" };

        public int id => m_Id;
        public string name => IDToName(m_Id);
        public int value => GetLayerValueFromID(m_Id);
        public static SortingLayer[] layers
        {
            get
            {
                SortingLayer[] result = new SortingLayer[s_Names.Length];
                for (int i = 0; i < s_Names.Length; i++) result[i].m_Id = i;
                return result;
            }
        }

        public static int GetLayerValueFromID(int id) => id >= 0 && id < s_Names.Length ? id : 0;
        public static string IDToName(int id) => id >= 0 && id < s_Names.Length ? s_Names[id] : string.Empty;
        public static bool IsValid(int id) => id >= 0 && id < s_Names.Length;
    }

    public struct PropertyName : IEquatable<PropertyName>
    {
        internal int id;
        private readonly string m_Name;
        public PropertyName(string name) { m_Name = name; id = name == null ? 0 : name.GetHashCode(); }
        public PropertyName(PropertyName other) { m_Name = other.m_Name; id = other.id; }
        public PropertyName(int id) { m_Name = null; this.id = id; }
        public static bool IsNullOrEmpty(PropertyName prop) => prop.id == 0;
        public static bool operator ==(PropertyName lhs, PropertyName rhs) => lhs.id == rhs.id;
        public static bool operator !=(PropertyName lhs, PropertyName rhs) => lhs.id != rhs.id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is PropertyName p && Equals(p);
        public bool Equals(PropertyName other) => id == other.id;
        public static implicit operator PropertyName(string name) => new PropertyName(name);
        public static implicit operator PropertyName(int id) => new PropertyName(id);
        public override string ToString() => m_Name ?? string.Format("Unknown:{0}", id);
    }
}

namespace UnityEngine
{
    public static class ScreenCapture
    {
        // There is no screen to capture: nothing is written.
        public static void CaptureScreenshot(string filename) { }
        public static void CaptureScreenshot(string filename, int superSize) { }
    }
}
