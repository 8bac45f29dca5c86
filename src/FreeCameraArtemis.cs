using UnityEngine;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// The debug free camera of the World scene. The camera system turns it on and off, and sets
    /// DisableUpdate to hold it still while input is locked.
    /// </summary>
    public class FreeCameraArtemis : MonoBehaviour
    {
        public bool DisableUpdate { get; set; }
    }
}
