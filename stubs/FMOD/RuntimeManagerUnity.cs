// Stand-in for FMOD for Unity's FMODUnity.RuntimeManager and FMODUnity.RuntimeUtils: the calls that take
// Unity positions and transforms. No sound is made; a one-shot is created, placed, started and released.
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static partial class RuntimeManager
    {
        private static readonly Dictionary<System.IntPtr, Transform> attachedInstances = new Dictionary<System.IntPtr, Transform>();

        public static void PlayOneShot(GUID guid, Vector3 position = default)
        {
            EventInstance instance = CreateInstance(guid);
            instance.set3DAttributes(position.To3DAttributes());
            instance.start();
            instance.release();
        }

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
            GetEventDescription(eventReference);
            PlayOneShot(eventReference.Guid, position);
        }

        /// <summary>
        /// The instance is placed at the transform's position now and the transform is kept; it is
        /// not followed afterwards.
        /// </summary>
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            instance.set3DAttributes(transform.position.To3DAttributes());
            attachedInstances[instance.handle] = transform;
        }

        public static void DetachInstanceFromGameObject(EventInstance instance)
        {
            attachedInstances.Remove(instance.handle);
        }
    }

    public static class RuntimeUtils
    {
        internal static VECTOR ToFMODVector(this Vector3 vec)
        {
            return new VECTOR { x = vec.x, y = vec.y, z = vec.z };
        }

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            return new ATTRIBUTES_3D
            {
                position = pos.ToFMODVector(),
                forward = Vector3.forward.ToFMODVector(),
                up = Vector3.up.ToFMODVector(),
            };
        }
    }
}
