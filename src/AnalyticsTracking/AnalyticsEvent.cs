using System;

namespace LansaLix.AnalyticsTracking {
	/// <summary>
	/// Container class to hold declarations for the different event types supported by analytics
	/// </summary>
	public class AnalyticsEvent {
		/// <summary>
		/// Producer type - denotes where the analytics event are generated, which is either in the server or the client
		/// </summary>
		public enum ProducerType {
			Client = 0,
			Server = 1
		}

		/// <summary>
		/// Holds the common properties present in all the events that the client/server should send to analytics
		/// </summary>
		public struct CommonProperties {
			public ProducerType producerType;
			public string buildNumber;	// <-- should be in GUID format since this is found in game data
			public string producerId;
		}

		/// <summary>
		/// List the different events that are defined in analytics definitions document. Whenever the document is updated, this list also needs to be updated.
		/// </summary>
		public enum TrackedEvent {
			Invalid = 0,
			StageOutcome = 1,
			BattleOutcome = 2,
			BattleOutcomeItems = 3,
			AbilityUnlockUpgrade = 4,
			AbilityUnlockPassive = 5,
			AbilityUnlockForRun = 6,
			ItemDraftForRun = 7,
			AbilityAscension = 8,
			XpGain = 9,
			TimeToLevelUp = 10,
			BytesTransmitted = 11,
			StageChoice = 12,
			ClassStageOutcome = 13,
			ClientLatency = 14,
			StageStart = 15,
			RunQuestComplete = 16,
			ServerHealth = 17,
			DamageDealtPerTurn = 18,
			SeaBreachEventChoiceTriggered = 19,
			Heal = 20,
			BookChoiceTriggered = 21,
			FirstRunOutcome = 22,
			PartyFormed = 23,
		}

		public enum EventCategory {
			General = 0
		}

		/// <summary>
		/// EventBase - base class for analytics events
		/// </summary>
		public abstract class EventBase : IAnalyticsEvent {

			// Common properties.

			public string commonTrackingEvent;
			public long commonTimestamp;
			public string commonBuildNumber;
			public string commonProducerType;
			public string commonProducerId;

			public string characterClassGuid;
			public bool isRanked;
			public int difficultyTier;
			public string runType;

			protected EventCategory eventCategory;

			/// <summary>
			/// Each concrete event calls this from its constructor so the event name is set before
			/// any other field.
			/// </summary>
			protected void SetTrackedEventType(TrackedEvent trackedEvent) {
				this.commonTrackingEvent = trackedEvent.ToString();
			}

			/// <summary>
			/// Get the event name
			/// </summary>
			/// <returns>Returns the event name</returns>
			public TrackedEvent GetTrackedEventType() {
				// The event name is stored as the enum's text, so parsing it back gives the
				// original value; a name that does not parse, such as null, yields Invalid.
				if (Enum.TryParse(this.commonTrackingEvent, out TrackedEvent trackedEvent)) {
					return trackedEvent;
				}
				return TrackedEvent.Invalid;
			}

			public EventCategory GetEventCategory() {
				return this.eventCategory;
			}

			public void SetCommonProperties(CommonProperties properties) {
				// The timestamp is whole seconds since the Unix epoch in UTC, taken when the
				// common properties are set rather than when the event is built.
				this.commonTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				// Build number and producer type are lowercased, so Server is sent as "server". A
				// null build number throws here.
				this.commonBuildNumber = properties.buildNumber.ToLower();
				this.commonProducerType = properties.producerType.ToString().ToLower();
				this.commonProducerId = properties.producerId;
			}
		}

		/// <summary>
		/// ChoiceEventBase - base class for analytics events specific to player's choice
		/// </summary>
		public abstract class ChoiceEventBase : EventBase {
			/// <summary>
			/// First option
			/// </summary>
			public string option1;

			/// <summary>
			/// Second option
			/// </summary>
			public string option2;

			/// <summary>
			/// Third option
			/// </summary>
			public string option3;

			/// <summary>
			/// Selected option
			/// </summary>
			public string selectedOption;
		}

		/// <summary>
		/// StageEventBase - base class for analytics events specific to a stage
		/// </summary>
		public abstract class StageEventBase : EventBase {

			/// <summary>
			/// Point to the stage ID
			/// </summary>
			public string stageGuid;

			/// <summary>
			/// The challenge rating/tier for the chunk that the battle is in
			/// </summary>
			public int challengeRating;
			public int maxPlayerCount;
			public bool result;
		}

		/// <summary>
		/// StageStartEvent class - contains the data and methods to represent analytics for the start of a chunk
		/// </summary>
		public class StageStartEvent : StageEventBase {

			/// <summary>
			/// Numbering of the stage kind carried in this generic slot.
			/// </summary>
			public int value2;  // Worldcup is 0, Amuseum is 1, Boss is 7

