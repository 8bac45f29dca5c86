// Stand-in for the FMOD Studio API (namespace FMOD.Studio): event instances, descriptions, VCAs and the
// studio system. No bank is loaded and no sound is made: an instance holds the parameters, position
// and callback set on it, and a VCA holds the volume set on it.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    [global::System.Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        CREATED = 0x00000001,
        DESTROYED = 0x00000002,
        STARTING = 0x00000004,
        STARTED = 0x00000008,
        RESTARTED = 0x00000010,
        STOPPED = 0x00000020,
        START_FAILED = 0x00000040,
        ALL = 0xFFFFFFFF,
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, global::System.IntPtr _event, global::System.IntPtr parameters);

    public struct PARAMETER_ID
    {
        public uint data1;
        public uint data2;
    }

    public struct PARAMETER_DESCRIPTION
    {
        public string name;
        public PARAMETER_ID id;
    }

    /// <summary>
    /// The stand-in's studio system: it keeps the state of every live instance by handle.
    /// </summary>
    public struct System
    {
        public global::System.IntPtr handle;

        internal sealed class InstanceState
        {
            public GUID eventGuid;
            public bool playing;
            public ATTRIBUTES_3D attributes;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
            public EVENT_CALLBACK callback;
            public EVENT_CALLBACK_TYPE callbackMask;
        }

        internal static readonly Dictionary<global::System.IntPtr, InstanceState> instances = new Dictionary<global::System.IntPtr, InstanceState>();
        internal static readonly Dictionary<GUID, string> eventPaths = new Dictionary<GUID, string>();
        internal static readonly Dictionary<string, PARAMETER_ID> parameterIds = new Dictionary<string, PARAMETER_ID>();
        internal static readonly Dictionary<PARAMETER_ID, string> parameterNames = new Dictionary<PARAMETER_ID, string>();
        private static long lastHandle = 0;

        public System(global::System.IntPtr ptr)
        {
            handle = ptr;
        }

        public bool isValid()
        {
            return handle != global::System.IntPtr.Zero;
        }

        internal static global::System.IntPtr NewHandle()
        {
            return new global::System.IntPtr(++lastHandle);
        }

        internal static PARAMETER_ID GetParameterId(string name)
        {
            if (!parameterIds.TryGetValue(name, out PARAMETER_ID id))
            {
                // IDs are handed out in the order names are first asked for (1, 2, 3 in data1,
                // data2 always 0) and are shared by all events, unlike FMOD, where a parameter's
                // ID comes from the loaded bank.
                id = new PARAMETER_ID { data1 = (uint)parameterIds.Count + 1 };
                parameterIds.Add(name, id);
                parameterNames.Add(id, name);
            }
            return id;
        }
    }

    public struct EventDescription
    {
        public global::System.IntPtr handle;
        internal GUID eventGuid;

        internal EventDescription(GUID guid)
        {
            handle = guid.IsNull ? global::System.IntPtr.Zero : new global::System.IntPtr(1);
            eventGuid = guid;
        }

        public bool isValid()
        {
            return handle != global::System.IntPtr.Zero;
        }

        public RESULT getPath(out string path)
        {
            path = null;
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            return System.eventPaths.TryGetValue(eventGuid, out path) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT isSnapshot(out bool snapshot)
        {
            // Decided only from a registered path starting with "snapshot:/", so a description
            // whose GUID is not in eventPaths counts as no snapshot; FMOD reads this from the
            // loaded bank.
            snapshot = getPath(out string path) == RESULT.OK && path.StartsWith("snapshot:/");
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// No bank is loaded, so no event has a length: FMOD treats such events as looping, not
        /// one-shot.
        /// </summary>
        public RESULT isOneshot(out bool oneshot)
        {
            oneshot = false;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = default;
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            // Any name succeeds and gets an ID, unlike FMOD, which returns ERR_EVENT_NOTFOUND for
            // a parameter the event does not have.
            parameter.name = name;
            parameter.id = System.GetParameterId(name);
            return RESULT.OK;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = default;
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            instance = new EventInstance(System.NewHandle());
            System.instances.Add(instance.handle, new System.InstanceState { eventGuid = eventGuid });
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        public global::System.IntPtr handle;

        public EventInstance(global::System.IntPtr ptr)
        {
            handle = ptr;
        }

        private System.InstanceState State => handle != global::System.IntPtr.Zero && System.instances.TryGetValue(handle, out System.InstanceState state) ? state : null;

        public bool isValid()
        {
            return State != null;
        }

        public void clearHandle()
        {
            handle = global::System.IntPtr.Zero;
        }

        public RESULT getDescription(out EventDescription description)
        {
            System.InstanceState state = State;
            description = state != null ? new EventDescription(state.eventGuid) : default;
            return state != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Nothing is heard: the instance is only marked as playing.
        /// </summary>
        public RESULT start()
        {
            System.InstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            // No STARTING, STARTED or RESTARTED callback is called here, though FMOD raises them
            // when an instance starts.
            state.playing = true;
            return RESULT.OK;
        }

        /// <summary>
        /// A playing instance stops at once and its STOPPED callback, if asked for, is called.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            System.InstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            // The mode is ignored, so ALLOWFADEOUT stops at once like IMMEDIATE, with STOPPED
            // called right away instead of after the fade.
            if (state.playing)
            {
                state.playing = false;
                if (state.callback != null && (state.callbackMask & EVENT_CALLBACK_TYPE.STOPPED) != 0)
                {
                    state.callback(EVENT_CALLBACK_TYPE.STOPPED, handle, global::System.IntPtr.Zero);
                }
            }
            return RESULT.OK;
        }

        public RESULT release()
        {
            // The instance is removed at once even while playing, with no STOPPED or DESTROYED
            // callback, unlike FMOD, which destroys a released instance only once it has stopped.
            return System.instances.Remove(handle) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            System.InstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.attributes = attributes;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            System.InstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            // Any name is stored and ignoreseekspeed is ignored, so the value takes effect at
            // once; FMOD rejects unknown names and applies seek speed unless told to ignore it.
            state.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            System.InstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (!System.parameterNames.TryGetValue(id, out string name))
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            state.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
        {
            System.InstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.callback = callback;
            state.callbackMask = callbackmask;
            return RESULT.OK;
        }
    }

    /// <summary>
    /// A VCA holds the volume set on it.
    /// </summary>
    public struct VCA
    {
        public global::System.IntPtr handle;
        internal string path;

        private static readonly Dictionary<string, float> volumes = new Dictionary<string, float>();

        internal VCA(string vcaPath)
        {
            handle = new global::System.IntPtr(1);
            path = vcaPath;
        }

        public bool isValid()
        {
            return handle != global::System.IntPtr.Zero;
        }

        public RESULT setVolume(float volume)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            volumes[path] = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = 1f;
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (volumes.TryGetValue(path, out float set))
            {
                volume = set;
            }
            return RESULT.OK;
        }
    }
}
