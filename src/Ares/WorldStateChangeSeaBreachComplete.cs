/*
 * Announces that a player finished a sea breach interaction, carrying the player unit's handle and
 * the interactable's handle.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeSeaBreachComplete : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle SeaBreachInteractableHandle { get; private set; } = EntityHandle.InvalidEntity;

        /// <summary>
        /// Both handles are asserted valid separately, each with its own message, and then stored;
        /// the private setters keep them fixed afterwards.
        /// </summary>
        public WorldStateChangeSeaBreachComplete(EntityHandle setPlayerUnitHandle, EntityHandle setSeaBreachInteractableHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setSeaBreachInteractableHandle.IsValid, "Expected setSeaBreachInteractableHandle to be valid");
            PlayerUnitHandle = setPlayerUnitHandle;
            SeaBreachInteractableHandle = setSeaBreachInteractableHandle;
        }
        
        public override string ToString()
        {
            // The debug line shows both handles, each labelled by its property name.
            return $"{nameof(WorldStateChangeSeaBreachComplete)}-PlayerUnitHandle:{PlayerUnitHandle}-SeaBreachInteractableHandle:{SeaBreachInteractableHandle}";
        }
    }
}
