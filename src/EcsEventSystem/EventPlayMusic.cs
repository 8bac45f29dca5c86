/*
 * Asks for a music event to be played, keeping only the GUID of the FMOD EventReference passed to
 * Create rather than the reference itself.
 */
using FMOD;
using FMODUnity;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPlayMusic : Event<EventPlayMusic>
    {
        public GUID EventGuid
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns false for every instance, whatever GUID it carries.
        /// </summary>
        public override bool Loggable => false;

        public static EventPlayMusic Create(EventReference eventReference)
        {
            EventPlayMusic eventPlaySound = GetFromPool<EventPlayMusic>();
            eventPlaySound.EventGuid = eventReference.Guid;
            return eventPlaySound;
        }

        public override string ToString()
        {
            return $"{TypeName}-EventGuid:{EventGuid}";
        }
    }
}
