/*
 * Holds a SeaBreachEventChoice together with an entity handle and a flag for whether the choice is
 * available in the current state. Its setters are private, so Create is the only shown way to set
 * these values after construction.
 */
namespace LansaLix.Ares.SharedSOs
{
    public sealed class SeaBreachEventChoiceState
    {
        public SeaBreachEventChoice EventChoice { get; private set; } = null;
        public EntityHandle EventChoiceInteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public bool IsAvailableInCurrentState { get; private set; } = false;

        public static SeaBreachEventChoiceState Create(SeaBreachEventChoice setEventChoice, EntityHandle setEventChoiceInteractableHandle, bool setIsAvailableInCurrentState)
        {
            // Only the handle is asserted valid; a null choice or a false availability flag passes
            // through unchecked.
            Log.Assert(LogGroups.Gameplay, setEventChoiceInteractableHandle.IsValid, "Expected setEventChoiceInteractableHandle to be valid");
            return new SeaBreachEventChoiceState
            {
                EventChoice = setEventChoice,
                EventChoiceInteractableHandle = setEventChoiceInteractableHandle,
                IsAvailableInCurrentState = setIsAvailableInCurrentState
            };
        }
    }
}
