/*
 * Defines an event holding one entity handle. The handle defaults to InvalidEntity, and Create
 * stores the given handle without asserting that it is valid.
 */
using LansaLix.Ares;
using UnityEngine;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventHideChatter : Event<EventHideChatter>
    {
        public EntityHandle UnitEntHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventHideChatter Create(EntityHandle setEntHandle)
        {
            EventHideChatter evt = Event.GetFromPool<EventHideChatter>();
            evt.UnitEntHandle = setEntHandle;
            return evt;
        }
    }
}
