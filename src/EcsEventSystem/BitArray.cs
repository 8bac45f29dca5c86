namespace LansaLix.EcsEventSystem {
    /// <summary>
    /// Fixed-size set of bits, one per SystemId. The mutating calls return this instance so they
    /// can be chained, for example tempBitArray.Set(handled).Not().And(subscribed).
    /// </summary>
    public sealed class BitArray : BitArray.IReadonly {
        public interface IReadonly {
            int Length { get; }
            bool Get(int index);
            bool HasAnySet();
            int FindFirst(bool value);
        }

        private readonly ulong[] _words;

        public int Length { get; }

        public BitArray(int length) {
            Length = length;
            _words = new ulong[(length + 63) / 64];
        }

        public bool Get(int index) {
            return (_words[index >> 6] & (1UL << (index & 63))) != 0;
        }

        public BitArray Set(int index, bool value) {
            if (value) {
                _words[index >> 6] |= 1UL << (index & 63);
            } else {
                _words[index >> 6] &= ~(1UL << (index & 63));
            }

            return this;
        }

        public BitArray SetAll(bool value) {
            for (var i = 0; i < _words.Length; i++) {
                _words[i] = value ? ulong.MaxValue : 0UL;
            }

            ClearUnusedBits();
            return this;
        }

        /// <summary>
        /// Copies the bits of other; bits past other's length are cleared.
        /// </summary>
        public BitArray Set(IReadonly other) {
            for (var i = 0; i < Length; i++) {
                Set(i, i < other.Length && other.Get(i));
            }

            return this;
        }

        public BitArray Not() {
            for (var i = 0; i < _words.Length; i++) {
                _words[i] = ~_words[i];
            }

            ClearUnusedBits();
            return this;
        }

        /// <summary>
        /// Bits past other's length count as clear.
        /// </summary>
        public BitArray And(IReadonly other) {
            for (var i = 0; i < Length; i++) {
                if (Get(i) && !(i < other.Length && other.Get(i))) {
                    Set(i, false);
                }
            }

            return this;
        }

        public bool HasAnySet() {
            foreach (var word in _words) {
                if (word != 0) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Index of the first bit equal to value, or -1 when there is none.
        /// </summary>
        public int FindFirst(bool value) {
            for (var i = 0; i < Length; i++) {
                if (Get(i) == value) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Keeps the bits past Length clear, so Not never makes HasAnySet true on its own.
        /// </summary>
        private void ClearUnusedBits() {
            var numUsedInLast = Length & 63;
            if (numUsedInLast != 0 && _words.Length > 0) {
                _words[_words.Length - 1] &= (1UL << numUsedInLast) - 1;
            }
        }
    }
}
