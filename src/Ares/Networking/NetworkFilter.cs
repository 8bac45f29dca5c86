namespace LansaLix.Ares.Networking
{
    /// <summary>
    /// A step that UDP bytes pass through on their way out or in, used to simulate bad networks
    /// (latency, stalls). A filter may hold bytes back and hand them on in a later call.
    /// </summary>
    public abstract class NetworkFilter
    {
        public enum Options
        {
            None = 0,
            /// <summary>
            /// Pass the bytes straight on (reliable messages).
            /// </summary>
            ForceByPass = 1,
        }

        public sealed class Bytes
        {
            public byte[] bytes;
            public bool reliable;

            public Bytes(byte[] setBytes, bool setReliable = false)
            {
                bytes = setBytes;
                reliable = setReliable;
            }
        }

        /// <summary>
        /// Takes new bytes (or null, only to let held bytes go) and returns the bytes that go on
        /// now, or null when none do.
        /// </summary>
        public abstract Bytes FilterBytes(Bytes bytes, Options options);

        /// <summary>
        /// Drops whatever is held.
        /// </summary>
        public abstract void Reset();

        public virtual int GetAddedLatency()
        {
            return 0;
        }
    }
}
