/*
 * Holds a replay's version and app type, serialized as a four-byte int followed by one byte and
 * read back in that order.
 */
using System.IO;

namespace LansaLix.ReplaySystem
{
    public sealed class ReplayHeader : IReplayEntry
    {
        public int Version { get; private set; }
        public ReplayAppType AppType { get; private set; }

        public ReplayHeader()
        {

        }

        public ReplayHeader(int version, ReplayAppType appType)
        {
            Version = version;
            AppType = appType;
        }

        /// <summary>
        /// Version 1 and above count as recording the full client; version 0 does not.
        /// </summary>
        public bool DoesVersionRecordFullClient()
        {
            return Version >= 1;
        }

        public void WriteToReplay(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write((byte)AppType);
        }

        public void ReadFromReplay(BinaryReader reader)
        {
            Version = reader.ReadInt32();
            AppType = (ReplayAppType)reader.ReadByte();
        }
    }
}
