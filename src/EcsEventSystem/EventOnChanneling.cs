/*
 * Two pooled event types, one for channeling starting and one for it stopping. Each takes Create,
 * CreateCopy and ToString from EventWorldStateChange unchanged.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnChannelingStarted : EventWorldStateChange<WorldStateChangeChannelingStarted, EventOnChannelingStarted>
    {
    }

    public sealed class EventOnChannelingStopped : EventWorldStateChange<WorldStateChangeChannelingStopped, EventOnChannelingStopped>
    {
    }
}
