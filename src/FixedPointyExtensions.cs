namespace FixedPointy
{
    /// <summary>
    /// Conversions into Fix for authored float values; rounding matches the explicit cast, so the
    /// same float always gives the same raw value.
    /// </summary>
    public static class FixedPointyExtensions
    {
        public static Fix FloatToFix(this float value)
        {
            return (Fix)value;
        }

        public static Fix ToFix(this float value)
        {
            return FloatToFix(value);
        }

        /// <summary>
        /// Drops the fraction, as Fix.ToInt does.
        /// </summary>
        public static int ToInt(Fix value)
        {
            return value.ToInt();
        }
    }
}
