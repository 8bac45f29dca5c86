/*
 * Marks the start of a queued world command of the given type; the constructor does no checks.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeQueuedCommandBegin : WorldStateChange
    {
        public FbWorldCommandType WorldCommandType { get; private set; }
        
        public WorldStateChangeQueuedCommandBegin(FbWorldCommandType worldCommandType)
        {
            WorldCommandType = worldCommandType;
        }
        
    }
}
