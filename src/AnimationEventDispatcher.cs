using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Sits next to a unit's Animator and turns the animation events of its clips into signals
    /// the unit controllers listen to.
    /// </summary>
    public sealed class AnimationEventDispatcher : MonoBehaviour
    {
        public Signal<FootstepSoundType> OnFootstepEvent { get; } = new Signal<FootstepSoundType>();

        /// <summary>
        /// Called by the footstep animation event, with the surface as its int parameter.
        /// </summary>
        public void OnFootstep(int footstepSoundType)
        {
            OnFootstepEvent.Dispatch((FootstepSoundType)footstepSoundType);
        }
    }
}
