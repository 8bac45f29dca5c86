/*
 * Run kinds in a byte: ranked, unranked or daily challenge, with None as 0.
 */
namespace LansaLix
{
    public enum RunType : byte
    {
        None = 0,
        Ranked,
        Unranked,
        DailyChallenge
    }
}
