// Stand-in for the Highlighters package's Highlighters.Highlighter, the outline effect on an entity.
// It draws nothing; it keeps the renderers and the id it is set up with.
using System.Collections.Generic;
using UnityEngine;

namespace Highlighters
{
    public class Highlighter : MonoBehaviour
    {
        private readonly List<Renderer> renderers = new List<Renderer>();
        private int id;

        public void SetRenderers(List<Renderer> newRenderers)
        {
            renderers.Clear();
            if (newRenderers != null)
            {
                renderers.AddRange(newRenderers);
            }
        }

        public void SetupHighlighter(int highlighterId)
        {
            id = highlighterId;
        }
    }
}
