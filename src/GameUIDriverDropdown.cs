namespace LansaLix
{
    /// <summary>
    /// The button driver under a GameUIDropdown.
    /// </summary>
    public class GameUIDriverDropdown : GameUIDriverButton
    {
    }
}
