using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// A visual part of a GameUIButton that follows the button's state; the button applies every
    /// state change to each one under it, inactive ones included.
    /// </summary>
    public abstract class ButtonStateSubComponent : MonoBehaviour, IGameUISubComponent
    {
        public abstract void ApplyState(GameUIButton.StateType state, bool instant);
    }
}
