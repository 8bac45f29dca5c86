namespace LansaLix.Ares
{
    /// <summary>
    /// A state change list whose entries follow interaction states.
    /// </summary>
    public interface IFxStateChangeListInteraction : IFxStateChangeList
    {
    }
}
