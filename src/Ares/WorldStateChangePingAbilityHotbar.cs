/*
 * Records a ping of an ability on a unit's hotbar, as the entity handle plus a typed ability
 * handle, both stored unchecked.
 */
using LansaLix.Ares.WorldHandle;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangePingAbilityHotbar : WorldStateChange
    {
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Typed to AbilityInUse, so it cannot be mixed up with a plain entity handle.
        /// </summary>
        public Handle<AbilityInUse> AbilityHandle { get; private set; } = Handle<AbilityInUse>.Invalid;

        public WorldStateChangePingAbilityHotbar(EntityHandle entityHandle, Handle<AbilityInUse> abilityHandle)
        {
            EntityHandle = entityHandle;
            AbilityHandle = abilityHandle;
        }
    }
}
