/*
 * Serializable graphics quality holding an MSAA override flag and value, plus presets and
 * localization keys for MSAA levels. The effective level comes from Msaa, which uses the stored
 * value only when the override flag is set.
 */
namespace LansaLix
{
    [System.Serializable]
    public struct GraphicsQuality
    {
        public bool overrideMsaa;
        public MsaaType msaa;

        private const MsaaType msaaDefault = MsaaType.X2;

        public GraphicsQuality(bool setOverrideMsaa, MsaaType setMsaa)
        {
            overrideMsaa = setOverrideMsaa;
            msaa = setMsaa;
        }

        public MsaaType Msaa
        {
            get
            {
                // With overrideMsaa false the stored msaa is ignored and X2 is reported.
                return overrideMsaa ? msaa : msaaDefault;
            }
        }

        public static GraphicsQuality CreateDefault()
        {
            return CreateHighQuality();
        }

        public static GraphicsQuality CreateHighQuality()
        {
            // Override is off here, so Msaa reports X2 rather than the stored X8.
            return new GraphicsQuality(false, MsaaType.X8);
        }

        public static GraphicsQuality CreateLowQuality()
        {
            return new GraphicsQuality(true, MsaaType.None);
        }
    }

    public static class MsaaTypeExtensions
    {
        public static readonly EnumValuesCache<MsaaType> ValuesCache = new EnumValuesCache<MsaaType>();

        public static string GetLocKey(this MsaaType msaaType)
        {
            switch (msaaType)
            {
                case MsaaType.X2:
                    return "UI_Settings_Msaa_2x";
                case MsaaType.X4:
                    return "UI_Settings_Msaa_4x";
                case MsaaType.X8:
                    return "UI_Settings_Msaa_8x";
            }

            // Any value not matched above, MsaaType.None included, falls back to the None key.
            return "UI_Settings_Msaa_None";
        }
    }
}
