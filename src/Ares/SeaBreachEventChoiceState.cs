using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    /// <summary>
    /// Runtime pairing of a shared event choice with the entity handle of its interactable and an
    /// availability flag. Properties have private setters, so values are set only through Create.
    /// </summary>
    public sealed class SeaBreachEventChoiceState 
    {
        /// <summary>
        /// The choice type is qualified with SharedSOs because an unqualified name inside
        /// LansaLix.Ares would resolve to the SeaBreachEventChoice declared in that namespace. The
        /// handle is asserted valid, but the state is built either way.
        /// </summary>
        public static SeaBreachEventChoiceState Create(SharedSOs.SeaBreachEventChoice setEventChoice, EntityHandle setEventChoiceInteractableHandle, bool setIsAvailableInCurrentState)
        {
            Log.Assert(LogGroups.Gameplay, setEventChoiceInteractableHandle.IsValid, "Expected setEventChoiceInteractableHandle to be valid");

            return new SeaBreachEventChoiceState()
            {
                EventChoice = setEventChoice,
                EventChoiceInteractableHandle = setEventChoiceInteractableHandle,
                IsAvailableInCurrentState = setIsAvailableInCurrentState
            };
        }

        public SharedSOs.SeaBreachEventChoice EventChoice { get; private set; }
        /// <summary>
        /// Defaults to InvalidEntity, so an instance built without Create reports an invalid
        /// handle.
        /// </summary>
        public EntityHandle EventChoiceInteractableHandle { get; private set; } = EntityHandle.InvalidEntity;
        public bool IsAvailableInCurrentState { get; private set; }
    }
}
