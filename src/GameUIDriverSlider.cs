namespace LansaLix
{
    /// <summary>
    /// The button driver under a GameUISlider.
    /// </summary>
    public class GameUIDriverSlider : GameUIDriverButton
    {
    }
}
