/*
 * Fades a full-screen blocker image from opaque to transparent over fadeTime after StartFading is
 * called, then deactivates its own GameObject. A fadeStartTime of -1 marks the fader as idle, and
 * Update does nothing until a start time is set.
 */
using LansaLix.ReplaySystem;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class FullScreenFader : MonoBehaviour
    {
        private const float UnsetTime = -1f;

        [SerializeField]
        private Image blocker;

        [Range(0f, 5f), SerializeField]
        private float fadeTime = 0.2f;
        
        private float fadeStartTime = UnsetTime;

        private void Update()
        {
            if (fadeStartTime < 0f)
            {
                return;
            }

            Color localColor = blocker.color;
            // Alpha is computed from elapsed time, always starting at 1 whatever the current alpha
            // is. With fadeTime 0.2, an elapsed 0.1 seconds gives alpha 0.5.
            localColor.a = Mathf.Lerp(1f, 0f, Mathf.Clamp01((UnityTime.Time.time - fadeStartTime) / fadeTime));
            blocker.color = localColor;
            if (Mathf.Approximately(localColor.a, 0f))
            {
                fadeStartTime = UnsetTime;
                gameObject.SetActive(false);
            }
        }

        public void StartFading()
        {
            // An already transparent blocker never starts a fade.
            if (Mathf.Approximately(blocker.color.a, 0f))
            {
                return;
            }

            fadeStartTime = UnityTime.Time.time;
        }
    }
}
