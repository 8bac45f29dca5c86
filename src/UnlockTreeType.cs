namespace LansaLix
{
    /// <summary>
    /// Implicit values: TalentPoints is 1 and Currency is 2.
    /// </summary>
    public enum UnlockTreeType
    {
        NONE = 0,
        TalentPoints,        // Talent Points
        Currency,           // Future talent trees
    }
}
