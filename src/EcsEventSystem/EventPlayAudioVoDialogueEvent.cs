/*
 * Pooled event in the EventWorldStateChange family, paired with
 * WorldStateChangePlayAudioVoDialogueEvent, that turns a four-int array into an FMOD.GUID.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventPlayAudioVoDialogueEvent : EventWorldStateChange<WorldStateChangePlayAudioVoDialogueEvent, EventPlayAudioVoDialogueEvent>
    {
        public FMOD.GUID Guid { get; private set; }

        public static EventPlayAudioVoDialogueEvent Create(int[] guid)
        {
            EventPlayAudioVoDialogueEvent e = GetFromPool<EventPlayAudioVoDialogueEvent>();
            // Reads indices 0 to 3 only: a shorter array throws IndexOutOfRangeException, and any
            // extra elements are ignored.
            e.Guid = new FMOD.GUID
            {
                Data1 = guid[0],
                Data2 = guid[1],
                Data3 = guid[2],
                Data4 = guid[3]
            };
            return e;
        }
    }
}
