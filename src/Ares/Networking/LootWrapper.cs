/*
 * Stores the ids of first-time loot as a versioned save blob under short JSON keys. The default
 * array is empty, but the full constructor stores its array argument as given, so passing null
 * leaves firstTimeLoot null.
 */
using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking {
    [Serializable]
    public sealed class Loot {
        [JsonProperty("id")]                        public string lootId = "";
    }
    /// <summary>
    /// Version forwards to the "ver" field, and OriginalVersion is a separate nullable slot that
    /// this class never sets.
    /// </summary>
    public sealed class LootWrapper : IPlayerSaveJsonBlob {
        [JsonProperty("ver")]                       public int version;
        [JsonProperty("loo")]                       public Loot[] firstTimeLoot = new Loot[0];

        public LootWrapper() { }
        public LootWrapper(
            int setVersion,
            Loot[] setFirstTimeLoots) {

            version = setVersion;
            firstTimeLoot = setFirstTimeLoots;
        }

        public int Version {
            get => version;
            set => version = value;
        }
        public int? OriginalVersion { get; set; }
    }
}
