namespace LansaLix.Ares
{
    /// <summary>
    /// The context scope that a player-record variable value belongs to. Character is used which belongs to a single
    /// character playthrough. Player is used which belongs to the multi-character playthrough.
    /// </summary>
    public enum PlayerRecordVariableScope
    {
        /// <summary>
        /// Character is 0, so the default scope is a single character playthrough. The values match
        /// PlayerRecordQueryScope.
        /// </summary>
        Character = 0,
        Player = 1,
    }
}
