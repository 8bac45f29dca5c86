/*
 * Restores a player unit's full state from two inputs, a per-character sheet and a per-player data
 * wrapper, by pushing each section into the matching WorldState databases and collecting the
 * resulting notifications in a WorldStateChanges list. LoadCharacter is the single entry point and
 * runs a fixed sequence: identity and class, then stats and wallet defaults, starter abilities,
 * inventory, records, quests, seasons, friendship, appearance and trinkets, and finally save-hash
 * setup and post-load game rules. The private Load* helpers each handle one section and mostly
 * skip entries whose data id does not resolve in the AssetLibrary. Quest updates are blocked for
 * the unit across most of the load. RestoreAppearanceInPrologue later reuses the inventory and
 * appearance helpers to reapply a stored reset appearance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;
namespace LansaLix.Ares
{
    /// <summary>
    /// Helper methods for loading a character from save data
    /// </summary>
    public static class LoadCharacterHelper
    {
        #region Methods

        /// <summary>
        /// Load a character from data obtained from the server or from the save game and directly initialize their unit and the data components on it. 
        /// </summary>
        public static void LoadCharacter(EntityHandle unitHandle, PlayerDataWrapper playerDataWrapper, CharacterSheetWrapper characterSheet, SaveComponent saveComponentsModified, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // The profiling sample wraps the entire load, so its timing covers every helper call
            // below. The databases and global game data are fetched once up front and shared by
            // the sections that follow.
            using (ProfilingUtils.Sample sample = new ProfilingUtils.Sample("LoadCharacterHelper.LoadCharacter", ""))
            {
                // Fetch the DBs we'll need
                var boostedXpDb = worldState.GetBoostedXpDB();
                var playerRecordDb = worldState.GetPlayerRecordDB();
                var questDb = worldState.GetQuestDB();
                var inventoryDb = worldState.GetInventoryDB();
                var seasonDb = worldState.GetSeasonDB();
                var unitCombatDb = worldState.GetUnitCombatDB();
                var unitResourceDb = worldState.GetUnitResourceDB();
                // characterClassDBro and worldGenerationDBro are read-only views. The world
                // generation one is used later to branch on hub, ranked run, daily challenge and
                // stage id.
                var characterClassDBro = worldState.GetCharacterClassDBRo();
                var worldGenerationDBro = worldState.GetWorldGenerationDBRo();

                // Fetch the GlobalGameData object which contains many global references/values
                var globalGameData = assetLibrary.GetOrLoadGlobalGameData();

                // Disable quest updates for this unit while loading the character
                worldEngine.SetQuestUpdatesBlocked(unitHandle, true);

                // Identity
                Log.Info(LogGroups.Networking, "Found character identity for player " + characterSheet.playerId + ": " + characterSheet.CharacterIdentity.displayName);
                // LoadCharacterIdentifier only writes values that are non-empty, so a missing name
                // or id leaves that value unwritten instead of failing the load.
                LoadCharacterIdentifier(unitHandle,
                    characterSheet.playerId,
                    characterSheet.characterId,
                    characterSheet.CharacterIdentity.displayName,
                    worldState);

                // Class
                string characterClassDataId = characterSheet.CharacterClass.id;
                Log.Info(LogGroups.Networking, "Found character class for player " + characterSheet.playerId + ": " + characterClassDataId);
                // If the class id does not resolve to CharacterClassData, LoadCharacterClass
                // returns before setting any class and the rest of the load continues.
                // characterClassDataId is kept for LoadClassStarterAbilities further down.
                LoadCharacterClass(unitHandle, 
                    characterClassDataId, 
                    characterSheet.CharacterClass.characterClassIdForDailyChallengeRestoration,
                    worldEngine, 
                    worldState, 
                    assetLibrary, 
                    worldStateChanges);

                // The cheater flag is read from playerDataWrapper rather than from the
                // per-character sheet.
                unitCombatDb.SetIsCheater(unitHandle, playerDataWrapper.isCheater);

                // Stats
                foreach (Stat characterSheetWrapperStat in characterSheet.Stats.stats)
                {
                    Log.Info(LogGroups.Networking, $"Found character stat for player {characterSheet.playerId}: {characterSheetWrapperStat.statDataGuid} - {characterSheetWrapperStat.value}");
                    // Each saved stat is set to an absolute value, not added, under the
                    // Initialization context. The same trailing false is passed to every
                    // ModifyStatAbsolute call in this load.
                    StatHelper.ModifyStatAbsolute(unitHandle, characterSheetWrapperStat.statDataGuid, characterSheetWrapperStat.value, GameplayChangeContext.Initialization, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                }

                #region Load the wallet data from PlayerWrapper

                // Track which wallet stats came in so the missing ones get their defaults below
                var scriptsAreUpdatedValid = false;
                // The three flags start false and are only set when the matching stat id appears
                // in playerDataWrapper.Stats. They decide which defaults are written after the
                // loop.
                var currencyScriptValid = false;
                var trinketKeyScriptValid = false;

                foreach (Stat playerDataWrapperStat in playerDataWrapper.Stats.stats)
                {
                    Log.Info(LogGroups.Networking, $"Found player stat for player {characterSheet.playerId}: {playerDataWrapperStat.statDataGuid} - {playerDataWrapperStat.value}");
                    // The stat is applied before its id is checked, so a saved value always takes
                    // the place of the default below. For example, a saved value of 25 for the
                    // first id sets that stat to 25 and marks it valid, so the later write of 0 is
                    // skipped.
                    StatHelper.ModifyStatAbsolute(unitHandle, playerDataWrapperStat.statDataGuid, playerDataWrapperStat.value, GameplayChangeContext.Initialization, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                    
                    if (playerDataWrapperStat.statDataGuid == "YhryT6Wf")
                    {
                        currencyScriptValid = true;
                    }
                    else if (playerDataWrapperStat.statDataGuid == "gQKLeQ3n")
                    {
                        trinketKeyScriptValid = true;
                    }
                    else if (playerDataWrapperStat.statDataGuid == "zhfm1nvz")
                    {
                        scriptsAreUpdatedValid = true;
                    }
                }

                BoostedXpWrapper boostedXpWrapper = playerDataWrapper.BoostedXp;
                // Boosted XP counters come only from the player wrapper and are passed to Init
                // together in a single call.
                boostedXpDb.Init(unitHandle, boostedXpWrapper.boostedXpEarned, boostedXpWrapper.boostedXpLastAwardDayOfYear, boostedXpWrapper.boostedXpAccrualPartialDayDeduction, boostedXpWrapper.startTimeSecondsForLastDailyChallengeXpBoost);

                #region load cosmetic vault

                CosmeticVaultWrapper cosmeticVaultWrapper = playerDataWrapper.CosmeticVault;
                // CosmeticVaultHelper receives the whole vault wrapper from playerDataWrapper and
                // writes it for this unit through worldState.
                CosmeticVaultHelper.LoadData(unitHandle, cosmeticVaultWrapper, worldState);

                #endregion

                #region ensure missing wallet stats get their defaults
                
                // Each missing id gets a fixed starting value: 0 for the first two and 1000 for
                // the third. A player wrapper with no stats at all therefore ends with all three
                // stats set to these defaults.
                if (!currencyScriptValid)
                {
                    StatHelper.ModifyStatAbsolute(unitHandle, "YhryT6Wf", 0, GameplayChangeContext.Initialization, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                }
                
                if (!trinketKeyScriptValid)
                {
                    StatHelper.ModifyStatAbsolute(unitHandle, "gQKLeQ3n", 0, GameplayChangeContext.Initialization, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                }
                
                if (!scriptsAreUpdatedValid)
                {
                    StatHelper.ModifyStatAbsolute(unitHandle, "zhfm1nvz", 1000, GameplayChangeContext.Initialization, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                }

                #endregion

                #endregion

                // Starter abilities are granted after class and stats are in place and before
                // inventory. They use the same class id that LoadCharacterClass received.
                CharacterClassDBHelper.LoadClassStarterAbilities(unitHandle, characterClassDataId, worldEngine, worldState, assetLibrary, worldStateChanges);

                // Inventory
                foreach (InventoryItem inventoryItem in characterSheet.Inventory.inventoryItems)
                {
                    Log.Info(LogGroups.Networking, $"Found inventory items for player {characterSheet.playerId}: {inventoryItem.location} - {inventoryItem.stackCount}");
                    // Every saved item goes through LoadInventoryItem, which drops temporary run
                    // plain items and loads nothing for unlisted types. The resulting inventory
                    // can therefore hold fewer entries than inventoryItems.
                    LoadInventoryItem(unitHandle, inventoryItem, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                // Trinket keys
                Log.Info(LogGroups.Networking, $"Setting trinket keys for player {characterSheet.playerId}: {characterSheet.Inventory.inventoryTrinketCurrencyAmount}");
                // Trinket keys are stored as an amount on the inventory section rather than as
                // inventory items, and they are set separately after the items.
                InventoryDBHelper.LoadTrinketKeys(unitHandle, characterSheet.Inventory.inventoryTrinketCurrencyAmount, worldState, worldStateChanges);

                // First Time Loot
                foreach (Loot loot in characterSheet.Loot.firstTimeLoot)
                {
                    Log.Info(LogGroups.Networking, "Found first time loot for player " + characterSheet.playerId + ": " + loot.lootId);
                    // Each first-time loot id is appended to the unit combat DB. LoadFirstTimeLoot
                    // asserts that the id is non-blank but does not filter it out.
                    LoadFirstTimeLoot(unitHandle, loot.lootId, worldState);
                }

                // Record stuff
                playerRecordDb.SetPatchVersion(unitHandle, characterSheet.Records.patchVersion);
                // Record variable sets are loaded twice, first the character sheet's and then the
                // player wrapper's, both into the same player record DB for this unit. A failure
                // in one set is logged inside the helper and does not stop the other sets.
                LoadPlayerRecordVariableSets(unitHandle, characterSheet.Records.variableSets, worldState);
                LoadPlayerRecordVariableSets(unitHandle, playerDataWrapper.Records.variableSets, worldState);

                // Rolled dialogue events are only restored when the saved guid array exists.
                // Otherwise RollOrRestoreRolledDialogueEvents near the end of the load works from
                // whatever the DB holds.
                if (characterSheet.Records.rolledDialogueEvents.rolledEventGuids != null)
                {
                    playerRecordDb.LoadSavedHubRolledDialogueEvents(unitHandle, characterSheet.Records.rolledDialogueEvents.runsCompletedWhenEventsWereSaved, characterSheet.Records.rolledDialogueEvents.rolledEventGuids);
                }

                playerRecordDb.LoadIntroRunCompleted(unitHandle, characterSheet.Records.introRunCompleted);

                // LoadQuests starts the quests and sets their sub-objective progress, so the
                // tracked, dirty and pending-reward steps that follow run against quests already
                // in the DB. Each step skips quest ids that do not resolve or are deprecated,
                // except pending rewards, which are filtered by their cosmetic id instead.
                LoadQuests(unitHandle, characterSheet.Quests.quests, worldState, assetLibrary);
                LoadTrackedQuests(unitHandle, characterSheet.Quests.trackedQuests, questDb, worldEngine, worldState, assetLibrary);
                LoadDirtyQuests(unitHandle, characterSheet.Quests.dirtyQuests, questDb, assetLibrary);
                LoadPendingQuestRewards(unitHandle, characterSheet.Quests.pendingQuestRewards, questDb, assetLibrary);
                // The daily refresh day and the active-state change counter are copied straight
                // from the save with no checks.
                questDb.SetDailyQuestDayLastRefreshed(unitHandle, characterSheet.Quests.dailyQuestDayLastRefreshed);
                questDb.SetQuestActiveStateChangeCounter(unitHandle, characterSheet.Quests.questActiveStateChangeCounter);

                // Load season data
                if (playerDataWrapper.Seasons is { season: not null })
                {
                    // Season data is only loaded when both the Seasons wrapper and its season
                    // field are non-null. Otherwise every season step in this block is skipped.
                    var seasons = playerDataWrapper.Seasons.season;
                    SeasonHelper.LoadSeasonData(unitHandle, seasons.currentSeasonGuid, seasons.currentSeasonSliceGuid, worldState);
                    // Claimed rewards are loaded without any filtering, unlike the pending rewards
                    // below.
                    foreach (Networking.ClaimedSeasonReward claimedSeasonReward in seasons.claimedSeasonRewards)
                    {
                        SeasonHelper.LoadClaimedSeasonReward(unitHandle, claimedSeasonReward.seasonRewardDataGuid, worldState);
                    }

                    foreach (Networking.PendingSeasonReward pendingSeasonReward in seasons.pendingSeasonRewards)
                    {
                        // A pending reward that is missing either its season guid or its reward
                        // guid is dropped rather than loaded half-filled.
                        if (string.IsNullOrEmpty(pendingSeasonReward.seasonDataGuid)
                            || string.IsNullOrEmpty(pendingSeasonReward.seasonRewardDataGuid))
                        {
                            continue;
                        }

                        SeasonHelper.LoadPendingSeasonReward(unitHandle,
                            pendingSeasonReward.seasonDataGuid,
                            pendingSeasonReward.seasonRewardDataGuid,
                            worldState);
                    }

                    // Selected reward season and season XP for earned rewards
                    SeasonHelper.LoadSeasonsProgressData(unitHandle,
                        seasons.selectedRewardSeasonGuid,
                        seasons.allRewardSeasonsProgress,
                        seasons.seasonItemUnlockProgress,
                        worldState);

                    SeasonHelper.LoadSeasonLevelHistory(unitHandle, seasons.seasonLevelHistory, worldState);

                    // A null completed-challenge array is treated as empty. Each guid is then
                    // added to the season DB one by one.
                    var completedAuthoredChallengeGuids = seasons.completedAuthoredChallengeGuids ?? Array.Empty<string>();
                    foreach (string completedAuthoredChallengeGuid in completedAuthoredChallengeGuids)
                    {
                        seasonDb.AddCompletedAuthoredChallengeGuid(unitHandle, completedAuthoredChallengeGuid);
                    }
                }

                // Load friendship data
                LoadFriendship(unitHandle, characterSheet.Friendship.friendshipStates, worldState, assetLibrary);

                // The pooled list goes back to its pool when this block ends, so cosmeticItems
                // must not be kept beyond it. GetAllClassCosmeticItems clears the list and then
                // refills it.
                using (GenericPools.GetList(out List<CosmeticItem> cosmeticItems))
                {
                    // The list holds the all-class attached cosmetics plus any new default emotes.
                    // It is later passed to SetCosmeticsAttached together with the per-class
                    // attachments.
                    GetAllClassCosmeticItems(characterSheet, assetLibrary, cosmeticItems);

                    // Load body and hair tints
                    LoadBodyAndHairTints(unitHandle, characterSheet.Inventory?.characterBodyTintRaw, characterSheet.Inventory?.characterBodyTintRawHasValue, characterSheet.Inventory?.characterHairTintsRaw, characterSheet.Inventory?.characterHairTintsRawHasValue, globalGameData, inventoryDb, worldStateChanges);

                    // Set character face decals
                    var characterFaceDecals = GetCharacterFaceDecalsOrDefaults(characterSheet.Inventory?.characterFaceDecalsRaw, characterSheet.Inventory?.characterFaceDecalsRawHasValue, globalGameData);
                    // When the saved decals are null, the Inventory section is missing, or the
                    // has-value flag is not true, GetCharacterFaceDecalsOrDefaults returns the
                    // global defaults instead.
                    CharacterAppearanceHelper.SetCharacterFaceDecals(unitHandle, characterFaceDecals, inventoryDb, worldStateChanges);

                    // Load reset character appearance
                    inventoryDb.SetResetCharacterAppearance(unitHandle, characterSheet.Inventory?.resetCharacterAppearance);

                    // Load cosmetics
                    var cosmeticItemIds = characterSheet.cosmeticItemIds ?? Array.Empty<string>();
                    // Owned cosmetics come from the sheet's top-level cosmeticItemIds, with null
                    // treated as empty. Ownership is set before the attachment step below.
                    CosmeticsHelper.SetCosmeticsOwned(unitHandle, cosmeticItemIds, inventoryDb, assetLibrary, worldStateChanges);
                    var attachedCosmeticItemsPerClass = characterSheet.Inventory?.attachedCosmeticItemsPerClass ?? Array.Empty<ClassCosmeticItems>();
                    // Attachment combines the all-class list built above with the per-class
                    // arrays. A null per-class array is passed as empty.
                    CosmeticsHelper.SetCosmeticsAttached(unitHandle, cosmeticItems, attachedCosmeticItemsPerClass, inventoryDb, assetLibrary, worldStateChanges);

                    // Load trinkets
                    var unlockedTrinkets = characterSheet.Inventory?.unlockedTrinkets ?? Array.Empty<TrinketItem>();

                    using (GenericPools.GetList(out List<(string characterClassDataGuid, string trinketGuid)> pairs))
                    {
                        // The array is sized to the unlocked trinket count and filled inside the
                        // class loop, so each pass writes the same guids at the same indices.
                        // After the loop it holds the guid of every unlocked trinket in saved
                        // order, and it is passed to SetTrinketsUnlocked.
                        var equippedTrinketGuids = new string[unlockedTrinkets.Length];
                        foreach (CharacterClassData characterClassData in globalGameData.AllCharacterClassData)
                        {
                            string characterClassDataGuid = characterClassData.Guid;
                            for (int i = 0; i < unlockedTrinkets.Length; ++i)
                            {
                                string trinketGuid = unlockedTrinkets[i].GetTrinketGuid();
                                equippedTrinketGuids[i] = trinketGuid;

                                // Each (class guid, trinket guid) pair records one trinket
                                // equipped for one class. For example, a trinket equipped for two
                                // classes yields two pairs, and one that is not equipped for any
                                // class yields none.
                                if (unlockedTrinkets[i].GetIsEquipped(characterClassDataGuid))
                                {
                                    pairs.Add((characterClassDataGuid, trinketGuid));
                                }
                            }
                        }

                        // The dailies backup defaults to an empty array and an unset flag when the
                        // Inventory section or its fields are missing.
                        var unlockedTrinketsDailiesBackup = characterSheet.Inventory?.unlockedTrinketsDailiesBackup ?? Array.Empty<TrinketItem>();
                        bool trinketsDailiesBackupIsSet = characterSheet.Inventory?.trinketsDailiesBackupIsSet ?? false;
                        // The four trinket steps run in this order: favorites, unlocks, equipped
                        // pairs, then the dailies backup.
                        TrinketsHelper.SetTrinketsFavorited(unitHandle, characterSheet.Inventory?.favoriteTrinketDataIds ?? Array.Empty<string>(), worldState, assetLibrary, worldStateChanges);
                        TrinketsHelper.SetTrinketsUnlocked(unitHandle, equippedTrinketGuids, worldEngine, worldState, assetLibrary, worldStateChanges);
                        TrinketsHelper.InitializeEquippedTrinkets(unitHandle, pairs, worldEngine, worldState, assetLibrary, worldStateChanges);
                        TrinketsHelper.SetTrinketsDailiesBackup(unitHandle, unlockedTrinketsDailiesBackup, trinketsDailiesBackupIsSet, worldState);
                    }
                }

                // Enable quest updates for this unit now that we've finished loading
                worldEngine.SetQuestUpdatesBlocked(unitHandle, false);

                // Quest updates were blocked since the start of the load and are released just
                // before this point. The save hashes are created from the state loaded so far and
                // cleared against saveComponentsModified, and then saving is enabled through a
                // world state change. Every step after this one runs with saving already enabled.
                var playerSaveHashes = PlayerSaveHashes.CreateAndInitialize(unitHandle, worldState, assetLibrary);

                playerSaveHashes.ClearSaveHashes(saveComponentsModified);
                worldStateChanges.Add(new WorldStateChangePlayerSaveEnable(playerSaveHashes));

                // Load the premium passes list - this should go after quests get loaded.
                SeasonHelper.LoadPremiumPassesOwned(unitHandle, playerDataWrapper.battlePassItemIds ?? Array.Empty<string>(), seasonDb, worldStateChanges);

                // Run-counter records are only updated when ShouldIncrementRunCounterPlayerRecords
                // returns true. In that case two records are always updated, plus exactly one of
                // the ranked or unranked records depending on GetIsRankedRun.
                if (PlayerRecordHelper.ShouldIncrementRunCounterPlayerRecords(worldGenerationDBro, globalGameData))
                {
                    // Update stage entry player records - including new run
                    PlayerRecordHelper.UpdatePlayerRecord(unitHandle, "vMDOs8WN", worldEngine, worldState, assetLibrary, worldStateChanges);
                    PlayerRecordHelper.UpdatePlayerRecord(unitHandle, "Y8r5Emo0", worldEngine, worldState, assetLibrary, worldStateChanges);

                    if (worldGenerationDBro.GetIsRankedRun())
                    {
                        PlayerRecordHelper.UpdatePlayerRecord(unitHandle, "3uwygweF", worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                    else
                    {
                        PlayerRecordHelper.UpdatePlayerRecord(unitHandle, "pKdA61K0", worldEngine, worldState, assetLibrary, worldStateChanges);
                    }
                }

                //direct player record update send from the server upon login, similar to patch, but for direct fields
                foreach (PendingPlayerRecord pendingPlayerRecord in characterSheet.pendingPlayerRecords)
                {
                    // The operation string is upper-cased before matching, so "update" and
                    // "Update" both reach UPDATE, and any other operation is ignored. RESET only
                    // happens when the record guid resolves to PlayerRecordVariableData, while
                    // UPDATE passes the guid on without that check.
                    switch (pendingPlayerRecord.operation.ToUpper())
                    {
                        case "UPDATE":
                            PlayerRecordHelper.UpdatePlayerRecord(unitHandle, pendingPlayerRecord.playerRecordGuid, worldEngine, worldState, assetLibrary, worldStateChanges);
                            break;
                        case "RESET":
                            if (assetLibrary.TryGetData(pendingPlayerRecord.playerRecordGuid, out PlayerRecordVariableData playerRecordVariableData))
                            {
                                PlayerRecordHelper.ResetPlayerRecord(unitHandle, playerRecordVariableData, worldEngine, worldState, assetLibrary, worldStateChanges);
                            }

                            break;
                    }
                }

                // patch player records to current version fields
                PlayerRecordHelper.PatchPlayerRecord(unitHandle, playerRecordDb.GetPatchVersion(unitHandle), worldEngine, worldState, assetLibrary, worldStateChanges);

                // Delete any run specific items from the player inventory
                RemoveAllEquipmentFromInventoryIfOutsideRun(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

                {
                    // Health and mana are set after all the stat, class and record work above, so
                    // max health is read from the final combined state. The first stat is set to
                    // that max and the second to 0.
                    var maxHealth = UnitCombatDBHelper.GetUnitMaxHealth(unitHandle, unitCombatDb);
                    StatHelper.ModifyStatAbsolute(unitHandle, "nJj1wHLS", maxHealth, GameplayChangeContext.Initialization, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                    StatHelper.ModifyStatAbsolute(unitHandle, "A3xbQ1as", 0, GameplayChangeContext.Initialization, worldEngine, worldState, assetLibrary, worldStateChanges, false);
                    WorldEngineHelper.SetManaToMax(unitHandle, GameplayChangeContext.Initialization, unitCombatDb, unitResourceDb, worldStateChanges);
                }
                // Status effect stacks from player records are applied after the records were
                // patched and after health and mana were reset.
                StatusEffectHelper.ApplyAllStatusEffectStacksForAllPlayerRecords(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

                string stageGuid = worldGenerationDBro.GetStageGuid();
                // Default equipment is granted only on this one stage id. It is granted after
                // RemoveAllEquipmentFromInventoryIfOutsideRun has cleared equipment, so that step
                // does not remove these items.
                if (stageGuid == "r3xJS9yy")
                {
                    using (GenericPools.GetDictionary(out Dictionary<EquipmentType, int> equipmentTypeToIndex))
                    {
                        //
                        // Equip default equipment.  The index is incremented so that equipment of the same type
                        // appear as different equipped items.
                        //
                        foreach (EquipmentData equipmentData in globalGameData.GetDefaultEquipment())
                        {
                            // equipmentTypeToIndex remembers the last index used for each type, so
                            // repeated types fill consecutive paperdoll indices. For example,
                            // default equipment of types A, A, B gets indices 0, 1, 0, because B
                            // has no entry yet and starts at 0.
                            int locationIndex = equipmentTypeToIndex.TryGetValue(equipmentData.EquipmentType, out int equipmentIndex)
                                ? equipmentIndex + 1
                                : 0;
                            // Each default item is built as a saved InventoryItem with stack count
                            // 1, item level 1 and empty rolls and dynamic stats. It then goes
                            // through the same LoadInventoryItem path as saved items.
                            var item = new Networking.InventoryItem
                            {
                                location = new InventoryLocation(InventoryLocationType.Paperdoll, locationIndex),
                                stackCount = 1,
                                equipmentWrapper = new EquipmentWrapper
                                {
                                    equipments = new[]
                                    {
                                        new Equipment(equipmentData.Guid, 1, new EquipmentRolls(),
                                            new EquipmentDynamicStats())
                                    }
                                }
                            };
                            LoadInventoryItem(unitHandle, item, worldEngine, worldState, assetLibrary, worldStateChanges);
                            equipmentTypeToIndex[equipmentData.EquipmentType] = locationIndex;
                        }
                    }
                }

                // Load the number of extra lives as part of the player load pipeline.
                int initialStat = worldState.GetUnitCombatDB().GetFunctionalStat(unitHandle, "AQUQofPh");
                // This unit's functional stat is passed to AddUnitExtraLives. Life points are then
                // set from GetPartyExtraLives, the party-wide value, rather than from initialStat
                // alone.
                unitCombatDb.AddUnitExtraLives(unitHandle, initialStat);
            
                int currentStat = unitCombatDb.GetPartyExtraLives();
                Log.Info(LogGroups.Gameplay, $"Setting life points to {currentStat}");
                unitCombatDb.SetLifePoints(currentStat);
                worldStateChanges.Add(new WorldStateChangeLifePointsUpdated(currentStat));

                var playerHpEnergyShieldStats = UnitCombatDBHelper.GetHpEnergyShieldStats(unitHandle, unitCombatDb);
                var playerCurrentExperience = worldState.GetUnitCombatDB().GetFunctionalStat(unitHandle, "ggntvzpF");
                var playerCurrentLevel = worldState.GetUnitCombatDB().GetFunctionalStat(unitHandle, "RPXu6D7I");
                var playerXpForNextLEvel = globalGameData.GetPlayerLevelBalanceData().GetXpRequiredForLevelUp();
            
                // The character-sheet-loaded change carries the level, current XP, XP required for
                // the next level and HP/energy/shield values, all read after every stat change
                // above.
                worldStateChanges.Add(new WorldStateChangeCharacterSheetLoaded(unitHandle, playerCurrentLevel, playerXpForNextLEvel, playerCurrentExperience, playerHpEnergyShieldStats));

                // Unclaimed season rewards are claimed only after the season data and pending
                // rewards from the save have been loaded above.
                SeasonHelper.ClaimUnclaimedSeasonRewards(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

                // In the hub, run-only quests are failed. This happens before transient quest
                // progress is cleared further down.
                if (WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDBro))
                {
                    QuestHelper.FailAllRunOnlyQuests(unitHandle,worldEngine,  worldState, assetLibrary, worldStateChanges);
                }

                // The narrative-stage move is decided from the fully loaded state. stageGuid was
                // read earlier and is not read again after a move, so the stage entry update below
                // uses the value read before the move.
                if (WorldGenerationHelper.ShouldMoveToNarrativeStage(unitHandle, worldEngine, worldState, assetLibrary))
                {
                    WorldGenerationHelper.MoveToNarrativeStage(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }

                PlayerRecordHelper.UpdateStageEntryPlayerRecords(unitHandle, stageGuid, worldEngine, worldState, assetLibrary, worldStateChanges);

                // Instanced interactables get their per-player state for this unit after
                // everything else is loaded, because their initial state is computed from the unit
                // and the world state.
                LoadInteractableInstanceStateForPlayer(unitHandle, worldEngine, worldState, assetLibrary);

                // Reset any quests that need resetting
                QuestHelper.ClearRepeatableQuestsStartedInCurrentRun(unitHandle, questDb, worldStateChanges);
                QuestHelper.ClearIncompleteQuestProgressAllTransientLifetimes(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                // Quest progress is updated only after repeatable and transient quest progress has
                // been cleared. The quest DB is then flagged to evaluate quest changes for this
                // unit.
                QuestHelper.UpdateQuestProgress(unitHandle, questDb, worldEngine, worldState, worldStateChanges, assetLibrary);

                WorldGenerationHelper.UnlockChunkChoiceInteractablesIfNecessary(worldEngine, worldState, assetLibrary, worldStateChanges);
                DialogueHelper.RollOrRestoreRolledDialogueEvents(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                worldState.GetQuestDB().SetShouldEvalQuestChanges(unitHandle);

                // Do a final calculation of the difficulty weighting now that everything is loaded in
                if (!WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDBro))
                {
                    // Difficulty scaling is recomputed only outside the hub.
                    DifficultyHelper.UpdateTeamDifficultyLevelScaling(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                
                // Restoration uses the class id stored by LoadCharacterClass through
                // SetCharacterClassForDailyChallengeRestoration, and the trinket dailies backup
                // set earlier. Each helper decides for itself whether anything needs restoring.
                DailyChallengeHelper.RestoreCharacterClassAfterDailyChallengeIfNecessary(unitHandle, worldEngine, worldState, worldStateChanges);
                DailyChallengeHelper.RestoreTrinketsAfterDailyChallengeIfNecessary(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                
                CosmeticVaultHelper.HandleStageChanged(worldEngine, worldState, assetLibrary, worldStateChanges);

                // Mutators are applied only outside daily challenges. During a daily challenge
                // both the ongoing and the one-time mutator effects are skipped.
                if (!worldGenerationDBro.GetIsDailyChallenge())
                {
                    WorldGenerationHelper.ApplyAllMutatorsToUnit(unitHandle, assetLibrary, worldEngine, worldState, worldStateChanges);
                    WorldGenerationHelper.ApplyAllOneTimeMutatorEffectsToPlayerUnit(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
                }
                
                // Starting the initial quest is the last step. It runs after quest updates were
                // unblocked and all quest state was loaded and cleaned.
                QuestHelper.StartInitialQuestIfNecessary(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);
            }
        }

        /// <summary>
        /// Writes the display name and the player/character id pair to the unit combat DB. The
        /// asserts report blank input, and the guards below still skip empty strings, so an empty
        /// display name is not written and the id pair is only written when both ids are non-empty.
        /// </summary>
        private static void LoadCharacterIdentifier(EntityHandle unitHandle, string playerId, string characterId, string displayName, WorldState worldState)
        {
            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(playerId), "Expected playerId to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(characterId), "Expected characterId to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(displayName), "Expected displayName to be valid");

            var unitCombatDb = worldState.GetUnitCombatDB();

            if (!string.IsNullOrEmpty(displayName))
            {
                unitCombatDb.SetDisplayName(unitHandle, displayName);
            }

            if (!string.IsNullOrEmpty(playerId) && !string.IsNullOrEmpty(characterId))
            {
                unitCombatDb.SetPlayerIdCharacterId(unitHandle, playerId, characterId);
            }
        }

        /// <summary>
        /// Resolves the class id to CharacterClassData and stores it for the unit, registering the
        /// unit in the class DB first if needed. An unknown id returns early, so no class is set,
        /// SetupUnitFromCharacterClass does not run, and no WorldStateChangeCharacterClassSet is
        /// emitted.
        /// </summary>
        private static void LoadCharacterClass(EntityHandle unitHandle, string characterClassDataId, string characterClassForDailyChallengeRestoration, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            var characterClassDB = worldState.GetCharacterClassDB();
            var unitCombatDBro = worldState.GetUnitCombatDBRo();

            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(characterClassDataId), "Expected setCharacterClassDataId to be valid");

            if (!assetLibrary.TryGetData(characterClassDataId, out CharacterClassData characterClassData))
            {
                return;
            }

            if (!characterClassDB.GetHasEntity(unitHandle))
            {
                characterClassDB.RegisterEntity(unitHandle);
            }

            // The restoration class id is stored exactly as given, even when empty, for the daily
            // challenge restore near the end of LoadCharacter.
            characterClassDB.SetCharacterClass(unitHandle, characterClassData);
            characterClassDB.SetCharacterClassForDailyChallengeRestoration(unitHandle, characterClassForDailyChallengeRestoration);

            // Load the in run class info
            CharacterClassDBHelper.SetupUnitFromCharacterClass(unitHandle, worldEngine, worldState, assetLibrary, worldStateChanges);

            // Max health and the stat read next are taken after SetupUnitFromCharacterClass, so
            // the emitted change reflects the class setup.
            var maxHealth = UnitCombatDBHelper.GetUnitMaxHealth(unitHandle, unitCombatDBro);
            var level = unitCombatDBro.GetFunctionalStat(unitHandle, "nJj1wHLS");
            
            worldStateChanges.Add(new WorldStateChangeCharacterClassSet(unitHandle, characterClassData, level, maxHealth));
        }
        
        /// <summary>
        /// Turns one saved InventoryItem into a DB entry at its saved location. The first switch
        /// only extracts equipment rolls and dynamic stats, and the second dispatches by entity
        /// type to the matching InventoryDBHelper loader. Types not listed there, including None,
        /// load nothing.
        /// </summary>
        private static void LoadInventoryItem(EntityHandle ownerUnitHandle, InventoryItem inventoryItem, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Assert(LogGroups.Gameplay, ownerUnitHandle.IsValid, "Expected ownerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, inventoryItem.stackCount > 0, "Expected inventoryItem.stackCount to be valid");

            InventoryLocation locationType = inventoryItem.location;
            int count = inventoryItem.stackCount;
            EntityType entityType = inventoryItem.GetEntityType();
            string inventoryDataId = inventoryItem.GetDataId();
            int itemLevel = inventoryItem.GetItemLevel();
            // Rolls and dynamic stats start empty and are filled by CopyTo from the first
            // equipment entry, so the loaders receive these new objects rather than the saved
            // ones.
            EquipmentRolls equipmentRolls = new EquipmentRolls();
            EquipmentDynamicStats equipmentDynamicStats = new EquipmentDynamicStats();

            // Prevent loading of temporary run items
            if (entityType == EntityType.PlainItem)
            {
                // A plain item whose data resolves and is marked IsTemporaryRunItem is skipped
                // entirely. A plain item id that does not resolve is not skipped here and reaches
                // LoadPlainItem.
                if (assetLibrary.TryGetData(inventoryDataId, out PlainItemData plainItemData, false) &&
                    plainItemData != null &&
                    plainItemData.IsTemporaryRunItem)
                {
                    return;
                }
            }

            switch (entityType)
            {
                case EntityType.None:
                    Log.Warning(LogGroups.Networking, $"LoadInventoryItem: Unknown item type at location {locationType}.  Item won't be loaded.");
                    break;
                case EntityType.Equipment:
                    // A null wrapper is logged as an error, but the item still loads below with
                    // empty rolls and stats. An empty wrapper trips the assert and likewise loads
                    // with empty values.
                    if (inventoryItem.equipmentWrapper == null)
                    {
                        Log.Error(LogGroups.Engine, $"Equipment wrapper is null for {ownerUnitHandle}");
                    }
                    else
                    {
                        Log.Assert(LogGroups.Engine, !inventoryItem.equipmentWrapper.IsEmpty(), ownerUnitHandle.ToString());

                        if (!inventoryItem.equipmentWrapper.IsEmpty())
                        {
                            inventoryItem.equipmentWrapper.equipments[0].rolls.CopyTo(equipmentRolls);
                            // dynamicStats may be null on a saved equipment, in which case the
                            // empty default is kept. Only the first entry of equipments is read.
                            inventoryItem.equipmentWrapper.equipments[0].dynamicStats?.CopyTo(equipmentDynamicStats);
                        }
                    }

                    break;
            }

            switch (entityType)
            {
                case EntityType.Equipment:
                    InventoryDBHelper.LoadEquipment(ownerUnitHandle, inventoryDataId, itemLevel, equipmentRolls, equipmentDynamicStats, locationType, worldEngine, worldState, assetLibrary, worldStateChanges);
                    break;
                case EntityType.PlainItem:
                    InventoryDBHelper.LoadPlainItem(ownerUnitHandle, inventoryDataId, locationType, count, worldEngine, worldState, assetLibrary, worldStateChanges);
                    break;
                case EntityType.QuestRewardLootPack:
                    InventoryDBHelper.LoadQuestRewardLootPack(ownerUnitHandle, inventoryDataId, locationType, count, itemLevel, worldEngine, worldState, assetLibrary, worldStateChanges);
                    break;
                case EntityType.PlayerRecordLootPack:
                    InventoryDBHelper.LoadPlayerRecordLootPack(ownerUnitHandle, inventoryDataId, locationType, count, worldEngine, worldState, assetLibrary, worldStateChanges);
                    break;
            }
        }

        /// <summary>
        /// Adds one first-time loot table id to the unit combat DB after asserting that the handle
        /// is valid and the id is non-blank.
        /// </summary>
        private static void LoadFirstTimeLoot(EntityHandle unitHandle, string lootTableDataId, WorldState worldState)
        {
            var unitCombatDB = worldState.GetUnitCombatDB();

            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(lootTableDataId), "Expected lootTableDataId to be valid");

            unitCombatDB.AddFirstTimeLoot(unitHandle, lootTableDataId);
        }

        /// <summary>
        /// Builds the list of attached cosmetics shared by all classes. It then adds each new
        /// default emote from newDefaultCosmeticItemIds that the save does not already contain,
        /// choosing a slot for each.
        /// </summary>
        public static void GetAllClassCosmeticItems(CharacterSheetWrapper characterSheetWrapper, AssetLibrary assetLibrary, List<CosmeticItem> result)
        {
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            // A missing Inventory section or attached list makes the list start empty. result is
            // cleared first, so anything the caller put in it is discarded.
            var cosmeticItems = characterSheetWrapper.Inventory?.attachedCosmeticItemsAllClasses ?? Array.Empty<CosmeticItem>();

            result.Clear();
            result.AddRange(cosmeticItems);

            if (characterSheetWrapper.newDefaultCosmeticItemIds.Length != 0)
            {
                // Check if each loaded default emote is in cosmeticItems
                string[] newDefaultEmoteItemIds = characterSheetWrapper.newDefaultCosmeticItemIds;
                foreach (var cosmeticId in newDefaultEmoteItemIds)
                {
                    // A default id is added only when no entry with that guid is already present,
                    // the id resolves to CosmeticData, and its slot type is an emote slot. Ids
                    // that fail any of these checks are skipped.
                    if (!result.Exists(x => x.cosmeticGuid == cosmeticId) &&
                        assetLibrary.TryGetData(cosmeticId, out CosmeticData cosmeticData, false) &&
                        CosmeticSlotTypeHelper.IsEmoteSlot(cosmeticData.CosmeticSlotType))
                    {
                        Log.Assert(LogGroups.Gameplay, !CosmeticSlotTypeHelper.IsSavedPerClass(cosmeticData.CosmeticSlotType), "");

                        // The default victory, defeat and end-turn emotes go to their fixed slots
                        // without checking whether that slot is already taken in result.
                        if (cosmeticId == globalGameData.GetDefaultVictoryEmote())
                        {
                            result.Add(new CosmeticItem
                            {
                                cosmeticGuid = cosmeticId,
                                attachedSlot = CosmeticSlotType.EmoteVictory
                            });
                        }
                        else if (cosmeticId == globalGameData.GetDefaultDefeatEmote())
                        {
                            result.Add(new CosmeticItem
                            {
                                cosmeticGuid = cosmeticId,
                                attachedSlot = CosmeticSlotType.EmoteDefeat
                            });
                        }
                        else if (cosmeticId == globalGameData.GetDefaultEndTurnEmote())
                        {
                            result.Add(new CosmeticItem
                            {
                                cosmeticGuid = cosmeticId,
                                attachedSlot = CosmeticSlotType.EmoteEndTurn
                            });
                        }
                        else
                        {
                            // Any other default emote takes the first emote slot that is not one
                            // of the three fixed slots and is still free in result. If no slot is
                            // free, it is not added. For example, with free slots X and Y after
                            // the fixed ones, two new emotes take X and then Y, and a third is
                            // dropped.
                            foreach (var emoteSlotType in CosmeticSlotTypeHelper.GetEmoteSlots())
                            {
                                if (emoteSlotType == CosmeticSlotType.EmoteVictory ||
                                    emoteSlotType == CosmeticSlotType.EmoteDefeat ||
                                    emoteSlotType == CosmeticSlotType.EmoteEndTurn ||
                                    result.Exists(x => x.attachedSlot == emoteSlotType))
                                {
                                    continue;
                                }

                                result.Add(new CosmeticItem
                                {
                                    cosmeticGuid = cosmeticId,
                                    attachedSlot = emoteSlotType
                                });
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list built either from the saved raw decals or from the global defaults.
        /// The saved array is used only when it is non-null and its flag is true, so a true flag
        /// with an empty array gives an empty list, not the defaults.
        /// </summary>
        public static IReadOnlyList<CharacterFaceDecalPlacement> GetCharacterFaceDecalsOrDefaults(CharacterFaceDecalRaw[] characterFaceDecalsRaw, bool? characterFaceDecalsRawHasValue,
            GlobalGameData globalGameData)
        {
            if (characterFaceDecalsRaw != null &&
                characterFaceDecalsRawHasValue.HasValue &&
                characterFaceDecalsRawHasValue.Value)
            {
                var characterFaceDecals = new List<CharacterFaceDecalPlacement>(characterFaceDecalsRaw.Length);
                foreach (CharacterFaceDecalRaw characterFaceDecalRaw in characterFaceDecalsRaw)
                {
                    characterFaceDecals.Add(CharacterFaceDecalPlacement.FromCharacterFaceDecalRaw(characterFaceDecalRaw));
                }

                return characterFaceDecals;
            }
            else
            {
                var defaultCharacterFaceDecals = globalGameData.GetDefaultCharacterFaceDecals();
                var characterFaceDecals = new List<CharacterFaceDecalPlacement>(defaultCharacterFaceDecals.Count);
                foreach (CharacterFaceDecalData characterFaceDecalData in defaultCharacterFaceDecals)
                {
                    characterFaceDecals.Add(CharacterFaceDecalPlacement.FromCharacterFaceDecalData(characterFaceDecalData));
                }

                return characterFaceDecals;
            }
        }

        /// <summary>
        /// Body tint uses the saved raw value only when it is non-null and flagged true, and the
        /// global default otherwise. Hair tints start as the default primary and secondary tints. A
        /// flagged saved array replaces both, so a flagged empty array leaves no hair tints and a
        /// three-entry array gives three.
        /// </summary>
        public static void LoadBodyAndHairTints(EntityHandle unitHandle, FixColor3Raw characterBodyTintRaw, bool? characterBodyTintRawHasValue, FixColor3Raw[] characterHairTintsRaw, bool? characterHairTintsRawHasValue, GlobalGameData globalGameData, InventoryDB inventoryDb,
            WorldStateChanges worldStateChanges)
        {
            var characterBodyTint = characterBodyTintRaw != null && characterBodyTintRawHasValue.HasValue && characterBodyTintRawHasValue.Value ? FixColor3.FromFixColor3Raw(characterBodyTintRaw) : globalGameData.GetDefaultCharacterBodyTint();
            CharacterAppearanceHelper.SetCharacterBodyTint(unitHandle, characterBodyTint, inventoryDb, worldStateChanges);

            var characterHairTints = new List<FixColor3> { globalGameData.GetDefaultCharacterPrimaryHairTint(), globalGameData.GetDefaultCharacterSecondaryHairTint() };
            if (characterHairTintsRaw != null && characterHairTintsRawHasValue.HasValue && characterHairTintsRawHasValue.Value)
            {
                characterHairTints.Clear();
                foreach (var characterHairTintRaw in characterHairTintsRaw)
                {
                    characterHairTints.Add(FixColor3.FromFixColor3Raw(characterHairTintRaw));
                }
            }

            CharacterAppearanceHelper.SetCharacterHairTints(unitHandle, characterHairTints, inventoryDb, worldStateChanges);
        }

        /// <summary>
        /// Loads each saved variable set into the player record DB according to its data type, and
        /// ignores unknown data types. The try/catch is per set, so a set that fails to load is
        /// logged with its id, type and data and the loop moves on to the next set.
        /// </summary>
        private static void LoadPlayerRecordVariableSets(EntityHandle unitHandle, RecordVariableSet[] variableSets, WorldState worldState)
        {
            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, $"Expected unitHandle to be valid. {unitHandle}");

            var playerRecordDB = worldState.GetPlayerRecordDB();
            foreach (RecordVariableSet recordVariableSet in variableSets)
            {
                try
                {
                    switch (recordVariableSet.setDataType)
                    {
                        case PlayerRecordVariableDataType.Bool:
                            playerRecordDB.LoadBoolVariableSet(unitHandle, new PlayerRecordBoolVariableSet(recordVariableSet.setId, recordVariableSet.base64EncodedData));
                            break;
                        case PlayerRecordVariableDataType.Byte:
                            playerRecordDB.LoadByteVariableSet(unitHandle, new PlayerRecordByteVariableSet(recordVariableSet.setId, recordVariableSet.base64EncodedData));
                            break;
                        case PlayerRecordVariableDataType.Integer:
                            playerRecordDB.LoadIntegerVariableSet(unitHandle, new PlayerRecordIntegerVariableSet(recordVariableSet.setId, recordVariableSet.base64EncodedData));
                            break;
                    }
                }
                // If for some reason the load fails - log it because otherwise we won't have any visibility
                catch (Exception)
                {
                    Log.Error(LogGroups.Gameplay, $"Failed to load a portion of the player record! SetId:{recordVariableSet.setId}-DataType:{recordVariableSet.setDataType}-Data:{recordVariableSet.base64EncodedData}");
                }
            }
        }

        /// <summary>
        /// Starts each saved quest that resolves and is not deprecated, then sets its sub-objective
        /// progress; a skipped quest also has its progress skipped. Progress must follow the start,
        /// because LoadQuestProgress needs an existing quest state.
        /// </summary>
        private static void LoadQuests(EntityHandle unitHandle, Networking.Quest[] quests, WorldState worldState, AssetLibrary assetLibrary)
        {
            foreach (Networking.Quest quest in quests)
            {
                if (assetLibrary.TryGetData(quest.dataId, out QuestData questData) && !questData.Deprecated)
                {
                    LoadQuestStarted(unitHandle, quest.dataId, worldState);
                    foreach (Networking.QuestSubObjectiveProgress subObjectiveProgress in quest.subObjectiveProgress)
                    {
                        LoadQuestProgress(unitHandle, quest.dataId, subObjectiveProgress.subObjectiveId, subObjectiveProgress.progress, worldState);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a pending reward only when its cosmetic guid resolves to CosmeticData. The quest
        /// guid and the failure count are stored as saved.
        /// </summary>
        private static void LoadPendingQuestRewards(EntityHandle unitHandle, Networking.PendingQuestReward[] pendingRewards, QuestDB questDb, AssetLibrary assetLibrary)
        {
            foreach (Networking.PendingQuestReward pendingQuestReward in pendingRewards)
            {
                if (assetLibrary.TryGetData(pendingQuestReward.cosmeticDataGuid, out CosmeticData cosmeticData))
                {
                    questDb.AddPendingQuestReward(unitHandle, pendingQuestReward.questDataGuid, pendingQuestReward.cosmeticDataGuid, pendingQuestReward.numGrantFailures);
                }
            }
        }

        /// <summary>
        /// Tracks a saved quest only if it resolves, is not deprecated, and CanQuestBeTracked
        /// allows it. It runs after LoadQuests, so the loaded quest states are already in the DB
        /// when that check runs.
        /// </summary>
        private static void LoadTrackedQuests(EntityHandle unitHandle, string[] trackedQuests, QuestDB questDb, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            foreach (var trackedQuest in trackedQuests)
            {
                if (assetLibrary.TryGetData(trackedQuest, out QuestData questData) && !questData.Deprecated && QuestHelper.CanQuestBeTracked(unitHandle, questData, worldEngineRo, worldStateRo, assetLibrary))
                {
                    questDb.AddTrackedQuest(unitHandle, trackedQuest, questData.QuestType);
                }
            }
        }

        /// <summary>
        /// Marks each resolvable, non-deprecated quest as dirty. Unknown ids are dropped without
        /// any log.
        /// </summary>
        private static void LoadDirtyQuests(EntityHandle unitHandle, string[] dirtyQuests, QuestDB questDb, AssetLibrary assetLibrary)
        {
            foreach (string quest in dirtyQuests)
            {
                if (assetLibrary.TryGetData(quest, out QuestData questData) && !questData.Deprecated)
                {
                    questDb.SetQuestIsDirty(unitHandle, quest, true);
                }
            }
        }

        private static void LoadQuestStarted(EntityHandle unitHandle, string questDataGuid, WorldState worldState)
        {
            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(questDataGuid), "Expected questDataGuid to be valid");

            var questDb = worldState.GetQuestDB();

            // Starting is skipped when the quest is already active. A duplicate quest id in the
            // save therefore logs a warning instead of starting the quest twice.
            if (!questDb.IsQuestActive(unitHandle, questDataGuid))
            {
                questDb.StartQuest(unitHandle, questDataGuid);
            }
            else
            {
                Log.Warning(LogGroups.Gameplay, "Loading a quest as started that's already been started. Quest Guid:" + questDataGuid);
            }
        }

        private static void LoadQuestProgress(EntityHandle unitHandle, string questDataGuid, string subObjectiveId, int amount, WorldState worldState)
        {
            var questDb = worldState.GetQuestDB();

            Log.Assert(LogGroups.Gameplay, unitHandle.IsValid, "Expected unitHandle to be valid. Quest-" + questDataGuid);
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(questDataGuid), "Expected questDataGuid to be valid. Quest-" + questDataGuid);
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(subObjectiveId), "Expected subObjectiveId to be valid. Quest-" + questDataGuid);
            Log.Assert(LogGroups.Gameplay, amount >= 0, "Expected amount to be valid. Quest-" + questDataGuid);

            // Progress is written into the existing quest state. When no state exists, an error is
            // logged and the amount is dropped.
            QuestState questState = questDb.FindQuestState(unitHandle, questDataGuid);
            if (questState != null)
            {
                questState.SetSubObjectiveProgress(subObjectiveId, amount);
            }
            else
            {
                Log.Error(LogGroups.Gameplay, "Trying to load quest progress for an inactive quest. Quest-" + questDataGuid + " SubObjective-" + subObjectiveId);
            }
        }

        /// <summary>
        /// Sets up per-player state for every interactable whose state machine is instanced for the
        /// local client. Shared interactables are left alone, and interactables whose data or state
        /// machine cannot be found are logged and skipped.
        /// </summary>
        private static void LoadInteractableInstanceStateForPlayer(EntityHandle playerUnitHandle, WorldEngine.IReadonly worldEngineRo, WorldState worldState, AssetLibrary assetLibrary)
        {
            Log.Assert(LogGroups.Gameplay, playerUnitHandle.IsValid, "Expected playerUnitHandle to be valid");
            var interactableDB = worldState.GetInteractableDB();
            var worldBoardDB = worldState.GetWorldBoardDB();

            foreach (EntityHandle interactableHandle in interactableDB.GetInteractables())
            {
                string dataGuid = interactableDB.GetInteractableDataGuid(interactableHandle);

                if (!assetLibrary.TryGetData(dataGuid, out InteractableData interactableData))
                {
                    Log.Error(LogGroups.Gameplay, "While adding unit - Could not find the specific interactable data for " + dataGuid);
                    continue;
                }

                if (!interactableData.TryGetInteractionStateMachine(out InteractionStateMachine interactionStateMachine))
                {
                    Log.Error(LogGroups.Gameplay, "While adding unit - Interaction state machine was not set on interactable data " + interactableData.DebugName);
                    continue;
                }

                var syncMode = interactionStateMachine.GetSynchronizationMode();
                switch (syncMode)
                {
                    case InteractionStateMachine.SynchronizationMode.SharedForAllClients:
                        // do nothing
                        break;
                    case InteractionStateMachine.SynchronizationMode.InstancedForLocalClient:
                    {
                        // If no initial state is found for this player, the interactable is
                        // skipped without logging and gets no per-player state or collision entry.
                        if (!InteractableHelper.TryGetInitialInteractionStateHandle(interactableData, playerUnitHandle, worldEngineRo, worldState, assetLibrary, out var initialInteractionState))
                        {
                            continue;
                        }

                        interactableDB.SetPerPlayerUnitInteractionStateHandle(interactableHandle, playerUnitHandle, initialInteractionState);

                        // Collision with this unit is only allowed when the initial state permits
                        // it.
                        if (interactionStateMachine.CanCollideInState(initialInteractionState))
                        {
                            worldBoardDB.AddEntityCollisionAllowedForUnit(interactableHandle, playerUnitHandle);
                        }
                    }
                        break;
                    default:
                        Log.Error(LogGroups.Gameplay, "Unhandled synchronization mode: " + Enum.GetName(typeof(InteractionStateMachine.SynchronizationMode), syncMode));
                        break;
                }
            }
        }

        /// <summary>
        /// Restores friendship level and points only for NPC ids that resolve to NpcData. All other
        /// entries are dropped.
        /// </summary>
        private static void LoadFriendship(EntityHandle playerUnitHandle, Networking.FriendshipState[] friendshipStates, WorldState worldState, AssetLibrary assetLibrary)
        {
            FriendshipDB db = worldState.GetFriendshipDB();
            foreach (var state in friendshipStates)
            {
                if (assetLibrary.TryGetData(state.npcGuid, out NpcData data))
                {
                    db.SetFriendshipLevel(playerUnitHandle, state.npcGuid, state.friendshipLevel);
                    db.SetFriendshipPoints(playerUnitHandle, state.npcGuid, state.friendshipPoints);
                }
            }
        }
        
        /// <summary>
        /// Removes every Equipment-type entry from the unit's inventory through InventoryDBHelper.
        /// The method itself does no run check before removing.
        /// </summary>
        private static void RemoveAllEquipmentFromInventoryIfOutsideRun(EntityHandle playerUnitHandle, WorldEngine worldEngine, WorldState worldState, 
            AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            Log.Info(LogGroups.Gameplay, $"Removing all equipment (if any) from player {playerUnitHandle}'s inventory (and paper doll, etc) because they are no longer in a run");
            InventoryDBHelper.RemoveInventoryItemsOfType(playerUnitHandle, EntityType.Equipment, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// Reapplies the reset appearance stored during LoadCharacter and then clears it, so a
        /// second call returns at once. For each reset item, whatever currently sits at its
        /// location is removed first, so the reset item takes its place instead of clashing with
        /// it.
        /// </summary>
        public static void RestoreAppearanceInPrologue(EntityHandle playerUnitHandle, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary)
        {
            var inventoryDb = worldState.GetInventoryDB();
            var globalGameData = assetLibrary.GetOrLoadGlobalGameData();

            var resetCharacterAppearance = inventoryDb.GetResetCharacterAppearance(playerUnitHandle);
            if (resetCharacterAppearance == null)
            {
                return;
            }

            var worldStateChanges = new WorldStateChanges();

            foreach (Networking.InventoryItem resetInventoryItem in resetCharacterAppearance.inventoryItems)
            {
                var inventoryState = inventoryDb.GetInventoryStateAtLocation(playerUnitHandle, resetInventoryItem.location, false);
                if (inventoryState.IsValid)
                {
                    inventoryDb.RemoveInventoryState(playerUnitHandle, inventoryState);
                }

                LoadInventoryItem(playerUnitHandle, resetInventoryItem, worldEngine, worldState, assetLibrary, worldStateChanges);
            }

            LoadBodyAndHairTints(playerUnitHandle, resetCharacterAppearance.characterBodyTintRaw, resetCharacterAppearance.characterBodyTintRawHasValue, resetCharacterAppearance.characterHairTintsRaw, resetCharacterAppearance.characterHairTintsRawHasValue, globalGameData, inventoryDb, worldStateChanges);

            var characterFaceDecals = GetCharacterFaceDecalsOrDefaults(resetCharacterAppearance.characterFaceDecalsRaw, resetCharacterAppearance.characterFaceDecalsRawHasValue, globalGameData);
            CharacterAppearanceHelper.SetCharacterFaceDecals(playerUnitHandle, characterFaceDecals, inventoryDb, worldStateChanges);

            // The stored appearance is cleared last, so it is only discarded after every item,
            // tint and decal has been reapplied.
            inventoryDb.SetResetCharacterAppearance(playerUnitHandle, null);
        }

        #endregion
    }
}
