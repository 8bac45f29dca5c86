/*
 * Names the general dialog shown above loading and loads its visual from the shared
 * SimpleDialogScreenVisual root.
 */
using System;

namespace LansaLix
{
    [ScreenName(ScreenName.GeneralDialogAboveLoading)]
    public sealed class GeneralDialogAboveLoadingScreen : SimpleDialogScreen
    {
        public override ScreenName GetScreenName()
        {
            return ScreenName.GeneralDialogAboveLoading;
        }

        protected override Type GetDialogVisualClass() => typeof(SimpleDialogScreenVisual);
    }
}
