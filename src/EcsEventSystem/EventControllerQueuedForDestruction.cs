/*
 * Signals that an entity's controller is queued for destruction and carries only its handle.
 * Create asserts the handle is valid, CreateCopy rebuilds through Create, and the pool size figure
 * is 90.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventControllerQueuedForDestruction : Event<EventControllerQueuedForDestruction>
    {
        /// <summary>
        /// The property shares its name with the EntityHandle type. C# still resolves
        /// EntityHandle.InvalidEntity here to the type's static member.
        /// </summary>
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;

        public static EventControllerQueuedForDestruction Create(EntityHandle entHandle)
        {
            Log.Assert(LogGroups.Gameplay, entHandle.IsValid, "Expected EntityHandle to be valid");
            var result = GetFromPool<EventControllerQueuedForDestruction>();
            result.EntityHandle = entHandle;
            return result;
        }

        public override Event CreateCopy()
        {
            return Create(EntityHandle);
        }

        public override int GetGenericPoolMaxExpectedSize()
        {
            return 90; // This gets instantiated a lot when loading
        }
        
        public override string ToString()
        {
            return $"{nameof(EventControllerQueuedForDestruction)}-{EntityHandle}";
        }
    }
}
