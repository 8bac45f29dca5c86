namespace LansaLix.Ares
{
    /// <summary>
    /// Marks the components that extend an FxController with behaviour of their own.
    /// </summary>
    public interface IFxControllerExtension
    {
    }
}
