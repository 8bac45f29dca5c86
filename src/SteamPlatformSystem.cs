// SteamPlatformSystem.cs
// Platform system for Steam builds: signs in through the Steam client and serves session tickets,
// friends and achievements from it.

namespace LansaLix
{
    using LansaLix.ReplaySystem.SteamAPI;
    using System;
    using System.Collections.Generic;

    public class SteamPlatformSystem : PlatformSystemBase<SteamPlatformSystem.State>
    {
        /// <summary>
        /// The store's app id is not part of these sources (the auth request sends the placeholder
        /// YOUR_STEAM_APP_ID too); the id Steam reports after Init is what the state keeps.
        /// </summary>
        private const uint SteamAppId = 0;

        /// <summary>
        /// Steam is initialized without async callbacks, so UpdatePlatform runs them every frame.
        /// </summary>
        protected override void InitializePlatform(Components comps)
        {
            // Launched outside the Steam client, Steam starts the game again through itself.
            if (SteamClient.RestartAppIfNecessary(SteamAppId)) {
                Log.Info(LogGroups.Engine, "Steam is restarting the game through the Steam client");
                comps.platform.SetInitializationResult(false);
                UnityEngine.Application.Quit();
                return;
            }

            SteamClient.Init(SteamAppId, false);

            // Init errors are logged and swallowed by the wrapper, so validity tells whether it worked.
            if (!SteamClient.IsValid) {
                Log.Error(LogGroups.Engine, "Steam failed to initialize");
                comps.platform.SetInitializationResult(false);
                return;
            }

            comps.platform.SetPlatformAppId(SteamClient.AppId);
            comps.platform.SetInitializationResult(true);
            Log.Info(LogGroups.Engine, "Steam initialized, app id: " + comps.platform.GetPlatformAppId());
        }

        protected override void UpdatePlatform(Components comps)
        {
            if (comps.platform.IsInitialized) {
                SteamClient.RunCallbacks();
            }
        }

        protected override void ShutdownPlatform(Components comps)
        {
            if (comps.platform.IsInitialized) {
                SteamClient.Shutdown();
            }
        }

        public class State : PlatformSystemBase<SteamPlatformSystem.State>.StateBase
        {
            /// <summary>
            /// Steam API language names of the languages the game ships, to their locale codes.
            /// </summary>
            private static readonly Dictionary<string, string> SteamLanguageToLanguageCode = new Dictionary<string, string>()
            {
                { "english", LocalizationUtil.EnglishLanguageCode },
                { "schinese", LocalizationUtil.ChineseLanguageCode },
                { "japanese", LocalizationUtil.JapaneseLanguageCode },
                { "german", LocalizationUtil.GermanLanguageCode },
                { "french", LocalizationUtil.FrenchLanguageCode },
            };

            private bool isInitialized;
            private bool initializationFailed;
            private uint platformAppId;
            private Steamworks.AuthTicket authTicket;
            private string sessionTicket = "";

            /// <summary>
            /// False for a language the game doesn't ship, and for a null or empty one.
            /// </summary>
            public static bool TryGetSteamLanguageToLanguageCode(string steamLanguage, out string languageCode)
            {
                languageCode = null;
                if (string.IsNullOrEmpty(steamLanguage)) {
                    return false;
                }

                return SteamLanguageToLanguageCode.TryGetValue(steamLanguage, out languageCode);
            }

            protected override PlatformFeature Features
            {
                get { return PlatformFeature.SessionTickets | PlatformFeature.Friends | PlatformFeature.Analytics | PlatformFeature.Achievements; }
            }

            public override string GetPlatformName()
            {
                return "Steam";
            }

            public override uint GetPlatformAppId()
            {
                return platformAppId;
            }

            public override void SetPlatformAppId(uint setPlatformAppId)
            {
                platformAppId = setPlatformAppId;
            }

            public override bool IsInitialized
            {
                get { return isInitialized; }
            }

            public override bool InitializationFailed
            {
                get { return initializationFailed; }
            }

            public void SetInitializationResult(bool succeeded)
            {
                isInitialized = succeeded;
                initializationFailed = !succeeded;
            }

            /// <summary>
            /// The ticket's bytes are sent as hex; without a ticket the session ticket stays empty.
            /// </summary>
            public override void PopulateSessionTicket()
            {
                authTicket = SteamUser.GetAuthSessionTicket();
                sessionTicket = authTicket?.Data != null ? BitConverter.ToString(authTicket.Data).Replace("-", string.Empty) : "";
            }

            public override void DisposeSessionTicket()
            {
                authTicket?.Cancel();
                authTicket = null;
                sessionTicket = "";
            }

            public override string GetSessionTicket()
            {
                return sessionTicket;
            }

            /// <summary>
            /// Refills the shared list from Steam's friends list on each call.
            /// </summary>
            public override List<PlatformFriend> GetFriends()
            {
                friends.Clear();
                if (isInitialized) {
                    foreach (Steamworks.Friend friend in SteamFriends.GetFriends()) {
                        friends.Add(new PlatformFriend {
                            playerId = GetNamespacedPlayerId(friend.Id.ToString()),
                            isFriend = true,
                        });
                    }
                }

                return base.GetFriends();
            }

            public override bool IsAchievementFinished(LansaLix.Ares.SharedSOs.QuestAchievementData achievementData)
            {
                return SteamUserStats.IsAchievementFinished(achievementData);
            }

            public override void MarkAchievementFinished(LansaLix.Ares.SharedSOs.QuestAchievementData achievementData)
            {
                SteamUserStats.MarkAchievementFinished(achievementData);
                SteamUserStats.StoreStats();
            }

            public override void ResetAchievements()
            {
                SteamUserStats.ResetAll(true);
                SteamUserStats.StoreStats();
            }

            public override string GetPlatformGameLanguageCode()
            {
                if (TryGetSteamLanguageToLanguageCode(SteamApps.GameLanguage, out string languageCode)) {
                    return languageCode;
                }

                return base.GetPlatformGameLanguageCode();
            }

            public override string GetPlatformCountryCode()
            {
                string countryCode = SteamUtils.IpCountry;
                return !string.IsNullOrEmpty(countryCode) ? countryCode : base.GetPlatformCountryCode();
            }

            /// <summary>
            /// Online while the Steam client is connected to the Steam servers.
            /// </summary>
            public override OnlineStatus GetOnlineStatus()
            {
                return SteamClient.IsLoggedOn ? OnlineStatus.Online : OnlineStatus.Offline;
            }

            public override bool IsRunningOnSteamDeck()
            {
                return SteamUtils.IsRunningOnSteamDeck;
            }
        }
    }
}
