/*
 * Caches player appearance data keyed by PlayerAppearanceId so several presentation views can
 * share it. AddEntry builds an entry from world state or refreshes an existing one, and
 * UpdateEntry only refreshes existing entries. PruneEntries drops every key not matching a current
 * party member.
 */
namespace LansaLix
{
    using System.Collections.Generic;
    using Ares;
    using Ares.Networking;
    using UnityEngine;

    /// <summary>
    /// Shared cache for player appearances that can be used for player presentation in multiple places
    /// </summary>
    public sealed class PlayerAppearanceCache
    {
        /// <summary>
        /// Holds one entry per id. Ids built from an entity plus combat DB and ids built from a
        /// party member meet here through the key type's equality.
        /// </summary>
        Dictionary<PlayerAppearanceId, PlayerAppearanceCached> cacheEntries = new();
        
        public bool TryGetEntry(PlayerAppearanceId playerAppearanceId, out PlayerAppearanceCached playerAppearance)
        {
            return this.cacheEntries.TryGetValue(playerAppearanceId, out playerAppearance);
        }

        public void AddEntry(EntityHandle playerEntHandle, bool isLocalPlayer, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            PlayerAppearanceId playerAppearanceId = new PlayerAppearanceId(playerEntHandle, worldStateRo.GetUnitCombatDBRo());
            
            // Invalid ids are skipped, so nothing is cached for them.
            if (!playerAppearanceId.IsValid)
            {
                return;
            }

            // A known id is refreshed instead of re-added, so calling AddEntry twice for one
            // player does not throw on a duplicate key.
            if (this.cacheEntries.TryGetValue(playerAppearanceId, out PlayerAppearanceCached entry))
            {
                entry.SetCacheFromWorld(playerEntHandle, isLocalPlayer, worldStateRo, assetLibrary);
            }
            else
            {
                this.cacheEntries.Add(playerAppearanceId, new PlayerAppearanceCached(playerEntHandle, isLocalPlayer, worldStateRo, assetLibrary));
            }
        }

        /// <summary>
        /// Unlike AddEntry, this never creates an entry and does not check IsValid.
        /// </summary>
        public void UpdateEntry(EntityHandle playerEntHandle, bool isLocalPlayer, WorldState.IReadonly worldStateRo, SharedDataLoader.AssetLibrary assetLibrary)
        {
            PlayerAppearanceId playerAppearanceId = new PlayerAppearanceId(playerEntHandle, worldStateRo.GetUnitCombatDBRo());

            if (this.cacheEntries.TryGetValue(playerAppearanceId, out PlayerAppearanceCached entry))
            {
                entry.SetCacheFromWorld(playerEntHandle, isLocalPlayer, worldStateRo, assetLibrary);
            }
        }

        /// <summary>
        /// Collects ids for the current party, copies the cache keys into a second pooled set,
        /// subtracts the party ids and removes whatever remains. Copying the keys first avoids
        /// changing the dictionary while enumerating it. For example, cache {A,B,C} with party
        /// {A,C} removes B, and an empty party array removes every entry.
        /// </summary>
        public void PruneEntries(PartyMember[] currentPartyMembers)
        {
            using (GenericPools.GetHashSet(out HashSet<PlayerAppearanceId> extraEntries))
            {
                foreach (var player in currentPartyMembers)
                {
                    extraEntries.Add(new PlayerAppearanceId(player));
                }

                using (GenericPools.GetHashSet(out HashSet<PlayerAppearanceId> currentEntries, this.cacheEntries.Keys))
                {
                    currentEntries.ExceptWith(extraEntries);

                    foreach (var extraEntry in currentEntries)
                    {
                        this.RemoveEntry(extraEntry);
                    }
                }
            }
        }

        public void RemoveEntry(PlayerAppearanceId playerAppearanceId)
        {
            this.cacheEntries.Remove(playerAppearanceId);
        }

        public void Clear()
        {
            this.cacheEntries.Clear();
        }
    }
}
