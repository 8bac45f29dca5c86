/*
 * Serves mock player data from one in-memory PlayerSaveFile, so offline play reads and writes a
 * single player and a single character. The protected overrides read from and write to that file.
 * Each first asserts that the requested player id, and the character id where one is given,
 * matches the save file header, comparing case-insensitively. Deleting a player is refused and
 * logged as an error. Every save request and every public setter that changes data increments
 * DirtyCount. The premium currency, online session count and offline type setters count only a
 * real change, while the others count every call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LansaLix.SharedDataLoader;
using Log = LansaLix.Log;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// MockDataController that only saves the Player that's loaded in
    /// </summary>
    public class MockDataControllerSavePlayerForOffline : MockDataController
    {
        public PlayerSaveFile PlayerSaveFile { get; private set; }
        /// <summary>
        /// Incremented once per write. Only the constructor sets it to zero here, and the public
        /// setter lets other code reset it.
        /// </summary>
        public int DirtyCount { get; set; }

        /// <summary>
        /// Passes an empty string as the base class's second argument; DirtyCount starts at zero,
        /// so a freshly wrapped save counts as unchanged.
        /// </summary>
        public MockDataControllerSavePlayerForOffline(PlayerSaveFile playerSaveFile, AssetLibrary setAssetLibrary) : base(setAssetLibrary, string.Empty)
        {
            this.PlayerSaveFile = playerSaveFile;
            this.DirtyCount = 0;
        }

        /// <summary>
        /// Asserts that the request is a PUT to the players endpoint before handing it to the base
        /// handler.
        /// </summary>
        public override Task<HttpReply> HandleRequest(HttpRequestBase.RequestNonCloudParams request)
        {
            // we don't allow creating a player
            Log.Assert(LogGroups.Engine, CanHandleRequest_Players(request.endpoint, out _) && request.requestMethod == "PUT");
            return base.HandleRequest(request);
        }

        /// <summary>
        /// Aside from the assertion, playerId is not used; the save file's player data comes back
        /// with true.
        /// </summary>
        protected override bool TryGetPlayerDataFromMockFile(string playerId, out PlayerDataWrapper playerData)
        {
            Log.Assert(LogGroups.Engine, this.PlayerSaveFile.Header.PlayerId.Equals(playerId, System.StringComparison.OrdinalIgnoreCase));
            playerData = this.PlayerSaveFile.PlayerData;
            return true;
        }

        /// <summary>
        /// Replaces the player data on the save file and adds one to DirtyCount for each save call.
        /// </summary>
        protected override void SavePlayerDataMockFile(string playerId, PlayerDataWrapper playerData)
        {
            Log.Assert(LogGroups.Engine, this.PlayerSaveFile.Header.PlayerId.Equals(playerId, System.StringComparison.OrdinalIgnoreCase));
            this.PlayerSaveFile.SetPlayerData(playerData);
            this.DirtyCount++;
        }

        /// <summary>
        /// Deleting is never supported: the call logs an error and reports failure.
        /// </summary>
        protected override bool DeletePlayer(string playerId)
        {
            Log.Error(LogGroups.Networking, $"{nameof(MockDataControllerSavePlayerForOffline)}.{nameof(DeletePlayer)} was called");
            return false;
        }

        /// <summary>
        /// Yields exactly one character sheet, the one held in the save file.
        /// </summary>
        protected override IEnumerable<CharacterSheetWrapper> GetAllCharacterSheetsForPlayer(string playerId)
        {
            Log.Assert(LogGroups.Engine, this.PlayerSaveFile.Header.PlayerId.Equals(playerId, System.StringComparison.OrdinalIgnoreCase));
            yield return this.PlayerSaveFile.CharacterSheet;
        }

        protected override bool TryGetCharacterSheetFromMockFile(string playerId, string characterId, out CharacterSheetWrapper characterSheet)
        {
            Log.Assert(LogGroups.Engine, this.PlayerSaveFile.Header.PlayerId.Equals(playerId, System.StringComparison.OrdinalIgnoreCase) &&
                                             this.PlayerSaveFile.Header.CharacterId.Equals(characterId, System.StringComparison.OrdinalIgnoreCase));
            characterSheet = this.PlayerSaveFile.CharacterSheet;
            return true;
        }

        /// <summary>
        /// Runs two checks: the passed ids must match the header, and the sheet's own ids must
        /// match the passed ids, so a sheet carrying another character's ids trips the assertion.
        /// createIfDoesntExist is not read.
        /// </summary>
        protected override void SaveMockCharacterSheet(string playerId, string characterId, CharacterSheetWrapper characterSheet, bool createIfDoesntExist)
        {
            Log.Assert(LogGroups.Engine, this.PlayerSaveFile.Header.PlayerId.Equals(playerId, System.StringComparison.OrdinalIgnoreCase) &&
                                             this.PlayerSaveFile.Header.CharacterId.Equals(characterId, System.StringComparison.OrdinalIgnoreCase));
            
            Log.Assert(LogGroups.Engine, characterSheet.PlayerId.Equals(playerId, System.StringComparison.OrdinalIgnoreCase) &&
                                             characterSheet.CharacterId.Equals(characterId, System.StringComparison.OrdinalIgnoreCase));
            
            this.PlayerSaveFile.SetCharacterSheet(characterSheet);
            this.DirtyCount++;
        }

        /// <summary>
        /// Repeated calls with the same amount leave DirtyCount unchanged.
        /// </summary>
        public void SetPremiumCurrency(int premiumCurrency)
        {
            if (this.PlayerSaveFile.PlayerData.premiumCurrency != premiumCurrency)
            {
                this.PlayerSaveFile.PlayerData.premiumCurrency = premiumCurrency;
                this.DirtyCount++;
            }
        }

        /// <summary>
        /// Both fields get the same array reference, so player data and character sheet share one
        /// array. DirtyCount rises even when the ids are unchanged.
        /// </summary>
        public void SetCosmeticItemIds(string[] cosmeticItemIds)
        {
            this.PlayerSaveFile.PlayerData.cosmeticItemIds = cosmeticItemIds;
            this.PlayerSaveFile.CharacterSheet.cosmeticItemIds = cosmeticItemIds;
            this.DirtyCount++;
        }

        /// <summary>
        /// Same pattern as cosmetics: one shared array on both records and an unconditional dirty
        /// increment.
        /// </summary>
        public void SetBattlePassItemIds(string[] battlePassItemIds)
        {
            this.PlayerSaveFile.PlayerData.battlePassItemIds = battlePassItemIds;
            this.PlayerSaveFile.CharacterSheet.battlePassItemIds = battlePassItemIds;
            this.DirtyCount++;   
        }

        public void SetSaveGameId(int saveGameId)
        {
            // note that this is a signed integer value
            this.PlayerSaveFile.PlayerData.saveGameId = saveGameId;
            // The salted hash is cleared to 0 whenever a new id is written.
            this.PlayerSaveFile.PlayerData.saveGameSaltedHash = 0;
            this.DirtyCount++;
        }
        
        /// <summary>
        /// Round-trips the identity JSON: it deserializes it, changes only displayName, and
        /// serializes the whole object back, so the other identity fields are written out with it.
        /// </summary>
        public void SetCharacterName(string characterName)
        {
            var identity = JsonSerializerShared.Deserialize<CharacterIdentityWrapper>(this.PlayerSaveFile.CharacterSheet.characterIdentityJson);
            identity.displayName = characterName;
            this.PlayerSaveFile.CharacterSheet.characterIdentityJson = JsonSerializerShared.Serialize(identity);
            this.DirtyCount++;
        }
        
        /// <summary>
        /// Set the online session count. Which is how many sessions of playing the game the player has had since they last played online.
        /// This value is based on the PlayerSaveCacheDirData for the player
        /// </summary>
        /// <param name="onlineSessionCount">The online session count from the PlayerSaveCacheDirData for a player</param>
        public void SetOnlineSessionCount(int onlineSessionCount)
        {
            // Skips both the write and the dirty increment when the count is unchanged.
            if (this.PlayerSaveFile.PlayerData.onlineSessionCount != onlineSessionCount)
            {
                this.PlayerSaveFile.PlayerData.onlineSessionCount = onlineSessionCount;
                this.DirtyCount++;
            }
        }
        
        /// <summary>
        /// Writes through Header.SetOfflineType, and only when the type actually changes.
        /// </summary>
        public void SetOfflineType(OfflineType offlineType)
        {
            if (this.PlayerSaveFile.Header.OfflineType != offlineType)
            {
                this.PlayerSaveFile.Header.SetOfflineType(offlineType);
                this.DirtyCount++;
            }
        }
    }
}
