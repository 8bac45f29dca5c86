/*
 * Read-only asset holding client-side movement acceleration settings: an enable flag, the
 * acceleration curve and its length in seconds, and how long after movement input is released
 * before acceleration resets to 0. Values are authored in the editor through private serialized
 * fields and read only through the getters.
 */
using UnityEngine;

namespace LansaLix {
    [CreateAssetMenu(fileName = "ClientOnlyMovementSettings", menuName = "Artemis/ClientMovement/ClientOnlyMovementSettings")]
    public class ClientOnlyMovementSettings : ScriptableObject {
        /// <summary>
        /// Same string that ClientOnlyMovementSettingsInstance uses as the key when it registers
        /// this asset.
        /// </summary>
        public const string ResourceName = "ClientOnlyMovementSettings";

        [SerializeField]
        private bool useMovementAcceleration;

        [SerializeField]
        [Tooltip("Duration of the acceleration curve in seconds")]
        private float movementAccelerationDurationSeconds = 0.75f;

        [SerializeField]
        private AnimationCurve movementAccelerationCurve = new AnimationCurve();

        [SerializeField]
        [Tooltip("The amount of time after releasing the movement keys before acceleration resets to 0")]
        private float releaseInputBuffer = 0.5f;

        public bool UseMovementAcceleration => useMovementAcceleration;

        public float MovementAccelerationDurationSeconds => movementAccelerationDurationSeconds;

        public AnimationCurve MovementAccelerationCurve => movementAccelerationCurve;

        public float ReleaseInputBuffer => releaseInputBuffer;
    }
}
