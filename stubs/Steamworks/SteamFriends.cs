// Stand-in for Facepunch.Steamworks' Steamworks.SteamFriends: the local user has no friends list and no
// overlay.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static IEnumerable<Friend> GetFriends()
        {
            yield break;
        }

        /// <summary>
        /// There is no overlay to open the page in; nothing happens.
        /// </summary>
        public static void OpenWebOverlay(string url, bool modal = false)
        {
        }
    }
}
