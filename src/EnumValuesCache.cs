/*
 * Builds, once per instance, an array that pairs each name of enum T with its value, and exposes
 * it as a read-only indexed list. The constructor rejects a non-enum T at run time, because the
 * struct, IConvertible constraint also admits types such as int.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LansaLix
{
    public sealed class EnumValuesCache<T> : IEnumerable<EnumValuesCache<T>.Elem<T>>, IReadOnlyList<EnumValuesCache<T>.Elem<T>>
    where T : struct, IConvertible
    {
        private readonly Elem<T>[] elems;

        public EnumValuesCache()
        {
            if(!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            // Enum.GetNames and Enum.GetValues return their entries in the same order, so index i
            // pairs a name with its own value; aliases that share a value each get their own
            // element.
            var elemNames = Enum.GetNames(typeof(T));
            var elemValues = (T[]) Enum.GetValues(typeof(T));

            elems = new Elem<T>[elemValues.Length];
            for(var i = 0; i < elemValues.Length; i++)
            {
                elems[i].name = elemNames[i];
                elems[i].value = elemValues[i];
            }
        }

        /// <summary>
        /// Elem is a struct, so this returns a copy, and changing its fields leaves the cache
        /// unchanged.
        /// </summary>
        public Elem<T> this[int i]
        {
            get { return elems[i]; }
        }

        public int Count
        {
            get { return elems.Length; }
        }

        public IEnumerator<Elem<T>> GetEnumerator()
        {
            for(int i=0; i<Count; i++)
            {
                yield return elems[i];
            }
        }

        public IReadOnlyList<Elem<T>> GetListRo()
        {
            return elems;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public struct Elem<U> where U : struct, IConvertible
        {
            public string name;
            public U value;
        }
    }
}
