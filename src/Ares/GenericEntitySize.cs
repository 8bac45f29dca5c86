namespace LansaLix.Ares
{
    /// <summary>
    /// Size class of an entity, from the smallest up; effects and targeting visuals scale by it.
    /// </summary>
    public enum GenericEntitySize
    {
        Small,
        Medium,
        Large,
        ExtraLarge,
        ExtraExtraLarge,
    }
}
