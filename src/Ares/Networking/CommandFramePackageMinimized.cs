namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// The bytes of a CommandFramePackage written by ConvertToMinimized, UDP header included; they
    /// are sent as they are.
    /// </summary>
    public class CommandFramePackageMinimized : IUdpMessage
    {
        public byte[] bytes;

        public CommandFramePackageMinimized(byte[] setBytes)
        {
            bytes = setBytes;
        }

        public byte[] GetUdpMessageBytes()
        {
            return bytes;
        }
    }
}
