/*
 * Defines the JSON contract for websocket traffic: string constants for route keys, chat channels
 * and message types, plus a serializable class for each incoming and outgoing payload. Fields map
 * to short JSON keys through Newtonsoft attributes, and a key such as "mtp" for the message type
 * recurs across classes. Each incoming subclass stamps its messageType in its constructor and
 * narrows IsValid by chaining to its base check and adding required fields. Outgoing classes form
 * two families, chat-route and sendmessage-route, and each carries its route key in an unannotated
 * message field.
 */
using System;
using Newtonsoft.Json;

namespace LansaLix.Ares.Networking
{
	public static class WebSocketMessage
	{
		///
		/// Routes
		/// 
		public const string MessageRouteKeySendMessage = "sendmessage";
		public const string MessageRouteKeyJoinChannel = "joinchannel";
		public const string MessageRouteKeyLeaveChannel = "leavechannel";
		/// <summary>
		/// Same text as MessageTypeChat, but this value goes in an outgoing message field while the
		/// type constant goes in "mtp".
		/// </summary>
		public const string MessageRouteKeyChat = "chat";

		///
		/// Chat Channels
		/// 
		public const string MessageChannelDm = "dm";
		public const string MessageChannelSystem = "system";
		public const string MessageChannelNpcChat = "npcchat";
		
		///
		/// Message Types
		/// 
		public const string MessageTypeAck = "ack";
		public const string MessageTypeChat = "chat";
		public const string MessageTypePlacement = "placement";
		public const string MessageTypePartyInvite = "partyinvite";
		public const string MessageTypePartyLeave = "partyleave";
		public const string MessageTypePartyInviteResponse = "partyinviteresponse";
		public const string MessageTypePartyRunCreate = "partyruncreate";
		public const string MessageTypePartyRunDestroy = "partyrundestroy";
		public const string MessageTypePartyRunStart = "partyrunstart";
		public const string MessageTypePartyRunEnd = "partyrunend";
		public const string MessageTypePartyRunAbandon = "partyrunabandon";
		/// <summary>
		/// The wire value is "partyjoinrun", shorter than the constant name suggests.
		/// </summary>
		public const string MessageTypePartyJoinAndJoinRun = "partyjoinrun";
		public const string MessageTypePartyChangeWorld = "partychangeworld";
		public const string MessageTypePartyHubActive = "partyhubactive";
		public const string MessageTypePartyNotification = "partynotification";
		public const string MessageTypePartyKick = "partykick";
		public const string MessageTypeLoginQueueAlert = "loginqueuealert";
		public const string MessageTypeMatchmakingMatchFound = "matchmakingmatchfound";
		public const string MessageTypeMatchmakingMatchConfirmed = "matchmakingmatchconfirmed";
		public const string MessageTypeMatchmakingMatchCanceled = "matchmakingmatchcanceled";
		public const string MessageTypeAdminBroadcast = "adminbroadcast";
		public const string MessageTypeAdminBan = "adminban";
		/// <summary>
		/// The wire value is "adminnewbuild", without the word alert.
		/// </summary>
		public const string MessageTypeAdminNewBuildAlert = "adminnewbuild";
		public const string MessageTypeAdminGameOffline = "admingameoffline";
		public const string MessageTypeAdminPlayerAbandonParty = "adminplayerabandonparty";
		
		///
		/// Minor Additional Action type
		///
		public const string AdditionalActionPartyRefresh = "partyrefresh";
		
		/// <summary>
		/// Travels as its name string in "mod" fields and is parsed back with Enum.TryParse or
		/// Enum.Parse, so "Party" maps to Party. A numeric string such as "2" also parses.
		/// </summary>
		public enum ChatMode
		{
			None = 0,
			Local = 1,
			Party = 2,
			Gameplay = 3,
			Alert = 4
		}

		/// <summary>
		/// Pairs a player id with a character id; arrays of these fill the "tpc" recipient lists of
		/// outgoing party messages.
		/// </summary>
		[Serializable]
		public class PlayerCharacter
		{
			[JsonProperty("pid")]
			public string playerId = "";
			[JsonProperty("cid")]
			public string characterId = "";
		}
		
