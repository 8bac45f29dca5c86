// Stand-in for Cinemachine 2 (Cinemachine: ICinemachineCamera, CinemachineVirtualCameraBase,
// CinemachineVirtualCamera, CinemachineClearShot, CinemachineBrain, CinemachineFramingTransposer,
// CinemachineBasicMultiChannelPerlin, CinemachineTrack, Cinemachine.Utility): the cameras and
// their components hold their settings. A brain shows the live virtual camera (the enabled one of
// highest priority, the latest activated among equals) on its own camera each frame, with no blend;
// a virtual camera with a framing transposer stands its camera distance back from its follow target,
// along its own forward, with no damping or screen offset. Nothing else is computed.
using System;
using System.Collections.Generic;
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
        private static readonly List<CinemachineVirtualCameraBase> s_Enabled = new List<CinemachineVirtualCameraBase>();
        private static int s_Activations;
        private int m_Activation;

        public int m_Priority = 10;

        public string Name { get { return name; } }

        /// <summary>A camera whose priority changes is activated again, as when it is enabled.</summary>
        public int Priority
        {
            get { return m_Priority; }
            set
            {
                if (value != m_Priority)
                {
                    m_Activation = ++s_Activations;
                }
                m_Priority = value;
            }
        }

        public abstract Transform LookAt { get; set; }

        public abstract Transform Follow { get; set; }

        public GameObject VirtualCameraGameObject { get { return this == null ? null : gameObject; } }

        public bool IsValid { get { return this != null; } }

        protected virtual void OnEnable()
        {
            m_Activation = ++s_Activations;
            s_Enabled.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_Enabled.Remove(this);
        }

        /// <summary>Places this camera's own transform for the frame.</summary>
        internal virtual void UpdateCameraState()
        {
        }

        /// <summary>
        /// The enabled camera of highest priority, the latest activated among equals; cameras destroyed without being
        /// disabled (an earlier start's, forgotten by the engine loop's reset) are dropped.
        /// </summary>
        internal static CinemachineVirtualCameraBase Live()
        {
            s_Enabled.RemoveAll(camera => camera == null);
            CinemachineVirtualCameraBase live = null;
            foreach (CinemachineVirtualCameraBase camera in s_Enabled)
            {
                if (live == null || camera.m_Priority > live.m_Priority || camera.m_Priority == live.m_Priority && camera.m_Activation > live.m_Activation)
                {
                    live = camera;
                }
            }
            return live;
        }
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

        internal override void UpdateCameraState()
        {
            CinemachineFramingTransposer body = GetComponent<CinemachineFramingTransposer>();
            if (m_Follow != null && body != null)
            {
                transform.position = m_Follow.position - transform.forward * body.m_CameraDistance;
            }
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
        public float m_CameraDistance = 10f;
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

        private void LateUpdate()
        {
            CinemachineVirtualCameraBase live = CinemachineVirtualCameraBase.Live();
            if (live != null)
            {
                live.UpdateCameraState();
                transform.SetPositionAndRotation(live.transform.position, live.transform.rotation);
            }
        }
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
