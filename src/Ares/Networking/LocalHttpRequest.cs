/*
 * Request sender that stays in-process: it builds the same payload as a network request and hands
 * it to a MockNetworkPorts manager keyed by port, whose listeners produce the response.
 */
namespace LansaLix.Ares.Networking
{
    public sealed class LocalHttpRequest : HttpRequestBase
    {
        private MockNetworkPorts _manager;
        private const string DefaultBuildNumber = "unknownlocal";
        private int _port = -1;

        /// <summary>
        /// The base class is given a localhost environment for the port and the build number
        /// "unknownlocal".
        /// </summary>
        public LocalHttpRequest(MockNetworkPorts manager, int port) :
            base(EnvironmentConfig.CreateLocalhost(port), DefaultBuildNumber)
        {
            _manager = manager;
            _port = port;
        }

        protected override void SendRequest(RouteParams routeParams)
        {
            // Turns the body and any form-data files into one payload string, which becomes the
            // body of a RequestNonCloudParams.
            string payload = GeneratePayload(out MimeType mimeType, routeParams.body, routeParams.formDataFiles);
            var requestParams = new RequestNonCloudParams
            {
                endpoint = routeParams.endpoint,
                requestMethod = routeParams.requestMethod,
                body = payload
            };

            if (ShouldLogRequest(routeParams))
            {
                Log.Info(LogGroups.Networking, "LocalHttpRequest SendRequest - " + routeParams.requestMethod + ": " + routeParams.endpoint);
            }

            // The port selects the listeners, and onComplete is passed along so the manager's side
            // answers the original caller.
            _manager.SendRequestToListeners(_port, requestParams, routeParams.onComplete);
        }
        /// <summary>
        /// Holds no connection of its own, so there is nothing to release.
        /// </summary>
        public override void Close()
        {

        }
    }
}
