/*
 * Requests that a selected item be used on behalf of an instigating unit; Create fills a pooled
 * instance with both handles.
 */
using LansaLix;
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventInputConsumeItem : Event<EventInputConsumeItem>
    {
        public EntityHandle InstigatorUnitHandle { get; private set; } = EntityHandle.InvalidEntity;

        public EntityHandle SelectedEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// Both handles are asserted valid before the pooled event is filled; the InvalidEntity
        /// defaults hold only for a newly constructed instance.
        /// </summary>
        public static EventInputConsumeItem Create(EntityHandle setInstigatorUnitHandle, EntityHandle setSelectedEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, setInstigatorUnitHandle.IsValid, "Expected setInstigatorUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setSelectedEntityHandle.IsValid, "Expected setSelectedEntityHandle to be valid");

            EventInputConsumeItem ev = Event.GetFromPool<EventInputConsumeItem>();
            ev.InstigatorUnitHandle = setInstigatorUnitHandle;
            ev.SelectedEntityHandle = setSelectedEntityHandle;
            return ev;
        }

        public override string ToString()
        {
            // Produces text such as "EventInputConsumeItem-Instigator:<h1>-Selected:<h2>", where
            // each handle is rendered by its own ToString.
            return string.Format("{0}-Instigator:{1}-Selected:{2}", nameof(EventInputConsumeItem), InstigatorUnitHandle, SelectedEntityHandle);
        }
    }
}