		///
		/// Incoming Message Types
		/// 
		[Serializable]
		public class Incoming
		{
			[JsonProperty("mid")]
			public string messageId = "";
			[JsonProperty("mtp")]
			public string messageType = "";
			[JsonProperty("tci")]
			public string toCharacterId = "";
			[JsonProperty("fpi")]
			public string fromPlayerId = "";
			[JsonProperty("fdn")]
			public string fromDisplayName = "";
			/// <summary>
			/// When the key is absent, deserialization leaves this false.
			/// </summary>
			[JsonProperty("rak")]
			public bool requireAck = false;

			/// <summary>
			/// The base check needs only a non-empty type. Subclass constructors preset
			/// messageType, so a payload without "mtp" keeps that preset and still passes.
			/// </summary>
			public virtual bool IsValid()
			{
				return !String.IsNullOrEmpty(messageType);
			}
		}

		[Serializable]
		public class ChatMessageIncoming : Incoming
		{
			public const string NPC_PLAYER_ID = "FROM_NPC";
			[JsonProperty("mod")]
			public string mode = "";
			[JsonProperty("chl")]
			public string channel = "";
			[JsonProperty("msg")]
			public string message = "";
			[JsonProperty("lmg")]
			public MsgLocalizedText locMessage;
			/// <summary>
			/// Int64.MinValue remains when "tsp" is absent, which marks a message without a
			/// timestamp.
			/// </summary>
			[JsonProperty("tsp")]
			public long timestamp = Int64.MinValue;

			public ChatMessageIncoming()
			{
				messageType = MessageTypeChat;
			}

			/// <summary>
			/// An unparsable or empty mode yields None. For example "Local" yields Local, while
			/// "local" yields None because the parse is case-sensitive.
			/// </summary>
			public ChatMode GetChatMode()
			{
				if (Enum.TryParse(mode, out ChatMode result))
				{
					return result;
				}

				return ChatMode.None;
			}

			/// <summary>
			/// Requires a type, a mode that parses as ChatMode, a channel, and either plain text or
			/// localized text. locMessage is consulted only when message is empty, because the ||
			/// short-circuits.
			/// </summary>
			public override bool IsValid()
			{
				return base.IsValid() && !String.IsNullOrEmpty(mode) && Enum.TryParse(mode, out ChatMode _) && !String.IsNullOrEmpty(channel)
				       && (!String.IsNullOrEmpty(message) || locMessage.IsValid());
			}

			/// <summary>
			/// Applies the same content test as IsValid without checking mode or channel.
			/// </summary>
			public bool HasMessage()
			{
				return !String.IsNullOrEmpty(message) || locMessage.IsValid();
			}

			public override string ToString()
			{
				// Interpolation writes a null locMessage as an empty segment between the dashes.
				return $"{mode}-{channel}-{message}-{locMessage}-{timestamp}";
			}
		}

		[Serializable]
		public class PlacementNotificationIncoming : Incoming
		{
			[JsonProperty("sts")]
			public string status = "";
			[JsonProperty("prt")]
			public int port;
			[JsonProperty("ipa")]
			public string ipAddress = "";
			[JsonProperty("gsi")]
			public string gameSessionId = "";
			[JsonProperty("psi")]
			public string playerSessionId = "";
			[JsonProperty("tkn")]
			public string token = "";
			[JsonProperty("osr")]
			public bool isOfflineSoloRun = false;

			public PlacementNotificationIncoming()
			{
				messageType = MessageTypePlacement;
			}

			public override bool IsValid()
			{
				if (String.IsNullOrEmpty(status))
				{
					return false;
				}
				// Only a "Placed" status, matched case-insensitively, also needs a player session
				// id and a non-negative port. For example, status "placed" with port -1 fails,
				// while any other non-empty status needs only the base check.
				return status.Equals("Placed", StringComparison.OrdinalIgnoreCase) 
					? (base.IsValid() && !String.IsNullOrEmpty(playerSessionId) && port >= 0) 
					: base.IsValid();
			}
		}

