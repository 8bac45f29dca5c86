/*
 * Places one phase pip on the boss HP bar and, while glowing is requested, pulses its alpha each
 * frame; otherwise it restores full white once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class PhaseIndicatorUI : MonoBehaviour
    {
        [SerializeField] private RectTransform rt;
        [SerializeField] private Image pip;
        [SerializeField, Range(0.0f, 5.0f)] private float deltaPreviewMultiplier = 0.5f;

        private bool doGlow;

        private void Update()
        {
            if (pip.gameObject.activeSelf)
            {
                if (doGlow)
                {
                    // Glow effect
                    pip.color = pip.color.SetAlpha(GlowHelper.GetAlpha(0.0f, 1.0f, deltaPreviewMultiplier));
                }
                else if (!Mathf.Approximately(pip.color.a, 1.0f))
                {
                    pip.color = Color.white;
                }
            }
        }

        public void Clear()
        {
            gameObject.SetActive(false);
        }

        public void Set(bool showPip, float xPos, bool setDoGlow)
        {
            pip.gameObject.SetActive(showPip);
            rt.localPosition = new Vector2(xPos, 0);
            // Activated after positioning; Clear hides the whole object, not just the pip.
            gameObject.SetActive(true);
            doGlow = setDoGlow;
        }
    }
}
