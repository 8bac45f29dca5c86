using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LansaLix
{
    /// <summary>
    /// The uGUI Button under a GameUIButton (and the GameUI controls built on it).
    /// </summary>
    public class GameUIDriverButton : Button, IGameUIDriverButton
    {
        private GameUIDriverSelectable.SelectionStatePublic _currentSelectionState = GameUIDriverSelectable.SelectionStatePublic.Normal;

        public Button button => this;

        public Selectable selectable => this;

        public GameUIDriverSelectable.SelectionStatePublic currentSelectionStatePublic => _currentSelectionState;

        /// <summary>
        /// Active in the hierarchy, enabled and interactable.
        /// </summary>
        public static bool SelectableIsActive(Selectable selectable)
        {
            return selectable != null && selectable.IsActive() && selectable.IsInteractable();
        }

        /// <summary>
        /// A click or submit goes to the GameUI button on the same object first, which turns it into the client's UI
        /// input, then to the uGUI button.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            GetComponent<GameUIButton>()?.OnPointerClick(eventData);
            base.OnPointerClick(eventData);
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            GetComponent<GameUIButton>()?.OnSubmit(eventData);
            base.OnSubmit(eventData);
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            _currentSelectionState = (GameUIDriverSelectable.SelectionStatePublic)state;
            GameUIDriverTransitions.DoStateTransition(this, _currentSelectionState, instant, () => base.DoStateTransition(state, instant));
        }
    }
}
