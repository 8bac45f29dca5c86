/*
 * Pairs a StageRecordCustomVariable with the fixed-point position it was recorded at, as one
 * element of a stage record. The two fields are set by the constructor, CopyTo or UnPackTo and
 * read through getters; GetVerifyHash feeds both into a VerifyHash, and FbStageRecordEntry stores
 * the variable as an int and the position as an inline struct.
 */
using FixedPointy;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public class StageRecordEntry : IVerifyHash, ICopyTo<StageRecordEntry>
    {
        StageRecordCustomVariable stageRecordVariable;
        FixVec2 updaterPosition;

        public StageRecordCustomVariable StageRecordVariable => stageRecordVariable;
        public FixVec2 UpdaterPosition => updaterPosition;

        /// <summary>
        /// Parameterless form used by UnPack, which then fills the fields through UnPackTo.
        /// </summary>
        public StageRecordEntry() { }

        public StageRecordEntry(StageRecordCustomVariable setStageRecordVariable, FixVec2 setUpdaterPosition)
        {
            stageRecordVariable = setStageRecordVariable;
            updaterPosition = setUpdaterPosition;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // The enum is hashed through its int value, the same number Pack writes.
            hash.Advance((int)stageRecordVariable);
            hash.Advance(updaterPosition);
            return hash.hash;
        }

        public StageRecordEntry CopyTo(StageRecordEntry copyTo)
        {
            copyTo.stageRecordVariable = stageRecordVariable;
            copyTo.updaterPosition = updaterPosition;
            return copyTo;
        }
    public struct FbStageRecordEntry : FlatBuffers.IFlatbufferObject
      {
        private FlatBuffers.Table __p;
        public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
        public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
        public static LansaLix.Ares.StageRecordEntry.FbStageRecordEntry GetRootAsFbStageRecordEntry(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbStageRecordEntry(_bb, new LansaLix.Ares.StageRecordEntry.FbStageRecordEntry()); }
        public static LansaLix.Ares.StageRecordEntry.FbStageRecordEntry GetRootAsFbStageRecordEntry(FlatBuffers.ByteBuffer _bb, LansaLix.Ares.StageRecordEntry.FbStageRecordEntry obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
        public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
        public FbStageRecordEntry __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

        /// <summary>
        /// An absent field reads as 0, which UnPackTo casts back to the enum.
        /// </summary>
        public int StageRecordVariable { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
        /// <summary>
        /// The position is an inline struct, so it is read at o + bb_pos directly rather than
        /// through an offset; an absent field gives null.
        /// </summary>
        public FixedPointy.FixVec2.FbFixVec2? UpdaterPosition { get { int o = __p.__offset(6); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }

        public static Offset<LansaLix.Ares.StageRecordEntry.FbStageRecordEntry> CreateFbStageRecordEntry(FlatBufferBuilder builder, IFlatBufferContext context,
            int stageRecordVariable = 0,
            FixedPointy.FixVec2 updaterPosition = default(FixedPointy.FixVec2))
        {
            builder.StartTable(2);
            // A FlatBuffers struct is written inline inside the open table, so it is packed here,
            // right before AddStruct records its position.
            AddUpdaterPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, updaterPosition, context));
            AddStageRecordVariable(builder, stageRecordVariable);
            return EndFbStageRecordEntry(builder);
        }

        public static void StartFbStageRecordEntry(FlatBufferBuilder builder) { builder.StartTable(2); }
        public static void AddStageRecordVariable(FlatBufferBuilder builder, int stageRecordVariable) { builder.AddInt(0, stageRecordVariable, 0); }
        public static void AddUpdaterPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> updaterPositionOffset) { builder.AddStruct(1, updaterPositionOffset.Value, 0); }
        public static Offset<LansaLix.Ares.StageRecordEntry.FbStageRecordEntry> EndFbStageRecordEntry(FlatBufferBuilder builder)
        {
            int o = builder.EndTable();
            return new Offset<LansaLix.Ares.StageRecordEntry.FbStageRecordEntry>(o);
        }
        public StageRecordEntry UnPack() {
          var _o = new StageRecordEntry();
          this.UnPackTo(_o);
          return _o;
        }
        public StageRecordEntry UnPackTo(StageRecordEntry _o) {
          // Any stored int is cast to the enum, including values that no member names.
          _o.stageRecordVariable = (StageRecordCustomVariable)this.StageRecordVariable;
          // A missing position becomes default(FixVec2).
          _o.updaterPosition = this.UpdaterPosition.HasValue ? this.UpdaterPosition.Value.UnPack() : default(FixedPointy.FixVec2);
          return _o;
        }
        public static Offset<LansaLix.Ares.StageRecordEntry.FbStageRecordEntry> Pack(FlatBufferBuilder builder, StageRecordEntry _o, IFlatBufferContext context) {
          if (_o == null) return default(Offset<LansaLix.Ares.StageRecordEntry.FbStageRecordEntry>);
          return CreateFbStageRecordEntry(
              builder, context,            
              (int)_o.stageRecordVariable,
              _o.updaterPosition);
        }
      }
    }
}
