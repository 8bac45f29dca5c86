using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LansaLix.Ares
{
    /// <summary>
    /// Pool of instances of one prefab, parented under a root transform. It starts with
    /// startSize instances, grows by growSize (at least one) when empty, and never holds more
    /// than maxSize: Retrieve then returns null. Free instances are kept inactive.
    /// </summary>
    public sealed class ObjectPoolPrefabs<T> where T : Component
    {
        private readonly T prefab;
        private readonly Transform root;
        private readonly uint growSize;
        private readonly uint maxSize;
        private readonly Action<T> onInstantiated;

        private readonly Stack<T> freeInstances = new Stack<T>();
        private readonly List<T> usedInstances = new List<T>();

        public int Count => freeInstances.Count + usedInstances.Count;

        public ObjectPoolPrefabs(T prefab, Transform root, uint startSize, uint growSize, uint maxSize, Action<T> onInstantiated = null)
        {
            this.prefab = prefab;
            this.root = root;
            this.growSize = growSize;
            this.maxSize = maxSize;
            this.onInstantiated = onInstantiated;

            Grow(startSize);
        }

        private void Grow(uint amount)
        {
            for (uint i = 0; i < amount && Count < maxSize; i++)
            {
                T instance = Object.Instantiate(prefab, root);
                instance.gameObject.SetActive(false);
                onInstantiated?.Invoke(instance);
                freeInstances.Push(instance);
            }
        }

        /// <summary>
        /// Takes a free instance, growing the pool if none is left; null once the pool is full.
        /// </summary>
        public T Retrieve(bool setActive = true)
        {
            if (freeInstances.Count == 0)
            {
                Grow(Math.Max(growSize, 1u));
            }

            if (freeInstances.Count == 0)
            {
                Log.Warning(LogGroups.Fx, $"ObjectPoolPrefabs<{typeof(T).Name}> for {(prefab != null ? prefab.name : "(null)")} is full ({maxSize})");
                return null;
            }

            T instance = freeInstances.Pop();
            usedInstances.Add(instance);
            if (setActive)
            {
                instance.gameObject.SetActive(true);
            }
            return instance;
        }

        /// <summary>
        /// Gives an instance back; instances that didn't come from this pool are ignored.
        /// </summary>
        public void Release(T instance)
        {
            if (instance == null || !usedInstances.Remove(instance))
            {
                return;
            }

            instance.gameObject.SetActive(false);
            instance.transform.SetParent(root, false);
            freeInstances.Push(instance);
        }

        public void ReleaseAll()
        {
            for (int i = usedInstances.Count - 1; i >= 0; i--)
            {
                Release(usedInstances[i]);
            }
        }

        /// <summary>
        /// Destroys every instance, used or free; onDestroy sees each one first.
        /// </summary>
        public void DestroyAll(Action<T> onDestroy = null)
        {
            foreach (T instance in usedInstances)
            {
                DestroyInstance(instance, onDestroy);
            }
            foreach (T instance in freeInstances)
            {
                DestroyInstance(instance, onDestroy);
            }
            usedInstances.Clear();
            freeInstances.Clear();
        }

        private static void DestroyInstance(T instance, Action<T> onDestroy)
        {
            if (instance == null)
            {
                return;
            }
            onDestroy?.Invoke(instance);
            Object.Destroy(instance.gameObject);
        }

        /// <summary>
        /// Whether this pool's prefab matches; every instance is a copy of it.
        /// </summary>
        public bool Find(Predicate<T> match)
        {
            return prefab != null && match(prefab);
        }
    }
}
