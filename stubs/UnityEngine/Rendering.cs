// Stand-in for Unity's UnityEngine.Rendering (the engine can't be had here): settings and handles that hold what is
// set; nothing is rendered.
using System;

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }

    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }

    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public struct GlobalKeyword
    {
        public string name { get; }
        public GlobalKeyword(string name) { this.name = name; }
        public static GlobalKeyword Create(string name) => new GlobalKeyword(name);
    }

    public static class GraphicsSettings
    {
    }

    public class Volume : MonoBehaviour
    {
        public float weight { get; set; } = 1f;
        public float priority { get; set; }
        public VolumeProfile profile { get; set; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public System.Collections.Generic.List<VolumeComponent> components = new System.Collections.Generic.List<VolumeComponent>();

        /// <summary>
        /// The is test also matches subclasses of T here, while Unity's VolumeProfile matches only
        /// components whose exact type is T.
        /// </summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }

        /// <summary>
        /// The overrides argument is ignored and duplicates are allowed; Unity throws when T is
        /// already present and sets every parameter's overrideState to overrides.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            T c = CreateInstance<T>();
            components.Add(c);
            return c;
        }

        /// <summary>
        /// Removes every match, subclasses included; Unity removes only the first component of
        /// exact type T.
        /// </summary>
        public void Remove<T>() where T : VolumeComponent => components.RemoveAll(c => c is T);
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
        public string displayName { get; protected set; } = string.Empty;
        public virtual void Override(VolumeComponent state, float interpFactor) { }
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
