/*
 * Emulates a game-server fleet backend in-process by serving HTTP routes on a shared listener:
 * client placement and join requests, callbacks from launched server processes, and per-player
 * activity records. A createplacement request is given default parameters and optional
 * daily-challenge data. It then goes either to the resume-save path or to
 * StartGameSessionPlacement, which reuses a world server with free slots or launches one through
 * the supplied callback. For a new server it waits until that server posts processready with its
 * ports, then posts the game session to it. All state lives in memory in _servers, _pendingServer,
 * _isResumeMpLocked and _playerActivityDict, shared by every request handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LansaLix.ReplaySystem;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares.Networking
{
	// backend GameLift can fulfill GameLift requests locally
	public sealed class MockGameLiftBackend : IHttpListenerController
	{
		/// <summary>
		/// Factory for the requester used to post to a launched server; it receives the server's
		/// backend HTTP port reported through OnProcessReady.
		/// </summary>
		public delegate HttpRequestBase CreateRequester(int port);
		/// <summary>
		/// Called once per newly launched session with its id, the next port from
		/// _nextServerGameLiftPort and the world name; the returned bool is not read here.
		/// </summary>
		public delegate bool LaunchServer(string gameSessionId, int gameLiftPort, string world);

		private HttpListenerBase _httpListener = null;
		/// <summary>
		/// A session built for a non-hub, non-reserving placement that was neither launched nor
		/// added to _servers; HandleRequest_JoinGameSession consumes it on the next join and clears
		/// it, and a later such placement overwrites it.
		/// </summary>
		private GameSession _pendingServer = null;
		private LaunchServer _launchServerFn;
		private CreateRequester _createRequesterFn;
		/// <summary>
		/// Sessions that have been launched; every lookup scans this list linearly and
		/// RemoveSession is the only place entries leave it.
		/// </summary>
		private List<GameSession> _servers = new List<GameSession>();
		private BackendPlayerService _playerService;
		private BackendPartyService _partyService;
		private bool _waitToLaunchServer;
		/// <summary>
		/// Set while a resume-save placement runs so a second one waits for it to finish (up to
		/// 5000) before proceeding.
		/// </summary>
		private bool _isResumeMpLocked;
		/// <summary>
		/// Port handed to the next launched server, incremented after each launch so ports are
		/// never reused within this instance, e.g. 44391 for the first server and 44392 for the
		/// second.
		/// </summary>
		private int _nextServerGameLiftPort = 44391;
		private MockDataController _mockDataController;
		private AssetLibrary _assetLibrary;
		/// <summary>
		/// Player id to serialized ActivityWrapper JSON; entries are rewritten on PUT and removed
		/// when found stale on GET or on a matching DELETE.
		/// </summary>
		private Dictionary<string, string> _playerActivityDict = new();
 		/// <summary>
 		/// In-memory record of one launched server; also reused as the POST body in
 		/// StartGameSession, where only gameParameters and gameSessionData are filled.
 		/// </summary>
 		public sealed class GameSession
		{
			public HttpRequestBase httpRequester;
			public GameParameter[] gameParameters;
			/// <summary>
			/// Returns an empty string when there are no parameters or no world entry, so callers
			/// can compare it without null checks.
			/// </summary>
			public string GetWorld()
			{
				var worldParameter = gameParameters?.GetParameter(GameParameterKey.World);
				return worldParameter?.value ?? string.Empty;
			}
			public string gameSessionId = string.Empty;
			/// <summary>
			/// Stays -1 until OnProcessReady stores the real port; StartGameSessionPlacement polls
			/// for it to become non-negative.
			/// </summary>
			public int serverToClientUdpPort = -1;
			public int serverToGameLiftBackendHttpPort = -1;
			public string gameSessionData = "";
			public List<PlayerSession> players = new List<PlayerSession>();
		}
		/// <summary>
		/// One reserved client slot on a server; the session id is a generated GUID string that the
		/// client presents when it connects.
		/// </summary>
		public sealed class PlayerSession
		{
			public string playerId = string.Empty;
			public string playerSessionId = string.Empty;
		}

		/// <summary>
		/// Requires an already listening listener and registers this controller, the mock data
		/// controller and an authenticate controller on it. The asset library is initialized here
		/// because later daily-challenge placements read global game data from it.
		/// </summary>
		public MockGameLiftBackend(HttpListenerBase httpListener,
			IHttpRequest httpRequestPlayerService,
			IHttpRequest httpRequestPartyService,
			BackendPartyService.OnSetPartyId setOnSetPartyId,
			LaunchServer launchServerFn,
			CreateRequester createRequesterFn,
			bool waitToLaunchServer,
			string buildNumber,
			MockDataController mockDataController,
			AssetLibrary assetLibrary)
		{
			Log.Assert(LogGroups.Networking, httpListener.IsListening());
			Log.Info(LogGroups.Networking, $"Backend GameLift listening to port: {httpListener.GetPort()}");
			_httpListener = httpListener;
			_httpListener.AddController(this);
			_httpListener.AddController(mockDataController);
			_httpListener.AddController(new MockAuthenticateController(buildNumber));
			_launchServerFn = launchServerFn;
			_createRequesterFn = createRequesterFn;
			_waitToLaunchServer = waitToLaunchServer;
			_playerService = new BackendPlayerService(httpRequestPlayerService);
			_partyService = new BackendPartyService(httpRequestPartyService, setOnSetPartyId);
			_mockDataController = mockDataController;
			_assetLibrary = assetLibrary;
			_assetLibrary.Initialize();
		}
		public HttpListenerBase GetHttpListener() => _httpListener;
		public int GetHttpPort() => _httpListener.GetPort();
		/// <summary>
		/// With a non-empty playerSessionId the gameSessionId is ignored and the first server
		/// holding that player session wins. Otherwise the id is matched case-insensitively with
		/// SingleOrDefault, which throws if two sessions share an id. The assert fires on a miss
		/// unless expectToFind is false.
		/// </summary>
		private GameSession FindSession(string gameSessionId, string playerSessionId = "", bool expectToFind = true)
		{
			GameSession foundServer = null;
			if (!string.IsNullOrEmpty(playerSessionId))
			{
				foreach (var server in _servers)
				{
					if (server.players.Exists(p => p.playerSessionId.Equals(playerSessionId, StringComparison.InvariantCultureIgnoreCase)))
					{
						foundServer = server;
						break;
					}
				}
			}
			else
			{
				foundServer = _servers.SingleOrDefault(server => server.gameSessionId.Equals(gameSessionId, StringComparison.InvariantCultureIgnoreCase));
			}
			Log.Assert(LogGroups.Networking, foundServer != null || !expectToFind);
			return foundServer;
		}
		/// <summary>
		/// Returns the first server whose world matches case-insensitively and that has fewer
		/// players than its max count, e.g. a hub capped at 30 with 29 players is joinable and at
		/// 30 it is not; a max count read as 0 makes a server never joinable.
		/// </summary>
		private GameSession FindSessionAvailableToJoin(string world)
		{
			foreach (var server in _servers)
			{
				var maxPlayerCount = server.gameParameters.GetParameter(GameParameterKey.MaxPlayerCount).GetValueAsInt(0);
				if (server.GetWorld().Equals(world, StringComparison.InvariantCultureIgnoreCase) && server.players.Count < maxPlayerCount)
				{
					return server;
				}
			}
			return null;
		}
		/// <summary>
		/// Only servers that carry a save game id and allow more than one player count as
		/// resumable, and their party id must equal the requested one exactly; an empty party id
		/// returns null after the assert.
		/// </summary>
		private GameSession FindResumeMpSessionAvailableToJoin(string partyId)
		{
			Log.Assert(LogGroups.Networking, !string.IsNullOrEmpty(partyId));
			if (string.IsNullOrEmpty(partyId)) return null;
			foreach (var server in _servers)
			{
				var saveGameId = server.gameParameters.GetParameter(GameParameterKey.SaveGameId).GetValueAsString(string.Empty);
				var maxPlayerCount = server.gameParameters.GetParameter(GameParameterKey.MaxPlayerCount).GetValueAsInt(0);
				if (!string.IsNullOrEmpty(saveGameId) && maxPlayerCount > 1)
				{
					var serverPartyId = server.gameParameters.GetParameter(GameParameterKey.PartyId).GetValueAsString(string.Empty);
					if (serverPartyId != partyId) continue;
					return server;
				}
			}
			return null;
		}
		/// <summary>
		/// Case-insensitive match on the player session id; a null server yields null instead of
		/// throwing.
		/// </summary>
		private static PlayerSession FindPlayerSession(GameSession server, string playerSessionId) => server?.players.FirstOrDefault(playerSession => playerSession.playerSessionId.Equals(playerSessionId, StringComparison.InvariantCultureIgnoreCase));
		private static PlayerSession FindPlayer(GameSession server, string playerId) => server?.players.FirstOrDefault(playerSession => playerSession.playerId.Equals(playerId, StringComparison.InvariantCultureIgnoreCase));
		/// <summary>
		/// Tears a session down: closes its requester, posts the terminate route through
		/// ProcessTerminate and drops it from _servers; used for launch or start failures and when
		/// a server reports it is ending.
		/// </summary>
		private void RemoveSession(GameSession server)
		{
			server.httpRequester?.Close();
			ProcessTerminate(server);
			_servers.Remove(server);
		}
		/// <summary>
		/// Turns the callback-based player service into an awaitable through a
		/// TaskCompletionSource. A sheet is returned only when the call succeeded and the player
		/// has exactly one abbreviated character; zero or several characters give null.
		/// </summary>
		private async Task<CharacterSheetWrapper.IAbbreviated> GetCharacterSheet(string playerId)
		{
			CharacterSheetWrapper.IAbbreviated characterSheet = null;
			TaskCompletionSource<(RequestResult, CharacterSheetListWrapper.IAbbreviated)> characterTcs = new();
			_playerService.GetCharactersAbbreviated(new BackendPlayerService.PlayerRequestData { playerId = playerId },
				(RequestResult result, CharacterSheetListWrapper.IAbbreviated characters) =>
				{
					characterTcs.SetResult((result, characters));
				});
			var (characterResults, characterSheetIab) = await characterTcs.Task.RecPlayAwait(5_000);
			if (characterResults.Success && characterSheetIab != null && characterSheetIab.GetEnumerableCharactersAbbreviated().Count() == 1)
			{
				characterSheet = characterSheetIab.GetEnumerableCharactersAbbreviated().First();
			}
			Log.Assert(LogGroups.Networking, characterSheet != null);
			return characterSheet;
		}
		/// <summary>
		/// Finds or launches a server for the world, starts a game on a newly launched one, then
		/// reserves player sessions for the initiator and party members. Failures return an empty
		/// wrapper rather than null. The hub and reservePlayerSessions flags decide whether the
		/// call stops early without any player sessions.
		/// </summary>
		public async Task<GamePlacementWrapper> StartGameSessionPlacement(GameParameter[] gameParameters, string gameSessionData, string playerId, bool reservePlayerSessions, string[] partyMemberIds = null)
		{
			var worldParam = gameParameters?.GetParameter(GameParameterKey.World);
			Log.Assert(LogGroups.Networking, worldParam != null);
			if (worldParam == null)
			{
				Log.Error(LogGroups.Networking, "No 'world' parameter found when starting game session placement");
				return new GamePlacementWrapper(); // fails to find a server, player will have a request timeout
			}
			Log.Info(LogGroups.Networking, $"Join Server (2/12): Backend StartGameSessionPlacement (world: {worldParam.value}, playerId: {playerId})");
			var server = FindSessionAvailableToJoin(worldParam.value);
			// Remembered before server is reassigned, so that only a freshly launched server gets
			// the gamesession post further down.
			var createNewServer = (server == null);
			if (server == null)
			{
				server = new GameSession();
				server.gameSessionId = GuidProvider.Runtime.CreateGuid();
				server.gameParameters = gameParameters;
				server.gameSessionData = gameSessionData;
				if (!worldParam.value.Equals("hub", StringComparison.OrdinalIgnoreCase) && !reservePlayerSessions)
				{
					// when joining a group at the hub (reservePlayerSessions == false), we find all the players in the server before calling StartGameSessionPlacement()
					// there's no need to launch a server, just one of the client connection sequence, after which we'll change the server and re-connect all players
					// on the other hand, a new client to a server always calls StartGameSessionPlacement() without reservePlayerSessions first
					// in such a case we need to start a server and 'start a game session' before reservePlayerSessions can take effect
					_pendingServer = server;
					// we return a game session id so that the client doesn't timeout while waiting for the connection to the client
					return new GamePlacementWrapper() { gameSessionId = server.gameSessionId };
				}
				// Added before launching so that OnProcessReady's FindSession can locate it when
				// the server calls back with its ports.
				_servers.Add(server);
				Log.Info(LogGroups.Networking, $"Join Server (2/12) Launch Server (1/4): Backend launching a new server (world: {worldParam.value}, playerId: {playerId}, gameSessionId: {server.gameSessionId})");
				_launchServerFn(server.gameSessionId, _nextServerGameLiftPort, server.GetWorld());
				++_nextServerGameLiftPort;

				// -1 is passed when configured to wait for the server or when waiting for a
				// debugger; otherwise the launch gets 90 000.
				int waitForServerTimeout = (_waitToLaunchServer || CoreUtilShared.IsWaitForDebugger()) ? -1 : 90_000;
				await CoreUtilShared.WaitUntil(() => { return server.serverToClientUdpPort >= 0; }, 25, waitForServerTimeout).RecPlayAwait(5_000);
				// The wait only watched the UDP port, so both ports are checked again; either
				// still at -1 means the server never reported ready and the session is discarded.
				if (server.serverToClientUdpPort < 0 || server.serverToGameLiftBackendHttpPort < 0)
				{
					Log.Error(LogGroups.Networking, $"Failed to launch server (world: {worldParam.value}, playerId: {playerId}, gameSessionId: {server.gameSessionId})");
					RemoveSession(server);
					return new GamePlacementWrapper();
				}
				Log.Info(LogGroups.Networking, $"Join Server (2/12) Launch Server (4/4): Backend launched a new server (world: {worldParam.value}, playerId: {playerId}, gameSessionId: {server.gameSessionId})");
			}
			Log.Info(LogGroups.Networking, $"Join Server (3/12): Backend found a server for the player to join (world: {worldParam.value}, playerId: {playerId}, gameSessionId: {server.gameSessionId})");
			Log.Info(LogGroups.Networking, $"Server {server.gameSessionId} MockGameLift http requests will go to backend port {server.serverToGameLiftBackendHttpPort}");
			// Created for reused servers as well, replacing any requester they already had.
			server.httpRequester = _createRequesterFn(server.serverToGameLiftBackendHttpPort);
			if (createNewServer)
			{
				if (!await StartGameSession(server).RecPlayAwait(5_000))
				{
					Log.Info(LogGroups.Networking, $"Server failed to start game (world: {worldParam.value}, playerId: {playerId}, gameSessionId: {server.gameSessionId})");
					RemoveSession(server);
					return new GamePlacementWrapper();
				}
			}
			// Only a reused server reaches this branch for a non-hub, non-reserving placement,
			// because a new server in that case returned earlier as pending; the caller gets an
			// empty wrapper with no player sessions.
			if (!worldParam.value.Equals("hub", StringComparison.OrdinalIgnoreCase) && !reservePlayerSessions)
			{
				// when joining a group at the hub (reservePlayerSessions == false), we find all the players in the server before calling StartGameSessionPlacement()
				// there's no need to give new player sessions, just one of the client connection sequence, after which we'll change the server and re-connect all players
				return new GamePlacementWrapper();
			}
			Log.Assert(LogGroups.Networking, FindPlayer(server, playerId) == null);
			// MockGameLift player sessions equate to a client connection, players can join and leave a server
			// MockGameLift will report how many players are connected to a server so we can make sure we don't exceed the maximum player count
			var allPlayerIds = new HashSet<string>();
			// The initiator is always included, so desktopPlayerSessions is never empty on this
			// path.
			allPlayerIds.Add(playerId); // note this will attempt to create a player session for the initiator, so returning desktopPlayerSessions can fill this up with the player starting the join
			if (partyMemberIds != null)
			{
				foreach (var partyMemberId in partyMemberIds)
				{
					allPlayerIds.Add(partyMemberId);
				}
			}
			var result = new GamePlacementWrapper() {
				ip = string.Empty,
				port = server.serverToClientUdpPort,
				gameSessionId = server.gameSessionId
			};
			// create a player session for each of the player ids that will join the server
			foreach (var allPlayerId in allPlayerIds)
			{
				var playerSession = new PlayerSession {
					playerId = allPlayerId,
					playerSessionId = GuidProvider.Runtime.CreateGuid()
				};
				server.players.Add(playerSession);
				result.desktopPlayerSessions.Add(playerSession.playerId, playerSession.playerSessionId);
				// Set only for a single player, e.g. a solo join gets playerSessionId directly
				// while a party of two gets ids only through desktopPlayerSessions.
				if (allPlayerIds.Count == 1)
				{
					// when only one player, also give them the playerSessionId directly so they can skip the 'featch player session' step when they join
					result.playerSessionId = playerSession.playerSessionId;
				}
				Log.Info(LogGroups.Networking, $"Join Server (4/12): Backend sending client game session to join (world: {worldParam.value}, playerId: {allPlayerId}, gameSessionId: {server.gameSessionId}, udp server port: {server.serverToClientUdpPort}, playerSessionId: {playerSession.playerSessionId})");
			}
			return result;
		}
		/// <summary>
		/// The assert on a missing server applies only when the request has no player id. The work
		/// is synchronous and is wrapped in a completed task.
		/// </summary>
		public Task<GamePlacementWrapper> CreatePlayerSession(BackendGameServerService.GamePlacementRequestData gamePlacementRequest)
		{
			var world = gamePlacementRequest.gameParameters?.GetParameter(GameParameterKey.World);
			Log.Info(LogGroups.Networking, $"MockGameLiftBackend.CreatePlayerSession: {world?.value ?? "no world specified"} gameSessionId: {gamePlacementRequest.gameSessionId}, playerSessionId: {gamePlacementRequest.playerSessionId}");
			var server = FindSession(gamePlacementRequest.gameSessionId, gamePlacementRequest.playerSessionId, string.IsNullOrEmpty(gamePlacementRequest.playerId));
			return Task.FromResult(CreatePlayerSession(server, gamePlacementRequest.playerId, gamePlacementRequest.playerSessionId));
		}
		/// <summary>
		/// Reuses a session reserved earlier when the given playerSessionId matches exactly
		/// (case-sensitive here, unlike FindSession), otherwise adds a fresh one. A null server
		/// yields port -1, an empty game session id and an empty player session id, which the join
		/// handler turns into an unhandled reply.
		/// </summary>
		public GamePlacementWrapper CreatePlayerSession(GameSession server, string playerId, string playerSessionId)
		{
			var playerSession = new PlayerSession();
			if (server != null)
			{
				var foundPlayerSession = server.players.FirstOrDefault(p => p.playerSessionId == playerSessionId);
				if (foundPlayerSession != null)
				{
					// there is already a player session created for this player id (it was created when StartGameSessionPlacement() was called)
					playerSession.playerId = playerId;
					playerSession.playerSessionId = foundPlayerSession.playerSessionId;
				}
				else
				{
					Log.Assert(LogGroups.Networking, FindPlayer(server, playerId) == null);
					// create a player session for the player
					// the server checks for duplicate player sessions, we should avoid those for now
					playerSession = new PlayerSession {
						playerId = playerId,
						playerSessionId = GuidProvider.Runtime.CreateGuid()
					};
					server.players.Add(playerSession);
				}
			}
			return new GamePlacementWrapper {
				ip = string.Empty,
				port = server != null ? server.serverToClientUdpPort : -1,
				gameSessionId = server != null ? server.gameSessionId : string.Empty,
				playerSessionId = playerSession.playerSessionId,
				desktopPlayerSessions = new Dictionary<string, string>() { { playerId, playerSession.playerSessionId } }
			};
		}
		/// <summary>
		/// Posts the game parameters and session data to the server's gamesession route and waits
		/// for the callback to flip hasReply. Success requires both a reply and a successful
		/// result. Without a requester nothing is posted and the method returns false once the wait
		/// ends.
		/// </summary>
		private async Task<bool> StartGameSession(GameSession server)
		{
			Log.Info(LogGroups.Networking, $"Join Server (3/12) Start Game (1/3): Backend requesting the server to begin a game (world: {server.GetWorld()}, gameSessionId: {server.gameSessionId})");
			var gameSessionStarted = false;
			var hasReply = false;
			server.httpRequester?.Post(new RequestParams
			{
				route = "mockgamelift/gamesession",
				body = new GameSession {
					gameParameters = server.gameParameters,
					gameSessionData = server.gameSessionData
				},
				onComplete = (RequestResult result, string body) =>
				{
					hasReply = true;
					gameSessionStarted = result.Success;
				}
			});
			// 60 000 normally; -1 when waiting for a debugger.
			int waitForGameStartedTimeout = (CoreUtilShared.IsWaitForDebugger()) ? -1 : 60_000; 
			await CoreUtilShared.WaitUntil(() => { return hasReply; }, 25, waitForGameStartedTimeout).RecPlayAwait(5_000);
			var success = hasReply && gameSessionStarted;
			var gameSessionStartedString = success ? string.Empty : $" (hasReply {hasReply}, gameSessionStarted {gameSessionStarted})";
			Log.Info(LogGroups.Networking, $"Join Server (3/12) Start Game (3/3): Backend received notification that the server to began the game (success: {success}{gameSessionStartedString}, world: {server.GetWorld()}, gameSessionId: {server.gameSessionId})");
			return success;
		}
		/// <summary>
		/// Posts without a completion handler and does not wait for any reply.
		/// </summary>
		private void ProcessTerminate(GameSession server)
		{
			Log.Info(LogGroups.Networking, $"MockGameLiftBackend.ProcessTerminate {server.gameSessionId} {server.GetWorld()}");
			server.httpRequester?.Post(new RequestParams
			{
				route = "mockgamelift/processterminate"
			});
		}
		/// <summary>
		/// Filling in the ports is what releases the wait in StartGameSessionPlacement. An unknown
		/// id only trips the assert and changes nothing; the second assert expects each session to
		/// be readied once.
		/// </summary>
		public void OnProcessReady(string gameSessionId, int serverToClientUdpPort, int serverToGameLiftBackendHttpPort)
		{
			Log.Info(LogGroups.Networking, $"Join Server (2/12) Launch Server (3/4): Backend received notification that the server is ready (gameSessionId: {gameSessionId})");
			var session = FindSession(gameSessionId);
			if (session != null)
			{
				Log.Assert(LogGroups.Networking, session.serverToClientUdpPort < 0 && session.serverToGameLiftBackendHttpPort < 0);
				session.serverToClientUdpPort = serverToClientUdpPort;
				session.serverToGameLiftBackendHttpPort = serverToGameLiftBackendHttpPort;
			}
		}
		public void OnProcessEnding(string gameSessionId)
		{
			Log.Info(LogGroups.Networking, $"MockGameLiftBackend.OnProcessEnding {gameSessionId}");
			// Iterates backwards because RemoveSession deletes from _servers inside the loop.
			for (int i = _servers.Count - 1; i >= 0; --i)
			{
				if (_servers[i].gameSessionId.Equals(gameSessionId, StringComparison.InvariantCultureIgnoreCase))
				{
					RemoveSession(_servers[i]);
				}
			}
		}
		// GameLift client sdk AcceptPlayerSession
		public bool AcceptPlayer(string gameSessionId, string playerSessionId)
		{
			Log.Info(LogGroups.Networking, $"Join Server (12/12): Backend received notification from server a player has joined (gameSessionId: {gameSessionId}, playerSessionId: {playerSessionId})");
			bool success = true;
			var server = FindSession(gameSessionId);
			if (server != null)
			{
				var playerSession = FindPlayerSession(server, playerSessionId);
				if (playerSession == null)
				{
					Log.Warning(LogGroups.Networking, "Player session not found: " + playerSessionId);
					success = false;
				}
			}
			else
			{
				Log.Warning(LogGroups.Networking, "Game session not found: " + gameSessionId);
				success = false;
			}
			return success;
		}
		// GameLift client sdk RemovePlayerSession
		public bool RemovePlayer(string gameSessionId, string playerSessionId)
		{
			Log.Info(LogGroups.Networking, $"MockGameLiftBackend.RemovePlayer {gameSessionId} {playerSessionId}");
			bool success = true;
			var server = FindSession(gameSessionId);
			if (server != null)
			{
				var playerSession = FindPlayerSession(server, playerSessionId);
				if (playerSession != null)
				{
					server.players.Remove(playerSession);
				}
				else
				{
					Log.Warning(LogGroups.Networking, "Player session not found: " + playerSessionId);
					success = false;
				}
			}
			else
			{
				Log.Warning(LogGroups.Networking, "Game session not found: " + gameSessionId);
				success = false;
			}
			return success;
		}

		/// <summary>
		/// Checks the same routes in the same order as HandleRequest, discarding the extracted ids.
		/// </summary>
		public bool CanHandleRequest(string route) 
		{
			if (CanHandleRequest_CreateGameSessionPlacement(route)) return true;
			if (CanHandleRequest_JoinGameSession(route)) return true;
			if (CanHandleRequest_OnProcessReady(route, out _)) return true;
			if (CanHandleRequest_OnProcessEnding(route, out _)) return true;
			if (CanHandleRequest_AcceptPlayer(route, out _)) return true;
			if (CanHandleRequest_RemovePlayer(route, out _)) return true;
			if (CanHandleRequest_PlayerActivity(route, out _)) return true;
			return false;
		}

		/// <summary>
		/// The first matching route wins. The route patterns are unanchored, so the order matters:
		/// a route matching several patterns goes to the earliest one. Routes that match none
		/// return an unhandled reply.
		/// </summary>
		public async Task<HttpReply> HandleRequest(HttpRequestBase.RequestNonCloudParams request) 
		{
			if (CanHandleRequest_CreateGameSessionPlacement(request.endpoint)) return await HandleRequest_CreateGameSessionPlacement(request).RecPlayAwait(5_000);
			if (CanHandleRequest_JoinGameSession(request.endpoint)) return await HandleRequest_JoinGameSession(request).RecPlayAwait(5_000);
			string gameSessionId = string.Empty;
			string playerId;
			if (CanHandleRequest_OnProcessReady(request.endpoint, out gameSessionId)) return HandleRequest_OnProcessReady(gameSessionId, request);
			if (CanHandleRequest_OnProcessEnding(request.endpoint, out gameSessionId)) return HandleRequest_OnProcessEnding(gameSessionId, request);
			if (CanHandleRequest_AcceptPlayer(request.endpoint, out gameSessionId)) return HandleRequest_AcceptPlayer(gameSessionId, request);
			if (CanHandleRequest_RemovePlayer(request.endpoint, out gameSessionId)) return HandleRequest_RemovePlayer(gameSessionId, request);
			if (CanHandleRequest_PlayerActivity(request.endpoint, out playerId)) return HandleRequest_PlayerActivity(playerId, request);
			return HttpReply.CreateUnhandled();
		}

		private bool CanHandleRequest_CreateGameSessionPlacement(string route) 
		{
			// Suffix match only, so any prefix before the route is accepted.
			return route.EndsWith("/games/createplacement");
		}
		
		/// <summary>
		/// Builds the placement: requires a world parameter and serializes resume-save requests
		/// through _isResumeMpLocked. It adds a default max player count, optionally attaches a run
		/// id and a daily challenge, then dispatches to the resume-save path or
		/// StartGameSessionPlacement. A null placement becomes an unhandled reply.
		/// </summary>
		private async Task<HttpReply> HandleRequest_CreateGameSessionPlacement(HttpRequestBase.RequestNonCloudParams request) 
		{
			var requestData = JsonSerializerShared.Deserialize<BackendGameServerService.GamePlacementRequestData>(request.body, null);
			var worldParameter = requestData.gameParameters?.GetParameter(GameParameterKey.World);
			if (worldParameter == null)
			{
				Log.Error(LogGroups.Networking, $"No 'world' specified in CreateGameSessionPlacement request");
				return HttpReply.CreateUnhandled();
			}
			bool isResumMpSaveGame = requestData.IsResumeMpSaveGame();
			// Waits up to 5000 for another resume-save placement to release the lock, then gives
			// up with an unhandled reply.
			if (isResumMpSaveGame && _isResumeMpLocked)
			{
				await CoreUtilShared.WaitUntil(() => { return !_isResumeMpLocked; }, 25, 5000).RecPlayAwait(5_000);
				if (_isResumeMpLocked)
				{
					Log.Info(LogGroups.Networking, $"CreateGameSessionPlacement ResumeMpSaveGame aborted because locked: {requestData.playerId}");
					return HttpReply.CreateUnhandled();
				}
			}
			if (isResumMpSaveGame)
			{
				_isResumeMpLocked = true;
			}
			var maxPlayerCount = requestData.gameParameters?.GetParameter(GameParameterKey.MaxPlayerCount);
			// Defaults the max player count to 30 for the hub and 1 for every other world;
			// FindSessionAvailableToJoin and FindResumeMpSessionAvailableToJoin read it later.
			if (maxPlayerCount == null)
			{
				var parameters = new List<GameParameter>(requestData.gameParameters);
				parameters.Add(new GameParameter
				{
					name = GameParameterKey.MaxPlayerCount.GetName(),
					value = (worldParameter.value.Equals("hub", StringComparison.OrdinalIgnoreCase) ? (30).ToString() : 1.ToString()) // using this to indicate number of possible players per server
				});
				requestData.gameParameters = parameters.ToArray();
			}
			var gameSessionData = new GameSessionDataWrapper
			{
				partyInformationJson = requestData.partyInformationJson
			};

			// Each daily-challenge placement gets a fresh random run id appended to its
			// parameters.
			if (requestData.gameParameters?.GetParameter(GameParameterKey.IsDailyChallenge).GetValueAsBool(false) == true)
			{
				var runParameter = new GameParameter();
				runParameter.name = GameParameterKey.RunId.GetName();
				runParameter.value = Guid.NewGuid().ToString();
				var parameters = new List<GameParameter>(requestData.gameParameters);
				parameters.Add(runParameter);
				requestData.gameParameters = parameters.ToArray();

				DailyChallenge[] challenges = null;
				if (requestData.IsRandomDailyChallengeRequestCheat())
				{
					var challengeGenerationData = _assetLibrary.GetOrLoadGlobalGameData().GetDailyChallengeGenerationData();
					LansaLix.Ares.SharedSOs.StageMutatorData auditionedMutator = null;
					var mutatorOverrideName = requestData.gameParameters?.GetParameter(GameParameterKey.MutatorOverride).GetValueAsString(string.Empty);
					// The override mutator is used only when the asset library resolves the name;
					// otherwise the generator receives null for it.
					if (mutatorOverrideName != null && _assetLibrary.TryGetData(mutatorOverrideName, out LansaLix.Ares.SharedSOs.StageMutatorData overrideMutatorData))
					{
						auditionedMutator = overrideMutatorData;
					}
					challenges = MockDataController.GenerateDailyChallenges(SystemTime.DateTime.UtcNow, challengeGenerationData.StageMutatorDatas, auditionedMutator, challengeGenerationData.VillainDatas, challengeGenerationData.CharacterClassDatas, challengeGenerationData.TrinketDatas, challengeGenerationData.StageBookDatas, out string _);
				}
				else
				{
					//NOTE: For now, world 0 is fine on this mock!
					challenges = MockDataController.GetDailyChallenges(0);
				}
				// An empty member list counts as a party of one, e.g. three member ids select the
				// challenge for partySize 3; when no challenge matches, dailyChallengeJson is left
				// unset.
				var partySize = requestData.partyMemberPlayerIds.Length > 0 ? requestData.partyMemberPlayerIds.Length : 1;
				var daliyChallenge = challenges.SingleOrDefault(c => c.partySize == partySize);
				if (daliyChallenge != null)
				{
					gameSessionData.dailyChallengeJson = JsonSerializerShared.Serialize(daliyChallenge);
				}
			}
			var gameSessionDataJson = JsonSerializerShared.Serialize(gameSessionData);
			GamePlacementWrapper gamePlacement = null;
			if (isResumMpSaveGame)
			{
				gamePlacement = await HandleRequest_CreateGameSessionPlacement_ResumeMpSaveGame(requestData, gameSessionDataJson).RecPlayAwait(5_000);
			}
			else
			{
				gamePlacement = await StartGameSessionPlacement(requestData.gameParameters, gameSessionDataJson, requestData.playerId, requestData.reservePlayerSessions, requestData.partyMemberPlayerIds).RecPlayAwait(5_000);
			}
			// The lock is released after the placement completes, whether or not a placement was
			// produced.
			if (isResumMpSaveGame)
			{
				Log.Assert(LogGroups.Networking, _isResumeMpLocked);
				_isResumeMpLocked = false;
			}
			// Only the resume-save path returns null; StartGameSessionPlacement returns an empty
			// wrapper on failure.
			if (gamePlacement == null)
			{
				return HttpReply.CreateUnhandled();
			}
			return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(gamePlacement));
		}
		/// <summary>
		/// The first resuming player, found when no resumable server has this party id, leaves
		/// their old party and creates the requested party. Their other members are moved into it
		/// when they have no party or already belong to it. Later players must already be members,
		/// else null. The player then joins the existing server or launches one.
		/// </summary>
		private async Task<GamePlacementWrapper> HandleRequest_CreateGameSessionPlacement_ResumeMpSaveGame(BackendGameServerService.GamePlacementRequestData requestData, string gameSessionData)
		{
			GamePlacementWrapper gamePlacement = null;
			var server = FindResumeMpSessionAvailableToJoin(requestData.partyId);
			bool isFirstResumingPlayer = (server == null);
			var playerCharacterSheet = await GetCharacterSheet(requestData.playerId).RecPlayAwait(5_000);
			if (playerCharacterSheet == null)
			{
				return null;
			}
			if (isFirstResumingPlayer)
			{
				if (!string.IsNullOrEmpty(playerCharacterSheet.PartyId))
				{
					// leave party of other players
					var changeRequestData = new BackendPartyService.PartyRequestData
					{
						partyId = playerCharacterSheet.PartyId,
						playerId = requestData.playerId,
						characterId = playerCharacterSheet.CharacterId
					};
					TaskCompletionSource<(RequestResult, PartyWrapper)> leavePartyTcs = new();
					_partyService.RemovePartyMember(changeRequestData, (RequestResult result, PartyWrapper party) =>
					{
						leavePartyTcs.SetResult((result, party));
					});
					await leavePartyTcs.Task.RecPlayAwait(5_000);
				}
				// create a party for the player
				{
					var changeRequestData = new BackendPartyService.PartyRequestData
					{
						newPartyId = requestData.partyId,
						playerId = requestData.playerId,
						characterId = playerCharacterSheet.CharacterId,
						characterDisplayName = playerCharacterSheet.CharacterIdentityRo.DisplayName
					};
					TaskCompletionSource<(RequestResult, PartyWrapper)> createPartyTcs = new();
					_partyService.CreateParty(changeRequestData, (RequestResult result, PartyWrapper party) =>
					{
						createPartyTcs.SetResult((result, party));
					});
					var (_, partyWrapper) = await createPartyTcs.Task.RecPlayAwait(5_000);
					Log.Assert(LogGroups.Networking, partyWrapper != null && partyWrapper.partyId == requestData.partyId);
				}
				// create parties for the other players in the server
				foreach (var otherPlayerId in requestData.partyMemberPlayerIds)
				{
					// The initiator was handled above and is skipped when listed among the party
					// members.
					if (requestData.playerId.Equals(otherPlayerId, StringComparison.OrdinalIgnoreCase)) continue;
					var otherPlayerCharacterSheet = await GetCharacterSheet(otherPlayerId).RecPlayAwait(5_000);
					if (otherPlayerCharacterSheet == null) continue;
					// Members already in some other party are left where they are.
					if (string.IsNullOrEmpty(otherPlayerCharacterSheet.PartyId) || otherPlayerCharacterSheet.PartyId == requestData.partyId)
					{
						var changeRequestData = new BackendPartyService.PartyRequestData
						{
							partyId = string.IsNullOrEmpty(otherPlayerCharacterSheet.PartyId) ? "none" : otherPlayerCharacterSheet.PartyId,
							newPartyId = requestData.partyId,
							characterId = otherPlayerCharacterSheet.CharacterId,
							characterDisplayName = otherPlayerCharacterSheet.CharacterIdentityRo.DisplayName,
							playerId = otherPlayerId
						};
						TaskCompletionSource<(RequestResult, PartyWrapper)> changePartyTcs = new();
						_partyService.ChangeParty(changeRequestData, (RequestResult result, PartyWrapper party) =>
						{
							changePartyTcs.SetResult((result, party));
						});
						await changePartyTcs.Task.RecPlayAwait(5_000);
					}
				}
			}
			else
			{
				// check if existing player in this party
				var getPartyTcs = new TaskCompletionSource<PartyWrapper>();
				_partyService.GetParty(new BackendPartyService.PartyRequestData { partyId = requestData.partyId }, (RequestResult result, PartyWrapper party) =>
				{
					getPartyTcs.SetResult(party);
				});
				var foundParty = await getPartyTcs.Task.RecPlayAwait(5_000);
				// A missing or empty party yields null, which the caller turns into an unhandled
				// reply.
				if (foundParty == null || foundParty.members.Length == 0)
				{
					return null;
				}
				// A player not in the party is treated as a late join request and refused with
				// null.
				var foundExistingPlayer = foundParty.members.Where(x => x.playerId.Equals(requestData.playerId, StringComparison.InvariantCultureIgnoreCase)).Any();
				if (!foundExistingPlayer)
				{
					// if we didn't find an existing player, then we must have gotten some latent join requests
					return null;
				}
			}

			if (server != null)
			{
				// use the game session found by checking existing players
				var playerSession = FindPlayer(server, requestData.playerId);
				if (playerSession != null)
				{
					requestData.playerSessionId = playerSession.playerSessionId;
				}
				gamePlacement = CreatePlayerSession(server, requestData.playerId, requestData.playerSessionId);
			}
			else
			{
				// start the mock game lift client dll
				requestData.reservePlayerSessions = true;
				requestData.partyMemberPlayerIds = new string[] { requestData.playerId };
				gamePlacement = await StartGameSessionPlacement(requestData.gameParameters, gameSessionData, requestData.playerId, requestData.reservePlayerSessions, requestData.partyMemberPlayerIds).RecPlayAwait(5_000);
			}
			return gamePlacement;
		}
		private bool CanHandleRequest_JoinGameSession(string route)
		{
			return route.EndsWith("/games/join");
		}
		
		/// <summary>
		/// Consumes a pending placement by calling StartGameSessionPlacement with a reservation,
		/// reusing only the pending session's parameters (the pending object itself is never added
		/// to _servers). Otherwise it creates or reuses a player session on an existing server.
		/// </summary>
		private async Task<HttpReply> HandleRequest_JoinGameSession(HttpRequestBase.RequestNonCloudParams request) 
		{
			GamePlacementWrapper gamePlacement = null;
			var requestData = JsonSerializerShared.Deserialize<BackendGameServerService.GamePlacementRequestData>(request.body, null);
			if (_pendingServer != null && _pendingServer.gameParameters != null)
			{
				// server has already been created and is waiting for a player to join
				gamePlacement = await StartGameSessionPlacement(_pendingServer.gameParameters, "", requestData.playerId, true).RecPlayAwait(5_000);
				_pendingServer = null;
			}
			else
			{
				// server has already been created and a player session should be created for this player
				gamePlacement = await CreatePlayerSession(requestData).RecPlayAwait(5_000);
			}
			// Rejects a placement without a usable port or player session id, e.g. the port -1
			// that CreatePlayerSession returns when no server was found.
			if (gamePlacement.port == -1 || string.IsNullOrEmpty(gamePlacement.playerSessionId))
			{
				return HttpReply.CreateUnhandled();
			}
			return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(gamePlacement));
		}
		
		private bool CanHandleRequest_OnProcessReady(string route, out string gameSessionId) 
		{
			// Process-ready ids allow hyphens, as do the ending, accept and remove patterns, so
			// hyphenated ids match those routes too.
			var match = Regex.Match(route, @"/mockgamelift/processready/([\w-]+)");
			// Captures the id segment after the prefix, e.g. "/mockgamelift/processready/ab-12"
			// gives "ab-12"; the match stops at the next slash.
			gameSessionId = match.Success ? match.Groups[1].Value : string.Empty;
			return match.Success;
		}
		
		private HttpReply HandleRequest_OnProcessReady(string gameSessionId, HttpRequestBase.RequestNonCloudParams request) 
		{
			// The body carries the UDP port for clients and the HTTP port this backend uses to
			// reach the server.
			var processReadyRequest = JsonSerializerShared.Deserialize<MockGameLiftServer.ProcessReadyRequest>(request.body, null);
			OnProcessReady(gameSessionId, processReadyRequest.serverToClientUdpPort, processReadyRequest.serverToGameLiftBackendHttpPort);
			return HttpReply.CreateSuccess("");
		}
		
		private bool CanHandleRequest_OnProcessEnding(string route, out string gameSessionId)
		{
			var match = Regex.Match(route, @"/mockgamelift/processending/([\w-]+)");
			gameSessionId = match.Success ? match.Groups[1].Value : string.Empty;
			return match.Success;
		}
		
		private HttpReply HandleRequest_OnProcessEnding(string gameSessionId, HttpRequestBase.RequestNonCloudParams request) 
		{
			// Always replies with success, even when no session had that id.
			OnProcessEnding(gameSessionId);
			return HttpReply.CreateSuccess("");
		}
		
		private bool CanHandleRequest_AcceptPlayer(string route, out string gameSessionId) 
		{
			var match = Regex.Match(route, @"/mockgamelift/acceptplayer/([\w-]+)");
			gameSessionId = match.Success ? match.Groups[1].Value : string.Empty;
			return match.Success;
		}
		
		private HttpReply HandleRequest_AcceptPlayer(string gameSessionId, HttpRequestBase.RequestNonCloudParams request) 
		{
			// A reply is successful only when both the game session and the player session exist.
			var requestData = JsonSerializerShared.Deserialize<MockGameLiftServer.AcceptPlayerRequest>(request.body, null);
			if (AcceptPlayer(gameSessionId, requestData.playerSessionId))
			{
				return HttpReply.CreateSuccess("");
			}
			return HttpReply.CreateUnhandled();
		}
		
		private bool CanHandleRequest_RemovePlayer(string route, out string gameSessionId)
		{
			var match = Regex.Match(route, @"/mockgamelift/removeplayer/([\w-]+)");
			gameSessionId = match.Success ? match.Groups[1].Value : string.Empty;
			return match.Success;
		}
		
		private HttpReply HandleRequest_RemovePlayer(string gameSessionId, HttpRequestBase.RequestNonCloudParams request) 
		{
			// The remove route reuses the accept request type for its body, reading only
			// playerSessionId.
			var requestData = JsonSerializerShared.Deserialize<MockGameLiftServer.AcceptPlayerRequest>(request.body, null);
			if (RemovePlayer(gameSessionId, requestData.playerSessionId))
			{
				return HttpReply.CreateSuccess("");
			}
			return HttpReply.CreateUnhandled();
		}
		
		private bool CanHandleRequest_PlayerActivity(string route, out string playerId) 
		{
			// Also matches longer routes such as "/players/p-1/activityreset" or
			// "/players/p-1/activity/s-1", which the handler tells apart by method and suffix.
			var match = Regex.Match(route, @"/players/([\w-]+)/activity");
			playerId = match.Success ? match.Groups[1].Value : string.Empty;
			return match.Success;
		}
		
		/// <summary>
		/// GET returns the stored activity while it is fresh. A PUT ending in activityreset clears
		/// the server and player session ids, and any other PUT stores the body with the current
		/// time. DELETE removes the entry when the route's session id matches the stored server id
		/// or no id is given. GET and PUT are compared case-sensitively, delete is not.
		/// </summary>
		private HttpReply HandleRequest_PlayerActivity(string playerId, HttpRequestBase.RequestNonCloudParams request) 
		{
			if (request.requestMethod == "GET")
			{
				if (_playerActivityDict.ContainsKey(playerId))
				{
					var activityWrapper = JsonSerializerShared.Deserialize<ActivityWrapper>(_playerActivityDict[playerId], null);
					if (activityWrapper?.activity != null)
					{
						// the real backend will ignore an old stale activity if it has not been refreshed in some time
						const int maxActivityAgeInMinutes = 15;
						// An activity stamped 10:00 becomes stale at 10:15, since the comparison
						// uses less-than-or-equal.
						var isActivityStale = activityWrapper.activity.timestamp.AddMinutes(maxActivityAgeInMinutes) <= SystemTime.DateTime.UtcNow;
						// A stale entry is dropped and the request falls through to an unhandled
						// reply, like a player with no activity.
						if (isActivityStale)
						{
							_playerActivityDict.Remove(playerId);
						}
						else
						{
							return HttpReply.CreateSuccess(JsonSerializerShared.Serialize(activityWrapper));
						}
					}
				}
			}
			else if (request.requestMethod == "PUT")
			{
				if (request.endpoint.EndsWith("activityreset"))
				{
					if (_playerActivityDict.TryGetValue(playerId, out var activityJson) && activityJson != null)
					{
						var activityWrapper = JsonSerializerShared.Deserialize<ActivityWrapper>(activityJson, null);
						// The timestamp is kept, so a reset does not extend how long the entry
						// counts as fresh.
						activityWrapper.activity.serverInstanceId = string.Empty;
						activityWrapper.activity.playerSessionId = string.Empty;
						_playerActivityDict[playerId] = JsonSerializerShared.Serialize(activityWrapper);
						return HttpReply.CreateSuccess("");
					}
				}
				else
				{
					// The server-side time overrides any timestamp sent in the body.
					var activity = JsonSerializerShared.Deserialize<Activity>(request.body, null);
					activity.timestamp = SystemTime.DateTime.UtcNow;
					var activityWrapperJson = JsonSerializerShared.Serialize(new ActivityWrapper { activity = activity });
					_playerActivityDict[playerId] = activityWrapperJson;
					return HttpReply.CreateSuccess("");
				}
			}
			else if (request.requestMethod.Equals("delete", StringComparison.InvariantCultureIgnoreCase))
			{
				if (_playerActivityDict.ContainsKey(playerId))
				{
					// For "/players/p/activity/s-1" this gives "s-1"; a route without a trailing
					// id gives an empty string, which removes the entry unconditionally.
					var match = Regex.Match(request.endpoint, @"/activity/([\w-]+)");
					var gameSessionId = match.Success ? match.Groups[1].Value : string.Empty;
					var activityWrapper = JsonSerializerShared.Deserialize<ActivityWrapper>(_playerActivityDict[playerId], null);
					if ((activityWrapper?.activity != null && activityWrapper.activity.serverInstanceId.Equals(gameSessionId, StringComparison.OrdinalIgnoreCase)) || string.IsNullOrEmpty(gameSessionId))
					{
						_playerActivityDict.Remove(playerId);
					}
					// else the server instance id stored server doesn't match any activity and we have no data to return
				}
			}
			// Reached by GET misses, stale entries, resets with nothing stored and every DELETE,
			// including those that removed an entry.
			return HttpReply.CreateUnhandled();
		}
	}
}
