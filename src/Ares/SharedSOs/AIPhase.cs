/*
 * Defines one phase of an AI: its states, the name of its default state, a transition action, and
 * the settings stored with it, which are an HP threshold, a flag for reading that threshold
 * literally, and a status-effect condition.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
	[Serializable]
	public sealed class AIPhase
	{
        [SerializeField]
        private List<AIState> aiStates = new List<AIState>();
        [SerializeField]
        private AIActionDataWrapper transitionAction = new AIActionDataWrapper();
        [SerializeField]
        private string aiDefaultState = string.Empty;
		[SerializeField]
		private bool useLiteralHpThreshold;
		[SerializeField]
		private int hpThreshold;
        [SerializeField]
        private StatusEffectData statusEffectCondition;


		public bool UseLiteralHpThreshold => useLiteralHpThreshold;
		public int HpThreshold => hpThreshold;
        public IReadOnlyList<AIState> AiStatesRo => aiStates;
        public AIActionDataWrapper TransitionAction => transitionAction;
        public string AiDefaultState => aiDefaultState;
		public StatusEffectData StatusEffectCondition => statusEffectCondition;

        public AIPhase()
        { }

        /// <summary>
        /// Sets only the threshold, the transition action and the states. The default state stays
        /// empty, the literal flag stays false and the status condition stays null. setAiStates is
        /// appended to the list already created, so passing null throws.
        /// </summary>
        public AIPhase(int setHpThreshold, IEnumerable<AIState> setAiStates, AIActionDataWrapper setTransitionAction)
        {
            hpThreshold = setHpThreshold;
            transitionAction = setTransitionAction;
            aiStates.AddRange(setAiStates);
        }
    }
}
