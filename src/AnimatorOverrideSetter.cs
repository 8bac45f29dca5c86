/*
 * Swaps the character's animation controller for one of a serialized list of override controllers,
 * chosen by index. The swap goes through the AnimatorUpdater, which Awake finds on the same object
 * as the referenced Animator.
 */
using UnityEngine;

namespace LansaLix
{
    public class AnimatorOverrideSetter : MonoBehaviour
    {
        [SerializeField]
        private AnimatorOverrideController[] allOverrides;

        [SerializeField]
        private Animator characterAnimator;

        private AnimatorUpdater characterAnimatorUpdater;

        private void Awake()
        {
            characterAnimatorUpdater = characterAnimator.GetComponent<AnimatorUpdater>();
        }

        public void setOverride(int value)
        {
            // Only the upper bound is checked, so an index at or past the array length leaves the
            // current controller in place.
            if (value < allOverrides.Length)
            {
                characterAnimatorUpdater.SetRuntimeAnimatorController(allOverrides[value]);
                characterAnimatorUpdater.PostAnimatorOverrideSettingController();
            }
        }
    }
}
