/*
 * Tracks, for one loot list id, the loot item data ids already chosen, in the order they were
 * added. New ids come in through TryAddPreviouslyChosenLootItem or the batch
 * AddPreviouslyChosenLootItems, which passes every id through the same duplicate check, and
 * ClearPreviouslyChosenLootItems empties the list. CopyTo and GetVerifyHash carry both fields into
 * another instance or a running hash. The nested FbLootListDraftDiscardPile reads and writes the
 * same two fields as a FlatBuffers table.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class LootListDraftDiscardPile : IVerifyHash, ICopyTo<LootListDraftDiscardPile>
    {
        public string LootListDataId => lootListDataId;
        /// <summary>
        /// This is the live list behind a read-only interface, so callers see later additions and
        /// clears.
        /// </summary>
        public IReadOnlyList<string> PreviouslyChosenLootItemDataIds => previouslyChosenLootItemDataIds;

        /// <summary>
        /// The id starts empty, but UnPackTo sets it to null when the buffer has no such field.
        /// Pack then writes no string for it.
        /// </summary>
        private string lootListDataId = string.Empty;
        private List<string> previouslyChosenLootItemDataIds = new List<string>();

        public LootListDraftDiscardPile()
        {
        }
        
        /// <param name="setLootListDataId">The LootListData guid for the pool we're drawing items from</param>
        public LootListDraftDiscardPile(string setLootListDataId)
        {
            lootListDataId = setLootListDataId;
        }

        public bool TryAddPreviouslyChosenLootItem(string lootItemDataId)
        {
            // The lookup is a linear search by equality. For example, with [x] already chosen,
            // adding x returns false and changes nothing, while adding y returns true and gives
            // [x, y].
            bool added = !previouslyChosenLootItemDataIds.Contains(lootItemDataId);
            if (added)
            {
                previouslyChosenLootItemDataIds.Add(lootItemDataId);
            }

            return added;
        }

        public void AddPreviouslyChosenLootItems(List<string> lootItemDataIds)
        {
            // Because every id goes through the duplicate check, repeats are skipped both against
            // existing entries and within the input. For example, [x] plus input [x, y, y] becomes
            // [x, y]. A null list throws when foreach starts.
            foreach (var lootItemDataId in lootItemDataIds)
            {
                TryAddPreviouslyChosenLootItem(lootItemDataId);
            }
        }

        public void ClearPreviouslyChosenLootItems()
        {
            // Only the chosen ids are removed; the loot list id stays the same.
            previouslyChosenLootItemDataIds.Clear();
        }

        public LootListDraftDiscardPile CopyTo(LootListDraftDiscardPile dest)
        {
            dest.lootListDataId = lootListDataId;
            // The ids are copied into dest's existing list, so dest keeps its own list object, and
            // dest is returned for chaining.
            previouslyChosenLootItemDataIds.ShallowCopyTo(dest.previouslyChosenLootItemDataIds);

            return dest;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // The hash depends on this order, id first and then the list, so matching piles hash
            // alike only when both fields match.
            hash.Advance(lootListDataId);
            hash.AdvanceList(previouslyChosenLootItemDataIds);

            return hash.hash;
        }
        
        public struct FbLootListDraftDiscardPile : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbLootListDraftDiscardPile GetRootAsFbLootListDraftDiscardPile(ByteBuffer _bb) { return GetRootAsFbLootListDraftDiscardPile(_bb, new FbLootListDraftDiscardPile()); }
            public static FbLootListDraftDiscardPile GetRootAsFbLootListDraftDiscardPile(ByteBuffer _bb, FbLootListDraftDiscardPile obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbLootListDraftDiscardPile __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slot 4 is field 0. It returns null when the id was not written, and UnPackTo passes
            /// that null on.
            /// </summary>
            public string LootListDataId { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetLootListDataIdBytes() { return __p.__vector_as_arraysegment(4); }
            public byte[] GetLootListDataIdArray() { return __p.__vector_as_array<byte>(4); }
            /// <summary>
            /// Each element is a 4-byte offset to a string, so entry j sits j * 4 bytes into the
            /// vector data. Callers keep j below PreviouslyChosenLootItemDataIdsLength.
            /// </summary>
            public string PreviouslyChosenLootItemDataIds(int j) { int o = __p.__offset(6); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
            public int PreviouslyChosenLootItemDataIdsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static Offset<FbLootListDraftDiscardPile> CreateFbLootListDraftDiscardPile(FlatBufferBuilder builder,
                IFlatBufferContext context,
                StringOffset lootListDataIdOffset = default(StringOffset),
                VectorOffset previouslyChosenLootItemDataIdsOffset = default(VectorOffset))
            {
                // The two fields are added after StartTable(2) and before EndTable. Their offsets
                // must already exist, since nothing can be built while the table is open.
                builder.StartTable(2);
                FbLootListDraftDiscardPile.AddPreviouslyChosenLootItemDataIds(builder, previouslyChosenLootItemDataIdsOffset);
                FbLootListDraftDiscardPile.AddLootListDataId(builder, lootListDataIdOffset);
                return FbLootListDraftDiscardPile.EndFbLootListDraftDiscardPile(builder);
            }

            public static void StartFbLootListDraftDiscardPile(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddLootListDataId(FlatBufferBuilder builder, StringOffset lootListDataIdOffset) { builder.AddOffset(0, lootListDataIdOffset.Value, 0); }
            public static void AddPreviouslyChosenLootItemDataIds(FlatBufferBuilder builder, VectorOffset previouslyChosenLootItemDataIdsOffset) { builder.AddOffset(1, previouslyChosenLootItemDataIdsOffset.Value, 0); }
            /// <summary>
            /// Offsets are pushed from the last index down because the builder fills the buffer
            /// back to front, which leaves data[0] at index 0 when read.
            /// </summary>
            public static VectorOffset CreatePreviouslyChosenLootItemDataIdsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreatePreviouslyChosenLootItemDataIdsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartPreviouslyChosenLootItemDataIdsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbLootListDraftDiscardPile> EndFbLootListDraftDiscardPile(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();

                return new Offset<FbLootListDraftDiscardPile>(o);
            }
            public LootListDraftDiscardPile UnPack()
            {
                return UnPackTo(new LootListDraftDiscardPile());
            }
            public LootListDraftDiscardPile UnPackTo(LootListDraftDiscardPile _o)
            {
                _o.lootListDataId = LootListDataId;
                // A new list replaces the target's list, and entries are added directly, not
                // through TryAddPreviouslyChosenLootItem. Any repeats stored in the buffer are
                // therefore kept.
                _o.previouslyChosenLootItemDataIds = new List<string>();
                for (var _j = 0; _j < PreviouslyChosenLootItemDataIdsLength; ++_j) { _o.previouslyChosenLootItemDataIds.Add(PreviouslyChosenLootItemDataIds(_j)); }
                return _o;
            }

            public static Offset<FbLootListDraftDiscardPile> Pack(FlatBufferBuilder builder, LootListDraftDiscardPile _o, IFlatBufferContext context)
            {
                // A null pile packs to the default offset, so the referencing table records no
                // pile.
                if (_o == null) return default(Offset<FbLootListDraftDiscardPile>);
                var _lootListDataId = _o.lootListDataId == null ? default(StringOffset) : builder.CreateString(_o.lootListDataId);
                var _previouslyChosenLootItemDataIds = default(VectorOffset);
                if (_o.previouslyChosenLootItemDataIds != null)
                {
                    // All strings are created before the vector and the table, because the builder
                    // cannot nest their creation inside either.
                    var __previouslyChosenLootItemDataIds = new StringOffset[_o.previouslyChosenLootItemDataIds.Count];
                    for (var _j = 0; _j < __previouslyChosenLootItemDataIds.Length; ++_j) { __previouslyChosenLootItemDataIds[_j] = builder.CreateString(_o.previouslyChosenLootItemDataIds[_j]); }
                    _previouslyChosenLootItemDataIds = FbLootListDraftDiscardPile.CreatePreviouslyChosenLootItemDataIdsVector(builder, context, __previouslyChosenLootItemDataIds);
                }
                return CreateFbLootListDraftDiscardPile(builder,
                  context,
                  _lootListDataId,
                  _previouslyChosenLootItemDataIds);
            }
        }
    }
}
