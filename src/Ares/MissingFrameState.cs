/*
 * Tracks how many frames in a row have had missing input, together with the input state seen
 * before them, and makes that pair copyable, hashable and serializable. Set and CopyTo write into
 * the InputState this object already owns instead of storing another reference. GetVerifyHash
 * folds the count and then the input state into a shared VerifyHash. The nested
 * FbMissingFrameState reads the pair from a two-field FlatBuffers table, and its Pack writes the
 * nested InputState before opening that table.
 */
using FlatBuffers;
using LansaLix.Ares.Networking;

namespace LansaLix.Ares
{
    public class MissingFrameState : IVerifyHash
    {
        private int numMissingFramesSoFar;
        public int NumMissingFramesSoFar
        {
            get { return numMissingFramesSoFar; }
        }
        
        /// <summary>
        /// Allocated up front so Set and CopyTo have an object to copy into. UnPackTo replaces it
        /// with null when the buffer lacks the field.
        /// </summary>
        private InputState prevInputState = new InputState();
        public InputState PrevInputState
        {
            get { return prevInputState; }
        }

        public MissingFrameState() { }

        public void Set(int setNumMissingFramesSoFar, InputState setPrevInputState)
        {
            this.numMissingFramesSoFar = setNumMissingFramesSoFar;
            setPrevInputState.CopyTo(this.prevInputState);
        }

        /// <summary>
        /// Copies into the caller's existing instance and returns it, so no new MissingFrameState
        /// or InputState is allocated here.
        /// </summary>
        public MissingFrameState CopyTo(MissingFrameState copyTo)
        {
            copyTo.numMissingFramesSoFar = this.numMissingFramesSoFar;
            this.prevInputState.CopyTo(copyTo.prevInputState);
            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // The count is folded in before the input state, so reordering these two calls changes
            // the resulting hash.
            hash.Advance(numMissingFramesSoFar);
            hash.Advance(prevInputState);
            return hash.hash;
        }

        public struct FbMissingFrameState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }

            public static FbMissingFrameState GetRootAsFbMissingFrameState(ByteBuffer _bb) { return GetRootAsFbMissingFrameState(_bb, new FbMissingFrameState()); }

            public static FbMissingFrameState GetRootAsFbMissingFrameState(ByteBuffer _bb, FbMissingFrameState obj)
            {
                // The buffer begins with a 4-byte offset to the root table, relative to Position.
                // For example, Position 0 holding 12 puts the table at byte 12.
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

            public FbMissingFrameState __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public int NumMissingFramesSoFar
            {
                get
                {
                    // Vtable slot 4 is field 0. An offset of 0 means the field was not written,
                    // for instance when a count equal to the default 0 was skipped, so 0 is
                    // returned.
                    int o = __p.__offset(4);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            public InputState.FbInputState? PrevInputState
            {
                get
                {
                    int o = __p.__offset(6);
                    // Slot 6 is field 1, a reference: __indirect follows the stored relative
                    // offset to the nested InputState table.
                    return o != 0 ? (InputState.FbInputState?)(new InputState.FbInputState()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null;
                }
            }

            public static Offset<FbMissingFrameState> CreateFbMissingFrameState(
                FlatBufferBuilder builder, IFlatBufferContext context,
                int numMissingFramesSoFar = 0,
                Offset<InputState.FbInputState> prevInputStateOffset = default(Offset<InputState.FbInputState>))
            {
                // Both arguments must be ready before StartTable, because a nested table cannot be
                // built while this one is open. Pack therefore packs the input state first.
                builder.StartTable(2);
                FbMissingFrameState.AddPrevInputState(builder, prevInputStateOffset);
                FbMissingFrameState.AddNumMissingFramesSoFar(builder, numMissingFramesSoFar);
                return FbMissingFrameState.EndFbMissingFrameState(builder);
            }

            public static void StartFbMissingFrameState(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddNumMissingFramesSoFar(FlatBufferBuilder builder, int numMissingFramesSoFar) { builder.AddInt(0, numMissingFramesSoFar, 0); }
            public static void AddPrevInputState(FlatBufferBuilder builder, Offset<InputState.FbInputState> prevInputStateOffset) { builder.AddOffset(1, prevInputStateOffset.Value, 0); }
            public static Offset<FbMissingFrameState> EndFbMissingFrameState(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbMissingFrameState>(o);
            }
            public MissingFrameState UnPack()
            {
                var _o = new MissingFrameState();
                return this.UnPackTo(_o);
            }

            public MissingFrameState UnPackTo(MissingFrameState _o)
            {
                _o.numMissingFramesSoFar = this.NumMissingFramesSoFar;
                // An absent field leaves prevInputState null rather than a fresh InputState.
                _o.prevInputState = this.PrevInputState.HasValue ? this.PrevInputState.Value.UnPack() : null;
                return _o;
            }
            public static Offset<FbMissingFrameState> Pack(FlatBufferBuilder builder, MissingFrameState _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbMissingFrameState>);
                var _prevInputState = _o.prevInputState == null ? default(Offset<InputState.FbInputState>) : InputState.FbInputState.Pack(builder, _o.prevInputState, context);
                return CreateFbMissingFrameState(
                    builder,
                    context,
                    _o.numMissingFramesSoFar,
                    _prevInputState);
            }
        }
    }
}
