using LansaLix;
using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix.Ares
{
    /// <summary>
    /// This represents a pending worldUnit to be bound to a specific effect or
    /// cinematic.  Assigned by the VFX system to IDataInterfaceFxPivots to allow
    /// this data flow
    /// </summary>
    public class FxCinematicPlayerMarker : MonoBehaviour
    {
    }
}
