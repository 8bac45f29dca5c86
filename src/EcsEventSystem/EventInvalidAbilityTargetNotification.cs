/*
 * Pooled event pairing a unit handle with a display message. Create asserts the handle is valid
 * and then overwrites both properties.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventInvalidAbilityTargetNotification : Event<EventInvalidAbilityTargetNotification>
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string LocalizedDisplayMessage { get; private set; } = string.Empty;

        public static EventInvalidAbilityTargetNotification Create(EntityHandle setEntityHandle, string setDisplayMessage)
        {
            // Only the handle is checked, so a null or empty message passes through.
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid);
            var evt = Event.GetFromPool<EventInvalidAbilityTargetNotification>();
            evt.UnitEntityHandle = setEntityHandle;
            evt.LocalizedDisplayMessage = setDisplayMessage;
            return evt;
        }
    }
}
