/*
 * Unit intro that never waits to play: IsWaitingToPlay always reads false and ignores assignments.
 */
using LansaLix.Ares.SharedSOs;
using UnityEngine;
using UnityEngine.Playables;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxIntro Unit Bomb")]
    public class FxIntroUnitBomb : FxIntroUnit
    {
        #region INTERNAL OVERRIDES

        public override bool IsWaitingToPlay { get { return false; } set {} } 
        
        #endregion
    }
}
