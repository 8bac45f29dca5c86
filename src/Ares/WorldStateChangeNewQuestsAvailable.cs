/*
 * Records which player handle the quest-availability change is about, with no other data.
 */
using LansaLix.Ares;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeNewQuestsAvailable : WorldStateChange
    {
        public EntityHandle PlayerHandle { get; private set; }

        public WorldStateChangeNewQuestsAvailable(EntityHandle playerHandle)
        {
            PlayerHandle = playerHandle;
        }
    }
}
