/*
 * Records one entity pinging another, keeping the source and target handles unchecked.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePingTargetEntity : WorldStateChange
    {
        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle TargetEntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// The argument order is source then target; swapping them reverses who pinged whom.
        /// </summary>
        public WorldStateChangePingTargetEntity(EntityHandle sourceEntityHandle, EntityHandle targetEntityHandle)
        {
            SourceEntityHandle = sourceEntityHandle;
            TargetEntityHandle = targetEntityHandle;
        }
    }
}
