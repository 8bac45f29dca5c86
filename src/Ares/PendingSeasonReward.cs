/*
 * Holds a pair of guid strings, a season and a reward within it, and derives a combined
 * transaction id from them. CopyTo and GetVerifyHash both cover the two strings. The nested
 * FbPendingSeasonReward struct stores them as two optional string fields of a FlatBuffers table,
 * and code that only reads can hold the object through IReadonly.
 */
using System;

namespace LansaLix.Ares
{
    public class PendingSeasonReward : IVerifyHash, ICopyTo<PendingSeasonReward>, PendingSeasonReward.IReadonly
    {
        /// <summary>
        /// Joins the two guids with an underscore, so season "s1" and reward "r7" give "s1_r7". Two
        /// empty guids give "_". A null pair after unpacking gives the same, since C# concatenation
        /// treats null as empty.
        /// </summary>
        public string GetTransactionGuid()
        {
            return this.seasonDataGuid + "_" + this.seasonRewardDataGuid;
        }

        public string GetSeasonDataGuid()
        {
            return this.seasonDataGuid;
        }

        public string GetSeasonRewardDataGuid()
        {
            return this.seasonRewardDataGuid;
        }

        /// <summary>
        /// Both fields start as empty strings rather than null, but UnPackTo can set them to null
        /// when the buffer omits a field.
        /// </summary>
        private string seasonDataGuid = string.Empty;
        private string seasonRewardDataGuid = string.Empty;

        /// <summary>
        /// Used by UnPack, which fills the fields afterwards.
        /// </summary>
        public PendingSeasonReward() { }

        public PendingSeasonReward(string setSeasonDataGuid, string setSeasonRewardDataGuid)
        {
            this.seasonDataGuid = setSeasonDataGuid;
            this.seasonRewardDataGuid = setSeasonRewardDataGuid;
        }

        /// <summary>
        /// Strings are immutable, so copying the references gives the target values that later
        /// changes here cannot reach.
        /// </summary>
        public PendingSeasonReward CopyTo(PendingSeasonReward copyTo)
        {
            copyTo.seasonDataGuid = this.seasonDataGuid;
            copyTo.seasonRewardDataGuid = this.seasonRewardDataGuid;
            return copyTo;
        }

        /// <summary>
        /// The season guid is hashed before the reward guid. Two rewards whose guids are swapped
        /// therefore hash differently, and reordering these calls would change every hash.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(seasonDataGuid);
            hash.Advance(seasonRewardDataGuid);
            return hash.hash;
        }

        public struct FbPendingSeasonReward : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;

            public FlatBuffers.ByteBuffer ByteBuffer
            {
                get
                {
                    return __p.bb;
                }
            }

            public static void ValidateVersion() => FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();

            public static FbPendingSeasonReward GetRootAsFbPendingSeasonReward(FlatBuffers.ByteBuffer _bb)
            {
                return GetRootAsFbPendingSeasonReward(_bb, new FbPendingSeasonReward());
            }

