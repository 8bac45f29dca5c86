namespace LansaLix
{
    /// <summary>
    /// A part of a GameUI control that lives on its own component; GameUIBase finds it on the
    /// control's object, its children or its parents.
    /// </summary>
    public interface IGameUISubComponent
    {
    }
}
