/*
 * Categories of effect assets, with UNKNOWN as the zero default.
 */
namespace LansaLix
{
    public enum FxAssetCategory
    {
        UNKNOWN,
        Common,
        StatResourceChange,
        Damage,
        UnitAbilities,
        UnitStatusEffect,
        Cosmetics,
        Temporary,
    }
}
