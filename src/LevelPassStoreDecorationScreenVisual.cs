/*
 * Screen visual that turns an EscapeScreen input into an OnCloseScreen call and consumes it; every
 * other input is left unconsumed.
 */
using System;
using UnityEngine;

namespace LansaLix {
    public sealed class LevelPassStoreDecorationScreenVisual : BaseScreenVisual {
        public const string ResourceName = "LevelPassStoreDecorationScreenVisual";
        public override string GetResourceName() {
            return ResourceName;
        }

        /// <summary>
        /// Assigned in OnRegisterVisual; if it is null, escape is still consumed but has no effect.
        /// </summary>
        public Action OnCloseScreen;

        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps) {
            if (inputSignal.InputName == GameInputName.EscapeScreen) {
                OnCloseScreen?.Invoke();
                return true;
            }

            return false;
        }
    }
}
