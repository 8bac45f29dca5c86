/*
 * Records an entity pinging a world position, keeping the fixed-point position and the entity
 * handle, both unchecked.
 */
using FixedPointy;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangePingWorldPosition : WorldStateChange
    {
        public FixVec2 WorldPosition { get; private set; } = FixVec2.Zero;
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// Takes the handle first and the position second, the reverse of the property order.
        /// </summary>
        public WorldStateChangePingWorldPosition(EntityHandle entityHandle, FixVec2 worldPos)
        {
            WorldPosition = worldPos;
            EntityHandle = entityHandle;
        }
    }
}
