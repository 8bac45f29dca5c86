/*
 * Runs the client's chat and messaging layer. It owns the websocket, turns incoming JSON messages
 * into ECS events, builds outgoing JSON for chat, channel, party and acknowledgement messages, and
 * turns gameplay world-state events into localized lines in a local chat log. Each Update connects
 * or reconnects the socket once the auth token is ready, rejoins remembered channels when the
 * socket becomes available, dispatches the socket's queue, runs the subscribed event handlers and
 * then invokes the deferred callbacks. Socket open and message callbacks only enqueue deferred
 * callbacks, so incoming JSON is parsed inside Update. Locally produced lines travel through a
 * deferred callback into an EventReceiveLocalChatMessage, whose handler files them into one of
 * four fixed-size buffers in State and may raise a chatter bubble.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;
using System.Text;
using LansaLix.Ares;
using LansaLix.Ares.Networking;
using static LansaLix.Ares.Networking.WebSocketMessage;
using System;
using System.Text.RegularExpressions;
using ProfanityFilter;
using LansaLix.ReplaySystem;
using TMPro;
using System.Linq;

namespace LansaLix
{
    /// <summary>
    /// An ECS system whose per-frame work runs in Update and whose reactions to game events are the
    /// Handle* methods registered in Initialize. All of them read and write shared data only
    /// through the Components instance passed in, chiefly its messaging State.
    /// </summary>
    public sealed class MessagingSystem : EcsSystem<MessagingSystem.Components>
    {
        /// <summary>
        /// Bundles every reference the system needs, filled by Init from the application state
        /// before the system runs. The read-only database views come from the world state. The
        /// messaging, world client, events, FSM, party, preferences and network states are the live
        /// objects that other systems also use, so changes made here are visible to them.
        /// </summary>
        public sealed class Components : EcsComponents
        {
            /// <summary>
            /// Read-only world-state view. Every DB view field fetched with a Get...DBRo call in
            /// Init is taken from it.
            /// </summary>
            public Ares.WorldState.IReadonly         worldStateRo;
            public Ares.Networking.EnvironmentConfig.IReadonly   environmentConfig;
            public IPlayerAccountSystemStateReadonly playerAccount;
            public SharedDataLoader.AssetLibrary         assetLibrary;
            public Ares.UnitCombatDB.IReadonly       unitCombatDbRo;
            public Ares.TotemDB.IReadonly            totemDbRo;
            public Ares.InteractableDB.IReadonly     interactableDbRo;
            public Ares.ScriptableObjectDB.IReadonly scriptableObjectDbRo;
            public Ares.AbilityDB.IReadonly          abilityDbRo;
            public Ares.WorldGenerationDB.IReadonly  worldGenerationDbRo;
            public LocalizationSystem.State.IReadonly localizationRo;
            public ClientConfig.IReadonly            clientConfig;
            public Ares.EntityDB.IReadonly           entityDbRo;
            public Ares.LootDB.IReadonly             lootDbRo;

            /// <summary>
            /// The mutable states from here down are shared objects. messaging is the nested State
            /// below, through which every handler in this system sends and buffers chat.
            /// </summary>
            public MessagingSystem.State             messaging;
            public Ares.WorldClient                  worldClient;
            public AppViewersDB                      viewers;
            public EcsEventSystem.EventSystemState   events;
            public GameFsmSystem.State               gameFsm;
            public PartySystem.State                 party;
            public PreferencesSystem.State           preferences;
            public NetworkSystem.State               network;

            /// <summary>
            /// worldStateRo must be assigned first, because the DB view assignments that follow
            /// call into it. Moving any of them above it would dereference null.
            /// </summary>
            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                this.worldStateRo           =                        appState.GetWorldClientRo().GetWorldStateRo();
                this.environmentConfig      =                        appState.GetEnvironmentConfigRo();
                this.playerAccount          =                        appState.GetPlayerAccountRo();
                this.assetLibrary           =                        appState.GetAssetLibrary();
                this.unitCombatDbRo         =  this.worldStateRo.GetUnitCombatDBRo();
                this.totemDbRo              =  this.worldStateRo.GetTotemDBRo();
                this.interactableDbRo       =  this.worldStateRo.GetInteractableDBRo();
                this.abilityDbRo            =  this.worldStateRo.GetAbilityDBRo();
                this.scriptableObjectDbRo   =  this.worldStateRo.GetScriptableObjectDBRo();
                this.worldGenerationDbRo    =  this.worldStateRo.GetWorldGenerationDBRo();
                this.localizationRo         =                        appState.Localization;
                this.clientConfig           =                        appState.GetClientConfigRo();
                this.messaging              =                        appState.Messaging;
                this.worldClient            =                        appState.WorldClient;
                this.viewers                =                        appState.AppViewersDB;
                this.events                 =                        appState.EventSystemState;
                this.gameFsm                =                        appState.GameFsm;
                this.party                  =                        appState.Party;
                this.preferences            =                        appState.Preferences;
                this.network                =                        appState.Network;
                this.entityDbRo             =  this.worldStateRo.GetEntityDBRo();
                this.lootDbRo               =  this.worldStateRo.GetLootDBRo();
            }

            /// <summary>
            /// Clears only the world-state views. The appState-owned states and config references
            /// keep their values until the next Init overwrites them.
            /// </summary>
            public override void Deinit()
            {
                this.worldStateRo         = null;
                this.unitCombatDbRo       = null;
                this.totemDbRo            = null;
                this.interactableDbRo     = null;
                this.abilityDbRo          = null;
                this.scriptableObjectDbRo = null;
                this.worldGenerationDbRo  = null;
                this.entityDbRo           = null;
                this.lootDbRo             = null;
            }
        }

        /// <summary>
        /// Names the four chat log buffers in State and keys both channel maps. AddToChatLogBuffer
        /// picks a value from a message's channel and mode, and JoinChatChannel derives the
        /// outgoing chat mode from it.
        /// </summary>
        public enum ChatLogBufferType
        {
            System = 0,
            Dm,
            Server,
            Party
        }

        /// <summary>
        /// Holds the messaging data that outlives a frame: the socket, chat buffers, channel maps,
        /// acknowledged ids and block list. Through IReadonly, holders of the read-only view can
        /// still send messages and join or leave channels, because the interface includes those
        /// methods.
        /// </summary>
        public sealed class State : State.IReadonly
        {
            public interface IReadonly
            {
                bool IsWebSocketAvailable();
                void SendChannelMessage(Ares.Networking.WebSocketMessage.ChatMode mode, string channel, string senderDisplayName, string senderPlayerId, string text, Ares.Networking.MsgLocalizedText locText);
                
                void SendPartyInvite(string partyId, string playerId, string senderDisplayName, string gameSessionId);
                void SendPartyInviteReject(string partyId, string connectionId, Ares.Networking.MsgLocalizedText responseMessage);
                void SendPartyInviteAccept(string partyId, Ares.Networking.PartyMember[] members, string senderDisplayName);
                void SendPartyLeave(string partyId, Ares.Networking.PartyMember[] members, string senderDisplayName);
                void MockSendPartyRunCreate(string partyId, Ares.Networking.PartyMember[] members, ServerConfig.ServerType serverType);
                void MockSendPlacementNotifications(string playerId, Ares.Networking.WebSocketMessage.MockPlacementNotificationIncoming placementNotification, ServerConfig.ServerType serverType);
                void MockSendPartyNotification(string partyId, Ares.Networking.PartyMember[] members, Ares.Networking.MsgLocalizedText text, ServerConfig.ServerType serverType, string additionalAction = "");
                void SendPartyRunAbandon(string partyId, Ares.Networking.PartyMember[] members, string senderDisplayName);
                void SendPartyJoinAndJoinRun(string partyId, Ares.Networking.PartyMember[] members, string senderDisplayName);
                void SendPartyChangeWorld(string partyId, Ares.Networking.PartyMember[] members);
                void SendPartyNotification(string partyId, Ares.Networking.PartyMember[] members, Ares.Networking.MsgLocalizedText text, string additionalAction = "");

                void JoinChatChannel(string channel, ChatLogBufferType chatLogBufferType);
                void LeaveChatChannel(string channel, ChatLogBufferType chatLogBufferType);
                IReadOnlyDictionary<ChatLogBufferType, string> GetCurrentChatChannels();

                Ares.Networking.WebSocketMessage.ChatMessageIncoming GetMostRecentChatMessage(ChatLogBufferType chatLogBufferType);
                Ares.Networking.WebSocketMessage.ChatMessageIncoming[] GetChatLogBuffer(ChatLogBufferType[] excludeTypes = null);

                bool IsPlayerInBlockList(string playerId);
            }

            /// <summary>
            /// Callbacks queued here run in MessagingSystem.Update through InvokeAll, after the
            /// event handlers. Socket callbacks, local chat lines, slash command results and report
            /// results all go through this queue, so they execute on the update loop with a
            /// Components instance.
            /// </summary>
            public DeferredCallbacks<Components> DeferredCallbacks { get; } = new DeferredCallbacks<Components>();
            /// <summary>
            /// Holds the subscriptions made in Initialize. Update calls HandleEvents on it each
            /// frame. UnsubscribeAll is called both on Deinitialize and on entering the shut-down
            /// transition.
            /// </summary>
            public EcsEventSystem.EventHandlers<Components> EventHandlers { get; } = new EcsEventSystem.EventHandlers<Components>(SystemId.MessagingSystem, true, LogGroups.Engine, null);

            /// <summary>
            /// Each ConnectWebSocket call replaces it with a new wrapper, and it is null before the
            /// first call. Every send uses the null-conditional operator, so while there is no
            /// socket the JSON is built and then dropped.
            /// </summary>
            public IClientWebSocket WebSocket { get; set; }
            /// <summary>
            /// When set, the next Update that sees the auth token ready clears it and closes the
            /// current socket, without reconnecting. A later Update reconnects once
            /// ShouldConnectWebSocket finds the socket neither available nor connecting.
            /// </summary>
            public bool ForceWebSocketReconnect { get; set; }
            /// <summary>
            /// An event to re-add to the event DB when the next socket open is handled.
            /// OnWebSocketOpen adds it once and then sets this back to null.
            /// </summary>
            public EcsEventSystem.Event EventToSendAfterForceWebSocketReconnect { get; set; }
            /// <summary>
            /// Capacity of each of the four chat buffers, so the merged log from GetChatLogBuffer
            /// holds at most 4 × 50 = 200 messages.
            /// </summary>
            private const int ChatQueueSize = 50;

            /// <summary>
            /// One fixed-capacity buffer per ChatLogBufferType. All four are created up front, so
            /// the indexer lookups in AddToChatLogBuffer and GetMostRecentChatMessage find a key
            /// for every declared buffer type.
            /// </summary>
            private readonly Dictionary<ChatLogBufferType, CircularBuffer.CircularBuffer<Ares.Networking.WebSocketMessage.ChatMessageIncoming>> chatMessageBuffers =
                new Dictionary<ChatLogBufferType, CircularBuffer.CircularBuffer<Ares.Networking.WebSocketMessage.ChatMessageIncoming>>
                {
                    {
                        ChatLogBufferType.System, new CircularBuffer.CircularBuffer<Ares.Networking.WebSocketMessage.ChatMessageIncoming>(ChatQueueSize)
                    },
                    {
                        ChatLogBufferType.Dm, new CircularBuffer.CircularBuffer<Ares.Networking.WebSocketMessage.ChatMessageIncoming>(ChatQueueSize)
                    },
                    {
                        ChatLogBufferType.Server, new CircularBuffer.CircularBuffer<Ares.Networking.WebSocketMessage.ChatMessageIncoming>(ChatQueueSize)
                    },
                    {
                        ChatLogBufferType.Party, new CircularBuffer.CircularBuffer<Ares.Networking.WebSocketMessage.ChatMessageIncoming>(ChatQueueSize)
                    }
                };
            
            /// <summary>
            /// The channel joined for each buffer type, at most one per type. JoinChatChannel
            /// overwrites the slot, LeaveChatChannel removes it only on a name match, and Update
            /// snapshots it before reconnecting.
            /// </summary>
            private Dictionary<ChatLogBufferType, string> currentChatChannels = new Dictionary<ChatLogBufferType, string>();
            /// <summary>
            /// Snapshot of currentChatChannels taken just before a reconnect. Update rejoins every
            /// entry once the new socket is available and then clears it.
            /// </summary>
            private Dictionary<ChatLogBufferType, string> chatChannelsToRestore = new Dictionary<ChatLogBufferType, string>();
            /// <summary>
            /// One-shot flag, read and set by GetAndMarkChatLogInitiallySeen.
            /// </summary>
            private bool chatLogInitiallySeen = false;
            public ChatMode CurrentChatMode { get; set; } = ChatMode.Local;
            /// <summary>
            /// Shared filter that censors chatter bubble text and the localized arguments walked by
            /// CensorString.
            /// </summary>
            public ProfanityFilter.ProfanityFilter ProfanityFilter { get; private set; } = new ProfanityFilter.ProfanityFilter();
            /// <summary>
            /// Returns the live dictionary, not a copy, so callers see later joins and leaves.
            /// Update relies on SetChatChannelsToRestore copying the entries before
            /// ClearCurrentChatChannels empties this same object.
            /// </summary>
            public IReadOnlyDictionary<ChatLogBufferType, string> GetCurrentChatChannels()
            {
                return currentChatChannels;
            }
            
            public IReadOnlyDictionary<ChatLogBufferType, string> GetChatChannelsToRestore()
            {
                return chatChannelsToRestore;
            }

            /// <summary>
            /// Ids of messages that required acknowledgement and were already acked.
            /// GetEventsFromIncomingMessage adds to it and nothing in this class removes entries,
            /// so a redelivered id is recognised for the life of this State.
            /// </summary>
            private HashSet<string> handledMessageIdAcks = new HashSet<string>();

            /// <summary>
            /// Player ids whose incoming messages are dropped. SetBlockedPlayerIds replaces the
            /// whole set with the list the backend returns.
            /// </summary>
            private HashSet<string> blockedPlayerIds = new HashSet<string>();

            private RNG clientOnlyRng = null;
            /// <summary>
            /// Created on first access with a random seed and reused afterwards, so every caller
            /// draws from one sequence.
            /// </summary>
            public RNG ClientOnlyRng => clientOnlyRng != null ?  clientOnlyRng : clientOnlyRng = new RNG(RNG.GetRandomSeed());

            /// <summary>
            /// Uses the default string comparer, so the match is exact and case-sensitive; a null
            /// id is not found and gives false.
            /// </summary>
            public bool IsPlayerInBlockList(string playerId)
            {
                return blockedPlayerIds.Contains(playerId);
            }

            /// <summary>
            /// False when no socket has been created yet; otherwise returns what the socket
            /// reports.
            /// </summary>
            public bool IsWebSocketAvailable()
            {
                return WebSocket?.IsAvailable() ?? false;
            }

            /// <summary>
            /// True when there is no socket, when a reconnect is forced, or when the socket is
            /// neither available nor connecting. &amp;&amp; binds tighter than ||, so a socket that
            /// is still connecting blocks a new attempt. For example, an existing unavailable
            /// socket with IsConnecting true gives false, and the same socket gives true once it
            /// stops connecting.
            /// </summary>
            public bool ShouldConnectWebSocket()
            {
                return WebSocket == null
                        || ForceWebSocketReconnect
                        || !IsWebSocketAvailable() && !WebSocket.IsConnecting();
            }

            /// <summary>
            /// Queues a local echo through SendLocalChannelMessage, then sends the JSON. The echo
            /// carries senderPlayerId and the current time, which the outgoing message does not.
            /// The echo is queued even when the socket is null, so the sender sees the line whether
            /// or not it was sent.
            /// </summary>
            public void SendChannelMessage(Ares.Networking.WebSocketMessage.ChatMode mode, string channel, string senderDisplayName, string senderPlayerId, string text, Ares.Networking.MsgLocalizedText locText)
            {
                ChatMessageOutgoing chatMessage = new ChatMessageOutgoing
                {
                    mode = mode.ToString(),
                    channel = channel,
                    text = text,
                    locText = locText,
                    senderDisplayName = senderDisplayName
                };

                string outgoingJson = JsonSerializerShared.Serialize(chatMessage, false);

                // The echo is queued before the send and uses the same text and localized text
                // that were just serialized.
                SendLocalChannelMessage(mode, channel, chatMessage.text, chatMessage.locText, senderPlayerId, senderDisplayName: senderDisplayName);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// NPC lines use the "npcchat" channel, which AddToChatLogBuffer files in the System
            /// buffer. They also use the NpcChat filter, which makes
            /// HandleRecieveLocalChatMessageEvents return after buffering, so no chatter bubble is
            /// raised for them.
            /// </summary>
            public void SendLocalNpcChatMessage(string text, string senderDisplayname)
            {
                SendLocalChannelMessage(ChatMode.Local, "npcchat", text, null, "FROM_NPC", ChatSystemFilterType.NpcChat, senderDisplayName: senderDisplayname);
            }

            /// <summary>
            /// Dropped while the current world is the hub. The Gameplay mode makes the local
            /// handler return right after buffering, and the "system" channel files the line in the
            /// System buffer, so these lines only ever appear in the chat log.
            /// </summary>
            public void SendLocalGameplayMessage(Ares.Networking.MsgLocalizedText locText, WorldGenerationDB.IReadonly worldGenerationDbRo, string playerId = "", ChatSystemFilterType chatSystemFilterType = ChatSystemFilterType.AlwaysOn)
            {
                if(WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDbRo))
                    return;

                SendLocalChannelMessage(ChatMode.Gameplay, "system", string.Empty, locText, playerId, chatSystemFilterType);
            }

            /// <summary>
            /// Also dropped in the hub. Party mode lets the local handler go on to its filter and
            /// chatter checks, while the "system" channel still files the line in the System
            /// buffer.
            /// </summary>
            public void SendLocalPartyMessage(string text, WorldGenerationDB.IReadonly worldGenerationDbRo, string playerId = "", ChatSystemFilterType chatSystemFilterType = ChatSystemFilterType.AlwaysOn)
            {
                if(WorldGenerationHelper.IsCurrentWorldHub(worldGenerationDbRo))
                    return;

                SendLocalChannelMessage(ChatMode.Party, "system", text, null, playerId, chatSystemFilterType);
            }

            /// <summary>
            /// Local mode on the "system" channel. Unlike the gameplay and party variants, this is
            /// not suppressed in the hub.
            /// </summary>
            public void SendLocalGeneralMessage(string text, string playerId = "", ChatSystemFilterType chatSystemFilterType = ChatSystemFilterType.AlwaysOn)
            {
                SendLocalChannelMessage(ChatMode.Local, "system", text, null, playerId, chatSystemFilterType);
            }

            /// <summary>
            /// Same route as the text overload, but with a localized message and empty plain text.
            /// </summary>
            public void SendLocalGeneralMessage(Ares.Networking.MsgLocalizedText locText, string playerId = "", ChatSystemFilterType chatSystemFilterType = ChatSystemFilterType.AlwaysOn)
            {
                SendLocalChannelMessage(ChatMode.Local, "system", string.Empty, locText, playerId, chatSystemFilterType);
            }

            /// <summary>
            /// Builds the message in the incoming shape with a UTC millisecond timestamp. Adding
            /// EventReceiveLocalChatMessage is deferred until the callbacks run at the end of
            /// Update, after this frame's handlers. Lines created inside handlers therefore reach
            /// the buffer only when that event is handled later.
            /// </summary>
            public void SendLocalChannelMessage(Ares.Networking.WebSocketMessage.ChatMode mode, string channel, string text,
                Ares.Networking.MsgLocalizedText locText, string playerId = "", ChatSystemFilterType chatSystemFilterType = ChatSystemFilterType.AlwaysOn, string senderDisplayName = "")
            {
                Ares.Networking.WebSocketMessage.ChatMessageIncoming chatMessage = new ChatMessageIncoming
                {
                    mode = mode.ToString(),
                    channel = channel,
                    message = text,
                    locMessage = locText,
                    fromPlayerId = playerId,
                    fromDisplayName = senderDisplayName,
                    timestamp = SystemTime.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                };

                // The closure captures this chatMessage instance. The callback uses the Components
                // it is given to reach the event DB.
                DeferredCallbacks.AddCallback((Components comps) =>
                {
                    EcsEventSystem.EventSystemState events = comps.events;
                    events.GetEventDB().AddEvent(EcsEventSystem.EventReceiveLocalChatMessage.Create(chatMessage, chatSystemFilterType));
                });
            }

            /// <summary>
            /// Addressed to one player by id. It carries the party id, the game session id and an
            /// InvitedYou text that names the sender.
            /// </summary>
            public void SendPartyInvite(string partyId, string playerId, string senderDisplayName, string gameSessionId)
            {
                Log.Info(LogGroups.Messaging, "Party invite sent to " + playerId + " for party " + partyId);

                Ares.Networking.WebSocketMessage.PartyInviteOutgoing partyInviteMsg = new Ares.Networking.WebSocketMessage.PartyInviteOutgoing
                {
                    locText = MsgLocalizedText.Create( MsgLocKey.InvitedYou, MsgLocArg.PlayerName, senderDisplayName ),
                    toPlayerId = playerId,
                    partyId = partyId,
                    senderDisplayName = senderDisplayName,
                    gameSessionId = gameSessionId
                };

                string outgoingJson = JsonSerializerShared.Serialize(partyInviteMsg, false);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// Addressed by connection id rather than by player id, with the caller supplying the
            /// localized response.
            /// </summary>
            public void SendPartyInviteReject(string partyId, string connectionId, Ares.Networking.MsgLocalizedText responseMessage)
            {
                Log.Info(LogGroups.Messaging, "Party invite reject sent to " + connectionId + " for party " + partyId);

                Ares.Networking.WebSocketMessage.PartyInviteResponseOutgoing partyInviteRejectMsg = new Ares.Networking.WebSocketMessage.PartyInviteResponseOutgoing
                {
                    partyId = partyId,
                    locText = responseMessage,
                    toConnectionId = connectionId
                };

                string outgoingJson = JsonSerializerShared.Serialize(partyInviteRejectMsg, false);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// Sends a JoinedParty text naming the sender to each member's player and character id.
            /// The log line joins the members using their ToString output.
            /// </summary>
            public void SendPartyInviteAccept(string partyId, PartyMember[] members, string senderDisplayName)
            {
                Log.Info(LogGroups.Messaging, "Party invite accept sent to " + string.Join<PartyMember>(",", members) + " for party " + partyId);

                Ares.Networking.WebSocketMessage.PartyInviteResponseOutgoing partyInviteAcceptMsg = new Ares.Networking.WebSocketMessage.PartyInviteResponseOutgoing
                {
                    partyId = partyId,
                    locText = MsgLocalizedText.Create(MsgLocKey.JoinedParty, MsgLocArg.PlayerName, senderDisplayName ),
                    toPlayerCharacters = GetPlayerCharactersFromPartyMembers(members)
                };

                string outgoingJson = JsonSerializerShared.Serialize(partyInviteAcceptMsg, false);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// Fans out to every listed member, like the accept message, here with a LeftParty text
            /// and the party id.
            /// </summary>
            public void SendPartyLeave(string partyId, PartyMember[] members, string senderDisplayName)
            {
                Log.Info(LogGroups.Messaging, "Leaving party " + partyId + " sent to " + string.Join<PartyMember>(",", members) + " for " + partyId);

                var msg = new Ares.Networking.WebSocketMessage.PartyLeaveOutgoing
                {
                    locText = MsgLocalizedText.Create(MsgLocKey.LeftParty, MsgLocArg.PlayerName, senderDisplayName ),
                    toPlayerCharacters = GetPlayerCharactersFromPartyMembers(members),
                    partyId = partyId
                };

                string outgoingJson = JsonSerializerShared.Serialize(msg, false);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// On Desktop, hands JSON whose messageType is "partyruncreate" to the socket's
            /// MockOnMessageCallback. When that JSON reaches GetEventsFromIncomingMessage, the
            /// "partyruncreate" case raises EventPartyRunCreate. Other server types return before
            /// anything is built.
            /// </summary>
            public void MockSendPartyRunCreate(string partyId, PartyMember[] members, ServerConfig.ServerType serverType)
            {
                if(serverType != ServerConfig.ServerType.Desktop)
                    return;

                // Note: This function is currently meant only for Desktop builds
                var mockWebSocketMessage = new Ares.Networking.WebSocketMessage.Incoming
                {
                    messageType = "partyruncreate"
                };

                string mockJson = JsonSerializerShared.Serialize(mockWebSocketMessage, false);

                WebSocket?.MockOnMessageCallback(mockJson);
            }
            
            /// <summary>
            /// On Desktop, sends the placement notification serialized as the text of a whisper to
            /// playerId. The "chat" case in GetEventsFromIncomingMessage looks for such serialized
            /// notifications in "dm" text on Desktop and turns them back into an
            /// EventPlacementNotification instead of a chat line.
            /// </summary>
            public void MockSendPlacementNotifications(string playerId, MockPlacementNotificationIncoming placementNotification, ServerConfig.ServerType serverType)
            {
                // Note: This function is currently meant only for Desktop builds
                if(serverType != ServerConfig.ServerType.Desktop)
                    return;

                Ares.Networking.WebSocketMessage.ChatMessageWhisperOutgoing mockChatMessage = new ChatMessageWhisperOutgoing
                {
                    mode = ChatMode.Local.ToString(),
                    toPlayerId = playerId,
                    text = JsonSerializerShared.Serialize(placementNotification, false),
                    senderDisplayName = ""
                };

                string outgoingJson = JsonSerializerShared.Serialize(mockChatMessage, false);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// On Desktop, hands a party notification with the given text and action to
            /// MockOnMessageCallback. In the "partynotification" case, an empty channel is replaced
            /// by "dm" on Desktop, and an action of "partyrefresh" adds EventPartyRefresh.
            /// </summary>
            public void MockSendPartyNotification(string partyId, PartyMember[] members, Ares.Networking.MsgLocalizedText text, ServerConfig.ServerType serverType, string additionalAction = "")
            {
                // Note: This function is currently meant only for Desktop builds
                if(serverType != ServerConfig.ServerType.Desktop)
                    return;

                var partyNotification = new PartyNotificationIncoming
                {
                    locMessage = text,
                    additionalAction = additionalAction,
                };

                string partyNotificationJson = JsonSerializerShared.Serialize(partyNotification, false);

                WebSocket?.MockOnMessageCallback(partyNotificationJson);
            }

            /// <summary>
            /// Sends a LeaderAbandonedRun text naming the sender to each listed member. The party
            /// id appears only in the log line.
            /// </summary>
            public void SendPartyRunAbandon(string partyId, PartyMember[] members, string senderDisplayName)
            {
                Log.Info(LogGroups.Messaging, "Sending party run abandon to " + string.Join<PartyMember>(",", members) + " for " + partyId);

                var partyRunAbandonMsg = new PartyRunAbandonOutgoing
                {
                    locText = MsgLocalizedText.Create(MsgLocKey.LeaderAbandonedRun, MsgLocArg.PlayerName, senderDisplayName ),
                    toPlayerCharacters = GetPlayerCharactersFromPartyMembers(members)
                };

                string outgoingJson = JsonSerializerShared.Serialize(partyRunAbandonMsg, false);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// Sends a JoinedPartyRun text to each listed member. As with the abandon message, the
            /// party id goes only to the log.
            /// </summary>
            public void SendPartyJoinAndJoinRun(string partyId, PartyMember[] members, string senderDisplayName)
            {
                Log.Info(LogGroups.Messaging, "Sending party join run to " + string.Join<PartyMember>(",", members) + " for " + partyId);

                var outgoingMessage = new PartyJoinAndJoinRunOutgoing
                {
                    locText = MsgLocalizedText.Create(MsgLocKey.JoinedPartyRun, MsgLocArg.PlayerName, senderDisplayName ),
                    toPlayerCharacters = GetPlayerCharactersFromPartyMembers(members)
                };

                string outgoingJson = JsonSerializerShared.Serialize(outgoingMessage, false);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// Carries only the member list. OnEnterState_ShutDownTransitionIn calls it for a party
            /// that is not solo, before the socket is closed.
            /// </summary>
            public void SendPartyChangeWorld(string partyId, PartyMember[] members)
            {
                Log.Info(LogGroups.Messaging, "Sending party change world to " + string.Join<PartyMember>(",", members) + " for " + partyId);

                var outgoingMessage = new PartyChangeWorldOutgoing
                {
                    toPlayerCharacters = GetPlayerCharactersFromPartyMembers(members)
                };

                string outgoingJson = JsonSerializerShared.Serialize(outgoingMessage, false);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// Unlike the other party senders, this one writes no log line. additionalAction is
            /// forwarded unchanged; the receiving side's "partynotification" case acts on
            /// "partyrefresh".
            /// </summary>
            public void SendPartyNotification(string partyId, PartyMember[] members, Ares.Networking.MsgLocalizedText text, string additionalAction = "")
            {
                var outgoingMessage = new PartyNotificationOutgoing
                {
                    locText = text,
                    toPlayerCharacters = GetPlayerCharactersFromPartyMembers(members),
                    additionalAction = additionalAction
                };

                string outgoingJson = JsonSerializerShared.Serialize(outgoingMessage, false);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// Names the kicked player by id and sends the message to each listed member.
            /// </summary>
            public void SendPartyKick(string partyId, PartyMember[] members, string kickPlayerId)
            {
                Log.Info(LogGroups.Messaging, "Party kick sent to " + string.Join<PartyMember>(",", members) + " for party " + partyId + " and player " + kickPlayerId);

                var outgoingMessage = new PartyKickOutgoing
                {
                    playerId = kickPlayerId,
                    toPlayerCharacters = GetPlayerCharactersFromPartyMembers(members)
                };

                string outgoingJson = JsonSerializerShared.Serialize(outgoingMessage, false);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// Maps the buffer type to the outgoing mode: Server becomes Local, Party stays Party,
            /// and System or Dm become None. The channel is recorded before sending, so the record
            /// exists even without a socket, and the snapshot taken before the next connect will
            /// rejoin it.
            /// </summary>
            public void JoinChatChannel(string channel, ChatLogBufferType chatLogBufferType)
            {
                var mode = chatLogBufferType == ChatLogBufferType.Server ?  ChatMode.Local : chatLogBufferType == ChatLogBufferType.Party ? ChatMode.Party : ChatMode.None;
                
                var channelJoinMessage = new ChannelJoinOutgoing
                {
                    channel = channel,
                    mode = mode.ToString()
                };

                string outgoingJson = JsonSerializerShared.Serialize(channelJoinMessage, false);

                currentChatChannels[chatLogBufferType] = channel;

                Log.Info(LogGroups.Messaging, "Joining chat channel " + channel);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// Removes the recorded channel only when the slot holds the same name. For example,
            /// with the Party slot holding "p2", leaving "p1" as Party still sends the leave
            /// message but keeps "p2" recorded.
            /// </summary>
            public void LeaveChatChannel(string channel, ChatLogBufferType chatLogBufferType)
            {
                var channelJoinMessage = new ChannelLeaveOutgoing
                {
                    channel = channel
                };

                string outgoingJson = JsonSerializerShared.Serialize(channelJoinMessage, false);

                if(currentChatChannels.ContainsKey(chatLogBufferType) && currentChatChannels[chatLogBufferType] == channel)
                {
                    currentChatChannels.Remove(chatLogBufferType);
                }
                
                Log.Info(LogGroups.Messaging, "Leaving chat channel " + channel);

                WebSocket?.SendText(outgoingJson);
            }

            /// <summary>
            /// Copies the entries instead of keeping the argument, because Update passes the live
            /// current-channel map and clears it right afterwards. Clearing first also keeps Add
            /// from throwing on a key left over from an earlier snapshot.
            /// </summary>
            public void SetChatChannelsToRestore(IReadOnlyDictionary<ChatLogBufferType, string> currentChatChannels)
            {
                
                Log.Info(LogGroups.Networking, $"Saving websocket channels to restore - count: {currentChatChannels.Count}");
              
                chatChannelsToRestore.Clear();
                foreach (var channel in currentChatChannels)
                {
                    chatChannelsToRestore.Add(channel.Key, channel.Value);
                }
                
            }

            public bool HasChatChannelsToRestore()
            {
                return chatChannelsToRestore.Count > 0;
            }
            
            public void ClearChannelsToRestore()
            {
                chatChannelsToRestore.Clear();
            }
            
            public void ClearCurrentChatChannels()
            {
                currentChatChannels.Clear();
            }

            /// <summary>
            /// Parses one raw socket message into zero or more events. The JSON is read once as the
            /// common envelope for type, sender, target and acknowledgement fields. It is then read
            /// again as the concrete type chosen by messageType. Unparseable input or a missing
            /// type returns an empty list after a log line.
            /// </summary>
            public List<EcsEventSystem.Event> GetEventsFromIncomingMessage(string json, IPlayerAccountSystemStateReadonly playerAccount, State messaging, ClientConfig.IReadonly clientConfigRo)
            {
                List<EcsEventSystem.Event> events = new List<EcsEventSystem.Event>();

                Ares.Networking.WebSocketMessage.Incoming messageIncoming = JsonSerializerShared.Deserialize<Incoming>(json);
                if (messageIncoming == null || String.IsNullOrEmpty(messageIncoming.messageType))
                {
                    Log.Info(LogGroups.Messaging, "Incoming message could not be parsed.");
                    return events;
                }

                // Checked against the messaging argument's block list. OnWebSocketMessage passes
                // this same State.
                bool isMessageFromBlockedPlayer = messaging.IsPlayerInBlockList(messageIncoming.fromPlayerId);
 
                bool messageAlreadyHandledForAck = false;
                // Acknowledgement runs before the block and target checks, so a message from a
                // blocked player or for another character is still acked once. A first delivery of
                // id "m1" records the id, adds an EventMessageAck and is then handled. A second
                // delivery of "m1" is neither acked nor handled, so the list comes back empty.
                if (messageIncoming.requireAck)
                {
                    // A message that needs an ack but has no id is only logged here. It is still
                    // handled below, without an ack.
                    if (string.IsNullOrEmpty(messageIncoming.messageId))
                    {
                        Log.Info(LogGroups.Messaging, $"Message type '{messageIncoming.messageType}' received requiring acknowledgement, but no message ID was provided.");
                    }
                    else if (handledMessageIdAcks.Contains(messageIncoming.messageId))
                    {
                        messageAlreadyHandledForAck = true;
                    }
                    else
                    {
                        // The id counts as handled from this point, before HandleEventMessageAck
                        // sends anything. If that send is dropped for lack of a socket, the id
                        // stays marked.
                        handledMessageIdAcks.Add(messageIncoming.messageId);
                        events.Add(EcsEventSystem.EventMessageAck.Create(messageIncoming.messageId));
                    }
                }

                // Handling needs a sender that is not blocked, no earlier handling of the same
                // acked id, and a target character that is empty or matches the current one.
                if (!isMessageFromBlockedPlayer && (!messageAlreadyHandledForAck) && IsMessageForCurrentCharacter(messageIncoming.toCharacterId, playerAccount.CurrentCharacterId))
                {

                    // Types are compared lower-cased, so "PartyInvite" and "partyinvite" reach the
                    // same case. An unknown type adds nothing beyond a possible ack.
                    switch (messageIncoming.messageType.ToLower())
                    {
                        case "chat":
                            var chatMessage = JsonSerializerShared.Deserialize<ChatMessageIncoming>(json);
                            
                            // long.MinValue is treated as having no timestamp and is replaced with
                            // the local receive time in UTC milliseconds. The merged log then
                            // sorts the message near its arrival.
                            if (chatMessage.timestamp == long.MinValue)
                            {
                                chatMessage.timestamp = SystemTime.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                            }
                            
                            bool shouldGenerateChatEvent = true;

                            // On Desktop, a direct message whose text contains all three marker
                            // substrings, compared ignoring case, is treated as a notification
                            // sent by MockSendPlacementNotifications. It is deserialized from the
                            // text and raised as an EventPlacementNotification with
                            // isOfflineSoloRun forced to false. No chat event is produced for it.
                            if (chatMessage.channel == "dm" && clientConfigRo.GetServerType() == ServerConfig.ServerType.Desktop)
                            {
                                if (chatMessage.message.Contains("sts", StringComparison.OrdinalIgnoreCase) && chatMessage.message.Contains("ipa", StringComparison.OrdinalIgnoreCase) && chatMessage.message.Contains("psi", StringComparison.OrdinalIgnoreCase))
                                {
                                    var incomingData = JsonSerializerShared.Deserialize<MockPlacementNotificationIncoming>(chatMessage.message);
                                    Log.Assert(LogGroups.Networking, !incomingData.isOfflineSoloRun, $"This code path is for MP desktop mode so isOfflineSoloRun is expected to be false");
                                    events.Add(EcsEventSystem.EventPlacementNotification.Create(new PlacementNotificationIncoming()
                                    {
                                        ipAddress = incomingData.ipAddress,
                                        port = incomingData.port,
                                        gameSessionId = incomingData.gameSessionId,
                                        playerSessionId = incomingData.playerSessionId,
                                        status = incomingData.status,
                                        isOfflineSoloRun = false
                                    }));

                                    shouldGenerateChatEvent = false;
                                }
                            }

                            if (shouldGenerateChatEvent)
                            {
                                events.Add(EcsEventSystem.EventReceiveChatMessage.Create(chatMessage, ChatSystemFilterType.AlwaysOn));
                            }
                            break;

                        // Placement notifications that arrive under their own type are passed on
                        // as they were deserialized.
                        case "placement":
                            var messageWrapper = JsonSerializerShared.Deserialize<PlacementNotificationIncoming>(json);
                            events.Add(EcsEventSystem.EventPlacementNotification.Create(messageWrapper));
                            Log.Info(LogGroups.Networking, "[MessagingSystem] Sending EventPlacementNotification");
                            break;

                        case "partyhubactive":
                            var hubActiveMessage = JsonSerializerShared.Deserialize<PartyHubActiveIncoming>(json);
                            events.Add(EcsEventSystem.EventPartyHubActiveNotification.Create(hubActiveMessage));
                            break;

                        case "partyinvite":
                            var partyInviteMessage = JsonSerializerShared.Deserialize<PartyInviteIncoming>(json);
                            events.Add(EcsEventSystem.EventPartyInvite.Create(partyInviteMessage));
                            break;

                        // The response is shown as a chat line and also triggers a party refresh
                        // and a friends list request.
                        case "partyinviteresponse":
                            var chatPartyInviteResponseMessage = JsonSerializerShared.Deserialize<ChatMessageIncoming>(json);
                            events.Add(EcsEventSystem.EventReceiveChatMessage.Create(chatPartyInviteResponseMessage, ChatSystemFilterType.AlwaysOn));
                            events.Add(EcsEventSystem.EventPartyRefresh.Create());
                            events.Add(EcsEventSystem.EventRequestFriendsList.Create());
                            break;

                        case "partyleave":
                            var chatPartyLeaveMessage = JsonSerializerShared.Deserialize<ChatMessageIncoming>(json);
                            events.Add(EcsEventSystem.EventReceiveChatMessage.Create(chatPartyLeaveMessage, ChatSystemFilterType.AlwaysOn));
                            events.Add(EcsEventSystem.EventPartyRefresh.Create());
                            break;

                        case "partyruncreate":
                            events.Add(EcsEventSystem.EventPartyRunCreate.Create());
                            break;

						// The run start, end, abandon and join notices are rebuilt as new Local
						// messages that copy only channel and text. Sender fields and timestamp
						// keep the defaults of a fresh ChatMessageIncoming, and the timestamp fix
						// in the "chat" case does not apply to them.
						case "partyrunstart":
                            var partyRunStartMessage = JsonSerializerShared.Deserialize<PartyRunStartIncoming>(json);
                            events.Add(EcsEventSystem.EventReceiveChatMessage.Create(new ChatMessageIncoming
                            {
                                mode = ChatMode.Local.ToString(),
                                channel = partyRunStartMessage.channel,
                                message = partyRunStartMessage.message,
                                locMessage = partyRunStartMessage.locMessage
                            }, ChatSystemFilterType.AlwaysOn));
                            break;

						// EventPartyRunDestroy is listed before the chat line. OnWebSocketMessage
						// adds the events to the event DB in list order.
						case "partyrunend":
                            var partyRunEndMessage = JsonSerializerShared.Deserialize<PartyRunEndIncoming>(json);
                            events.Add(EcsEventSystem.EventPartyRunDestroy.Create());
                            events.Add(EcsEventSystem.EventReceiveChatMessage.Create(new ChatMessageIncoming
                            {
                                mode = ChatMode.Local.ToString(),
                                channel = partyRunEndMessage.channel,
                                message = partyRunEndMessage.message,
                                locMessage = partyRunEndMessage.locMessage
                            }, ChatSystemFilterType.AlwaysOn));
                            break;

                        // On Desktop, an abandon also requests placement into the "hub" world. The
                        // three boolean flags are passed through as given.
                        case "partyrunabandon":
                            var partyRunAbandonMessage = JsonSerializerShared.Deserialize<PartyRunAbandonIncoming>(json);
                            events.Add(EcsEventSystem.EventPartyRunDestroy.Create());
                            // return to hub on desktop
                            if (clientConfigRo.GetServerType() == ServerConfig.ServerType.Desktop)
                            {
                                events.Add(EcsEventSystem.EventRequestGamePlacement.Create(new GameParameters(
                                        new GameParameter(GameParameterKey.World, "hub")
                                   ),
                                   true,
                                   false,
                                   false));
                            }
                            events.Add(EcsEventSystem.EventReceiveChatMessage.Create(new ChatMessageIncoming
                            {
                                mode = ChatMode.Local.ToString(),
                                channel = partyRunAbandonMessage.channel,
                                message = partyRunAbandonMessage.message,
                                locMessage = partyRunAbandonMessage.locMessage
                            }, ChatSystemFilterType.AlwaysOn));
                            break;

						case "partyrundestroy":
                            events.Add(EcsEventSystem.EventPartyRunDestroy.Create());
                            break;

						case "partyjoinrun":
                            var partyJoinRunMessage = JsonSerializerShared.Deserialize<PartyJoinRunIncoming>(json);
                            events.Add(EcsEventSystem.EventReceiveChatMessage.Create(new ChatMessageIncoming()
                            {
                                mode = ChatMode.Local.ToString(),
                                channel = partyJoinRunMessage.channel,
                                message = partyJoinRunMessage.message,
                                locMessage = partyJoinRunMessage.locMessage
                            }, ChatSystemFilterType.AlwaysOn));
                            events.Add(EcsEventSystem.EventPartyRefresh.Create());
                            break;

                        // Raises EventPartyRefreshed, not EventPartyRefresh, and produces no chat
                        // line.
                        case "partychangeworld":
                            events.Add(EcsEventSystem.EventPartyRefreshed.Create());
                            break;

						case "partynotification":
                            var partyNotificationMessage = JsonSerializerShared.Deserialize<PartyNotificationIncoming>(json);

                            // On Desktop, an empty channel falls back to "dm", which
                            // AddToChatLogBuffer files in the Dm buffer. Elsewhere the channel
                            // stays empty and the Party mode files the line in the Party buffer.
                            var channel = partyNotificationMessage.channel;
                            if(clientConfigRo.GetServerType() == ServerConfig.ServerType.Desktop
                                    && string.IsNullOrEmpty(channel))
                            {
                                channel = "dm";
                            }

                            events.Add(EcsEventSystem.EventReceiveChatMessage.Create(new ChatMessageIncoming()
                            {
                                mode = ChatMode.Party.ToString(),
                                channel = channel,
                                message = partyNotificationMessage.message,
                                locMessage = partyNotificationMessage.locMessage
                            }, ChatSystemFilterType.AlwaysOn));

                            // Only the exact action string "partyrefresh" adds a refresh; any
                            // other action is ignored here.
                            if (!string.IsNullOrEmpty(partyNotificationMessage.additionalAction) && partyNotificationMessage.additionalAction == "partyrefresh")
                            {
                                events.Add(EcsEventSystem.EventPartyRefresh.Create());
                            }

                            break;
							
						case "partykick":
                            var partyKickMessage = JsonSerializerShared.Deserialize<PartyKickIncoming>(json);
                            events.Add(EcsEventSystem.EventPartyKick.Create(partyKickMessage.playerId));
                            break;

                        case "loginqueuealert":
                            var loginQueueAlertMessage = JsonSerializerShared.Deserialize<LoginQueueAlertIncoming>(json);
                            events.Add(EcsEventSystem.EventLoginQueueAlert.Create(loginQueueAlertMessage.currentPosition, loginQueueAlertMessage.totalLength));
                            break;

                        // Each matchmaking message names its pool as a string, which is parsed
                        // into MatchmakingPool ignoring case. A pool name that matches no enum
                        // member drops the message with no event and no log.
                        case "matchmakingmatchfound":
                            var mmFoundMessage = JsonSerializerShared.Deserialize<MatchmakingMatchFoundIncoming>(json);
                            if(Enum.TryParse<PartySystem.State.MatchmakingPool>(mmFoundMessage.pool, ignoreCase: true, out var mmPool))
                            {
                                events.Add(EcsEventSystem.EventPartyMatchmakingMatchFound.Create(mmFoundMessage.matchId, mmPool, mmFoundMessage.partyId));
                            }
                            break;

                        case "matchmakingmatchconfirmed":
                            var mmConfirmedMessage = JsonSerializerShared.Deserialize<MatchmakingMatchConfirmedIncoming>(json);
                            if(Enum.TryParse<PartySystem.State.MatchmakingPool>(mmConfirmedMessage.pool, ignoreCase: true, out var mmPoolIncoming))
                            {
                                events.Add(EcsEventSystem.EventPartyMatchmakingMatchConfirmed.Create(mmConfirmedMessage.matchId, mmPoolIncoming, mmConfirmedMessage.partyId));
                            }
                            break;

                        case "matchmakingmatchcanceled":
                            var mmCanceledMessage = JsonSerializerShared.Deserialize<MatchmakingMatchCanceledIncoming>(json);
                            if(Enum.TryParse<PartySystem.State.MatchmakingPool>(mmCanceledMessage.pool, ignoreCase: true, out var mmPoolUnqueued))
                            {
                                events.Add(EcsEventSystem.EventPartyMatchmakingMatchCanceled.Create(mmCanceledMessage.matchId, mmPoolUnqueued));
                            }
                            break;
                    }
                }

                return events;
            }

            /// <summary>
            /// Files a message by channel first: "system" and "npcchat" go to System, and "dm" goes
            /// to Dm. Any other channel is filed by mode, with Local going to Server and Party to
            /// Party. A Gameplay line on a custom channel, or a mode string that fails to parse, is
            /// not stored at all.
            /// </summary>
            public void AddToChatLogBuffer(Ares.Networking.WebSocketMessage.ChatMessageIncoming chatMessage)
            {
                switch (chatMessage.channel)
                {
                    case "system":
                    case "npcchat":
                        chatMessageBuffers[ChatLogBufferType.System].PushBack(chatMessage);
                        break;
                    case "dm":
                        chatMessageBuffers[ChatLogBufferType.Dm].PushBack(chatMessage);
                        break;
                    default:
                        // This TryParse is case-sensitive. It matches mode strings produced by
                        // ChatMode.ToString(), as the senders in this class produce them.
                        if (Enum.TryParse<ChatMode>(chatMessage.mode, out ChatMode mode))
                        {
                            switch (mode)
                            {
                                case ChatMode.Local:
                                    chatMessageBuffers[ChatLogBufferType.Server].PushBack(chatMessage);
                                    break;
                                case ChatMode.Party:
                                    chatMessageBuffers[ChatLogBufferType.Party].PushBack(chatMessage);
                                    break;
                            }
                        }
                        break;
                }
            }

            /// <summary>
            /// Returns the previous value and then sets the flag, so the first call returns false
            /// and every later call returns true.
            /// </summary>
            public bool GetAndMarkChatLogInitiallySeen()
            {
                bool initiallySeen = chatLogInitiallySeen;
                chatLogInitiallySeen = true;
                return initiallySeen;
            }

            /// <summary>
            /// Merges the buffers that are not excluded into a pooled list, sorts by ascending
            /// timestamp and copies the result to an array. The copy is needed because the using
            /// declaration returns the list to the pool when the method exits. List.Sort is not
            /// stable, so messages with equal timestamps may come out in either order.
            /// </summary>
            public Ares.Networking.WebSocketMessage.ChatMessageIncoming[] GetChatLogBuffer(ChatLogBufferType[] excludeTypes = null)
            {
                using var _ = GenericPools.GetList<Ares.Networking.WebSocketMessage.ChatMessageIncoming>(out var bufferArray);
                foreach (var buffer in chatMessageBuffers)
                {
                    if (excludeTypes == null || !excludeTypes.Contains(buffer.Key))
                    {
                        bufferArray.AddRange(buffer.Value.ToArray());
                    }
                }

                bufferArray.Sort((Ares.Networking.WebSocketMessage.ChatMessageIncoming a, Ares.Networking.WebSocketMessage.ChatMessageIncoming b) => a.timestamp.CompareTo(b.timestamp));

                return bufferArray.ToArray();
            }

            /// <summary>
            /// Returns null for an empty buffer; otherwise returns the element at the back, which
            /// is where AddToChatLogBuffer pushes.
            /// </summary>
            public Ares.Networking.WebSocketMessage.ChatMessageIncoming GetMostRecentChatMessage(ChatLogBufferType chatLogBufferType)
            {
                CircularBuffer.CircularBuffer<Ares.Networking.WebSocketMessage.ChatMessageIncoming> Buffer = chatMessageBuffers[chatLogBufferType];
                if (Buffer.IsEmpty)
                {
                    return null;
                }

                return Buffer.Back();
            }

            /// <summary>
            /// Replaces rather than merges: the set is cleared before the new ids are added, and
            /// duplicate ids collapse into one entry.
            /// </summary>
            public void SetBlockedPlayerIds(string[] backendBlockedPlayerIds)
            {
                blockedPlayerIds.Clear();
                foreach (string backendBlockedPlayerId in backendBlockedPlayerIds)
                {
                    blockedPlayerIds.Add(backendBlockedPlayerId);
                }
            }

            /// <summary>
            /// Copies each member's player and character id into a new array of the same length and
            /// order. An empty member list gives an empty recipient array.
            /// </summary>
            private Ares.Networking.WebSocketMessage.PlayerCharacter[] GetPlayerCharactersFromPartyMembers(PartyMember[] members)
            {
                PlayerCharacter[] playerCharacters = new PlayerCharacter[members.Length];
                for (int i = 0; i < members.Length; ++i)
                {
                    playerCharacters[i] = new PlayerCharacter()
                    {
                        playerId = members[i].playerId,
                        characterId = members[i].characterId
                    };
                }

                return playerCharacters;
            }

            /// <summary>
            /// An empty or null target means the message is for any character. Otherwise the ids
            /// are compared ignoring case.
            /// </summary>
            private bool IsMessageForCurrentCharacter(string targetCharacterId, string currentCharacterId)
            {
                return string.IsNullOrEmpty(targetCharacterId) ||
                        currentCharacterId.Equals(targetCharacterId, StringComparison.OrdinalIgnoreCase);
            }
            
            /// <summary>
            /// Censors every argument value in place and recurses into each argument's nested
            /// localized text. A null text or a null argument list ends that branch, so nesting of
            /// any depth is walked.
            /// </summary>
            public void CensorString(MsgLocalizedText locText)
            {
                if (locText != null && locText.textArgs != null)
                {
                    foreach (MsgLocalizedTextArg textArg in locText.textArgs)
                    {
                        textArg.value = ProfanityFilter.CensorString(textArg.value);
                        CensorString(textArg.valueLoc);
                    }
                }
            }

        }

        /// <summary>
        /// Name key that ping handling treats the same as an empty key, so targets carrying it
        /// produce no ping line.
        /// </summary>
        private const string Empty_NameKey = "EmptyString-00000000-00000000000000000000000000000000";
        /// <summary>
        /// Matches opening or closing style, align, i, b, br and smallcaps tags. NPC lines have
        /// these removed before they go to chat.
        /// </summary>
        private static readonly Regex findRichTextTagsRegex           =  new Regex(@"(<\s*style\s*=.*?>)|(</?\s*style\s*>)|(<\s*align\s*=.*?>)|(</?\s*align\s*>)|(<\s*i\s*>)|(</?\s*i\s*>)|(<\s*b\s*>)|(</?\s*b\s*>)|(<\s*br\s*>)|(</?\s*br\s*>)|(<\s*smallcaps\s*>)|(</?\s*smallcaps\s*>)");
        /// <summary>
        /// Kwillspeak spans survive the style stripping through three passes. For
        /// "&lt;style="kwillspeak"&gt;hi&lt;/style&gt; &lt;b&gt;x&lt;/b&gt;", this pattern first
        /// gives "&lt;kwillspeakstyle&gt;hi&lt;/kwillspeakstyle&gt; &lt;b&gt;x&lt;/b&gt;". The rich
        /// text pass then gives "&lt;kwillspeakstyle&gt;hi&lt;/kwillspeakstyle&gt; x", and the next
        /// pattern gives "&lt;font="kwillspeak SDF"&gt;hi&lt;/font&gt; x".
        /// </summary>
        private static readonly Regex findKwillspeakTagsRegex1        =  new Regex("(<\\s*style\\s*=\\s*\"kwillspeak\"\\s*>)(.*?)(</?\\s*style\\s*>)");
        /// <summary>
        /// Matches the intermediate tag. The rich text pattern leaves this tag alone, because none
        /// of its alternatives match a tag starting with "kwillspeak".
        /// </summary>
        private static readonly Regex findKwillspeakTagsRegex2        =  new Regex("(<\\s*kwillspeakstyle>)(.*?)(</?\\s*kwillspeakstyle\\s*>)");
        /// <summary>
        /// $2 keeps the captured inner text in both replacements.
        /// </summary>
        private static readonly string    replaceKwillspeakTags1  =  "<kwillspeakstyle>$2</kwillspeakstyle>";
        private static readonly string    replaceKwillspeakTags2  =  "<font=\"kwillspeak SDF\">$2</font>";

        /// <summary>
        /// Registers each handler with the event system; the handlers run from HandleEvents in
        /// Update.
        /// </summary>
        public override void Initialize(Components comps)
        {
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventSendChatMessage>(comps.events, HandleSendChatMessageEvents);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventReceiveChatMessage>(comps.events, HandleRecieveChatMessageEvents);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventShowNpcDialogueInChat>(comps.events, HandleRecieveNpcDialogueLineEvent);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventShowChatter>(comps.events, HandleRecieveShowChatterEvent);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventReceiveLocalChatMessage>(comps.events, HandleRecieveLocalChatMessageEvents);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventSlashCommand>(comps.events, HandleSlashCommandEvents);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventMessageAck>(comps.events, HandleEventMessageAck);
            // Besides the chat events, world-state change events are subscribed from here down, so
            // gameplay happenings become local chat lines.
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnArtifactAdded>(comps.events, HandleEventOnArtifactAdded);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventInputPingAbilityHotbar>(comps.events, HandlePingAbilityHotbar);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventInputPingInventoryHotbar>(comps.events, HandleEventInputPingInventoryHotbar);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnFriendshipLevelIncreased>(comps.events, HandleEventOnFriendshipLevelIncreased);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnUnitDied>(comps.events, HandleEventOnUnitDied);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnUnitDamaged>(comps.events, HandleEventOnUnitDamaged);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnUnitHealed>(comps.events, HandleEventOnUnitHealed);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnUnitResourceModified>(comps.events, HandleEventOnUnitResourceModified);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnUnitStatusEffectStacksAdded>(comps.events, HandleEventOnUnitStatusEffectStacksAdded);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnUnitStatusEffectStacksRemoved>(comps.events, HandleEventOnUnitStatusEffectStacksRemoved);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnPickupActivated>(comps.events, HandleEventOnPickupActivated);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnTotemAuraAdded>(comps.events, HandleEventOnTotemAuraAdded);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnTotemAuraRemoved>(comps.events, HandleEventOnTotemAuraRemoved);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnUnitEnterTotemAuraRange>(comps.events, HandleEventOnUnitEnterTotemAuraRange);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnUnitExitTotemAuraRange>(comps.events, HandleEventOnUnitExitTotemAuraRange);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnAbilityDrafted>(comps.events, HandleEventOnAbilityDrafted);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnAbilityAscended>(comps.events, HandleEventOnAbilityAscended);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnAbilityUpgraded>(comps.events, HandleEventOnAbilityUpgraded);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnItemDrafted>(comps.events, HandleEventOnItemDrafted);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnPickUpLootCompleted>(comps.events, HandleEventOnPickUpLootCompleted);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnLootDropped>(comps.events, HandleEventOnLootDropped);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnDailyRunScoreUpdated>(comps.events, HandleEventOnDailyRunScoreUpdated);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventInputPingTargetEntity>(comps.events, HandlePingTargetEntity);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventReportPlayer>(comps.events, HandleEventReportPlayer);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventBlockPlayer>(comps.events, HandleEventBlockPlayer);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventUnblockPlayer>(comps.events, HandleEventUnblockPlayer);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnLeveledUp>(comps.events, HandleEventOnLeveledUp);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnUnitConsumedEquipment>(comps.events, HandleEventOnUnitConsumedEquipment);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventOnQuestFailed>(comps.events, HandleEventOnQuestFailed);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventGrantSeasonReward>(comps.events, HandleEventGrantSeasonReward);
            comps.messaging.EventHandlers.Subscribe<EcsEventSystem.EventGrantRefund>(comps.events, HandleEventGrantRefund);
        }

        public override void Deinitialize( Components comps )
        {
            comps.messaging.EventHandlers.UnsubscribeAll( comps.events );
        }

        /// <summary>
        /// Holds the game state transition until either the socket is available or auth token
        /// retrieval has failed; either condition releases the wait.
        /// </summary>
        public override void OnEnterState_InitTransitionOut( Components comps, bool transitionInFailed )
        {
            comps.gameFsm.prolongingGameStateTransition.AddWait(
                new WaitForPredicate(
                    "IsWebsocketAvailable",
                    (LoadingWaitList.Components a) => a.appState.GetMessagingRo().IsWebSocketAvailable() || a.appState.GetNetworkRo().AuthTokenRetrievalFailed
                )
            );
        }

        /// <summary>
        /// Unsubscribes first, so no handler reacts during shutdown. When a socket exists and the
        /// party is not solo, SendPartyChangeWorld reaches the members before the close starts.
        /// </summary>
        public override void OnEnterState_ShutDownTransitionIn( Components comps )
        {
            comps.messaging.EventHandlers.UnsubscribeAll( comps.events );

            if ( comps.messaging.WebSocket != null )
            {
                //disconnect party when logging out
                if ( comps.party.IsInParty() && !comps.party.IsInSoloParty() )
                {
                    comps.messaging.SendPartyChangeWorld(comps.party.PartyId, comps.party.Members);
                }

                // The close starts at once. Registering its task as a wait makes the transition
                // last until the close finishes.
                Task wsTask = DisconnectWebSocket(comps.messaging.WebSocket);
                comps.gameFsm.prolongingGameStateTransition.AddWait(new WaitForTaskDone(wsTask));
            }
        }

        /// <summary>
        /// Runs in a fixed order: connection upkeep, channel restore, socket dispatch, event
        /// handlers, then deferred callbacks. Socket messages dispatched this frame become deferred
        /// callbacks, so they are parsed in the last step, after this frame's handlers have already
        /// run.
        /// </summary>
        public override void Update(Components comps, GameState gameState)
        {
            // Connection upkeep and channel restore are skipped during shut-down, but dispatch,
            // handlers and deferred callbacks still run.
            if (gameState.GetMainState() != LansaLix.GameState.ShutDown)
            {
                // Nothing connects until auth token retrieval is complete. On non-Desktop server
                // types, ConnectWebSocket puts that token in the Authorization header.
                if (comps.network.AuthTokenRetrievalComplete && comps.messaging.ShouldConnectWebSocket())
                {
                    // A forced reconnect only closes the old socket here. The reconnect happens in
                    // the else branch on a later frame, once the socket reports neither available
                    // nor connecting.
                    if (comps.messaging.ForceWebSocketReconnect)
                    {
                        Log.Info(LogGroups.Networking, "WebSocket force reconnect detected");
                        // Cleared before closing, so the next frame does not repeat the forced
                        // close.
                        comps.messaging.ForceWebSocketReconnect = false;
                        if (comps.messaging.WebSocket != null)
                        {
                            DisconnectWebSocket(comps.messaging.WebSocket);
                        }
                    }
                    else
                    {
                        // Order matters: the live channel map is copied into the restore map
                        // before it is cleared, and only then is a new socket created.
                        comps.messaging.SetChatChannelsToRestore(comps.messaging.GetCurrentChatChannels());
                        comps.messaging.ClearCurrentChatChannels();
                        ConnectWebSocket(comps);
                    }
                }

                // Rejoins each saved channel once the new socket is available. JoinChatChannel
                // writes the current map, not the restore map being enumerated, and the restore
                // map is cleared only after the loop.
                if (comps.messaging.IsWebSocketAvailable() && comps.messaging.HasChatChannelsToRestore())
                {
                    foreach (var channel in comps.messaging.GetChatChannelsToRestore())
                    {
                        var key = channel.Key;
                        var channelName = channel.Value;
                        Log.Info(LogGroups.Networking, "WebSocket rejoining channel: " + channelName);
                        comps.messaging.JoinChatChannel(channelName, key);
                    }
                    
                    comps.messaging.ClearChannelsToRestore();
                }
            }
            

            if(comps.messaging.WebSocket != null)
            {
                // Lets the socket deliver its queued callbacks. OnOpen and OnMessage only queue
                // deferred callbacks, which run at the end of this Update.
                comps.messaging.WebSocket.DispatchMessageQueue();
            }

            comps.messaging.EventHandlers.HandleEvents(comps.events, comps);
            // Runs last, so work queued by the handlers above and by socket callbacks during
            // dispatch executes within this same Update.
            comps.messaging.DeferredCallbacks.InvokeAll(comps);
        }

        /// <summary>
        /// Local chat goes to the current server instance id and Party chat to the party id; any
        /// other mode gets an empty channel. Null, empty or whitespace channels return false, so an
        /// unset id makes the caller log an error instead of sending.
        /// </summary>
        bool TryGetChannelFromChatMode(ChatMode chatMode, Components comps, out string channel)
        {
            channel = chatMode switch
            {
                ChatMode.Local => comps.network.CurrentServerInstanceId,
                ChatMode.Party => comps.party.PartyId,
                _              => string.Empty
            };

            return !string.IsNullOrWhiteSpace(channel);
        }

        /// <summary>
        /// Slash commands are handled locally and are not sent to a channel. Their echo, the
        /// command event and the unsupported notice are all queued as deferred callbacks. Plain
        /// text goes to the channel for its mode, with the current character's display name and the
        /// player id as sender, or is logged as an error when TryGetChannelFromChatMode finds no
        /// channel.
        /// </summary>
        void HandleSendChatMessageEvents(EcsEventSystem.EventSendChatMessage ev, bool wasQueued, Components comps)
        {
            var deferredCallbacks = comps.messaging.DeferredCallbacks;
            ChatMode mode         = ev.Mode;
            string   text         = ev.Text;
            // TryGetSlashCommand returns true for any text starting with "/", so such text never
            // takes the channel branch below.
            if (TryGetSlashCommand(text, comps.localizationRo, out var slashCommandEvent))
            {
                //Handle echo tied to slash command clasess or default to echo
                bool shouldEcho = slashCommandEvent?.ShouldEcho() ?? true;
                // A null command event still echoes, because the null-conditional expression falls
                // back to true.
                if (shouldEcho) 
                    deferredCallbacks.AddCallback((Components comps) => { comps.messaging.SendLocalGeneralMessage(text, chatSystemFilterType: ChatSystemFilterType.AlwaysOn); });

                // A valid command is queued as an EventSlashCommand, which
                // HandleSlashCommandEvents picks up. A world command is also buffered when
                // TryGetWorldCommandFromSlashCommand yields one.
                if (slashCommandEvent != null && slashCommandEvent.IsValid())
                    deferredCallbacks.AddCallback((Components comps) =>
                    {
                        EcsEventSystem.EventSystemState events = comps.events;
                        events.GetEventDB().AddEvent(slashCommandEvent);
                        if(TryGetWorldCommandFromSlashCommand(slashCommandEvent, comps, out var worldCommand))
                            comps.worldClient.BufferWorldCommand(worldCommand);
                    });
                else
                {
                    // An invalid or unparsed command is returned to its pool before the
                    // CommandNotSupported line is queued.
                    slashCommandEvent?.ReleaseToPool();
                    deferredCallbacks.AddCallback((Components comps) => { comps.messaging.SendLocalGeneralMessage(MsgLocalizedText.Create(MsgLocKey.CommandNotSupported), chatSystemFilterType: ChatSystemFilterType.AlwaysOn); });
                }
            }
            else if(TryGetChannelFromChatMode(mode, comps, out string channel))
                comps.messaging.SendChannelMessage(mode, channel, comps.playerAccount.CurrentCharacterDisplayName, comps.playerAccount.PlayerId, text, null);
            else
                Log.Error(LogGroups.Messaging, $"Failed to send message. Incoming chat mode: {mode}");
        }

        static bool TryGetWorldCommandFromSlashCommand(EcsEventSystem.EventSlashCommand ev, Components comps, out WorldCommand worldCommand)
        {
            bool validCommand = false;
            worldCommand = null;
            switch (ev.Command)
            {
                default: break;
            }

            return validCommand;
        }

        /// <summary>
        /// Every received chat message is buffered first. Only Local and Party lines whose sender
        /// has a unit in the combat DB also raise a chatter bubble above that unit. The bubble uses
        /// the localized text when present, censored and wrapped in the Chatter format, with timing
        /// from the global client-only properties.
        /// </summary>
        void HandleRecieveChatMessageEvents(EcsEventSystem.EventReceiveChatMessage ev, bool wasQueued, Components comps)
        {
            ChatMessageIncoming message = ev.GetMessage();
            comps.messaging.AddToChatLogBuffer(message);
            
            ChatMode mode = message.GetChatMode();
            if (!(mode == ChatMode.Local || mode == ChatMode.Party))
            {
                return;
            }
            
            string playerId = message.fromPlayerId;
            Ares.EntityHandle entityHandle = comps.unitCombatDbRo.GetEntityHandleByPlayerId(playerId);
            if (entityHandle.IsValid && comps.unitCombatDbRo.GetHasEntity( entityHandle ))
            {
                // Censoring applies only to the bubble text; the buffered message keeps its
                // original text.
                string messageText  =  message.locMessage != null ? comps.localizationRo.Localize( message.locMessage ) : message.message;
                messageText         =  comps.messaging.ProfanityFilter.CensorString(messageText);
                
                // Per-character and minimum display times for the bubble come from the global
                // client-only properties data.
                Ares.SharedSOs.ClientOnlyPropertiesData clientOnlyPropertiesData = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData();
                
                messageText = comps.localizationRo.Localize(MsgLocKey.Chatter.GetKey(), (MsgLocArg.Msg.GetArgName(), messageText));
                comps.events.AddEvent(
                    EcsEventSystem.EventShowChatter.Create(
                        entityHandle,
                        ChatterDisplayType.Npc,
                        messageText,
                        clientOnlyPropertiesData.SecondsPerChatterChar,
                        clientOnlyPropertiesData.MinSecondsChatter
                )
                );
            }
        }

        /// <summary>
        /// Turns an NPC dialogue line into a chat line: kwillspeak spans are protected, other rich
        /// text tags are stripped, and the spans are rewritten as font tags. The NPC's localized
        /// display name is used as the sender.
        /// </summary>
        void HandleRecieveNpcDialogueLineEvent(EcsEventSystem.EventShowNpcDialogueInChat ev, bool wasQueued, Components comps)
        {
            string plainText  = findKwillspeakTagsRegex1.Replace(ev.DialogueLine, replaceKwillspeakTags1);
            string cleanText  = findRichTextTagsRegex.Replace(plainText, "");
            string finalText  = findKwillspeakTagsRegex2.Replace(cleanText, replaceKwillspeakTags2);
            string senderName = comps.localizationRo.Localize( ev.NpcDialogueData.DisplayName );
            comps.messaging.SendLocalNpcChatMessage( finalText, senderName );
        }

        /// <summary>
        /// Echoes NPC chatter into chat only for entities in the interactable DB whose data asset
        /// loads. Player chatter raised by the two receive handlers also uses the Npc display type,
        /// so it reaches this handler too, and it is echoed only if its entity is also an
        /// interactable.
        /// </summary>
        void HandleRecieveShowChatterEvent(EcsEventSystem.EventShowChatter ev, bool wasQueued, Components comps)
        {
            if(ev.ChatterDisplayType != ChatterDisplayType.Npc)
                return;
            
            if(!comps.interactableDbRo.GetHasEntity(ev.ChatterEntHandle))
                return;
            
            string interactableDataGuid = comps.interactableDbRo.GetInteractableDataGuid(ev.ChatterEntHandle);
            // Applies the same three-pass tag cleanup as dialogue lines. The sender name comes
            // from the interactable data's name key.
            if (interactableDataGuid != null && comps.assetLibrary.TryGetData<Ares.SharedSOs.InteractableData>(interactableDataGuid, out var interactableData))
            {
                string plainText   = findKwillspeakTagsRegex1.Replace(ev.ChatterLine, replaceKwillspeakTags1);
                string cleanText   = findRichTextTagsRegex.Replace(plainText, "");
                string messageText = findKwillspeakTagsRegex2.Replace(cleanText, replaceKwillspeakTags2);

                string senderName = comps.localizationRo.Localize( interactableData.NameKey );
                comps.messaging.SendLocalNpcChatMessage( messageText, senderName );
            }
        }

        /// <summary>
        /// Mirrors the remote handler for locally produced lines, with two extra gates. DraftPicks
        /// and NpcChat lines stop after buffering, and a bubble is raised only over the local
        /// player's own unit. For example, a Party echo from SendChannelMessage carries the
        /// player's own id and gets a bubble if that id resolves to the local unit, while a
        /// Gameplay line stops at the mode check.
        /// </summary>
        void HandleRecieveLocalChatMessageEvents(EcsEventSystem.EventReceiveLocalChatMessage ev, bool wasQueued, Components comps)
        {
            ChatMessageIncoming message = ev.GetMessage();
            comps.messaging.AddToChatLogBuffer(message);

            ChatMode mode = message.GetChatMode();
            if (!(mode == ChatMode.Local || mode == ChatMode.Party))
            {
                return;
            }

            ChatSystemFilterType chatSystemFilterType = ev.GetChatSystemFilterType();
            // The filter is checked after buffering, so filtered lines still appear in the chat
            // log.
            if(chatSystemFilterType == ChatSystemFilterType.DraftPicks ||
                chatSystemFilterType == ChatSystemFilterType.NpcChat)
                return; // filters out things we don't want in our feed chat

            string playerId = message.fromPlayerId;
            Ares.EntityHandle entityHandle = comps.unitCombatDbRo.GetEntityHandleByPlayerId(playerId);
            if (entityHandle.IsValid && comps.unitCombatDbRo.GetHasEntity(entityHandle))
            {
                // A line from any unit other than the local player's gets no bubble here.
                if (entityHandle != comps.network.LocalEntityHandle)
                    return;
                
                string messageText = message.locMessage != null ? comps.localizationRo.Localize(message.locMessage) : message.message;
                messageText = comps.messaging.ProfanityFilter.CensorString(messageText);
                
                Ares.SharedSOs.ClientOnlyPropertiesData clientOnlyPropertiesData = comps.assetLibrary.GetOrLoadGlobalGameData().GetClientOnlyPropertiesData();
                
                messageText = comps.localizationRo.Localize(MsgLocKey.Chatter.GetKey(), (MsgLocArg.Msg.GetArgName(), messageText));
                comps.events.AddEvent(
                    EcsEventSystem.EventShowChatter.Create(
                        entityHandle,
                        ChatterDisplayType.Npc,
                        messageText,
                        clientOnlyPropertiesData.SecondsPerChatterChar,
                        clientOnlyPropertiesData.MinSecondsChatter
                )
                );
            }
        }

        /// <summary>
        /// Reports a death unless the change is flagged as combat gunk. Outside active combat, only
        /// friendly deaths are reported. The dead unit's team chooses the filter, and the unit also
        /// supplies the name.
        /// </summary>
        void HandleEventOnUnitDied(EcsEventSystem.EventOnUnitDied ev, bool wasQueued, Components comps)
        {
            Ares.WorldStateChangeUnitDeath worldStateChange = ev.WorldStateChange;
            Ares.EntityHandle              entityHandle     = worldStateChange.UnitEntityHandle;
            if (!comps.unitCombatDbRo.GetHasEntity( entityHandle ) || ev.WorldStateChange.IsCombatGunk)
                return;

            if (!(worldStateChange.IsInActiveCombat || worldStateChange.Team == Ares.Team.Friendly))
                return;
            
            GetAttributesFromCombatInteraction(entityHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey entityNameTextOrKey);
            
            MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.UnitDied, MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey));
            comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
        }

        /// <summary>
        /// Both units must be in the combat DB. Outside active combat, only damage to friendly
        /// units is reported. The damage type key may be empty, which sets HasDamageType to false.
        /// </summary>
        void HandleEventOnUnitDamaged(EcsEventSystem.EventOnUnitDamaged ev, bool wasQueued, Components comps)
        {
            Ares.WorldStateChangeDamageUnit worldStateChange = ev.WorldStateChange;
            Ares.EntityHandle               sourceHandle     = worldStateChange.SourceEntityHandle;
            Ares.EntityHandle               targetHandle     = worldStateChange.UnitEntityHandle;
            if (!comps.unitCombatDbRo.GetHasEntity( sourceHandle ) || !comps.unitCombatDbRo.GetHasEntity( targetHandle ))
                return;

            if (!(worldStateChange.IsInActiveCombat || worldStateChange.UnitTeam == Ares.Team.Friendly))
                return;
            
            GetAttributesFromCombatInteraction(sourceHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey sourceEntityNameTextOrKey);
            // Only the target's name is kept. Discarding the target's filter means the source unit
            // alone decides where the line is filtered.
            GetAttributesFromCombatInteraction(targetHandle, comps, out var _, out LocTextOrKey targetEntityNameTextOrKey);

            string damageTypeNameKey = GetDamageTypeNameKey(ev.WorldStateChange, comps);
            
            // The source data is chosen in priority order: lootable, then status effect, then
            // ability. With none of them, a warning is logged and the line is sent with HasAbility
            // false and an empty ability name.
            if (worldStateChange.LootableData != null) msgStatusDamage(worldStateChange.LootableData.NameKey);
            else if (worldStateChange.StatusEffectData != null) msgStatusDamage(worldStateChange.StatusEffectData.NameKey);
            else if (worldStateChange.AbilityData != null) msgAbilityDamage(worldStateChange.AbilityData.NameKey);
            else
            {
                Log.Warning(LogGroups.Gameplay, "Damage triggered on client, but no related status effect or ability was specified");
                MsgLocalizedText msgUnknown = MsgLocalizedText.Create(MsgLocKey.DealsDamageWithTo,
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, sourceEntityNameTextOrKey),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, worldStateChange.DamageAmount),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.HasDamageType, !string.IsNullOrEmpty(damageTypeNameKey)),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.DamageType, MsgLocalizedText.Create(damageTypeNameKey)),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.IsCritical, worldStateChange.IsCriticalHit),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.HasAbility, false),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, string.Empty),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.OtherUnitName, targetEntityNameTextOrKey));
                comps.messaging.SendLocalGameplayMessage(msgUnknown, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
            }

            // Lootable and status effect damage both use this helper. It puts the lootable or
            // status effect name in the AbilityName slot and sets HasAbility to true.
            void msgStatusDamage(string nameKey)
            {
                MsgLocalizedText msg = MsgLocalizedText.Create(MsgLocKey.DealsDamageWithTo,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, sourceEntityNameTextOrKey),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, worldStateChange.DamageAmount),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.HasDamageType, !string.IsNullOrEmpty(damageTypeNameKey)),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.DamageType, MsgLocalizedText.Create(damageTypeNameKey)),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.IsCritical, worldStateChange.IsCriticalHit),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.HasAbility, true),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(nameKey)),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.OtherUnitName, targetEntityNameTextOrKey));
                comps.messaging.SendLocalGameplayMessage(msg, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
            }

            // For ability damage, HasAbility is true only when the ability's name key localizes to
            // a non-empty string.
            void msgAbilityDamage(string nameKey)
            {
                MsgLocalizedText msg = MsgLocalizedText.Create(MsgLocKey.DealsDamageWithTo,
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, sourceEntityNameTextOrKey),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, worldStateChange.DamageAmount),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.HasDamageType, !string.IsNullOrEmpty(damageTypeNameKey)),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.DamageType, MsgLocalizedText.Create(damageTypeNameKey)),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.IsCritical, worldStateChange.IsCriticalHit),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.HasAbility, !string.IsNullOrEmpty(comps.localizationRo.Localize(worldStateChange.AbilityData.NameKey))),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(nameKey)),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.OtherUnitName, targetEntityNameTextOrKey));
                comps.messaging.SendLocalGameplayMessage(msg, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
            }
        }

        /// <summary>
        /// Heals whose PredictionFlowType is not IsRealAny are ignored, as are units missing from
        /// the combat DB and, outside active combat, units that are not friendly. The first
        /// non-null of lootable, status effect, ability and interactable data names the source. In
        /// every branch, HasAbility depends only on the ability data localizing to a non-empty
        /// name.
        /// </summary>
        void HandleEventOnUnitHealed(EcsEventSystem.EventOnUnitHealed ev, bool wasQueued, Components comps)
        {
            Ares.WorldStateChangeHealUnit worldStateChange = ev.WorldStateChange;
            Ares.EntityHandle             unitHandle       = worldStateChange.UnitEntityHandle;
            if (!ev.PredictionFlowType.IsRealAny())
                return;
            
            if (!comps.unitCombatDbRo.GetHasEntity( unitHandle ))
                return;

            if (!(worldStateChange.IsInActiveCombat || worldStateChange.UnitTeam == Ares.Team.Friendly))
                return;
            
            GetAttributesFromCombatInteraction(unitHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey entityNameTextOrKey);

            if (worldStateChange.LootableData != null)
            {
                MsgLocalizedText msgLoot = MsgLocalizedText.Create(MsgLocKey.HealsForWith,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, worldStateChange.HealAmount),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.HasAbility, (worldStateChange.AbilityData != null) && !string.IsNullOrEmpty(comps.localizationRo.Localize(worldStateChange.AbilityData.NameKey))),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(worldStateChange.LootableData.NameKey)));

                comps.messaging.SendLocalGameplayMessage(msgLoot, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
                return;
            }

            if (worldStateChange.StatusEffectData != null)
            {
                MsgLocalizedText msgStatus = MsgLocalizedText.Create(MsgLocKey.HealsForWith,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, worldStateChange.HealAmount),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.HasAbility, (worldStateChange.AbilityData != null) && !string.IsNullOrEmpty(comps.localizationRo.Localize(worldStateChange.AbilityData.NameKey))),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(worldStateChange.StatusEffectData.NameKey)));

                comps.messaging.SendLocalGameplayMessage(msgStatus, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
                return;
            }
            
            if (worldStateChange.AbilityData != null)
            {
                MsgLocalizedText msgAbility = MsgLocalizedText.Create(MsgLocKey.HealsForWith,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, worldStateChange.HealAmount),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.HasAbility, (worldStateChange.AbilityData != null) && !string.IsNullOrEmpty(comps.localizationRo.Localize(worldStateChange.AbilityData.NameKey))),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(worldStateChange.AbilityData.NameKey)));

                comps.messaging.SendLocalGameplayMessage(msgAbility, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
                return;
            }
            
            if (worldStateChange.InteractableData != null)
            {
                MsgLocalizedText msgAbility = MsgLocalizedText.Create(MsgLocKey.HealsForWith,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, worldStateChange.HealAmount),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.HasAbility, (worldStateChange.AbilityData != null) && !string.IsNullOrEmpty(comps.localizationRo.Localize(worldStateChange.AbilityData.NameKey))),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(worldStateChange.InteractableData.NameKey)));
                
                comps.messaging.SendLocalGameplayMessage(msgAbility, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
                return;
            }

            // With no source data, heals in the Initialization, Respawn, StartOfCombatTurn and
            // StatusEffectAdded contexts are dropped silently. Any other context logs a warning
            // and sends a plain HealsFor line.
            if(worldStateChange.GameplayContext != GameplayChangeContext.Initialization && 
                worldStateChange.GameplayContext != GameplayChangeContext.Respawn &&
                worldStateChange.GameplayContext != GameplayChangeContext.StartOfCombatTurn &&
                worldStateChange.GameplayContext != GameplayChangeContext.StatusEffectAdded)
            {
                Log.Warning(LogGroups.Gameplay, "Heal triggered on client, but no related lootable, status effect, or ability was specified");
                MsgLocalizedText msgUnknown = MsgLocalizedText.Create(MsgLocKey.HealsFor,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, worldStateChange.HealAmount));

                comps.messaging.SendLocalGameplayMessage(msgUnknown, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
            }
        }

        /// <summary>
        /// Reports only mana gains of units that are friendly in the combat DB. The amount is the
        /// difference, so a change from 3 to 7 reports 4. An equal or lower new value returns
        /// early.
        /// </summary>
        void HandleEventOnUnitResourceModified(EcsEventSystem.EventOnUnitResourceModified ev, bool wasQueued, Components comps)
        {
            Ares.WorldStateChangeModifyResource worldStateChange = ev.WorldStateChange;
            Ares.EntityHandle                   entityHandle     = worldStateChange.UnitEntityHandle;
            // The team is read from the combat DB when the event is handled, not taken from the
            // change.
            if (!comps.unitCombatDbRo.GetHasEntity( entityHandle ) || comps.unitCombatDbRo.GetTeam( entityHandle ) != Ares.Team.Friendly)
                return;

            if (worldStateChange.ResourceType != Ares.ResourceType.ManaPoints)
                return;

            if (worldStateChange.NewValue <= worldStateChange.PreviousValue)
                return;
            
            GetAttributesFromCombatInteraction(entityHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey entityNameTextOrKey);
            
            MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.GainsWill,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, (worldStateChange.NewValue - worldStateChange.PreviousValue))
                );
            comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
        }

        /// <summary>
        /// Skips effects with no UI location, effects marked HideNotification, targets missing from
        /// the combat DB and, outside active combat, targets that are not friendly. HasAmount is
        /// set only for more than one stack, so adding 1 stack gives HasAmount false and adding 3
        /// gives true with Amount 3.
        /// </summary>
        void HandleEventOnUnitStatusEffectStacksAdded(EcsEventSystem.EventOnUnitStatusEffectStacksAdded ev, bool wasQueued, Components comps)
        {
            Ares.WorldStateChangeUnitAddStatusEffectStacks worldStateChange = ev.WorldStateChange;
            Ares.EntityHandle                              targetHandle     = worldStateChange.TargetUnitEntityHandle;
            
            if (worldStateChange.StatusEffectData.GetVisualizeInUILocation() == Ares.VisualizeInUILocation.None)
                return;
            
            if (!worldStateChange.StatusEffectData.HideNotification && comps.unitCombatDbRo.GetHasEntity(targetHandle))
            {
                if (!(worldStateChange.IsInActiveCombat || worldStateChange.TargetUnitTeam == Ares.Team.Friendly))
                    return;
                
                GetAttributesFromStatusInteraction(targetHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey entityNameTextOrKey);
                
                
                MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.GainsStatusEffect,
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.StatusEffectName, MsgLocalizedText.Create(worldStateChange.StatusEffectData.NameKey)),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.HasAmount, worldStateChange.StacksAdded > 1),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, worldStateChange.StacksAdded)
                    );
                comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
            }
        }

        /// <summary>
        /// Uses the same gates and amount rule as stack addition, with LosesStatusEffect and the
        /// removed count.
        /// </summary>
        void HandleEventOnUnitStatusEffectStacksRemoved(EcsEventSystem.EventOnUnitStatusEffectStacksRemoved ev, bool wasQueued, Components comps)
        {
            Ares.WorldStateChangeUnitRemoveStatusEffectStacks worldStateChange = ev.WorldStateChange;
            Ares.EntityHandle                                 targetHandle     = worldStateChange.TargetUnitEntityHandle;
            
            if (worldStateChange.StatusEffectData.GetVisualizeInUILocation() == Ares.VisualizeInUILocation.None)
                return;
            
            if (!worldStateChange.StatusEffectData.HideNotification && comps.unitCombatDbRo.GetHasEntity(targetHandle))
            {
                if (!(worldStateChange.IsInActiveCombat || worldStateChange.TargetUnitTeam == Ares.Team.Friendly))
                    return;

                GetAttributesFromStatusInteraction(targetHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey entityNameTextOrKey);

                
                MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.LosesStatusEffect,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.StatusEffectName, MsgLocalizedText.Create(worldStateChange.StatusEffectData.NameKey)),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.HasAmount, worldStateChange.StacksRemoved > 1),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, worldStateChange.StacksRemoved)
                );
                comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
            }
        }

        /// <summary>
        /// Pickups use the Status filters, so the line is filed as StatusSelf, StatusParty or
        /// StatusEnemy according to the activating unit's team.
        /// </summary>
        void HandleEventOnPickupActivated(EcsEventSystem.EventOnPickupActivated ev, bool wasQueued, Components comps)
        {
            Ares.WorldStateChangePickupActivated worldStateChange = ev.WorldStateChange;
            Ares.EntityHandle                    entityHandle     = worldStateChange.PlayerUnitHandle;
            if (!comps.unitCombatDbRo.GetHasEntity( entityHandle ))
                return;
            
            GetAttributesFromStatusInteraction(entityHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey entityNameTextOrKey);

            
            
            MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.ActivatedPickup,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.PickupName, MsgLocalizedText.Create(worldStateChange.PickupData.NameKey))
            );
            comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
        }

        /// <summary>
        /// The line names the unit that created the totem. A totem missing from the totem DB, or
        /// one without a recorded creator, produces nothing.
        /// </summary>
        void HandleEventOnTotemAuraAdded(EcsEventSystem.EventOnTotemAuraAdded ev, bool wasQueued, Components comps)
        {
            Ares.WorldStateChangeTotemAuraAdded worldStateChange = ev.WorldStateChange;
            Ares.EntityHandle                   totemHandle      = worldStateChange.TotemHandle;
            if (!comps.totemDbRo.GetHasEntity( totemHandle ) || !comps.totemDbRo.TryGetCreatorUnitHandle( totemHandle, out Ares.EntityHandle creatorHandle ))
                return;
            
            GetAttributesFromStatusInteraction(creatorHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey entityNameTextOrKey);

            
            MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.GainsTotem,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.TotemName, MsgLocalizedText.Create(worldStateChange.TotemAuraData.NameKey))
            );
            comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
        }

        /// <summary>
        /// Mirror of the added case, sending LosesTotem instead.
        /// </summary>
        void HandleEventOnTotemAuraRemoved(EcsEventSystem.EventOnTotemAuraRemoved ev, bool wasQueued, Components comps)
        {
            Ares.WorldStateChangeTotemAuraRemoved worldStateChange = ev.WorldStateChange;
            Ares.EntityHandle                     totemHandle      = worldStateChange.TotemHandle;
            if (!comps.totemDbRo.GetHasEntity( totemHandle ) || !comps.totemDbRo.TryGetCreatorUnitHandle( totemHandle, out Ares.EntityHandle creatorHandle ))
                return;
            
            GetAttributesFromStatusInteraction(creatorHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey entityNameTextOrKey);

            
            MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.LosesTotem,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.TotemName, MsgLocalizedText.Create(worldStateChange.TotemAuraData.NameKey))
            );
            comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
        }

        /// <summary>
        /// Reports only the local unit's own entry into range, and only while the totem is still in
        /// the totem DB. The filter and name come from the local unit.
        /// </summary>
        static void HandleEventOnUnitEnterTotemAuraRange(EcsEventSystem.EventOnUnitEnterTotemAuraRange ev, bool wasQueued, Components comps)
        {
            Ares.EntityHandle          totemHandle       = ev.TotemHandle;
            Ares.EntityHandle          unitHandle        = ev.UnitHandle;
            Ares.SharedSOs.TotemAuraData totemAuraData     = ev.TotemAura;
            Ares.EntityHandle          localEntityHandle = comps.network.LocalEntityHandle;
            if (!comps.totemDbRo.GetHasEntity( totemHandle ) || localEntityHandle != unitHandle)
                return;
            
            GetAttributesFromStatusInteraction(localEntityHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey entityNameTextOrKey);

            
            MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.GainsAura,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.TotemName, MsgLocalizedText.Create(totemAuraData.NameKey))
            );
            comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
        }

        /// <summary>
        /// Exit counterpart of the enter handler, sending LosesAura under the same conditions.
        /// </summary>
        static void HandleEventOnUnitExitTotemAuraRange(EcsEventSystem.EventOnUnitExitTotemAuraRange ev, bool wasQueued, Components comps)
        {
            Ares.EntityHandle          totemHandle       = ev.TotemHandle;
            Ares.EntityHandle          unitHandle        = ev.UnitHandle;
            Ares.SharedSOs.TotemAuraData totemAuraData     = ev.TotemAura;
            Ares.EntityHandle          localEntityHandle = comps.network.LocalEntityHandle;
            if (!comps.totemDbRo.GetHasEntity( totemHandle ) || localEntityHandle != unitHandle)
                return;
            
            GetAttributesFromStatusInteraction(localEntityHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey entityNameTextOrKey);

            
            MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.LosesAura,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, entityNameTextOrKey),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.TotemName, MsgLocalizedText.Create(totemAuraData.NameKey))
            );
            comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
        }

        /// <summary>
        /// The filter starts as CombatSelf. A friendly unit other than the local in-world unit
        /// becomes CombatParty and an enemy becomes CombatEnemy, while Team.None logs a warning and
        /// keeps CombatSelf. The name is the unit's display name; when that is empty, it falls back
        /// to the unit data's name key if the data can be found.
        /// </summary>
        static void GetAttributesFromCombatInteraction(Ares.EntityHandle entityHandle, Components comps, out ChatSystemFilterType filter, out LocTextOrKey entityNameTextOrKey)
        {
            Ares.Team team       =  comps.unitCombatDbRo.GetTeam(entityHandle);
            filter               =  ChatSystemFilterType.CombatSelf;
            if (team == Ares.Team.Friendly)
            {
                if (entityHandle != comps.network.LocalEntityHandleInWorld)
                    filter = ChatSystemFilterType.CombatParty;
            }
            else if (team == Ares.Team.Enemy)
                filter   =  ChatSystemFilterType.CombatEnemy;
            else if (team == Ares.Team.None)
                Log.Warning(LogGroups.Messaging, $"Could not determine valid {nameof(ChatSystemFilterType)} from entity handle {entityHandle}");

            entityNameTextOrKey = LocTextOrKey.CreateText(comps.unitCombatDbRo.GetDisplayName(entityHandle));
            if (entityNameTextOrKey.IsEmpty() && comps.scriptableObjectDbRo.TryGetGuid(entityHandle, out var unitDataGuid) && comps.assetLibrary.TryGetData<Ares.SharedSOs.UnitData>(unitDataGuid, out var unitData))
                entityNameTextOrKey = LocTextOrKey.CreateKey(unitData.NameKey);
        }

        /// <summary>
        /// Returns the damage tag name key of the change's action. It returns an empty string when
        /// there is no action data or no damage tag is found.
        /// </summary>
        static string GetDamageTypeNameKey(Ares.WorldStateChangeDamageUnit worldStateChange, Components comps)
        {
            Ares.SharedSOs.GlobalGameData globalGameData = comps.assetLibrary.GetOrLoadGlobalGameData();
            if (worldStateChange.ActionData != null && Ares.ActionHelper.TryGetDamageTagName( worldStateChange.ActionData.GetActionTags(), globalGameData, out string damageTypeNameKey ))
                return damageTypeNameKey;

            return string.Empty;
        }

        /// <summary>
        /// Reuses the combat rules, then maps each Combat filter to its Status counterpart; any
        /// other value passes through unchanged.
        /// </summary>
        static void GetAttributesFromStatusInteraction(Ares.EntityHandle entityHandle, Components comps, out ChatSystemFilterType filter, out LocTextOrKey entityNameTextOrKey)
        {
            GetAttributesFromCombatInteraction(entityHandle, comps, out filter, out entityNameTextOrKey);
            filter = filter switch
            {
                ChatSystemFilterType.CombatSelf  => ChatSystemFilterType.StatusSelf,
                ChatSystemFilterType.CombatParty => ChatSystemFilterType.StatusParty,
                ChatSystemFilterType.CombatEnemy => ChatSystemFilterType.StatusEnemy,
                _ => filter
            };
        }
        
        /// <summary>
        /// Draft lines use the DraftPicks filter, which makes the local handler stop after
        /// buffering, so they appear only in the chat log. The drafting player's id is attached as
        /// the sender.
        /// </summary>
        void HandleEventOnAbilityDrafted(EcsEventSystem.EventOnAbilityDrafted ev, bool wasQueued, Components comps)
        {
            var entityHandle = ev.WorldStateChange.PlayerUnitHandle;
            if (!comps.unitCombatDbRo.GetHasEntity(entityHandle))
                return;

            var playerName = comps.unitCombatDbRo.GetDisplayName(entityHandle);
            var locText = MsgLocalizedText.Create(MsgLocKey.DraftedBinding,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(ev.WorldStateChange.AbilityData.NameKey)));

            var playerId = comps.unitCombatDbRo.GetPlayerId(entityHandle);
            comps.messaging.SendLocalGeneralMessage(locText, playerId, chatSystemFilterType: ChatSystemFilterType.DraftPicks);
        }

        /// <summary>
        /// Uses the NpcChat filter, so, like draft lines, it is buffered but raises no bubble.
        /// </summary>
        void HandleEventOnAbilityUpgraded(EcsEventSystem.EventOnAbilityUpgraded ev, bool wasQueued, Components comps)
        {
            var worldStateChange = ev.WorldStateChange;
            var entityHandle     = worldStateChange.SourceEntityHandle;
            if (!comps.unitCombatDbRo.GetHasEntity(entityHandle))
                return;

            var playerName = comps.unitCombatDbRo.GetDisplayName(entityHandle);
            var locText = MsgLocalizedText.Create(MsgLocKey.UpgradedWith,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(worldStateChange.AbilityData.NameKey)),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityUpgradeName, MsgLocalizedText.Create(worldStateChange.AbilityUpgradeData.NameKey)));

            var playerId = comps.unitCombatDbRo.GetPlayerId(entityHandle);
            comps.messaging.SendLocalGeneralMessage(locText, playerId, chatSystemFilterType: ChatSystemFilterType.NpcChat);
        }

        /// <summary>
        /// Both ability data assets must load, otherwise nothing is sent. The line names the old
        /// ability and the new one.
        /// </summary>
        void HandleEventOnAbilityAscended(EcsEventSystem.EventOnAbilityAscended abilityAscendedEvent, bool wasQueued, Components comps)
        {
            var worldStateChange = abilityAscendedEvent.WorldStateChange;
            var entityHandle = worldStateChange.SourceEntityHandle;
            if (!comps.unitCombatDbRo.GetHasEntity(entityHandle))
                return;

            if (!comps.assetLibrary.TryGetData<Ares.SharedSOs.AbilityData>(worldStateChange.FromAbilityDataId, out var fromAbilityData) ||
                !comps.assetLibrary.TryGetData<Ares.SharedSOs.AbilityData>(worldStateChange.ToAbilityDataId, out var toAbilityData))
                return;

            var playerName = comps.unitCombatDbRo.GetDisplayName(entityHandle);
            var locText = MsgLocalizedText.Create(MsgLocKey.AscendedTo,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(fromAbilityData.NameKey)),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.OtherAbilityName, MsgLocalizedText.Create(toAbilityData.NameKey)));

            var playerId = comps.unitCombatDbRo.GetPlayerId(entityHandle);
            comps.messaging.SendLocalGeneralMessage(locText, playerId, chatSystemFilterType: ChatSystemFilterType.DraftPicks);
        }

        /// <summary>
        /// Reports only accessory equipment; other item data or equipment types return early.
        /// </summary>
        void HandleEventOnItemDrafted(EcsEventSystem.EventOnItemDrafted ev, bool wasQueued, Components comps)
        {
            var entityHandle = ev.WorldStateChange.PlayerUnitHandle;
            if (!comps.unitCombatDbRo.GetHasEntity(entityHandle))
                return;
            
            if (ev.WorldStateChange.ItemData is not Ares.SharedSOs.EquipmentData equipmentData || 
                equipmentData.EquipmentType != Ares.EquipmentType.Accessory)
                return;

            var playerName = comps.unitCombatDbRo.GetDisplayName(entityHandle);
            var locText = MsgLocalizedText.Create(MsgLocKey.DraftedVestige,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.EquipmentName, MsgLocalizedText.Create(equipmentData.NameKey)));

            var playerId = comps.unitCombatDbRo.GetPlayerId(entityHandle);
            comps.messaging.SendLocalGeneralMessage(locText, playerId, chatSystemFilterType: ChatSystemFilterType.DraftPicks);
        }

        /// <summary>
        /// Reports only pickups whose PredictionFlowType is IsRealAny and whose item is accessory
        /// equipment.
        /// </summary>
        void HandleEventOnPickUpLootCompleted(EcsEventSystem.EventOnPickUpLootCompleted ev, bool wasQueued, Components comps)
        {
            if (!ev.PredictionFlowType.IsRealAny())
                return;
            
            var entityHandle = ev.WorldStateChange.PlayerEntHandle;
            if (!comps.unitCombatDbRo.GetHasEntity(entityHandle) ||
                !comps.assetLibrary.TryGetData<Ares.SharedSOs.IItemable>(ev.WorldStateChange.ItemDataId, out var lootData))
                return;
            
            if (lootData is not Ares.SharedSOs.EquipmentData equipmentData || equipmentData.EquipmentType != Ares.EquipmentType.Accessory)
                return;

            var playerId = comps.unitCombatDbRo.GetPlayerId(entityHandle);
            var playerName = comps.unitCombatDbRo.GetDisplayName(entityHandle);
            // NotifyAsDraft selects the DraftedVestige wording instead of PickedUpVestige, with
            // the same arguments and filter.
            if(ev.WorldStateChange.NotifyAsDraft)
            {
                var draftedLocText = MsgLocalizedText.Create(MsgLocKey.DraftedVestige,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.EquipmentName, MsgLocalizedText.Create(equipmentData.NameKey)));

                comps.messaging.SendLocalGeneralMessage(draftedLocText, playerId, chatSystemFilterType: ChatSystemFilterType.DraftPicks);
                return;
            }

            var pickedupLocText = MsgLocalizedText.Create(MsgLocKey.PickedUpVestige,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.EquipmentName, MsgLocalizedText.Create(equipmentData.NameKey)));

            comps.messaging.SendLocalGeneralMessage(pickedupLocText, playerId, chatSystemFilterType: ChatSystemFilterType.DraftPicks);
        }

        /// <summary>
        /// Reports dropped accessory equipment under the name of the unit that dropped it.
        /// </summary>
        void HandleEventOnLootDropped(EcsEventSystem.EventOnLootDropped ev, bool wasQueued, Components comps)
        {
            var entityHandle = ev.WorldStateChange.DroppedByUnitHandle;
            if (!comps.unitCombatDbRo.GetHasEntity(entityHandle))
                return;
            
            if (ev.WorldStateChange.LootData is not Ares.SharedSOs.EquipmentData equipmentData || 
                equipmentData.EquipmentType != Ares.EquipmentType.Accessory)
                return;

            var playerName = comps.unitCombatDbRo.GetDisplayName(entityHandle);
            var locText = MsgLocalizedText.Create(MsgLocKey.DroppedVestige,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.EquipmentName, MsgLocalizedText.Create(equipmentData.NameKey)));

            var playerId = comps.unitCombatDbRo.GetPlayerId(entityHandle);
            comps.messaging.SendLocalGeneralMessage(locText, playerId, chatSystemFilterType: ChatSystemFilterType.DraftPicks);
        }

        /// <summary>
        /// Reports only the local player's own score change, as two lines: first the encounter
        /// breakdown in Amount, Amount2 and Amount3, then the new total.
        /// </summary>
        void HandleEventOnDailyRunScoreUpdated(EcsEventSystem.EventOnDailyRunScoreUpdated ev, bool wasQueued, Components comps)
        {
            Ares.WorldStateChangeDailyRunScoreUpdated dailyRunScoreUpdated = ev.WorldStateChange;
            Ares.EntityHandle                          entityHandle        = dailyRunScoreUpdated.PlayerUnitHandle;
            if (comps.network.LocalEntityHandle != entityHandle || !comps.unitCombatDbRo.GetHasEntity(entityHandle))
                return;
            
            MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.BattleCompleteScore,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, dailyRunScoreUpdated.ScoreAdded),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount2, dailyRunScoreUpdated.TurnCountThatReducedScore),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount3, dailyRunScoreUpdated.HealthLostThisEncounterThatReduceScore)
            );
            comps.messaging.SendLocalGeneralMessage(locText, chatSystemFilterType: ChatSystemFilterType.DraftPicks);
            
            locText = MsgLocalizedText.Create(MsgLocKey.NewTotalScore, MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, dailyRunScoreUpdated.NewTotalScore));
            comps.messaging.SendLocalGeneralMessage(locText, chatSystemFilterType: ChatSystemFilterType.DraftPicks);
        }

        /// <summary>
        /// A ping that the local player instigated is not echoed here. Other pings need the source
        /// in both the combat and ability DBs and the ability data to load.
        /// </summary>
        void HandlePingAbilityHotbar(EcsEventSystem.EventInputPingAbilityHotbar ev, bool wasQueued, Components comps)
        {
            Ares.EntityHandle                                        entityHandle = ev.SourceEntityHandle;
            Ares.WorldHandle.Handle<Ares.WorldHandle.AbilityInUse> abilityHandle = ev.AbilityHandle;
            if (comps.network.LocalEntityHandle == entityHandle && ev.WasInstigator)
                return;
            
            if (!comps.unitCombatDbRo.GetHasEntity(entityHandle) || !comps.abilityDbRo.GetHasEntity(entityHandle))
                return;
            
            string abilityDataGuid = comps.abilityDbRo.GetAbilityInUseDataId( entityHandle, abilityHandle );
            if (string.IsNullOrEmpty(abilityDataGuid) || !comps.assetLibrary.TryGetData<Ares.SharedSOs.AbilityData>(abilityDataGuid, out var abilityData))
                return;

            string playerName = comps.unitCombatDbRo.GetDisplayName(entityHandle);
            MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.Pinged,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(abilityData.NameKey))
            );
            comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: ChatSystemFilterType.Pings);
        }

        /// <summary>
        /// Follows the same instigator rule as ability pings. The item must also resolve through
        /// the inventory helper.
        /// </summary>
        void HandleEventInputPingInventoryHotbar(EcsEventSystem.EventInputPingInventoryHotbar ev, bool wasQueued, Components comps)
        {
            Ares.EntityHandle          entityHandle = ev.SourceEntityHandle;
            if (comps.network.LocalEntityHandle == entityHandle && ev.WasInstigator)
                return;
            
            if (!comps.unitCombatDbRo.GetHasEntity(entityHandle) || !Ares.InventoryDBHelper.TryGetItemData( ev.ItemHandle, comps.worldStateRo, comps.assetLibrary, out var itemData ))
                return;

            string playerName = comps.unitCombatDbRo.GetDisplayName(entityHandle);
            MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.Pinged,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(itemData.NameKey))
            );
            comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: ChatSystemFilterType.Pings);
        }

        /// <summary>
        /// Builds the ping line from the target's entity type in the entity DB, or None when the
        /// target is absent. Every branch needs a usable name, with empty keys and Empty_NameKey
        /// counting as missing, and a target without one sends nothing. Decorations and types
        /// without a case produce no line.
        /// </summary>
        void HandlePingTargetEntity(EcsEventSystem.EventInputPingTargetEntity ev, bool wasQueued, Components comps)
        {
            Ares.EntityHandle sourceHandle = ev.SourceEntityHandle;
            Ares.EntityHandle targetHandle = ev.TargetEntityHandle;
            if (comps.network.LocalEntityHandle == sourceHandle && ev.WasInstigator)
                return;

            if (!comps.unitCombatDbRo.GetHasEntity(sourceHandle))
                return;
            
            Ares.EntityType entityType = comps.entityDbRo.GetHasEntity(targetHandle) ? comps.entityDbRo.GetEntityType(targetHandle) : Ares.EntityType.None;

            string               playerName = comps.unitCombatDbRo.GetDisplayName(sourceHandle);
            Ares.SharedSOs.ILootable lootData;
            Ares.SharedSOs.PickupData pickupData;
            switch (entityType)
            {
                case Ares.EntityType.Unit:
                    // Unit targets try the combat DB display name first, then the unit data name
                    // key. They fall back to the interactable DB when the target is not a combat
                    // unit.
                    LocTextOrKey entityText = default;
                    if (comps.unitCombatDbRo.GetHasEntity(targetHandle))
                    {
                            entityText = LocTextOrKey.CreateText(comps.unitCombatDbRo.GetDisplayName(targetHandle));
                            if (entityText.IsEmpty() && comps.scriptableObjectDbRo.TryGetGuid(targetHandle, out var unitDataGuid) &&
                                comps.assetLibrary.TryGetData<Ares.SharedSOs.UnitData>(unitDataGuid, out var unitData) &&
                                !string.IsNullOrEmpty(unitData.NameKey) && unitData.NameKey != Empty_NameKey)
                            {
                                entityText = LocTextOrKey.CreateKey(unitData.NameKey);
                            }
                    }
                    else if (comps.interactableDbRo.GetHasEntity(targetHandle))
                    {
                            var interactableDataGuid = comps.interactableDbRo.GetInteractableDataGuid(targetHandle);
                            
                            if (comps.assetLibrary.TryGetData<Ares.SharedSOs.InteractableData>(interactableDataGuid, out var interactableData)
                                && !string.IsNullOrEmpty(interactableData.NameKey) 
                                && interactableData.NameKey != Empty_NameKey)
                            {
                                entityText = LocTextOrKey.CreateKey(interactableData.NameKey);
                            }
                    }

                    // When neither lookup produced a name, the case ends without a message.
                    if (entityText.IsEmpty())
                        break;
                    
                    MsgLocalizedText unitText  = MsgLocalizedText.Create(MsgLocKey.Pinged,
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                        MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, entityText)
                    );
                    comps.messaging.SendLocalGameplayMessage(unitText, comps.worldGenerationDbRo, chatSystemFilterType: ChatSystemFilterType.Pings);
                    break;
                case Ares.EntityType.Interactable:
                    if (comps.scriptableObjectDbRo.TryGetGuid(targetHandle, out var interactableDataGuidInteractable) && comps.assetLibrary.TryGetData<Ares.SharedSOs.InteractableData>(interactableDataGuidInteractable, out var targetInteractableData, false) && !string.IsNullOrEmpty(targetInteractableData.NameKey) && targetInteractableData.NameKey != Empty_NameKey)
                    {
                        MsgLocalizedText interactableText  = MsgLocalizedText.Create( MsgLocKey.Pinged,
                            MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                            MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(targetInteractableData.NameKey))
                        );
                        comps.messaging.SendLocalGameplayMessage(interactableText, comps.worldGenerationDbRo, chatSystemFilterType: ChatSystemFilterType.Pings);
                    }

                    break;
                case Ares.EntityType.Loot:
                    // Loot names come from the loot DB's item data id, whereas the interactable
                    // and pickup branches look up their data guid through the scriptable object
                    // DB.
                    string lootDataGuid = comps.lootDbRo.GetItemDataId( targetHandle );
                    if (comps.assetLibrary.TryGetData(lootDataGuid, out lootData, false) && !string.IsNullOrEmpty(lootData.NameKey) && lootData.NameKey != Empty_NameKey)
                    {
                        MsgLocalizedText lootText  = MsgLocalizedText.Create( MsgLocKey.Pinged,
                            MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                            MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(lootData.NameKey))
                        );
                        comps.messaging.SendLocalGameplayMessage(lootText, comps.worldGenerationDbRo, chatSystemFilterType: ChatSystemFilterType.Pings);
                    }

                    break;
                case Ares.EntityType.Pickup:
                    if (comps.scriptableObjectDbRo.TryGetGuid(targetHandle, out var pickupDataGuid) && comps.assetLibrary.TryGetData<Ares.SharedSOs.PickupData>(pickupDataGuid, out pickupData, false) && !string.IsNullOrEmpty(pickupData.NameKey) && pickupData.NameKey != Empty_NameKey)
                    {
                        MsgLocalizedText pickupText  = MsgLocalizedText.Create( MsgLocKey.Pinged,
                            MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, playerName),
                            MsgLocalizedTextArg.CreateArg(MsgLocArg.AbilityName, MsgLocalizedText.Create(pickupData.NameKey))
                        );
                        comps.messaging.SendLocalGameplayMessage(pickupText, comps.worldGenerationDbRo, chatSystemFilterType: ChatSystemFilterType.Pings);
                    }

                    break;
                case Ares.EntityType.Decoration:
                    break;
            }
        }

        void HandleEventReportPlayer(EcsEventSystem.EventReportPlayer ev, bool wasQueued, Components comps)
        {
            ReportPlayer(comps, ev.PlayerDisplayName, ev.PlayerId);
        }

        void HandleEventBlockPlayer(EcsEventSystem.EventBlockPlayer ev, bool wasQueued, Components comps)
        {
            ModifyBlockList(ev.PlayerId, ev.PlayerDisplayName, true, comps);
        }

        void HandleEventUnblockPlayer(EcsEventSystem.EventUnblockPlayer ev, bool wasQueued, Components comps)
        {
            ModifyBlockList(ev.PlayerId, ev.PlayerDisplayName, false, comps);
        }

        /// <summary>
        /// Reports only when in a non-solo party and only for the local in-world unit. The level-up
        /// goes to the party members over the socket, not into the local chat log.
        /// </summary>
        void HandleEventOnLeveledUp(EcsEventSystem.EventOnLeveledUp ev, bool wasQueued, Components comps)
        {
            if (comps.party.IsInSoloParty() || ev.WorldStateChange.SourceEntityHandle != comps.network.LocalEntityHandleInWorld)
                return;
            
            MsgLocalizedText locText = MsgLocalizedText.Create(MsgLocKey.LeveledUp,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, comps.playerAccount.CurrentCharacterDisplayName),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.Level, ev.WorldStateChange.Level));
            comps.messaging.SendPartyNotification(comps.party.PartyId, comps.party.Members, locText);
        }

        /// <summary>
        /// Uses the Status filters, and the unit's resolved name fills the PlayerName argument.
        /// </summary>
        void HandleEventOnUnitConsumedEquipment(EcsEventSystem.EventOnUnitConsumedEquipment ev, bool wasQueued, Components comps)
        {
            Ares.WorldStateChangeUnitConsumedEquipment worldStateChange = ev.WorldStateChange;
            Ares.EntityHandle                          entityHandle     = worldStateChange.PlayerUnitHandle;
            if (!comps.unitCombatDbRo.GetHasEntity( entityHandle ))
                return;
            
            GetAttributesFromStatusInteraction(entityHandle, comps, out ChatSystemFilterType chatSystemFilterType, out LocTextOrKey entityNameTextOrKey);

            
            MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.UsedEquipment,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, entityNameTextOrKey),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.EquipmentName, MsgLocalizedText.Create(worldStateChange.EquipmentData.NameKey))
            );
            comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: chatSystemFilterType);
        }

        /// <summary>
        /// Reports only failures of run-only quests by the local in-world player, and only when the
        /// inciting record guid equals the fixed literal below; any other value returns early.
        /// </summary>
        void HandleEventOnQuestFailed(EcsEventSystem.EventOnQuestFailed ev, bool wasQueued, Components comps)
        {
            var worldStateChange = ev.WorldStateChange;
            var entityHandle = worldStateChange.PlayerEntityHandle;

            if (comps.network.LocalEntityHandleInWorld != entityHandle)
                return;

            if (!comps.assetLibrary.TryGetData(worldStateChange.QuestDataGuid, out Ares.SharedSOs.QuestData questData))
                return;

            if (!questData.RunOnly || worldStateChange.IncitingPlayerRecordGuid != "snKLM6aV")
                return;

            comps.messaging.SendLocalGeneralMessage(MsgLocalizedText.Create(MsgLocKey.RunQuestAbandoned), chatSystemFilterType: ChatSystemFilterType.AlwaysOn);
        }

        /// <summary>
        /// Help prints the localized help text. Block and Unblock pass an empty id, so
        /// ModifyBlockList resolves the id from the display name given as the argument.
        /// </summary>
        void HandleSlashCommandEvents(EcsEventSystem.EventSlashCommand slashCommandEvent, bool wasQueued, Components comps)
        {
            switch (slashCommandEvent.Command)
            {
                case EcsEventSystem.EventSlashCommand.SlashCommand.Help:
                    comps.messaging.SendLocalGeneralMessage(EcsEventSystem.EventSlashCommand.GetHelpText(comps.localizationRo));
                    break;
                case EcsEventSystem.EventSlashCommand.SlashCommand.Block:
                    ModifyBlockList("", slashCommandEvent.Argument, true, comps);
                    break;
                case EcsEventSystem.EventSlashCommand.SlashCommand.Unblock:
                    ModifyBlockList("", slashCommandEvent.Argument, false, comps);
                    break;
                case EcsEventSystem.EventSlashCommand.SlashCommand.Report:
                {
                    string message    = "";
                    string playerName = "";
                    string playerId   = "";
                    // Report splits its argument at the first whitespace character. "Bob spams
                    // chat" gives the name "Bob" and the message "spams chat", and "Bob " gives
                    // "Bob" with an empty message. "Bob" with no whitespace is trimmed and used
                    // whole. The player id is then looked up by display name in the combat DB.
                    int    lastIndex  = Array.FindIndex(slashCommandEvent.Argument.ToCharArray(), (char c) => { return Char.IsWhiteSpace(c); });
                    if (lastIndex > -1)
                    {
                        playerName = slashCommandEvent.Argument.Substring(0, lastIndex);
                        if (slashCommandEvent.Argument.Length > lastIndex + 1)
                        {
                            message = slashCommandEvent.Argument.Substring(lastIndex + 1);
                        }
                    }
                    else
                    {
                        playerName = slashCommandEvent.Argument.Trim();
                    }

                    playerId = comps.unitCombatDbRo.GetPlayerIdByDisplayName(playerName);
                    ReportPlayer(comps, playerName, playerId, message);
                    break;
                }
            }
        }

        /// <summary>
        /// Sends an abuse report holding the reporter, the server instance, the reported player and
        /// the chat log serialized as JSON. The result callback only queues a deferred callback, so
        /// the PlayerReported line is posted during Update. With no feedback service, nothing is
        /// sent and no line appears.
        /// </summary>
        void ReportPlayer(Components comps, string reportedDisplayName, string reportedPlayerId, string reportMessage = "")
        {
            // System lines are excluded, leaving the Dm, Server and Party buffers merged in
            // timestamp order.
            var                        messagesToIncludeInLog  = comps.messaging.GetChatLogBuffer(new[] { ChatLogBufferType.System });
            BackendFeedbackService.ReportAbuseRequestData     reportAbuseRequestData  = new BackendFeedbackService.ReportAbuseRequestData
                                                                 {
                                                                     playerId                 = comps.playerAccount.PlayerId,
                                                                     characterId              = comps.playerAccount.CurrentCharacterId,
                                                                     characterDisplayName     = comps.playerAccount.CurrentCharacterDisplayName,
                                                                     currentServerInstanceId  = comps.network.CurrentServerInstanceId,
                                                                     reportedCharacterDisplayName = reportedDisplayName,
                                                                     reportedPlayerId         = reportedPlayerId,
                                                                     text                     = reportMessage,
                                                                     chatLogJson              = JsonSerializerShared.Serialize(new ChatLogWrapper(messagesToIncludeInLog))
                                                                 };
            DeferredCallbacks<Components>         deferredCallbacks       = comps.messaging.DeferredCallbacks;
            var                                   qaRo                    = comps.network.FeedbackService;
            qaRo?.ReportAbuse(reportAbuseRequestData, (result) =>
                                                    {
                                                        deferredCallbacks.AddCallback((Components comps) =>
                                                                                      {
                                                                                          MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.PlayerReported,
                                                                                                  MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, reportedDisplayName),
                                                                                                  MsgLocalizedTextArg.CreateArg(MsgLocArg.IsSuccess, result.Success)
                                                                                          );
                                                                                          comps.messaging.SendLocalGeneralMessage(locText, chatSystemFilterType: ChatSystemFilterType.AlwaysOn);
                                                                                          Log.Info(LogGroups.Networking, "Player report sent for character " + reportedDisplayName + " - result: " + result.Success);
                                                                                      });
                                                    });

        }

        /// <summary>
        /// Any text starting with "/" counts as a command, even one the parser cannot recognise;
        /// validity is left to the caller. Trim('/') removes slashes at both ends, so "/help/" is
        /// parsed as "help".
        /// </summary>
        bool TryGetSlashCommand(string message, LocalizationSystem.State.IReadonly localizationRo, out EcsEventSystem.EventSlashCommand slashCommandEvent)
        {
            slashCommandEvent = null;
            if (message.StartsWith("/"))
            {
                slashCommandEvent = EcsEventSystem.EventSlashCommand.Create(message.Trim('/'), localizationRo);
                Log.Info(LogGroups.Messaging, "Slash command found: " + slashCommandEvent.Command);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Sends an ack for the message id recorded in GetEventsFromIncomingMessage. With no socket
        /// the ack is dropped, and the id stays marked as handled.
        /// </summary>
        void HandleEventMessageAck(EcsEventSystem.EventMessageAck messageAckEvent, bool wasQueued, Components comps)
        {
            var ackData = new Ares.Networking.WebSocketMessage.AckOutgoing()
            {
                messageId = messageAckEvent.MessageId
            };

            var json = JsonSerializerShared.Serialize(ackData);
            comps.messaging.WebSocket?.SendText(json);
        }

        /// <summary>
        /// Reports only for the local in-world unit and only for an NPC whose data loads. The new
        /// level goes into the Amount argument.
        /// </summary>
        void HandleEventOnFriendshipLevelIncreased(EcsEventSystem.EventOnFriendshipLevelIncreased ev, bool wasQueued, Components comps)
        {
            if (!comps.assetLibrary.TryGetData(ev.WorldStateChange.NpcGuid, out Ares.SharedSOs.NpcData npcData) ||
                comps.network.LocalEntityHandleInWorld != ev.WorldStateChange.UnitEntityHandle)
                return;
            
            MsgLocalizedText locText = MsgLocalizedText.Create(MsgLocKey.FriendshipIncreased,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.UnitName, npcData.DisplayName),
                MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, ev.WorldStateChange.Level));
            comps.messaging.SendLocalGameplayMessage(locText, comps.worldGenerationDbRo, chatSystemFilterType: ChatSystemFilterType.AlwaysOn);
        }

        /// <summary>
        /// Reports only for the local in-world unit whose reward data is found. The first present
        /// of cosmetic, cosmetic bundle and equipment chooses the line. Otherwise, a non-zero
        /// currency code sends the currency line with CurrencyAmount, and a reward with none of
        /// these sends nothing.
        /// </summary>
        void HandleEventGrantSeasonReward(EcsEventSystem.EventGrantSeasonReward ev, bool wasQueued, Components comps)
        {
            var localEntityHandle = comps.network.LocalEntityHandleInWorld;
            var worldStateChange = ev.WorldStateChange;
            var entityHandle = worldStateChange.PlayerUnitHandle;
            if (localEntityHandle != entityHandle)
                return;

            if(!comps.assetLibrary.TryGetData<Ares.SharedSOs.SeasonRewardData>(worldStateChange.SeasonRewardDataGuid, out var seasonRewardData, false))
                return;

            if(seasonRewardData.CosmeticData != null)
            {
                var msgCosmeticUnlocked = MsgLocalizedText.Create(
                    MsgLocKey.CosmeticUnlocked,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.EquipmentName, MsgLocalizedText.Create(seasonRewardData.CosmeticData.NameKey)));
                comps.messaging.SendLocalGeneralMessage(msgCosmeticUnlocked, chatSystemFilterType: ChatSystemFilterType.AlwaysOn);
            }
            else if (seasonRewardData.CosmeticBundleData != null)
            {
                var msgCosmeticUnlocked = MsgLocalizedText.Create(
                    MsgLocKey.CosmeticBundleUnlocked,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.EquipmentName, MsgLocalizedText.Create(seasonRewardData.CosmeticBundleData.NameKey)));
                comps.messaging.SendLocalGeneralMessage(msgCosmeticUnlocked, chatSystemFilterType: ChatSystemFilterType.AlwaysOn);
            }
            else if (seasonRewardData.EquipmentData != null)
            {
                var msgEquipmentUnlocked = MsgLocalizedText.Create(
                    MsgLocKey.EquipmentUnlocked,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.EquipmentName, MsgLocalizedText.Create(seasonRewardData.EquipmentData.NameKey)));
                comps.messaging.SendLocalGeneralMessage(msgEquipmentUnlocked, chatSystemFilterType: ChatSystemFilterType.AlwaysOn);
            }
            else if (seasonRewardData.PremiumCurrencyCode != 0)
            {
                var msgVaultDustObtained = MsgLocalizedText.Create(
                    MsgLocKey.VaultDustObtained,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, seasonRewardData.CurrencyAmount));
                comps.messaging.SendLocalGeneralMessage(msgVaultDustObtained, chatSystemFilterType: ChatSystemFilterType.AlwaysOn);
            }
        }

        /// <summary>
        /// Reports only for the local in-world unit. The refunded amount is cast to int for the
        /// Amount argument.
        /// </summary>
        void HandleEventGrantRefund(EcsEventSystem.EventGrantRefund ev, bool wasQueued, Components comps)
        {
            if (ev.WorldStateChange.PlayerUnitHandle != comps.network.LocalEntityHandleInWorld)
                return;

            comps.messaging.SendLocalGeneralMessage(MsgLocalizedText.Create(
                    MsgLocKey.VaultDustRefunded,
                    MsgLocalizedTextArg.CreateArg(MsgLocArg.Amount, (int)ev.WorldStateChange.PremiumCurrencyAmount)
                ), chatSystemFilterType: ChatSystemFilterType.AlwaysOn);
        }

        /// <summary>
        /// Announces a mutator only in ranked or daily challenge runs, only when it was applied
        /// mid-run, and only when it is not hidden from the UI.
        /// </summary>
        static void HandleEventOnArtifactAdded(EcsEventSystem.EventOnArtifactAdded artifactAdded, bool wasQueued, Components comps)
        {
            var worldGenDbRo      = comps.worldGenerationDbRo;
            if (!(worldGenDbRo.GetIsRankedRun() || worldGenDbRo.GetIsDailyChallenge()) || 
                artifactAdded.WorldStateChange.WasAppliedMidRun == false ||
                artifactAdded.WorldStateChange.MutatorData.IsHiddenFromUI)
            {
                return;
            }

            MsgLocalizedText locText = MsgLocalizedText.Create(MsgLocKey.MutatorActivated,
                MsgLocalizedTextArg.CreateArg(MsgLocArg.MutatorName, MsgLocalizedText.Create(artifactAdded.WorldStateChange.MutatorData.HelperData.NameKey)));
            comps.messaging.SendLocalGameplayMessage(locText,comps.worldGenerationDbRo, chatSystemFilterType: ChatSystemFilterType.AlwaysOn);
        }

        /// <summary>
        /// Creates a new socket wrapper, attaches the handlers and starts connecting. Desktop wraps
        /// a null socket, so no network connection is made there. Other server types build the URL
        /// from a copy of the environment config, with the auth token as the Authorization header.
        /// </summary>
        private async Task ConnectWebSocket(Components comps)
        {
            if (comps.clientConfig.GetServerType() == ServerConfig.ServerType.Desktop)
            {
                comps.messaging.WebSocket = new Ares.Networking.ReplayClientWebSocket(new NullClientWebSocket());
            }
            else
            {
                LansaLix.Ares.Networking.EnvironmentConfig environmentConfig = comps.environmentConfig.Copy();
                Dictionary<string, string>        headers           = new Dictionary<string, string>()
                                                                      {
                                                                          { "Authorization", comps.network.GetAuthTokenHeaderValue() }
                                                                      };
                string                            webSocketUrl      = environmentConfig.GetWebSocketConnectionUrl();

                // On a mock backend, the player id is appended to the URL as a pid query
                // parameter.
                if (comps.clientConfig.IsMockBackend())
                    webSocketUrl += $"?pid={comps.playerAccount.PlayerId}";

                // During replay playback, a null socket replaces the native one, still inside the
                // replay wrapper.
                IClientWebSocket webSocket = ReplaySystem.ReplayHelper.Replay.IsPlaying() ? new NullClientWebSocket() : new NativeClientWebSocket(webSocketUrl, headers);
                comps.messaging.WebSocket = new ReplayClientWebSocket(webSocket);
            }

            var deferredCallbacks = comps.messaging.DeferredCallbacks;
            // Handlers are attached to the new instance only. Open and message only queue deferred
            // callbacks, so their work runs in Update's last step, while errors are logged
            // immediately.
            comps.messaging.WebSocket.OnOpen += (() => {
                                                    deferredCallbacks.AddCallback((Components a) => { OnWebSocketOpen(a); });
                                                });
            comps.messaging.WebSocket.OnMessage += ((byte[] bytes) => {
                                                     deferredCallbacks.AddCallback((Components e) => { OnWebSocketMessage(bytes, e); });
                                                 });

            comps.messaging.WebSocket.OnError += ((string error) => { OnWebSocketError(error); });
            await comps.messaging.WebSocket.Connect().RecPlayAwait(5000);
        }

        /// <summary>
        /// Closes the given socket and logs once the awaited close completes. The shut-down
        /// transition registers the returned task as a wait.
        /// </summary>
        async Task DisconnectWebSocket(IClientWebSocket webSocket)
        {
            await webSocket.Close().RecPlayAwait(5000);
            Log.Info(LogGroups.Networking, "WebSocket connection closed");
        }

        /// <summary>
        /// Re-adds the event saved for after a forced reconnect, once, and then clears it.
        /// </summary>
        void OnWebSocketOpen(Components comps)
        {
            Log.Info(LogGroups.Networking, "WebSocket connection established");

            if(comps.messaging.EventToSendAfterForceWebSocketReconnect != null)
            {
                Log.Info(LogGroups.Networking, $"WebSocket force reconnect resending event: {comps.messaging.EventToSendAfterForceWebSocketReconnect}");
                comps.events.GetEventDB().AddEvent(comps.messaging.EventToSendAfterForceWebSocketReconnect);
                comps.messaging.EventToSendAfterForceWebSocketReconnect = null;
            }
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 and logs the full message text. Each event built by
        /// GetEventsFromIncomingMessage, acknowledgement events included, is added to the event DB
        /// in list order.
        /// </summary>
        void OnWebSocketMessage(byte[] bytes, Components comps)
        {
            string ResponseMessage = System.Text.Encoding.UTF8.GetString(bytes);
            Log.Info(LogGroups.Networking, "WebSocket message received: " + ResponseMessage);

            List<EcsEventSystem.Event> messageEvents = comps.messaging.GetEventsFromIncomingMessage(ResponseMessage, comps.playerAccount, comps.messaging, comps.clientConfig);
            foreach (EcsEventSystem.Event e in messageEvents)
            {
                Log.Info(LogGroups.Networking, "Generating " + e.GetType() + " event based on incoming message");
                comps.events.GetEventDB().AddEvent(e);
            }
        }

        /// <summary>
        /// Errors are only logged. Reconnecting is left to the ShouldConnectWebSocket check in
        /// Update.
        /// </summary>
        void OnWebSocketError(string error)
        {
            Log.Info(LogGroups.Networking, "WebSocket error received: " + error);
        }

        /// <summary>
        /// When no player id is given, it is looked up from the display name in the combat DB. The
        /// backend reply is queued on the network state's deferred callbacks and runs with
        /// NetworkSystem components. On success it posts PlayerBlocked, with IsTrue taken from the
        /// block flag, and a DATA_NOT_FOUND error posts PlayerNotFound. Other failures post
        /// nothing, and with no player service no request is made.
        /// </summary>
        void ModifyBlockList(string targetPlayerId, string targetCharacterDisplayName, bool isBlock, Components comps)
        {
            if (string.IsNullOrEmpty(targetPlayerId))
            {
                targetPlayerId = comps.unitCombatDbRo.GetPlayerIdByDisplayName(targetCharacterDisplayName);
            }

            BackendPlayerService.BlockListRequestData blockListData = new BackendPlayerService.BlockListRequestData
                                                 {
                                                     playerId               = comps.playerAccount.PlayerId,
                                                     targetPlayerId         = targetPlayerId,
                                                     targetCharacterDisplayName = targetCharacterDisplayName,
                                                     isBlock                = isBlock
                                                 };

            NetworkSystem.State        network           = comps.network;
            network.PlayerService?.Default.ModifyBlockList(blockListData, ((RequestResult result, BlockedListWrapper blockedListWrapper) => 
                                                                            {
                                                                                network.DeferredCallbacks.AddCallback((NetworkSystem.Components a) =>
                                                                                                                      {
                                                                                                                          if (result.Success)
                                                                                                                          {
                                                                                                                              MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.PlayerBlocked,
                                                                                                                                      MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, targetCharacterDisplayName),
                                                                                                                                      MsgLocalizedTextArg.CreateArg(MsgLocArg.IsTrue, isBlock)
                                                                                                                              );
                                                                                                                              a.messaging.SendLocalGeneralMessage(locText, chatSystemFilterType: ChatSystemFilterType.AlwaysOn);

                                                                                                                              //refresh block list locally based on server value
                                                                                                                              if (blockedListWrapper != null)
                                                                                                                              {
                                                                                                                                  // The server's list replaces the local set through
                                                                                                                                  // SetBlockedPlayerIds, so the local block list
                                                                                                                                  // follows the server after each successful change
                                                                                                                                  // that returns a list.
                                                                                                                                  a.messaging.SetBlockedPlayerIds(blockedListWrapper.blockedPlayerIds);
                                                                                                                              }
                                                                                                                          }
                                                                                                                          else if (result.Error.ErrorKey == "DATA_NOT_FOUND")
                                                                                                                          {
                                                                                                                              MsgLocalizedText locText = MsgLocalizedText.Create( MsgLocKey.PlayerNotFound,
                                                                                                                                      MsgLocalizedTextArg.CreateArg(MsgLocArg.PlayerName, targetCharacterDisplayName)
                                                                                                                              );
                                                                                                                              a.messaging.SendLocalGeneralMessage(locText, chatSystemFilterType: ChatSystemFilterType.AlwaysOn);
                                                                                                                          }
                                                                                                                      });
                                                                            }));
        }
    }
}
