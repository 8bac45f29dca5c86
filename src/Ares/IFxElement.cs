namespace LansaLix.Ares
{
    /// <summary>
    /// Marks the parts an effect is made of (highlights, texts, line renderers, ...).
    /// </summary>
    public interface IFxElement
    {
    }
}
