/*
 * Describes one configured AI action: its type, target filters, cooldown odds, gating conditions,
 * an optional state transition, and either ability or movement payload data. The Try getters hand
 * out a payload only when it matches actionType. An Ability action timed OnNextTurnDirectAttack
 * may also carry movement data, read through TryGetDirectAttackMovementData. DebugName goes
 * through the same Try getters to label the action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable, AssertNotNullCustom]
	public sealed class AIActionDataWrapper
	{
		[SerializeField]
		private AIActionType actionType;
		/// <summary>
		/// Defaults to both friendly and opponent teams, combined as flags.
		/// </summary>
		[SerializeField]
		private TeamAlignment targetTeamFilter = TeamAlignment.Friendly | TeamAlignment.Opponent;
		[SerializeField]
		private TargetFilterMode targetUnitPositionFilter;
		[SerializeField]
		private int cooldown;
		/// <summary>
		/// Percent chance from 0 to 100; the Range attribute only limits the inspector slider, not
		/// values set in code or data files.
		/// </summary>
		[SerializeField, Range(0, 100)]
		private int oddsToStartOnCooldown;
		[SerializeField, Range(0, 100)]
		private int oddsToGoOnCooldown;
		[SerializeField]
		private List<AIActionCondition> conditions = new List<AIActionCondition>();
		[SerializeField]
		private AIAbilityData aiAbilityData;
		[SerializeField]
		private AIMovementData aiMovementData;
		[SerializeField]
		private AIStateTransition stateTransition;
		
		public AIActionType GetActionType()
		{
			return actionType;
		}

		public bool IsAbility
		{
			get { return actionType == AIActionType.Ability; }
		}

		public bool IsMovement
		{
			get { return actionType == AIActionType.Movement; }
		}

		public TeamAlignment GetTargetUnitTeamFilter()
		{
			return targetTeamFilter;
		}

		public TargetFilterMode GetTargetUnitPositionFilter()
		{
			return targetUnitPositionFilter;
		}

		public int GetCooldown()
		{
			return cooldown;
		}

		public int GetOddsToStartOnCooldown()
		{
			return oddsToStartOnCooldown;
		}

		public int GetOddsToGoOnCooldown()
		{
			return oddsToGoOnCooldown;
		}

		public IEnumerable<AIActionCondition> GetConditions()
		{
			return conditions;
		}

		/// <summary>
		/// Returns the ability data only when actionType is Ability; ability data left on a
		/// Movement action is ignored here.
		/// </summary>
		public bool TryGetAbility(out AIAbilityData value)
		{
			bool hasValidAbilityData = false;
			
			value = null;
			
			if(actionType == AIActionType.Ability && aiAbilityData != null)
			{
				value = aiAbilityData;
				hasValidAbilityData = true;
			}

			return hasValidAbilityData;
		}
		
		public bool TryGetMovement(out AIMovementData value)
		{
			bool hasValidMovementData = false;
			
			value = null;
			
			if(actionType == AIActionType.Movement && aiMovementData != null)
			{
				value = aiMovementData;
				hasValidMovementData = true;
			}

			return hasValidMovementData;
		}
		
		public bool TryGetDirectAttackMovementData(out AIMovementData movementData)
		{
			bool success = false;
			movementData = null;

			// Unlike TryGetMovement, this reads movement data from an Ability action, and only
			// when that ability's timing is OnNextTurnDirectAttack.
			if (actionType == AIActionType.Ability && aiAbilityData != null && aiMovementData != null &&
			    aiAbilityData.GetTiming() == AIActionTimingType.OnNextTurnDirectAttack)
			{
				movementData = aiMovementData;
				success = true;
			}

			return success;
		}
		
		public bool TryGetStateTransition(out AIStateTransition value)
		{
			// A null transition reports false; an assigned transition with an empty state name
			// still reports true here.
			bool setTransitionToState = stateTransition != null;
			value = stateTransition;
			return setTransitionToState;
		}

		public string DebugName
		{
			get
			{
				// Falls back to the placeholder when the type is neither kind, or when the payload
				// matching the type is null.
				if(IsAbility && TryGetAbility(out var aiAbilityData))
				{
					return aiAbilityData.GetAbility().DebugName;
				}
				else if(IsMovement && TryGetMovement(out var aiMovementData))
				{
					return "Movement";
				}
				else
				{
					return "<unknown action type>";
				}
			}
		}
	}
}
