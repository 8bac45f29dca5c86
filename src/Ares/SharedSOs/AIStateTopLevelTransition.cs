/*
 * Serialized record that pairs a transition trigger with the transition it fires, plus an optional
 * status effect.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs{
    
	[Serializable]
	public sealed class AIStateTopLevelTransition
	{
		[SerializeField]
		private AIStateTransitionTrigger trigger;
		[SerializeField]
		private AIStateTransition transition;
		[SerializeField]
		private StatusEffectData statusEffect;

		public AIStateTransitionTrigger Trigger => trigger;
		public AIStateTransition Transition => transition;

        public bool TryGetStatusEffect(out StatusEffectData value) {
			// Reports false when the effect field compares equal to null; value is assigned either
			// way, so it is null in that case.
			bool hasValue = statusEffect != null;
			value = statusEffect;
			return hasValue;
		}
	}
}
