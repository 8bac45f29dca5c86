/*
 * Keeps two analytics timings for a level: a saved duration in seconds, and the start time of the
 * running level in Unix seconds. A start of -1 means no start is recorded. The nested FlatBuffers
 * struct writes both fields into a buffer through Pack and reads them back into a new or existing
 * instance through UnPack and UnPackTo. GetVerifyHash folds both values into a running hash,
 * CopyTo copies them to another instance, and the IReadonly interface exposes only the getters.
 */
using System;
using LansaLix.ReplaySystem;

namespace LansaLix.Ares
{
    /// <summary>
    /// Data related to analytics.
    /// </summary>
    public class AnalyticsReference : IVerifyHash, AnalyticsReference.IReadonly
    {
        /// <summary>
        /// Reads and writes the two fields as a FlatBuffers table: field 0 is the saved duration
        /// and field 1 is the running start, both 64-bit integers.
        /// </summary>
        public struct FbAnalyticsReference : FlatBuffers.IFlatbufferObject {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbAnalyticsReference GetRootAsFbAnalyticsReference(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbAnalyticsReference(_bb, new FbAnalyticsReference()); }
            /// <summary>
            /// The int at the buffer's current position is the offset to the root table, so adding
            /// the position gives the table's absolute start.
            /// </summary>
            public static FbAnalyticsReference GetRootAsFbAnalyticsReference(FlatBuffers.ByteBuffer _bb, FbAnalyticsReference obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbAnalyticsReference __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slot offset 4 is field 0 and offset 6 is field 1. __offset returns 0 when a field is
            /// absent from the table, and the getter then yields 0.
            /// </summary>
            public long LevelSavedDurationSeconds { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
            public long LevelRunningStartSeconds { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }

            public static FlatBuffers.Offset<LansaLix.Ares.AnalyticsReference.FbAnalyticsReference> CreateFbAnalyticsReference(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
                                                                                                           long levelSavedDurationSeconds = 0,
                                                                                                           long levelRunningStartSeconds = 0)
            {
                // Two slots are reserved because the table has exactly two fields, and every Add
                // call must come between StartTable and EndTable.
                builder.StartTable(2);
                FbAnalyticsReference.AddLevelRunningStartSeconds(builder, levelRunningStartSeconds);
                FbAnalyticsReference.AddLevelSavedDurationSeconds(builder, levelSavedDurationSeconds);
                return FbAnalyticsReference.EndFbAnalyticsReference(builder);
            }

            public static void StartFbAnalyticsReference(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// The FlatBuffers builder leaves out a value equal to the given default of 0. A zero
            /// duration therefore takes no space and reads back as 0 through the absent-field path.
            /// </summary>
            public static void AddLevelSavedDurationSeconds(FlatBuffers.FlatBufferBuilder builder, long levelSavedDurationSeconds) { builder.AddLong(0, levelSavedDurationSeconds, 0); }
            public static void AddLevelRunningStartSeconds(FlatBuffers.FlatBufferBuilder builder, long levelRunningStartSeconds) { builder.AddLong(1, levelRunningStartSeconds, 0); }
            public static FlatBuffers.Offset<LansaLix.Ares.AnalyticsReference.FbAnalyticsReference> EndFbAnalyticsReference(FlatBuffers.FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<LansaLix.Ares.AnalyticsReference.FbAnalyticsReference>(o);
            }
            public LansaLix.Ares.AnalyticsReference UnPack() {
                var _o = new LansaLix.Ares.AnalyticsReference();
                this.UnPackTo(_o);
                return _o;
            }
            public LansaLix.Ares.AnalyticsReference UnPackTo(LansaLix.Ares.AnalyticsReference _o) {
                _o.levelSavedDurationSeconds = this.LevelSavedDurationSeconds;
                _o.levelRunningStartSeconds = this.LevelRunningStartSeconds;
                return _o;
            }
            public static FlatBuffers.Offset<LansaLix.Ares.AnalyticsReference.FbAnalyticsReference> Pack(FlatBuffers.FlatBufferBuilder builder, LansaLix.Ares.AnalyticsReference _o, IFlatBufferContext context) {
                // A null instance writes nothing and returns the default offset, whose value is 0.
                if (_o == null) return default(FlatBuffers.Offset<LansaLix.Ares.AnalyticsReference.FbAnalyticsReference>);
                return CreateFbAnalyticsReference(builder, context,
                  _o.levelSavedDurationSeconds, _o.levelRunningStartSeconds);
            }
        }

        private long levelSavedDurationSeconds = 0;
        /// <summary>
        /// The value -1 marks that no running start is recorded. New instances begin with a saved
        /// duration of 0 and no start.
        /// </summary>
        private const int InvalidRunningStartSeconds = -1;
        private long levelRunningStartSeconds = InvalidRunningStartSeconds;

        /// <summary>
        /// Both fields are folded in, saved duration first, and the -1 no-start marker is included
        /// as it stands. The return value is the hash after both advances.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash) {
            hash.Advance(levelSavedDurationSeconds); // This is read when we load the level
            hash.Advance(levelRunningStartSeconds);  // This is read when we load the level
            return hash.hash;
        }

        public AnalyticsReference CopyTo(AnalyticsReference copyTo) {
            copyTo.levelSavedDurationSeconds = levelSavedDurationSeconds;
            copyTo.levelRunningStartSeconds = levelRunningStartSeconds;
            return copyTo;
        }

        public void SetLevelSavedDuration(long seconds) {
            levelSavedDurationSeconds = seconds;
        }

        public long GetLevelSavedDurationSeconds() {
            return levelSavedDurationSeconds;
        }

        public void ClearLevelRunningStart() {
            levelRunningStartSeconds = InvalidRunningStartSeconds;
        }

        /// <summary>
        /// True while the start holds the -1 marker, that is, after construction or
        /// ClearLevelRunningStart and before SetLevelRunningStart.
        /// </summary>
        public bool IsLevelRunningStartResetRequired() {
            return levelRunningStartSeconds == InvalidRunningStartSeconds;
        }

        public void SetLevelRunningStart(long seconds) {
            levelRunningStartSeconds = seconds;
        }

        public long GetLevelRunningStartSeconds() {
            return levelRunningStartSeconds;
        }

        /// <summary>
        /// Returns the wall-clock seconds from the stored start to the current UTC time. Example: a
        /// start of 1000 and a current time of 1060 give 60. With no start recorded the result is
        /// 0.
        /// </summary>
        public long GetSecondsSinceLevelRunningStartTime() {
            if (levelRunningStartSeconds != InvalidRunningStartSeconds) {
                return SystemTime.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - levelRunningStartSeconds;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Read-only view: callers holding only this interface cannot change either value.
        /// </summary>
        public interface IReadonly {
            long GetLevelSavedDurationSeconds();
            bool IsLevelRunningStartResetRequired();
            long GetLevelRunningStartSeconds();
            long GetSecondsSinceLevelRunningStartTime();
        }
    }
}
