namespace LansaLix.Ares
{
    /// <summary>
    /// An fx state controller of a world interactable.
    /// </summary>
    public interface IInteractableFxStateController : IFxStateController
    {
    }
}
