/*
 * Reports a failed end-turn state request for one player entity.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnEndTurnStateRequestFailed : Event<EventOnEndTurnStateRequestFailed>
    {
        public EntityHandle PlayerEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// The handle is not asserted here, so InvalidEntity can be stored and reach listeners.
        /// </summary>
        public static EventOnEndTurnStateRequestFailed Create(EntityHandle setEntityHandle)
        {
            EventOnEndTurnStateRequestFailed ev = Event.GetFromPool<EventOnEndTurnStateRequestFailed>();
            ev.PlayerEntityHandle = setEntityHandle;
            return ev;
        }
    }
}
