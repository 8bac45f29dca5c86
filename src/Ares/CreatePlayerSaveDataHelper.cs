/*
 * Turns a player entity's state in the read-only world into backend save payloads, one per save
 * component, and sends only the components whose state changed. Each component has a hash function
 * and a builder. The hash function feeds a VerifyHash with the same fields that the builder copies
 * into a wrapper object. TryGetSaveHash, TryCreateSaveData and TryCreateAndSendSaveData pick the
 * matching pair for a component; the last one passes the built payload to the matching
 * BackendPlayerService call. SaveCharacterSheet drives the whole process: it recomputes every
 * hash, compares each one by index with the hash stored on the PlayerSaveEntry, sends the
 * components that differ or are Cleared, and stores the new hash only after a send. Because a save
 * is triggered only by a hash change, a field that a builder writes but its hash omits cannot, by
 * itself, cause that component to be saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.ReplaySystem;
using LansaLix.Ares.SharedSOs;
using LansaLix.Ares.WorldHandle;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares {
    /// <summary>
    /// Holds no fields of its own. Every member is static and reads only from the
    /// WorldState.IReadonly passed in, so no state in this class carries over between calls;
    /// PlayerSaveEntry and BackendPlayerService hold all lasting state.
    /// </summary>
    public static class CreatePlayerSaveDataHelper
    {
        /// <summary>
        /// Returns the result of saving the player's cached backend data, or true when nothing is
        /// cached. Failures for single components are logged and skipped rather than returned, so a
        /// true result does not mean that every changed component was sent.
        /// </summary>
        public static async Task<bool> SaveCharacterSheet(PlayerSaveEntry playerSaveEntry, BackendPlayerService backendPlayerService, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary) {
            // A player missing from the entity DB returns true, the same value as a successful
            // save, so a caller cannot tell this case apart by the result. Nothing is hashed, sent
            // or cleared in this case, and that includes the debug save flags.
            if (!worldStateRo.GetEntityDBRo().GetHasEntity(playerSaveEntry.UnitEntHandle)) {
                Log.Error( LogGroups.Gameplay, $"Trying to save data for EntityHandle-{playerSaveEntry.UnitEntHandle}, but that player isn't in the world", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:36, methodName:nameof(SaveCharacterSheet) );
                return true;
            }
            
            // Builds a full set of hashes from current world state. The stored set on the entry is
            // not replaced as a whole; it is updated one entry at a time below, and only after a
            // successful send.
            var playerSaveHashesNew = PlayerSaveHashes.CreateAndInitialize(playerSaveEntry.UnitEntHandle, worldStateRo, assetLibrary);
            var playerSaveHashesOldRo = playerSaveEntry.SaveHashes.GetSaveHashes();
            var playerSaveHashesNewRo = playerSaveHashesNew.GetSaveHashes();
            // Indexes the new list with the same index as the stored list, so both lists must hold
            // components in the same order, and the new list must be at least as long as the
            // stored one. The SaveComponent comparison below is what catches entries that are out
            // of step.
            for (int i = 0; i < playerSaveHashesOldRo.Count; ++i)
            {       
                using (new ProfilingUtils.Sample( nameof(SaveCharacterSheet) + ".OneHash", ""))
                {
                PlayerSaveHash.IReadonly playerSaveHashOld = playerSaveHashesOldRo[i];
                PlayerSaveHash.IReadonly playerSaveHashNew = playerSaveHashesNewRo[i];

                // When the two entries at one index name different components, comparing their
                // hashes would mean nothing. The entry is logged and skipped, and neither the send
                // nor the stored hash is touched.
                if( playerSaveHashOld.SaveComponent != playerSaveHashNew.SaveComponent ) {
                    Log.Error (LogGroups.Networking, $"Player save hash elements are different: playerId {playerSaveEntry.PlayerId}, playerSaveHashOld.saveComponent {playerSaveHashOld}, playerSaveHashNew.saveComponent {playerSaveHashNew}", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:59 );
                    continue;
                }
                
                // An Invalid stored entry is skipped. Nothing in this method replaces it, because
                // SetSaveHash is only reached after a send, so every later call skips this
                // component too until something else resets the entry.
                if( playerSaveHashOld.StatusType == PlayerSaveHash.Status.Invalid ) {
                    Log.Error (LogGroups.Networking, $"Failed to create initial player hash for {playerSaveHashOld.SaveComponent}.  Not saving player save: playerId {playerSaveEntry.PlayerId}, playerSaveHashOld {playerSaveHashOld}", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:64 );
                    continue;
                }
                // The fresh hash must have status Valid. Any other status skips the send and
                // leaves the stored entry as it is, so the component is checked again on the next
                // call.
                if( playerSaveHashNew.StatusType != PlayerSaveHash.Status.Valid ) {
                    Log.Error (LogGroups.Networking, $"Failed to create player hash for {playerSaveHashNew.SaveComponent}.  Not saving player save: playerId {playerSaveEntry.PlayerId}, playerSaveHashOld {playerSaveHashOld}", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:69 );
                    continue;
                }

                // A send happens when the hashes differ or the stored status is Cleared. Example:
                // stored 17 and new 17 with status Valid sends nothing; the same pair with stored
                // status Cleared is sent anyway, which forces a save without any change in state.
                bool fHashChanged     = playerSaveHashOld.Hash != playerSaveHashNew.Hash;
                bool fDebugSaveForced = playerSaveHashOld.StatusType == PlayerSaveHash.Status.Cleared;
                if( fHashChanged || fDebugSaveForced ) {
                    Log.Info( LogGroups.Networking, $"Saving player data: playerId {playerSaveEntry.PlayerId}, characterId {playerSaveEntry.CharacterId}, SaveComponent {playerSaveHashOld.SaveComponent}, old entry status {playerSaveHashOld.StatusType}" );
                    // The component's debug flag is cleared before the send, whether or not the
                    // send then succeeds. A flag still set after the loop therefore marks a
                    // component that never reached this branch.
                    playerSaveEntry.ClearDebugSaveFlag(playerSaveHashNew.SaveComponent);
                    // On success the stored hash becomes the new one, so unchanged state is not
                    // sent again. On failure the old hash stays; it still differs from the current
                    // state, so the next call tries the send again.
                    if (TryCreateAndSendSaveData(playerSaveEntry.PlayerId, playerSaveEntry.CharacterId, playerSaveEntry.UnitEntHandle, playerSaveHashOld.SaveComponent, worldStateRo, assetLibrary, backendPlayerService) ) {
                        playerSaveEntry.SaveHashes.SetSaveHash(playerSaveHashNew);
                    }
                    else {
                        Log.Error (LogGroups.Networking, $"Failed to create player save data for {playerSaveHashOld.SaveComponent}", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:89 );
                    }
                }
                }
            }

            // Any debug save flag still set belongs to a component that was expected to save but
            // was skipped or unchanged. LoggedErrorForDebugSaveFlagCheck limits the error to one
            // log per entry, while the flags themselves are cleared on every call so they never
            // carry into the next one.
            if (playerSaveEntry.DebugSaveFlags != SaveComponentHelper.saveComponentsNone && !playerSaveEntry.LoggedErrorForDebugSaveFlagCheck)
            {
                Log.Error(LogGroups.Networking, $"Expected to save for components {playerSaveEntry.DebugSaveFlags} but didn't. Inspect the replay to try & find out why.",
                    sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:99);
                playerSaveEntry.LoggedErrorForDebugSaveFlagCheck = true;
            }
            playerSaveEntry.ClearAllDebugSaveFlags();
            
            // The Save calls in the loop hand data to backendPlayerService. This step saves
            // whatever the service has cached for this player and character, and the task's Result
            // becomes this method's result after it has been awaited through RecPlayAwait.
            if (backendPlayerService.HasAnyCachedData(playerSaveEntry.PlayerId))
            {
                Task<bool> saveCompletion = backendPlayerService.SavePlayerCachedData(playerSaveEntry.PlayerId, playerSaveEntry.CharacterId);
                await saveCompletion.RecPlayAwait( 5000 );
                return saveCompletion.Result;
            }
            
            // No cached data means there is nothing left to save, and that counts as success.
            return true;
        }
        
        /// <summary>
        /// Dispatches to the hash function for saveComponent. Both the out hash and the return
        /// value come straight from that function, inside a profiling sample.
        /// </summary>
        public static bool TryGetSaveHash(EntityHandle clientEntHandle, SaveComponent saveComponent, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out VerifyHash hash) {
            using( new ProfilingUtils.Sample( nameof(TryGetSaveHash), "" ) )
            {
                // Set before the switch so that the out parameter still holds an empty hash on the
                // default path. That path logs the unknown component and returns false.
                hash = new VerifyHash(null, null);
                switch (saveComponent)
                {
                    case SaveComponent.Inventory:
                        return TryGetCharacterInventorySaveHash(clientEntHandle, worldStateRo, assetLibrary, out hash);
                    case SaveComponent.Stats_Character:
                        return TryGetCharacterStatsSaveHash(clientEntHandle, worldStateRo, out hash);
                    case SaveComponent.Stats_Player:
                        return TryGetPlayerStatsSaveHash(clientEntHandle, worldStateRo, out hash);
                    case SaveComponent.BoostedXp_Player:
                        return TryGetPlayerBoostedXpSaveHash(clientEntHandle, worldStateRo, out hash);
                    case SaveComponent.CosmeticVault_Player:
                        return TryGetCosmeticVaultSaveHash(clientEntHandle, worldStateRo, out hash);
                    case SaveComponent.FirstTimeLoot:
                        return TryGetCharacterFirstTimeLootSaveHash(clientEntHandle, worldStateRo, out hash);
                    case SaveComponent.PlayerRecord_Character:
                        return TryGetCharacterRecordSaveHash(clientEntHandle, worldStateRo, assetLibrary, out hash);
                    case SaveComponent.PlayerRecord_Player:
                        return TryGetPlayerRecordSaveHash(clientEntHandle, worldStateRo, assetLibrary, out hash);
                    case SaveComponent.Quests_Character:
                        return TryGetCharacterQuestsSaveHash(clientEntHandle, worldStateRo, assetLibrary, out hash);
                    case SaveComponent.Class:
                        return TryGetCharacterClassSaveHash(clientEntHandle, worldStateRo, out hash);
                    case SaveComponent.Season:
                        return TryGetPlayerSeasonSaveHash(clientEntHandle, worldStateRo, out hash);
                    case SaveComponent.Friendship:
                        return TryGetCharacterFriendshipSaveHash(clientEntHandle, worldStateRo, out hash);
                    case SaveComponent.PlayerReset:
                        return TryGetPlayerResetSaveHash(clientEntHandle, worldStateRo, out hash);
                    default:
                        Log.Error( LogGroups.Networking, $"Unknown save component type: {saveComponent}", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:143 );
                        return false;
                }
            }
        }

        /// <summary>
        /// Same dispatch as TryGetSaveHash, but it hands back the built payload typed as object.
        /// Callers must cast it to the type for that component: Season for SaveComponent.Season,
        /// and a wrapper class for each other case.
        /// </summary>
        public static bool TryCreateSaveData(EntityHandle clientEntHandle, SaveComponent saveComponent, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out object saveData) {
            // An unlisted component keeps these defaults, false and null, after the default case
            // logs it.
            bool returnVal = false;
            saveData = null;
            switch (saveComponent)
            {
                case SaveComponent.Inventory:
                    InventoryWrapper inventorySaveData;
                    returnVal = TryCreateCharacterInventorySaveData(clientEntHandle, worldStateRo, assetLibrary, out inventorySaveData);
                    saveData = inventorySaveData;
                    break;
                case SaveComponent.Stats_Character:
                    StatsWrapper characterStatsSaveData;
                    returnVal = TryCreateCharacterStatsSaveData(clientEntHandle, worldStateRo, out characterStatsSaveData);
                    saveData = characterStatsSaveData;
                    break;
                case SaveComponent.Stats_Player:
                    StatsWrapper playerStatsSaveData;
                    returnVal = TryCreatePlayerStatsSaveData(clientEntHandle, worldStateRo, out playerStatsSaveData);
                    saveData = playerStatsSaveData;
                    break;
                case SaveComponent.BoostedXp_Player:
                    BoostedXpWrapper boostedXpSaveData;
                    returnVal = TryCreatePlayerBoostedXpSaveData(clientEntHandle, worldStateRo, out boostedXpSaveData);
                    saveData = boostedXpSaveData;
                    break;
                case SaveComponent.CosmeticVault_Player:
                    CosmeticVaultWrapper cosmeticVaultSaveData;
                    returnVal = TryCreateCosmeticVaultSaveData(clientEntHandle, worldStateRo, out cosmeticVaultSaveData);
                    saveData = cosmeticVaultSaveData;
                    break;
                case SaveComponent.FirstTimeLoot:
                    LootWrapper lootSaveData;
                    returnVal = TryCreateCharacterFirstTimeLootSaveData(clientEntHandle, worldStateRo, out lootSaveData);
                    saveData = lootSaveData;
                    break;
                case SaveComponent.PlayerRecord_Character:
                    RecordsWrapper characterRecordsSaveData;
                    returnVal = TryCreateCharacterRecordSaveData(clientEntHandle, worldStateRo, assetLibrary, out characterRecordsSaveData);
                    saveData = characterRecordsSaveData;
                    break;
                case SaveComponent.PlayerRecord_Player:
                    RecordsWrapper playerRecordsSaveData;
                    returnVal = TryCreatePlayerRecordSaveData(clientEntHandle, worldStateRo, assetLibrary, out playerRecordsSaveData);
                    saveData = playerRecordsSaveData;
                    break;
                case SaveComponent.Quests_Character:
                    QuestsWrapper questsSaveData;
                    returnVal = TryCreateCharacterQuestsSaveData(clientEntHandle, worldStateRo, assetLibrary, out questsSaveData);
                    saveData = questsSaveData;
                    break;
                case SaveComponent.Class:
                    CharacterClassWrapper classSaveData;
                    returnVal = TryCreateCharacterClassSaveData(clientEntHandle, worldStateRo, out classSaveData);
                    saveData = classSaveData;
                    break;
                case SaveComponent.Season:
                    Season playerSeasonsSaveData;
                    returnVal = TryCreatePlayerSeasonSaveData(clientEntHandle, worldStateRo, out playerSeasonsSaveData);
                    saveData = playerSeasonsSaveData;
                    break;
                case SaveComponent.Friendship:
                    FriendshipWrapper friendshipSaveData;
                    returnVal = TryCreateCharacterFriendshipSaveData(clientEntHandle, worldStateRo, out friendshipSaveData);
                    saveData = friendshipSaveData;
                    break;
                case SaveComponent.PlayerReset:
                    PlayerResetWrapper playerResetSaveData;
                    returnVal = TryCreatePlayerResetSaveData(clientEntHandle, worldStateRo, out playerResetSaveData);
                    saveData = playerResetSaveData;
                    break;
                default:
                    Log.Error( LogGroups.Networking, $"Unknown save component type: {saveComponent}", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:170 );
                    break;
            }

            return returnVal;
        }
        
        /// <summary>
        /// Builds the payload for one component and passes it to the matching BackendPlayerService
        /// Save method. True only means the payload was built and handed over; the Save call's own
        /// outcome is not checked here. False means the builder failed, which it may log itself, or
        /// that the component is not listed.
        /// </summary>
        public static bool TryCreateAndSendSaveData(string playerId, string characterId, EntityHandle playerHandle, SaveComponent saveComponent, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, BackendPlayerService backendPlayerService)
        {
            using( new ProfilingUtils.Sample( nameof(TryCreateAndSendSaveData), "" ) )
            {

            // One request descriptor serves whichever branch runs. playerHandle is used only to
            // read world state, while the backend call is identified by playerId and characterId.
            var playerReqData = new BackendPlayerService.PlayerRequestData(){playerId = playerId, characterId = characterId};
            // These branches mirror the switches in TryGetSaveHash and TryCreateSaveData. A new
            // component needs a case in all three places; without one here, it is logged as
            // unknown and SaveCharacterSheet logs a failed save for it.
            if (saveComponent == SaveComponent.Inventory) {
                InventoryWrapper saveData;
                if (TryCreateCharacterInventorySaveData(playerHandle, worldStateRo, assetLibrary, out saveData)) {
                    backendPlayerService.SaveInventory(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.Stats_Character) {
                StatsWrapper saveData;
                if (TryCreateCharacterStatsSaveData(playerHandle, worldStateRo, out saveData)) {
                    backendPlayerService.SaveCharacterStats(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.Stats_Player) {
                StatsWrapper saveData;
                if (TryCreatePlayerStatsSaveData(playerHandle, worldStateRo, out saveData)) {
                    backendPlayerService.SavePlayerStats(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.BoostedXp_Player) {
                BoostedXpWrapper saveData;
                if (TryCreatePlayerBoostedXpSaveData(playerHandle, worldStateRo, out saveData)) {
                    backendPlayerService.SavePlayerBoostedXp(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.CosmeticVault_Player) {
                CosmeticVaultWrapper saveData;
                if (TryCreateCosmeticVaultSaveData(playerHandle, worldStateRo, out saveData)) {
                    backendPlayerService.SavePlayerCosmeticVault(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.FirstTimeLoot ) {
                LootWrapper saveData;
                if (TryCreateCharacterFirstTimeLootSaveData(playerHandle, worldStateRo, out saveData)) {
                    backendPlayerService.SaveLoot(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.PlayerRecord_Character)
            {
                RecordsWrapper saveData;
                if (TryCreateCharacterRecordSaveData(playerHandle, worldStateRo, assetLibrary, out saveData))
                {
                    backendPlayerService.SaveCharacterRecords(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.PlayerRecord_Player)
            {
                RecordsWrapper saveData;
                if (TryCreatePlayerRecordSaveData(playerHandle, worldStateRo, assetLibrary, out saveData))
                {
                    backendPlayerService.SavePlayerRecords(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.Quests_Character) {
                QuestsWrapper saveData;
                if (TryCreateCharacterQuestsSaveData(playerHandle, worldStateRo, assetLibrary, out saveData)) {
                    backendPlayerService.SaveCharacterQuests(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.Class ) {
                CharacterClassWrapper saveData;
                if (TryCreateCharacterClassSaveData(playerHandle, worldStateRo, out saveData)) {
                    backendPlayerService.SaveClass(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.Season ) {
                Season saveData;
                if (TryCreatePlayerSeasonSaveData(playerHandle, worldStateRo, out saveData)) {
                    backendPlayerService.SavePlayerSeasons(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.Friendship ) {
                FriendshipWrapper saveData;
                if (TryCreateCharacterFriendshipSaveData(playerHandle, worldStateRo, out saveData)) {
                    backendPlayerService.SaveFriendship(playerReqData, saveData);
                    return true;
                }
            }
            else if( saveComponent == SaveComponent.PlayerReset ) {
                PlayerResetWrapper saveData;
                if (TryCreatePlayerResetSaveData(playerHandle, worldStateRo, out saveData)) {
                    backendPlayerService.SavePlayerReset(playerReqData, saveData);
                    return true;
                }
            }
            else {
                Log.Error( LogGroups.Networking, $"Unknown save component type: {saveComponent}", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:310 );
            }
            
            // Reached either when the matching builder returned false or after the
            // unknown-component log.
            return false;
            }
        }
        
        #region Inventory

        /// <summary>
        /// Feeds every inventory-related field into saveHash in a fixed order that parallels
        /// TryCreateCharacterInventorySaveData. It returns false only when InventoryDB has no
        /// record for the entity. When an optional part is missing, the method either adds a
        /// placeholder 0 or adds nothing, and still returns true.
        /// </summary>
        public static bool TryGetCharacterInventorySaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);

            InventoryDB.IReadonly inventoryDBRO = worldStateRo.GetInventoryDBRo();
            if (!inventoryDBRO.GetHasEntity(clientEntHandle)) {
                return false;
            }
            
            // For each slot, location and stack count always feed the hash. Each of the four type
            // helpers then returns 0 unless the item entity has its type. Example: a plain item
            // slot adds location, count, 0, its plain-item hash, 0, 0.
            foreach (Handle<Inventory> invState in inventoryDBRO.GetInventoryStates( clientEntHandle ))
            {
                // The item handle may be invalid, for example for an empty slot; the four helpers
                // check IsInvalid first and return 0 in that case.
                EntityHandle itemEntHandle = inventoryDBRO.GetItemEntityHandle(clientEntHandle, invState, true);
            
                saveHash.AdvanceStruct(inventoryDBRO.GetInventoryLocation(clientEntHandle, invState));
                saveHash.Advance(inventoryDBRO.GetStackCount(clientEntHandle, invState, true));
                
                saveHash.Advance(GetInventoryEquipmentSaveHash(clientEntHandle, itemEntHandle, worldStateRo));
                saveHash.Advance(GetInventoryPlainItemSaveHash(clientEntHandle, itemEntHandle, worldStateRo));
                saveHash.Advance(GetInventoryQuestRewardLootPackSaveHash(clientEntHandle, itemEntHandle, worldStateRo));
                saveHash.Advance(GetInventoryPlayerRecordLootPackSaveHash(clientEntHandle, itemEntHandle, worldStateRo));
            }
            
            // The default cosmetic guids from the asset library are used to leave out cosmetics
            // that sit in a slot requiring a default and are themselves defaults. The builder
            // applies the same filter, so the hash and the payload cover the same set of
            // cosmetics.
            using (GenericPools.GetList(out List<string> defaultSlotCosmeticGuids))
            {
                CosmeticsHelper.CollectDefaultCosmeticsGuids(assetLibrary, defaultSlotCosmeticGuids);
                
                foreach (CosmeticState cosmeticRO in inventoryDBRO.GetCosmeticStates(clientEntHandle))
                {
                    // Unattached cosmetics feed nothing. Gaining or losing an unattached cosmetic
                    // therefore leaves this hash unchanged and does not, by itself, cause an
                    // inventory save.
                    if (cosmeticRO.IsAttachedToAnyClass())
                    {
                        if( !CosmeticSlotTypeHelper.DoesRequireDefaultAttached(cosmeticRO.GetCosmeticSlot()) ||
                            !defaultSlotCosmeticGuids.Contains(cosmeticRO.GetCosmeticGuid()) )
                        {
                            saveHash.Advance(cosmeticRO.GetCosmeticGuid());
                            CosmeticSlotType insertedSlot;
                            // For a slot saved per class, the hash takes the cosmetic's own slot
                            // and then its class flags. For other slots it takes the slot the
                            // cosmetic is attached to. This matches how the builder sets
                            // attachedSlot and splits items between the per-class lists and the
                            // shared list.
                            if (CosmeticSlotTypeHelper.IsSavedPerClass(cosmeticRO.GetCosmeticSlot()))
                            {
                                insertedSlot = cosmeticRO.GetCosmeticSlot();
                            }
                            else
                            {
                                insertedSlot = cosmeticRO.GetAttachedSlotRaw();
                            }

                            saveHash.Advance((int)insertedSlot);

                            if (CosmeticSlotTypeHelper.IsSavedPerClass(cosmeticRO.GetCosmeticSlot()))
                            {
                                saveHash.Advance((int)cosmeticRO.GetAttachedForClassesRaw());
                            }
                        }
                    }
                }
            }
            
            // log replay will be bad if player changes their class
            worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(clientEntHandle, out string characterClassId, true);

            // Each unlocked trinket adds its guid and then its equipped class guids. If the lookup
            // fails, nothing is added for this section, unlike the tint and decal sections, which
            // add a 0.
            if (inventoryDBRO.TryGetUnlockedTrinketStates(clientEntHandle, out IReadOnlyList<TrinketState.IReadonly> unlockedTrinkets))
            {
                foreach (TrinketState.IReadonly trinketState in unlockedTrinkets) {
                    saveHash.Advance(trinketState.GetTrinketGuid());
                    saveHash.AdvanceList(trinketState.GetEquippedClassGuids());
                }
            }
            
            // Favourite trinket ids are added one by one in list order. If the lookup fails, this
            // section also adds nothing.
            if (inventoryDBRO.TryGetFavoriteTrinketDataIds(clientEntHandle, out IReadOnlyList<string> favoriteTrinkets))
            {
                foreach (string trinketId in favoriteTrinkets) {
                    saveHash.Advance(trinketId);
                }
            }
            
            // The trailing 1 or 0 tells apart having a restoration list and having none. Example:
            // an empty list that was found adds only 1, while a failed lookup adds only 0, so the
            // two cases hash differently.
            bool fTrinketsInUse = false;
            if (inventoryDBRO.TryGetCurrentTrinketsForDailyChallengeRestoration(clientEntHandle, out IReadOnlyList<TrinketState.IReadonly> currentTrinkets, true)) {
                foreach (TrinketState.IReadonly trinketState in currentTrinkets) {
                    saveHash.Advance(trinketState.GetTrinketGuid());
                    saveHash.AdvanceList(trinketState.GetEquippedClassGuids());
                }
                fTrinketsInUse = true;
            }
            saveHash.Advance(fTrinketsInUse ? 1 : 0);
            
            if (inventoryDBRO.TryGetCharacterBodyTint(clientEntHandle, out FixColor3 bodyTint))
            {
                // log replay will be bad if data ever changes here
                saveHash.AdvanceStruct(bodyTint);
            }
            else
            {
                saveHash.Advance(0); // save some value regardless
            }
            
            // Hair tints go in as one struct list and face decals one at a time. As with the body
            // tint, a failed lookup adds a single 0 in their place.
            if (inventoryDBRO.TryGetCharacterHairTints(clientEntHandle, out IReadOnlyList<FixColor3> hairTints))
            {
                // log replay will be bad if data ever changes here
                saveHash.AdvanceStructList(hairTints);
            }
            else
            {
                saveHash.Advance(0); // save some value regardless
            }

            if (inventoryDBRO.TryGetCharacterFaceDecals(clientEntHandle, out IReadOnlyList<CharacterFaceDecalPlacement> faceDecals))
            {
                // log replay will be bad if data ever changes here
                foreach (CharacterFaceDecalPlacement faceDecal in faceDecals)
                {
                    saveHash.Advance(faceDecal);
                }
            }
            else
            {
                saveHash.Advance(0); // save some value regardless
            } 
            
            // log replay will be bad if player obtains more gold
            saveHash.Advance(inventoryDBRO.GetCurrencyAmount(clientEntHandle, CurrencyType.Gold));
            // Both currency amounts feed the hash, so a change in gold or in trinket currency
            // alone is enough to trigger an inventory save.
            saveHash.Advance(inventoryDBRO.GetCurrencyAmount(clientEntHandle, CurrencyType.Trinket));
            
            // log replay will be bad if player resets their appearance
            saveHash.Advance(inventoryDBRO.HasResetCharacterAppearance(clientEntHandle));
            
            // Reached whenever the InventoryDB check has passed.
            return true;
        }

        /// <summary>
        /// Builds the InventoryWrapper from the same fields, filtered the same way, that
        /// TryGetCharacterInventorySaveHash hashes. Pooled lists gather the data and are copied out
        /// with ToArray inside their using blocks, so the wrapper holds its own arrays once the
        /// pooled objects are disposed. It logs and returns false only when InventoryDB lacks the
        /// entity.
        /// </summary>
        public static bool TryCreateCharacterInventorySaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out InventoryWrapper saveData)
        {
            using (new ProfilingUtils.Sample( nameof( TryCreateCharacterInventorySaveData ), ""))
            {
                saveData = null;
            
                InventoryDB.IReadonly inventoryDBRO = worldStateRo.GetInventoryDBRo();
                if (!inventoryDBRO.GetHasEntity(clientEntHandle)) {
                    Log.Error( LogGroups.Save, $"Cannot find client {clientEntHandle} in {"InventoryDB"}. Cannot save!", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:452 );
                    
                    return false;
                }
            
                using (GenericPools.GetList(out List<InventoryItem> invItemSaveData))
                {
                    foreach (Handle<Inventory> invState in inventoryDBRO.GetInventoryStates( clientEntHandle ))
                    {
                        EntityHandle itemEntity = inventoryDBRO.GetItemEntityHandle(clientEntHandle, invState, true);
                    
                        // Every slot gets all four wrappers. The three that do not match the
                        // item's type fall back to empty instances through ??, so no wrapper field
                        // is null. Example: an equipment slot gets a one-element EquipmentWrapper
                        // plus empty PlainItem, QuestRewardLootPack and PlayerRecordLootPack
                        // wrappers.
                        InventoryItem invItem = new InventoryItem()
                        {
                            location = inventoryDBRO.GetInventoryLocation(clientEntHandle, invState),
                            stackCount = inventoryDBRO.GetStackCount(clientEntHandle, invState, true),
                        
                            equipmentWrapper = DecomposeInventoryEquipment(clientEntHandle, itemEntity, worldStateRo) ?? new EquipmentWrapper(),
                            plainItemWrapper = DecomposeInventoryPlainItem(clientEntHandle, itemEntity, worldStateRo) ?? new PlainItemWrapper(),
                            questRewardLootPackWrapper = DecomposeInventoryQuestRewardLootPack(clientEntHandle, itemEntity, worldStateRo) ?? new QuestRewardLootPackWrapper(),
                            playerRecordLootPackWrapper = DecomposeInventoryPlayerRecordLootPack(clientEntHandle, itemEntity, worldStateRo) ?? new PlayerRecordLootPackWrapper(),
                        };
                    
                        invItemSaveData.Add(invItem);
                    }
                    
                    using (GenericPools.GetList(out List<string> defaultSlotCosmeticGuids))
                    {
                        CosmeticsHelper.CollectDefaultCosmeticsGuids(assetLibrary, defaultSlotCosmeticGuids);
                        
                        using (GenericPools.GetDictionary(out Dictionary<CharacterClassType, List<CosmeticItem>> cosmeticItemsPerClassDict))
                        {
                            // Every class gets an empty list first, so the flag loop below can
                            // index the dictionary without a missing-key exception.
                            CharacterClassTypeHelper.AllCharacterClasses.ForEach(x => cosmeticItemsPerClassDict.Add(x, new List<CosmeticItem>()));
                            
                            using (GenericPools.GetList(out List<CosmeticItem> cosmeticItemSaveData))
                            {
                                foreach (CosmeticState cosmeticRO in inventoryDBRO.GetCosmeticStates(clientEntHandle))
                                {
                                    if (cosmeticRO.IsAttachedToAnyClass())
                                    {
                                        if( !CosmeticSlotTypeHelper.DoesRequireDefaultAttached(cosmeticRO.GetCosmeticSlot()) ||
                                            !defaultSlotCosmeticGuids.Contains(cosmeticRO.GetCosmeticGuid()) )
                                        {
                                            // attachedSlot follows the same rule as the hash: the
                                            // cosmetic's own slot when the slot is saved per
                                            // class, otherwise its raw attached slot. The
                                            // assertion reports a result of None.
                                            var cosmeticItem = new CosmeticItem()
                                            {
                                                cosmeticGuid = cosmeticRO.GetCosmeticGuid(),
                                                attachedSlot = CosmeticSlotTypeHelper.IsSavedPerClass(cosmeticRO.GetCosmeticSlot())
                                                ? cosmeticRO.GetCosmeticSlot()
                                                : cosmeticRO.GetAttachedSlotRaw(),
                                            };
                                            Log.Assert(LogGroups.Gameplay, cosmeticItem.attachedSlot != CosmeticSlotType.None,
                                                "", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:498);
                            
                                            if (CosmeticSlotTypeHelper.IsSavedPerClass(cosmeticRO.GetCosmeticSlot()))
                                            {
                                                // Every class whose flag bit is set receives the
                                                // same CosmeticItem instance. Example: flags with
                                                // the bits of two classes set put the item into both
                                                // of those lists; flags of 0 put it into none, and
                                                // it is then not saved at all.
                                                ushort attachedForClassesFlags = cosmeticRO.GetAttachedForClassesRaw();
                                                foreach (CharacterClassType characterClassType in CharacterClassTypeHelper.AllCharacterClasses)
                                                {
                                                    if ((CharacterClassTypeHelper.ToFlag(characterClassType) & attachedForClassesFlags) != 0)
                                                    {
                                                        cosmeticItemsPerClassDict[characterClassType].Add(cosmeticItem);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Cosmetics in slots that are not saved per class go
                                                // to the single shared list.
                                                cosmeticItemSaveData.Add(cosmeticItem);
                                            }
                                        }
                                    }
                                }
                                
                                using (GenericPools.GetList(out List<ClassCosmeticItems> cosmeticClassItemSaveData))
                                {
                                    // Classes without cosmetics are left out, so the per-class
                                    // array has entries only for classes that own at least one
                                    // cosmetic.
                                    foreach (var cosmeticsPerClass in cosmeticItemsPerClassDict) {
                                        if( cosmeticsPerClass.Value.Count > 0 ) {
                                            cosmeticClassItemSaveData.Add(new ClassCosmeticItems()
                                            {
                                                characterClassType = cosmeticsPerClass.Key,
                                                cosmeticItems = cosmeticsPerClass.Value.ToArray()
                                            });
                                        }
                                    }
                                    
                                    using (GenericPools.GetList(out List<TrinketItem> trinketSaveData))
                                    {
                                        // log replay will be bad if player changes their class
                                        if (worldStateRo.GetCharacterClassDBRo().TryGetCharacterClassDataId(clientEntHandle, out string characterClassId, true) &&
                                            inventoryDBRO.TryGetUnlockedTrinketStates(clientEntHandle, out IReadOnlyList<TrinketState.IReadonly> unlockedTrinkets))
                                        {
                                            foreach (TrinketState.IReadonly trinketState in unlockedTrinkets) {
                                                trinketSaveData.Add(new TrinketItem()
                                                {
                                                    trinketGuid = trinketState.GetTrinketGuid(),
                                                    equippedClasses = trinketState.GetEquippedClassGuidsArray()
                                                });
                                            }
                                        }
                                
                                        using (GenericPools.GetList(out List<string> favoriteTrinketSaveData))
                                        {
                                            if (inventoryDBRO.TryGetFavoriteTrinketDataIds(clientEntHandle, out IReadOnlyList<string> favoriteTrinkets))
                                            {
                                                // Favourite ids are copied into the pooled list. If
                                                // the lookup fails, the list stays empty and the
                                                // payload gets an empty array.
                                                favoriteTrinketSaveData.AddRange(favoriteTrinkets);
                                            }

                                            using (GenericPools.GetList(out List<TrinketItem> currentTrinketSaveData))
                                            {
                                                // fTrinketsInUse records whether the restoration
                                                // lookup succeeded, which an empty
                                                // currentTrinketSaveData array cannot show on its
                                                // own. It matches the 1 or 0 that the hash adds.
                                                bool fTrinketsInUse = false;
                                                if (inventoryDBRO.TryGetCurrentTrinketsForDailyChallengeRestoration(clientEntHandle, out IReadOnlyList<TrinketState.IReadonly> currentTrinkets, true)) {
                                                    foreach (TrinketState.IReadonly trinketState in currentTrinkets) {
                                                        // log replay will be bad if player changes their class
                                                        currentTrinketSaveData.Add(new TrinketItem()
                                                        {
                                                            trinketGuid = trinketState.GetTrinketGuid(),
                                                            equippedClasses = trinketState.GetEquippedClassGuidsArray()
                                                        });
                                                    }
                                                    fTrinketsInUse = true;
                                                }

                                                // The body tint and hair tints are stored as
                                                // FixColor3Raw values built from the raw channel
                                                // values. Each stays null when its lookup fails,
                                                // which corresponds to the placeholder 0 in the
                                                // hash.
                                                FixColor3Raw characterBodyTint = null;
                                                if (inventoryDBRO.TryGetCharacterBodyTint(clientEntHandle, out FixColor3 bodyTint))
                                                {
                                                    // log replay will be bad if data ever changes here
                                                    characterBodyTint = new FixColor3Raw(bodyTint.R.Raw, bodyTint.G.Raw, bodyTint.B.Raw);
                                                }

                                                FixColor3Raw[] characterHairTints = null;
                                                if (inventoryDBRO.TryGetCharacterHairTints(clientEntHandle, out IReadOnlyList<FixColor3> hairTints))
                                                {
                                                    // log replay will be bad if data ever changes here
                                                    int i = 0;
                                                    // The array is sized from hairTints.Count and filled
                                                    // through a running index in the same order as the
                                                    // list.
                                                    characterHairTints = new FixColor3Raw[hairTints.Count];
                                                    foreach (FixColor3 hairTint in hairTints)
                                                    {
                                                        characterHairTints[i++] = new FixColor3Raw(hairTint.R.Raw, hairTint.G.Raw, hairTint.B.Raw);
                                                    }
                                                }

                                                CharacterFaceDecalRaw[] characterFaceDecals = null;
                                                using (GenericPools.GetList(out List<CharacterFaceDecalRaw> faceDecalSaveData))
                                                {
                                                    if (inventoryDBRO.TryGetCharacterFaceDecals(clientEntHandle, out IReadOnlyList<CharacterFaceDecalPlacement> faceDecals))
                                                    {
                                                        // log replay will be bad if data ever changes here
                                                        foreach (CharacterFaceDecalPlacement faceDecalPlacement in faceDecals)
                                                        {
                                                            _ = faceDecalPlacement.NormalizedPosition;
                                                            _ = faceDecalPlacement.NormalizedScale;
                                                            faceDecalSaveData.Add(faceDecalPlacement.ToCharacterFaceDecalRaw());
                                                        }
                                                    }
                                                    // An empty decal list, whether found empty or not
                                                    // found, is saved as null rather than as an empty
                                                    // array.
                                                    characterFaceDecals = faceDecalSaveData.Count > 0
                                                        ? faceDecalSaveData.ToArray()
                                                        : null;

                                                    // log replay will be bad if player obtains more gold
                                                    long savedGoldAmt = inventoryDBRO.GetCurrencyAmount(clientEntHandle, CurrencyType.Gold);
                                                    long savedTrinketAmt = inventoryDBRO.GetCurrencyAmount(clientEntHandle, CurrencyType.Trinket);
                                                    
                                                    // log replay will be bad if player resets their appearance
                                                    ResetCharacterAppearanceWrapper resetCharacterAppearancePayment = inventoryDBRO.GetResetCharacterAppearance(clientEntHandle);

                                                    // This builder always passes false for forcing the
                                                    // inventory to the proxy client.
                                                    bool forceInventoryToProxyClient = false;
                                                    
                                                    saveData = new InventoryWrapper(3,
                                                        invItemSaveData.ToArray(), cosmeticItemSaveData.ToArray(),
                                                        cosmeticClassItemSaveData.ToArray(),
                                                        trinketSaveData.ToArray(), favoriteTrinketSaveData.ToArray(), currentTrinketSaveData.ToArray(), 
                                                        fTrinketsInUse,
                                                        characterBodyTint,
                                                        characterHairTints,
                                                        characterFaceDecals, savedGoldAmt, savedTrinketAmt,
                                                        forceInventoryToProxyClient,
                                                        resetCharacterAppearancePayment);
                                                }
                                            }
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }


                    // Returned whenever the InventoryDB record exists, even if every section was
                    // empty.
                    return true;
                }
            }
        }

        /// <summary>
        /// Hashes one equipment item as data id, item level, rolls and dynamic stats. It returns 0
        /// for an invalid handle or a non-equipment entity, which lets the inventory hash call all
        /// four item helpers for every slot.
        /// </summary>
        private static int GetInventoryEquipmentSaveHash(EntityHandle clientHandle, EntityHandle equipmentEntHandle, WorldState.IReadonly worldStateRo)
        {
            if( equipmentEntHandle.IsInvalid )
            {
                return 0;
            }

            if (worldStateRo.GetEntityDBRo().GetEntityType( equipmentEntHandle, true) != EntityType.Equipment)
            {
                return 0;
            }

            VerifyHash hash = new VerifyHash(null, null);
            EquipmentDB.IReadonly equipmentDbRo = worldStateRo.GetEquipmentDBRo();
            
            hash.Advance(equipmentDbRo.GetEquipmentDataId(equipmentEntHandle));
            hash.Advance(equipmentDbRo.GetItemLevel(equipmentEntHandle));
            
            // there is not a lot of data sent in the save, so just checking this ehash will be good enough
            hash.Advance(equipmentDbRo.GetEquipmentRolls(equipmentEntHandle));
            hash.Advance(equipmentDbRo.GetEquipmentDynamicStats(equipmentEntHandle));
            
            return hash.hash;
        }
        
        /// <summary>
        /// Builds the matching one-element EquipmentWrapper, or returns null in the same two cases
        /// where the hash returns 0. Rolls and dynamic stats are read through the Copy* calls, each
        /// given a newly created object.
        /// </summary>
        private static EquipmentWrapper DecomposeInventoryEquipment(EntityHandle clientHandle, EntityHandle equipmentEntHandle, WorldState.IReadonly worldStateRo)
        {   
            if( equipmentEntHandle.IsInvalid )
            {
                return null;
            }

            if (worldStateRo.GetEntityDBRo().GetEntityType( equipmentEntHandle, true) != EntityType.Equipment)
            {
                return null;
            }
            
            EquipmentDB.IReadonly equipmentDbRo = worldStateRo.GetEquipmentDBRo();
            string equipmentDataGuid = equipmentDbRo.GetEquipmentDataId(equipmentEntHandle);
            int itemLevel = equipmentDbRo.GetItemLevel(equipmentEntHandle);
            EquipmentRolls equipmentRolls = equipmentDbRo.CopyEquipmentRolls(equipmentEntHandle, new EquipmentRolls() );
            EquipmentDynamicStats equipmentDynamicStats = equipmentDbRo.CopyEquipmentDynamicStats(equipmentEntHandle, new EquipmentDynamicStats() );

            Equipment equipment = new Equipment( equipmentDataGuid, itemLevel, equipmentRolls, equipmentDynamicStats );
            
            return new EquipmentWrapper()
            {
                equipments = new [] { equipment, },
            };
        }
        
        /// <summary>
        /// A plain item adds only its data id. The helper returns 0 when the handle is invalid or
        /// the entity is not a PlainItem.
        /// </summary>
        private static int GetInventoryPlainItemSaveHash(EntityHandle clientHandle, EntityHandle itemEntHandle, WorldState.IReadonly worldStateRo)
        {
            if( itemEntHandle.IsInvalid )
            {
                return 0;
            }

            if (worldStateRo.GetEntityDBRo().GetEntityType( itemEntHandle, true) != EntityType.PlainItem)
            {
                return 0;
            }
            
            VerifyHash hash = new VerifyHash(null, null);
            hash.Advance(worldStateRo.GetPlainItemDBRo().GetItemDataId(itemEntHandle, true));
            return hash.hash;
        }
        
        /// <summary>
        /// Builds a one-element PlainItemWrapper holding the data id, or returns null under the
        /// same conditions where the hash returns 0.
        /// </summary>
        private static PlainItemWrapper DecomposeInventoryPlainItem(EntityHandle clientHandle, EntityHandle itemEntHandle, WorldState.IReadonly worldStateRo)
        {
            if( itemEntHandle.IsInvalid )
            {
                return null;
            }

            if (worldStateRo.GetEntityDBRo().GetEntityType( itemEntHandle, true) != EntityType.PlainItem)
            {
                return null;
            }
            
            PlainItem plainItem = new PlainItem( worldStateRo.GetPlainItemDBRo().GetItemDataId(itemEntHandle, true) );
            
            return new PlainItemWrapper()
            {
                items = new [] { plainItem, },
            };
        }
        
        /// <summary>
        /// A quest reward loot pack adds its data id and then its loot level, so a change in level
        /// alone changes the inventory hash.
        /// </summary>
        private static int GetInventoryQuestRewardLootPackSaveHash(EntityHandle clientHandle, EntityHandle itemEntHandle, WorldState.IReadonly worldStateRo)
        {
            if( itemEntHandle.IsInvalid )
            {
                return 0;
            }

            if (worldStateRo.GetEntityDBRo().GetEntityType( itemEntHandle, true) != EntityType.QuestRewardLootPack)
            {
                return 0;
            }
            
            VerifyHash hash = new VerifyHash(null, null);
            QuestRewardLootPackDB.IReadonly questRewardLootPackDBRO = worldStateRo.GetQuestRewardLootPackDBRo();
            hash.Advance(questRewardLootPackDBRO.GetItemDataId(itemEntHandle, true));
            hash.Advance(questRewardLootPackDBRO.GetItemLootLevel(itemEntHandle, true));

            return hash.hash;
        }
        
        /// <summary>
        /// Builds a one-element wrapper with the same two values the hash uses, or returns null for
        /// an invalid handle or a different entity type.
        /// </summary>
        private static QuestRewardLootPackWrapper DecomposeInventoryQuestRewardLootPack(EntityHandle clientHandle, EntityHandle itemEntHandle, WorldState.IReadonly worldStateRo)
        {
            if( itemEntHandle.IsInvalid )
            {
                return null;
            }

            if (worldStateRo.GetEntityDBRo().GetEntityType( itemEntHandle, true) != EntityType.QuestRewardLootPack)
            {
                return null;
            }
            
            QuestRewardLootPackDB.IReadonly questRewardLootPackDBRO = worldStateRo.GetQuestRewardLootPackDBRo();
            string questRewardLootPackDataGuid = questRewardLootPackDBRO.GetItemDataId(itemEntHandle, true);
            int questRewardLootPackLootLevel = questRewardLootPackDBRO.GetItemLootLevel(itemEntHandle, true);

            QuestRewardLootPack questRewardLootPack = new QuestRewardLootPack( questRewardLootPackDataGuid, questRewardLootPackLootLevel );
            
            return new QuestRewardLootPackWrapper()
            {
                lootPacks = new [] { questRewardLootPack, },
            };
        }
        
        /// <summary>
        /// A player record loot pack adds only its data id, and 0 is returned for any other entity
        /// type.
        /// </summary>
        private static int GetInventoryPlayerRecordLootPackSaveHash(EntityHandle clientHandle, EntityHandle itemEntHandle, WorldState.IReadonly worldStateRo)
        {
            if( itemEntHandle.IsInvalid )
            {
                return 0;
            }

            if (worldStateRo.GetEntityDBRo().GetEntityType( itemEntHandle, true) != EntityType.PlayerRecordLootPack)
            {
                return 0;
            }
            
            VerifyHash hash = new VerifyHash(null, null);
            PlayerRecordLootPackDB.IReadonly PlayerRecordLootPackDBRO = worldStateRo.GetPlayerRecordLootPackDBRo();
            hash.Advance(PlayerRecordLootPackDBRO.GetItemDataId(itemEntHandle, true));

            return hash.hash;
        }
        
        /// <summary>
        /// Builds a one-element wrapper holding the data id, or returns null under the same
        /// conditions where the hash returns 0.
        /// </summary>
        private static PlayerRecordLootPackWrapper DecomposeInventoryPlayerRecordLootPack(EntityHandle clientHandle, EntityHandle itemEntHandle, WorldState.IReadonly worldStateRo)
        {
            if( itemEntHandle.IsInvalid )
            {
                return null;
            }

            if (worldStateRo.GetEntityDBRo().GetEntityType( itemEntHandle, true) != EntityType.PlayerRecordLootPack)
            {
                return null;
            }
            
            PlayerRecordLootPackDB.IReadonly PlayerRecordLootPackDBRO = worldStateRo.GetPlayerRecordLootPackDBRo();
            string PlayerRecordLootPackDataGuid = PlayerRecordLootPackDBRO.GetItemDataId(itemEntHandle, true);

            PlayerRecordLootPack playerRecordLootPack = new PlayerRecordLootPack( PlayerRecordLootPackDataGuid );
            
            return new PlayerRecordLootPackWrapper()
            {
                lootPacks = new [] { playerRecordLootPack, },
            };
        }

        #endregion

        #region Stats
        
        /// <summary>
        /// Character stats are every core stat except the player-level ones.
        /// TryGetPlayerStatsSaveHash takes exactly the rest, so each core stat belongs to one of
        /// the two components. Each kept stat adds its guid and then its value, in the order
        /// GetCoreStatEntries fills the list. The method returns false when UnitCombatDB has no
        /// unit state for the entity.
        /// </summary>
        public static bool TryGetCharacterStatsSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);
            
            if (!worldStateRo.GetUnitCombatDBRo().TryGetUnitStateRo(clientEntHandle, out var unitRO))
            {
                return false;
            }
            
            using (GenericPools.GetList( out List<StatEntryState.IReadonly> coreStatEntriesRO))
            {
                unitRO.StatsRo.GetCoreStatEntries(coreStatEntriesRO);

                foreach (var statEntryRo in coreStatEntriesRO)
                {
                    if (!StatDataGuids.IsPlayerLevelStat(statEntryRo.StatDataGuid))
                    {
                        // log replay will be bad if players change their character level
                        saveHash.Advance(statEntryRo.StatDataGuid);
                        saveHash.Advance(statEntryRo.StatValue);
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Builds a StatsWrapper from the same filtered stats. If every core stat is a player-level
        /// stat, the array is empty. When the unit is missing, it returns false without logging,
        /// whereas the player stats builder logs.
        /// </summary>
        public static bool TryCreateCharacterStatsSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out StatsWrapper saveData)
        {
            saveData = null;

            if (!worldStateRo.GetUnitCombatDBRo().TryGetUnitStateRo(clientEntHandle, out var unitRO)) {
                saveData = null;
                return false;
            }

            using (GenericPools.GetList( out List<StatEntryState.IReadonly> coreStatEntriesRO))
            {
                unitRO.StatsRo.GetCoreStatEntries(coreStatEntriesRO);

                using (GenericPools.GetList(out List<Stat> saveStats))
                {
                    foreach (var statEntryRo in coreStatEntriesRO)
                    {
                        // log replay will be bad if players change their character level
                        if (!StatDataGuids.IsPlayerLevelStat(statEntryRo.StatDataGuid))
                        {
                            saveStats.Add(new Stat()
                            {
                                statDataGuid = statEntryRo.StatDataGuid,
                                value = statEntryRo.StatValue,
                            });
                        }
                    }

                    saveData = new StatsWrapper(3, saveStats.ToArray());
                    return true;
                }
            }
        }

        /// <summary>
        /// Hashes only the player-level core stats, the complement of the character stats hash,
        /// using the same guid-then-value order.
        /// </summary>
        public static bool TryGetPlayerStatsSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);
            
            if (!worldStateRo.GetUnitCombatDBRo().TryGetUnitStateRo(clientEntHandle, out var unitRO))
            {
                return false;
            }
            
            using (GenericPools.GetList( out List<StatEntryState.IReadonly> coreStatEntriesRO))
            {
                unitRO.StatsRo.GetCoreStatEntries(coreStatEntriesRO);

                foreach (var statEntryRo in coreStatEntriesRO)
                {
                    if (StatDataGuids.IsPlayerLevelStat(statEntryRo.StatDataGuid))
                    {
                        // log replay will be bad if players change their character level
                        saveHash.Advance(statEntryRo.StatDataGuid);
                        saveHash.Advance(statEntryRo.StatValue);
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Builds the player StatsWrapper from the player-level stats only. A missing unit state is
        /// logged and returns false.
        /// </summary>
        public static bool TryCreatePlayerStatsSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out StatsWrapper saveData)
        {
            saveData = null;
            
            if (!worldStateRo.GetUnitCombatDBRo().TryGetUnitStateRo(clientEntHandle, out var unitRO))
            {
                Log.Error( LogGroups.Save, $"Cannot find client {clientEntHandle} in {"UnitCombatDB"}. Cannot save!", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:864 );
                return false;
            }
            
            using (GenericPools.GetList( out List<StatEntryState.IReadonly> coreStatEntriesRO))
            {
                unitRO.StatsRo.GetCoreStatEntries(coreStatEntriesRO);

                using (GenericPools.GetList(out List<Stat> saveStats))
                {
                    foreach (var statEntryRo in coreStatEntriesRO)
                    {
                        // log replay will be bad if players change their character level
                        if (StatDataGuids.IsPlayerLevelStat(statEntryRo.StatDataGuid))
                        {
                            saveStats.Add(new Stat()
                            {
                                statDataGuid = statEntryRo.StatDataGuid,
                                value = statEntryRo.StatValue,
                            });
                        }
                    }

                    saveData = new StatsWrapper(3, saveStats.ToArray());
                    return true;
                }
            }
        }

        #endregion

        #region Boosted XP
        
        /// <summary>
        /// Requires the entity in UnitCombatDB. A failed BoostedXpDB lookup leaves its default: 0
        /// earned, -1 for the last award day, 0 deduction and 0 start time. A player with no
        /// boosted XP records therefore still hashes four fixed values and returns true.
        /// </summary>
        public static bool TryGetPlayerBoostedXpSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);

            UnitCombatDB.IReadonly unitCombatDBRO = worldStateRo.GetUnitCombatDBRo();
            BoostedXpDB.IReadonly boostedXpDBRO = worldStateRo.GetBoostedXpDBRo();
            if (!unitCombatDBRO.GetHasEntity(clientEntHandle)) {
                return false;
            }
            
            // log replay will be bad if players change their character level
            int BoostedXpEarned = 0;
            int LastAwardDay = -1;
            int IncompleteDayDeduction = 0;
            long StartTimeSeconds = 0;
            if (boostedXpDBRO.TryGetBoostedXpEarned(clientEntHandle, out int boostedXpEarned)) {
                BoostedXpEarned = boostedXpEarned;
            }
            if (boostedXpDBRO.TryGetBoostedXpLastAwardDayAndPartialDayDeduction(clientEntHandle, out int lastAwardDay, out int incompleteDayDeduction )) {
                LastAwardDay = lastAwardDay;
                IncompleteDayDeduction = incompleteDayDeduction;
            }
            if (boostedXpDBRO.TryGetStartTimeSecondsForLastDailyChallengeXpBoost(clientEntHandle, out long StartTimeSecs)) {
                StartTimeSeconds = StartTimeSecs;
            }
            
            saveHash.Advance(BoostedXpEarned);
            saveHash.Advance(LastAwardDay);
            saveHash.Advance(IncompleteDayDeduction);
            saveHash.Advance(StartTimeSeconds);
            
            return true;
        }
        
        /// <summary>
        /// Uses the same defaults as the hash, so a missing record gives the same values in the
        /// payload as in the hash.
        /// </summary>
        public static bool TryCreatePlayerBoostedXpSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out BoostedXpWrapper boostedXp)
        {
            boostedXp = null;
            
            UnitCombatDB.IReadonly unitCombatDBRO = worldStateRo.GetUnitCombatDBRo();
            BoostedXpDB.IReadonly boostedXpDBRO = worldStateRo.GetBoostedXpDBRo();
            if (!unitCombatDBRO.GetHasEntity(clientEntHandle)) {
                return false;
            }
            
            int BoostedXpEarned = 0;
            int LastAwardDay = -1;
            int IncompleteDayDeduction = 0;
            long StartTimeSeconds = 0;
            if (boostedXpDBRO.TryGetBoostedXpEarned(clientEntHandle, out int boostedXpEarned)) {
                BoostedXpEarned = boostedXpEarned;
            }
            if (boostedXpDBRO.TryGetBoostedXpLastAwardDayAndPartialDayDeduction(clientEntHandle, out int lastAwardDay, out int incompleteDayDeduction )) {
                LastAwardDay = lastAwardDay;
                IncompleteDayDeduction = incompleteDayDeduction;
            }
            if (boostedXpDBRO.TryGetStartTimeSecondsForLastDailyChallengeXpBoost(clientEntHandle, out long StartTimeSecs)) {
                StartTimeSeconds = StartTimeSecs;
            }

            boostedXp = new BoostedXpWrapper(3, BoostedXpEarned, LastAwardDay, IncompleteDayDeduction, StartTimeSeconds);
            return true;
        }
        
        #endregion

        #region Cosmetic Vault
        
        /// <summary>
        /// Needs the entity in both UnitCombatDB and CosmeticVaultDB. It hashes the day the vault
        /// was last seen and the guardians fought since then, then the day and vault count of each
        /// history entry in list order.
        /// </summary>
        public static bool TryGetCosmeticVaultSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);

            if (!worldStateRo.GetUnitCombatDBRo().GetHasEntity(clientEntHandle))
            {
                return false;
            }
            
            var cosmeticVaultRO = worldStateRo.GetCosmeticVaultDBRo();
            if (!cosmeticVaultRO.GetHasEntity(clientEntHandle))
            {
                return false;
            }
            
            saveHash.Advance(cosmeticVaultRO.GetDayLastVaultSeen(clientEntHandle));
            // log replay will be bad if the player defeats a different number of guardians
            saveHash.Advance(cosmeticVaultRO.GetGuardiansFoughtSinceLastVaultSeen(clientEntHandle));
            
            foreach (CosmeticVaultHistoryEntry.IReadonly entry in cosmeticVaultRO.GetVaultHistory(clientEntHandle)) {
                saveHash.Advance(entry.GetDayOfYear());
                saveHash.Advance(entry.GetNumVaultsSeen());
            }
            
            return true;
        }

        /// <summary>
        /// Performs the same two presence checks as the hash, without logging. Each history entry
        /// is copied into an array sized to the history count, so an empty history gives an empty
        /// array.
        /// </summary>
        public static bool TryCreateCosmeticVaultSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out CosmeticVaultWrapper cosmeticVault)
        {
            cosmeticVault = null;

            if (!worldStateRo.GetUnitCombatDBRo().GetHasEntity(clientEntHandle))
            {
                return false;
            }
            
            var cosmeticVaultRO = worldStateRo.GetCosmeticVaultDBRo();
            if (!cosmeticVaultRO.GetHasEntity(clientEntHandle))
            {
                return false;
            }
            
            int dayLastVaultSeen = cosmeticVaultRO.GetDayLastVaultSeen(clientEntHandle);
            int numGuardiansFought = cosmeticVaultRO.GetGuardiansFoughtSinceLastVaultSeen(clientEntHandle);
            IReadOnlyList<CosmeticVaultHistoryEntry.IReadonly> vaultHistoryEntries = cosmeticVaultRO.GetVaultHistory(clientEntHandle);
            
            CosmeticVaultHistoryEntryWrapper[] vaultHistoryEntriesWrapper = new CosmeticVaultHistoryEntryWrapper[vaultHistoryEntries.Count];
            for( int i = 0; i < vaultHistoryEntriesWrapper.Length; ++i )
            {
                vaultHistoryEntriesWrapper[i] = new CosmeticVaultHistoryEntryWrapper(vaultHistoryEntries[i].GetDayOfYear(), vaultHistoryEntries[i].GetNumVaultsSeen());
            }

            cosmeticVault = new CosmeticVaultWrapper(3, dayLastVaultSeen, numGuardiansFought, vaultHistoryEntriesWrapper);
            return true;
        }

        #endregion
        
        #region Player Loot

        /// <summary>
        /// Adds each first-time loot id in list order. An empty list leaves the hash at its initial
        /// value and still returns true.
        /// </summary>
        public static bool TryGetCharacterFirstTimeLootSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);
            
            var unitCombatDBRO = worldStateRo.GetUnitCombatDBRo(); 
            if (!unitCombatDBRO.GetHasEntity(clientEntHandle))
            {
                return false;
            }

            var firstTimeLootRo = unitCombatDBRO.GetFirstTimeLootsRo(clientEntHandle);
            int firstTimeLootCount = firstTimeLootRo.Count;
            for (int i = 0; i < firstTimeLootCount; ++i)
            {
                saveHash.Advance(firstTimeLootRo[i]);
            }

            return true;
        }

        /// <summary>
        /// Copies each first-time loot id into a Loot array of the same length and order. A missing
        /// unit is logged and returns false.
        /// </summary>
        public static bool TryCreateCharacterFirstTimeLootSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out LootWrapper saveData)
        {
            saveData = null; 
            
            var unitCombatDBRO = worldStateRo.GetUnitCombatDBRo(); 
            if (!unitCombatDBRO.GetHasEntity(clientEntHandle))
            {
                Log.Error( LogGroups.Save, $"Cannot find client {clientEntHandle} in {"UnitCombatDB"}. Cannot save!", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:1091 );
                return false;
            }

            var firstTimeLootRo = unitCombatDBRO.GetFirstTimeLootsRo(clientEntHandle); 
            
            Loot[] lootSaveData = new Loot[firstTimeLootRo.Count];
            for (int i = 0; i < firstTimeLootRo.Count; ++i)
            {
                lootSaveData[i] = new Loot()
                {
                    lootId = firstTimeLootRo[i],   
                };
            }

            saveData = new LootWrapper(3, lootSaveData);

            return true;
        }

        #endregion

        #region Character Records

        /// <summary>
        /// Hashes character-scoped record variable sets whose SetId is positive, each as id, data
        /// type and then the set itself. Dialogue event data, the intro run flag and the patch
        /// version follow. The manifest is loaded before the entity check, so it is fetched even
        /// when the method returns false.
        /// </summary>
        public static bool TryGetCharacterRecordSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);
            
            PlayerRecordDBV2.IReadonly playerRecordDbRO = worldStateRo.GetPlayerRecordDBRo();
            PlayerRecordManifestData playerRecordManifestData = assetLibrary.GetOrLoadGlobalGameData().GetPlayerRecordManifestData(); 
            if (!playerRecordDbRO.GetHasEntity(clientEntHandle))
            {
                return false;
            }
            
            using UsingGenericPoolObject<List<IPlayerRecordVariableSet>> _ = GenericPools.GetList<IPlayerRecordVariableSet>(out var tempVariableSetList);

            playerRecordDbRO.GetAllVariableSets(clientEntHandle, tempVariableSetList);

            //  log replay will be bad if player record sets get changed
            foreach (var variableSet in tempVariableSetList)
            {
                // Scope comes from the manifest and splits the sets between this component and
                // PlayerRecord_Player. A SetId of 0 or below is skipped here and dropped with a
                // log by the builder.
                if (variableSet.SetId > 0 && playerRecordManifestData.ScopeForSet(variableSet.SetId) == PlayerRecordVariableScope.Character)
                {
                    saveHash.Advance((int)variableSet.SetId);
                    saveHash.Advance((int)variableSet.DataType);
                    saveHash.Advance(variableSet);
                }
            }
            
            // log replay will be bad if dialogue events are xref'd with number of runs done incorrectly
            saveHash.Advance(playerRecordDbRO.GetRunsCompletedWhenDialogueEventsWereSaved(clientEntHandle));
            saveHash.AdvanceList(playerRecordDbRO.GetSavedHubRolledDialogueEventGuids(clientEntHandle));
            
            // log replay will be bad if player reads different logbooks (variable sets don't contain read status)
            saveHash.Advance(playerRecordDbRO.GetIntroRunCompleted(clientEntHandle));

            int patchVersion = playerRecordDbRO.GetPatchVersion(clientEntHandle);
            saveHash.Advance(patchVersion);
            
            return true;
        }

        /// <summary>
        /// Builds the character RecordsWrapper. It keeps the same sets that the hash keeps, encoded
        /// through ToBase64, and adds the dialogue events, the intro run flag and the patch
        /// version.
        /// </summary>
        public static bool TryCreateCharacterRecordSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out RecordsWrapper saveData)
        {
            saveData = null;
            
            PlayerRecordDBV2.IReadonly playerRecordDbRO = worldStateRo.GetPlayerRecordDBRo();
            PlayerRecordManifestData playerRecordManifestData = assetLibrary.GetOrLoadGlobalGameData().GetPlayerRecordManifestData(); 
            if (!playerRecordDbRO.GetHasEntity(clientEntHandle))
            {
                Log.Error( LogGroups.Save, $"Cannot find client {clientEntHandle} in {"PlayerRecordDBV2"}. Cannot save!", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:1168 );
                return false;
            }

            using UsingGenericPoolObject<List<IPlayerRecordVariableSet>> _ = GenericPools.GetList<IPlayerRecordVariableSet>(out var tempVariableSetList);

            playerRecordDbRO.GetAllVariableSets(clientEntHandle, tempVariableSetList);
            
            List<RecordVariableSet> characterVariableSetList = new List<RecordVariableSet>();

            foreach (var variableSet in tempVariableSetList)
            {
                // An invalid set id is logged and left out of the payload, so it is never saved.
                // The hash skips these sets as well.
                if (variableSet.SetId <= 0)
                {
                    Log.Error( LogGroups.Gameplay, $"Attempting to save a player record variable set with ID {variableSet.SetId}. This shouldn't happen, throwing away that data", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:1180 );
                }
                else if (playerRecordManifestData.ScopeForSet(variableSet.SetId) == PlayerRecordVariableScope.Character)
                {
                    // log replay will be bad if player record sets get changed
                    var recordVariableSet = new RecordVariableSet
                    {
                        setId = variableSet.SetId,
                        setDataType = variableSet.DataType,
                        base64EncodedData = variableSet.ToBase64(),
                    };
                    characterVariableSetList.Add(recordVariableSet);
                }
            }
            
            // log replay will be bad if dialogue events are xref'd with number of runs done incorrectly
            RolledDialogueEvents rolledDialogueEvents = new RolledDialogueEvents
            {
                runsCompletedWhenEventsWereSaved = playerRecordDbRO.GetRunsCompletedWhenDialogueEventsWereSaved(clientEntHandle),
            };
            // The guids are written into rolledDialogueEvents.rolledEventGuids, the collection
            // that belongs to the object created just above.
            playerRecordDbRO.GetSavedHubRolledDialogueEventGuids(clientEntHandle, rolledDialogueEvents.rolledEventGuids);
            
            // log replay will be bad if player reads different logbooks (variable sets don't contain read status)
            bool fIntroRunCompleted = playerRecordDbRO.GetIntroRunCompleted(clientEntHandle);

            int patchVersion = playerRecordDbRO.GetPatchVersion(clientEntHandle);
            
            // The sets are copied to a new array; the list itself is not pooled.
            saveData = new RecordsWrapper(3, patchVersion, characterVariableSetList.ToArray(), rolledDialogueEvents, fIntroRunCompleted);

            return true;
        }
        #endregion

        #region Player Records

        /// <summary>
        /// The player-scoped counterpart of the character record hash. It filters sets the same way
        /// but keeps those with scope Player, then adds only the patch version, with no dialogue
        /// events or intro flag.
        /// </summary>
        public static bool TryGetPlayerRecordSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);
            
            PlayerRecordDBV2.IReadonly playerRecordDbRO = worldStateRo.GetPlayerRecordDBRo();
            PlayerRecordManifestData playerRecordManifestData = assetLibrary.GetOrLoadGlobalGameData().GetPlayerRecordManifestData(); 
            if (!playerRecordDbRO.GetHasEntity(clientEntHandle))
            {
                return false;
            }
            
            using UsingGenericPoolObject<List<IPlayerRecordVariableSet>> _ = GenericPools.GetList<IPlayerRecordVariableSet>(out var tempVariableSetList);

            playerRecordDbRO.GetAllVariableSets(clientEntHandle, tempVariableSetList);
            
            //  log replay will be bad if player record sets get changed
            foreach (var variableSet in tempVariableSetList)
            {
                if (variableSet.SetId > 0 && playerRecordManifestData.ScopeForSet(variableSet.SetId) == PlayerRecordVariableScope.Player)
                {
                    saveHash.Advance((int)variableSet.SetId);
                    saveHash.Advance((int)variableSet.DataType);
                    saveHash.Advance(variableSet);
                }
            }
            
            // don't save run review data, not sure how long before data would need to be wiped

            int patchVersion = playerRecordDbRO.GetPatchVersion(clientEntHandle);
            saveHash.Advance(patchVersion);

            return true;
        }

        /// <summary>
        /// Builds the player RecordsWrapper from the sets with scope Player, logging and dropping
        /// any set whose id is 0 or below, in the same way as the character builder.
        /// </summary>
        public static bool TryCreatePlayerRecordSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out RecordsWrapper saveData)
        {
            saveData = null;
            
            PlayerRecordDBV2.IReadonly playerRecordDbRO = worldStateRo.GetPlayerRecordDBRo();
            PlayerRecordManifestData playerRecordManifestData = assetLibrary.GetOrLoadGlobalGameData().GetPlayerRecordManifestData(); 
            if (!playerRecordDbRO.GetHasEntity(clientEntHandle))
            {
                Log.Error( LogGroups.Save, $"Cannot find client {clientEntHandle} in {"PlayerRecordDBV2"}. Cannot save!", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:1255 );
                return false;
            }

            using UsingGenericPoolObject<List<IPlayerRecordVariableSet>> _ = GenericPools.GetList<IPlayerRecordVariableSet>(out var tempVariableSetList);

            playerRecordDbRO.GetAllVariableSets(clientEntHandle, tempVariableSetList);
            
            List<RecordVariableSet> playerVariableSetList = new List<RecordVariableSet>();

            foreach (var variableSet in tempVariableSetList)
            {
                if (variableSet.SetId <= 0)
                {
                    Log.Error( LogGroups.Gameplay, $"Attempting to save a player record variable set with ID {variableSet.SetId}. This shouldn't happen, throwing away that data", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:1267 );
                }
                else if (playerRecordManifestData.ScopeForSet(variableSet.SetId) == PlayerRecordVariableScope.Player)
                {
                    // log replay will be bad if player record sets get changed
                    var recordVariableSet = new RecordVariableSet
                    {
                        setId = variableSet.SetId,
                        setDataType = variableSet.DataType,
                        base64EncodedData = variableSet.ToBase64(),
                    };
                    playerVariableSetList.Add(recordVariableSet);
                }
            }
            
            // don't save run review data, not sure how long before data would need to be wiped

            int patchVersion = playerRecordDbRO.GetPatchVersion(clientEntHandle);
            
            // The player payload passes null for dialogue events and false for the intro flag;
            // those values are kept only in the character record.
            saveData = new RecordsWrapper(3, patchVersion, playerVariableSetList.ToArray(), null, false);

            return true;
        }

        #endregion

        #region Quests
        
        /// <summary>
        /// Only active quests that resolve to QuestData in the asset library and also have a
        /// QuestState contribute. Each adds its sub-objective ids and progress, then its guid.
        /// Because the guid follows the progress, two quests with identical progress still hash
        /// differently.
        /// </summary>
        public static bool TryGetCharacterQuestsSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);
            
            QuestDB.IReadonly questDBRO = worldStateRo.GetQuestDBRo();
            if (!questDBRO.GetHasEntity(clientEntHandle))
            {
                return false;
            }

            using UsingGenericPoolObject<List<string>> _0 = GenericPools.GetList<string>(out var questStringList);
            questDBRO.GetActiveQuests(clientEntHandle, questStringList);

            // log replay will be bad if player progress different quests
            foreach( string questDataGuid in questStringList) {
                if( assetLibrary.TryGetData( questDataGuid, out QuestData questDataRO, true ) ) {
                    
                    QuestState questState = questDBRO.FindQuestState( clientEntHandle, questDataGuid );
                    if( questState != null ) {
                        foreach( var subObjective in questState.GetAllSubObjectiveProgress() ) {
                            saveHash.Advance(subObjective.GetId());
                            saveHash.Advance(subObjective.GetAbsoluteProgress());
                        }
                        saveHash.Advance(questDataGuid);
                    }
                }
            }
            
            // The day daily quests were last refreshed, the tracked and dirty quest lists, pending
            // rewards and the active-state change counter follow. A change in any one of them
            // alone triggers a quest save.
            saveHash.Advance(questDBRO.GetDailyQuestDayLastRefreshed(clientEntHandle));
            
            using UsingGenericPoolObject<List<string>> _2 = GenericPools.GetList<string>(out var trackedQuestsStringList);
            questDBRO.GetAllTrackedQuests(clientEntHandle, trackedQuestsStringList);
            saveHash.AdvanceList(trackedQuestsStringList);

            using UsingGenericPoolObject<List<string>> _ = GenericPools.GetList<string>(out var dirtyQuestsStringList);
            questDBRO.GetAllDirtyQuests(clientEntHandle, dirtyQuestsStringList);
            saveHash.AdvanceList(dirtyQuestsStringList);

            foreach (PendingQuestReward.IReadonly pendingReward in questDBRO.GetPendingQuestRewards(clientEntHandle))
            {
                saveHash.Advance(pendingReward);
            }

            var changeCounter = questDBRO.GetQuestActiveStateChangeCounter(clientEntHandle);
            saveHash.Advance(changeCounter);
            
            return true;
        }


        /// <summary>
        /// Builds the QuestsWrapper from the same quests and lists that the hash reads. A missing
        /// QuestDB record is logged and returns false.
        /// </summary>
        public static bool TryCreateCharacterQuestsSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary, out QuestsWrapper saveData)
        {
            saveData = null;
            
            QuestDB.IReadonly questDBRO = worldStateRo.GetQuestDBRo();
            if (!questDBRO.GetHasEntity(clientEntHandle))
            {
                Log.Error( LogGroups.Save, $"Cannot find client {clientEntHandle} in {"QuestDB"}. Cannot save!", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:1357 );
                return false;
            }

            using UsingGenericPoolObject<List<string>> _0 = GenericPools.GetList<string>(out var questStringList);
            questDBRO.GetActiveQuests(clientEntHandle, questStringList);

            List<Quest> questSaveData = new List<Quest>();
            // Uses the same filter as the hash: a quest whose data or state cannot be found is
            // silently left out of the payload.
            foreach( string questDataGuid in questStringList) {
                if( assetLibrary.TryGetData( questDataGuid, out QuestData questDataRO, true ) ) {
                    
                    QuestState questState = questDBRO.FindQuestState( clientEntHandle, questDataGuid );
                    if( questState != null ) {
                        List<Networking.QuestSubObjectiveProgress> subObjectiveProgresses = new List<Networking.QuestSubObjectiveProgress>();

                        foreach( var subObjectiveRo in questState.GetAllSubObjectiveProgress() ) {
                            var qsp = new Networking.QuestSubObjectiveProgress( subObjectiveRo.GetId(), subObjectiveRo.GetAbsoluteProgress() );
                            subObjectiveProgresses.Add( qsp );
                        }

                        var quest = new Quest( questDataGuid, subObjectiveProgresses );
                        questSaveData.Add( quest );
                    }
                }
            }
            
            using UsingGenericPoolObject<List<string>> _1 = GenericPools.GetList<string>(out var tempTrackedQuestsStringList);
            using UsingGenericPoolObject<List<string>> _2 = GenericPools.GetList<string>(out var tempDirtyQuestsStringList);
            
            int dayDailyQuestsLastMade = questDBRO.GetDailyQuestDayLastRefreshed(clientEntHandle);

            questDBRO.GetAllTrackedQuests(clientEntHandle, tempTrackedQuestsStringList);
            questDBRO.GetAllDirtyQuests(clientEntHandle, tempDirtyQuestsStringList);
            List<Networking.PendingQuestReward> pendingQuestRewards = new List<Networking.PendingQuestReward>();
            // Each pending reward is copied with its quest guid, cosmetic guid and count of grant
            // failures.
            foreach (PendingQuestReward.IReadonly questReward in questDBRO.GetPendingQuestRewards(clientEntHandle))
            {
                pendingQuestRewards.Add(new Networking.PendingQuestReward(questReward.GetQuestDataGuid(), questReward.GetCosmeticDataGuid(), questReward.GetNumGrantFailures()));
            }

            var numChanges = questDBRO.GetQuestActiveStateChangeCounter(clientEntHandle);
            
            saveData = new QuestsWrapper(3, dayDailyQuestsLastMade, questSaveData.ToArray(),
                tempTrackedQuestsStringList.ToArray(),
                tempDirtyQuestsStringList.ToArray(),
                pendingQuestRewards.ToArray(), 
                numChanges);

            return true;
        }
        
        #endregion
        
        #region CharacterClass
        
        /// <summary>
        /// Returns false when there is no normal class id. The daily-challenge restoration class id
        /// is hashed whatever its lookup returns, so its out value always feeds the hash.
        /// </summary>
        public static bool TryGetCharacterClassSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);

            CharacterClassDB.IReadonly classDbRO = worldStateRo.GetCharacterClassDBRo();

            string normalCharacterClassDataId;
            if (!classDbRO.TryGetCharacterClassDataId(clientEntHandle, out normalCharacterClassDataId, false))
            {
                return false;
            }

            string overriddenCharacterClassDataId;
            classDbRO.TryGetCharacterClassIdForDailyChallengeRestoration(clientEntHandle, out overriddenCharacterClassDataId, true);
            
            saveHash.Advance(normalCharacterClassDataId);
            saveHash.Advance(overriddenCharacterClassDataId);
            
            return true;
        }

        /// <summary>
        /// Builds the CharacterClassWrapper from the normal class id and the restoration class id.
        /// The restoration lookup's result does not affect the return value.
        /// </summary>
        public static bool TryCreateCharacterClassSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out CharacterClassWrapper saveData)
        {
            saveData = null;
            
            CharacterClassDB.IReadonly classDbRO = worldStateRo.GetCharacterClassDBRo();

            string normalCharacterClassDataId;
            if (!classDbRO.TryGetCharacterClassDataId(clientEntHandle, out normalCharacterClassDataId, true))
            {
                return false;
            }
            string overriddenCharacterClassDataId;
            classDbRO.TryGetCharacterClassIdForDailyChallengeRestoration(clientEntHandle, out overriddenCharacterClassDataId, true);

            saveData = new CharacterClassWrapper(3, normalCharacterClassDataId, overriddenCharacterClassDataId);
            return true;
        }
        #endregion

        #region Player Seasons
        
        /// <summary>
        /// Hashes the current season and slice, pending rewards, claimed reward guids, the selected
        /// reward season, progress per season, the item unlock level, completed authored challenge
        /// guids and the level history. These are the groups the Season payload stores.
        /// </summary>
        public static bool TryGetPlayerSeasonSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);
            
            SeasonDB.IReadonly seasonDBRO = worldStateRo.GetSeasonDBRo();
            if (!seasonDBRO.GetHasEntity(clientEntHandle))
            {
                return false;
            }

            saveHash.Advance(seasonDBRO.GetCurrentSeasonGuid(clientEntHandle));
            saveHash.Advance(seasonDBRO.GetCurrentSeasonSliceGuid(clientEntHandle));

            // log replay will be bad if player progress different seasons
            foreach (PendingSeasonReward.IReadonly pendingSeasonReward in seasonDBRO.GetPendingSeasonRewards(clientEntHandle))
            {
                saveHash.Advance(pendingSeasonReward.GetSeasonDataGuid());
                saveHash.Advance(pendingSeasonReward.GetSeasonRewardDataGuid());
            }
            
            foreach (var claimedReward in seasonDBRO.GetClaimedSeasonRewards(clientEntHandle))
            {
                saveHash.Advance(claimedReward.GetSeasonRewardDataGuid());
            }
            
            saveHash.Advance(seasonDBRO.GetSelectedRewardsSeasonGuid(clientEntHandle));
            
            foreach (var seasonProgress in seasonDBRO.GetAllRewardSeasonsProgress(clientEntHandle))
            {
                saveHash.Advance(seasonProgress.GetSeasonDataGuid());
                saveHash.Advance(seasonProgress.GetSeasonProgressLevel());
            }
            
            saveHash.Advance(seasonDBRO.GetSeasonItemUnlockProgressLevel(clientEntHandle));
            
            saveHash.AdvanceList(seasonDBRO.GetCompletedAuthoredChallengeGuids(clientEntHandle));

            foreach (var historyEntry in seasonDBRO.GetSeasonLevelHistory(clientEntHandle))
            {
                saveHash.Advance(historyEntry.GetSeasonDataGuid());
                saveHash.Advance(historyEntry.GetSeasonLevel());
            }

            return true;
        }

        /// <summary>
        /// Private, unlike the other builders; it is reached through TryCreateSaveData and
        /// TryCreateAndSendSaveData. It logs and returns false when SeasonDB lacks the entity.
        /// </summary>
        private static bool TryCreatePlayerSeasonSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out Season saveData)
        {
            saveData = null;

            SeasonDB.IReadonly seasonDBRO = worldStateRo.GetSeasonDBRo();
            if (!seasonDBRO.GetHasEntity(clientEntHandle))
            {
                Log.Error( LogGroups.Save, $"Cannot find client {clientEntHandle} in {"SeasonDB"}. Cannot save!", sourceFile:"CreatePlayerSaveDataHelper.cs", lineNumber:1513 );
                return false;
            }
            
            List<Networking.PendingSeasonReward> pendingSeasonRewards = new List<Networking.PendingSeasonReward>();
            foreach (PendingSeasonReward.IReadonly pendingSeasonReward in seasonDBRO.GetPendingSeasonRewards(clientEntHandle))
            {
                Networking.PendingSeasonReward seasonReward = new Networking.PendingSeasonReward();
                seasonReward.seasonDataGuid = pendingSeasonReward.GetSeasonDataGuid();
                seasonReward.seasonRewardDataGuid = pendingSeasonReward.GetSeasonRewardDataGuid();
                pendingSeasonRewards.Add(seasonReward);
            }
            
            List<Networking.SeasonProgress> seasonsProgress = new List<Networking.SeasonProgress>();
            foreach (var seasonProgress in seasonDBRO.GetAllRewardSeasonsProgress(clientEntHandle))
            {
                Networking.SeasonProgress progress = new Networking.SeasonProgress();
                progress.progressForSeasonDataGuid = seasonProgress.GetSeasonDataGuid();
                progress.progressLevelForSeason = seasonProgress.GetSeasonProgressLevel();
                seasonsProgress.Add(progress);
            }
            
            Season playerSeason = new Season();
            playerSeason.currentSeasonGuid = seasonDBRO.GetCurrentSeasonGuid(clientEntHandle);
            playerSeason.currentSeasonSliceGuid = seasonDBRO.GetCurrentSeasonSliceGuid(clientEntHandle);
            playerSeason.pendingSeasonRewards = pendingSeasonRewards.ToArray();
            // Claimed rewards are gathered in a pooled list and converted with ConvertAll, keeping
            // only each reward's guid. The converted list is then copied to an array before the
            // pooled list is disposed.
            using (GenericPools.GetList(out List<ClaimedSeasonReward.IReadonly> claimedSeasonRewards))
            {
                seasonDBRO.GetClaimedSeasonRewards(clientEntHandle, claimedSeasonRewards);
                playerSeason.claimedSeasonRewards = claimedSeasonRewards.ConvertAll(i => new Networking.ClaimedSeasonReward() {seasonRewardDataGuid = i.GetSeasonRewardDataGuid()}).ToArray();
                playerSeason.selectedRewardSeasonGuid = seasonDBRO.GetSelectedRewardsSeasonGuid(clientEntHandle);
                playerSeason.allRewardSeasonsProgress = seasonsProgress.ToArray();
                playerSeason.seasonItemUnlockProgress = seasonDBRO.GetSeasonItemUnlockProgressLevel(clientEntHandle);
                playerSeason.completedAuthoredChallengeGuids = seasonDBRO.GetCompletedAuthoredChallengeGuids(clientEntHandle).ToArray();
                
                // Each history entry keeps its season guid and level, in the same order the hash
                // reads them.
                List<Networking.SeasonLevelHistoryEntry> historyEntries = new List<Networking.SeasonLevelHistoryEntry>();
                foreach (var historyEntry in seasonDBRO.GetSeasonLevelHistory(clientEntHandle))
                {
                    Networking.SeasonLevelHistoryEntry entry = new Networking.SeasonLevelHistoryEntry(historyEntry.GetSeasonDataGuid(), historyEntry.GetSeasonLevel());
                    historyEntries.Add(entry);
                }
                playerSeason.seasonLevelHistory = historyEntries.ToArray();
                saveData = playerSeason;
                return true;
            }
        }
            
        #endregion
        
        #region Friendship

        /// <summary>
        /// Returns false when FriendshipDB has no record for the entity. Otherwise each friendship
        /// state feeds the hash in the order GetFriendshipStates fills the list.
        /// </summary>
        public static bool TryGetCharacterFriendshipSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out VerifyHash saveHash)
        {
            saveHash = new VerifyHash(null, null);
            
            FriendshipDB.IReadonly friendshipDBRO = worldStateRo.GetFriendshipDBRo();
            if (!friendshipDBRO.GetHasEntity(clientEntHandle))
            {
                return false;
            }

            List<FriendshipState.IReadonly> friendshipStates = new List<FriendshipState.IReadonly>();
            friendshipDBRO.GetFriendshipStates(clientEntHandle, friendshipStates);
            
            foreach (var state in friendshipStates)
            {
                saveHash.Advance(state);
            }

            return true;
        }

        /// <summary>
        /// Copies each friendship state's NPC guid, points and level into the payload, and always
        /// returns true.
        /// </summary>
        public static bool TryCreateCharacterFriendshipSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out FriendshipWrapper saveData)
        {
            saveData = null;
            
            FriendshipDB.IReadonly friendshipDBRO = worldStateRo.GetFriendshipDBRo();

            List<FriendshipState.IReadonly> friendshipStates = new List<FriendshipState.IReadonly>();
            friendshipDBRO.GetFriendshipStates(clientEntHandle, friendshipStates);
            
            List<Networking.FriendshipState> friendshipStateOut = new List<Networking.FriendshipState>();
            foreach (var state in friendshipStates)
            {
                Networking.FriendshipState friendshipState = new Networking.FriendshipState(state.GetNpcGuid(), state.GetFriendshipPoints(), state.GetFriendshipLevel());
                friendshipStateOut.Add(friendshipState);
            }
            
            saveData = new FriendshipWrapper(3, friendshipStateOut.ToArray());
            return true;
        }
        
        #endregion


        #region Player Resets
        /// <summary>
        /// Checks only that the entity exists and adds nothing, so repeated calls yield the same
        /// hash. In SaveCharacterSheet, a send for this component therefore comes from a differing
        /// stored hash or a Cleared status, not from a change in the player's state.
        /// </summary>
        public static bool TryGetPlayerResetSaveHash(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out VerifyHash saveHash) {
            saveHash = new VerifyHash(null, null);
            if (!worldStateRo.GetEntityDBRo().GetHasEntity(clientEntHandle)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Always succeeds, and the wrapper carries no player state read from the world.
        /// </summary>
        public static bool TryCreatePlayerResetSaveData(EntityHandle clientEntHandle, WorldState.IReadonly worldStateRo, out PlayerResetWrapper saveData) {
            // previously, this data would have been wiped on character select, but since we no longer wipe, there is nothing to save
            // keeping this wrapper in case future data is added
            saveData = new PlayerResetWrapper(3);
            return true;
        }
        #endregion
    }
}
