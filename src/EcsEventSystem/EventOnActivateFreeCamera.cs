/*
 * Carries whether the free camera should be activated or deactivated. Create stores the flag on a
 * pooled instance, and ToString prints it, for example as "{TypeName}-Activate:True".
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventOnActivateFreeCamera : Event<EventOnActivateFreeCamera>
    {
        public bool Activate
        {
            get;
            private set;
        }

        public static EventOnActivateFreeCamera Create(bool activate)
        {
            EventOnActivateFreeCamera ev = GetFromPool<EventOnActivateFreeCamera>();
            ev.Activate = activate;

            return ev;
        }

        public override string ToString()
        {
            return $"{TypeName}-Activate:{Activate}";
        }
    }
}
