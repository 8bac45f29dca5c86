using LansaLix.AnalyticsTracking;
using LansaLix.ArtemisServer;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares.Networking {
	/// <summary>
	/// Base of the game server deployments that run outside the cloud fleet (DeployServerLocal):
	/// the server talks to a MockGameLiftServer instead of the GameLift server sdk, and the
	/// deployment owns the Server it creates in Initialize.
	/// </summary>
	public abstract class DeployServerNonCloud : IDeployServer {
		protected Server _server;
		protected MockGameLiftServer _mockGameLift;
		protected readonly ServerConfig _config;
		protected readonly AnalyticsIdentity _analyticsIdentity = new AnalyticsIdentity();
		private bool _isProcessTerminating;
		// the world the deploy was started for, given to Initialize
		protected string _worldType = "";

		protected DeployServerNonCloud(ServerConfig config) {
			_config = config;
		}

		public abstract bool Initialize(string location, string serverInstanceId, string worldType, string apiKey, AssetLibrary assetLibraryOverride);
		public abstract void Shutdown();
		public abstract string GetGameSessionId();
		public abstract EnvironmentConfig GetEnvironmentConfig();

		public bool IsHub() {
			return string.Equals(_worldType, GameParameters.HubWorldParameter, System.StringComparison.OrdinalIgnoreCase);
		}

		public string GetHostInstanceId() {
			return GetLocalHostName();
		}

		public string GetLocalHostName() {
			return System.Environment.MachineName;
		}

		public string GetLocation() {
			return "local";
		}

		public bool IsShuttingDown() {
			return _isProcessTerminating || (_server != null && _server.IsStopping());
		}

		public bool AcceptPlayer(string playerSessionId) {
			return _mockGameLift.AcceptPlayer(playerSessionId);
		}

		public bool RemovePlayer(string playerSessionId) {
			return _mockGameLift.RemovePlayer(playerSessionId);
		}

		public NetworkStats GetNetworkStats() {
			return _server != null ? _server.GetNetworkStats() : new NetworkStats(0, 0);
		}

		/// <summary>
		/// Called by the mock GameLift when the backend starts a game session on this server.
		/// </summary>
		protected bool StartGameSession(GameParameter[] gameParameters, string gameSessionData) {
			if (_server == null) {
				Log.Error(LogGroups.Networking, "DeployServerNonCloud.StartGameSession: the server is not initialized");
				return false;
			}
			return _server.SetGameData(gameParameters, gameSessionData);
		}

		/// <summary>
		/// Called by the mock GameLift when the backend terminates this process.
		/// </summary>
		protected void OnProcessTerminate() {
			Log.Info(LogGroups.Networking, "DeployServerNonCloud.OnProcessTerminate");
			_isProcessTerminating = true;
			_server?.RequestShutdown(IDeployServer.ShutdownType.Termination);
		}

		protected void InitializeAnalytics(string serverInstanceId, string buildNumber) {
			_analyticsIdentity.SetCommonProperties(new AnalyticsEvent.CommonProperties {
				producerType = AnalyticsEvent.ProducerType.Server,
				buildNumber = buildNumber,
				producerId = serverInstanceId
			});
		}
	}
}
