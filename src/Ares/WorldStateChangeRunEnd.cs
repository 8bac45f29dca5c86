/*
 * Marks the end of a run and records whether it was won; ToString prints, for example,
 * "-DidWin:True".
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeRunEnd : WorldStateChange
    {
        public bool DidWin { get; private set; }
        
        public WorldStateChangeRunEnd(bool didWin)
        {
            DidWin = didWin;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeRunEnd)}-DidWin:{DidWin}";
        }
    }
}
