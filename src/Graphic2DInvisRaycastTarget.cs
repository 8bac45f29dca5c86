using UnityEngine.UI;

namespace LansaLix
{
    /// <summary>
    /// A raycast target that draws no mesh, so it catches pointer clicks without rendering
    /// anything.
    /// </summary>
    public class Graphic2DInvisRaycastTarget : Graphic
    {
        protected override void UpdateGeometry()
        {
            // Do nothing, aka - we don't exist
        }
    }
}
