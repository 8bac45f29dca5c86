// Stand-in for the AWS SDK's Amazon S3 client (Amazon.S3): every request fails as with no network.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3.Model;

namespace Amazon.S3
{
    public class AmazonS3Client : IDisposable
    {
        /// <summary>
        /// Credentials and region are ignored here, unlike the AWS SDK client, which uses them to
        /// sign and route each request.
        /// </summary>
        public AmazonS3Client(AWSCredentials credentials, RegionEndpoint region)
        {
        }

        public Task<GetObjectResponse> GetObjectAsync(GetObjectRequest request, CancellationToken cancellationToken = default)
        {
            return NoNetwork.Fail<GetObjectResponse>("Amazon S3");
        }

        public void Dispose()
        {
        }
    }
}

namespace Amazon.S3.Model
{
    public class GetObjectRequest
    {
        public string BucketName { get; set; }

        public string Key { get; set; }
    }

    public class GetObjectResponse : IDisposable
    {
        public HttpStatusCode HttpStatusCode { get; set; }

        public Stream ResponseStream { get; set; }

        public void Dispose()
        {
            ResponseStream?.Dispose();
        }
    }
}
