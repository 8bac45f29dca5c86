namespace LansaLix.EcsEventSystem
{
    /// <summary>
    /// How the Value of an EventHoverUI of type ValueType is read.
    /// </summary>
    public enum HoverItemValueType
    {
        None,
        PremiumCurrency,
        TrinketCurrency,
        Glyphs,
        Kwillings,
        XP,
    }
}
