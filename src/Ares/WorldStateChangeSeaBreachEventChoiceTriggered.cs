/*
 * Records that a player unit picked an event choice on a sea breach, as a world state change
 * holding the three entity handles involved. The constructor asserts that all three handles are
 * valid before storing them. The setters are private and nothing else here writes them, so the
 * values stay as set at construction.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeSeaBreachEventChoiceTriggered : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle SeaBreachInteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle EventChoiceInteractableHandle { get; private set; } = EntityHandle.InvalidEntity;

        public WorldStateChangeSeaBreachEventChoiceTriggered(
            EntityHandle setPlayerUnitHandle,
            EntityHandle setSeaBreachInteractableHandle,
            EntityHandle setEventChoiceInteractableHandle)
        {
            // Each handle must be valid. The asserts run before any assignment, so the values
            // checked are exactly the values stored.
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setSeaBreachInteractableHandle.IsValid, "Expected setSeaBreachInteractableHandle to be valid");
            Log.Assert(LogGroups.Gameplay, setEventChoiceInteractableHandle.IsValid, "Expected setEventChoiceInteractableHandle to be valid");

            PlayerUnitHandle = setPlayerUnitHandle;
            SeaBreachInteractableHandle = setSeaBreachInteractableHandle;
            EventChoiceInteractableHandle = setEventChoiceInteractableHandle;
        }

        public override string ToString()
        {
            // Builds a dash-separated debug string of the type name and each handle, using
            // EntityHandle's own text for each handle.
            return $"{nameof(WorldStateChangeSeaBreachEventChoiceTriggered)}-PlayerUnitHandle:{PlayerUnitHandle}-SeaBreachInteractableHandle:{SeaBreachInteractableHandle}-EventChoiceInteractableHandle:{EventChoiceInteractableHandle}";
        }
    }
}
