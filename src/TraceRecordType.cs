/*
 * Trace record kinds in a byte: instant, complete profile, or separate profile begin and end.
 */
namespace LansaLix
{
    public enum TraceRecordType : byte
    {
        None,
        Instant,
        ProfileComplete,
        ProfileBeg,
        ProfileEnd
    };
}
