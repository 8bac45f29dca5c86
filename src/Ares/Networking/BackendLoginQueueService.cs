/*
 * Client wrapper for the core "queue" resource. A caller joins the login queue, pings it and
 * leaves it with the same LoginQueueRequestData, POSTed to queue/join, queue/ping and queue/leave.
 * Each callback receives only the RequestResult, with the response body discarded.
 */
using System;

namespace LansaLix.Ares.Networking
{
    public class BackendLoginQueueService : BackendServiceBase
    {
        protected override string BaseResource => "queue";
        protected override bool IsCore => true;

        public BackendLoginQueueService(IHttpRequest httpRequest) : base(httpRequest)
        {
        }
        
        public class LoginQueueRequestData
        {
            public bool isFirstRun = false;
            public string playerId = "";
            public string characterId = "";
            public GameParameter[] gameParameters = new GameParameter[] { };
            public string[] partyMemberPlayerIds = new string[] { };
        }

        /// <summary>
        /// Join is the only queue call that passes maxAttempts; ping and leave leave it unset in
        /// RequestParams.
        /// </summary>
        public void JoinLoginQueue(LoginQueueRequestData requestData, int maxAttempts = 1, System.Action<RequestResult> onComplete = null)
        {
            string route = BaseResource + "/join";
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

        public void PingLoginQueue(LoginQueueRequestData requestData, System.Action<RequestResult> onComplete = null)
        {
            string route = BaseResource + "/ping";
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

        public void LeaveLoginQueue(LoginQueueRequestData requestData, System.Action<RequestResult> onComplete = null)
        {
            string route = BaseResource + "/leave";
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
    }

}
