/*
 * Reports that a resume-turn-state request failed for a player entity.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnResumeTurnStateRequestFailed : Event<EventOnResumeTurnStateRequestFailed>
    {
        public LansaLix.Ares.EntityHandle PlayerEntityHandle { get; private set; } = LansaLix.Ares.EntityHandle.InvalidEntity;

        /// <summary>
        /// The handle gets no validity assertion, so an invalid handle is stored exactly as given.
        /// </summary>
        public static EventOnResumeTurnStateRequestFailed Create(LansaLix.Ares.EntityHandle setEntityHandle)
        {
            EventOnResumeTurnStateRequestFailed evt = Event.GetFromPool<EventOnResumeTurnStateRequestFailed>();
            evt.PlayerEntityHandle = setEntityHandle;
            return evt;
        }
    }
}
