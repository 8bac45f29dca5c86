/*
 * Maps combat encounter challenge types to core and bonus reward counts and an XP amount. The
 * configuration asset holds a list of serializable entries, and TryGetRewardsForChallengeType
 * scans that list for the entry whose challenge type matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class CombatEncounterRewardConfigurationData : BaseData
    {
        [SerializeField]
        private List<CombatEncounterRewardsForChallengeType> rewardsForChallengeTypes = new List<CombatEncounterRewardsForChallengeType>();

        /// <summary>
        /// Scans the list in order and returns the first entry whose type matches, so a later entry
        /// with a duplicate type is never returned. When nothing matches, result is null and the
        /// method returns false.
        /// </summary>
        public bool TryGetRewardsForChallengeType(CombatEncounterChallengeType challengeType, out CombatEncounterRewardsForChallengeType result)
        {
            foreach (CombatEncounterRewardsForChallengeType typeCountRef in rewardsForChallengeTypes)
            {
                if (challengeType == typeCountRef.ChallengeType)
                {
                    result = typeCountRef;
                    return true;
                }
            }

            result = null;
            return false;
        }

    }

    /// <summary>
    /// Marked Serializable so that each entry is stored inline in the configuration asset's list
    /// rather than as a separate asset.
    /// </summary>
    [Serializable]
    public class CombatEncounterRewardsForChallengeType
    {
        [SerializeField]
        private CombatEncounterChallengeType challengeType;
        [SerializeField]
        private int numCoreRewards;
        [SerializeField]
        private int numBonusRewards;
        [SerializeField]
        private int xpReward;

        public CombatEncounterChallengeType ChallengeType => challengeType;
        public int NumCoreRewards => numCoreRewards;
        public int NumBonusRewards => numBonusRewards;
        public int XPReward => xpReward;
    }
}
