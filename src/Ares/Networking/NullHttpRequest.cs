/*
 * IHttpRequest that talks to no backend. Every request and upload completes at once with the same
 * 404 "DATA_NOT_FOUND" failure, and every query returns an empty, zero, false, null or MinValue
 * answer. The exceptions are IsGameOnline, which returns true, and GetAntiCheatParams, which
 * returns a new object. Callbacks run synchronously inside the call, before it returns.
 */
using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
    public sealed class NullHttpRequest : IHttpRequest
    {
        /// <summary>
        /// Built once through CreateError, which also looks up a dialog type for the key.
        /// RequestResult is a struct, so each callback receives its own copy.
        /// </summary>
        private static readonly RequestResult ResultFailure = RequestResult.CreateError("DATA_NOT_FOUND", 404);

        private List<HttpRequestBase.LatencyRegion> latencyRegions = new List<HttpRequestBase.LatencyRegion>() { };
        private string[] blockedList = new string[] { };

        #region IHttpRequest Implementation
        public void Get(RequestParams requestParams)
        {
            // Runs onComplete before Get returns, with an empty string as the body.
            requestParams.onComplete?.Invoke(ResultFailure, string.Empty);
        }

        public void Post(RequestParams requestParams)
        {
            requestParams.onComplete?.Invoke(ResultFailure, string.Empty);
        }

        public void Put(RequestParams requestParams)
        {
            requestParams.onComplete?.Invoke(ResultFailure, string.Empty);
        }

        public void Delete(RequestParams requestParams)
        {
            requestParams.onComplete?.Invoke(ResultFailure, string.Empty);
        }

        /// <summary>
        /// Drops the event; there is no callback to notify.
        /// </summary>
        public void LogDebugEvent(RequestParams requestParams)
        {
        }

        /// <summary>
        /// Always fails, so HasAuthenticationToken remains false.
        /// </summary>
        public void GetAuthenticationData(HttpRequestBase.AuthenticationRequestData requestData, int maxAttempts = 1, System.Action<RequestResult> onComplete = null)
        {
            onComplete?.Invoke(ResultFailure);
        }

        public string GetAuthenticationHeaderValue()
        {
            return "";
        }

        public bool HasAuthenticationToken()
        {
            return false;
        }

        /// <summary>
        /// Discards the token; GetAuthenticationHeaderValue still returns an empty string
        /// afterwards.
        /// </summary>
        public void SetAuthenticationToken(string token)
        {
        }

        public void UploadBytesWithUrl(byte[] bytes, string url, System.Action<RequestResult> onComplete = null)
        {
            onComplete?.Invoke(ResultFailure);
        }

        public HttpRequestBase.AnalyticsConfigurationData GetAnalyticsConfigurationData()
        {
            // Returns null, so callers must handle a missing configuration.
            return null;
        }

        public string GetBackendBuildNumber()
        {
            return "";
        }

        public PlayerSuspension.SuspensionStatus GetPlayerSuspensionStatus()
        {
            return PlayerSuspension.SuspensionStatus.None;
        }

        public System.DateTime GetSuspensionEndTimeUtc()
        {
            return System.DateTime.MinValue;
        }

        public string GetSuspensionReason()
        {
            return "";
        }

        public bool IsReplayUploadEnabled()
        {
            return false;
        }

        public bool IsOnDeckVersionAllowed()
        {
            return false;
        }

        public bool IsGameOnline()
        {
            // Returns true even though every request fails, so an online check alone does not stop
            // calls from reaching the failing methods.
            return true;
        }

        public string[] GetBlockedList()
        {
            // Returns the same empty array instance on every call.
            return blockedList;
        }

        public System.DateTime GetNewDailyChallengeAvailableDateTimeUtc()
        {
            return System.DateTime.MinValue;
        }

        public void ResetNewDailyChallengeAvailableDateTimeUtc()
        {
        }

        public System.DateTime GameVersionTerminationDateUtc()
        {
            return System.DateTime.MinValue;
        }

        public IReadOnlyList<HttpRequestBase.LatencyRegion> GetLatencyRegions()
        {
            // Exposes the private empty list read-only, and it stays empty.
            return latencyRegions;
        }

        public HttpRequestBase.AntiCheatParams GetAntiCheatParams()
        {
            // Each call returns a new, default-constructed AntiCheatParams.
            return new HttpRequestBase.AntiCheatParams();
        }

        public uint GetNumBytesSent()
        {
            // Nothing is sent or received, so both byte counters stay at zero.
            return 0;
        }

        public uint GetNumBytesReceived()
        {
            return 0;
        }
        #endregion
    }
}
