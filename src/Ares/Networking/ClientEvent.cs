using System;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// One event that a UDP server polls: a client connected, disconnected (with the reason),
    /// timed out, or sent Data.
    /// </summary>
    public sealed class ClientEvent
    {
        public NetworkEvent NetworkEvent { get; set; } = NetworkEvent.None;
        public uint ClientId { get; set; }
        public byte[] Data { get; set; } = Array.Empty<byte>();
        public DisconnectReason DisconnectReason { get; set; } = DisconnectReason.Unknown;
    }
}
