/*
 * Captures a player unit's build as a PlayerUpgradeState, checks a snapshot against the asset
 * library, and rebuilds a unit from a snapshot. Capture reads class, abilities with draft flags
 * and upgrades, accessory equipment, stats and the first equipped trinket, and keeps only ids that
 * resolve to asset data. Apply first clears the unit's current abilities, drafted flags,
 * accessories and stats, then adds the saved values back, mostly by resolving cheat and modify
 * world commands through the engine. Run the validity check before Apply: Apply indexes the
 * drafted flags by each ability's position and assumes both lists have the same length.
 */
using LansaLix.SharedDataLoader;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using System.Collections.Generic;
using System.Linq;

namespace LansaLix.Ares
{
    public static class PlayerUpgradeStateHelper
    {
        /// <summary>
        /// Returns a new snapshot each time and never changes the world state.
        /// </summary>
        public static PlayerUpgradeState GetPlayerUpgradeState(EntityHandle playerUnitHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            var unitCombatDbRo = worldStateRo.GetUnitCombatDBRo();
            var characterClassDbRo = worldStateRo.GetCharacterClassDBRo();
            var abilityDbRo = worldStateRo.GetAbilityDBRo();
            var inventoryDbRo = worldStateRo.GetInventoryDBRo();
            var equipmentDbRo = worldStateRo.GetEquipmentDBRo();

            var playerUpgradeState = new PlayerUpgradeState();
            var playerId = unitCombatDbRo.GetPlayerId(playerUnitHandle);
            // A null or empty player id leaves the default empty string.
            if (playerId != null && !string.IsNullOrEmpty(playerId))
            {
                playerUpgradeState.PlayerId = playerId;
            }
            // The stored class id is the resolved asset's Guid, and it is set only when both the
            // lookup on the unit and the asset lookup succeed.
            if (characterClassDbRo.TryGetCharacterClassDataId(playerUnitHandle, out string characterClassDataId) && assetLibrary.TryGetData(characterClassDataId, out CharacterClassData characterClassData))
            {
                playerUpgradeState.CharacterClassDataId = characterClassData.Guid;
            }

            var abilitiesDraftedInRun = abilityDbRo.GetAbilitiesDraftedInRun(playerUnitHandle);

            // Abilities whose data cannot be resolved are skipped without a trace, so the snapshot
            // may hold fewer abilities than the unit has.
            var allAbilitiesInUse = abilityDbRo.GetAllAbilitiesInUse(playerUnitHandle);
            foreach (var abilityInUse in allAbilitiesInUse)
            {
                if (AbilityDBHelper.TryGetAbilityInUse(playerUnitHandle, abilityInUse, abilityDbRo, assetLibrary, out var abilityData))
                {
                    playerUpgradeState.AbilitiesInUse.Add(abilityData.Guid);
                    // The guid and its drafted flag are added together, which keeps the two lists
                    // the same length and aligned by index.
                    bool wasDrafted = abilitiesDraftedInRun.Contains(abilityData.Guid);
                    playerUpgradeState.AbilitiesWereDraftedInRun.Add(wasDrafted);

                    var upgrades = abilityDbRo.GetUpgrades(playerUnitHandle, abilityInUse);
                    if (upgrades.Count > 0)
                    {
                        PlayerUpgradeState.AbilityUpgradeInUse abilityUpgradeInUse = new PlayerUpgradeState.AbilityUpgradeInUse();
                        abilityUpgradeInUse.AbilityId = abilityData.Guid;

                        foreach (var upgrade in upgrades)
                        {
                            if (assetLibrary.TryGetData(upgrade.GetAbilityUpgradeGuid(), out AbilityUpgradeData abilityUpgradeData))
                            {
                                abilityUpgradeInUse.UpgradeIds.Add(abilityUpgradeData.Guid);
                            }
                        }

                        // An ability whose upgrades all fail to resolve gets no entry, so no
                        // upgrade group in the snapshot is empty.
                        if (abilityUpgradeInUse.UpgradeIds.Count > 0)
                        {
                            playerUpgradeState.AbilityUpgradesInUse.Add(abilityUpgradeInUse);
                        }
                    }
                }
            }

            // Walks every inventory and keeps the equipment items of type Accessory as vestiges.
            // Invalid handles, non-equipment items and ids that do not resolve are skipped.
            var allInventories = inventoryDbRo.GetInventoryStates(playerUnitHandle);
            foreach (var inventory in allInventories)
            {
                var inventoryItemEntity = inventoryDbRo.GetItemEntityHandle(playerUnitHandle, inventory, true);
                if (inventoryItemEntity.IsValid && equipmentDbRo.GetHasEntity(inventoryItemEntity))
                {
                    string equipmentDataId = equipmentDbRo.GetEquipmentDataId(inventoryItemEntity);
                    if (equipmentDataId != null && !string.IsNullOrEmpty(equipmentDataId) && assetLibrary.TryGetData(equipmentDataId, out EquipmentData equipmentData))
                    {
                        if (equipmentData.EquipmentType == EquipmentType.Accessory)
                        {
                            playerUpgradeState.Vestiges.Add(equipmentData.Guid);
                        }
                    }
                }
            }

            if (unitCombatDbRo.TryGetStatsRo(playerUnitHandle, out StatEntryListState.IReadonly statEntryList))
            {
                foreach (var statEntryData in statEntryList.GetStatEntriesEnumerableRo())
                {
                    if (assetLibrary.TryGetData(statEntryData.StatDataGuid, out StatData statData))
                    {
                        playerUpgradeState.Stats.Add(new PlayerUpgradeState.StatValue()
                        {
                            Id = statData.Guid,
                            Value = statEntryData.StatValue
                        });
                    }
                }
            }

            // Only the first trinket found for the current class is kept. If none is equipped,
            // TrinketId stays empty.
            using (GenericPools.GetList(out System.Collections.Generic.List<TrinketData> trinketDatas))
            {
                if (TrinketsHelper.TryGetPlayerEquippedTrinketsForCurrentClass(playerUnitHandle, trinketDatas, worldStateRo, assetLibrary) && trinketDatas is not null && trinketDatas.Count > 0)
                {
                    playerUpgradeState.TrinketId = trinketDatas[0].Guid;
                }
            }

            return playerUpgradeState;
        }

