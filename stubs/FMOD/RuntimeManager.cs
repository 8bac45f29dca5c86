// Stand-in for FMOD for Unity's FMODUnity.RuntimeManager. No bank is loaded and no sound is made: every
// event and VCA the code names is there, instances hold what is set on them (see FmodStudio.cs), and an
// event path stands for the GUID made from its text.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;

namespace FMODUnity
{
    public static partial class RuntimeManager
    {
        public static bool IsValid => true;

        public static FMOD.Studio.System StudioSystem { get; } = new FMOD.Studio.System(new IntPtr(1));

        public static bool IsMuted { get; private set; }

        public static void MuteAllEvents(bool muted)
        {
            IsMuted = muted;
        }

        public static VCA GetVCA(string path)
        {
            return new VCA(path);
        }

        /// <summary>
        /// A path in braces is read as a GUID; any other path stands for the GUID made from its
        /// text, and is remembered so that the event's description can give it back.
        /// </summary>
        public static GUID PathToGUID(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new EventNotFoundException(path);
            }
            if (path.StartsWith("{"))
            {
                return GUID.Parse(path);
            }

            using (MD5 md5 = MD5.Create())
            {
                GUID guid = new GUID(new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(path))));
                FMOD.Studio.System.eventPaths[guid] = path;
                return guid;
            }
        }

        public static EventDescription GetEventDescription(GUID guid)
        {
            if (guid.IsNull)
            {
                throw new EventNotFoundException(guid);
            }
            return new EventDescription(guid);
        }

        public static EventDescription GetEventDescription(EventReference eventReference)
        {
            if (!eventReference.IsNull && !string.IsNullOrEmpty(eventReference.Path))
            {
                FMOD.Studio.System.eventPaths[eventReference.Guid] = eventReference.Path;
            }
            return GetEventDescription(eventReference.Guid);
        }

        public static EventInstance CreateInstance(GUID guid)
        {
            GetEventDescription(guid).createInstance(out EventInstance instance);
            return instance;
        }
    }
}
