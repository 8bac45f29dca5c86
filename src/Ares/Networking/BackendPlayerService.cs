/*
 * Wraps the backend's player resource. Each request method builds a route under "players" and
 * fills a RequestParams with the core flag, the route, an optional body and, in some cases, an
 * attempt count. It hands that to the injected IHttpRequest as a GET, POST, PUT or DELETE and
 * turns the JSON reply into a typed wrapper for the caller's callback. Reads of player data and
 * character sheets go through one deserializer that also reports a DisconnectReason. The Save*
 * methods never touch the network; they park each wrapper in a per-player SaveCache and mark it
 * dirty. ProcessCachedData or SavePlayerCachedData later folds a cache into one
 * PlayerCharacterSaveRequestData and sends it through SavePlayerDataAndCharacterSheet.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LansaLix.ReplaySystem;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// The save caches are instance state, so cached saves belong to one service instance, while
    /// the StringBuilder used for routes is static and shared by every instance.
    /// </summary>
    public sealed class BackendPlayerService : BackendServiceBase
    {
        /// <summary>
        /// Request shape shared by most reads and by the cached saves: playerId and characterId
        /// pick the route, and GetPlayerData also posts the whole object as the body, so the
        /// remaining fields reach the server only that way. The empty-string defaults mean an unset
        /// characterId drops the characters segment in GetPlayerCharacterRoute instead of leaving a
        /// null.
        /// </summary>
        public sealed class PlayerRequestData
        {
            public bool isServerHubRequest = false;
            public string playerId = "";
            public string playerDisplayName = "";
            public string characterId = "";
            public string characterClassId = "";
            public string partyId = "";
        }

        /// <summary>
        /// Body of the full save PUT. Both wrappers start non-null so SaveCachedData can write JSON
        /// strings straight into their fields; any field it does not set keeps the wrapper's
        /// default.
        /// </summary>
        public sealed class PlayerCharacterSaveRequestData
        {
            public string playerId = "";
            public string characterId = "";
            public PlayerDataWrapper playerData = new PlayerDataWrapper();
            public CharacterSheetWrapper characterData = new CharacterSheetWrapper();
        }

        public sealed class PlayerSuspensionStateSaveRequestData
        {
            public string playerId = "";
            public PlayerSuspension playerSuspension = new PlayerSuspension();
        }

        /// <summary>
        /// Sent as the body when setting or clearing the save game; only playerId feeds the route,
        /// and GetPlayerSaveGame sends no body at all.
        /// </summary>
        public sealed class PlayerSaveGameRequestData
        {
            public int saveGameId = 0;
            public int saveGameSaltedHash = 0;
            public string playerId = "";
        }

        public sealed class PlayerCopyRequestData
        {
            public string sourceEnvironment = "";
            public string destinationEnvironment = "";
            public string destinationSeasonSuffix = "";
            public string sourcePlayerId = "";
            public string destinationPlayerId = "";
        }

        public sealed class SearchForCharacterRequestData
        {
            public bool isFullName = false;
            public string characterName = "";
        }

        public sealed class PlayerDeleteAllRequestData
        {
            public string playerId = "";
        }

        public sealed class RenameCharacterRequestData
        {
            public string playerId = "";
            public string characterId = "";
            public string newName = "";
        }

        public sealed class SavePendingCharacterPlayerRecordRequestData
        {
            public string playerId = "";
            public string characterId = "";
            public string operation = "";
            public string playerRecordGuid = "";
        }

        /// <summary>
        /// ModifyBlockList sends one PUT for both directions, so the isBlock flag in this body is
        /// what tells blocking from unblocking, with the target named by both display name and
        /// player id.
        /// </summary>
        public sealed class BlockListRequestData
        {
            public bool isBlock = false;
            public string playerId = "";
            public string targetCharacterDisplayName = "";
            public string targetPlayerId = "";
        }

        public sealed class FriendsActivityRequestData
        {
            public string playerId = "";
            /// <summary>
            /// Starts as an empty array rather than null, so a request for a player with no friends
            /// still carries a list.
            /// </summary>
            public string[] friendPlayerIds = new string[0];
        }

        /// <summary>
        /// Carries the only playerId the cheating report request has, since its route has no player
        /// segment.
        /// </summary>
        public sealed class SaveOfflineCheatingReportRequestData
        {
            public string playerId = "";
            public string cheatReportJson = "";
        }

        public sealed class PlayerOnlineSessionCountRequestData
        {
            public int sessionCount;
            public string playerId = "";
        }

        public sealed class CopyArchivePlayerDataRequestData
        {
            public string archivedPlayerDataKey = "";
            public string destinationPlayerId = "";
            public string destinationEnvironment = "";
            public string destinationSeasonSuffix = "";
        }

        /// <summary>
        /// Built inside ResetPlayerData from its three arguments rather than by callers.
        /// </summary>
        public sealed class ResetPlayerRequestData
        {
            public string playerId = "";
            public string characterId = "";
            public string characterClassId = "";
        }

        public sealed class UpdatePlayerNameChangeBanRequestData
        {
            public bool isBanned = false;
            public string playerId = "";
        }

        /// <summary>
        /// Static, so one builder serves every instance; GetPlayerCharacterRoute clears it first
        /// and takes the string out before returning.
        /// </summary>
        private static readonly StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Prefix of every route this service builds.
        /// </summary>
        protected override string BaseResource => "players";
        /// <summary>
        /// Copied into the isCore field of every RequestParams below.
        /// </summary>
        protected override bool IsCore => true;

        // List of player + characters we are caching saveable data for -- 
        // We're using this so that we can store multiple players' data (not just the local player) 
        // in case the player switches character, logs off, etc.
        private readonly List<SaveCache> saveCaches = new List<SaveCache>();

        /// <summary>
        /// The base class keeps the request sender that every network method reaches through
        /// HttpRequest.
        /// </summary>
        public BackendPlayerService(IHttpRequest httpRequest) : base(httpRequest) { }

        /// <summary>
        /// Appends the optional character segment and then the raw suffix. Example: "p1", "c9",
        /// "/suspension" gives players/p1/characters/c9/suspension, while an empty characterId
        /// gives players/p1/suspension. The suffix must carry its own leading slash.
        /// </summary>
        private string GetPlayerCharacterRoute(
            string playerId, string characterId, string append = "")
        {
            // The builder is static and reused, so without this clear the previous route's text
            // would prefix this one.
            sb.Clear();
            sb.Append(this.BaseResource + "/" + playerId);

            // Null or empty characterId both skip the characters segment, leaving a player-level
            // route.
            if (!string.IsNullOrEmpty(characterId))
            {
                sb.Append("/characters/" + characterId);
            }

            if (!string.IsNullOrEmpty(append))
            {
                sb.Append(append);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Convenience overload that reads playerId and characterId out of the request object.
        /// </summary>
        private string GetPlayerCharacterRoute(
            PlayerRequestData requestData, string append = "")
        {
            return this.GetPlayerCharacterRoute(
                requestData.playerId, requestData.characterId, append);
        }

        /// <summary>
        /// Uses POST with the request object as body, unlike GetCharacterSheet, and honours
        /// maxAttempts. The callback gets BackendFailure when the HTTP call fails, Unknown after a
        /// clean parse, or LoadCharacterFailed when parsing throws; playerData is null when the
        /// HTTP call fails.
        /// </summary>
        public void GetPlayerData(
            PlayerRequestData requestData,
            int maxAttempts = 1,
            Action<RequestResult, PlayerDataWrapper, DisconnectReason> onComplete = null)
        {
            var route = this.GetPlayerCharacterRoute(requestData);

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.maxAttempts = maxAttempts;
            args.route = route;
            args.body = requestData;
            args.onComplete = (result, json) =>
            {
                // Default for the transport-failure path, where the deserializer never runs to
                // overwrite it.
                var reason = DisconnectReason.BackendFailure;
                PlayerDataWrapper playerData = null;
                if (result.Success)
                {
                    result = this.DeserializePlayerOrCharacter(
                        json,
                        ref playerData,
                        out reason);
                }
                onComplete?.Invoke(result,
                    playerData,
                    reason);
            };

            this.HttpRequest.Post(args);
        }

        /// <summary>
        /// Same route as GetPlayerData but a GET with no body; maxAttempts is not set here, so
        /// whatever RequestParams defaults to applies.
        /// </summary>
        public void GetCharacterSheet(
            PlayerRequestData requestData,
            Action<RequestResult, CharacterSheetWrapper, DisconnectReason> onComplete)
        {
            var route = this.GetPlayerCharacterRoute(requestData);

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.onComplete = (result, json) =>
            {
                var reason = DisconnectReason.BackendFailure;
                CharacterSheetWrapper characterSheet = null;
                if (result.Success)
                {
                    result = this.DeserializePlayerOrCharacter(
                        json,
                        ref characterSheet,
                        out reason);
                }
                onComplete?.Invoke(result, characterSheet, reason);
            };

            this.HttpRequest.Get(args);
        }

        /// <summary>
        /// Passes an empty characterId plus the suffix to reach the character list, e.g.
        /// players/p1/characters. The full list wrapper is handed back typed as its IAbbreviated
        /// view, and the DisconnectReason the deserializer computes is dropped.
        /// </summary>
        public void GetCharactersAbbreviated(
            PlayerRequestData requestData,
            Action<RequestResult, CharacterSheetListWrapper.IAbbreviated> onComplete)
        {
            var route = this.GetPlayerCharacterRoute(requestData.playerId, string.Empty, "/characters");

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.onComplete = (result, json) =>
            {
                var reason = DisconnectReason.BackendFailure;
                CharacterSheetListWrapper list = null;
                if (result.Success)
                {
                    result = this.DeserializePlayerOrCharacter(json, ref list, out reason);
                }
                onComplete?.Invoke(result, list);
            };

            this.HttpRequest.Get(args);
        }

        // "InPlace" would be a more accurate name since it also calls DeserializeDetails()
        private RequestResult DeserializePlayerOrCharacter<T>(
            string json,
            ref T playerDataOrCharacterSheet,
            out DisconnectReason reason)
            where T : IDeserializeDetails
        {
            // The profiling sample spans both the JSON parse and the DeserializeDetails pass, so
            // its timing covers the two steps together.
            using (var _ = new ProfilingUtils.Sample(nameof(DeserializePlayerOrCharacter)))
            {
                try
                {
                    // Set before anything can throw so the out parameter is assigned on the
                    // success path; the catch assigns its own value.
                    reason = DisconnectReason.Unknown;
                    // Replaces whatever the ref argument held. If DeserializeDetails then throws,
                    // the ref argument still holds this object, so callers must go by the returned
                    // result rather than by a null check.
                    playerDataOrCharacterSheet = JsonSerializerShared.Deserialize<T>(json);
                    playerDataOrCharacterSheet.DeserializeDetails();
                    return new RequestResult(true);
                }
                catch (Exception e)
                {
                    // Any exception, from parsing or from DeserializeDetails, is logged and turned
                    // into a failed result with LoadCharacterFailed instead of escaping into the
                    // HTTP callback.
                    Log.Error(LogGroups.Engine, $"DeserializePlayerOrCharacter failed: {e}");
                    reason = DisconnectReason.LoadCharacterFailed;
                    return new RequestResult(false);
                }
            }
        }

        /// <summary>
        /// Normalises a display name before it is sent to the backend; CreateCharacterSheet applies
        /// it to the name it sends.
        /// </summary>
        public static string PruneCharacterName(string characterName)
        {
            // \W matches every non-word character, so spaces, hyphens and punctuation vanish while
            // letters, digits and underscores stay: "Sir Lance-lot!" becomes "SirLancelot". A null
            // name makes Regex.Replace throw ArgumentNullException.
            string newName = Regex.Replace(characterName, @"\W", string.Empty);
            // The cut happens after stripping, so the limit applies to the cleaned name: a
            // 17-character result keeps characters 0 to 13 through the range 0..14.
            if (newName.Length > 14)
            {
                newName = newName[0..14];
            }

            return newName;
        }

        /// <summary>
        /// Only playerId and characterClassId are read from requestData. The class and identity
        /// wrappers are serialized into JSON strings nested inside the create body, with the name
        /// pruned first, and the reply is parsed into the new sheet, null on failure.
        /// </summary>
        public void CreateCharacterSheet(
            PlayerRequestData requestData,
            string characterName,
            Action<RequestResult, CharacterSheetWrapper> onComplete)
        {
            var args = new CharacterCreateWrapper()
            {
                playerId = requestData.playerId,
                characterClassJson = JsonSerializerShared.Serialize(
                    new CharacterClassWrapper(3, requestData.characterClassId, string.Empty)),
                characterIdentityJson = JsonSerializerShared.Serialize(
                    new CharacterIdentityWrapper(3, PruneCharacterName(characterName)))
            };

            // Always the plain character collection route, players/{playerId}/characters, with no
            // character id.
            var route = this.BaseResource
                + "/" + requestData.playerId + "/characters";
            
            RequestParams request = new RequestParams();
            request.isCore = IsCore;
            request.route = route;
            request.body = args;
            request.onComplete = (result, json) =>
            {
                CharacterSheetWrapper wrapper = null;
                if (result.Success)
                {
                    wrapper = JsonSerializerShared.Deserialize<CharacterSheetWrapper>(json);
                }
                onComplete?.Invoke(result, wrapper);
            };

            this.HttpRequest.Post(request);
        }

        /// <summary>
        /// PUTs the whole save body to the character route, or to the player route when characterId
        /// is empty: a player-only cache gives players/p1. Only the result reaches the callback,
        /// and any reply body is ignored. SaveCachedData calls this with two attempts.
        /// </summary>
        public void SavePlayerDataAndCharacterSheet(
            PlayerCharacterSaveRequestData requestData,
            int maxAttempts = 1,
            Action<RequestResult> onComplete = null)
        {
            var route = this.GetPlayerCharacterRoute(
                requestData.playerId,
                requestData.characterId);
            
            RequestParams request = new RequestParams();
            request.isCore = IsCore;
            request.maxAttempts = maxAttempts;
            request.route = route;
            request.body = requestData;
            request.onComplete = (result, json) =>
            {
                onComplete?.Invoke(result);
            };

            this.HttpRequest.Put(request);
        }

        /// <summary>
        /// Shares the save body and PUT verb with SavePlayerDataAndCharacterSheet but targets the
        /// applyofflineprogress suffix and parses the reply into an ApplyOfflineProgressWrapper,
        /// null on failure. It bypasses the save cache entirely.
        /// </summary>
        public void ApplyOfflineProgress(
            PlayerCharacterSaveRequestData requestData,
            int maxAttempts = 1,
            Action<RequestResult, ApplyOfflineProgressWrapper> onComplete = null)
        {
            var route = this.GetPlayerCharacterRoute(
                requestData.playerId,
                requestData.characterId,
                "/applyofflineprogress");
            
            RequestParams request = new RequestParams();
            request.isCore = IsCore;
            request.maxAttempts = maxAttempts;
            request.route = route;
            request.body = requestData;
            request.onComplete = (result, json) =>
            {
                ApplyOfflineProgressWrapper wrapper = null;
                if (result.Success)
                {
                    wrapper = JsonSerializerShared.Deserialize<ApplyOfflineProgressWrapper>(json);
                }

                onComplete?.Invoke(result, wrapper);
            };

            this.HttpRequest.Put(request);
        }

        /// <summary>
        /// Keys for the SaveCache dictionaries. Stats and Records sit in both dictionaries, so the
        /// same key lands on the player side or the character side depending on whether
        /// CacheSaveData receives a characterId.
        /// </summary>
        private enum SaveRequestType
        {
            Inventory,
            Ability,
            Decks,
            Stats,
            BoostedXp,
            Loot,
            Records,
            Quests,
            Lore,
            Class,
            Seasons,
            AnalyticsReference,
            Friendship,
            CosmeticVault,
            PlayerReset,
        }

        /// <summary>
        /// One cache per player id, holding the latest wrapper of each kind, a Dirty flag for data
        /// written since the last save was issued, and a timer that tells ProcessCachedData whether
        /// this cache is due.
        /// </summary>
        private class SaveCache
        {
            /// <summary>
            /// Key list built once from a throwaway instance's default dictionary and kept in a
            /// static field shared by all caches; ClearData loops over this copy so it assigns into
            /// PlayerData without enumerating the dictionary it is changing.
            /// </summary>
            private static List<SaveRequestType> playerDataKeys;
            private static List<SaveRequestType> PlayerDataKeys
            {
                get
                {
                    // The ?? keeps an existing list, so only the first call pays for a throwaway
                    // SaveCache.
                    var keys = playerDataKeys ?? new List<SaveRequestType>(new SaveCache("").PlayerData.Keys);
                    playerDataKeys = keys;
                    return keys;
                }
            }

            /// <summary>
            /// Same lazy, static pattern for the character dictionary's keys, used by ClearData in
            /// the same way.
            /// </summary>
            private static List<SaveRequestType> characterDataKeys;
            private static List<SaveRequestType> CharacterDataKeys
            {
                get
                {
                    var keys = characterDataKeys ?? new List<SaveRequestType>(new SaveCache("").CharacterData.Keys);
                    characterDataKeys = keys;
                    return keys;
                }
            }

            /// <summary>
            /// Every lookup in the service compares this case-insensitively, so ids that differ
            /// only in case share one cache.
            /// </summary>
            public string PlayerId { get; private set; }
            /// <summary>
            /// Overwritten by each character-side write, so a save sends all character entries
            /// under the id written last; it stays empty for a cache that has only had player-side
            /// writes.
            /// </summary>
            public string CharacterId { get; set; } = "";
            /// <summary>
            /// Set by CacheSaveData and reset by Clear as soon as a save is issued, so it reads
            /// true only for data cached since then.
            /// </summary>
            public bool Dirty { get; set; } = false;
            private readonly int SaveDelaySeconds = 10; // How long you should wait to save this cached data
            
            /// <summary>
            /// Its expiry is the whole of IsTimeToSave; UpdateTimeToSave drives it and Clear resets
            /// it.
            /// </summary>
            private SimpleSecsExpirationTimer TimeToSaveTimer { get; } = new SimpleSecsExpirationTimer(false, ReplayEntryType.TimeToSaveTimerIsExpired, ReplayEntryType.TimeToSaveTimerStopTime);

            /// <summary>
            /// Every key exists from construction with a null value. Null means nothing to send,
            /// because the type patterns in SaveCachedData skip null entries.
            /// </summary>
            public Dictionary<SaveRequestType, System.Object> PlayerData = new Dictionary<SaveRequestType, object>()
            {
                { SaveRequestType.Records, null },
                { SaveRequestType.Seasons, null },
                { SaveRequestType.Stats, null },
                { SaveRequestType.BoostedXp, null },
                { SaveRequestType.CosmeticVault, null },
                { SaveRequestType.PlayerReset, null },
            };

            /// <summary>
            /// Same null-means-unset convention for per-character data.
            /// </summary>
            public Dictionary<SaveRequestType, System.Object> CharacterData = new Dictionary<SaveRequestType, object>()
            {
                { SaveRequestType.Inventory, null },
                { SaveRequestType.Ability, null },
                { SaveRequestType.Decks, null },
                { SaveRequestType.Stats, null },
                { SaveRequestType.Loot, null },
                { SaveRequestType.Records, null },
                { SaveRequestType.Quests, null },
                { SaveRequestType.Lore, null },
                { SaveRequestType.Class, null },
                { SaveRequestType.AnalyticsReference, null },
                { SaveRequestType.Friendship, null },
            };

            public SaveCache(string playerId)
            {
                this.PlayerId = playerId;
            }

            public bool IsTimeToSave()
            {
                return TimeToSaveTimer.IsExpired();
            }

            /// <summary>
            /// Called on every cache write. With ShouldSaveImmediately returning true the timer is
            /// marked expired, so the next ProcessCachedData pass sends the cache; otherwise the
            /// restart would push the save SaveDelaySeconds past the latest write.
            /// </summary>
            public void UpdateTimeToSave()
            {
                if (ShouldSaveImmediately())
                {
                    TimeToSaveTimer.SetExpired();
                    return;
                }

                TimeToSaveTimer.Restart(this.SaveDelaySeconds);
            }

            /// <summary>
            /// Resets scheduling only. The cached objects stay, so after a failed save they are
            /// still there for the next save that reaches this cache.
            /// </summary>
            public void Clear()
            {
                TimeToSaveTimer.Clear();
                this.Dirty = false;
            }

            /// <summary>
            /// Nulls every value but keeps the keys, so later writes and the asserts in
            /// CacheSaveData still find each entry.
            /// </summary>
            public void ClearData()
            {
                foreach (var key in PlayerDataKeys)
                {
                    this.PlayerData[key] = null;
                }

                foreach (var key in CharacterDataKeys)
                {
                    this.CharacterData[key] = null;
                }
            }

            static bool ShouldSaveImmediately()
            {
                // In an abundance of caution, we are always going to save immediately.
                // The save diff logic that sends the request only pushes data that has only really changed since the last save,
                // so writes aren't as bad as they could be.
                // The only real problem for our infrastructure is making sure that we have the resources to handle the extra writes.
                // This change will act somewhat like a canary to see if there are issues.
                return true;
            }
        }

        #region SaveCache
        /// <summary>
        /// Every Save* method funnels here. It finds the player's cache by a case-insensitive
        /// linear scan or creates one, stores the body under requestType, then marks the cache due
        /// and dirty. A later write of the same type replaces the earlier object, so only the
        /// newest wrapper is sent.
        /// </summary>
        private void CacheSaveData(SaveRequestType requestType, string playerId, string characterId, System.Object body)
        {
            using var _ = new ProfilingUtils.Sample(nameof(this.CacheSaveData));

            // A null value is how the cache marks an entry as having nothing to send, so a null
            // body would silently drop that entry from the next save.
            Log.Assert(LogGroups.Networking, body != null, "Body cannot be null");
            SaveCache saveCache = null;
            foreach (var cache in this.saveCaches)
            {
                if (cache.PlayerId.Equals(playerId, StringComparison.OrdinalIgnoreCase))
                {
                    saveCache = cache;
                    break;
                }
            }

            // If we didn't find one we need to create it
            if (saveCache == null)
            {
                saveCache = new SaveCache(playerId);
                this.saveCaches.Add(saveCache);
            }

            // A non-empty characterId sends the write to CharacterData and records that id on the
            // cache; an empty one, as the SavePlayer* methods pass, sends it to PlayerData.
            if (!string.IsNullOrEmpty(characterId))
            {
                saveCache.CharacterId = characterId;
                // Flags a type that has no slot on this side; the indexer assignment below would
                // still add the key.
                Log.Assert(LogGroups.Networking, saveCache.CharacterData.ContainsKey(requestType), $"Character data save cache does not contain an entry for {requestType}");
                saveCache.CharacterData[requestType] = body;
            }
            else
            {
                Log.Assert(LogGroups.Networking, saveCache.PlayerData.ContainsKey(requestType), $"Player data save cache does not contain an entry for {requestType}");
                saveCache.PlayerData[requestType] = body;
            }
            // Both steps are needed: the timer makes the cache due for the next pass, and Dirty
            // keeps an in-flight save's success callback from wiping this new data.
            saveCache.UpdateTimeToSave();
            saveCache.Dirty = true;
        }


        /// <summary>
        /// Folds one cache into a single PUT. It returns true without sending when the timer has
        /// not expired and the save is not forced; otherwise it returns the success of the backend
        /// call.
        /// </summary>
        private async Task<bool> SaveCachedData(SaveCache saveCache, bool forceSave)
        {
            // Don't need to refresh the data if hasn't hit cache
            if (saveCache.IsTimeToSave() == false && forceSave == false)
            {
                // Not time to save, no need to continue
                return true;
            }

            // A fresh request for every save, so fields whose cache entries are null keep the
            // wrappers' defaults.
            PlayerCharacterSaveRequestData requestData = new PlayerCharacterSaveRequestData();
            requestData.playerId = saveCache.PlayerId;
            requestData.characterId = saveCache.CharacterId;

            // Each non-null player entry is serialized into its own JSON string field; the
            // is-patterns skip null slots and objects of any other type.
            foreach (var entry in saveCache.PlayerData)
            {
                var type = entry.Key;
                var obj = entry.Value;
                switch (type)
                {
                    case SaveRequestType.Stats:
                        if (obj is StatsWrapper playerStatsWrapper)
                        {
                            requestData.playerData.statsJson = JsonSerializerShared.Serialize(playerStatsWrapper);
                            // Unforced saves come from ProcessCachedData with its default
                            // argument, and each case logs this warning whenever it sends data on
                            // such a save.
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.BoostedXp:
                        if (obj is BoostedXpWrapper boostedXpWrapper)
                        {
                            requestData.playerData.boostedXpJson = JsonSerializerShared.Serialize(boostedXpWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.Records:
                        if (obj is RecordsWrapper playerRecordsWrapper)
                        {
                            requestData.playerData.recordsJson = JsonSerializerShared.Serialize(playerRecordsWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.Seasons:
                        if (obj is SeasonsWrapper seasonsWrapper)
                        {
                            requestData.playerData.seasonsJson = JsonSerializerShared.Serialize(seasonsWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.CosmeticVault:
                        if (obj is CosmeticVaultWrapper cosmeticVaultWrapper)
                        {
                            requestData.playerData.cosmeticVaultJson = JsonSerializerShared.Serialize(cosmeticVaultWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.PlayerReset:
                        if (obj is PlayerResetWrapper playerResetWrapper)
                        {
                            requestData.playerData.resetJson = JsonSerializerShared.Serialize(playerResetWrapper);
                            if (forceSave == false)
                            {
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                }
            }

            // Stats and Records are read again here from CharacterData into the character sheet,
            // so the player and character copies of these types travel side by side in one
            // request.
            foreach (var entry in saveCache.CharacterData)
            {
                var type = entry.Key;
                var obj = entry.Value;
                switch (type)
                {
                    case SaveRequestType.Inventory:
                        if (obj is InventoryWrapper inventoryWrapper)
                        {
                            requestData.characterData.inventoryJson = JsonSerializerShared.Serialize(inventoryWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.Stats:
                        if (obj is StatsWrapper characterStatsWrapper)
                        {
                            requestData.characterData.statsJson = JsonSerializerShared.Serialize(characterStatsWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.Loot:
                        if (obj is LootWrapper lootWrapper)
                        {
                            requestData.characterData.lootJson = JsonSerializerShared.Serialize(lootWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.Records:
                        if (obj is RecordsWrapper characterRecordsWrapper)
                        {
                            requestData.characterData.recordsJson = JsonSerializerShared.Serialize(characterRecordsWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.Quests:
                        if (obj is QuestsWrapper questsWrapper)
                        {
                            requestData.characterData.questsJson = JsonSerializerShared.Serialize(questsWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.Lore:
                        if (obj is LoreWrapper loreWrapper)
                        {
                            requestData.characterData.loreJson = JsonSerializerShared.Serialize(loreWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false. The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.AnalyticsReference:
                        if (obj is AnalyticsReferenceWrapper analyticsReferenceWrapper)
                        {
                            requestData.characterData.analyticsReferenceJson = JsonSerializerShared.Serialize(analyticsReferenceWrapper);
                            // The UpdatePlayerAnalyticsReferenceNode is called from multiple places
                            // If an operation is canceled before it starts, it can save with forceSave == false
                            // This is expected, so we don't need to spam logs with warnings
                        }
                        break;
                    case SaveRequestType.Class:
                        if (obj is CharacterClassWrapper characterClassWrapper)
                        {
                            requestData.characterData.characterClassJson = JsonSerializerShared.Serialize(characterClassWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false.  The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                    case SaveRequestType.Friendship:
                        if (obj is FriendshipWrapper friendshipWrapper)
                        {
                            requestData.characterData.friendshipJson = JsonSerializerShared.Serialize(friendshipWrapper);
                            if (forceSave == false)
                            {
                                // The way we have it set up now, we expect this to not happen.
                                Log.Warning(LogGroups.Networking, $"Player save data saved with forceSave false. The way we have it set up now, we expect this to not happen.");
                            }
                        }
                        break;
                }
            }

            // Need a completion source for the Async Task to resolve on
            TaskCompletionSource<bool> requestCompletion = new TaskCompletionSource<bool>();
            // Two attempts for the cache flush. The lambda runs when the backend answers, which
            // can be after the Clear call below.
            this.SavePlayerDataAndCharacterSheet(requestData, 2, (RequestResult result) =>
            {
                if (result.Success)
                {
                    // If we did NOT get dirty again since the last save request, then we want to clear the saved data
                    // It is possible we got dirty again during the save, if so then we want to keep the data so the next save cycle works off this data as well.
                    if (saveCache.Dirty == false)
                    {
                        saveCache.ClearData();
                    }
                }
                // Completed on success and on failure alike, so the awaiting caller gets a bool
                // once the callback runs.
                requestCompletion.SetResult(result.Success);
            });
            // Runs right after the request is issued, not in the callback. Dirty goes false now,
            // so any CacheSaveData call while the request is in flight sets it true again, and the
            // success callback then keeps the data for the next save.
            saveCache.Clear();

            // Wait for the save request to complete
            await requestCompletion.Task.RecPlayAwait();
            // Then return the result of the save
            // This can tie up the event processing if the task lags behind more then the timeout
            return requestCompletion.Task.Result;
        }

        /// <summary>
        /// Reports the Dirty flag of the first matching cache, not whether its dictionaries hold
        /// objects. While a save is in flight with no newer writes it returns false even though
        /// data is still cached. An unknown player gives false.
        /// </summary>
        public bool HasAnyCachedData(string playerId)
        {
            foreach (var saveCache in this.saveCaches)
            {
                if (saveCache.PlayerId.Equals(playerId, StringComparison.OrdinalIgnoreCase))
                {
                    return saveCache.Dirty;
                }
            }

            return false;
        }

        /// <summary>
        /// Forces a save of the one cache whose id matches, so at most one task is collected.
        /// characterId appears only in the log line; the cache saves under its own CharacterId.
        /// With no matching cache the list is empty, WhenAll finishes at once, and the method
        /// returns true.
        /// </summary>
        public async Task<bool> SavePlayerCachedData(string playerId, string characterId)
        {
            Log.Info(LogGroups.Networking, $"Saving player cached data for playerId {playerId} - characterId {characterId}");
            var tasks = new List<Task<bool>>();
            foreach (var saveCache in this.saveCaches)
            {
                if (saveCache.PlayerId.Equals(playerId, StringComparison.OrdinalIgnoreCase))
                {
                    var saveTask = this.SaveCachedData(saveCache, true);
                    tasks.Add(saveTask);
                    break;
                }
            }

            // Wait for all the tasks to complete
            await Task.WhenAll(tasks).RecPlayAwait();
            // All tasks have finished after WhenAll, so reading Result here does not block.
            foreach (var task in tasks)
            {
                if (!task.Result)
                {
                    // early out
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts a save for every cache without awaiting any of them. With forceSave false, only
        /// caches whose timer has expired send; the rest return true at once.
        /// </summary>
        public void ProcessCachedData(bool forceSave = false)
        {
            foreach (var saveCache in this.saveCaches)
            {
                // We aren't going to wait for these tasks to complete since they aren't required to ensure the in game functionality behaves properly
                this.SaveCachedData(saveCache, forceSave);
            }
        }
        #endregion

        /// <summary>
        /// Character-side write: it uses requestData.characterId, so an empty characterId would
        /// file the inventory under PlayerData, where the assert reports no Inventory slot.
        /// </summary>
        public void SaveInventory(PlayerRequestData requestData, InventoryWrapper inventory)
        {
            this.CacheSaveData(SaveRequestType.Inventory, requestData.playerId, requestData.characterId, inventory);
        }

        /// <summary>
        /// Same Stats key as SavePlayerStats; passing the characterId routes it to CharacterData
        /// instead.
        /// </summary>
        public void SaveCharacterStats(
            PlayerRequestData requestData,
            StatsWrapper stats)
        {
            this.CacheSaveData(SaveRequestType.Stats, requestData.playerId, requestData.characterId, stats);
        }

        /// <summary>
        /// Forces an empty characterId so the stats land in PlayerData even when requestData names
        /// a character.
        /// </summary>
        public void SavePlayerStats(
            PlayerRequestData requestData,
            StatsWrapper stats)
        {
            this.CacheSaveData(SaveRequestType.Stats, requestData.playerId, string.Empty, stats);
        }

        /// <summary>
        /// Player-side only; the characterId in requestData is ignored.
        /// </summary>
        public void SavePlayerBoostedXp(
            PlayerRequestData requestData,
            BoostedXpWrapper boostedXp)
        {
            this.CacheSaveData(SaveRequestType.BoostedXp, requestData.playerId, string.Empty, boostedXp);
        }

        /// <summary>
        /// Player-side only; the characterId in requestData is ignored.
        /// </summary>
        public void SavePlayerCosmeticVault(
            PlayerRequestData requestData,
            CosmeticVaultWrapper cosmeticVault)
        {
            this.CacheSaveData(SaveRequestType.CosmeticVault, requestData.playerId, string.Empty, cosmeticVault);
        }

        /// <summary>
        /// Caches the reset wrapper for the next flush; ResetPlayerData sends a separate reset
        /// request at once instead.
        /// </summary>
        public void SavePlayerReset(
            PlayerRequestData requestData,
            PlayerResetWrapper playerResetWrapper)
        {
            this.CacheSaveData(SaveRequestType.PlayerReset, requestData.playerId, string.Empty, playerResetWrapper);
        }

        /// <summary>
        /// Character-side write of the loot wrapper under the Loot key.
        /// </summary>
        public void SaveLoot(
            PlayerRequestData requestData,
            LootWrapper firstTimeLoots)
        {
            this.CacheSaveData(SaveRequestType.Loot, requestData.playerId, requestData.characterId, firstTimeLoots);
        }

        /// <summary>
        /// Character-side counterpart of SavePlayerRecords under the shared Records key.
        /// </summary>
        public void SaveCharacterRecords(
            PlayerRequestData requestData,
            RecordsWrapper records)
        {
            this.CacheSaveData(SaveRequestType.Records, requestData.playerId, requestData.characterId, records);
        }

        /// <summary>
        /// Forces an empty characterId so the records land in PlayerData.
        /// </summary>
        public void SavePlayerRecords(
            PlayerRequestData requestData,
            RecordsWrapper records)
        {
            this.CacheSaveData(SaveRequestType.Records, requestData.playerId, string.Empty, records);
        }

        /// <summary>
        /// Character-side write under the Quests key.
        /// </summary>
        public void SaveCharacterQuests(
            PlayerRequestData requestData,
            QuestsWrapper quests)
        {
            this.CacheSaveData(SaveRequestType.Quests, requestData.playerId, requestData.characterId, quests);
        }

        /// <summary>
        /// Character-side write under the Lore key.
        /// </summary>
        public void SaveLore(
            PlayerRequestData requestData,
            LoreWrapper lore)
        {
            this.CacheSaveData(SaveRequestType.Lore, requestData.playerId, requestData.characterId, lore);
        }

        /// <summary>
        /// Wraps the season here, so callers pass the raw Season and the cache holds the
        /// SeasonsWrapper type that SaveCachedData expects.
        /// </summary>
        public void SavePlayerSeasons(
            PlayerRequestData requestData,
            Season season)
        {
            this.CacheSaveData(SaveRequestType.Seasons, requestData.playerId, string.Empty, new SeasonsWrapper(3, season));
        }

        /// <summary>
        /// Wraps the duration into the AnalyticsReferenceWrapper that SaveCachedData matches. Its
        /// flush case is the only one that does not warn on an unforced save.
        /// </summary>
        public void SaveAnalyticsReference(
            PlayerRequestData requestData,
            long currentLevelDurationSeconds)
        {
            this.CacheSaveData(SaveRequestType.AnalyticsReference, requestData.playerId, requestData.characterId, new AnalyticsReferenceWrapper(3, currentLevelDurationSeconds));
        }

        /// <summary>
        /// Character-side write under the Class key.
        /// </summary>
        public void SaveClass(
            PlayerRequestData requestData,
            CharacterClassWrapper characterClass)
        {
            this.CacheSaveData(SaveRequestType.Class, requestData.playerId, requestData.characterId, characterClass);
        }

        /// <summary>
        /// Character-side write under the Friendship key.
        /// </summary>
        public void SaveFriendship(
            PlayerRequestData requestData,
            FriendshipWrapper friendshipWrapper)
        {
            this.CacheSaveData(SaveRequestType.Friendship, requestData.playerId, requestData.characterId, friendshipWrapper);
        }

        /// <summary>
        /// GET on the suspension suffix, which follows the character segment when characterId is
        /// set: players/p1/characters/c9/suspension, else players/p1/suspension. The reply is
        /// parsed into a PlayerSuspensionWrapper, null on failure.
        /// </summary>
        public void GetPlayerSuspensionState(
            PlayerRequestData requestData,
            Action<RequestResult, PlayerSuspensionWrapper> onComplete)
        {
            var route = this.GetPlayerCharacterRoute(requestData, "/suspension");

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.onComplete = (result, json) =>
            {
                PlayerSuspensionWrapper playerSuspension = null;
                if (result.Success)
                {
                    playerSuspension = JsonSerializerShared.Deserialize<PlayerSuspensionWrapper>(json);
                }

                onComplete?.Invoke(result, playerSuspension);
            };

            this.HttpRequest.Get(args);
        }

        /// <summary>
        /// Builds its route by hand and always includes the characters segment, unlike
        /// GetPlayerCharacterRoute: p1 and c9 give players/p1/characters/c9/pendingplayerrecord. It
        /// is a DELETE with no body, and only the result is passed on.
        /// </summary>
        public void DeletePendingCharacterPlayerRecords(
            PlayerRequestData requestData,
            Action<RequestResult> onComplete = null)
        {
            var route = this.BaseResource
                + "/" + requestData.playerId
                + "/characters/" + requestData.characterId
                + "/pendingplayerrecord";

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.onComplete = (result, json) =>
            {
                onComplete?.Invoke(result);
            };

            this.HttpRequest.Delete(args);
        }

        /// <summary>
        /// GET sends no body, so of requestData only playerId is used.
        /// </summary>
        public void GetPlayerSaveGame(
            PlayerSaveGameRequestData requestData,
            Action<RequestResult, SaveGameWrapper> onComplete)
        {
            var route = this.BaseResource
                + "/" + requestData.playerId
                + "/savegame";

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.onComplete = (result, json) =>
            {
                SaveGameWrapper save = null;
                if (result.Success)
                {
                    save = JsonSerializerShared.Deserialize<SaveGameWrapper>(json);
                }
                onComplete?.Invoke(result, save);
            };
            this.HttpRequest.Get(args);
        }

        /// <summary>
        /// PUT to the same savegame route; saveGameId and saveGameSaltedHash travel in the body.
        /// </summary>
        public void SetPlayerSaveGame(
            PlayerSaveGameRequestData requestData,
            Action<RequestResult> onComplete)
        {
            var route = this.BaseResource
                + "/" + requestData.playerId
                + "/savegame";

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.body = requestData;
            args.onComplete = (result, json) =>
            {
                onComplete?.Invoke(result);
            };
            this.HttpRequest.Put(args);
        }

        /// <summary>
        /// DELETE on the same savegame route which, unlike the other two deletes here, carries the
        /// request object as body.
        /// </summary>
        public void ClearPlayerSaveGame(
            PlayerSaveGameRequestData requestData,
            Action<RequestResult> onComplete)
        {
            var route = this.BaseResource
                + "/" + requestData.playerId
                + "/savegame";

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.body = requestData;
            args.onComplete = (result, json) =>
            {
                onComplete?.Invoke(result);
            };
            this.HttpRequest.Delete(args);
        }

        /// <summary>
        /// Blocks or unblocks a player's character-named reward socials (seasonal banners, trinkets, etc.)
        /// </summary>
        public void ModifyBlockList(
            BlockListRequestData requestData,
            Action<RequestResult, BlockedListWrapper> onComplete)
        {
            // The route uses only the acting player's id; the target's identifiers and the isBlock
            // flag travel in the PUT body, and the reply is the resulting block list.
            var route = this.BaseResource + "/" + requestData.playerId + "/blocklist";

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.body = requestData;
            args.onComplete = (result, json) =>
            {
                BlockedListWrapper blockedList = null;
                if (result.Success)
                {
                    blockedList = JsonSerializerShared.Deserialize<BlockedListWrapper>(json);
                }
                onComplete?.Invoke(result, blockedList);
            };

            this.HttpRequest.Put(args);
        }

        /// <summary>
        /// Gets friends activity data for a player + a any number of friends
        /// </summary>
        public void GetFriendActivityData(
            FriendsActivityRequestData requestData,
            Action<RequestResult, FriendActivityListWrapper> onComplete)
        {
            // POST with the friend ids in the body; the reply is parsed into a
            // FriendActivityListWrapper, null on failure.
            var route = this.BaseResource + "/" + requestData.playerId + "/friends";

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.body = requestData;
            args.onComplete = (result, json) =>
            {
                FriendActivityListWrapper friendActivityData = null;
                if (result.Success)
                {
                    friendActivityData = JsonSerializerShared.Deserialize<FriendActivityListWrapper>(json);
                }
                onComplete?.Invoke(result, friendActivityData);
            };

            this.HttpRequest.Post(args);
        }

        /// <summary>
        /// This is for the SteamMTXController when a cheat is detected on purchase failure.
        /// This is the non-GC allocated path, it doesn't need the server to respond with a list of things to do
        /// </summary>
        public void SaveOfflineCheatingReport(
            SaveOfflineCheatingReportRequestData requestData,
            Action<RequestResult> onComplete)
        {
            // The only route here with no player segment: players/cheatingreport.
            var route = this.BaseResource + "/cheatingreport";

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.body = requestData;
            args.onComplete = (result, json) =>
            {
                onComplete?.Invoke(result);
            };

            this.HttpRequest.Post(args);
        }

        /// <summary>
        /// PUT with no body to players/{playerId}/sessioncount. On failure the callback receives a
        /// default-constructed wrapper rather than null; on success it gets the parsed reply.
        /// </summary>
        public void IncrementSessionCount(
           string playerId,
           Action<RequestResult, OnlineSessionCountWrapper> onComplete)
        {
            var route = this.BaseResource + "/" + playerId + "/sessioncount";

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.onComplete = (result, json) =>
            {
                OnlineSessionCountWrapper sessionCountWrapper = new OnlineSessionCountWrapper();
                if (result.Success)
                {
                    sessionCountWrapper = JsonSerializerShared.Deserialize<OnlineSessionCountWrapper>(json);
                }
                onComplete?.Invoke(result, sessionCountWrapper);
            };

            this.HttpRequest.Put(args);
        }

        /// <summary>
        /// POST to the rename suffix; newName goes in the body as given, without the
        /// PruneCharacterName pass that CreateCharacterSheet applies.
        /// </summary>
        public void RenameCharacter(
            RenameCharacterRequestData requestData,
            Action<RequestResult> onComplete)
        {
            string route = $"{this.BaseResource}/{requestData.playerId}/characters/{requestData.characterId}/rename";
            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.body = requestData;
            args.onComplete = (result, json) =>
            {
                onComplete?.Invoke(result);
            };

            this.HttpRequest.Post(args);
        }

        /// <summary>
        /// DELETE on the bare player route, players/{playerId}. Any SaveCache held for that player
        /// stays in saveCaches untouched.
        /// </summary>
        public void DeleteAllPlayerData(PlayerDeleteAllRequestData requestData, Action<RequestResult> onComplete)
        {
            string route = $"{this.BaseResource}/{requestData.playerId}";

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.onComplete = (result, json) =>
            {
                onComplete?.Invoke(result);
            };

            this.HttpRequest.Delete(args);
        }

        /// <summary>
        /// Sends the reset at once as a PUT to players/{playerId}/reset and bypasses the save
        /// cache; the body is assembled from the three arguments.
        /// </summary>
        public void ResetPlayerData(
            string playerId,
            string characterId,
            string characterClassId,
            Action<RequestResult> onComplete)
        {
            string route = $"{this.BaseResource}/{playerId}/reset";

            ResetPlayerRequestData requestData = new ResetPlayerRequestData();
            requestData.playerId = playerId;
            requestData.characterId = characterId;
            requestData.characterClassId = characterClassId;

            RequestParams args = new RequestParams();
            args.isCore = IsCore;
            args.route = route;
            args.body = requestData;
            args.onComplete = (result, json) =>
            {
                onComplete?.Invoke(result);
            };

            this.HttpRequest.Put(args);
        }
    }
}
