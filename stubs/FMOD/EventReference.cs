// Stand-in for FMOD for Unity's FMODUnity.EventReference: names an event by its GUID and path. Both
// fields keep these names, as they are saved in the game's data.
using System;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public FMOD.GUID Guid;
        public string Path;

        public bool IsNull => Guid.IsNull;

        public override string ToString()
        {
            return string.Format("{0} ({1})", Guid, Path);
        }
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path)
            : base("[FMOD] Event not found: " + path)
        {
        }

        public EventNotFoundException(FMOD.GUID guid)
            : base("[FMOD] Event not found: " + guid)
        {
        }
    }
}
