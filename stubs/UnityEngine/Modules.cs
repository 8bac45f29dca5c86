// Stand-in for Unity's smaller modules (the engine can't be had here): UnityEngine.Assertions (Assert logs a failed
// assertion, as Unity's does by default), UnityEngine.Profiling (samples are not measured; memory figures come from
// the .NET runtime), UnityEngine.Pool (real pools) and AOT.MonoPInvokeCallbackAttribute.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : UnityException
    {
        private readonly string m_UserMessage;
        public AssertionException(string message, string userMessage) : base(message) { m_UserMessage = userMessage; }
        public override string Message => m_UserMessage != null ? base.Message + '\n' + m_UserMessage : base.Message;
    }

    /// <summary>
    /// Unity marks these Assert methods with Conditional("UNITY_ASSERTIONS"), so builds without
    /// that symbol drop the calls and their arguments are never evaluated; here they are ordinary
    /// methods and always run.
    /// </summary>
    public static class Assert
    {
        public static bool raiseExceptions { get; set; }

        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(userMessage != null ? message + '\n' + userMessage : message);
        }

        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class
        {
            bool isNull = value is Object o ? o == null : value == null;
            if (!isNull) Fail("Value was not Null", message);
        }

        public static void IsNull(Object value, string message) { if (value != null) Fail("Value was not Null", message); }
        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class
        {
            bool isNull = value is Object o ? o == null : value == null;
            if (isNull) Fail("Value was Null", message);
        }

        public static void IsNotNull(Object value, string message) { if (value == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!EqualityComparer<T>.Default.Equals(actual, expected)) Fail(string.Format("Values are not equal.\nExpected: {0} == {1}", actual, expected), message);
        }

        public static void AreEqual<T>(T expected, T actual, string message, IEqualityComparer<T> comparer)
        {
            if (!comparer.Equals(actual, expected)) Fail(string.Format("Values are not equal.\nExpected: {0} == {1}", actual, expected), message);
        }

        public static void AreEqual(Object expected, Object actual, string message) { if (actual != expected) Fail(string.Format("Values are not equal.\nExpected: {0} == {1}", actual, expected), message); }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (EqualityComparer<T>.Default.Equals(actual, expected)) Fail(string.Format("Values are equal.\nExpected: {0} != {1}", actual, expected), message);
        }

        public static void AreNotEqual(Object expected, Object actual, string message) { if (actual == expected) Fail(string.Format("Values are equal.\nExpected: {0} != {1}", actual, expected), message); }
        public static void AreApproximatelyEqual(float expected, float actual) => AreApproximatelyEqual(expected, actual, null, 0.00001f);
        public static void AreApproximatelyEqual(float expected, float actual, string message) => AreApproximatelyEqual(expected, actual, message, 0.00001f);
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) => AreApproximatelyEqual(expected, actual, null, tolerance);
        public static void AreApproximatelyEqual(float expected, float actual, string message, float tolerance)
        {
            if (Math.Abs(actual - expected) > tolerance) Fail(string.Format("Values are not close enough.\nExpected: {0} == {1}", actual, expected), message);
        }

        public static void AreNotApproximatelyEqual(float expected, float actual) => AreNotApproximatelyEqual(expected, actual, null, 0.00001f);
        public static void AreNotApproximatelyEqual(float expected, float actual, string message, float tolerance)
        {
            if (Math.Abs(actual - expected) <= tolerance) Fail(string.Format("Values are close.\nExpected: {0} != {1}", actual, expected), message);
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// Setting enabled in Unity starts or stops the profiler and its logging to logFile; in
        /// this stub both properties only store the value and nothing reads them.
        /// </summary>
        public static bool enabled { get; set; }
        public static string logFile { get; set; } = string.Empty;

        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalAllocatedBytes(false);
    }

    public sealed class CustomSampler : Sampler
    {
        private CustomSampler(string name) : base(name) { }
        public static CustomSampler Create(string name, bool collectGpuData = false) => new CustomSampler(name);
        public void Begin() { }
        public void Begin(Object targetObject) { }
        public void End() { }
    }

    public class Sampler
    {
        internal Sampler(string name) { this.name = name; }
        public string name { get; }
        /// <summary>
        /// isValid is always true here, even for a name that no sampler was ever created with,
        /// where Unity's Sampler.Get gives an invalid sampler.
        /// </summary>
        public bool isValid => true;
        public static Sampler Get(string name) => new Sampler(name);
    }

    public sealed class Recorder
    {
        /// <summary>
        /// Unity's Recorder also reports timings such as elapsedNanoseconds and sampleBlockCount,
        /// and Recorder.Get gives an invalid recorder for an unknown sampler name; this stub has
        /// neither the timings nor that check, and isValid is always true.
        /// </summary>
        public bool isValid => true;
        public bool enabled { get; set; }
        public static Recorder Get(string samplerName) => new Recorder();
    }
}

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        int CountInactive { get; }
        T Get();
        PooledObject<T> Get(out T v);
        void Release(T element);
        void Clear();
    }

    public struct PooledObject<T> : IDisposable where T : class
    {
        private readonly T m_ToReturn;
        private readonly IObjectPool<T> m_Pool;
        internal PooledObject(T value, IObjectPool<T> pool) { m_ToReturn = value; m_Pool = pool; }
        void IDisposable.Dispose() => m_Pool.Release(m_ToReturn);
    }

    public class ObjectPool<T> : IDisposable, IObjectPool<T> where T : class
    {
        private readonly Stack<T> m_Stack;
        private readonly Func<T> m_CreateFunc;
        private readonly Action<T> m_ActionOnGet;
        private readonly Action<T> m_ActionOnRelease;
        private readonly Action<T> m_ActionOnDestroy;
        private readonly int m_MaxSize;
        private readonly bool m_CollectionCheck;

        /// <summary>
        /// Unity's ObjectPool also has CountActive, which is CountAll minus CountInactive; this
        /// stub leaves it out.
        /// </summary>
        public int CountAll { get; private set; }
        public int CountInactive => m_Stack.Count;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            m_Stack = new Stack<T>(defaultCapacity);
            m_CreateFunc = createFunc;
            m_MaxSize = maxSize;
            m_ActionOnGet = actionOnGet;
            m_ActionOnRelease = actionOnRelease;
            m_ActionOnDestroy = actionOnDestroy;
            m_CollectionCheck = collectionCheck;
        }

        public T Get()
        {
            T element;
            if (m_Stack.Count == 0)
            {
                element = m_CreateFunc();
                CountAll++;
            }
            else
            {
                element = m_Stack.Pop();
            }
            m_ActionOnGet?.Invoke(element);
            return element;
        }

        public PooledObject<T> Get(out T v) => new PooledObject<T>(v = Get(), this);

        public void Release(T element)
        {
            if (m_CollectionCheck && m_Stack.Count > 0 && m_Stack.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            m_ActionOnRelease?.Invoke(element);
            if (CountInactive < m_MaxSize) m_Stack.Push(element);
            else m_ActionOnDestroy?.Invoke(element);
        }

        public void Clear()
        {
            if (m_ActionOnDestroy != null)
                foreach (T item in m_Stack) m_ActionOnDestroy(item);
            m_Stack.Clear();
            CountAll = 0;
        }

        public void Dispose() => Clear();
    }

    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        internal static readonly ObjectPool<TCollection> s_Pool = new ObjectPool<TCollection>(() => new TCollection(), null, l => l.Clear());
        public static TCollection Get() => s_Pool.Get();
        public static PooledObject<TCollection> Get(out TCollection value) => s_Pool.Get(out value);
        public static void Release(TCollection toRelease) => s_Pool.Release(toRelease);
    }

    /// <summary>
    /// Unity also offers HashSetPool and DictionaryPool built on CollectionPool; ListPool is the
    /// only one here.
    /// </summary>
    public class ListPool<T> : CollectionPool<List<T>, T> { }

    public static class GenericPool<T> where T : class, new()
    {
        internal static readonly ObjectPool<T> s_Pool = new ObjectPool<T>(() => new T());
        public static T Get() => s_Pool.Get();
        public static PooledObject<T> Get(out T value) => s_Pool.Get(out value);
        public static void Release(T toRelease) => s_Pool.Release(toRelease);
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
