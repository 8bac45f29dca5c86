/*
 * Shows a text prompt beside an input icon and a fill circle for hold-to-press actions. Each frame
 * it asks the referenced InputIconUI whether its icon may be shown under the current input,
 * gamepad UI context and screen. It keeps the inner container active only when that holds and a
 * prompt state has been set. Callers pick the prompt through SetState and drive the hold fill
 * through SetHoldDuration.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace LansaLix
{
    public sealed class InputIconContainerUI : MonoBehaviour
    {
        public enum State
        {
            NONE,
            Hide,
            Return,
            Inspect,
            InspectVestige,
            InspectVestigeSet,
            HoldToDrop,
            HoldToSkip,
            HudInspect,
            ToPing,
            NavigateSets,
            Navigation
        }

        [SerializeField]
        private GameObject innerContainer;

        [SerializeField]
        private InputIconUI inputIconUI;

        [SerializeField]
        private LocalizeStringEvent locEvent;

        [SerializeField]
        private LocalizedString hideLocString;

        [SerializeField]
        private LocalizedString returnLocString;

        [SerializeField]
        private LocalizedString inspectLocString;

        [SerializeField]
        private LocalizedString inspectVestigeLocString;

        [SerializeField]
        private LocalizedString inspectVestigeSetLocString;

        [SerializeField]
        private LocalizedString holdToDropLocString;

        [SerializeField]
        private LocalizedString holdToSkipLocString;

        [SerializeField]
        private LocalizedString hudInspectLocString;

        [SerializeField]
        private LocalizedString toPingLocString;

        [SerializeField]
        private Image holdCircleFill;

        /// <summary>
        /// Starts at NONE, the enum default, so the container stays hidden until SetState picks
        /// another prompt.
        /// </summary>
        private State currentState;

        private ApplicationBinding appBinding;

        private void Start()
        {
            appBinding = gameObject.FindApplicationBinding(true);
        }

        private void Update()
        {
            if (appBinding != null)
            {
                InputSystem.State.IGameUIAccess inputSystemGameUIAccess = appBinding.GetInputSystemGameUIAccess();
                GamepadUIContextSystem.State.IReadonly gamepadUIContextSystemRo = appBinding.GetGamepadUIContextSystemRo();
                ScreenSystem.State screenSystem = appBinding.GetScreenSystem();
                bool canShow = inputIconUI.GetCanShow(inputSystemGameUIAccess, gamepadUIContextSystemRo, screenSystem, out var gamepadType);
                // Visibility reuses the icon's own rules rather than repeating them; if Start
                // found no application binding, Update never toggles the container.
                innerContainer.SetActive(canShow && currentState != State.NONE);
            }
        }

        public void SetState(State state)
        {
            // The localized string is reassigned only when the state changes, so repeated calls
            // with the same state leave the text alone.
            if (currentState != state)
            {
                currentState = state;
                // NONE, NavigateSets and Navigation have no text of their own and get an empty
                // LocalizedString.
                locEvent.StringReference = state switch
                {
                    State.Hide => hideLocString,
                    State.Return => returnLocString,
                    State.Inspect => inspectLocString,
                    State.InspectVestige => inspectVestigeLocString,
                    State.InspectVestigeSet => inspectVestigeSetLocString,
                    State.HoldToDrop => holdToDropLocString,
                    State.HoldToSkip => holdToSkipLocString,
                    State.HudInspect => hudInspectLocString,
                    State.ToPing => toPingLocString,
                    _ => new LocalizedString(),
                };
            }
        }

        /// <summary>
        /// Fills the hold circle by how far duration has gone past minimum, relative to the span
        /// between minimum and max. With minimum 0.5, max 2.5 and duration 1.5, the span is 2 and
        /// the fill is 0.5. A duration of 3 gives 2.5 / 2 = 1.25, which Clamp01 cuts to 1. Any
        /// duration below minimum shows an empty circle.
        /// </summary>
        public void SetHoldDuration(double duration, double max, double minimum)
        {
            double span = max - minimum;
            Log.Assert(LogGroups.Gameplay, span > 0.0, "Hold to press value has a larger minimum than maximum value");
            double heldPastMinimum = Math.Clamp(duration - minimum, 0.0, max);
            holdCircleFill.fillAmount = ((!(duration >= minimum)) ? 0f : Mathf.Clamp01((float)(heldPastMinimum / span)));
        }
    }
}
