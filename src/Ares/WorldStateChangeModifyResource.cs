/*
 * Event record of a unit's resource going from one value to another, with the context of the
 * change. The constructor asserts a valid unit, a real resource type and non-negative values. The
 * single constructor always overwrites the NONE and -1 initializers.
 */
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeModifyResource : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public ResourceType ResourceType { get; private set; } = ResourceType.NONE;
        public int PreviousValue { get; private set; } = -1;
        public int NewValue { get; private set; } = -1;
        public GameplayChangeContext ResourceChangeContext { get; private set; }

        public WorldStateChangeModifyResource(
            EntityHandle unitEntityHandle,
            ResourceType resourceType,
            int previousValue,
            int newValue,
            GameplayChangeContext changeContext)
        {
            Log.Assert(LogGroups.Gameplay, unitEntityHandle.IsValid, "Expected unitEntityHandle to be valid");
            Log.Assert(LogGroups.Gameplay, resourceType != ResourceType.NONE, "Expected resourceType to be valid");
            // Both values must be zero or more, and no order between them is required, so a drop
            // from 5 to 2 and a rise from 2 to 5 both pass.
            Log.Assert(LogGroups.Gameplay, previousValue >= 0, "Expected previousValue to be valid");
            Log.Assert(LogGroups.Gameplay, newValue >= 0, "Expected newValue to be valid");
            UnitEntityHandle = unitEntityHandle;
            ResourceType = resourceType;
            PreviousValue = previousValue;
            NewValue = newValue;
            // The context is stored without any check.
            ResourceChangeContext = changeContext;
        }

        public override string ToString()
        {
            return $"{nameof(WorldStateChangeModifyResource)}-UnitEntityHandle:{UnitEntityHandle}-ResourceType:{ResourceType}-PreviousValue:{PreviousValue}-NewValue:{NewValue}";
        }
    }
}
