// Stand-in for Graphy's Tayx.Graphy.GraphyManager, the performance overlay. It draws and measures
// nothing; it only keeps whether it is active (on at start, as Graphy is by default).
using UnityEngine;

namespace Tayx.Graphy
{
    public class GraphyManager : MonoBehaviour
    {
        private bool active = true;

        public bool IsActive()
        {
            return active;
        }

        public void ToggleActive()
        {
            active = !active;
        }
    }
}
