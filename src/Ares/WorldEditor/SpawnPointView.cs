/*
 * Component storing a spawn point's initial camera rotation as a private serialized float.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace LansaLix.Ares.WorldEditor
{
    public class SpawnPointView : MonoBehaviour
    {
        [FormerlySerializedAs("_initialCameraRotationDegrees")]
        [SerializeField]
        private float _initialCameraRotation;
    }
}
