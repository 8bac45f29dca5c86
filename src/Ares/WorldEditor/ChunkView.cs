using UnityEngine;

namespace LansaLix.Ares.WorldEditor
{
    /// <summary>
    /// Root of a loaded chunk scene. Names the chunk asset it shows, by guid, and holds the object
    /// under which the chunk's visuals sit, so they can be hidden until the chunk is unlocked.
    /// </summary>
    [ExecuteInEditMode]
    public class ChunkView : MonoBehaviour
    {
        /// <summary>
        /// Guid of the Chunk asset; the chunk's navigation mesh is saved under the same guid.
        /// </summary>
        public string chunkGuid;

        public GameObject visualLayer;
    }
}
