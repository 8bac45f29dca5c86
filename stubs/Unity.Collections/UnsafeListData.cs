// Stand-in for Unity.Collections' UnsafeListData (Unity.Collections.LowLevel.Unsafe): a growable list of
// unmanaged elements in native memory, reached through a pointer, as the navigation code's NavNativeList uses it.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections.LowLevel.Unsafe
{
    /// <summary>
    /// Create allocates a zeroed header and, for a positive capacity, an element block through
    /// SetCapacity. Capacity only grows, doubling when Add or AddRange would overflow it, and
    /// Destroy frees the element block before the header.
    /// </summary>
    public unsafe struct UnsafeListData
    {
        public void* Ptr;
        public int Length;
        public int Capacity;
        int elementSize;

        /// <summary>A new empty list in native memory; free it with Destroy.</summary>
        public static UnsafeListData* Create(int sizeOf, int initialCapacity)
        {
            UnsafeListData* listData = (UnsafeListData*)NativeMemory.AllocZeroed((nuint)sizeof(UnsafeListData));
            listData->elementSize = sizeOf;
            listData->Length = 0;
            listData->Capacity = 0;
            listData->Ptr = null;
            if (initialCapacity > 0)
                listData->SetCapacity(initialCapacity);
            return listData;
        }

        public static void Destroy(UnsafeListData* listData)
        {
            if (listData == null)
                throw new InvalidOperationException("UnsafeListData has yet to be created or has been destroyed!");
            if (listData->Ptr != null)
                NativeMemory.Free(listData->Ptr);
            NativeMemory.Free(listData);
        }

        void SetCapacity(int capacity)
        {
            int newCapacity = Math.Max(capacity, 64 / Math.Max(elementSize, 1));
            if (newCapacity <= Capacity)
                return;
            Ptr = NativeMemory.Realloc(Ptr, (nuint)((long)newCapacity * elementSize));
            Capacity = newCapacity;
        }

        public void* GetUnsafePtr()
        {
            return Ptr;
        }

        public T ReadElement<T>(int index) where T : unmanaged
        {
            CheckIndex(index);
            return ((T*)Ptr)[index];
        }

        public void WriteElement<T>(int index, T value) where T : unmanaged
        {
            CheckIndex(index);
            ((T*)Ptr)[index] = value;
        }

        public void Clear()
        {
            Length = 0;
        }

        public void Add<T>(T value) where T : unmanaged
        {
            if (Length + 1 > Capacity)
                SetCapacity(Math.Max(Capacity * 2, Length + 1));
            ((T*)Ptr)[Length++] = value;
        }

        public void AddRange<T>(void* ptr, int length) where T : unmanaged
        {
            if (length <= 0)
                return;
            if (Length + length > Capacity)
                SetCapacity(Math.Max(Capacity * 2, Length + length));
            Buffer.MemoryCopy(ptr, (T*)Ptr + Length, (long)(Capacity - Length) * sizeof(T), (long)length * sizeof(T));
            Length += length;
        }

        /// <summary>Moves the last element into index and shortens the list by one.</summary>
        public void RemoveAtSwapBack<T>(int index) where T : unmanaged
        {
            CheckIndex(index);
            ((T*)Ptr)[index] = ((T*)Ptr)[Length - 1];
            Length--;
        }

        void CheckIndex(int index)
        {
            if ((uint)index >= (uint)Length)
                throw new IndexOutOfRangeException("Index " + index + " is out of range in list of '" + Length + "' Length.");
        }
    }

    public static class UnsafeCollectionUtility
    {
        public static unsafe int SizeOf<T>() where T : unmanaged
        {
            return sizeof(T);
        }
    }
}
