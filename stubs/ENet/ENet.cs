// Stand-in for ENet-CSharp (namespace ENet): a host that binds nothing and connects to no one. A peer it
// hands out is never connected, so no event ever arrives; the in-process ports of the offline path
// carry the game's traffic instead.
using System;

namespace ENet
{
    [Flags]
    public enum PacketFlags
    {
        None = 0,
        Reliable = 1 << 0,
        Unsequenced = 1 << 1,
        NoAllocate = 1 << 2,
        UnreliableFragmented = 1 << 3,
        Instant = 1 << 4,
        Unthrottled = 1 << 5,
        Sent = 1 << 8,
    }

    public enum EventType
    {
        None = 0,
        Connect = 1,
        Disconnect = 2,
        Receive = 3,
        Timeout = 4,
    }

    public struct Address
    {
        private string host;

        public ushort Port { get; set; }

        public bool SetHost(string hostName)
        {
            host = hostName;
            return !string.IsNullOrEmpty(hostName);
        }

        internal string GetIP()
        {
            return host ?? string.Empty;
        }
    }

    public struct Packet : IDisposable
    {
        private byte[] data;

        public int Length => data != null ? data.Length : 0;

        public void Create(byte[] data, PacketFlags flags)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            this.data = (byte[])data.Clone();
        }

        public void CopyTo(byte[] destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }
            if (data != null)
            {
                Array.Copy(data, destination, Math.Min(data.Length, destination.Length));
            }
        }

        public void Dispose()
        {
            data = null;
        }
    }

    public struct Peer
    {
        private Address address;
        private bool isSet;

        internal Peer(Address address)
        {
            this.address = address;
            isSet = true;
        }

        public bool IsSet => isSet;

        public string IP => address.GetIP();

        public ushort Port => address.Port;

        /// <summary>
        /// No round trip is ever made.
        /// </summary>
        public uint RoundTripTime => 0;

        /// <summary>
        /// The packet goes nowhere: there is no connection to send it on.
        /// </summary>
        public bool Send(byte channelID, ref Packet packet)
        {
            packet.Dispose();
            return false;
        }

        public void DisconnectNow(uint data)
        {
            isSet = false;
        }
    }

    public struct Event
    {
        public EventType Type { get; internal set; }

        public byte ChannelID { get; internal set; }

        public uint Data { get; internal set; }

        public Packet Packet { get; internal set; }
    }

    public class Host : IDisposable
    {
        private bool created;

        public bool IsSet => created;

        /// <summary>
        /// A client host: nothing is bound.
        /// </summary>
        public void Create()
        {
            if (created)
            {
                throw new InvalidOperationException("Host already created");
            }
            created = true;
        }

        /// <summary>
        /// The connection is never made: the peer stays unconnected and no Connect event follows.
        /// </summary>
        public Peer Connect(Address address)
        {
            if (!created)
            {
                throw new InvalidOperationException("Host not created");
            }
            return new Peer(address);
        }

        public int CheckEvents(out Event @event)
        {
            @event = default;
            return 0;
        }

        public int Service(int timeout, out Event @event)
        {
            @event = default;
            return 0;
        }

        public void Dispose()
        {
            created = false;
        }
    }
}
