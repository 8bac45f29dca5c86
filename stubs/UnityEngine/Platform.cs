// Stand-in for Unity's platform services (Screen, Display, Cursor, SystemInfo, QualitySettings, SortingLayer,
// Graphics, Gizmos, RenderSettings; the engine can't be had here). There is no window: the screen keeps the size
// that is set (1920x1080 at first) and reports what the machine is.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }
    public enum BatteryStatus { Unknown = 0, Charging = 1, Discharging = 2, NotCharging = 3, Full = 4 }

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
        public static float dpi => 96f;
        public static bool fullScreen
        {
            get => s_Mode != FullScreenMode.Windowed;
            set => s_Mode = value ? (s_Mode == FullScreenMode.Windowed ? FullScreenMode.FullScreenWindow : s_Mode) : FullScreenMode.Windowed;
        }
        public static FullScreenMode fullScreenMode { get => s_Mode; set => s_Mode = value; }
        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRateRatio = s_Rate };
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRateRatio = s_Rate },
            new Resolution { width = 1600, height = 900, refreshRateRatio = s_Rate },
            new Resolution { width = 1920, height = 1080, refreshRateRatio = s_Rate },
        };
        public static Rect safeArea => new Rect(0, 0, s_Width, s_Height);
        public static Rect[] cutouts => new Rect[0];
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = -1;
        public static float brightness { get; set; } = 1f;
        public static DisplayInfo mainWindowDisplayInfo => MainDisplay;
        public static Vector2Int mainWindowPosition { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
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

        public static AsyncOperation MoveMainWindowTo(in DisplayInfo display, Vector2Int position)
        {
            mainWindowPosition = position;
            return AsyncOperation.Completed();
        }
    }

    public class Display
    {
        private static readonly Display s_Main = new Display();
        public static Display main => s_Main;
        public static Display[] displays => new[] { s_Main };
        public static int activeEditorGameViewTarget => 0;
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
        public int systemWidth => Screen.mainWindowDisplayInfo.width;
        public int systemHeight => Screen.mainWindowDisplayInfo.height;
        public bool active => true;
        public void Activate() { }
        public void Activate(int width, int height, RefreshRate refreshRate) { }
        public void SetRenderingResolution(int w, int h) { }
        public static Vector3 RelativeMouseAt(Vector3 inputMouseCoordinates) => inputMouseCoordinates;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        public static string operatingSystem => Environment.OSVersion.ToString();
        public static OperatingSystemFamily operatingSystemFamily =>
            OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string deviceUniqueIdentifier => unsupportedIdentifier;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => unsupportedIdentifier;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => unsupportedIdentifier;
        public static int graphicsDeviceID => 0;
        public static int graphicsDeviceVendorID => 0;
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType => UnityEngine.Rendering.GraphicsDeviceType.Null;
        public static int graphicsShaderLevel => 0;
        public static bool graphicsMultiThreaded => false;
        public static int maxTextureSize => 16384;
        public static bool supportsComputeShaders => false;
        public static bool supportsInstancing => false;
        public static bool supportsShadows => false;
        public static bool supportsAudio => false;
        public static bool supportsGyroscope => false;
        public static bool supportsVibration => false;
        public static bool supportsAccelerometer => false;
        public static bool supportsLocationService => false;
        public static float batteryLevel => -1f;
        public static BatteryStatus batteryStatus => BatteryStatus.Unknown;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => false;
        public static bool SupportsTextureFormat(TextureFormat format) => false;
    }

    public static class QualitySettings
    {
        private static readonly string[] s_Names = { "Low", "Medium", "High" };
        private static int s_Level = 2;

        public static string[] names => (string[])s_Names.Clone();
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static int masterTextureLimit { get; set; }
        public static int globalTextureMipmapLimit { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static int maximumLODLevel { get; set; }
        public static int pixelLightCount { get; set; } = 4;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static float shadowDistance { get; set; } = 150f;
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static bool softParticles { get; set; }
        public static bool realtimeReflectionProbes { get; set; }
        public static bool billboardsFaceCameraPosition { get; set; }
        public static int maxQueuedFrames { get; set; } = 2;
        public static float resolutionScalingFixedDPIFactor { get; set; } = 1f;
        public static UnityEngine.Rendering.RenderPipelineAsset renderPipeline { get; set; }
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
        public static void IncreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(s_Level + 1);
        public static void DecreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(s_Level - 1);
        public static UnityEngine.Rendering.RenderPipelineAsset GetRenderPipelineAssetAt(int index) => null;
    }

    public struct SortingLayer
    {
        private int m_Id;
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
        public static int GetLayerValueFromName(string name) => Math.Max(0, Array.IndexOf(s_Names, name));
        public static int NameToID(string name) => Math.Max(0, Array.IndexOf(s_Names, name));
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

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void CopyTexture(Texture src, Texture dst) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static UnityEngine.Rendering.GraphicsTier activeTier { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color ambientLight { get; set; } = Color.gray;
        public static Color ambientSkyColor { get; set; } = Color.gray;
        public static Color ambientEquatorColor { get; set; } = Color.gray;
        public static Color ambientGroundColor { get; set; } = Color.gray;
        public static float ambientIntensity { get; set; } = 1f;
        public static UnityEngine.Rendering.AmbientMode ambientMode { get; set; }
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static Color subtractiveShadowColor { get; set; } = Color.gray;
    }

    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
}

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public enum StereoScreenCaptureMode { LeftEye = 1, RightEye = 2, BothEyes = 3 }

        // There is no screen to capture: nothing is written.
        public static void CaptureScreenshot(string filename) { }
        public static void CaptureScreenshot(string filename, int superSize) { }
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height);
        public static Texture2D CaptureScreenshotAsTexture(int superSize) => new Texture2D(Screen.width, Screen.height);
    }
}
