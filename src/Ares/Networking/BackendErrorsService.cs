/*
 * Client wrapper for the non-core "errors" resource. It posts error reports (optionally with
 * form-data files) and batches of collected warnings, and PUTs an ErrorCollected record to
 * errors/replay or errors/files. SaveError yields the ErrorCollected that the server returns, and
 * the two PUT methods take that same type as their body.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
    public sealed class BackendErrorsService : BackendServiceBase
    {
        /// <summary>
        /// Candidate values for ErrorRequestData.source; that field is a plain string, so nothing
        /// here enforces them.
        /// </summary>
        public const string ErrorSourceClient = "Client";
        public const string ErrorSourceCloudServer = "CloudServer";
        public const string ErrorSourceDesktopServer = "DesktopServer";
        public const string ErrorSourceApi = "Api";

        protected override string BaseResource => "errors";
        protected override bool IsCore => false;

        public BackendErrorsService(IHttpRequest httpRequest) : base(httpRequest)
        {
        }
        
        /// <summary>
        /// Sends a POST to "errors" with the report and any files. The callback receives an
        /// ErrorCollected only when the request succeeded and the body is non-empty; otherwise it
        /// receives null.
        /// </summary>
        public void SaveError(ErrorRequestData requestData, List<HttpRequestBase.FormDataFile> formDataFiles = null, System.Action<RequestResult, ErrorCollected> onComplete = null)
        {
            // The null-coalescing guard yields "errors" here, because BaseResource is that
            // constant.
            string route = BaseResource ?? "";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                route = route,
                body = requestData,
                formDataFiles = formDataFiles,
                onComplete = (result, json) =>
                {
                    ErrorCollected errorCollected = null;
                    if (result.Success && !string.IsNullOrEmpty(json))
                    {
                        errorCollected = JsonSerializerShared.Deserialize<ErrorCollected>(json);
                    }
                    onComplete?.Invoke(result, errorCollected);
                }
            };
            HttpRequest.Post(requestParams);
        }

        public void SaveCollectedWarnings(CollectedWarning[] collectedWarnings, System.Action<RequestResult> onComplete = null)
        {
            // An empty array returns early, sending nothing and never calling onComplete, so
            // callers must not wait on the callback for an empty batch. A null array throws at
            // .Length.
            if (collectedWarnings.Length == 0) 
            {
                return;
            }
            // WarningsWrapper places the array under a "warnings" field in the POST body.
            WarningsWrapper requestData = new WarningsWrapper() { warnings = collectedWarnings };
            string route = BaseResource + "/warnings";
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
        /// Passes the caller's OnCompleteDelegate straight through, so it receives the raw response
        /// with no deserialization.
        /// </summary>
        public void SetReplayUploaded(ErrorCollected errorCollected, OnCompleteDelegate onComplete = null)
        {
            string route = BaseResource + "/replay";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                route = route,
                body = errorCollected,
                onComplete = onComplete
            };
            HttpRequest.Put(requestParams);
        }

        /// <summary>
        /// Same as SetReplayUploaded but PUTs to errors/files.
        /// </summary>
        public void SetFilesUploaded(ErrorCollected errorCollected, OnCompleteDelegate onComplete = null)
        {
            string route = BaseResource + "/files";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                route = route,
                body = errorCollected,
                onComplete = onComplete
            };
            HttpRequest.Put(requestParams);
        }

        /// <summary>
        /// startTime and endTime default to DateTime.MinValue; reportingMetadata starts as a new
        /// instance, not null.
        /// </summary>
        public class ErrorRequestData
        {
            public DateTime startTime = default;
            public DateTime endTime = default;
            public string source = "";
            public string errorText = "";
            public ReportingMetadata reportingMetadata = new ReportingMetadata();
            public string playerId = "";
            public string playerDisplayName = "";
            public string characterId = "";
            public string characterDisplayName = "";
            public string currentServerInstanceId = "";
            public string connectionInformation = "";
            public string status = "";
        }

        public class CollectedWarning
        {
            public int count;
            public string source = "";
            public string message = "";
        }

        public class WarningsWrapper
        {
            public CollectedWarning[] warnings = new CollectedWarning[] { };
        }
    }

}
