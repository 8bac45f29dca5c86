// Stand-in for Unity.Mathematics.Random: a seeded xorshift32 generator whose whole state is one uint,
// so that the simulation draws the same numbers on every peer and can save and restore the state.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public partial struct Random
    {
        /// <summary>The generator's whole state; never 0.</summary>
        public uint state;

        public Random(uint seed)
        {
            state = seed;
            if (state == 0)
                throw new ArgumentException("Seed must be non-zero", "seed");
            NextState();
        }

        /// <summary>A generator for the given index, its seed spread by a hash so that neighbouring indices differ.</summary>
        public static Random CreateFromIndex(uint index)
        {
            return new Random(WangHash(index + 62u));
        }

        static uint WangHash(uint n)
        {
            n = (n ^ 61u) ^ (n >> 16);
            n *= 9u;
            n = n ^ (n >> 4);
            n *= 0x27d4eb2du;
            n = n ^ (n >> 15);
            return n;
        }

        /// <summary>Sets the state as given.</summary>
        public void InitState(uint seed = 0x6E624EB7u)
        {
            if (seed == 0)
                throw new ArgumentException("Seed must be non-zero", "seed");
            state = seed;
        }

        /// <summary>Advances the xorshift state; returns the state before the step.</summary>
        uint NextState()
        {
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        public bool NextBool()
        {
            return (NextState() & 1) == 1;
        }

        /// <summary>Any int, the full range.</summary>
        public int NextInt()
        {
            return (int)NextState() ^ -2147483648;
        }

        /// <summary>In [0, max).</summary>
        public int NextInt(int max)
        {
            return (int)((NextState() * (ulong)max) >> 32);
        }

        /// <summary>In [min, max).</summary>
        public int NextInt(int min, int max)
        {
            uint range = (uint)(max - min);
            return (int)((NextState() * (ulong)range) >> 32) + min;
        }

        /// <summary>In [0, uint.MaxValue - 1].</summary>
        public uint NextUInt()
        {
            return NextState() - 1u;
        }

        /// <summary>In [0, max).</summary>
        public uint NextUInt(uint max)
        {
            return (uint)(((NextState() - 1u) * (ulong)max) >> 32);
        }

        /// <summary>In [min, max).</summary>
        public uint NextUInt(uint min, uint max)
        {
            uint range = max - min;
            return (uint)(((NextState() - 1u) * (ulong)range) >> 32) + min;
        }

        /// <summary>In [0, 1), built from the state's bits.</summary>
        public float NextFloat()
        {
            return BitConverter.Int32BitsToSingle((int)(0x3f800000u | (NextState() >> 9))) - 1.0f;
        }

        /// <summary>In [min, max).</summary>
        public float NextFloat(float min, float max)
        {
            return NextFloat() * (max - min) + min;
        }

        public float NextFloat(float max)
        {
            return NextFloat() * max;
        }

        /// <summary>In [0, 1), from two steps.</summary>
        public double NextDouble()
        {
            ulong sx = ((ulong)NextState() << 20) ^ NextState();
            return BitConverter.Int64BitsToDouble((long)(0x3ff0000000000000ul | sx)) - 1.0;
        }

        public double NextDouble(double min, double max)
        {
            return NextDouble() * (max - min) + min;
        }
    }
}
