/*
 * Declares the networking vocabulary: numeric codes for disconnects, message kinds and cheat
 * messages, and bodiless interfaces for WebSocket, HTTP, UDP and deploy-server backends. HTTP
 * calls are described by a RequestParams value and report back through OnCompleteDelegate or
 * Action<RequestResult> callbacks. The UDP interfaces address clients by uint ids and tag
 * disconnects with a DisconnectReason. The using static of HttpRequestBase brings that class's
 * nested types into scope without qualification. A second namespace, Navigation, declares enums
 * and structs that pair raw pointers with counts for navmesh, pathfinding and crowd data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FixedPointy;
using static LansaLix.Ares.Networking.HttpRequestBase;

namespace LansaLix.Ares.Networking {
/// <summary>
/// Each reason carries an explicit 32-bit unsigned value, so its numeric code stays fixed wherever
/// the member sits in the list. A new reason needs a number no other member uses, since two members
/// sharing a value cannot be told apart once cast from a uint. Unknown = 0 is also what
/// default(DisconnectReason) yields.
/// </summary>
public enum DisconnectReason : System.UInt32 {
	Unknown = 0,
	ClientDisconnected = 3405697037,
	Shutdown = 4276215469,
	Kick = 3490524077,
	VersionMismatch = 3131746989,
	VersionMismatchClientNew = 1354410669,
	NotAccepted = 2343432205,
	BackendFailure = 14531089,
	LoadCharacterFailed = 279837201,
	ClientFellBehind = 4262575757,
	RunOver = 365957600,
	Clean = 3253342464,
	Afk = 363842208,
	SentBadData = 3135088554,
	GoingOffline = 1611657471,
	SaveGameError = 1516944093,
	SaveGameHashMismatch = 1516900351,
	SaveGameOldVersion = 1516896733,
	PartyKick = 1885360144,
	LoadPlayerSaveFailed = 3134263898
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Byte-sized tag returned by IClientMessageCheat; NONE = 0 is the default, so a zeroed field reads
/// as no cheat type.
/// </summary>
public enum FbClientMessageCheatType : System.Byte {
	NONE = 0,
	FbClientMessageCheatDelay = 1,
	FbClientMessageCheatError = 2,
	FbClientMessageCheatServerHealthRequest = 3,
	FbClientMessageCheatAfk = 4,
	FbClientMessageCheatSendExtraBytes = 5
}
} // namespace LansaLix.Ares.Networking

namespace LansaLix.Ares.Networking {
/// <summary>
/// Byte-sized tag returned by IFlatBufferMessageData.GetFbMessageType. Every value from 0 to 16 is
/// given explicitly, so reordering the lines leaves the numbers intact, while reusing a number
/// would make two kinds share one code.
/// </summary>
public enum FbMessageType : System.Byte {
	NONE = 0,
	FbWorldState = 1,
	FbClientConnectionObject = 2,
	FbClientProps = 3,
	FbInitialWorldSync = 4,
	FbCommandFramePackageMinimized = 5,
	FbWorldStateFramePackageMinimized = 6,
	FbClientMessageDesync = 7,
	FbServerMessage = 8,
	FbClientPropsRequest = 9,
	FbClientRttPing = 10,
	FbClientMessageCheat = 11,
	FbClientMessageRefreshCosmeticsOwned = 12,
	FbClientMessageRequestFullSave = 13,
	FbClientMessageRefreshPartyMembership = 14,
	FbClientMessageKickPartyMember = 15,
	FbClientMessageSetLatestSaveGame = 16
}
} // namespace LansaLix.Ares.Networking

namespace LansaLix.Ares.Networking {
/// <summary>
/// Byte-sized tag returned by IServerMessage.GetServerMessageType, numbered explicitly from NONE =
/// 0 to 11; a new kind takes the next free number so the existing codes keep their meaning.
/// </summary>
public enum FbServerMessageType : System.Byte {
	NONE = 0,
	FbServerMessageStandard = 1,
	FbServerMessageError = 2,
	FbServerMessageDesyncReply = 3,
	FbServerMessageAcknowledgeFullSave = 4,
	FbServerMessageHealthReply = 5,
	FbServerMessageSetLatestSaveGameReply = 6,
	FbServerMessageKickPartyMember = 7,
	FbServerMessagePartyRefresh = 8,
	FbServerMessageRenameCharacter = 9,
	FbServerMessageOnlineSessionCount = 10,
	FbServerMessageAppliedOfflineProgress = 11
}
} // namespace LansaLix.Ares.Networking

namespace LansaLix.Ares.Networking {
/// <summary>
/// No member has an explicit value, so each takes its ordinal: World is 0, MaxPlayerCount 1, and
/// SaveGamePlayerId 13. Inserting a member anywhere but the end shifts every later number, which
/// changes the key for any value stored or sent as an int.
/// </summary>
public enum GameParameterKey {
	World,
	MaxPlayerCount,
	PartyId,

	/// <summary>
	/// Overrides the ID of the current Stage. This is generally not needed to be used as all stages
	/// are chosen via world generation, but if it is directly selected by the player, no world generation is needed.
	/// </summary>
	WorldStageOverride,
	WorldSeedOverride,
	TierOverride,
	DifficultyOverride,
	MutatorOverride,

	/// <summary>
	/// Used for world generation. This should not be enabled if you are already using the WorldStageOverride.
	/// </summary>
	ChallengeRating,

	/// <summary>
	/// If true, this will be a ranked run. All players must match.
	/// </summary>
	IsRanked,

	/// <summary>
	/// If specified, you will continue playing a previously exisiting run.
	/// </summary>
	SaveGameId,

	/// <summary>
	/// If true, this will be a daily challenge run. All players must match.
	/// </summary>
	IsDailyChallenge,

	/// <summary>
	/// If specified, this is the correct runId for the save game we want to load.
	/// </summary>
	RunId,

	/// <summary>
	/// If specified, we want to load the save game for the player with this ID.
	/// </summary>
	SaveGamePlayerId
}


} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Implemented by cheat message types so each can report its FbClientMessageCheatType tag.
/// </summary>
public interface IClientMessageCheat {
	FbClientMessageCheatType GetClientMessageCheatType();
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Client-side WebSocket contract: Connect and Close are asynchronous, outgoing traffic goes
/// through SendText as a string, and the three events report open, incoming data and errors. The
/// delegate types are nested in the interface, so outside code names them, for example, as
/// IClientWebSocket.WebSocketOnMessageEvent.
/// </summary>
public interface IClientWebSocket {
	bool IsAvailable();
	bool IsConnecting();
	System.Threading.Tasks.Task Connect();
	System.Threading.Tasks.Task Close();
	void DispatchMessageQueue();
	void SendText(string message);
	
	// Legacy Functions
	void MockOnMessageCallback(string message);
	event WebSocketOnOpenEvent OnOpen;
	event WebSocketOnMessageEvent OnMessage;
	event WebSocketOnErrorEvent OnError;
	public delegate void WebSocketOnErrorEvent(string errorMsg);
	/// <summary>
	/// Incoming payloads arrive as byte arrays even though SendText and MockOnMessageCallback take
	/// strings, so a handler that wants text has to decode the bytes itself.
	/// </summary>
	public delegate void WebSocketOnMessageEvent(byte[] data);
	public delegate void WebSocketOnOpenEvent();
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Contract for a deployable server: after Initialize, players are admitted or dropped by player
/// session id through AcceptPlayer and RemovePlayer, and each call reports success as a bool.
/// </summary>
public interface IDeployServer {
	bool IsHub();
	string GetGameSessionId();
	string GetHostInstanceId();
	string GetLocalHostName();
	string GetLocation();

	/// <summary>
	/// Must be called first before any other logic.
	/// </summary>
	/// <param name="assetLibraryOverride">This is an optional field that should only be used by the editor. Its type cannot be changed as long as
	/// the editor expects it to be of type AssetLibrary.</param>
	bool Initialize(string location, string serverInstanceId, string worldType, string apiKey, LansaLix.SharedDataLoader.AssetLibrary assetLibraryOverride);
	void Shutdown();
	bool IsShuttingDown();
	bool AcceptPlayer(string playerSessionId);
	bool RemovePlayer(string playerSessionId);
	EnvironmentConfig GetEnvironmentConfig();
	NetworkStats GetNetworkStats();

	/// <summary>
	/// Nested in the interface, so it is referred to as IDeployServer.ShutdownType; None is the
	/// first member and therefore the default value, 0.
	/// </summary>
	public enum ShutdownType {
		None,
		Normal,
		Inactivity,
		Termination,
		Exception
	}
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Single-method hook that IPlayerDataOrCharacterSheet inherits, so every player data or character
/// sheet type exposes DeserializeDetails.
/// </summary>
public interface IDeserializeDetails {
	void DeserializeDetails();
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Implemented by message payloads so each can report its FbMessageType tag.
/// </summary>
public interface IFlatBufferMessageData {
	FbMessageType GetFbMessageType();
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Numbered from None = 0 to DataReceived = 4 and not marked [Flags], so the values are separate
/// states rather than combinable bits.
/// </summary>
public enum NetworkEvent {
	None = 0,
	Connect = 1,
	Disconnect = 2,
	Timeout = 3,
	DataReceived = 4
}
}

namespace LansaLix.Ares.Networking {
/// <summary>
/// Byte-sized mode; Default = 0, so an unset field reads as Default, and OfflineSoloRun is the only
/// other mode.
/// </summary>
public enum NetworkMode : System.Byte {
	Default = 0,
	OfflineSoloRun = 1
}
} // namespace LansaLix.Ares.Networking

namespace LansaLix.Ares.Networking {
/// <summary>
/// Pairs the mode in effect with an optional next one; NextNetworkMode is nullable, so null means
/// no next mode is set.
/// </summary>
public interface IHasNetworkMode {
	NetworkMode CurrentNetworkMode { get; }
	NetworkMode? NextNetworkMode { get; }
}
} // namespace LansaLix.Ares.Networking

namespace LansaLix.Ares.Networking {
/// <summary>
/// Both Start overloads report success as a bool. One takes a single port, with remote defaulting
/// to false; the other takes a minimum and maximum port.
/// </summary>
public interface IHttpListener {
	bool Start(int port, bool remote = false);
	bool Start(int portRangeMin, int portRangeMax);
	bool IsListening();
	int GetPort();
	void Stop();
	void AddController(IHttpListenerController controller);
}
} // namespace LansaLix.Ares.Networking

namespace LansaLix.Ares.Networking {
/// <summary>
/// Route handler: CanHandleRequest answers for a route string, and HandleRequest asynchronously
/// builds an HttpReply from an HttpRequestBase.RequestNonCloudParams.
/// </summary>
public interface IHttpListenerController {
	bool CanHandleRequest(string route);
	System.Threading.Tasks.Task<HttpReply> HandleRequest(HttpRequestBase.RequestNonCloudParams request);
}
} // namespace LansaLix.Ares.Networking

namespace LansaLix.Ares.Networking {
/// <summary>
/// HTTP client contract. Get, Post, Put and Delete each take a RequestParams value and return void,
/// so that value's onComplete callback is the per-call way to get a result. UploadBytesWithUrl and
/// GetAuthenticationData instead take an optional Action&lt;RequestResult&gt;, which is null by
/// default. Most other members are getters for state the client holds, such as the auth token,
/// suspension details, daily-challenge times and byte counters.
/// </summary>
public interface IHttpRequest {
	void Get(RequestParams requestParams);
	void Post(RequestParams requestParams);
	void Put(RequestParams requestParams);
	void Delete(RequestParams requestParams);
	void LogDebugEvent(RequestParams requestParams);
	void UploadBytesWithUrl(byte[] bytes, string url, Action<RequestResult> onComplete = null);
	/// <summary>
	/// maxAttempts defaults to 1 and onComplete to null, so a bare call passes a single attempt and
	/// no callback.
	/// </summary>
	void GetAuthenticationData(AuthenticationRequestData requestData, int maxAttempts = 1, Action<RequestResult> onComplete = null);
	string GetAuthenticationHeaderValue();
	bool HasAuthenticationToken();
	void SetAuthenticationToken(string token);
	AnalyticsConfigurationData GetAnalyticsConfigurationData();
	string GetBackendBuildNumber();
	PlayerSuspension.SuspensionStatus GetPlayerSuspensionStatus();
	DateTime GetSuspensionEndTimeUtc();
	string GetSuspensionReason();
	bool IsReplayUploadEnabled();
	bool IsOnDeckVersionAllowed();
	bool IsGameOnline();
	string[] GetBlockedList();
	DateTime GetNewDailyChallengeAvailableDateTimeUtc();
	void ResetNewDailyChallengeAvailableDateTimeUtc();
	DateTime GameVersionTerminationDateUtc();
	public IReadOnlyList<LatencyRegion> GetLatencyRegions();
	AntiCheatParams GetAntiCheatParams();
	/// <summary>
	/// Both byte counters are UInt32, which tops out at 4,294,967,295, about 4 GiB.
	/// </summary>
	UInt32 GetNumBytesSent();
	UInt32 GetNumBytesReceived();
}
} // namespace LansaLix.Ares.Networking

namespace LansaLix.Ares.Networking {
/// <summary>
/// Callback carried in RequestParams.onComplete; it receives the RequestResult together with a json
/// string.
/// </summary>
public delegate void OnCompleteDelegate(RequestResult result, string json);
/// <summary>
/// Supplies the settings an HTTP client reads: two API roots (Core and Other), an API version and
/// an environment auth key.
/// </summary>
public interface IHttpRequestConfiguration {
	string GetApiRootCore();
	string GetApiRootOther();
	string GetApiVersion();
	string GetEnvironmentAuthKey();
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Read-only view of an inventory item: its EntityType, an emptiness check, and the data id and
/// level of its first item.
/// </summary>
public interface IInventoryItemWrapper {
	EntityType GetEntityType();
	bool IsEmpty();
	string GetFirstDataId();
	int GetFirstItemLevel();
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Adds a version window, from GetMinVersion to GetMaxVersion, and a sequence of
/// IPlayerSaveJsonBlob wrappers, each of which carries its own Version.
/// </summary>
public interface IPlayerDataOrCharacterSheet : IDeserializeDetails {
	int GetMinVersion();
	int GetMaxVersion();

	System.Collections.Generic.IEnumerable<IPlayerSaveJsonBlob> GetWrappers();
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Version is settable, and OriginalVersion is a nullable int, so null stands for no original
/// version being recorded.
/// </summary>
public interface IPlayerSaveJsonBlob {
	int Version { get; set; }
	int? OriginalVersion { get; set; }
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// A mutable struct of public fields, so passing it by value copies it. The body object and the
/// formDataFiles list are references, so those stay shared between copies. default(RequestParams)
/// has maxAttempts 0 and every reference field null.
/// </summary>
public struct RequestParams {
	public bool isCore;
	public int maxAttempts;
	public string route;
	public object body;
	public string queryParam;
	public System.Collections.Generic.List<HttpRequestBase.FormDataFile> formDataFiles;
	public OnCompleteDelegate onComplete;
	public DebugEvent debugEvent;
}
}

namespace LansaLix.Ares.Networking {
/// <summary>
/// No member has the value 0, so default(Route) is an unnamed value; Ping is 1.
/// </summary>
public enum Route : byte {
	Ping = 1,
	// should NEVER be called in production.
	Dummy = 2,
}
}

namespace LansaLix.Ares.Networking {
/// <summary>
/// Implemented by server messages so each can report its FbServerMessageType tag.
/// </summary>
public interface IServerMessage {
	FbServerMessageType GetServerMessageType();
}
} // namespace LansaLix.Ares.Networking

namespace LansaLix.Ares.Networking {
/// <summary>
/// Server-side socket contract. Connect needs a server player id and an authorization header, which
/// UpdateAuthorizationHeader can replace later. Every send method is asynchronous, and
/// CheckForAdminActions hands back a single IAdminAction.
/// </summary>
public interface IServerWebSocket {
	System.Threading.Tasks.Task Connect(string serverPlayerId, string authorizationHeader);
	bool ShouldReconnect();
	void UpdateAuthorizationHeader(string authorizationHeader);
	System.Threading.Tasks.Task Disconnect(bool isServerStop);
	System.Threading.Tasks.Task BroadcastToClients(
		MsgLocalizedText message);
	System.Threading.Tasks.Task SendPartyRunReady(WebSocketMessage.PlayerCharacter[] playerCharacters);
	System.Threading.Tasks.Task SendPartyRunDestroyed(WebSocketMessage.PlayerCharacter[] playerCharacters);
	IAdminAction CheckForAdminActions();

	UInt32 GetNumBytesSent();
	UInt32 GetNumBytesReceived();
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// UDP client contract: Start takes an address and port, Stop and the Disconnected event both carry
/// a DisconnectReason, and Send sends unreliably unless reliable is set, since it defaults to
/// false.
/// </summary>
public interface IUdpClient {
	event EventHandler<DisconnectReason> Disconnected;

	void Start(string ip, int port);
	void Stop(DisconnectReason reason);

	int GetNextSequence();
	void ResetSequence();
	void Send(byte[] bytes, bool reliable = false);
	byte[] Receive();
	bool IsConnected();
	int GetEstimatedRttMs();
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Gives a message's serialized form as the byte array that the UDP Send methods accept.
/// </summary>
public interface IUdpMessage {
	byte[] GetUdpMessageBytes();
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Server counterpart of IUdpClient. Create takes one port or a minimum and maximum port and
/// reports success as a bool. Clients are addressed by uint id for sending, for removal with a
/// DisconnectReason, and for IP lookup.
/// </summary>
public interface IUdpServer {
	bool Create(int port);
	bool Create(int portMin, int portMax);
	void SetMaxConnections(int count);
	int GetPort();
	void Stop();
	/// <summary>
	/// Poll returns a bool and hands back a ClientEvent through an out parameter, which any
	/// implementation must assign on every path, even when it returns false.
	/// </summary>
	bool Poll(int timeout, out ClientEvent clientEvent);
	void SendMessageToAll(byte[] bytes, bool reliable = false);
	void SendMessageToClient(byte[] bytes, uint clientId, bool reliable = false);
	void SendMessageToAllExceptClient(byte[] bytes, uint clientId, bool reliable = false);
	void RemoveClient(uint clientId, DisconnectReason reason);

	UInt32 GetNumBytesSent();
	UInt32 GetNumBytesReceived();
	string GetClientIp(uint clientId);
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
public interface IWebSocketConfiguration {
	string GetWebSocketConnectionUrl();
}

} // namespace LansaLix.Ares.Networking
namespace LansaLix.Ares.Networking {
/// <summary>
/// Byte-sized tag; None = 0 is the default, and the values 1 to 3 name the payload kinds.
/// </summary>
public enum UdpMessageType : System.Byte {
	None = 0,
	FlatBufferMessage = 1,
	CommandFramePackage = 2,
	WorldStateFramePackage = 3
}
} // namespace LansaLix.Ares.Networking

namespace LansaLix.Ares.Networking {
/// <summary>
/// Version is a const, so its value 3 is compiled into every assembly that reads it; a change only
/// takes effect in code that is recompiled.
/// </summary>
public static class PlayerSaveVersion {
	public const int Version = 3;
}
}

namespace LansaLix.Ares.Navigation {
/// <summary>
/// All = 2 is a separate value, not a bit combination: Children | Volume would be 0 | 1 = 1, which
/// is Volume.
/// </summary>
public enum CollectObjects : int {
    Children = 0,
    Volume = 1,
    All = 2
}
}

namespace LansaLix.Ares.Navigation {
/// <summary>
/// Declaration order is not numeric order here: NotWalkable is 0, MostLikelyWalkable 1 and Walkable
/// 63, so any other byte cast to DtArea has no name.
/// </summary>
public enum DtArea : System.Byte {
    NotWalkable = 0x00,
    Walkable = 63,
    MostLikelyWalkable = 1,
}
}

namespace LansaLix.Ares.Navigation {
/// <summary>
/// Internal int constants kept as an enum, so each use needs a cast to int. MAX_LAYERS is 32 and
/// EXPECTED_LAYERS_PER_TILE is 2, and each MAGIC value is paired with a VERSION of 1.
/// </summary>
internal enum DtBuildConstants : int {
    MAX_LAYERS = 32,
    EXPECTED_LAYERS_PER_TILE = 2,
    NAVMESHSET_MAGIC = 1297302868,
    NAVMESHSET_VERSION = 1,
    TILECACHESET_MAGIC = 1414743380,
    TILECACHESET_VERSION = 1
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
/// <summary>
/// Serializable crowd agent snapshot. Active and Partial are stored as Int32 values, while speed,
/// position and velocity use the fixed-point Fix and FixVec3 types.
/// </summary>
[System.Serializable]
public struct DtCrowdAgent {
    public Int32 Active;
    public Int32 Partial;
    public Fix DesiredSpeed;
    public FixVec3 Position;
    public FixVec3 Velocity;
}
} // namespace LansaLix.Ares.Navigation


namespace LansaLix.Ares.Navigation {
/// <summary>
/// Pairs a raw Agents pointer with AgentCount; an IntPtr carries no length or type of its own, so
/// AgentCount is the only bound a reader has.
/// </summary>
[System.Serializable]
public struct DtCrowdAgentsResult {
    public IntPtr Agents;
    public Int32 AgentCount;
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
/// <summary>
/// Build result with a Success flag and an Int32 Error, plus two pointer-and-count pairs: one for
/// navmesh vertices and one for navmesh data with its length.
/// </summary>
[System.Serializable]
public struct DtGeneratedData {
    public Boolean Success;
    public Int32 Error;
    public IntPtr NavmeshVertices;
    public Int32 NumNavmeshVertices;
    public IntPtr NavmeshData;
    public Int32 NavmeshDataLength;
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
/// <summary>
/// Same shape as DtGeneratedData but for tile caches, with a single pointer, tileLayers, counted by
/// TileLayerCount; unlike its neighbours it has no [Serializable] attribute.
/// </summary>
public struct DtGeneratedTileCacheData {
    public Boolean Success;
    public Int32 Error;
    public Int32 TileLayerCount;
    public IntPtr tileLayers;
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
/// <summary>
/// Has the same four fields as DtRaycastQuery, including MaxPathPoints, but is a separate type.
/// </summary>
[System.Serializable]
public struct DtPathFindQuery {
    public FixVec3 Source;
    public FixVec3 Target;
    public FixVec3 FindNearestPolyExtent;
    public Int32 MaxPathPoints;
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
/// <summary>
/// PathPoints is a raw pointer whose only bound is NumPathPoints, and PathFound is reported
/// separately from that count.
/// </summary>
[System.Serializable]
public struct DtPathFindResult {
    public Boolean PathFound;
    public IntPtr PathPoints;
    public Int32 NumPathPoints;
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
[System.Serializable]
public struct DtRaycastQuery {
    public FixVec3 Source;
    public FixVec3 Target;
    public FixVec3 FindNearestPolyExtent;
    public Int32 MaxPathPoints;
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
[System.Serializable]
public struct DtRaycastResult {
    public Boolean Hit;
    public FixVec3 Position;
    public FixVec3 Normal;
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
[System.Serializable]
public unsafe partial struct DtTileCacheLayerHeader {
    public Int32 magic;
    public Int32 version;
    public Int32 tx;
    public Int32 ty;
    public Int32 tlayer;
    /// <summary>
    /// bmin and bmax are fixed buffers of three ints each, stored inline in the struct rather than
    /// as array references; reading them requires an unsafe context.
    /// </summary>
    public fixed int bmin[3];
    public fixed int bmax[3];
    /// <summary>
    /// Structs lay out fields in declaration order by default, so the mix of Int32, UInt16 and Byte
    /// fields sets this header's size and offsets, and reordering them changes both.
    /// </summary>
    public UInt16 hmin;
    public UInt16 hmax;
    /// <summary>
    /// width and height are single bytes, so each tops out at 255.
    /// </summary>
    public Byte width;
    public Byte height;
    public Byte minx;
    public Byte maxx;
    public Byte miny;
    public Byte maxy;
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
[System.Serializable]
public unsafe partial struct DtTileHeader {
    public Int32 magic;
    public Int32 version;
    public Int32 x;
    public Int32 y;
    public Int32 layer;
    public UInt32 userId;
    public Int32 polyCount;
    public Int32 vertCount;
    public Int32 maxLinkCount;
    public Int32 detailMeshCount;
    public Int32 detailVertCount;
    public Int32 detailTriCount;
    public Int32 bvNodeCount;
    public Int32 offMeshConCount;
    public Int32 offMeshBase;
    public Int32 walkableHeight;
    public Int32 walkableRadius;
    public Int32 walkableClimb;
    /// <summary>
    /// As in DtTileCacheLayerHeader, bmin and bmax are inline three-int fixed buffers.
    /// </summary>
    public fixed int bmin[3];
    public fixed int bmax[3];
    public Int32 bvQuantFactor;
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
/// <summary>
/// Unknown is -1, so 0 is already Windows_x64, and a zeroed field reads as that platform rather
/// than as Unknown.
/// </summary>
public enum NavMeshEnginePlatform : int {
    Unknown = -1,
    Windows_x64 = 0,
    Linux_x64 = 1
}
}

namespace LansaLix.Ares.Navigation {
/// <summary>
/// Holds raw pointers to vertices, indices and area bytes, each paired with its own length. The
/// struct neither pins nor owns that memory, so its pointers are only meaningful while the memory
/// they point to stays in place.
/// </summary>
public unsafe struct NavMeshInputData {
    public NavMeshTileBounds TileGeom;
    public FixVec3* Vertices;
    public Int32 VerticesLength;
    public Int32* Indices;
    public Int32 IndicesLength;
    public Byte* Areas;
    public Int32 AreasLength;
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
public enum NavMeshTileSetType : int {
    // Returned if an error occurred during tile set creation.
    Invalid = 0,
    // TileSet was created using Detour API.
    DetourTileSet = 1,
    // TileSet was created using DetourTileCache API.
    DetourCachedTileSet = 2
}
} // namespace LansaLix.Ares.Navigation

namespace LansaLix.Ares.Navigation {
/// <summary>
/// Only GROUND has an explicit value; the rest count up from it, with WATER at 1 and JUMP at 5.
/// </summary>
public enum NavPolyAreas : System.Byte {
    NAV_POLYAREA_GROUND = 0x00,
    NAV_POLYAREA_WATER,
    NAV_POLYAREA_ROAD,
    NAV_POLYAREA_DOOR,
    NAV_POLYAREA_GRASS,
    NAV_POLYAREA_JUMP,
}
}

namespace LansaLix.Ares.Navigation {
/// <summary>
/// Single-bit values from WALK (1) to DISABLED (16). NAV_POLYFLAGS_ALL is 65535, every bit of the
/// UInt16, including the 11 bits no member names.
/// </summary>
public enum NavPolyFlags : System.UInt16 {
    NAV_POLYFLAGS_WALK = 1 << 0,
    NAV_POLYFLAGS_SWIM = 1 << 1,
    NAV_POLYFLAGS_DOOR = 1 << 2,
    NAV_POLYFLAGS_JUMP = 1 << 3,
    NAV_POLYFLAGS_DISABLED = 1 << 4,
    NAV_POLYFLAGS_ALL = 65535,
}
}

namespace LansaLix.Ares.Navigation {
/// <summary>
/// Raw data pointer with its size; dataSize is an Int32, so it can describe at most 2,147,483,647,
/// about 2 GiB.
/// </summary>
public struct TileCacheData {
    public IntPtr data;
    public Int32 dataSize;
}
} // namespace LansaLix.Ares.Navigation
