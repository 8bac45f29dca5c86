/*
 * Holds one record pairing a day-of-year value with a count of vaults seen, together with a
 * FlatBuffers table struct that serializes it and a read-only interface. The day is fixed at
 * construction and changes only through CopyTo or UnPackTo, while the count also has a public
 * setter. Pack writes both ints into a two-field table; UnPack reads them back, with an absent
 * field read as 0.
 */
using System;
using FlatBuffers;
using Object = System.Object;

namespace LansaLix.Ares
{
    public class CosmeticVaultHistoryEntry : IVerifyHash, ICopyTo<CosmeticVaultHistoryEntry>, CosmeticVaultHistoryEntry.IReadonly
    {
        /// <summary>
        /// Has no public setter.
        /// </summary>
        int dayOfYear = 0;
        int numVaultsSeen = 0;

        public int GetDayOfYear() { return dayOfYear; }
        public int GetNumVaultsSeen() { return numVaultsSeen; }
        public void SetNumVaultsSeen(int setNumVaultsSeen) { numVaultsSeen = setNumVaultsSeen; }

        public CosmeticVaultHistoryEntry() { }
        public CosmeticVaultHistoryEntry(int setDayOfYear, int setNumVaultsSeen)
        {
            this.dayOfYear = setDayOfYear;
            this.numVaultsSeen = setNumVaultsSeen;
        }

        /// <summary>
        /// Copies both fields into an existing instance and returns it. Day is copied too, which a
        /// caller cannot do through the public setters.
        /// </summary>
        public CosmeticVaultHistoryEntry CopyTo(CosmeticVaultHistoryEntry dest) 
        {
            dest.dayOfYear = this.dayOfYear;
            dest.numVaultsSeen = this.numVaultsSeen;

            return dest;
        }

        /// <summary>
        /// Folds the day first and then the count into the caller's running hash, in a fixed order.
        /// </summary>
        public int GetVerifyHash(VerifyHash verifyHash)
        {
            verifyHash.Advance(dayOfYear);
            verifyHash.Advance(numVaultsSeen);

            return verifyHash.hash;
        }

        public struct FbCosmeticVaultHistoryEntry : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry GetRootAsFbCosmeticVaultHistoryEntry(ByteBuffer _bb) { return GetRootAsFbCosmeticVaultHistoryEntry(_bb, new CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry()); }
            public static CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry GetRootAsFbCosmeticVaultHistoryEntry(ByteBuffer _bb, CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Field slot 0 sits at vtable offset 4 and slot 1 at 6. An offset of 0 means the field
            /// was not written and the getter falls back to 0.
            /// </summary>
            public int DayOfYear { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public int NumVaultsSeen { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            public static Offset<CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry> CreateFbCosmeticVaultHistoryEntry(FlatBufferBuilder builder, IFlatBufferContext context,
                int dayOfYear = 0,
                int numVaultsSeen = 0)
            {
                // Add order within a table does not change which slot a field lands in; the slots
                // come from the index arguments.
                builder.StartTable(2);
                CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry.AddNumVaultsSeen(builder, numVaultsSeen);
                CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry.AddDayOfYear(builder, dayOfYear);
                return CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry.EndFbCosmeticVaultHistoryEntry(builder);
            }

            public static void StartFbCosmeticVaultHistoryEntry(FlatBufferBuilder builder) { builder.StartTable(2); }
            /// <summary>
            /// Values equal to the default 0 are not written, so an entry of (0, 3) stores only the
            /// count and reads back as DayOfYear 0 through the fallback.
            /// </summary>
            public static void AddDayOfYear(FlatBufferBuilder builder, int dayOfYear) { builder.AddInt(0, dayOfYear, 0); }
            public static void AddNumVaultsSeen(FlatBufferBuilder builder, int numVaultsSeen) { builder.AddInt(1, numVaultsSeen, 0); }
            public static Offset<CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry> EndFbCosmeticVaultHistoryEntry(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry>(o);
            }

            public CosmeticVaultHistoryEntry UnPack()
            {
                var _o = new CosmeticVaultHistoryEntry();
                this.UnPackTo(_o);
                return _o;
            }
            public CosmeticVaultHistoryEntry UnPackTo(CosmeticVaultHistoryEntry _o)
            {
                _o.dayOfYear = this.DayOfYear;
                _o.numVaultsSeen = this.NumVaultsSeen;
                return _o;
            }

            /// <summary>
            /// A null entry packs to the default offset instead of building an empty table.
            /// </summary>
            public static Offset<CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry> Pack(FlatBufferBuilder builder, CosmeticVaultHistoryEntry _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry>);

                return CosmeticVaultHistoryEntry.FbCosmeticVaultHistoryEntry.CreateFbCosmeticVaultHistoryEntry(
                    builder,
                    context,
                    _o.dayOfYear,
                    _o.numVaultsSeen);
            }
        };

        /// <summary>
        /// Read-only view exposing only the two getters.
        /// </summary>
        public interface IReadonly
        {
            int GetDayOfYear();
            int GetNumVaultsSeen();
        }
    }
}
