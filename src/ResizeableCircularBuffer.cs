using System;
using System.Collections;
using System.Collections.Generic;

namespace LansaLix
{
    // Buffer that supports being used as a stack (PushFront/PopFront) and as a queue (PushBack/PopFront)
    // Is resizeable, but will only ever require extra capacity when all of the buffer's slots are in use
    // The start element is always at offset 0. To pop/dequeue an element, _start index is incremented to perform a no-copy resize
    public class ResizeableCircularBuffer<T> : IEnumerable<T>, IReadOnlyCollection<T>, IReadOnlyList<T>
    {
        // Internals
        private T[] _buffer;
        private int _start;     // index of first element
        private int _size;      // number of logical elements (capacity may be higher)

        private int _version;   // Increments whenever buffer is modified. Used for enumeration version check safety

        public ResizeableCircularBuffer() : this(32)
        {
        }

        public ResizeableCircularBuffer(int capacity) : this(capacity, Array.Empty<T>())
        {
        }

        public ResizeableCircularBuffer(int capacity, IEnumerable<T> initialElems)
        {
            // Clamping keeps a negative capacity from throwing in the array allocation; a
            // zero-length buffer is allowed because the first push grows it to 4.
            capacity = Math.Max(0, capacity);   // Validate param, no negative capacity
            _buffer = new T[capacity];
            _start = 0;
            _size = 0;

            foreach (T item in initialElems)
            {
                PushBack(item);
            }
        }

        public int Count => _size;

        public bool IsEmpty => _size == 0;

        public void Clear(bool clearValues = false)
        {
            _start = 0;
            _size = 0;
            ++_version;

            if (clearValues)
            {
                Array.Clear(_buffer, 0, _buffer.Length);
            }
        }

        // Same as this[0]
        public T PeekFront()
            => this[0];

        // Same as this[Count - 1]
        public T PeekBack()
            => this[_size - 1];

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= _size)
                {
                    Log.Error(LogGroups.Engine, string.Format("ResizeableCircularBuffer: Index {0} is invalid.  Size {1}", index, _size));
                    return default;
                }
                return _buffer[InternalIndex(index)];
            }
            set
            {
                if (index < 0 || index >= _size)
                {
                    Log.Error(LogGroups.Engine, string.Format("ResizeableCircularBuffer: Index {0} is invalid.  Size {1}", index, _size));
                    return;
                }
                _buffer[InternalIndex(index)] = value;
                ++_version;
            }
        }

        // Adds element to end of buffer; will allocate additional capacity as needed
        public void PushBack(T item)
        {
            // Growth must happen before _size is bumped, since growing copies only the first _size
            // logical elements and resets _start to 0.
            IncreaseCapictyForOneMoreElem();
            ++_size;

            Log.Assert(LogGroups.Engine, _size <= _buffer.Length, "");
            // The indexer setter checks index against _size, so the slot only becomes writable
            // after the increment above.
            this[_size - 1] = item;
        }

        // Adds element to beginning of buffer; will allocate additional capacity as needed
        public void PushFront(T item)
        {
            IncreaseCapictyForOneMoreElem();
            // InternalIndex(-1) wraps the start one slot left, e.g. start 0 in a length-8 buffer
            // becomes 7; this relies on capacity already being non-zero.
            _start = InternalIndex(-1);
            ++_size;

            Log.Assert(LogGroups.Engine, _size <= _buffer.Length, "");
            this[0] = item;
        }

        // Removes element from end of buffer
        public T PopBack()
        {
            // Peeking an empty buffer logs an error and yields default, so popping empty returns
            // default and leaves state untouched.
            T ret = PeekBack();
            if (!IsEmpty)
            {
                // Slots are reset to default so the array does not keep removed objects reachable.
                _buffer[InternalIndex(_size - 1)] = default;
                --_size;
                ++_version;
            }
            return ret;
        }

        // Removes element from front of buffer
        public T PopFront()
        {
            T ret = PeekFront();
            if (!IsEmpty)
            {
                _buffer[InternalIndex(0)] = default;
                --_size;
                // Advancing the start is what removes the front element without copying; it is
                // computed after the decrement but uses the old start plus one.
                _start = InternalIndex(1);
                ++_version;
            }
            return ret;
        }

        // Returns a new array with the logical elements, in order (regardless of internal start)
        public T[] ToArray()
            => ToArrayOfLength(_size);


        #region InterfaceQuickies

        public IEnumerator<T> GetEnumerator()
        {
            int version = _version;
            for (int i = 0; i < _size; ++i)
            {
                yield return this[i];
                // The check runs after each yield, so a change made while the caller holds an
                // element stops iteration on the next step rather than throwing.
                if (_version != version)
                {
                    Log.Error(LogGroups.Engine, "ResizeableCircularBuffer was modified during iteration");
                    yield break;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        #region Internals

        // Returns index into _buffer of element at logicalIndex
        private int InternalIndex(int logicalIndex)
        {
            // C# % keeps the sign of the left side, so -1 % 8 is -1 and needs the single wrap
            // below; offsets below -Length are not handled.
            int internalIndex = (_start + logicalIndex) % _buffer.Length;

            // Wrap once
            if (internalIndex < 0)
            {
                internalIndex += _buffer.Length;
            }

            Log.Assert(LogGroups.Engine, internalIndex >= 0 && internalIndex < _buffer.Length, "");
            return internalIndex;
        }

        private void IncreaseCapictyForOneMoreElem()
        {
            Log.Assert(LogGroups.Engine, _size <= _buffer.Length, "");
            if (_size == _buffer.Length)
            {
                IncreaseCapacity();
            }
        }

        private void IncreaseCapacity()
        {
            Log.Assert(LogGroups.Engine, _size == _buffer.Length, "");

            // Grow by at least 4 elements, otherwise double the capacity
            int newCapacity = Math.Max(_buffer.Length + 4, _buffer.Length * 2);

            // The copy unwraps the elements so logical index 0 lands at slot 0, which is why
            // _start is reset next.
            _buffer = ToArrayOfLength(newCapacity);
            _start = 0;
            // Regrowth invalidates running enumerators even though logical contents are unchanged.
            ++_version;
        }

        /// <summary>
        /// Returns a new array with the logical elements, in order (regardless of internal start), with the given length (padded with default value)
        /// </summary>
        private T[] ToArrayOfLength(int arrayLen)
        {
            Log.Assert(LogGroups.Engine, arrayLen >= _size, "");

            var ret = new T[arrayLen];
            // Elements fit without wrapping when they end at or before the array end, e.g. start
            // 2, size 5, length 8.
            if (_start + _size <= _buffer.Length)
            {
                // One-copy case, non wrapped: Copy from internal _start to front of returned array up to _size
                Array.Copy(_buffer, _start, ret, 0, _size);
            }
            else
            {
                // Two-copy case, end->beginning wrapped: Copy from internal _start to end of buffer, then beginning of buffer for remaining element count
                int rightCount = _buffer.Length - _start;
                Array.Copy(_buffer, _start, ret, 0, rightCount);                     // Right side copy
                Array.Copy(_buffer, 0, ret, rightCount, _size - rightCount);           // Left side younger bits copy
            }

            return ret;
        }

        #endregion
    }
}
