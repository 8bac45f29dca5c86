/*
 * Holds the editor-configured reward pools for combat encounters. Core and bonus reward lists are
 * keyed by challenge type, and guaranteed rewards are keyed by how many encounters have been
 * completed in the stage. Callers pick core or bonus with a challenge type and receive the
 * matching weighted reward list. Or they pass a completion count and enumerate the Guids of the
 * guaranteed rewards due at that count.
 */
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs {
    public sealed class CombatEncounterRewardPoolData : BaseData {
        
        
        
        public int BaselineWeight {
            get {return baselineWeight;}
        }

        [SerializeField] private List<CombatEncounterRewardPoolList> coreRewards = new List<CombatEncounterRewardPoolList>();
        [SerializeField] private List<CombatEncounterRewardPoolList> bonusRewards = new List<CombatEncounterRewardPoolList>();
        [SerializeField] private List<GuaranteedCombatEncounterRewardPoolList> guaranteedRewards = new List<GuaranteedCombatEncounterRewardPoolList>();
        
        /// <summary>
        /// Defaults to 10 when the asset leaves it unset. It is exposed read-only through
        /// BaselineWeight, and no method in this class reads it.
        /// </summary>
        [SerializeField] private int baselineWeight = 10;
        
        public bool TryGetCoreRewardsForChallengeType(CombatEncounterChallengeType challengeType, out List<CombatEncounterRewardData> rewards) {
            return TryGetRewardsForChallengeType(true, challengeType, out rewards);
        }
        
        public bool TryGetBonusRewardsForChallengeType(CombatEncounterChallengeType challengeType, out List<CombatEncounterRewardData> rewards) {
            return TryGetRewardsForChallengeType(false, challengeType, out rewards);
        }
        
        /// <summary>
        /// Scans the chosen list in order and returns the first entry whose challenge type matches,
        /// so a duplicate challenge type later in the list is never reached. The returned list is
        /// the entry's own serialized list, not a copy, so a caller's edits change this object's
        /// data. When nothing matches, rewards is null and the result is false.
        /// </summary>
        private bool TryGetRewardsForChallengeType(bool core, CombatEncounterChallengeType challengeType, out List<CombatEncounterRewardData> rewards) {
            List<CombatEncounterRewardPoolList> combatEncounterRewardPoolLists = core? coreRewards : bonusRewards;
            
            foreach (var combatEncounterRewardPoolList in combatEncounterRewardPoolLists) {
                if (combatEncounterRewardPoolList.ChallengeType == challengeType) {
                    rewards = combatEncounterRewardPoolList.WeightedRewards;
                    return true;
                }
            }
            
            rewards = null;
            return false;
        }
        
        /// <summary>
        /// Lazy iterator: nothing is scanned until the caller enumerates. Only an exact count
        /// matches, so a count of 3 never matches an entry set to 2. If several entries share the
        /// count, their Guids are yielded one after another in list order. No match yields an empty
        /// sequence.
        /// </summary>
        public IEnumerable<string> GetGuaranteedRewardInteractableGuids(int numCompletedEncountersThisStage) {
            foreach (var guaranteedCombatEncounterRewardPoolList in guaranteedRewards) {
                if (numCompletedEncountersThisStage == guaranteedCombatEncounterRewardPoolList.NumRequiredCompletedStageEncounters) {
                    foreach(var guaranteedReward in guaranteedCombatEncounterRewardPoolList.GuaranteedRewards) {
                        yield return guaranteedReward.Guid;
                    }
                }
            }
        }
    }
}
