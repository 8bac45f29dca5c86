/*
 * Serializable reward entry: an interactable granted as the reward, a ticket count, and the number
 * of completed stage encounters it requires, all read through properties.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
    [Serializable]
    public class CombatEncounterRewardData
    {
        [SerializeField]
        private InteractableData    reward;
        /// <summary>
        /// Starts at 1 when built by the parameterless constructor or the serializer; the full
        /// constructor replaces it with the given value.
        /// </summary>
        [SerializeField]
        private int                 tickets = 1;
        [SerializeField]
        private int                 numRequiredCompletedStageEncounters;

        public CombatEncounterRewardData() { }

        public CombatEncounterRewardData(InteractableData setReward, int setTickets, int setNumRequiredCompletedStageEncounters) {
            reward                              = setReward;
            tickets                             = setTickets;
            numRequiredCompletedStageEncounters = setNumRequiredCompletedStageEncounters;
        }
        
        public InteractableData Reward => reward;
        public int Tickets => tickets;
        public int NumRequiredCompletedStageEncounters => numRequiredCompletedStageEncounters;
    }
}
