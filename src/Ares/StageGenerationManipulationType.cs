/*
 * Stage generation manipulations; ChangeSpawnChunkSet is 0 and ChunkEndChunkSet is 1.
 */
namespace LansaLix.Ares
{
	public enum StageGenerationManipulationType
	{
		ChangeSpawnChunkSet,
		ChunkEndChunkSet
	}
}
