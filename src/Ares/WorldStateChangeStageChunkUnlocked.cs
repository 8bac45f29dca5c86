/*
 * Marks a stage chunk as unlocked; it holds no data, and its debug text is just the type name.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeStageChunkUnlocked : WorldStateChange
    {
        public WorldStateChangeStageChunkUnlocked() 
        { 
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeStageChunkUnlocked)}";
        }
    }
};
