/*
 * Asks for a cinematic camera to follow a unit. Create takes an event from the pool and stores the
 * entity handle after asserting that it is valid.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventActivateUnitCinematicCamera : Event<EventActivateUnitCinematicCamera>
    {
        public EntityHandle FollowEntityHandle
        {
            get;
            private set;
        }

        public static EventActivateUnitCinematicCamera Create(EntityHandle followEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, followEntityHandle.IsValid, "Expected unitEntityHandle to be valid");
            
            EventActivateUnitCinematicCamera ev = GetFromPool<EventActivateUnitCinematicCamera>();
            ev.FollowEntityHandle = followEntityHandle;

            return ev;
        }

        public override string ToString()
        {
            // Prints only the followed handle, which is the event's sole payload.
            return $"{TypeName}-FollowEntityHandle:{FollowEntityHandle}";
        }
    }
}
