/*
 * Holds per-entity state for player record loot packs and serializes both a single state and the
 * whole collection with FlatBuffers. PlayerRecordLootPackState carries an entity handle and an
 * item data id, and its nested Fb struct reads those fields from a buffer and writes them back.
 * PlayerRecordLootPackDB finds a state by entity handle in order to set it up. Its Fb struct packs
 * the itemStates list as a vector of state tables by calling the state's Pack for each entry.
 * Unpacking rebuilds the list from that vector in the same order.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
	/// <summary>
	/// Item state whose only added setup is the item data id; the entityHandle and itemDataId
	/// fields it serializes are inherited from BaseItemState.
	/// </summary>
	public class PlayerRecordLootPackState : BaseItemState<PlayerRecordLootPackState>, BaseItemState<PlayerRecordLootPackState>.IReadonly
	{
        public void Setup(string itemDataId)
		{
			// Passes the id straight to SetupBase and touches no other field.
			SetupBase(itemDataId);
		}

        /// <summary>
        /// Read-only view over one serialized state table; each property reads from the buffer on
        /// access instead of copying into fields.
        /// </summary>
        public struct FbPlayerRecordLootPackState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            /// <summary>
            /// This call compiles only against a FlatBuffers runtime that defines the matching
            /// constant, so a mismatched library fails at build time.
            /// </summary>
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbPlayerRecordLootPackState GetRootAsFbPlayerRecordLootPackState(ByteBuffer _bb) { return GetRootAsFbPlayerRecordLootPackState(_bb, new FbPlayerRecordLootPackState()); }
            /// <summary>
            /// The 4 bytes at the buffer's Position hold the root table's offset relative to that
            /// position, and adding Position gives the absolute table start. For example, Position
            /// 8 with a stored 12 puts the table at 20.
            /// </summary>
            public static FbPlayerRecordLootPackState GetRootAsFbPlayerRecordLootPackState(ByteBuffer _bb, FbPlayerRecordLootPackState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbPlayerRecordLootPackState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slot 4 is field 0. The handle is a struct stored inline in the table, so it
            /// is read at o + bb_pos without following an offset. An absent field returns null.
            /// </summary>
            public LansaLix.Ares.EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Slot 6 is field 1, a string reached through an offset; it returns null when the
            /// field was never written.
            /// </summary>
            public string ItemDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            /// <summary>
            /// Both accessors expose the raw UTF-8 bytes of field 1 without decoding them; the
            /// segment form avoids copying into a new array.
            /// </summary>
            public ArraySegment<byte>? GetItemDataIdBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetItemDataIdArray() { return __p.__vector_as_array<byte>(6); }

            /// <summary>
            /// Strings cannot be created while a table is open, so the caller passes a finished
            /// StringOffset, while the handle struct is packed inline inside the table.
            /// </summary>
            public static Offset<FbPlayerRecordLootPackState> CreateFbPlayerRecordLootPackState(FlatBufferBuilder builder,
                IFlatBufferContext context,
                LansaLix.Ares.EntityHandle entityHandle = default(LansaLix.Ares.EntityHandle),
                StringOffset itemDataIdOffset = default(StringOffset)) {
                builder.StartTable(2);
                FbPlayerRecordLootPackState.AddItemDataId(builder, itemDataIdOffset);
                // The struct has to be written right before its slot is recorded, so its Pack runs
                // here, after StartTable, rather than beforehand like the string.
                FbPlayerRecordLootPackState.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                return FbPlayerRecordLootPackState.EndFbPlayerRecordLootPackState(builder);
            }

            public static void StartFbPlayerRecordLootPackState(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            /// <summary>
            /// With default 0, a default StringOffset is skipped and the field stays absent, which
            /// reads back as null.
            /// </summary>
            public static void AddItemDataId(FlatBufferBuilder builder, StringOffset itemDataIdOffset) { builder.AddOffset(1, itemDataIdOffset.Value, 0); }
            public static Offset<FbPlayerRecordLootPackState> EndFbPlayerRecordLootPackState(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbPlayerRecordLootPackState>(o);
            }
            public PlayerRecordLootPackState UnPack() {
                var _o = new PlayerRecordLootPackState();
                return this.UnPackTo(_o);
            }
            public PlayerRecordLootPackState UnPackTo(PlayerRecordLootPackState _o) {
                // An absent handle unpacks to the default EntityHandle rather than staying null.
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default(LansaLix.Ares.EntityHandle);
                _o.itemDataId = this.ItemDataId;
                return _o;
            }
            public static Offset<FbPlayerRecordLootPackState> Pack(FlatBufferBuilder builder, PlayerRecordLootPackState _o, IFlatBufferContext context) {
                // A null state packs to a zero offset and writes nothing.
                if (_o == null) return default(Offset<FbPlayerRecordLootPackState>);
                // A null id keeps the default offset so the field is omitted; otherwise the string
                // is created now, before the table is opened.
                var _itemDataId = _o.itemDataId == null ? default(StringOffset) : builder.CreateString(_o.itemDataId);
                return CreateFbPlayerRecordLootPackState(
                    builder,
                    context,
                    _o.entityHandle,
                    _itemDataId);
            }
        }
	}

	/// <summary>
	/// Collection of player record loot pack states looked up by entity handle, paired with
	/// PlayerRecordLootPackData as its item data type.
	/// </summary>
	public class PlayerRecordLootPackDB : BaseItemDB<PlayerRecordLootPackState>, BaseItemDB<PlayerRecordLootPackState>.IReadonly
	{
        public override Type GetItemDataType()
        {
            return typeof(PlayerRecordLootPackData);
        }
		
        public void Setup(EntityHandle entHandle, string itemDataId)
		{
			// FindItem may return null; the null-conditional call makes setup a no-op for a handle
			// with no state.
			var q = FindItem(entHandle);
			q?.Setup(itemDataId);
		}

        /// <summary>
        /// Buffer view of the whole collection: one table whose only field is a vector of state
        /// tables.
        /// </summary>
        public struct FbPlayerRecordLootPackDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbPlayerRecordLootPackDB GetRootAsFbPlayerRecordLootPackDB(ByteBuffer _bb) { return GetRootAsFbPlayerRecordLootPackDB(_bb, new FbPlayerRecordLootPackDB()); }
            public static FbPlayerRecordLootPackDB GetRootAsFbPlayerRecordLootPackDB(ByteBuffer _bb, FbPlayerRecordLootPackDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbPlayerRecordLootPackDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Each vector element is a 4-byte relative offset, and __indirect turns element j into
            /// the state table's absolute position. j is expected to run from 0 to ItemStatesLength
            /// - 1.
            /// </summary>
            public PlayerRecordLootPackState.FbPlayerRecordLootPackState? ItemStates(int j) { int o = __p.__offset(4); return o != 0 ? (PlayerRecordLootPackState.FbPlayerRecordLootPackState?)(new PlayerRecordLootPackState.FbPlayerRecordLootPackState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            /// <summary>
            /// A missing vector reads as length 0, so loops over it do nothing.
            /// </summary>
            public int ItemStatesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static Offset<FbPlayerRecordLootPackDB> CreateFbPlayerRecordLootPackDB(FlatBufferBuilder builder,
                IFlatBufferContext context,
                VectorOffset itemStatesOffset = default(VectorOffset)) {
                builder.StartTable(1);
                FbPlayerRecordLootPackDB.AddItemStates(builder, itemStatesOffset);
                return FbPlayerRecordLootPackDB.EndFbPlayerRecordLootPackDB(builder);
            }

            public static void StartFbPlayerRecordLootPackDB(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddItemStates(FlatBufferBuilder builder, VectorOffset itemStatesOffset) { builder.AddOffset(0, itemStatesOffset.Value, 0); }
            /// <summary>
            /// The builder fills the buffer back to front, so offsets are added from last to first
            /// to keep the stored order equal to the order in data.
            /// </summary>
            public static VectorOffset CreateItemStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerRecordLootPackState.FbPlayerRecordLootPackState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateItemStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<PlayerRecordLootPackState.FbPlayerRecordLootPackState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartItemStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbPlayerRecordLootPackDB> EndFbPlayerRecordLootPackDB(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbPlayerRecordLootPackDB>(o);
            }
            public PlayerRecordLootPackDB UnPack() {
                var _o = new PlayerRecordLootPackDB();
                return this.UnPackTo(_o);
            }
            public PlayerRecordLootPackDB UnPackTo(PlayerRecordLootPackDB _o) {
                // The cache is emptied together with replacing itemStates, so it holds nothing
                // from the earlier list.
                _o.itemStatesCache.Clear();
                _o.itemStates = new List<PlayerRecordLootPackState>();
                // Order is preserved, and an element that reads as absent becomes a null list
                // entry.
                for (var _j = 0; _j < this.ItemStatesLength; ++_j) { _o.itemStates.Add(this.ItemStates(_j).HasValue ? this.ItemStates(_j).Value.UnPack() : null); }
                return _o;
            }
            public static Offset<FbPlayerRecordLootPackDB> Pack(FlatBufferBuilder builder, PlayerRecordLootPackDB _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<FbPlayerRecordLootPackDB>);
                var _itemStates = default(VectorOffset);
                // A null list leaves the vector out entirely; unpacking that buffer later yields
                // an empty list, not null.
                if (_o.itemStates != null) {
                    var __itemStates = new Offset<PlayerRecordLootPackState.FbPlayerRecordLootPackState>[_o.itemStates.Count];
                    // Every state is packed, including its string, before the vector is started,
                    // because the builder cannot create nested objects while a vector is open.
                    for (var _j = 0; _j < __itemStates.Length; ++_j) { __itemStates[_j] = PlayerRecordLootPackState.FbPlayerRecordLootPackState.Pack(builder, _o.itemStates[_j], context); }
                    _itemStates = CreateItemStatesVector(builder, context, __itemStates);
                }
                return CreateFbPlayerRecordLootPackDB(
                    builder,
                    context,
                    _itemStates);
            }
        }
        
	}

}
