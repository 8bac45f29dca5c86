// Stand-in for Unity's UnityEngine.Rendering (the engine can't be had here): settings and handles that hold what is
// set; nothing is rendered.
using System;

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }

    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }

    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }

    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }

    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }

    public enum CullMode { Off = 0, Front = 1, Back = 2 }

    public enum StencilOp { Keep = 0, Zero = 1, Replace = 2, IncrementSaturate = 3, DecrementSaturate = 4, Invert = 5, IncrementWrap = 6, DecrementWrap = 7 }

    [Flags]
    public enum ColorWriteMask { Alpha = 1, Blue = 2, Green = 4, Red = 8, All = 15 }

    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }

    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public enum GraphicsDeviceType { Null = 4, Direct3D11 = 2, OpenGLCore = 17, Metal = 16, Vulkan = 21, Direct3D12 = 18 }

    public enum GraphicsTier { Tier1 = 0, Tier2 = 1, Tier3 = 2 }

    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }

    public enum DefaultReflectionMode { Skybox = 0, Custom = 1 }

    public enum OpaqueSortMode { Default = 0, FrontToBack = 1, NoDistanceSort = 2 }

    public enum CameraEvent { BeforeDepthTexture = 0, AfterDepthTexture = 1, BeforeImageEffects = 18, AfterEverything = 20 }

    public struct LocalKeyword
    {
        public string name { get; }
        public bool isValid => !string.IsNullOrEmpty(name);
        public LocalKeyword(Shader shader, string name) { this.name = name; }
    }

    public struct GlobalKeyword
    {
        public string name { get; }
        public GlobalKeyword(string name) { this.name = name; }
        public static GlobalKeyword Create(string name) => new GlobalKeyword(name);
    }

    public class CommandBuffer : IDisposable
    {
        public string name { get; set; }
        public int sizeInBytes => 0;
        public void Clear() { }
        public void Release() { }
        public void Dispose() { }
    }

    public struct ScriptableRenderContext { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        public static RenderPipelineAsset currentRenderPipeline => renderPipelineAsset;
        public static bool useScriptableRenderPipelineBatching { get; set; }
        public static bool lightsUseLinearIntensity { get; set; }
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
        public virtual Material defaultMaterial => null;
        public virtual Shader defaultShader => null;
    }

    public abstract class RenderPipeline
    {
        public bool disposed { get; private set; }
    }

    public static class RenderPipelineManager
    {
        public static RenderPipeline currentPipeline => null;
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal { get; set; } = true;
        public float weight { get; set; } = 1f;
        public float priority { get; set; }
        public float blendDistance { get; set; }
        public VolumeProfile profile { get; set; }
        public VolumeProfile sharedProfile { get; set; }
        public bool HasInstantiatedProfile() => profile != null;
    }

    public class VolumeProfile : ScriptableObject
    {
        public System.Collections.Generic.List<VolumeComponent> components = new System.Collections.Generic.List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }

        public bool Has<T>() where T : VolumeComponent => TryGet<T>(out _);

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            T c = CreateInstance<T>();
            components.Add(c);
            return c;
        }

        public void Remove<T>() where T : VolumeComponent => components.RemoveAll(c => c is T);
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
        public string displayName { get; protected set; } = string.Empty;
        public virtual void Override(VolumeComponent state, float interpFactor) { }
        public void SetAllOverridesTo(bool state) { }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
        public virtual void Override(VolumeParameter parameter) { }
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] protected T m_Value;
        public VolumeParameter() { }
        protected VolumeParameter(T value, bool overrideState) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public void Override(T x) { overrideState = true; m_Value = x; }
        public static implicit operator T(VolumeParameter<T> prop) => prop.m_Value;
    }

    [Serializable] public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class IntParameter : VolumeParameter<int> { public IntParameter(int value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class FloatParameter : VolumeParameter<float> { public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class ClampedFloatParameter : FloatParameter { public float min; public float max; public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; } }
    [Serializable] public class MinFloatParameter : FloatParameter { public float min; public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; } }
    [Serializable] public class ColorParameter : VolumeParameter<Color> { public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { } public ColorParameter(Color value, bool hdr, bool showAlpha, bool showEyeDropper, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class Vector2Parameter : VolumeParameter<Vector2> { public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class TextureParameter : VolumeParameter<Texture> { public TextureParameter(Texture value, bool overrideState = false) : base(value, overrideState) { } }
}

namespace UnityEngine.Rendering
{
    public static class ListPool<T>
    {
        private static readonly UnityEngine.Pool.ObjectPool<System.Collections.Generic.List<T>> s_Pool =
            new UnityEngine.Pool.ObjectPool<System.Collections.Generic.List<T>>(() => new System.Collections.Generic.List<T>(), null, l => l.Clear());

        public static System.Collections.Generic.List<T> Get() => s_Pool.Get();
        public static UnityEngine.Pool.PooledObject<System.Collections.Generic.List<T>> Get(out System.Collections.Generic.List<T> value) => s_Pool.Get(out value);
        public static void Release(System.Collections.Generic.List<T> toRelease) => s_Pool.Release(toRelease);
    }
}
