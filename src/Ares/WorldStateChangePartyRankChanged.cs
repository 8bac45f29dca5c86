/*
 * Records that the party rank changed for the entity with the given handle.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePartyRankChanged : WorldStateChange
    {
        public EntityHandle EntityHandle { get; private set; }

        public WorldStateChangePartyRankChanged(EntityHandle setEntityHandle)
        {
            EntityHandle = setEntityHandle;
        }
    }
}
