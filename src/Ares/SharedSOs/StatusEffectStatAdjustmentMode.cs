namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// How a status effect's stat entries are applied as stacks change: once per stack, or once
    /// per status effect instance.
    /// </summary>
    public enum StatusEffectStatAdjustmentMode
    {
        PerStack,
        PerStatusEffect,
    }
}
