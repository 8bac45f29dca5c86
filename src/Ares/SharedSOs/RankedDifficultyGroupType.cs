namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Ranked difficulty is kept per group; the value is the player count that
    /// StatDataGuids.GetRankedDifficultyStat maps to the group's stat.
    /// </summary>
    public enum RankedDifficultyGroupType
    {
        Solo = 1,
        Multiplayer = 2,
    }
}
