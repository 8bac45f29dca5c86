using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
    /// <summary>
    /// The uGUI Selectable under a GameUISelectable. It hands every state transition to that
    /// component first, which can refuse it, and tells it once the transition is done.
    /// </summary>
    public class GameUIDriverSelectable : Selectable, IGameUIDriverSelectable
    {
        /// <summary>
        /// Selectable.SelectionState made public, in the same order.
        /// </summary>
        public enum SelectionStatePublic
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled,
        }

        private SelectionStatePublic _currentSelectionState = SelectionStatePublic.Normal;

        public Selectable selectable => this;

        public SelectionStatePublic currentSelectionStatePublic => _currentSelectionState;

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            _currentSelectionState = (SelectionStatePublic)state;
            GameUIDriverTransitions.DoStateTransition(this, _currentSelectionState, instant, () => base.DoStateTransition(state, instant));
        }
    }

    /// <summary>
    /// The transition hand-off shared by every driver.
    /// </summary>
    internal static class GameUIDriverTransitions
    {
        public static void DoStateTransition(Component driver, GameUIDriverSelectable.SelectionStatePublic state, bool instant, System.Action baseTransition)
        {
            GameUISelectable gameUI = driver.GetComponent<GameUISelectable>();
            if (gameUI != null && !gameUI.OnDoStateTransition(state, instant))
            {
                return;
            }

            baseTransition();

            if (gameUI != null)
            {
                gameUI.OnPostDoStateTransition(state, instant);
            }
        }
    }
}
