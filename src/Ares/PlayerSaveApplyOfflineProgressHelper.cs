/*
 * Merges an offline save into the live player data and character sheet. Both sides are first
 * upgraded to the current data layout, and one SaveComponent mask is shared through all four
 * upgrade calls. Then each side writes its details out to its serialized fields, a fixed set of
 * those fields is copied from the offline save into the live objects, and the live objects rebuild
 * their details from the copied text.
 */
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.SharedDataLoader;


namespace LansaLix.Ares
{
    //-----------------------------------------------------------------------------------------
    public static class PlayerSaveApplyOfflineProgressHelper
    {
        public static bool ApplyOfflineProgress(PlayerSaveFile playerSaveFileOfflineProgress, PlayerDataWrapper playerData, CharacterSheetWrapper characterSheet, long timeAdjustmentSecs, HttpRequestBase.AntiCheatParams antiCheatParams, BackendPlayerService backendPlayerService, AssetLibrary assetLibrary)
        {
            Log.Info(LogGroups.Engine, $"Applying offline progress for {playerSaveFileOfflineProgress.Header.PlayerId}");
            // Accumulates, by ref, the components that the four upgrade calls below touch.
            var saveComponents = SaveComponentHelper.saveComponentsNone;

            // An upgrade failure is only logged; the merge still continues.
            if(!PlayerSaveMigrationHelper.UpgradePlayerData(playerSaveFileOfflineProgress.PlayerData, ref saveComponents, assetLibrary, out var upgradeRefund))
            {
                Log.Error(LogGroups.Networking, "ApplyOfflineProgress: Failed to upgrade offline player data [DDI] " + characterSheet.playerId);
            }
            if (!PlayerSaveMigrationHelper.UpgradeCharacterSheet(playerSaveFileOfflineProgress.CharacterSheet, ref saveComponents, assetLibrary))
            {
                Log.Error(LogGroups.Networking, "ApplyOfflineProgress: Failed to upgrade offline character sheet [DDI] " + characterSheet.playerId);
            }

            // The live side is upgraded too, so both sides share one layout before fields are
            // copied between them.
            if (!PlayerSaveMigrationHelper.UpgradePlayerData(playerData, ref saveComponents, assetLibrary, out upgradeRefund))
            {
                Log.Error(LogGroups.Networking, "ApplyOfflineProgress: Failed to upgrade player data [DDI] " + characterSheet.playerId);
            }
            if (!PlayerSaveMigrationHelper.UpgradeCharacterSheet(characterSheet, ref saveComponents, assetLibrary))
            {
                Log.Error(LogGroups.Networking, "ApplyOfflineProgress: Failed to upgrade character sheet [DDI] " + characterSheet.playerId);
            }

            // Detail state is written out to each wrapper's serialized fields before those fields
            // are read or overwritten below.
            playerSaveFileOfflineProgress.SerializeDetails();
            playerData.SerializeDetails();
            characterSheet.SerializeDetails();

            // Only the fields listed here take the offline values; every other player-data field
            // keeps its live value.
            playerData.statsJson = playerSaveFileOfflineProgress.PlayerData.statsJson;
            playerData.recordsJson = playerSaveFileOfflineProgress.PlayerData.recordsJson;
            playerData.seasonsJson = playerSaveFileOfflineProgress.PlayerData.seasonsJson;
            playerData.cosmeticVaultJson = playerSaveFileOfflineProgress.PlayerData.cosmeticVaultJson;
            playerData.resetJson = playerSaveFileOfflineProgress.PlayerData.resetJson;
            playerData.premiumCurrency = playerSaveFileOfflineProgress.PlayerData.premiumCurrency;
            playerData.cosmeticItemIds = playerSaveFileOfflineProgress.PlayerData.cosmeticItemIds;

            // The same rule holds for the character sheet: the listed fields come from the offline
            // save, and all others stay live.
            characterSheet.characterIdentityJson = playerSaveFileOfflineProgress.CharacterSheet.characterIdentityJson;
            characterSheet.characterClassJson = playerSaveFileOfflineProgress.CharacterSheet.characterClassJson;
            characterSheet.inventoryJson = playerSaveFileOfflineProgress.CharacterSheet.inventoryJson;
            characterSheet.statsJson = playerSaveFileOfflineProgress.CharacterSheet.statsJson;
            characterSheet.lootJson = playerSaveFileOfflineProgress.CharacterSheet.lootJson;
            characterSheet.recordsJson = playerSaveFileOfflineProgress.CharacterSheet.recordsJson;
            characterSheet.questsJson = playerSaveFileOfflineProgress.CharacterSheet.questsJson;
            characterSheet.loreJson = playerSaveFileOfflineProgress.CharacterSheet.loreJson;
            characterSheet.talentsJson = playerSaveFileOfflineProgress.CharacterSheet.talentsJson;
            characterSheet.friendshipJson = playerSaveFileOfflineProgress.CharacterSheet.friendshipJson;
            characterSheet.analyticsReferenceJson = playerSaveFileOfflineProgress.CharacterSheet.analyticsReferenceJson;
            characterSheet.cosmeticItemIds = playerSaveFileOfflineProgress.PlayerData.cosmeticItemIds;

            // Rebuilds the live details from the copied text; the offline save file's own details
            // are not rebuilt.
            playerData.DeserializeDetails();
            characterSheet.DeserializeDetails();

            // Returns true on every path, even after a logged upgrade failure.
            return true;
        }
    }
}
