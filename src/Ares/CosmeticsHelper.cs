/*
 * Manages a player unit's cosmetics on top of InventoryDB: which it owns, which one sits in each
 * slot for each character class, and which one is playing. Attach and detach both go through
 * ChangeCosmeticImpl, which checks the class filter, ownership and existing attachment. It then
 * clears the slot's previous occupant, writes the inventory and queues a matching
 * WorldStateChanges entry. Slots that require a default are refilled from GlobalGameData's default
 * cosmetics when they end up empty, so the bulk setters detach everything, attach the requested
 * set, then fill any remaining default slots. Reads scan the unit's cosmetic states linearly and
 * fill caller-supplied or pooled lists.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {
	public static class CosmeticsHelper {
		/// <summary>
		/// Ownership means the unit has a cosmetic state with this guid, whatever its attached
		/// slot. The scan is linear over all states and returns on the first match.
		/// </summary>
		public static bool IsCosmeticOwned(EntityHandle unitPlayerHandle, string cosmeticDataId, InventoryDB.IReadonly inventoryDbRo) {
			var cosmeticStates = inventoryDbRo.GetCosmeticStates(unitPlayerHandle);

			foreach (CosmeticState cosmeticState in cosmeticStates) {
				if (cosmeticState.GetCosmeticGuid() == cosmeticDataId) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Overrides the cosmetics owned.
		/// </summary>
		/// <remarks>User Permissions: Server.</remarks>
		public static void SetCosmeticsOwned(EntityHandle unitPlayerHandle, IEnumerable<string> cosmeticsOwned, InventoryDB inventoryDb, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
			GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
			using var _ = GenericPools.GetHashSet(out HashSet<string> cosmeticGuids, cosmeticsOwned);
			
			// Always own the default cosmetics
			foreach (CosmeticData cosmeticData in globalGameData.GetDefaultCosmetics()) {
				cosmeticGuids.Add(cosmeticData.Guid);
			}

			using var __ = GenericPools.GetList(out List<CosmeticStateInit> cosmeticStateInits);
			foreach (string guid in cosmeticGuids) {
				var init = new CosmeticStateInit() {
					cosmeticGuid = guid,
					cosmeticSlot = CosmeticSlotType.None,
				};
				
				// A guid the asset library doesn't know is still stored as owned, only with slot
				// None.
				if (assetLibrary.TryGetData(guid, out CosmeticData cosmeticData, false)) {
					init.cosmeticSlot = cosmeticData.CosmeticSlotType;
				}
				cosmeticStateInits.Add(init);
			}
			
			inventoryDb.SetCosmeticsOwned(unitPlayerHandle, cosmeticStateInits);
			
			worldStateChanges.Add(new WorldStateChangeCosmeticsOwnedUpdated(unitPlayerHandle, cosmeticGuids));
		}
		
		/// <summary>
		/// Resolves the unit's class and defers to the overload below; the list passed in is
		/// cleared, filled and returned as the same instance.
		/// </summary>
		public static List<CosmeticState> GetAttachedCosmetics(List<CosmeticState> inList, EntityHandle unitPlayerHandle, InventoryDB.IReadonly inventoryDbRo, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary) {
			// Every unit's equipment visuals ask (enemies too, which have no class): a unit without a class has none attached.
			CharacterClassType characterClassType = CharacterClassDBHelper.GetCharacterClassType(unitPlayerHandle, characterClassDbRo, assetLibrary, expectToFind: false);
			return GetAttachedCosmetics(inList, unitPlayerHandle, characterClassType, inventoryDbRo);
		}

		/// <summary>
		/// inList is always cleared first, and with class NONE it comes back empty. A state counts
		/// as attached when its slot for this class is anything but None, since the attached slot
		/// is kept per class.
		/// </summary>
		public static List<CosmeticState> GetAttachedCosmetics(List<CosmeticState> inList, EntityHandle unitPlayerHandle, CharacterClassType characterClassType, InventoryDB.IReadonly inventoryDbRo) {
			inList.Clear();

			if (characterClassType == CharacterClassType.NONE) {
				return inList;
			}
			
			var cosmeticStates = inventoryDbRo.GetCosmeticStates(unitPlayerHandle);
			foreach (CosmeticState cosmeticState in cosmeticStates) {
				if (cosmeticState.GetAttachedSlot(characterClassType) != CosmeticSlotType.None) {
					inList.Add(cosmeticState);
				}
			}
			return inList;
		}
		
		/// <summary>
		/// Resolves the class with the lookup's default expectation and returns CosmeticData rather
		/// than states.
		/// </summary>
		public static List<CosmeticData> GetAttachedCosmetics(List<CosmeticData> inList, EntityHandle unitPlayerHandle, InventoryDB.IReadonly inventoryDbRo, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary) {
			CharacterClassType characterClassType = CharacterClassDBHelper.GetCharacterClassType(unitPlayerHandle, characterClassDbRo, assetLibrary);
			return GetAttachedCosmetics(inList, unitPlayerHandle, characterClassType, inventoryDbRo, assetLibrary);
		}

		/// <summary>
		/// Collects attached states into a pooled list, then maps each guid to its CosmeticData.
		/// States whose guid the asset library doesn't know are dropped, so the result can be
		/// shorter than the attached states.
		/// </summary>
		public static List<CosmeticData> GetAttachedCosmetics(List<CosmeticData> inList, EntityHandle unitPlayerHandle, CharacterClassType characterClassType, InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary) {
			inList.Clear();
			
			using var _ = GenericPools.GetList(out List<CosmeticState> cosmeticStates);
			var attachedCosmetics = GetAttachedCosmetics(cosmeticStates, unitPlayerHandle, characterClassType, inventoryDbRo);
			foreach (CosmeticState cosmeticState in attachedCosmetics) {
				if (assetLibrary.TryGetData(cosmeticState.GetCosmeticGuid(), out CosmeticData cosmeticData)) {
					inList.Add(cosmeticData);
				}
			}
			return inList;
		}
		
		/// <summary>
		/// Expects the unit to have a class, unlike the state-list lookup above that tolerates
		/// none.
		/// </summary>
		public static bool IsCosmeticAttached(EntityHandle unitPlayerHandle, string cosmeticDataId, InventoryDB.IReadonly inventoryDbRo, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary) {
			CharacterClassType characterClassType = CharacterClassDBHelper.GetCharacterClassType(unitPlayerHandle, characterClassDbRo, assetLibrary, expectToFind: true);
			return IsCosmeticAttached(unitPlayerHandle, characterClassType, cosmeticDataId, inventoryDbRo);
		}

		/// <summary>
		/// Only the first state with a matching guid is consulted, and it decides the answer even
		/// if its slot for this class is None. A cosmetic that isn't owned has no state and is
		/// never reported attached.
		/// </summary>
		public static bool IsCosmeticAttached(EntityHandle unitPlayerHandle, CharacterClassType characterClassType, string cosmeticDataId, InventoryDB.IReadonly inventoryDbRo) {
			var cosmeticStates = inventoryDbRo.GetCosmeticStates(unitPlayerHandle);
			foreach (CosmeticState cosmeticState in cosmeticStates) {
				if (cosmeticState.GetCosmeticGuid() == cosmeticDataId) {
					return (cosmeticState.GetAttachedSlot(characterClassType) != CosmeticSlotType.None);
				}
			}

			return false;
		}

		/// <param name="primaryClass">Used to abstract the characterClass, so that server does not need the persistence</param>
		public static void SetCosmeticsAttached(EntityHandle unitPlayerHandle, CharacterClassType primaryClass, IEnumerable<CosmeticState> cosmeticsAttached, InventoryDB inventoryDb, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
			// The snapshot is taken before detaching, so defaults attached during this loop are
			// not detached again.
			using (var _ = GenericPools.GetList(out List<CosmeticState> cosmeticsCurrentlyAttached)) {
				// Remove attached ones
				var attachedCosmetics = GetAttachedCosmetics(cosmeticsCurrentlyAttached, unitPlayerHandle, primaryClass, inventoryDb);
				foreach (CosmeticState cosmeticState in attachedCosmetics) {
					if (assetLibrary.TryGetData(cosmeticState.GetCosmeticGuid(), out CosmeticData cosmeticData)) {
						DetachCosmetic(unitPlayerHandle, primaryClass, cosmeticData, inventoryDb, assetLibrary, worldStateChanges);
					}
				}
			}

			foreach (CosmeticState cosmeticState in cosmeticsAttached) {
				string guid = cosmeticState.GetCosmeticGuid();
				CosmeticSlotType cosmeticSlot = cosmeticState.GetAttachedSlot(primaryClass);

				if (cosmeticSlot != CosmeticSlotType.None && assetLibrary.TryGetData(guid, out CosmeticData cosmeticData)) {
					AttachCosmetic(unitPlayerHandle, primaryClass, cosmeticData, cosmeticSlot, inventoryDb, assetLibrary, worldStateChanges);
				}
			}

			SetCosmeticSlotsToDefaultsIfNecessary(unitPlayerHandle, primaryClass, inventoryDb, assetLibrary, worldStateChanges);
		}

		/// <summary>
		/// Same replace-all flow across every class: detach everything attached for each class,
		/// attach the class-independent items under CharacterClassType.C01, and attach each
		/// per-class group under its own class. A final pass then fills required default slots for
		/// every class. Each cosmetic's class filter is checked against the class it is attached
		/// under, so an all-classes item whose filter excludes C01 ends up detached.
		/// </summary>
		public static void SetCosmeticsAttached(
				EntityHandle unitPlayerHandle,
				IEnumerable<CosmeticItem> attachedCosmeticItemsAllClasses,
				IEnumerable<ClassCosmeticItems> attachedCosmeticItemsPerClass,
				InventoryDB inventoryDb,
				AssetLibrary assetLibrary,
				WorldStateChanges worldStateChanges) {
			using (var _ = GenericPools.GetList(out List<CosmeticState> cosmeticsCurrentlyAttached)) {
				// Remove attached ones
				foreach (CharacterClassType primaryClass in CharacterClassTypeHelper.AllCharacterClasses) {
					// GetAttachedCosmetics clears the pooled list on each call, so one list serves
					// every class.
					var attachedCosmetics = GetAttachedCosmetics(cosmeticsCurrentlyAttached, unitPlayerHandle, primaryClass, inventoryDb);
					foreach (CosmeticState cosmeticState in attachedCosmetics) {
						if (assetLibrary.TryGetData(cosmeticState.GetCosmeticGuid(), out CosmeticData cosmeticData)) {
							DetachCosmetic(unitPlayerHandle, primaryClass, cosmeticData, inventoryDb, assetLibrary, worldStateChanges);
						}
					}
				}
			}

			foreach (CosmeticItem cosmeticItem in attachedCosmeticItemsAllClasses) {
				string guid = cosmeticItem.GetCosmeticGuid();
				CosmeticSlotType cosmeticSlot = cosmeticItem.GetAttachedSlot();

				if (cosmeticSlot != CosmeticSlotType.None && assetLibrary.TryGetData(guid, out CosmeticData cosmeticData)) {
					AttachCosmetic(unitPlayerHandle, CharacterClassType.C01, cosmeticData, cosmeticSlot, inventoryDb, assetLibrary, worldStateChanges);
				}
			}
			
			foreach (ClassCosmeticItems cosmeticItemsClass in attachedCosmeticItemsPerClass) {
				foreach (CosmeticItem cosmeticItem in cosmeticItemsClass.cosmeticItems) {
					string guid = cosmeticItem.GetCosmeticGuid();
					CosmeticSlotType cosmeticSlot = cosmeticItem.GetAttachedSlot();

					if (cosmeticSlot != CosmeticSlotType.None && assetLibrary.TryGetData(guid, out CosmeticData cosmeticData)) {
						AttachCosmetic(unitPlayerHandle, cosmeticItemsClass.characterClassType, cosmeticData, cosmeticSlot, inventoryDb, assetLibrary, worldStateChanges);
					}
				}
			}

			foreach (CharacterClassType primaryClass in CharacterClassTypeHelper.AllCharacterClasses) {
				SetCosmeticSlotsToDefaultsIfNecessary(unitPlayerHandle, primaryClass, inventoryDb, assetLibrary, worldStateChanges);
			}
		}

		/// <summary>
		/// The default-refill flag only matters when detaching, so for an attach it has no effect;
		/// all attach checks happen in ChangeCosmeticImpl.
		/// </summary>
		public static void AttachCosmetic(EntityHandle unitPlayerHandle, CharacterClassType primaryClass, CosmeticData cosmeticData, CosmeticSlotType attachedSlot, InventoryDB inventoryDb, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
			ChangeCosmeticImpl(unitPlayerHandle, primaryClass, cosmeticData, attachedSlot, attachDefaultIfNecessary: true, inventoryDb, assetLibrary, worldStateChanges);
		}

		/// <summary>
		/// Public detaches always refill a required slot with its default afterwards.
		/// </summary>
		public static void DetachCosmetic(EntityHandle unitPlayerHandle, CharacterClassType primaryClass, CosmeticData cosmeticData, InventoryDB inventoryDb, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
			DetachCosmetic(unitPlayerHandle, primaryClass, cosmeticData, attachDefaultIfNecessary: true, inventoryDb, assetLibrary, worldStateChanges);
		}

		/// <summary>
		/// This form lets ChangeCosmeticImpl clear a slot's previous occupant without refilling it,
		/// since the new cosmetic is about to take that slot.
		/// </summary>
		private static void DetachCosmetic(
				EntityHandle unitPlayerHandle,
				CharacterClassType primaryClass,
				CosmeticData cosmeticData,
				bool attachDefaultIfNecessary,
				InventoryDB inventoryDb,
				AssetLibrary assetLibrary,
				WorldStateChanges worldStateChanges) {
			ChangeCosmeticImpl(unitPlayerHandle, primaryClass, cosmeticData, CosmeticSlotType.None, attachDefaultIfNecessary, inventoryDb, assetLibrary, worldStateChanges);
		}

		/// <summary>
		/// attachedSlot None means detach, and any other value means attach to that slot. A failing
		/// attach check returns before the inventory is touched, so no change is queued. The
		/// exception is the class-filter rejection, which detaches the cosmetic for this class.
		/// </summary>
		private static void ChangeCosmeticImpl(EntityHandle unitPlayerHandle, CharacterClassType primaryClass, CosmeticData cosmeticData, CosmeticSlotType attachedSlot, bool attachDefaultIfNecessary, InventoryDB inventoryDb, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
			if (attachedSlot != CosmeticSlotType.None) {
				IReadOnlyList<CharacterClassType> characterClassFilter = cosmeticData.CharacterClassFilter;
				// An empty filter lets every class use the cosmetic. On a mismatch the cosmetic is
				// detached for this class, and that detach also refills the slot's default if the
				// slot requires one.
				if (characterClassFilter.Count > 0 && !characterClassFilter.Contains(primaryClass)) {
					Log.Info(LogGroups.Gameplay, $"AttachCosmetic failed. Player {unitPlayerHandle} is of primary class {primaryClass}, but the cosmetic {cosmeticData.DebugName} is not valid for this class.");
					DetachCosmetic(unitPlayerHandle, primaryClass, cosmeticData, inventoryDb, assetLibrary, worldStateChanges);
					return;
				}
				
				if (!IsCosmeticOwned(unitPlayerHandle, cosmeticData.Guid, inventoryDb)) {
					Log.Info(LogGroups.Gameplay, $"AttachCosmetic failed.  Player {unitPlayerHandle} doesn't own cosmetic {cosmeticData.DebugName}.");
					return;
				}
				
				// Any non-None slot counts as attached, so a cosmetic already in one slot is not
				// moved to another by this call.
				if (IsCosmeticAttached(unitPlayerHandle, primaryClass, cosmeticData.Guid, inventoryDb)) {
					return;
				}
				
				// detach the previously-attached cosmetic for the given slot, where applicable
				if (TryGetCosmeticInSlot(unitPlayerHandle, primaryClass, attachedSlot, inventoryDb, assetLibrary, out CosmeticData cosmeticDataPrevious)) {
					DetachCosmetic(unitPlayerHandle, primaryClass, cosmeticDataPrevious, attachDefaultIfNecessary: false, inventoryDb, assetLibrary, worldStateChanges);
				}
			}
			
			// A detach runs no ownership or attachment check, so the inventory write and change
			// entry happen even if the cosmetic was not attached.
			inventoryDb.AttachCosmetic(unitPlayerHandle, primaryClass, cosmeticData.Guid, attachedSlot);

			worldStateChanges.Add(new WorldStateChangePlayerCosmeticChanged(unitPlayerHandle, primaryClass, cosmeticData.Guid, attachedSlot != CosmeticSlotType.None));
			
			if (attachDefaultIfNecessary) {
				// Uses the cosmetic's own slot type, because attachedSlot is None on this path.
				// For example, detaching the only cosmetic in a required slot attaches the class
				// default, which re-enters this method as an attach.
				if (attachedSlot == CosmeticSlotType.None && CosmeticSlotTypeHelper.DoesRequireDefaultAttached(cosmeticData.CosmeticSlotType)) {
					SetCosmeticSlotToDefaultIfNecessary(unitPlayerHandle, primaryClass, cosmeticData.CosmeticSlotType, inventoryDb, assetLibrary, worldStateChanges);
				}
			}
		}
		
		/// <summary>
		/// Ownership is the only gate here. With isPlaying false, whatever the unit has playing is
		/// cleared, not only this cosmetic, and the queued change still names this guid.
		/// </summary>
		public static void PlayCosmetic(EntityHandle unitPlayerHandle, CosmeticData cosmeticData, bool isPlaying, bool isScheduled, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
			// Don't need to worry about attached here (for clients)
			// because we don't have to worry about updating UI after.
			
			InventoryDB inventoryDB = worldState.GetInventoryDB();
			if (!IsCosmeticOwned(unitPlayerHandle, cosmeticData.Guid, inventoryDB)) {
				Log.Info(LogGroups.Gameplay, $"PlayCosmetic failed.  Player {unitPlayerHandle} doesn't own cosmetic {cosmeticData.DebugName}.");
				return;
			}
			
			if (isPlaying) {
				inventoryDB.SetCosmeticDataIdPlaying(unitPlayerHandle, cosmeticData.Guid);
			} else {
				inventoryDB.ClearCosmeticDataIdPlaying(unitPlayerHandle);
			}

			// Emote-slot cosmetics also update a player record through PlayerRecordHelper under
			// the key given here.
			if (CosmeticSlotTypeHelper.IsEmoteSlot(cosmeticData.CosmeticSlotType)) {
				PlayerRecordHelper.UpdatePlayerRecord(unitPlayerHandle, "IAyChnnr", worldEngine, worldState, assetLibrary, worldStateChanges, true);
			}

			worldStateChanges.Add(new WorldStateChangeCosmeticPlaying(unitPlayerHandle, cosmeticData.Guid, isPlaying, isScheduled));
		}

		/// <summary>
		/// Expects the unit to have a class and defers to the class-based overload.
		/// </summary>
		public static bool TryGetCosmeticInSlot(EntityHandle unitPlayerHandle, CosmeticSlotType cosmeticSlotType, InventoryDB.IReadonly inventoryDbRo, CharacterClassDB.IReadonly characterClassDbRo, AssetLibrary assetLibrary, out CosmeticData cosmeticData) {
			CharacterClassType characterClassType = CharacterClassDBHelper.GetCharacterClassType(unitPlayerHandle, characterClassDbRo, assetLibrary, expectToFind: true);
			return TryGetCosmeticInSlot(unitPlayerHandle, characterClassType, cosmeticSlotType, inventoryDbRo, assetLibrary, out cosmeticData);
		}

		/// <summary>
		/// Returns the first state whose slot for this class matches. The loop stops there even
		/// when that guid has no CosmeticData, so the result is false with a null output and later
		/// states are not checked.
		/// </summary>
		public static bool TryGetCosmeticInSlot(EntityHandle unitPlayerHandle, CharacterClassType primaryClass, CosmeticSlotType cosmeticSlotType, InventoryDB.IReadonly inventoryDbRo, AssetLibrary assetLibrary, out CosmeticData cosmeticData) {
			bool success = false;
			cosmeticData = null;
			var cosmeticStates = inventoryDbRo.GetCosmeticStates(unitPlayerHandle);
			foreach (CosmeticState cosmeticState in cosmeticStates) {
				if (cosmeticState.GetAttachedSlot(primaryClass) == cosmeticSlotType) {
					success = assetLibrary.TryGetData(cosmeticState.GetCosmeticGuid(), out cosmeticData);
					break;
				}
			}

			return success;
		}

		/// <summary>
		/// Runs the single-slot fill for each slot the helper reports as requiring a default; slots
		/// that already have an occupant are left alone.
		/// </summary>
		public static void SetCosmeticSlotsToDefaultsIfNecessary(EntityHandle unitPlayerHandle, CharacterClassType primaryClass, InventoryDB inventoryDb, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
			IReadOnlyList<CosmeticSlotType> requiresDefaultAttached = CosmeticSlotTypeHelper.GetRequiresDefaultAttachedSlots();
			foreach (CosmeticSlotType requiresDefaultAttachedSlot in requiresDefaultAttached) {
				SetCosmeticSlotToDefaultIfNecessary(unitPlayerHandle, primaryClass, requiresDefaultAttachedSlot, inventoryDb, assetLibrary, worldStateChanges);
			}
		}

		/// <summary>
		/// Does nothing unless the slot requires a default, is empty for this class, and a default
		/// exists for it. The default is then attached through the normal checks, so it must be
		/// owned to stick.
		/// </summary>
		public static void SetCosmeticSlotToDefaultIfNecessary(EntityHandle unitPlayerHandle, CharacterClassType primaryClass, CosmeticSlotType cosmeticSlot, InventoryDB inventoryDb, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
			if (!CosmeticSlotTypeHelper.DoesRequireDefaultAttached(cosmeticSlot)) {
				return;
			}

			if (TryGetCosmeticInSlot(unitPlayerHandle, primaryClass, cosmeticSlot, inventoryDb, assetLibrary, out CosmeticData _)) {
				return;
			}
			
			if (TryGetCosmeticSlotDefault(primaryClass, cosmeticSlot, assetLibrary, out CosmeticData cosmeticDataDefault)) {
				AttachCosmetic(unitPlayerHandle, primaryClass, cosmeticDataDefault, cosmeticSlot, inventoryDb, assetLibrary, worldStateChanges);
			}
		}

		public static bool TryGetCosmeticSlotDefault(CharacterClassType characterClassType, CosmeticSlotType cosmeticSlot, AssetLibrary assetLibrary, out CosmeticData cosmeticDataDefault) {
			return TryGetCosmeticSlotDefault(characterClassType, cosmeticSlot, assetLibrary.GetOrLoadGlobalGameData(), out cosmeticDataDefault);
		}

		/// <summary>
		/// Picks the first default cosmetic, in GlobalGameData order, whose slot matches and whose
		/// class filter is empty or contains the class. For example, defaults [X in slot S with
		/// filter {C01}, Y in slot S with an empty filter] give X for C01 and Y for any other
		/// class. A slot that needs no default returns false without logging, while a missing
		/// default logs an error.
		/// </summary>
		public static bool TryGetCosmeticSlotDefault(CharacterClassType characterClassType, CosmeticSlotType cosmeticSlot, GlobalGameData globalGameData, out CosmeticData cosmeticDataDefault) {
			if (!CosmeticSlotTypeHelper.DoesRequireDefaultAttached(cosmeticSlot)) {
				cosmeticDataDefault = null;
				return false;
			}

			// The caller must pass a real class; NONE would only match defaults with an empty
			// filter.
			Log.Assert(LogGroups.Gameplay, characterClassType != CharacterClassType.NONE);
			
			IReadOnlyList<CosmeticData> defaultCosmetics = globalGameData.GetDefaultCosmetics();
			foreach (CosmeticData defaultCosmetic in defaultCosmetics) {
				if (defaultCosmetic.CosmeticSlotType == cosmeticSlot) {
					// characerClass may be none for placeholder cosmetics
					if (defaultCosmetic.CharacterClassFilter.Count == 0 ||	
					    defaultCosmetic.CharacterClassFilter.Contains(characterClassType)) {
						cosmeticDataDefault = defaultCosmetic;
						return true;
					}
				}
			}

			Log.Error(LogGroups.Gameplay, $"Default cosmetic for slot {cosmeticSlot} for {characterClassType} not found");
			cosmeticDataDefault = null;
			return false;
		}

		/// <summary>
		/// The list is cleared first, so it ends up holding exactly the default guids in
		/// GlobalGameData order, with nothing deduplicated.
		/// </summary>
		public static void CollectDefaultCosmeticsGuids(AssetLibrary assetLibrary, List<string> cosmeticsGuidsCollected) {
			GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
			cosmeticsGuidsCollected.Clear();
			
			foreach (CosmeticData cosmeticData in globalGameData.GetDefaultCosmetics()) {
				cosmeticsGuidsCollected.Add(cosmeticData.Guid);
			}
		}
		
		/// <summary>
		/// True only when the bundle is non-empty and every cosmetic in it uses slotType. An empty
		/// bundle returns false rather than the true the loop alone would give.
		/// </summary>
		public static bool IsBundleOnlyCosmeticType(CosmeticBundleData cosmeticBundleData, CosmeticSlotType slotType) {
			if (cosmeticBundleData.Cosmetics.Count == 0) {
				return false;
			}
			
			foreach (CosmeticData cosmeticData in cosmeticBundleData.Cosmetics) {
				if (cosmeticData.CosmeticSlotType != slotType) {
					return false;
				}
			}
			
			return true;
		}
	}
}
