namespace LansaLix.Ares
{
    /// <summary>
    /// Kind of health or armor change shown on a health bar or as combat text; see
    /// HpAnimationTypeHelper.IsImpact.
    /// </summary>
    public enum HpAnimationType
    {
        Damage,
        DamageEnemy,
        DamagePlayer,
        Heal,
        AddArmor,
        RemoveArmor,
    }
}
