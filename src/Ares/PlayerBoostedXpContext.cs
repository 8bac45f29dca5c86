/*
 * Keeps one player's boosted-XP bookkeeping as six plain fields and mirrors them into a
 * FlatBuffers table for serialization. Callers change state only through the Set methods and read
 * it through the properties or the nested IReadonly view. CopyTo duplicates the state, and
 * GetVerifyHash folds it into a running checksum. The nested FbPlayerBoostedXpContext struct reads
 * a serialized table in place. Its Pack writes an instance out through
 * CreateFbPlayerBoostedXpContext, and its UnPack or UnPackTo rebuild an instance by writing the
 * private fields directly.
 */
namespace LansaLix.Ares
{
    public class PlayerBoostedXpContext : IVerifyHash, ICopyTo<PlayerBoostedXpContext>, PlayerBoostedXpContext.IReadonly
    {
        /// <summary>
        /// Sentinel stored in boostedXpLastAwardDayOfYear when no award day has been recorded;
        /// TryGetBoostedXpLastAwardDayOfYear treats exactly this value as absent.
        /// </summary>
        const int DayOfYearUnset = -1;
        
        public EntityHandle UnitHandle => unitHandle;
        public int BoostedXpEarned => boostedXpEarned;
        public long StartTimeSecondsForLastDailyChallengeXpBoost => startTimeSecondsForLastDailyChallengeXpBoost;
        public bool BoostXpForDailyChallenge => boostXpForDailyChallenge;

        /// <summary>
        /// Reports whether an award day is recorded by comparing against the -1 sentinel. The out
        /// value is written either way, so on a false return it holds -1 rather than a usable day.
        /// </summary>
        public bool TryGetBoostedXpLastAwardDayOfYear(out int value)
        {
            var hasValue = boostedXpLastAwardDayOfYear != DayOfYearUnset;
            value = boostedXpLastAwardDayOfYear;
            
            return hasValue;
        }

        public int BoostedXpAccrualPartialDayDeduction => boostedXpAccrualPartialDayDeduction;
        
        /// <summary>
        /// Starts as EntityHandle.InvalidEntity until SetUnitHandle assigns the owning unit.
        /// </summary>
        EntityHandle unitHandle = EntityHandle.InvalidEntity;
        int boostedXpEarned;
        /// <summary>
        /// Starts at the sentinel so a freshly constructed context reports no last award day.
        /// </summary>
        int boostedXpLastAwardDayOfYear = DayOfYearUnset;
        int boostedXpAccrualPartialDayDeduction;
        long startTimeSecondsForLastDailyChallengeXpBoost;
        bool boostXpForDailyChallenge;

        /// <summary>
        /// Overwrites all six fields of copyTo with this instance's values and returns copyTo so
        /// the call can be chained; copyTo must not be null.
        /// </summary>
        public PlayerBoostedXpContext CopyTo(PlayerBoostedXpContext copyTo)
        {
            copyTo.unitHandle = unitHandle;
            copyTo.boostedXpEarned = boostedXpEarned;
            copyTo.boostedXpLastAwardDayOfYear = boostedXpLastAwardDayOfYear;
            copyTo.boostedXpAccrualPartialDayDeduction = boostedXpAccrualPartialDayDeduction;
            copyTo.startTimeSecondsForLastDailyChallengeXpBoost = startTimeSecondsForLastDailyChallengeXpBoost;
            copyTo.boostXpForDailyChallenge = boostXpForDailyChallenge;
            return copyTo;
        }
        
        /// <summary>
        /// Advances the shared hash with every field, one after another, then returns hash.hash; a
        /// field left out here would not affect the checksum.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(unitHandle);
            hash.Advance(boostedXpEarned);
            hash.Advance(boostedXpLastAwardDayOfYear);
            hash.Advance(boostedXpAccrualPartialDayDeduction);
            hash.Advance(startTimeSecondsForLastDailyChallengeXpBoost);
            hash.Advance(boostXpForDailyChallenge);

            return hash.hash;
        }

        public void SetUnitHandle(EntityHandle setUnitHandle)
        {
            unitHandle = setUnitHandle;
        }

        public void SetBoostedXpEarned(int setBoostedXpEarned)
        {
            boostedXpEarned = setBoostedXpEarned;
        }

        /// <summary>
        /// Accepts any int, including -1, which clears the recorded day as far as
        /// TryGetBoostedXpLastAwardDayOfYear is concerned.
        /// </summary>
        public void SetBoostedXpLastAwardDayOfYear(int setBoostedXpLastAwardDayOfYear)
        {
            boostedXpLastAwardDayOfYear = setBoostedXpLastAwardDayOfYear;
        }

        public void SetBoostedXpAccrualPartialDayDeduction(int setBoostedXpAccrualPartialDayDeduction)
        {
            boostedXpAccrualPartialDayDeduction = setBoostedXpAccrualPartialDayDeduction;
        }

        public void SetStartTimeSecondsForLastDailyChallengeXpBoost(long value)
        {
            startTimeSecondsForLastDailyChallengeXpBoost = value;
        }

