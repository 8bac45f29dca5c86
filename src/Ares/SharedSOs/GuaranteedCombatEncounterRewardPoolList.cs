using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    /// <summary>
    /// Rewards given for certain once the stage's completed encounter count reaches
    /// NumRequiredCompletedStageEncounters.
    /// </summary>
    [Serializable]
    public class GuaranteedCombatEncounterRewardPoolList
    {
        [SerializeField] private int numRequiredCompletedStageEncounters;
        [SerializeField] private List<InteractableData> guaranteedRewards = new List<InteractableData>();

        public int NumRequiredCompletedStageEncounters => numRequiredCompletedStageEncounters;
        public List<InteractableData> GuaranteedRewards => guaranteedRewards;
    }
}
