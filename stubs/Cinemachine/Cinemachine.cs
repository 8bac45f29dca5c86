// Stand-in for Cinemachine 2 (Cinemachine: ICinemachineCamera, CinemachineVirtualCameraBase,
// CinemachineVirtualCamera, CinemachineClearShot, CinemachineBrain, CinemachineFramingTransposer,
// CinemachineBasicMultiChannelPerlin, CinemachineTrack, Cinemachine.Utility): the cameras and
// their components hold their settings; no camera is moved, blended or chosen.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        Transform LookAt { get; set; }
        Transform Follow { get; set; }
        GameObject VirtualCameraGameObject { get; }
        bool IsValid { get; }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        public int m_Priority = 10;

        public string Name { get { return name; } }

        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        public abstract Transform LookAt { get; set; }

        public abstract Transform Follow { get; set; }

        public GameObject VirtualCameraGameObject { get { return this == null ? null : gameObject; } }

        public bool IsValid { get { return this != null; } }
    }

    /// <summary>A pipeline stage of a virtual camera (body, aim, noise).</summary>
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;
        public Transform m_Follow;

        public override Transform LookAt
        {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }

        public override Transform Follow
        {
            get { return m_Follow; }
            set { m_Follow = value; }
        }

        /// <summary>The stage of that type on this camera's object.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            return GetComponent<T>();
        }

        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T component = GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }
    }

    public class CinemachineClearShot : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;
        public Transform m_Follow;

        public override Transform LookAt
        {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }

        public override Transform Follow
        {
            get { return m_Follow; }
            set { m_Follow = value; }
        }
    }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public float m_XDamping = 1f;
        public float m_YDamping = 1f;
        public float m_ZDamping = 1f;
        public float m_ScreenX = 0.5f;
        public float m_ScreenY = 0.5f;
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        [Serializable]
        public class VcamActivatedEvent : UnityEvent<ICinemachineCamera, ICinemachineCamera> { }

        public VcamActivatedEvent m_CameraActivatedEvent = new VcamActivatedEvent();

        public Camera OutputCamera { get { return GetComponent<Camera>(); } }
    }
}

namespace Cinemachine.Utility
{
    public static class UnityVectorExtensions
    {
        public const float Epsilon = 0.0001f;

        public static bool AlmostZero(this Vector3 v)
        {
            return v.sqrMagnitude < (Epsilon * Epsilon);
        }
    }
}

[Serializable]
[TrackBindingType(typeof(Cinemachine.CinemachineBrain))]
[TrackColor(0.53f, 0.0f, 0.08f)]
public class CinemachineTrack : TrackAsset
{
}
