namespace LansaLix.Ares
{
    /// <summary>
    /// The client's names for the simulation tick; the values are those of SimUpdateRate.
    /// </summary>
    public static class CommonLimits
    {
        /// <summary>
        /// Simulation updates per second.
        /// </summary>
        public const int SimUpdateRate = LansaLix.Ares.SimUpdateRate.UpdatesPerSecond;

        /// <summary>
        /// Seconds per simulation update (the fixed time step).
        /// </summary>
        public const float SimUpdateRateFixed = LansaLix.Ares.SimUpdateRate.UpdateRate;
    }
}
