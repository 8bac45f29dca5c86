namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Span over which a superlative is measured.
    /// </summary>
    public enum SuperlativeTimeWindow
    {
        Run,
        Stage,
    }
}
