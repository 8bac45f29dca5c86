/*
 * Records each selection state that the input field's state changes report, exposes it as a public
 * enum, and passes the visual transition to GameUIDriverTransitions along with the base transition
 * as a callback.
 */
using TMPro;
using UnityEngine.UI;

namespace LansaLix
{
    /// <summary>
    /// The TextMesh Pro input field under a GameUIInputField.
    /// </summary>
    public class GameUIDriverInputField : TMP_InputField, IGameUIDriverInputField
    {
        /// <summary>
        /// Starts at Normal, so the public state has a value before the first transition runs.
        /// </summary>
        private GameUIDriverSelectable.SelectionStatePublic _currentSelectionState = GameUIDriverSelectable.SelectionStatePublic.Normal;

        public TMP_InputField inputField => this;

        public Selectable selectable => this;

        public GameUIDriverSelectable.SelectionStatePublic currentSelectionStatePublic => _currentSelectionState;

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // The cast goes by numeric value, so SelectionStatePublic must keep the same order as
            // Selectable.SelectionState.
            _currentSelectionState = (GameUIDriverSelectable.SelectionStatePublic)state;
            // The state is stored before the transition runs, so code inside
            // GameUIDriverTransitions already sees the new state.
            GameUIDriverTransitions.DoStateTransition(this, _currentSelectionState, instant, () => base.DoStateTransition(state, instant));
        }
    }
}
