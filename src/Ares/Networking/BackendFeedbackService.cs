/*
 * Client wrapper for the non-core "feedback" resource. SendFeedback posts a report with form-data
 * files and yields the FeedbackCollected the server returns; SetReplayUploaded PUTs that object to
 * feedback/replay. ReportAbuse posts a report about another player to feedback/abuse. The other
 * nested classes define additional request shapes with string and paging fields.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
    public sealed class BackendFeedbackService : BackendServiceBase
    {
        protected override string BaseResource => "feedback";
        protected override bool IsCore => false;

        public BackendFeedbackService(IHttpRequest httpRequest) : base(httpRequest)
        {
        }

        /// <summary>
        /// formDataFiles has no default here, unlike SaveError, so every caller must pass it. A
        /// FeedbackCollected is deserialized only on success with a non-empty body; otherwise the
        /// callback receives null.
        /// </summary>
        public void SendFeedback(FeedbackRequestData requestData, List<HttpRequestBase.FormDataFile> formDataFiles, System.Action<RequestResult, FeedbackCollected> onComplete = null)
        {
            string route = BaseResource ?? "";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                route = route,
                body = requestData,
                formDataFiles = formDataFiles,
                onComplete = (result, json) =>
                {
                    FeedbackCollected feedbackCollected = null;
                    if (result.Success && !string.IsNullOrEmpty(json))
                    {
                        feedbackCollected = JsonSerializerShared.Deserialize<FeedbackCollected>(json);
                    }
                    onComplete?.Invoke(result, feedbackCollected);
                }
            };
            HttpRequest.Post(requestParams);
        }

        /// <summary>
        /// The caller's OnCompleteDelegate is used as-is and receives the raw response.
        /// </summary>
        public void SetReplayUploaded(FeedbackCollected feedbackCollected, OnCompleteDelegate onComplete = null)
        {
            string route = BaseResource + "/replay";
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                route = route,
                body = feedbackCollected,
                onComplete = onComplete
            };
            HttpRequest.Put(requestParams);
        }

        /// <summary>
        /// Sends a POST to feedback/abuse; only the RequestResult is forwarded, and the response
        /// body is dropped.
        /// </summary>
        public void ReportAbuse(ReportAbuseRequestData requestData, System.Action<RequestResult> onComplete = null)
        {
            string route = BaseResource + "/abuse";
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

        public sealed class FeedbackRequestData
        {
            public int seed;
            public bool isMockBackend;
            public ReportingMetadata reportingMetadata = new ReportingMetadata();
            public string playerId = "";
            public string playerDisplayName = "";
            public string characterId = "";
            public string characterDisplayName = "";
            public string currentServerInstanceId = "";
            public string connectionInformation = "";
            public string text = "";
        }

        public sealed class ReportAbuseRequestData
        {
            public string playerId = "";
            public string characterId = "";
            public string characterDisplayName = "";
            public string currentServerInstanceId = "";
            public string reportedPlayerId = "";
            public string reportedCharacterDisplayName = "";
            public string text = "";
            /// <summary>
            /// The chat log travels as a JSON string inside the body, not as a nested object.
            /// </summary>
            public string chatLogJson = "";
        }

        public sealed class GetFeedbackRequestData
        {
            public DateTime startTime = default;
            public DateTime endTime = default;
            public int page;
            public string slackTs = "";
            public string status = "";
            public string label = "";
            public string searchText = "";
            /// <summary>
            /// limit defaults to -1, the only non-zero numeric default in this file; page and seed
            /// default to 0.
            /// </summary>
            public int limit = -1;
            public string sortOrder = "";
        }

        public sealed class UpdateFeedbackRequestData
        {
            public string slackTs = "";
            public string status = "";
            public string labels = "";
            public string jiraUrl = "";
        }

        public sealed class AddFeedbackJiraUrlRequestData
        {
            public string slackTs = "";
            public string url = "";
            public string text = "";
        }
    }

}
