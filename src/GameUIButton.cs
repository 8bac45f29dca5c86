/*
 * A selectable button that responds to hotkeys, submit and pointer input, sends FMOD sounds
 * through the application binding, and keeps a logical StateType that it pushes to every
 * ButtonStateSubComponent below it. The driver and the sub-component list are looked up lazily on
 * first access and then cached. TryTrigger treats input as activating only when the button can be
 * activated (active, interactable and Enabled) and the input matches its hotkey or is a Submit
 * aimed at this button. Hover inputs play the highlight sound instead. Selection-state changes
 * from the driver dispatch StateChangedSignal, and presses arriving too soon after the button
 * returns to Normal are rejected.
 */
using DG.Tweening;
using FMODUnity;
using LansaLix.EcsEventSystem;
using static LansaLix.InputSystem;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Localization.Components;

namespace LansaLix
{
    public class GameUIButton : GameUISelectable
    {   
        public enum StateType
        {
            Enabled,
            Disabled,
            Locked,
            Activated
        }
        /// <summary>
        /// Gates only the select sound; the hover sound ignores it.
        /// </summary>
        public bool Audible { get; set; } = true;
        /// <summary>
        /// The hotkey is stored as a symbol hash int. GetHotkey converts it back and falls back to
        /// None for an unknown hash.
        /// </summary>
        [SerializeField, CoreSymbolEnum(typeof(GameInputName), typeof(GameInputNameExtensions))]
        private int _hotkey = GameInputName.None.GetSymbolHashInt();
        [SerializeField]
        private EventReference _onButtonSelectedAudio;

        /// <summary>
        /// Starts at the enum's first value, Enabled, until SetState is called.
        /// </summary>
        public GameUIButton.StateType State { get; private set; }

        [SerializeField]
        private TextMeshProUGUI label;
        [SerializeField]
        private LocalizeStringEvent locStringEvent;
        private List<ButtonStateSubComponent> _stateSubComponents;
        protected IGameUIDriverButton _button;

        public Button Button
        {
            get { return Driver.button; }
        }

        /// <summary>
        /// Both out values are always assigned, but the result is true only when the label and the
        /// localize event are both set.
        /// </summary>
        public bool TryGetLabel(out TextMeshProUGUI labelValue,
            out LocalizeStringEvent locStringEventValue)
        {
            labelValue = label;
            locStringEventValue = locStringEvent;
            return label != null && locStringEventValue != null;
        }

        /// <summary>
        /// Each access runs SetDriver, which performs the component lookup only once.
        /// </summary>
        private IGameUIDriverButton Driver
        {
            get
            {
                SetDriver();
                return _button;
            }
        }

        private List<ButtonStateSubComponent> StateSubComponents
        {
            get
            {
                SetStateSubComponents();
                return _stateSubComponents;
            }
        }

        public Signal StateChangedSignal { get; } = new Signal();
        const int MIN_FRAMES_ACTIVE_FOR_PRESS = 2; // heuristic to filter out erroneous presses at the start-up of a fresh UI, when floundering hover-press is active
        /// <summary>
        /// Holds the frame count at the last Normal transition, not an elapsed time. Before any
        /// Normal transition it is 0.
        /// </summary>
        int _timeSinceLastActive;

