using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Behaviour comes entirely from FxIntro.
    /// </summary>
    [AddComponentMenu("FxIntro Totem")]
    public class FxIntroTotem : FxIntro
    {
        // Intentionally left blank, all handled by base.FxIntro methods
    }
}
