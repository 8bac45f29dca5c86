using System.Collections.Generic;
using System;
using UnityEngine;

#if LANSALIX_LOGGING_ENABLED
using LansaLix.Logging;
#else
using Log_Guard = System.Diagnostics.ConditionalAttribute;
#endif


namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public sealed class AbilityGlobalUnlockData
    {
        [SerializeField]
        private List<AbilityUnlockMaxData> unlockMaxList = new List<AbilityUnlockMaxData>();


        public int GetAbilityMaxUnlockCopies(RarityType rarityType)
        {
            foreach (var entry in unlockMaxList)
            {
                if (entry.GetRarityType() == rarityType)
                    return entry.GetMaxNumCopies();
            }

            Log.Warning(LogGroups.Gameplay, $"AbilityGlobalUnlockData: Doesn't have an entry for rarity {rarityType}");
            return 1;
        }
    }
}
