/*
 * Reads and writes a player's save as one binary stream: a versioned header, then the player data
 * and the character sheet as length-prefixed UTF-8 JSON blocks, each run through a keyed byte
 * transform that reading reverses with the same key, then an offline progress report.
 * PlayerSaveFile.Serialize and the private Deserialize must visit these blocks in the same order.
 * Every layout change is gated on the version the header reads first, so older files still load.
 * TryDeserializeHeader reads only the header from disk and passes it through the replay system.
 * PlayerSaveHashes keeps one hash entry per SaveComponent value for a player entity, filled from
 * world state and later overwritten or marked cleared per component.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
    //-----------------------------------------------------------------------------------------
    public sealed class PlayerSaveFile : PlayerSaveFile.IReadonly
    {
        /// <summary>
        /// Gives the same objects as the mutable properties, typed as read-only views; Serialize
        /// belongs here because writing does not change the file's state.
        /// </summary>
        public interface IReadonly
        {
            public PlayerSaveFileHeader.IReadonly HeaderRo { get; }
            public PlayerDataWrapper.IReadonly PlayerDataRo { get; }
            public CharacterSheetWrapper.IReadonly CharacterSheetRo { get; }
            public CharacterSheetWrapper.IAbbreviated CharacterSheetAbbreviated { get; }

            public void Serialize(BinaryWriter writer);
        }

        public PlayerSaveFileHeader Header { get; private set; }
        public PlayerDataWrapper PlayerData { get; private set; }
        public CharacterSheetWrapper CharacterSheet { get; private set; }
        public OfflineProgressReport OfflineProgressReport { get; private set; }

        public PlayerSaveFileHeader.IReadonly HeaderRo => Header;
        public PlayerDataWrapper.IReadonly PlayerDataRo => PlayerData;
        public CharacterSheetWrapper.IReadonly CharacterSheetRo => CharacterSheet;
        public CharacterSheetWrapper.IAbbreviated CharacterSheetAbbreviated => CharacterSheet;

        /// <summary>
        /// PlayerSaveFileHeader.Serialize writes this into every header, so any save written now is
        /// read back through the newest branches. Readers compare against it with &gt;= tests: 1
        /// adds save counts, 2 stores the timestamp as Unix seconds and adds the offline report,
        /// and 4 replaces the offline bool with an OfflineType byte.
        /// </summary>
        public const int CurrentVersion = 4;
        /// <summary>
        /// Serialize and Deserialize share this key; with a different key, existing saves would no
        /// longer reverse to their original JSON.
        /// </summary>
        private const int ObfuscationKey = 246;

        //-----------------------------------------------------------------------------------------
        public PlayerSaveFile(PlayerSaveFileHeader header, PlayerDataWrapper playerData, CharacterSheetWrapper characterSheet, OfflineProgressReport offlineProgressReport)
        {
            // References are stored as given, so later changes to these objects show up in the
            // next Serialize.
            this.Header = header;
            this.PlayerData = playerData;
            this.CharacterSheet = characterSheet;
            this.OfflineProgressReport = offlineProgressReport;
        }

        //-----------------------------------------------------------------------------------------
        public void SetPlayerData(PlayerDataWrapper playerData)
        {
            // Replaces only the player data; the header and the offline report keep their current
            // objects.
            this.PlayerData = playerData;
        }

        //-----------------------------------------------------------------------------------------
        public void SetCharacterSheet(CharacterSheetWrapper characterSheet)
        {
            this.CharacterSheet = characterSheet;
        }

        //-----------------------------------------------------------------------------------------
        public void Serialize(BinaryWriter writer)
        {
            // Layout: header, int32 length plus player bytes, int32 length plus character bytes,
            // offline report. Deserialize reads in exactly this order.
            Header.Serialize(writer);

            var playerDataString = JsonSerializerShared.Serialize(PlayerData, false);
            var characterString = JsonSerializerShared.Serialize(CharacterSheet, false);

            var playerBytes = System.Text.Encoding.UTF8.GetBytes(playerDataString);
            // The transform runs in place over the whole array before the length prefix is
            // written. The prefix is the UTF-8 byte count, not the string length, so multi-byte
            // characters are counted correctly.
            CoreUtilShared.ObfuscateBytes(ObfuscationKey, playerBytes, playerBytes.Length);
            writer.Write(playerBytes.Length);
            writer.Write(playerBytes);

            var characterBytes = System.Text.Encoding.UTF8.GetBytes(characterString);
            CoreUtilShared.ObfuscateBytes(ObfuscationKey, characterBytes, characterBytes.Length);
            writer.Write(characterBytes.Length);
            writer.Write(characterBytes);

            // Written last and on every save, matching the version >= 2 branch that reads it back.
            OfflineProgressReport.Serialize(writer);
        }

        //-----------------------------------------------------------------------------------------
        public static PlayerSaveFile? Deserialize(byte[] bytes)
        {
            // The using declaration keeps the reader, and the MemoryStream it wraps, open until
            // this method returns, which covers the inner call.
            using var reader = new BinaryReader(new MemoryStream(bytes));
            try
            {
                return Deserialize(reader);
            }
            catch (Exception e)
            {
                // Any exception ends here and becomes a null result: a stream that ends inside
                // ReadInt32, JSON that fails to parse, or the empty-PlayerId check below.
                Log.Error(LogGroups.Save, $"Failed to deserialize player save file: {e}");
                return null;
            }
        }

        //-----------------------------------------------------------------------------------------
        private static PlayerSaveFile Deserialize(BinaryReader reader)
        {
            // The header must come first, because the version it returns decides which later
            // blocks exist.
            var header = PlayerSaveFileHeader.DeserializeToNew(reader, out var version);
            var length = reader.ReadInt32();

            // BinaryReader.ReadBytes returns a shorter array instead of throwing when the stream
            // ends early.
            var playerBytes = reader.ReadBytes(length);
            CoreUtilShared.UnObfuscateBytes(ObfuscationKey, playerBytes, playerBytes.Length);
            var playerString = System.Text.Encoding.UTF8.GetString(playerBytes);

            length = reader.ReadInt32();
            var characterBytes = reader.ReadBytes(length);
            CoreUtilShared.UnObfuscateBytes(ObfuscationKey, characterBytes, characterBytes.Length);
            var characterString = System.Text.Encoding.UTF8.GetString(characterBytes);

            var playerData = JsonSerializerShared.Deserialize<PlayerDataWrapper>(playerString);
            var characterSheet = JsonSerializerShared.Deserialize<CharacterSheetWrapper>(characterString);
            // Files older than version 2 have no report block, so they keep this default report.
            OfflineProgressReport offlineProgressReport = new();
            if (version >= 2)
            {
                // Receives the file version so the report can choose its own layout.
                offlineProgressReport.Deserialize(reader, version);
            }

            // Checked only after the whole stream is parsed; the throw reaches the public
            // Deserialize, which logs the error and returns null.
            if (string.IsNullOrEmpty(header.PlayerId))
            {
                Log.Info(LogGroups.Save, "PlayerSaveFile has invalid playerId so deserialization failed");
                throw new Exception("PlayerSaveFile has invalid playerId");
            }

            return new(header, playerData, characterSheet, offlineProgressReport);
        }

        //-----------------------------------------------------------------------------------------
        public void DeserializeDetails()
        {
            // Passes the call to both wrappers; the header and the offline report are not touched.
            PlayerData.DeserializeDetails();
            CharacterSheet.DeserializeDetails();
        }

        //-----------------------------------------------------------------------------------------
        public void SerializeDetails()
        {
            PlayerData.SerializeDetails();
            CharacterSheet.SerializeDetails();
        }

        //-----------------------------------------------------------------------------------------
        public static bool TryDeserializeHeader(string filePath, out PlayerSaveFileHeader header)
        {
            header = null;
            // The existence check uses the ReplaySystem IO File, while the open below uses
            // System.IO.File.
            if (!LansaLix.ReplaySystem.IO.File.Exists(filePath))
            {
                return false;
            }

            // During a full replay the file is not opened, so header stays null unless the replay
            // call below assigns it.
            if (!ReplayHelper.Replay.IsPlayingFull())
            {
                try
                {
                    // Reads only the header fields from the start of the file; FileShare.Read
                    // still lets other readers open the file.
                    using var reader = new BinaryReader(new BufferedStream(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)));
                    header = PlayerSaveFileHeader.DeserializeToNew(reader, out _);
                }
                catch (Exception e)
                {
                    // A failed read leaves header null, because the assignment above never
                    // completes.
                    Log.Warning(LogGroups.Engine, "Failed to load player save file header " + e.Message);
                }
            }

            // Called on both paths with header by reference, so its value afterwards alone decides
            // the result.
            ReplayHelper.Replay.RecPlayDeserializePlayerSaveFileHeader(ref header);

            return header != null;
        }
    }

    //-----------------------------------------------------------------------------------------
    public sealed class PlayerSaveFileHeader : IReplayEntry, PlayerSaveFileHeader.IReadonly
    {
        public interface IReadonly
        {
            public string PlayerId { get; }
            public string CharacterId { get; }
            public OfflineType OfflineType { get; }
        }

        public string PlayerId { get; private set; } = "";
        public string CharacterId { get; private set; } = "";
        public OfflineType OfflineType { get; private set; }
        public int OnlineSaveCount { get; private set; }
        public DateTimeOffset OnlineTimeStamp { get; private set; }
        public int OfflineSaveCount { get; private set; }

        /// <summary>
        /// Used by DeserializeToNew; Deserialize then assigns every field.
        /// </summary>
        public PlayerSaveFileHeader()
        {

        }

        public PlayerSaveFileHeader(string playerId, string characterId, OfflineType offlineType, int onlineSaveCount, DateTimeOffset onlineTimeStamp, int offlineSaveCount)
        {
            PlayerId = playerId;
            CharacterId = characterId;
            OfflineType = offlineType;
            OnlineSaveCount = onlineSaveCount;
            OnlineTimeStamp = onlineTimeStamp;
            OfflineSaveCount = offlineSaveCount;
        }

        public void SetOfflineType(OfflineType offlineType)
        {
            this.OfflineType = offlineType;
        }

        /// <summary>
        /// The count and its timestamp are always set together.
        /// </summary>
        public void SetOnlineSaveCount(int onlineSaveCount, DateTimeOffset onlineTimeStamp)
        {
            this.OnlineSaveCount = onlineSaveCount;
            this.OnlineTimeStamp = onlineTimeStamp;
        }

        public void IncrOfflineSaveCount()
        {
            // Only the offline count changes here; the online count changes only through
            // SetOnlineSaveCount.
            ++this.OfflineSaveCount;
        }

        public void WriteToReplay(BinaryWriter writer)
        {
            // Replay entries use the same layout as save-file headers, including CurrentVersion.
            Serialize(writer);
        }

        public void ReadFromReplay(BinaryReader reader)
        {
            // Overwrites this instance's fields and discards the stored version.
            Deserialize(reader, out int _);
            
        }

        //-----------------------------------------------------------------------------------------
        public void Serialize(BinaryWriter writer)
        {
            // The version goes first because Deserialize reads it before any other field.
            writer.Write(PlayerSaveFile.CurrentVersion);
            // BinaryWriter writes strings with a length prefix, and ReadString in Deserialize
            // expects that prefix.
            writer.Write(PlayerId);
            writer.Write(CharacterId);
            writer.Write((byte)OfflineType);
            writer.Write(OnlineSaveCount);
            // Sub-second precision is dropped, so a round trip rounds the timestamp down to whole
            // seconds.
            writer.Write(OnlineTimeStamp.ToUnixTimeSeconds());   // This uses the epoch so no biggie :)
            writer.Write(OfflineSaveCount);
        }

        //-----------------------------------------------------------------------------------------
        void Deserialize(BinaryReader reader, out int version)
        {
            version = reader.ReadInt32();
            PlayerId = reader.ReadString();
            CharacterId = reader.ReadString();
            // Example: a version 3 file that stores true gives OfflineMode, and one that stores
            // false gives None.
            if(version < 4)
            {
                var offlineModeLegacy = reader.ReadBoolean();
                OfflineType = offlineModeLegacy ? OfflineType.OfflineMode : OfflineType.None;
            }
            else
            {
                OfflineType = (OfflineType)reader.ReadByte();
            }
            // Version 0 files end after the offline bool, so both counts read as 0 and the
            // timestamp as default.
            OnlineSaveCount = version >= 1 ? reader.ReadInt32() : 0;
            // Version 1 stored raw DateTime ticks. new DateTime(ticks) has Kind Unspecified, so
            // the DateTimeOffset constructor applies the local machine's offset.
            OnlineTimeStamp = version >= 2
                ? DateTimeOffset.FromUnixTimeSeconds(reader.ReadInt64())
                : version >= 1
                    ? new DateTimeOffset(new DateTime(reader.ReadInt64()))
                    : default;
            OfflineSaveCount = version >= 1 ? reader.ReadInt32() : 0;
        }

        //-----------------------------------------------------------------------------------------
        public static PlayerSaveFileHeader DeserializeToNew(BinaryReader reader, out int version)
        {
            // Shared by PlayerSaveFile.Deserialize and TryDeserializeHeader.
            var header = new PlayerSaveFileHeader();
            header.Deserialize(reader, out version);
            return header;
        }
    }

    //-----------------------------------------------------------------------------------------
    public sealed class PlayerSaveHash : PlayerSaveHash.IReadonly
    {
        public interface IReadonly
        {
            public SaveComponent SaveComponent { get; }
            public int Hash { get; }
            public Status StatusType { get; }
            public object? SaveDataDebug { get; }
        }

        /// <summary>
        /// Invalid is 0, so a new entry starts Invalid until a hash is computed or copied in.
        /// </summary>
        public enum Status
        {
            Invalid = 0,
            Cleared = 1,
            Valid = 2,
        }

        /// <summary>
        /// Set only by the constructor; entries are looked up by this value.
        /// </summary>
        public SaveComponent SaveComponent { get; private set; } = SaveComponentHelper.saveComponentsNone;
        public int Hash { get; set; }
        public Status StatusType { get; set; }
        public object? SaveDataDebug { get; set; }

        public PlayerSaveHash(SaveComponent saveComponent)
        {
            this.SaveComponent = saveComponent;
        }

        public override string ToString()
        {
            // Example: a component named A with hash 12345 prints as "A-12345-Valid".
            return $"{SaveComponent}-{Hash}-{StatusType}";
        }
    }

    //-----------------------------------------------------------------------------------------
    public sealed class PlayerSaveHashes
    {
        private readonly EntityHandle playerEntHandle;
        /// <summary>
        /// Holds one entry per valuesCache value, in cache order; entries are never added or
        /// removed after construction.
        /// </summary>
        private readonly List<PlayerSaveHash> saveHashes = new();

        //-----------------------------------------------------------------------------------------
        private PlayerSaveHashes(EntityHandle setPlayerEntHandle)
        {
            Log.Assert(LogGroups.Engine, setPlayerEntHandle.IsValid, "setPlayerEntHandle is invalid");

            this.playerEntHandle = setPlayerEntHandle;
            foreach (var saveComponent in SaveComponentHelper.valuesCache)
            {
                // New entries have Hash 0 and status Invalid.
                saveHashes.Add(new PlayerSaveHash(saveComponent.value));
            }
        }

        //-----------------------------------------------------------------------------------------
        public static PlayerSaveHashes CreateAndInitialize(EntityHandle setPlayerEntHandle, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            // CreateAndInitialize computes every hash now, while CreateEmpty leaves all entries
            // Invalid until SetSaveHash fills them.
            var createdPlayerSaveHashes = new PlayerSaveHashes(setPlayerEntHandle);
            createdPlayerSaveHashes.SetSaveHashes(worldStateRo, assetLibrary);
            return createdPlayerSaveHashes;
        }

        public static PlayerSaveHashes CreateEmpty(EntityHandle setPlayerEntHandle)
        {
            return new PlayerSaveHashes(setPlayerEntHandle);
        }

        //-----------------------------------------------------------------------------------------
        public EntityHandle GetPlayerEntHandle()
        {
            return playerEntHandle;
        }

        //-----------------------------------------------------------------------------------------
        public IReadOnlyList<PlayerSaveHash.IReadonly> GetSaveHashes()
        {
            // Returns the live list, so later SetSaveHash or ClearSaveHashes calls show through
            // it.
            return saveHashes;
        }

        //-----------------------------------------------------------------------------------------
        private void SetSaveHashes(WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
            using (var sample = new ProfilingUtils.Sample("SetSaveHashes", ""))
            {
                foreach (var playerSaveHashEntry in saveHashes)
                {
                    bool isValid = CreatePlayerSaveDataHelper.TryGetSaveHash(playerEntHandle, playerSaveHashEntry.SaveComponent, worldStateRo, assetLibrary,
                        out var verifyHash);
                    // The hash is stored even when the lookup fails; only StatusType tells whether
                    // it can be used.
                    playerSaveHashEntry.Hash = verifyHash.hash;
                    playerSaveHashEntry.StatusType = isValid ? PlayerSaveHash.Status.Valid : PlayerSaveHash.Status.Invalid;
                    SetSaveDataDebug(playerSaveHashEntry.SaveComponent, worldStateRo, assetLibrary);
                }
            }
        }

        //-----------------------------------------------------------------------------------------
        public void SetSaveHash(PlayerSaveHash.IReadonly playerSaveHashSrc)
        {
            // Expects only Valid hashes to be copied in.
            Log.Assert(LogGroups.Networking, playerSaveHashSrc.StatusType == PlayerSaveHash.Status.Valid);
            // The lookup needs an exact match; on a miss FindPlayerSaveHash logs an error and
            // nothing changes.
            PlayerSaveHash? playerSaveHashDes = FindPlayerSaveHash(playerSaveHashSrc.SaveComponent);
            if (playerSaveHashDes != null)
            {
                DebugPlayerSaveChanges(playerSaveHashDes, playerSaveHashSrc);
                playerSaveHashDes.Hash = playerSaveHashSrc.Hash;
                playerSaveHashDes.StatusType = playerSaveHashSrc.StatusType;
                playerSaveHashDes.SaveDataDebug = playerSaveHashSrc.SaveDataDebug;
            }
        }

        //-----------------------------------------------------------------------------------------
        public void ClearSaveHashes(SaveComponent saveComponentsToClear)
        {
            foreach (var playerSaveHash in saveHashes)
            {
                // HasFlag is true when every bit of the entry's value is set in the mask. Example:
                // a mask of A|B clears the A and B entries, and an entry whose value is 0 is
                // cleared by any mask.
                bool shouldClear = saveComponentsToClear.HasFlag(playerSaveHash.SaveComponent);
                if (shouldClear)
                {
                    // Only the status changes; Hash and SaveDataDebug keep their old values.
                    playerSaveHash.StatusType = PlayerSaveHash.Status.Cleared;
                }
            }
        }

        //-----------------------------------------------------------------------------------------
        private PlayerSaveHash? FindPlayerSaveHash(SaveComponent saveComponent)
        {
            foreach (var playerSaveHashEntry in saveHashes)
            {
                // Exact equality, so a combined flag value matches only if valuesCache holds that
                // exact value.
                if (playerSaveHashEntry.SaveComponent == saveComponent)
                {
                    return playerSaveHashEntry;
                }
            }
            
            Log.Error(LogGroups.Networking, $"PlayerSaveHash not found {saveComponent}");
            return null;
        }

        //-----------------------------------------------------------------------------------------
        private void SetSaveDataDebug(SaveComponent saveComponent, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
        {
        }

        //-----------------------------------------------------------------------------------------
        private static void DebugPlayerSaveChanges(PlayerSaveHash.IReadonly playerSaveHashOld, PlayerSaveHash.IReadonly playerSaveHashNew)
        {
        }
    }

    //-----------------------------------------------------------------------------------------
    public static class SaveComponentHelper
    {
        public static readonly EnumValuesCache<SaveComponent> valuesCache = new();
        /// <summary>
        /// No bits set; this is also the default SaveComponent for new PlayerSaveHash entries.
        /// </summary>
        public static readonly SaveComponent saveComponentsNone = 0;
        /// <summary>
        /// Sets every bit up to and including PlayerReset's bit. Example: if PlayerReset were 16,
        /// this gives 31, bits 0 to 4.
        /// </summary>
        public static readonly SaveComponent saveComponentsAll = (SaveComponent)((int)SaveComponent.PlayerReset * 2 - 1);
    }
}
