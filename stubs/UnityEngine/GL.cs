// Stand-in for Unity's UnityEngine.GL (the engine can't be had here): nothing is drawn, so clearing a render
// target does nothing.
namespace UnityEngine
{
    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }
}
