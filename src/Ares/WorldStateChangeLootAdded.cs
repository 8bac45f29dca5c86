/*
 * Entity-added event for loot that records the position the loot started from, next to the final
 * world position passed on to the base event.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeLootAdded : WorldStateChangeEntityAdded
    {
        public FixVec2 WorldPositionOrigin { get; private set; } = FixVec2.Zero;

        public WorldStateChangeLootAdded(EntityHandle entityHandle, FixVec2 worldPositionOrigin, FixVec2 worldPosition)
            : base(entityHandle, worldPosition)
        {
            WorldPositionOrigin = worldPositionOrigin;
        }
    }
}
