using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LansaLix
{
    public static class GameObjectUtil
    {
        /// <summary>
        /// The names from the scene root down to the object, joined with '/', for logs.
        /// </summary>
        public static string GetPath(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return "null";
            }

            var path = new StringBuilder(gameObject.name);
            for (var parent = gameObject.transform.parent; parent != null; parent = parent.parent)
            {
                path.Insert(0, parent.name + "/");
            }

            return path.ToString();
        }

        public static void SetScale(Transform transform, float x, float y, float z)
        {
            transform.localScale = new Vector3(x, y, z);
        }

        /// <summary>
        /// Sets the layer of the object and of everything under it.
        /// </summary>
        public static void SetLayer(GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                SetLayer(child.gameObject, layer);
            }
        }

        /// <summary>
        /// Reparents without letting the new parent's scale change the child's local scale.
        /// </summary>
        public static void SetParentKeepLocalScale(Transform child, Transform parent, bool worldPositionStays)
        {
            var localScale = child.localScale;
            child.SetParent(parent, worldPositionStays);
            child.localScale = localScale;
        }

        /// <summary>
        /// Shows one view per value under parent: the children that have a TView are reused in
        /// order, the first one is cloned when more are needed, and views left over are cleared
        /// (hidden). Returns the views that show the values, in order.
        /// </summary>
        public static List<TView> PopulateViewList<TData, TView>(Transform parent, IEnumerable<TData> values)
            where TView : Component, IDataView<TData>
        {
            var views = new List<TView>(parent.GetComponentsInChildren<TView>(true));
            var result = new List<TView>(views.Count);
            var index = 0;
            foreach (var value in values)
            {
                TView view;
                if (index < views.Count)
                {
                    view = views[index];
                }
                else
                {
                    view = Object.Instantiate(views[0], parent);
                    views.Add(view);
                }

                view.Set(value, index);
                result.Add(view);
                ++index;
            }

            for (; index < views.Count; ++index)
            {
                views[index].Clear();
            }

            return result;
        }
    }
}