		/// <summary>
		/// Reuses the placement keys but does not derive from Incoming. It has no message type,
		/// token or IsValid, so the JSON keys are its only link to PlacementNotificationIncoming.
		/// </summary>
		[Serializable]
		public class MockPlacementNotificationIncoming
		{
			[JsonProperty("sts")]
			public string status = "";
			[JsonProperty("prt")]
			public int port;
			[JsonProperty("ipa")]
			public string ipAddress = "";
			[JsonProperty("gsi")]
			public string gameSessionId = "";
			[JsonProperty("psi")]
			public string playerSessionId = "";
			[JsonProperty("osr")]
			public bool isOfflineSoloRun = false;
		}

		[Serializable]
		public class PartyHubActiveIncoming : Incoming
		{
			[JsonProperty("gsi")]
			public string gameSessionId = "";
		
			public PartyHubActiveIncoming()
			{
				messageType = MessageTypePartyHubActive;
			}
		
			public override bool IsValid()
			{
				// A hub-active message is usable only with a game session id.
				return base.IsValid() && !String.IsNullOrEmpty(gameSessionId);
			}
		}

		/// <summary>
		/// Derives from the chat message, so a valid invite also needs a mode, a channel and
		/// message content, in addition to its party, connection and session ids.
		/// </summary>
		[Serializable]
		public class PartyInviteIncoming : ChatMessageIncoming
		{
			[JsonProperty("pty")]
			public string partyId = "";
			[JsonProperty("fci")]
			public string fromConnectionId = "";
			[JsonProperty("gsi")]
			public string gameSessionId = "";
			
			public PartyInviteIncoming()
			{
				messageType = MessageTypePartyInvite;
			}
			
			public override bool IsValid()
			{
				return base.IsValid() && !String.IsNullOrEmpty(partyId) && !String.IsNullOrEmpty(fromConnectionId) && !String.IsNullOrEmpty(gameSessionId);
			}
		}
		
		[Serializable]
		public class PartyLeaveIncoming : ChatMessageIncoming
		{
			[JsonProperty("pty")]
			public string partyId = "";
			[JsonProperty("fci")]
			public string fromConnectionId = "";
			
			public PartyLeaveIncoming()
			{
				messageType = MessageTypePartyLeave;
			}

			public override bool IsValid()
			{
				return base.IsValid() && !String.IsNullOrEmpty(partyId) && !String.IsNullOrEmpty(fromConnectionId);
			}
		}

		/// <summary>
		/// Run start, end and abandon messages each add only a sender player id on top of the
		/// chat-message requirements.
		/// </summary>
		[Serializable]
		public class PartyRunStartIncoming : ChatMessageIncoming
		{
			public PartyRunStartIncoming()
			{
				messageType = MessageTypePartyRunStart;
			}
			
			public override bool IsValid()
			{
				return base.IsValid() && !String.IsNullOrEmpty(fromPlayerId);
			}
		}

		[Serializable]
		public class PartyRunEndIncoming : ChatMessageIncoming
		{
			public PartyRunEndIncoming()
			{
				messageType = MessageTypePartyRunEnd;
			}
			
			public override bool IsValid()
			{
				return base.IsValid() && !String.IsNullOrEmpty(fromPlayerId);
			}
		}

		[Serializable]
		public class PartyRunAbandonIncoming : ChatMessageIncoming
		{
			public PartyRunAbandonIncoming()
			{
				messageType = MessageTypePartyRunAbandon;
			}
			
			public override bool IsValid()
			{
				return base.IsValid() && !String.IsNullOrEmpty(fromPlayerId);
			}
		}

		[Serializable]
		public class PartyJoinRunIncoming : ChatMessageIncoming
		{
			public PartyJoinRunIncoming()
			{
				messageType = MessageTypePartyJoinAndJoinRun;
			}
			
