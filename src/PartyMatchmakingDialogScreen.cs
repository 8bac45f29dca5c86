/*
 * Names the party-matchmaking dialog screen and loads its visual from the shared
 * SimpleDialogScreenVisual instance root.
 */
using System;
namespace LansaLix
{
    [ScreenName(ScreenName.PartyMatchmakingDialog)]
    public sealed class PartyMatchmakingDialogScreen : SimpleDialogScreen
    {
        public override ScreenName GetScreenName()
        {
            return ScreenName.PartyMatchmakingDialog;
        }

        protected override Type GetDialogVisualClass() => typeof(SimpleDialogScreenVisual);
    }
}
