namespace LansaLix.Ares
{
    /// <summary>
    /// This is used to systematically support various character and player scopes on get/query lookups.
    /// This can be used to explicitly query for a character or player context. To retain
    /// backward-compatibility, this is optional and is not always needed if the requested var only
    /// ever belongs to either character or player context.
    /// </summary>
    public enum PlayerRecordQueryScope
    {
        /// <summary>
        /// Character is 0, so a default-initialised query is scoped to the character.
        /// </summary>
        Character = 0,
        Player = 1,
    }
}
