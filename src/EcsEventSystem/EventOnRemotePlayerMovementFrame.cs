/*
 * Pooled event for a WorldStateChangeRemotePlayerMovementFrame that differs from the base in two
 * overrides.
 */
using LansaLix;
using LansaLix.Ares;
using LansaLix.EcsEventSystem;


namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnRemotePlayerMovementFrame : EventWorldStateChange<WorldStateChangeRemotePlayerMovementFrame, EventOnRemotePlayerMovementFrame>
    {
        /// <summary>
        /// 1500 is the highest pool figure among these event types.
        /// </summary>
        public override int GetGenericPoolMaxExpectedSize() { return 1500; }
        /// <summary>
        /// Reports false for every instance of this event.
        /// </summary>
        public override bool Loggable { get { return false; } }
    }
}
