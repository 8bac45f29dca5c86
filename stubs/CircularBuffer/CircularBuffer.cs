// Stand-in for the CircularBuffer package's CircularBuffer<T>: a fixed-capacity ring; pushing onto a full buffer
// drops the element at the other end.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CircularBuffer
{
    public class CircularBuffer<T> : IEnumerable<T>
    {
        private readonly T[] _buffer;
        private int _start;
        private int _end;
        private int _size;

        public CircularBuffer(int capacity) : this(capacity, new T[0])
        {
        }

        public CircularBuffer(int capacity, T[] items)
        {
            if (capacity < 1)
                throw new ArgumentException("Circular buffer cannot have negative or zero capacity.", nameof(capacity));
            if (items == null)
                throw new ArgumentNullException(nameof(items));
            if (items.Length > capacity)
                throw new ArgumentException("Too many items to fit circular buffer", nameof(items));
            _buffer = new T[capacity];
            Array.Copy(items, _buffer, items.Length);
            _size = items.Length;
            _start = 0;
            _end = _size == capacity ? 0 : _size;
        }

        public int Capacity { get { return _buffer.Length; } }
        public bool IsFull { get { return Size == Capacity; } }
        public bool IsEmpty { get { return Size == 0; } }
        public int Size { get { return _size; } }

        public T Front()
        {
            ThrowIfEmpty();
            return _buffer[_start];
        }

        public T Back()
        {
            ThrowIfEmpty();
            return _buffer[(_end != 0 ? _end : Capacity) - 1];
        }

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                return _buffer[InternalIndex(index)];
            }
            set
            {
                CheckIndex(index);
                _buffer[InternalIndex(index)] = value;
            }
        }

        /// <summary>Adds at the back; when full, the front element is dropped.</summary>
        public void PushBack(T item)
        {
            if (IsFull)
            {
                _buffer[_end] = item;
                Increment(ref _end);
                _start = _end;
            }
            else
            {
                _buffer[_end] = item;
                Increment(ref _end);
                ++_size;
            }
        }

        /// <summary>Adds at the front; when full, the back element is dropped.</summary>
        public void PushFront(T item)
        {
            if (IsFull)
            {
                Decrement(ref _start);
                _end = _start;
                _buffer[_start] = item;
            }
            else
            {
                Decrement(ref _start);
                _buffer[_start] = item;
                ++_size;
            }
        }

        public void PopBack()
        {
            ThrowIfEmpty("Cannot take elements from an empty buffer.");
            Decrement(ref _end);
            _buffer[_end] = default(T);
            --_size;
        }

        public void PopFront()
        {
            ThrowIfEmpty("Cannot take elements from an empty buffer.");
            _buffer[_start] = default(T);
            Increment(ref _start);
            --_size;
        }

        public void Clear()
        {
            _start = 0;
            _end = 0;
            _size = 0;
            Array.Clear(_buffer, 0, _buffer.Length);
        }

        /// <summary>The elements from front to back, copied.</summary>
        public T[] ToArray()
        {
            T[] newArray = new T[Size];
            for (int i = 0; i < Size; i++)
                newArray[i] = _buffer[InternalIndex(i)];
            return newArray;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Size; i++)
                yield return _buffer[InternalIndex(i)];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void CheckIndex(int index)
        {
            if (IsEmpty)
                throw new IndexOutOfRangeException(string.Format("Cannot access index {0}. Buffer is empty", index));
            if (index < 0 || index >= _size)
                throw new IndexOutOfRangeException(string.Format("Cannot access index {0}. Buffer size is {1}", index, _size));
        }

        private void ThrowIfEmpty(string message = "Cannot access an empty buffer.")
        {
            if (IsEmpty)
                throw new InvalidOperationException(message);
        }

        private void Increment(ref int index)
        {
            if (++index == Capacity)
                index = 0;
        }

        private void Decrement(ref int index)
        {
            if (index == 0)
                index = Capacity;
            index--;
        }

        private int InternalIndex(int index)
        {
            return _start + (index < (Capacity - _start) ? index : index - Capacity);
        }
    }
}