        /// <summary>
        /// Checks every check instead of returning at the first failure, though each loop stops at
        /// its first bad entry. Any unresolved class, ability, upgrade, stat or non-empty trinket
        /// id makes the result false, as does any vestige that is not an accessory. Unequal ability
        /// and drafted-flag counts also make it false, which guards the index lookup in
        /// ApplyPlayerUpgradeState.
        /// </summary>
        public static bool IsPlayerUpgradeStateValid(PlayerUpgradeState.IReadOnly upgradeStateRo, AssetLibrary assetLibrary)
        {
            bool isValid = true;
            if (!assetLibrary.TryGetData(upgradeStateRo.CharacterClassDataId, out CharacterClassData _))
            {
                isValid = false;
            }

            // For example, three abilities with two drafted flags fails here, because Apply would
            // read a flag for index 2 that does not exist.
            if (upgradeStateRo.AbilitiesInUseRo.Count != upgradeStateRo.AbilitiesWereDraftedInRunRo.Count)
            {
                isValid = false;
            }
            foreach (var abilityInUse in upgradeStateRo.AbilitiesInUseRo)
            {
                if (!assetLibrary.TryGetData(abilityInUse, out AbilityData _))
                {
                    isValid = false;
                    break;
                }
            }

            foreach (var abilityUpgradeInUse in upgradeStateRo.AbilityUpgradesInUseRo)
            {
                foreach (var upgrade in abilityUpgradeInUse.UpgradeIdsRo)
                {
                    if (!assetLibrary.TryGetData(upgrade, out AbilityUpgradeData _))
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            foreach (var vestige in upgradeStateRo.VestigesRo)
            {
                // A vestige id that resolves to equipment of any type other than Accessory also
                // fails.
                if (!assetLibrary.TryGetData(vestige, out EquipmentData equipmentData) || equipmentData.EquipmentType != EquipmentType.Accessory)
                {
                    isValid = false;
                    break;
                }
            }

            foreach (var stat in upgradeStateRo.StatsRo)
            {
                if (!assetLibrary.TryGetData(stat.Id, out StatData _))
                {
                    isValid = false;
                    break;
                }
            }

            // An empty trinket id is valid and means no trinket.
            if (!string.IsNullOrEmpty(upgradeStateRo.TrinketId) && !assetLibrary.TryGetData(upgradeStateRo.TrinketId, out TrinketData _))
            {
                isValid = false;
            }

            return isValid;
        }


        /// <summary>
        /// The order matters. The class is set first, existing abilities are dropped before saved
        /// ones are created in free slots, and upgrades are applied only after the abilities exist.
        /// Accessories and stats are cleared before the saved ones are added. Saved ids that do not
        /// resolve are skipped; for stats and vestiges this means the cleared state remains.
        /// </summary>
        public static void ApplyPlayerUpgradeState(EntityHandle playerUnitHandle, PlayerUpgradeState.IReadOnly upgradeStateRo, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            AbilityDB abilityDb = worldState.GetAbilityDB();
            var inventoryDbRo = worldState.GetInventoryDBRo();
            var equipmentDbRo = worldState.GetEquipmentDBRo();
            UnitCombatDB.IReadonly unitCombatDb = worldState.GetUnitCombatDBRo();

            // If the class id does not resolve, the unit keeps its current class and the rest of
            // the snapshot is still applied.
            if (assetLibrary.TryGetData(upgradeStateRo.CharacterClassDataId, out CharacterClassData characterClassData))
            {
                CharacterClassDBHelper.SetPlayerClass(playerUnitHandle, characterClassData.Guid, true, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            // The loop walks a pooled list obtained with the current abilities as its source, and
            // inside it commands are resolved that drop abilities.
            using (GenericPools.GetList(out List<Handle<AbilityInUse>> allAbilities, abilityDb.GetAllAbilitiesInUse(playerUnitHandle)))
            {
                foreach (var ability in allAbilities)
                {
                    if (AbilityDBHelper.TryGetAbilityInUse(playerUnitHandle, ability, abilityDb, assetLibrary, out AbilityData abilityData))
                    {
                        // A location index of -1 leaves that ability in place, since there is no
                        // slot to pass to the drop command.
                        int currentAbilitySlotIndex = abilityDb.GetAbilityInUseLocationIndex(playerUnitHandle, ability);
                        if (currentAbilitySlotIndex != -1)
                        {
                            WorldCommandCheatDropAbilityInUse cheatCommand = new WorldCommandCheatDropAbilityInUse(playerUnitHandle, currentAbilitySlotIndex);
                            worldEngine.ResolveWorldCommand(cheatCommand, worldState, worldStateChanges);
                        }
                    }
                }
            }

            // Drafted flags are cleared so that only the snapshot's flags, added below, remain.
            abilityDb.ClearAbilitiesDraftedInRun(playerUnitHandle);

            // The seven slot indices 0 through 6 are the candidates passed to
            // FindFreeLocationIndex for each recreated ability.
            var indices = new List<int>() { 0, 1, 2, 3, 4, 5, 6 };
            for (int i = 0; i < upgradeStateRo.AbilitiesInUseRo.Count; ++i)
            {
                string abilityInUse = upgradeStateRo.AbilitiesInUseRo[i];
                if (assetLibrary.TryGetData(abilityInUse, out AbilityData abilityData))
                {
                    int freeLocationIndex = AbilityDBHelper.FindFreeLocationIndex(playerUnitHandle, indices, abilityDb);
                    AbilityDBHelper.CreateAbilityInUse(playerUnitHandle, abilityData, freeLocationIndex, worldEngine, worldState, assetLibrary, worldStateChanges);

                    // Relies on the drafted list being at least as long as the abilities list,
                    // which IsPlayerUpgradeStateValid ensures.
                    if (upgradeStateRo.AbilitiesWereDraftedInRunRo[i])
                    {
                        abilityDb.AddAbilityDraftedInRun(playerUnitHandle, abilityData.Guid);
                    }
                }
            }

            // Each upgrade is applied by its upgrade guid alone; the group's AbilityId is not
            // passed to the command.
            foreach (var upgradesInUse in upgradeStateRo.AbilityUpgradesInUseRo)
            {
                foreach (var upgradeId in upgradesInUse.UpgradeIdsRo)
                {
                    if (assetLibrary.TryGetData(upgradeId, out AbilityUpgradeData upgradeData))
                    {
                        WorldCommandCheatApplyAbilityUpgrade applyUpgrade = new WorldCommandCheatApplyAbilityUpgrade(playerUnitHandle, upgradeData.Guid);
                        worldEngine.ResolveWorldCommand(applyUpgrade, worldState, worldStateChanges);
                    }
                }
            }

            // Removes every inventory item that is accessory equipment, so the saved vestiges
            // below replace those items rather than stacking with them.
            using (GenericPools.GetList(out List<Handle<Inventory>> allInventories, inventoryDbRo.GetInventoryStates(playerUnitHandle)))
            {
                foreach (var inventory in allInventories)
                {
                    var inventoryItemEntity = inventoryDbRo.GetItemEntityHandle(playerUnitHandle, inventory, true);
                    if (inventoryItemEntity.IsValid && equipmentDbRo.GetHasEntity(inventoryItemEntity))
                    {
                        string equipmentDataId = equipmentDbRo.GetEquipmentDataId(inventoryItemEntity);
                        if (equipmentDataId != null && !string.IsNullOrEmpty(equipmentDataId) && assetLibrary.TryGetData(equipmentDataId, out EquipmentData equipmentData))
                        {
                            if (equipmentData.EquipmentType == EquipmentType.Accessory)
                            {
                                InventoryDBHelper.RemoveInventoryItem(playerUnitHandle, inventory, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }
                        }
                    }
                }
            }

            foreach (var vestige in upgradeStateRo.VestigesRo)
            {
                if (assetLibrary.TryGetData(vestige, out EquipmentData equipmentData))
                {
                    // Adds one of each saved vestige through the cheat add-or-remove command.
                    WorldCommandCheatAddOrRemoveItems addOrRemoveItemsCommand = new WorldCommandCheatAddOrRemoveItems(playerUnitHandle, EntityType.Equipment, equipmentData.Guid, 1, 0, false);
                    worldEngine.ResolveWorldCommand(addOrRemoveItemsCommand, worldState, worldStateChanges);
                }
            }

            //Clear stats
            if (unitCombatDb.TryGetStatsRo(playerUnitHandle, out StatEntryListState.IReadonly statEntryList))
            {
                foreach (var statEntryData in statEntryList.GetStatEntriesEnumerableRo())
                {
                    if (assetLibrary.TryGetData(statEntryData.StatDataGuid, out StatData statData))
                    {
                        // Every resolved stat except the one with this fixed id is set to zero
                        // before the saved values are written. Stats missing from the snapshot
                        // therefore end at zero, while this one keeps its current value.
                        if (statData.Guid != "VOj3zfre")
                        {
                            WorldCommandModifyStat modifyStatCommand = new WorldCommandModifyStat(playerUnitHandle, statData.Guid, 0, true, GameplayChangeContext.NONE);
                            worldEngine.ResolveWorldCommand(modifyStatCommand, worldState, worldStateChanges);
                        }
                    }
                }
            }

            //Restore Stats
            foreach (var stat in upgradeStateRo.StatsRo)
            {
                // Each saved stat is written with its stored value through the same command and
                // flags that zeroed it above.
                if (assetLibrary.TryGetData(stat.Id, out StatData statData))
                {
                    WorldCommandModifyStat modifyStatCommand = new WorldCommandModifyStat(playerUnitHandle, statData.Guid, stat.Value, true, GameplayChangeContext.NONE);
                    worldEngine.ResolveWorldCommand(modifyStatCommand, worldState, worldStateChanges);
                }
            }

            // A saved trinket replaces the class's equipped trinkets with just that one. An empty
            // id instead unequips the first trinket currently equipped.
            if (!string.IsNullOrEmpty(upgradeStateRo.TrinketId))
            {
                TrinketsHelper.SetTrinketsEquippedForCurrentClass(playerUnitHandle, new string[] { upgradeStateRo.TrinketId }, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            else
            {
                using (GenericPools.GetList(out System.Collections.Generic.List<TrinketData> trinketDatas))
                {
                    if (TrinketsHelper.TryGetPlayerEquippedTrinketsForCurrentClass(playerUnitHandle, trinketDatas, worldState, assetLibrary) && trinketDatas is not null && trinketDatas.Count > 0)
                    {
                        TrinketsHelper.TrySetTrinketUnequipped(playerUnitHandle, trinketDatas[0], worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }
            }
        }
    }
}
