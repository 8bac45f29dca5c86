/*
 * Rolls which attributes a piece of equipment gets, turns those rolls into concrete stats and
 * status effects, and applies or withdraws them on the wearer. RollEquipmentStats fills three
 * groups (fixed, power, utility), keeping still-valid persisted rolls and drawing new random ones
 * for any free slots. GetStatsAndStatusEffectsFromRolls then scales each stat roll by rarity, item
 * level and slot, and collects status effect entries. EquipEquipment and UnequipEquipment walk the
 * stat entries, dynamic stats and status effect entries stored in EquipmentDB for an item and push
 * them onto, or pull them off, the wearer. AddDynamicStat and RemoveDynamicStat change an item's
 * dynamic stats and the wearer's stats together, and TryGetStat sums one stat across several
 * sources.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Holds no state of its own; every method receives the world state, asset library and other
    /// context it reads or changes as arguments.
    /// </summary>
    public static class EquipmentDBHelper
    {
        /// <summary>
        /// Resolves the equipment data by id, then delegates to the overload below.
        /// </summary>
        public static EquipmentRolls RollEquipmentStats(string equipmentDataId, EquipmentRolls equipmentRollsLoaded, RNG rng, AssetLibrary assetLibrary)
        {
            if (!assetLibrary.TryGetData<EquipmentData>(equipmentDataId, out EquipmentData equipmentData))
            {
                EquipmentRolls emptyEquipmentRolls = new EquipmentRolls();
                // With no data to check against, the loaded rolls are copied over unchanged
                // instead of being re-rolled; a null loaded set yields an empty result.
                equipmentRollsLoaded?.CopyTo(emptyEquipmentRolls);
                return emptyEquipmentRolls;
            }
            
            // Loot generation data supplies the per-rarity counts of power and utility attributes.
            LootGenData lootGenData = assetLibrary.GetOrLoadGlobalGameData().GetLootGenData();
            
            return RollEquipmentStats(equipmentData, equipmentRollsLoaded, rng, lootGenData);
        }
        
        /// <summary>
        /// Always builds a new EquipmentRolls; the loaded rolls are only read, and kept entries are
        /// copied. All three groups draw from the same rng in a fixed order (fixed, power,
        /// utility), so reordering the calls changes the results for the same seed.
        /// </summary>
        public static EquipmentRolls RollEquipmentStats(EquipmentData equipmentData, EquipmentRolls equipmentRollsLoaded, RNG rng, LootGenData lootGenData)
        {
            EquipmentRolls equipmentRolls = new EquipmentRolls();
            
            // Rarity decides how many power and utility attributes are chosen, but not how many
            // fixed ones.
            LootGenRarityData rarityData = lootGenData.GetRarityData(equipmentData.Rarity);

            int numToChoose;

            // NOTE: Fixed
            numToChoose = equipmentData.GetNumFixedStatEntries() + equipmentData.GetNumFixedStatusEffectEntries();
            // The fixed count is the number of fixed stat entries plus fixed status effect
            // entries, and equipmentData itself serves as the attribute pool. The label only
            // appears in log messages.
            RollAttributes(equipmentRolls.fixedAttributes, equipmentRollsLoaded?.fixedAttributes, equipmentData, numToChoose, $"Fixed-{equipmentData}", rng);
            
            // NOTE: Power
            numToChoose = rarityData.GetNumPowerAttributes();
            // Power attributes come from the item's power pool, capped at the rarity's count.
            RollAttributes(equipmentRolls.powerAttributes, equipmentRollsLoaded?.powerAttributes, equipmentData.GetPowerAttributes(), numToChoose, $"Power-{equipmentData}", rng);
            
            // NOTE: Utility
            numToChoose = rarityData.GetNumUtilityAttributes();
            // Utility attributes are chosen the same way, from the utility pool with the rarity's
            // utility count.
            RollAttributes(equipmentRolls.utilityAttributes, equipmentRollsLoaded?.utilityAttributes, equipmentData.GetUtilityAttributes(), numToChoose, $"Utility-{equipmentData}", rng);

            return equipmentRolls;
        }

        /// <summary>
        /// Fills rollListResult in two passes: first it reuses loaded rolls, then it adds random
        /// new picks until numToChoose is reached or the pool runs out. Attributes are taken from a
        /// pooled copy of the pool, so removing picked entries never alters the equipment data.
        /// </summary>
        private static void RollAttributes(List<EquipmentRoll> rollListResult, List<EquipmentRoll> rollListLoaded, IEquipmentAttributes attributes, int numToChoose, string debugLabel, RNG rng)
        {
            // Starts from an empty result so that the count checks below measure only rolls added
            // by this call.
            rollListResult.Clear();

            using UsingGenericPoolObject<List<IEquipmentAttribute>> usingGenericPoolObject = GenericPools.GetList(out List<IEquipmentAttribute> attributeListTemp, attributes.GetEquipmentAttributes());
            // The temporary list is returned to the pool when the using scope ends. Removing each
            // chosen attribute from it is what stops one attribute from being picked twice.
            if (rollListLoaded != null)
            {
                // NOTE: First, try to using previous persisted rolls, discarding dupes and beyond max num
                foreach (EquipmentRoll roll in rollListLoaded)
                {
                    // Uses continue rather than break, so every extra loaded roll gets its own
                    // warning. Example: with numToChoose 2 and three valid loaded rolls, the first
                    // two are kept and the third is logged and dropped.
                    if (rollListResult.Count >= numToChoose)
                    {
                        Log.Warning(LogGroups.Gameplay, $"RollAttributes {debugLabel}: Previous roll discarded because we've reached the max num choices {numToChoose}. [DDI] roll: {roll}");
                        continue;
                    }

                    // The search runs over the shrinking temporary list. A second loaded roll for
                    // an already matched attribute therefore finds nothing and is dropped through
                    // the else branch.
                    IEquipmentAttribute rollAttribute = attributeListTemp.FindRollAttribute(roll);
                    if (rollAttribute != null)
                    {
                        // Copies into a new EquipmentRoll so that the result shares no instances
                        // with the loaded list.
                        rollListResult.Add(roll.CopyTo(new EquipmentRoll()));
                        attributeListTemp.Remove(rollAttribute);
                    }
                    else
                    {
                        Log.Warning(LogGroups.Gameplay, $"RollAttributes: {debugLabel}: Previous roll discarded because equipment no longer has that attribute. [DDI] roll:{roll}");
                    }
                }
            }

            // NOTE: Second, roll new attributes to satisfy the max num choices
            for (int i = rollListResult.Count; i < numToChoose; i++)
            {
                // Running out of attributes ends the method early with fewer rolls than asked for.
                // Example: a rarity asking for 3 utility attributes on an item with 2 yields 2.
                if (attributeListTemp.Count == 0)
                {
                    return;
                }

                // Each new roll takes two rng draws in order: this index, then the roll value.
                int attributeIndex = rng.Range(0, attributeListTemp.Count);

                IEquipmentAttribute rolledAttribute = attributeListTemp[attributeIndex];
                // AddRolledStat later uses this value as the factor between a stat's minimum and
                // maximum.
                FixedPointy.Fix rollValue = rng.NextFix();
                rollListResult.Add(new EquipmentRoll(rolledAttribute, rollValue));
                
                // Removing the pick keeps later iterations from choosing the same attribute again.
                attributeListTemp.Remove(rolledAttribute);
            }
        }
        
        /// <summary>
        /// Allocates new output lists on every call. All three roll groups add into the same two
        /// lists, and only the fixed group is flagged as fixed.
        /// </summary>
        public static void GetStatsAndStatusEffectsFromRolls(EquipmentData equipmentData,
            int itemLevel,
            EquipmentRolls rolls,
            LootGenData lootGenData,
            out StatEntryListState statEntries,
            out StatusEffectEntryListState statusEffectEntries)
        {
            using ProfilingUtils.Sample sample = new ProfilingUtils.Sample("CreateStatsAndStatusEffectsFromRolls");
            
            statEntries = new StatEntryListState();
            statusEffectEntries = new StatusEffectEntryListState();
            
            // The fixed group is resolved against equipmentData itself, the same pool it was
            // rolled from.
            SetupRolledStats(rolls.fixedAttributes, equipmentData, true, equipmentData, itemLevel, lootGenData, statEntries, statusEffectEntries, $"Fixed-{equipmentData}");
            // Power and utility rolls are resolved against the same pools RollAttributes used, so
            // a roll made there is found here.
            SetupRolledStats(rolls.powerAttributes, equipmentData.GetPowerAttributes(), false, equipmentData, itemLevel, lootGenData, statEntries, statusEffectEntries, $"Power-{equipmentData}");
            SetupRolledStats(rolls.utilityAttributes, equipmentData.GetUtilityAttributes(), false, equipmentData, itemLevel, lootGenData, statEntries, statusEffectEntries, $"Utility-{equipmentData}");
        }

        private static void SetupRolledStats(IEnumerable<EquipmentRoll> rollList, IEquipmentAttributes attributes, bool isFixedAttribute, EquipmentData equipmentData, int itemLevel, LootGenData lootGenData, StatEntryListState statEntries, StatusEffectEntryListState statusEffectEntries, string debugLabel)
        {
            // A roll whose attribute can no longer be found trips the assert and is skipped, so it
            // contributes nothing.
            foreach (EquipmentRoll roll in rollList)
            {
                IEquipmentAttribute rolledAttribute = attributes.FindRollAttribute(roll);
                Log.Assert(LogGroups.Gameplay, rolledAttribute != null, $"EquipmentState.SetupStats: {debugLabel}: Attribute not found for roll {roll} ({attributes})");
                
                if (rolledAttribute != null)
                {
                    // The primary flag comes from the attribute definition, not from the roll.
                    bool isPrimaryAttribute = rolledAttribute.IsPrimaryAttribute;

                    AddRolledStat(roll, rolledAttribute, isPrimaryAttribute, isFixedAttribute, equipmentData, itemLevel, lootGenData, statEntries, statusEffectEntries, debugLabel);
                }
            }
        }

        private static void AddRolledStat(EquipmentRoll roll, IEquipmentAttribute attribute, bool isPrimaryAttribute, bool isFixedAttribute, EquipmentData equipmentData, int itemLevel, LootGenData lootGenData, StatEntryListState statEntries, StatusEffectEntryListState statusEffectEntries, string debugLabel)
        {
            // The roll's kind picks the branch. The attribute must be of the matching class and
            // carry the same stat guid or status effect id; a mismatch is asserted and skipped.
            if (roll.IsStat())
            {
                StatEntryData statEntryData = attribute as StatEntryData;
                Log.Assert(LogGroups.Gameplay, statEntryData != null && statEntryData.StatData.Guid == roll.StatDataGuid, $"EquipmentState.SetupStats: {debugLabel}: Wrong attribute class {attribute}, {roll}");

                if (statEntryData != null && statEntryData.StatData.Guid == roll.StatDataGuid)
                {
                    // A stat with no loot generation data is skipped without a log message.
                    LootGenStatData statGenData = lootGenData.GetLootGenStatData(statEntryData.StatData.Guid);
                    if (statGenData != null)
                    {
                        FixedPointy.Fix minStat = statGenData.GetMinStat();
                        FixedPointy.Fix maxStat = statGenData.GetMaxStat();

                        LootGenRarityData rarityData = lootGenData.GetRarityData(equipmentData.Rarity);
                        LootGenSlotData slotData = lootGenData.GetSlotGenSlotData(equipmentData.EquipmentType);
                        
                        // Value = lerp(min, max, roll) × rarity multiplier × ((level − 1) × level
                        // scalar + 1) × slot value. Example: min 10, max 20, roll 0.5 gives 15;
                        // with multiplier 2 that is 30; at level 3 with scalar 0.5 the level
                        // factor is 2, giving 60; slot value 1 keeps 60. At level 1 the level
                        // factor is 1 whatever the scalar.
                        int statValue = (int)((minStat + roll.RollValue.ToFix() * (maxStat - minStat)) 
                                              * rarityData.GetStatMultiplier()
                                              * ((itemLevel - 1) *statGenData.GetLevelScalar() + 1)
                                              * slotData.GetSlotValue());

                        // NOTE: If there's a hardcoded stat value already present, then use the hardcoded value
                        statValue = statEntryData.Value == 0 ? statValue : statEntryData.Value;
                        // Any non-zero Value in the data replaces the computed value; a data Value
                        // of 0 selects the rolled result.
                        statEntries.Add(statEntryData.StatData.Guid, statValue, isPrimaryAttribute, isFixedAttribute);
                    }
                }
            }
            else
            {
                StatusEffectEntryData statusEffectEntryData = attribute as StatusEffectEntryData;
                Log.Assert(LogGroups.Gameplay, statusEffectEntryData != null && statusEffectEntryData.StatusEffectDataId == roll.StatusEffectDataId, $"EquipmentState.SetupStats: {debugLabel}: Wrong attribute class {attribute}, {roll}");
                if (statusEffectEntryData != null && statusEffectEntryData.StatusEffectDataId == roll.StatusEffectDataId)
                {
                    // The stack count comes straight from the data entry; the roll value plays no
                    // part for status effects.
                    statusEffectEntries.Add(statusEffectEntryData.StatusEffectDataId, statusEffectEntryData.StackCount, isPrimaryAttribute, isFixedAttribute);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the item's data id resolves. Otherwise it records the dynamic stat
        /// on the item in EquipmentDB and applies the same amount to the player unit, so the stored
        /// value and the unit's stat move together.
        /// </summary>
        public static void AddDynamicStat(EntityHandle playerUnitHandle, EntityHandle equipmentHandle, StatData statData, int statValueToAdd, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            EquipmentDB equipmentDB = worldState.GetEquipmentDB();
            
            string equipmentDataId = equipmentDB.GetEquipmentDataId(equipmentHandle);
            if (!assetLibrary.TryGetData<EquipmentData>(equipmentDataId, out _))
            {
                return;
            }

            equipmentDB.AddEquipmentDynamicStat(equipmentHandle, statData.Guid, statValueToAdd);
            StatHelper.ModifyStatDeltaForEquippedItem(playerUnitHandle, statData.Guid, statValueToAdd, true, worldEngine,
                worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Mirror of AddDynamicStat: removes the stored amount from the item, then applies its
        /// negation to the player unit.
        /// </summary>
        public static void RemoveDynamicStat(EntityHandle playerUnitHandle, EntityHandle equipmentHandle, StatData statData, int statValueToRemove, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            EquipmentDB equipmentDB = worldState.GetEquipmentDB();

            string equipmentDataId = equipmentDB.GetEquipmentDataId(equipmentHandle);
            if (!assetLibrary.TryGetData<EquipmentData>(equipmentDataId, out _))
            {
                return;
            }

            equipmentDB.RemoveEquipmentDynamicStat(equipmentHandle, statData.Guid, statValueToRemove);
            StatHelper.ModifyStatDeltaForEquippedItem(playerUnitHandle, statData.Guid, -statValueToRemove, true, worldEngine,
                worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Sums the stat from three sources: the item's dynamic stats, the Value of the data's
        /// attribute stat entries, and +1 for each vestige set whose bonus stat matches. Example:
        /// dynamic +5, a data entry of 3 and one matching set give 9. It reads the data entries'
        /// Value, not the rolled entries stored in EquipmentDB, and returns true whenever any
        /// source matched, even if the sum is 0.
        /// </summary>
        public static bool TryGetStat(EntityHandle equipmentHandle, StatData statData, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out int value)
        {
            EquipmentDB.IReadonly equipmentDBRo = worldStateRo.GetEquipmentDBRo();
            bool foundStat = false;
            value = 0;

            var dynamicStatsDBrO = equipmentDBRo.GetEquipmentDynamicStats(equipmentHandle);
            foreach (EquipmentDynamicStat.IReadonly equipmentDynamicStatRo in dynamicStatsDBrO.GetDynamicStatsRo())
            {
                if (equipmentDynamicStatRo.StatDataGuid == statData.Guid)
                {
                    value += equipmentDynamicStatRo.StatValue;
                    foundStat = true;
                }
            }

            string equipmentDataId = equipmentDBRo.GetEquipmentDataId(equipmentHandle);
            // A null id skips the data-based sources but keeps the dynamic total.
            if (equipmentDataId != null && assetLibrary.TryGetData<EquipmentData>(equipmentDataId, out EquipmentData equipmentData))
            {
                foreach (StatEntryData stat in equipmentData.GetEquipmentAttributeStatEntries())
                {
                    if (stat.StatData.Guid == statData.Guid)
                    {
                        value += stat.Value;
                        foundStat = true;
                    }
                }
                
                // Each matching vestige set counts once, whatever its contents.
                foreach (VestigeSetData vestigeSetData in equipmentData.GetVestigeSetDatas())
                {
                    if (vestigeSetData.SetBonusStatGuid == statData.Guid)
                    {
                        value += 1;
                        foundStat = true;
                    }
                }
            }

            return foundStat;
        }
    
        /// <summary>
        /// Resolves the item in the given inventory slot, then applies its stored stat entries,
        /// dynamic stats and status effects to the wearer. Afterwards it marks the item as
        /// previously equipped and updates quest progress. It returns early when the item's data id
        /// does not resolve.
        /// </summary>
        public static void EquipEquipment(
            EntityHandle entityHandle, 
            Handle<Inventory> inventoryHandle,
            WorldEngine worldEngine, 
            WorldState worldState, 
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            InventoryDB.IReadonly inventoryDBRo = worldState.GetInventoryDBRo();
            EquipmentDB equipmentDB = worldState.GetEquipmentDB();
            
            EntityHandle itemEntityHandle = inventoryDBRo.GetItemEntityHandle(entityHandle, inventoryHandle, true);
            
            string equipmentDataId = equipmentDB.GetEquipmentDataId(itemEntityHandle);
            if (!assetLibrary.TryGetData<EquipmentData>(equipmentDataId, out EquipmentData equipmentData))
            {
                return;
            }
            
            // NOTE: If we have previously equipped this item, we should NOT allow triggers to fire
            bool wasPreviouslyEquipped = (equipmentDB.TryGetWasPreviouslyEquipped(itemEntityHandle, out bool previouslyEquippedValue) ? previouslyEquippedValue : true);
            
            // NOTE: Add all the hardcoded stat entries of this item
            StatEntryListState.IReadonly statEntryListRo = equipmentDB.GetStatEntryListState(itemEntityHandle);
            // The previously-equipped value passed to each stat change is true when no record
            // exists. It is false only when a stored false is found; since the flag is set to true
            // once everything is applied, only the first equip after a stored false passes false.
            foreach (StatEntryState.IReadonly statEntryRo in statEntryListRo.GetStatEntriesEnumerableRo())
            {
                StatHelper.ModifyStatDeltaForEquippedItem(entityHandle, statEntryRo.StatDataGuid, statEntryRo.StatValue,
                    wasPreviouslyEquipped, worldEngine,
                    worldState, assetLibrary, worldStateChanges);
            }

            EquipmentDynamicStats.IReadonly equipmentDynamicStatListState =
                equipmentDB.GetEquipmentDynamicStats(itemEntityHandle);
            // Dynamic stats are applied with the same flag as the stored stat entries.
            foreach (EquipmentDynamicStat.IReadonly equipmentDynamicStatRo in equipmentDynamicStatListState.GetDynamicStatsRo())
            {
                StatHelper.ModifyStatDeltaForEquippedItem(entityHandle, equipmentDynamicStatRo.StatDataGuid, equipmentDynamicStatRo.StatValue,
                    wasPreviouslyEquipped, worldEngine,
                    worldState, assetLibrary, worldStateChanges);
            }
            
            // NOTE: Add all the hardcoded status effect entries of this item
            StatusEffectEntryListState.IReadonly statusEffectEntryListState = equipmentDB.GetStatusEffectEntryListState(itemEntityHandle);
            foreach (StatusEffectEntryState.IReadonly statusEffectEntryRo in statusEffectEntryListState.GetStatusEffectEntriesEnumerable())
            {
                string statusEffectDataId = statusEffectEntryRo.StatusId;
                int stackCount = statusEffectEntryRo.StackCount;
                // The wearer is passed as both the target and the second handle, and the item
                // handle is passed too; UnequipEquipment later uses that item handle to find this
                // instance. Status effects do not receive the previously-equipped flag.
                StatusEffectHelper.AddStatusEffectForEquipment(entityHandle, entityHandle, itemEntityHandle, stackCount, statusEffectDataId,
                    null, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
            
            // Set only after all the changes above, so this equip still used the old flag value.
            equipmentDB.TrySetWasPreviouslyEquipped(itemEntityHandle, true);
            
            // NOTE: item equipped is a qualifying action for target objectives (collect x)
            QuestHelper.UpdateQuestProgress(entityHandle, worldState.GetQuestDB(), worldEngine, worldState, worldStateChanges, assetLibrary);
        }

        /// <summary>
        /// Reverses EquipEquipment by applying negated stat and dynamic stat values through
        /// ModifyStatDelta with the UnequippedItem context. It removes status effects for the item,
        /// leaves the previously-equipped flag unchanged and does not update quests.
        /// </summary>
        public static void UnequipEquipment(
            EntityHandle entityHandle, 
            Handle<Inventory> inventoryHandle,
            WorldEngine worldEngine, 
            WorldState worldState, 
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            using ProfilingUtils.Sample sample = new ProfilingUtils.Sample("UnequipEquipment");
            
            InventoryDB.IReadonly inventoryDBRo = worldState.GetInventoryDBRo();
            EquipmentDB.IReadonly equipmentDBRo = worldState.GetEquipmentDBRo();
            StatusEffectDB.IReadonly statusEffectDBRo = worldState.GetStatusEffectDBRo();

            EntityHandle itemEntityHandle = inventoryDBRo.GetItemEntityHandle(entityHandle, inventoryHandle, true);

            string equipmentDataId = equipmentDBRo.GetEquipmentDataId(itemEntityHandle);
            if (!assetLibrary.TryGetData<EquipmentData>(equipmentDataId, out EquipmentData equipmentData))
            {
                return;
            }

            // NOTE: Remove all the hardcoded stat entries of this item
            StatEntryListState.IReadonly statEntryListRo = equipmentDBRo.GetStatEntryListState(itemEntityHandle);
            // Negates exactly the stored values that were added on equip, so the wearer's totals
            // return to their earlier values as long as the entries have not changed in between.
            foreach (StatEntryState.IReadonly statEntryRo in statEntryListRo.GetStatEntriesEnumerableRo())
            {
                StatHelper.ModifyStatDelta(entityHandle, statEntryRo.StatDataGuid, -statEntryRo.StatValue, GameplayChangeContext.UnequippedItem, worldEngine,
                    worldState, assetLibrary, worldStateChanges);
            }

            EquipmentDynamicStats.IReadonly equipmentDynamicStatListState =
                equipmentDBRo.GetEquipmentDynamicStats(itemEntityHandle);
            foreach (EquipmentDynamicStat.IReadonly equipmentDynamicStatRo in equipmentDynamicStatListState.GetDynamicStatsRo())
            {
                StatHelper.ModifyStatDelta(entityHandle, equipmentDynamicStatRo.StatDataGuid, -equipmentDynamicStatRo.StatValue, GameplayChangeContext.UnequippedItem, worldEngine,
                    worldState, assetLibrary, worldStateChanges);
            }

            // NOTE: Remove all the hardcoded status effect entries of this item
            StatusEffectEntryListState.IReadonly statusEffectEntryListState = equipmentDBRo.GetStatusEffectEntryListState(itemEntityHandle);
            foreach (StatusEffectEntryState.IReadonly statusEffectEntryState in statusEffectEntryListState.GetStatusEffectEntriesEnumerable())
            {
                string statusEffectDataId = statusEffectEntryState.StatusId;
                int stackCount = statusEffectEntryState.StackCount;
                // Looking up by wearer, status id and item handle targets only the instance this
                // item granted. If none is found, nothing is removed for that entry.
                if (statusEffectDBRo.TryFindStatusEffectInstanceHandle(entityHandle, statusEffectDataId, itemEntityHandle, out Handle<StatusEffect> statusEffectInstanceHandle))
                {
                    StatusEffectHelper.RemoveStatusEffect(entityHandle, stackCount, statusEffectDataId,
                        statusEffectInstanceHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
            }
        }

        /// <summary>
        /// Unequip the innate items, refresh their data, and equip them
        /// </summary>
        public static void SetupInnateItemsForNewCharacterClass(EntityHandle playerUnitHandle, CharacterClassType newClassType, 
            WorldEngine worldEngine, 
            WorldState worldState, 
            AssetLibrary assetLibrary,
            WorldStateChanges worldStateChanges)
        {
            // NOTE: Unequip old innate items
            // NOTE: This also will apply against any item that the character has in its inventory (that happens, but is still innate)
            InventoryDB.IReadonly inventoryDBRo = worldState.GetInventoryDBRo();
            // Read-only views are enough here; the helper calls below receive the writable world
            // state for their changes.
            EquipmentDB.IReadonly equipmentDBRo = worldState.GetEquipmentDBRo();

            using UsingGenericPoolObject<List<EquipmentData>> usingGenericPoolObject = GenericPools.GetList(out List<EquipmentData> equipmentDatas,
                InventoryDBHelper.GetEquipmentFromLocation(playerUnitHandle, InventoryLocationType.Innate,
                    inventoryDBRo, equipmentDBRo, assetLibrary));
            // Before removal, the data of the equipment in the innate location was captured into
            // the pooled list.
            InventoryDBHelper.RemoveEquipmentFromLocation(playerUnitHandle, InventoryLocationType.Innate, removeOnlyEquipmentTypes: new EquipmentType[0],
                doNotRemoveEquipmentTypes: new[] {EquipmentType.NONE}, worldEngine, worldState, assetLibrary, worldStateChanges);
            
            // NOTE: Populate new innate items, which will unequip, refresh and reequip
            InventoryDBHelper.PopulateInnateEquipment(playerUnitHandle, newClassType, worldEngine, worldState, assetLibrary, worldStateChanges);
            
            // NOTE: We don't need to retain the dynamic stats from equipment
            equipmentDatas.Clear();
            // Refills the pooled list with the innate equipment now present after repopulation;
            // the list is returned to the pool when the method's using scope ends.
            equipmentDatas.AddRange(InventoryDBHelper.GetEquipmentFromLocation(playerUnitHandle,
                InventoryLocationType.Innate, inventoryDBRo, equipmentDBRo, assetLibrary));
        }

    }
}
