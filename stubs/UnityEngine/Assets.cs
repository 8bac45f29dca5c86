// Stand-in for Unity's asset types (Texture, Texture2D, RenderTexture, Sprite, Material, Shader, TextAsset,
// AnimationClip, ...; the engine can't be had here): they hold what is set and return it, and render nothing.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        YUY2 = 21, RGB9e5Float = 22, BC4 = 26, BC5 = 27, BC6H = 24, BC7 = 25, DXT1Crunched = 28, DXT5Crunched = 29,
        ETC_RGB4 = 34, EAC_R = 41, ETC2_RGB = 45, ETC2_RGBA8 = 47, ASTC_4x4 = 48, RG16 = 62, R8 = 63, RG32 = 72, RGB48 = 73, RGBA64 = 74
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23, RGBAUShort = 24, RG16 = 25, BGRA10101010_XR = 26, BGR101010_XR = 27, R16 = 28 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public UnityEngine.Rendering.TextureDimension dimension => UnityEngine.Rendering.TextureDimension.Tex2D;
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// Pixels are kept as Color32, so SetPixel and SetPixels reduce each channel to a byte
        /// whatever the format, whereas Unity keeps full precision for float and half formats.
        /// </summary>
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            base.width = width;
            base.height = height;
            format = textureFormat;
            m_Pixels = new Color32[Math.Max(0, width * height)];
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount > 1, linear) { }

        public TextureFormat format { get; private set; }

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, format, false);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            base.width = width;
            base.height = height;
            this.format = format;
            m_Pixels = new Color32[Math.Max(0, width * height)];
            return true;
        }

        public bool Resize(int width, int height) => Reinitialize(width, height);
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_Pixels[y * width + x] = color;
        }

        public Color[] GetPixels()
        {
            Color[] pixels = new Color[m_Pixels.Length];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = m_Pixels[i];
            return pixels;
        }

        public void SetPixels(Color[] colors)
        {
            // A colour array of the wrong size is accepted here and only the overlapping pixels
            // are copied, whereas Unity rejects an array smaller than the texture.
            for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i];
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        /// <summary>
        /// ReadPixels copies nothing here, so the texture keeps its old pixels, unlike Unity, which
        /// reads them from the active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
    }

    // There is no image codec here: nothing is decoded (the texture stays as it was) and nothing is encoded.
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => false;
        public static byte[] EncodeToJPG(this Texture2D tex) => new byte[0];
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            base.width = width;
            base.height = height;
            this.depth = depth;
            this.format = format;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat) { }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format) { }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        /// <summary>
        /// The descriptor is rebuilt from size, format and depth only, so useMipMap and
        /// autoGenerateMips set on this texture are not carried into it, whereas Unity's descriptor
        /// includes them.
        /// </summary>
        public RenderTextureDescriptor descriptor => new RenderTextureDescriptor(width, height, format, depth);
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int depthBufferBits { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool sRGB { get; set; }
        public UnityEngine.Rendering.TextureDimension dimension { get; set; }
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits = 0)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            volumeDepth = 1;
            useMipMap = false;
            autoGenerateMips = true;
            sRGB = colorFormat != RenderTextureFormat.ARGBHalf && colorFormat != RenderTextureFormat.ARGBFloat;
            dimension = UnityEngine.Rendering.TextureDimension.Tex2D;
        }
    }

    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit = 100f;
        private Vector4 m_Border;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if (texture == null) return null;
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit,
                m_Border = border,
            };
        }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;
        public Vector4 border => m_Border;
        public Bounds bounds => new Bounds(new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0f), new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f));
        /// <summary>
        /// vertices, triangles and uv are always empty here because no sprite mesh is built,
        /// whereas Unity returns the generated mesh.
        /// </summary>
        public Vector2[] vertices => new Vector2[0];
        public ushort[] triangles => new ushort[0];
        public Vector2[] uv => new Vector2[0];
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                // Find never gives null for a non-empty name: an unknown name creates and keeps a
                // new Shader, whereas Unity returns null when no shader of that name exists.
                if (!s_Shaders.TryGetValue(name, out Shader shader) || shader == null)
                {
                    shader = new Shader { name = name };
                    s_Shaders[name] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_PropertyIds)
            {
                if (!s_PropertyIds.TryGetValue(name, out int id))
                {
                    id = s_PropertyIds.Count + 1;
                    s_PropertyIds[name] = id;
                }
                return id;
            }
        }

        internal static string NameOfID(int id)
        {
            lock (s_PropertyIds)
            {
                foreach (KeyValuePair<string, int> kv in s_PropertyIds)
                    if (kv.Value == id) return kv.Key;
            }
            return "#" + id;
        }

        public int renderQueue { get; set; } = 2000;

        private static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
        private static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();
        public static void SetGlobalFloat(string name, float value) => s_Globals[name] = value;
        public static void SetGlobalFloat(int nameID, float value) => s_Globals[NameOfID(nameID)] = value;
        public static void SetGlobalColor(string name, Color value) => s_Globals[name] = value;
        public static void SetGlobalColor(int nameID, Color value) => s_Globals[NameOfID(nameID)] = value;
        public static float GetGlobalFloat(string name) => s_Globals.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public static float GetGlobalFloat(int nameID) => GetGlobalFloat(NameOfID(nameID));
        /// <summary>
        /// A value stored by SetGlobalColor is not read back by GetGlobalVector here, whereas Unity
        /// keeps colours and vectors in the same slots.
        /// </summary>
        public static Vector4 GetGlobalVector(string name) => s_Globals.TryGetValue(name, out object v) && v is Vector4 f ? f : Vector4.zero;
        public static Vector4 GetGlobalVector(int nameID) => GetGlobalVector(NameOfID(nameID));
        public static Color GetGlobalColor(string name) => s_Globals.TryGetValue(name, out object v) && v is Color f ? f : Color.clear;
        public static Color GetGlobalColor(int nameID) => GetGlobalColor(NameOfID(nameID));
        public static void EnableKeyword(string keyword) => s_GlobalKeywords.Add(keyword);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }
        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (KeyValuePair<string, object> kv in source.m_Values) m_Values[kv.Key] = kv.Value;
            foreach (string k in source.m_Keywords) m_Keywords.Add(k);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        private static string N(int id) => Shader.NameOfID(id);
        private T Get<T>(string name, T fallback) => m_Values.TryGetValue(name, out object v) && v is T t ? t : fallback;

        /// <summary>
        /// HasProperty is true only for names set on this material, since no shader declares
        /// properties here, whereas Unity also answers true for properties the shader declares.
        /// </summary>
        public bool HasProperty(string name) => m_Values.ContainsKey(name);
        public bool HasProperty(int nameID) => m_Values.ContainsKey(N(nameID));
        public bool HasFloat(string name) => m_Values.TryGetValue(name, out object v) && v is float;
        public bool HasFloat(int nameID) => HasFloat(N(nameID));
        public bool HasColor(string name) => m_Values.TryGetValue(name, out object v) && v is Color;
        public bool HasColor(int nameID) => HasColor(N(nameID));
        public bool HasTexture(string name) => m_Values.TryGetValue(name, out object v) && v is Texture;
        public bool HasTexture(int nameID) => HasTexture(N(nameID));
        public bool HasVector(string name) => m_Values.TryGetValue(name, out object v) && v is Vector4;
        public bool HasVector(int nameID) => HasVector(N(nameID));
        public bool HasInt(string name) => m_Values.TryGetValue(name, out object v) && v is int;
        public bool HasInt(int nameID) => HasInt(N(nameID));

        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetFloat(int nameID, float value) => m_Values[N(nameID)] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int nameID) => Get(N(nameID), 0f);
        /// <summary>
        /// SetInt stores an int, so GetFloat on the same name gives 0 here, whereas in Unity SetInt
        /// writes a float property that GetFloat reads.
        /// </summary>
        public void SetInt(string name, int value) => m_Values[name] = value;
        public void SetInt(int nameID, int value) => m_Values[N(nameID)] = value;
        public int GetInt(string name) => Get(name, 0);
        public int GetInt(int nameID) => Get(N(nameID), 0);
        public void SetInteger(string name, int value) => m_Values[name] = value;
        public void SetInteger(int nameID, int value) => m_Values[N(nameID)] = value;
        public int GetInteger(string name) => Get(name, 0);
        public int GetInteger(int nameID) => Get(N(nameID), 0);
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public void SetColor(int nameID, Color value) => m_Values[N(nameID)] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public Color GetColor(int nameID) => Get(N(nameID), Color.white);
        public void SetVector(string name, Vector4 value) => m_Values[name] = value;
        public void SetVector(int nameID, Vector4 value) => m_Values[N(nameID)] = value;
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public void SetTexture(int nameID, Texture value) => m_Values[N(nameID)] = value;
        public void SetTextureOffset(string name, Vector2 value) => m_Values[name + "_ST_Offset"] = value;
        public void SetTextureOffset(int nameID, Vector2 value) => SetTextureOffset(N(nameID), value);
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_Offset", Vector2.zero);
        public Vector2 GetTextureOffset(int nameID) => GetTextureOffset(N(nameID));
        public void SetTextureScale(string name, Vector2 value) => m_Values[name + "_ST_Scale"] = value;
        public void SetTextureScale(int nameID, Vector2 value) => SetTextureScale(N(nameID), value);
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_Scale", Vector2.one);
        public Vector2 GetTextureScale(int nameID) => GetTextureScale(N(nameID));
        public void SetOverrideTag(string tag, string val) => m_Values["tag:" + tag] = val;
        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        /// <summary>
        /// Lerp changes nothing here, unlike Unity, which blends the colours and floats of start
        /// and end into this material.
        /// </summary>
        public void Lerp(Material start, Material end, float t) { }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? string.Empty); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }

        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => (byte[])m_Bytes.Clone();
        public long dataSize => m_Bytes.Length;
        public override string ToString() => text;
    }

    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    public class Motion : Object
    {
        /// <summary>
        /// Always false here whatever the clip's wrapMode, whereas Unity reports whether the motion
        /// loops.
        /// </summary>
        public bool isLooping => false;
    }

    public sealed class AnimationClip : Motion
    {
        private readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool empty => length <= 0f;
        public AnimationEvent[] events
        {
            get => m_Events.ToArray();
            set { m_Events.Clear(); if (value != null) m_Events.AddRange(value); }
        }

        public void AddEvent(AnimationEvent evt) => m_Events.Add(evt);
    }

    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; }
        public string functionName { get; set; }
        public float time { get; set; }
        public AnimationState animationState => null;
        public AnimatorStateInfo animatorStateInfo => default;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<AnimationClip, AnimationClip> m_Overrides = new Dictionary<AnimationClip, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name]
        {
            get
            {
                foreach (KeyValuePair<AnimationClip, AnimationClip> kv in m_Overrides) if (kv.Key.name == name) return kv.Value;
                return null;
            }
            set
            {
                // Setting by name only replaces an override whose original clip was already added
                // through the clip indexer, and other names are ignored, whereas Unity matches
                // names against the clips of the base controller.
                foreach (AnimationClip key in new List<AnimationClip>(m_Overrides.Keys))
                    if (key.name == name) { m_Overrides[key] = value; return; }
            }
        }

        public AnimationClip this[AnimationClip clip]
        {
            get => clip != null && m_Overrides.TryGetValue(clip, out AnimationClip v) ? v : null;
            set { if (clip != null) m_Overrides[clip] = value; }
        }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        /// <summary>
        /// fontSize and lineHeight are always 0 here, whereas Unity reports the font's own values.
        /// </summary>
        public int fontSize => 0;
        public int lineHeight => 0;
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public sealed class PhysicMaterial : Object { }
    public sealed class PhysicsMaterial2D : Object { public float friction { get; set; } }
}