        public void SetBoostXpForDailyChallenge(bool setBoost)
        {
            boostXpForDailyChallenge = setBoost;
        }

        /// <summary>
        /// Read-only view of the same state with no setters; it inherits IVerifyHash so holders of
        /// the view can still hash it.
        /// </summary>
        public interface IReadonly : IVerifyHash
        {
            EntityHandle UnitHandle { get; }
            int BoostedXpEarned { get; }
            bool TryGetBoostedXpLastAwardDayOfYear(out int value);
            int BoostedXpAccrualPartialDayDeduction { get; }
            long StartTimeSecondsForLastDailyChallengeXpBoost { get; }
            bool BoostXpForDailyChallenge { get; }
        }

        /// <summary>
        /// Accessor over a serialized table that holds only a Table pointing into a ByteBuffer, so
        /// each property reads from the buffer on every call and reflects whatever that buffer
        /// currently contains.
        /// </summary>
        public struct FbPlayerBoostedXpContext : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;

            public FlatBuffers.ByteBuffer ByteBuffer
            {
                get
                {
                    return __p.bb;
                }
            }

            /// <summary>
            /// Calling this does not compile against a FlatBuffers runtime that lacks the
            /// referenced constant method, which ties this accessor to a matching runtime.
            /// </summary>
            public static void ValidateVersion()
            {
                FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbPlayerBoostedXpContext GetRootAsFbPlayerBoostedXpContext(FlatBuffers.ByteBuffer _bb)
            {
                return GetRootAsFbPlayerBoostedXpContext(_bb, new FbPlayerBoostedXpContext());
            }

            /// <summary>
            /// Locates the root table: the int stored at the buffer's current position is an offset
            /// relative to that position, so with Position 0 and a stored 16 the table starts at
            /// byte 16. The passed struct is reassigned and returned.
            /// </summary>
            public static FbPlayerBoostedXpContext GetRootAsFbPlayerBoostedXpContext(FlatBuffers.ByteBuffer _bb, FbPlayerBoostedXpContext obj)
            {
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }


            public void __init(int _i, FlatBuffers.ByteBuffer _bb)
            {
                __p = new FlatBuffers.Table(_i, _bb);
            }

            public FbPlayerBoostedXpContext __assign(int _i, FlatBuffers.ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Field slot n sits at vtable offset 4 + 2n, so slot 0 (the unit handle) is 4 and slot
            /// 5 (the daily-challenge flag) is 14; __offset returns 0 when the slot is absent. The
            /// handle is an inline struct read at the field position itself, and an absent field
            /// gives null.
            /// </summary>
            public LansaLix.Ares.EntityHandle.FbEntityHandle? UnitHandle
            {
                get
                {
                    int o = __p.__offset(4);
                    return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
                }
            }

            public int BoostedXpEarned
            {
                get
                {
                    int o = __p.__offset(6);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            /// <summary>
            /// An absent field reads as 0, not the -1 sentinel; -1 itself survives a round trip
            /// because it differs from the write default of 0 and is therefore stored.
            /// </summary>
            public int BoostedXpLastAwardDayOfYear
            {
                get
                {
                    int o = __p.__offset(8);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            public int BoostedXpAccrualPartialDayDeduction
            {
                get
                {
                    int o = __p.__offset(10);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }
            public long StartTimeSecondsForLastDailyChallengeXpBoost
            {
                get
                {
                    int o = __p.__offset(12);
                    return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : 0;
                }
            }
            /// <summary>
            /// Stored as one byte; any nonzero byte reads as true and an absent field as false.
            /// </summary>
            public bool BoostXpForDailyChallenge
            {
                get
                {
                    int o = __p.__offset(14);
                    return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false;
                }
            }

            /// <summary>
            /// Builds the whole table in one call, writing the handle struct and every field
            /// between StartTable and EndTable, so no other table or vector may be open on the same
            /// builder at the time.
            /// </summary>
            public static FlatBuffers.Offset<LansaLix.Ares.PlayerBoostedXpContext.FbPlayerBoostedXpContext> CreateFbPlayerBoostedXpContext(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
                LansaLix.Ares.EntityHandle unitHandle = default,
                                       int boostedXpEarned = 0,
                                       int boostedXpLastAwardDayOfYear = 0,
                                       int boostedXpAccrualPartialDayDeduction = 0,
                                       long startTimeSecondsForLastDailyChallengeXpBoost = 0,
                                       bool boostXpForDailyChallenge = false
                                       )
            {
                // Fields are added with the long first and the bool last, which limits alignment
                // padding; readers locate fields by slot index, so this order does not affect
                // reading.
                builder.StartTable(6);
                PlayerBoostedXpContext.FbPlayerBoostedXpContext.AddStartTimeSecondsForLastDailyChallengeXpBoost(builder, startTimeSecondsForLastDailyChallengeXpBoost);
                PlayerBoostedXpContext.FbPlayerBoostedXpContext.AddBoostedXpAccrualPartialDayDeduction(builder, boostedXpAccrualPartialDayDeduction);
                PlayerBoostedXpContext.FbPlayerBoostedXpContext.AddBoostedXpLastAwardDayOfYear(builder, boostedXpLastAwardDayOfYear);
                PlayerBoostedXpContext.FbPlayerBoostedXpContext.AddBoostedXpEarned(builder, boostedXpEarned);
                // The handle struct is packed immediately before AddUnitHandle because FlatBuffers
                // structs are stored inline in the table being built.
                PlayerBoostedXpContext.FbPlayerBoostedXpContext.AddUnitHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, unitHandle, context));
                PlayerBoostedXpContext.FbPlayerBoostedXpContext.AddBoostXpForDailyChallenge(builder, boostXpForDailyChallenge);
                return PlayerBoostedXpContext.FbPlayerBoostedXpContext.EndFbPlayerBoostedXpContext(builder);
            }

            public static void StartFbPlayerBoostedXpContext(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(6); }
            public static void AddUnitHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> unitHandleOffset) { builder.AddStruct(0, unitHandleOffset.Value, 0); }
            /// <summary>
            /// As with the other Add methods, a value equal to the given default (0 here) is not
            /// written, and the reader substitutes that default.
            /// </summary>
            public static void AddBoostedXpEarned(FlatBuffers.FlatBufferBuilder builder, int boostedXpEarned) { builder.AddInt(1, boostedXpEarned, 0); }
            public static void AddBoostedXpLastAwardDayOfYear(FlatBuffers.FlatBufferBuilder builder, int boostedXpLastAwardDayOfYear) { builder.AddInt(2, boostedXpLastAwardDayOfYear, 0); }
            public static void AddBoostedXpAccrualPartialDayDeduction(FlatBuffers.FlatBufferBuilder builder, int boostedXpAccrualPartialDayDeduction) { builder.AddInt(3, boostedXpAccrualPartialDayDeduction, 0); }
            public static void AddStartTimeSecondsForLastDailyChallengeXpBoost(FlatBuffers.FlatBufferBuilder builder, long startTimeSecondsForLastDailyChallengeXpBoost) { builder.AddLong(4, startTimeSecondsForLastDailyChallengeXpBoost, 0L); }
            public static void AddBoostXpForDailyChallenge(FlatBuffers.FlatBufferBuilder builder, bool boostXpForDailyChallenge) { builder.AddBool(5, boostXpForDailyChallenge, false); }
            public static FlatBuffers.Offset<LansaLix.Ares.PlayerBoostedXpContext.FbPlayerBoostedXpContext> EndFbPlayerBoostedXpContext(FlatBuffers.FlatBufferBuilder builder)
            {
                // EndTable writes the vtable and returns the finished table's position in the
                // builder, wrapped as a typed offset for a parent table or for finishing the
                // buffer.
                int o = builder.EndTable();
                return new FlatBuffers.Offset<LansaLix.Ares.PlayerBoostedXpContext.FbPlayerBoostedXpContext>(o);
            }

            public LansaLix.Ares.PlayerBoostedXpContext UnPack()
            {
                var _o = new LansaLix.Ares.PlayerBoostedXpContext();
                return this.UnPackTo(_o);
            }

            /// <summary>
            /// Overwrites every field of _o from the buffer, assigning private fields directly
            /// rather than through the setters; fields absent from the buffer become 0 or false.
            /// </summary>
            public LansaLix.Ares.PlayerBoostedXpContext UnPackTo(LansaLix.Ares.PlayerBoostedXpContext _o)
            {
                // A missing handle becomes a default-constructed EntityHandle.
                _o.unitHandle = this.UnitHandle.HasValue ? this.UnitHandle.Value.UnPack() : new LansaLix.Ares.EntityHandle();
                _o.boostedXpEarned = this.BoostedXpEarned;
                _o.boostedXpLastAwardDayOfYear = this.BoostedXpLastAwardDayOfYear;
                _o.boostedXpAccrualPartialDayDeduction = this.BoostedXpAccrualPartialDayDeduction;
                _o.startTimeSecondsForLastDailyChallengeXpBoost = this.StartTimeSecondsForLastDailyChallengeXpBoost;
                _o.boostXpForDailyChallenge = this.BoostXpForDailyChallenge;
                return _o;
            }

            /// <summary>
            /// A null instance yields the default (zero) offset. Otherwise all six fields go
            /// through CreateFbPlayerBoostedXpContext, so this must run before any enclosing table
            /// is started.
            /// </summary>
            public static FlatBuffers.Offset<LansaLix.Ares.PlayerBoostedXpContext.FbPlayerBoostedXpContext> Pack(FlatBuffers.FlatBufferBuilder builder, PlayerBoostedXpContext _o, IFlatBufferContext context)
            {
                if (_o == null) return default(FlatBuffers.Offset<PlayerBoostedXpContext.FbPlayerBoostedXpContext>);
                return CreateFbPlayerBoostedXpContext(builder, context,
                    _o.unitHandle,
                    _o.boostedXpEarned,
                    _o.boostedXpLastAwardDayOfYear,
                    _o.boostedXpAccrualPartialDayDeduction,
                    _o.startTimeSecondsForLastDailyChallengeXpBoost,
                    _o.boostXpForDailyChallenge);
            }
        }
    }
}
