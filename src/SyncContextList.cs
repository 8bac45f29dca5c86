/*
 * Thread-safe list that guards a List<T> with one lock and also works as a first-in, first-out
 * queue. Every member locks the same object, and SyncRoot exposes it so callers can hold it across
 * several calls, such as an index scan or a foreach. Enqueue inserts at the front, while
 * TryDequeue and TryPeek read from the back.
 */
using System.Collections;
using System.Collections.Generic;

namespace LansaLix
{

    public sealed class SyncContextList<T> : IEnumerable<T>, ICollection<T>
    {
        // Non-generic IEnumerable specifically returns IEnumerator.
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// The lock covers only creating the enumerator; a caller iterating while other threads may
        /// change the list must hold SyncRoot for the whole loop.
        /// </summary>
        public IEnumerator<T> GetEnumerator() {
            lock (_threadLock) {
                return _list.GetEnumerator();
            }
        }

        private List<T> _list = new List<T>();
        /// <summary>
        /// A monitor lock is reentrant, so code already holding SyncRoot can still call these
        /// members on the same thread.
        /// </summary>
        private object _threadLock = new object();

        public object SyncRoot {
            get { return _threadLock; }
        }

        public int Count {
            get {
                lock (_threadLock) {
                    return _list.Count;
                }
            }
        }

        public bool IsReadOnly {
            get { return false; }
        }

        /// <summary>
        /// Add appends at the back, where TryDequeue reads, so an added item comes out before
        /// anything queued with Enqueue.
        /// </summary>
        public void Add(T item) {
            lock (_threadLock) {
                _list.Add(item);
            }
        }

        public void Clear() {
            lock (_threadLock) {
                _list.Clear();
            }
        }

        public bool Contains(T item) {
            lock (_threadLock) {
                return _list.Contains(item);
            }
        }

        public void CopyTo(T[] array, int arrayIndex) {
            lock (_threadLock) {
                _list.CopyTo(array, arrayIndex);
            }
        }

        public bool Remove(T item) {
            lock (_threadLock) {
                return _list.Remove(item);
            }
        }

        public T this[int index] {
            get {
                lock (_threadLock) {
                    return _list[index];
                }
            }
            set {
                lock (_threadLock) {
                    _list[index] = value;
                }
            }
        }

        public void RemoveAt(int index) {
            lock (_threadLock) {
                _list.RemoveAt(index);
            }
        }

        public void Enqueue(T item) {
            lock (_threadLock) {
                // Inserting at index 0 shifts every item, so each Enqueue costs time proportional
                // to Count. Example: Enqueue A then B gives [B, A], and TryDequeue returns A.
                _list.Insert(0, item);
            }
        }

        public bool TryDequeue(out T result) {
            return TryDequeueInternal(out result, remove:true);
        }

        public bool TryPeek(out T result) {
            return TryDequeueInternal(out result, remove:false);
        }

        private bool TryDequeueInternal(out T result, bool remove) {
            lock (_threadLock) {
                if (_list.Count > 0) {
                    int index = _list.Count - 1;
                    result = _list[index];
                    if (remove) {
                        _list.RemoveAt(index);
                    }
                    return true;
                }

                // An empty list yields default(T) and false.
                result = default(T);
                return false;
            }
        }
    }

}
