/*
 * A value-type wrapper around a pointer to an UnsafeListData block of unmanaged elements, where
 * each member forwards to that block. Copies of the struct share one block, so a change made
 * through one copy shows through all of them. The list either wraps an existing pointer or
 * allocates its own block. Dispose destroys the block for every copy at once.
 */
using System.Runtime.CompilerServices;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;

namespace LansaLix.Ares.Navigation.Collections {
    public struct NavNativeList<T> where T : unmanaged {
        private unsafe UnsafeListData* m_ListData;

        public unsafe int Capacity {
            get { return m_ListData->Capacity; }
        }

        public unsafe int Length {
            get { return m_ListData->Length; }
        }

        public unsafe T this[int i] {
            get { return m_ListData->ReadElement<T>(i); }
            set { m_ListData->WriteElement(i, value); }
        }

        /// <summary>
        /// Wraps the given pointer without allocating anything, so the list works on the caller's
        /// block.
        /// </summary>
        public unsafe NavNativeList(UnsafeListData* m_ListData) {
            this.m_ListData = m_ListData;
        }

        public unsafe NavNativeList(int initialCapacity) {
            this.m_ListData = UnsafeListData.Create(UnsafeCollectionUtility.SizeOf<T>(), initialCapacity);
        }

        public unsafe void Clear() {
            m_ListData->Clear();
        }

        public unsafe void Add(T value) {
            m_ListData->Add(value);
        }

        public unsafe void AddRange(NavNativeList<T> list) {
            // Appends list.Length elements read from the other list's raw storage.
            m_ListData->AddRange<T>(list.m_ListData->Ptr, list.Length);
        }

        public unsafe void RemoveAtSwapBack(int index) {
            m_ListData->RemoveAtSwapBack<T>(index);
        }

        public unsafe void* GetUnsafePtr() {
            return m_ListData->GetUnsafePtr();
        }

        /// <summary>
        /// The elements' bytes read as U, as byte[].ToArray&lt;U&gt;() reads them; U is most often T.
        /// </summary>
        public unsafe U[] ToArray<U>() where U : unmanaged {
            // The count comes from integer division of the total byte size. For example, three
            // 12-byte T read as 8-byte U gives 36 / 8 = 4 elements, so 32 bytes are copied and the
            // last 4 bytes are dropped.
            var array = new U[Length * sizeof(T) / sizeof(U)];
            MemoryCopy.Copy(m_ListData->Ptr, array, array.Length * sizeof(U));
            return array;
        }

        public unsafe void Dispose() {
            // Any copy of this struct still holds the same pointer after this call.
            UnsafeListData.Destroy(m_ListData);
        }

    }
}
