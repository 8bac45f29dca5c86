/*
 * Holds one owner's item draft state: a list of active drafts, each found by its draft context
 * handle, and a list of loot list discard piles, each found by its loot list data id. The nested
 * FlatBuffers struct reads this state from a buffer and writes it back, packing child objects and
 * vectors before the table that refers to them. The public Try methods find a draft with a linear
 * search and then read or change it through generic helpers; they return false when no draft
 * matches. CopyTo and GetVerifyHash both visit the owner handle, the drafts and then the discard
 * piles.
 */
using System;
using System.Collections.Generic;

using FlatBuffers;

namespace LansaLix.Ares
{
#pragma warning disable 660,661
	/// <summary>
	/// Mutable draft state; callers that should only read can be given the IReadonly view, which
	/// exposes the getters and Try-get methods but none of the setters.
	/// </summary>
	public class ItemDraftContext : IVerifyHash, ICopyTo<ItemDraftContext>, ItemDraftContext.IReadonly
	{
		/// <summary>
		/// Read-only view over a serialized table; it stores only the buffer and table position, so
		/// each accessor decodes from the buffer on every call.
		/// </summary>
		public struct FbItemDraftContext : IFlatbufferObject
		{
			private Table __p;
			public ByteBuffer ByteBuffer { get { return __p.bb; } }
			public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
			public static FbItemDraftContext GetRootAsFbItemDraftContext(ByteBuffer _bb) { return GetRootAsFbItemDraftContext(_bb, new FbItemDraftContext()); }
			/// <summary>
			/// The root table's position is the int offset stored at the buffer's current position
			/// plus that position.
			/// </summary>
			public static FbItemDraftContext GetRootAsFbItemDraftContext(ByteBuffer _bb, FbItemDraftContext obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbItemDraftContext __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			/// <summary>
			/// The handle is an inline struct in field slot 0 (vtable offset 4), so its position is
			/// the field offset plus the table position with no indirection; an absent field gives
			/// null.
			/// </summary>
			public EntityHandle.FbEntityHandle? OwnerEntHandle {
				get {
					int o = __p.__offset(4);
					if (o == 0)
						return null;
					 return new EntityHandle.FbEntityHandle().__assign (o + __p.bb_pos, __p.bb);
				}
			}
			/// <summary>
			/// The vector holds 4-byte offsets, so element j sits at vector start plus j * 4 and
			/// __indirect follows it to the child table; j is not range-checked, so callers keep it
			/// below ActiveItemDraftsLength.
			/// </summary>
			public ActiveItemDraft.FbActiveItemDraft? ActiveItemDrafts(int j) {
				int o = __p.__offset(6);
				if (o == 0) {
					return null;
				};
					 return new ActiveItemDraft.FbActiveItemDraft().__assign (__p.__indirect(__p.__vector(o) + j * 4), __p.bb);
			}
			/// <summary>
			/// Returns 0 when the field is absent, so loops bounded by this length run zero times
			/// instead of failing.
			/// </summary>
			public int ActiveItemDraftsLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
			public LootListDraftDiscardPile.FbLootListDraftDiscardPile? LootListDiscardPiles(int j) {
				int o = __p.__offset(8);
				if (o == 0) {
					return null;
				};
					 return new LootListDraftDiscardPile.FbLootListDraftDiscardPile().__assign (__p.__indirect(__p.__vector(o) + j * 4), __p.bb);
			}
			public int LootListDiscardPilesLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }

			/// <summary>
			/// Vector offsets must already exist, because a vector cannot be built while a table is
			/// open; the owner struct, by contrast, is written inline here, inside the open table.
			/// </summary>
			public static Offset<ItemDraftContext.FbItemDraftContext> CreateFbItemDraftContext(FlatBufferBuilder builder,
					IFlatBufferContext context,
					EntityHandle ownerEntHandle = default(EntityHandle),
					VectorOffset activeItemDraftsOffset = default(VectorOffset),
					VectorOffset lootListDiscardPilesOffset = default(VectorOffset)) {
				// Three field slots: owner handle (0), active drafts (1), discard piles (2).
				builder.StartTable(3);
				// A default VectorOffset has value 0, which equals the default passed to
				// AddOffset, so an unbuilt vector leaves its field out of the table.
				ItemDraftContext.FbItemDraftContext.AddLootListDiscardPiles(builder, lootListDiscardPilesOffset);
				ItemDraftContext.FbItemDraftContext.AddActiveItemDrafts(builder, activeItemDraftsOffset);
				ItemDraftContext.FbItemDraftContext.AddOwnerEntHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerEntHandle, context));
				return ItemDraftContext.FbItemDraftContext.EndFbItemDraftContext(builder);
			}

