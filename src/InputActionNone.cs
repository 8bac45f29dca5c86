using UnityEngine.InputSystem;

namespace LansaLix
{
    /// <summary>
    /// The action of a signal that has none, so InputSignal.InputAction is never null. Its one binding is empty, so
    /// a hotkey of None shows as "no binding".
    /// </summary>
    public static class InputActionNone
    {
        public static readonly InputAction None = new InputAction("None", binding: string.Empty);
    }
}
