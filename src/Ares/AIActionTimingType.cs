namespace LansaLix.Ares
{
    /// <summary>
    /// Values are implicit, so OnNextTurn is 3; removing any member renumbers those after it.
    /// </summary>
    public enum AIActionTimingType : byte
    {
        None = 0,
        Immediate,
        UNUSED, // WILL NOT USE immediate delay as there are varying types of action; will instead use offsets on the animation clip
        OnNextTurn,
        OnNextTurnDirectAttack,
    }
}
