/*
 * Reads and writes save games as a header followed by a length-prefixed blob of serialized world
 * state. SaveGameHeader writes each field in a fixed order with BinaryWriter and reads them back
 * in that same order, with its two string lists prefixed by their counts. The same byte layout is
 * used when the header is written to or read from a replay. TryDeserializeHeader reads only the
 * header from disk, skipping the read when a full replay is playing, then passes the header
 * through the replay by ref.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
    using System;
    using System.Globalization;
    using System.IO;
    using ReplaySystem;
    using File = ReplaySystem.IO.File;
    public sealed class SaveGameFile
    {
        public const int InvalidSaveGameId = 0;
        public const int CurrentVersion = 10;
        public const int CurrentSubVersion = 0;

        public SaveGameHeader Header { get; private set; }
        public WorldState.IReadonly WorldState { get; private set; }

        public SaveGameFile(SaveGameHeader header, WorldState.IReadonly worldState)
        {
            this.Header = header;
            this.WorldState = worldState;
        }

        /// <summary>
        /// Writes the header, then the world-state length as an int, then the bytes, so Deserialize
        /// knows how many bytes belong to the world state.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            this.Header.Serialize(writer);
            var worldStateBytes = this.WorldState.SerializeToBinary();
            writer.Write(worldStateBytes.Length);
            writer.Write(worldStateBytes);
        }

        public static SaveGameFile Deserialize(BinaryReader reader)
        {
            var header = SaveGameHeader.DeserializeToNew(reader);
            var worldStateLength = reader.ReadInt32();
            var worldState = LansaLix.Ares.WorldState.DeserializeFromBinary(reader.ReadBytes(worldStateLength));
            return new SaveGameFile(header, worldState);
        }
        
        /// <summary>
        /// Returns false when the file is missing, when reading threw, or when the replay call
        /// leaves header null. Only the header at the start of the file is read.
        /// </summary>
        public static bool TryDeserializeHeader(string filePath, out SaveGameHeader header)
        {
            header = null;
            
            // Existence is checked through the replay system's File alias, while the read below
            // opens the file through System.IO directly.
            if (!File.Exists(filePath))
            {
                return false;
            }

            // During full playback the disk is not touched, so header is still null when it
            // reaches the replay call.
            if (!ReplayHelper.Replay.IsPlayingFull())
            {
                try
                {
                    using BinaryReader reader = new BinaryReader(new BufferedStream(System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)));
                    header = SaveGameHeader.DeserializeToNew(reader);
                }
                catch (Exception ex)
                {
                    // A failure is logged and leaves header null, which the replay call then
                    // receives.
                    Log.Warning(LogGroups.Engine, "Failed to load save game header " + ex.Message);
                }
            }
            
            // The header is passed by ref, so whatever this call leaves in it decides the return
            // value.
            ReplayHelper.Replay.RecPlayDeserializeSaveGameHeader(ref header);
            
            return header != null;
        }
    }
    
    /// <summary>
    /// As an IReplayEntry, the header goes into replays with the same byte layout it has in the
    /// save file.
    /// </summary>
    public sealed class SaveGameHeader : IReplayEntry
    {
        public int Version { get; private set; }
        public int SubVersion { get; private set; }
        /// <summary>
        /// Strings default to empty, and the difficulty and counts default to -1. A header from the
        /// parameterless constructor keeps these values until Deserialize overwrites them.
        /// </summary>
        public string PlayerId { get; private set; } = string.Empty;
        public string PlayerSessionId { get; private set; } = string.Empty;
        public int VerifyHash { get; private set; }
        public int Frame { get; private set; }
        public int SaveGameId { get; private set; }
        public string TimeStamp { get; private set; } = string.Empty;
        public string BuildNumber { get; private set; } = string.Empty;
        public string CharacterClassDataId { get; private set; } = string.Empty;
        public bool IsRankedRun { get; private set; }
        /// <summary>
        /// Unlike the other properties, these two have public setters, and whatever they hold is
        /// what Serialize writes.
        /// </summary>
        public bool IsDailyChallenge { get; set; }
        public bool IsAuthoredChallenge { get; set; }
        public int RunDifficulty { get; private set; } = -1;
        public string StageDataId { get; private set; } = string.Empty;
        public int NumStagesVisited { get; private set; } = -1;
        public int NumChunksUnlocked { get; private set; } = -1;
        public int NumChunksInStage { get; private set; } = -1;
        public bool HasClearedCurrentChunk { get; private set; }
        public string VillainGuid { get; private set; } = string.Empty;
        public string FirstBookGuid { get; private set; } = string.Empty;
        public string SecondBookGuid { get; private set; } = string.Empty;
        public string FirstBookMutatorGuid { get; private set; } = string.Empty;
        public string SecondBookMutatorGuid { get; private set; } = string.Empty;
        public string CommitHash { get; private set; } = string.Empty;
        public bool IsHub { get; private set; }
        public string PartyId { get; private set; } = string.Empty;
        /// <summary>
        /// Both lists are exposed directly, so callers can change what Serialize writes.
        /// </summary>
        public List<string> OtherPlayerIds => _otherPlayerIds;
        public List<string> OtherCharacterDisplayNames => _otherCharacterDisplayNames;
        
        /// <summary>
        /// These lists are owned by the header and never replaced. The constructor and Deserialize
        /// clear and refill them instead, so they never alias a caller's list.
        /// </summary>
        readonly List<string> _otherPlayerIds = new List<string>(4);
        readonly List<string> _otherCharacterDisplayNames = new List<string>(4);
        
        /// <summary>
        /// Used by DeserializeToNew before the fields are read in.
        /// </summary>
        public SaveGameHeader()
        {
        }

        // ReSharper disable once ParameterHidesMember
        public SaveGameHeader(int version, int subVersion, string playerId, string playerSessionId, int verifyHash, int frame, int saveGameId, string timeStamp,
            string buildNumber, string characterClassDataId, bool isRankedRun, bool isDailyChallenge, string authoredChallengeGuid, int runDifficulty, string stageDataId, int numStagesVisited,
            int numChunksUnlocked, int numChunksInStage, bool hasClearedCurrentChunk, string villainGuid, string firstBookGuid, string secondBookGuid, string firstBookMutatorGuid,
            string secondBookMutatorGuid, string commitHash, bool isHub, string partyId, List<string> otherPlayerIds, List<string> otherCharacterDisplayNames)
        {
            this.Version = version;
            this.SubVersion = subVersion;
            this.PlayerId = playerId;
            this.PlayerSessionId = playerSessionId;
            this.VerifyHash = verifyHash;
            this.Frame = frame;
            this.SaveGameId = saveGameId;
            // A null or empty timestamp becomes the current UTC time in the invariant sortable "s"
            // format, yyyy-MM-ddTHH:mm:ss.
            this.TimeStamp = (!string.IsNullOrEmpty(timeStamp)) ? timeStamp : DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture);
            this.BuildNumber = buildNumber;
            this.CharacterClassDataId = characterClassDataId;
            this.IsRankedRun = isRankedRun;
            this.IsDailyChallenge = isDailyChallenge;
            // Only the flag is kept: it is true for a non-empty guid other than the literal
            // compared here. The guid itself is neither stored nor serialized.
            this.IsAuthoredChallenge = !string.IsNullOrEmpty(authoredChallengeGuid) && 
                                       authoredChallengeGuid != "K7Lj5nIH";
            this.RunDifficulty = runDifficulty;
            this.StageDataId = stageDataId;
            this.NumStagesVisited = numStagesVisited;
            this.NumChunksUnlocked = numChunksUnlocked;
            this.NumChunksInStage = numChunksInStage;
            this.HasClearedCurrentChunk = hasClearedCurrentChunk;
            this.VillainGuid = villainGuid;
            this.FirstBookGuid = firstBookGuid;
            this.SecondBookGuid = secondBookGuid;
            this.FirstBookMutatorGuid = firstBookMutatorGuid;
            this.SecondBookMutatorGuid = secondBookMutatorGuid;
            this.CommitHash = commitHash;
            this.IsHub = isHub;
            this.PartyId = partyId;
            _otherPlayerIds.Clear();
            // AddRange copies the elements, so later changes to the argument lists do not reach
            // the header. A null list throws ArgumentNullException.
            _otherPlayerIds.AddRange(otherPlayerIds);
            _otherCharacterDisplayNames.Clear();
            _otherCharacterDisplayNames.AddRange(otherCharacterDisplayNames);
        }

        /// <summary>
        /// Replay entries reuse the save-file header layout exactly.
        /// </summary>
        public void WriteToReplay(BinaryWriter writer)
        {
            this.Serialize(writer);
        }

        public void ReadFromReplay(BinaryReader reader)
        {
            this.Deserialize(reader);
        }

        /// <summary>
        /// The field order is the format: Deserialize must read the same types in the same order,
        /// so adding a field means changing both. Every string must be non-null here, because
        /// BinaryWriter.Write(string) throws on null and the constructor stores its string
        /// arguments unchecked.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(this.Version);
            writer.Write(this.SubVersion);
            writer.Write(this.PlayerId);
            writer.Write(this.PlayerSessionId);
            writer.Write(this.VerifyHash);
            writer.Write(this.Frame);
            writer.Write(this.SaveGameId);
            writer.Write(this.TimeStamp);
            writer.Write(this.BuildNumber);
            writer.Write(this.CharacterClassDataId);
            writer.Write(this.IsRankedRun);
            writer.Write(this.IsDailyChallenge);
            writer.Write(this.IsAuthoredChallenge);
            writer.Write(this.RunDifficulty);
            writer.Write(this.StageDataId);
            writer.Write(this.NumStagesVisited);
            writer.Write(this.NumChunksUnlocked);
            writer.Write(this.NumChunksInStage);
            writer.Write(HasClearedCurrentChunk);
            writer.Write(this.VillainGuid);
            writer.Write(this.FirstBookGuid);
            writer.Write(this.SecondBookGuid);
            writer.Write(this.FirstBookMutatorGuid);
            writer.Write(this.SecondBookMutatorGuid);
            writer.Write(this.CommitHash);
            writer.Write(this.IsHub);
            writer.Write(this.PartyId);
            // Each list is written as an int count followed by that many strings.
            writer.Write(_otherPlayerIds.Count);
            foreach (var otherPlayerId in _otherPlayerIds)
            {
                writer.Write(otherPlayerId);
            }
            writer.Write(_otherCharacterDisplayNames.Count);
            foreach (var otherCharacterDisplayName in _otherCharacterDisplayNames)
            {
                writer.Write(otherCharacterDisplayName);
            }
        }

        /// <summary>
        /// Reads straight into this instance in the order Serialize wrote. A stream that ends early
        /// throws EndOfStreamException after the earlier properties have already been overwritten.
        /// </summary>
        void Deserialize(BinaryReader reader)
        {
            this.Version = reader.ReadInt32();
            this.SubVersion = reader.ReadInt32();
            this.PlayerId = reader.ReadString();
            this.PlayerSessionId = reader.ReadString();
            this.VerifyHash = reader.ReadInt32();
            this.Frame = reader.ReadInt32();
            this.SaveGameId = reader.ReadInt32();
            this.TimeStamp = reader.ReadString();
            this.BuildNumber = reader.ReadString();
            this.CharacterClassDataId = reader.ReadString();
            this.IsRankedRun = reader.ReadBoolean();
            this.IsDailyChallenge = reader.ReadBoolean();
            this.IsAuthoredChallenge = reader.ReadBoolean();
            this.RunDifficulty = reader.ReadInt32();
            this.StageDataId = reader.ReadString();
            this.NumStagesVisited = reader.ReadInt32();
            this.NumChunksUnlocked = reader.ReadInt32();
            this.NumChunksInStage = reader.ReadInt32();
            HasClearedCurrentChunk = reader.ReadBoolean();
            VillainGuid = reader.ReadString();
            FirstBookGuid = reader.ReadString();
            SecondBookGuid = reader.ReadString();
            FirstBookMutatorGuid = reader.ReadString();
            SecondBookMutatorGuid = reader.ReadString();
            CommitHash = reader.ReadString();
            IsHub = reader.ReadBoolean();
            PartyId = reader.ReadString();
            var otherPlayerIdCount = reader.ReadInt32();
            // Clearing first stops a reused instance from keeping entries from an earlier read.
            _otherPlayerIds.Clear();
            for (int i = 0; i < otherPlayerIdCount; i++)
            {
                _otherPlayerIds.Add(reader.ReadString());
            }
            var otherCharacterDisplayNameCount = reader.ReadInt32();
            _otherCharacterDisplayNames.Clear();
            for (int i = 0; i < otherCharacterDisplayNameCount; i++)
            {
                _otherCharacterDisplayNames.Add(reader.ReadString());
            }
        }

        /// <summary>
        /// Builds a fresh header from the stream; both the full save load and the header-only read
        /// use it.
        /// </summary>
        public static SaveGameHeader DeserializeToNew(BinaryReader reader)
        {
            var header = new SaveGameHeader();
            header.Deserialize(reader);
            return header;
        }
    }
}
