/*
 * The mock game server's side of GameLift, talking to the mock backend over local HTTP in both
 * directions. The constructor starts a local listener and registers this object as its controller.
 * ProcessReady then posts the client UDP port and the listener's bound port, so the backend knows
 * where to call back. The backend later posts mockgamelift/gamesession, which HandleRequest passes
 * to the start callback, and mockgamelift/processterminate, which runs the terminate callback. The
 * player-session and ending calls are fire-and-forget posts whose results are only logged.
 * ProcessEnding also stops the listener, so no backend requests are handled after it.
 */
using System;
using System.Threading.Tasks;

namespace LansaLix.Ares.Networking {
	/// <summary>
	/// The game server's side of the mock GameLift: it tells MockGameLiftBackend, over the local
	/// HTTP requester, that the process is ready, ending, and which player sessions it accepts or
	/// removes, and it answers the backend's mockgamelift/gamesession and
	/// mockgamelift/processterminate requests on its own local listener.
	/// </summary>
	public sealed class MockGameLiftServer : IHttpListenerController {
		/// <summary>
		/// Returning true makes the gamesession reply a success. Returning false or throwing makes
		/// it an unhandled reply.
		/// </summary>
		public delegate bool StartGameSessionFn(GameParameter[] gameParameters, string gameSessionData);

		[Serializable]
		public sealed class ProcessReadyRequest {
			/// <summary>
			/// -1 marks a port that was never set.
			/// </summary>
			public int serverToClientUdpPort = -1;
			public int serverToGameLiftBackendHttpPort = -1;
		}

		[Serializable]
		public sealed class AcceptPlayerRequest {
			public string playerSessionId = "";
		}

		/// <summary>
		/// Each in-process server takes the first free port from the one given, so several servers
		/// can share one MockNetworkPorts.
		/// </summary>
		private const int ListenerPortRange = 100;

		private readonly string _gameSessionId;
		private readonly IHttpRequest _httpRequesterGameLift;
		private readonly HttpListenerBase _httpListener;
		private readonly Action _onProcessTerminate;
		private readonly StartGameSessionFn _onStartGameSession;

		public MockGameLiftServer(string gameSessionId, int listenerPort, IHttpRequest httpRequesterGameLift, HttpListenerBase httpListener,
			Action onProcessTerminate, StartGameSessionFn onStartGameSession) {
			_gameSessionId = gameSessionId;
			_httpRequesterGameLift = httpRequesterGameLift;
			_httpListener = httpListener;
			_onProcessTerminate = onProcessTerminate;
			_onStartGameSession = onStartGameSession;

			// Tries ports listenerPort through listenerPort + ListenerPortRange; for example, 7000
			// tries 7000 to 7100. If none is free, the error is only logged, and the controller is
			// still added.
			if (!_httpListener.Start(listenerPort, listenerPort + ListenerPortRange)) {
				Log.Error(LogGroups.Networking, $"MockGameLiftServer: no free port between {listenerPort} and {listenerPort + ListenerPortRange} (gameSessionId: {gameSessionId})");
			}
			_httpListener.AddController(this);
		}

		// GameLift server sdk ProcessReady
		public void ProcessReady(int serverToClientUdpPort) {
			// GetPort returns the port actually bound, which can be higher than listenerPort when
			// earlier ports were taken. That bound port is what gets reported to the backend.
			Log.Info(LogGroups.Networking, $"Join Server (2/12) Launch Server (2/4): Server telling the backend it is ready (gameSessionId: {_gameSessionId}, udp port: {serverToClientUdpPort}, http port: {_httpListener.GetPort()})");
			// The game session id in the route tells the backend which process is ready.
			_httpRequesterGameLift.Post(new RequestParams {
				route = "mockgamelift/processready/" + _gameSessionId,
				body = new ProcessReadyRequest {
					serverToClientUdpPort = serverToClientUdpPort,
					serverToGameLiftBackendHttpPort = _httpListener.GetPort()
				},
				onComplete = (result, body) => {
					// A failed ready call is only logged and never retried, so the backend will
					// not send this server a game session.
					if (!result.Success) {
						Log.Error(LogGroups.Networking, $"MockGameLiftServer.ProcessReady failed (gameSessionId: {_gameSessionId})");
					}
				}
			});
		}

