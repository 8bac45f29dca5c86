namespace LansaLix
{
    /// <summary>
    /// The button driver under a GameUICheckbox.
    /// </summary>
    public class GameUIDriverCheckbox : GameUIDriverButton
    {
    }
}
