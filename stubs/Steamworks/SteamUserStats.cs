// Stand-in for Facepunch.Steamworks' Steamworks.SteamUserStats: Steam has no achievements to list here.
using System.Collections.Generic;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamUserStats
    {
        public static IEnumerable<Achievement> Achievements
        {
            get { yield break; }
        }

        public static bool StoreStats()
        {
            return false;
        }

        public static bool ResetAll(bool includeAchievements)
        {
            return false;
        }
    }
}
