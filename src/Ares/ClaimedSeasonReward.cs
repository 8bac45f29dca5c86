/*
 * Holds the identifier of one claimed season reward as a mutable object and converts it to and
 * from a FlatBuffers table. The outer class keeps the single string field, exposes it through its
 * nested read-only interface, copies it into another instance and feeds it into a verification
 * hash. The nested struct reads the field from a buffer only when it is asked for. UnPack moves
 * that field into a class instance. Pack writes an instance's string first and then the table that
 * points at it.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
    public class ClaimedSeasonReward : IVerifyHash,
                                       ICopyTo<ClaimedSeasonReward>,
                                       ClaimedSeasonReward.IReadonly
    {
        /// <summary>
        /// The class implements this view itself, so a caller holding an IReadonly reference can
        /// read the identifier but cannot change it.
        /// </summary>
        public interface IReadonly
        {
            string GetSeasonRewardDataGuid();
        }

        /// <summary>
        /// A new instance returns an empty string rather than null, but UnPack and the second
        /// constructor can still store null here.
        /// </summary>
        private string seasonRewardDataGuid = String.Empty;

        public string GetSeasonRewardDataGuid()
        {
            return seasonRewardDataGuid;
        }

        public ClaimedSeasonReward()
        {
        }

        public ClaimedSeasonReward(string setSeasonRewardDataGuid)
        {
            seasonRewardDataGuid = setSeasonRewardDataGuid;
        }

        /// <summary>
        /// Copies the string reference into copyTo and returns copyTo so calls can be chained; a
        /// null copyTo throws on the assignment.
        /// </summary>
        public ClaimedSeasonReward CopyTo(ClaimedSeasonReward copyTo)
        {
            copyTo.seasonRewardDataGuid = seasonRewardDataGuid;


            return copyTo;
        }

        /// <summary>
        /// Feeds the identifier into the supplied hash and returns the hash value read after that
        /// step.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(seasonRewardDataGuid);
            return hash.hash;
        }

        public struct FbClaimedSeasonReward : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;

            public FlatBuffers.ByteBuffer ByteBuffer
            {
                get
                {
                    return __p.bb;
                }
            }

            public static void ValidateVersion()
            {
                // Calls a FlatBuffers constant method, so the build fails if the referenced
                // FlatBuffers runtime does not provide it.
                FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbClaimedSeasonReward GetRootAsFbClaimedSeasonReward(FlatBuffers.ByteBuffer _bb)
            {
                return GetRootAsFbClaimedSeasonReward(_bb, new FbClaimedSeasonReward());
            }

            public static FbClaimedSeasonReward GetRootAsFbClaimedSeasonReward(
                FlatBuffers.ByteBuffer _bb,
                FbClaimedSeasonReward obj)
            {
                // Reads the root offset stored at the buffer's current position and adds that
                // position to find the table; e.g. position 0 holding 12 places the table at byte
                // 12.
                return (obj.__assign(
                    _bb.GetInt(_bb.Position) + _bb.Position,
                    _bb));
            }

            public void __init(
                int _i,
                FlatBuffers.ByteBuffer _bb)
            {
                __p = new FlatBuffers.Table(_i, _bb);
            }

            public FbClaimedSeasonReward __assign(
                int _i,
                FlatBuffers.ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public string SeasonRewardDataGuid
            {
                get
                {
                    // Offset 4 is the vtable slot of field 0; a result of 0 means the field is
                    // absent, and the getter then returns null.
                    int o = __p.__offset(4);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }

            /// <summary>
            /// Gives the field's raw UTF-8 bytes without building a string, or no value when the
            /// field is absent.
            /// </summary>
            public ArraySegment<byte>? GetSeasonRewardDataGuidBytes()
            {
                return __p.__vector_as_arraysegment(4);
            }

            public byte[] GetSeasonRewardDataGuidArray()
            {
                return __p.__vector_as_array<byte>(4);
            }

            /// <summary>
            /// Starts, fills and ends the table in one call; the string offset must be created
            /// beforehand, because the builder does not allow a string to be created while a table
            /// is open.
            /// </summary>
            public static FlatBuffers.Offset<FbClaimedSeasonReward> CreateFbClaimedSeasonReward(
                FlatBuffers.FlatBufferBuilder builder,
                IFlatBufferContext context,
                FlatBuffers.StringOffset seasonRewardDataGuidOffset = default(FlatBuffers.StringOffset))
            {
                builder.StartTable(1);
                ClaimedSeasonReward.FbClaimedSeasonReward.AddSeasonRewardDataGuid(
                    builder,
                    seasonRewardDataGuidOffset);

                return ClaimedSeasonReward.FbClaimedSeasonReward.EndFbClaimedSeasonReward(builder);
            }

            public static void StartFbClaimedSeasonReward(FlatBuffers.FlatBufferBuilder builder)
            {
                builder.StartTable(1);
            }

            public static void AddSeasonRewardDataGuid(
                FlatBuffers.FlatBufferBuilder builder,
                FlatBuffers.StringOffset seasonRewardDataGuidOffset)
            {
                // With a default of 0, the builder skips a default string offset, so a missing
                // identifier is written as an absent field.
                builder.AddOffset(0, seasonRewardDataGuidOffset.Value, 0);
            }

            public static FlatBuffers.Offset<FbClaimedSeasonReward> EndFbClaimedSeasonReward(
                FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbClaimedSeasonReward>(o);
            }

            public ClaimedSeasonReward UnPack()
            {
                ClaimedSeasonReward _o = new ClaimedSeasonReward();
                return UnPackTo(_o);
            }

            public ClaimedSeasonReward UnPackTo(ClaimedSeasonReward _o)
            {
                // Assigns the field directly, so whatever _o held is overwritten; an absent field
                // arrives here as null.
                _o.seasonRewardDataGuid = this.SeasonRewardDataGuid;
                return _o;
            }

            public static FlatBuffers.Offset<FbClaimedSeasonReward> Pack(
                FlatBuffers.FlatBufferBuilder builder,
                ClaimedSeasonReward _o,
                IFlatBufferContext context)
            {
                // A null object produces the default offset instead of a table.
                if (_o == null)
                {
                    return default(FlatBuffers.Offset<FbClaimedSeasonReward>);
                }

                // The string is built before CreateFbClaimedSeasonReward opens the table; null
                // maps to the default offset and is left out, while an empty string is written and
                // reads back as empty.
                var _seasonRewardDataGuid = _o.seasonRewardDataGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.seasonRewardDataGuid);
                return CreateFbClaimedSeasonReward(
                    builder,
                    context,
                    _seasonRewardDataGuid);
            }
        }
    }
}
