using System;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Bytes a game server has sent and received on its UDP socket so far.
    /// </summary>
    public sealed class NetworkStats
    {
        public UInt32 numBytesSent;
        public UInt32 numBytesReceived;

        public NetworkStats(UInt32 setNumBytesSent, UInt32 setNumBytesReceived)
        {
            numBytesSent = setNumBytesSent;
            numBytesReceived = setNumBytesReceived;
        }
    }
}
