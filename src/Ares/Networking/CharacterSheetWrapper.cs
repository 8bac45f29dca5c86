/*
 * Holds one character's saved record. Ids, timestamps and item id lists are plain fields. The
 * identity, class, inventory, stats, loot, records, quests, lore, friendship and
 * analytics-reference sections each travel as a JSON string and are also held as a typed wrapper
 * object. DeserializeDetails turns the strings into the objects, and SerializeDetails writes the
 * objects back into the strings. One of them has to run after loading or before sending, or the
 * two copies drift apart. GetWrappers feeds the version queries, and the nested interfaces give
 * narrower read views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	[Serializable]
	public sealed class CharacterSheetWrapper : IPlayerDataOrCharacterSheet, IDeserializeDetails, 
	                                            CharacterSheetWrapper.IReadonly, CharacterSheetWrapper.IAbbreviated
	{
		/// <summary>
		/// The view that CharacterSheetListWrapper hands out: ids, both timestamps, and the class,
		/// identity, records and stats sections.
		/// </summary>
		public interface IAbbreviated
		{
			string   PlayerId               { get; }
			string   CharacterId            { get; }
			string   PartyId                { get; }
			DateTime LastUpdatedDateTimeUtc { get; }
			DateTime LastPlayingDateTimeUtc { get; }

			CharacterClassWrapper.IReadonly     CharacterClassRo    { get; }
			CharacterIdentityWrapper.IReadonly  CharacterIdentityRo { get; }
			RecordsWrapper.IReadonly            RecordsRo           { get; }
			StatsWrapper.IReadonly              StatsRo             { get; }
		}


		/// <summary>
		/// Smaller read view with no class, stats or last-updated time.
		/// </summary>
		public interface IReadonly
		{
			string   PlayerId               { get; }
			string   CharacterId            { get; }
			string   PartyId                { get; }
			DateTime LastPlayingDateTimeUtc { get; }
			
			CharacterIdentityWrapper.IReadonly  CharacterIdentityRo { get; }
			RecordsWrapper.IReadonly            RecordsRo           { get; }
		}

		[JsonProperty("pli")] public string playerId    = "";
		[JsonProperty("chi")] public string characterId = "";
		[JsonProperty("pty")] public string partyId     = "";

		/// <summary>
		/// Section payloads as JSON text; DeserializeDetails and SerializeDetails convert between
		/// these and the typed properties below.
		/// </summary>
		[JsonProperty("chd")] public string characterIdentityJson = "";
		[JsonProperty("chc")] public string characterClassJson    = "";
		[JsonProperty("inv")] public string inventoryJson         = "";
		[JsonProperty("sta")] public string statsJson             = "";
		[JsonProperty("loo")] public string lootJson              = "";
		[JsonProperty("rec")] public string recordsJson           = "";
		[JsonProperty("qst")] public string questsJson            = "";
		[JsonProperty("lor")] public string loreJson              = "";
		[JsonProperty("tal")] public string talentsJson           = "";
		[JsonProperty("fri")] public string friendshipJson        = "";
		[JsonProperty("anr")] public string analyticsReferenceJson = "";
		
		[JsonProperty("dci")] public string[]              newDefaultCosmeticItemIds = new string[0];
		[JsonProperty("ppr")] public PendingPlayerRecord[] pendingPlayerRecords      = new PendingPlayerRecord[0];
		
		/// <summary>
		/// Timestamps are stored as round-trip ("o") text, starting at DateTime.MinValue in that
		/// form.
		/// </summary>
		[JsonProperty("luu")] public string lastUpdatedUtc = DateTime.MinValue.ToString("o");
		[JsonProperty("lbu")] public string lastBackupUtc  = DateTime.MinValue.ToString("o");
		[JsonProperty("lpu")] public string lastPlayingUtc = DateTime.MinValue.ToString("o");

		[JsonProperty("cii")] public string[] cosmeticItemIds   = new string[0];
		[JsonProperty("bpi")] public string[] battlePassItemIds = new string[0];


		/// <summary>
		/// Parses with RoundtripKind so a trailing "Z" or offset keeps its DateTimeKind. Unparsable
		/// or null text gives DateTime.MinValue instead of throwing.
		/// </summary>
		public DateTime LastUpdatedDateTimeUtc => DateTime.TryParse(lastUpdatedUtc, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime updated) ? updated : DateTime.MinValue;
		public DateTime LastBackupDateTimeUtc  => DateTime.TryParse(lastBackupUtc,  null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime backup)  ? backup  : DateTime.MinValue;
		public DateTime LastPlayingDateTimeUtc => DateTime.TryParse(lastPlayingUtc, null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime playing) ? playing : DateTime.MinValue;

		/// <summary>
		/// Default instances keep these properties non-null before DeserializeDetails runs.
		/// </summary>
		public CharacterIdentityWrapper CharacterIdentity { get; set; } = new CharacterIdentityWrapper();
		public CharacterClassWrapper    CharacterClass    { get; set; } = new CharacterClassWrapper();
		public InventoryWrapper         Inventory         { get; set; } = new InventoryWrapper();
		public StatsWrapper             Stats             { get; set; } = new StatsWrapper();
		public LootWrapper              Loot              { get; set; } = new LootWrapper();
		public RecordsWrapper           Records           { get; set; } = new RecordsWrapper();
		public QuestsWrapper            Quests            { get; set; } = new QuestsWrapper();
		public LoreWrapper              Lore              { get; set; } = new LoreWrapper();
		public FriendshipWrapper        Friendship        { get; set; } = new FriendshipWrapper();
		public AnalyticsReferenceWrapper AnalyticsReference { get; set; } = new AnalyticsReferenceWrapper();

		/// <summary>
		/// Yields the ten section wrappers in a fixed order. The sequence is never empty, so Min
		/// and Max below do not throw for lack of elements.
		/// </summary>
		public IEnumerable<IPlayerSaveJsonBlob> GetWrappers()
		{
			yield return CharacterIdentity;
			yield return CharacterClass;
			yield return Inventory;
			yield return Stats;
			yield return Loot;
			yield return Records;
			yield return Quests;
			yield return Lore;
			yield return Friendship;
			yield return AnalyticsReference;
		}

		/// <summary>
		/// Each call replaces a property with the parsed section. If the text is empty, "{}" or
		/// parses to null, it uses a new default instead, so afterwards none of the ten section
		/// properties is null.
		/// </summary>
		public void DeserializeDetails()
		{
			Deserialize<CharacterIdentityWrapper>(characterIdentityJson, wrapper => CharacterIdentity = wrapper ?? new CharacterIdentityWrapper());
			Deserialize<CharacterClassWrapper>(characterClassJson,       wrapper => CharacterClass    = wrapper ?? new CharacterClassWrapper());
			Deserialize<InventoryWrapper>(inventoryJson,                 wrapper => Inventory         = wrapper ?? new InventoryWrapper());
			Deserialize<StatsWrapper>(statsJson,                         wrapper => Stats             = wrapper ?? new StatsWrapper());
			Deserialize<LootWrapper>(lootJson,                           wrapper => Loot              = wrapper ?? new LootWrapper());
			Deserialize<RecordsWrapper>(recordsJson,                     wrapper => Records           = wrapper ?? new RecordsWrapper());
			Deserialize<QuestsWrapper>(questsJson,                       wrapper => Quests            = wrapper ?? new QuestsWrapper());
			Deserialize<LoreWrapper>(loreJson,                           wrapper => Lore              = wrapper ?? new LoreWrapper());
			Deserialize<FriendshipWrapper>(friendshipJson,               wrapper => Friendship        = wrapper ?? new FriendshipWrapper());
			Deserialize<AnalyticsReferenceWrapper>(analyticsReferenceJson, wrapper => AnalyticsReference = wrapper ?? new AnalyticsReferenceWrapper());
		}

		/// <summary>
		/// Skips the serializer for null, empty and "{}" text, and default(T) is null for these
		/// class types. For example, statsJson "{}" leaves Stats as a new StatsWrapper via the
		/// handler's fallback.
		/// </summary>
		void Deserialize<T>(string json, Action<T> handler) where T : class
		{
			T wrapper = string.IsNullOrEmpty(json) || json == "{}"
				? default(T)
				: JsonSerializerShared.Deserialize<T>(json, null);
			handler(wrapper);
		}

		/// <summary>
		/// Overwrites the ten section strings from the current objects. Call it after editing the
		/// objects and before the sheet itself is serialized, or the strings keep stale data.
		/// </summary>
		public void SerializeDetails()
		{
			characterIdentityJson   = JsonSerializerShared.Serialize(CharacterIdentity);
			characterClassJson      = JsonSerializerShared.Serialize(CharacterClass);
			inventoryJson           = JsonSerializerShared.Serialize(Inventory);
			statsJson               = JsonSerializerShared.Serialize(Stats);
			lootJson                = JsonSerializerShared.Serialize(Loot);
			recordsJson             = JsonSerializerShared.Serialize(Records);
			questsJson              = JsonSerializerShared.Serialize(Quests);
			loreJson                = JsonSerializerShared.Serialize(Lore);
			friendshipJson          = JsonSerializerShared.Serialize(Friendship);
			analyticsReferenceJson  = JsonSerializerShared.Serialize(AnalyticsReference);
		}

		/// <summary>
		/// Lowest and highest Version across the ten sections; if one section is at 3 and the rest
		/// at 4, these return 3 and 4.
		/// </summary>
		public int GetMinVersion() { return GetWrappers().Min(wrapper => wrapper.Version); }
		public int GetMaxVersion() { return GetWrappers().Max(wrapper => wrapper.Version); }

		// IReadonly
		public string PlayerId    => playerId;
		public string CharacterId => characterId;
		public string PartyId     => partyId;

		/// <summary>
		/// These read-only views return the same mutable instances, typed as their narrow
		/// interfaces.
		/// </summary>
		public CharacterClassWrapper.IReadonly    CharacterClassRo    => CharacterClass;
		public CharacterIdentityWrapper.IReadonly CharacterIdentityRo => CharacterIdentity;
		public RecordsWrapper.IReadonly           RecordsRo           => Records;
		public StatsWrapper.IReadonly             StatsRo             => Stats;
	}
}
