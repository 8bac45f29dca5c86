/*
 * Announces that an entity's controller finished initializing, with the entity handle and its
 * EntityType read through getters. Create asserts a valid handle and a type other than None.
 * CreateCopy repeats those checks through Create, and the pool size figure is 256.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventControllerFullyInitialized : Event<EventControllerFullyInitialized>
    {
        private EntityHandle entHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// It has no initializer, so before Create it holds the enum's default value.
        /// </summary>
        private EntityType entType;
        
        public EntityHandle GetEntityHandle()
        {
            return entHandle;
        }

        public EntityType GetEntityType()
        {
            return entType;
        }

        public static EventControllerFullyInitialized Create(EntityHandle entHandle, EntityType entType)
        {
            Log.Assert(LogGroups.Gameplay, entHandle.IsValid, "Expected entHandle to be valid");
            // EntityType.None is rejected, so listeners can switch on the type without a
            // default case for it.
            Log.Assert(LogGroups.Gameplay, entType != EntityType.None, "Expected entType to be valid");

            var result = GetFromPool<EventControllerFullyInitialized>();
            result.entHandle = entHandle;
            result.entType = entType;
            return result;
        }

        public override int GetGenericPoolMaxExpectedSize()
        {
            return 256; // This gets instantiated a lot when loading
        }

        public override Event CreateCopy()
        {
            return Create(entHandle, entType);
        }

        public override string ToString()
        {
            // Example: EventControllerFullyInitialized-<handle>-Type:<entType>, where the type
            // prints as its enum member name.
            return $"{nameof(EventControllerFullyInitialized)}-{entHandle}-Type:{entType}";
        }
    }
}
