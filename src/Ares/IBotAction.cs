namespace LansaLix.Ares
{
    /// <summary>
    /// Marks a bot action asset. Bot brains only hold and compare BotAction instances, so nothing
    /// is called through this interface.
    /// </summary>
    public interface IBotAction
    {
    }
}
