/*
 * Ties WorldStateChangeEntityInteractionState to its own event type through the
 * prediction-supporting base, adding no members.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnEntityInteractionStateChange : EventWorldStateChangeSupportsPrediction<WorldStateChangeEntityInteractionState, EventOnEntityInteractionStateChange>
    {
        
    }
}
