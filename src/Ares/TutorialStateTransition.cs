/*
 * Pairs a source and a destination tutorial state name with a trigger value, as a serializable
 * record whose three properties only expose the fields.
 */
using System;

namespace LansaLix.Ares
{
    [Serializable]
    public class TutorialStateTransition
    {
        public TutorialStateName StateFrom => stateFrom;
        public TutorialStateName StateTo => stateTo;
        public TutorialStateTransitionTrigger TransitionTrigger => transitionTrigger;

        [UnityEngine.SerializeField]
        TutorialStateName stateFrom;
        [UnityEngine.SerializeField]
        TutorialStateName stateTo;
        [UnityEngine.SerializeField] TutorialStateTransitionTrigger transitionTrigger;
    }
}
