/*
 * Payload-free event that turns off the unit cinematic camera; Create only fetches a pooled
 * instance.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventDeactivateUnitCinematicCamera : Event<EventDeactivateUnitCinematicCamera>
    {
        public static EventDeactivateUnitCinematicCamera Create()
        {
            return GetFromPool<EventDeactivateUnitCinematicCamera>();
        }

        public override string ToString()
        {
            return $"{TypeName}";
        }
    }
}
