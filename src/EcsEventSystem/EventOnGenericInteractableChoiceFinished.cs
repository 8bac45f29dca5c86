/*
 * Pooled event wrapping a WorldStateChangeGenericInteractableChoiceFinished. Its empty body leaves
 * all behavior to EventWorldStateChange.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnGenericInteractableChoiceFinished : EventWorldStateChange<WorldStateChangeGenericInteractableChoiceFinished, EventOnGenericInteractableChoiceFinished>
    {

    }
}
