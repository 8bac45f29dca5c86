/*
 * Runs a local mock of the game-session backend: it picks the HTTP requester used for player and
 * party calls, starts a local HTTP listener on the configured port, and builds a
 * MockGameLiftBackend on top of both. The mock backend gets LaunchServer and CreateRequester as
 * callbacks, so when it needs a game server it calls back here to build a DeployServerLocal from
 * the stored ports, configs, build number and requesters. Both constructors end in Init, the only
 * place the fields are set. A server player id override reaches only servers launched after it is
 * set.
 */
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.Networking {
	public sealed class BackendDeployServersLocal : IBackendDeployServersLocal {
		private BackendGameLiftConfig _backendConfig;
		private EnvironmentConfig _envConfig;
		private ServerConfig _serverConfig;
		private OfflineType _offlineType;
		private string _buildNumber;
		private MockNetworkPorts _mockNetworkPorts;
		private MockGameLiftBackend _mockGameLift;
		private AssetLibrary _clientAssetLibrary;
		/// <summary>
		/// Holds the party-service requester given to Init and is passed to each launched server as
		/// its general requester.
		/// </summary>
		private IHttpRequest _httpRequestGeneral;
		private IHttpRequest _httpRequestPlayerService;
		/// <summary>
		/// Null when built by the first constructor.
		/// </summary>
		private BackendPartyService.OnSetPartyId _onSetPartyId;
		/// <summary>
		/// Stays null until SetServerPlayerIdOverride stores a non-empty value.
		/// </summary>
		private string _serverPlayerIdOverride;

		public BackendDeployServersLocal(
			MockNetworkPorts mockNetworkPorts,
			EnvironmentConfig environmentConfig,
			BackendGameLiftConfig backendConfig,
			ServerConfig serverConfig,
			bool isOfflineMode,
			string buildNumber,
            MockDataController mockDataController,
            AssetLibrary clientAssetLibrary) {

			// Player requests go to the real backend unless mockBackend is set; in that case they
			// go through LocalHttpRequest on backendConfig.port, the same port Init starts its
			// listener on.
			IHttpRequest httpRequestPlayerService;
            if (!backendConfig.mockBackend) {
                var dataController = CreateRealBackendHttpRequest(environmentConfig, backendConfig);
                httpRequestPlayerService = dataController;
            } else {
                IHttpRequest localHttpRequest = new LocalHttpRequest(mockNetworkPorts, backendConfig.port);
                httpRequestPlayerService = localHttpRequest;
            }
			// In this mode party calls share the player-service requester.
			IHttpRequest httpRequestPartyService = httpRequestPlayerService;

			// This constructor only yields OfflineMode or None; OfflineSoloRun comes only from the
			// other constructor.
			var offlineType = isOfflineMode ? OfflineType.OfflineMode : OfflineType.None;
			Init(mockNetworkPorts, environmentConfig, backendConfig, serverConfig, offlineType, buildNumber, httpRequestPlayerService, httpRequestPartyService, null, mockDataController, clientAssetLibrary);
		}
		/// <summary>
		/// Offline solo runs: player requests always go to the local listener on the backend port,
		/// while party requests use the caller's requester and the party-id callback is kept.
		/// </summary>
		public BackendDeployServersLocal(
			MockNetworkPorts mockNetworkPorts,
			EnvironmentConfig environmentConfig,
			BackendGameLiftConfig backendConfig,
			ServerConfig serverConfig,
			string buildNumber,
			IHttpRequest httpRequestPartyService,
			BackendPartyService.OnSetPartyId onSetPartyId,
            MockDataControllerClientOfflineSoloRun mockDataController,
            AssetLibrary clientAssetLibrary) {

			IHttpRequest localHttpRequest = new LocalHttpRequest(mockNetworkPorts, backendConfig.port);
            Init(mockNetworkPorts, environmentConfig, backendConfig, serverConfig, OfflineType.OfflineSoloRun, buildNumber, localHttpRequest, httpRequestPartyService, onSetPartyId, mockDataController, clientAssetLibrary);
        }

        /// <summary>
        /// Stores the settings that LaunchServer reads whenever the mock backend calls it, then
        /// starts the listener and builds the mock backend on it.
        /// </summary>
        private void Init(
			MockNetworkPorts mockNetworkPorts,
			EnvironmentConfig environmentConfig,
			BackendGameLiftConfig backendConfig,
			ServerConfig serverConfig,
			OfflineType offlineType,
			string buildNumber,
			IHttpRequest httpRequestPlayerService,
			IHttpRequest httpRequestPartyService,
			BackendPartyService.OnSetPartyId onSetPartyId,
            MockDataController mockDataController,
            AssetLibrary clientAssetLibrary) {

			_backendConfig = backendConfig;
			_envConfig = environmentConfig;
			_serverConfig = serverConfig;
			_offlineType = offlineType;
			_buildNumber = buildNumber;
			_mockNetworkPorts = mockNetworkPorts;
            _clientAssetLibrary = clientAssetLibrary;
            _httpRequestGeneral = httpRequestPartyService;
			_httpRequestPlayerService = httpRequestPlayerService;
			_onSetPartyId = onSetPartyId;

			// Listens on the same port that the mock-mode LocalHttpRequest instances target.
			var listener = new HttpListenerLocal(mockNetworkPorts);
			listener.Start(backendConfig.port);

			_mockGameLift = new MockGameLiftBackend(
				listener,
				httpRequestPlayerService,
				httpRequestPartyService,
				onSetPartyId,
				LaunchServer,
				CreateRequester,
				false,
				buildNumber,
                mockDataController,
                clientAssetLibrary);
		}

		/// <summary>
		/// Asks the mock backend for its port; LaunchServer passes this value to every server it
		/// builds.
		/// </summary>
		public int GetHttpPort() {
			return _mockGameLift.GetHttpPort();
		}

		/// <summary>
		/// Set-once: the first non-empty value wins, later calls are ignored, and null or empty
		/// never clears it. Example: "a" then "b" leaves "a".
		/// </summary>
		public void SetServerPlayerIdOverride(string serverPlayerIdOverride) {
			if (string.IsNullOrEmpty(_serverPlayerIdOverride) && !string.IsNullOrEmpty(serverPlayerIdOverride)) {
				_serverPlayerIdOverride = serverPlayerIdOverride;
			}
		}

		/// <summary>
		/// Builds a new DeployServerLocal per launch and starts it with empty location and api key,
		/// a new GUID as server instance id, and the client asset library. The result is
		/// Initialize's flag, false when no port in its range was free.
		/// </summary>
		private bool LaunchServer(string gameSessionId, int gameLiftPort, string world) {
			var deployServer = new DeployServerLocal(gameSessionId, _mockNetworkPorts, _mockGameLift.GetHttpPort(), _envConfig, _serverConfig,
				_buildNumber, _httpRequestGeneral, _httpRequestPlayerService, _onSetPartyId, _offlineType, _serverPlayerIdOverride);
			return deployServer.Initialize("", GuidProvider.Runtime.CreateGuid(false), world, "", _clientAssetLibrary);
		}

		/// <summary>
		/// Each call makes a new LocalHttpRequest for the given port over the shared mock ports.
		/// </summary>
		private HttpRequestBase CreateRequester(int port) {
			return new LocalHttpRequest(_mockNetworkPorts, port);
		}

        /// <summary>
        /// Root overrides are read from the copied backend config and written into
        /// environmentConfig before UnityHttpRequest is built from it, so the requester uses the
        /// overridden roots.
        /// </summary>
        private static IHttpRequest CreateRealBackendHttpRequest(EnvironmentConfig environmentConfig, BackendGameLiftConfig.IReadonly backendConfigRo) {
            var backendConfig = backendConfigRo.Copy();
            if (backendConfig.hasBackendRootOverride) {
                environmentConfig.apiRootCore = backendConfig.backendRootOverride;
            }

            if (backendConfig.hasBackendRootOtherOverride) {
                environmentConfig.apiRootOther = backendConfig.backendRootOtherOverride;
            }

            // Before returning, asks for authentication data as player "gameServer" with an empty
            // api key.
            var unityHttpRequest = new UnityHttpRequest(environmentConfig, "unknownlocal");
            ((IHttpRequest)unityHttpRequest).GetAuthenticationData(new HttpRequestBase.AuthenticationRequestData {
                ApiKey = "",
                PlayerId = "gameServer",
            }, 1, null);
            return unityHttpRequest;
        }
    }
}
