/*
 * Brings loaded player saves and character sheets up to the current save format and prunes saved
 * data that no longer matches the loaded assets. UpgradePlayerData and UpgradeCharacterSheet first
 * call UpgradeToCurrentVersion, which raises the lowest wrapper version one step at a time through
 * the UpgradeVersion_ methods. They then run the cleanup passes, most of which drop entries whose
 * ids the AssetLibrary cannot find. The steps share the caller's saveComponentsModified flags and
 * OR in the components they change, so the caller knows what to persist. A step that returns false
 * stops the chain. The player-reset snapshot goes through the same upgrade paths, and
 * RestorePlayerResetValues later copies chosen stats, seasons, records and appearance from that
 * snapshot back into the live save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    public static class PlayerSaveMigrationHelper
    {
        /// <summary>
        /// Describes a one-time compensation produced only by the version 2 to 3 player-data
        /// upgrade: a grant request plus a currency amount for the caller to apply.
        /// </summary>
        public class SaveDataRefund
        {
            /// <summary>
            /// Filled in UpgradeVersion_2To3 with a grant id and one block of item codes per
            /// refunded cosmetic.
            /// </summary>
            public BackendStoreService.GrantItemsRequest grantItems = new BackendStoreService.GrantItemsRequest();
            /// <summary>
            /// Set to 1250 per refunded cosmetic. For example, two matching cosmetics give 2500.
            /// </summary>
            public int currencyAmount;
        }

        /// <summary>
        /// UpgradeToCurrentVersion loops until every wrapper reports this version. Raising it
        /// requires a matching UpgradeVersion_ case in that switch, or the default branch fails the
        /// load.
        /// </summary>
        const int LATEST_VERSION = 3;

        /// <summary>
        /// Runs the version upgrade first so the later passes see current-format data, then the
        /// reset snapshot, then season backfill. Only the live player data can yield a refund,
        /// because the snapshot's refund is discarded in UpgradePlayerResetData. On the first
        /// failing step it returns false, and changes made by earlier steps stay in the wrapper.
        /// </summary>
        public static bool UpgradePlayerData(PlayerDataWrapper playerDataWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary,
            out SaveDataRefund optionalOneTimeRefund)
        {
            // The using scope ends the profiling sample on the early returns as well as on the
            // normal return.
            using (new ProfilingUtils.Sample())
            {
                if (!UpgradeToCurrentVersion(playerDataWrapper, ref saveComponentsModified, assetLibrary, out optionalOneTimeRefund))
                {
                    return false;
                }
                if (!UpgradePlayerResetData(playerDataWrapper, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }
                // Runs after the version upgrade, so progress seeded by the 1 to 2 step already
                // exists and is not added a second time here.
                if (!HandleOldSeasons(playerDataWrapper, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Bundle ids looked up in the player's cosmeticItemIds during the 2 to 3 upgrade. Each id
        /// present counts once toward the refund.
        /// </summary>
        static readonly List<string> refundCosmeticBundleGUIDs = new List<string>()
        {
            "wvljUxpf",
            "1363nOgf",
            "CeK3tnvu",
            "9s1Iuu4f",
            "WlCFxITX",
            "pPuOtQ1L"
        };

        /// <summary>
        /// The order matters. The version upgrade rescales version 0 inventory values before
        /// anything reads them. HandleOldCosmeticsFormat copies legacy cosmetics before
        /// HandleOldCosmetics prunes them, so copied entries are pruned too. isResetCharacterSheet
        /// only changes the behaviour of HandleOldCharacterClass.
        /// </summary>
        static bool UpgradeCharacterSheet(CharacterSheetWrapper characterSheetWrapper, bool isResetCharacterSheet, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            using (new ProfilingUtils.Sample())
            {
                // The refund is discarded because UpgradeVersion_2To3 only assigns one for a
                // PlayerDataWrapper, never for a character sheet.
                if (!UpgradeToCurrentVersion(characterSheetWrapper, ref saveComponentsModified, assetLibrary, out _))
                {
                    return false;
                }

                // A class id the assets cannot resolve makes the whole sheet fail to load. Unknown
                // items, cosmetics and other entries are dropped instead.
                if (!HandleOldCharacterClass(characterSheetWrapper.CharacterClass, isResetCharacterSheet, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }

                if (!HandleOldInventoryItems(characterSheetWrapper.Inventory, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }

                if (!HandleOldCosmeticsFormat(characterSheetWrapper.Inventory, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }

                if (!HandleOldCosmetics(characterSheetWrapper.Inventory, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }

                if (!HandleOldTrinkets(characterSheetWrapper.Inventory, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }

                // Runs after HandleOldTrinkets, so only trinkets that still exist in the assets
                // are converted to per-class equipping.
                if (!HandleClassEquippedTrinkets(characterSheetWrapper.Inventory, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }

                if (!HandleOldStats(characterSheetWrapper.Stats, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }

                if (!HandleOldQuests(characterSheetWrapper.Quests, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }

                // The friendship pass is last, and its result becomes the result of the whole
                // sheet upgrade.
                return HandleOldFriendship(characterSheetWrapper.Friendship, ref saveComponentsModified, assetLibrary);
            }
        }

        /// <summary>
        /// Entry point for live character sheets. It passes false so the class check runs and can
        /// reject the sheet.
        /// </summary>
        public static bool UpgradeCharacterSheet(CharacterSheetWrapper characterSheetWrapper, ref SaveComponent saveComponentsModified,
            AssetLibrary assetLibrary)
        {
            return UpgradeCharacterSheet(characterSheetWrapper, false, ref saveComponentsModified, assetLibrary);
        }

        /// <summary>
        /// Stops at the first sheet that fails. Sheets earlier in the list keep their upgrades, and
        /// later ones are not touched.
        /// </summary>
        public static bool UpgradeCharacterSheetList(CharacterSheetListWrapper characterSheetListWrapper, ref SaveComponent saveComponentsModified,
            AssetLibrary assetLibrary)
        {
            foreach (CharacterSheetWrapper characterSheetWrapper in characterSheetListWrapper.characters)
            {
                if (!UpgradeCharacterSheet(characterSheetWrapper, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An empty snapshot is left alone. Otherwise the snapshot's player half and character half
        /// are each turned into a wrapper, upgraded and stored back into PlayerReset, with the
        /// player half first.
        /// </summary>
        static bool UpgradePlayerResetData(PlayerDataWrapper playerDataWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            if (!playerDataWrapper.PlayerReset.IsEmpty())
            {
                PlayerDataWrapper playerDataWrapperPlayerReset = playerDataWrapper.PlayerReset.CreatePlayerDataWrapper();
                // Calling UpgradePlayerData also runs the snapshot's own reset and season passes.
                // Its refund is dropped so a one-time refund only comes from the live data.
                if (!UpgradePlayerData(playerDataWrapperPlayerReset, ref saveComponentsModified, assetLibrary, out _))
                {
                    return false;
                }
                playerDataWrapper.PlayerReset.SetFromPlayerDataWrapper(playerDataWrapperPlayerReset);

                CharacterSheetWrapper characterSheetWrapperPlayerReset = playerDataWrapper.PlayerReset.CreateCharacterSheetWrapper();
                // Passes true so HandleOldCharacterClass leaves the snapshot's class data
                // untouched.
                if (!UpgradeCharacterSheet(characterSheetWrapperPlayerReset, true, ref saveComponentsModified, assetLibrary))
                {
                    return false;
                }
                playerDataWrapper.PlayerReset.SetFromCharacterSheetWrapper(characterSheetWrapperPlayerReset);
            }

            return true;
        }

        /// <summary>
        /// Works on either wrapper type through IPlayerDataOrCharacterSheet. Example: minimum
        /// version 1 and LATEST_VERSION 3 runs UpgradeVersion_1To2, checks that the minimum is now
        /// 2, then runs UpgradeVersion_2To3, checks that the minimum is 3 and exits. The out refund
        /// is null unless the 2 to 3 step sets it.
        /// </summary>
        static bool UpgradeToCurrentVersion(IPlayerDataOrCharacterSheet playerDataOrCharacterSheet, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary, out SaveDataRefund optionalOneTimeRefund)
        {
            optionalOneTimeRefund = null;
            int maxVersion = playerDataOrCharacterSheet.GetMaxVersion();
            // A save written by a newer build is refused before anything changes. For example, a
            // max version of 4 against 3 returns false at once.
            if (maxVersion > PlayerSaveMigrationHelper.LATEST_VERSION)
            {
                Log.Warning(LogGroups.Engine, $"Using a newer character sheet version {maxVersion} than this build version {PlayerSaveMigrationHelper.LATEST_VERSION}.");
                return false;
            }

            // Each pass must raise the minimum by exactly one or the method returns false, so the
            // loop ends after at most LATEST_VERSION passes.
            while (true)
            {
                int minVersionCur = playerDataOrCharacterSheet.GetMinVersion();
                // The max check above ensures the minimum cannot exceed LATEST_VERSION here.
                Log.Assert(LogGroups.Engine, minVersionCur <= PlayerSaveMigrationHelper.LATEST_VERSION);
                if (minVersionCur == PlayerSaveMigrationHelper.LATEST_VERSION)
                {
                    break;
                }
                else
                {
                    // Call the appropriate function to upgrade to the next version
                    switch (minVersionCur)
                    {
                        // Each case upgrades from the current minimum to the next version only.
                        // Wrappers already past that version are left untouched by
                        // IncrementVersionNumber.
                        case 0:
                            if (!UpgradeVersion_0To1(playerDataOrCharacterSheet, ref saveComponentsModified, assetLibrary))
                            {
                                return false;
                            }
                            break;
                        case 1:
                            if (!UpgradeVersion_1To2(playerDataOrCharacterSheet, ref saveComponentsModified, assetLibrary))
                            {
                                return false;
                            }
                            break;
                        case 2:
                            // This is the only step that can produce a refund.
                            if (!UpgradeVersion_2To3(playerDataOrCharacterSheet, ref saveComponentsModified, assetLibrary, out optionalOneTimeRefund))
                            {
                                return false;
                            }
                            break;
                        // Reached for a minimum version with no upgrade step, such as a negative
                        // value.
                        default:
                            Log.Warning(LogGroups.Engine, $"No player save upgrade function found for upgrading from version {minVersionCur} to {minVersionCur + 1}");
                            return false;
                    }

                    int minVersionNew = playerDataOrCharacterSheet.GetMinVersion();
                    // Catches a step that did not move every lagging wrapper. Example: the minimum
                    // was 1, the step ran, but a wrapper still reports 1, so minVersionNew is 1
                    // instead of 2 and the load fails rather than looping.
                    if (minVersionNew != minVersionCur + 1)
                    {
                        Log.Warning(LogGroups.Engine, $"Player save upgrade from version {minVersionCur} to {minVersionCur + 1}: New version is {minVersionNew} but we were expecting {minVersionCur + 1}");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Upgrade version 0 CharacterSheetWrapper and PlayerDataWrapper to version 1
        /// The changes between version 0 and version 1 to be aware of:  The fixed point value used to represent attribute/appearance values has been changed from 65536 aka 16.16 to 4096 aka 20.12
        /// This means we must fix data in the following location:
        ///     InventoryWrapper in CharacterSheetWrapper:          used for equipment attribute values
        ///     InventoryWrapper in CharacterSheetWrapper:          used for character body and hair tint
        ///     InventoryWrapper in CharacterSheetWrapper:          used for character face decals
        /// </summary>
        static bool UpgradeVersion_0To1(IPlayerDataOrCharacterSheet playerDataOrCharacterSheet, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            // Player data has no fixed-point appearance fields at version 0, so it only gets its
            // version number raised below.
            if (!(playerDataOrCharacterSheet is PlayerDataWrapper))
            {
                if (playerDataOrCharacterSheet is CharacterSheetWrapper characterSheetWrapper)
                {
                    InventoryWrapper inventoryWrapper = characterSheetWrapper.Inventory;
                    // Checking the inventory's own version means an inventory already at 1 is not
                    // rescaled a second time, even while another wrapper of the sheet is still at
                    // 0.
                    if (inventoryWrapper != null && inventoryWrapper.version == 0)
                    {
                        InventoryItem[] itemArray = inventoryWrapper.inventoryItems;
                        if (itemArray != null)
                        {
                            for (int itemIndex = 0; itemIndex < itemArray.Length; ++itemIndex)
                            {
                                InventoryItem item = itemArray[itemIndex];
                                // The null-conditional skips null items, and
                                // MigrateEquipmentFrom16_16To20_12 skips a null wrapper or a null
                                // equipment list.
                                MigrateEquipmentFrom16_16To20_12(item?.equipmentWrapper);
                            }
                        }

                        // Only fields flagged as holding a value are rescaled. Unset fields keep
                        // whatever raw default they contain.
                        if (inventoryWrapper.characterBodyTintRawHasValue)
                        {
                            FixColor3Raw fixColor = inventoryWrapper.characterBodyTintRaw;
                            if (fixColor != null) MigrateFixColor3From16_16To20_12(fixColor);
                        }

                        if (inventoryWrapper.characterHairTintsRawHasValue)
                        {
                            FixColor3Raw[] fixColorArray = inventoryWrapper.characterHairTintsRaw;
                            if (fixColorArray != null)
                            {
                                for (int fixColorIndex = 0; fixColorIndex < fixColorArray.Length; ++fixColorIndex)
                                    MigrateFixColor3From16_16To20_12(fixColorArray[fixColorIndex]);
                            }
                        }

                        if (inventoryWrapper.characterFaceDecalsRawHasValue)
                        {
                            CharacterFaceDecalRaw[] faceDecalArray = inventoryWrapper.characterFaceDecalsRaw;
                            if (faceDecalArray != null)
                            {
                                for (int faceDecalIndex = 0; faceDecalIndex < faceDecalArray.Length; ++faceDecalIndex)
                                    MigrateCharacterFaceDecalFrom16_16To20_12(faceDecalArray[faceDecalIndex]);
                            }
                        }

                        // Marks this inventory as converted before the shared version bump.
                        inventoryWrapper.version = 1;
                    }
                }
            }

            // Runs for both wrapper types, so the minimum version can reach 1 even when nothing
            // needed converting.
            IncrementVersionNumber(playerDataOrCharacterSheet, ref saveComponentsModified, 1);
            return true;
        }

        /// <summary>
        /// Only player data at stats version 1 is transformed. It copies one stat into two new
        /// stats and seeds season selection and progress. Character sheets only get their version
        /// raised.
        /// </summary>
        static bool UpgradeVersion_1To2(IPlayerDataOrCharacterSheet playerDataOrCharacterSheet, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            if (playerDataOrCharacterSheet is PlayerDataWrapper playerDataWrapper &&
                playerDataWrapper.Stats.version == 1)
            {
                List<Stat> statsNew = new List<Stat>();
                // New stats are inserted right after their source. Example: [A, ewyMKwUQ=7, B]
                // becomes [A, ewyMKwUQ=7, YhryT6Wf=7, gQKLeQ3n=7, B].
                foreach (Stat stat in playerDataWrapper.Stats.stats)
                {
                    statsNew.Add(stat);
                    if (stat.statDataGuid == "ewyMKwUQ")
                    {
                        statsNew.Add(new Stat()
                        {
                            statDataGuid = "YhryT6Wf",
                            value = stat.value
                        });
                        statsNew.Add(new Stat()
                        {
                            statDataGuid = "gQKLeQ3n",
                            value = stat.value
                        });
                    }
                }

                playerDataWrapper.Stats.stats = statsNew.ToArray();

                // Selects whatever season SeasonHelper reports as current, replacing any earlier
                // selection.
                playerDataWrapper.Seasons.season.selectedRewardSeasonGuid = SeasonHelper.CurrentSeasonGuid(assetLibrary.GetOrLoadGlobalGameData());
                // Falls back to 1 when the save has no ggntvzpF stat.
                int currentPlayerLevel = GetCurrentPlayerLevelStat(playerDataWrapper.Stats);
                if (assetLibrary.TryGetData("PwBbw0Fl", out SeasonData season1, false))
                {
                    // Clamps progress to the season's top level. For example, level 60 against a
                    // max level of 50 stores 50. Without that season data the level is stored
                    // unclamped.
                    currentPlayerLevel = Math.Min(currentPlayerLevel, season1.SeasonRewardListData.GetMaxLevel());
                }
                // Replaces the whole progress array with this single entry. Progress for other
                // seasons is added later by HandleOldSeasons.
                playerDataWrapper.Seasons.season.allRewardSeasonsProgress = new Networking.SeasonProgress[]
                {
                    new Networking.SeasonProgress("PwBbw0Fl", currentPlayerLevel)
                };
            }

            IncrementVersionNumber(playerDataOrCharacterSheet, ref saveComponentsModified, 2);
            return true;
        }

        /// <summary>
        /// Only player data with seasons at version 2 is changed. Owners of a season's premium pass
        /// get every premium reward of that season marked claimed and pending, and owners of listed
        /// legacy cosmetic bundles get a refund. The version gate lets this run at most once per
        /// save.
        /// </summary>
        static bool UpgradeVersion_2To3(IPlayerDataOrCharacterSheet playerDataOrCharacterSheet, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary,
            out SaveDataRefund optionalOneTimeRefund)
        {
            optionalOneTimeRefund = null;
            if (playerDataOrCharacterSheet is PlayerDataWrapper playerDataWrapper)
            {
                SeasonsWrapper seasonsWrapper = playerDataWrapper.Seasons;
                if (seasonsWrapper.version == 2)
                {
                    // Upgrade season pass premium rewards
                    List<Networking.ClaimedSeasonReward> claimedSeasonRewards = new List<Networking.ClaimedSeasonReward>();
                    List<Networking.PendingSeasonReward> pendingSeasonRewards = new List<Networking.PendingSeasonReward>();
                    if (seasonsWrapper.season.claimedSeasonRewards != null)
                    {
                        claimedSeasonRewards.AddRange(seasonsWrapper.season.claimedSeasonRewards);
                    }

                    if (seasonsWrapper.season.pendingSeasonRewards != null)
                    {
                        pendingSeasonRewards.AddRange(seasonsWrapper.season.pendingSeasonRewards);
                    }

                    if (assetLibrary.TryGetData("PwBbw0Fl", out SeasonData season1, false))
                    {
                        // Array.Find returns null for a string array when no id equals the premium
                        // pass id, so this checks that the pass is owned.
                        if (playerDataWrapper.battlePassItemIds != null && Array.Find(playerDataWrapper.battlePassItemIds, x => x == season1.PremiumPassId) != null)
                        {
                            // Loops up to the season's max level, not the player's level, so an
                            // owner gets every level's premium reward. Levels with no reward entry
                            // or no premium reward are skipped.
                            int playerLevel = season1.SeasonRewardListData.GetMaxLevel();
                            for (int level = 1; level <= playerLevel; ++level)
                            {
                                if (season1.SeasonRewardListData.TryGetSeasonRewardsForLevel(level, out SeasonRewardsForLevel seasonRewards))
                                {
                                    SeasonRewardData premiumReward = seasonRewards.GetPremiumReward();
                                    if (premiumReward != null)
                                    {
                                        // Checks the growing claimed list, so rewards claimed
                                        // before the upgrade, or already added at an earlier
                                        // level, do not get a second pending entry.
                                        if (claimedSeasonRewards.Find(x => x.seasonRewardDataGuid == premiumReward.Guid) == null)
                                        {
                                            claimedSeasonRewards.Add(new Networking.ClaimedSeasonReward(premiumReward.Guid));
                                            pendingSeasonRewards.Add(new Networking.PendingSeasonReward("PwBbw0Fl", premiumReward.Guid));
                                        }
                                    }
                                }
                            }

                            // Set whenever the pass is owned, even if every reward was already
                            // claimed.
                            saveComponentsModified |= SaveComponent.Season;
                        }
                    }

                    // Same backfill for the season with id 6eLfJ0QQ. Its pending entries record
                    // that season's id.
                    if (assetLibrary.TryGetData("6eLfJ0QQ", out SeasonData season2, false))
                    {
                        if (playerDataWrapper.battlePassItemIds != null && Array.Find(playerDataWrapper.battlePassItemIds, x => x == season2.PremiumPassId) != null)
                        {
                            int playerLevel = season2.SeasonRewardListData.GetMaxLevel();
                            for (int level = 1; level <= playerLevel; ++level)
                            {
                                if (season2.SeasonRewardListData.TryGetSeasonRewardsForLevel(level, out SeasonRewardsForLevel seasonRewards))
                                {
                                    SeasonRewardData premiumReward = seasonRewards.GetPremiumReward();
                                    if (premiumReward != null)
                                    {
                                        if (claimedSeasonRewards.Find(x => x.seasonRewardDataGuid == premiumReward.Guid) == null)
                                        {
                                            claimedSeasonRewards.Add(new Networking.ClaimedSeasonReward(premiumReward.Guid));
                                            pendingSeasonRewards.Add(new Networking.PendingSeasonReward("6eLfJ0QQ", premiumReward.Guid));
                                        }
                                    }
                                }
                            }

                            saveComponentsModified |= SaveComponent.Season;
                        }
                    }

                    // Written back even when neither season added anything.
                    seasonsWrapper.season.claimedSeasonRewards = claimedSeasonRewards.ToArray();
                    seasonsWrapper.season.pendingSeasonRewards = pendingSeasonRewards.ToArray();

                    // Fix up player cosmetics, which may contain legacy cosmetics
                    if (playerDataWrapper.cosmeticItemIds != null)
                    {
                        // Counts how many listed bundle ids the player has, at most one per listed
                        // id. Duplicates inside cosmeticItemIds do not raise the count.
                        // cosmeticItemIds itself is not changed here.
                        int numLegacyCosmetics = 0;
                        foreach (string refundGUID in refundCosmeticBundleGUIDs)
                        {
                            if (Array.Find(playerDataWrapper.cosmeticItemIds, x => x == refundGUID) != null)
                            {
                                ++numLegacyCosmetics;
                            }
                        }

                        if (numLegacyCosmetics > 0)
                        {
                            //each refunded item is worth 1250 currency
                            List<int> itemIdsToGrant = new List<int>();
                            // One block of four item codes is added per matching bundle. For
                            // example, two matches produce eight codes and a currencyAmount of
                            // 2500.
                            for (int i = 0; i < numLegacyCosmetics; i++)
                            {
                                itemIdsToGrant.AddRange(new[]
                                {
                                    1002,
                                    2001,
                                    2001,
                                    2002
                                });
                            }

                            // Created only when at least one bundle matched. Otherwise the out
                            // value stays null.
                            optionalOneTimeRefund = new SaveDataRefund();
                            optionalOneTimeRefund.grantItems.grantId = "SEASON_2_COSMETIC_REFUND";
                            optionalOneTimeRefund.grantItems.iapItemCodes = itemIdsToGrant.ToArray();
                            optionalOneTimeRefund.currencyAmount = numLegacyCosmetics * 1250;
                        }
                    }
                }
            }

            IncrementVersionNumber(playerDataOrCharacterSheet, ref saveComponentsModified, 3);
            return true;
        }

        /// <summary>
        /// Raises every wrapper below versionNew to versionNew and leaves the others as they are.
        /// The assert expects no wrapper to be more than one version behind. OriginalVersion is
        /// recorded only on a wrapper's first bump, so a wrapper taken from 0 through 3 keeps
        /// OriginalVersion 0.
        /// </summary>
        static void IncrementVersionNumber(IPlayerDataOrCharacterSheet playerDataOrCharacterSheet, ref SaveComponent saveComponentsModified, int versionNew)
        {
            foreach (IPlayerSaveJsonBlob v in playerDataOrCharacterSheet.GetWrappers())
            {
                Log.Assert(LogGroups.Engine, v.Version >= versionNew - 1, $"{v.Version} {versionNew}");
                if (v.Version < versionNew)
                {
                    Log.Info(LogGroups.Engine, $"{v.GetType().Name} version increased from {v.Version} to {versionNew}");
                    if (!v.OriginalVersion.HasValue)
                    {
                        v.OriginalVersion = v.Version;
                    }

                    v.Version = versionNew;
                }
            }
        }

        /// <summary>
        /// Does not modify the flags. The only failure is a live sheet whose class id is not found
        /// in the assets.
        /// </summary>
        static bool HandleOldCharacterClass(CharacterClassWrapper characterClassWrapper, bool isResetCharacterSheet,
            ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            if (isResetCharacterSheet)
            {
                //do not modify player_reset containing character sheet data because if we delete any class data, we could put
                //playerReset's CharacterSheetWrapper out of sync with the PlayerDataWrapper. We don't want to be in a state where
                //PlayerReset has more data than PlayerDataWrapper
                return true;
            }

            if (!assetLibrary.TryGetData(characterClassWrapper.id, out CharacterClassData characterClassData, false))
            {
                Log.Info(LogGroups.Engine, $"Loading character data: Failed to find character class {characterClassWrapper.id}.  Failed to load chracter.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The pooled list starts with the array's items. The loop walks the array, not the list,
        /// so removals do not disturb the enumeration. A count difference afterwards is the signal
        /// to write back and flag Inventory.
        /// </summary>
        static bool HandleOldInventoryItems(InventoryWrapper inventoryWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList<InventoryItem>(out List<InventoryItem> inventoryItems, inventoryWrapper.inventoryItems))
            {
                foreach (InventoryItem inventoryItem in inventoryWrapper.inventoryItems)
                {
                    if (!assetLibrary.TryGetData(inventoryItem.GetDataId(), out BaseData _, false))
                    {
                        inventoryItems.Remove(inventoryItem);
                        Log.Info(LogGroups.Engine, $"Loading character data: Removed item {inventoryItem.GetDataId()} from inventory because it wasn't found in assets.");
                    }
                }

                if (inventoryItems.Count != inventoryWrapper.inventoryItems.Length)
                {
                    inventoryWrapper.inventoryItems = inventoryItems.ToArray();
                    saveComponentsModified |= SaveComponent.Inventory;
                }
                return true;
            }
        }

        /// <summary>
        /// Copies each legacy cosmeticItems entry into the per-class arrays or the all-classes
        /// array, depending on its slot type. Entries with unknown cosmetic data are not copied.
        /// The legacy array is left as it is, and duplicate checks by guid make later loads add
        /// nothing once an entry has been copied.
        /// </summary>
        static bool HandleOldCosmeticsFormat(InventoryWrapper inventoryWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            if (inventoryWrapper.cosmeticItems.Length > 0)
            {
                Log.Info(LogGroups.Engine, "Upgrading cosmetics from cosmeticItems to attachedCosmeticItemsAllClasses and attachedCosmeticItemsPerClass");
            }

            foreach (CosmeticItem cosmeticItemInput in inventoryWrapper.cosmeticItems)
            {
                if (assetLibrary.TryGetData(cosmeticItemInput.cosmeticGuid, out CosmeticData cosmeticData, false))
                {
                    if (CosmeticSlotTypeHelper.IsSavedPerClass(cosmeticData.CosmeticSlotType))
                    {
                        //add copies of this cosmetic to all compatible character classes
                        foreach (CharacterClassType characterClassType in CharacterClassTypeHelper.AllCharacterClasses)
                        {
                            // An empty class filter means the cosmetic suits every class, so a
                            // copy goes to each class's array.
                            if (cosmeticData.CharacterClassFilter.Count <= 0 || cosmeticData.CharacterClassFilter.Contains(characterClassType))
                            {
                                //there is a saved cosmetic array for each character class.  Find the list of cosmetics for this character class
                                //or create a new list if it doesn't exist yet
                                int classCosmeticItemIndex = HandleOldCosmeticsFormat_FindOrCreateCharacterClass(characterClassType, inventoryWrapper, assetLibrary);
                                HandleOldCosmeticsFormat_AddCosmetic(cosmeticItemInput, ref inventoryWrapper.attachedCosmeticItemsPerClass[classCosmeticItemIndex].cosmeticItems, ref saveComponentsModified);
                            }
                        }
                    }
                    else
                    {
                        //there is a single saved cosmetics array for all classes
                        HandleOldCosmeticsFormat_AddCosmetic(cosmeticItemInput, ref inventoryWrapper.attachedCosmeticItemsAllClasses, ref saveComponentsModified);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the index of the entry for this class, appending one if none exists. For
        /// example, three entries with no match grow the array to four and return 3.
        /// </summary>
        static int HandleOldCosmeticsFormat_FindOrCreateCharacterClass(CharacterClassType characterClassType, InventoryWrapper inventoryWrapper, AssetLibrary assetLibrary)
        {
            //find the character class and return it
            for (int i = 0; i < inventoryWrapper.attachedCosmeticItemsPerClass.Length; ++i)
            {
                if (inventoryWrapper.attachedCosmeticItemsPerClass[i].characterClassType == characterClassType)
                {
                    return i;
                }
            }

            //we didn't find it - create a new character class for this class type and return that
            int insertAtIndex = inventoryWrapper.attachedCosmeticItemsPerClass.Length;
            ClassCosmeticItems newClassCosmeticItems = new ClassCosmeticItems();
            newClassCosmeticItems.characterClassType = characterClassType;
            Array.Resize(ref inventoryWrapper.attachedCosmeticItemsPerClass, insertAtIndex + 1);
            inventoryWrapper.attachedCosmeticItemsPerClass[insertAtIndex] = newClassCosmeticItems;
            return insertAtIndex;
        }

        /// <summary>
        /// Appends only when no entry has the same cosmeticGuid. Because the array is passed by
        /// ref, the resized array replaces the caller's field, and ^1 addresses the new last slot.
        /// </summary>
        static void HandleOldCosmeticsFormat_AddCosmetic(CosmeticItem cosmeticItemToAdd, ref CosmeticItem[] cosmeticItems, ref SaveComponent saveComponentsModified)
        {
            if (!Array.Exists(cosmeticItems, x => (x.cosmeticGuid == cosmeticItemToAdd.cosmeticGuid)))
            {
                Array.Resize(ref cosmeticItems, cosmeticItems.Length + 1);
                cosmeticItems[^1] = cosmeticItemToAdd;
                saveComponentsModified |= SaveComponent.Inventory;
            }
        }

        static bool HandleOldCosmetics(InventoryWrapper inventoryWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            // Prunes the shared array first, then each class's array.
            HandleOldCosmetics_RemoveOldCosmetics(ref inventoryWrapper.attachedCosmeticItemsAllClasses, ref saveComponentsModified, assetLibrary);

            foreach (ClassCosmeticItems classCosmeticItems in inventoryWrapper.attachedCosmeticItemsPerClass)
            {
                // Passing the element's field by ref lets the pruned array replace it inside that
                // ClassCosmeticItems entry.
                HandleOldCosmetics_RemoveOldCosmetics(ref classCosmeticItems.cosmeticItems, ref saveComponentsModified, assetLibrary);
            }

            return true;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift items that have not been checked yet. The
        /// field is replaced and Inventory flagged only when something was removed.
        /// </summary>
        static void HandleOldCosmetics_RemoveOldCosmetics(ref CosmeticItem[] cosmeticItems, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList<CosmeticItem>(out List<CosmeticItem> cosmeticItemsToKeep, cosmeticItems))
            {
                for (int i = cosmeticItemsToKeep.Count - 1; i >= 0; --i)
                {
                    string cosmeticGuid = cosmeticItemsToKeep[i].cosmeticGuid;
                    if (!assetLibrary.TryGetData(cosmeticGuid, out CosmeticData _, false))
                    {
                        cosmeticItemsToKeep.RemoveAt(i);
                        Log.Info(LogGroups.Engine, $"Loading character data: Removed attached cosmetic {cosmeticGuid} because it wasn't found in assets.");
                    }
                }

                if (cosmeticItemsToKeep.Count != cosmeticItems.Length)
                {
                    cosmeticItems = cosmeticItemsToKeep.ToArray();
                    saveComponentsModified |= SaveComponent.Inventory;
                }
            }
        }

        /// <summary>
        /// Prunes three trinket arrays against the assets: unlocked, favourites and the
        /// daily-challenge backup. Each array is written back and flagged only if its count
        /// dropped. The nested using blocks keep every pooled list alive until the single return.
        /// </summary>
        static bool HandleOldTrinkets(InventoryWrapper inventoryWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList<TrinketItem>(out List<TrinketItem> unlockedTrinkets, inventoryWrapper.unlockedTrinkets))
            {
                for (int i = unlockedTrinkets.Count - 1; i >= 0; --i)
                {
                    // Unlocked trinkets are looked up through GetTrinketGuid(), while the backup
                    // loop below reads the trinketGuid field directly.
                    string trinketGuid = unlockedTrinkets[i].GetTrinketGuid();
                    if (!assetLibrary.TryGetData(trinketGuid, out TrinketData _, false))
                    {
                        unlockedTrinkets.RemoveAt(i);
                        Log.Info(LogGroups.Engine, $"Loading character data: Removed attached trinket {trinketGuid} because it wasn't found in assets.");
                    }
                }

                if (unlockedTrinkets.Count != inventoryWrapper.unlockedTrinkets.Length)
                {
                    inventoryWrapper.unlockedTrinkets = unlockedTrinkets.ToArray();
                    saveComponentsModified |= SaveComponent.Inventory;
                }

                using (GenericPools.GetList(out List<string> favoriteTrinketDataIds, inventoryWrapper.favoriteTrinketDataIds))
                {
                    for (int i = favoriteTrinketDataIds.Count - 1; i >= 0; --i)
                    {
                        string trinketGuid = favoriteTrinketDataIds[i];
                        if (!assetLibrary.TryGetData(trinketGuid, out TrinketData _, false))
                        {
                            favoriteTrinketDataIds.RemoveAt(i);
                            Log.Info(LogGroups.Engine, $"Loading character data: Removed favorited trinket {trinketGuid} because it wasn't found in assets.");
                        }
                    }

                    if (favoriteTrinketDataIds.Count != inventoryWrapper.favoriteTrinketDataIds.Length)
                    {
                        inventoryWrapper.favoriteTrinketDataIds = favoriteTrinketDataIds.ToArray();
                        saveComponentsModified |= SaveComponent.Inventory;
                    }

                    using (GenericPools.GetList(out List<TrinketItem> unlockedTrinketsDailiesBackup, inventoryWrapper.unlockedTrinketsDailiesBackup))
                    {
                        for (int i = unlockedTrinketsDailiesBackup.Count - 1; i >= 0; --i)
                        {
                            string trinketGuid = unlockedTrinketsDailiesBackup[i].trinketGuid;
                            if (!assetLibrary.TryGetData(trinketGuid, out TrinketData _, false))
                            {
                                unlockedTrinketsDailiesBackup.RemoveAt(i);
                                Log.Info(LogGroups.Engine, $"Loading character data: Removed trinket from daily challenge backup {trinketGuid} because it wasn't found in assets.");
                            }
                        }

                        if (unlockedTrinketsDailiesBackup.Count != inventoryWrapper.unlockedTrinketsDailiesBackup.Length)
                        {
                            inventoryWrapper.unlockedTrinketsDailiesBackup = unlockedTrinketsDailiesBackup.ToArray();
                            saveComponentsModified |= SaveComponent.Inventory;
                        }

                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Converts the older all-classes equip flag into explicit class lists, for both unlocked
        /// trinkets and the daily-challenge backup. Because isEquipped is cleared and null lists
        /// are replaced, a second run makes no changes and sets no flag.
        /// </summary>
        static bool HandleClassEquippedTrinkets(InventoryWrapper inventoryWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // The older trinket set equips all unlocked trinket to all classes
            // Migrate this to the new equip style
            using (GenericPools.GetList<TrinketItem>(out List<TrinketItem> unlockedTrinkets, inventoryWrapper.unlockedTrinkets))
            {
                bool madeModifications = false;
                for (int i = unlockedTrinkets.Count - 1; i >= 0; --i)
                {
                    // An equipped trinket gets one guid per entry in AllCharacterClassData. For
                    // example, four classes give an equippedClasses array of four guids, and
                    // isEquipped becomes false.
                    if (unlockedTrinkets[i].isEquipped)
                    {
                        unlockedTrinkets[i].isEquipped = false;
                        unlockedTrinkets[i].equippedClasses = new string[globalGameData.AllCharacterClassData.Count];
                        for (int j = 0; j < globalGameData.AllCharacterClassData.Count; ++j)
                        {
                            unlockedTrinkets[i].equippedClasses[j] = globalGameData.AllCharacterClassData[j].Guid;
                        }
                        madeModifications = true;
                    }
                    else if (unlockedTrinkets[i].equippedClasses == null)
                    {
                        unlockedTrinkets[i].equippedClasses = new string[0];
                        madeModifications = true;
                    }
                }

                if (madeModifications)
                {
                    inventoryWrapper.unlockedTrinkets = unlockedTrinkets.ToArray();
                    saveComponentsModified |= SaveComponent.Inventory;
                }

                using (GenericPools.GetList(out List<TrinketItem> unlockedTrinketsDailiesBackup, inventoryWrapper.unlockedTrinketsDailiesBackup))
                {
                    bool madeBackupModifications = false;
                    for (int i = unlockedTrinketsDailiesBackup.Count - 1; i >= 0; --i)
                    {
                        if (unlockedTrinketsDailiesBackup[i].isEquipped)
                        {
                            unlockedTrinketsDailiesBackup[i].isEquipped = false;
                            unlockedTrinketsDailiesBackup[i].equippedClasses = new string[globalGameData.AllCharacterClassData.Count];
                            for (int j = 0; j < globalGameData.AllCharacterClassData.Count; ++j)
                            {
                                unlockedTrinketsDailiesBackup[i].equippedClasses[j] = globalGameData.AllCharacterClassData[j].Guid;
                            }
                            madeBackupModifications = true;
                        }
                        else if (unlockedTrinketsDailiesBackup[i].equippedClasses == null)
                        {
                            unlockedTrinketsDailiesBackup[i].equippedClasses = new string[0];
                            madeBackupModifications = true;
                        }
                    }

                    if (madeBackupModifications)
                    {
                        inventoryWrapper.unlockedTrinketsDailiesBackup = unlockedTrinketsDailiesBackup.ToArray();
                        saveComponentsModified |= SaveComponent.Inventory;
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Drops stats whose StatData is missing. A removal flags both the character and player
        /// stats components.
        /// </summary>
        static bool HandleOldStats(StatsWrapper statsWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList<Stat>(out List<Stat> stats, statsWrapper.stats))
            {
                foreach (Stat stat in statsWrapper.stats)
                {
                    if (!assetLibrary.TryGetData(stat.statDataGuid, out StatData _, false))
                    {
                        stats.Remove(stat);
                        Log.Info(LogGroups.Engine, $"Loading character data: Removed stat {stat.statDataGuid} because it wasn't found in assets.");
                    }
                }

                if (stats.Count != statsWrapper.stats.Length)
                {
                    statsWrapper.stats = stats.ToArray();
                    saveComponentsModified |= SaveComponent.Stats_Character | SaveComponent.Stats_Player;
                }

                return true;
            }
        }

        /// <summary>
        /// Prunes active, tracked and dirty quests against QuestData. All three lists are filtered
        /// before any write-back, and each array that shrank is replaced and flags
        /// Quests_Character.
        /// </summary>
        static bool HandleOldQuests(QuestsWrapper questsWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList<Quest>(out List<Quest> quests, questsWrapper.quests))
            {
                foreach (Quest quest in questsWrapper.quests)
                {
                    if (!assetLibrary.TryGetData(quest.dataId, out QuestData _, false))
                    {
                        quests.Remove(quest);
                        Log.Info(LogGroups.Engine, $"Loading character data: Removed quest {quest.dataId} from active quests because it wasn't found in assets.");
                    }
                }

                using (GenericPools.GetList(out List<string> trackedQuests, questsWrapper.trackedQuests))
                {
                    // Each loop walks the original array, so Remove on the pooled copy is not
                    // affected by the enumeration.
                    foreach (string trackedQuest in questsWrapper.trackedQuests)
                    {
                        if (!assetLibrary.TryGetData(trackedQuest, out QuestData _, false))
                        {
                            trackedQuests.Remove(trackedQuest);
                            Log.Info(LogGroups.Engine, $"Loading character data: Removed tracked quest {trackedQuest} because it wasn't found in assets.");
                        }
                    }

                    using (GenericPools.GetList(out List<string> dirtyQuests, questsWrapper.dirtyQuests))
                    {
                        foreach (string dirtyQuest in questsWrapper.dirtyQuests)
                        {
                            if (!assetLibrary.TryGetData(dirtyQuest, out QuestData _, false))
                            {
                                dirtyQuests.Remove(dirtyQuest);
                                Log.Info(LogGroups.Engine, $"Loading character data: Removed dirty quest {dirtyQuest} because it wasn't found in assets.");
                            }
                        }

                        if (quests.Count != questsWrapper.quests.Length)
                        {
                            questsWrapper.quests = quests.ToArray();
                            saveComponentsModified |= SaveComponent.Quests_Character;
                        }
                        if (trackedQuests.Count != questsWrapper.trackedQuests.Length)
                        {
                            questsWrapper.trackedQuests = trackedQuests.ToArray();
                            saveComponentsModified |= SaveComponent.Quests_Character;
                        }
                        if (dirtyQuests.Count != questsWrapper.dirtyQuests.Length)
                        {
                            questsWrapper.dirtyQuests = dirtyQuests.ToArray();
                            saveComponentsModified |= SaveComponent.Quests_Character;
                        }

                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Drops friendship entries whose npcGuid has no NpcData, and flags Friendship when any
        /// were removed.
        /// </summary>
        static bool HandleOldFriendship(FriendshipWrapper friendshipWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            using (GenericPools.GetList<Networking.FriendshipState>(out List<Networking.FriendshipState> friendshipStates, friendshipWrapper.friendshipStates))
            {
                foreach (Networking.FriendshipState friendshipState in friendshipWrapper.friendshipStates)
                {
                    if (!assetLibrary.TryGetData(friendshipState.npcGuid, out NpcData npcData, false))
                    {
                        friendshipStates.Remove(friendshipState);
                        Log.Info(LogGroups.Engine, $"Loading character data: Removed friendship data for NPC {friendshipState.npcGuid} because it wasn't found in assets.");
                    }
                }

                if (friendshipStates.Count != friendshipWrapper.friendshipStates.Length)
                {
                    friendshipWrapper.friendshipStates = friendshipStates.ToArray();
                    saveComponentsModified |= SaveComponent.Friendship;
                }

                return true;
            }
        }

        /// <summary>
        /// Fills in a selected reward season when none is set, and adds a progress entry for each
        /// known season that lacks one. Existing entries are never changed, so the count only grows
        /// and a count difference means something was added.
        /// </summary>
        static bool HandleOldSeasons(PlayerDataWrapper playerDataWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            SeasonsWrapper seasonsWrapper = playerDataWrapper.Seasons;

            if (string.IsNullOrEmpty(seasonsWrapper.season.selectedRewardSeasonGuid))
            {
                seasonsWrapper.season.selectedRewardSeasonGuid = SeasonHelper.CurrentSeasonGuid(assetLibrary.GetOrLoadGlobalGameData());
                saveComponentsModified |= SaveComponent.Season;
            }

            using (GenericPools.GetList(out List<Networking.SeasonProgress> allRewardSeasonProgress))
            {
                // A pooled list with no source starts empty, so it is filled here from the current
                // progress array.
                allRewardSeasonProgress.AddRange(seasonsWrapper.season.allRewardSeasonsProgress);

                IReadOnlyList<SeasonData> allSeasonDatas = SeasonHelper.GetAllSeasonDatas(assetLibrary);
                foreach (SeasonData seasonData in allSeasonDatas)
                {
                    bool foundSeasonProgress = allRewardSeasonProgress.Find(s => s.progressForSeasonDataGuid == seasonData.Guid) != null;
                    if (!foundSeasonProgress)
                    {
                        if (seasonData.Guid == "PwBbw0Fl")
                        {
                            // The season with id PwBbw0Fl starts at the player's ggntvzpF stat,
                            // unclamped here, unlike the 1 to 2 step. Other seasons use
                            // SeasonProgress's guid-only constructor.
                            allRewardSeasonProgress.Add(new Networking.SeasonProgress(seasonData.Guid, GetCurrentPlayerLevelStat(playerDataWrapper.Stats)));
                        }
                        else
                        {
                            allRewardSeasonProgress.Add(new Networking.SeasonProgress(seasonData.Guid));
                        }
                    }
                }

                if (allRewardSeasonProgress.Count != seasonsWrapper.season.allRewardSeasonsProgress.Length)
                {
                    seasonsWrapper.season.allRewardSeasonsProgress = allRewardSeasonProgress.ToArray();
                    saveComponentsModified |= SaveComponent.Season;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns the value of the first stat with id ggntvzpF, or 1 when there is none, including
        /// when the stats array is empty.
        /// </summary>
        static int GetCurrentPlayerLevelStat(StatsWrapper Stats)
        {
            foreach (Stat stat in Stats.stats)
            {
                if (stat.statDataGuid == "ggntvzpF")
                {
                    return stat.value;
                }
            }

            return 1;
        }

        /// <summary>
        /// Does nothing unless useDefaultAppearance is set. Otherwise it removes Model-type
        /// equipment and writes the global default hair and body tints. It then clears the flag so
        /// later calls do nothing.
        /// </summary>
        public static void SetDefaultCharacterAppearance(CharacterSheetWrapper characterSheetWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            if (!characterSheetWrapper.Inventory.useDefaultAppearance)
            {
                return;
            }
            InventoryWrapper inventoryWrapper = characterSheetWrapper.Inventory;

            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            //remove any default equipment
            using (GenericPools.GetHashSet(out HashSet<int> unequippedIndicies, Enumerable.Range(0, InventoryLocationTypeHelper.GetMaxNumSlots(InventoryLocationType.Innate))))
            {
                using (GenericPools.GetList(out List<InventoryItem> inventoryItems, inventoryWrapper.inventoryItems))
                {
                    // Walks backwards because RemoveAt shifts later items down.
                    for (int i = inventoryItems.Count - 1; i >= 0; --i)
                    {
                        if (inventoryItems[i].location.Type == InventoryLocationType.Innate)
                        {
                            unequippedIndicies.Remove(inventoryItems[i].location.Index);
                        }
                        // Only Equipment items whose data is found and whose EquipmentType is
                        // Model are removed. Items with missing data stay.
                        if (inventoryItems[i].GetEntityType() == EntityType.Equipment &&
                            assetLibrary.TryGetData(inventoryItems[i].GetDataId(), out EquipmentData equipmentData, false))
                        {
                            if (equipmentData.EquipmentType == EquipmentType.Model)
                            {
                                unequippedIndicies.Add(inventoryItems[i].location.Index);
                                inventoryItems.RemoveAt(i);
                            }
                        }
                    }
                    // The array is replaced whether or not anything was removed.
                    inventoryWrapper.inventoryItems = inventoryItems.ToArray();
                }
            }

            //give the player default hair color
            FixColor3 primaryHairTint = globalGameData.GetDefaultCharacterPrimaryHairTint();
            FixColor3 secondaryHairTint = globalGameData.GetDefaultCharacterSecondaryHairTint();

            inventoryWrapper.characterHairTintsRawHasValue = true;
            // Index 0 holds the primary tint and index 1 the secondary. Raw fixed-point values are
            // stored, and the HasValue flag is set so the tints are treated as present.
            inventoryWrapper.characterHairTintsRaw = new FixColor3Raw[]
            {
                new FixColor3Raw(primaryHairTint.R.Raw, primaryHairTint.G.Raw, primaryHairTint.B.Raw),
                new FixColor3Raw(secondaryHairTint.R.Raw, secondaryHairTint.G.Raw, secondaryHairTint.B.Raw)
            };

            //give the player default body color
            FixColor3 bodyTint = globalGameData.GetDefaultCharacterBodyTint();
            inventoryWrapper.characterBodyTintRawHasValue = true;
            inventoryWrapper.characterBodyTintRaw = new FixColor3Raw(bodyTint.R.Raw, bodyTint.G.Raw, bodyTint.B.Raw);

            characterSheetWrapper.Inventory.useDefaultAppearance = false;
            saveComponentsModified |= SaveComponent.Inventory;
        }

        static void MigrateEquipmentFrom16_16To20_12(EquipmentWrapper equipmentToMigrate)
        {
            if (equipmentToMigrate is { equipments: not null })
            {
                foreach (Equipment equipment in equipmentToMigrate.equipments)
                    MigrateEquipmentRollsFrom16_16To20_12(equipment.rolls);
            }
        }

        static void MigrateEquipmentRollsFrom16_16To20_12(EquipmentRolls rollsToMigrate)
        {
            if (rollsToMigrate != null)
            {
                MigrateEquipmentRollsListFrom16_16To20_12(rollsToMigrate.fixedAttributes);
                MigrateEquipmentRollsListFrom16_16To20_12(rollsToMigrate.powerAttributes);
                MigrateEquipmentRollsListFrom16_16To20_12(rollsToMigrate.utilityAttributes);
            }
        }

        static void MigrateEquipmentRollsListFrom16_16To20_12(List<EquipmentRoll> rollsListToMigrate)
        {
            if (rollsListToMigrate != null)
            {
                foreach (EquipmentRoll roll in rollsListToMigrate)
                    roll.SetRollValue(new Fix(MigrateFixFrom16_16To20_12(roll.RollValue.fixedRaw)));
            }
        }

        static void MigrateCharacterFaceDecalFrom16_16To20_12(CharacterFaceDecalRaw faceDecalToMigrate)
        {
            if (faceDecalToMigrate != null)
            {
                faceDecalToMigrate.posXRaw = MigrateFixFrom16_16To20_12(faceDecalToMigrate.posXRaw);
                faceDecalToMigrate.posYRaw = MigrateFixFrom16_16To20_12(faceDecalToMigrate.posYRaw);
                faceDecalToMigrate.rotationRaw = MigrateFixFrom16_16To20_12(faceDecalToMigrate.rotationRaw);
                faceDecalToMigrate.scaleRaw = MigrateFixFrom16_16To20_12(faceDecalToMigrate.scaleRaw);
                MigrateFixColor3From16_16To20_12(faceDecalToMigrate.decalTintRaw);
            }
        }

        static void MigrateFixColor3From16_16To20_12(FixColor3Raw colorToMigrate)
        {
            if (colorToMigrate != null)
            {
                colorToMigrate.redRaw = MigrateFixFrom16_16To20_12(colorToMigrate.redRaw);
                colorToMigrate.greenRaw = MigrateFixFrom16_16To20_12(colorToMigrate.greenRaw);
                colorToMigrate.blueRaw = MigrateFixFrom16_16To20_12(colorToMigrate.blueRaw);
            }
        }

        static int MigrateFixFrom16_16To20_12(int oldValue)
        {
            int newValue = (int)((oldValue / 16f) + 0.5f);

            // If we rounded to 0, make sure we don't accidentally turn a negative or positive value into 0
            if (oldValue != 0 && newValue == 0)
            {
                if (oldValue < 0)
                {
                    newValue = -1;
                }
                else
                {
                    newValue = 1;
                }                
            }

            return newValue;
        }

        public static void RestorePlayerResetValues(PlayerDataWrapper playerDataWrapper, CharacterSheetWrapper characterSheetWrapper, ref SaveComponent saveComponentsModified, AssetLibrary assetLibrary)
        {
            // Copies one stat's value from the reset snapshot into statsNew, overwriting a
            // matching stat or appending a new one. If the snapshot lacks that stat, the current
            // value is kept.
            void RestoreStat(string statGuid, List<Stat> statsNew, Stat[] statsReset)
            {
                Stat statReset = statsReset.Where(x => x.statDataGuid == statGuid).FirstOrDefault();
                if (statReset == null)
                {
                    return;
                }

                Stat statNew = statsNew.Find(x => x.statDataGuid == statGuid);
                if (statNew == null)
                {
                    statsNew.Add(new Stat() { statDataGuid = statGuid, value = statReset.value });
                }
                else
                {
                    statNew.value = statReset.value;
                }
            }

            // False when the reward data is not found, so rewards with unknown data are dropped by
            // the filters below.
            bool IsBattlePassReward(string rewardGuid)
            {
                return assetLibrary.TryGetData(rewardGuid, out SeasonRewardData seasonRewardData, false) && seasonRewardData.IsBattlePassReward();
            }

            // Without a snapshot there is nothing to restore, and no flags are set.
            if (playerDataWrapper.PlayerReset.IsEmpty())
            {
                return;
            }

            Log.Assert(LogGroups.Save, !characterSheetWrapper.Records.introRunCompleted, "RestorePlayerResetValues: introRunCompleted is true, but we expect that it's false when we're restoring player reset values. This may mean that we're overwriting new progress with old player save data");

            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            //Restore certain values that we're supposed to keep during a player reset

            PlayerDataWrapper playerDataWrapperReset = playerDataWrapper.PlayerReset.CreatePlayerDataWrapper();
            CharacterSheetWrapper characterSheetWrapperReset = playerDataWrapper.PlayerReset.CreateCharacterSheetWrapper();

            //Restore certain player stats we should keep
            List<Stat> statsNew = new List<Stat>(playerDataWrapper.Stats.stats);
            // ggntvzpF is the stat GetCurrentPlayerLevelStat reads. YhryT6Wf and gQKLeQ3n are the
            // stats created in the 1 to 2 upgrade.
            RestoreStat("ggntvzpF", statsNew, playerDataWrapperReset.Stats.stats);
            RestoreStat("RPXu6D7I", statsNew, playerDataWrapperReset.Stats.stats);
            RestoreStat("gQKLeQ3n", statsNew, playerDataWrapperReset.Stats.stats);
            RestoreStat("YhryT6Wf", statsNew, playerDataWrapperReset.Stats.stats);
            RestoreStat("zhfm1nvz", statsNew, playerDataWrapperReset.Stats.stats);

            playerDataWrapper.Stats.stats = statsNew.ToArray();


            //Restore all season pass values
            playerDataWrapper.Seasons = playerDataWrapperReset.Seasons;

            //Don't keep season item unlock progress
            playerDataWrapper.Seasons.season.seasonItemUnlockProgress = 0;

            //Keep only battle pass rewards
            playerDataWrapper.Seasons.season.pendingSeasonRewards = playerDataWrapper.Seasons.season.pendingSeasonRewards.Where(x => IsBattlePassReward(x.seasonRewardDataGuid)).ToArray();
            playerDataWrapper.Seasons.season.claimedSeasonRewards = playerDataWrapper.Seasons.season.claimedSeasonRewards.Where(x => IsBattlePassReward(x.seasonRewardDataGuid)).ToArray();

            //Restore certain player records
            RestorePlayerResetValues_PlayerRecords(characterSheetWrapper.Records, characterSheetWrapperReset.Records, assetLibrary);

            //Restore appearance we should keep
            if (!string.IsNullOrEmpty(characterSheetWrapperReset.inventoryJson))
            {
                characterSheetWrapper.Inventory.resetCharacterAppearance = new ResetCharacterAppearanceWrapper();
                characterSheetWrapper.Inventory.resetCharacterAppearance.isValid = true;
                characterSheetWrapper.Inventory.resetCharacterAppearance.characterBodyTintRaw = characterSheetWrapperReset.Inventory.characterBodyTintRaw;
                characterSheetWrapper.Inventory.resetCharacterAppearance.characterBodyTintRawHasValue = characterSheetWrapperReset.Inventory.characterBodyTintRawHasValue;
                characterSheetWrapper.Inventory.resetCharacterAppearance.characterHairTintsRaw = characterSheetWrapperReset.Inventory.characterHairTintsRaw;
                characterSheetWrapper.Inventory.resetCharacterAppearance.characterHairTintsRawHasValue = characterSheetWrapperReset.Inventory.characterHairTintsRawHasValue;
                characterSheetWrapper.Inventory.resetCharacterAppearance.characterFaceDecalsRaw = characterSheetWrapperReset.Inventory.characterFaceDecalsRaw;
                characterSheetWrapper.Inventory.resetCharacterAppearance.characterFaceDecalsRawHasValue = characterSheetWrapperReset.Inventory.characterFaceDecalsRawHasValue;
                characterSheetWrapper.Inventory.resetCharacterAppearance.inventoryItems =
                    characterSheetWrapperReset.Inventory.inventoryItems
                    .Where(inventoryItem => 
                    {
                        // Keeps Innate-slot items whose first equipment has data and is in neither
                        // the Weapon nor the Body cosmetic slot. All other items, including those
                        // without equipment, are left out.
                        if (inventoryItem.location.Type == InventoryLocationType.Innate)
                        {
                            EquipmentWrapper equipmentWrapper = inventoryItem.equipmentWrapper;
                            if (equipmentWrapper != null && equipmentWrapper.TryGetFirstEquipment(out Equipment equipment) && 
                                assetLibrary.TryGetData(equipment.dataId, out EquipmentData equipmentData, true) &&
                                equipmentData.CosmeticSlotType != CosmeticSlotType.Weapon &&
                                equipmentData.CosmeticSlotType != CosmeticSlotType.Body)
                            {
                                //This item is in an innate equipment slot that we're supposed to save when reseting the player, so keep it 
                                return true;
                            }
                        }
                        return false;
                    })
                    .ToArray();
            }

            //Restore emote unlocks
            CosmeticItem[] cosmeticItems = characterSheetWrapperReset.Inventory?.attachedCosmeticItemsAllClasses ?? Array.Empty<CosmeticItem>();
            characterSheetWrapper.Inventory.attachedCosmeticItemsAllClasses = cosmeticItems.Where(cosmeticItem => CosmeticSlotTypeHelper.IsEmoteSlot(cosmeticItem.attachedSlot) &&
                characterSheetWrapper.cosmeticItemIds.Contains(cosmeticItem.cosmeticGuid)).ToArray();

            // Flags every component touched above, including PlayerReset, even when individual
            // values did not change.
            saveComponentsModified |= SaveComponent.Inventory | SaveComponent.Stats_Player | SaveComponent.PlayerRecord_Character | SaveComponent.Season;
            saveComponentsModified |= SaveComponent.PlayerReset;
        }



        /// <summary>
        /// Decodes both record sets, copies each position marked KeptWhenPlayerReset from the
        /// snapshot into the destination sets, and re-encodes the destination. The copy creates
        /// destination sets as needed.
        /// </summary>
        static void RestorePlayerResetValues_PlayerRecords(RecordsWrapper recordsWrapperDest, RecordsWrapper recordsWrapperReset, AssetLibrary assetLibrary)
        {
            // Turns each stored set into a typed set by its setDataType. Sets of any other data
            // type are left out of the result.
            List<IPlayerRecordVariableSet> DecodeVariableSets(RecordsWrapper recordsWrapper)
            {
                List<IPlayerRecordVariableSet> decodedVariableSets = new List<IPlayerRecordVariableSet>();

                foreach (RecordVariableSet variableSet in recordsWrapper.variableSets)
                {
                    switch (variableSet.setDataType)
                    {
                        case PlayerRecordVariableDataType.Bool:
                            decodedVariableSets.Add(new PlayerRecordBoolVariableSet(variableSet.setId, variableSet.base64EncodedData));
                            break;
                        case PlayerRecordVariableDataType.Byte:
                            decodedVariableSets.Add(new PlayerRecordByteVariableSet(variableSet.setId, variableSet.base64EncodedData));
                            break;
                        case PlayerRecordVariableDataType.Integer:
                            decodedVariableSets.Add(new PlayerRecordIntegerVariableSet(variableSet.setId, variableSet.base64EncodedData));
                            break;
                    }
                }

                return decodedVariableSets;
            }

            List<IPlayerRecordVariableSet> decodedVariableSetsDest = DecodeVariableSets(recordsWrapperDest);
            List<IPlayerRecordVariableSet> decodedVariableSetsReset = DecodeVariableSets(recordsWrapperReset);

            // Finds the destination set with the same SetId or appends a new empty one of the same
            // type, then copies the one value at setPosition.
            void RestorePlayerResetValues_PlayerRecords_VariableSet(IPlayerRecordVariableSet variableSetSrc, int setPosition)
            {
                IPlayerRecordVariableSet variableSetDst = decodedVariableSetsDest.Find(x => x.SetId == variableSetSrc.SetId);
                if (variableSetDst == null)
                {
                    variableSetDst = variableSetSrc.DataType switch
                    {
                        PlayerRecordVariableDataType.Byte => new PlayerRecordByteVariableSet(variableSetSrc.SetId),
                        PlayerRecordVariableDataType.Integer => new PlayerRecordIntegerVariableSet(variableSetSrc.SetId),
                        PlayerRecordVariableDataType.Bool => new PlayerRecordBoolVariableSet(variableSetSrc.SetId),
                        _ => null,
                    };
                    decodedVariableSetsDest.Add(variableSetDst);
                }

                switch (variableSetSrc.DataType)
                {
                    default:
                        break;

                    case PlayerRecordVariableDataType.Byte:
                        // If the source cannot be read as the matching typed set, a default of 0,
                        // or false for bools, is written instead.
                        byte valueB = (variableSetSrc as PlayerRecordByteVariableSet)?.GetValue(setPosition) ?? 0;
                        (variableSetDst as PlayerRecordByteVariableSet)?.SetValue(setPosition, valueB);
                        break;

                    case PlayerRecordVariableDataType.Integer:
                        int valueI = (variableSetSrc as PlayerRecordIntegerVariableSet)?.GetValue(setPosition) ?? 0;
                        (variableSetDst as PlayerRecordIntegerVariableSet)?.SetValue(setPosition, valueI);
                        break;

                    case PlayerRecordVariableDataType.Bool:
                        bool valueBool = (variableSetSrc as PlayerRecordBoolVariableSet)?.GetValue(setPosition) ?? false;
                        (variableSetDst as PlayerRecordBoolVariableSet)?.SetValue(setPosition, valueBool);
                        break;
                }
            }

            IReadOnlyList<PlayerRecordVariableData> playerRecordVariableDatas = assetLibrary.GetDataList<PlayerRecordVariableData>();

            // Collects the set id and position pairs whose variable data says to keep them across
            // a reset. The loops below copy only those positions.
            HashSet<SeasonTransitionHelper.PlayerRecordSetIdAndPosition> KeptPlayerRecordVariableSets = new HashSet<SeasonTransitionHelper.PlayerRecordSetIdAndPosition>();
            foreach (PlayerRecordVariableData playerRecordVariableData in playerRecordVariableDatas)
            {
                if (playerRecordVariableData.KeptWhenPlayerReset)
                {
                    KeptPlayerRecordVariableSets.Add(new SeasonTransitionHelper.PlayerRecordSetIdAndPosition(playerRecordVariableData.SetId, playerRecordVariableData.SetPosition));
                }
            }

            foreach (IPlayerRecordVariableSet variableSetSrc in decodedVariableSetsReset)
            {
                // Walks every position of each snapshot set, but only pairs in the kept set are
                // copied. Positions missing from the snapshot are not touched in the destination.
                for (int variablePosition = 0; variablePosition < variableSetSrc.NumElements(); ++variablePosition)
                {
                    if (KeptPlayerRecordVariableSets.Contains(new SeasonTransitionHelper.PlayerRecordSetIdAndPosition(variableSetSrc.SetId, variablePosition)))
                    {
                        RestorePlayerResetValues_PlayerRecords_VariableSet(variableSetSrc, variablePosition);
                    }
                }
            }

            List<RecordVariableSet> recordVariableSetsDest = new List<RecordVariableSet>();
            foreach (IPlayerRecordVariableSet variableSetSrc in decodedVariableSetsDest)
            {
                // Each destination set is compacted before encoding, and sets left with no data
                // are not written. Destination sets that end up empty disappear from the saved
                // records.
                variableSetSrc.CompactData();
                if (variableSetSrc.HasAnyData())
                {
                    recordVariableSetsDest.Add(new RecordVariableSet
                    {
                        setId = variableSetSrc.SetId,
                        setDataType = variableSetSrc.DataType,
                        base64EncodedData = variableSetSrc.ToBase64()
                    });
                }
            }

            // Replaces the destination's stored sets with the re-encoded list. This method sets no
            // flags; the caller flags PlayerRecord_Character.
            recordsWrapperDest.variableSets = recordVariableSetsDest.ToArray();
        }
    }
}
