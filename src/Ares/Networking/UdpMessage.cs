using System.IO;

namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// Tells the kinds of UDP payload apart. The minimized frame packages start with a one-byte
    /// header (WriteHeader); a FlatBuffers message has none and starts with its root offset, which
    /// is a multiple of 4, so its first byte is never CommandFramePackage (2) or
    /// WorldStateFramePackage (3).
    /// </summary>
    public static class UdpMessage
    {
        public static void WriteHeader(BinaryWriter writer, UdpMessageType udpMessageType)
        {
            writer.Write((byte)udpMessageType);
        }

        public static UdpMessageType ReadHeader(BinaryReader reader)
        {
            return (UdpMessageType)reader.ReadByte();
        }

        public static UdpMessageType GetMessageType(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return UdpMessageType.None;
            }

            switch ((UdpMessageType)bytes[0])
            {
                case UdpMessageType.CommandFramePackage:
                    return UdpMessageType.CommandFramePackage;
                case UdpMessageType.WorldStateFramePackage:
                    return UdpMessageType.WorldStateFramePackage;
                default:
                    return UdpMessageType.FlatBufferMessage;
            }
        }

        /// <summary>
        /// A minimized frame package is handed on whole, as the matching message kind, for
        /// ConvertFromMinimized to read; anything else is read as a FlatBuffers message.
        /// </summary>
        public static FlatBufferMessage DeserializeFromBinary(byte[] bytes)
        {
            switch (GetMessageType(bytes))
            {
                case UdpMessageType.CommandFramePackage:
                    return new FlatBufferMessage
                    {
                        message = new FbMessageTypeUnion
                        {
                            Type = FbMessageType.FbCommandFramePackageMinimized,
                            Value = new CommandFramePackageMinimized(bytes)
                        }
                    };
                case UdpMessageType.WorldStateFramePackage:
                    return new FlatBufferMessage
                    {
                        message = new FbMessageTypeUnion
                        {
                            Type = FbMessageType.FbWorldStateFramePackageMinimized,
                            Value = new WorldStateFramePackageMinimized(bytes)
                        }
                    };
                case UdpMessageType.None:
                    return new FlatBufferMessage
                    {
                        message = new FbMessageTypeUnion()
                    };
                default:
                    return FlatBufferMessage.DeserializeFromBinary(bytes);
            }
        }
    }
}
