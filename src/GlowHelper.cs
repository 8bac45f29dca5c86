using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// The shared pulse of glowing UI: an alpha that swings between minAlpha and maxAlpha once a
    /// second at scale 1, driven by Time.time so every glow pulses in step.
    /// </summary>
    public static class GlowHelper
    {
        public static float GetAlpha(float minAlpha = 0f, float maxAlpha = 1f, float scale = 1f)
        {
            float phase = (Mathf.Sin(Time.time * scale * Mathf.PI * 2f) + 1f) * 0.5f;
            return Mathf.Lerp(minAlpha, maxAlpha, phase);
        }
    }
}
