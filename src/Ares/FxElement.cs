/*
 * Base effect component that tracks whether a controller has initialised it and whether it is
 * spawned, and ties visibility to its GameObject's active state. Camera binding and the per-frame
 * update are empty hooks for subclasses.
 */
using Cinemachine;
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("")]
    public class FxElement : MonoBehaviour, IFxElement, IHasUnityObjectNullCheck
    {
        protected FxController parentController;

        public enum MaterialPropertyType
        {
            Float,
            Color
        }

        public bool IsFxInitialized { get; set; }
        public bool IsSpawned { get; set; }

        /// <summary>
        /// Testing this against null first uses Unity's overloaded check, so a destroyed component
        /// reports false instead of throwing; activeSelf ignores inactive parents.
        /// </summary>
        public bool IsVisible => this != null && gameObject.activeSelf;

        public virtual void BindCamera(CinemachineVirtualCamera camera, CinemachineBrain worldCameraBrain = null)
        {
        }

        public virtual void UnbindCamera()
        {
        }

        public virtual void SetVisible(bool isVisible)
        {
            gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Repeated calls while spawned do nothing, so visibility changes then need SetVisible.
        /// </summary>
        public virtual void Spawn(bool isVisible = true)
        {
            if (!IsSpawned)
            {
                IsSpawned = true;
                SetVisible(isVisible);
            }
        }

        /// <summary>
        /// Only clears the flag and leaves the object active.
        /// </summary>
        public virtual void Despawn()
        {
            if (IsSpawned)
            {
                IsSpawned = false;
            }
        }

        public virtual void SetFxPosition(Vector3 position)
        {
            transform.position = position;
        }

        public virtual void SetFxRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }

        /// <summary>
        /// The flag is set even when parent is null.
        /// </summary>
        public virtual void VfxSystemInitController(FxController parent = null)
        {
            parentController = parent;
            IsFxInitialized = true;
        }

        public virtual void VfxSystemDeinitController()
        {
            parentController = null;
            IsFxInitialized = false;
        }

        public virtual void VfxSystemUpdateController(VisualEffectsSystem.Components comps, float deltaTime)
        {
        }
    }
}
