/*
 * Replaces the mock data controller's file-backed player and character-sheet storage with one
 * in-memory save that holds a single player and a single character. The save is either supplied
 * through Initialize or built by SaveMockCharacterSheet when creation is requested. Each storage
 * hook first checks the requested player id against the save header in TryValidatePlayerSave.
 * Clear or DeletePlayer drop the save, after which reads fail and writes are ignored until a new
 * save is set.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares.Networking
{
    public sealed class MockDataControllerClientOfflineSoloRun : MockDataControllerClient
    {
        /// <summary>
        /// Null means no save is loaded, and every override then reports that no player exists.
        /// </summary>
        public PlayerSaveFile PlayerSaveFile { get; private set; } = null;

        public MockDataControllerClientOfflineSoloRun(
            MessagingSystem.State setMessaging,
            AssetLibrary setAssetLibrary)
            : base(setAssetLibrary, setMessaging, "") { }
        
        public bool IsInitialized()
        {
            return PlayerSaveFile != null;
        }

        public void Initialize(PlayerSaveFile playerSaveFile)
        {
            PlayerSaveFile = playerSaveFile;
        }
        
        public void Clear()
        {
            PlayerSaveFile = null;
        }

        protected override bool TryGetPlayerDataFromMockFile(string playerId, out PlayerDataWrapper playerData)
        {
            // Passes warning level, so a read before Initialize is logged less severely than a
            // write or delete in the same state.
            playerData = TryValidatePlayerSave(playerId, errorLogType:LogType.Warning) ? PlayerSaveFile.PlayerData : null;
            return playerData != null;
        }

        protected override void SavePlayerDataMockFile(string playerId, PlayerDataWrapper playerData)
        {
            if (TryValidatePlayerSave(playerId))
            {
                // Writes for another player, or made before Initialize, are dropped and only
                // logged.
                PlayerSaveFile.SetPlayerData(playerData);
            }
        }

        protected override bool DeletePlayer(string playerId)
        {
            if (!TryValidatePlayerSave(playerId))
            {
                return false;
            }

            // Drops the whole save, so the character sheet is gone as well as the player data.
            PlayerSaveFile = null;
            return true;
        }

        protected override IEnumerable<CharacterSheetWrapper> GetAllCharacterSheetsForPlayer(string playerId)
        {
            if (TryValidatePlayerSave(playerId))
            {
                // Yields at most one sheet; the sequence is empty when validation fails.
                yield return PlayerSaveFile.CharacterSheet;
            }
        }

        protected override bool TryGetCharacterSheetFromMockFile(
            string playerId,
            string characterId,
            out CharacterSheetWrapper characterSheet)
        {
            characterSheet = TryValidatePlayerSave(playerId) ? PlayerSaveFile.CharacterSheet : null;
            // The single sheet is returned for any characterId; the assert only flags a mismatch
            // with the header.
            Log.Assert(LogGroups.Engine, characterSheet == null || characterId.Equals(PlayerSaveFile.Header.CharacterId, StringComparison.InvariantCultureIgnoreCase));
            return characterSheet != null;
        }

        protected override void SaveMockCharacterSheet(
            string playerId,
            string characterId,
            CharacterSheetWrapper characterSheet,
            bool createIfDoesntExist)
        {
            Log.Assert(LogGroups.Networking, playerId.Equals(characterSheet.playerId, StringComparison.InvariantCultureIgnoreCase));
            Log.Assert(LogGroups.Networking, characterId.Equals(characterSheet.characterId, StringComparison.InvariantCultureIgnoreCase));
            
            // Builds the save only when none exists, with zero counters, a default DateTimeOffset,
            // empty player data and an empty progress report. For example, a first save for player
            // "p1" and character "c1" creates a header with those ids, so the validation below
            // passes and stores the sheet.
            if (createIfDoesntExist && PlayerSaveFile == null)
            {
                var header = new PlayerSaveFileHeader(
                    playerId,
                    characterId,
                    OfflineType.OfflineSoloRun,
                    0,
                    new System.DateTimeOffset(),
                    0);
                PlayerSaveFile = new PlayerSaveFile(
                    header,
                    new PlayerDataWrapper(),
                    characterSheet,
                    new OfflineProgressReport()
                );
            }
            // When creation was not requested and no save exists, this logs an error and nothing
            // is stored.
            if (TryValidatePlayerSave(playerId))
            {
                Log.Assert(LogGroups.Engine, characterId.Equals(PlayerSaveFile.Header.CharacterId, StringComparison.InvariantCultureIgnoreCase));
                PlayerSaveFile.SetCharacterSheet(characterSheet);
            }
        }

        /// <summary>
        /// Succeeds only when a save exists and playerId matches the header id ignoring case.
        /// Setting expectLocalPlayer to false silences the mismatch error, but the result is still
        /// false.
        /// </summary>
        bool TryValidatePlayerSave(string playerId, bool expectLocalPlayer = true, LogType errorLogType = LogType.Error)
        {
            if (PlayerSaveFile == null)
            {
                Log.LogAType(errorLogType, LogGroups.Engine, "MockDataControllerClientOfflineSoloRun: Initialize not yet called");
                return false;
            }
            // The header and the stored sheet must name the same player.
            Log.Assert(LogGroups.Engine, PlayerSaveFile.Header.PlayerId.Equals(PlayerSaveFile.CharacterSheet.playerId, StringComparison.InvariantCultureIgnoreCase));
            if (!playerId.Equals(PlayerSaveFile.Header.PlayerId, StringComparison.InvariantCultureIgnoreCase))
            {
                if (expectLocalPlayer)
                {
                    Log.Error(LogGroups.Engine, $"MockDataControllerClientOfflineSoloRun: playerId {playerId} isn't expected playerId {PlayerSaveFile.Header.PlayerId}");
                }
                return false;
            }
            return true;
        }
        

        public void SetPartyId(string playerId, string partyId)
        {
            // Checking for null first skips the "not yet called" log, and ids of other players are
            // ignored without an error.
            if (PlayerSaveFile != null && TryValidatePlayerSave(playerId, false))
            {
                PlayerSaveFile.CharacterSheet.partyId = partyId;
            }
        }

        public byte[] GetPlayerSaveBytes()
        {
            if (PlayerSaveFile != null)
            {
                return OfflineModeSystemHelper.WritePlayerSaveToBytes(PlayerSaveFile);
            }
            // Returns null when no save is loaded.
            return null;
        }
    }
}
