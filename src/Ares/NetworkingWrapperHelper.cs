/*
 * Builds default payloads from asset data: a starting character sheet serialized to JSON,
 * reporting metadata describing the player's run and position, default player data, and store and
 * cosmetic-set listings. Every method is static and reads from the passed AssetLibrary, and no
 * state is shared between calls. GetDefaultCharacterSheet rolls class equipment from a zero-seeded
 * RNG, puts inactive pieces in the bag and active pieces on the paperdoll. It then hands the same
 * RNG to SelectAndAddInnateEquipment, which reseeds it before picking innate body armor and a
 * weapon.
 */
using FixedPointy;
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class NetworkingWrapperHelper
    {
        public static Networking.CharacterSheetWrapper GetDefaultCharacterSheet(Ares.SharedSOs.CharacterClassData characterClassData, AssetLibrary assetLibrary)
        {
            var retval = new Networking.CharacterSheetWrapper();

            // The generator is reset to seed 0 on every call, so the equipment rolls below draw
            // from the same starting sequence each time. The innate picks reseed it later and do
            // not share this sequence.
            var rng = new RNG(0);
            rng.Reset(0);

            // Slot counter for innate items only. It is passed by ref so each successful innate
            // pick takes the next slot: if both picks succeed the body armor gets slot 0 and the
            // weapon slot 1, and if the armor pick fails the weapon gets slot 0.
            int inventorySlotIndex = 0;
            // The pooled list is released when the method exits, which is why it is copied with
            // ToArray into the inventory wrapper rather than handed over.
            using var itemListPoolObject = GenericPools.GetList(out List<Networking.InventoryItem> items);

            List<Networking.Equipment> activeEquipment = new List<Networking.Equipment>();
            // Active entries are rolled before inactive ones. Both loops draw from the same RNG,
            // so swapping them changes which stats each piece gets.
            foreach (var activeEquipmentEntry in characterClassData.ActiveEquipmentEntries.EquipmentEntries)
            {
                var equipment = EquipmentDBHelper.RollEquipmentStats(activeEquipmentEntry, null, rng, assetLibrary);
                activeEquipment.Add(new Networking.Equipment(activeEquipmentEntry, 1, equipment, new EquipmentDynamicStats()));
            }

            List<Networking.Equipment> inactiveEquipment = new List<Networking.Equipment>();
            foreach (var inactiveEquipmentEntry in characterClassData.InactiveEquipmentEntries.EquipmentEntries)
            {
                var equipment = EquipmentDBHelper.RollEquipmentStats(inactiveEquipmentEntry, null, rng, assetLibrary);
                inactiveEquipment.Add(new Networking.Equipment(inactiveEquipmentEntry, 1, equipment, new EquipmentDynamicStats()));
            }

            {
                // The i-th inactive piece targets bag slot i. The index advances even when a slot
                // is rejected, and a rejected piece is only logged, never moved to another slot.
                int bagInventorySlotIndex = 0;
                for (var index = 0; index < inactiveEquipment.Count; index++)
                {
                    var equipment = inactiveEquipment[index];
                    // Put inactive equipment in the player's bag.
                    InventoryLocation location = new InventoryLocation(InventoryLocationType.Bag, bagInventorySlotIndex);

                    if (location.IsIndexValid())
                    {

                        items.Add(new Networking.InventoryItem {
                            location = location,
                            stackCount = 1,
                               equipmentWrapper = new Networking.EquipmentWrapper { equipments = new[] { equipment } }
                        });

                    }
                    else
                    {
                        Log.Warning(LogGroups.Gameplay, $"GetDefaultCharacterSheet: Inactive equipment {equipment.dataId} not added because location {location} is invalid.  Probably trying to add too many items to bag.");
                    }

                    bagInventorySlotIndex++;
                }
            }

            // Equip the start equipment
            for (int i = 0; i < activeEquipment.Count; i++)
            {
                var equipment = activeEquipment[i];
                var equipmentId = equipment.dataId;

                // Active equipment whose data does not load is skipped without a warning. The
                // piece goes to the first paperdoll location its equipment type maps to.
                // FirstOrDefault yields the enum default when that mapping is empty, and two
                // pieces of one type map to the same location without any check.
                if (assetLibrary.TryGetData(equipmentId, out Ares.SharedSOs.EquipmentData equipmentData))
                {
                    var paperdollLocationType = PaperdollLocationTypeHelper.ToPaperdollLocationTypes(equipmentData.EquipmentType).FirstOrDefault();
                    InventoryLocation location = new InventoryLocation(InventoryLocationType.Paperdoll, PaperdollLocationTypeHelper.ToLocationIndex(paperdollLocationType));

                    items.Add(new Networking.InventoryItem {
                        location = location,
                        stackCount = 1,
                        equipmentWrapper = new Networking.EquipmentWrapper {equipments = new[] {equipment}}
                    });
                }
            }

            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            
            // and body color
            var bodyTint = globalGameData.GetDefaultCharacterBodyTint();
            // Colors are carried as the raw values of the fixed-point channels rather than
            // converted.
            Networking.FixColor3Raw bodyColor = new Networking.FixColor3Raw(bodyTint.R.Raw, bodyTint.G.Raw, bodyTint.B.Raw);
            
            // face decals
            var faceDecalDatas = globalGameData.GetDefaultCharacterFaceDecals();
            Networking.CharacterFaceDecalRaw[] faceDecalRaws = new Networking.CharacterFaceDecalRaw[faceDecalDatas.Count];
            // decalIdx advances in step with index, so every slot of the array is filled. Each
            // decal starts centered at (Half, Half) with scale One and its default tint, and the
            // last argument records its position in the default list.
            var decalIdx = 0;
            for (var index = 0; index < faceDecalDatas.Count; index++)
            {
                var faceDecalData = faceDecalDatas[index];
                var position = new FixVec2(Fix.Half, Fix.Half);
                var scale = Fix.One;
                var tint = faceDecalData.DefaultTint;
                
                faceDecalRaws[decalIdx++] = new Networking.CharacterFaceDecalRaw(faceDecalData.Guid, position.X.Raw, position.Y.Raw, Fix.Zero.Raw, scale.Raw, new Networking.FixColor3Raw(tint.R.Raw, tint.G.Raw, tint.B.Raw), false, index);
            }
            
            var defaultHairTintPrimary = globalGameData.GetDefaultCharacterPrimaryHairTint();
            var defaultHairTintSecondary = globalGameData.GetDefaultCharacterSecondaryHairTint();
            // Entry 0 is the primary hair tint and entry 1 the secondary.
            var classHairColors = new Networking.FixColor3Raw[]
            {
                new (defaultHairTintPrimary.R.Raw, defaultHairTintPrimary.G.Raw, defaultHairTintPrimary.B.Raw),
                new (defaultHairTintSecondary.R.Raw, defaultHairTintSecondary.G.Raw, defaultHairTintSecondary.B.Raw),
            };

            // Body armor is picked before the weapon, which fixes their innate slot order. Each
            // call reseeds the RNG from RNG.GetRandomSeed, so unlike the rolled equipment above
            // these picks can differ from call to call.
            SelectAndAddInnateEquipment(globalGameData.GetInnateBodyArmorListData(), characterClassData.ClassType,
                ref inventorySlotIndex, items, rng);
            SelectAndAddInnateEquipment(globalGameData.GetInnateWeaponListData(), characterClassData.ClassType,
                ref inventorySlotIndex, items, rng);

            // Both wrappers are stamped with PlayerSaveVersion.Version so the stored JSON records the format
            // it was written in.
            var characterClassWrapper = new Networking.CharacterClassWrapper(Networking.PlayerSaveVersion.Version, characterClassData.Guid, string.Empty);
            // Only the rolled and innate items are filled in. The cosmetic, class cosmetic,
            // trinket and string collections are empty arrays, alongside the default body color,
            // hair colors and face decals.
            var inventoryWrapper = new Networking.InventoryWrapper(
                Networking.PlayerSaveVersion.Version,
                items.ToArray(),
                Array.Empty<Networking.CosmeticItem>(),
                Array.Empty<Networking.ClassCosmeticItems>(),
                Array.Empty<Networking.TrinketItem>(),
                Array.Empty<string>(),
                Array.Empty<Networking.TrinketItem>(),
                false,
                bodyColor,
                classHairColors,
                faceDecalRaws,
                0,
                0,
                false,
                null);

            // characterClassJson and inventoryJson are serialized from the wrappers. The other
            // sections are fixed JSON literals: an empty stats list, the display name NoNameSet,
            // and empty objects for loot and records.
            retval.characterClassJson = JsonSerializerShared.Serialize(characterClassWrapper);
            retval.inventoryJson = JsonSerializerShared.Serialize(inventoryWrapper);
            retval.statsJson = "{\"stats\":[]}";
            retval.characterIdentityJson = "{\"displayName\":\"NoNameSet\"}";
            retval.lootJson = "{}";
            retval.recordsJson = "{}";

            return retval;
        }
        
        public static Networking.BackendServiceBase.ReportingMetadata GetSharedReportingMetadata(EntityHandle playerEntityHandle, string regionCode,
                                                                                                int rtt, WorldState.IReadonly worldStateRo,
                                                                                                LocalizationSystem.State.IReadonly localizationRo, AssetLibrary assetLibrary)
        {
            // playerPosition and worldType keep these defaults when the world state or asset
            // library is null, or when the player handle is invalid.
            var customReportingMetadata = new Networking.BackendServiceBase.ReportingMetadata
            {
                playerPosition = "N/A",
                worldType = "none"
            };
            
            customReportingMetadata.serverRegion = regionCode;
            customReportingMetadata.rtt = rtt;
            
            if (worldStateRo != null && assetLibrary != null)
            {
                var worldGenerationDBReadonly = worldStateRo.GetWorldGenerationDBRo();
                // Stays null for daily runs, because only the ranked and unranked branches look up
                // a tier; the tier name then localizes an empty key. Ranked and unranked make the
                // same lookup and differ only in runType.
                Ares.SharedSOs.DifficultyTierData difficultyTierData = default;
                customReportingMetadata.runDifficultyLevel = worldGenerationDBReadonly.GetRunDifficultyLevel();
                if (worldGenerationDBReadonly.GetIsDailyChallenge())
                {
                    customReportingMetadata.runType = "Daily";
                }
                else
                {
                    if (worldGenerationDBReadonly.GetIsRankedRun())
                    {
                        difficultyTierData = DifficultyHelper.GetDifficultyTierData(assetLibrary.GetOrLoadGlobalGameData(),
                                                                                    customReportingMetadata.runDifficultyLevel,
                                                                                    out int _);
                        customReportingMetadata.runType = "Ranked";
                    }
                    else
                    {
                        difficultyTierData = DifficultyHelper.GetDifficultyTierData(assetLibrary.GetOrLoadGlobalGameData(),
                                                                                    customReportingMetadata.runDifficultyLevel,
                                                                                    out int _);
                        customReportingMetadata.runType = "Unranked";
                    }
                }
                customReportingMetadata.runDifficultyTierName = LocalizationSystemHelper.LocalizeSafe(localizationRo, difficultyTierData?.NameKey ?? string.Empty);

                string stageGuid = worldGenerationDBReadonly.GetStageGuid();
                // Stage fields are set only when the stage guid loads as Stage data; otherwise
                // they keep their initial values.
                if (assetLibrary.TryGetData(stageGuid, out Ares.SharedSOs.WorldGen.Stage stageData, false))
                {
                    customReportingMetadata.stage = stageData.Guid;
                    customReportingMetadata.stageDisplayName = LocalizationSystemHelper.LocalizeSafe(localizationRo, stageData.NameKey);
                }

                if (playerEntityHandle.IsValid)
                {
                    var worldBoardRo = worldStateRo.GetWorldBoardDBRo();
                    var scriptableObjectDbRo = worldStateRo.GetScriptableObjectDBRo();
                    // Set only here, so a valid player handle is required to replace the "none"
                    // default with hub or run.
                    customReportingMetadata.worldType = WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDBReadonly) ?
                        "hub" :
                        "run";
                    EntityHandle combatZoneEntityHandle = worldStateRo.GetUnitCombatDBRo().GetCombatZoneEntityHandle(playerEntityHandle);
                    // Encounter fields are filled only while the player is in a valid combat zone.
                    // encounterName is the loaded asset's name and stays unset when the guid does
                    // not load.
                    if (combatZoneEntityHandle.IsValid)
                    {
                        customReportingMetadata.encounterGuid = worldStateRo.GetCombatZoneDBRo().GetEncounterGuid(combatZoneEntityHandle);
                        if (assetLibrary.TryGetData(customReportingMetadata.encounterGuid, out Ares.SharedSOs.WorldGen.CombatEncounter encounterData))
                        {
                            customReportingMetadata.encounterName = encounterData.name;
                        }
                    }

                    FixVec2 playerPosition = worldBoardRo.GetEntityPosition(playerEntityHandle);
                    customReportingMetadata.playerPosition = playerPosition.ToString();

                    var containingChunk = ChunkHelper.ChunkContainingPosition(playerPosition, 
                                                                               worldGenerationDBReadonly, 
                                                                               worldBoardRo, 
                                                                               scriptableObjectDbRo, 
                                                                               assetLibrary);
                    
                    // TryGetGuid writes its out value straight into chunkGuid. chunkName is set
                    // only when that lookup succeeds and the guid also loads as Chunk data, so
                    // chunkGuid can be filled while chunkName is not.
                    if (scriptableObjectDbRo.TryGetGuid(containingChunk, out customReportingMetadata.chunkGuid, false) && 
                        assetLibrary.TryGetData(customReportingMetadata.chunkGuid, out Ares.SharedSOs.WorldGen.Chunk chunkData))
                    {
                        customReportingMetadata.chunkName = chunkData.scenePath;
                    }
                }
            }

            return customReportingMetadata;
        }
        
        /// <summary>
        /// Default player data holds the guids of every default cosmetic, one fresh SeasonProgress
        /// per known season, the current season as the selected reward season, and the initial
        /// boosted XP amount. SerializeDetails runs after all of these are assigned.
        /// </summary>
        public static Networking.PlayerDataWrapper GetDefaultPlayerData(AssetLibrary assetLibrary)
        {
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            var retval = new Networking.PlayerDataWrapper();

            var defaultCosmetics = new List<string>();
            foreach (var defaultCosmetic in globalGameData.GetDefaultCosmetics())
            {
                defaultCosmetics.Add(defaultCosmetic.Guid);
            }

            retval.cosmeticItemIds = defaultCosmetics.ToArray();

            // Pooled list; it is copied with ToArray before the method returns and releases it.
            using var seasonProgressPoolObject = GenericPools.GetList(out List<Networking.SeasonProgress> seasonProgress);
            IReadOnlyList<Ares.SharedSOs.SeasonData> seasonDatas = SeasonHelper.GetAllSeasonDatas(assetLibrary);
            foreach (Ares.SharedSOs.SeasonData seasonData in seasonDatas)
            {
                seasonProgress.Add(new Networking.SeasonProgress(seasonData.Guid));
            }

            retval.Seasons.season.selectedRewardSeasonGuid = globalGameData.GetCurrentSeasonData().Guid;
            retval.Seasons.season.allRewardSeasonsProgress = seasonProgress.ToArray();
            retval.BoostedXp.boostedXpEarned = globalGameData.GetBoostedXpBalanceData().InitialAmount;
            retval.SerializeDetails();

            return retval;
        }

        /// <summary>
        /// Lists every cosmetic, then every bundle with its contents nested in bundleCosmeticItems.
        /// All entries are marked purchasable, and a missing CostData gives a premium cost of 0.
        /// </summary>
        public static List<Networking.StoreCosmeticItem> GetStoreCosmeticItems(AssetLibrary assetLibrary)
        {
            List<Networking.StoreCosmeticItem> retval = new List<Networking.StoreCosmeticItem>();

            foreach (var cosmeticData in assetLibrary.GetDataList<Ares.SharedSOs.CosmeticData>())
            {
                retval.Add(new Networking.StoreCosmeticItem
                {
                    id = cosmeticData.Guid,
                    type = "Cosmetic",
                    isPurchasable = true,
                    premiumCurrencyCost = cosmeticData.CostData != null ? cosmeticData.CostData.PremiumCurrencyCost : 0
                });
            }

            foreach (var bundleData in assetLibrary.GetDataList<Ares.SharedSOs.CosmeticBundleData>())
            {
                var cosmeticItem = new Networking.StoreCosmeticItem
                {
                    id = bundleData.Guid,
                    type = "Cosmetic",
                    isPurchasable = true,
                    premiumCurrencyCost = bundleData.CostData != null ? bundleData.CostData.PremiumCurrencyCost : 0,
                    bundleCosmeticItems = new Networking.StoreCosmeticItem[bundleData.Cosmetics.Count]
                };

                // Nested entries are filled by index into an array sized to the bundle's cosmetic
                // count. Each nested entry carries the cosmetic's own id and cost.
                for (int i = 0; i < bundleData.Cosmetics.Count; ++i)
                {
                    var cosmetic = bundleData.Cosmetics[i];
                    cosmeticItem.bundleCosmeticItems[i] = new Networking.StoreCosmeticItem
                    {
                        id = cosmetic.Guid,
                        type = "Cosmetic",
                        isPurchasable = true,
                        premiumCurrencyCost = cosmetic.CostData != null ? cosmetic.CostData.PremiumCurrencyCost : 0
                    };
                }
                retval.Add(cosmeticItem);
            }
            
            return retval;
        }

        public static List<Networking.CosmeticSet> GetCosmeticSets(AssetLibrary assetLibrary)
        {
            var cosmeticSets = new List<Networking.CosmeticSet>();
            var storeCosmeticItems = new List<Networking.StoreCosmeticItem>();
            foreach (var cosmeticSetData in assetLibrary.GetDataList<Ares.SharedSOs.CosmeticSetData>())
            {
                // One scratch list is reused for every set. It is cleared per set and copied with
                // ToArray, so later sets never change an earlier set's array. Entries carry only
                // id and type, with no purchasable flag or cost set, and cosmetics come before
                // bundles.
                storeCosmeticItems.Clear();
                foreach (var cosmeticData in cosmeticSetData.CosmeticDatas)
                {
                    storeCosmeticItems.Add(new Networking.StoreCosmeticItem() {id = cosmeticData.Guid, type = "Cosmetic" });
                }
                foreach (var cosmeticBundleData in cosmeticSetData.CosmeticBundleDatas)
                {
                    storeCosmeticItems.Add(new Networking.StoreCosmeticItem() { id = cosmeticBundleData.Guid, type = "Cosmetic" });
                }

                var cosmeticSet = new Networking.CosmeticSet { guid = cosmeticSetData.Guid, cosmeticItems = storeCosmeticItems.ToArray() };
                cosmeticSets.Add(cosmeticSet);
            }

            return cosmeticSets;
        }

        public static List<Networking.StoreCosmeticItem> GetStoreSeasonPasses(AssetLibrary assetLibrary)
        {
            List<Networking.StoreCosmeticItem> retval = new List<Networking.StoreCosmeticItem>();
            foreach (var seasonPassData in assetLibrary.GetDataList<Ares.SharedSOs.SeasonPremiumPassData>())
            {
                // Season passes use type BattlePass and take PremiumCurrencyCost directly, with no
                // CostData indirection.
                retval.Add(new Networking.StoreCosmeticItem
                {
                    id = seasonPassData.Guid,
                    type = "BattlePass",
                    isPurchasable = true,
                    premiumCurrencyCost = seasonPassData.PremiumCurrencyCost
                });
            }

            return retval;
        }
        
        private static void SelectAndAddInnateEquipment(Ares.SharedSOs.LootListData lootList, CharacterClassType classFilter, ref int innateInventorySlotIndex, List<Networking.InventoryItem> inventoryItems, RNG rng)
        {
            // Reseeding from RNG.GetRandomSeed discards the caller's zero-seeded sequence. The
            // pick is therefore not repeatable across calls, and the caller's RNG state is
            // changed.
            rng.Reset(RNG.GetRandomSeed());
            
            var lootFilterParams = new LootListFilterParams
            {
                characterClass = classFilter,
            };

            // On a failed pick nothing is added and the slot index is left unchanged. On success
            // the item gets empty rolls and dynamic stats and takes the current innate slot, which
            // is then incremented for the next call.
            if (LootHelper.TryPickLootData(lootList, lootFilterParams, out var itemableData, rng))
            {
                Networking.Equipment Equipment = new Networking.Equipment(itemableData.Guid, 1, new EquipmentRolls(), new EquipmentDynamicStats());
                Networking.InventoryItem innateBodyArmorItem = new Networking.InventoryItem
                {
                    location = new InventoryLocation(InventoryLocationType.Innate, innateInventorySlotIndex++),
                    stackCount = 1,
                    equipmentWrapper = new Networking.EquipmentWrapper { equipments = new[] { Equipment } }
                };
                inventoryItems.Add(innateBodyArmorItem);
            }
        }
    }
}
