/*
 * Maps integers of each width and strings to an int hash without calling GetHashCode: narrower
 * types widen, uint reinterprets its bits, 64-bit values fold their halves with XOR, and strings
 * go through CoreCRC.GenerateCRC.
 */
using System.Runtime.CompilerServices;

namespace LansaLix
{
    public static class ConsistentHash
    {
        public static int GetHash(sbyte value)
        {
            return (int)value;
        }

        public static int GetHash(byte value)
        {
            return (int)value;
        }

        public static int GetHash(short value)
        {
            return (int)value;
        }

        public static int GetHash(ushort value)
        {
            return (int)value;
        }

        public static int GetHash(int value)
        {
            return value;
        }

        public static int GetHash(uint value)
        {
            return (int)value;
        }

        public static int GetHash(long value)
        {
            // The long shift is arithmetic, so -1L gives -1 ^ -1 = 0; 0x1_00000002 gives 2 ^ 1 =
            // 3.
            return (int)value ^ (int)(value >> 32);
        }

        public static int GetHash(ulong value)
        {
            return (int)value ^ (int)(value >> 32);
        }

        public static int GetHash(string value)
        {
            return (int)CoreCRC.GenerateCRC(value);
        }
    }
}
