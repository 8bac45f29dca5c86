/*
 * Pooled event carrying a hovered item, its entity handle and a FocusNavigation flag. Create
 * writes all three properties on every call, so a reused instance carries nothing over, even with
 * no Clear step.
 */
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventHoverVestige : Event<EventHoverVestige> 
    {
        public IItemable ItemData { get; private set; }
        public EntityHandle ItemHandle { get; private set; } = EntityHandle.InvalidEntity;

        public bool FocusNavigation { get; private set; }

        public static EventHoverVestige Create( IItemable setItemData, EntityHandle setItemHandle, bool focusNavigation = false ) 
        {
            var evt = Event.GetFromPool<EventHoverVestige>();
            evt.ItemData = setItemData;
            evt.ItemHandle = setItemHandle;
            evt.FocusNavigation = focusNavigation;
            return evt;
        }
    }
}
