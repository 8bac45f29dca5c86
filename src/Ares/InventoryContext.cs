/*
 * Keeps one owner entity's inventory state in plain lists: item slots, currency balances, owned
 * cosmetics, trinket unlock, equip and favourite data, and optional character appearance values.
 * Item slot records are also indexed by inventory handle in a cache, and every method that adds or
 * removes a slot record updates the list and the cache together. CopyTo and GetVerifyHash both
 * walk the same set of fields, so a copy made with CopyTo hashes the same as its source. The
 * nested FbInventoryContext struct turns an instance into a FlatBuffers table and back: Pack
 * builds all child vectors and strings first and then writes the table, while UnPackTo rebuilds
 * every list and clears the cache.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;

using FlatBuffers;

using JetBrains.Annotations;

using LansaLix.Ares.Networking;

using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares {
	/// <summary>
	/// Implements its own read-only interface, so callers holding IReadonly get the query methods
	/// and none of the setters.
	/// </summary>
	public class InventoryContext : ICopyTo<InventoryContext>, InventoryContext.IReadonly {
		#region IReadonly
		/// <summary>
		/// Read-only view of the context, and it is hashable through IVerifyHash. Several members
		/// return the live internal lists typed as read-only, so a holder sees later changes made
		/// through the concrete class.
		/// </summary>
		public interface IReadonly : IVerifyHash {
			EntityHandle GetOwnerHandle();
			int GetNumInventoryStates();
			IEnumerable<Handle<Inventory>> GetInventoryStates();
			InventoryLocation GetInventoryLocation(Handle<Inventory> inventoryHandle);
			/// <summary>
			/// expectToFind set to false lets a caller look up a handle that may be missing without
			/// tripping the assertion in the lookup.
			/// </summary>
			EntityHandle GetItemEntityHandle(Handle<Inventory> inventoryHandle, bool expectToFind = true);
			Handle<Inventory> GetInventoryStateAtLocation(InventoryLocation location);
			int GetStackCount(Handle<Inventory> inventoryHandle, bool expectToFind = true);
			bool GetForceCannotDrop(Handle<Inventory> inventoryHandle, bool expectToFind = true);

			int GetNumSlotsInUse(InventoryLocationType locationType);

			bool HasItemEntity(EntityHandle itemEntHandle);
			Handle<Inventory> GetInventoryHandleFromItemHandle(EntityHandle itemEntHandle);

			long GetCurrencyAmount(CurrencyType currencyType);

			IEnumerable<string> GetCosmeticsOwned();

			IReadOnlyList<CosmeticState> GetCosmeticStates();

			IReadOnlyList<TrinketState.IReadonly> GetTrinketStates();
			IReadOnlyList<TrinketState.IReadonly> GetTrinketStatesForDailiesRestore();
			bool GetTrinketStatesForDailiesRestoreIsSet();
			IReadOnlyList<string> GetFavoriteTrinketDataIds();
			bool GetTrinketIsFavorite(string trinketDataId);
			bool GetTrinketIsUnlocked(string trinketDataId);
			bool TryGetTrinketIsEquipped(string trinketDataId, string classId, out bool value);

			bool TryGetCharacterBodyTint(out FixColor3 value);

			string GetCosmeticDataIdPlaying();

			bool HasResetCharacterAppearance();
			ResetCharacterAppearanceWrapper GetResetCharacterAppearance();
		}
		#endregion

		#region Internal vars

		/// <summary>
		/// Starts as InvalidEntity until SetOwnerEntityHandle is called. It appears in the
		/// assertion message of AddInventoryState, and it is copied, hashed and serialized like any
		/// other field.
		/// </summary>
		private EntityHandle ownerHandle = EntityHandle.InvalidEntity;
		/// <summary>
		/// Authoritative list of item slot records. Its order is the order in which location and
		/// item searches find matches, and the order in which they are serialized.
		/// </summary>
		private List<InventoryState> inventoryStates = new List<InventoryState>();
		private List<InventoryCurrencyState> inventoryCurrencyStates = new List<InventoryCurrencyState>();
		private List<CosmeticState> cosmeticStates = new List<CosmeticState>();

		private List<TrinketState> trinketStates = new List<TrinketState>();
		/// <summary>
		/// Separates "restore list set to empty" from "restore list never set", which the list
		/// count alone cannot show.
		/// </summary>
		private bool trinketStatesForDailiesRestoreIsSet;
		private List<TrinketState> trinketStatesForDailiesRestore = new List<TrinketState>();
		private List<string> favoriteTrinketDataIds = new List<string>();

		private FixColor3 characterBodyTint;
		/// <summary>
		/// Each optional appearance value is stored with its own flag. Clearing the flag leaves the
		/// stored value in place, and that value is still copied, hashed and serialized.
		/// </summary>
		private bool characterBodyTintHasValue;
		private List<FixColor3> characterHairTints = new List<FixColor3>();
		private bool characterHairTintsHasValue;
		private List<CharacterFaceDecalPlacement> characterFaceDecals = new List<CharacterFaceDecalPlacement>();
		private bool characterFaceDecalsHasValue;

		/// <summary>
		/// Empty string is used as the "nothing playing" value, but SetCosmeticDataIdPlaying
		/// accepts null, and unpacking an absent field also leaves null here.
		/// </summary>
		private string cosmeticDataIdPlaying = string.Empty;
		/// <summary>
		/// Holds a serialized ResetCharacterAppearanceWrapper, or an empty string when there is
		/// none. Storing it as text lets it be copied, hashed and packed as a single string.
		/// </summary>
		private string resetCharacterAppearanceJson = string.Empty;

		/// <summary>
		/// The cache declared below maps inventory handles to the same InventoryState objects held
		/// in inventoryStates, so FindInventoryState avoids a linear scan. It must be cleared
		/// whenever the list is replaced from outside.
		/// </summary>
		[WsNotCopied]

		#endregion

		private HandleCache<Inventory, InventoryState> inventoryStatesCache;

		#region Ctor and private functions
		/// <summary>
		/// Hands InitCache to the cache as its fill callback, so the cache can be rebuilt from
		/// whatever inventoryStates holds at that moment.
		/// </summary>
		public InventoryContext() {
			inventoryStatesCache = new HandleCache<Inventory, InventoryState>(InitCache);
		}

		/// <summary>
		/// Registers every current slot record under its inventory handle. It reads the list at the
		/// time it runs, so a cache cleared by CopyTo or UnPackTo can be refilled from the new
		/// contents.
		/// </summary>
		private void InitCache() {
			foreach (InventoryState state in inventoryStates) {
				inventoryStatesCache.Add(state.GetInventoryHandle(), state);
			}
		}
		#endregion

		/// <summary>
		/// Copies every field into an existing instance and returns that instance. Lists owned by
		/// the target are refilled in place rather than swapped for new ones, so references a
		/// caller already holds to the target's lists stay valid.
		/// </summary>
		public InventoryContext CopyTo(InventoryContext copyTo) {
			copyTo.inventoryStatesCache.Clear(); //Cache may be cleared on the FB path, clear it in the POCO path too. 
			copyTo.ownerHandle = ownerHandle;
			// The slot records are copied, so the target's handle cache, which was cleared above,
			// holds no entries that point at replaced objects.
			inventoryStates.CopyTo(copyTo.inventoryStates);
			inventoryCurrencyStates.CopyTo(copyTo.inventoryCurrencyStates);
			cosmeticStates.CopyTo(copyTo.cosmeticStates);
			trinketStates.CopyTo(copyTo.trinketStates);
			trinketStatesForDailiesRestore.CopyTo(copyTo.trinketStatesForDailiesRestore);
			copyTo.trinketStatesForDailiesRestoreIsSet = trinketStatesForDailiesRestoreIsSet;
			// Plain value lists are cleared and refilled here. The object lists above go through
			// the CopyTo extension instead.
			copyTo.favoriteTrinketDataIds.Clear();
			copyTo.favoriteTrinketDataIds.AddRange(favoriteTrinketDataIds);
			copyTo.characterBodyTint = characterBodyTint;
			copyTo.characterBodyTintHasValue = characterBodyTintHasValue;
			copyTo.characterHairTints.Clear();
			copyTo.characterHairTints.AddRange(characterHairTints);
			copyTo.characterHairTintsHasValue = characterHairTintsHasValue;
			characterFaceDecals.CopyTo(copyTo.characterFaceDecals);
			copyTo.characterFaceDecalsHasValue = characterFaceDecalsHasValue;
			copyTo.cosmeticDataIdPlaying = cosmeticDataIdPlaying;
			copyTo.resetCharacterAppearanceJson = resetCharacterAppearanceJson;
			return copyTo;
		}

		/// <summary>
		/// Folds every field into the running hash in a fixed order, and it covers the same fields
		/// CopyTo copies. Reordering these calls, or adding a field to one method but not the
		/// other, makes equal contexts hash differently or unequal ones hash alike.
		/// </summary>
		public int GetVerifyHash(VerifyHash hash) {
			hash.Advance(ownerHandle);
			hash.AdvanceList(inventoryStates);
			hash.AdvanceList(inventoryCurrencyStates);
			hash.AdvanceList(cosmeticStates);
			hash.AdvanceList(trinketStates);
			hash.AdvanceList(trinketStatesForDailiesRestore);
			// Booleans are fed in as 1 or 0 so that the presence flags change the hash even when
			// the guarded value is unchanged.
			hash.Advance(trinketStatesForDailiesRestoreIsSet ? 1 : 0);
			hash.AdvanceList(favoriteTrinketDataIds);
			hash.AdvanceStruct(characterBodyTint);
			hash.Advance(characterBodyTintHasValue ? 1 : 0);
			hash.AdvanceStructList(characterHairTints);
			hash.Advance(characterHairTintsHasValue ? 1 : 0);
			hash.AdvanceList(characterFaceDecals);
			hash.Advance(characterFaceDecalsHasValue ? 1 : 0);
			hash.Advance(cosmeticDataIdPlaying);
			hash.Advance(resetCharacterAppearanceJson);
			return hash.hash; 
		}

		#region Owner
		/// <summary>
		/// Only stores the handle. Nothing here checks that it is valid.
		/// </summary>
		public void SetOwnerEntityHandle(EntityHandle setOwnerHandle) {
			ownerHandle = setOwnerHandle;
		}

		public EntityHandle GetOwnerHandle() {
			return ownerHandle;
		}
		#endregion

		#region Inventory State
		/// <summary>
		/// The setters in this region do nothing when the handle is unknown, apart from the
		/// assertion raised inside FindInventoryState.
		/// </summary>
		public void SetItemHandle(Handle<Inventory> inventoryHandle, EntityHandle itemEntHandle) {
			InventoryState state = FindInventoryState(inventoryHandle);
			state?.SetItemHandle(itemEntHandle);
		}

		/// <summary>
		/// Returns InventoryLocation.None for an unknown handle, after asserting, because this
		/// overload always expects to find the handle.
		/// </summary>
		public InventoryLocation GetInventoryLocation(Handle<Inventory> inventoryHandle) {
			InventoryState state = FindInventoryState(inventoryHandle);
			return state == null ? InventoryLocation.None : state.GetInventoryLocation();
		}

		public void SetInventoryLocation(Handle<Inventory> inventoryHandle, InventoryLocation setLocation) {
			InventoryState state = FindInventoryState(inventoryHandle);
			state?.SetInventoryLocation(setLocation);
		}

		/// <summary>
		/// Unknown handles give InvalidEntity, and a stack count of 0 in GetStackCount below, so
		/// callers can treat a missing slot like an empty one.
		/// </summary>
		public EntityHandle GetItemEntityHandle(Handle<Inventory> inventoryHandle, bool expectToFind = true) {
			InventoryState state = FindInventoryState(inventoryHandle, expectToFind);
			return state == null ? EntityHandle.InvalidEntity : state.GetItemEntityHandle();
		}

		public int GetStackCount(Handle<Inventory> inventoryHandle, bool expectToFind = true) {
			InventoryState state = FindInventoryState(inventoryHandle, expectToFind);
			return state == null ? 0 : state.GetStackCount();
		}

		public void SetStackCount(Handle<Inventory> inventoryHandle, int setStackCount) {
			InventoryState state = FindInventoryState(inventoryHandle);
			state?.SetStackCount(setStackCount);
		}

		public bool GetForceCannotDrop(Handle<Inventory> inventoryHandle, bool expectToFind = true) {
			InventoryState state = FindInventoryState(inventoryHandle, expectToFind);
			return state == null ? false : state.GetForceCannotDrop();
		}

		/// <summary>
		/// The handle must be valid and not yet present. The state is then added to both the list
		/// and the cache so the two stay in step.
		/// </summary>
		public void AddInventoryState(InventoryState state) {
			Log.Assert(LogGroups.Gameplay, state.GetInventoryHandle().IsValid);
			Log.Assert(LogGroups.Gameplay, !HasInventoryState(state.GetInventoryHandle()), $"Trying to add {state.GetInventoryHandle()} to inventory of {ownerHandle}, but inventory handle already exists.");
			inventoryStates.Add(state);
			inventoryStatesCache.Add(state.GetInventoryHandle(), state);
		}

		/// <summary>
		/// Removes from both the list and the cache. An unknown handle asserts and leaves both
		/// unchanged.
		/// </summary>
		public void RemoveInventoryState(Handle<Inventory> inventoryHandle) {
			InventoryState state = FindInventoryState(inventoryHandle);
			if (state != null) {
				inventoryStates.Remove(state);
				inventoryStatesCache.Remove(inventoryHandle);
			}
		}

		/// <summary>
		/// Passes expectToFind as false, because a miss is a normal answer for this question and
		/// must not raise the assertion.
		/// </summary>
		public bool HasInventoryState(Handle<Inventory> inventoryHandle) {
			InventoryState state = FindInventoryState(inventoryHandle, false);
			return state != null;
		}

		/// <summary>
		/// Looks up through the cache only, never the list. The assertion fires only when the
		/// record is missing and the caller said it expected to find one.
		/// </summary>
		private InventoryState FindInventoryState(Handle<Inventory> inventoryHandle, bool expectToFind = true) {
			InventoryState state = inventoryStatesCache.Get(inventoryHandle);
			Log.Assert(LogGroups.Gameplay, state != null || !expectToFind, inventoryHandle.ToString());
			return state;
		}

		/// <summary>
		/// Linear scan in list order. If two records share a location, the one added earlier wins.
		/// A miss returns Handle.Invalid.
		/// </summary>
		public Handle<Inventory> GetInventoryStateAtLocation(InventoryLocation location) {
			foreach (InventoryState state in inventoryStates) {
				if (state.GetInventoryLocation() == location) {
					return state.GetInventoryHandle();
				}
			}

			return Handle<Inventory>.Invalid;
		}

		public int GetNumInventoryStates() {
			return inventoryStates.Count;
		}

		/// <summary>
		/// Iterates by index and re-reads Count at each step, so records added or removed during
		/// enumeration change what is yielded instead of raising the List enumerator's modification
		/// error.
		/// </summary>
		public IEnumerable<Handle<Inventory>> GetInventoryStates() {
			for (int i = 0; i < inventoryStates.Count; i++) {
				yield return inventoryStates[i].GetInventoryHandle();
			}
		}

		/// <summary>
		/// Marks occupied indices in a pooled bit array of the type's maximum size, then returns
		/// the lowest unmarked index. For example, with 4 slots and items at 0, 1 and 3, the bits
		/// read 1,1,0,1 and the result is index 2. When every index is taken, the result is
		/// InventoryLocation.None.
		/// </summary>
		public InventoryLocation FindFirstFreeSlot(InventoryLocationType locationType) {
			int maxSlots = InventoryLocationTypeHelper.GetMaxNumSlots(locationType);
			// The using declaration returns the pooled bit array when the method exits, on either
			// return path.
			using var bitArrayUsage = GenericPools.GetBitArray(out BitArray slotArray, maxSlots);
			foreach (InventoryState state in inventoryStates) {
				InventoryLocation location = state.GetInventoryLocation();
				if (location.Type == locationType) {
					EntityHandle itemEntHandle = state.GetItemEntityHandle();
					// A record placed at this location type with an invalid item handle does not
					// occupy its slot here, unlike in GetNumSlotsInUse.
					if (itemEntHandle.IsValid) {
						slotArray.SetSafe(location.Index, true);
					}
				}
			}

			for (int i = 0; i < maxSlots; i++) {
				if (!slotArray.Get(i)) {
					return new InventoryLocation(locationType, i);
				}
			}

			return InventoryLocation.None;
		}

		/// <summary>
		/// Returns the occupied location with the smallest index, regardless of list order. The
		/// first match is taken while location is still None, and later matches replace it only if
		/// their index is lower. With items at indices 3 then 1, the result is index 1.
		/// </summary>
		public InventoryLocation FindFirstOccupiedSlot(InventoryLocationType locationType) {
			InventoryLocation location = InventoryLocation.None;
			foreach (InventoryState state in inventoryStates) {
				InventoryLocation testLocation = state.GetInventoryLocation();
				if (testLocation.Type == locationType) {
					EntityHandle itemEntHandle = state.GetItemEntityHandle();
					if (itemEntHandle.IsValid && (location.Type == InventoryLocationType.None || testLocation.Index < location.Index)) {
						location = testLocation;
					}
				}
			}

			return location;
		}

		/// <summary>
		/// Counts every record whose location has this type, whether or not it holds a valid item
		/// entity.
		/// </summary>
		public int GetNumSlotsInUse(InventoryLocationType locationType) {
			int slotsInUse = 0;
			foreach (InventoryState state in inventoryStates) {
				if (state.GetInventoryLocation().Type == locationType) {
					slotsInUse++;
				}
			}

			return slotsInUse;
		}

		public bool HasItemEntity(EntityHandle itemEntHandle) {
			return GetInventoryHandleFromItemHandle(itemEntHandle).IsValid;
		}

		/// <summary>
		/// Linear scan in list order. A record whose item handle equals the argument matches, so
		/// passing InvalidEntity returns the first record that has no item, if there is one.
		/// </summary>
		public Handle<Inventory> GetInventoryHandleFromItemHandle(EntityHandle itemEntHandle) {
			foreach (InventoryState state in inventoryStates) {
				if (state.GetItemEntityHandle() == itemEntHandle) {
					return state.GetInventoryHandle();
				}
			}


			return Handle<Inventory>.Invalid;
		}

		#endregion

		#region Currency State
		/// <summary>
		/// Returns 0 for a currency type with no entry. Only the first entry of a type is read.
		/// </summary>
		public long GetCurrencyAmount(CurrencyType currencyType) {
			long amount = 0;
			foreach (InventoryCurrencyState state in inventoryCurrencyStates) {
				if (state.GetCurrencyType() == currencyType) {
					amount = state.GetAmount();
					break;
				}
			}

			return amount;
		}

		/// <summary>
		/// Updates the first entry of the type if one exists, otherwise appends a new one. This
		/// keeps one entry per type as long as entries are only created through this method.
		/// </summary>
		public void SetCurrencyAmount(CurrencyType currencyType, long amount) {
			bool foundCurrencyType = false;
			foreach (InventoryCurrencyState state in inventoryCurrencyStates) {
				if (state.GetCurrencyType() == currencyType) {
					state.SetAmount(amount);
					foundCurrencyType = true;
					break;
				}
			}
			if (!foundCurrencyType) {
				InventoryCurrencyState state = new InventoryCurrencyState();
				state.SetCurrencyType(currencyType);
				state.SetAmount(amount);
				inventoryCurrencyStates.Add(state);
			}

		}
		#endregion

		#region Cosmetics
		#region Readonly functions
		public IEnumerable<string> GetCosmeticsOwned() {
			foreach (var cosmeticState in cosmeticStates) {
				yield return cosmeticState.GetCosmeticGuid();
			}
		}
		#endregion

		/// <summary>
		/// Replaces the owned set with the incoming guids while keeping existing CosmeticState
		/// objects, and whatever slot data they carry, for guids that stay. For example, old {A,B}
		/// and new {B,C} removes A, keeps B's existing state, and adds a fresh state for C built
		/// from its init data.
		/// </summary>
		public void SetCosmeticsOwned(IEnumerable<CosmeticStateInit> setCosmeticsOwned) {
			//Get existing set
			using (GenericPools.GetHashSet<string>(out var cosmeticsOld)) {
				// The old guid set is taken before any removal, so the add pass below still sees
				// what was owned at the start.
				cosmeticStates.ForEach(x => cosmeticsOld.Add(x.GetCosmeticGuid()));

				//Compare to new set
				using (GenericPools.GetHashSet<string>(out var cosmeticsNew)) {
					setCosmeticsOwned.ForEach(x => cosmeticsNew.Add(x.cosmeticGuid));

					//Remove cosmetics that are in old but not in new
					cosmeticStates.RemoveAll(c => !cosmeticsNew.Contains(c.GetCosmeticGuid()));

					//Add states that are in new but not in old
					foreach (var cosmeticInit in setCosmeticsOwned) {
						if (!cosmeticsOld.Contains(cosmeticInit.cosmeticGuid)) {
							var state = new CosmeticState(cosmeticInit);
							cosmeticStates.Add(state);
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the first state with a matching guid. An unowned cosmetic is ignored without any
		/// error.
		/// </summary>
		public void AttachCosmetic(CharacterClassType characterClassType, string cosmeticDataId, CosmeticSlotType attachedSlot) {
			var cosmeticState = cosmeticStates.Find(x => x.GetCosmeticGuid() == cosmeticDataId);
			cosmeticState?.SetAttachedSlot(characterClassType, attachedSlot);
		}

		/// <summary>
		/// Returns the internal list itself, not a snapshot.
		/// </summary>
		public IReadOnlyList<CosmeticState> GetCosmeticStates() {
			return cosmeticStates;
		}
		#endregion
		#region Trinket States
		#region Readonly 

		/// <summary>
		/// A trinket counts as unlocked exactly when trinketStates holds an entry with its id.
		/// </summary>
		public bool GetTrinketIsUnlocked(string trinketDataId) {
			return TryGetTrinket(trinketDataId, out var state, out int index);
		}

		#endregion
		#region Unlocked
		/// <summary>
		/// Locking deletes the whole entry, so its equipped data is lost. Returns false when the id
		/// was not unlocked.
		/// </summary>
		public bool TryLockTrinket(string trinketDataId) {
			bool result = TryGetTrinket(trinketDataId, out var state, out int index);
			if (result) {
				trinketStates.RemoveAt(index);
			}
			return result;
		}
		/// <summary>
		/// Adds an entry only when the id is new, and returns true only in that case. For an id
		/// that is already unlocked, nothing changes, so classId and setIsEquipped are ignored.
		/// </summary>
		public bool TryUnlockTrinket(string setTrinketDataId, string classId, bool setIsEquipped) {
			bool isNew = !TryGetTrinket(setTrinketDataId, out var state, out int index);
			if (isNew) {
				trinketStates.Add(new TrinketState(setTrinketDataId, classId, setIsEquipped));
			}
			return isNew;
		}

		/// <summary>
		/// Makes the unlocked set match the given ids. Entries that are kept also keep their
		/// equipped state, and ids that are added start with a null second constructor argument.
		/// </summary>
		public void SetUnlockedTrinkets(IEnumerable<string> setTrinketDataIds) {
			//First remove any that aren't in the set of ids that we want to keep
			for (int i = trinketStates.Count - 1; i >= 0; i--) {
				if (!setTrinketDataIds.Contains(trinketStates[i].GetTrinketGuid())) {
					trinketStates.RemoveAt(i);
				}
			}
			//Then add any that aren't currently cached
			foreach (string id in setTrinketDataIds) {
				bool newTrinket = false;
				foreach (var state in trinketStates) {
					if (state.GetTrinketGuid() == id) {
						newTrinket = true;
						break;
					}
				}
				if (!newTrinket) {
					trinketStates.Add(new TrinketState(id, null));
				}
			}
		}
		#endregion
		#region Equipped
		/// <summary>
		/// When the trinket is not unlocked, this returns false with value false. Otherwise value
		/// reports whether it is equipped for classId.
		/// </summary>
		public bool TryGetTrinketIsEquipped(string trinketDataId, string classId, out bool value) {
			bool result = TryGetTrinket(trinketDataId, out var state, out int index);
			value = result && state.GetIsEquipped(classId);
			return result;
		}

		/// <summary>
		/// Has no effect on trinkets that are not unlocked, and reports that by returning false.
		/// </summary>
		public bool TrySetTrinketIsEquipped(string trinketDataId, string clasId, bool setIsAttached) {
			bool result = TryGetTrinket(trinketDataId, out var state, out int index);
			if (result) {
				state.SetIsEquipped(clasId, setIsAttached);
			}
			return result;
		}
		/// <summary>
		/// Keeps every unlock and only resets equipped data on each entry.
		/// </summary>
		public void ClearEquippedTrinkets() {
			foreach (var state in trinketStates) {
				state.ClearEquipped();
			}
		}
		#endregion

		#region Shared
		/// <summary>
		/// Shared linear search by id. On a miss, value is null and index is -1, and callers must
		/// check the result before using either.
		/// </summary>
		private bool TryGetTrinket(string trinketDataId, out TrinketState value, out int index) {
			bool result = false;
			value = null;
			index = -1;
			for (int i = 0; i < trinketStates.Count; i++) {
				if (trinketStates[i].GetTrinketGuid() == trinketDataId) {
					value = trinketStates[i];
					index = i;
					result = true;
					break;
				}
			}
			return result;
		}
		#endregion

		/// <summary>
		/// Returns the live list typed as read-only states, not a snapshot.
		/// </summary>
		public IReadOnlyList<TrinketState.IReadonly> GetTrinketStates() {
			return trinketStates;
		}

		/// <summary>
		/// Builds new TrinketState objects from each source's guid and equipped class guids, so the
		/// restore list never holds the same objects as the source list. The flag is set even when
		/// the source is empty, which records "restore to nothing" as distinct from "not set".
		/// </summary>
		public void SetTrinketStatesForDailiesRestore(IReadOnlyList<TrinketState.IReadonly> setTrinketStates) {
			trinketStatesForDailiesRestore.Clear();
			foreach (var state in setTrinketStates) {
				trinketStatesForDailiesRestore.Add(new TrinketState(state.GetTrinketGuid(), state.GetEquippedClassGuids()));
			}
			trinketStatesForDailiesRestoreIsSet = true;
		}

		/// <summary>
		/// Resets both the list and the flag, so GetTrinketStatesForDailiesRestoreIsSet reports
		/// false afterwards.
		/// </summary>
		public void ClearTrinketStatesForDailiesRestore()
		{
			trinketStatesForDailiesRestore.Clear();
			trinketStatesForDailiesRestoreIsSet = false;
		}

		public IReadOnlyList<TrinketState.IReadonly> GetTrinketStatesForDailiesRestore() {
			return trinketStatesForDailiesRestore;
		}
		public bool GetTrinketStatesForDailiesRestoreIsSet() {
			return trinketStatesForDailiesRestoreIsSet;
		}


		public IReadOnlyList<string> GetFavoriteTrinketDataIds() {
			return favoriteTrinketDataIds;
		}

		/// <summary>
		/// List search with ordinal string equality.
		/// </summary>
		public bool GetTrinketIsFavorite(string trinketDataId) {
			return favoriteTrinketDataIds.Contains(trinketDataId);
		}

		public void SetFavoriteTrinketDataIds(IEnumerable<string> setFavoriteTrinketDataIds) {
			setFavoriteTrinketDataIds.ShallowCopyTo(favoriteTrinketDataIds);
		}

		/// <summary>
		/// Keeps ids unique along this path, and returns false for an id that is already a
		/// favourite.
		/// </summary>
		public bool TryAddFavoriteTrinketDataId(string setFavoriteTrinketDataId) {
			bool result = false;
			if (!favoriteTrinketDataIds.Contains(setFavoriteTrinketDataId)) {
				favoriteTrinketDataIds.Add(setFavoriteTrinketDataId);
				result = true;
			}
			return result;
		}

		/// <summary>
		/// List.Remove removes only the first occurrence and returns false when the id is absent.
		/// </summary>
		public bool TryRemoveFavoriteTrinketDataId(string setFavoriteTrinketDataId) {
			return favoriteTrinketDataIds.Remove(setFavoriteTrinketDataId);
		}
		#endregion

		#region Character Customization States

		/// <summary>
		/// Each Set in this region stores the value and raises its flag. The matching Try getters
		/// return the stored value together with that flag.
		/// </summary>
		public void SetCharacterBodyTint(FixColor3 setCharacterBodyTint) {
			characterBodyTint = setCharacterBodyTint;
			characterBodyTintHasValue = true;
		}

		/// <summary>
		/// Only lowers the flag, so TryGetCharacterBodyTint still hands back the last tint through
		/// its out value, but returns false.
		/// </summary>
		public void ClearCharacterBodyTint() {
			characterBodyTintHasValue = false;
		}

		public bool TryGetCharacterBodyTint(out FixColor3 value) {
			value = characterBodyTint;
			return characterBodyTintHasValue;
		}

		/// <summary>
		/// Replaces the list contents rather than the list itself, so the read-only reference
		/// handed out by TryGetCharacterHairTints sees the new tints.
		/// </summary>
		public void SetCharacterHairTints(IEnumerable<FixColor3> setCharacterHairTints) {
			characterHairTints.Clear();
			characterHairTints.AddRange(setCharacterHairTints);
			characterHairTintsHasValue = true;
		}

		/// <summary>
		/// Unlike ClearCharacterFaceDecals, this keeps the tint list contents. Only the flag
		/// changes.
		/// </summary>
		public void ClearCharacterHairTints() {
			characterHairTintsHasValue = false;
		}

		/// <summary>
		/// value is always the live list, even when the method returns false.
		/// </summary>
		public bool TryGetCharacterHairTints(out IReadOnlyList<FixColor3> value) {
			value = characterHairTints;
			return characterHairTintsHasValue;
		}

		public void SetCharacterFaceDecals(IEnumerable<CharacterFaceDecalPlacement> setCharacterFaceDecals) {
			characterFaceDecals.Clear();
			characterFaceDecals.AddRange(setCharacterFaceDecals);
			characterFaceDecalsHasValue = true;
		}

		/// <summary>
		/// Empties the list as well as lowering the flag.
		/// </summary>
		public void ClearCharacterFaceDecals() {
			characterFaceDecals.Clear();
			characterFaceDecalsHasValue = false;
		}

		public bool TryGetCharacterFaceDecals(out IReadOnlyList<CharacterFaceDecalPlacement> value) {
			value = characterFaceDecals;
			return characterFaceDecalsHasValue;
		}

		/// <summary>
		/// Accepts null. HasResetCharacterAppearance-style empty checks are not applied here, so
		/// readers may see null, empty or an id.
		/// </summary>
		public void SetCosmeticDataIdPlaying([CanBeNull] string cosmeticDataId) {
			cosmeticDataIdPlaying = cosmeticDataId;
		}

		public void ClearCosmeticDataIdPlaying() {
			cosmeticDataIdPlaying = string.Empty;
		}

		public string GetCosmeticDataIdPlaying() {
			return cosmeticDataIdPlaying;
		}

		/// <summary>
		/// A null or invalid wrapper is stored as an empty string, which
		/// HasResetCharacterAppearance then reports as none.
		/// </summary>
		public void SetResetCharacterAppearance(ResetCharacterAppearanceWrapper resetCharacterAppearance) {
			if (resetCharacterAppearance == null || !resetCharacterAppearance.isValid) {
				resetCharacterAppearanceJson = string.Empty;
			}
			else {
				resetCharacterAppearanceJson = JsonSerializerShared.Serialize(resetCharacterAppearance);				
			}
		}

		public bool HasResetCharacterAppearance() {
			return !string.IsNullOrEmpty(resetCharacterAppearanceJson);
		}

		/// <summary>
		/// Deserializes a new wrapper on each call, so callers never share an instance. Returns
		/// null when nothing is stored, or when the stored JSON yields null or an invalid wrapper.
		/// </summary>
		public ResetCharacterAppearanceWrapper GetResetCharacterAppearance() {
			if (string.IsNullOrEmpty(resetCharacterAppearanceJson)) {
				return null;
			}

			ResetCharacterAppearanceWrapper result = JsonSerializerShared.Deserialize<ResetCharacterAppearanceWrapper>(resetCharacterAppearanceJson);
			return result != null && result.isValid ? result : null;
		}
		#endregion

		#region FlatBuffers
		/// <summary>
		/// Read and write access to the FlatBuffers table form of this class. Field ids 0 to 15 sit
		/// at vtable offsets 4 + 2 × id, so field 7, the favourites, is read at offset 18.
		/// </summary>
		public struct FbInventoryContext : IFlatbufferObject {
			private Table __p;
			public ByteBuffer ByteBuffer => __p.bb;
			public static void ValidateVersion() => FlatBufferConstants.FLATBUFFERS_1_12_0();
			public static FbInventoryContext GetRootAsFbInventoryContext(ByteBuffer _bb) { return GetRootAsFbInventoryContext(_bb, default(FbInventoryContext)); }
			/// <summary>
			/// The first four bytes at the buffer position are the offset to the root table,
			/// relative to that position.
			/// </summary>
			public static FbInventoryContext GetRootAsFbInventoryContext(ByteBuffer _bb, FbInventoryContext obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
			public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
			public FbInventoryContext __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

			public EntityHandle.FbEntityHandle? OwnerHandle {
				get {
					// An offset of 0 means the field was not written. Struct fields such as this
					// one are stored inline in the table, so the accessor points straight at o +
					// bb_pos.
					int o = __p.__offset(4);
					return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null;
				}
			}
			public InventoryState.FbInventoryState? InventoryStates(int j) {
				int o = __p.__offset(6);
				// Table and string vectors hold 4-byte offsets, so element j sits at j * 4 and
				// __indirect follows it to the child table.
				return o != 0 ? (InventoryState.FbInventoryState?)(new InventoryState.FbInventoryState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
			}
			public int InventoryStatesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
			public InventoryCurrencyState.FbInventoryCurrencyState? InventoryCurrencyStates(int j) {
				int o = __p.__offset(8);
				return o != 0 ? (InventoryCurrencyState.FbInventoryCurrencyState?)(new InventoryCurrencyState.FbInventoryCurrencyState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
			}
			public int InventoryCurrencyStatesLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }
			public CosmeticState.FbCosmeticState? CosmeticStates(int j) {
				int o = __p.__offset(10);
				return o != 0 ? (CosmeticState.FbCosmeticState?)(new CosmeticState.FbCosmeticState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
			}
			public int CosmeticStatesLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }

			public TrinketState.FbTrinketState? TrinketStates(int j)
			{
				int o = __p.__offset(12);
				return o != 0 ? (TrinketState.FbTrinketState?)(new TrinketState.FbTrinketState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
			}
			public int TrinketStatesLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }
			public TrinketState.FbTrinketState? TrinketStatesForDailiesRestore(int j)
			{
				int o = __p.__offset(14);
				return o != 0 ? (TrinketState.FbTrinketState?)(new TrinketState.FbTrinketState()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
			}
			public int TrinketStatesForDailiesRestoreLength { get { int o = __p.__offset(14); return o != 0 ? __p.__vector_len(o) : 0; } }
			/// <summary>
			/// An absent bool field reads as false, which matches the false default the builder
			/// skips writing.
			/// </summary>
			public bool TrinketStatesForDailiesRestoreIsSet { get { int o = __p.__offset(16); return o != 0 && 0 != __p.bb.Get(o + __p.bb_pos); } }
			public string FavoriteTrinketDataIds(int j)
			{
				int o = __p.__offset(18);
				return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null;
			}
			public int FavoriteTrinketDataIdsLength { get { int o = __p.__offset(18); return o != 0 ? __p.__vector_len(o) : 0; } }
			public FixColor3.FbFixColor3? CharacterBodyTint {
				get {
					int o = __p.__offset(20);
					return o != 0 ? (FixColor3.FbFixColor3?)(new FixColor3.FbFixColor3()).__assign(o + __p.bb_pos, __p.bb) : null;
				}
			}
			public bool CharacterBodyTintHasValue { get { int o = __p.__offset(22); return o != 0 && 0 != __p.bb.Get(o + __p.bb_pos); } }
			public FixColor3.FbFixColor3? CharacterHairTints(int j)
			{
				int o = __p.__offset(24);
				// Hair tints are stored inline as 12-byte structs, not as offsets, so element j is
				// found at j * 12 with no indirection.
				return o != 0 ? (FixColor3.FbFixColor3?)(new FixColor3.FbFixColor3()).__assign(__p.__vector(o) + j * 12, __p.bb) : null;
			}
			public int CharacterHairTintsLength { get { int o = __p.__offset(24); return o != 0 ? __p.__vector_len(o) : 0; } }
			public bool CharacterHairTintsHasValue { get { int o = __p.__offset(26); return o != 0 && 0 != __p.bb.Get(o + __p.bb_pos); } }
			public CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement? CharacterFaceDecals(int j)
			{
				int o = __p.__offset(28);
				return o != 0 ? (CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement?)(new CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
			}
			public int CharacterFaceDecalsLength { get { int o = __p.__offset(28); return o != 0 ? __p.__vector_len(o) : 0; } }
			public bool CharacterFaceDecalsHasValue { get { int o = __p.__offset(30); return o != 0 && 0 != __p.bb.Get(o + __p.bb_pos); } }
			/// <summary>
			/// An absent string field reads back as null, not as empty.
			/// </summary>
			public string CosmeticDataIdPlaying { get { int o = __p.__offset(32); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			public ArraySegment<byte>? GetCosmeticDataIdPlayingBytes() { return __p.__vector_as_arraysegment(32); }
			public byte[] GetCosmeticDataIdPlayingArray() { return __p.__vector_as_array<byte>(32); }
			public string ResetCharacterAppearanceJson { get { int o = __p.__offset(34); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
			public ArraySegment<byte>? GetResetCharacterAppearanceJsonBytes() { return __p.__vector_as_arraysegment(34); }
			public byte[] GetResetCharacterAppearanceJsonArray() { return __p.__vector_as_array<byte>(34); }

			/// <summary>
			/// Writes one table from offsets the caller built earlier. Vectors and strings cannot
			/// be created while a table is open, which is why Pack builds them first. The two
			/// struct fields are packed here, inline, while the table is open.
			/// </summary>
			public static Offset<FbInventoryContext> CreateFbInventoryContext(FlatBufferBuilder builder, IFlatBufferContext context,
				EntityHandle ownerHandle = default(EntityHandle),
				VectorOffset inventoryStatesOffset = default(VectorOffset),
				VectorOffset inventoryCurrencyStatesOffset = default(VectorOffset),
				VectorOffset cosmeticStatesOffset = default(VectorOffset),
				VectorOffset trinketStatesOffset = default(VectorOffset),
				VectorOffset trinketStatesForDailiesRestoreOffset = default(VectorOffset),
				bool trinketStatesForDailiesRestoreIsSet = false,
				VectorOffset favoriteTrinketDataIdsOffset = default(VectorOffset),
				FixColor3 characterBodyTint = default(FixColor3),
				bool characterBodyTintHasValue = false,
				VectorOffset characterHairTintsOffset = default(VectorOffset),
				bool characterHairTintsHasValue = false,
				VectorOffset characterFaceDecalsOffset = default(VectorOffset),
				bool characterFaceDecalsHasValue = false,
				StringOffset cosmeticDataIdPlayingOffset = default(StringOffset),
				StringOffset resetCharacterAppearanceJsonOffset = default(StringOffset)) {
				// Opens a table with 16 field slots, matching ids 0 to 15.
				builder.StartTable(16);
				AddResetCharacterAppearanceJson(builder, resetCharacterAppearanceJsonOffset);
				AddCosmeticDataIdPlaying(builder, cosmeticDataIdPlayingOffset);
				AddCharacterFaceDecals(builder, characterFaceDecalsOffset);
				AddCharacterHairTints(builder, characterHairTintsOffset);
				// Struct values must be written at the moment they are added to the open table, so
				// Pack is called inside the table rather than before it.
				AddCharacterBodyTint(builder, FixColor3.FbFixColor3.Pack(builder, characterBodyTint, context));
				AddFavoriteTrinketDataIds(builder, favoriteTrinketDataIdsOffset);
				AddTrinketStatesForDailiesRestore(builder, trinketStatesForDailiesRestoreOffset);
				AddTrinketStates(builder, trinketStatesOffset);
				AddCosmeticStates(builder, cosmeticStatesOffset);
				AddInventoryCurrencyStates(builder, inventoryCurrencyStatesOffset);
				AddInventoryStates(builder, inventoryStatesOffset);
				AddOwnerHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, ownerHandle, context));
				// The 1-byte bools are added last, after the 4-byte offsets and the structs, which
				// keeps the larger fields aligned without extra padding.
				AddCharacterFaceDecalsHasValue(builder, characterFaceDecalsHasValue);
				AddCharacterHairTintsHasValue(builder, characterHairTintsHasValue);
				AddCharacterBodyTintHasValue(builder, characterBodyTintHasValue);
				AddTrinketStatesForDailiesRestoreIsSet(builder, trinketStatesForDailiesRestoreIsSet);
				return EndFbInventoryContext(builder);
			}

			public static void StartFbInventoryContext(FlatBufferBuilder builder) { builder.StartTable(16); }
			public static void AddOwnerHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> ownerHandleOffset) { builder.AddStruct(0, ownerHandleOffset.Value, 0); }
			public static void AddInventoryStates(FlatBufferBuilder builder, VectorOffset inventoryStatesOffset) { builder.AddOffset(1, inventoryStatesOffset.Value, 0); }
			/// <summary>
			/// Offsets are added from the last element to the first because the builder grows
			/// backwards, so the finished vector reads in the original order.
			/// </summary>
			public static VectorOffset CreateInventoryStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<InventoryState.FbInventoryState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			/// <summary>
			/// Copies the whole offset array in one call instead of looping over it.
			/// </summary>
			public static VectorOffset CreateInventoryStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<InventoryState.FbInventoryState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartInventoryStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddInventoryCurrencyStates(FlatBufferBuilder builder, VectorOffset inventoryCurrencyStatesOffset) { builder.AddOffset(2, inventoryCurrencyStatesOffset.Value, 0); }
			public static VectorOffset CreateInventoryCurrencyStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<InventoryCurrencyState.FbInventoryCurrencyState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateInventoryCurrencyStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<InventoryCurrencyState.FbInventoryCurrencyState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartInventoryCurrencyStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddCosmeticStates(FlatBufferBuilder builder, VectorOffset cosmeticStatesOffset) { builder.AddOffset(3, cosmeticStatesOffset.Value, 0); }
			public static VectorOffset CreateCosmeticStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CosmeticState.FbCosmeticState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateCosmeticStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CosmeticState.FbCosmeticState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartCosmeticStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void  AddTrinketStates(FlatBufferBuilder builder, VectorOffset trinketStatesOffset) { builder.AddOffset(4, trinketStatesOffset.Value, 0); }
			public static VectorOffset CreateTrinketStatesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<TrinketState.FbTrinketState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateTrinketStatesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<TrinketState.FbTrinketState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartTrinketStatesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void  AddTrinketStatesForDailiesRestore(FlatBufferBuilder builder, VectorOffset trinketStatesForDailiesRestoreOffset) { builder.AddOffset(5, trinketStatesForDailiesRestoreOffset.Value, 0); }
			public static VectorOffset CreateTrinketStatesForDailiesRestoreVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<TrinketState.FbTrinketState>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateTrinketStatesForDailiesRestoreVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<TrinketState.FbTrinketState>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartTrinketStatesForDailiesRestoreVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddTrinketStatesForDailiesRestoreIsSet(FlatBufferBuilder builder, bool trinketStatesForDailiesRestoreIsSet) { builder.AddBool(6, trinketStatesForDailiesRestoreIsSet, false); }
			public static void AddFavoriteTrinketDataIds(FlatBufferBuilder builder, VectorOffset favoriteTrinketDataIdsOffset) { builder.AddOffset(7, favoriteTrinketDataIdsOffset.Value, 0); }
			public static VectorOffset CreateFavoriteTrinketDataIdsVector(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateFavoriteTrinketDataIdsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartFavoriteTrinketDataIdsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddCharacterBodyTint(FlatBufferBuilder builder, Offset<FixColor3.FbFixColor3> characterBodyTintOffset) { builder.AddStruct(8, characterBodyTintOffset.Value, 0); }
			public static void AddCharacterBodyTintHasValue(FlatBufferBuilder builder, bool characterBodyTintHasValue) { builder.AddBool(9, characterBodyTintHasValue, false); }
			public static void AddCharacterHairTints(FlatBufferBuilder builder, VectorOffset characterHairTintsOffset) { builder.AddOffset(10, characterHairTintsOffset.Value, 0); }
			/// <summary>
			/// Hair tint vectors use 12-byte elements because they hold the structs themselves. The
			/// caller must then pack each struct, from last to first, before calling EndVector.
			/// </summary>
			public static void StartCharacterHairTintsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(12, numElems, 4); }
			public static void AddCharacterHairTintsHasValue(FlatBufferBuilder builder, bool characterHairTintsHasValue) { builder.AddBool(11, characterHairTintsHasValue, false); }
			public static void AddCharacterFaceDecals(FlatBufferBuilder builder, VectorOffset characterFaceDecalsOffset) { builder.AddOffset(12, characterFaceDecalsOffset.Value, 0); }
			public static VectorOffset CreateCharacterFaceDecalsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
			public static VectorOffset CreateCharacterFaceDecalsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
			public static void StartCharacterFaceDecalsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
			public static void AddCharacterFaceDecalsHasValue(FlatBufferBuilder builder, bool characterFaceDecalsHasValue) { builder.AddBool(13, characterFaceDecalsHasValue, false); }
			public static void AddCosmeticDataIdPlaying(FlatBufferBuilder builder, StringOffset cosmeticDataIdPlayingOffset) { builder.AddOffset(14, cosmeticDataIdPlayingOffset.Value, 0); }
			public static void AddResetCharacterAppearanceJson(FlatBufferBuilder builder, StringOffset resetCharacterAppearanceJsonOffset) { builder.AddOffset(15, resetCharacterAppearanceJsonOffset.Value, 0); }
			public static Offset<FbInventoryContext> EndFbInventoryContext(FlatBufferBuilder builder) { return new Offset<FbInventoryContext>(builder.EndTable()); }
			public InventoryContext UnPack() {
				var _o = new InventoryContext();
				return UnPackTo(_o);
			}
			/// <summary>
			/// Overwrites every field of an existing instance. Unlike CopyTo, it assigns new list
			/// objects, so references callers held to the old lists no longer track this instance.
			/// </summary>
			public InventoryContext UnPackTo(InventoryContext _o) {
				_o.ownerHandle = OwnerHandle.HasValue ? OwnerHandle.Value.UnPack() : default(EntityHandle);
				// The cache is cleared before the slot list is replaced, so it cannot keep records
				// from the previous list.
				_o.inventoryStatesCache.Clear();
				// An entry whose table cannot be read is added as null rather than skipped, so
				// indices still line up with the buffer.
				_o.inventoryStates = new List<InventoryState>(); for (int _j = 0; _j < InventoryStatesLength; ++_j) { _o.inventoryStates.Add(InventoryStates(_j).HasValue ? InventoryStates(_j).Value.UnPack() : null); }
				_o.inventoryCurrencyStates = new List<InventoryCurrencyState>(); for (int _j = 0; _j < InventoryCurrencyStatesLength; ++_j) { _o.inventoryCurrencyStates.Add(InventoryCurrencyStates(_j).HasValue ? InventoryCurrencyStates(_j).Value.UnPack() : null); }
				_o.cosmeticStates = new List<CosmeticState>(); for (int _j = 0; _j < CosmeticStatesLength; ++_j) { _o.cosmeticStates.Add(CosmeticStates(_j).HasValue ? CosmeticStates(_j).Value.UnPack() : null); }
				_o.trinketStates = new List<TrinketState>(); for (int _j = 0; _j < TrinketStatesLength; ++_j) { _o.trinketStates.Add(TrinketStates(_j).HasValue ? TrinketStates(_j).Value.UnPack() : null); }
				_o.trinketStatesForDailiesRestore = new List<TrinketState>(); for (int _j = 0; _j < TrinketStatesForDailiesRestoreLength; ++_j) { _o.trinketStatesForDailiesRestore.Add(TrinketStatesForDailiesRestore(_j).HasValue ? TrinketStatesForDailiesRestore(_j).Value.UnPack() : null); }
				_o.trinketStatesForDailiesRestoreIsSet = TrinketStatesForDailiesRestoreIsSet;
				_o.favoriteTrinketDataIds = new List<string>(); for (int _j = 0; _j < FavoriteTrinketDataIdsLength; ++_j) { _o.favoriteTrinketDataIds.Add(FavoriteTrinketDataIds(_j)); }
				_o.characterBodyTint = CharacterBodyTint.HasValue ? CharacterBodyTint.Value.UnPack() : default(FixColor3);
				_o.characterBodyTintHasValue = CharacterBodyTintHasValue;
				_o.characterHairTints = new List<FixColor3>(); for (int _j = 0; _j < CharacterHairTintsLength; ++_j) { _o.characterHairTints.Add(CharacterHairTints(_j).HasValue ? CharacterHairTints(_j).Value.UnPack() : default(FixColor3)); }
				_o.characterHairTintsHasValue = CharacterHairTintsHasValue;
				_o.characterFaceDecals = new List<CharacterFaceDecalPlacement>(); for (int _j = 0; _j < CharacterFaceDecalsLength; ++_j) { _o.characterFaceDecals.Add(CharacterFaceDecals(_j).HasValue ? CharacterFaceDecals(_j).Value.UnPack() : null); }
				_o.characterFaceDecalsHasValue = CharacterFaceDecalsHasValue;
				// Absent string fields become null here, not the empty string the constructor
				// starts with.
				_o.cosmeticDataIdPlaying = CosmeticDataIdPlaying;
				_o.resetCharacterAppearanceJson = ResetCharacterAppearanceJson;
				return _o;
			}
			/// <summary>
			/// A null context packs to the default offset, which is 0.
			/// </summary>
			public static Offset<FbInventoryContext> Pack(FlatBufferBuilder builder, InventoryContext _o, IFlatBufferContext context) {
				if (_o == null) return default(Offset<FbInventoryContext>);
				var _inventoryStates = default(VectorOffset);
				// Each child list is packed into its own tables, and then into an offset vector,
				// before CreateFbInventoryContext opens the parent table.
				if (_o.inventoryStates != null) { var __inventoryStates = new Offset<InventoryState.FbInventoryState>[_o.inventoryStates.Count]; for (int _j = 0; _j < __inventoryStates.Length; ++_j) { __inventoryStates[_j] = InventoryState.FbInventoryState.Pack(builder, _o.inventoryStates[_j], context); } _inventoryStates = CreateInventoryStatesVector(builder, context, __inventoryStates); }
				var _inventoryCurrencyStates = default(VectorOffset);
				if (_o.inventoryCurrencyStates != null) { var __inventoryCurrencyStates = new Offset<InventoryCurrencyState.FbInventoryCurrencyState>[_o.inventoryCurrencyStates.Count]; for (int _j = 0; _j < __inventoryCurrencyStates.Length; ++_j) { __inventoryCurrencyStates[_j] = InventoryCurrencyState.FbInventoryCurrencyState.Pack(builder, _o.inventoryCurrencyStates[_j], context); } _inventoryCurrencyStates = CreateInventoryCurrencyStatesVector(builder, context, __inventoryCurrencyStates); }
				var _cosmeticStates = default(VectorOffset);
				if (_o.cosmeticStates != null) { var __cosmeticStates = new Offset<CosmeticState.FbCosmeticState>[_o.cosmeticStates.Count]; for (int _j = 0; _j < __cosmeticStates.Length; ++_j) { __cosmeticStates[_j] = CosmeticState.FbCosmeticState.Pack(builder, _o.cosmeticStates[_j], context); } _cosmeticStates = CreateCosmeticStatesVector(builder, context, __cosmeticStates); }
				var _trinketStates = default(VectorOffset);
				if (_o.trinketStates != null) { var __trinketStates = new Offset<TrinketState.FbTrinketState>[_o.trinketStates.Count]; for (int _j = 0; _j < __trinketStates.Length; ++_j) { __trinketStates[_j] = TrinketState.FbTrinketState.Pack(builder, _o.trinketStates[_j], context); } _trinketStates = CreateTrinketStatesVector(builder, context, __trinketStates); }
				var _trinketStatesForDailiesRestore = default(VectorOffset);
				if (_o.trinketStatesForDailiesRestore != null) { var __trinketStatesForDailiesRestore = new Offset<TrinketState.FbTrinketState>[_o.trinketStatesForDailiesRestore.Count]; for (int _j = 0; _j < __trinketStatesForDailiesRestore.Length; ++_j) { __trinketStatesForDailiesRestore[_j] = TrinketState.FbTrinketState.Pack(builder, _o.trinketStatesForDailiesRestore[_j], context); } _trinketStatesForDailiesRestore = CreateTrinketStatesForDailiesRestoreVector(builder, context, __trinketStatesForDailiesRestore); }
				var _favoriteTrinketDataIds = default(VectorOffset);
				if (_o.favoriteTrinketDataIds != null)
				{
					var __favoriteTrinketDataIds = new StringOffset[_o.favoriteTrinketDataIds.Count];
					for (int _j = 0; _j < __favoriteTrinketDataIds.Length; ++_j)
					{
						__favoriteTrinketDataIds[_j] = builder.CreateString(_o.favoriteTrinketDataIds[_j]);
					}
					_favoriteTrinketDataIds = CreateFavoriteTrinketDataIdsVector(builder, context, __favoriteTrinketDataIds);
				}
				var _characterHairTints = default(VectorOffset);
				// Packs the 12-byte tint structs directly into the vector, from last to first, so
				// they read back in list order.
				if (_o.characterHairTints != null) { StartCharacterHairTintsVector(builder, _o.characterHairTints.Count); for (int _j = _o.characterHairTints.Count - 1; _j >= 0; --_j) { FixColor3.FbFixColor3.Pack(builder, _o.characterHairTints[_j], context); } _characterHairTints = builder.EndVector(); }
				var _characterFaceDecals = default(VectorOffset);
				if (_o.characterFaceDecals != null) { var __characterFaceDecals = new Offset<CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement>[_o.characterFaceDecals.Count]; for (int _j = 0; _j < __characterFaceDecals.Length; ++_j) { __characterFaceDecals[_j] = CharacterFaceDecalPlacement.FbCharacterFaceDecalPlacement.Pack(builder, _o.characterFaceDecals[_j], context); } _characterFaceDecals = CreateCharacterFaceDecalsVector(builder, context, __characterFaceDecals); }
				// Null strings are left out of the table entirely. An empty string is written, and
				// reads back as empty.
				var _cosmeticDataIdPlaying = _o.cosmeticDataIdPlaying == null ? default(StringOffset) : builder.CreateString(_o.cosmeticDataIdPlaying);
				var _resetCharacterAppearanceJson = _o.resetCharacterAppearanceJson == null ? default(StringOffset) : builder.CreateString(_o.resetCharacterAppearanceJson);
				return CreateFbInventoryContext(builder, context,
					_o.ownerHandle,
					_inventoryStates,
					_inventoryCurrencyStates,
					_cosmeticStates,
					_trinketStates,
					_trinketStatesForDailiesRestore,
					_o.trinketStatesForDailiesRestoreIsSet,
					_favoriteTrinketDataIds,
					_o.characterBodyTint,
					_o.characterBodyTintHasValue,
					_characterHairTints,
					_o.characterHairTintsHasValue,
					_characterFaceDecals,
					_o.characterFaceDecalsHasValue,
					_cosmeticDataIdPlaying,
					_resetCharacterAppearanceJson);
			}
		}
		#endregion
	}
}
