/*
 * Client wrapper for the core "games" resource: requesting a placement for a new game, joining
 * one, and reporting a game server's activity and state. Players send GamePlacementRequestData to
 * games/createplacement or games/join and receive a GamePlacementWrapper. CreateGameWithPlacement
 * refuses to send unless a World game parameter is present, and it attaches a debug event for
 * tracing. Server activity is written with a PUT to games/servers/activity or its /state subroute,
 * and cleared with a POST to the same activity route.
 */
using System;

using GamePlacementWrapper = LansaLix.Ares.Networking.GamePlacementWrapper;
using LansaLix.ReplaySystem;

namespace LansaLix.Ares.Networking
{
    public sealed class BackendGameServerService : BackendServiceBase
    {
        protected override string BaseResource => "games";
        protected override bool IsCore => true;

        public BackendGameServerService(IHttpRequest httpRequest) : base(httpRequest)
        {
        }
        
        public class GamePlacementRequestData
        {
            public bool isFirstRun = false;
            public bool isPartyReturnToHub = false;
            public bool isAbandonRun = false;
            public string playerId = "";
            public string playerDisplayName = "";
            public string partyId = "";
            public GameParameter[] gameParameters = new GameParameter[] { };
            public string partyInformationJson = "";
            /// <summary>
            /// reservePlayerSessions is the only flag here that defaults to true; the other flags
            /// start false.
            /// </summary>
            public bool reservePlayerSessions = true;
            public string preferredRegionOverride = "";
            public string countryCode = "";
            public HttpRequestBase.LatencyRegion[] latencyRegions = new HttpRequestBase.LatencyRegion[] { };
            public string playerSessionId = "";
            public string gameSessionId = "";
            public string characterId = "";
            public string characterDisplayName = "";
            public string[] partyMemberPlayerIds = new string[] { };

            /// <summary>
            /// A resumed save travels as the SaveGameId game parameter; with more than one party member it is a
            /// multiplayer resume.
            /// </summary>
            public bool IsResumeMpSaveGame()
            {
                // Example: with SaveGameId set and two party member ids, this returns true; with a
                // single id it returns false even though a save is present.
                return gameParameters.GetParameter(GameParameterKey.SaveGameId) != null && partyMemberPlayerIds.Length > 1;
            }

            /// <summary>
            /// No request field asks for random daily challenges, so the mock keeps its fixed list.
            /// </summary>
            public bool IsRandomDailyChallengeRequestCheat()
            {
                return false;
            }
        }

        public void CreateGameWithPlacement(GamePlacementRequestData requestData, System.Action<RequestResult, GamePlacementWrapper> onComplete)
        {
            // The ?. makes a null gameParameters array count as a missing world instead of
            // throwing.
            GameParameter worldParam = requestData.gameParameters?.GetParameter(GameParameterKey.World);
            if (worldParam == null)
            {
                Log.Error(LogGroups.Networking, "No 'world' specified in CreateGameWithPlacement request");
                // Without a world the request is not sent; onComplete gets a failure, so callers
                // waiting on it don't hang.
                onComplete?.Invoke(new RequestResult(false), null);
                return;
            }
            // The step tags follow a one-to-twelve numbering; this method logs step 1 before
            // sending and step 5 in the callback.
            Log.Info(LogGroups.Networking, $"Join Server (1/12): Client requesting game placement (world: {worldParam.value}, playerId: {requestData.playerId})");

            string route = BaseResource + "/createplacement";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                route = route,
                body = requestData,
                onComplete = (result, json) =>
                {
                    GamePlacementWrapper gamePlacementWrapper = null;
                    // The wrapper stays null on failure or on an empty body, so the log line uses
                    // ?. when reading playerSessionId and port.
                    if (result.Success && !string.IsNullOrEmpty(json))
                    {
                        gamePlacementWrapper = JsonSerializerShared.Deserialize<GamePlacementWrapper>(json);
                    }
                    Log.Info(LogGroups.Networking, $"Join Server (5/12): Client received game placement (success: {result.Success}, playerSessionid: {gamePlacementWrapper?.playerSessionId}, udp port: {gamePlacementWrapper?.port})");
                    onComplete?.Invoke(result, gamePlacementWrapper);
                },
                debugEvent = new DebugEvent { 
                    traceId = Guid.NewGuid().ToString(), 
                    sourceId = "Client",
                    playerId = requestData.playerId,
                    timestamp = SystemTime.DateTime.UtcNow,
                    state = "PlacementRequest",
                    data = worldParam.value 
                }
            };
            HttpRequest.Post(requestParams);
        }

        /// <summary>
        /// Sends a POST to games/join with no world check. Unlike CreateGameWithPlacement, it
        /// deserializes whenever result.Success is true, without checking for an empty body.
        /// </summary>
        public void JoinGame(GamePlacementRequestData requestData, System.Action<RequestResult, GamePlacementWrapper> onComplete)
        {
            string route = BaseResource + "/join";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                route = route,
                body = requestData,
                onComplete = (result, json) =>
                {
                    GamePlacementWrapper retVal = null;
                    if (result.Success)
                    {
                        retVal = JsonSerializerShared.Deserialize<GamePlacementWrapper>(json);
                    }
                    onComplete?.Invoke(result, retVal);
                }
            };
            HttpRequest.Post(requestParams);
        }

        public class ServerActivityRequestData
        {
            public int seed;
            public ServerState state;
            public string hostInstanceId = "";
            public string localHostName = "";
            public string serverInstanceId = "";
            public string worldType = "";
            public string gameSessionId = "";

            /// <summary>
            /// Active, Cycling and ShuttingDown take the implicit values 0, 1 and 2.
            /// </summary>
            public enum ServerState
            {
                Active,
                Cycling,
                ShuttingDown
            }
        }

        /// <summary>
        /// Sends a PUT of the full activity record to games/servers/activity; ClearServerActivity
        /// POSTs to the same route, so the verb decides which action is taken.
        /// </summary>
        public void SaveServerActivity(ServerActivityRequestData requestData, int maxAttempts = 1, System.Action<RequestResult> onComplete = null)
        {
            string route = BaseResource + "/servers/activity";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                maxAttempts = maxAttempts,
                route = route,
                body = requestData,
                onComplete = (result, json) =>
                {
                    onComplete?.Invoke(result);
                }
            };
            HttpRequest.Put(requestParams);
        }

        /// <summary>
        /// Builds a body holding only serverInstanceId and state; the other fields keep their
        /// defaults (seed 0, empty strings).
        /// </summary>
        public void SaveServerActivityState(string serverInstanceId, ServerActivityRequestData.ServerState state, int maxAttempts = 1, System.Action<RequestResult> onComplete = null)
        {
            string route = BaseResource + "/servers/activity/state";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                maxAttempts = maxAttempts,
                route = route,
                body = new ServerActivityRequestData { serverInstanceId = serverInstanceId, state = state },
                onComplete = (result, json) =>
                {
                    onComplete?.Invoke(result);
                }
            };
            HttpRequest.Put(requestParams);
        }

        public void ClearServerActivity(ServerActivityRequestData requestData, int maxAttempts = 1, System.Action<RequestResult> onComplete = null)
        {
            string route = BaseResource + "/servers/activity";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                maxAttempts = maxAttempts,
                route = route,
                body = requestData,
                onComplete = (result, json) =>
                {
                    onComplete?.Invoke(result);
                }
            };
            HttpRequest.Post(requestParams);
        }
    }

}
