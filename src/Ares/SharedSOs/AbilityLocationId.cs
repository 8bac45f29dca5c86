namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Places an ability can take in the ability layout; stored and compared as int.
    /// </summary>
    public enum AbilityLocationId
    {
        Center,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }
}
