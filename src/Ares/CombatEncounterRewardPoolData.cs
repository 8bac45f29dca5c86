/*
 * Holds weighted reward pools for combat encounters. Core and bonus pools are listed per challenge
 * type, and guaranteed rewards are keyed by how many encounters of the stage have been completed.
 * The two public Try methods differ only in which list the shared private lookup scans, and
 * guaranteed rewards are returned as interactable Guid strings through a lazy iterator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    public sealed class CombatEncounterRewardPoolData : BaseData
    {
        [SerializeField]
        private List<CombatEncounterRewardPoolList> coreRewards = new List<CombatEncounterRewardPoolList>();

        [SerializeField]
        private List<CombatEncounterRewardPoolList> bonusRewards = new List<CombatEncounterRewardPoolList>();

        [SerializeField]
        private List<GuaranteedCombatEncounterRewardPoolList> guaranteedRewards = new List<GuaranteedCombatEncounterRewardPoolList>();

        /// <summary>
        /// Starts at 10 and is only stored and exposed here; none of the lookups in this class use
        /// it.
        /// </summary>
        [SerializeField]
        private int baselineWeight = 10;

        public int BaselineWeight => baselineWeight;

        public bool TryGetCoreRewardsForChallengeType(CombatEncounterChallengeType challengeType, out List<CombatEncounterRewardData> rewards)
        {
            return TryGetRewardsForChallengeType(core: true, challengeType, out rewards);
        }

        public bool TryGetBonusRewardsForChallengeType(CombatEncounterChallengeType challengeType, out List<CombatEncounterRewardData> rewards)
        {
            return TryGetRewardsForChallengeType(core: false, challengeType, out rewards);
        }

        /// <summary>
        /// Chooses coreRewards or bonusRewards from the flag and returns the first pool whose
        /// challenge type matches. The list handed back is the pool's own List, so a caller that
        /// changes it changes the asset data. When nothing matches, rewards is null and the method
        /// returns false.
        /// </summary>
        private bool TryGetRewardsForChallengeType(bool core, CombatEncounterChallengeType challengeType, out List<CombatEncounterRewardData> rewards)
        {
            List<CombatEncounterRewardPoolList> rewardsForType = core ? this.coreRewards : this.bonusRewards;

            foreach (CombatEncounterRewardPoolList poolList in rewardsForType)
            {
                if (poolList.ChallengeType == challengeType)
                {
                    rewards = poolList.WeightedRewards;
                    return true;
                }
            }

            rewards = null;
            return false;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated. Only lists whose
        /// required count equals the argument exactly contribute, and every such list contributes,
        /// in list order. For example, with lists that require 2 and 3 encounters, passing 2 yields
        /// only the first list's Guids, and passing 4 yields nothing.
        /// </summary>
        public IEnumerable<string> GetGuaranteedRewardInteractableGuids(int numCompletedEncountersThisStage)
        {
            foreach (GuaranteedCombatEncounterRewardPoolList guaranteedList in this.guaranteedRewards)
            {
                if (numCompletedEncountersThisStage == guaranteedList.NumRequiredCompletedStageEncounters)
                {
                    foreach (InteractableData interactableData in guaranteedList.GuaranteedRewards)
                    {
                        yield return interactableData.Guid;
                    }
                }
            }
        }
    }

    [Serializable]
    public class CombatEncounterRewardPoolList
    {
        [SerializeField]
        private CombatEncounterChallengeType challengeType;

        [SerializeField]
        private List<CombatEncounterRewardData> weightedRewards = new List<CombatEncounterRewardData>();

        public CombatEncounterChallengeType ChallengeType => challengeType;

        /// <summary>
        /// Returns the List itself rather than a read-only view, which lets the lookup above hand
        /// it out as a List.
        /// </summary>
        public List<CombatEncounterRewardData> WeightedRewards => weightedRewards;
    }
}
