/*
 * Records one entry of a season level history, a season identifier paired with a level, and
 * converts it to and from a FlatBuffers table. The outer class keeps the two fields, exposes them
 * through its nested read-only interface, copies them into another instance and feeds both into a
 * verification hash in a fixed order. The nested struct reads each field from the buffer on
 * demand. UnPack copies both fields into a class instance. Pack creates the identifier string
 * first and then writes a two-slot table holding that string's offset and the level.
 */
using System;

namespace LansaLix.Ares
{
    public class SeasonLevelHistoryEntry : IVerifyHash,
                                           ICopyTo<SeasonLevelHistoryEntry>,
                                           SeasonLevelHistoryEntry.IReadonly
    {
        /// <summary>
        /// The class implements this view itself, so a holder of IReadonly can read both fields but
        /// cannot change them.
        /// </summary>
        public interface IReadonly
        {
            string GetSeasonDataGuid();
            int GetSeasonLevel();
        }

        /// <summary>
        /// Starts empty so a new entry never returns null, though UnPack stores null when the
        /// buffer omits the field.
        /// </summary>
        private string seasonDataGuid = String.Empty;

        /// <summary>
        /// Zero matches the table's default for slot 1, so a level of 0 reads back the same whether
        /// or not it was written.
        /// </summary>
        private int seasonLevel = 0;

        public int GetSeasonLevel()
        {
            return seasonLevel;
        }

        public string GetSeasonDataGuid()
        {
            return seasonDataGuid;
        }

        public SeasonLevelHistoryEntry()
        {
        }

        public SeasonLevelHistoryEntry(
            string setSeasonDataGuid,
            int setSeasonLevel)
        {
            seasonDataGuid = setSeasonDataGuid;
            seasonLevel = setSeasonLevel;
        }

        /// <summary>
        /// Copies both fields into dest and returns dest for chaining; the string is shared by
        /// reference, and a null dest throws.
        /// </summary>
        public SeasonLevelHistoryEntry CopyTo(SeasonLevelHistoryEntry dest)
        {
            dest.seasonDataGuid = seasonDataGuid;
            dest.seasonLevel = seasonLevel;

            return dest;
        }

        /// <summary>
        /// The identifier is fed into the hash before the level, and the value read after both
        /// steps is returned.
        /// </summary>
        public int GetVerifyHash(VerifyHash verifyHash)
        {
            verifyHash.Advance(seasonDataGuid);
            verifyHash.Advance(seasonLevel);
            return verifyHash.hash;
        }

        public struct FbSeasonLevelHistoryEntry : FlatBuffers.IFlatbufferObject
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
                // Calls a FlatBuffers constant method, so a mismatched runtime library fails to
                // build.
                FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbSeasonLevelHistoryEntry GetRootAsFbSeasonLevelHistoryEntry(
                FlatBuffers.ByteBuffer _bb)
            {
                return GetRootAsFbSeasonLevelHistoryEntry(_bb, new FbSeasonLevelHistoryEntry());
            }

            public static FbSeasonLevelHistoryEntry GetRootAsFbSeasonLevelHistoryEntry(
                FlatBuffers.ByteBuffer _bb,
                FbSeasonLevelHistoryEntry obj)
            {
                // Adds the root offset stored at the buffer's position to that position; e.g.
                // position 8 holding 16 puts the table at byte 24.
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

            public FbSeasonLevelHistoryEntry __assign(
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
                    // Offset 4 is slot 0 in the vtable; 0 means absent, which yields null.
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

            public int SeasonLevel
            {
                get
                {
                    // Offset 6 is slot 1; an absent field reads as 0, the same default
                    // AddSeasonLevel uses.
                    int o = __p.__offset(6);
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }

            /// <summary>
            /// Builds the whole table in one call; the string offset has to exist before
            /// StartTable, because creating a string inside an open table is not allowed.
            /// </summary>
            public static FlatBuffers.Offset<FbSeasonLevelHistoryEntry> CreateFbSeasonLevelHistoryEntry(
                FlatBuffers.FlatBufferBuilder builder,
                IFlatBufferContext context,
                FlatBuffers.StringOffset seasonDataGuidOffset = default(FlatBuffers.StringOffset),
                int seasonLevel = 0)
            {
                builder.StartTable(2);
                // Each add names its own slot, so adding the level before the identifier does not
                // change where either field is read from.
                SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry.AddSeasonLevel(
                    builder,
                    seasonLevel);
                SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry.AddSeasonDataGuid(
                    builder,
                    seasonDataGuidOffset);
                return SeasonLevelHistoryEntry.FbSeasonLevelHistoryEntry.EndFbSeasonLevelHistoryEntry(builder);
            }

            public static void StartFbSeasonLevelHistoryEntry(FlatBuffers.FlatBufferBuilder builder)
            {
                builder.StartTable(2);
            }

            public static void AddSeasonDataGuid(
                FlatBuffers.FlatBufferBuilder builder,
                FlatBuffers.StringOffset seasonDataGuidOffset)
            {
                builder.AddOffset(0, seasonDataGuidOffset.Value, 0);
            }

            public static void AddSeasonLevel(
                FlatBuffers.FlatBufferBuilder builder,
                int seasonLevel)
            {
                // A value equal to the default 0 is normally skipped; e.g. level 0 leaves slot 1
                // absent while level 3 writes 3, and both read back unchanged.
                builder.AddInt(1, seasonLevel, 0);
            }

            public static FlatBuffers.Offset<FbSeasonLevelHistoryEntry> EndFbSeasonLevelHistoryEntry(
                FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbSeasonLevelHistoryEntry>(o);
            }

            public SeasonLevelHistoryEntry UnPack()
            {
                SeasonLevelHistoryEntry _o = new SeasonLevelHistoryEntry();
                return UnPackTo(_o);
            }

            /// <summary>
            /// Overwrites both fields of _o directly; an absent identifier becomes null and an
            /// absent level becomes 0.
            /// </summary>
            public SeasonLevelHistoryEntry UnPackTo(SeasonLevelHistoryEntry _o)
            {
                _o.seasonDataGuid = this.SeasonDataGuid;
                _o.seasonLevel = this.SeasonLevel;
                return _o;
            }

            public static FlatBuffers.Offset<FbSeasonLevelHistoryEntry> Pack(
                FlatBuffers.FlatBufferBuilder builder,
                SeasonLevelHistoryEntry _o,
                IFlatBufferContext context)
            {
                // A null entry yields the default offset rather than a table.
                if (_o == null)
                {
                    return default(FlatBuffers.Offset<FbSeasonLevelHistoryEntry>);
                }

                // Creates the string before CreateFbSeasonLevelHistoryEntry opens the table; a
                // null identifier becomes the default offset and is left out.
                var _seasonDataGuid = _o.seasonDataGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.seasonDataGuid);
                return CreateFbSeasonLevelHistoryEntry(
                    builder,
                    context,
                    _seasonDataGuid,
                    _o.seasonLevel);
            }
        }
    }
}
