using UnityEngine;

namespace LansaLix
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Each channel, alpha included, compared with Mathf.Approximately.
        /// </summary>
        public static bool Approximately(this Color a, Color b)
        {
            return Mathf.Approximately(a.r, b.r)
                && Mathf.Approximately(a.g, b.g)
                && Mathf.Approximately(a.b, b.b)
                && Mathf.Approximately(a.a, b.a);
        }

        /// <summary>
        /// The same color with its alpha replaced.
        /// </summary>
        public static Color SetAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }
    }
}
