/*
 * Client wrapper for the daily-challenge endpoints under the "challenges" resource, all sent as
 * core requests. Each public method builds a RequestParams with a route below challenges/daily,
 * either a query string or a request-data body, and a callback, then passes it to the injected
 * IHttpRequest through Get, Post or Put. The wrapped callback either deserializes the JSON into a
 * result wrapper when the request succeeded, or drops the body and forwards only the
 * RequestResult. The nested classes define the request-body shapes.
 */
using System;

namespace LansaLix.Ares.Networking
{
    public sealed class BackendChallengeService : BackendServiceBase
    {
        protected override string BaseResource => "challenges";
        protected override bool IsCore => true;
        /// <summary>
        /// Named values for GetDailyChallenge's offset argument; 0 and -1 are the only ones given
        /// names here.
        /// </summary>
        public const int DailyChallengeOffsetToday = 0;
        public const int DailyChallengeOffsetYesterday = -1;

        public BackendChallengeService(IHttpRequest httpRequest) : base(httpRequest)
        {
        }

        /// <summary>
        /// Sends a GET to challenges/daily with the offset in the query string and hands
        /// maxAttempts to the request layer; the caller receives a DailyChallengesWrapper, or null
        /// if the request failed.
        /// </summary>
        public void GetDailyChallenge(int offset, int maxAttempts = 1, System.Action<RequestResult, DailyChallengesWrapper> onComplete = null)
        {
            string route = $"{BaseResource}/daily";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                maxAttempts = maxAttempts,
                route = route,
                queryParam = string.Format("?offset={0}", offset),
                onComplete = (result, json) =>
                {
                    // retVal stays null unless result.Success is true, so callers must check the
                    // result before using the wrapper.
                    DailyChallengesWrapper retVal = null;
                    if (result.Success)
                    {
                        retVal = JsonSerializerShared.Deserialize<DailyChallengesWrapper>(json);
                    }
                    onComplete?.Invoke(result, retVal);
                }
            };
            HttpRequest.Get(requestParams);
        }

        /// <summary>
        /// Sends a POST with the filter data as the body to the same daily/leaderboard route that
        /// SaveDailyChallengeLeaderboardScore PUTs to; only the HTTP verb and the body type tell
        /// the two calls apart.
        /// </summary>
        public void GetDailyChallengeLeaderboard(GetDailyChallengeLeaderboardRequestData requestData,
            System.Action<RequestResult, DailyChallengeLeaderboardWrapper> onComplete)
        {
            string route = $"{BaseResource}/daily/leaderboard";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                route = route,
                body = requestData,
                onComplete = (result, json) =>
                {
                    DailyChallengeLeaderboardWrapper retVal = null;
                    if (result.Success)
                    {
                        retVal = JsonSerializerShared.Deserialize<DailyChallengeLeaderboardWrapper>(json);
                    }
                    onComplete?.Invoke(result, retVal);
                }
            };
            HttpRequest.Post(requestParams);
        }

        /// <summary>
        /// Sends a PUT of a score to daily/leaderboard; the response body is discarded and only the
        /// RequestResult reaches the caller.
        /// </summary>
        public void SaveDailyChallengeLeaderboardScore(SaveDailyChallengeLeaderboardScoreRequestData requestData, Action<RequestResult> onComplete)
        {
            string route = $"{BaseResource}/daily/leaderboard";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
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
        /// Sends a POST to daily/played; only the RequestResult is passed on.
        /// </summary>
        public void SetDailyChallengeAsPlayed(SetDailyChallengeAsPlayedRequestData requestData, Action<RequestResult> onComplete)
        {
            string route = $"{BaseResource}/daily/played";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                route = route,
                body = requestData,
                onComplete = (result, json) =>
                {
                    onComplete?.Invoke(result);
                }
            };
            HttpRequest.Post(requestParams);
        }

        /// <summary>
        /// Sends a POST to daily/leaderboard/clear with the run's identifying fields; the response
        /// body is ignored.
        /// </summary>
        public void DeleteDailyChallengeScore(DeleteDailyChallengeScoreRequestData requestData, Action<RequestResult> onComplete)
        {
            string route = $"{BaseResource}/daily/leaderboard/clear";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                route = route,
                body = requestData,
                onComplete = (result, json) =>
                {
                    onComplete?.Invoke(result);
                }
            };
            HttpRequest.Post(requestParams);
        }

        /// <summary>
        /// Sends a POST to daily/leaderboard/partyname to change the party name stored on an
        /// existing score entry.
        /// </summary>
        public void UpdateDailyChallengeScorePartyName(UpdateDailyChallengeScoreRequestData requestData, Action<RequestResult> onComplete)
        {
            string route = $"{BaseResource}/daily/leaderboard/partyname";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                route = route,
                body = requestData,
                onComplete = (result, json) =>
                {
                    onComplete?.Invoke(result);
                }
            };
            HttpRequest.Post(requestParams);
        }

        /// <summary>
        /// Daily-generation data tagged with a build number; every array starts empty rather than
        /// null.
        /// </summary>
        public sealed class SaveDailyGenerationDataRequestData
        {
            public string buildNumber = "";
            public StageMutatorDaily[] stageMutators = new StageMutatorDaily[] { };
            public VillainDaily[] villains = new VillainDaily[] { };
            public CharacterClassDaily[] characterClasses = new CharacterClassDaily[] { };
            public StageBookDaily[] stageBooks = new StageBookDaily[] { };
            public TrinketDaily[] trinkets = new TrinketDaily[] { };
        }

        /// <summary>
        /// Each field defaults to zero, false, an empty string, an empty array or
        /// DateTime.MinValue, so an unfilled request serializes with those values rather than
        /// nulls.
        /// </summary>
        public sealed class SaveDailyChallengeLeaderboardScoreRequestData
        {
            public int partySize;
            public int score;
            public long durationSeconds;
            public bool isPending;
            public DateTime startDateUtc = DateTime.MinValue;
            public string partyId = "";
            public string[] partyMemberPlayerIds = new string[] { };
            public string[] partyMemberCharacterDisplayNames = new string[] { };
            public string runPayloadJson = "";
            public string challengeRunId = "";
        }

        public sealed class SetDailyChallengeAsPlayedRequestData
        {
            public int partySize;
            public DateTime startDateUtc = DateTime.MinValue;
            public string[] partyMemberPlayerIds = new string[] { };
            public string challengeRunId = "";
        }

        /// <summary>
        /// friendPlayerIds is the only array in this file that defaults to null instead of an empty
        /// array.
        /// </summary>
        public sealed class GetDailyChallengeLeaderboardRequestData
        {
            public int offset;
            public int partySize;
            public string targetPlayerId = "";
            public int page;
            public int limit;
            public string[] friendPlayerIds = null;
        }

        /// <summary>
        /// Identifies a score by partySize, startDateUtc and challengeRunId, with isPending
        /// alongside.
        /// </summary>
        public sealed class DeleteDailyChallengeScoreRequestData
        {
            public int partySize;
            public DateTime startDateUtc = DateTime.MinValue;
            public string challengeRunId = "";
            public bool isPending;
        }

        /// <summary>
        /// Uses the same identifying fields as the delete request, plus the new partyName.
        /// </summary>
        public sealed class UpdateDailyChallengeScoreRequestData
        {
            public int partySize;
            public DateTime startDateUtc = DateTime.MinValue;
            public string challengeRunId = "";
            public string partyName = "";
        }
    }

}
