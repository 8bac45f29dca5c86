/*
 * Records a collision between two entities, stored as handles A and B and read back through
 * getters. Create asserts both handles are valid.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public sealed class EventCollision : Event<EventCollision>
    {
        /// <summary>
        /// A and B keep the order the caller passed, and nothing here sorts them. A listener
        /// looking for one entity must check both getters.
        /// </summary>
        private EntityHandle _entHandleA = EntityHandle.InvalidEntity;
        private EntityHandle _entHandleB = EntityHandle.InvalidEntity;
        
        public EntityHandle GetEntHandleA()
        {
            return _entHandleA;
        }

        public EntityHandle GetEntHandleB()
        {
            return _entHandleB;
        }
        
        public static EventCollision Create(EntityHandle entHandleA, EntityHandle entHandleB)
        {
            Log.Assert(LogGroups.Gameplay, entHandleA.IsValid, "Expected entHandleA to be valid");
            Log.Assert(LogGroups.Gameplay, entHandleB.IsValid, "Expected entHandleB to be valid");

            var result = GetFromPool<EventCollision>();
            result._entHandleA = entHandleA;
            result._entHandleB = entHandleB;
            return result;
        }
        
        public override string ToString()
        {
            // Example: EventCollision-<A>-<B>, in the order of Create's arguments.
            return $"{nameof(EventCollision)}-{_entHandleA}-{_entHandleB}";
        }
    }
}
