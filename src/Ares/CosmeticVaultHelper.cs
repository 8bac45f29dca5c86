/*
 * Tracks, per player, how often cosmetic vaults appear after boss fights and picks the cosmetic a
 * vault grants. LoadData restores saved counters into CosmeticVaultDB. HandleCombatFinished skips
 * intro-stage, non-boss and villain fights, then for each friendly player unit prunes old history,
 * rolls CalculateChanceForCosmeticVault against the world RNG and, on success, sets a per-stage
 * player record and resets the counters; HandleStageChanged clears that record.
 * GrantPendingCosmeticVaultReward picks a random unowned cosmetic and stores it as pending until
 * ReceivedPendingCosmeticVaultReward clears it.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares {
    public static class CosmeticVaultHelper {
        /// <summary>
        /// Copies a saved wrapper into CosmeticVaultDB for one player: the last-seen day, the
        /// guardian counter, and each history entry in wrapper order. A null history list is
        /// skipped, leaving only the two counters set.
        /// </summary>
        public static void LoadData(EntityHandle playerHandle, CosmeticVaultWrapper wrapper, WorldState worldState) {
            CosmeticVaultDB cosmeticVaultDb = worldState.GetCosmeticVaultDB();
            
            cosmeticVaultDb.SetDayLastVaultSeen(playerHandle, wrapper.dayLastVaultSeen);
            cosmeticVaultDb.SetGuardiansFoughtSinceLastVaultSeen(playerHandle, wrapper.guardiansFoughtSinceLastVaultSeen);
            if (wrapper.vaultHistory != null) {
                foreach (CosmeticVaultHistoryEntryWrapper vaultHistoryEntry in wrapper.vaultHistory) {
                    cosmeticVaultDb.LoadVaultHistoryEntry(playerHandle, vaultHistoryEntry.dayOfYear, vaultHistoryEntry.numVaultsSeen);
                }
            }
        }

        /// <summary>
        /// Appends to results, without clearing it, the GUIDs of every cosmetic in every cosmetic
        /// set that the player does not own. All GUIDs go into a pooled hash set first, which drops
        /// duplicates shared between sets, then owned ones are removed. Example: sets holding A, B
        /// and B, C with C owned add A and B, in the hash set's enumeration order.
        /// </summary>
        public static void GetDroppableCosmetics(EntityHandle entityInstigator, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, List<string> results) {
            InventoryDB.IReadonly inventoryDbRo = worldStateRo.GetInventoryDBRo();
            
            using (GenericPools.GetHashSet(out HashSet<string> hashSet)) {
                foreach (CosmeticSetData cosmeticSetData in assetLibrary.GetOrLoadGlobalGameData().AllCosmeticSets) {
                    foreach (CosmeticData cosmeticData in cosmeticSetData.CosmeticDatas) {
                        hashSet.Add(cosmeticData.Guid);
                    }
                }
                
                foreach (string cosmeticDataGuid in inventoryDbRo.GetCosmeticsOwned(entityInstigator)) {
                    hashSet.Remove(cosmeticDataGuid);
                }
                
                results.AddRange(hashSet);
            }
        }

        /// <summary>
        /// Chooses a random droppable cosmetic, stores it as the instigator's pending reward and
        /// queues a change that also names the interactable. Nothing is stored if the vault DB or
        /// the inventory DB lacks the instigator, or if the player owns every cosmetic, because the
        /// droppable list is then empty and no element can be picked.
        /// </summary>
        public static void GrantPendingCosmeticVaultReward(EntityHandle entityInteractable, EntityHandle entityInstigator, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            CosmeticVaultDB cosmeticVaultDb = worldState.GetCosmeticVaultDB();

            if (!cosmeticVaultDb.GetHasEntity(entityInstigator)) {
                return;
            }

            // If this is the reward from the scriptable object (before it got converted into an override), don't work with stale data
            if (!worldState.GetInventoryDBRo().GetHasEntity(entityInstigator)) {
                return;
            }
            
            using (GenericPools.GetList(out List<string> droppableCosmetics)) {
                GetDroppableCosmetics(entityInstigator, worldState, assetLibrary, droppableCosmetics);
                if (droppableCosmetics.TryGetRandomElement(worldState.GetRNG(), out string rndCosmeticGuid, out _)) {
                    cosmeticVaultDb.SetPendingCosmeticRewardGuid(entityInstigator, rndCosmeticGuid);
                    worldStateChanges.Add(new WorldStateChangeGrantCosmeticVaultReward(entityInstigator, entityInteractable, rndCosmeticGuid), skipLogging: false);
                }
            }
        }

        /// <summary>
        /// Clears the instigator's stored pending reward GUID once the reward has been received.
        /// </summary>
        public static void ReceivedPendingCosmeticVaultReward(EntityHandle entityInstigator, string cosmeticDataGuid, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            CosmeticVaultDB cosmeticVaultDb = worldState.GetCosmeticVaultDB();
            
            cosmeticVaultDb.RemovePendingCosmeticRewardGuid(entityInstigator);
        }

        /// <summary>
        /// Returns the vault drop chance in whole percent as a plain sum of tuned terms from
        /// CosmeticVaultData; the sum is not clamped, so it can be negative or above 100. Example:
        /// base 5, layer counter 3 at 2 each (+6), 4 guardians at 1 each (+4), 5 counted days at 1
        /// each (+5) and 2 vaults in the window at 3 each (-6) give 14, plus the missing-cosmetic
        /// bonus when its threshold is met.
        /// </summary>
        public static int CalculateChanceForCosmeticVault(EntityHandle entityInstigator, int currentDayOfYear, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary) {
            CosmeticVaultData cosmeticVaultData = assetLibrary.GetOrLoadGlobalGameData().GetCosmeticVaultData();
            CosmeticVaultDB.IReadonly cosmeticVaultDbRo = worldStateRo.GetCosmeticVaultDBRo();
            InventoryDB.IReadonly inventoryDbRo = worldStateRo.GetInventoryDBRo();
            
            int guardiansFoughtSinceLastVaultSeen = cosmeticVaultDbRo.GetGuardiansFoughtSinceLastVaultSeen(entityInstigator);
            // Negative when the stored day is later than the current one, as after a day-of-year
            // wrap from day 360 to day 5; the clamp further down turns that into zero days.
            int daysSinceLastVaultSeen = currentDayOfYear - cosmeticVaultDbRo.GetDayLastVaultSeen(entityInstigator);
            
            // for each vault seen in the time window, we reduce the drop chance
            int numVaultsSeenInTimeWindow = GetVaultsSeenInTimeWindow(entityInstigator, currentDayOfYear, cosmeticVaultData.NumDaysToConsiderForSeenVaultDecrease, cosmeticVaultDbRo);

            // Computes 100 × (1 − cosmetic states held ÷ all CosmeticData assets) in fixed point
            // and converts to int, so 30 held of 120 gives 75. A larger value means fewer are
            // held, and it is compared with the missing-cosmetic threshold below.
            int ownedPercentageCosmetics = (100 * (1 - Fix.Ratio(inventoryDbRo.GetCosmeticStates(entityInstigator).Count, assetLibrary.GetDataList<CosmeticData>().Count))).ToInt();
            
            // base rate of drop
            int percentToAdd = cosmeticVaultData.BaseDropPercent;
            
            // chunks
            percentToAdd += worldStateRo.GetWorldGenerationDBRo().GetAbsoluteLayerCounter() * cosmeticVaultData.PercentIncreasePerChunk;

            // guardian fights
            percentToAdd += guardiansFoughtSinceLastVaultSeen * cosmeticVaultData.PercentIncreasePerGuardianFightUntilNextVault;
            
            // days since vault seen, up to a maximum number of days
            daysSinceLastVaultSeen = Math.Clamp(daysSinceLastVaultSeen - cosmeticVaultData.DaysBeforePercentIncreaseApplies, 0, cosmeticVaultData.MaxDaysToApplyPercentIncrease);
            // Only days past DaysBeforePercentIncreaseApplies count, capped at
            // MaxDaysToApplyPercentIncrease: with 3 and 5, ten days since the last vault count as
            // 5 and two days count as 0.
            percentToAdd += daysSinceLastVaultSeen * cosmeticVaultData.PercentIncreasePerDayWithoutDrop;
            
            // Vaults seen reduce the chance, up to a maximum number of vaults
            numVaultsSeenInTimeWindow = Math.Clamp(numVaultsSeenInTimeWindow, 0, cosmeticVaultData.MaxVaultsToApplyPercentDecrease);
            // The capped count limits the penalty to MaxVaultsToApplyPercentDecrease ×
            // PercentDecreasePerVaultsSeen.
            percentToAdd -= numVaultsSeenInTimeWindow * cosmeticVaultData.PercentDecreasePerVaultsSeen;
            
            // If we are missing enough of our cosmetics, increase our chances
            if (ownedPercentageCosmetics >= cosmeticVaultData.MissingCosmeticPercentNecessaryToApplyIncrease) {
                percentToAdd += cosmeticVaultData.PercentIncreaseForMissingCosmetics;
            }
            
            return percentToAdd;
        }

        /// <summary>
        /// Sums the seen counts of history entries dated on or after currentDayOfYear − numDays, so
        /// day 100 with a 7-day window counts entries from day 93 on. On the
        /// HandleCombatFinishedForPlayer path, CleanupOldVaultHistory has already dropped entries
        /// dated after the current day.
        /// </summary>
        private static int GetVaultsSeenInTimeWindow(EntityHandle entityInstigator, int currentDayOfYear, int numDays, CosmeticVaultDB.IReadonly cosmeticVaultDbRo) {
            int totalVaultsSeen = 0;
            foreach (CosmeticVaultHistoryEntry.IReadonly vaultHistory in cosmeticVaultDbRo.GetVaultHistory(entityInstigator)) {
                if (vaultHistory.GetDayOfYear() >= (currentDayOfYear - numDays)) {
                    totalVaultsSeen += vaultHistory.GetNumVaultsSeen();
                }
            }

            return totalVaultsSeen;
        }

        /// <summary>
        /// Entry point when a combat zone's fight ends. Returns early, in this order, for the intro
        /// stage, an invalid or unknown zone, an encounter GUID with no CombatEncounter asset, a
        /// non-boss encounter, or the current villain's encounter; otherwise each friendly unit
        /// flagged as a player is processed with the same victory flag.
        /// </summary>
        public static void HandleCombatFinished(EntityHandle combatZoneEntHandle, bool victory, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            UnitCombatDB.IReadonly unitCombatDbRo = worldState.GetUnitCombatDBRo();
            CombatZoneDB.IReadonly combatZoneDbRo = worldState.GetCombatZoneDBRo();
            if (WorldGenerationHelper.IsCurrentWorldIntroStage(worldState.GetWorldGenerationDBRo(), assetLibrary.GetOrLoadGlobalGameData())) {
                return;
            }

            if (!combatZoneEntHandle.IsValid) {
                return;
            }

            if (!combatZoneDbRo.GetHasEntity(combatZoneEntHandle)) {
                return;
            }

            // Only boss fights count towards cosmetic vaults
            string combatEncounterGuid = combatZoneDbRo.GetEncounterGuid(combatZoneEntHandle);
            if (!assetLibrary.TryGetData(combatEncounterGuid, out CombatEncounter combatEncounterData)) {
                return;
            }

            if (combatEncounterData.challengeType != CombatEncounterChallengeType.Boss) {
                return;
            }

            if (IsVillainEncounter(combatEncounterData, worldState, assetLibrary)) {
                return;
            }
            
            foreach (EntityHandle playerUnit in unitCombatDbRo.GetUnitsOnTeam(Team.Friendly)) {
                if (UnitCombatDBHelper.GetUnitIsPlayer(unitCombatDbRo, playerUnit)) {
                    HandleCombatFinishedForPlayer(playerUnit, victory, worldEngine, worldState, assetLibrary, worldStateChanges);                    
                }
            }
        }

        
        /// <summary>
        /// Rolls for a vault for one player. Old history is pruned first so the decrease term sees
        /// only the current window. The day the run started serves as the current day, so every
        /// fight in one run uses the same day. The player record read below is set true here when a
        /// vault is granted and reset to false by HandleStageChanged.
        /// </summary>
        private static void HandleCombatFinishedForPlayer(EntityHandle playerHandle, bool victory, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            CosmeticVaultDB cosmeticVaultDb = worldState.GetCosmeticVaultDB();
            int currentDayOfYear = worldState.GetWorldGenerationDBRo().GetDayOfYearRunStarted();
            
            CleanupOldVaultHistory(playerHandle, currentDayOfYear, worldEngine, worldState, assetLibrary, worldStateChanges);

            // While this record is true, a victory with cosmetics left grants another vault
            // regardless of the roll, and a loss does not raise the guardian counter.
            bool receivedCosmeticVault = PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(playerHandle, "eBBm2ABV", worldEngine, worldState, assetLibrary);
            if (victory) {
                using (GenericPools.GetList(out List<string> availableCosmetics)) {
                    GetDroppableCosmetics(playerHandle, worldState, assetLibrary, availableCosmetics);
                    bool hasAvailableCosmetics = availableCosmetics.Count > 0;
                    
                    int drop_percent = CalculateChanceForCosmeticVault(playerHandle, currentDayOfYear, worldState, assetLibrary);

                    // rnd is drawn from 0 to 99 and passes when it is at most drop_percent, so a
                    // chance of 99 or more always passes and a negative chance never does.
                    int rnd = worldState.GetRNG().Range(min: 0, maxExclusive: 100);

                    // roll the dice
                    if (hasAvailableCosmetics && (rnd <= drop_percent || receivedCosmeticVault)) {
                        // A granted vault sets the stage record, adds one to today's history count
                        // and restarts both the guardian counter and the day-since-vault count
                        // from the current day.
                        PlayerRecordHelper.UpdatePlayerRecord(playerHandle, "eBBm2ABV", worldEngine, worldState, assetLibrary, worldStateChanges, true);
                        
                        cosmeticVaultDb.AddSeenVaultToHistory(playerHandle, currentDayOfYear);
                        cosmeticVaultDb.SetGuardiansFoughtSinceLastVaultSeen(playerHandle, 0);
                        cosmeticVaultDb.SetDayLastVaultSeen(playerHandle, currentDayOfYear);
                        receivedCosmeticVault = true;
                    }
                }
            }

            // Reached on losses too, so any counted boss fight without a vault, won or lost,
            // raises the guardian counter by one unless the stage record was already true.
            if (!receivedCosmeticVault) {
                // failed to get a vault drop, so we add a count
                cosmeticVaultDb.SetGuardiansFoughtSinceLastVaultSeen(playerHandle, cosmeticVaultDb.GetGuardiansFoughtSinceLastVaultSeen(playerHandle) + 1);
            }
        }


        /// <summary>
        /// Resets the vault record for every friendly unit flagged as a player through the
        /// per-player overload.
        /// </summary>
        public static void HandleStageChanged(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            foreach (EntityHandle unitToReset in worldState.GetUnitCombatDBRo().GetUnitsOnTeam(Team.Friendly)) {
                if (UnitCombatDBHelper.GetUnitIsPlayer(worldState.GetUnitCombatDBRo(), unitToReset)) {
                    HandleStageChanged(unitToReset, worldEngine, worldState, assetLibrary, worldStateChanges);                    
                }
            }
        }

        /// <summary>
        /// Sets the per-stage vault record back to false, so the next boss victory in the new stage
        /// has to win the roll again.
        /// </summary>
        public static void HandleStageChanged(EntityHandle playerHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            PlayerRecordHelper.SetPlayerRecord(playerHandle, "eBBm2ABV", false, 
                                               worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// True only when the current villain's asset exists and its CombatEncounter is the very
        /// same object as encounterData; the object cast makes this a reference comparison rather
        /// than any overloaded equality. A missing villain asset yields false, so the fight still
        /// counts.
        /// </summary>
        private static bool IsVillainEncounter(CombatEncounter encounterData, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary) {
            string curVillainGuid = worldStateRo.GetWorldGenerationDBRo().GetVillainGuid();
            
            if (!assetLibrary.TryGetData(curVillainGuid, out VillainData curVillainData)) {
                return false;
            }
            return (object)curVillainData.CombatEncounter == encounterData;
        }

        /// <summary>
        /// Deletes history entries older than the decrease window or dated after the current day.
        /// With a 7-day window on day 100, day 92 goes and day 93 stays; after a wrap to day 5, an
        /// entry from day 360 goes because it is later than day 5. Days are gathered first and
        /// removed after the loop so the history is not changed while it is enumerated.
        /// </summary>
        private static void CleanupOldVaultHistory(EntityHandle playerHandle, int currentDayOfYear, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges) {
            CosmeticVaultDB cosmeticVaultDb = worldState.GetCosmeticVaultDB();
            int daysToConstiderSeen = assetLibrary.GetOrLoadGlobalGameData().GetCosmeticVaultData().NumDaysToConsiderForSeenVaultDecrease;

            using (GenericPools.GetList(out List<int> daysToDelete)) {
                foreach (CosmeticVaultHistoryEntry.IReadonly vaultHistoryEntry in cosmeticVaultDb.GetVaultHistory(playerHandle)) {
                    if (currentDayOfYear - vaultHistoryEntry.GetDayOfYear() > daysToConstiderSeen || currentDayOfYear < vaultHistoryEntry.GetDayOfYear()) {
                        // no longer need this record
                        daysToDelete.Add(vaultHistoryEntry.GetDayOfYear());
                    }
                }

                foreach (int dayToDelete in daysToDelete) {
                    cosmeticVaultDb.RemoveFromVaultHistory(playerHandle, dayToDelete);
                }
            }
        }
        
    }
}
