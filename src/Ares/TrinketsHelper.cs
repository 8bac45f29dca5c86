/*
 * Manages a player's trinkets in the world state: listing them from the asset library, favoriting,
 * unlocking, equipping per character class, and backing up and restoring them around daily
 * challenges. Entry points resolve trinket ids through the AssetLibrary and read or write the
 * InventoryDB held in WorldState, usually skipping ids that fail to resolve or are flagged as work
 * in progress. Equipping and unequipping go through the two Impl methods, which flip the per-class
 * equipped flag and, for the player's current class, add or remove the trinket's status effect and
 * set bonus stats, then refresh max health and mana. Batch operations pass notifyUpdated as false
 * and emit one equipped-list change at the end, and the Notify helpers push the resulting id lists
 * into WorldStateChanges. Pooled lists and sets from GenericPools are held by using declarations,
 * so they are valid only until the method that took them returns.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System;
using System.Collections.Generic;
using LansaLix.Ares.Networking;

namespace LansaLix.Ares
{
    /// <summary>
    /// Holds no data between calls; every method takes the world state, asset library and change
    /// list it works on as arguments.
    /// </summary>
    public static class TrinketsHelper
    {
        /// <summary>
        /// Fills value with every TrinketData in the asset library except those marked work in
        /// progress. The caller's list is cleared first, so earlier contents never survive, and the
        /// method returns true in every case.
        /// </summary>
        public static bool TryGetCurrentSeasonTrinkets(List<TrinketData> value, AssetLibrary assetLibrary)
        {
            bool outGotData = true;

            // Return all trinkets as of now
            value.Clear();
            value.AddRange(assetLibrary.GetDataList<TrinketData>());

            // Walking backward lets RemoveAt shrink the list without skipping the element that
            // shifts into the removed slot; for [A, B(wip), C] the loop visits C, then B
            // (removed), then A, leaving [A, C].
            for (var i = value.Count - 1; i >= 0; i--)
            {
                if (value[i].IsWorkInProgress)
                {
                    value.RemoveAt(i);
                }
            }

            return outGotData;
        }

        #region Unlocked favorites

        /// <summary>
        /// Replaces the player's favorite list with the given ids after dropping any id that does
        /// not resolve to a TrinketData or resolves to one flagged work in progress.
        /// </summary>
        public static void SetTrinketsFavorited(EntityHandle playerUnitHandle, IEnumerable<string> setTrinketFavoriteDataIds, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var inventoryDB = worldState.GetInventoryDB();

            // The input is copied into a pooled work list, so filtering never changes the caller's
            // sequence; the list goes back to the pool when the method returns.
            using var _1 = GenericPools.GetList(out var setTrinketFavoriteDataIdsWorkList, setTrinketFavoriteDataIds);

            for (var i = setTrinketFavoriteDataIdsWorkList.Count - 1; i >= 0; i--)
            {
                // The id is dropped when the lookup fails, and the || short-circuits, so
                // IsWorkInProgress is read only for a resolved trinket.
                if (!assetLibrary.TryGetData(setTrinketFavoriteDataIdsWorkList[i], out TrinketData trinketData, true) || trinketData.IsWorkInProgress)
                {
                    setTrinketFavoriteDataIdsWorkList.RemoveAt(i);
                }
            }

            inventoryDB.TrySetFavoriteTrinketDataIds(playerUnitHandle, setTrinketFavoriteDataIdsWorkList);
        }

        /// <summary>
        /// Returns true only when the id resolves in the asset library and the inventory reports a
        /// favorite state for it. value stays false on any failure, so callers must check the
        /// return before trusting it.
        /// </summary>
        public static bool TryGetTrinketIsFavorited(EntityHandle playerUnitHandle, string trinketDataId, out bool value, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var inventoryDBRo = worldStateRo.GetInventoryDBRo();

            var outRetrieveValueSucceeded = false;
            value = false;

            // The && short-circuits, so the inventory is not queried for an id the asset library
            // cannot resolve.
            if (assetLibrary.TryGetData(trinketDataId, out TrinketData _, true) && inventoryDBRo.TryGetTrinketIsFavorited(playerUnitHandle, trinketDataId, out value))
            {
                outRetrieveValueSucceeded = true;
            }

            return outRetrieveValueSucceeded;
        }

        /// <summary>
        /// Adds one favorite after confirming the id resolves in the asset library; the result is
        /// whatever success the inventory add reports.
        /// </summary>
        public static bool TryAddTrinketFavorited(EntityHandle playerUnitHandle, string setTrinketFavoriteDataId, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var outIsSuccess = false;

            var inventoryDB = worldState.GetInventoryDB();

            if (assetLibrary.TryGetData(setTrinketFavoriteDataId, out TrinketData trinketData, true) && inventoryDB.TryAddFavoriteTrinketDataId(playerUnitHandle, setTrinketFavoriteDataId))
            {
                outIsSuccess = true;
            }

            return outIsSuccess;
        }

        /// <summary>
        /// Removes one favorite; the id must still resolve in the asset library, and success then
        /// depends on the inventory removal.
        /// </summary>
        public static bool TryRemoveTrinketFavorited(EntityHandle playerUnitHandle, string setTrinketFavoriteDataId, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var outIsSuccess = false;

            var inventoryDB = worldState.GetInventoryDB();

            if (assetLibrary.TryGetData(setTrinketFavoriteDataId, out TrinketData trinketData, true))
            {
                if (inventoryDB.TryRemoveFavoriteTrinketDataId(playerUnitHandle, setTrinketFavoriteDataId))
                {
                    outIsSuccess = true;
                }
            }

            return outIsSuccess;
        }

        #endregion

        #region Unlocked trinkets

        /// <summary>
        /// Lists every unlocked trinket regardless of equipped flags; the shared implementation
        /// decides how unresolvable entries affect the return value.
        /// </summary>
        public static bool TryGetPlayerUnlockedTrinkets(EntityHandle playerUnitHandle, List<TrinketData> results, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return TryGetPlayerTrinketsForCurrentClassImpl(playerUnitHandle: playerUnitHandle, onlyEquipped: false, results: results, worldStateRo: worldStateRo, assetLibrary: assetLibrary);
        }

        #endregion

        #region Equipped trinkets

        /// <summary>
        /// Lists only trinkets whose equipped flag is set for the player's current character class.
        /// </summary>
        public static bool TryGetPlayerEquippedTrinketsForCurrentClass(EntityHandle playerUnitHandle, List<TrinketData> results, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            return TryGetPlayerTrinketsForCurrentClassImpl(playerUnitHandle: playerUnitHandle, onlyEquipped: true, results: results, worldStateRo: worldStateRo, assetLibrary: assetLibrary);
        }

        /// <summary>
        /// Clears results, then walks the player's unlocked trinket states. It returns false when
        /// the inventory or class lookup fails, leaving results empty, and also when any considered
        /// state fails to resolve or is work in progress, although valid entries are still added.
        /// Example: three equipped states where one is work in progress give two results and a
        /// false return, which is why some callers also accept a non-empty list.
        /// </summary>
        public static bool TryGetPlayerTrinketsForCurrentClassImpl(EntityHandle playerUnitHandle, bool onlyEquipped, List<TrinketData> results, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var outIsSuccess = false;

            var inventoryDBRo = worldStateRo.GetInventoryDBRo();

            results.Clear();

            // Both lookups must succeed; the class id decides which equipped flag each state is
            // checked against.
            if (inventoryDBRo.TryGetUnlockedTrinketStates(playerUnitHandle, out var trinketStates) && worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(playerUnitHandle, out var characterClassDataId, true))
            {
                outIsSuccess = true;

                foreach (var trinketState in trinketStates)
                {
                    // With onlyEquipped set, states not equipped for the current class are skipped
                    // before resolution, so they cannot turn the result false.
                    if (onlyEquipped && !trinketState.GetIsEquipped(characterClassDataId))
                        continue;

                    // Only resolvable, non-work-in-progress trinkets are added; any other state
                    // sets the result to false, but the loop continues.
                    if (assetLibrary.TryGetData(trinketState.GetTrinketGuid(), out TrinketData trinketData, true) && !trinketData.IsWorkInProgress)
                    {
                        results.Add(trinketData);
                    }
                    else
                    {
                        outIsSuccess = false;
                    }
                }
            }

            return outIsSuccess;
        }

        /// <summary>
        /// Replaces the player's unlocked trinket set with the requested ids plus the game's
        /// default trinkets, and unequips any trinket equipped on the current class that is not in
        /// the new set. Nothing is written when the inventory states or the current class cannot be
        /// read.
        /// </summary>
        public static void SetTrinketsUnlocked(EntityHandle playerUnitHandle, IEnumerable<string> setTrinketsUnlocked, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var inventoryDB = worldState.GetInventoryDB();

            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // A hash set removes duplicate ids and gives the fast Contains and SetEquals checks
            // used below.
            using var _1 = GenericPools.GetHashSet(out var setTrinketsUnlockedLookup, setTrinketsUnlocked);

            // Defaults are merged in so they stay unlocked whatever the caller passes.
            foreach (var trinketDataId in globalGameData.GetDefaultTrinketDataIds())
            {
                setTrinketsUnlockedLookup.Add(trinketDataId);
            }

            var outLookupUpdateNeeded = false;
            var outTrinketsEquippedUpdateNeeded = false;

            if (inventoryDB.TryGetUnlockedTrinketStates(playerUnitHandle, out var currentTrinketStates) && worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(playerUnitHandle, out var characterClassDataId, true))
            {
                // Collects the currently unlocked ids that still resolve, for comparison with the
                // requested set.
                using var _2 = GenericPools.GetHashSet(out HashSet<string> oldUnlockedTrinketsLookup);

                // First pass to check outdated/unequip unlocked trinkets
                foreach (var trinketState in currentTrinketStates)
                {
                    // Only states that still resolve and are not work in progress join the old
                    // set, so a stale entry makes SetEquals fail and forces a rewrite.
                    if (assetLibrary.TryGetData(trinketState.GetTrinketGuid(), out TrinketData trinketData, true) && !trinketData.IsWorkInProgress)
                    {
                        oldUnlockedTrinketsLookup.Add(trinketState.GetTrinketGuid());

                        // Unequip it if it has been revoked
                        if (trinketState.GetIsEquipped(characterClassDataId) && !setTrinketsUnlockedLookup.Contains(trinketState.GetTrinketGuid()))
                        {
                            // notifyUpdated is false here, so a batch of unequips produces a
                            // single equipped-list change at the end rather than one per trinket.
                            outTrinketsEquippedUpdateNeeded |= TrySetTrinketUnequippedImpl(playerUnitHandle, trinketData, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                    }
                    else
                    {
                        // A stale or work-in-progress state counts as an equipped-list change, so
                        // the equipped list is refreshed once the set is rewritten.
                        outTrinketsEquippedUpdateNeeded = true;
                    }
                }

                // SetEquals ignores order and duplicates: old {a, b} against requested {b, a}
                // needs no write, while requested {a, b, c} does.
                outLookupUpdateNeeded = !setTrinketsUnlockedLookup.SetEquals(oldUnlockedTrinketsLookup);
            }

            // Both the unlocked and the equipped notifications are sent only when the unlocked set
            // differs from the stored one.
            if (outLookupUpdateNeeded)
            {
                // The change is emitted only if the inventory accepted the new set, and it carries
                // the merged set including defaults.
                if (inventoryDB.TrySetUnlockedTrinkets(playerUnitHandle, setTrinketsUnlockedLookup))
                {
                    worldStateChanges.Add(new WorldStateChangeTrinketsUnlockedUpdated(playerUnitHandle, setTrinketsUnlockedLookup));
                }

                if (outTrinketsEquippedUpdateNeeded)
                {
                    NotifyTrinketsEquippedUpdated(playerUnitHandle, worldState, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Sets equipped flags from (class, trinket) pairs across all classes; the daily-challenge
        /// restore below builds such pairs from its backup.
        /// </summary>
        public static void InitializeEquippedTrinkets(EntityHandle playerUnitHandle, IEnumerable<(string classId, string trinketGuid)> setEquippedTrinkets, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var outDataChanged = false;

            var inventoryDB = worldState.GetInventoryDB();
            // Every class's equipped flags are cleared first, so the result holds exactly the
            // listed pairs. Entries whose trinket cannot be resolved are dropped. Statuses and set
            // bonuses of the current class's equipped trinkets are removed before the flags go.
            if (worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(playerUnitHandle, out var currentClassId, true))
            {
                RevokeClassTrinketStatuses(playerUnitHandle, currentClassId, worldEngine, worldState, assetLibrary, worldStateChanges);
                RevokeClassTrinketSetBonusStats(playerUnitHandle, currentClassId, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            inventoryDB.ClearAllEquippedTrinkets(playerUnitHandle);

            foreach (var equippedTrinket in setEquippedTrinkets)
            {
                if (assetLibrary.TryGetData(equippedTrinket.trinketGuid, out TrinketData trinketData, true))
                {
                    // The class-specific overload stores the flag for any listed class, but
                    // statuses, set bonuses, health and mana are applied only when the pair's
                    // class is the current one; notification waits for the single call below.
                    outDataChanged |= TrySetTrinketEquipped(playerUnitHandle, equippedTrinket.classId, trinketData, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }

            if (outDataChanged)
            {
                NotifyTrinketsEquippedUpdated(playerUnitHandle, worldState, worldStateChanges);
            }
        }

        /// <param name="setEquippedTrinkets">Input can contain any set of new data guids.</param>
        public static void SetTrinketsEquippedForCurrentClass(EntityHandle playerUnitHandle, IEnumerable<string> setEquippedTrinkets, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Makes the current class's equipped set match the requested ids: it first unequips
            // anything equipped but not requested, then equips each requested trinket that
            // resolves.
            var inventoryDB = worldState.GetInventoryDB();
            var worldGenerationDBRo = worldState.GetWorldGenerationDBRo();

            bool isIntroStage = worldGenerationDBRo.IsCurrentWorldIntroStage(assetLibrary.GetOrLoadGlobalGameData());

            // Equipping is allowed only in the hub, the intro stage, a daily challenge, or while
            // the absolute layer counter is at most 2; for example a normal run at layer 3 logs an
            // error and changes nothing.
            if (!worldGenerationDBRo.IsCurrentWorldHub() && !isIntroStage && !worldGenerationDBRo.GetIsDailyChallenge() && worldGenerationDBRo.GetAbsoluteLayerCounter() > 2)
            {
                Log.Error(LogGroups.Gameplay, "Attempt to set trinkets while outside the hub, daily challenge, or first chunk.");
                return;
            }

            // The lookup serves only membership tests; the equip loop below walks the original
            // sequence, and a repeated id does nothing the second time because the trinket is
            // already equipped by then.
            using var _1 = GenericPools.GetHashSet(out HashSet<string> setEquippedTrinketsLookup);

            foreach (var trinketDataGuid in setEquippedTrinkets)
            {
                setEquippedTrinketsLookup.Add(trinketDataGuid);
            }

            var outTrinketsEquippedLookupUpdateNeeded = false;

            if (inventoryDB.TryGetUnlockedTrinketStates(playerUnitHandle, out var currentTrinketStates) && worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(playerUnitHandle, out var characterClassId, true))
            {
                foreach (var trinketState in currentTrinketStates)
                {
                    // Unequip currently equipped trinkets that are not in the newly set equipped lookup
                    if (trinketState.GetIsEquipped(characterClassId) && !setEquippedTrinketsLookup.Contains(trinketState.GetTrinketGuid()))
                    {
                        if (assetLibrary.TryGetData(trinketState.GetTrinketGuid(), out TrinketData trinketData, true) && !trinketData.IsWorkInProgress)
                        {
                            outTrinketsEquippedLookupUpdateNeeded |= TrySetTrinketUnequippedImpl(playerUnitHandle, trinketData, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                        }
                        else
                        {
                            // An equipped state that no longer resolves cannot go through the
                            // unequip path, but it still forces a refresh of the equipped list.
                            outTrinketsEquippedLookupUpdateNeeded = true;
                        }
                    }
                }
            }

            // Equip requested trinkets
            foreach (var trinketDataGuid in setEquippedTrinkets)
            {
                if (assetLibrary.TryGetData(trinketDataGuid, out TrinketData trinketData, true))
                {
                    // Each equip returns true only when the flag actually changed from unequipped
                    // to equipped, so already-equipped trinkets trigger no notification.
                    outTrinketsEquippedLookupUpdateNeeded |= TrySetTrinketEquipped(playerUnitHandle, trinketData, false, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }

            if (outTrinketsEquippedLookupUpdateNeeded)
            {
                NotifyTrinketsEquippedUpdated(playerUnitHandle, worldState, worldStateChanges);
            }
        }

        /// <summary>
        /// Equips for the player's current class; returns false without changes when the class
        /// cannot be read.
        /// </summary>
        public static bool TrySetTrinketEquipped(EntityHandle playerUnitHandle, TrinketData trinketData, bool notifyUpdated, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var outTrinketsEquippedLookupUpdateNeeded = false;

            if (worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(playerUnitHandle, out var characterClassId, true))
            {
                outTrinketsEquippedLookupUpdateNeeded = TrySetTrinketEquippedImpl(playerUnitHandle, characterClassId, trinketData, notifyUpdated, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            return outTrinketsEquippedLookupUpdateNeeded;
        }

        /// <summary>
        /// Removes every instance of the status effect of each trinket equipped for the player's
        /// current class and leaves the equipped flags untouched; InitializeEquippedTrinkets clears
        /// the flags after calling this.
        /// </summary>
        public static void RevokeClassTrinketStatuses(EntityHandle playerUnitHandle, string classId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using var _ = GenericPools.GetList(out List<TrinketData> equippedTrinkets);
            // The return value is ignored, because even a false result leaves every resolvable
            // equipped trinket in the list.
            TryGetPlayerTrinketsForCurrentClassImpl(playerUnitHandle, true, equippedTrinkets, worldState, assetLibrary);

            foreach (var trinketData in equippedTrinkets)
            {
                if (trinketData.TryGetStatusEffectData(out StatusEffectData statusEffectData, assetLibrary))
                {
                    StatusEffectHelper.RemoveAllStatusEffectInstances(playerUnitHandle, statusEffectData, null, worldEngine, worldState, assetLibrary, worldStateChanges, null);
                }
            }
        }

        /// <summary>
        /// Adds one stack of the status effect of each unlocked trinket whose equipped flag for
        /// classId is set.
        /// </summary>
        public static void AddClassTrinketStatuses(EntityHandle playerUnitHandle, string classId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var inventoryDB = worldState.GetInventoryDB();

            using var _ = GenericPools.GetList(out List<TrinketData> unlockedTrinkets);

            // The shared helper returns false if any unlocked state fails to resolve, so the count
            // check lets the valid trinkets still be processed.
            if (TryGetPlayerUnlockedTrinkets(playerUnitHandle, unlockedTrinkets, worldState, assetLibrary) || unlockedTrinkets.Count > 0)
            {
                // Apply any status effect tied to the trinket
                foreach (var trinketData in unlockedTrinkets)
                {
                    if (inventoryDB.TryGetTrinketIsEquipped(playerUnitHandle, classId, trinketData.Guid, out var isEquipped) && isEquipped && trinketData.TryGetStatusEffectData(out StatusEffectData statusEffectData, assetLibrary))
                    {
                        StatusEffectHelper.AddStatusEffect(setCasterEntityHandle: playerUnitHandle, setTargetAttachedUnitHandle: playerUnitHandle, stackCount: 1, statusDataId: statusEffectData.Guid, sourceActionDataId: null, worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes set bonuses by applying a -1 delta to each set bonus stat of every trinket
        /// equipped for the current class; a stat shared by two equipped trinkets drops by 2.
        /// </summary>
        public static void RevokeClassTrinketSetBonusStats(EntityHandle playerUnitHandle, string classId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using var _ = GenericPools.GetList(out List<TrinketData> equippedTrinkets);
            TryGetPlayerTrinketsForCurrentClassImpl(playerUnitHandle, true, equippedTrinkets, worldState, assetLibrary);

            foreach(var equippedTrinket in equippedTrinkets)
            {
                foreach (var vestigeSetBonus in equippedTrinket.VestigeSetDatas)
                {
                    StatHelper.ModifyStatDelta(playerUnitHandle, vestigeSetBonus.SetBonusStatGuid, -1, GameplayChangeContext.UnequippedItem, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                }
            }
        }

        /// <summary>
        /// Counterpart of the revoke step with +1 deltas, applied to unlocked trinkets whose
        /// equipped flag for classId is set.
        /// </summary>
        public static void AddClassTrinketSetBonusStats(EntityHandle playerUnitHandle, string classId, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using var _ = GenericPools.GetList(out List<TrinketData> unlockedTrinkets);
            var inventoryDB = worldState.GetInventoryDB();
            if (TryGetPlayerUnlockedTrinkets(playerUnitHandle, unlockedTrinkets, worldState, assetLibrary) || unlockedTrinkets.Count > 0)
            {
                foreach (var unlockedTrinket in unlockedTrinkets)
                {
                    // Apply any stat bonuses
                    if (inventoryDB.TryGetTrinketIsEquipped(playerUnitHandle, classId, unlockedTrinket.Guid, out var isEquipped) && isEquipped)
                    {
                        foreach (var vestigeSetBonus in unlockedTrinket.VestigeSetDatas)
                        {
                            StatHelper.ModifyStatDelta(playerUnitHandle, vestigeSetBonus.SetBonusStatGuid, 1, GameplayChangeContext.EquippedItem, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies a +1 delta per set bonus stat of each trinket equipped on the current class;
        /// status effects are not added here.
        /// </summary>
        public static void RestoreTrinketStatsOnRespawn(EntityHandle playerUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            using var _ = GenericPools.GetList(out List<TrinketData> equippedTrinkets);
            TryGetPlayerEquippedTrinketsForCurrentClass(playerUnitHandle, equippedTrinkets, worldState, assetLibrary);

            foreach (var equippedTrinket in equippedTrinkets)
            {
                foreach (var vestigeSetBonus in equippedTrinket.VestigeSetDatas)
                {
                    StatHelper.ModifyStatDelta(playerUnitHandle, vestigeSetBonus.SetBonusStatGuid, 1, GameplayChangeContext.EquippedItem, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                }
            }
        }

        /// <summary>
        /// Equips for an explicit class, which may differ from the current one; the Impl decides
        /// which effects apply in that case.
        /// </summary>
        public static bool TrySetTrinketEquipped(EntityHandle playerUnitHandle, string classId, TrinketData trinketData, bool notifyUpdated, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            return TrySetTrinketEquippedImpl(playerUnitHandle, classId, trinketData, notifyUpdated, worldEngine, worldState, assetLibrary, worldStateChanges, null);
        }

        /// <summary>
        /// Marks a trinket equipped for classId and returns true only when the flag changed. The
        /// trinket must have status effect data and an existing equipped flag that is currently
        /// false, so a trinket without a status effect is never marked equipped here.
        /// </summary>
        private static bool TrySetTrinketEquippedImpl(EntityHandle playerUnitHandle, string classId, TrinketData trinketData, bool notifyUpdated, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges, string classIdOverride = null)
        {
            var outTrinketsEquippedUpdateNeeded = false;

            var inventoryDB = worldState.GetInventoryDB();
            var unitCombatDB = worldState.GetUnitCombatDB();
            var unitResourceDB = worldState.GetUnitResourceDB();

            if (!string.IsNullOrEmpty(classId) && trinketData.TryGetStatusEffectData(out StatusEffectData statusEffectData, assetLibrary) && inventoryDB.TryGetTrinketIsEquipped(playerUnitHandle, classId, trinketData.Guid, out var wasEquipped) && !wasEquipped)
            {

                if (inventoryDB.TrySetTrinketIsEquipped(playerUnitHandle, classId, trinketData.Guid, true))
                {
                    // If this equip is for the currently selected class, apply the status and update stats
                    if (worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(playerUnitHandle, out var characterClass, true) && characterClass == classId && !wasEquipped)
                    {
                        // Add trinket status
                        StatusEffectHelper.AddStatusEffect(playerUnitHandle, playerUnitHandle, 1, statusEffectData.Guid, null, worldEngine, worldState, assetLibrary, worldStateChanges);

                        // Add vestige set bonuses
                        foreach (var vestigeSetBonus in trinketData.VestigeSetDatas)
                        {
                            StatHelper.ModifyStatDelta(playerUnitHandle, vestigeSetBonus.SetBonusStatGuid, 1, GameplayChangeContext.EquippedItem, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                        }

                        // Max health is recomputed after the set bonus deltas, so the stat written
                        // next reflects them, and mana is then refilled to its maximum.
                        var newMaxHealth = UnitCombatDBHelper.GetUnitMaxHealth(playerUnitHandle, unitCombatDB);
                        StatHelper.ModifyStatAbsolute(playerUnitHandle, "nJj1wHLS", newMaxHealth, GameplayChangeContext.EquippedItem, worldEngine, worldState, assetLibrary, worldStateChanges);
                        WorldEngineHelper.SetManaToMax(playerUnitHandle, GameplayChangeContext.EquippedItem, unitCombatDB, unitResourceDB, worldStateChanges);
                    }

                    // Batch callers pass false here and notify once themselves after all their
                    // changes.
                    if (notifyUpdated)
                    {
                        NotifyTrinketsEquippedUpdated(playerUnitHandle, worldState, worldStateChanges);
                    }

                    outTrinketsEquippedUpdateNeeded = true;
                }
            }

            return outTrinketsEquippedUpdateNeeded;
        }

        public static bool TrySetTrinketUnequipped(EntityHandle playerUnitHandle, TrinketData trinketData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            return TrySetTrinketUnequippedImpl(playerUnitHandle, trinketData, true, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Reverse of the equip Impl, always for the current class: it requires status effect data
        /// and an equipped flag that is currently set, and it clears the flag before removing the
        /// status and set bonuses.
        /// </summary>
        private static bool TrySetTrinketUnequippedImpl(EntityHandle playerUnitHandle, TrinketData trinketData, bool notifyUpdated, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var outTrinketsEquippedUpdateNeeded = false;

            var inventoryDB = worldState.GetInventoryDB();
            var unitCombatDB = worldState.GetUnitCombatDB();
            var unitResourceDB = worldState.GetUnitResourceDB();

            if (worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(playerUnitHandle, out var classId, true) &&
                trinketData.TryGetStatusEffectData(out StatusEffectData statusEffectData, assetLibrary) && inventoryDB.TryGetTrinketIsEquipped(playerUnitHandle, classId, trinketData.Guid, out var isEquipped) && isEquipped &&
                inventoryDB.TrySetTrinketIsEquipped(playerUnitHandle, classId, trinketData.Guid, false))
            {
                // Remove trinket status
                StatusEffectHelper.RemoveAllStatusEffectInstances(playerUnitHandle, statusEffectData, null, worldEngine, worldState, assetLibrary, worldStateChanges);

                // Remove vestige set bonuses
                foreach (var vestigeSetBonus in trinketData.VestigeSetDatas)
                {
                    StatHelper.ModifyStatDelta(playerUnitHandle, vestigeSetBonus.SetBonusStatGuid, -1, GameplayChangeContext.UnequippedItem, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                }

                // The same health and mana refresh as in equip, run after the negative deltas so
                // the values reflect the removed bonuses.
                var newMaxHealth = UnitCombatDBHelper.GetUnitMaxHealth(playerUnitHandle, unitCombatDB);
                StatHelper.ModifyStatAbsolute(playerUnitHandle, "nJj1wHLS", newMaxHealth, GameplayChangeContext.EquippedItem, worldEngine, worldState, assetLibrary, worldStateChanges);
                WorldEngineHelper.SetManaToMax(playerUnitHandle, GameplayChangeContext.EquippedItem, unitCombatDB, unitResourceDB, worldStateChanges);

                // TrySetTrinketUnequipped passes true here; batch callers pass false and notify
                // once at the end.
                if (notifyUpdated)
                {
                    NotifyTrinketsEquippedUpdated(playerUnitHandle, worldState, worldStateChanges);
                }

                outTrinketsEquippedUpdateNeeded = true;
            }

            return outTrinketsEquippedUpdateNeeded;
        }

        /// <summary>
        /// Buys an unlock with trinket currency for a trinket the player does not already own.
        /// Example: with 50 currency and a cost of 30 the unlock succeeds and 20 remains; with 20
        /// currency nothing changes and false is returned.
        /// </summary>
        public static bool TryPurchaseTrinketUnlock(EntityHandle playerUnitHandle, TrinketData trinketData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var outIsSuccess = false;

            var inventoryDB = worldState.GetInventoryDB();

            if (!inventoryDB.GetTrinketIsUnlocked(playerUnitHandle, trinketData.Guid))
            {
                var trinketCurrencyAmount = inventoryDB.GetCurrencyAmount(playerUnitHandle, CurrencyType.Trinket);

                if (worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(playerUnitHandle, out var classId, true) && trinketCurrencyAmount >= trinketData.TrinketCurrencyCost && inventoryDB.TryUnlockTrinket(playerUnitHandle, classId, trinketData.Guid, false))
                {
                    // The cost is deducted only after the inventory accepted the unlock, so a
                    // failed unlock never spends currency.
                    InventoryDBHelper.ModifyInventoryCurrency(playerUnitHandle, CurrencyType.Trinket, -trinketData.TrinketCurrencyCost, false, worldEngine, worldState, assetLibrary, worldStateChanges);

                    NotifyTrinketsUnlockedUpdated(playerUnitHandle, inventoryDB, worldStateChanges);

                    // Updates a player record under a fixed record id once the purchase has gone
                    // through.
                    PlayerRecordHelper.UpdatePlayerRecord(playerUnitHandle, "FJdGNzvg", worldEngine, worldState, assetLibrary, worldStateChanges, true);

                    outIsSuccess = true;
                }
            }

            return outIsSuccess;
        }


        #endregion

        #region Daily Backup / Restoration
        

        /// <summary>
        /// Stores the given trinket states, each a guid with its equipped classes, as the
        /// daily-challenge restore point, or clears that restore point when dailiesBackupIsSet is
        /// false.
        /// </summary>
        public static void SetTrinketsDailiesBackup(EntityHandle playerUnitHandle, IEnumerable<TrinketItem> setTrinketStates, bool dailiesBackupIsSet, WorldState worldState)
        {
            var inventoryDB = worldState.GetInventoryDB();
            if (dailiesBackupIsSet)
            {
                using var _ = GenericPools.GetList(out List<TrinketState> newTrinketStates);
                foreach (var trinketItem in setTrinketStates)
                {
                    newTrinketStates.Add(new TrinketState(trinketItem.trinketGuid, trinketItem.GetEquippedClasses()));
                }
                inventoryDB.SetCurrentTrinketsForDailyChallengeRestoration(playerUnitHandle, newTrinketStates);
            }
            else
            {
                inventoryDB.ClearCurrentTrinketsForDailyChallengeRestoration(playerUnitHandle);
            }
        }

        /// <summary>
        /// Restores unlocks and per-class equipped flags from the stored backup, then clears the
        /// backup so it is applied only once. Nothing happens when no backup exists or the current
        /// class cannot be read.
        /// </summary>
        public static void RestoreTrinketsFromDailiesBackup(EntityHandle playerUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var inventoryDB = worldState.GetInventoryDB();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            if (inventoryDB.TryGetCurrentTrinketsForDailyChallengeRestoration(playerUnitHandle, out var currentTrinketStatesForRestoration, false) && worldState.GetCharacterClassDBRo().TryGetCharacterClassDataId(playerUnitHandle, out var classId, true))
            {
                using var _1 = GenericPools.GetList(out List<string> trinketDataIds);
                using var _2 = GenericPools.GetList(out List<(string classId, string trinketGuid)> trinketEquippedData);

                foreach (var trinketState in currentTrinketStatesForRestoration)
                {
                    trinketDataIds.Add(trinketState.GetTrinketGuid());
                }

                // First unlock trinkets that are not unlocked
                SetTrinketsUnlocked(playerUnitHandle, trinketDataIds, worldEngine, worldState, assetLibrary, worldStateChanges);

                // Every known class is checked for each backed-up state, giving one (class,
                // trinket) pair per equipped flag; a trinket equipped on two classes yields two
                // pairs.
                foreach (var characterClassData in globalGameData.AllCharacterClassData)
                {
                    var characterClassDataId = characterClassData.Guid;
                    for (var i = 0; i < currentTrinketStatesForRestoration.Count; i++)
                    {
                        var currentTrinketState = currentTrinketStatesForRestoration[i];
                        var trinketDataId = currentTrinketState.GetTrinketGuid();
                        if (currentTrinketState.GetIsEquipped(characterClassDataId))
                        {
                            trinketEquippedData.Add((characterClassDataId, trinketDataId));
                        }
                    }
                }
                // This clears the equipped flags of every class before applying the pairs, so the
                // backup's flags replace the current ones instead of merging with them.
                InitializeEquippedTrinkets(playerUnitHandle, trinketEquippedData, worldEngine, worldState, assetLibrary, worldStateChanges);

                inventoryDB.ClearCurrentTrinketsForDailyChallengeRestoration(playerUnitHandle);
            }

        }
        
        #endregion
        
        #region WSC Helpers

        /// <summary>
        /// Emits the full list of unlocked trinket ids read back from the inventory, so the change
        /// reflects what was actually stored.
        /// </summary>
        private static void NotifyTrinketsUnlockedUpdated(EntityHandle playerUnitHandle, InventoryDB.IReadonly inventoryDbRo, WorldStateChanges worldStateChanges)
        {
            if (inventoryDbRo.TryGetUnlockedTrinketStates(playerUnitHandle, out var unlockedTrinketStates))
            {
                using var _ = GenericPools.GetList(out List<string> trinketDataIds);

                foreach (var unlockedTrinketState in unlockedTrinketStates)
                {
                    trinketDataIds.Add(unlockedTrinketState.GetTrinketGuid());
                }

                worldStateChanges.Add(new WorldStateChangeTrinketsUnlockedUpdated(playerUnitHandle, trinketDataIds));
            }
        }

        /// <summary>
        /// Emits the ids equipped for the current class; if either lookup fails, no change is
        /// emitted.
        /// </summary>
        private static void NotifyTrinketsEquippedUpdated(EntityHandle playerUnitHandle, WorldState.IReadonly worldStateRo, WorldStateChanges worldStateChanges)
        {
            if (worldStateRo.GetInventoryDBRo().TryGetUnlockedTrinketStates(playerUnitHandle, out var unlockedTrinketStates) && worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(playerUnitHandle, out var characterClassId, true))
            {
                using var _ = GenericPools.GetList(out List<string> trinketDataIds);

                foreach (var unlockedTrinketState in unlockedTrinketStates)
                {
                    if (unlockedTrinketState.GetIsEquipped(characterClassId))
                    {
                        trinketDataIds.Add(unlockedTrinketState.GetTrinketGuid());
                    }
                }

                worldStateChanges.Add(new WorldStateChangeTrinketsEquippedUpdated(playerUnitHandle, trinketDataIds));
            }
        }

        #endregion
    }
}
