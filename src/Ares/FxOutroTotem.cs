using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Behaviour comes entirely from FxOutro.
    /// </summary>
    [AddComponentMenu("FxOutro Totem")]
    public class FxOutroTotem : FxOutro
    {
        // Intentionally left blank - all handled by base.FxOutro methods
    }
}
