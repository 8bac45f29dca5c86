/*
 * Moves raw bytes between managed arrays of unmanaged element types and unmanaged memory, pinning
 * each array with fixed and passing the pointers to Buffer.MemoryCopy. ArrayByteExtensions builds
 * on these copies to turn an array into a byte array of exactly Length * sizeof(T) bytes and back,
 * converting Vector3 arrays to FixVec3 first. Every length argument counts bytes, while offsets
 * applied to a T* count elements of T. Each copy is skipped when its byte count is zero, which
 * also keeps the fixed statements from indexing element 0 of an empty array.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace LansaLix.Ares.Navigation.Collections
{
    /// <summary>
    /// Holds no state, and its constructor does nothing.
    /// </summary>
    public class CollectionStore
    {
        public CollectionStore()
        {
        }
    }

    public static class MemoryCopy
    {
        /// <summary>
        /// Copies length bytes, not elements, into destination from element 0. Destination must
        /// hold at least that many bytes, because the destination size given to Buffer.MemoryCopy
        /// is that same length.
        /// </summary>
        public static unsafe void Copy<T>(void* source, T[] destination, int length) where T : unmanaged
        {
            if (length > 0)
            {
                fixed (T* dest = &destination[0])
                {
                    Buffer.MemoryCopy(source, dest, length, length);
                }
            }
        }
        /// <summary>
        /// Both offsets count elements of T, so a destinationOffset of 2 with a 4-byte T starts the
        /// write 8 bytes past destination, while length still counts bytes.
        /// </summary>
        public static unsafe void Copy<T>(T[] source, int sourceOffset, void* destination, int destinationOffset, int length) where T : unmanaged
        {
            if (length > 0)
            {
                fixed (T* src = &source[sourceOffset])
                {
                    T* dest = (T*)destination + destinationOffset;
                    Buffer.MemoryCopy(src, dest, length, length);
                }
            }
        }
        /// <summary>
        /// Both sides are addressed as byte*, so the offsets here count bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void Copy(void* source, int sourceOffset, byte[] destination, int destinationOffset, int length)
        {
            if (length > 0)
            {
                fixed (byte* dest = &destination[destinationOffset])
                {
                    Buffer.MemoryCopy((byte*)source + sourceOffset, dest, length, length);
                }
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void Copy(byte[] source, int sourceOffset, void* destination, int destinationOffset, int length)
        {
            if (length > 0)
            {
                fixed (byte* src = &source[sourceOffset])
                {
                    byte* dest = (byte*)destination + destinationOffset;
                    Buffer.MemoryCopy(src, dest, length, length);
                }
            }
        }
        /// <summary>
        /// Works like the void* overload, but takes the native address as an nint.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void Copy(byte[] source, int sourceOffset, nint destination, int destinationOffset, int length)
        {
            if (length > 0)
            {
                fixed (byte* src = &source[sourceOffset])
                {
                    byte* dest = (byte*)destination + destinationOffset;
                    Buffer.MemoryCopy(src, dest, length, length);
                }
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void Copy(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int length)
        {
            if (length > 0)
            {
                fixed (byte* src = &source[sourceOffset])
                {
                    fixed (byte* dest = &destination[destinationOffset])
                    {
                        Buffer.MemoryCopy(src, dest, length, length);
                    }
                }
            }
        }
        /// <summary>
        /// Copies every byte of source into destination from its start, so destination must span at
        /// least source.Length bytes. An empty source leaves destination untouched.
        /// </summary>
        public static unsafe void Copy<T>(byte[] source, T[] destination) where T : unmanaged
        {
            if (source.Length > 0)
            {
                fixed (byte* src = &source[0])
                {
                    fixed (T* dest = &destination[0])
                    {
                        Buffer.MemoryCopy(src, dest, source.Length, source.Length);
                    }
                }
            }
        }
        /// <summary>
        /// The byte count comes from destination, so destination.Length bytes of source are read.
        /// ToByteArray sizes destination to exactly source.Length * sizeof(T), so the two match.
        /// </summary>
        public static unsafe void Copy<T>(T[] source, byte[] destination) where T : unmanaged
        {
            if (destination.Length > 0)
            {
                fixed (T* src = &source[0])
                {
                    fixed (byte* dest = &destination[0])
                    {
                        Buffer.MemoryCopy(src, dest, destination.Length, destination.Length);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Arrays to and from their bytes, as the navigation tools store geometry in serialized data.
    /// </summary>
    public static class ArrayByteExtensions
    {
        public static unsafe byte[] ToByteArray<T>(this T[] source) where T : unmanaged
        {
            // For example, four ints give 4 * 4 = 16 bytes.
            var bytes = new byte[source.Length * sizeof(T)];
            MemoryCopy.Copy(source, bytes);
            return bytes;
        }

        /// <summary>
        /// Vertices are stored as FixVec3, the form the navigation reads them back in.
        /// </summary>
        public static byte[] ToByteArray(this Vector3[] source)
        {
            // The converted FixVec3 array resolves to the generic overload, so the result is
            // source.Length * sizeof(FixVec3) bytes.
            return Array.ConvertAll(source, v => v.ToFixVec3()).ToByteArray();
        }

        /// <summary>
        /// Reads the bytes back as T; trailing bytes short of a whole T are dropped.
        /// </summary>
        public static unsafe T[] ToArray<T>(this byte[] source) where T : unmanaged
        {
            // Integer division sizes the result, so 10 bytes read as int give 2 elements.
            var array = new T[source.Length / sizeof(T)];
            fixed (byte* src = source)
            {
                // Only array.Length * sizeof(T) bytes are copied, which is 8 in the same example,
                // so the copy never reads past source.
                MemoryCopy.Copy(src, array, array.Length * sizeof(T));
            }
            return array;
        }
    }
}
