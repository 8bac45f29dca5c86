/*
 * Adds a fixed-point rotation and a 3D scale to the entity-added base, which holds the handle and
 * world position.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeDecorationAdded : WorldStateChangeEntityAdded
    {
        public Fix Rotation { get; private set; } = Fix.Zero;
        public FixVec3 Scale { get; private set; } = FixVec3.One;

        /// <summary>
        /// Nothing is validated; the FixVec3.One default is always replaced by setScale.
        /// </summary>
        public WorldStateChangeDecorationAdded(EntityHandle entityHandle, FixVec2 worldPosition, Fix rotation, FixVec3 setScale) : base(entityHandle, worldPosition)
        {
            Rotation = rotation;
            Scale = setScale;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeDecorationAdded)}-EntityHandle:{EntityHandle}-WorldPosition:{WorldPosition}-Rotation:{Rotation}-Scale:{Scale}";
        }
    }
}
