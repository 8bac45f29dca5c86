// Part of the stand-in for Unity's frame loop (the engine can't be had here): finds a MonoBehaviour's messages
// (Awake, Update, OnDestroy, ...) by name, on the class or a base class, public or not, as Unity does, and calls
// them; an exception in one is logged and the loop goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class MessageCache
    {
        internal const string Awake = "Awake";
        internal const string OnEnable = "OnEnable";
        internal const string Start = "Start";
        internal const string FixedUpdate = "FixedUpdate";
        internal const string Update = "Update";
        internal const string LateUpdate = "LateUpdate";
        internal const string OnDisable = "OnDisable";
        internal const string OnDestroy = "OnDestroy";

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string), MethodInfo> s_NoArg = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<(Type, string), MethodInfo[]> s_Any = new Dictionary<(Type, string), MethodInfo[]>();

        private static bool IsEngineBase(Type t) => t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);

        internal static MethodInfo Find(Type type, string name)
        {
            lock (s_NoArg)
            {
                if (s_NoArg.TryGetValue((type, name), out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                {
                    found = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
                    if (found != null) break;
                }
                s_NoArg[(type, name)] = found;
                return found;
            }
        }

        private static MethodInfo[] FindAll(Type type, string name)
        {
            lock (s_Any)
            {
                if (s_Any.TryGetValue((type, name), out MethodInfo[] cached)) return cached;
                List<MethodInfo> found = new List<MethodInfo>();
                for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) found.Add(m);
                    if (found.Count > 0) break;
                }
                MethodInfo[] result = found.ToArray();
                s_Any[(type, name)] = result;
                return result;
            }
        }

        /// <summary>Calls a message without arguments; returns what it returned (Start may return an IEnumerator).</summary>
        internal static object Call(Object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }

        /// <summary>Calls a message with one argument or none, as SendMessage does; true if the target has it.</summary>
        internal static bool SendMessage(Object target, string name, object value)
        {
            MethodInfo[] methods = FindAll(target.GetType(), name);
            if (methods.Length == 0) return false;
            MethodInfo chosen = null;
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) { chosen = m; break; }
            }
            if (chosen == null)
                foreach (MethodInfo m in methods)
                    if (m.GetParameters().Length == 0) { chosen = m; break; }
            if (chosen == null) return false;
            try
            {
                object result = chosen.Invoke(target, chosen.GetParameters().Length == 0 ? null : new[] { value });
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                    EngineLoop.Coroutines.Start(mb, routine, name);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
            return true;
        }

        internal static IEnumerator InvokeForEnumerator(MonoBehaviour target, string name, object value)
        {
            MethodInfo[] methods = FindAll(target.GetType(), name);
            foreach (MethodInfo m in methods)
            {
                if (!typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) continue;
                int n = m.GetParameters().Length;
                if (n == 0 || value != null)
                    return (IEnumerator)m.Invoke(target, n == 0 ? null : new[] { value });
            }
            Debug.LogError("Coroutine '" + name + "' couldn't be started!");
            return null;
        }

        /// <summary>Sends a message without argument to the active, enabled behaviours of one object.</summary>
        internal static void SendToBehaviours(GameObject go, string name)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_OnEnableCalled && Find(mb.GetType(), name) != null)
                    Call(mb, name);
        }

        internal static void SendToHierarchy(GameObject go, string name)
        {
            SendToBehaviours(go, name);
            foreach (Transform child in go.transform.m_Children.ToArray())
                SendToHierarchy(child.gameObject, name);
        }
    }
}
