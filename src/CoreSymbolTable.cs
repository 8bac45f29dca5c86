using System;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// Maps the CoreSymbol hash of each name of the enum T back to its value. Built on first use;
    /// aliased names each get their own entry.
    /// </summary>
    public sealed class CoreSymbolTable<T> where T : struct, Enum
    {
        private Dictionary<uint, T> _valuesByHash;
        private uint[] _hashCodes;

        private void EnsureBuilt()
        {
            if (_valuesByHash != null)
            {
                return;
            }

            string[] names = Enum.GetNames(typeof(T));
            var valuesByHash = new Dictionary<uint, T>(names.Length);
            var hashCodes = new uint[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                uint hash = CoreSymbol.Hash(names[i]);
                hashCodes[i] = hash;
                valuesByHash[hash] = (T)Enum.Parse(typeof(T), names[i]);
            }

            _hashCodes = hashCodes;
            _valuesByHash = valuesByHash;
        }

        /// <summary>
        /// An unknown hash gives failureValue and false.
        /// </summary>
        public bool TryGetValue(uint symbolHash, out T value, T failureValue)
        {
            EnsureBuilt();
            if (_valuesByHash.TryGetValue(symbolHash, out value))
            {
                return true;
            }
            value = failureValue;
            return false;
        }

        /// <summary>
        /// The hashes of all names, in declaration order.
        /// </summary>
        public uint[] GetSymbolHashCodes()
        {
            EnsureBuilt();
            return _hashCodes;
        }
    }
}
