// Stand-in for the AWS SDK's Kinesis Firehose client (Amazon.KinesisFirehose): every request fails as with
// no network, and no record is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.KinesisFirehose.Model;
using Amazon.Runtime;

namespace Amazon.KinesisFirehose
{
    public class AmazonKinesisFirehoseClient : IDisposable
    {
        /// <summary>
        /// Credentials and region are ignored here, unlike the AWS SDK client, which uses them to
        /// sign and route each request.
        /// </summary>
        public AmazonKinesisFirehoseClient(string awsAccessKeyId, string awsSecretAccessKey, string awsSessionToken, RegionEndpoint region)
        {
        }

        public Task<PutRecordBatchResponse> PutRecordBatchAsync(PutRecordBatchRequest request, CancellationToken cancellationToken = default)
        {
            return NoNetwork.Fail<PutRecordBatchResponse>("Amazon Kinesis Firehose");
        }

        public void Dispose()
        {
        }
    }
}

namespace Amazon.KinesisFirehose.Model
{
    public class Record
    {
        public MemoryStream Data { get; set; }
    }

    public class PutRecordBatchRequest
    {
        public string DeliveryStreamName { get; set; }

        public List<Record> Records { get; set; }
    }

    public class PutRecordBatchResponse
    {
        public HttpStatusCode HttpStatusCode { get; set; }
    }
}
