/*
 * Form for entering a new character name. Text is pruned on every change, and two frames after the
 * screen shows, the field is cleared and focused. Confirm, the Chat input or a virtual-keyboard
 * submit trims the text and raises OnNameChangeRequested, or raises OnXButtonSelected if nothing
 * is left. The X button, EscapeScreen or BGeneric cancel. Initialize wires the field's listeners
 * and vertical navigation between the field and the confirm button.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    using Ares.Networking;

    public sealed class NameChangeScreenVisual : BaseScreenVisual
    {
        public const string ResourceName = "NameChangeScreenVisual";

        [SerializeField] private GameUIButton xButton = null;
        [SerializeField] private GameUIButton confirmButton = null;
        [SerializeField] private InputFieldContainer inputFieldContainer = null;

        public Action OnXButtonSelected;
        public Action<string> OnNameChangeRequested;

        private Coroutine inputFieldCoroutine;

        public override string GetResourceName()
        {
            return ResourceName;
        }

        /// <summary>
        /// Gamepad focus starts on the input field.
        /// </summary>
        public override Selectable FirstGamepadSelectable
        {
            get
            {
                return inputFieldContainer.Button.GetSelectable();
            }
        }

        /// <summary>
        /// Stops a pending focus coroutine so it cannot run after the visual is destroyed.
        /// </summary>
        protected override void OnDestroyInternal()
        {
            KillCoroutine();
        }

        public void Initialize(InputSystem.State input)
        {
            // Clearing listeners first keeps repeated Initialize calls from stacking the handler.
            inputFieldContainer.OnValueChanged.RemoveAllListeners();
            inputFieldContainer.OnValueChanged.AddListener(OnCharacterNameChanged);
            inputFieldContainer.OnVirtualKeyboardSubmit = OnNameVirtualKeyboardSubmit;
            inputFieldContainer.Initialize(input);
            NavigationHelper.SetButtonNavigation(NavigationHelper.Axis.Vertical, new GameUIButton[] { inputFieldContainer.Button, confirmButton });
        }

        public override void SetVisible(bool visible)
        {
            base.SetVisible(visible);

            if (visible)
            {
                // Stops any earlier coroutine so showing the screen twice in quick succession
                // leaves only one running.
                KillCoroutine();
                inputFieldCoroutine = this.StartCoroutine(ShowInputFieldCoroutine());
            }
            else
            {
                // Hiding deactivates the field at once, with no frame delay.
                this.inputFieldContainer.DeactivateInputField();
            }
        }

        private void KillCoroutine()
        {
            if (inputFieldCoroutine != null)
            {
                this.StopCoroutine(inputFieldCoroutine);
                inputFieldCoroutine = null;
            }
        }

        private IEnumerator ShowInputFieldCoroutine()
        {
            inputFieldContainer.Text = string.Empty;

            yield return null;
            yield return null;

            inputFieldContainer.ActivateInputField();
        }
        
        private void OnCharacterNameChanged(string characterName)
        {
            // Only writes back when pruning changed something. The write goes through the Text
            // setter, so the field shows the pruned name.
            string prunedName = BackendPlayerService.PruneCharacterName(characterName);
            if (prunedName != characterName)
            {
                inputFieldContainer.Text = prunedName;
            }
        }

        private void InnerOnNameChangeRequested()
        {
            // Trim turns whitespace-only input into an empty string, which then cancels instead of
            // requesting a rename.
            string requestedCharacterName = inputFieldContainer.Text.Trim();
            if (string.IsNullOrEmpty(requestedCharacterName))
            {
                OnXButtonSelected?.Invoke();
            }
            else
            {
                OnNameChangeRequested?.Invoke(requestedCharacterName);
            }
        }

        /// <summary>
        /// Prunes the submitted text into the field first, because the request reads from
        /// inputFieldContainer.Text rather than from the argument.
        /// </summary>
        private void OnNameVirtualKeyboardSubmit(string characterName)
        {
            OnCharacterNameChanged(characterName);
            InnerOnNameChangeRequested();
        }

        /// <summary>
        /// Confirm and Chat are checked first, then the field gets the signal, then cancel. A
        /// signal the field consumes therefore never cancels.
        /// </summary>
        public override bool ApplyScreenInput(InputSignal inputSignal, EcsComponents comps)
        {
            if (this.confirmButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.Chat)
            {
                InnerOnNameChangeRequested();
                return true;
            }
            if (inputFieldContainer.ApplyScreenInput(inputSignal, null))
            {
                return true;
            }
            if (this.xButton.TryTrigger(inputSignal) || inputSignal.InputName == GameInputName.EscapeScreen || inputSignal.InputName == GameInputName.BGeneric)
            {
                OnXButtonSelected?.Invoke();
                return true;
            }
            return false;
        }
    }
}