			public StageStartEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.StageStart);
			}
		}

		/// <summary>
		/// StageOutcomeEvent class - contains the data and methods to represent analytics for the end of a chunk
		/// </summary>
		public class StageOutcomeEvent : StageEventBase {

			/// <summary>
			/// Pointer to the battle boss encounter ID
			/// </summary>
			public string encounterGuid;

			/// <summary>
			/// The number of seconds that the chunk took to complete
			/// </summary>
			public long duration;

			public int value1;
			public int value2;

			/// <summary>
			/// The number of items that the player acquired during the duration of the chunk
			/// </summary>
			public int amount;

			/// <summary>
			/// Holds item IDs as strings.
			/// </summary>
			public string[] itemsArray;  // string[] with item IDs

			public StageOutcomeEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.StageOutcome);
			}
		}

		public class ClassStageOutcomeEvent : StageEventBase {

			public string encounterGuid;
			public long duration;
			public string selectedOption;
			public string option1;
			/// <summary>
			/// Ranked and daily challenge flags are sent as 1 or 0 in the generic integer slots.
			/// </summary>
			public int value1;  // isRanked
			public int value2;  // isDailyChallenge
			public string[] itemsArray; // string[] with item IDs
			public string[] abilitiesArray;  // string[] with ability IDs
			public string[] statusEffectsArray;  // string[] with statusEffect IDs
			public string option2;
			public int amount;

			public ClassStageOutcomeEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.ClassStageOutcome);
			}
		}

		/// <summary>
		/// BattleOutcomeEvent class - contains the data and methods to represent analytics Battle Outcome
		/// </summary>
		public class BattleOutcomeEvent : StageEventBase {

			/// <summary>
			/// Pointer to the battle boss encounter ID
			/// </summary>
			public string encounterGuid;

			/// <summary>
			/// The number of players starting the battle
			/// </summary>
			public int amount;

			/// <summary>
			/// The number of seconds that it took to complete the battle (such as defeat the overall party or clear waves)
			/// </summary>
			public long duration;

			public int value1;
			public int value2;
			public int value3;
			public int value4;
			public string[] statusEffectsArray;  // string[] with status effect IDs

			public BattleOutcomeEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.BattleOutcome);
			}
		}

		/// <summary>
		/// BattleOutcomeItemsEvent class - contains the data and methods to represent analytics for battle outcome related to item
		/// </summary>
		public class BattleOutcomeItemsEvent : StageEventBase {

			/// <summary>
			/// Pointer to the battle boss encounter ID
			/// </summary>
			public string encounterGuid;
			public int value4;

			public string[] itemsArray;  // string[] with item IDs
			public string[] abilitiesArray;  // string[] with ability IDs
			public string[] statusEffectsArray;  // string[] with statusEffect IDs

			public BattleOutcomeItemsEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.BattleOutcomeItems);
			}
		}

		/// <summary>
		/// AbilityUnlockUpgrade class - contains the data and methods to represent analytics for Ability unlock upgrade
		/// </summary>
		public class AbilityUnlockUpgradeEvent : ChoiceEventBase {
			public AbilityUnlockUpgradeEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.AbilityUnlockUpgrade);
			}
		}

		/// <summary>
		/// AbilityUnlockPassive class - contains the data and methods to represent analytics Ability unlock passive
		/// </summary>
		public class AbilityUnlockPassiveEvent : ChoiceEventBase {
			public AbilityUnlockPassiveEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.AbilityUnlockPassive);
			}
		}

		/// <summary>
		/// AbilityUnlockForRun class - contains the data and methods to represent analytics for Ability unlock for run
		/// </summary>
		public class AbilityUnlockForRunEvent : ChoiceEventBase {
			public AbilityUnlockForRunEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.AbilityUnlockForRun);
			}
		}

		/// <summary>
		/// ItemDraftForRun class - contains the data and methods to represent analytics for Item for draft, in-between battles
		/// </summary>
		public class ItemDraftForRunEvent : ChoiceEventBase {
			public ItemDraftForRunEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.ItemDraftForRun);
			}
		}

		/// <summary>
		/// AbilityAscensionEvent class - contains the data and methods to represent analytics for Ability ascension
		/// </summary>
		public class AbilityAscensionEvent : ChoiceEventBase {
			public AbilityAscensionEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.AbilityAscension);
			}
		}

		/// <summary>
		/// XpGainEvent class - contains the data and methods to represent analytics for XP gain
		/// </summary>
		public class XpGainEvent : EventBase {
			public int amount;
			public string selectedOption;
			public string encounterGuid;
			public XpGainEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.XpGain);
			}
		}

		/// <summary>
		/// TimeToLevelUpEvent class - contains the data and methods to represent analytics for Time To Level Up
		/// </summary>
		public class TimeToLevelUpEvent : EventBase {
			public int amount; // stage Amount
			public long duration; // time from XP Gain
			public TimeToLevelUpEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.TimeToLevelUp);
			}
		}

		/// <summary>
		/// BytesTransmittedEvent class - contains the data and methods to represent analytics for Bytes Transmitted
		/// </summary>
		public class BytesTransmittedEvent : EventBase {
			public string stageGuid;
			public string selectedOption;
			public long duration;
			public int amount; // stage Amount
			public int challengeRating;
			public BytesTransmittedEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.BytesTransmitted);
			}
		}

		/// <summary>
		/// StageChoiceEvent class - contains the data and methods to represent analytics for stage choice
		/// </summary>
		public class StageChoiceEvent : ChoiceEventBase, IAnalyticsPendingEvent {
			public string stageGuid;
			public int amount;
			public StageChoiceEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.StageChoice);
			}

			/// <summary>
			/// A stage choice counts as resolved only once a non-empty option is chosen; the second
			/// resolution argument is ignored.
			/// </summary>
			public bool IsResolved() => !string.IsNullOrEmpty(this.selectedOption);

			public void Resolve(string chunkChoice, string resolution2 = "") {
				this.selectedOption = chunkChoice;
			}
		}

		/// <summary>
		/// ClientLatencyEvent class - contains the data and methods to represent analytics for client latency
		/// </summary>
		public class ClientLatencyEvent : EventBase {

			/// <summary>
			/// The actual latency value in milliseconds
			/// </summary>
			public int amount;  // latency

			public int challengeRating;

			/// <summary>
			/// The type of connection: WiFI, 3G, 4G, 5G, Ethernet, Cable
			/// </summary>
			public string selectedOption;

			public ClientLatencyEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.ClientLatency);
			}
		}

		/// <summary>
		/// RunQuestCompleteEvent class - contains the data and methods to represent analytics for completing a run quest
		/// </summary>
		public class RunQuestCompleteEvent : EventBase {
			public string selectedOption;  // questGuid
			public int amount;  // AbsoluteLayerPosition
			public RunQuestCompleteEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.RunQuestComplete);
			}
		}

		/// <summary>
		/// ServerHealthEvent class - contains the data and methods to represent analytics for server health summary
		/// </summary>
		public class ServerHealthEvent : EventBase {
			public string selectedOption;  // SteamID
			public int amount; // pingMs
			public long duration;  // msSinceLastPong
			public int value1;  // avgCpuPerc
			public int value2;  // avgMemoryPerc
			public int value3;  // minCpuPerc
			public int value4;  // minMemoryPerc
			/// <summary>
			/// Several server health fields reuse generic schema slots; the trailing notes give
			/// what each slot carries.
			/// </summary>
			public int maxPlayerCount; // IsShutingDown
			public int challengeRating;  // resolution height
			public bool result; // worldLoaded
			public int value5; // DeviceMemorySize
			public string option1;  // gpu short name
			public ServerHealthEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.ServerHealth);
			}
		}

		/// <summary>
		/// DamageDealtPerTurnEvent class - contains the data and methods to represent analytics for average damage dealt to enemies per turn
		/// </summary>
		public class DamageDealtPerTurnEvent : EventBase {
			public int challengeRating;  // ChallengeRating
			public int amount;  // averageDamageDealt
			public DamageDealtPerTurnEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.DamageDealtPerTurn);
			}
		}

		/// <summary>
		/// SeaBreachEventChoiceTriggeredEvent class - contains the data and methods to represent analytics for SeaBreach entry and exit choices
		/// </summary>
		public class SeaBreachEventChoiceTriggeredEvent : EventBase {
			public string encounterGuid;  // StageGuid
			public string selectedOption;  // ChoiceGuid
			public SeaBreachEventChoiceTriggeredEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.SeaBreachEventChoiceTriggered);
			}
		}

		/// <summary>
		/// HealEvent class - contains the data and methods to represent analytics for healing amount
		/// </summary>
		public class HealEvent : EventBase {
			public string encounterGuid;
			public int amount;
			public HealEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.Heal);
			}
		}

		/// <summary>
		/// Book choice triggered event
		/// </summary>
		public class BookChoiceTriggeredEvent : ChoiceEventBase, IAnalyticsPendingEvent {
			public string encounterGuid;
			public BookChoiceTriggeredEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.BookChoiceTriggered);
			}

			/// <summary>
			/// Unranked book choices need only a selected option; ranked ones also need the
			/// encounter field filled by Resolve.
			/// </summary>
			public bool IsResolved() {
				if (!this.isRanked) {
					return !String.IsNullOrEmpty(this.selectedOption);
				}
				return !string.IsNullOrEmpty(this.selectedOption) && !string.IsNullOrEmpty(this.encounterGuid);
			}

			/// <summary>
			/// Resolve stores the stage in selectedOption and the mutator in encounterGuid, reusing
			/// the shared schema fields.
			/// </summary>
			public void Resolve(string stageGuid, string mutatorGuid) {
				this.selectedOption = stageGuid;
				this.encounterGuid = mutatorGuid;
			}
		}

		public class FirstRunOutcomeEvent : EventBase {
			public bool result;
			public FirstRunOutcomeEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.FirstRunOutcome);
			}
		}

		public class PartyFormedEvent : EventBase {
			public string selectedOption;
			public PartyFormedEvent() : base() {
				this.SetTrackedEventType(TrackedEvent.PartyFormed);
			}
		}
	}
}
