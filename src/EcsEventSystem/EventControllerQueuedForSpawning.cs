/*
 * Signals that an entity's controller is queued for spawning, with its handle and EntityType.
 * Create asserts a valid handle and a type other than None.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventControllerQueuedForSpawning : Event<EventControllerQueuedForSpawning>
    {
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        /// <summary>
        /// Unlike the handle, it has no initializer, so it stays at the enum default until Create
        /// writes it.
        /// </summary>
        public EntityType EntityType { get; private set; }

        public static EventControllerQueuedForSpawning Create(EntityHandle entHandle, EntityType entType)
        {
            Log.Assert(LogGroups.Gameplay, entHandle.IsValid, "Expected EntityHandle to be valid");
            // None is rejected so listeners always receive a concrete entity type.
            Log.Assert(LogGroups.Gameplay, entType != EntityType.None, "Expected EntityType to be valid");
            var result = GetFromPool<EventControllerQueuedForSpawning>();
            result.EntityHandle = entHandle;
            result.EntityType = entType;
            return result;
        }
        
        public override int GetGenericPoolMaxExpectedSize()
        {
            return 100;
        }

        public override string ToString()
        {
            // The text omits EntityType, e.g. EventControllerQueuedForSpawning-<handle>.
            return $"{nameof(EventControllerQueuedForSpawning)}-{EntityHandle}";
        }
    }
}
