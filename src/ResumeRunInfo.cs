/*
 * Describes how a player's session should begin or resume. Each instance carries one ResultType
 * plus only the data that outcome needs. Instances are built only through the static factory
 * methods, which all go through the private Create, so Result is set first and the other
 * properties are filled afterwards. A caller may later attach a RunDescription built from a
 * SaveGameHeader via SetDescription, after which HasDescription turns true. The IReadonly view
 * exposes the result, save id and description without setters, and IsAnError sorts result values
 * into errors and non-errors.
 */
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix.Ares.Networking;

namespace LansaLix
{
    /// <summary>
    /// Implements its own nested IReadonly interface, so code holding only that view sees the
    /// result and description but cannot change anything.
    /// </summary>
    public sealed class ResumeRunInfo : ResumeRunInfo.IReadonly
    {
        /// <summary>
        /// Only the six Error values count for IsAnError; the rest name normal or offline outcomes,
        /// and each non-error value has its own factory method.
        /// </summary>
        public enum ResultType
        {
            CreateCharacter,
            EnterIntroRun,
            EnterHub,
            ResumeExisting,
            ResumeSaveGame,
            ForceSaveGame,
            SaveGameWasOffline,
            OfflineOutOfDate,
            ErrorPlayerActivity,
            ErrorSaveGame,
            ErrorCharacterSheet,
            ErrorOfflinePlayerSaveNotFound,
            ErrorOfflinePlayerSaveOld,
            ErrorPlayerData,
        }

        /// <summary>
        /// A copy of a save header's run fields; every property is fixed at construction except
        /// IsDailyChallenge and IsAuthoredChallenge, which keep public setters.
        /// </summary>
        public sealed class RunDescription
        {
            public string CharacterClassDataId { get; }
            public bool IsRankedRun { get; }
            public int RunDifficulty { get; }
            public string StageDataId { get; }
            public int NumStagesVisited { get; }
            public int NumChunksUnlocked { get; }
            public int NumChunksInStage { get; }
            public bool HasClearedCurrentChunk { get; }
            public string VillainGuid { get; }
            public string FirstBookGuid { get; }
            public string SecondBookGuid { get; }
            public string FirstBookMutatorGuid { get; }
            public string SecondBookMutatorGuid { get; }
            public bool IsDailyChallenge { get; set; }
            public bool IsAuthoredChallenge { get; set; }

            /// <summary>
            /// Copies each argument into the matching property with no checks, so null string ids
            /// are stored as given.
            /// </summary>
            public RunDescription(
                string characterClassDataId,
                bool isRankedRun,
                int runDifficulty,
                string stageDataId,
                int numStagesVisited,
                int numChunksUnlocked,
                int numChunksInStage,
                bool hasClearedCurrentChunk,
                string villainGuid,
                string firstBookGuid,
                string secondBookGuid,
                string firstBookMutatorGuid,
                string secondBookMutatorGuid,
                bool isDailyChallenge,
                bool isAuthoredChallenge)
            {
                CharacterClassDataId = characterClassDataId;
                IsRankedRun = isRankedRun;
                RunDifficulty = runDifficulty;
                StageDataId = stageDataId;
                NumStagesVisited = numStagesVisited;
                NumChunksUnlocked = numChunksUnlocked;
                NumChunksInStage = numChunksInStage;
                HasClearedCurrentChunk = hasClearedCurrentChunk;
                VillainGuid = villainGuid;
                FirstBookGuid = firstBookGuid;
                SecondBookGuid = secondBookGuid;
                FirstBookMutatorGuid = firstBookMutatorGuid;
                SecondBookMutatorGuid = secondBookMutatorGuid;
                IsDailyChallenge = isDailyChallenge;
                IsAuthoredChallenge = isAuthoredChallenge;
            }
        }

        /// <summary>
        /// Holds the online and offline values of timestamp, season, level and xp side by side so a
        /// caller can compare them; only CreateOfflineOutOfDate attaches it.
        /// </summary>
        public sealed class OfflineOutOfDateInfo
        {
            public System.DateTimeOffset OnlineTimeStamp { get; }
            public string OnlineSeasonGuid { get; }
            public int OnlineLevel { get; }
            public int OnlineXp { get; }

            public System.DateTimeOffset OfflineTimeStamp { get; }
            public string OfflineSeasonGuid { get; }
            public int OfflineLevel { get; }
            public int OfflineXp { get; }

