/*
 * Callback type for a virtual keyboard result, taking whether the input was submitted and the
 * entered text.
 */
namespace LansaLix
{
    public delegate void OnVirtualKeyboardResult(bool submitted, string text);
}
