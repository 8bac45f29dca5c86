/*
 * Names the error dialog screen and loads its visual from the SimpleDialogScreenVisual root shared
 * with other dialogs.
 */
using System;
namespace LansaLix
{
    [ScreenName(ScreenName.ErrorDialog)]
    public sealed class ErrorDialog : SimpleDialogScreen
    {
        public override ScreenName GetScreenName()
        {
            return ScreenName.ErrorDialog;
        }

        protected override Type GetDialogVisualClass() => typeof(SimpleDialogScreenVisual);
    }
}
