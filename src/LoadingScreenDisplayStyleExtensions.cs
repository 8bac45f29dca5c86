/*
 * Tells which loading styles block input. Spinner, Dialog and FullScreen do; NONE, Background and
 * any other value fall to the default case and do not.
 */
using LansaLix;

namespace LansaLix
{
    public static class LoadingScreenDisplayStyleExtensions
    {
        public static bool DoesBlockInput(this LoadingScreen.DisplayStyle displayStyle)
        {
            switch (displayStyle)
            {
                case LoadingScreen.DisplayStyle.Spinner:
                case LoadingScreen.DisplayStyle.Dialog:
                case LoadingScreen.DisplayStyle.FullScreen:
                    return true;
                default:
                    return false;
            }
        }
    }
}
