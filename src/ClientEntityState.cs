/*
 * Keeps the client's list of active entities as two parallel lists, with a handle and its
 * EntityType at the same index. Lookups find the index with a linear search of the handles list.
 * Adding, removing and clearing always change both lists together, which keeps them aligned.
 * HandleInitialWorldSync rebuilds both lists from the world state's entity database.
 */
using System.Collections.Generic;
using LansaLix.Ares;

namespace LansaLix
{
    public sealed class ClientEntityState : ClientEntityState.IReadOnly
    {
        public interface IReadOnly
        {
            bool HasEntity(EntityHandle entityHandle, bool expectToFind = false);
            bool TryGetEntityType(EntityHandle entityHandle, out EntityType value, bool expectToFind = true);
            IReadOnlyList<EntityHandle> ActiveEntityHandlesRo { get; }
            IReadOnlyList<EntityType> ActiveEntityTypesRo { get; }
        }

        /// <summary>
        /// By default a missing handle does not assert here, unlike TryGetEntityType, whose default
        /// is to expect the entity.
        /// </summary>
        public bool HasEntity(EntityHandle entityHandle, bool expectToFind = false)
        {
            return TryGetActiveEntityIndex(entityHandle, out _, expectToFind);
        }
        
        public IReadOnlyList<EntityHandle> ActiveEntityHandlesRo => activeEntityHandles;

        public bool TryGetEntityType(EntityHandle entityHandle, out EntityType value, bool expectToFind = true)
        {
            bool didSucceed = false;
            // On failure the caller gets EntityType.None and false.
            value = EntityType.None;
            if (TryGetActiveEntityIndex(entityHandle, out int index, expectToFind))
            {
                value = activeEntityTypes[index];
                didSucceed = true;
            }

            return didSucceed;
        }

        public IReadOnlyList<EntityType> ActiveEntityTypesRo => activeEntityTypes;

        /// <summary>
        /// If the handle already exists, an error is logged unless ignoreDuplicate is set. The
        /// stored type is never overwritten, even when the new type differs.
        /// </summary>
        public void AddEntity(EntityHandle setEntityHandle, EntityType setEntityType, bool ignoreDuplicate = false)
        {
            if (TryGetActiveEntityIndex(setEntityHandle, out int index, expectToFind: false))
            {
                if (!ignoreDuplicate)
                {
                    if (activeEntityTypes[index] == setEntityType)
                    {
                        Log.Error(LogGroups.Gameplay, $"Trying to add entity to client that already existed: {setEntityHandle}, with same entity type: {setEntityType}.");
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, $"Trying to add entity to client that already existed, but the type doesn't match: {setEntityHandle} - existing entity type: {activeEntityTypes[index]} - new entity type: {setEntityType}.");
                    }
                    return;
                }
            }
            else
            {
                AddNewEntity(setEntityHandle, setEntityType);
            }
        }

        public void RemoveEntity(EntityHandle entityHandle, EntityType entityType)
        {
            // Removing an unknown handle does nothing. A known handle is removed even when its
            // type does not match, after logging the mismatch.
            if (TryGetActiveEntityIndex(entityHandle, out int index, expectToFind: false))
            {
                if (activeEntityTypes[index] != entityType)
                {
                    Log.Error(LogGroups.Gameplay, 
                        $"Trying to remove entity from client: {entityHandle}, but the expected entity type didn't match - expected entity type: {entityType} - actual entity type: {activeEntityTypes[index]}. Removing the entity anyway");
                }
                RemoveEntityAtIndex(index);
            }
        }
        
        public void Clear()
        {
            activeEntityHandles.Clear();
            activeEntityTypes.Clear();
        }
        
        private void AddNewEntity(EntityHandle setEntityHandle, EntityType setEntityType)
        {
            activeEntityHandles.Add(setEntityHandle);
            activeEntityTypes.Add(setEntityType);
        }

        /// <summary>
        /// Removes the same index from both lists, so every later entry shifts down one place in
        /// each and the pairs stay matched.
        /// </summary>
        private void RemoveEntityAtIndex(int index)
        {
            activeEntityHandles.RemoveAt(index);
            activeEntityTypes.RemoveAt(index);
        }

        public void HandleInitialWorldSync(WorldState.IReadonly worldStateRo)
        {
            var entityDb = worldStateRo.GetEntityDBRo();
            
            // Clears first, so the lists end up holding only what the entity database reports, in
            // its enumeration order.
            Clear();
            foreach (EntityHandle entityHandle in entityDb.GetActiveEntities())
            {
                activeEntityHandles.Add(entityHandle);

                var entityType = entityDb.GetEntityType(entityHandle, true);
                activeEntityTypes.Add(entityType);
            }
        }

        private bool TryGetActiveEntityIndex(EntityHandle entityHandle, out int index, bool expectToFind = true)
        {
            // IndexOf is a linear search. It returns -1 when the handle is absent and the first
            // match when it occurs more than once.
            index = activeEntityHandles.IndexOf(entityHandle);
            var result = index != -1;
            if (!result && expectToFind) 
            {
                Log.Assert(LogGroups.Gameplay, false, $"Expected to find entity in client state with handle: {entityHandle}");
            }
            
            return result;
        }

        /// <summary>
        /// Both lists must always have the same length. Each handle's type sits at the same index
        /// in activeEntityTypes.
        /// </summary>
        private readonly List<EntityHandle> activeEntityHandles = new List<EntityHandle>();
        private readonly List<EntityType> activeEntityTypes = new List<EntityType>();
    }
}
