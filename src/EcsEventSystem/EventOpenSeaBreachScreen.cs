/*
 * Ties WorldStateChangeSeaBreachStarted to this event type, adding no members.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOpenSeaBreachScreen : EventWorldStateChange<WorldStateChangeSeaBreachStarted, EventOpenSeaBreachScreen>
    {
    }
}
