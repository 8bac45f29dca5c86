/*
 * Names the general dialog screen and takes its visual from the SimpleDialogScreenVisual root,
 * like the other simple dialogs.
 */
using System;
namespace LansaLix
{
    [ScreenName(ScreenName.GeneralDialog)]
    public sealed class GeneralDialogScreen : SimpleDialogScreen
    {
        public override ScreenName GetScreenName()
        {
            return ScreenName.GeneralDialog;
        }

        protected override Type GetDialogVisualClass() => typeof(SimpleDialogScreenVisual);
    }
}
