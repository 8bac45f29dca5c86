namespace LansaLix.Ares
{
    /// <summary>
    /// Client can pull active daily challenges from the server via WorldAccessor_Gameplay GetDailyChallenges() after this state change
    /// </summary>
    public sealed class WorldStateChangeActiveDailyChallengesRefreshed : WorldStateChange
    {
        /// <summary>
        /// Has no fields; the change itself is the whole signal that challenges were refreshed.
        /// </summary>
        public WorldStateChangeActiveDailyChallengesRefreshed()
        {
        }

        public override string ToString()
        {
            return nameof( WorldStateChangeActiveDailyChallengesRefreshed );
        }
    }
}