			public static void StartFbItemDraftContext(FlatBufferBuilder builder) { builder.StartTable(3); }
			/// <summary>
			/// Slot 0 with default 0: structs are stored inline in the table, not reached through
			/// an offset.
			/// </summary>
			public static void AddOwnerEntHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerEntHandleOffset) { builder.AddStruct(0, ownerEntHandleOffset.Value, 0); }
			public static void AddActiveItemDrafts(FlatBufferBuilder builder, VectorOffset activeItemDraftsOffset) { builder.AddOffset(1, activeItemDraftsOffset.Value, 0); }
			/// <summary>
			/// The builder writes back to front, so elements are added from last to first; for [a,
			/// b, c] it adds c, b, a and a reader sees a, b, c.
			/// </summary>
			public static VectorOffset CreateActiveItemDraftsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveItemDraft.FbActiveItemDraft>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			/// <summary>
			/// Adds the whole offset array in one call instead of one element at a time.
			/// </summary>
			public static VectorOffset CreateActiveItemDraftsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<ActiveItemDraft.FbActiveItemDraft>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartActiveItemDraftsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddLootListDiscardPiles(FlatBufferBuilder builder, VectorOffset lootListDiscardPilesOffset) { builder.AddOffset(2, lootListDiscardPilesOffset.Value, 0); }
			public static VectorOffset CreateLootListDiscardPilesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LootListDraftDiscardPile.FbLootListDraftDiscardPile>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateLootListDiscardPilesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LootListDraftDiscardPile.FbLootListDraftDiscardPile>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartLootListDiscardPilesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static Offset<ItemDraftContext.FbItemDraftContext> EndFbItemDraftContext(FlatBufferBuilder builder) {
				int o = builder.EndTable();
				return new Offset<ItemDraftContext.FbItemDraftContext>(o);
			}
			public ItemDraftContext UnPack() {
				var _o = new ItemDraftContext();
				this.UnPackTo(_o);
				return _o;
			}
			/// <summary>
			/// Fills an existing instance; both lists are replaced with new ones, so anything _o
			/// held before is dropped and an absent vector yields an empty list, not null.
			/// </summary>
			public ItemDraftContext UnPackTo(ItemDraftContext _o) {
				// An absent owner field unpacks as the default EntityHandle.
				_o.ownerEntHandle = this.OwnerEntHandle.HasValue ? this.OwnerEntHandle.Value.UnPack() : default(EntityHandle);
				_o.activeItemDrafts = new List<ActiveItemDraft>();
				for (var _j = 0; _j < this.ActiveItemDraftsLength; ++_j) {_o.activeItemDrafts.Add((this.ActiveItemDrafts(_j).HasValue ? this.ActiveItemDrafts(_j).Value.UnPack() : null));}
				_o.lootListDiscardPiles = new List<LootListDraftDiscardPile>();
				for (var _j = 0; _j < this.LootListDiscardPilesLength; ++_j) {_o.lootListDiscardPiles.Add((this.LootListDiscardPiles(_j).HasValue ? this.LootListDiscardPiles(_j).Value.UnPack() : null));}

				return _o;
			}
			/// <summary>
			/// A null object packs as a default (zero) offset. Each child draft and pile is packed
			/// first, then its offset vector, and only then the table, since FlatBuffers cannot
			/// nest the building of objects.
			/// </summary>
			public static Offset<FbItemDraftContext> Pack(FlatBufferBuilder builder, ItemDraftContext _o, IFlatBufferContext context) {
				if (_o == null)
					return default(Offset<FbItemDraftContext>);
				VectorOffset _act_item_drafts = default(VectorOffset);
				// A null list leaves the vector offset at default, so the field is left out;
				// reading it back gives an empty list.
				if (_o.activeItemDrafts != null) {
					var __act_item_drafts = new Offset<ActiveItemDraft.FbActiveItemDraft>[_o.activeItemDrafts.Count];
					for (var _j = 0; _j < __act_item_drafts.Length; ++_j) { __act_item_drafts[_j] = ActiveItemDraft.FbActiveItemDraft.Pack(builder, _o.activeItemDrafts[_j], context); }
					_act_item_drafts = CreateActiveItemDraftsVector(builder, context, __act_item_drafts);
				}
				VectorOffset _loot_list_discard_piles = default(VectorOffset);
				if (_o.lootListDiscardPiles != null) {
					var __loot_list_discard_piles = new Offset<LootListDraftDiscardPile.FbLootListDraftDiscardPile>[_o.lootListDiscardPiles.Count];
					for (var _j = 0; _j < __loot_list_discard_piles.Length; ++_j) { __loot_list_discard_piles[_j] = LootListDraftDiscardPile.FbLootListDraftDiscardPile.Pack(builder, _o.lootListDiscardPiles[_j], context); }
					_loot_list_discard_piles = CreateLootListDiscardPilesVector(builder, context, __loot_list_discard_piles);
				}
				return CreateFbItemDraftContext(
					builder, context,
					_o.ownerEntHandle,
					_act_item_drafts,
					_loot_list_discard_piles);
			}
		}

		public ItemDraftContext()
		{
		}

		/// <summary>
		/// Draft context handles in activeItemDrafts are kept unique by AddActiveItemDraft; lookups
		/// return the first match.
		/// </summary>
		EntityHandle ownerEntHandle;
		List<ActiveItemDraft> activeItemDrafts = new List<ActiveItemDraft>();
		List<LootListDraftDiscardPile> lootListDiscardPiles = new List<LootListDraftDiscardPile>();

		/// <summary>
		/// Returns the owner handle as stored; before any set or unpack it is the default
		/// EntityHandle.
		/// </summary>
		public EntityHandle GetOwnerEntityHandle()
		{
			return ownerEntHandle;
		}

		public void SetOwnerEntityHandle(EntityHandle handle)
		{
			ownerEntHandle = handle;
		}

		/// <summary>
		/// A draft whose context handle is already present is logged as an error and dropped, so
		/// each handle maps to at most one draft.
		/// </summary>
		public void AddActiveItemDraft(ActiveItemDraft draft)
		{
			EntityHandle draftContextHandle = draft.GetDraftContextHandle();
			ActiveItemDraft existingDraft;
			if (TryGetActiveItemDraft(draftContextHandle, out existingDraft))
			{
				Log.Error(LogGroups.Gameplay, string.Format("Attempted to add active draft item for draft context that had already been added - DraftContextHandle:{0} - ItemDraftDataGuid:{1}", draftContextHandle, existingDraft.GetItemDraftDataGuid()), LogOptions.None);
				return;
			}
			activeItemDrafts.Add(draft);
		}

		/// <summary>
		/// Returns false and sets value to false when no draft has this handle, so false in value
		/// alone does not mean the draft exists and is incomplete.
		/// </summary>
		public bool TryGetIsActiveItemDraftComplete(EntityHandle draftContextHandle, out bool value)
		{
			return TryGetActiveItemDraftProperty(draftContextHandle, activeItemDraft => activeItemDraft.GetIsComplete(), out value);
		}

		public bool TrySetActiveItemDraftIsComplete(EntityHandle draftContextHandle, bool isComplete)
		{
			return TryInvokeActiveItemDraftMethod(draftContextHandle, new Action<ActiveItemDraft>(activeItemDraft => activeItemDraft.SetIsComplete(isComplete)));
		}

		public bool TryGetActiveItemDraftDataGuid(EntityHandle draftContextHandle, out string value)
		{
			return TryGetActiveItemDraftProperty(draftContextHandle, activeItemDraft => activeItemDraft.GetItemDraftDataGuid(), out value);
		}

		/// <summary>
		/// Lazy iterator over the live list: the handles are read when the caller enumerates, and
		/// adding drafts during enumeration would invalidate it.
		/// </summary>
		public IEnumerable<EntityHandle> GetContextHandlesForActiveDrafts()
		{
			foreach (ActiveItemDraft activeItemDraft in activeItemDrafts)
			{
				yield return activeItemDraft.GetDraftContextHandle();
			}
		}

		public bool TrySetDraftableItemsForActiveDraft(EntityHandle draftContextHandle, IEnumerable<EntityHandle> draftableItems, IEnumerable<string> draftableItemDataIds)
		{
			return TryInvokeActiveItemDraftMethod(draftContextHandle, new Action<ActiveItemDraft>(activeItemDraft => activeItemDraft.SetDraftableItems(draftableItems, draftableItemDataIds)));
		}

		/// <summary>
		/// Appends to the caller's list without clearing it; when no draft matches it returns false
		/// and leaves the list untouched.
		/// </summary>
		public bool TryGetDraftableItemsForActiveDraft(EntityHandle draftContextHandle, List<EntityHandle> value)
		{
			return TryInvokeActiveItemDraftMethod(draftContextHandle, new Action<ActiveItemDraft>(activeItemDraft => value.AddRange(activeItemDraft.GetDraftableItems())));
		}

		public bool TryGetDraftableItemDataIdsForActiveDraft(EntityHandle draftContextHandle, List<string> value)
		{
			return TryInvokeActiveItemDraftMethod(draftContextHandle, new Action<ActiveItemDraft>(activeItemDraft => value.AddRange(activeItemDraft.GetDraftableItemDataIds())));
		}

		public bool TrySetDraftedItemsForActiveDraft(EntityHandle draftContextHandle, IEnumerable<EntityHandle> draftedItems)
		{
			return TryInvokeActiveItemDraftMethod(draftContextHandle, new Action<ActiveItemDraft>(activeItemDraft => activeItemDraft.SetDraftedItems(draftedItems)));
		}

		public bool TryGetDraftedItemsForActiveDraft(EntityHandle draftContextHandle, List<EntityHandle> value)
		{
			return TryInvokeActiveItemDraftMethod(draftContextHandle, new Action<ActiveItemDraft>(activeItemDraft => value.AddRange(activeItemDraft.GetDraftedItems())));
		}

		/// <summary>
		/// False covers both a missing draft and the draft refusing the item, since the result
		/// comes from the draft's own TryAddDraftedItem.
		/// </summary>
		public bool TryAddDraftedItemForActiveDraft(EntityHandle draftContextHandle, EntityHandle draftedItem)
		{
			return TryInvokeActiveItemDraftMethod(draftContextHandle, new Predicate<ActiveItemDraft>(activeItemDraft => activeItemDraft.TryAddDraftedItem(draftedItem)));
		}

		public bool TryGetNumRollsForActiveDraft(EntityHandle draftContextHandle, out int value)
		{
			return TryGetActiveItemDraftProperty(draftContextHandle, activeItemDraft => activeItemDraft.GetNumRolls(), out value);
		}

		public bool TryIncrementNumRollsForActiveDraft(EntityHandle draftContextHandle)
		{
			return TryInvokeActiveItemDraftMethod(draftContextHandle, new Action<ActiveItemDraft>(activeItemDraft => activeItemDraft.IncrementNumRolls()));
		}

		/// <summary>
		/// value falls back to default(T), for example false, null or 0, when no draft matches; the
		/// getter only runs when one is found.
		/// </summary>
		bool TryGetActiveItemDraftProperty<T>(EntityHandle draftContextHandle, Func<ActiveItemDraft, T> getProperty, out T value)
		{
			ActiveItemDraft activeItemDraft;
			bool found = TryGetActiveItemDraft(draftContextHandle, out activeItemDraft);
			value = default(T);
			if (found)
			{
				value = getProperty(activeItemDraft);
			}
			return found;
		}

		/// <summary>
		/// Wraps the action in a predicate that always returns true, so the result only reports
		/// whether a matching draft was found.
		/// </summary>
		bool TryInvokeActiveItemDraftMethod(EntityHandle draftContextHandle, Action<ActiveItemDraft> setProperty)
		{
			return TryInvokeActiveItemDraftMethod(draftContextHandle, new Predicate<ActiveItemDraft>(activeItemDraft =>
			{
				setProperty(activeItemDraft);
				return true;
			}));
		}

		bool TryInvokeActiveItemDraftMethod(EntityHandle draftContextHandle, Predicate<ActiveItemDraft> setProperty)
		{
			ActiveItemDraft activeItemDraft;
			// The && short-circuits, so the predicate runs only on a found draft.
			return TryGetActiveItemDraft(draftContextHandle, out activeItemDraft) && setProperty(activeItemDraft);
		}

		/// <summary>
		/// Linear search comparing handles with ==, stopping at the first match; value is null when
		/// nothing matches.
		/// </summary>
		bool TryGetActiveItemDraft(EntityHandle draftContextHandle, out ActiveItemDraft value)
		{
			bool found = false;
			value = null;
			foreach (ActiveItemDraft activeItemDraft in activeItemDrafts)
			{
				if (activeItemDraft.GetDraftContextHandle() == draftContextHandle)
				{
					value = activeItemDraft;
					found = true;
					break;
				}
			}
			return found;
		}

		/// <summary>
		/// The pile is created and added on first use, and it stays in the list even if adding the
		/// item then returns false.
		/// </summary>
		public bool TryAddLootItemToLootListDiscardPile(string lootListDataId, string lootItemDataId)
		{
			LootListDraftDiscardPile discardPile;
			if (!TryFindLootListDiscardPile(lootListDataId, out discardPile, false))
			{
				discardPile = new LootListDraftDiscardPile(lootListDataId);
				lootListDiscardPiles.Add(discardPile);
			}
			return discardPile.TryAddPreviouslyChosenLootItem(lootItemDataId);
		}

		/// <summary>
		/// found reports only whether a pile exists for the list id; for an unknown list the result
		/// is false with value false, which is different from a known pile that lacks the item.
		/// </summary>
		public bool TryGetLootListItemWasAlreadyDiscarded(string lootListDataId, string lootListItemId, out bool value)
		{
			bool found = false;
			value = false;
			LootListDraftDiscardPile discardPile;
			if (TryFindLootListDiscardPile(lootListDataId, out discardPile, false))
			{
				value = IEnumerableUtility.Contains<string>(discardPile.PreviouslyChosenLootItemDataIds, lootListItemId);
				found = true;
			}
			return found;
		}

		/// <summary>
		/// Only the pile's entries are cleared; the pile stays in the list, and an unknown list id
		/// does nothing.
		/// </summary>
		public void ClearLootListDiscardPile(string lootListDataId)
		{
			LootListDraftDiscardPile discardPile;
			if (TryFindLootListDiscardPile(lootListDataId, out discardPile, false))
			{
				discardPile.ClearPreviouslyChosenLootItems();
			}
		}

		/// <summary>
		/// expectToFind only adds an error log when nothing matches; every caller here passes
		/// false.
		/// </summary>
		bool TryFindLootListDiscardPile(string lootListDataId, out LootListDraftDiscardPile value, bool expectToFind)
		{
			bool found = false;
			value = null;
			foreach (LootListDraftDiscardPile discardPile in lootListDiscardPiles)
			{
				if (discardPile.LootListDataId == lootListDataId)
				{
					value = discardPile;
					found = true;
					break;
				}
			}
			if (expectToFind && !found)
			{
				Log.Error(LogGroups.Gameplay, "Expected to find existing loot list draft discard pile with id: " + lootListDataId, LogOptions.None);
			}
			return found;
		}

		/// <summary>
		/// The owner handle is assigned directly, while each list goes through
		/// CoreUtilShared.CopyTo with dest's current list, and the list it returns is stored back
		/// on dest.
		/// </summary>
		public ItemDraftContext CopyTo(ItemDraftContext dest)
		{
			dest.ownerEntHandle = ownerEntHandle;
			dest.activeItemDrafts = CoreUtilShared.CopyTo<ActiveItemDraft>(activeItemDrafts, dest.activeItemDrafts);
			dest.lootListDiscardPiles = CoreUtilShared.CopyTo<LootListDraftDiscardPile>(lootListDiscardPiles, dest.lootListDiscardPiles);
			return dest;
		}

		/// <summary>
		/// The owner handle, then the drafts, then the piles are fed into the same hash in that
		/// order, so reordering these calls changes the resulting value.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash)
		{
			hash.Advance(ownerEntHandle);
			hash.AdvanceList<ActiveItemDraft>(activeItemDrafts);
			hash.AdvanceList<LootListDraftDiscardPile>(lootListDiscardPiles);
			return hash.hash;
		}

		public interface IReadonly
		{
			EntityHandle GetOwnerEntityHandle();

			bool TryGetIsActiveItemDraftComplete(EntityHandle draftContextHandle, out bool value);
			bool TryGetActiveItemDraftDataGuid(EntityHandle draftContextHandle, out string value);
			IEnumerable<EntityHandle> GetContextHandlesForActiveDrafts();

			bool TryGetDraftableItemsForActiveDraft(EntityHandle draftContextHandle, List<EntityHandle> value);
			bool TryGetDraftableItemDataIdsForActiveDraft(EntityHandle draftContextHandle, List<string> value);
			bool TryGetDraftedItemsForActiveDraft(EntityHandle draftContextHandle, List<EntityHandle> value);
			bool TryGetNumRollsForActiveDraft(EntityHandle draftContextHandle, out int value);
		}
	}
}
