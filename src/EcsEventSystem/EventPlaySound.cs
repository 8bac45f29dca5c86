/*
 * Asks for a sound to be played, keeping only the GUID taken from the FMOD EventReference given to
 * Create rather than the reference itself.
 */
using FMOD;
using FMODUnity;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPlaySound : Event<EventPlaySound>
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

        public static EventPlaySound Create(EventReference eventReference)
        {
            EventPlaySound eventPlaySound = GetFromPool<EventPlaySound>();
            eventPlaySound.EventGuid = eventReference.Guid;
            return eventPlaySound;
        }

        public override string ToString()
        {
            return $"{TypeName}-EventGuid:{EventGuid}";
        }
    }
}
