/*
 * Pairs a transition trigger with its target transition and an optional status effect, all
 * read-only.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public sealed class AIStateTopLevelTransition
	{
		[SerializeField]
		private AIStateTransitionTrigger trigger;
		[SerializeField]
		private AIStateTransition transition;
		[SerializeField]
		private StatusEffectData statusEffect;
		
		public AIStateTransitionTrigger Trigger { get { return trigger; } }
		public AIStateTransition Transition { get { return transition; } }

		public bool TryGetStatusEffect(out StatusEffectData value)
		{
			// Returns false when no status effect is assigned.
			bool hasData = statusEffect != null;
			value = statusEffect;
			return hasData;
		}
	}
}
