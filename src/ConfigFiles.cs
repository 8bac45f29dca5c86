/*
 * Holds settings for the client, the GameLift backend and the server. Each is a set of public
 * fields filled from JSON, with a read-only interface, a field-by-field Copy, preset factories,
 * and static helpers that load, save and locate its file. GetConfigFilePath reads the file path
 * from that config's command-line switch and returns an empty string when the switch is missing.
 * The path then goes to LoadFromFile along with a fallback instance. LoadFromFile returns that
 * fallback on any read or parse error, and during replay playback it adds "-Playback" to the log
 * config's file postfix.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using LansaLix.Ares.Networking;
using LansaLix.ReplaySystem;
using UnityEngine;
using IO = LansaLix.ReplaySystem.IO;

namespace LansaLix
{
    /// <summary>
    /// The nested IReadonly interface exposes only getters and Copy, so code holding the interface
    /// cannot assign the public fields directly.
    /// </summary>
    public sealed class ClientConfig : ClientConfig.IReadonly
    {
        public interface IReadonly
        {
            ClientConfig Copy();
            ServerConfig.ServerType GetServerType();
            string GetPlayerId();
            bool IsMockBackend();
            bool HasBackendGameLiftIpAddress();
            string GetBackendGameLiftIpAddress();
            bool IsAutoplay();
            bool IsForceSaveGame();
            string GetForceSaveGamePath();
            bool IsSupportMultipleClientsRunning();
            bool IsForceOffline();
        }

        public static readonly string DefaultPlayerId = "player-111";
        /// <summary>
        /// Command-line switch whose value GetConfigFilePath returns as the client config path.
        /// </summary>
        public static readonly string CmdLineArg = "-client-config";

        public bool mockBackend = false;
        public ServerConfig.ServerType serverType = ServerConfig.ServerType.Local;
        public bool isRemoteDesktop = false;
        public int backendGameLiftPort = BackendGameLiftConfig.DefaultPort;
        /// <summary>
        /// HasBackendGameLiftIpAddress reports this flag, not the address string, so an address can
        /// be present while the flag stays false.
        /// </summary>
        public bool hasBackendGameLiftIpAddress = false;
        public string backendGameLiftIpAddress = "";
        /// <summary>
        /// The override flags and root strings travel as separate fields. The strings start at
        /// ServerConfig's defaults, so they hold a value even while their flag is false.
        /// </summary>
        public bool hasBackendRootOverride = false;
        public bool hasBackendRootOtherOverride = false;
        public string backendRootOverride = ServerConfig.DefaultBackendRootOverride;
        public string backendRootOtherOverride = ServerConfig.DefaultBackendRootOtherOverride;
        public string playerId = DefaultPlayerId;
        public string forceSaveGamePath = "";
        public bool supportMultipleClientsRunning = false;
        public bool forceOffline = false;
        /// <summary>
        /// autoplayConfig answers IsAutoplay. The two jitter settings and logConfig are the nested
        /// objects that the full constructor runs through their Copy methods.
        /// </summary>
        public AutoplayConfig autoplayConfig = new AutoplayConfig();
        public NetworkFilterJitter.Settings simulateSendLatency = new NetworkFilterJitter.Settings();
        public NetworkFilterJitter.Settings simulateReceiveLatency = new NetworkFilterJitter.Settings();
        public LogConfig logConfig = new LogConfig();

        /// <summary>
        /// Keeps all field initialisers as they are. The CreateDefault presets start from this
        /// constructor, and Json.NET uses it as well because it is the public parameterless one.
        /// </summary>
        public ClientConfig()
        {
        }
        
        /// <summary>
        /// Assigns every field from its argument; isRemote is stored in isRemoteDesktop.
        /// autoplayConfig is stored as given, while the jitter settings go through Copy and
        /// logConfig through Copy(null).
        /// </summary>
        public ClientConfig(
            bool mockBackend,
            ServerConfig.ServerType serverType,
            bool isRemote,
            int backendGameLiftPort,
            bool hasBackendGameLiftIpAddress,
            string backendGameLiftIpAddress,
            bool hasBackendRootOverride,
            bool hasBackendRootOtherOverride,
            string backendRootOverride,
            string backendRootOtherOverride,
            string playerId,
            string forceSaveGamePath,
            bool supportMultipleClientsRunning,
            bool forceOffline,
            AutoplayConfig autoplayConfig,
            NetworkFilterJitter.Settings simulateSendLatency,
            NetworkFilterJitter.Settings simulateReceiveLatency,
            LogConfig logConfig)
        {
            this.mockBackend = mockBackend;
            this.serverType = serverType;
            this.isRemoteDesktop = isRemote;
            this.backendGameLiftPort = backendGameLiftPort;
            this.hasBackendGameLiftIpAddress = hasBackendGameLiftIpAddress;
            this.backendGameLiftIpAddress = backendGameLiftIpAddress;
            this.hasBackendRootOverride = hasBackendRootOverride;
            this.hasBackendRootOtherOverride = hasBackendRootOtherOverride;
            this.backendRootOverride = backendRootOverride;
            this.backendRootOtherOverride = backendRootOtherOverride;
            this.playerId = playerId;
            this.forceSaveGamePath = forceSaveGamePath;
            this.supportMultipleClientsRunning = supportMultipleClientsRunning;
            this.forceOffline = forceOffline;
            this.autoplayConfig = autoplayConfig;
            this.simulateSendLatency = simulateSendLatency.Copy();
            this.simulateReceiveLatency = simulateReceiveLatency.Copy();
            this.logConfig = logConfig.Copy(null);
        }

        public ServerConfig.ServerType GetServerType() => this.serverType;
        public string GetPlayerId() => this.playerId;
        public bool IsMockBackend() => this.mockBackend;
        public bool HasBackendGameLiftIpAddress() => this.hasBackendGameLiftIpAddress;
        public string GetBackendGameLiftIpAddress() => this.backendGameLiftIpAddress;
        public bool IsAutoplay() => autoplayConfig.IsAutoplay();
        /// <summary>
        /// A null, empty or whitespace-only path means no forced save; any other string turns it
        /// on.
        /// </summary>
        public bool IsForceSaveGame() => !string.IsNullOrWhiteSpace(this.forceSaveGamePath);
        public string GetForceSaveGamePath() => this.forceSaveGamePath;
        public bool IsSupportMultipleClientsRunning() => this.supportMultipleClientsRunning;
        public bool IsForceOffline() => this.forceOffline;

        /// <summary>
        /// Builds the copy through the full constructor, which handles the latency and log
        /// settings. autoplayConfig is copied here because the constructor stores it as passed.
        /// </summary>
        public ClientConfig Copy()
        {
            ClientConfig copy = new ClientConfig(
                this.mockBackend,
                this.serverType,
                this.isRemoteDesktop,
                this.backendGameLiftPort,
                this.hasBackendGameLiftIpAddress,
                this.backendGameLiftIpAddress,
                this.hasBackendRootOverride,
                this.hasBackendRootOtherOverride,
                this.backendRootOverride,
                this.backendRootOtherOverride,
                this.playerId,
                this.forceSaveGamePath,
                this.supportMultipleClientsRunning,
                this.forceOffline,
                this.autoplayConfig.Copy(),
                this.simulateSendLatency,
                this.simulateReceiveLatency,
                this.logConfig);
            return copy;
        }
        
        /// <summary>
        /// The server type stays Local from the field default, so this preset differs from a plain
        /// new ClientConfig only in mockBackend.
        /// </summary>
        public static ClientConfig CreateDefaultLocal()
        {
            var defaultConfig = new ClientConfig();
            defaultConfig.mockBackend = true;
            return defaultConfig;
        }
        
        public static ClientConfig CreateDefaultDesktop()
        {
            var defaultConfig = new ClientConfig();
            defaultConfig.mockBackend = true;
            defaultConfig.serverType = ServerConfig.ServerType.Desktop;
            return defaultConfig;
        }

        /// <summary>
        /// This is the only client preset with mockBackend false.
        /// </summary>
        public static ClientConfig CreateDefaultCloud()
        {
            var defaultConfig = new ClientConfig();
            defaultConfig.mockBackend = false;
            defaultConfig.serverType = ServerConfig.ServerType.Cloud;
            return defaultConfig;
        }
        
        /// <summary>
        /// The editor gets the local mock-backend preset; any player build gets the cloud preset
        /// with the real backend.
        /// </summary>
        public static ClientConfig GetDefaultFallback()
        {
            if (!Application.isEditor)
            {
                return ClientConfig.CreateDefaultCloud();
            }

            return ClientConfig.CreateDefaultLocal();
        }

        /// <summary>
        /// Changes this instance in place. Only mockBackend, serverType and the port are reset;
        /// forceOffline, the IP settings and the backend root overrides keep their values.
        /// </summary>
        public void ChangeToOfflineMode()
        {
            this.mockBackend = true;
            this.serverType = ServerConfig.ServerType.Local;
            this.backendGameLiftPort = BackendGameLiftConfig.DefaultPort;
            
            Log.Info(LogGroups.Engine, $"Change to offline mode: Server: {this.serverType.ToString()}, Backend: {(this.mockBackend == true ? "Mock" : "Backend")}", LogOptions.Essential);
        }

        /// <summary>
        /// Resolves the full path, reads the text through the IO.File alias and parses it with
        /// SettingsNoNull. Any exception in those steps leaves failureConfig as the result.
        /// expectToFind only decides whether the failure is logged as a warning.
        /// </summary>
        public static ClientConfig LoadFromFile(string filePath, ClientConfig failureConfig, bool expectToFind = true)
        {
            // Starting from the fallback means an error returns that same instance, not a copy of
            // it.
            ClientConfig config = failureConfig;
            try
            {
                string fullPath = System.IO.Path.GetFullPath(filePath);
                string json = IO.File.ReadAllText(fullPath);
                config = JsonSerializerShared.Deserialize<ClientConfig>(json, JsonSerializerShared.SettingsNoNull);
            }
            catch (Exception e)
            {
                if (expectToFind)
                {
                    Log.Warning(LogGroups.Engine, $"Failed to parse client config file {filePath}. Exception: {e}");
                }
            }
            
            // detect playback and alter the logconfig accordingly
            if (ReplayHelper.Replay.IsPlayingFull())
            {
                // This runs after the try block, so on a failed load it changes the caller's
                // failureConfig object. Passing the same fallback twice during playback appends
                // the suffix twice.
                config.logConfig.filePostfix += "-Playback";
            }
            
            return config;
        }

        /// <summary>
        /// Serialises the whole object and writes it to filePath as given, without the GetFullPath
        /// step that LoadFromFile uses.
        /// </summary>
        public static void SaveConfigToFile(string filePath, ClientConfig clientConfig)
        {
            string json = JsonSerializerShared.Serialize(clientConfig, true);
            IO.File.WriteAllText(filePath, json);
        }

        public static string GetConfigFilePath()
        {
            return GetConfigFilePath(CommandLineArgs.GetRuntimeArgs(true));
        }

        /// <summary>
        /// Returns an empty string when the switch is absent; otherwise returns its value, with an
        /// empty string as the default given to GetArgValue. The parameterless overload passes in
        /// the runtime arguments.
        /// </summary>
        public static string GetConfigFilePath(CommandLineArgs cmdArgs)
        {
            if (!cmdArgs.HasArg(ClientConfig.CmdLineArg))
            {
                return string.Empty;
            }
            return cmdArgs.GetArgValue(ClientConfig.CmdLineArg, string.Empty);
        }
    }

    /// <summary>
    /// Settings for the GameLift backend process: remote or not, its port and platform, the server
    /// executable and whether to wait before launching it, plus the same mock and backend-root
    /// options as the other configs.
    /// </summary>
    public sealed class BackendGameLiftConfig : BackendGameLiftConfig.IReadonly
    {
        public interface IReadonly
        {
            BackendGameLiftConfig Copy();
        }
        
        /// <summary>
        /// Also the default backendGameLiftPort for ClientConfig and ServerConfig, and the port
        /// that ChangeToOfflineMode restores.
        /// </summary>
        public const int DefaultPort = 44388;
        public static readonly string CmdLineArg = "-backend-gamelift-config";

        public bool remote = false;
        public int port = DefaultPort;
        public ServerConfig.Platform platform = ServerConfig.Platform.Windows_x64;
        public string serverExePath = string.Empty;
        public bool waitToLaunchServer = false;
        public bool mockBackend = true;
        public bool hasBackendRootOverride = false;
        public bool hasBackendRootOtherOverride = false;
        public string backendRootOverride = ServerConfig.DefaultBackendRootOverride;
        public string backendRootOtherOverride = ServerConfig.DefaultBackendRootOtherOverride;
        public string mockDataDirOverride = string.Empty;

        public LogConfig logConfig = new LogConfig();
        
        public BackendGameLiftConfig()
        {
        }
        
        /// <summary>
        /// Field-by-field constructor used by Copy. logConfig is the only argument passed through
        /// Copy(null); every other value is assigned directly.
        /// </summary>
        public BackendGameLiftConfig(
            bool remote,
            int port,
            ServerConfig.Platform platform,
            string serverExePath,
            bool waitToLaunchServer,
            bool mockBackend,
            bool hasBackendRootOverride,
            bool hasBackendRootOtherOverride,
            string backendRootOverride,
            string backendRootOtherOverride,
            string mockDataDirOverride,
            LogConfig logConfig)
        {
            this.remote = remote;
            this.port = port;
            this.platform = platform;
            this.serverExePath = serverExePath;
            this.waitToLaunchServer = waitToLaunchServer;
            this.mockBackend = mockBackend;
            this.hasBackendRootOverride = hasBackendRootOverride;
            this.hasBackendRootOtherOverride = hasBackendRootOtherOverride;
            this.backendRootOverride = backendRootOverride;
            this.backendRootOtherOverride = backendRootOtherOverride;
            this.mockDataDirOverride = mockDataDirOverride;
            this.logConfig = logConfig.Copy(null);
        }

        public BackendGameLiftConfig Copy()
        {
            BackendGameLiftConfig copy = new BackendGameLiftConfig(
                this.remote,
                this.port,
                this.platform,
                this.serverExePath,
                this.waitToLaunchServer,
                this.mockBackend,
                this.hasBackendRootOverride,
                this.hasBackendRootOtherOverride,
                this.backendRootOverride,
                this.backendRootOtherOverride,
                this.mockDataDirOverride,
                this.logConfig);
            return copy;
        }
        
        public static BackendGameLiftConfig CreateDefaultLocal()
        {
            var defaultConfig = new BackendGameLiftConfig();
            defaultConfig.port = DefaultPort;
            defaultConfig.mockBackend = true;
            return defaultConfig;
        }
        
        /// <summary>
        /// Both presets set values equal to the field initialisers, so CreateDefaultLocal and
        /// CreateDefaultDesktop produce identical configs.
        /// </summary>
        public static BackendGameLiftConfig CreateDefaultDesktop()
        {
            var defaultConfig = new BackendGameLiftConfig();
            defaultConfig.port = DefaultPort;
            defaultConfig.mockBackend = true;
            return defaultConfig;
        }

        /// <summary>
        /// Same fallback pattern as ClientConfig.LoadFromFile, but it reads with System.IO.File
        /// instead of the IO alias and makes no playback change to the log config.
        /// </summary>
        public static BackendGameLiftConfig LoadFromFile(string filePath, BackendGameLiftConfig failureConfig, bool expectToFind = true)
        {
            BackendGameLiftConfig config = failureConfig;
            try
            {
                string fullPath = System.IO.Path.GetFullPath(filePath);
                string json = System.IO.File.ReadAllText(fullPath);
                config = JsonSerializerShared.Deserialize<BackendGameLiftConfig>(json, JsonSerializerShared.SettingsNoNull);
            }
            catch (Exception e)
            {
                if (expectToFind)
                {
                    Log.Warning(LogGroups.Engine, $"Failed to parse backend config file {filePath}. Exception: {e}");
                }
            }
            return config;
        }
        
        /// <summary>
        /// Writes with System.IO.File, matching how LoadFromFile reads this config.
        /// </summary>
        public static void SaveConfigToFile(string filePath, BackendGameLiftConfig config)
        {
            string json = JsonSerializerShared.Serialize(config, true);
            System.IO.File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Reads the runtime arguments itself; unlike ClientConfig, there is no overload that takes
        /// a CommandLineArgs.
        /// </summary>
        public static string GetConfigFilePath()
        {
            var cmdArgs = CommandLineArgs.GetRuntimeArgs(true);
            if (!cmdArgs.HasArg(BackendGameLiftConfig.CmdLineArg))
            {
                return string.Empty;
            }
            return cmdArgs.GetArgValue(BackendGameLiftConfig.CmdLineArg, string.Empty);
        }
    }
    
    /// <summary>
    /// Server-side settings, plus the ServerType and Platform enums that the other two configs also
    /// use.
    /// </summary>
    public sealed class ServerConfig : ServerConfig.IReadonly
    {
        public interface IReadonly
        {
            ServerConfig Copy();
        }
        
        /// <summary>
        /// Defaults copied into the backend root fields of all three configs, so those fields are
        /// non-empty even while their override flags stay false.
        /// </summary>
        public static readonly string DefaultBackendRootOverride = "https://localhost:44388/api";
        public static readonly string DefaultBackendRootOtherOverride = "https://localhost:44389/api";
        public static readonly string CmdLineArg = "-server-config";
       
        public enum ServerType
        {
            Local, // Local Host Server 
            Desktop, // Remote Server
            Cloud, // Gamelift
            ClientSimulationReplay
        }

        public enum Platform
        {
            Windows_x64,
            Linux_x64,
            WSL_x64,
        }

        public bool mockBackend = false;
        public ServerType serverType = ServerType.Local;
        public int backendGameLiftPort = BackendGameLiftConfig.DefaultPort;
        public bool hasBackendRootOverride = false;
        public bool hasBackendRootOtherOverride = false;
        public string backendRootOverride = DefaultBackendRootOverride;
        public string backendRootOtherOverride = DefaultBackendRootOtherOverride;
        public string mockDataDirOverride = string.Empty;

        public LogConfig logConfig = new LogConfig();
        
        public ServerConfig()
        {
        }
        
        public ServerConfig(
            bool mockBackend,
            ServerType serverType,
            int backendGameLiftPort,
            bool hasBackendRootOverride,
            bool hasBackendRootOtherOverride,
            string backendRootOverride,
            string backendRootOtherOverride,
            string mockDataDirOverride,
            LogConfig logConfig)
        {
            this.mockBackend = mockBackend;
            this.serverType = serverType;
            this.backendGameLiftPort = backendGameLiftPort;
            this.hasBackendRootOverride = hasBackendRootOverride;
            this.hasBackendRootOtherOverride = hasBackendRootOtherOverride;
            this.backendRootOverride = backendRootOverride;
            this.backendRootOtherOverride = backendRootOtherOverride;
            this.mockDataDirOverride = mockDataDirOverride;
            this.logConfig = logConfig.Copy(null);
        }

        public ServerConfig Copy()
        {
            ServerConfig copy = new ServerConfig(
                this.mockBackend,
                this.serverType,
                this.backendGameLiftPort,
                this.hasBackendRootOverride,
                this.hasBackendRootOtherOverride,
                this.backendRootOverride,
                this.backendRootOtherOverride,
                this.mockDataDirOverride,
                this.logConfig);
            return copy;
        }
        
        public static ServerConfig CreateDefaultLocal()
        {
            var defaultConfig = new ServerConfig();
            defaultConfig.mockBackend = true;
            return defaultConfig;
        }
        
        public static ServerConfig CreateDefaultDesktop()
        {
            var defaultConfig = new ServerConfig();
            defaultConfig.mockBackend = true;
            defaultConfig.serverType = ServerType.Desktop;
            return defaultConfig;
        }

        public static ServerConfig CreateDefaultCloud()
        {
            var defaultConfig = new ServerConfig();
            defaultConfig.mockBackend = false;
            defaultConfig.serverType = ServerType.Cloud;
            return defaultConfig;
        }

        /// <summary>
        /// Unlike the other loaders, this deserialises with the default settings rather than
        /// SettingsNoNull. The playback change sits inside the try, so it applies only to a freshly
        /// parsed config and never touches failureConfig. It also resets fileDir to whatever a new
        /// LogConfig uses.
        /// </summary>
        public static ServerConfig LoadFromFile(string filePath, ServerConfig failureConfig, bool expectToFind = true)
        {
            ServerConfig config = failureConfig;
            try
            {
                string fullPath = System.IO.Path.GetFullPath(filePath);
                string json = IO.File.ReadAllText(fullPath);
                config = JsonSerializerShared.Deserialize<ServerConfig>(json);
                
                // detect playback and alter the logconfig accordingly
                if (ReplayHelper.Replay.IsPlayingServer())
                {
                    config.logConfig.filePostfix += "-Playback";
                    config.logConfig.fileDir = new LogConfig().fileDir;
                }
            }
            catch (Exception e)
            {
                if (expectToFind)
                {
                    Log.Warning(LogGroups.Engine, $"Failed to parse server config file {filePath}. Exception: {e}");
                }
            }
            return config;
        }
        
        public static void SaveConfigToFile(string filePath, ServerConfig config)
        {
            string json = JsonSerializerShared.Serialize(config, true);
            IO.File.WriteAllText(filePath, json);
        }

        public static string GetConfigFilePath()
        {
            var cmdArgs = CommandLineArgs.GetRuntimeArgs(true);
            if (!cmdArgs.HasArg(ServerConfig.CmdLineArg))
            {
                return string.Empty;
            }
            return cmdArgs.GetArgValue(ServerConfig.CmdLineArg, string.Empty);
        }
    }
}
