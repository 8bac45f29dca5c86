/*
 * Pooled event carrying the entity handle whose stage record changed. Create stores the handle
 * without checking that it is valid.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventStageRecordUpdated : Event<EventStageRecordUpdated>
    {
        public EntityHandle SourceEntityHandle { get; private set; }

        public static EventStageRecordUpdated Create(EntityHandle setEntHandle)
        {
            var eventObject = GetFromPool<EventStageRecordUpdated>();
            eventObject.SourceEntityHandle = setEntHandle;

            return eventObject;
        }
    }
}
