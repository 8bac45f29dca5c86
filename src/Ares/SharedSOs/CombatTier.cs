namespace LansaLix.Ares.SharedSOs.WorldGen
{
    /// <summary>
    /// Values of the run's current tier (WorldGenerationDB.GetCurrentTier).
    /// </summary>
    public static class CombatTier
    {
        public const int Tier1 = 1;
    }
}
