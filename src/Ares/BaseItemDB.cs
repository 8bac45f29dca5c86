/*
 * Keeps one state object per registered entity, held both in a list and in a cache keyed by entity
 * handle, for item databases that plug into the world state. BaseItemState<T> carries the entity
 * handle and item data id that every item kind shares. Its CopyTo and GetVerifyHash handle those
 * two fields first, then pass on to virtual hooks that subclasses override for their own fields.
 * BaseItemDB<T> creates states in RegisterEntity and removes them in UnregisterEntity. Lookups go
 * through FindItem, which reads only the cache. The list is what gets copied and hashed, and the
 * cache is filled from it by InitCache.
 */
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public abstract class BaseItemState<T> : IVerifyHash, ICopyTo<T>, BaseItemState<T>.IReadonly where T : BaseItemState<T>, new()
    {
        // =========== States
        protected EntityHandle entityHandle = EntityHandle.InvalidEntity;
        protected string itemDataId = "";

        #region Copying
        /// <summary>
        /// The base fields are written before CopyToInternal runs, so an override only has to copy
        /// its subclass fields. The caller gets the override's return value.
        /// </summary>
        public T CopyTo(T copyTo)
        {
            copyTo.entityHandle = entityHandle;
            copyTo.itemDataId = itemDataId;

            return CopyToInternal(copyTo);
        }

        public virtual T CopyToInternal(T copyTo)
        {
            return copyTo;
        }

        /// <summary>
        /// Fields are hashed in a fixed order: entity handle, data id, then subclass fields. The
        /// hash object returned by GetVerifyHashInternal is the one whose value is read, so the
        /// subclass's advances count.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(entityHandle);
            hash.Advance(itemDataId);

            hash = GetVerifyHashInternal(hash);
            return hash.hash;
        }

        public virtual VerifyHash GetVerifyHashInternal(VerifyHash hash)
        {
            return hash;
        }
        #endregion

        #region Lifecycle

        /// <summary>
        /// Only subclasses can set the data id. RegisterEntity never sets it, so a freshly
        /// registered state keeps the empty default.
        /// </summary>
        protected void SetupBase(string itemDataId)
        {
            this.itemDataId = itemDataId;
        }

        public void SetEntityHandle(EntityHandle setEntityHandle)
        {
            entityHandle = setEntityHandle;
        }

        #endregion


        #region Getters
        public EntityHandle GetEntityHandle()
        {
            return entityHandle;
        }

        public string GetItemDataId()
        {
            return itemDataId;
        }

        #endregion

        public interface IReadonly
        {
            EntityHandle GetEntityHandle();
            string GetItemDataId();
        }
    }

    public abstract class BaseItemDB<T> : IWorldStateSystem, IWorldStateSystemReadonly, IWorldStateSystem.IHasItemData, IWorldStateSystem.IHasItemDataReadonly, IVerifyHash, BaseItemDB<T>.IReadonly where T : BaseItemState<T>, new()
    {
        /// <summary>
        /// The list is the data that CopyTo copies and GetVerifyHash hashes. The cache is only an
        /// index over it.
        /// </summary>
        protected List<T> itemStates = new List<T>();

        /// <summary>
        /// The cache is excluded from world-state copying. The constructor hands it InitCache,
        /// which builds its entries from itemStates.
        /// </summary>
        [WsNotCopied]
        protected EntityHandleCache<T> itemStatesCache;

        public abstract System.Type GetItemDataType();

        public BaseItemDB()
        {
            itemStatesCache = new EntityHandleCache<T>(InitCache);
        }

        #region Copying
        /// <summary>
        /// Only the list is copied. The destination's cache is cleared first so it cannot keep
        /// handles mapped to the state objects it held before.
        /// </summary>
        public BaseItemDB<T> CopyTo(BaseItemDB<T> copyTo)
        {
            copyTo.itemStatesCache.Clear();
            itemStates.CopyTo(copyTo.itemStates);

            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceList(itemStates);

            return hash.hash;
        }
        #endregion

        #region Caching
        private void InitCache()
        {
            foreach (T itemState in itemStates)
            {
                itemStatesCache.Add(itemState.GetEntityHandle(), itemState);
            }
        }

        #endregion


        #region Entity Management
        /// <summary>
        /// Asserts that the handle is not already registered. The new state is added to both the
        /// list and the cache, so FindItem sees it at once.
        /// </summary>
        public void RegisterEntity(EntityHandle entHandle)
        {
            Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle));

            var newItemState = new T();
            newItemState.SetEntityHandle(entHandle);
            itemStates.Add(newItemState);
            itemStatesCache.Add(newItemState.GetEntityHandle(), newItemState);
        }

        /// <summary>
        /// A handle that is not registered is ignored without an assertion, because the lookup
        /// passes expectToFind false.
        /// </summary>
        public void UnregisterEntity(EntityHandle entHandle)
        {
            var itemState = FindItem(entHandle, false);
            if (itemState != null)
            {
                itemStates.Remove(itemState);
                itemStatesCache.Remove(itemState.GetEntityHandle());
            }
        }
        #endregion

        #region Readonly
        public bool GetHasEntity(EntityHandle entHandle)
        {
            return FindItem(entHandle, false) != null;
        }

        /// <summary>
        /// Reads only the cache. On a miss it asserts, with the handle text, unless expectToFind is
        /// false, and it returns null in both cases.
        /// </summary>
        protected T FindItem(EntityHandle entHandle, bool expectToFind = true)
        {
            if (itemStatesCache.Get(entHandle) is T result)
            {
                return result;
            }

            Log.Assert(LogGroups.Engine, !expectToFind, entHandle.ToString());
            return null;
        }

        /// <summary>
        /// An unknown handle gives string.Empty, after FindItem's assertion when expectToFind is
        /// true.
        /// </summary>
        public string GetItemDataId(EntityHandle entHandle, bool expectToFind = true)
        {
            var itemState = FindItem(entHandle, expectToFind);
            if (itemState == null)
            {
                return string.Empty;
            }

            return itemState.GetItemDataId();
        }

        #endregion


        public interface IReadonly
        {
            bool GetHasEntity(EntityHandle entId);
            string GetItemDataId(EntityHandle entHandle, bool expectToFind = true);
        }
    }
}
