/*
 * Serializable pairing of one challenge type with its weighted reward list, kept inside the reward
 * pool asset and found there by challenge type. The getter returns the live list itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public class CombatEncounterRewardPoolList
    {
        public CombatEncounterChallengeType ChallengeType
        {
            get { return challengeType; }
        }

        public List<CombatEncounterRewardData> WeightedRewards
        {
            get { return weightedRewards; }
        }

        [SerializeField] private CombatEncounterChallengeType challengeType;
        [SerializeField] private List<CombatEncounterRewardData> weightedRewards = new List<CombatEncounterRewardData>();
    }
}
