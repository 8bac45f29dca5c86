/*
 * Holds a character's inventory save blob, written and read by Newtonsoft.Json under short
 * property keys. The parameterless constructor leaves every array empty and the body tint as a
 * fresh object. The full constructor copies in each argument, and for the three appearance fields
 * it also records whether the caller supplied a value. Version forwards to the serialized "ver"
 * field for the IPlayerSaveJsonBlob interface.
 */
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking {
    public sealed class InventoryWrapper : IPlayerSaveJsonBlob {
        /// <summary>
        /// The short key strings are the names stored in the JSON. Renaming a C# field is harmless,
        /// but changing a key string stops this class from reading data saved under the old key.
        /// </summary>
        [JsonProperty("ver")]                       public int version;

        [JsonProperty("inv")]                       public InventoryItem[] inventoryItems = new InventoryItem[0];
        [JsonProperty("cmi")]                       public CosmeticItem[] cosmeticItems = new CosmeticItem[0];
        [JsonProperty("cac")]                       public CosmeticItem[] attachedCosmeticItemsAllClasses = new CosmeticItem[0];
        [JsonProperty("cpc")]                       public ClassCosmeticItems[] attachedCosmeticItemsPerClass = new ClassCosmeticItems[0];
        [JsonProperty("trk")]                       public TrinketItem[] unlockedTrinkets = new TrinketItem[0];
        [JsonProperty("fvt")]                       public string[] favoriteTrinketDataIds = new string[0];
        /// <summary>
        /// The backup array and its IsSet flag are stored separately, so a backup that is set but
        /// empty serializes differently from one that was never set.
        /// </summary>
        [JsonProperty("tbk")]                       public TrinketItem[] unlockedTrinketsDailiesBackup = new TrinketItem[0];
        [JsonProperty("tbs")]                       public bool trinketsDailiesBackupIsSet;

        [JsonProperty("cbc")]                       public FixColor3Raw characterBodyTintRaw = new FixColor3Raw();
        /// <summary>
        /// Each HasValue flag pairs with the field above it. The full constructor sets the flag
        /// from whether its argument was null, while the field keeps its non-null default either
        /// way, so read the flag, not the field, to learn whether a value was given.
        /// </summary>
        [JsonProperty("chv")]                       public bool characterBodyTintRawHasValue;

        [JsonProperty("chc")]                       public FixColor3Raw[] characterHairTintsRaw = new FixColor3Raw[0];
        [JsonProperty("hhv")]                       public bool characterHairTintsRawHasValue;

        [JsonProperty("cfd")]                       public CharacterFaceDecalRaw[] characterFaceDecalsRaw = new CharacterFaceDecalRaw[0];
        [JsonProperty("dhv")]                       public bool characterFaceDecalsRawHasValue;

        /// <summary>
        /// Both currency amounts are long, so they are not capped at int range.
        /// </summary>
        [JsonProperty("gld")]                       public long inventoryGoldAmount;
        [JsonProperty("tkc")]                       public long inventoryTrinketCurrencyAmount;

        [JsonProperty("uda")]                       public bool useDefaultAppearance;
        /// <summary>
        /// Unlike the arrays, this field has no initializer, so it stays null after deserialization
        /// when "rca" is missing from the JSON.
        /// </summary>
        [JsonProperty("rca")]                       public ResetCharacterAppearanceWrapper resetCharacterAppearance;

        /// <summary>
        /// Newtonsoft.Json can construct the object through this parameterless constructor. Fields
        /// the JSON does not mention keep their initializer defaults.
        /// </summary>
        public InventoryWrapper() { }

        /// <summary>
        /// Only the three appearance arguments are null-checked. Every other array argument is
        /// stored exactly as passed, null included.
        /// </summary>
        public InventoryWrapper(
            int setVersion,
            InventoryItem[] setInventoryItems,
            CosmeticItem[] setAttachedCosmeticItemsAllClasses,
            ClassCosmeticItems[] setAttachedCosmeticItemsPerClass,
            TrinketItem[] setUnlockedTrinkets,
            string[] setFavoriteTrinketDataIds,
            TrinketItem[] setUnlockedTrinketsDailiesBackup,
            bool setTrinketsDailiesBackupIsSet,
            FixColor3Raw setCharacterBodyTintRaw,
            FixColor3Raw[] setCharacterHairTintsRaw,
            CharacterFaceDecalRaw[] setCharacterFaceDecalsRaw,
            long setInventoryGoldAmount,
            long setInventoryTrinketCurrencyAmount,
            bool setUseDefaultAppearance,
            ResetCharacterAppearanceWrapper setResetCharacterAppearance) {

            version = setVersion;

            inventoryItems = setInventoryItems;
            // cosmeticItems is not a constructor parameter, so an object built this way always
            // starts with an empty array here, and only deserialization or a later assignment
            // fills it.
            cosmeticItems = new CosmeticItem[0];
            attachedCosmeticItemsAllClasses = setAttachedCosmeticItemsAllClasses;
            attachedCosmeticItemsPerClass = setAttachedCosmeticItemsPerClass;
            unlockedTrinkets = setUnlockedTrinkets;
            favoriteTrinketDataIds = setFavoriteTrinketDataIds;
            unlockedTrinketsDailiesBackup = setUnlockedTrinketsDailiesBackup;
            trinketsDailiesBackupIsSet = setTrinketsDailiesBackupIsSet;
            // A null argument keeps the default (a new FixColor3Raw or an empty array) instead of
            // storing null. For example, passing null for hair tints leaves characterHairTintsRaw
            // empty and characterHairTintsRawHasValue false.
            if (setCharacterBodyTintRaw != null) {
                characterBodyTintRaw = setCharacterBodyTintRaw;
            }
            characterBodyTintRawHasValue = setCharacterBodyTintRaw != null;

            if (setCharacterHairTintsRaw != null) {
                characterHairTintsRaw = setCharacterHairTintsRaw;
            }
            characterHairTintsRawHasValue = setCharacterHairTintsRaw != null;

            if (setCharacterFaceDecalsRaw != null) {
                characterFaceDecalsRaw = setCharacterFaceDecalsRaw;
            }
            characterFaceDecalsRawHasValue = setCharacterFaceDecalsRaw != null;

            inventoryGoldAmount = setInventoryGoldAmount;
            inventoryTrinketCurrencyAmount = setInventoryTrinketCurrencyAmount;

            useDefaultAppearance = setUseDefaultAppearance;
            resetCharacterAppearance = setResetCharacterAppearance;

        }

        /// <summary>
        /// Version reads and writes the same field that is saved under "ver".
        /// </summary>
        public int Version {
            get => version;
            set => version = value;
        }
        /// <summary>
        /// Nothing in this class sets OriginalVersion, so it stays null unless outside code assigns
        /// it.
        /// </summary>
        public int? OriginalVersion { get; set; }
    }
}
