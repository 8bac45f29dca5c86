/*
 * Holds a player's account-level save data: plain fields plus six nested save blobs that travel as
 * JSON strings inside the outer JSON. DeserializeDetails turns each string into its typed object
 * and substitutes a fresh default for a null, empty or "{}" string. SerializeDetails writes the
 * typed objects back into the strings, so those strings reflect edits to the typed objects only
 * after it runs. GetWrappers yields the six blobs for the version min and max. PlayerResetWrapper
 * keeps copies of player and character JSON and rebuilds full wrappers from them through the same
 * two methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking {
    [Serializable]
    public class PlayerDataWrapper : IPlayerDataOrCharacterSheet, IDeserializeDetails, PlayerDataWrapper.IReadonly {
        [JsonProperty("pcr")]                       public int premiumCurrency;

        [JsonProperty("svi")]                       public int saveGameId;
        [JsonProperty("svh")]                       public int saveGameSaltedHash;
        [JsonProperty("cht")]                       public bool isCheater;
        [JsonProperty("sct")]                       public int onlineSessionCount;

        [JsonProperty("sta")]                       public string statsJson = "";
        [JsonProperty("bxp")]                       public string boostedXpJson = "";
        [JsonProperty("rec")]                       public string recordsJson = "";
        [JsonProperty("sea")]                       public string seasonsJson = "";
        [JsonProperty("cvlt")]                      public string cosmeticVaultJson = "";
        [JsonProperty("rst")]                       public string resetJson = "";

        [JsonProperty("cii")]                       public string[] cosmeticItemIds = new string[0];
        [JsonProperty("bpi")]                       public string[] battlePassItemIds = new string[0];
        [JsonProperty("prg")]                       public string[] previouslyGrantedIds = new string[0];

        /// <summary>
        /// These typed objects start as fresh defaults, so until DeserializeDetails runs they do
        /// not reflect the JSON strings above.
        /// </summary>
        public RecordsWrapper Records { get; set; } = new RecordsWrapper();
        public SeasonsWrapper Seasons { get; set; } = new SeasonsWrapper();
        public StatsWrapper Stats { get; set; } = new StatsWrapper();
        public BoostedXpWrapper BoostedXp { get; set; } = new BoostedXpWrapper();
        public CosmeticVaultWrapper CosmeticVault { get; set; } = new CosmeticVaultWrapper();
        public PlayerResetWrapper PlayerReset { get; set; } = new PlayerResetWrapper();

        /// <summary>
        /// GetMinVersion and GetMaxVersion read only the versions, so the yield order does not
        /// affect their results.
        /// </summary>
        public IEnumerable<IPlayerSaveJsonBlob> GetWrappers()
        {
            yield return Records;
            yield return Seasons;
            yield return Stats;
            yield return BoostedXp;
            yield return CosmeticVault;
            yield return PlayerReset;
        }

        public void DeserializeDetails() {
            // Any null result is replaced with a new default object, so after this call none of
            // the six properties is null unless the deserializer throws.
            Deserialize<RecordsWrapper>(recordsJson, wrapper => Records = wrapper ?? new RecordsWrapper());
            Deserialize<SeasonsWrapper>(seasonsJson, wrapper => Seasons = wrapper ?? new SeasonsWrapper());
            Deserialize<StatsWrapper>(statsJson, wrapper => Stats = wrapper ?? new StatsWrapper());
            Deserialize<BoostedXpWrapper>(boostedXpJson, wrapper => BoostedXp = wrapper ?? new BoostedXpWrapper());
            Deserialize<CosmeticVaultWrapper>(cosmeticVaultJson, wrapper => CosmeticVault = wrapper ?? new CosmeticVaultWrapper());
            Deserialize<PlayerResetWrapper>(resetJson, wrapper => PlayerReset = wrapper ?? new PlayerResetWrapper());
        }

        private void Deserialize<T>(string json, Action<T> handler) where T : class {
            // Null, empty and exactly "{}" skip the deserializer and pass null to the handler. Any
            // other text, including "{ }" with a space, goes to JsonSerializerShared.Deserialize.
            T wrapper = string.IsNullOrEmpty(json) || json == "{}" ? default : JsonSerializerShared.Deserialize<T>(json);
            handler(wrapper);
        }

        /// <summary>
        /// All six strings are overwritten from the typed objects, including blobs that were never
        /// loaded and still hold their defaults.
        /// </summary>
        public void SerializeDetails() {
            recordsJson = JsonSerializerShared.Serialize(Records);
            seasonsJson = JsonSerializerShared.Serialize(Seasons);
            statsJson = JsonSerializerShared.Serialize(Stats);
            boostedXpJson = JsonSerializerShared.Serialize(BoostedXp);
            cosmeticVaultJson = JsonSerializerShared.Serialize(CosmeticVault);
            resetJson = JsonSerializerShared.Serialize(PlayerReset);
        }

        public int GetMinVersion()
        {
            // Takes the minimum over the six blob versions; for example, versions 3, 3, 2, 3, 3, 3
            // give 2. The sequence always has six items, but a property set to null throws here.
            return GetWrappers().Min(wrapper => wrapper.Version);
        }

        public int GetMaxVersion()
        {
            // Takes the maximum over the same six versions; for example, 3, 3, 2, 3, 3, 3 gives 3.
            // A null property throws here as well.
            return GetWrappers().Max(wrapper => wrapper.Version);
        }

        public int GetSaveGameId()
        {
            return saveGameId;
        }

        public int GetOnlineSessionCount()
        {
            return onlineSessionCount;
        }

        /// <summary>
        /// SeasonsRo and StatsRo read the current Seasons and Stats on each access, so after
        /// DeserializeDetails replaces them the views return the new objects.
        /// </summary>
        public SeasonsWrapper.IReadonly SeasonsRo => Seasons;

        public StatsWrapper.IReadonly StatsRo => Stats;

        /// <summary>
        /// Read-only view exposing the save id, the session count, and the seasons and stats blobs
        /// through their own read-only interfaces.
        /// </summary>
        public interface IReadonly
        {
            int GetSaveGameId();
            int GetOnlineSessionCount();
            SeasonsWrapper.IReadonly SeasonsRo { get; }
            StatsWrapper.IReadonly StatsRo { get; }
        }
    }

    /// <summary>
    /// Every string starts empty and the date starts at DateTime.MinValue, so an entry that is
    /// never assigned has no nulls.
    /// </summary>
    [Serializable]
    public sealed class PlayerLedgerEntry {
        public int id;
        public string playerId = "";
        public string characterId = "";
        public string characterDisplayName = "";

        public string changeType = "";
        public string changeData = "";
        public string notes = "";
        public string changeBy = "";

        public DateTime changeDateUtc = DateTime.MinValue;
    }

    [Serializable]
    public sealed class PlayerRecordLootPack {
        [JsonProperty("id")]                        public string dataId = "";

        public PlayerRecordLootPack() { }

        public PlayerRecordLootPack(string setDataId) {
            dataId = setDataId;
        }
    }

    /// <summary>
    /// Has the same first-item shape as PlainItemWrapper, but has no TryGetFirstItem, and the level
    /// is always 1.
    /// </summary>
    [Serializable]
    public sealed class PlayerRecordLootPackWrapper : IInventoryItemWrapper
    {
        [JsonProperty("ltp")]                       public PlayerRecordLootPack[] lootPacks = new PlayerRecordLootPack[0];

        public EntityType GetEntityType() => EntityType.PlayerRecordLootPack;
        public bool IsEmpty() => lootPacks.Length == 0;

        public string GetFirstDataId() => IsEmpty() ? string.Empty : lootPacks[0].dataId;
        public int GetFirstItemLevel() => 1;
    }

    [Serializable]
    public class PlayerReport {
        public int id;
        public string playerId = "";
        public string characterId = "";
        public string characterDisplayName = "";
        public string reportedPlayerId = "";
        public string reportedCharacterDisplayName = "";
        public string message = "";
        /// <summary>
        /// chatLog starts as a zero-length array rather than null.
        /// </summary>
        public byte[] chatLog = new byte[] { };

        public string status = "";
        public DateTime createdDateUtc = DateTime.MinValue;
    }

    public class PlayerReportsWrapper {
        public int reportsCount;
        public PlayerReport[] playerReports = new PlayerReport[0];
    }

    [Serializable]
    public class PlayerSuspensionWrapper {
        /// <summary>
        /// The suspension starts as a new PlayerSuspension, so this field is non-null unless it is
        /// assigned null.
        /// </summary>
        public PlayerSuspension playerSuspension = new PlayerSuspension();
    }

    /// <summary>
    /// Snapshot of player data (stats and seasons) and character data (records and inventory), all
    /// kept as JSON strings so each can be turned back into a full wrapper.
    /// </summary>
    public sealed class PlayerResetWrapper : IPlayerSaveJsonBlob {
        [JsonProperty("ver")]                       public int version;
        [JsonProperty("sta")]                       public string playerStatsJson = "";
        [JsonProperty("sea")]                       public string playerSeasonsJson = "";

        [JsonProperty("rec")]                       public string characterRecordsJson = "";
        [JsonProperty("inv")]                       public string characterInventoryJson = "";

        public PlayerResetWrapper() { }

        public PlayerResetWrapper(int setVersion) {
            version = setVersion;
        }

        /// <summary>
        /// Empty only when all four strings are null, empty or "{}". For example, stats "{}" with
        /// seasons "" and both character strings empty counts as empty, but any other value in any
        /// one string, even "[]", makes it non-empty.
        /// </summary>
        public bool IsEmpty() {
            bool isPlayerEmpty = IsEmpyJson(playerStatsJson) && IsEmpyJson(playerSeasonsJson);
            bool isCharacterEmpty = IsEmpyJson(characterRecordsJson) && IsEmpyJson(characterInventoryJson);
            bool isEmpty = isPlayerEmpty && isCharacterEmpty;
            return isEmpty;
        }

        private static bool IsEmpyJson(string json) { return (string.IsNullOrEmpty(json) || (json == "{}")); }

        /// <summary>
        /// Builds a PlayerDataWrapper carrying only stats and seasons. DeserializeDetails then
        /// gives Records, BoostedXp, CosmeticVault and PlayerReset fresh defaults, because their
        /// strings are empty.
        /// </summary>
        public PlayerDataWrapper CreatePlayerDataWrapper() {
            PlayerDataWrapper playerDataWrapper = new PlayerDataWrapper {
                statsJson = playerStatsJson,
                seasonsJson = playerSeasonsJson,
            };
            playerDataWrapper.DeserializeDetails();
            return playerDataWrapper;
        }

        /// <summary>
        /// Calls SerializeDetails on the given wrapper first so its stats and seasons strings match
        /// its typed objects, then copies only those two. The given wrapper's other four strings
        /// are rewritten too, as a side effect.
        /// </summary>
        public void SetFromPlayerDataWrapper(PlayerDataWrapper playerDataWrapper) {
            playerDataWrapper.SerializeDetails();
            playerStatsJson = playerDataWrapper.statsJson;
            playerSeasonsJson = playerDataWrapper.seasonsJson;
        }

        /// <summary>
        /// Copies the records and inventory strings into a new CharacterSheetWrapper and calls its
        /// DeserializeDetails before returning it.
        /// </summary>
        public CharacterSheetWrapper CreateCharacterSheetWrapper() {
            CharacterSheetWrapper characterSheetWrapper = new CharacterSheetWrapper {
                recordsJson = characterRecordsJson,
                inventoryJson = characterInventoryJson,
            };
            characterSheetWrapper.DeserializeDetails();
            return characterSheetWrapper;
        }

        /// <summary>
        /// Serializes the sheet first so its strings match its typed data, then copies the records
        /// and inventory strings.
        /// </summary>
        public void SetFromCharacterSheetWrapper(CharacterSheetWrapper characterSheetWrapper) {
            characterSheetWrapper.SerializeDetails();
            characterRecordsJson = characterSheetWrapper.recordsJson;
            characterInventoryJson = characterSheetWrapper.inventoryJson;
        }

        /// <summary>
        /// Version forwards to the "ver" field; OriginalVersion is never set within this class.
        /// </summary>
        public int Version {
            get => version;
            set => version = value;
        }
        public int? OriginalVersion { get; set; }
    }
}
