/*
 * A weighted reward entry: the reward, its ticket count, and how many stage encounters must be
 * completed before it applies.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public class CombatEncounterRewardData
	{
		[SerializeField]
		private InteractableData reward;
		/// <summary>
		/// Defaults to 1 for serialized entries. The three-argument constructor replaces it with
		/// whatever it is given, including zero.
		/// </summary>
		[SerializeField]
		private int tickets = 1;
		[SerializeField]
		private int numRequiredCompletedStageEncounters;

		public CombatEncounterRewardData()
		{
			
		}
		
		public CombatEncounterRewardData(InteractableData setReward, int setTickets, int setNumRequiredCompletedStageEncounters)
		{
			reward = setReward;
			tickets = setTickets;
			numRequiredCompletedStageEncounters = setNumRequiredCompletedStageEncounters;
		}

		public InteractableData Reward
		{
			get { return reward; }
		}

		public int Tickets
		{
			get { return tickets; }
		}

		public int NumRequiredCompletedStageEncounters
		{
			get { return numRequiredCompletedStageEncounters; }
		}
	}
}
