using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix.Ares
{
    /// <summary>
    /// Behaviour comes entirely from FxIntro.
    /// </summary>
    [AddComponentMenu("FxIntro Unit")]
    public class FxIntroUnit : FxIntro
    {
        // Intentionally left blank, all IntroFx methods needed are in base.FxIntro
    }
}
