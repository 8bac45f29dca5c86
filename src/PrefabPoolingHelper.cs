/*
 * Two list-backed helpers that instantiate copies of a prefab under a given parent and keep every
 * copy. The second helper holds separate category and item prefabs so that lists can show category
 * labels above their items. Instances are only ever added: nothing here removes, reuses, disables
 * or destroys them.
 */
namespace LansaLix
{
    using System.Collections.Generic;
    using UnityEngine;

    public sealed class PrefabPoolingHelper<T> where T : MonoBehaviour
    {
        private readonly T prefab;
        /// <summary>
        /// Instances are kept in creation order, so an index matches the order of InstantiateNew
        /// calls.
        /// </summary>
        private readonly List<T> instances = new List<T>();
        
        public PrefabPoolingHelper(T setPrefab)
        {
            this.prefab = setPrefab;
        }

        public int GetNumInstances()
        {
            return this.instances.Count;
        }
        
        /// <summary>
        /// Hands out the live list as read-only, so later instantiations appear in it.
        /// </summary>
        public IReadOnlyList<T> GetInstances()
        {
            return this.instances;
        }
        
        public T InstantiateNew(Transform parentTransform)
        {
            T instance = UnityEngine.Object.Instantiate(this.prefab, parentTransform);
            this.instances.Add(instance);
            return instance;
        }
        
        /// <summary>
        /// An out-of-range index, including a negative one, returns null instead of throwing. For
        /// example, index 3 with 3 instances gives null.
        /// </summary>
        public T GetAtIndex(int index)
        {
            if (index >= 0 && index < this.instances.Count)
            {
                return this.instances[index];
            }

            return null;
        }
    }
    
    /// <summary>
    /// This helper class is used to pool the prefabs types we are trying to create and includes a parent pool on a
    /// prefab for creating parent category labels above lists of items.
    /// </summary>
    public sealed class PrefabPoolingHelper<TCategory, TItem> where TCategory : MonoBehaviour where TItem : MonoBehaviour
    {
        private readonly TCategory categoryPrefab;
        private readonly TItem itemPrefab;
        
        private readonly List<TCategory> categoryInstances = new List<TCategory>();
        private readonly List<TItem> itemInstances = new List<TItem>();

        public PrefabPoolingHelper(TCategory setCategoryPrefab, TItem setItemPrefab)
        {
            this.categoryPrefab = setCategoryPrefab;
            this.itemPrefab = setItemPrefab;
        }

        public int GetNumCategoryInstances()
        {
            return this.categoryInstances.Count;
        }
        
        public IReadOnlyList<TCategory> GetCategoryInstancesRo()
        {
            return this.categoryInstances;
        }

        public int GeTNumItemInstances()
        {
            return this.itemInstances.Count;
        }
        
        /// <summary>
        /// Unlike the Ro getter, this returns the mutable list itself, so callers can reorder or
        /// remove items in it directly.
        /// </summary>
        public List<TItem> GetItemInstances()
        {
            return this.itemInstances;
        }
        
        public IReadOnlyList<TItem> GetItemInstancesRo()
        {
            return this.itemInstances;
        }
        
        public TCategory InstantiateNewCategory(Transform parentTransform)
        {
            TCategory instance = UnityEngine.Object.Instantiate(this.categoryPrefab, parentTransform);
            this.categoryInstances.Add(instance);
            return instance;
        }

        /// <summary>
        /// Items and categories go into independent lists, so an item's index says nothing about
        /// which category it sits under.
        /// </summary>
        public TItem InstantiateNewItem(Transform parentTransform)
        {
            TItem instance = UnityEngine.Object.Instantiate(this.itemPrefab, parentTransform);
            this.itemInstances.Add(instance);
            return instance;
        }
    }
}