		// GameLift server sdk ProcessEnding
		public void ProcessEnding() {
			Log.Info(LogGroups.Networking, $"MockGameLiftServer.ProcessEnding {_gameSessionId}");
			// Posted without onComplete, so the result is ignored.
			_httpRequesterGameLift.Post(new RequestParams {
				route = "mockgamelift/processending/" + _gameSessionId
			});
			// The check covers the case where Start found no free port and the listener never
			// started.
			if (_httpListener.IsListening()) {
				_httpListener.Stop();
			}
		}

		// GameLift server sdk AcceptPlayerSession; the backend's answer arrives later and is logged
		public bool AcceptPlayer(string playerSessionId) {
			// Returns true once the request is posted, not when the backend accepts it. A refusal
			// only shows up later as a warning.
			return PostPlayerSession("mockgamelift/acceptplayer/", playerSessionId);
		}

		// GameLift server sdk RemovePlayerSession
		public bool RemovePlayer(string playerSessionId) {
			return PostPlayerSession("mockgamelift/removeplayer/", playerSessionId);
		}

		private bool PostPlayerSession(string route, string playerSessionId) {
			// An empty or null id posts nothing and returns false. This is the only case where the
			// player calls report failure.
			if (string.IsNullOrEmpty(playerSessionId)) {
				return false;
			}
			_httpRequesterGameLift.Post(new RequestParams {
				route = route + _gameSessionId,
				body = new AcceptPlayerRequest { playerSessionId = playerSessionId },
				onComplete = (result, body) => {
					if (!result.Success) {
						Log.Warning(LogGroups.Networking, $"MockGameLiftServer: {route} refused player session {playerSessionId} (gameSessionId: {_gameSessionId})");
					}
				}
			});
			return true;
		}

		public bool CanHandleRequest(string route) {
			// Matching with EndsWith lets the routes carry any prefix the listener adds.
			return route.EndsWith("mockgamelift/gamesession") || route.EndsWith("mockgamelift/processterminate");
		}

		public Task<HttpReply> HandleRequest(HttpRequestBase.RequestNonCloudParams request) {
			if (request.endpoint.EndsWith("mockgamelift/gamesession")) {
				// gameSession may be null, which the null-conditional log and the check below
				// allow for.
				var gameSession = JsonSerializerShared.Deserialize<MockGameLiftBackend.GameSession>(request.body, null);
				Log.Info(LogGroups.Networking, $"Join Server (3/12) Start Game (2/3): Server asked to begin a game (gameSessionId: {_gameSessionId}, world: {gameSession?.GetWorld()})");
				try {
					// Exceptions from the start callback are caught, so a failed start becomes an
					// unhandled reply rather than a fault in the listener.
					if (gameSession != null && _onStartGameSession(gameSession.gameParameters, gameSession.gameSessionData)) {
						return Task.FromResult(HttpReply.CreateSuccess());
					}
				}
				catch (Exception e) {
					Log.Error(LogGroups.Networking, $"MockGameLiftServer: the game session failed to start (gameSessionId: {_gameSessionId}): {e}");
				}
				return Task.FromResult(HttpReply.CreateUnhandled());
			}

			// Only routes accepted by CanHandleRequest get here, so anything that is not
			// gamesession is processterminate.
			Log.Info(LogGroups.Networking, $"MockGameLiftServer.ProcessTerminate {_gameSessionId}");
			_onProcessTerminate?.Invoke();
			return Task.FromResult(HttpReply.CreateSuccess());
		}
	}
}
