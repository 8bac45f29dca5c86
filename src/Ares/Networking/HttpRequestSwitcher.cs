/*
 * Picks the IHttpRequest for a network mode, holding one per mode index; modes without one fall
 * back to the Default instance.
 */
using LansaLix.Logging;

namespace LansaLix.Ares.Networking
{
    public sealed class HttpRequestSwitcher
    {
        private IHttpRequest[] httpRequests; // by NetworkModeIndex
        
        public HttpRequestSwitcher(
            IHttpRequest setHttpRequestDefault,
            IHttpRequest setHttpRequestOfflineSoloRun
        )
        {
            httpRequests = new IHttpRequest[NetworkModeExt.Values.Count];
            httpRequests[NetworkMode.Default.GetIndex()] = setHttpRequestDefault;
            httpRequests[NetworkMode.OfflineSoloRun.GetIndex()] = setHttpRequestOfflineSoloRun;
        }
        
        public IHttpRequest Default => Get(NetworkMode.Default);
        public IHttpRequest Get(NetworkMode mode)
        {
            // A null slot is logged as an error, then the Default mode's instance is returned
            // instead.
            var httpRequest = httpRequests.GetValueOrDefault(mode.GetIndex());
            if (httpRequest == null)
            {
                Log.Error(LogGroups.Networking, $"{nameof(HttpRequestSwitcher)}: HttpRequest not set for mode {mode}");
                httpRequest = httpRequests[NetworkMode.Default.GetIndex()];
            }
            return httpRequest;
        }
    }
}