			/// <summary>
			/// Adds no requirement beyond the chat-message check.
			/// </summary>
			public override bool IsValid()
			{
				return base.IsValid();
			}
		}
		
		/// <summary>
		/// Derives from Incoming directly, so it carries no chat fields and needs only its type.
		/// </summary>
		[Serializable]
		public class PartyChangeWorldIncoming : Incoming
		{
			public PartyChangeWorldIncoming()
			{
				messageType = MessageTypePartyChangeWorld;
			}
			
			public override bool IsValid()
			{
				return base.IsValid();
			}
		}

		[Serializable]
		public class PartyNotificationIncoming : ChatMessageIncoming
		{
			/// <summary>
			/// Holds an extra action code such as AdditionalActionPartyRefresh ("partyrefresh").
			/// </summary>
			[JsonProperty("act")]
			public string additionalAction = "";
			
			public PartyNotificationIncoming()
			{
				messageType = MessageTypePartyNotification;
			}
			
			public override bool IsValid()
			{
				return base.IsValid() && !String.IsNullOrEmpty(fromPlayerId);
			}
		}

		/// <summary>
		/// Uses key "pid" for the kicked player. Validation is inherited from the chat message, so
		/// an empty playerId still passes.
		/// </summary>
		[Serializable]
		public class PartyKickIncoming : ChatMessageIncoming
		{
			[JsonProperty("pid")]
			public string playerId = "";
			
			public PartyKickIncoming()
			{
				messageType = MessageTypePartyKick;
			}
		}

		/// <summary>
		/// Has no IsValid override, so a missing position or length stays 0 and still counts as
		/// valid.
		/// </summary>
		[Serializable]
		public class LoginQueueAlertIncoming : Incoming
		{
			[JsonProperty("pos")]
			public int currentPosition = 0;
			[JsonProperty("tln")]
			public int totalLength = 0;
			
			public LoginQueueAlertIncoming()
			{
				messageType = MessageTypeLoginQueueAlert;
			}
		}
		
		/// <summary>
		/// The three matchmaking messages share keys "mtd" and "pol", and only the type check
		/// validates them.
		/// </summary>
		[Serializable]
		public class MatchmakingMatchFoundIncoming : Incoming
		{
			[JsonProperty("mtd")]
			public string matchId = "";
			[JsonProperty("pol")]
			public string pool = "";
			[JsonProperty("pty")]
			public string partyId = "";
			
			public MatchmakingMatchFoundIncoming()
			{
				messageType = MessageTypeMatchmakingMatchFound;
			}
		}
		
		[Serializable]
		public class MatchmakingMatchConfirmedIncoming : Incoming
		{
			[JsonProperty("mtd")]
			public string matchId = "";
			[JsonProperty("pol")]
			public string pool = "";
			[JsonProperty("pty")]
			public string partyId = "";
			
			public MatchmakingMatchConfirmedIncoming()
			{
				messageType = MessageTypeMatchmakingMatchConfirmed;
			}
		}
		
		/// <summary>
		/// Unlike found and confirmed, a cancellation carries no party id.
		/// </summary>
		[Serializable]
		public class MatchmakingMatchCanceledIncoming : Incoming
		{
			[JsonProperty("mtd")]
			public string matchId = "";
			[JsonProperty("pol")]
			public string pool = "";
			
			public MatchmakingMatchCanceledIncoming()
			{
				messageType = MessageTypeMatchmakingMatchCanceled;
			}
		}

		///
		/// Outgoing Message Types
		/// 
		[Serializable]
		public abstract class ChatRouteOutgoing
		{
			/// <summary>
			/// Defaults to the chat type, so subclasses need not set it.
			/// </summary>
			[JsonProperty("mtp")] 
			public string messageType = MessageTypeChat;
			[JsonProperty("mod")] 
			public string mode = ChatMode.Local.ToString();
			[JsonProperty("txt")] 
			public string text = "";
			[JsonProperty("ltx")] 
			public MsgLocalizedText locText;
			[JsonProperty("sdn")]
			public string senderDisplayName = "";

