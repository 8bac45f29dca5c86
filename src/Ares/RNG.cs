/*
 * Gives game code a deterministic random source whose entire state is the uint inside a
 * Unity.Mathematics.Random struct. Because that struct is held by value, CopyTo, GetState and
 * RestoreState, GetVerifyHash and the nested FbRNG serializer all work on that one number. Copies
 * therefore advance independently, and a restored state replays the same draws. A separate static
 * generator hands out fresh seeds without touching any game RNG.
 */
using FlatBuffers;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// This class is a wrapper around Unity.Mathematics.Random, so that game code draws its random numbers deterministically.
    /// </summary>
    public class RNG : IVerifyHash
    {
        private Unity.Mathematics.Random random;

        /// <summary>
        /// Used by FbRNG.UnPack, which overwrites this seeded state straight afterwards.
        /// </summary>
        private RNG()
        {
            Reset(0);
        }

        public RNG(int setSeed)
        {
            Reset(setSeed);
        }

        public RNG CopyTo(RNG copyTo)
        {
            // Assigning the struct copies its state, so afterwards both RNGs produce the same
            // sequence but advance separately.
            copyTo.random = this.random;
            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(this.random.state);
            return hash.hash;
        }

        public void Reset(int setSeed)
        {
            // The cast keeps the bits, so -1 becomes 4294967295. Seed 0 is mapped to 1, which
            // means seeds 0 and 1 give the same sequence.
            uint theSeed = (uint)setSeed;
            if (theSeed == 0)
            {
                theSeed = 1;
            }
            this.random = Unity.Mathematics.Random.CreateFromIndex(theSeed);
        }

        public uint GetState()
        {
            return this.random.state;
        }

        /// <summary>
        /// Pairs with GetState: save the state, draw some numbers, restore it, and the same numbers
        /// come out again.
        /// </summary>
        public void RestoreState(uint state)
        {
            this.random.state = state;
        }

        /// <summary>
        /// The upper bound is exclusive: Range(0, 3) returns 0, 1 or 2.
        /// </summary>
        public int Range(int min, int maxExclusive)
        {
            return this.random.NextInt(min, maxExclusive);
        }

        public float Range(float min, float maxExclusive)
        {
            return this.random.NextFloat(min, maxExclusive);
        }

        public bool NextBool()
        {
            return this.random.NextBool();
        }

        public double NextDouble()
        {
            return random.NextDouble();
        }

        /// <summary>
        /// from 0 to maxExclusive
        /// </summary>
        public int Next(int maxExclusive)
        {
            return random.NextInt(maxExclusive);
        }

        /// <summary>
        /// alias of Range, i consider .Next(min,max) nice as is matches the older .NET style of Next(min,max) vs .NextInt(min,max).
        /// </summary>
        public int Next(int min, int maxExclusive)
        {
            return Range(min, maxExclusive);
        }

        /// <summary>
        /// This base version returns the same draw as the two-argument overload. Being virtual, it
        /// can be overridden by a subclass.
        /// </summary>
        public virtual int Range(int min, int maxExclusive, int simulatedFallback)
        {
            return Range(min, maxExclusive);
        }

        public virtual float Range(float min, float maxExclusive, float simulatedFallback)
        {
            return Range(min, maxExclusive);
        }

        /// <summary>
        /// Runs before the first scene loads, so seedGenRNG exists early and one seed is drawn at
        /// startup without being used.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void InitSeedProvider()
        {
            GetRandomSeed();
        }

        private static RNG seedGenRNG;

        /// <summary>
        /// Pulls a seed from a dedicated seed generator, so that no game RNG state is consumed.
        /// </summary>
        public static int GetRandomSeed()
        {
            // Created lazily on first use and shared by every caller. Range(0, int.MaxValue) keeps
            // the result non-negative, from 0 up to int.MaxValue - 1.
            if (seedGenRNG == null)
                seedGenRNG = new RNG(RandomSeedProvider.CreateSeed());

            return seedGenRNG.Range(0, int.MaxValue);
        }

        public static Unity.Mathematics.Random FromFb(UnityMathRandomT randomFb)
        {
            // Sets the state directly instead of going through Reset, so the stream resumes
            // exactly where it was saved.
            return new Unity.Mathematics.Random { state = randomFb.State };
        }

        public static UnityMathRandomT ToFb(Unity.Mathematics.Random random)
        {
            return new UnityMathRandomT { State = random.state };
        }

        #region flatbuffers

        public struct FbRNG : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbRNG GetRootAsFbRNG(ByteBuffer _bb) { return GetRootAsFbRNG(_bb, new FbRNG()); }
            public static FbRNG GetRootAsFbRNG(ByteBuffer _bb, FbRNG obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbRNG __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public UnityMathRandom? Random
            {
                get
                {
                    int o = __p.__offset(4);
                    // The random state is an inline struct, so its position is the field offset
                    // itself, with no __indirect step.
                    return o != 0 ? (UnityMathRandom?)(new UnityMathRandom()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }

            public static void StartFbRNG(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddRandom(FlatBufferBuilder builder, Offset<UnityMathRandom> randomOffset) { builder.AddStruct(0, randomOffset.Value, 0); }
            public static Offset<FbRNG> EndFbRNG(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbRNG>(o);
            }
            public RNG UnPack()
            {
                var _o = new RNG();
                this.UnPackTo(_o);
                return _o;
            }

            public RNG UnPackTo(RNG _o)
            {
                // A missing field falls back to a default Random whose state is 0.
                _o.random = this.Random.HasValue
                    ? RNG.FromFb(this.Random.Value.UnPack())
                    : new Unity.Mathematics.Random();

                return _o;
            }

            public static Offset<FbRNG> Pack(FlatBufferBuilder builder, RNG _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbRNG>);
                StartFbRNG(builder);
                // UnityMathRandom.Pack writes the struct inline while the table is open,
                // immediately before AddStruct records it, as FlatBuffers structs require.
                AddRandom(builder, UnityMathRandom.Pack(builder, RNG.ToFb(_o.random), context));

                return EndFbRNG(builder);
            }
        }

        #endregion
    }
}
