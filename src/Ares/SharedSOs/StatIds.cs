namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Stat ids the simulation names in code rather than through data.
    /// </summary>
    public static class StatIds
    {
        public const string MOVE_SPEED = StatDataGuids.Movement;
    }
}
