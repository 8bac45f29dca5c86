/*
 * Keeps quest reward loot pack states per entity, with a loot level alongside the data id, and
 * serializes the collection with FlatBuffers. Setup and GetItemLootLevel locate a state through
 * FindItem by entity handle and act on it. When no state is found, Setup does nothing and
 * GetItemLootLevel returns 0. The nested Fb struct reads and writes itemStates as a vector of
 * QuestRewardLootPackState tables, relying on their own Pack and UnPack for each entry. IReadonly
 * exposes the loot level lookup to read-only callers.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    /// <summary>
    /// Implements its own nested IReadonly, which extends the base read-only interface with the
    /// loot level query.
    /// </summary>
    public class QuestRewardLootPackDB : BaseItemDB<QuestRewardLootPackState>, QuestRewardLootPackDB.IReadonly
    {		
        public override Type GetItemDataType()
        {
            return typeof(QuestRewardLootPackData);
        }

		/// <summary>
		/// Forwards both values to the found state; when FindItem returns null, nothing is set.
		/// </summary>
		public void Setup(EntityHandle entHandle, string questRewardLootPackDataId, int lootLevel)
		{
			var q = FindItem(entHandle);
			q?.Setup(questRewardLootPackDataId, lootLevel);
		}

		public int GetItemLootLevel(EntityHandle entHandle, bool expectToFind = true)
		{
			// expectToFind is passed to FindItem unchanged. A missing state yields 0 through the
			// null-coalescing fallback, so a result of 0 can mean either level 0 or no state.
			var q = FindItem(entHandle, expectToFind: expectToFind);
			return q?.GetLootLevel() ?? 0;
		}

        /// <summary>
        /// Buffer view of the collection: a single table holding a vector of state tables.
        /// </summary>
        public struct FbQuestRewardLootPackDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbQuestRewardLootPackDB GetRootAsFbQuestRewardLootPackDB(ByteBuffer _bb) { return GetRootAsFbQuestRewardLootPackDB(_bb, new FbQuestRewardLootPackDB()); }
            public static FbQuestRewardLootPackDB GetRootAsFbQuestRewardLootPackDB(ByteBuffer _bb, FbQuestRewardLootPackDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbQuestRewardLootPackDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Element j sits 4 bytes per entry from the vector start and is followed through its
            /// relative offset; valid j runs from 0 to ItemStatesLength - 1.
            /// </summary>
            public QuestRewardLootPackState.FbQuestRewardLootPackState? ItemStates(int j) { int o = __p.__offset(4); return o != 0 ? (QuestRewardLootPackState.FbQuestRewardLootPackState?)(new QuestRewardLootPackState.FbQuestRewardLootPackState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int ItemStatesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static Offset<FbQuestRewardLootPackDB> CreateFbQuestRewardLootPackDB(FlatBufferBuilder builder,
                IFlatBufferContext context,
                VectorOffset itemStatesOffset = default(VectorOffset)) {
                builder.StartTable(1);
                FbQuestRewardLootPackDB.AddItemStates(builder, itemStatesOffset);
                return FbQuestRewardLootPackDB.EndFbQuestRewardLootPackDB(builder);
            }

            public static void StartFbQuestRewardLootPackDB(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddItemStates(FlatBufferBuilder builder, VectorOffset itemStatesOffset) { builder.AddOffset(0, itemStatesOffset.Value, 0); }
            /// <summary>
            /// Offsets go in from the last element to the first because the builder writes back to
            /// front, which leaves them in the same order as data.
            /// </summary>
            public static VectorOffset CreateItemStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<QuestRewardLootPackState.FbQuestRewardLootPackState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateItemStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<QuestRewardLootPackState.FbQuestRewardLootPackState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartItemStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbQuestRewardLootPackDB> EndFbQuestRewardLootPackDB(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbQuestRewardLootPackDB>(o);
            }
            public QuestRewardLootPackDB UnPack() {
                var _o = new QuestRewardLootPackDB();
                return this.UnPackTo(_o);
            }
            public QuestRewardLootPackDB UnPackTo(QuestRewardLootPackDB _o) {
                // The cache is cleared along with replacing the list, so nothing from the previous
                // itemStates stays in it.
                _o.itemStatesCache.Clear();
                _o.itemStates = new List<QuestRewardLootPackState>();
                // Absent entries unpack as null list items, which keeps list positions aligned
                // with the vector.
                for (var _j = 0; _j < this.ItemStatesLength; ++_j) { _o.itemStates.Add(this.ItemStates(_j).HasValue ? this.ItemStates(_j).Value.UnPack() : null); }
                return _o;
            }
            public static Offset<FbQuestRewardLootPackDB> Pack(FlatBufferBuilder builder, QuestRewardLootPackDB _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbQuestRewardLootPackDB>);
                var _itemStates = default(VectorOffset);
                // With a null list the vector field is omitted, and UnPack later produces an empty
                // list.
                if (_o.itemStates != null) {
                    var __itemStates = new Offset<QuestRewardLootPackState.FbQuestRewardLootPackState>[_o.itemStates.Count];
                    // All entries are packed before the vector starts, because the builder cannot
                    // create objects inside an open vector.
                    for (var _j = 0; _j < __itemStates.Length; ++_j) { __itemStates[_j] = QuestRewardLootPackState.FbQuestRewardLootPackState.Pack(builder, _o.itemStates[_j], context); }
                    _itemStates = CreateItemStatesVector(builder, context, __itemStates);
                }
                return CreateFbQuestRewardLootPackDB(
                    builder,
                    context,
                    _itemStates);
            }
        }
        
        public interface IReadonly : BaseItemDB<QuestRewardLootPackState>.IReadonly
        {
			/// <summary>
			/// Read-only callers get the same zero-when-missing result as the class method.
			/// </summary>
			int GetItemLootLevel(EntityHandle entHandle, bool expectToFind = true);
        }
	}

}
