using System;
using LansaLix.Ares.SharedSOs.WorldGen;

namespace LansaLix.Ares.WorldGenRuntime
{
    /// <summary>
    /// A socket content with the connection descriptor it was offered under, which decides which
    /// sockets it fits. Two pairs are equal when both parts are the same.
    /// </summary>
    public struct SocketContentConnectionDescriptorPair : IEquatable<SocketContentConnectionDescriptorPair>
    {
        public SocketContent socketContent;
        /// <summary>
        /// Guid of the connection descriptor.
        /// </summary>
        public string connectionDescriptor;

        public bool Equals(SocketContentConnectionDescriptorPair other)
        {
            return ReferenceEquals(socketContent, other.socketContent) && connectionDescriptor == other.connectionDescriptor;
        }

        public override bool Equals(object obj)
        {
            return obj is SocketContentConnectionDescriptorPair other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(socketContent, connectionDescriptor);
        }
    }
}
