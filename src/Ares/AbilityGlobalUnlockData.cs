/*
 * Maps each rarity to how many copies of an ability may be unlocked. AbilityGlobalUnlockData scans
 * its list of AbilityUnlockMaxData entries for the requested rarity and returns that entry's
 * count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [Serializable]
    public sealed class AbilityUnlockMaxData
    {
        public RarityType GetRarityType()
        {
            return rarityType;
        }

        public int GetMaxNumCopies()
        {
            return maxNumCopies;
        }

        [SerializeField]
        private RarityType rarityType;

        [SerializeField]
        private int maxNumCopies = 1;
    }

    [Serializable]
    public sealed class AbilityGlobalUnlockData
    {
        /// <summary>
        /// Uses a linear scan where the first matching entry wins. If two entries share a rarity,
        /// the later one is never read. When no entry matches, it logs a warning and returns 1.
        /// </summary>
        public int GetAbilityMaxUnlockCopies(RarityType rarityType)
        {
            foreach (var data in unlockMaxList)
            {
                if (data.GetRarityType() == rarityType)
                    return data.GetMaxNumCopies();
            }

            Log.Warning(LogGroups.Gameplay, $"AbilityGlobalUnlockData: Doesn't have an entry for rarity {rarityType}");
            return 1; // Default to 1 which is also the base game default
        }

        [SerializeField] private List<AbilityUnlockMaxData> unlockMaxList = new List<AbilityUnlockMaxData>();
    }
}
