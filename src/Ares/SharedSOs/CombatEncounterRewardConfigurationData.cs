/*
 * Finds the reward entry configured for a combat encounter challenge type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

public sealed class CombatEncounterRewardConfigurationData : BaseData
{
    [SerializeField]
    private List<CombatEncounterRewardsForChallengeType> rewardsForChallengeTypes = new();

    public bool TryGetRewardsForChallengeType(CombatEncounterChallengeType challengeType, 
        out CombatEncounterRewardsForChallengeType result)
    {
        // Scans the list in order and returns the first matching entry, so any later duplicates
        // are ignored. An empty list or no match returns false with a null result.
        foreach (CombatEncounterRewardsForChallengeType pair in rewardsForChallengeTypes)
        {
            if (challengeType == pair.ChallengeType)
            {
                result = pair;
                return true;
            }
        }
        result = null;
        return false;
    }
}
