/*
 * Marks the end of a queued world command of the given type, mirroring the single field of the
 * begin marker.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeQueuedCommandEnd : WorldStateChange
    {
        public FbWorldCommandType WorldCommandType { get; private set; }

        public WorldStateChangeQueuedCommandEnd(FbWorldCommandType worldCommandType)
        {
            WorldCommandType = worldCommandType;
        }
        
        
    }
}