            public static FbPendingSeasonReward GetRootAsFbPendingSeasonReward(FlatBuffers.ByteBuffer _bb,
                FbPendingSeasonReward obj)
            {
                return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb));
            }

            public void __init( int _i, FlatBuffers.ByteBuffer _bb)
            {
                __p = new FlatBuffers.Table(_i, _bb);
            }

            public FbPendingSeasonReward __assign( int _i, FlatBuffers.ByteBuffer _bb )
            {
                __init(_i, _bb);
                return this;
            }

            /// <summary>
            /// Slot 0 sits at vtable offset 4. An absent field reads as null, not empty, and the
            /// string is decoded from the buffer on each access.
            /// </summary>
            public string SeasonDataGuid
            {
                get
                {
                    var o = __p.__offset(4);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
            /// <summary>
            /// Returns the raw encoded bytes without building a string, or null when the field is
            /// absent. The Array variant below copies them into a new array.
            /// </summary>
            public ArraySegment<byte>? GetSeasonDataGuidBytes()
            {
                return __p.__vector_as_arraysegment(4);
            }
            public byte[] GetSeasonDataGuidArray()
            {
                return __p.__vector_as_array<byte>(4);
            }
            public string SeasonRewardDataGuid
            {
                get
                {
                    var o = __p.__offset(6);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
            public ArraySegment<byte>? GetSeasonRewardDataGuidBytes()
            {
                return __p.__vector_as_arraysegment(6);
            }
            public byte[] GetSeasonRewardDataGuidArray()
            {
                return __p.__vector_as_array<byte>(6);
            }

            /// <summary>
            /// The string offsets must be created before the table is opened. Fields are added in
            /// reverse slot order, which is harmless because the slot numbers, not the order of
            /// adds, decide where each value is read back.
            /// </summary>
            public static FlatBuffers.Offset<PendingSeasonReward.FbPendingSeasonReward> CreateFbPendingSeasonReward(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.StringOffset seasonDataGuidOffset = default, FlatBuffers.StringOffset seasonRewardDataGuidOffset = default)
            {
                builder.StartTable(2);
                PendingSeasonReward.FbPendingSeasonReward.AddSeasonRewardDataGuid(builder, seasonRewardDataGuidOffset);
                PendingSeasonReward.FbPendingSeasonReward.AddSeasonDataGuid(builder, seasonDataGuidOffset);
                return PendingSeasonReward.FbPendingSeasonReward.EndFbPendingSeasonReward(builder);
            }

            public static void StartFbPendingSeasonReward(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// A default offset of 0 equals the default argument, so the field is not written.
            /// </summary>
            public static void AddSeasonDataGuid(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset seasonDataGuidOffset) { builder.AddOffset(0, seasonDataGuidOffset.Value, 0); }
            public static void AddSeasonRewardDataGuid(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset seasonRewardDataGuidOffset) { builder.AddOffset(1, seasonRewardDataGuidOffset.Value, 0); }
            public static FlatBuffers.Offset<PendingSeasonReward.FbPendingSeasonReward> EndFbPendingSeasonReward(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<PendingSeasonReward.FbPendingSeasonReward>(o);
            }

            public PendingSeasonReward UnPack()
            {
                var _o = new PendingSeasonReward();
                return this.UnPackTo(_o);
            }

            /// <summary>
            /// Absent fields yield null here and overwrite the empty-string defaults.
            /// </summary>
            public PendingSeasonReward UnPackTo(PendingSeasonReward _o)
            {
                _o.seasonDataGuid = this.SeasonDataGuid;
                _o.seasonRewardDataGuid = this.SeasonRewardDataGuid;
                return _o;
            }

            /// <summary>
            /// Null strings are left out of the table and read back as null. Empty strings are
            /// written and read back as empty, so the two cases stay distinct through a round trip.
            /// </summary>
            public static FlatBuffers.Offset<PendingSeasonReward.FbPendingSeasonReward> Pack( FlatBuffers.FlatBufferBuilder builder, PendingSeasonReward _o, IFlatBufferContext context)
            {
                if (_o == null) return default(FlatBuffers.Offset<PendingSeasonReward.FbPendingSeasonReward>);
                var __seasonDataGuid = _o.seasonDataGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.seasonDataGuid);
                var __seasonRewardDataGuid = _o.seasonRewardDataGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.seasonRewardDataGuid);
                return PendingSeasonReward.FbPendingSeasonReward.CreateFbPendingSeasonReward(builder,
                    context,
                    __seasonDataGuid,
                    __seasonRewardDataGuid);
            }
        }

        /// <summary>
        /// A read-only view exposing the two guids and the derived transaction id, without the copy
        /// or hash methods.
        /// </summary>
        public interface IReadonly
        {
            string GetTransactionGuid();

            string GetSeasonDataGuid();

            string GetSeasonRewardDataGuid();
        }
    }
}
