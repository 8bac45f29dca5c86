/*
 * Builds shared Newtonsoft.Json settings and wraps JsonConvert for both directions. CreateSettings
 * turns a combination of flag bits into an ArtemisJsonResolver plus a null-handling choice. The
 * two presets are built once, when the class is first used. Deserialize and Serialize fall back to
 * SettingsDefault whenever settings is null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace LansaLix {
    ///////////////////////////////////////////////////
    public static class JsonSerializerShared {
        public static readonly JsonSerializerSettings SettingsDefault = CreateSettings(Settings.None);
        /// <summary>
        /// Combines both flags (value 3), so constructors are used and null members are left out of
        /// written JSON.
        /// </summary>
        public static readonly JsonSerializerSettings SettingsNoNull = CreateSettings(Settings.UseConstructor | Settings.IgnoreNull);

        /// <summary>
        /// Each member is a single bit, so members can be OR'd together and tested independently.
        /// </summary>
        [Flags]
        public enum Settings {
            None = 0,
            UseConstructor = 1 << 0,
            IgnoreNull = 1 << 1,
        }

        /// <summary>
        /// For example, UseConstructor | IgnoreNull = 3 passes both bit tests, giving
        /// UseConstructor = true and NullValueHandling.Ignore; None gives false and Include.
        /// </summary>
        public static JsonSerializerSettings CreateSettings(Settings settingsFlags) {
            return new JsonSerializerSettings()
            {
                ContractResolver = new ArtemisJsonResolver
                {
                    IgnoreSerializableAttribute = false,
                    UseConstructor = (settingsFlags & Settings.UseConstructor) != 0,
                },
                NullValueHandling = (settingsFlags & Settings.IgnoreNull) != 0 ? NullValueHandling.Ignore : NullValueHandling.Include,
            };
        }

        public static T Deserialize<T>(string jsonString, JsonSerializerSettings settings = null) {
            if (settings == null) {
                settings = SettingsDefault;
            }

            return JsonConvert.DeserializeObject<T>(jsonString, settings);
        }

        /// <summary>
        /// prettyPrint only chooses indentation; it is independent of the settings used.
        /// </summary>
        public static string Serialize(object objectToSerialize, bool prettyPrint = false, JsonSerializerSettings settings = null) {
            Formatting format = prettyPrint ? Formatting.Indented : Formatting.None;
            if (settings == null) {
                settings = SettingsDefault;
            }

            return JsonConvert.SerializeObject(objectToSerialize, format, settings);
        }
    }
}
