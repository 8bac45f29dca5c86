/*
 * Abstract base for world-state changes that report an entity appearing at a fixed-point world
 * position. Subclasses pass the handle and position through this constructor, and the private
 * setters keep both fixed after construction.
 */
#define LANSALIX_LOGGING_ENABLED

using FixedPointy;

namespace LansaLix.Ares
{
    public abstract class WorldStateChangeEntityAdded : WorldStateChange
    {
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public FixVec2 WorldPosition { get; private set; } = FixVec2.Zero;

        /// <summary>
        /// The handle is checked with Log.Assert before it is stored; the position is taken as
        /// given.
        /// </summary>
        public WorldStateChangeEntityAdded(EntityHandle setEntHandle, FixVec2 worldPosition)
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid);

            EntityHandle = setEntHandle;
            WorldPosition = worldPosition;
        }

        public override string ToString()
        {
            return $"{"WorldStateChangeEntityAdded"}-{EntityHandle}-WorldPosition:{WorldPosition}";
        }
    }
}