            public OfflineOutOfDateInfo(
                System.DateTimeOffset onlineTimeStamp, string onlineSeasonGuid, int onlineLevel, int onlineXp,
                System.DateTimeOffset offlineTimeStamp, string offlineSeasonGuid, int offlineLevel, int offlineXp
            )
            {
                OnlineTimeStamp = onlineTimeStamp;
                OnlineSeasonGuid = onlineSeasonGuid;
                OnlineLevel = onlineLevel;
                OnlineXp = onlineXp;

                OfflineTimeStamp = offlineTimeStamp;
                OfflineSeasonGuid = offlineSeasonGuid;
                OfflineLevel = offlineLevel;
                OfflineXp = offlineXp;
            }
        }

        /// <summary>
        /// Read side of the result; it leaves out the character, activity, party, other players and
        /// offline details.
        /// </summary>
        public interface IReadonly
        {
            ResultType Result { get; }
            int SaveGameId { get; }
            bool HasDescription { get; }
            RunDescription Description { get; }
        }

        public ResultType Result { get; private set; }
        public Activity PlayerActivity { get; private set; }
        public int SaveGameId { get; private set; }
        public CharacterSheetWrapper.IAbbreviated Character { get; private set; }
        public bool IsSaveGameInHub { get; private set; }
        public bool IsSaveGameDailyChallenge { get; private set; }
        /// <summary>
        /// Starts as an empty string rather than null, so results not built by CreateResumeSaveGame
        /// still report a non-null party id.
        /// </summary>
        public string SaveGamePartyId { get; private set; } = string.Empty;
        /// <summary>
        /// Created once per instance and never replaced; only CreateResumeSaveGame fills it, so
        /// IsMp is false for every other result.
        /// </summary>
        public List<string> OtherPlayerIds { get; } = new List<string>(4);
        /// <summary>
        /// Set only by the timestamped CreateError overload; every other result keeps the default
        /// DateTimeOffset.
        /// </summary>
        public System.DateTimeOffset TimeStamp { get; private set; }
        public OfflineOutOfDateInfo OfflineOutOfDate { get; private set; }
        public RunDescription Description { get; private set; }

        /// <summary>
        /// True only after SetDescription has run, since no factory method sets a description.
        /// </summary>
        public bool HasDescription => Description != null;
        public bool IsMp => OtherPlayerIds.Count > 0;

        /// <summary>
        /// Private, so every instance must come from a factory method and carry a Result.
        /// </summary>
        private ResumeRunInfo() {}

        /// <summary>
        /// The default outcome is character creation, with no character, save or party data
        /// attached.
        /// </summary>
        public static ResumeRunInfo CreateDefault()
        {
            return CreateCreateCharacter();
        }

        public static ResumeRunInfo CreateCreateCharacter()
        {
            return Create(ResultType.CreateCharacter);
        }

        public static ResumeRunInfo CreateEnterIntroRun(CharacterSheetWrapper.IAbbreviated character)
        {
            ResumeRunInfo result = Create(ResultType.EnterIntroRun);
            result.Character = character;
            return result;
        }

        public static ResumeRunInfo CreateEnterHub(CharacterSheetWrapper.IAbbreviated character)
        {
            ResumeRunInfo result = Create(ResultType.EnterHub);
            result.Character = character;
            return result;
        }

        public static ResumeRunInfo CreateResumeExisting(Activity playerActivity, CharacterSheetWrapper.IAbbreviated character)
        {
            ResumeRunInfo result = Create(ResultType.ResumeExisting);
            result.PlayerActivity = playerActivity;
            result.Character = character;
            return result;
        }

        /// <summary>
        /// Copies the ids into this instance's own list, so later changes to the caller's list
        /// don't reach it; a null otherPlayerIds makes AddRange throw. With two ids passed in, IsMp
        /// becomes true.
        /// </summary>
        public static ResumeRunInfo CreateResumeSaveGame(
            int saveGameId,
            CharacterSheetWrapper.IAbbreviated character,
            bool isDailyChallenge,
            string saveGamePartyId,
            List<string> otherPlayerIds)
        {
            ResumeRunInfo result = Create(ResultType.ResumeSaveGame);
            result.SaveGameId = saveGameId;
            result.Character = character;
            // A resumed save is set as outside the hub here; only CreateForceSaveGame can set
            // IsSaveGameInHub to true.
            result.IsSaveGameInHub = false;
            result.IsSaveGameDailyChallenge = isDailyChallenge;
            result.SaveGamePartyId = saveGamePartyId;
            result.OtherPlayerIds.Clear();
            result.OtherPlayerIds.AddRange(otherPlayerIds);
            return result;
        }

