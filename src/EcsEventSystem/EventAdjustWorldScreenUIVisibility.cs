/*
 * Pooled event carrying a UI-enable flag and a toggle type; creating one also sets the static
 * WorldController.CanShowErrorMessage.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventAdjustWorldScreenUIVisibility : Event<EventAdjustWorldScreenUIVisibility>
    {
        public bool EnableUI { get; private set; }
        public WorldScreen.VisualToggleType ToggleType { get; private set; }

        public static EventAdjustWorldScreenUIVisibility Create(bool setEnableUI, WorldScreen.VisualToggleType setToggleType)
        {
            EventAdjustWorldScreenUIVisibility e = GetFromPool<EventAdjustWorldScreenUIVisibility>();
            e.EnableUI = setEnableUI;
            e.ToggleType = setToggleType;
            // Example: true with All sets the flag to true, while false, or any other toggle type,
            // sets it to false.
            WorldController.CanShowErrorMessage = e.EnableUI && e.ToggleType == WorldScreen.VisualToggleType.All;
            return e;
        }

        public override Event CreateCopy()
        {
            // Routes through Create, so a copy rewrites CanShowErrorMessage as well.
            return Create(EnableUI, ToggleType);
        }
    }
}
