/*
 * Service for the non-core "analytics" resource. It defines only its constructor and two request
 * shapes, and has no sending methods of its own.
 */
using System;
using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
    public sealed class BackendAnalyticsService : BackendServiceBase
    {
        protected override string BaseResource => "analytics";
        protected override bool IsCore => false;

        public BackendAnalyticsService(IHttpRequest httpRequest) : base(httpRequest)
        {
        }
        
        public class ServerHealthRequestData
        {
            /// <summary>
            /// The default keyword leaves startTime at DateTime.MinValue until a caller sets it.
            /// </summary>
            public DateTime startTime = default;
            public bool includeServersWithZeroClients;
            public string serverInstanceId = "";
        }

        public sealed class SaveGuidLookupRequestData
        {
            public Dictionary<string, string> guidLookup = new Dictionary<string, string>();
        }
    }
}