			/// <summary>
			/// Has no JsonProperty, so Newtonsoft writes it under its own name "message"; it
			/// carries the route key "chat".
			/// </summary>
			public string message = MessageRouteKeyChat;

			/// <summary>
			/// Enum.Parse throws on a mode that does not parse, whereas IsValid uses TryParse and
			/// only returns false.
			/// </summary>
			public ChatMode ChatMode => Enum.Parse<ChatMode>(mode);

			public virtual bool IsValid()
			{
				// Requires a parsable mode plus text or localized text; locText is consulted only
				// when text is empty.
				return !String.IsNullOrEmpty(mode) && Enum.TryParse(mode, out ChatMode _) && (!String.IsNullOrEmpty(text) || locText.IsValid());
			}
		}

		[Serializable]
		public abstract class SendMessageRouteOutgoing
		{
			/// <summary>
			/// Empty by default, so each subclass constructor must set it or IsValid fails.
			/// </summary>
			[JsonProperty("mtp")] 
			public string messageType = "";
			[JsonProperty("mod")] 
			public string mode = ChatMode.Local.ToString();
			[JsonProperty("txt")] 
			public string text = "";
			[JsonProperty("ltx")] 
			public MsgLocalizedText locText;
			[JsonProperty("sdn")]
			public string senderDisplayName = "";

			/// <summary>
			/// Routes these messages through "sendmessage", while messageType selects the action.
			/// </summary>
			public string message = MessageRouteKeySendMessage;
			
			public virtual bool IsValid()
			{
				// Unlike the chat-route check, this ignores mode. It still needs text or locText,
				// so a party message built without either is invalid.
				return !String.IsNullOrEmpty(messageType) && (!String.IsNullOrEmpty(text) || locText.IsValid());
			}
		}

		[Serializable]
		public class ChatMessageOutgoing : ChatRouteOutgoing
		{
			[JsonProperty("chl")]
			public string channel = "";

			public override bool IsValid()
			{
				// A channel message must also name its channel.
				return base.IsValid() && !String.IsNullOrEmpty(channel);
			}
		}

		/// <summary>
		/// Adds no IsValid override, so an empty toPlayerId is not rejected.
		/// </summary>
		[Serializable]
		public class ChatMessageWhisperOutgoing : ChatRouteOutgoing
		{
			[JsonProperty("tpi")] 
			public string toPlayerId = "";
		}

		[Serializable]
		public class PartyInviteOutgoing : SendMessageRouteOutgoing
		{
			[JsonProperty("pty")]
			public string partyId = "";
			[JsonProperty("tpi")]
			public string toPlayerId = "";
			[JsonProperty("gsi")]
			public string gameSessionId = "";

			public PartyInviteOutgoing()
			{
				messageType = MessageTypePartyInvite;
			}
		}

		[Serializable]
		public class PartyInviteResponseOutgoing : SendMessageRouteOutgoing
		{
			[JsonProperty("pty")]
			public string partyId = "";
			/// <summary>
			/// Recipients of the response; left null unless set.
			/// </summary>
			[JsonProperty("tpc")]
			public PlayerCharacter[] toPlayerCharacters;
			[JsonProperty("tci")]
			public string toConnectionId = "";

			public PartyInviteResponseOutgoing()
			{
				messageType = MessageTypePartyInviteResponse;
			}
		}
		
		[Serializable]
		public class PartyLeaveOutgoing : SendMessageRouteOutgoing
		{
			[JsonProperty("pty")]
			public string partyId = "";
			/// <summary>
			/// Each party message in this family names its recipients in "tpc", and the field stays
			/// null until assigned.
			/// </summary>
			[JsonProperty("tpc")]
			public PlayerCharacter[] toPlayerCharacters;
			
			public PartyLeaveOutgoing()
			{
				messageType = MessageTypePartyLeave;
			}
		}

