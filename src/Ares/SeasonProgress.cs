/*
 * Tracks the current progress level within one season, identified by a string, and converts that
 * pair to and from a FlatBuffers table. The outer class keeps the two fields, lets callers set or
 * add to the level, copies both fields into another instance and feeds them into a verification
 * hash in a fixed order. The nested struct reads the fields from a buffer on demand, and UnPack
 * fills a class instance from them. Pack builds the identifier string before it opens a two-slot
 * table for the string offset and the level.
 */
using System;

namespace LansaLix.Ares
{
    public class SeasonProgress : IVerifyHash,
                                  ICopyTo<SeasonProgress>,
                                  SeasonProgress.IReadonly
    {
        /// <summary>
        /// The class implements this view itself, so code that holds IReadonly can read but cannot
        /// set or increment the level.
        /// </summary>
        public interface IReadonly
        {
            string GetSeasonDataGuid();
            int GetSeasonProgressLevel();
        }

        /// <summary>
        /// Empty by default so a new instance never returns null; UnPack can still store null here.
        /// </summary>
        private string seasonDataGuid = String.Empty;

        /// <summary>
        /// Zero matches the buffer default for slot 1, so a level of 0 survives a round trip
        /// without being written.
        /// </summary>
        private int seasonProgressLevel = 0;

        public string GetSeasonDataGuid()
        {
            return seasonDataGuid;
        }

        public int GetSeasonProgressLevel()
        {
            return seasonProgressLevel;
        }

        /// <summary>
        /// Replaces the level with no range check.
        /// </summary>
        public void SetSeasonProgressLevel(int level)
        {
            seasonProgressLevel = level;
        }

        /// <summary>
        /// Adds amount with no bound check; a negative amount lowers the level, e.g. 5 with -2
        /// gives 3, and a sum past int.MaxValue wraps unless checked arithmetic is enabled.
        /// </summary>
        public void IncrementSeasonProgressLevel(int amount)
        {
            seasonProgressLevel += amount;
        }

        public SeasonProgress()
        {
        }

        public SeasonProgress(
            string setSeasonDataGuid,
            int setSeasonProgressLevel)
        {
            seasonDataGuid = setSeasonDataGuid;
            seasonProgressLevel = setSeasonProgressLevel;
        }

        /// <summary>
        /// Copies both fields into copyTo and returns it for chaining; the string reference is
        /// shared, and a null copyTo throws.
        /// </summary>
        public SeasonProgress CopyTo(SeasonProgress copyTo)
        {
            copyTo.seasonDataGuid = seasonDataGuid;
            copyTo.seasonProgressLevel = seasonProgressLevel;


            return copyTo;
        }

        /// <summary>
        /// Feeds the identifier and then the level into the hash, and returns the value read after
        /// both.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(seasonDataGuid);
            hash.Advance(seasonProgressLevel);
            return hash.hash;
        }

        public struct FbSeasonProgress : FlatBuffers.IFlatbufferObject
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
                // Calls a FlatBuffers constant method, so the build fails against a runtime that
                // does not provide it.
                FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbSeasonProgress GetRootAsFbSeasonProgress(FlatBuffers.ByteBuffer _bb)
            {
                return GetRootAsFbSeasonProgress(_bb, new FbSeasonProgress());
            }

            public static FbSeasonProgress GetRootAsFbSeasonProgress(
                FlatBuffers.ByteBuffer _bb,
                FbSeasonProgress obj)
            {
                // The table starts at the buffer position plus the root offset read there; e.g.
                // position 0 holding 12 gives byte 12.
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

            public FbSeasonProgress __assign(
                int _i,
                FlatBuffers.ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public string SeasonDataGuid
            {
                get
                {
                    // Slot 0 sits at vtable offset 4; 0 means absent and yields null.
                    int o = __p.__offset(4);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }

            public ArraySegment<byte>? GetSeasonDataGuidBytes()
            {
                return __p.__vector_as_arraysegment(4);
            }

            public byte[] GetSeasonDataGuidArray()
            {
                return __p.__vector_as_array<byte>(4);
            }

            public int SeasonProgressLevel
            {
                get
                {
                    int o = __p.__offset(6);
                    // Slot 1 sits at offset 6; an absent field reads as 0, the same value
                    // AddSeasonProgressLevel skips.
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            /// <summary>
            /// Writes the full table in one call; the string offset must be made first, because no
            /// string may be created while the table is open.
            /// </summary>
            public static FlatBuffers.Offset<FbSeasonProgress> CreateFbSeasonProgress(
                FlatBuffers.FlatBufferBuilder builder,
                IFlatBufferContext context,
                FlatBuffers.StringOffset seasonDataGuidOffset = default(FlatBuffers.StringOffset),
                int seasonProgressLevel = 0)
            {
                builder.StartTable(2);
                // Each add gives its own slot, so this order of adds does not affect where the
                // fields are read from.
                SeasonProgress.FbSeasonProgress.AddSeasonProgressLevel(
                    builder,
                    seasonProgressLevel);
                SeasonProgress.FbSeasonProgress.AddSeasonDataGuid(
                    builder,
                    seasonDataGuidOffset);
                return SeasonProgress.FbSeasonProgress.EndFbSeasonProgress(builder);
            }

            public static void StartFbSeasonProgress(FlatBuffers.FlatBufferBuilder builder)
            {
                builder.StartTable(2);
            }

            public static void AddSeasonDataGuid(
                FlatBuffers.FlatBufferBuilder builder,
                FlatBuffers.StringOffset seasonDataGuidOffset)
            {
                builder.AddOffset(0, seasonDataGuidOffset.Value, 0);
            }

            public static void AddSeasonProgressLevel(
                FlatBuffers.FlatBufferBuilder builder,
                int seasonProgressLevel)
            {
                // A level of 0 equals the default and is normally not written, e.g. 0 leaves slot
                // 1 absent while 7 stores 7.
                builder.AddInt(1, seasonProgressLevel, 0);
            }

            public static FlatBuffers.Offset<FbSeasonProgress> EndFbSeasonProgress(
                FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbSeasonProgress>(o);
            }

            public SeasonProgress UnPack()
            {
                SeasonProgress _o = new SeasonProgress();
                return UnPackTo(_o);
            }

            public SeasonProgress UnPackTo(SeasonProgress _o)
            {
                // Overwrites both fields of _o; an absent identifier gives null and an absent
                // level gives 0.
                _o.seasonDataGuid = this.SeasonDataGuid;
                _o.seasonProgressLevel = this.SeasonProgressLevel;
                return _o;
            }

            public static FlatBuffers.Offset<FbSeasonProgress> Pack(
                FlatBuffers.FlatBufferBuilder builder,
                SeasonProgress _o,
                IFlatBufferContext context)
            {
                // A null progress produces the default offset instead of a table.
                if (_o == null)
                {
                    return default(FlatBuffers.Offset<FbSeasonProgress>);
                }

                // The string is created before the table is opened; a null identifier maps to the
                // default offset and is omitted, while an empty one is written and read back as
                // empty.
                var _seasonDataGuid = _o.seasonDataGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.seasonDataGuid);
                return CreateFbSeasonProgress(
                    builder,
                    context,
                    _seasonDataGuid,
                    _o.seasonProgressLevel);
            }
        }
    }
}
