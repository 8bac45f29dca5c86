using UnityEngine.InputSystem;

namespace LansaLix
{
    /// <summary>
    /// The action of a signal that has none, so InputSignal.InputAction is never null.
    /// </summary>
    public static class InputActionNone
    {
        public static readonly InputAction None = new InputAction("None");
    }
}
