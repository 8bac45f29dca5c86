namespace LansaLix
{
    /// <summary>
    /// One record handed to an ITraceConsumer.
    /// </summary>
    public sealed class TraceRecord
    {
        public TraceRecordType type;
    }
}
