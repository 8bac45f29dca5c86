/*
 * Writes fixed-point scalars and 2D and 3D vectors into FlatBuffers as inline structs of raw ints,
 * and reads them back. Pack takes the raw bits from the value and passes them to the Create
 * method, which reserves the struct's bytes in the builder and returns its offset. Reading works
 * the other way: __init or __assign binds the accessor to a buffer and position, and the
 * properties then read each int at a fixed byte offset from that position. UnPack wraps those ints
 * back into Fix values. Because only raw ints are written, no precision is lost either way.
 */
using FlatBuffers;
using LansaLix.Ares.Networking;

namespace FixedPointy
{
    public partial struct Fix
    {
        /// <summary>
        /// Inline struct holding the raw 16.16 value, so a Fix round-trips with the exact bits.
        /// </summary>
        public struct FbFix : IFlatbufferObject
        {
            /// <summary>
            /// Holds the buffer and the struct's start position; it is empty until __init or
            /// __assign is called, so the properties must not be read before then.
            /// </summary>
            private Struct __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
            public FbFix __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// The struct is one 4-byte int, so the raw value sits at offset 0 from the struct's
            /// start.
            /// </summary>
            public int Raw { get { return __p.bb.GetInt(__p.bb_pos + 0); } }

            public static Offset<FbFix> CreateFbFix(FlatBufferBuilder builder, IFlatBufferContext context, int Raw)
            {
                // Aligns the builder to 4 bytes and reserves room for the 4-byte struct before the
                // int is written.
                builder.Prep(4, 4);
                builder.PutInt(Raw);
                // The builder grows backwards from the end of its buffer, so this offset counts
                // from that end and must be handed straight to the table or vector that holds the
                // struct.
                return new Offset<FbFix>(builder.Offset);
            }

            public Fix UnPack()
            {
                // Builds the Fix from the raw bits, with no conversion, so Pack followed by UnPack
                // returns the same value.
                return new Fix(this.Raw);
            }

            public static Offset<FbFix> Pack(FlatBufferBuilder builder, Fix _o, IFlatBufferContext context)
            {
                return CreateFbFix(builder, context, _o.Raw);
            }
        };
    }

    public partial struct FixVec2
    {
        public struct FbFixVec2 : IFlatbufferObject
        {
            private Struct __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
            public FbFixVec2 __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// X and Y are 4 bytes apart in an 8-byte struct, matching the write order in
            /// CreateFbFixVec2.
            /// </summary>
            public int X { get { return __p.bb.GetInt(__p.bb_pos + 0); } }
            public int Y { get { return __p.bb.GetInt(__p.bb_pos + 4); } }

            public static Offset<FbFixVec2> CreateFbFixVec2(FlatBufferBuilder builder, IFlatBufferContext context, int X, int Y)
            {
                // Fields are put in reverse order, so X ends up first in the buffer.
                builder.Prep(4, 8);
                builder.PutInt(Y);
                builder.PutInt(X);
                return new Offset<FbFixVec2>(builder.Offset);
            }

            public FixVec2 UnPack()
            {
                // Each raw int becomes its own Fix; for example, raw ints 65536 and 0 become
                // Fix(65536) and Fix(0).
                return new FixVec2(new Fix(this.X), new Fix(this.Y));
            }

            public static Offset<FbFixVec2> Pack(FlatBufferBuilder builder, FixVec2 _o, IFlatBufferContext context)
            {
                return CreateFbFixVec2(builder, context, _o.X.Raw, _o.Y.Raw);
            }
        };
    }

    public partial struct FixVec3
    {
        public struct FbFixVec3 : IFlatbufferObject
        {
            private Struct __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
            public FbFixVec3 __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Three 4-byte ints at offsets 0, 4 and 8, for a 12-byte struct.
            /// </summary>
            public int X { get { return __p.bb.GetInt(__p.bb_pos + 0); } }
            public int Y { get { return __p.bb.GetInt(__p.bb_pos + 4); } }
            public int Z { get { return __p.bb.GetInt(__p.bb_pos + 8); } }

            public static Offset<FbFixVec3> CreateFbFixVec3(FlatBufferBuilder builder, IFlatBufferContext context, int X, int Y, int Z)
            {
                // Reserves 12 bytes at 4-byte alignment. Z goes in first and X last because the
                // builder writes backwards, which puts X at offset 0.
                builder.Prep(4, 12);
                builder.PutInt(Z);
                builder.PutInt(Y);
                builder.PutInt(X);
                return new Offset<FbFixVec3>(builder.Offset);
            }

            public FixVec3 UnPack()
            {
                return new FixVec3(new Fix(this.X), new Fix(this.Y), new Fix(this.Z));
            }

            public static Offset<FbFixVec3> Pack(FlatBufferBuilder builder, FixVec3 _o, IFlatBufferContext context)
            {
                // Passes each component's raw bits, so UnPack rebuilds the vector exactly.
                return CreateFbFixVec3(builder, context, _o.X.Raw, _o.Y.Raw, _o.Z.Raw);
            }
        };
    }
}
