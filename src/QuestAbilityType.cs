namespace LansaLix
{
    /// <summary>
    /// Byte-backed with explicit values; None, 0, is the default.
    /// </summary>
    public enum QuestAbilityType : byte
    {
        None        = 0,    // Not an ability quest
        Ascension   = 1,    // BaseAbility -> UpgradedAbility
        Upgrade     = 2,    // UpgradedAbility -> +1AbilityUpgrade...etc
    };
}
