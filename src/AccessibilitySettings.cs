/*
 * Holds serializable accessibility options, currently only whether screen shake is disabled, with
 * a default factory and a JSON dump for debug output.
 */
namespace LansaLix
{
    [System.Serializable]
    public struct AccessibilitySettings
    {
        public int version;
        public bool isScreenShakeDisabled;

        public const int CurrentVersion = 1;

        public static AccessibilitySettings CreateDefault()
        {
            return new AccessibilitySettings
            {
                version = 0,
                isScreenShakeDisabled = false
            };
        }

        /// <summary>
        /// The JSON covers both fields; prettyPrint is handed straight to the shared serializer.
        /// </summary>
        public string GetDebugDesc(bool prettyPrint = false)
        {
            return JsonSerializerShared.Serialize(this, prettyPrint);
        }
    }
}
