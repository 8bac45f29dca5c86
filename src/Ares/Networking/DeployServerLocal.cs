/*
 * Runs one game server inside the local process for a single game session. The constructor wires a
 * MockGameLiftServer that talks to the mock backend over local HTTP. Initialize builds the Server
 * with a replay-wrapped local UDP server and a null websocket, binds it to a port in the
 * configured range, starts analytics, starts a coroutine that updates the server each frame, and
 * reports the chosen port through ProcessReady. Shutdown stops the coroutine, then the server,
 * then reports ProcessEnding; it tolerates a missing server or coroutine.
 */
using System;
using System.Collections;
using LansaLix.ArtemisServer;
using UnityEngine;
using LansaLix.SharedDataLoader;


namespace LansaLix.Ares.Networking { 
	public class DeployServerLocal: DeployServerNonCloud {
		private string _gameSessionId = "";
		private MockNetworkPorts _mockNetworkPorts;
		/// <summary>
		/// Sent to the Server as versionNumber in Initialize, while _buildNumber only goes to
		/// analytics.
		/// </summary>
		public const string DefaultBuildNumber = "unknownlocal";
		/// <summary>
		/// Public and writable, so the range can be changed before Initialize, which reads both
		/// bounds.
		/// </summary>
		public int PortRangeMinimum = 7000;
		public int PortRangeMaximum = 8000;
		/// <summary>
		/// Set by Initialize and cleared by Shutdown.
		/// </summary>
		private Coroutine _coroutine;
		private EnvironmentConfig _environmentConfig;
		private string _serverInstanceId = "";
		private string _buildNumber;

		private LocalHttpRequest _httpRequesterGameLift;
		private IHttpRequest _httpRequestGeneral;
		private IHttpRequest _httpRequestPlayerService;
		private BackendPartyService.OnSetPartyId _onSetPartyId;
		private OfflineType _offlineType;
		private string _serverPlayerIdOverride;

		public DeployServerLocal(
			string gameSessionId,
			MockNetworkPorts mockNetworkPorts,
			int backendGameLiftPort,
			EnvironmentConfig.IReadonly environmentConfig,
			ServerConfig config,
			string buildNumber,
			IHttpRequest httpRequestGeneral,
			IHttpRequest httpRequestPlayerService,
			BackendPartyService.OnSetPartyId onSetPartyId,
			OfflineType offlineType,
			string serverPlayerIdOverride) 
				: base(config) {

			var httpRequesterGameLift = new LocalHttpRequest(mockNetworkPorts, backendGameLiftPort);
			var httpListener = new HttpListenerLocal(mockNetworkPorts);

			// The mock server reaches the backend through httpRequesterGameLift on the backend's
			// HTTP port, and receives OnProcessTerminate and StartGameSession as callbacks.
			_mockGameLift = new MockGameLiftServer(gameSessionId, 44391, httpRequesterGameLift, httpListener, this.OnProcessTerminate, StartGameSession);
			_mockNetworkPorts = mockNetworkPorts;
			_gameSessionId = gameSessionId;
			// GetEnvironmentConfig returns this Copy() result rather than the read-only view
			// passed in.
			_environmentConfig = environmentConfig.Copy();
			_buildNumber = buildNumber;
			_httpRequesterGameLift = httpRequesterGameLift;
			_httpRequestGeneral = httpRequestGeneral;
			_httpRequestPlayerService = httpRequestPlayerService;
			_onSetPartyId = onSetPartyId;
			_offlineType = offlineType;
			_serverPlayerIdOverride = serverPlayerIdOverride;
		}

		/// <summary>
		/// Returns false without starting the loop when no port in the range is free; on success
		/// the update coroutine is running and the mock server has been told the port.
		/// </summary>
		public override bool Initialize(string location, string serverInstanceId, string worldType, string apiKey, AssetLibrary assetLibraryOverride) {
			_serverInstanceId = serverInstanceId;
			_worldType = worldType;

			Log.Info(LogGroups.Networking, "DeployServerLocal.Initialize");

			// Without an override, a client asset library is created here.
			var assetLibrary = assetLibraryOverride ?? AppStartupSystem.CreateClientAssetLibrary();
			var networkParams = new Server.InitParams {
				deployServer = this,
				httpRequestGeneral = _httpRequestGeneral,
				httpRequestGameLiftBackend = _httpRequesterGameLift,
				httpRequestPlayer = _httpRequestPlayerService,
				onSetPartyId = _onSetPartyId,
				udpServer = new UdpServerReplay(new UdpServerLocal(_mockNetworkPorts)),
				webSocket = new NullServerWebSocket(),
				assetLibrary = assetLibrary,
				config = _config,
				versionNumber = DefaultBuildNumber,
				serverInstanceId = _serverInstanceId,
				worldType = worldType,
				apiKey = apiKey,
				offlineType = _offlineType,
				serverPlayerIdOverride = _serverPlayerIdOverride,
				analyticsIdentity = _analyticsIdentity,
			};
			_server = new Server(networkParams);

			// On failure, analytics, the coroutine and ProcessReady are all skipped.
			if(!_server.SetPort(PortRangeMinimum, PortRangeMaximum)) {
				Log.Error(LogGroups.Networking, $"Could not instantiate server - no valid port between {PortRangeMinimum} and {PortRangeMaximum} could be found!");
				return false;
			}

			InitializeAnalytics(serverInstanceId, _buildNumber);

			// Server updates are driven by a coroutine on GlobalMonoBehavior, once per frame.
			_coroutine = GlobalMonoBehavior.Inst.StartCoroutine(RunServer());
			// Must follow SetPort, since it reports the port that SetPort chose.
			_mockGameLift.ProcessReady(_server.GetPort());
			return true;
		}

		/// <summary>
		/// Loops until Shutdown stops the coroutine. Each update runs in the Artemis thread
		/// context, is skipped once the server is stopping, and an exception is logged without
		/// ending the loop, so the next frame tries again.
		/// </summary>
		private IEnumerator RunServer() {
			while (true) {
				try {
					if (_server != null && !_server.IsStopping()) {
						using (new ThreadUtil.Context(ThreadUtil.ArtemisContext)) {
							_server.Update();
						}
					}
				}
				catch (Exception e) {
					Log.Error(LogGroups.Networking, $"Server.Update exception: {e}");
				}
				yield return null;
			}
		}

		/// <summary>
		/// Order: stop the update loop, then stop the server, then tell the mock server the process
		/// is ending.
		/// </summary>
		public override void Shutdown() {
			Log.Info(LogGroups.Networking, "DeployServerLocal.Shutdown");
			
			if(_coroutine != null) {
				GlobalMonoBehavior.Inst.StopCoroutine(_coroutine);
				_coroutine = null;
			}
			
			_server?.Stop();
			_mockGameLift.ProcessEnding();
		}

		public override string GetGameSessionId() {
			return _gameSessionId;
		}

		public override EnvironmentConfig GetEnvironmentConfig() {
			return _environmentConfig;
		}
	}
}
