namespace LansaLix.Ares
{
    /// <summary>
    /// None is 0; AlwaysOn is 1 and ShowOnHover is 2.
    /// </summary>
    public enum AIActionIntentType : byte
    {
        None = 0,
        AlwaysOn,
        ShowOnHover,        // Not present on enemies that have not been encountered; upcoming feature where AI intent will be visible after encounter/seen action, but hidden until the player's hover over the enemy
    }
}
