/*
 * A loading indicator that fades its Image in and spins it while the GameObject is active. Showing
 * it from an inactive state records the image's design alpha once, sets the image transparent and
 * schedules the start after a delay. Update then raises the alpha along an ease-in curve and
 * rotates the transform, all on the replay layer's UnityTime.
 */
using UnityEngine;
using UnityEngine.UI;

using LansaLix.ReplaySystem;

namespace LansaLix
{
    public sealed class Spinner : MonoBehaviour
    {
        [SerializeField]
        private Image image = null;

        [SerializeField]
        private float spinSpeed = 300f;

        [SerializeField]
        private float fadeInSpeed = 1.0f;

        [SerializeField]
        private float delayBeforeShowingSecs = 0f;

        /// <summary>
        /// NaN marks "not yet captured", so the design alpha is read only on the first show.
        /// </summary>
        private float targetAlpha = float.NaN;
        private float timeToShow;

        public bool IsActive { get { return gameObject.activeSelf && image.color.a > 0f; } }

        public void SetVisible(bool show)
        {
            // Only a show from an inactive state restarts the fade and the delay.
            if (show && gameObject.activeSelf == false && image != null)
            {
                if (float.IsNaN(targetAlpha))
                {
                    targetAlpha = image.color.a;
                }
                image.color = image.color.SetAlpha(0.0f);
                timeToShow = UnityTime.Time.time + delayBeforeShowingSecs;
            }
            
            gameObject.SetActive(show);
        }

        public void SetDelayBeforeShowingSecs(float setDelayBeforeShowingSecs)
        {
            delayBeforeShowingSecs = setDelayBeforeShowingSecs;
        }

        public void SetFadeInSpeed(float setFadeInSpeed)
        {
            fadeInSpeed = setFadeInSpeed;
        }

        private void Update()
        {
            if (UnityTime.Time.time > timeToShow)
            {
                // Turns the current alpha into linear fade progress. Before targetAlpha has been
                // captured it is NaN, the comparison is false and progress is 1, so no fade
                // happens. A target of zero or less also gives 1.
                float overallAlpha = CoreUtil.TweenEaseInQuadInverse(targetAlpha > 0f ? (image.color.a / targetAlpha) : 1f);
                if (overallAlpha < 1f)
                {
                    // Progress rises by fadeInSpeed per second, capped at 1, and a negative speed
                    // counts as zero. For example, speed 0.5 adds 0.5 each second.
                    overallAlpha = Mathf.Min(overallAlpha + Mathf.Max(0f, fadeInSpeed) * UnityTime.Time.deltaTime, 1f);
                    float targetAlpha = CoreUtil.TweenEaseInQuad(overallAlpha) * this.targetAlpha;
                    image.color = image.color.SetAlpha(targetAlpha);
                }
                // Turns by spinSpeed degrees per second about the negative z axis. It runs only
                // once the show time has passed, and timeToShow starts at zero.
                transform.Rotate(new Vector3(0f, 0f, -spinSpeed * UnityTime.Time.deltaTime));
            }
        }
    }
}
