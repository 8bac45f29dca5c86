/*
 * Stores item states that hold only an entity handle and an item data id, plus a collection of
 * such states, and pairs each with a nested FlatBuffers table view. Pack writes an object into a
 * FlatBufferBuilder and returns a table offset, GetRootAs wraps a finished buffer, and UnPack or
 * UnPackTo rebuild plain objects from it. The collection's Pack calls the state's Pack once per
 * entry and gathers the offsets into a vector. Its UnPackTo calls the state's UnPack once per
 * vector element, so the two types round-trip together. PlainItemDB.Setup finds a state by entity
 * handle and passes the item data id on to it.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
	public class PlainItemState : BaseItemState<PlainItemState>, BaseItemState<PlainItemState>.IReadonly
	{
		/// <summary>
		/// Only the base fields are set, because this state adds no data of its own.
		/// </summary>
		public void Setup(string itemDataId)
		{
			SetupBase(itemDataId);
		}

		/// <summary>
		/// This is a read-only view over a table inside a ByteBuffer. Each getter reads straight
		/// from the buffer instead of copying, so the buffer must stay unchanged while the view is
		/// in use.
		/// </summary>
		public struct FbPlainItemState : FlatBuffers.IFlatbufferObject
		{
			private FlatBuffers.Table __p;
			public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static PlainItemState.FbPlainItemState GetRootAsFbPlainItemState(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbPlainItemState(_bb, new PlainItemState.FbPlainItemState()); }
			/// <summary>
			/// The first int at the buffer position is the root offset, relative to that position.
			/// Adding the two gives the table start: position 0 with a stored value of 12 puts the
			/// table at byte 12.
			/// </summary>
			public static PlainItemState.FbPlainItemState GetRootAsFbPlainItemState(FlatBuffers.ByteBuffer _bb, PlainItemState.FbPlainItemState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
			public PlainItemState.FbPlainItemState __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// Vtable offset 4 is field slot 0 and offset 6 is slot 1, matching the slots that
			/// AddEntityHandle and AddItemDataId use. __offset returns 0 when the field was never
			/// written, and that becomes null here.
			/// </summary>
			public EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			public string ItemDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			public ArraySegment<byte>? GetItemDataIdBytes() { return __p.__vector_as_arraysegment(6); }
			public byte[] GetItemDataIdArray() { return __p.__vector_as_array<byte>(6); }
			/// <summary>
			/// Strings have to be created before StartTable, because the builder rejects a new
			/// string while a table is open. That is why Pack builds the string first and passes
			/// only its offset in.
			/// </summary>
			public static FlatBuffers.Offset<PlainItemState.FbPlainItemState> CreateFbPlainItemState(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
				EntityHandle entityHandle = default(EntityHandle),
				FlatBuffers.StringOffset itemDataIdOffset = default(FlatBuffers.StringOffset))
			{
				builder.StartTable(2);
				FbPlainItemState.AddItemDataId(builder, itemDataIdOffset);
				// AddStruct stores the struct inline and expects it at the builder's current
				// position. So the entity handle is packed here, inside the open table, and not
				// ahead of time.
				FbPlainItemState.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
				return FbPlainItemState.EndFbPlainItemState(builder);
			}

			public static void StartFbPlainItemState(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
			public static void AddEntityHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
			/// <summary>
			/// A default StringOffset has the value 0, the same as the default given here. A null
			/// id therefore leaves the field out, and ItemDataId later reads back as null.
			/// </summary>
			public static void AddItemDataId(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset itemDataIdOffset) { builder.AddOffset(1, itemDataIdOffset.Value, 0); }
			public static FlatBuffers.Offset<PlainItemState.FbPlainItemState> EndFbPlainItemState(FlatBuffers.FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new FlatBuffers.Offset<PlainItemState.FbPlainItemState>(o);
			}
			public PlainItemState UnPack()
			{
				var _o = new PlainItemState();
				return this.UnPackTo(_o);
			}
			/// <summary>
			/// Fills an existing object instead of allocating one. A missing entity handle becomes
			/// a newly constructed EntityHandle rather than null.
			/// </summary>
			public PlainItemState UnPackTo(PlainItemState _o)
			{
				_o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
				_o.itemDataId = this.ItemDataId;
				return _o;
			}
			public static FlatBuffers.Offset<PlainItemState.FbPlainItemState> Pack(FlatBuffers.FlatBufferBuilder builder, PlainItemState _o, IFlatBufferContext context)
			{
				// A null state returns a default offset with the value 0.
				if (_o == null) return default(FlatBuffers.Offset<PlainItemState.FbPlainItemState>);
				var _itemDataId = _o.itemDataId == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.itemDataId);
				return CreateFbPlainItemState(
					builder, context, 
					_o.entityHandle,
					_itemDataId);
			}
		}	
	}


	public class PlainItemDB : BaseItemDB<PlainItemState>, BaseItemDB<PlainItemState>.IReadonly
	{
		public override Type GetItemDataType()
		{
			return typeof(PlainItemData);
		}

		public void Setup(EntityHandle entHandle, string itemDataId)
		{
			// The result of FindItem is null-checked, so a handle it does not find is skipped
			// without an error.
			FindItem(entHandle, true)?.Setup(itemDataId);
		}

		public struct FbPlainItemDB : FlatBuffers.IFlatbufferObject
		{
			private FlatBuffers.Table __p;
			public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static PlainItemDB.FbPlainItemDB GetRootAsFbPlainItemDB(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbPlainItemDB(_bb, new PlainItemDB.FbPlainItemDB()); }
			public static PlainItemDB.FbPlainItemDB GetRootAsFbPlainItemDB(FlatBuffers.ByteBuffer _bb, PlainItemDB.FbPlainItemDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
			public PlainItemDB.FbPlainItemDB __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// Vector elements are 4-byte offsets: element j sits at the vector start plus j*4, and
			/// __indirect follows that offset to the element's table. j is not range-checked here,
			/// so callers must keep it below ItemStatesLength.
			/// </summary>
			public PlainItemState.FbPlainItemState? ItemStates(int j) { int o = __p.__offset(4); return o != 0 ? (PlainItemState.FbPlainItemState?)(new PlainItemState.FbPlainItemState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
			public int ItemStatesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
			public static FlatBuffers.Offset<PlainItemDB.FbPlainItemDB> CreateFbPlainItemDB(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
				FlatBuffers.VectorOffset itemStatesOffset = default(FlatBuffers.VectorOffset))
			{
				builder.StartTable(1);
				FbPlainItemDB.AddItemStates(builder, itemStatesOffset);
				return FbPlainItemDB.EndFbPlainItemDB(builder);
			}

			public static void StartFbPlainItemDB(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(1); }
			public static void AddItemStates(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset itemStatesOffset) { builder.AddOffset(0, itemStatesOffset.Value, 0); }
			/// <summary>
			/// The builder writes back to front, so offsets are added from the last element down
			/// and element 0 ends up first. Each element takes 4 bytes with 4-byte alignment.
			/// </summary>
			public static FlatBuffers.VectorOffset CreateItemStatesVector(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<PlainItemState.FbPlainItemState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			/// <summary>
			/// Copies the whole offset array in one call instead of looping over it.
			/// </summary>
			public static FlatBuffers.VectorOffset CreateItemStatesVectorBlock(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context, FlatBuffers.Offset<PlainItemState.FbPlainItemState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartItemStatesVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static FlatBuffers.Offset<PlainItemDB.FbPlainItemDB> EndFbPlainItemDB(FlatBuffers.FlatBufferBuilder builder)
			{
				int o = builder.EndTable();
				return new FlatBuffers.Offset<PlainItemDB.FbPlainItemDB>(o);
			}
			public PlainItemDB UnPack()
			{
				var _o = new PlainItemDB();
				return this.UnPackTo(_o);
			}
			public PlainItemDB UnPackTo(PlainItemDB _o)
			{
				// The cache is cleared before the list is replaced, so it cannot return states
				// from the old list. An element whose table is absent becomes a null entry, which
				// keeps indexes aligned with the buffer.
				_o.itemStatesCache.Clear();
				_o.itemStates = new List<PlainItemState>();
				for (var _j = 0; _j < this.ItemStatesLength; ++_j) { _o.itemStates.Add(this.ItemStates(_j).HasValue ? this.ItemStates(_j).Value.UnPack() : null); }
				return _o;
			}
			public static FlatBuffers.Offset<PlainItemDB.FbPlainItemDB> Pack(FlatBuffers.FlatBufferBuilder builder, PlainItemDB _o, IFlatBufferContext context)
			{
				if (_o == null) return default(FlatBuffers.Offset<PlainItemDB.FbPlainItemDB>);
				var _itemStates = default(FlatBuffers.VectorOffset);
				// With a null list the vector offset stays at 0 and AddItemStates writes no field.
				// Reading that back gives ItemStatesLength 0 and an empty list, not null.
				if (_o.itemStates != null)
				{
					var __itemStates = new FlatBuffers.Offset<PlainItemState.FbPlainItemState>[_o.itemStates.Count];
					// Every element table is finished before CreateItemStatesVector opens the
					// vector, because the builder cannot build tables while a vector is open.
					for (var _j = 0; _j < __itemStates.Length; ++_j) { __itemStates[_j] = PlainItemState.FbPlainItemState.Pack(builder, _o.itemStates[_j], context); }
					_itemStates = FbPlainItemDB.CreateItemStatesVector(builder, context, __itemStates);
				}
				return CreateFbPlainItemDB(
					builder, context, 
					_itemStates);
			}
		}	
	}
}
