/*
 * Stores the state of a Unity.Mathematics.Random as a four-byte FlatBuffers struct.
 * UnityMathRandom reads the uint in place and CreateUnityMathRandom writes it. UnityMathRandomT is
 * the unpacked form that RNG.ToFb and RNG.FromFb convert to and from.
 */
namespace LansaLix.Ares
{
    using FlatBuffers;
    public struct UnityMathRandom : IFlatbufferObject
    {
        private Struct __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
        public UnityMathRandom __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        /// <summary>
        /// Read as unsigned so the full 32-bit generator state survives unchanged.
        /// </summary>
        public uint State { get { return __p.bb.GetUint(__p.bb_pos + 0); } }

        public static Offset<UnityMathRandom> CreateUnityMathRandom(FlatBufferBuilder builder, IFlatBufferContext context, uint State) {
            // Writes the struct inline; the returned offset must be recorded at once by the table
            // being built, as RNG's Pack does with AddStruct.
            builder.Prep(4, 4);
            builder.PutUint(State);
            return new Offset<UnityMathRandom>(builder.Offset);
        }
        public UnityMathRandomT UnPack() {
            var _o = new UnityMathRandomT();
            return this.UnPackTo(_o);
        }
        public UnityMathRandomT UnPackTo(UnityMathRandomT _o) {
            _o.State = this.State;
            return _o;
        }
        public static Offset<UnityMathRandom> Pack(FlatBufferBuilder builder, UnityMathRandomT _o, IFlatBufferContext context) {
            return CreateUnityMathRandom(builder, context, _o.State);
        }
    }

    public class UnityMathRandomT
    {
        public uint State { get; set; }

        public UnityMathRandomT()
        {
            this.State = 0;
        }
    }
}
