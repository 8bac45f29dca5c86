/*
 * Defines the platform layer: a friend record, a generic ECS system base that drives a platform
 * state object through startup, per-frame update and shutdown, a state base class with default
 * answers for each optional capability, and a factory pair. Components.Init takes the shared state
 * objects from the application state and casts the platform state to T, so a system and its state
 * type must be installed together. Initialize runs the subclass hook and then fills the session
 * ticket if supported. Update runs the subclass hook before running deferred callbacks, and
 * shutdown disposes the ticket before the subclass hook.
 */
#define LANSALIX_LOGGING_ENABLED
namespace LansaLix
{
    using System.Collections.Generic;

    public struct PlatformFriend
    {
        public string playerId;
        public string displayName;
        public bool isOnline;
        public bool isPlayingArtemis;
        public bool isFriend;
        public bool isInHub;
        public string activeHubGameSessionId;
        public int rankedModeDifficultyLevel;
        public string partyId;
        public LansaLix.Ares.Networking.PartyWrapper party;

        public override string ToString()
        {
            // Only name, id and the three status flags go into the text; hub, rank and party data
            // are left out.
            return $"{displayName} ({playerId})-isOnline:{isOnline}-isPlayingArtemis:{isPlayingArtemis}-isFriend:{isFriend}";
        }
    }

    public abstract class PlatformSystemBase<T> : EcsSystem<PlatformSystemBase<T>.Components>
        where T : class, IPlatformSystemState, IPlatformSystemStateReadonly
    {
        /// <summary>
        /// Queued callbacks are run from Update, right after UpdatePlatform, and receive the same
        /// Components.
        /// </summary>
        protected DeferredCallbacks<Components> deferredCallbacks = new DeferredCallbacks<Components>();

        public override void Initialize(Components comps)
        {
            Log.Info(LogGroups.Engine, "Debug taking long to start: PlatformSystemBase.Initialize");
            InitializePlatform(comps);

            // Populate the session ticket at this point so that we'll have the most up to date stats while connecting.
            if (comps.platform.SupportsFeature(PlatformFeature.SessionTickets)) {
                comps.platform.PopulateSessionTicket();
            }
        }

        public override void Update(Components comps, GameState gameState)
        {
            // The subclass updates platform state first, so deferred callbacks run this frame see
            // the refreshed state.
            UpdatePlatform(comps);
            deferredCallbacks.InvokeAll(comps);
        }

        public override void OnEnterState_ShutDownTransitionIn(Components comps)
        {
            // The ticket is released before ShutdownPlatform, so the subclass shutdown hook runs
            // last.
            if (comps.platform.SupportsFeature(PlatformFeature.SessionTickets)) {
                comps.platform.DisposeSessionTicket();
            }

            ShutdownPlatform(comps);
        }

        /// <summary>
        /// Shutdown work happens on entering the shutdown transition state, so nothing is left to
        /// do here.
        /// </summary>
        public override void Deinitialize(Components comps)
        {
        }

        /// <summary>
        /// The three hooks are empty by default; subclasses override only the phases they need.
        /// </summary>
        protected virtual void InitializePlatform(Components comps)
        {
        }

        protected virtual void UpdatePlatform(Components comps)
        {
        }

        protected virtual void ShutdownPlatform(Components comps)
        {
        }

        public sealed class Components : EcsComponents
        {
            public ISaveDirectory saveDirectory;
            public IPlayerAccountSystemStateReadonly player;
            public ClientConfig.IReadonly clientConfig;
            public T platform;
            public NetworkSystem.State network;
            public LansaLix.EcsEventSystem.EventSystemState events;

            public override void Init(ClientApplicationState appState, GameState gameState)
            {
                saveDirectory = appState.SaveDirectoryUtility;
                player = appState.GetPlayerAccountRo();
                clientConfig = appState.GetClientConfigRo();
                network = appState.Network;
                // The as-cast gives null instead of throwing when appState.Platform belongs to
                // another platform type; the assert only reports it.
                platform = appState.Platform as T;
                Log.Assert(LogGroups.Engine, platform != null, "Platform state isn't expected type");
                events = appState.EventSystemState;
            }
        }

        public abstract class StateBase : IPlatformSystemState, IPlatformSystemStateReadonly, IPlatformSystemStateGameUIAccess
        {
            /// <summary>
            /// Starts empty; GetFriends hands out this same list instance, so callers see later
            /// changes to it.
            /// </summary>
            protected List<PlatformFriend> friends = new List<PlatformFriend>();

            protected abstract PlatformFeature Features { get; }

            public abstract string GetPlatformName();
            public abstract uint GetPlatformAppId();

            public abstract bool IsInitialized { get; }
            public abstract bool InitializationFailed { get; }

            public bool SupportsFeature(PlatformFeature feature)
            {
                // HasFlag is true only if every bit of feature is set: with Features = Analytics,
                // SupportsFeature(SessionTickets) is false.
                return Features.HasFlag(feature);
            }

            public virtual bool ShouldSendAnalytics()
            {
                return false;
            }

            /// <summary>
            /// The default passes the id through unchanged; SteamPlayerAccountSystem runs its raw
            /// id through this before storing it.
            /// </summary>
            public virtual string GetNamespacedPlayerId(string playerId)
            {
                return playerId;
            }

            public virtual void PopulateSessionTicket()
            {
            }

            public virtual void DisposeSessionTicket()
            {
            }

            public virtual void SetPlatformAppId(uint platformAppId)
            {
            }

            public virtual string GetSessionTicket()
            {
                // Platforms without session tickets get an empty string here.
                return "";
            }

            public virtual List<PlatformFriend> GetFriends()
            {
                return friends;
            }

            public abstract bool IsAchievementFinished(LansaLix.Ares.SharedSOs.QuestAchievementData achievementData);
            public abstract void MarkAchievementFinished(LansaLix.Ares.SharedSOs.QuestAchievementData achievementData);

            public abstract void ResetAchievements();

            /// <summary>
            /// These defaults apply to any platform that does not override them.
            /// </summary>
            public virtual string GetPlatformGameLanguageCode()
            {
                return "en";
            }

            public virtual string GetPlatformCountryCode()
            {
                return "US";
            }

            public virtual bool IsIapAllowed()
            {
                return true;
            }

            public virtual bool IsFixedResolution()
            {
                return false;
            }

            public virtual bool IsForcedFullscreen()
            {
                return false;
            }

            public virtual OnlineStatus GetOnlineStatus()
            {
                return OnlineStatus.Online;
            }

            /// <summary>
            /// Returning false means no keyboard was shown, and this default never calls onResult.
            /// </summary>
            public virtual bool TryShowVirtualKeyboard(string title, string initialText, int maxLength, OnVirtualKeyboardResult onResult)
            {
                return false;
            }

            public virtual bool IsRunningOnSteamDeck()
            {
                return false;
            }
        }
    }

    public static class PlatformSystemHelper
    {
        public static IEcsSystem CreateSystemForPlatform()
        {
            // Both factory methods return the Steam system and state, whatever the build; the
            // Standalone types are not chosen here.
            return new SteamPlatformSystem();
        }

        public static IPlatformSystemState CreateSystemStateForPlatform()
        {
            return new SteamPlatformSystem.State();
        }
    }
}
