/*
 * Sends each batch of analytics events to an Amazon Kinesis Data Firehose delivery stream in one
 * PutRecordBatch request. The constructor builds a client from an access key, secret key and
 * session token for the US West 2 region and keeps the stream name. Flush turns each event into
 * one JSON record in list order, and Close disposes the client.
 */
using Amazon.KinesisFirehose;
using Amazon.KinesisFirehose.Model;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Text;
using LansaLix;
using System;

namespace LansaLix.AnalyticsTracking
{
    public class AnalyticsProviderAmazonFirehose : IAnalyticsProvider
    {
        public AnalyticsProviderAmazonFirehose(string accessKey, string secretKey, string sessionToken, string deliveryStream)
        {
            client = new AmazonKinesisFirehoseClient(accessKey, secretKey, sessionToken, Amazon.RegionEndpoint.USWest2);
            deliveryStreamName = deliveryStream;
        }

        public async Task Flush(List<IAnalyticsEvent> analyticsEvents)
        {
            // An empty batch returns before any request is built, so no network call is made.
            if(analyticsEvents.Count == 0)
                return;

            PutRecordBatchRequest request = new PutRecordBatchRequest();
            request.DeliveryStreamName = deliveryStreamName;
            request.Records = new List<Record>();

            // Never use Parallel.ForEach here because it adds the events in a random order
            foreach(IAnalyticsEvent e in analyticsEvents)
            {
                // Each record's data is the UTF-8 bytes of the event's JSON text, wrapped in a
                // MemoryStream.
                Record record = new Record()
                {
                    Data = new MemoryStream(UTF8Encoding.UTF8.GetBytes(JsonSerializerShared.Serialize(e)))
                };

                request.Records.Add(record);
            }

            // Exceptions from this call propagate to the caller; AnalyticsSystem.Flush catches
            // them and turns tracking off.
            PutRecordBatchResponse result = await client.PutRecordBatchAsync(request);

            // A non-200 status is only logged, and the method still completes normally without
            // retrying.
            if((int)result.HttpStatusCode != 200) // 200 = OK
            {
                Log.Info(LogGroups.Analytics, $"Failed sending analytics with HTTP status {result.HttpStatusCode}");
            }
        }

        public void Close()
        {
            client?.Dispose();
        }

        AmazonKinesisFirehoseClient client;
        string deliveryStreamName;
    }
}