        protected override void Start()
        {
            base.Start();
            // forceRefresh pushes the initial state to the sub-components even though State has
            // not changed.
            SetState(State, true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Kills any tweens on this transform without completing them, so none run on a
            // destroyed object.
            transform.DOKill(false);
        }

        public override GameInputName GetHotkey()
        {
            return _hotkey.SymbolHashToInputName(GameInputName.None);
        }

        public override EventReference? GetButtonSelectedAudioEvent()
        {
            return _onButtonSelectedAudio;
        }

        public override bool CanBeActivated()
        {
            // All of the following must hold: the object is active in the hierarchy, the driver's
            // button is interactable, and State is Enabled. Locked, Disabled and Activated buttons
            // cannot fire.
            return gameObject != null && gameObject.activeInHierarchy && Driver.button.IsInteractable()
                && State == GameUIButton.StateType.Enabled;
        }

        protected override Type GetDriverType()
        {
            return typeof(GameUIDriverButton);
        }

        public bool TryTrigger(IGameUIComponent triggeredUI, GameInputName hotkey)
        {
            // Activation takes priority; when it happens, no hover sound is played.
            if (WasTriggered(triggeredUI, hotkey))
            {
                PlaySelectAudio();
                return true;
            }
            if (hotkey == GameInputName.PointerEnter || hotkey == GameInputName.NavEnter)
            {
                // Hover sound plays only when the enter input targets this button and it can be
                // activated.
                if(IsGameUIComponent(triggeredUI) && CanBeActivated() && _appBinding != null)
                {
                    PlayHoverAudio();                    
                }
            }
            return false;
        }

        public void PlayHoverAudio()
        {
            // The base class returns null, so no hover sound plays unless a subclass overrides
            // GetButtonHighlightedAudioEvent.
            EventReference? eventRef = GetButtonHighlightedAudioEvent();
            if (eventRef.HasValue && _appBinding != null)
            {
                _appBinding.SendEvent(EventPlaySound.Create(eventRef.Value));
            }
        }

        public void PlaySelectAudio()
        {
            // Plays only when the button is in the Enabled state, since this method is public and
            // can be called outside TryTrigger.
            if (Audible && this.State == GameUIButton.StateType.Enabled && _appBinding != null)
            {
                _appBinding.SendEvent(EventPlaySound.Create(_onButtonSelectedAudio));
            } 
        }

        public bool TryTrigger(InputSignal inputSignal)
        {
            return TryTrigger(inputSignal.GameUI, inputSignal.InputName);
        }

        public virtual void SetState(StateType setState, bool forceRefresh = false)
        {
            // Setting the same state is a no-op unless forced. Otherwise, every cached
            // sub-component gets ApplyState and then listeners are signalled.
            if (!(this.State == setState) || forceRefresh)
            {
                this.State = setState;
                this.StateSubComponents.ForEach(delegate (ButtonStateSubComponent v)
                {
                    v.ApplyState(setState, false);
                });
                StateChangedSignal.Dispatch();
            }
        }

        protected bool WasTriggered(IGameUIComponent triggeredUI, GameInputName inputName)
        {
            if(!CanBeActivated())
            {
                return false;
            }
            // Excludes None so that a button with no hotkey does not match an input whose name is
            // None.
            if (inputName != GameInputName.None && inputName == GetHotkey())
            {
                return true;
            }
            // Submit fires only the button the input targeted, while a hotkey fires any
            // activatable button bound to it.
            if (inputName == GameInputName.Submit && IsGameUIComponent(triggeredUI))
            {
                return true;
            }

            return false;
        }

        private void SetDriver()
        {
            if (_button == null)
            {
                _button = GetComponent<IGameUIDriverButton>();
                Log.Assert(LogGroups.UI, _button != null, GameObjectUtil.GetPath(gameObject), LogOptions.None, "SetDriver", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\UI\\GameUIComponents\\GameUIButton.cs", 204);
            }
        }

        private void SetStateSubComponents()
        {
            if (_stateSubComponents == null)
            {
                // Includes inactive children. The list is built once, so children added later
                // never receive state changes.
                _stateSubComponents = new List<ButtonStateSubComponent>(GetComponentsInChildren<ButtonStateSubComponent>(true));
            }
        }

        /// <summary>
        /// A null argument keeps that direction's existing target, and the mode is forced to
        /// Explicit. Navigation is a struct, so it must be written back to take effect.
        /// </summary>
        public void SetOverrideNavigation(Selectable up = null, Selectable down = null, Selectable left = null, Selectable right = null)
        {
            var nav = Button.navigation;
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnUp = up != null ? up : nav.selectOnUp;
            nav.selectOnDown = down != null ? down : nav.selectOnDown;
            nav.selectOnLeft = left != null ? left : nav.selectOnLeft;
            nav.selectOnRight = right != null ? right : nav.selectOnRight;
            Button.navigation = nav;
        }

        public void ClearOverrideNavigation()
        {
            var nav = Button.navigation;
            // Mode None turns off navigation from this button entirely.
            nav.mode = Navigation.Mode.None;
            nav.selectOnUp = null;
            nav.selectOnDown = null;
            nav.selectOnLeft = null;
            nav.selectOnRight = null;
            Button.navigation = nav;
        }

        public override bool OnPointerEnter(PointerEventData eventData)
        {
            // Pointer hover is handled only in mouse-and-keyboard mode. The result is true only
            // when the button can be activated.
            if (InputState.CurrentInputDeviceMode == InputDeviceType.MouseKeyboard)
            {
                OnPointerEnterCommon(eventData);
                if (CanBeActivated())
                {
                    return true;
                }
            }
            return false;
        }

        public override bool OnPointerExit(PointerEventData eventData)
        {
            OnPointerExitCommon(eventData);
            return true;
        }

        public override bool OnPointerDown(PointerEventData eventData)
        {
            if (!Driver.button.IsInteractable() || !this.CanBeActivated())
            {
                // Cancels the pending click, but the event is still reported as handled.
                eventData.eligibleForClick = false;
            }
            return true;
        }

        public virtual bool OnPointerClick(PointerEventData eventData)
        {
            if (CanBeActivated())
            {
                OnPointerClickCommon(eventData);
                return true;
            }
            return false;
        }

        public override bool OnSelect(BaseEventData eventData)
        {
            OnSelectCommon(eventData);
            return true;
        }

        public override bool OnDeselect(BaseEventData eventData)
        {
            OnDeselectCommon(eventData);
            return true;
        }

        public override bool OnBeginDrag(PointerEventData eventData)
        {
            OnBeginDragCommon(eventData);
            return true;
        }

        public override bool OnEndDrag(PointerEventData eventData)
        {
            OnEndDragCommon(eventData);
            return true;
        }

        public override bool OnDoStateTransition(GameUIDriverSelectable.SelectionStatePublic state, bool instant)
        {
            switch (state)
            {
                case GameUIDriverSelectable.SelectionStatePublic.Normal:
                    // Records the frame the button became Normal, which the press filter below
                    // measures from.
                    _timeSinceLastActive = Time.frameCount;
                    break;
                case GameUIDriverSelectable.SelectionStatePublic.Pressed:
                    // For example, Normal at frame 100 and Pressed at frame 101 gives a difference
                    // of 1, which is less than 2, so the press is rejected and no signal is sent.
                    // At frame 102 the press is accepted.
                    if (Time.frameCount - _timeSinceLastActive < MIN_FRAMES_ACTIVE_FOR_PRESS)
                    {
                        return false;
                    }
                    break;
            }

            // Do not play SFX here. PlaySelectAudio covers the required use cases
            // and is also needed sometimes when StateType does not change.
            // If audio uses re-triggered on the same frame, use a 0.0 time fade value to avoid double sounds.
            // The "enter navigation" state is one case where this time-fade may be needed.

            StateChangedSignal.Dispatch();

            return true;
        }

        public override void OnPostDoStateTransition(GameUIDriverSelectable.SelectionStatePublic state, bool instant)
        {
        }

        public virtual bool OnSubmit(BaseEventData eventData)
        {
            OnSubmitCommon(eventData);
            return true;
        }

        public bool SelectableIsActive()
        {
            // Delegates to the driver's static check for its selectable.
            return GameUIDriverButton.SelectableIsActive(Driver.selectable);
        }

    }
}
