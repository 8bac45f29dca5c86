/*
 * Defines an event carrying a unit handle and an item handle stored as CanceledSwapItem. Create
 * asserts that both handles are valid, then writes both onto an instance fetched from
 * Event.GetFromPool.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventCancelSwap : Event<EventCancelSwap>
    {
        /// <summary>
        /// Both handles start as InvalidEntity and have private setters, so only Create gives them
        /// real values.
        /// </summary>
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public EntityHandle CanceledSwapItem { get; private set; } = EntityHandle.InvalidEntity;

        public static EventCancelSwap Create(EntityHandle unitEntHandle, EntityHandle setCanceledSwapItem)
        {
            Log.Assert(LogGroups.Gameplay, unitEntHandle.IsValid, "Expected valid Unit Handle when canceling swap", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventCancelSwap.cs", 14);
            Log.Assert(LogGroups.Gameplay, setCanceledSwapItem.IsValid, "Expected valid Item Handle when canceling swap", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventCancelSwap.cs", 15);

            // The instance is fetched after both asserts, and Create overwrites both properties,
            // so none of the fetched instance's previous values survive.
            EventCancelSwap evt = Event.GetFromPool<EventCancelSwap>();
            evt.UnitEntityHandle = unitEntHandle;
            evt.CanceledSwapItem = setCanceledSwapItem;
            return evt;
        }
    }
}
