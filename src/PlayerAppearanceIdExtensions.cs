/*
 * Looks up a party member in an array by matching both the player id and the character id of an
 * appearance id, ignoring letter case. Contains is a thin wrapper that reports whether Find
 * returned anything.
 */
using System;
using LansaLix.Ares;
using LansaLix.Ares.Networking;

namespace LansaLix
{
    public static class PlayerAppearanceIdExtensions
    {
        /// <summary>
        /// Array of PartyMember got updated by HalloffameData List and LobbyPlayer List, so only need this wrapper.
        /// </summary>
        public static bool Contains( this PartyMember[] array, PlayerAppearanceId playerAppearanceId )
        {
            return array.Find( playerAppearanceId ) != null;
        }

        /// <summary>
        /// Scans in order and returns the first member whose two ids both match; returns null when
        /// none match, including for an empty array.
        /// </summary>
        public static PartyMember Find( this PartyMember[] array, PlayerAppearanceId playerAppearanceId )
        {
            for (int i = 0; i < array.Length; i++)
            {
                // A member that matches only the player id is skipped, so one player's different
                // characters are told apart by character id.
                if (!array[i].playerId.Equals(playerAppearanceId.PlayerId, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (!array[i].characterId.Equals(playerAppearanceId.CharacterId, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                return array[i];
            }

            return null;
        }
    }
}
