namespace LansaLix.Ares
{
    /// <summary>
    /// Banter on lifetime of variable.
    /// <para>Perpetual - value gets hard stored into level game data</para>
    /// <para>QuestObjective - value can only be stored by label, can be reset or re-evaluated</para>
    /// <para>TimeHorizoned - value is stored in temporary memory</para>
    /// </summary>
    public enum PlayerRecordVariableLifetime
    {
        /// <summary>
        /// The value is written into saved data and survives between runs.
        /// </summary>
        Perpetual = 0,
        QuestObjectiveOnly,
        TimeHorizoned,
        /// <summary>
        /// The value of the queried var will need to be evaluated on request and will not
        /// be stored in the player record. An example is the amount of killed enemies first part
        /// of the game. This is straight-forward to store in the player record. But and example
        /// where there could be many conditions and the number of combinations are high
        /// (eg victory+character+particular enemies) would be a lot of code change at runtime
        /// without notice, which may generate odd or undesired results. For those cases, this lifetime
        /// should be used. As a bonus, whenever the data format gets versioned, the result of
        /// these vars should return the same when queried against old data. Also if any logic
        /// involved changes over time, replaying an old record could give different results.
        /// </summary>
        Queried
    }
}
