/*
 * Chains the filters of one direction. Each filter's output becomes the next filter's input, and
 * the sum of the filters' fixed latencies is reported.
 */
using System.Collections.Generic;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// The filters of one direction, applied in order. With no filter, bytes pass unchanged.
    /// </summary>
    public sealed class NetworkFilters
    {
        public List<NetworkFilter> Filters { get; } = new List<NetworkFilter>();

        public NetworkFilter.Bytes FilterBytes(NetworkFilter.Bytes bytes, NetworkFilter.Options options = NetworkFilter.Options.None)
        {
            foreach (NetworkFilter filter in Filters)
            {
                // A null from an earlier filter is still passed on, so later filters get a chance
                // to release packets they hold.
                bytes = filter.FilterBytes(bytes, options);
            }
            return bytes;
        }

        public T FindFilter<T>() where T : NetworkFilter
        {
            foreach (NetworkFilter filter in Filters)
            {
                // If several filters share a type, the first one in list order wins.
                if (filter is T found)
                {
                    return found;
                }
            }
            return null;
        }

        public int GetAddedLatency()
        {
            int addedLatency = 0;
            foreach (NetworkFilter filter in Filters)
            {
                // Summing only covers what each filter reports as fixed latency.
                addedLatency += filter.GetAddedLatency();
            }
            return addedLatency;
        }

        public void Reset()
        {
            foreach (NetworkFilter filter in Filters)
            {
                filter.Reset();
            }
        }
    }
}
