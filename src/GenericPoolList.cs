using System;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// The handle of a pooled list from GenericPools.GetList, under a shorter name: disposing it
    /// returns the list to its pool.
    /// </summary>
    public sealed class GenericPoolList<T> : IDisposable
    {
        private readonly UsingGenericPoolObject<List<T>> handle;

        private GenericPoolList(UsingGenericPoolObject<List<T>> setHandle)
        {
            handle = setHandle;
        }

        public static implicit operator GenericPoolList<T>(UsingGenericPoolObject<List<T>> handle)
        {
            return new GenericPoolList<T>(handle);
        }

        public void Dispose()
        {
            handle.Dispose();
        }
    }
}
