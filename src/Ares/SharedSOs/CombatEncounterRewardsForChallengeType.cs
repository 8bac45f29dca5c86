/*
 * Serializable record of what an encounter of one challenge type grants: a number of core rewards,
 * a number of bonus rewards and an XP amount. The class has no setters, so all four values come
 * from serialized data.
 */
using System;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs {
    [Serializable]
    public class CombatEncounterRewardsForChallengeType {
        public CombatEncounterChallengeType ChallengeType {
            get { return challengeType; }
        }
		
        public int NumCoreRewards {
            get { return numCoreRewards; }
        }
		
        public int NumBonusRewards {
            get { return numBonusRewards; }
        }

        public int XPReward {
            get { return xpReward; }
        }
        
        [SerializeField] private CombatEncounterChallengeType challengeType;
        [SerializeField] private int numCoreRewards;
        [SerializeField] private int numBonusRewards;
        [SerializeField] private int xpReward;
    }
}
