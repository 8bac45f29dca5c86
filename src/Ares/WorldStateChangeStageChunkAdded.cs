/*
 * Records a stage chunk entity being added at a fixed-point world position, passing both values to
 * the entity-added base constructor.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeStageChunkAdded : WorldStateChangeEntityAdded
    {
        public WorldStateChangeStageChunkAdded(EntityHandle entityHandle, FixedPointy.FixVec2 worldPosition) 
        : base(entityHandle, worldPosition)
        {
        }
        public override string ToString()
        {
            // Yields text like
            // WorldStateChangeStageChunkAdded-EntityHandle:<handle>-WorldPosition:<position>,
            // formatting each value with its own ToString.
            return $"{nameof(WorldStateChangeStageChunkAdded)}-{nameof(EntityHandle)}:{base.EntityHandle}-{nameof(WorldPosition)}:{base.WorldPosition}";
        }
    }
}
