/*
 * Versioned save blob for lore: a point count and the ids of owned lore elements, under short JSON
 * keys. The defaults are zero points and an empty array, but the full constructor stores its array
 * argument as given, null included.
 */
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
    public class LoreWrapper : IPlayerSaveJsonBlob
    {
        [JsonProperty("ver")]                       public int version;

        [JsonProperty("lop")]                       public int lorePoints           = 0;
        [JsonProperty("ole")]                       public string[] ownedLoreElements = new string[0];

        public LoreWrapper() { }
        public LoreWrapper(int setVersion, int setLorePoints, string[] setOwnedLoreElements)
        {
            version = setVersion;
            lorePoints = setLorePoints;
            ownedLoreElements = setOwnedLoreElements;
        }

        /// <summary>
        /// Version forwards to the "ver" field; OriginalVersion is never set here.
        /// </summary>
        public int Version
        {
            get => version;
            set => version = value;
        }
        public int? OriginalVersion { get; set; }
    }
}
