/*
 * Unsealed pooled event pairing a TutorialStateMachineData with a TutorialState; Create overwrites
 * both, so a reused instance never carries the previous state machine or state.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public class EventOnTutorialStateChanged : Event<EventOnTutorialStateChanged>
    {
        public TutorialStateMachineData StateMachine { get; private set; }
        public TutorialState CurrentState { get; private set; }

        public static EventOnTutorialStateChanged Create(TutorialStateMachineData stateMachine, TutorialState currentState)
        {
            EventOnTutorialStateChanged e = GetFromPool<EventOnTutorialStateChanged>();
            e.StateMachine = stateMachine;
            e.CurrentState = currentState;
            return e;
        }
    }
}