		[Serializable]
		public class PartyRunCreateOutgoing : SendMessageRouteOutgoing
		{
			[JsonProperty("tpc")]
			public PlayerCharacter[] toPlayerCharacters;

			public PartyRunCreateOutgoing()
			{
				messageType = MessageTypePartyRunCreate;
			}
		}

		[Serializable]
		public class PartyRunStartOutgoing : SendMessageRouteOutgoing
		{
			[JsonProperty("tpc")]
			public PlayerCharacter[] toPlayerCharacters;

			public PartyRunStartOutgoing()
			{
				messageType = MessageTypePartyRunStart;
			}
		}

		[Serializable]
		public class PartyRunEndOutgoing : SendMessageRouteOutgoing
		{
			[JsonProperty("tpc")]
			public PlayerCharacter[] toPlayerCharacters;

			public PartyRunEndOutgoing()
			{
				messageType = MessageTypePartyRunEnd;
			}
		}

		[Serializable]
		public class PartyRunAbandonOutgoing : SendMessageRouteOutgoing
		{
			[JsonProperty("tpc")]
			public PlayerCharacter[] toPlayerCharacters;

			public PartyRunAbandonOutgoing()
			{
				messageType = MessageTypePartyRunAbandon;
			}
		}
		
		[Serializable]
		public class PartyJoinAndJoinRunOutgoing : SendMessageRouteOutgoing
		{
			[JsonProperty("tpc")]
			public PlayerCharacter[] toPlayerCharacters;

			public PartyJoinAndJoinRunOutgoing()
			{
				messageType = MessageTypePartyJoinAndJoinRun;
			}
		}

		
		[Serializable]
		public class PartyChangeWorldOutgoing : SendMessageRouteOutgoing
		{
			[JsonProperty("tpc")]
			public PlayerCharacter[] toPlayerCharacters;

			public PartyChangeWorldOutgoing()
			{
				messageType = MessageTypePartyChangeWorld;
			}
		}
		
		[Serializable]
		public class PartyNotificationOutgoing : SendMessageRouteOutgoing
		{
			/// <summary>
			/// Uses the same "act" key as PartyNotificationIncoming.additionalAction.
			/// </summary>
			[JsonProperty("act")]
			public string additionalAction = "";
			[JsonProperty("tpc")]
			public PlayerCharacter[] toPlayerCharacters;

			public PartyNotificationOutgoing()
			{
				messageType = MessageTypePartyNotification;
			}
		}
		
		[Serializable]
		public class PartyKickOutgoing : SendMessageRouteOutgoing
		{
			/// <summary>
			/// Uses key "pid" like PartyKickIncoming.playerId.
			/// </summary>
			[JsonProperty("pid")]
			public string playerId = "";
			[JsonProperty("tpc")]
			public PlayerCharacter[] toPlayerCharacters;
			
			public PartyKickOutgoing()
			{
				messageType = MessageTypePartyKick;
			}
		}

		/// <summary>
		/// Belongs to neither outgoing family: it carries no type or text and sends only the
		/// channel and mode under route "joinchannel".
		/// </summary>
		[Serializable]
		public class ChannelJoinOutgoing
		{
			[JsonProperty("chl")] 
			public string channel = "";
			[JsonProperty("mod")] 
			public string mode = "";
			
			public string message = MessageRouteKeyJoinChannel;
		}
	
		/// <summary>
		/// Carries only the channel, under route "leavechannel".
		/// </summary>
		[Serializable]
		public class ChannelLeaveOutgoing
		{
			[JsonProperty("chl")] 
			public string channel = "";
			
			public string message = MessageRouteKeyLeaveChannel;
		}
		
		/// <summary>
		/// Sends key "mid", the same key as Incoming.messageId, through the sendmessage route. It
		/// inherits a validity check that also needs text or locText.
		/// </summary>
		public class AckOutgoing : SendMessageRouteOutgoing
		{
			[JsonProperty("mid")] 
			public string messageId = "";

			public AckOutgoing()
			{
				messageType = MessageTypeAck;
			}
		}
	}
}
