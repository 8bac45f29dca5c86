/*
 * Classifies RangeMode values with whitelists, so each predicate returns true for its listed cases
 * and false for every other value.
 */
namespace LansaLix.Ares
{
    public static class RangeModeExtensions
    {
        public static bool IsAITargetRandomizationSupported(this RangeMode rangeMode)
        {
            switch (rangeMode)
            {
                case RangeMode.Cone:
                case RangeMode.StraightLine:
                case RangeMode.SkillShot:
                case RangeMode.EnemyRadialDistance:
                case RangeMode.DynamicTorus:
                case RangeMode.Bounce_PlayerOnly:
                case RangeMode.Spread_PlayerOnly:
                {
                    return true;
                }
                default:
                {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// StraightLine, SkillShot, Bounce_PlayerOnly and Spread_PlayerOnly appear in both lists.
        /// Cone, EnemyRadialDistance and DynamicTorus appear only in the AI randomization list, and
        /// TotemRadialDistance and StraightLineVariableRange appear only in the totem list.
        /// </summary>
        public static bool IsTotemTypeSupported(this RangeMode rangeMode)
        {
            switch (rangeMode)
            {
                case RangeMode.StraightLine:
                case RangeMode.SkillShot:
                case RangeMode.TotemRadialDistance:
                case RangeMode.StraightLineVariableRange:
                case RangeMode.Bounce_PlayerOnly:
                case RangeMode.Spread_PlayerOnly:
                {
                    return true;
                }
                default:
                {
                    return false;
                }
            }
        }
        
        public static bool TargetsCasterPosition(this RangeMode rangeMode)
        {
            // TotemRadialDistance is the only mode reported as targeting the caster's position.
            if (rangeMode == RangeMode.TotemRadialDistance) return true;
            return false;
        }
    }
}
