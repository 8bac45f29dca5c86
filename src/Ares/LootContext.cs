/*
 * Holds one piece of loot's state (owner and exclusive-unit handles, an item data id, pickup flags
 * and an optional equipment state) and converts it to and from a FlatBuffers table. Writing goes
 * through FbLootContext.Pack, which builds the string and nested tables before CreateFbLootContext
 * opens the table. Reading goes through UnPack or UnPackTo, which rebuild a LootContext from the
 * buffer. CopyTo and GetVerifyHash walk the same fields, and the equipment state is guarded by
 * itemEquipmentStateHasValue, which SetItemEquipmentState sets and ClearItemEquipmentState resets.
 */
using FlatBuffers;
using System;

namespace LansaLix.Ares {
	public class LootContext : IVerifyHash, ICopyTo<LootContext>, LootContext.IReadonly
	{
		/// <summary>
		/// Reads fields straight from a ByteBuffer through the table accessor __p, and holds the
		/// static builder helpers used to write the same table layout.
		/// </summary>
		public struct FbLootContext : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			/// <summary>
			/// Refers to the FlatBuffers 1.12.0 version constant, so the code fails to compile
			/// against a runtime library that lacks it.
			/// </summary>
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbLootContext GetRootAsFbLootContext(ByteBuffer _bb) { return GetRootAsFbLootContext(_bb, new FbLootContext()); }
			/// <summary>
			/// The buffer's first int at Position is the offset from that position to the root
			/// table, so the table starts at that value plus Position.
			/// </summary>
			public static FbLootContext GetRootAsFbLootContext(ByteBuffer _bb, FbLootContext obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbLootContext __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// Each field's vtable slot is 4 plus twice its index, so slot 4 is field 0. Entity
			/// handles are structs stored inline in the table, so the position is used without
			/// __indirect, and an absent handle reads as null.
			/// </summary>
			public EntityHandle.FbEntityHandle? OwnerEntHandle { get { int o = __p.__offset(4); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			/// <summary>
			/// An absent string reads as null, not as an empty string.
			/// </summary>
			public string ItemDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			public ArraySegment<byte>? GetItemDataIdBytes() { return __p.__vector_as_arraysegment(6); }
			public byte[] GetItemDataIdArray() { return __p.__vector_as_array<byte>(6); }
			public EntityHandle.FbEntityHandle? ExclusiveForUnitEntHandle { get { int o = __p.__offset(8); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
			/// <summary>
			/// FlatBuffers leaves out a bool equal to its default, so an absent slot reads back as
			/// false, the same value the builder skipped.
			/// </summary>
			public bool WillNotifyAsDraftOnPickup { get { int o = __p.__offset(10); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
			public bool IgnorePlayerRecordFilter { get { int o = __p.__offset(12); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
			public bool WasPreviouslyEquipped { get { int o = __p.__offset(14); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
			/// <summary>
			/// Nested tables are stored as an offset to another table, so __indirect follows that
			/// offset before the reader is assigned.
			/// </summary>
			public EquipmentRolls.FbEquipmentRolls? ItemEquipmentRolls { get { int o = __p.__offset(16); return o != 0 ? (EquipmentRolls.FbEquipmentRolls?)(new EquipmentRolls.FbEquipmentRolls()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
			public StatEntryListState.FbStatEntryListState? ItemEquipmentStatEntries { get { int o = __p.__offset(18); return o != 0 ? (StatEntryListState.FbStatEntryListState?)(new StatEntryListState.FbStatEntryListState()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
			public EquipmentDynamicStats.FbEquipmentDynamicStats? ItemEquipmentDynamicStats { get { int o = __p.__offset(20); return o != 0 ? (EquipmentDynamicStats.FbEquipmentDynamicStats?)(new EquipmentDynamicStats.FbEquipmentDynamicStats()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
			public StatusEffectEntryListState.FbStatusEffectEntryListState? ItemEquipmentStatusEffectEntries { get { int o = __p.__offset(22); return o != 0 ? (StatusEffectEntryListState.FbStatusEffectEntryListState?)(new StatusEffectEntryListState.FbStatusEffectEntryListState()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }
			public bool ItemEquipmentStateHasValue { get { int o = __p.__offset(24); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

			/// <summary>
			/// Writes the whole table in one call, but only after the string and nested-table
			/// offsets passed in have been built, because FlatBuffers cannot start another object
			/// while a table is open.
			/// </summary>
			public static Offset<LootContext.FbLootContext> CreateFbLootContext(FlatBufferBuilder builder, IFlatBufferContext context,
					EntityHandle ownerEntHandle = default(EntityHandle), StringOffset itemDataIdOffset = default(StringOffset), EntityHandle exclusiveForUnitEntHandle = default(EntityHandle), bool willNotifyAsDraftOnPickup = false, bool ignorePlayerRecordFilter = false, bool wasPreviouslyEquipped = false, Offset<EquipmentRolls.FbEquipmentRolls> itemEquipmentRollsOffset = default(Offset<EquipmentRolls.FbEquipmentRolls>), Offset<StatEntryListState.FbStatEntryListState> itemEquipmentStatEntriesOffset = default(Offset<StatEntryListState.FbStatEntryListState>), Offset<EquipmentDynamicStats.FbEquipmentDynamicStats> itemEquipmentDynamicStatsOffset = default(Offset<EquipmentDynamicStats.FbEquipmentDynamicStats>), Offset<StatusEffectEntryListState.FbStatusEffectEntryListState> itemEquipmentStatusEffectEntriesOffset = default(Offset<StatusEffectEntryListState.FbStatusEffectEntryListState>), bool itemEquipmentStateHasValue = false) {
				// The table has 11 slots, for field indexes 0 through 10 used by the Add helpers
				// below.
				builder.StartTable(11);
				// Offsets and structs go in before the one-byte bools, which keeps alignment
				// padding small; each field's slot index, not the call order, decides where a
				// reader finds it.
				LootContext.FbLootContext.AddItemEquipmentStatusEffectEntries(builder, itemEquipmentStatusEffectEntriesOffset);
				LootContext.FbLootContext.AddItemEquipmentDynamicStats(builder, itemEquipmentDynamicStatsOffset);
				LootContext.FbLootContext.AddItemEquipmentStatEntries(builder, itemEquipmentStatEntriesOffset);
				LootContext.FbLootContext.AddItemEquipmentRolls(builder, itemEquipmentRollsOffset);
				// AddStruct expects the struct to be written just before it inside the open table,
				// so each handle is packed right here rather than ahead of StartTable like the
				// nested tables.
				LootContext.FbLootContext.AddExclusiveForUnitEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, exclusiveForUnitEntHandle, context));
				LootContext.FbLootContext.AddItemDataId(builder, itemDataIdOffset);
				LootContext.FbLootContext.AddOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerEntHandle, context));
				LootContext.FbLootContext.AddItemEquipmentStateHasValue(builder, itemEquipmentStateHasValue);
				LootContext.FbLootContext.AddWasPreviouslyEquipped(builder, wasPreviouslyEquipped);
				LootContext.FbLootContext.AddIgnorePlayerRecordFilter(builder, ignorePlayerRecordFilter);
				LootContext.FbLootContext.AddWillNotifyAsDraftOnPickup(builder, willNotifyAsDraftOnPickup);
				return LootContext.FbLootContext.EndFbLootContext(builder);
			}

			public static void StartFbLootContext(FlatBufferBuilder builder) { builder.StartTable(11); }
			public static void AddOwnerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerEntHandleOffset) { builder.AddStruct(0, ownerEntHandleOffset.Value, 0); }
			/// <summary>
			/// A zero offset equals the default, so a missing string or nested table leaves its
			/// slot empty.
			/// </summary>
			public static void AddItemDataId(FlatBufferBuilder builder, StringOffset itemDataIdOffset) { builder.AddOffset(1, itemDataIdOffset.Value, 0); }
			public static void AddExclusiveForUnitEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> exclusiveForUnitEntHandleOffset) { builder.AddStruct(2, exclusiveForUnitEntHandleOffset.Value, 0); }
			public static void AddWillNotifyAsDraftOnPickup(FlatBufferBuilder builder, bool willNotifyAsDraftOnPickup) { builder.AddBool(3, willNotifyAsDraftOnPickup, default(bool)); }
			public static void AddIgnorePlayerRecordFilter(FlatBufferBuilder builder, bool ignorePlayerRecordFilter) { builder.AddBool(4, ignorePlayerRecordFilter, default(bool)); }
			public static void AddWasPreviouslyEquipped(FlatBufferBuilder builder, bool wasPreviouslyEquipped) { builder.AddBool(5, wasPreviouslyEquipped, default(bool)); }
			public static void AddItemEquipmentRolls(FlatBufferBuilder builder, Offset<EquipmentRolls.FbEquipmentRolls> itemEquipmentRollsOffset) { builder.AddOffset(6, itemEquipmentRollsOffset.Value, 0); }
			public static void AddItemEquipmentStatEntries(FlatBufferBuilder builder, Offset<StatEntryListState.FbStatEntryListState> itemEquipmentStatEntriesOffset) { builder.AddOffset(7, itemEquipmentStatEntriesOffset.Value, 0); }
			public static void AddItemEquipmentDynamicStats(FlatBufferBuilder builder, Offset<EquipmentDynamicStats.FbEquipmentDynamicStats> itemEquipmentDynamicStatsOffset) { builder.AddOffset(8, itemEquipmentDynamicStatsOffset.Value, 0); }
			public static void AddItemEquipmentStatusEffectEntries(FlatBufferBuilder builder, Offset<StatusEffectEntryListState.FbStatusEffectEntryListState> itemEquipmentStatusEffectEntriesOffset) { builder.AddOffset(9, itemEquipmentStatusEffectEntriesOffset.Value, 0); }
			public static void AddItemEquipmentStateHasValue(FlatBufferBuilder builder, bool itemEquipmentStateHasValue) { builder.AddBool(10, itemEquipmentStateHasValue, default(bool)); }
			/// <summary>
			/// Closes the table opened by StartTable and returns its offset for use as a root or
			/// inside a parent table.
			/// </summary>
			public static Offset<LootContext.FbLootContext> EndFbLootContext(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<LootContext.FbLootContext>(o);
			}
			public LootContext UnPack() {
				var _o = new LootContext();
				return this.UnPackTo(_o);
			}
			/// <summary>
			/// Overwrites every field of _o, so an existing object can be reused as the target. An
			/// absent handle becomes a default-constructed EntityHandle.
			/// </summary>
			public LootContext UnPackTo(LootContext _o) {
				_o.ownerEntHandle = this.OwnerEntHandle.HasValue ? this.OwnerEntHandle.Value.UnPack() : new EntityHandle();
				_o.itemDataId = this.ItemDataId;
				_o.exclusiveForUnitEntHandle = this.ExclusiveForUnitEntHandle.HasValue ? this.ExclusiveForUnitEntHandle.Value.UnPack() : new EntityHandle();
				_o.willNotifyAsDraftOnPickup = this.WillNotifyAsDraftOnPickup;
				_o.ignorePlayerRecordFilter = this.IgnorePlayerRecordFilter;
				_o.wasPreviouslyEquipped = this.WasPreviouslyEquipped;
				// Absent nested tables unpack to new empty objects, so the fields stay non-null.
				// CopyTo and SetItemEquipmentState dereference these fields.
				_o.itemEquipmentRolls = this.ItemEquipmentRolls.HasValue ? this.ItemEquipmentRolls.Value.UnPack() : new EquipmentRolls();
				_o.itemEquipmentStatEntries = this.ItemEquipmentStatEntries.HasValue ? this.ItemEquipmentStatEntries.Value.UnPack() : new StatEntryListState();
				_o.itemEquipmentDynamicStats = this.ItemEquipmentDynamicStats.HasValue ? this.ItemEquipmentDynamicStats.Value.UnPack() : new EquipmentDynamicStats();
				_o.itemEquipmentStatusEffectEntries = this.ItemEquipmentStatusEffectEntries.HasValue ? this.ItemEquipmentStatusEffectEntries.Value.UnPack() : new StatusEffectEntryListState();
				_o.itemEquipmentStateHasValue = this.ItemEquipmentStateHasValue;
				return _o;
			}
			/// <summary>
			/// A null source returns the zero offset, which a parent table treats as an absent
			/// field.
			/// </summary>
			public static Offset<LootContext.FbLootContext> Pack(FlatBufferBuilder builder, LootContext _o, IFlatBufferContext context) {
				if (_o == null) return default(Offset<LootContext.FbLootContext>);
				// A null id writes no string, so UnPack gives back null rather than the field
				// initializer's empty string.
				var _itemDataId = _o.itemDataId == null ? default(StringOffset) : builder.CreateString(_o.itemDataId);
				// Nested objects are packed even when itemEquipmentStateHasValue is false, so data
				// left behind after ClearItemEquipmentState still goes into the buffer.
				var _itemEquipmentRolls = _o.itemEquipmentRolls == null ? default(Offset<EquipmentRolls.FbEquipmentRolls>) : EquipmentRolls.FbEquipmentRolls.Pack(builder, _o.itemEquipmentRolls, context);
				var _itemEquipmentStatEntries = _o.itemEquipmentStatEntries == null ? default(Offset<StatEntryListState.FbStatEntryListState>) : StatEntryListState.FbStatEntryListState.Pack(builder, _o.itemEquipmentStatEntries, context);
				var _itemEquipmentDynamicStats = _o.itemEquipmentDynamicStats == null ? default(Offset<EquipmentDynamicStats.FbEquipmentDynamicStats>) : EquipmentDynamicStats.FbEquipmentDynamicStats.Pack(builder, _o.itemEquipmentDynamicStats, context);
				var _itemEquipmentStatusEffectEntries = _o.itemEquipmentStatusEffectEntries == null ? default(Offset<StatusEffectEntryListState.FbStatusEffectEntryListState>) : StatusEffectEntryListState.FbStatusEffectEntryListState.Pack(builder, _o.itemEquipmentStatusEffectEntries, context);
				return CreateFbLootContext(
					builder,
					context,
					_o.ownerEntHandle,
					_itemDataId,
					_o.exclusiveForUnitEntHandle,
					_o.willNotifyAsDraftOnPickup,
					_o.ignorePlayerRecordFilter,
					_o.wasPreviouslyEquipped,
					_itemEquipmentRolls,
					_itemEquipmentStatEntries,
					_itemEquipmentDynamicStats,
					_itemEquipmentStatusEffectEntries,
					_o.itemEquipmentStateHasValue);
			}
		}

		/// <summary>
		/// These flags are copied, hashed and packed like the other fields. Absent from a buffer,
		/// each reads back as false.
		/// </summary>
		public bool willNotifyAsDraftOnPickup;
		public bool ignorePlayerRecordFilter;
		public bool wasPreviouslyEquipped;

		/// <summary>
		/// Marks whether the four equipment objects hold a value that counts; only
		/// TryGetItemEquipmentState reads it, and the objects themselves are never cleared.
		/// </summary>
		public bool itemEquipmentStateHasValue;

		/// <summary>
		/// Handles, flags and the id string are assigned directly. The four equipment objects are
		/// copied into copyTo's own instances, so no nested object is shared, but copyTo's
		/// equipment fields must not be null.
		/// </summary>
		public LootContext CopyTo(LootContext copyTo)
		{
			copyTo.ownerEntHandle = ownerEntHandle;
			copyTo.exclusiveForUnitEntHandle = exclusiveForUnitEntHandle;
			copyTo.willNotifyAsDraftOnPickup = willNotifyAsDraftOnPickup;
			copyTo.ignorePlayerRecordFilter = ignorePlayerRecordFilter;
			copyTo.wasPreviouslyEquipped = wasPreviouslyEquipped;
			copyTo.itemDataId = itemDataId;
			itemEquipmentRolls.CopyTo(copyTo.itemEquipmentRolls);
			itemEquipmentStatEntries.CopyTo(copyTo.itemEquipmentStatEntries);
			itemEquipmentDynamicStats.CopyTo(copyTo.itemEquipmentDynamicStats);
			itemEquipmentStatusEffectEntries.CopyTo(copyTo.itemEquipmentStatusEffectEntries);
			copyTo.itemEquipmentStateHasValue = itemEquipmentStateHasValue;
			return copyTo;
		}

		/// <summary>
		/// The result depends on the order of the Advance calls and on the form each value is
		/// passed in, so reordering them or changing a bool to its 1/0 form could change the hash.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance(ownerEntHandle);
			hash.Advance(exclusiveForUnitEntHandle);
			hash.Advance(willNotifyAsDraftOnPickup);
			// These two flags go in as 1 or 0, while willNotifyAsDraftOnPickup and
			// itemEquipmentStateHasValue go in as bools.
			hash.Advance(ignorePlayerRecordFilter ? 1 : 0);
			hash.Advance(wasPreviouslyEquipped ? 1 : 0);
			hash.Advance(itemDataId);
			// Equipment state is hashed whether or not itemEquipmentStateHasValue is set, so two
			// contexts with the flag off can still hash differently.
			hash.Advance(itemEquipmentRolls);
			hash.Advance(itemEquipmentStatEntries);
			hash.Advance(itemEquipmentDynamicStats);
			hash.Advance(itemEquipmentStatusEffectEntries);
			hash.Advance(itemEquipmentStateHasValue);
			return hash.hash;
		}

		/// <summary>
		/// Private, so outside this class it changes only through SetOwnerEntityHandle, CopyTo and
		/// UnPackTo.
		/// </summary>
		private EntityHandle ownerEntHandle = EntityHandle.InvalidEntity;
		public EntityHandle exclusiveForUnitEntHandle = EntityHandle.InvalidEntity;
		public string itemDataId = "";
		/// <summary>
		/// The equipment objects are created here and then only filled in place by CopyTo and
		/// SetItemEquipmentState, so they are non-null unless a caller assigns null to these public
		/// fields.
		/// </summary>
		public EquipmentRolls itemEquipmentRolls = new EquipmentRolls();
		public StatEntryListState itemEquipmentStatEntries = new StatEntryListState();
		public EquipmentDynamicStats itemEquipmentDynamicStats = new EquipmentDynamicStats();
		public StatusEffectEntryListState itemEquipmentStatusEffectEntries = new StatusEffectEntryListState();

		/// <summary>
		/// A read-only view that LootContext implements. It has no setters, and its equipment
		/// getter hands out copies.
		/// </summary>
		public interface IReadonly
		{
			EntityHandle GetOwnerEntityHandle();
			EntityHandle GetExclusiveForUnitEntHandle();
			bool GetWillNotifyAsDraftOnPickup();
			bool GetIgnorePlayerRecordFilter();
			bool GetWasPreviouslyEquipped();
			string GetItemDataId();
			bool TryGetItemEquipmentState(out EquipmentRolls outItemEquipmentRolls, out StatEntryListState outItemStatEntries, out EquipmentDynamicStats outItemEquipmentDynamicStats, out StatusEffectEntryListState outItemStatusEffectEntries);
		}

		public EntityHandle GetOwnerEntityHandle()
		{
			return ownerEntHandle;
		}

		public void SetOwnerEntityHandle(EntityHandle setEntHandle)
		{
			ownerEntHandle = setEntHandle;
		}

		public EntityHandle GetExclusiveForUnitEntHandle()
		{
			return exclusiveForUnitEntHandle;
		}

		public bool GetWillNotifyAsDraftOnPickup()
		{
			return willNotifyAsDraftOnPickup;
		}

		public bool GetIgnorePlayerRecordFilter()
		{
			return ignorePlayerRecordFilter;
		}

		public bool GetWasPreviouslyEquipped()
		{
			return wasPreviouslyEquipped;
		}

		public string GetItemDataId()
		{
			return itemDataId;
		}

		/// <summary>
		/// All four outputs are set on every path: null when no equipment state is present,
		/// otherwise new objects copied from the stored state, so the caller cannot change this
		/// context through them.
		/// </summary>
		public bool TryGetItemEquipmentState(out EquipmentRolls outItemEquipmentRolls, out StatEntryListState outItemEquipmentStatEntries, out EquipmentDynamicStats outItemEquipmentDynamicStats, out StatusEffectEntryListState outItemEquipmentStatusEffectEntries)
		{
			bool hasValue = false;
			outItemEquipmentRolls = null;
			outItemEquipmentStatEntries = null;
			outItemEquipmentDynamicStats = null;
			outItemEquipmentStatusEffectEntries = null;

			if (itemEquipmentStateHasValue)
			{
				outItemEquipmentRolls = new EquipmentRolls();
				itemEquipmentRolls.CopyTo(outItemEquipmentRolls);

				outItemEquipmentStatEntries = new StatEntryListState();
				itemEquipmentStatEntries.CopyTo(outItemEquipmentStatEntries);

				outItemEquipmentDynamicStats = new EquipmentDynamicStats();
				itemEquipmentDynamicStats.CopyTo(outItemEquipmentDynamicStats);

				outItemEquipmentStatusEffectEntries = new StatusEffectEntryListState();
				itemEquipmentStatusEffectEntries.CopyTo(outItemEquipmentStatusEffectEntries);
				
				hasValue = true;
			}
			
			return hasValue;
		}

		/// <summary>
		/// Copies each argument into the existing objects instead of keeping the caller's
		/// references, so later changes by the caller do not reach this context. Every argument
		/// must be non-null.
		/// </summary>
		public void SetItemEquipmentState(EquipmentRolls setItemEquipmentRolls, StatEntryListState setItemEquipmentStatEntries, EquipmentDynamicStats setItemEquipmentDynamicStats, StatusEffectEntryListState setItemEquipmentStatusEffectEntries)
		{
			setItemEquipmentRolls.CopyTo(itemEquipmentRolls);
			setItemEquipmentStatEntries.CopyTo(itemEquipmentStatEntries);
			setItemEquipmentDynamicStats.CopyTo(itemEquipmentDynamicStats);
			setItemEquipmentStatusEffectEntries.CopyTo(itemEquipmentStatusEffectEntries);
			itemEquipmentStateHasValue = true;
		}

		/// <summary>
		/// Only resets the flag. The stored equipment objects keep their contents, which CopyTo,
		/// GetVerifyHash and Pack still use, and a later SetItemEquipmentState overwrites them.
		/// </summary>
		public void ClearItemEquipmentState()
		{
			itemEquipmentStateHasValue = false;
		}
	}
}
