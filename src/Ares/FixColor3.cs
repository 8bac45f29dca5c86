/*
 * An immutable colour made of three Fix channels that takes part in the verification hash. Floats
 * are converted once, at construction. The raw and FlatBuffers forms carry each channel's Fix raw
 * int, which new Fix(raw) turns back into the same value, so packing and unpacking never pass
 * through floats.
 */
using System;
using FixedPointy;
using FlatBuffers;
using LansaLix.Ares.Networking;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Colour with fixed-point channels, so tints stored in the world state hash the same on every
    /// machine.
    /// </summary>
    [Serializable]
    public struct FixColor3 : IVerifyHash
    {
        public static readonly FixColor3 Black = new FixColor3(Fix.Zero, Fix.Zero, Fix.Zero);
        public static readonly FixColor3 White = new FixColor3(Fix.One, Fix.One, Fix.One);

        [SerializeField]
        private Fix r;

        [SerializeField]
        private Fix g;

        [SerializeField]
        private Fix b;

        public FixColor3(Fix setR, Fix setG, Fix setB)
        {
            r = setR;
            g = setG;
            b = setB;
        }

        /// <summary>
        /// Each float is rounded to Fix here; two floats that map to the same Fix value give equal
        /// colours and equal hashes.
        /// </summary>
        public FixColor3(float setR, float setG, float setB)
            : this(setR.FloatToFix(), setG.FloatToFix(), setB.FloatToFix())
        {
        }

        public Fix R => r;
        public Fix G => g;
        public Fix B => b;

        public static FixColor3 FromFixColor3Raw(FixColor3Raw raw)
        {
            return new FixColor3(new Fix(raw.redRaw), new Fix(raw.greenRaw), new Fix(raw.blueRaw));
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // Channels go in as r, g, b; changing that order changes the hash of every colour.
            hash.Advance(r);
            hash.Advance(g);
            hash.Advance(b);
            return hash.hash;
        }

        public override string ToString()
        {
            return $"({r}, {g}, {b})";
        }

        public struct FbFixColor3 : IFlatbufferObject
        {
            /// <summary>
            /// A FlatBuffers struct is stored inline at fixed offsets with no vtable, so all three
            /// channels are always present when read.
            /// </summary>
            private Struct __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
            public FbFixColor3 __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public int R { get { return __p.bb.GetInt(__p.bb_pos + 0); } }
            public int G { get { return __p.bb.GetInt(__p.bb_pos + 4); } }
            public int B { get { return __p.bb.GetInt(__p.bb_pos + 8); } }

            public static Offset<FbFixColor3> CreateFbFixColor3(FlatBufferBuilder builder, IFlatBufferContext context, int R, int G, int B)
            {
                // Prep aligns to 4 and reserves 12 bytes. B is put first because the builder
                // writes back to front, so R ends at offset 0, G at 4 and B at 8, matching the
                // getters above.
                builder.Prep(4, 12);
                builder.PutInt(B);
                builder.PutInt(G);
                builder.PutInt(R);
                return new Offset<FbFixColor3>(builder.Offset);
            }

            public FixColor3 UnPack()
            {
                return new FixColor3(new Fix(this.R), new Fix(this.G), new Fix(this.B));
            }

            public static Offset<FbFixColor3> Pack(FlatBufferBuilder builder, FixColor3 _o, IFlatBufferContext context)
            {
                // Raw ints are written, so UnPack rebuilds exactly the same Fix values.
                return CreateFbFixColor3(builder, context, _o.R.Raw, _o.G.Raw, _o.B.Raw);
            }
        };
    }
}
