/*
 * Builds HTTP requests for the game backend and keeps the session state that authentication
 * returns, while subclasses do the actual sending through SendRequest. Get, Post, Put and Delete
 * each wrap a RequestParams into a RouteParams with a fresh GUID request id and an endpoint from
 * GetEndpoint, then call SendRequest. GetAuthenticationData posts the stored AuthenticationData to
 * access/authenticate and, on success, copies the token, analytics settings, flags, lists and
 * timing values into fields that the getters expose. The protected helpers give subclasses body
 * encoding, error classification and per-request retry counting; the dev-team set and
 * error-collection flag are static and shared by every instance.
 */
using LansaLix.ReplaySystem;
using System;
using System.IO;
using System.Collections.Generic;
using LansaLix;
using System.Linq;
using System.Text;
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Abstract base implementing shared request logic for all platforms via HttpRequestBase.
    /// It owns:
    ///  - Authentication data & token management
    ///  - Request lifecycle helpers (body generation, endpoint composition)
    ///  - Convenience Get/Post/Put/Delete wrappers invoking platform-specific SendRequest implementation
    ///  - Latency regions, analytics configuration, suspension state
    /// </summary>
    public abstract class HttpRequestBase : IHttpRequest
    {
        #region Constants & Static Maps
        public const string ErrorResponseKeyNone = "NONE";
        public const string ErrorResponseKeyUnknownError = "UNKNOWN_ERROR";
        public const string ErrorResponseKeyRequestTimeout = "REQUEST_TIMEOUT";
        public const string ErrorResponseKeyServerFull = "SERVER_FULL";
        public const string ErrorResponseKeyInternalError = "INTERNAL_ERROR";
        public const string ErrorResponseKeyInvalidRequest = "INVALID_REQUEST";
        public const string ErrorResponseKeyDataNotFound = "DATA_NOT_FOUND";
        public const string ErrorResponseKeyInvalidCharacterName = "INVALID_CHARACTER_NAME";
        public const string ErrorResponseKeyRateLimit = "RATE_LIMIT";
        public const string ErrorResponseKeyPromoCodeCampaignNotActive = "PROMO_CODE_CAMPAIGN_NOT_ACTIVE";
        public const string ErrorResponseKeyPromoCodeCampaignCodeInvalid = "PROMO_CODE_CAMPAIGN_CODE_INVALID";
        public const string ErrorResponseKeyPromoCodeCampaignAlreadyClaimed = "PROMO_CODE_CAMPAIGN_CODE_ALREADY_CLAIMED";
        public const string ErrorResponseKeyPromoCodeCampaignFailed = "PROMO_CODE_CAMPAIGN_CODE_FAILED";
        public const string ErrorResponseKeyAuthenticationDataInvalid = "AUTH_DATA_INVALID";
        public const string ErrorResponseKeySteamPlatformInvalid = "STEAM_PLATFORM_INVALID";
        public const string ErrorResponseKeySteamCommunication = "STEAM_COMMUNICATION_PROBLEM";
        public const string ErrorResponseKeyPremiumCurrencyTransactionDuplicate = "PREMIUM_CURRENCY_TRANSACTION_DUPLICATE";
        public const string ErrorResponseKeyPremiumCurrencyTransactionFailed = "PREMIUM_CURRENCY_TRANSACTION_FAILED";
        public const string ErrorResponseKeyCosmeticPurchaseDuplicate = "COSMETIC_PURCHASE_DUPLICATE";
        public const string ErrorResponseKeyCosmeticPurchaseFailedNotEnough = "COSMETIC_PURCHASE_FAILED_NOT_ENOUGH";
        public const string ErrorResponseKeyInvalidPlacementRequest = "INVALID_PLACEMENT_REQUEST";
        public const string ErrorResponseKeyPartyInvalid = "PARTY_VOTE_INVALID";
        public const string ErrorResponseKeyPartyActiveRunExists = "PARTY_ACTIVE_RUN_EXISTS";
        public const string ErrorResponseKeyPartyActiveRunPending = "PARTY_ACTIVE_RUN_PENDING";
        public const string ErrorResponseKeyLeaderboardDuplicate = "LEADERBOARD_DUPLICATE";
        public const string ErrorResponseKeyChallengePreviouslyPlayed = "CHALLENGE_PREVIOUSLY_PLAYED";
        public const string ErrorResponseInternetConnection = "INTERNET_CONNECTION";
        public const string ErrorResponseKeyNameTooLong = "CHARACTER_NAME_TOO_LONG";
        public const string ErrorResponseKeyNameChangeNotAllowed = "CHARACTER_NAME_NOT_ALLOWED";
        public const string ErrorResponseKeyVersionMismatch = "VERSION_MISMATCH";

        /// <summary>
        /// Maps a server error key to the dialog to show. UNKNOWN_ERROR and INVALID_REQUEST share
        /// one dialog, as do both party active-run keys; NONE, DATA_NOT_FOUND,
        /// LEADERBOARD_DUPLICATE, CHALLENGE_PREVIOUSLY_PLAYED and VERSION_MISMATCH have no entry,
        /// so lookups for them must tolerate a missing key.
        /// </summary>
        public static IReadOnlyDictionary<string, DialogType> ErrorResponseKeyToDialogTypeEnum = 
            new Dictionary<string, DialogType>
            {
                {ErrorResponseKeyRequestTimeout, DialogType.HttpError_RequestTimeout},
                {ErrorResponseKeyUnknownError, DialogType.HttpError_UnknownOrInvalidError},
                {ErrorResponseKeyInvalidRequest, DialogType.HttpError_UnknownOrInvalidError},
                {ErrorResponseKeyInternalError, DialogType.HttpError_InternalError},
                {ErrorResponseKeyRateLimit, DialogType.HttpError_RateLimit},
                {ErrorResponseKeyServerFull, DialogType.HttpError_ServerFull},
                {ErrorResponseKeyInvalidCharacterName, DialogType.HttpError_InvalidCharacterName},
                {ErrorResponseKeyNameTooLong, DialogType.HttpError_NameTooLong},
                {ErrorResponseKeyNameChangeNotAllowed, DialogType.HttpError_NameChangeNotAllowed},
                {ErrorResponseKeyAuthenticationDataInvalid, DialogType.HttpError_AuthenticationDataInvalid},
                {ErrorResponseKeySteamPlatformInvalid, DialogType.HttpError_SteamPlatformInvalid},
                {ErrorResponseKeySteamCommunication, DialogType.HttpError_SteamCommunication},
                {ErrorResponseKeyPremiumCurrencyTransactionDuplicate, DialogType.HttpError_PremiumCurrencyTransactionDuplicate},
                {ErrorResponseKeyPremiumCurrencyTransactionFailed, DialogType.HttpError_PremiumCurrencyTransactionFailed},
                {ErrorResponseKeyCosmeticPurchaseDuplicate, DialogType.HttpError_CosmeticPurchaseDuplicate},
                {ErrorResponseKeyCosmeticPurchaseFailedNotEnough, DialogType.HttpError_CosmeticPurchaseFailedNotEnough},
                {ErrorResponseKeyPromoCodeCampaignNotActive, DialogType.HttpError_PromoCodeCampaignNotActive},
                {ErrorResponseKeyPromoCodeCampaignCodeInvalid, DialogType.HttpError_PromoCodeCampaignCodeInvalid},
                {ErrorResponseKeyPromoCodeCampaignAlreadyClaimed, DialogType.HttpError_PromoCodeCampaignAlreadyClaimed},
                {ErrorResponseKeyPromoCodeCampaignFailed, DialogType.HttpError_PromoCodeCampaignFailed},
                {ErrorResponseKeyInvalidPlacementRequest, DialogType.HttpError_InvalidPlacementRequest},
                {ErrorResponseKeyPartyInvalid, DialogType.HttpError_PartyInvalid},
                {ErrorResponseKeyPartyActiveRunExists, DialogType.HttpError_PartyActiveRun},
                {ErrorResponseKeyPartyActiveRunPending, DialogType.HttpError_PartyActiveRun},
                {ErrorResponseInternetConnection, DialogType.HttpError_InternetConnection},
            };

        /// <summary>
        /// Every MimeType value has an entry, so GetContentType never misses a key for a valid enum
        /// value.
        /// </summary>
        protected static readonly Dictionary<MimeType, string> MimeTypeMap = new Dictionary<MimeType, string>
        {
            { MimeType.ApplicationJson, "application/json" },
            { MimeType.TextPlain, "text/plain" },
            { MimeType.FormData, "multipart/form-data" },
            { MimeType.ImagePng, "image/png" },
        };

        /// <summary>
        /// Gives the MIME type for each form part; SaveGame maps to FormData, so
        /// GetContentType(MultipartFormDataKey.SaveGame) yields "multipart/form-data" rather than a
        /// file type.
        /// </summary>
        protected static readonly Dictionary<MultipartFormDataKey, MimeType> FormDataKeyToMimeType =
            new Dictionary<MultipartFormDataKey, MimeType>
            {
                { MultipartFormDataKey.Content, MimeType.ApplicationJson },
                { MultipartFormDataKey.LogFile, MimeType.TextPlain },
                { MultipartFormDataKey.Screenshot, MimeType.ImagePng },
                { MultipartFormDataKey.PlayerState, MimeType.TextPlain },
                { MultipartFormDataKey.SaveGame, MimeType.FormData }
            };

        /// <summary>
        /// Field names used for each part of a multipart body; all five MultipartFormDataKey values
        /// are present.
        /// </summary>
        protected static readonly Dictionary<MultipartFormDataKey, string> FormDataKeyToName = new Dictionary<MultipartFormDataKey, string>
        {
            { MultipartFormDataKey.Content, "content" },
            { MultipartFormDataKey.LogFile, "logFile" },
            { MultipartFormDataKey.Screenshot, "screenshot" },
            { MultipartFormDataKey.PlayerState, "playerstate" },
            { MultipartFormDataKey.SaveGame, "savegame" }
        };

        /// <summary>
        /// Turns the RequestMethod enum into the verb strings that RouteParams carries and that
        /// ShouldLogRequest compares against.
        /// </summary>
        protected static readonly Dictionary<RequestMethod, string> RequestMethodMap = new Dictionary<RequestMethod, string>
        {
            { RequestMethod.Get, RequestMethodGet },
            { RequestMethod.Post, RequestMethodPost },
            { RequestMethod.Put, RequestMethodPut },
            { RequestMethod.Delete, RequestMethodDelete },
        };

        protected enum MimeType : byte { ApplicationJson, TextPlain, FormData, ImagePng }
        public enum MultipartFormDataKey : byte { Content, LogFile, Screenshot, PlayerState, SaveGame }
        public enum RequestMethod : byte { Get, Post, Put, Delete }

        // Retry counts for critical server operations
        public const int ServerSavePlayerActivityMaxAttempts = 3;
        /// <summary>
        /// These are maxAttempts values; IsRetryRequestAttemptAllowed compares them with the
        /// counter kept by UpdateRequestAttempts, so a value of 1 never allows a retry.
        /// </summary>
        public const int ServerClearPlayerActivityMaxAttempts = 3;
        public const int ServerGetAuthenticationDataMaxAttempts = 5;
        public const int ServerRefreshCosmeticsOwnedMaxAttempts = 3;
        public const int ServerSavePlayerCharacterMaxAttempts = 2;
        public const int ServerSetPartyActiveRunMaxAttempts = 3;
        public const int ServerClearPartyActiveRunMaxAttempts = 3;
        public const int ServerSaveServerActivityMaxAttempts = 3;
        public const int ServerSetServerActivityStateMaxAttempts = 3;
        public const int ServerClearServerActivityMaxAttempts = 3;
        public const int ServerGetDailyChallengesMaxAttempts = 3;
        public const int EtlGetAuthenticationDataMaxAttempts = 3;
        public const int ClientGetAuthenticationDataMaxAttempts = 3;
        public const int ClientAlwaysLiveGetAuthenticationDataMaxAttempts = 3;
        public const int ClientJoinLoginQueueMaxAttempts = 3;
        public const int ClientClearPlayerActivityMaxAttempts = 3;
        public const int ClientQueryPremiumCurrencyMaxAttempts = 5;
        #endregion

        #region Fields & Internal State
        /// <summary>
        /// Filled only from a successful authentication response and read by
        /// IsOnDeckVersionAllowed; false until then.
        /// </summary>
        bool isOnDeckAllowed;
        /// <summary>
        /// Static, so one authentication result sets it for all instances; it stays true until a
        /// successful response says otherwise.
        /// </summary>
        private static bool errorCollectionEnabled = true;
        /// <summary>
        /// Holds the caller's identity, the bearer token and the backend build number; the same
        /// object is also sent as the authentication request body.
        /// </summary>
        protected AuthenticationData CurrentAuthenticationData { get; private set; } = new AuthenticationData();
        protected AnalyticsConfigurationData AnalyticsConfiguration { get; private set; } = new AnalyticsConfigurationData();
        protected PlayerSuspension CurrentPlayerSuspension { get; private set; } = new PlayerSuspension();
        /// <summary>
        /// Attempt count per request id, written only for requests allowed more than one attempt;
        /// entries remain until ClearRequestAttempts removes them.
        /// </summary>
        protected Dictionary<string, int> RequestAttempts = new Dictionary<string, int>();
        AntiCheatParams antiCheatParams;

        protected const int MaxTimeout = 30;
        protected const string RequestMethodGet = "GET";
        protected const string RequestMethodPost = "POST";
        protected const string RequestMethodPut = "PUT";
        protected const string RequestMethodDelete = "DELETE";
        protected const string AuthorizationHeader = "Authorization";
        protected const string EnvironmentAuthHeader = "LansaLix-Environment-AuthKey";
        protected const string BuildNumberHeader = "LansaLix-BuildNumber";

        protected readonly string ApiRootCore;
        protected readonly string ApiRootOther;
        protected readonly string ApiVersion;
        protected readonly string EnvironmentAuthKey;
        protected readonly string BuildNumber;

        protected uint NumBytesSent { get; set; }
        protected uint NumBytesReceived { get; set; }
        /// <summary>
        /// Static and stored in lower case; authentication only adds to it, so ids from earlier
        /// successful responses stay in the set.
        /// </summary>
        private static readonly HashSet<string> devTeamMemberPlayerIds = new HashSet<string>();
        List<LatencyRegion> latencyRegions = new List<LatencyRegion>();
        bool replayUploadEnabled = true;
        bool isOnline = true;
        string[] blockedPlayerIds = Array.Empty<string>();
        /// <summary>
        /// MinValue until authentication supplies a termination date.
        /// </summary>
        DateTime gameVersionTerminationDateUtc = DateTime.MinValue;
        /// <summary>
        /// MaxValue means no new daily challenge is scheduled; it is set on authentication and
        /// restored by ResetNewDailyChallengeAvailableDateTimeUtc.
        /// </summary>
        DateTime newDailyChallengeAvailableDateTimeUtc = DateTime.MaxValue;
        #endregion

        #region Data Types
        /// <summary>
        /// Input to GetAuthenticationData; its identity fields and flags are copied into
        /// CurrentAuthenticationData before the request is posted.
        /// </summary>
        public sealed class AuthenticationRequestData
        {
            public string ApiKey { get; set; } = "";
            public bool IsLogOut { get; set; }
            public bool IsBoot { get; set; }
            public string PlayerId { get; set; } = "";
            public string Platform { get; set; } = "";
            public string SteamAppId { get; set; } = "";
            public string SessionTicket { get; set; } = "";
        }

        public sealed class FormDataFile
        {
            public string FileName { get; set; } = "";
            public byte[] Bytes { get; set; } = new byte[0];
            public MultipartFormDataKey Key { get; set; }
        }

        /// <summary>
        /// Used in both directions: serialized as the authenticate request body and deserialized
        /// from the response, whose fields GetAuthenticationData then copies into instance state.
        /// </summary>
        public sealed class AuthenticationData
        {
            public bool isLogOut;
            public bool isBoot;
            public string apiKey = "";
            public string playerId = "";
            public string platform = "";
            public string steamAppId = "";
            public string sessionTicket = "";
            public string token = "";
            public string buildNumber = "";
            public bool analyticsEnabled;
            public List<string> analyticsAllowedEventCategories = new List<string>();
            public string analyticsAccessKey = "";
            public string analyticsSecretKey = "";
            public string analyticsSessionToken = "";
            public bool errorCollectionEnabled;
            public string debugEventEndpoint = "";
            public bool replayUploadEnabled;
            public bool isOnDeckAllowed;
            public bool isOnline = true;
            public int secondsUntilNewDailyChallengeIsAvailable;
            public string[] devTeamMemberPlayerIds = Array.Empty<string>();
            public string[] blockedPlayerIds = Array.Empty<string>();
            public DateTime gameVersionTerminationDateUtc = DateTime.MinValue;
            public List<LatencyRegion> latencyRegions;
            public AntiCheatParams antiCheatParams;

            public string GetToken() { return token; }
            public void SetToken(string token) { this.token = token; }
        }

        public sealed class AnalyticsConfigurationData
        {
            public bool enabled;
            public List<string> allowedEventCategories = new List<string>();
            public string accessKey = "";
            public string secretKey = "";
            public string sessionToken = "";
        }

        public sealed class ErrorResponse
        {
            public string key = "";
        }

        /// <summary>
        /// Request record that is written to and read back from a replay stream as three strings.
        /// </summary>
        public struct RequestNonCloudParams : IReplayEntry
        {
            public string endpoint;
            public string requestMethod;
            public string body;

            /// <summary>
            /// BinaryWriter.Write(string) throws on null, so all three fields must be set before
            /// writing.
            /// </summary>
            public void WriteToReplay(BinaryWriter writer)
            {
                writer.Write(endpoint);
                writer.Write(requestMethod);
                writer.Write(body);
            }

            /// <summary>
            /// Reads in the same order WriteToReplay writes; changing either order breaks existing
            /// replay data.
            /// </summary>
            public void ReadFromReplay(BinaryReader reader)
            {
                endpoint = reader.ReadString();
                requestMethod = reader.ReadString();
                body = reader.ReadString();
            }
        }

        public struct AntiCheatParams
        {
            public float value1;
            public float value2;
            public float value3;
        }

        public struct LatencyRegion
        {
            public string key;
            public string endpoint;
            public long rtt;
        }

        /// <summary>
        /// Everything SendRequest needs for one request; requestId is what the RequestAttempts
        /// helpers key on, so a retry must reuse the same value.
        /// </summary>
        public struct RouteParams
        {
            public string requestId;
            public int maxAttempts;
            public string endpoint;
            public object body;
            public string requestMethod;
            public List<FormDataFile> formDataFiles;
            public OnCompleteDelegate onComplete;
            public bool authenticationTokenRefreshed;
            public DebugEvent debugEvent;
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Reads the API roots, version and environment key once; they are readonly afterwards, so
        /// a configuration change needs a new instance.
        /// </summary>
        public HttpRequestBase(IHttpRequestConfiguration configuration, string buildNumber)
        {
            ApiRootCore = configuration.GetApiRootCore();
            ApiRootOther = configuration.GetApiRootOther();
            ApiVersion = configuration.GetApiVersion();
            EnvironmentAuthKey = configuration.GetEnvironmentAuthKey();
            BuildNumber = buildNumber;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Dictionary indexers throw KeyNotFoundException for values not in the maps, but each enum
        /// value used here has an entry.
        /// </summary>
        protected string GetContentType(MimeType mimeType) { return MimeTypeMap[mimeType]; }
        protected string GetContentType(MultipartFormDataKey formDataKey) { return GetContentType(GetMimeType(formDataKey)); }
        protected MimeType GetMimeType(MultipartFormDataKey formDataKey) { return FormDataKeyToMimeType[formDataKey]; }
        protected string GetMultipartFormDataName(MultipartFormDataKey formDataKey) { return FormDataKeyToName[formDataKey]; }

        /// <summary>
        /// Picks both the payload text and its MIME type. A string body becomes a quoted JSON
        /// string, for example "abc" gives "\"abc\"" as application/json. Any other non-null body
        /// is serialized to JSON, marked multipart/form-data when formDataFiles is non-null and
        /// application/json otherwise. A null body gives an empty string as text/plain, even when
        /// files are supplied.
        /// </summary>
        protected string GeneratePayload(out MimeType mimeType, object body = null, List<FormDataFile> formDataFiles = null)
        {
            if (body != null)
            {
                if (body is string str)
                {
                    mimeType = MimeType.ApplicationJson;
                    return "\"" + str + "\"";
                }
                if (body != null)
                {
                    mimeType = (formDataFiles != null) ? MimeType.FormData : MimeType.ApplicationJson;
                    return JsonSerializerShared.Serialize(body);
                }
            }
            mimeType = MimeType.TextPlain;
            return string.Empty;
        }

        /// <summary>
        /// Joins root, optional version, lower-cased route and optional parameters. With version
        /// "v1" and route "Access/Authenticate", parameters "?id=7" give
        /// root/v1/access/authenticate?id=7, while "42" gives root/v1/access/authenticate/42. Only
        /// the route is lower-cased; parameters are appended as given.
        /// </summary>
        protected string GetEndpoint(bool isCore, string route, string parameters = "")
        {
            var stringBuilder = new StringBuilder(256);
            stringBuilder.Clear();
            stringBuilder.Append(isCore ? ApiRootCore : ApiRootOther);
            if (!string.IsNullOrEmpty(ApiVersion))
            {
                stringBuilder.Append("/");
                stringBuilder.Append(ApiVersion);
            }
            stringBuilder.Append("/");
            stringBuilder.Append(route.ToLowerInvariant());
            if (!string.IsNullOrEmpty(parameters))
            {
                if (!parameters.StartsWith("?")) { stringBuilder.Append("/"); }
                stringBuilder.Append(parameters);
            }
            return stringBuilder.ToString();
        }
        #endregion

        #region Authentication / Retry Helpers
        /// <summary>
        /// Each platform implements the transport; the public verb wrappers and
        /// GetAuthenticationData all end here.
        /// </summary>
        protected abstract void SendRequest(RouteParams routeParams);

        /// <summary>
        /// Passing null keeps the stored identity fields, so the token is refreshed with the last
        /// credentials, allowing up to 5 attempts.
        /// </summary>
        protected void RefreshAuthenticationToken(Action<RequestResult> onComplete)
        {
            GetAuthenticationData(null, 5, onComplete);
        }

        /// <summary>
        /// A case-sensitive substring match on "token expired"; null or empty keys return false.
        /// </summary>
        protected bool ResponseIndicatesAuthTokenExpired(string responseKey)
        {
            return !string.IsNullOrEmpty(responseKey) && responseKey.Contains("token expired");
        }

        /// <summary>
        /// Returns true only when the response text deserializes without throwing. Otherwise the
        /// finally block builds an ErrorResponse whose key comes from the raw text: "Request timed
        /// out" gives REQUEST_TIMEOUT, "rate limit" gives RATE_LIMIT, host-resolution or SSL
        /// failures give INTERNET_CONNECTION, and anything else UNKNOWN_ERROR. errorResponse is
        /// therefore never null on return.
        /// </summary>
        protected static bool TryGetErrorResponse(string url, string responseText, out ErrorResponse errorResponse)
        {
            Log.Info(LogGroups.Networking, $"Non-success response from: {url} - responseText: {responseText}", LogOptions.None);
            errorResponse = null;
            try
            {
                errorResponse = JsonSerializerShared.Deserialize<ErrorResponse>(responseText);
                return true;
            }
            catch
            {
                Log.Info(LogGroups.Networking, $"Response failed to deserialize from: {url}, response: {responseText}", LogOptions.None);
            }
            finally
            {
                // Also runs after a successful deserialize that produced null; the key is then
                // filled from the text, but the method still returns true because that return
                // value was already chosen.
                if (errorResponse == null)
                {
                    errorResponse = new ErrorResponse();
                    if (responseText.Contains("timeout", StringComparison.OrdinalIgnoreCase)
                        || responseText.Contains("timed out", StringComparison.OrdinalIgnoreCase))
                    {
                        errorResponse.key = ErrorResponseKeyRequestTimeout;
                    }
                    else if (responseText.Contains("rate limit", StringComparison.OrdinalIgnoreCase))
                    {
                        errorResponse.key = ErrorResponseKeyRateLimit;
                    }
                    else if (responseText.Contains("cannot resolve destination host", StringComparison.OrdinalIgnoreCase)
                        || responseText.Contains("ssl connection", StringComparison.OrdinalIgnoreCase))
                    {
                        errorResponse.key = ErrorResponseInternetConnection;
                    }
                    else
                    {
                        errorResponse.key = ErrorResponseKeyUnknownError;
                    }
                }
            }
            return false;
        }

        protected void SetPlayerSuspensionState(PlayerSuspension playerSuspension)
        {
            CurrentPlayerSuspension = playerSuspension;
        }

        /// <summary>
        /// Call once per send before IsRetryRequestAttemptAllowed; the first call stores 1 and
        /// later calls add 1. Requests with maxAttempts of 1 or an empty id are never tracked.
        /// </summary>
        protected void UpdateRequestAttempts(RouteParams routeParams)
        {
            if (routeParams.maxAttempts > 1 && !String.IsNullOrEmpty(routeParams.requestId))
            {
                if (!RequestAttempts.ContainsKey(routeParams.requestId))
                {
                    RequestAttempts[routeParams.requestId] = 1;
                }
                else
                {
                    RequestAttempts[routeParams.requestId] += 1;
                }
            }
        }

        /// <summary>
        /// With maxAttempts 3 the counter reads 1 and 2 after the first two sends, so retries are
        /// allowed, and 3 after the third, so they stop. An untracked request id and a RATE_LIMIT
        /// key both return false.
        /// </summary>
        protected bool IsRetryRequestAttemptAllowed(RouteParams routeParams, ErrorResponse errorResponse)
        {
            if (errorResponse.key == ErrorResponseKeyRateLimit)
                return false;
            return (RequestAttempts.ContainsKey(routeParams.requestId) && RequestAttempts[routeParams.requestId] < routeParams.maxAttempts);
        }

        /// <summary>
        /// Needed once a request finishes; without it the dictionary keeps one entry per tracked
        /// request id.
        /// </summary>
        protected void ClearRequestAttempts(string requestId)
        {
            if (!String.IsNullOrEmpty(requestId) && RequestAttempts.ContainsKey(requestId))
            {
                RequestAttempts.Remove(requestId);
            }
        }
        #endregion

        #region Authentication / Environment API
        /// <summary>
        /// With null requestData the stored apiKey, playerId, platform, steamAppId and
        /// sessionTicket are kept, but isLogOut and isBoot are reset to false.
        /// </summary>
        public void GetAuthenticationData(AuthenticationRequestData requestData, int maxAttempts = 1, Action<RequestResult> onComplete = null)
        {
            if (requestData != null)
            {
                CurrentAuthenticationData.apiKey = requestData.ApiKey;
                CurrentAuthenticationData.playerId = requestData.PlayerId;
                CurrentAuthenticationData.platform = requestData.Platform;
                CurrentAuthenticationData.steamAppId = requestData.SteamAppId;
                CurrentAuthenticationData.sessionTicket = requestData.SessionTicket;
            }
            CurrentAuthenticationData.isLogOut = requestData?.IsLogOut ?? false;
            CurrentAuthenticationData.isBoot = requestData?.IsBoot ?? false;
            Log.Info(LogGroups.Networking, $"HttpRequestBase.GetAuthenticationData - using API key: {(!string.IsNullOrEmpty(CurrentAuthenticationData.apiKey) ? "set" : "none")}", LogOptions.None);

            // The body is CurrentAuthenticationData itself, so the current token and other stored
            // fields are serialized along with the identity.
            RequestParams requestParams = new RequestParams
            {
                isCore = true,
                maxAttempts = maxAttempts,
                route = "access/authenticate",
                body = CurrentAuthenticationData,
                onComplete = (RequestResult result, string json) =>
                {
                    // On failure nothing is changed and only onComplete runs; on success every
                    // value below is replaced from the response.
                    if(result.Success)
                    {
                        AuthenticationData data = JsonSerializerShared.Deserialize<AuthenticationData>(json, JsonSerializerShared.SettingsNoNull);
                        CurrentAuthenticationData.SetToken(data.GetToken());
                        CurrentAuthenticationData.buildNumber = data.buildNumber;
                        AnalyticsConfiguration.enabled = data.analyticsEnabled;
                        AnalyticsConfiguration.allowedEventCategories = data.analyticsAllowedEventCategories;
                        AnalyticsConfiguration.accessKey = data.analyticsAccessKey;
                        AnalyticsConfiguration.secretKey = data.analyticsSecretKey;
                        AnalyticsConfiguration.sessionToken = data.analyticsSessionToken;
                        errorCollectionEnabled = data.errorCollectionEnabled;
                        replayUploadEnabled = data.replayUploadEnabled;
                        isOnDeckAllowed = data.isOnDeckAllowed;
                        isOnline = data.isOnline;
                        // Adds ids to the static set in lower case, which is what
                        // IsDevTeamMemberPlayerId relies on.
                        foreach(string devTeamMemberPlayerId in data.devTeamMemberPlayerIds)
                        {
                            devTeamMemberPlayerIds.Add(devTeamMemberPlayerId.ToLower());
                        }
                        // A null list in the response keeps the previous blocked list instead of
                        // clearing it.
                        if (data.blockedPlayerIds != null)
                        {
                            blockedPlayerIds = data.blockedPlayerIds;
                        }
                        // Converts the relative countdown to an absolute time using the replay
                        // system's clock; for example 3600 seconds gives the current UTC time plus
                        // one hour.
                        newDailyChallengeAvailableDateTimeUtc = ReplaySystem.SystemTime.DateTime.UtcNow.AddSeconds(
                            data.secondsUntilNewDailyChallengeIsAvailable);
                        gameVersionTerminationDateUtc = data.gameVersionTerminationDateUtc;
                        antiCheatParams = data.antiCheatParams;
                        // As with the blocked list, a null value keeps the latency regions already
                        // held.
                        if (data.latencyRegions != null)
                        {
                            latencyRegions = data.latencyRegions;
                        }
                    }
                    // Runs for both success and failure, after state has been updated on success.
                    onComplete?.Invoke(result);
                }
            };
            Post(requestParams);
        }

        #endregion

        #region IHttpRequest Implementation

        /// <summary>
        /// Produces "Bearer " followed by the token, so with no token yet the value is "Bearer "
        /// with nothing after it.
        /// </summary>
        public string GetAuthenticationHeaderValue()
        {
            if (CurrentAuthenticationData == null)
            {
                return "";
            }
            return $"Bearer {CurrentAuthenticationData.GetToken()}";
        }

        public bool HasAuthenticationToken()
        {
            return !string.IsNullOrEmpty(CurrentAuthenticationData.GetToken());
        }

        public void SetAuthenticationToken(string token)
        {
            CurrentAuthenticationData.SetToken(token);
        }

        public AnalyticsConfigurationData GetAnalyticsConfigurationData()
        {
            return AnalyticsConfiguration;
        }

        public string GetBackendBuildNumber()
        {
            return CurrentAuthenticationData.buildNumber;
        }

        public static bool IsDevTeamMemberPlayerId(string playerId)
        {
            // The id is lower-cased to match how ids were stored, so the check ignores case.
            return devTeamMemberPlayerIds.Contains(playerId.ToLower());
        }

        public static bool IsErrorCollectionEnabled()
        {
            return errorCollectionEnabled;
        }

        public PlayerSuspension.SuspensionStatus GetPlayerSuspensionStatus()
        {
            // If the string does not name a SuspensionStatus member, including null, TryParse
            // leaves status at the enum's default value, which is returned.
            Enum.TryParse(CurrentPlayerSuspension.suspension, out PlayerSuspension.SuspensionStatus status);
            return status;
        }

        public DateTime GetSuspensionEndTimeUtc()
        {
            return CurrentPlayerSuspension.suspensionEndDateTimeUtc;
        }

        public string GetSuspensionReason()
        {
            return CurrentPlayerSuspension.reason;
        }

        public bool IsReplayUploadEnabled()
        {
            return replayUploadEnabled;
        }

        public bool IsOnDeckVersionAllowed()
        {
            return isOnDeckAllowed;
        }

        public bool IsGameOnline()
        {
            return isOnline;
        }
        
        public string[] GetBlockedList()
        {
            return blockedPlayerIds;
        }

        public DateTime GetNewDailyChallengeAvailableDateTimeUtc()
        {
            return newDailyChallengeAvailableDateTimeUtc;
        }
        
        /// <summary>
        /// Sets the sentinel meaning no challenge is scheduled until the next successful
        /// authentication sets a time.
        /// </summary>
        public void ResetNewDailyChallengeAvailableDateTimeUtc()
        {
            newDailyChallengeAvailableDateTimeUtc = DateTime.MaxValue;
        }
        
        public DateTime GameVersionTerminationDateUtc()
        {
            return gameVersionTerminationDateUtc;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public IReadOnlyList<LatencyRegion> GetLatencyRegions()
        {
            return latencyRegions;
        }

        public AntiCheatParams GetAntiCheatParams()
        {
            return antiCheatParams;
        }

        public uint GetNumBytesSent()
        {
            return NumBytesSent;
        }

        public uint GetNumBytesReceived()
        {
            return NumBytesReceived;
        }

        /// <summary>
        /// Each call gets a new GUID request id, so retry counting applies only within one call's
        /// RouteParams. Get and Delete send no body.
        /// </summary>
        public void Get(RequestParams requestParams)
        {
            RouteParams route = new RouteParams
            {
                requestId = Guid.NewGuid().ToString(),
                maxAttempts = requestParams.maxAttempts,
                endpoint = GetEndpoint(requestParams.isCore, requestParams.route, requestParams.queryParam),
                requestMethod = RequestMethodMap[RequestMethod.Get],
                onComplete = requestParams.onComplete,
                debugEvent = requestParams.debugEvent
            };
            SendRequest(route);
        }
        
        public void Post(RequestParams requestParams)
        {
            RouteParams route = new RouteParams
            {
                requestId = Guid.NewGuid().ToString(),
                maxAttempts = requestParams.maxAttempts,
                endpoint = GetEndpoint(requestParams.isCore, requestParams.route, requestParams.queryParam),
                requestMethod = RequestMethodMap[RequestMethod.Post],
                body = requestParams.body,
                formDataFiles = requestParams.formDataFiles,
                onComplete = requestParams.onComplete,
                debugEvent = requestParams.debugEvent
            };
            SendRequest(route);
        }
        
        /// <summary>
        /// Unlike Post, Put does not pass formDataFiles, so a Put never carries file parts.
        /// </summary>
        public void Put(RequestParams requestParams)
        {
            RouteParams route = new RouteParams
            {
                requestId = Guid.NewGuid().ToString(),
                maxAttempts = requestParams.maxAttempts,
                endpoint = GetEndpoint(requestParams.isCore, requestParams.route, requestParams.queryParam),
                requestMethod = RequestMethodMap[RequestMethod.Put],
                body = requestParams.body,
                onComplete = requestParams.onComplete,
                debugEvent = requestParams.debugEvent
            };
            SendRequest(route);
        }
        
        public void Delete(RequestParams requestParams)
        {
            RouteParams route = new RouteParams
            {
                requestId = Guid.NewGuid().ToString(),
                maxAttempts = requestParams.maxAttempts,
                endpoint = GetEndpoint(requestParams.isCore, requestParams.route, requestParams.queryParam),
                requestMethod = RequestMethodMap[RequestMethod.Delete],
                onComplete = requestParams.onComplete,
                debugEvent = requestParams.debugEvent
            };
            SendRequest(route);
        }

        /// <summary>
        /// Put requests to endpoints containing "savegame" return false; every other request
        /// returns true.
        /// </summary>
        protected bool ShouldLogRequest(RouteParams route)
        {
            if (route.requestMethod == RequestMethodPut && route.endpoint.Contains("savegame"))
            {
                // suppress logging for savegame puts
                return false;
            }
            return true;
        }

        public void LogDebugEvent(RequestParams requestParams)
        { }
        
        /// <summary>
        /// Prints "???" for a root that is null.
        /// </summary>
        public override string ToString() { return $"Core: {ApiRootCore ?? "???"} - Other: {ApiRootOther ?? "???"}"; }
        
        public abstract void Close();
        
        /// <summary>
        /// Does nothing unless a subclass overrides it; onComplete is not called here.
        /// </summary>
        public virtual void UploadBytesWithUrl(byte[] bytes, string url, Action<RequestResult> onComplete = null)
        { }
        #endregion
    }
}
