/*
 * Client wrapper for the non-core "loadtest" resource: it posts a bot's id, state and log path to
 * loadtest/bot, and forwards debug events to the request layer.
 */
using System;

namespace LansaLix.Ares.Networking
{
    public sealed class BackendLoadTestService : BackendServiceBase
    {
        protected override string BaseResource => "loadtest";
        protected override bool IsCore => false;

        public BackendLoadTestService(IHttpRequest httpRequest) : base(httpRequest)
        {
        }
        
        public sealed class SaveBotStateRequestData
        {
            public string botId = "";
            public string state = "";
            public string logPath = "";
        }

        /// <summary>
        /// Sends a POST to loadtest/bot; only the RequestResult reaches onComplete.
        /// </summary>
        public void SaveBotState(SaveBotStateRequestData requestData, System.Action<RequestResult> onComplete)
        {
            string route = BaseResource + "/bot";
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
        /// Sets no route and no callback, so only isCore and the event reach
        /// HttpRequest.LogDebugEvent, and nothing reports back to the caller.
        /// </summary>
        public void LogDebugEvent(DebugEvent requestData)
        {
            RequestParams requestParams = new RequestParams
            {
                isCore = IsCore,
                debugEvent = requestData
            };
            HttpRequest.LogDebugEvent(requestParams);
        }
    }

}
