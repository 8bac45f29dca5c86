namespace LansaLix.Ares
{
    /// <summary>
    /// Action stack has completely resolved its current contents and is currently empty
    /// Additional ActionData may be pushed at any point after the end of this World State Change, effectively restarting another action stack after it has ended.
    /// </summary>
    public sealed class WorldStateChangeActionStackEnd : WorldStateChange
    {
    }
}
