/*
 * Defines an event that pairs a unit handle with a display message string. Create asserts only
 * that the handle is valid. The message is stored as given, so Create does not check whether it is
 * null or empty.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventFireUnusableCombatOnlyConsumableNotification : Event<EventFireUnusableCombatOnlyConsumableNotification>
    {
        /// <summary>
        /// Both properties start as an invalid handle and an empty string; their setters are
        /// private, so only Create replaces these defaults.
        /// </summary>
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string LocalizedDisplayMessage { get; private set; } = string.Empty;

        public static EventFireUnusableCombatOnlyConsumableNotification Create(EntityHandle setEntityHandle, string setDisplayMessage)
        {
            Log.Assert(LogGroups.Gameplay, setEntityHandle.IsValid, "", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\UI\\EventFireUnusableCombatOnlyConsumableNotification.cs", 14);
            
            EventFireUnusableCombatOnlyConsumableNotification evt = Event.GetFromPool<EventFireUnusableCombatOnlyConsumableNotification>();
            evt.UnitEntityHandle = setEntityHandle;
            evt.LocalizedDisplayMessage = setDisplayMessage;
            return evt;
        }
    }
}
