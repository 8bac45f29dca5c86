// Stand-in for the AWS SDK core (Amazon.RegionEndpoint, Amazon.Runtime credentials). Nothing reaches AWS
// from here: the service clients beside this file fail every call as with no network.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Amazon
{
    public sealed class RegionEndpoint
    {
        public static readonly RegionEndpoint USEast1 = new RegionEndpoint();
        public static readonly RegionEndpoint USWest2 = new RegionEndpoint();

        private RegionEndpoint()
        {
        }
    }
}

namespace Amazon.Runtime
{
    public abstract class AWSCredentials
    {
    }

    public class AnonymousAWSCredentials : AWSCredentials
    {
    }

    internal static class NoNetwork
    {
        /// <summary>
        /// The task every request gets: it fails as a request does with no network, and nothing is
        /// sent.
        /// </summary>
        public static Task<T> Fail<T>(string serviceName)
        {
            return Task.FromException<T>(new HttpRequestException($"{serviceName}: no network, nothing was sent."));
        }
    }
}
