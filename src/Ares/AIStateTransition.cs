/*
 * Names the AI state to switch to, with a Try accessor for optional use.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public sealed class AIStateTransition
	{
		[SerializeField]
		private string transitionToStateName = string.Empty;
		
		public string TransitionToStateName
		{
			get { return transitionToStateName; }
		}

		public bool TryGetTransitionToStateName(out string value)
		{
			// An empty name, the default, counts as no transition.
			bool hasStateName = !string.IsNullOrEmpty(transitionToStateName);
			value = transitionToStateName;
			return hasStateName;
		}
	}
}
