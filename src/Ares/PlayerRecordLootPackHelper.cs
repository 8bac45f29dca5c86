/*
 * Opens a player record loot pack for a unit. It sets the pack's record only when that record's
 * bool query is false, then tries a matching status effect stack, and it always queues an
 * opened-pack change.
 */
using LansaLix;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
    public static class PlayerRecordLootPackHelper
    {
        public static void ApplyPlayerRecordLootPack(EntityHandle ownerUnitHandle, PlayerRecordLootPackData playerRecordLootPackData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            bool addedPlayerRecord = false;
            var playerRecordData = playerRecordLootPackData.GetPlayerRecord();
            if (playerRecordData != null)
            {
                // Only a record whose bool query is false gets added. When the query is true,
                // nothing is updated and addedPlayerRecord stays false.
                if (!PlayerRecordQuerySystem.MakeSimpleBoolVariableQuery(ownerUnitHandle, playerRecordData, worldEngine, worldState, assetLibrary))
                {
                    // Add the PlayerRecord
                    PlayerRecordHelper.UpdatePlayerRecord(ownerUnitHandle, playerRecordData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges, true);
                    addedPlayerRecord = true;

                    // The stack is tried only after the record is set. A false result is only
                    // logged and leaves the record in place.
                    var addedStackSuccess = StatusEffectHelper.TryApplySingleStatusEffectStackForNewPlayerRecord(ownerUnitHandle, playerRecordData, worldEngine, worldState, assetLibrary, worldStateChanges);
                    if (!addedStackSuccess)
                    { 
                        Log.Info(LogGroups.Gameplay, $"Purchasable status effect mapping was not found for the given player record in GlobalGameData.PlayerPurchasableStatusEffects-PlayerRecord:{playerRecordData}");
                    }
                }
            }

            // Every path reaches this point, including a null record, so the opened change is
            // queued even when nothing was added.
            Log.Info(LogGroups.Gameplay, $"Player opened player record loot pack {playerRecordLootPackData.DebugName} - Player Record Applied: {addedPlayerRecord}");
            worldStateChanges.Add(new WorldStateChangePlayerRecordLootPackOpened(ownerUnitHandle, addedPlayerRecord, playerRecordLootPackData));
        }
    }
}