        /// <summary>
        /// Unlike CreateResumeSaveGame, this leaves the party id empty and the other-player list
        /// empty, so IsMp stays false.
        /// </summary>
        public static ResumeRunInfo CreateForceSaveGame(
            int saveGameId,
            CharacterSheetWrapper.IAbbreviated character,
            bool isHub,
            bool isDailyChallenge)
        {
            ResumeRunInfo result = Create(ResultType.ForceSaveGame);
            result.SaveGameId = saveGameId;
            result.Character = character;
            result.IsSaveGameInHub = isHub;
            result.IsSaveGameDailyChallenge = isDailyChallenge;
            return result;
        }

        public static ResumeRunInfo CreateSaveGameWasOffline(CharacterSheetWrapper.IAbbreviated character)
        {
            ResumeRunInfo result = Create(ResultType.SaveGameWasOffline);
            result.Character = character;
            return result;
        }

        public static ResumeRunInfo CreateOfflineOutOfDate(OfflineOutOfDateInfo offlineOutOfDate)
        {
            ResumeRunInfo result = Create(ResultType.OfflineOutOfDate);
            result.OfflineOutOfDate = offlineOutOfDate;
            return result;
        }

        /// <summary>
        /// Asserts that result is one of the error values that carry no extra data;
        /// ErrorOfflinePlayerSaveOld is not in that set because it goes through the overload that
        /// takes a timestamp.
        /// </summary>
        public static ResumeRunInfo CreateError(ResultType result)
        {
            Log.Assert(LogGroups.Engine,
                result == ResultType.ErrorPlayerActivity
                || result == ResultType.ErrorSaveGame
                || result == ResultType.ErrorCharacterSheet
                || result == ResultType.ErrorOfflinePlayerSaveNotFound
                || result == ResultType.ErrorPlayerData
            );
            return Create(result);
        }

        /// <summary>
        /// Overload for the one error that carries a timestamp, which is stored in TimeStamp after
        /// the assertion.
        /// </summary>
        public static ResumeRunInfo CreateError(
            ResultType result,
            System.DateTimeOffset timeStamp
        )
        {
            Log.Assert(LogGroups.Engine,
                result == ResultType.ErrorOfflinePlayerSaveOld
            );
            ResumeRunInfo ret = Create(result);
            ret.TimeStamp = timeStamp;
            return ret;
        }

        /// <summary>
        /// Single construction point for every factory, setting Result through the object
        /// initializer before the caller fills other properties.
        /// </summary>
        private static ResumeRunInfo Create(ResultType result)
        {
            return new ResumeRunInfo { Result = result };
        }

        /// <summary>
        /// Replaces any earlier description with a new one built field by field from the header;
        /// header's properties are read directly, so a null header throws.
        /// </summary>
        public void SetDescription(SaveGameHeader header)
        {
            Description = new RunDescription(
                header.CharacterClassDataId,
                header.IsRankedRun,
                header.RunDifficulty,
                header.StageDataId,
                header.NumStagesVisited,
                header.NumChunksUnlocked,
                header.NumChunksInStage,
                header.HasClearedCurrentChunk,
                header.VillainGuid,
                header.FirstBookGuid,
                header.SecondBookGuid,
                header.FirstBookMutatorGuid,
                header.SecondBookMutatorGuid,
                header.IsDailyChallenge,
                header.IsAuthoredChallenge
            );
        }
    }
    
    public static class ResumeRunInfoResultTypeExtensions
    {
        /// <summary>
        /// Matches exactly the six Error values; every other value, including OfflineOutOfDate and
        /// SaveGameWasOffline, returns false.
        /// </summary>
        public static bool IsAnError(this ResumeRunInfo.ResultType result)
        {
            switch (result)
            {
                case ResumeRunInfo.ResultType.ErrorPlayerActivity:
                case ResumeRunInfo.ResultType.ErrorSaveGame:
                case ResumeRunInfo.ResultType.ErrorCharacterSheet:
                case ResumeRunInfo.ResultType.ErrorOfflinePlayerSaveNotFound:
                case ResumeRunInfo.ResultType.ErrorOfflinePlayerSaveOld:
                case ResumeRunInfo.ResultType.ErrorPlayerData:
                    return true;
                default:
                    return false;
            }
        }
    }
}
