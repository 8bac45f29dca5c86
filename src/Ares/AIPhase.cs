/*
 * One phase of an AI: a health threshold, the states available in the phase, and the state to
 * start in. It also holds an action run on transition and an optional status-effect condition.
 * Code-built phases go through the three-argument constructor, which sets only the threshold,
 * states and transition action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares
{
    [Serializable]
    public sealed class AIPhase
    {
        [SerializeField]
        private bool useLiteralHpThreshold;
        [SerializeField]
        private int hpThreshold;
        [SerializeField]
        private List<AIState> aiStates = new List<AIState>();
        /// <summary>
        /// Starts as an empty wrapper, so a phase does not begin with a null transition action
        /// unless the three-argument constructor is given null.
        /// </summary>
        [SerializeField]
        private AIActionDataWrapper transitionAction = new AIActionDataWrapper();
        [SerializeField]
        private string aiDefaultState = string.Empty;
        [SerializeField]
        private StatusEffectData statusEffectCondition;

        public bool UseLiteralHpThreshold
        {
            get { return useLiteralHpThreshold; }
        }

        public int HpThreshold => hpThreshold;

        public IReadOnlyList<AIState> AiStatesRo => aiStates;
        
        public AIActionDataWrapper TransitionAction => transitionAction;

        public string AiDefaultState => aiDefaultState;

        public StatusEffectData StatusEffectCondition => statusEffectCondition;

        public AIPhase()
        {
        }
        
        /// <summary>
        /// Leaves useLiteralHpThreshold false, aiDefaultState empty and statusEffectCondition null.
        /// AddRange copies the given states into the existing list.
        /// </summary>
        public AIPhase(int setHpThreshold, IEnumerable<AIState> setAiStates, AIActionDataWrapper setTransitionAction)
        {
            hpThreshold = setHpThreshold;
            transitionAction = setTransitionAction;
            aiStates.AddRange(setAiStates);
        }
    }
}
