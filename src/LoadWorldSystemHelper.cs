/*
 * Turns character, party and save-game choices into queued game-placement requests, and works out
 * how the client should resume play after start-up. Each join method first records the current
 * character and candidate party on the shared account and party state, then adds one placement
 * event to the event queue for other systems to act on. RefreshResumeRunInfo runs a chain of
 * checks against backend services, offline-mode data and local save games, and stops at the first
 * outcome that applies. That outcome is stored on the load-world state and passed to the caller's
 * callback. The remaining helpers handle returning to the hub behind a spinner with a timeout,
 * reading a region code out of a game session id, and reporting a run connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs.WorldGen;
using LansaLix.EcsEventSystem;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;
using LoadWorldComponents = LansaLix.LoadWorldSystem.Components;
using LoadWorldState = LansaLix.LoadWorldSystem.State;

namespace LansaLix
{
    public static class LoadWorldSystemHelper
    {
        public static void JoinHubWithCharacter(string characterId, string characterName, string partyId, bool isAbandonSavedRun, IPlayerAccountSystemState playerAccount, PreferencesSystem.State preferences, PartySystem.State party, EventSystemState events)
        {
            Log.Info(LogGroups.Networking, $"Joining hub - characterId: {characterId}, characterName: {characterName}, partyId: {partyId}", LogOptions.Summary);

            // The character and party are stored before the event is queued, so whatever handles
            // the placement reads this player's values.
            playerAccount.SetCurrentCharacter(characterId);
            playerAccount.SetCurrentCharacterDisplayName(characterName);

            party.SetCandidatePartyId(partyId);

            GameParameter[] gameParams = {
                        new GameParameter(GameParameterKey.World, "hub"),
            };

            // A hub placement reserves no player sessions, sends no party list and sends empty
            // party JSON; isAbandonSavedRun is passed through unchanged.
            events.AddEvent(EventRequestGamePlacement.Create(new GameParameters(gameParams),
                        reservePlayerSessions: false,
                        partyMembersPlayerIds: null,
                        isAbandonRun: isAbandonSavedRun,
                        partyInformationJson: ""));
        }

        /// <summary>
        /// This would normally never happen because the first run is always a new player session, but because of the way we force save games it can happen
        /// </summary>
        public static void JoinFirstRunWithCharacter(string characterId, string characterName, string partyId, string firstRunStageGuid, bool isOfflineMode, IPlayerAccountSystemState playerAccount, PreferencesSystem.State preferences, PartySystem.State party, EventSystemState events)
        {
            Log.Info(LogGroups.Networking, $"Joining first run - characterId: {characterId}, characterName: {characterName}", LogOptions.Summary);

            playerAccount.SetCurrentCharacter(characterId);
            playerAccount.SetCurrentCharacterDisplayName(characterName);

            party.SetCandidatePartyId(partyId);

            // The first run is forced to a single player, and the stage is fixed by passing
            // firstRunStageGuid as the world stage override.
            GameParameter gameParameter = new GameParameter(GameParameterKey.World, "run");
            GameParameter gameParameterMaxPlayerCount = new GameParameter(GameParameterKey.MaxPlayerCount, "1");
            GameParameter gameParameterWorldStageOverride = new GameParameter(GameParameterKey.WorldStageOverride, firstRunStageGuid);
            GameParameters gameParams = new GameParameters(new GameParameter[] { gameParameter, gameParameterMaxPlayerCount, gameParameterWorldStageOverride });

            // Player sessions are reserved only when online.
            events.AddEvent(EventRequestGamePlacement.Create(gameParams, reservePlayerSessions: !isOfflineMode, isFirstRun: true,
                        partyMembersPlayerIds: null, isAbandonRun: false, partyInformationJson: ""));
        }

        public static void RejoinExistingWorld(string characterId, string characterDisplayName, string playerSessionId, string partyId, PartySystem.State party, IPlayerAccountSystemState playerAccount, EventSystemState events)
        {
            Log.Info(LogGroups.Networking, $"Rejoining existing world - characterId: {characterId}, characterDisplayName: {characterDisplayName}, playerSessionId: {playerSessionId}", LogOptions.Summary);

            playerAccount.SetCurrentCharacter(characterId);
            playerAccount.SetCurrentCharacterDisplayName(characterDisplayName);

            party.SetCandidatePartyId(partyId);
            // Rejoining sends no world parameters: the existing player session id and character id
            // are enough to identify where to place the player.
            events.AddEvent(EventRequestGamePlacementPlayerSessionId.Create(playerSessionId, characterId));
        }

        public static void JoinSaveGame(string playerId, string characterId, string characterName, string partyId, int saveGameId, bool isHub, bool isDailyChallenge, bool isOfflineMode, string saveGamePartyId, List<string> otherPlayerIds, IPlayerAccountSystemState playerAccount, PartySystem.State party, SaveGameSystem.State saveGame, EventSystemState events)
        {
            Log.Info(LogGroups.Networking, $"Joining save game - characterId: {characterId}, characterName: {characterName}", LogOptions.Summary);

            playerAccount.SetCurrentCharacter(characterId);
            playerAccount.SetCurrentCharacterDisplayName(characterName);

            party.SetCandidatePartyId(partyId);
            // The id is recorded on the save-game state before the placement request goes out, so
            // it is already set when the request is handled.
            saveGame.SetLastSaveGameIdSentToServer(saveGameId);

            // Both values keep these defaults for a hub save, so a hub request carries no party
            // player list and reserves no player sessions.
            string[] playerIds = null;
            var requireUniqueServer = false;

            var gameParams = new List<GameParameter>();
            // Zero is treated as "no save game" elsewhere in this helper, so a join with id 0
            // trips this assert.
            Log.Assert(LogGroups.Networking, saveGameId != 0);
            gameParams.Add(new GameParameter(GameParameterKey.SaveGameId, saveGameId.ToString()));
            gameParams.Add(new GameParameter(GameParameterKey.SaveGamePlayerId, playerId));
            if (isHub)
            {
                gameParams.Add(new GameParameter(GameParameterKey.World, "hub"));
            }
            else
            {
                // The local player goes at index 0 and the other players follow in their list
                // order. For example, two other players give numPlayers 3, an array of [playerId,
                // other0, other1] and a MaxPlayerCount of "3".
                int numPlayers = otherPlayerIds.Count + 1;
                playerIds = new string[numPlayers];
                playerIds[0] = playerId;
                for (int i = 0; i < otherPlayerIds.Count; ++i)
                {
                    playerIds[i + 1] = otherPlayerIds[i];
                }
                // Sessions are reserved only for a solo, non-daily, online run. Any party of two
                // or more, any daily challenge and offline mode all leave it false.
                requireUniqueServer = (numPlayers == 1 && !isDailyChallenge && !isOfflineMode);

                gameParams.Add(new GameParameter(GameParameterKey.World, "run"));
                gameParams.Add(new GameParameter(GameParameterKey.MaxPlayerCount, numPlayers.ToString()));
                // bool.ToString writes this value as "True" or "False".
                gameParams.Add(new GameParameter(GameParameterKey.IsDailyChallenge, isDailyChallenge.ToString()));
                gameParams.Add(new GameParameter(GameParameterKey.PartyId, saveGamePartyId));
            }

            events.AddEvent(EventRequestGamePlacement.Create(new GameParameters(gameParams.ToArray()), reservePlayerSessions: requireUniqueServer,
                        partyMembersPlayerIds: playerIds, isAbandonRun: false, partyInformationJson: ""));
        }

        public static void ReturnToHubFromScreen(LoadWorldState loadWorldSystemState, ScreenSystem.State screens, EventSystemState events)
        {
            LoadWorldState loadWorldState = loadWorldSystemState;
            // This timeout is passed to the wait and, through the callback, is also the seconds
            // value shown in the timeout error.
            const float timeOutSecs = 40.0f;

            // The wait completes when either label is reached: the placement was aborted or the
            // client connected to the world.
            WaitForLabelDone.Label[] labels = {
                WaitForLabelDone.Label.GamePlacementAborted,
                WaitForLabelDone.Label.ConnectToWorld,
            };
            LoadingWait.DoneCallback doneCallback = (LoadingWaitList.Components comps, bool isTimeout, float waitTimeOutSecs) =>
            {
                HandlePlacementRequestWaitDone(loadWorldState, isTimeout, waitTimeOutSecs);
            };

            // The spinner wait is registered before the hub placement event is queued, and it ends
            // on the first listed label or after 40 seconds.
            screens.LoadingWaits.AddWait(new WaitForLabelDoneAny(labels, timeOutSecs, doneCallback, LoadingScreen.DisplayStyle.Spinner));

            GameParameter[] gameParams = {
                new GameParameter(GameParameterKey.World, "hub"),
            };
            events.AddEvent(EventRequestGamePlacement.Create(new GameParameters(gameParams),
                        reservePlayerSessions: false,
                        partyMembersPlayerIds: null,
                        isAbandonRun: false,
                        partyInformationJson: ""));
        }

        private static void HandlePlacementRequestWaitDone(LoadWorldState loadWorldState, bool isTimeout, float timeOutSecs)
        {
            // A wait that ends on a label needs no further action here. Only a timeout abandons
            // the pending placement and reports an error.
            if (isTimeout)
            {
                loadWorldState.AbandonPendingPlacement();

                // The error dialog is not opened right away; it is added to the load-world
                // deferred callbacks, which run later with the system components.
                loadWorldState.DeferredCallbacks.AddCallback((LoadWorldComponents comps) =>
                {
                    // The seconds value is cast to int, so the 40.0f timeout shows as 40.
                    ErrorUtil.GoToErrorState(comps.events.GetEventDB(), DialogType.Network_ConnectionTimeout, shouldLogOut: false, shouldExit: false, allowGoingDirectlyBackToGame: false, null, ("sec", (int)timeOutSecs));
                });

            }
        }

        /// <summary>
        /// Shortcut that doesn't return any information.  Use the other RefreshResumeRunInfoAsync if you need that information.
        /// </summary>
        public static void RefreshResumeRunInfo(LoadWorldState loadWorldState, NetworkSystem.State network, IPlayerAccountSystemStateReadonly playerAccountRo, SaveGameSystem.State.IReadonly saveGameSystemRo, OfflineModeSystem.State.IReadonly offlineRo, ClientConfig.IReadonly clientConfigRo, int numFramesDelay, bool allowOldPlayerSave, bool hasConfirmedOverwritingOnlinePlayer, Action<ResumeRunInfo> completedCallback)
        {
            // The returned task is discarded, so callers get the result only through
            // completedCallback or loadWorldState.ResumeRunInfo.
            _ = RefreshResumeRunInfoAsync(loadWorldState, network, playerAccountRo, saveGameSystemRo, offlineRo, clientConfigRo, numFramesDelay, allowOldPlayerSave, hasConfirmedOverwritingOnlinePlayer, completedCallback);
        }

        private static async Task<ResumeRunInfo> RefreshResumeRunInfoAsync(LoadWorldState loadWorldState, NetworkSystem.State network, IPlayerAccountSystemStateReadonly playerAccountRo, SaveGameSystem.State.IReadonly saveGameSystemRo, OfflineModeSystem.State.IReadonly offlineRo, ClientConfig.IReadonly clientConfigRo, int numFramesDelay, bool allowOldPlayerSave, bool hasConfirmedOverwritingOnlinePlayer, Action<ResumeRunInfo> completedCallback)
        {
            // This flag is cleared in OnRefreshComplete, and every return below goes through
            // OnRefreshComplete.
            loadWorldState.IsRefreshingResumeRunInfo = true;

            // Waits numFramesDelay times, 1 ms per wait, before any checks start; a value of 0
            // skips the wait.
            for (int i = 0; i < numFramesDelay; ++i)
            {
                await Task.Delay(1).RecPlayAwait();
            }

            if (network.PlayerService == null)
            {
                return OnRefreshComplete(ResumeRunInfo.CreateError(ResumeRunInfo.ResultType.ErrorSaveGame));
            }

            if (network.PlayerActivityService == null)
            {
                return OnRefreshComplete(ResumeRunInfo.CreateError(ResumeRunInfo.ResultType.ErrorPlayerActivity));
            }

            // Without an HTTP request handler that holds an authentication token, no backend
            // request below is attempted.
            if (network.HttpRequest == null || !network.HttpRequest.Default.HasAuthenticationToken())
            {
                return OnRefreshComplete(ResumeRunInfo.CreateError(ResumeRunInfo.ResultType.ErrorPlayerActivity));
            }

            if (offlineRo.IsOfflineMode())
            {
                var hasOnlineSaveCount = offlineRo.TryGetOnlineSaveCount(out var saveGameCount);
                if (OfflineModeSystemHelper.TryGetCompletedPlayerSaveFile(offlineRo, out var playerSaveFile, out var _))
                {
                    // Applies only when the save file was not written in offline mode. For
                    // example, a header OnlineSaveCount of 3 with an online save count of 5 gives
                    // 3 + 1 < 5, an error unless allowOldPlayerSave is set; a count of 4 gives 5 <
                    // 5, so the check passes.
                    if (playerSaveFile.Header.OfflineType != OfflineType.OfflineMode
                             && hasOnlineSaveCount
                             && playerSaveFile.Header.OnlineSaveCount + 1 < saveGameCount
                             && !allowOldPlayerSave)
                    {
                        Log.Warning(LogGroups.Engine, "When starting offline it detected an old player save.  This should only happen if the client failed to write the player save to disk while playing online.");
                        return OnRefreshComplete(ResumeRunInfo.CreateError(ResumeRunInfo.ResultType.ErrorOfflinePlayerSaveOld, playerSaveFile.Header.OnlineTimeStamp));
                    }
                }
            }

            var playerActivityTcs = new TaskCompletionSource<(RequestResult result, Activity activity)>();
            // Each backend call below takes a callback, and a TaskCompletionSource turns that
            // callback into an awaitable result, so the calls run one after another.
            network.PlayerActivityService.GetCur(network).GetPlayerActivity(new BackendPlayerService.PlayerRequestData { playerId = playerAccountRo.PlayerId }, (RequestResult result, Activity activity) =>
            {
                playerActivityTcs.SetResult((result, activity));
            });
            var (activityRequest, activity) = await playerActivityTcs.Task.RecPlayAwait();
            if (!activityRequest.Success)
            {
                // A DATA_NOT_FOUND error is tolerated, so the refresh continues. Any other failure
                // ends it with a player-activity error.
                if (activityRequest.Error.ErrorKey != "DATA_NOT_FOUND")
                {
                    return OnRefreshComplete(ResumeRunInfo.CreateError(ResumeRunInfo.ResultType.ErrorPlayerActivity));
                }
            }

            if (network.PlayerService == null)
            {
                return OnRefreshComplete(ResumeRunInfo.CreateError(ResumeRunInfo.ResultType.ErrorCharacterSheet));
            }

            var characterTcs = new TaskCompletionSource<(RequestResult result, CharacterSheetListWrapper.IAbbreviated characters)>();
            network.PlayerService.GetCur(network).GetCharactersAbbreviated(new BackendPlayerService.PlayerRequestData { playerId = playerAccountRo.PlayerId }, (RequestResult result, CharacterSheetListWrapper.IAbbreviated characters) =>
            {
                characterTcs.SetResult((result, characters));
            });
            var (characterDataRequest, characterListWrapper) = await characterTcs.Task.RecPlayAwait();
            if (!characterDataRequest.Success)
            {
                return OnRefreshComplete(ResumeRunInfo.CreateError(ResumeRunInfo.ResultType.ErrorCharacterSheet));
            }

            // Only the first character in the backend list is used; an empty list gives null.
            var characterBackend = characterListWrapper.GetEnumerableCharactersAbbreviated().FirstOrDefault();

            // This comparison runs only when play had been offline, a backend character exists and
            // the player has not already agreed to overwrite the online data.
            if (offlineRo.WasOffline() && characterBackend != null && !hasConfirmedOverwritingOnlinePlayer)
            {
                var playerDataTcs = new TaskCompletionSource<(RequestResult, PlayerDataWrapper)>();
                network.PlayerService.GetCur(network).GetPlayerData(new BackendPlayerService.PlayerRequestData { playerId = playerAccountRo.PlayerId }, 1, (RequestResult result, PlayerDataWrapper playerDataWrapper, DisconnectReason reason) =>
                {
                    playerDataTcs.SetResult((result, playerDataWrapper));
                });
                var (playerDataRequestResult, playerData) = await playerDataTcs.Task.RecPlayAwait();
                if (!playerDataRequestResult.Success || playerData == null)
                {
                    return OnRefreshComplete(ResumeRunInfo.CreateError(ResumeRunInfo.ResultType.ErrorPlayerData));
                }

                var offlinePlayerData = offlineRo.PlayerSaveWasOfflineRo.PlayerDataRo;
                var offlineCharacterSheet = offlineRo.PlayerSaveWasOfflineRo.CharacterSheetRo;

                // The online data counts as newer when the two session counts differ and the
                // online count is not zero. For example, offline 4 and online 6 give the
                // out-of-date result, while online 0 lets the refresh continue.
                if (offlinePlayerData.GetOnlineSessionCount() != playerData.onlineSessionCount && playerData.onlineSessionCount != 0)
                {
                    // Each value is the first stat with the given GUID, or 0 when no stat has it.
                    // The same two GUIDs are read from both the online and the offline stats.
                    var runsCompletedOnline = playerData.Stats.stats.Where(stat => stat.statDataGuid == "ggntvzpF").Select(stat => stat.value).FirstOrDefault();
                    var newPlayerRunsCompletedOnline = playerData.Stats.stats.Where(stat => stat.statDataGuid == "RPXu6D7I").Select(stat => stat.value).FirstOrDefault();
                    var runsCompletedOffline = offlinePlayerData.StatsRo.EnumerateStatsRo().Where(stat => stat.StatDataGuid == "ggntvzpF").Select(stat => stat.Value).FirstOrDefault();
                    var newPlayerRunsCompletedOffline = offlinePlayerData.StatsRo.EnumerateStatsRo().Where(stat => stat.StatDataGuid == "RPXu6D7I").Select(stat => stat.Value).FirstOrDefault();
                    return OnRefreshComplete(ResumeRunInfo.CreateOfflineOutOfDate(new ResumeRunInfo.OfflineOutOfDateInfo(
                        onlineTimeStamp: (DateTimeOffset)characterBackend.LastPlayingDateTimeUtc,
                        onlineSeasonGuid: playerData.Seasons.GetCurrentSeasonGuid(),
                        onlineLevel: runsCompletedOnline,
                        onlineXp: newPlayerRunsCompletedOnline,
                        offlineTimeStamp: (DateTimeOffset)offlineCharacterSheet.LastPlayingDateTimeUtc,
                        offlineSeasonGuid: offlinePlayerData.SeasonsRo.GetCurrentSeasonGuid(),
                        offlineLevel: runsCompletedOffline,
                        offlineXp: newPlayerRunsCompletedOffline)));
                }
            }

            var character = characterBackend;
            // After offline play, the character from the offline save replaces the backend
            // character for every result below.
            if (offlineRo.WasOffline())
            {
                character = offlineRo.PlayerSaveWasOfflineRo.CharacterSheetAbbreviated;
            }

            if (clientConfigRo.IsForceSaveGame())
            {
                // When a forced save-game header can be read, it ends the refresh here, ahead of
                // the null-character check, so this result may carry a null character.
                if (SaveGameSystemHelper.TryGetForcedSaveGameHeader(clientConfigRo.GetForceSaveGamePath(), out var forcedSaveGameHeader))
                {
                    // Versions below 10 are logged as an error; in both cases the forced save-game
                    // result is returned.
                    if (forcedSaveGameHeader.Version < 10)
                    {
                        Log.Error(LogGroups.Engine, $"Save game can't be launched because it was an old save game version: {forcedSaveGameHeader.Version}, current version: {10}.  Go back in git to the save game's commit.");
                    }
                    return OnRefreshComplete(ResumeRunInfo.CreateForceSaveGame(forcedSaveGameHeader.SaveGameId, character, forcedSaveGameHeader.IsHub, forcedSaveGameHeader.IsDailyChallenge));
                }
            }

            if (character == null)
            {
                return OnRefreshComplete(ResumeRunInfo.CreateCreateCharacter());
            }

            // Resuming an existing session applies only to non-local servers and only when the
            // client was not offline. It requires a non-empty player session id from the activity
            // request.
            if (clientConfigRo.GetServerType() != ServerConfig.ServerType.Local && !offlineRo.WasOffline())
            {
                var playerSessionId = activity?.playerSessionId;
                if (!string.IsNullOrEmpty(playerSessionId))
                {
                    var resultRE = ResumeRunInfo.CreateResumeExisting(activity, character);

                    // The description is filled in only when a local save game matches this player
                    // session; otherwise the resume result has no description.
                    if (SaveGameSystemHelper.TryGetSaveGameForPlayerSession(playerSessionId, saveGameSystemRo, out var _, out var saveGameHeaderPlayerSession))
                    {
                        resultRE.SetDescription(saveGameHeaderPlayerSession);
                    }
                    return OnRefreshComplete(resultRE);
                }
            }

            var saveGameTcs = new TaskCompletionSource<(RequestResult, SaveGameWrapper)>();
            network.PlayerService.GetCur(network).GetPlayerSaveGame(new BackendPlayerService.PlayerSaveGameRequestData { playerId = playerAccountRo.PlayerId }, (RequestResult result, SaveGameWrapper saveGameResult) =>
            {
                saveGameTcs.SetResult((result, saveGameResult));
            });
            var (saveGameRequestResult, saveGame) = await saveGameTcs.Task.RecPlayAwait();

            // Stays 0 when play was not offline and the save-game request failed or returned
            // nothing.
            var saveGameId = 0;
            if (offlineRo.WasOffline())
            {
                saveGameId = offlineRo.PlayerSaveWasOfflineRo.PlayerDataRo.GetSaveGameId();
            }
            else if (saveGameRequestResult.Success && saveGame != null)
            {
                saveGameId = saveGame.saveGame.saveGameId;
            }

            SaveGameHeader saveGameHeader = null;
            // Hub saves are never resumed. With a Local server, a save is kept only in offline
            // mode or when local-mode save games are enabled.
            if (SaveGameSystemHelper.TryGetSaveGame(saveGameId, saveGameSystemRo, out var _, out var saveGameHeaderCurSaveGame) && !saveGameHeaderCurSaveGame.IsHub)
            {
                if (clientConfigRo.GetServerType() != ServerConfig.ServerType.Local || offlineRo.IsOfflineMode() || SaveGameSystem.IsLocalModeSaveGamesEnabled())
                {
                    saveGameHeader = saveGameHeaderCurSaveGame;
                }
            }

            // Save headers older than version 10 are dropped here with an info log, unlike the
            // forced-save path above.
            if (saveGameHeader != null && saveGameHeader.Version < 10)
            {
                Log.Info(LogGroups.Engine, $"Save game ignored because it was an old version [DDI] save game version: {saveGameHeader.Version}, current version: {10}");
                saveGameHeader = null;
            }

            // Don't resume from the online save game if you save+quit offline and we didn't finish the intro run
            if (offlineRo.WasOffline() && !offlineRo.WasOfflineSoloRun() && !character.RecordsRo.IntroRunCompleted)
            {
                Log.Info(LogGroups.Engine, "Save game ignored because WasOffline and intro not completed");
                saveGameHeader = null;
            }

            if (saveGameHeader != null)
            {
                // After offline play that was not a solo run, the player gets the "was offline"
                // result instead of the saved run's id, party and other player ids.
                ResumeRunInfo resultSG = offlineRo.WasOffline() && !offlineRo.WasOfflineSoloRun() ? ResumeRunInfo.CreateSaveGameWasOffline(character) : ResumeRunInfo.CreateResumeSaveGame(saveGameHeader.SaveGameId, character, saveGameHeader.IsDailyChallenge, saveGameHeader.PartyId, saveGameHeader.OtherPlayerIds);
                resultSG.SetDescription(saveGameHeader);
                return OnRefreshComplete(resultSG);
            }

            // Without a save game to resume, the player goes to the intro run if it is not
            // completed, or if records are missing, and to the hub otherwise.
            if (character.RecordsRo == null || !character.RecordsRo.IntroRunCompleted)
            {
                return OnRefreshComplete(ResumeRunInfo.CreateEnterIntroRun(character));
            }
            return OnRefreshComplete(ResumeRunInfo.CreateEnterHub(character));

            // This is the single exit for every outcome: it logs the result, stores it, clears the
            // refreshing flag and invokes the optional callback.
            ResumeRunInfo OnRefreshComplete(ResumeRunInfo resumeRunInfo)
            {
                Log.Info(LogGroups.Engine, $"{nameof(RefreshResumeRunInfo)}: {resumeRunInfo.Result}, has desc: {resumeRunInfo.HasDescription}");
                loadWorldState.ResumeRunInfo = resumeRunInfo;
                loadWorldState.IsRefreshingResumeRunInfo = false;
                completedCallback?.Invoke(resumeRunInfo);

                return resumeRunInfo;
            }
        }

        /// <summary>
        /// Tries two patterns in order and returns the first captured group, or an empty string
        /// when neither matches. A null id makes Regex.Match throw ArgumentNullException.
        /// </summary>
        public static string GetRegionCodeFromGameSessionId(string gameSessionId)
        {
            // Captures the path segment after a GUID-shaped fleet id. For example,
            // "gamesession/fleet-aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee/home/x" gives "home".
            var match = System.Text.RegularExpressions.Regex.Match(gameSessionId, @"gamesession/fleet-\w{8}-\w{4}-\w{4}-\w{4}-\w{12}/([^/]+)/");
            if (match.Success)
            {
                return match.Groups[1].Value;
            }

            // The fallback captures the text between a colon and the first following "::". For
            // example, "a:b:c::d" gives "c", because ":b" is followed by ":c" rather than "::".
            match = System.Text.RegularExpressions.Regex.Match(gameSessionId, @":([^:]*)::");
            if (!match.Success)
            {
                return "";
            }
            return match.Groups[1].Value;
        }

        public static void SendOnRunConnectedEvent(bool isOnConnected, EntityHandle localEntityHandle, WorldState.IReadonly worldStateRo, EventSystemState events)
        {
            var worldGenerationDBRo = worldStateRo.GetWorldGenerationDBRo();
            UnitCombatDB.IReadonly unitCombatDBRo = worldStateRo.GetUnitCombatDBRo();

            // No event is sent in the hub; only run worlds report the connection.
            if (!WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDBRo))
            {
                int totalRunsCompleted = unitCombatDBRo.GetFunctionalStat(localEntityHandle, "ggntvzpF");
                int totalNewPlayerRunsCompleted = unitCombatDBRo.GetFunctionalStat(localEntityHandle, "RPXu6D7I");
                // Carries the world's RNG seed, the current UTC time and two stat values read for
                // the local entity.
                events.AddEvent(EventOnRunConnected.Create(isOnConnected, worldGenerationDBRo.GetRNGSeed(), SystemTime.DateTimeOffset.UtcNow, totalRunsCompleted, totalNewPlayerRunsCompleted));
            }
        }


        public static void RequestRunPlacement(PartyMember[] partyMembers, string partyId, bool isRanked, bool isDaily, Stage chosenStage, string mutatorOverride, WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, EventSystemState events, AssetLibrary assetLibrary)
        {
            // MaxPlayerCount comes from the party size and ChallengeRating is always "1". Booleans
            // are written as lowercase "true" or "false", and a null chosenStage throws when its
            // Guid is read.
            GameParameter[] gameParams = {
                new GameParameter(GameParameterKey.World, "run"),
                new GameParameter(GameParameterKey.MaxPlayerCount, partyMembers.Length.ToString()),
                new GameParameter(GameParameterKey.PartyId, partyId),
                new GameParameter(GameParameterKey.ChallengeRating, "1"),
                new GameParameter(GameParameterKey.IsRanked, (isRanked) ? "true" : "false"),
                new GameParameter(GameParameterKey.IsDailyChallenge, (isDaily) ? "true" : "false"),
                new GameParameter(GameParameterKey.WorldStageOverride, chosenStage.Guid),
                new GameParameter(GameParameterKey.MutatorOverride, mutatorOverride)
            };
            var gameParameters = new GameParameters(gameParams);

            var playersList = new List<string>();
            foreach (PartyMember player in partyMembers)
            {
                playersList.Add(player.playerId);
            }

            var matchMakingWorldInfoJsoN = WorldGenerationHelper.ConstructWorldGenPartyInformationJson(partyId, worldEngineRo, worldStateRo, assetLibrary);
            // Sessions are reserved only for a one-player, non-daily, online run. For example, a
            // single member gives true, while two members or a daily run give false.
            var requireUniqueServer = (playersList.Count == 1 && !isDaily && !worldEngineRo.IsOfflineMode);

            Log.Info(LogGroups.Networking, $"Requesting placement in run: {gameParameters}");

            // Party member ids keep the order of partyMembers. The party information JSON is built
            // from the current world engine and world state.
            events.AddEvent(EventRequestGamePlacement.Create(gameParameters, reservePlayerSessions: requireUniqueServer,
                        partyMembersPlayerIds: playersList.ToArray(),
                        isAbandonRun: false, partyInformationJson: matchMakingWorldInfoJsoN));
        }
    }


}
