/*
 * Holds a list of stat entries keyed by a stat guid string, and GetStat answers with the sum of
 * every entry carrying that guid. Once the list has more than three entries, those sums are
 * memoized in statValueCache. Add, SetStat and Clear drop the affected cached sums, so later reads
 * rescan the list. Only the list is hashed, copied and serialized; CopyTo and UnPackTo clear the
 * destination's cache rather than copying it. Filtered views return core stats or positive
 * set-bonus stats, with StatDataGuids deciding membership, and FbStatEntryListState reads and
 * writes the list through FlatBuffers.
 */
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class StatEntryListState : IVerifyHash, StatEntryListState.IReadonly
    {
        public StatEntryListState() {}

        public int GetVerifyHash(VerifyHash hash)
        {
            // Only the entries are hashed, and statValueCache is left out.
            hash.AdvanceList(statEntries);
            return hash.hash;
        }

        /// <summary>
        /// One shared empty instance, exposed only through IReadonly, for callers that have no
        /// stats.
        /// </summary>
        public static StatEntryListState.IReadonly None { get; } = new StatEntryListState();

        /// <summary>
        /// The same guid may appear in several entries because Add never merges them; GetStat adds
        /// them up.
        /// </summary>
        private List<StatEntryState> statEntries = new List<StatEntryState>();

        [WsNotCopied]
        private Dictionary<string, int> statValueCache = null;

        public StatEntryListState CopyTo(StatEntryListState copyTo)
        {
            // The null-conditional call skips a copy that has never cached; otherwise its sums are
            // dropped before its entries are overwritten.
            copyTo.statValueCache?.Clear();

            CoreUtilShared.CopyTo(statEntries, copyTo.statEntries);

            return copyTo;
        }

        public void Add(string statDataGuid, int statValue, bool isPrimaryAttribute, bool isFixedAttribute)
        {
            // The new entry changes the sum for this guid, so only that guid's cached value is
            // removed.
            statValueCache?.Remove(statDataGuid);
            statEntries.Add(new StatEntryState(statDataGuid, statValue, isPrimaryAttribute, isFixedAttribute));
        }

        public void SetStat(string statDataGuid, int statValue)
        {
            statValueCache?.Remove(statDataGuid);

            // Only the first entry with the guid takes the new value and any others keep theirs.
            // Example: entries (A,5) and (A,3) read as 8, and after SetStat(A,10) GetStat(A)
            // returns 10 + 3 = 13.
            foreach (var entry in statEntries)
            {
                if (entry.StatDataGuid == statDataGuid)
                {
                    entry.SetValue(statValue);
                    return;
                }
            }
            // With no match, a new entry is appended, flagged as neither primary nor fixed.
            statEntries.Add(new StatEntryState(statDataGuid, statValue, false, false));
        }

        public int GetStat(string statDataGuid)
        {
            int statValue;
            // A cache hit returns without scanning, while a miss or a missing cache falls through
            // to the full scan.
            if (statValueCache != null && statValueCache.TryGetValue(statDataGuid, out statValue))
            {
                return statValue;
            }

            // An unknown guid sums to 0, and that 0 is cached as well once caching is on.
            statValue = 0;
            for (int i = 0; i < statEntries.Count; i++)
            {
                if (statEntries[i].StatDataGuid == statDataGuid)
                {
                    statValue += statEntries[i].StatValue;
                }
            }

            SetStatValueCache(statDataGuid, statValue);

            return statValue;
        }

        public int GetNumStatEntries()
        {
            return statEntries.Count;
        }

        public IEnumerable<StatEntryState.IReadonly> GetStatEntriesEnumerableRo()
        {
            return statEntries;
        }

        public void GetCoreStatEntries(List<StatEntryState.IReadonly> coreStatEntriesResult)
        {
            coreStatEntriesResult.Clear();
            // The list passed in is cleared first, so it ends up holding only this object's core
            // entries.
            coreStatEntriesResult.AddRange(GetCoreStatEntries());
        }

        /// <summary>
        /// Lazy iterator: the filter runs as the caller enumerates, so it sees the list as it is at
        /// that moment.
        /// </summary>
        public IEnumerable<StatEntryState.IReadonly> GetCoreStatEntries()
        {
            foreach (StatEntryState readonlyStatEntry in statEntries)
            {
                if (StatDataGuids.IsCoreStat(readonlyStatEntry.StatDataGuid))
                {
                    yield return readonlyStatEntry;
                }
            }
        }

        public IEnumerable<StatEntryState.IReadonly> GetSetBonusStatEntriesRo()
        {
            foreach (StatEntryState statEntriesState in statEntries)
            {
                // Set-bonus entries with a value of 0 or less are left out.
                if (StatDataGuids.IsSetBonusStat(statEntriesState.StatDataGuid) && statEntriesState.StatValue > 0)
                {
                    yield return statEntriesState;
                }
            }
        }

        public void GetSetBonusStatEntriesListRo(List<StatEntryState.IReadonly> statList)
        {
            // Unlike GetCoreStatEntries, the list passed in is not cleared; matches are appended
            // to whatever it already holds.
            foreach (StatEntryState statEntriesState in statEntries)
            {
                if (StatDataGuids.IsSetBonusStat(statEntriesState.StatDataGuid) && statEntriesState.StatValue > 0)
                {
                    statList.Add(statEntriesState);
                }
            }
        }

        public void Clear(bool includeCoreStats)
        {
            if (includeCoreStats)
            {
                statEntries.Clear();
            }
            else
            {
                // Walking from the end keeps RemoveAt from shifting entries that have not been
                // checked yet.
                for (int i = statEntries.Count-1; i >= 0; i--)
                {
                    if (!StatDataGuids.IsCoreStat(statEntries[i].StatDataGuid))
                    {
                        statEntries.RemoveAt(i);
                    }
                }
            }

            // Sums for any guid may have changed, so the whole cache is emptied rather than
            // trimmed per guid.
            statValueCache?.Clear();
        }

        private void SetStatValueCache(string statDataGuid, int statValue)
        {
            // The dictionary is created only when a lookup runs with more than three entries; with
            // three or fewer, nothing is cached and every GetStat rescans.
            if (statValueCache == null && statEntries.Count > 3)
            {
                statValueCache = new Dictionary<string, int>();
            }

            if (statValueCache != null)
            {
                // Indexer assignment overwrites an existing sum instead of throwing on a duplicate
                // key.
                statValueCache[statDataGuid] = statValue;
            }
        }

        // Interfaces //
        public interface IReadonly : IVerifyHash
        {
            /// <summary>
            /// Read-only view; GetStat, which writes to the cache, is not part of it.
            /// </summary>
            int GetNumStatEntries();
            IEnumerable<StatEntryState.IReadonly> GetStatEntriesEnumerableRo();
            IEnumerable<StatEntryState.IReadonly> GetSetBonusStatEntriesRo();
            void GetSetBonusStatEntriesListRo(List<StatEntryState.IReadonly> statList);
            void GetCoreStatEntries(List<StatEntryState.IReadonly> coreStatEntriesResult);
        }

        #region FlatBuffers
        /// <summary>
        /// FlatBuffers view whose one field is a vector of entry tables.
        /// </summary>
        public struct FbStatEntryListState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbStatEntryListState GetRootAsFbStatEntryListState(ByteBuffer _bb) { return GetRootAsFbStatEntryListState(_bb, new FbStatEntryListState()); }
            public static FbStatEntryListState GetRootAsFbStatEntryListState(ByteBuffer _bb, FbStatEntryListState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbStatEntryListState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Field 0 is at vtable slot 4, and element j is the 4-byte offset at vector start + j
            /// * 4, followed with __indirect; an absent field gives null.
            /// </summary>
            public StatEntryState.FbStatEntryState? StatEntries(int j) { int o = __p.__offset(4); return o != 0 ? (StatEntryState.FbStatEntryState?)(new StatEntryState.FbStatEntryState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int StatEntriesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static Offset<FbStatEntryListState> CreateFbStatEntryListState(FlatBufferBuilder builder,
                IFlatBufferContext context,
                VectorOffset statEntriesOffset = default(VectorOffset))
            {
                builder.StartTable(1);
                AddStatEntries(builder, statEntriesOffset);
                return EndFbStatEntryListState(builder);
            }

            public static void StartFbStatEntryListState(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddStatEntries(FlatBufferBuilder builder, VectorOffset statEntriesOffset) { builder.AddOffset(0, statEntriesOffset.Value, 0); }
            /// <summary>
            /// Offsets are added in reverse because the builder writes back to front, which keeps
            /// element 0 first.
            /// </summary>
            public static VectorOffset CreateStatEntriesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<StatEntryState.FbStatEntryState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateStatEntriesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<StatEntryState.FbStatEntryState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartStatEntriesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbStatEntryListState> EndFbStatEntryListState(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbStatEntryListState>(o);
            }

            public StatEntryListState UnPack()
            {
                var _o = new StatEntryListState();
                return UnPackTo(_o);
            }
            public StatEntryListState UnPackTo(StatEntryListState _o)
            {
                // Replaces the entries and clears the existing cache, so sums are worked out again
                // from the unpacked entries.
                _o.statValueCache?.Clear();
                _o.statEntries = new List<StatEntryState>();
                // Absent elements come back as null entries in the same positions.
                for (var _j = 0; _j < this.StatEntriesLength; ++_j) { _o.statEntries.Add(this.StatEntries(_j).HasValue ? this.StatEntries(_j).Value.UnPack() : null); }
                return _o;
            }

            public static Offset<FbStatEntryListState> Pack(FlatBufferBuilder builder, StatEntryListState _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbStatEntryListState>);
                var _statEntries = default(VectorOffset);
                // A null list leaves the default VectorOffset of 0, which AddStatEntries skips, so
                // readers see StatEntriesLength as 0.
                if (_o.statEntries != null)
                {
                    var __statEntries = new Offset<StatEntryState.FbStatEntryState>[_o.statEntries.Count];
                    // Entry tables are finished before the vector, and the vector before the outer
                    // table is started.
                    for (var _j = 0; _j < __statEntries.Length; ++_j) { __statEntries[_j] = StatEntryState.FbStatEntryState.Pack(builder, _o.statEntries[_j], context); }
                    _statEntries = CreateStatEntriesVector(builder, context, __statEntries);
                }
                return CreateFbStatEntryListState(builder,
                    context,
                    _statEntries);
            }
        }
        #endregion
    }
}
