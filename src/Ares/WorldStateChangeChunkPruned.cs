/*
 * Records which chunk was pruned by its data id, stored without validation and shown in the debug
 * string produced by ToString.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeChunkPruned : WorldStateChange
    {
        public string ChunkDataId { get; private set; }

        public WorldStateChangeChunkPruned(string chunkDataId)
        {
            ChunkDataId = chunkDataId;
        }
            
        public override string ToString()
        {
            return $"{nameof(WorldStateChangeChunkPruned)}-ChunkDataId:{ChunkDataId}";
        }
    }
}
