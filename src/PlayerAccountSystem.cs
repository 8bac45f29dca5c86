/*
 * Defines the player-account layer: a generic ECS system base with lifecycle hooks for subclasses,
 * a state base holding the player and character identity strings, and helpers for picking the
 * implementation and checking suspension. Each Update first lets the subclass fill in the state.
 * It then logs the player id and display name once, on the first frame the id is non-empty, using
 * a flag kept on the state. Subclasses call InitializeAnalytics once the player id is set, because
 * it copies that id into the analytics common properties.
 */
#define LANSALIX_LOGGING_ENABLED
namespace LansaLix
{
    using LansaLix.AnalyticsTracking;

    public abstract class PlayerAccountSystemBase<T> :
        EcsSystem<PlayerAccountSystemBase<T>.Components>
        where T : IPlayerAccountSystemState, IPlayerAccountSystemStateReadonly
    {
        public override void Initialize(Components comps)
        {
            InitializePlayerAccount(comps);
        }

        public override void Update(Components comps, GameState gameState)
        {
            UpdatePlayerAccount(comps, gameState);

            // Ids start as "", so nothing is logged until a subclass sets a real id.
            if (!string.IsNullOrEmpty(comps.playerAccount.PlayerId)) {
                if (!comps.playerAccount.IsPlayerAccountIdentificationLogged) {
                    // The flag is set before logging, so later frames skip this block.
                    comps.playerAccount.IsPlayerAccountIdentificationLogged = true;
                    Log.Info(LogGroups.Engine, "Platform ID: " + comps.playerAccount.PlayerId, LogOptions.Essential);
                    Log.Info(LogGroups.Engine, "Platform Display Name: " + comps.playerAccount.PlayerDisplayName, LogOptions.Essential);
                }
            }
        }

        public override void Deinitialize(Components comps)
        {
            ShutdownPlayerAccount(comps);
        }

        protected virtual void InitializePlayerAccount(Components comps)
        {
        }

        protected virtual void UpdatePlayerAccount(Components comps, GameState gameState)
        {
        }

        protected virtual void ShutdownPlayerAccount(Components comps)
        {
        }

        protected void InitializeAnalytics(Components comps)
        {
            // Standalone states report Analytics, so the common properties are set there; a
            // platform without the flag leaves them untouched.
            if (comps.platform.SupportsFeature(PlatformFeature.Analytics)) {
                // producerId is read at call time, so calling this before SetPlayerId would record
                // an empty id.
                AnalyticsEvent.CommonProperties commonProps = new AnalyticsEvent.CommonProperties() {
                 producerType = AnalyticsEvent.ProducerType.Client,
                 buildNumber = comps.buildNumber,
                 producerId = comps.playerAccount.PlayerId
                };
                comps.analyticsIdentity.SetCommonProperties(commonProps);
            }
        }

        public sealed class Components : EcsComponents
        {
            public ClientConfig.IReadonly clientConfig;
            public NetworkSystem.State.IReadonly network;
            public Ares.UnitCombatDB.IReadonly unitCombatDB;
            public ISaveDirectory saveDirectory;
            public ISaveDataFileSystem saveDataFileSystem;
            public IPlatformSystemStateReadonly platform;
            public string buildNumber;
            public AnalyticsIdentity analyticsIdentity;
            public IPlayerAccountSystemState playerAccount;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                clientConfig = appState.GetClientConfigRo();
                network = appState.GetNetworkRo();
                unitCombatDB = appState.GetWorldClientRo().GetPredictedWorldStateRo().GetUnitCombatDBRo();
                playerAccount = appState.PlayerAccount;
                saveDirectory = appState.SaveDirectoryUtility;
                saveDataFileSystem = appState.SaveDataFileSystemUtility;
                platform = appState.GetPlatformRo();
                analyticsIdentity = appState.AnalyticsIdentity;
                buildNumber = appState.BuildNumber;
            }

            public override void Deinit()
            {
                // Only this reference is cleared; the other fields keep their references after
                // Deinit.
                unitCombatDB = null;
            }
        }

        public abstract class StateBase : IPlayerAccountSystemState, IPlayerAccountSystemStateReadonly
        {
            /// <summary>
            /// These start as empty strings rather than null, and Update's IsNullOrEmpty check
            /// treats that as "not yet set".
            /// </summary>
            private string playerId = "";
            private string playerDisplayName = "";
            private string currentCharacterId = "";
            private string currentCharacterDisplayName = "";

            public string PlayerId { get { return playerId; } }
            public string PlayerDisplayName { get { return playerDisplayName; } }
            public string CurrentCharacterId { get { return currentCharacterId; } }
            public string CurrentCharacterDisplayName { get { return currentCharacterDisplayName; } }

            /// <summary>
            /// Read and set by the base Update so that the identity is logged only once.
            /// </summary>
            public bool IsPlayerAccountIdentificationLogged { get; set; }

            /// <summary>
            /// The setters store any value as given, null included.
            /// </summary>
            public void SetPlayerId(string setPlayerId)
            {
                playerId = setPlayerId;
            }

            public void SetPlayerDisplayName(string setPlayerDisplayName)
            {
                playerDisplayName = setPlayerDisplayName;
            }

            public void SetCurrentCharacter(string setCharacterId)
            {
                currentCharacterId = setCharacterId;
            }

            public void SetCurrentCharacterDisplayName(string setDisplayName)
            {
                currentCharacterDisplayName = setDisplayName;
            }
        }
    }

    public static class PlayerAccountSystemHelper
    {
        public static IEcsSystem CreateSystemForPlatform()
        {
            return new SteamPlayerAccountSystem();
        }

        public static IPlayerAccountSystemState CreateSystemStateForPlatform()
        {
            return new SteamPlayerAccountSystem.State();
        }

        public static bool IsSuspended(NetworkSystem.State network)
        {
            // A null HttpRequest falls back to Default and gives false; any status other than
            // Default gives true.
            return (network.HttpRequest?.Default.GetPlayerSuspensionStatus() ?? LansaLix.Ares.Networking.PlayerSuspensionStatus.Default) != LansaLix.Ares.Networking.PlayerSuspensionStatus.Default;
        }
    }
}
