// SteamPlayerAccountSystem.cs

namespace LansaLix
{
    using LansaLix.ReplaySystem.SteamAPI;
    using System;

    public sealed class SteamPlayerAccountSystem :
        PlayerAccountSystemBase<SteamPlayerAccountSystem.State>
    {
        public class State : PlayerAccountSystemBase<SteamPlayerAccountSystem.State>.StateBase
        {
        }

        /// <summary>
        /// Runs every update but acts only once: after a non-empty player ID is set the guard stays
        /// false.
        /// </summary>
        protected override void UpdatePlayerAccount(Components comps, GameState gameState)
        {
            // Read Steam player info and push to our app state as soon as playing on steam
            if (SteamClient.IsValid && string.IsNullOrEmpty(comps.playerAccount.PlayerId)) {
                try {
                    // Move the Steam overlay notification away from bottom left where it obscures quick chat etc.
                    SteamUtils.OverlayNotificationPosition = Steamworks.NotificationPosition.TopRight;
                    comps.playerAccount.SetPlayerId(comps.platform.GetNamespacedPlayerId(SteamClient.SteamId.ToString()));
                    comps.playerAccount.SetPlayerDisplayName(SteamClient.Name);
                    // Analytics is set up after the ID so the producer ID is not empty.
                    InitializeAnalytics(comps);
                }
                catch (Exception exc) {
                    Log.Error(LogGroups.Engine, $"Failed to initialize Steam. Reason: {exc}");
                }

                // This logs even when setup threw, in which case the ID shown is still empty.
                Log.Info(LogGroups.Gameplay, "Steam player account initialized: " + comps.playerAccount.PlayerId);
            }
        }
    }
}
