using System;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine.Playables;

namespace LansaLix.Playables {
    /// <summary>
    /// One clip of a WorldEntityFxStateTrack: while the playhead is on it, the bound controller
    /// has fxStateName (or, on an interactable, interactionState) activated, or deactivated when
    /// isActive is off.
    /// </summary>
    [Serializable]
    public class WorldEntityFxStateBehaviour : PlayableBehaviour {
        public string fxStateName = string.Empty;
        public InteractionState interactionState;
        public bool isActive = true;

        /// <summary>
        /// Set by the mixer once it has applied this clip.
        /// </summary>
        [NonSerialized]
        public bool wasActivated;

        private FxState? fxState;

        /// <summary>
        /// Parsed from fxStateName on first read; an empty or unknown name reads as INVALID.
        /// </summary>
        public FxState FxState {
            get {
                if (fxState == null) {
                    fxState = Enum.TryParse(fxStateName, out FxState parsed) ? parsed : FxState.INVALID;
                }
                return fxState.Value;
            }
        }
    }
}
