// Part of the stand-in for Unity's Object.Instantiate (the engine can't be had here): copies a GameObject with its
// children and components, or a ScriptableObject or an asset. As in Unity, a script's serialized fields (public, or
// [SerializeField]) are copied, lists and [Serializable] classes are copied too, and references to objects inside
// the copied hierarchy are pointed at their copies.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            if (original is GameObject || original is Component)
            {
                GameObject sourceGo = original as GameObject ?? ((Component)original).gameObject;
                if (sourceGo.isPlaceholder)
                    GameObject.placeholderInstantiating?.Invoke(sourceGo);
                Dictionary<Object, Object> map = new Dictionary<Object, Object>();
                List<(MonoBehaviour src, MonoBehaviour dst)> scripts = new List<(MonoBehaviour, MonoBehaviour)>();
                GameObject clone = CloneHierarchy(sourceGo, map, scripts);
                clone.name = sourceGo.name + "(Clone)";
                foreach ((MonoBehaviour src, MonoBehaviour dst) in scripts)
                    CopyFields(src, dst, src.GetType(), map, true);

                Transform t = clone.transform;
                if (parent != null)
                {
                    t.m_Parent = parent;
                    parent.m_Children.Add(t);
                    clone.m_SceneHandle = parent.root.gameObject.m_SceneHandle;
                    if (position.HasValue || worldPositionStays)
                    {
                        // Keep the original's world placement under the new parent.
                        Vector3 pos = position ?? sourceGo.transform.position;
                        Quaternion rot = rotation ?? sourceGo.transform.rotation;
                        t.position = pos;
                        t.rotation = rot;
                    }
                }
                else
                {
                    clone.m_SceneHandle = SceneManagement.SceneManager.ActiveSceneHandle;
                    if (position.HasValue) t.m_LocalPosition = position.Value;
                    if (rotation.HasValue) t.m_LocalRotation = rotation.Value;
                    if (!position.HasValue)
                    {
                        t.m_LocalPosition = sourceGo.transform.position;
                        t.m_LocalRotation = sourceGo.transform.rotation;
                    }
                }

                if (clone.activeInHierarchy)
                    EngineLoop.OnActiveInHierarchyChanged(clone, true);
                return original is GameObject ? clone : map[original];
            }

            if (original is ScriptableObject so)
            {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                Dictionary<Object, Object> map = new Dictionary<Object, Object> { [so] = copy };
                CopyFields(so, copy, so.GetType(), map, true);
                copy.name = so.name + "(Clone)";
                EngineLoop.AwakeScriptableObject(copy);
                return copy;
            }

            // A shallow copy, so arrays and other reference fields of the asset stay shared with
            // the original; Unity's Instantiate gives the asset copy its own data.
            Object asset = original.MemberwiseCopy();
            asset.ResetIdentity();
            asset.name = original.name + "(Clone)";
            return asset;
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map, List<(MonoBehaviour, MonoBehaviour)> scripts)
        {
            GameObject clone = new GameObject(source.name, false);
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.isPlaceholder = source.isPlaceholder;
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.isStatic = source.isStatic;
            clone.hideFlags = source.hideFlags;
            map[source] = clone;

            foreach (Component c in source.m_Components)
            {
                if (c.m_Destroyed) continue;
                Component copy;
                if (c is MonoBehaviour mb)
                {
                    MonoBehaviour mbCopy = (MonoBehaviour)Activator.CreateInstance(c.GetType(), true);
                    mbCopy.m_Enabled = mb.m_Enabled;
                    scripts.Add((mb, mbCopy));
                    copy = mbCopy;
                    EngineLoop.AttachComponent(clone, copy);
                }
                else
                {
                    // Built-in components are shallow copies: their reference fields stay shared
                    // with the original and are not pointed at copies inside the new hierarchy,
                    // whereas Unity remaps such references (a joint's connected body, a skinned
                    // renderer's bones).
                    copy = (Component)c.MemberwiseCopy();
                    copy.ResetIdentity();
                    if (copy is Transform tr)
                    {
                        tr.m_Parent = null;
                        typeof(Transform).GetField("m_Children", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tr, new List<Transform>());
                    }
                    copy.m_GameObject = clone;
                    clone.m_Components.Add(copy);
                }
                map[c] = copy;
            }

            foreach (Transform child in source.transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                GameObject childClone = CloneHierarchy(child.gameObject, map, scripts);
                childClone.transform.m_Parent = clone.transform;
                clone.transform.m_Children.Add(childClone.transform);
            }
            return clone;
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false);
        }

        /// <summary>Copies the fields of one object to another of the same type, walking up to the engine's bases.</summary>
        private static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, bool serializedOnly)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                // Stand-ins of other libraries keep their state in plain fields: copy them all.
                bool all = !serializedOnly || t.Assembly == s_EngineAssembly || t.Assembly.GetName().Name == "Stubs";
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (f.IsStatic || f.IsLiteral) continue;
                    // Never copied, as in Unity: what is marked [NonSerialized] (a UnityEvent's runtime listeners).
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!all && !IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                case Delegate _:
                    return value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 8) return value;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                if (!type.GetElementType().IsPrimitive)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            // Unity does not serialize dictionaries, so there a script's dictionary field in the
            // clone keeps what its constructor or initializer built; here it receives the
            // original's entries, with the keys shared.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                // A stand-in's dictionary (a LocalizedString's variables): the copy gets its own.
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in (IDictionary)value) dictionary.Add(entry.Key, CopyValue(entry.Value, map, depth + 1));
                return dictionary;
            }
            // A struct comes back as one boxed copy, so lists or objects inside it stay shared
            // with the original, and an instance of a class without [Serializable] is shared
            // outright; Unity copies serializable structs deeply and does not carry
            // non-serializable class fields over at all.
            if (type.IsValueType || (type.Attributes & TypeAttributes.Serializable) == 0 || type.IsGenericType && !type.IsGenericTypeDefinition && type.Namespace == "System.Collections.Generic")
                return value;
            object clone;
            try { clone = Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return value; }
            CopyFields(value, clone, type, map, true);
            return clone;
        }
    }
}
