// Stand-in for Facepunch.Steamworks' Steamworks.SteamApps: no DLC is installed and none gets installed.
using System;

namespace Steamworks
{
    public static class SteamApps
    {
        /// <summary>
        /// Never raised: nothing is installed through Steam here.
        /// </summary>
        public static event Action<AppId> OnDlcInstalled;

        public static string GameLanguage => "english";

        public static bool IsDlcInstalled(AppId appid)
        {
            return false;
        }
    }
}
