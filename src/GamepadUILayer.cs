/*
 * Gamepad UI layer positions and kinds. NONE is -1, so the nine positions take 0 to 8 in the order
 * shown.
 */
namespace LansaLix
{
    public enum GamepadUILayerLocation
    {
        NONE = -1,
        TopLeft = 0,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public enum GamepadUILayerType
    {
        None,
        DefaultHUD,
    }
}
