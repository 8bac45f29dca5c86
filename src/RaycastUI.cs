/*
 * Raycasts a screen point through the current EventSystem and keeps only hits whose object has a
 * RectTransform, which leaves UI elements. A single PointerEventData is shared across calls and is
 * only created or reset when EventSystem.current changes. The two query helpers rent a pooled
 * list, fill it with Raycast and read it before the using block returns the list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using RectTransform = UnityEngine.RectTransform;

namespace LansaLix
{
    public static class RaycastUI
    {
        private static PointerEventData pointerEventDataCache;
        private static EventSystem eventSystemPointerEventDataCache;

        public static void Raycast(Vector2 screenPosition, List<RaycastResult> results)
        {
            // Clearing first means the list comes back empty when there is no EventSystem.
            results.Clear();

            var currentEventSystem = EventSystem.current;
            if (currentEventSystem == null)
            {
                return;
            }

            if (currentEventSystem != eventSystemPointerEventDataCache)
            {
                eventSystemPointerEventDataCache = currentEventSystem;

                if (pointerEventDataCache == null)
                {
                    pointerEventDataCache = new PointerEventData(currentEventSystem);
                }
                else
                {
                    pointerEventDataCache.Reset();
                }
            }

            pointerEventDataCache.position = screenPosition;
            currentEventSystem.RaycastAll(pointerEventDataCache, results);

            if (results.Count > 0)
            {
                // Walking backwards lets RemoveAt drop entries without shifting ones not yet
                // visited.
                for (var i = results.Count - 1; i >= 0; i--)
                {
                    if (!(results[i].gameObject.transform is RectTransform))
                    {
                        results.RemoveAt(i);
                    }
                }
            }
        }

        public static T GetGameUIAtScreenPos<T>(Vector2 screenPosition, bool inParents = false, bool ignoreBlockers = false)
            where T : class
        {
            using (GenericPools.GetList(out List<RaycastResult> results))
            {
                Raycast(screenPosition, results);

                // Without ignoreBlockers, count is at most 1, so only the topmost hit is checked
                // and any UI above the target hides it. With ignoreBlockers, every hit is scanned
                // in order until one has a T, searched on the object itself or, when inParents is
                // set, on the object and its parents.
                for (int count = ignoreBlockers ? results.Count : Math.Min(1, results.Count), i = 0; i < count; i++)
                {
                    var currentResult = results[i];

                    T toReturn = null;

                    if (inParents)
                    {
                        toReturn = currentResult.gameObject.GetComponentInParent<T>();
                    }
                    else
                    {
                        toReturn = currentResult.gameObject.GetComponent<T>();
                    }

                    if (toReturn != null)
                    {
                        return toReturn;
                    }
                }
            }

            return null;
        }

        public static bool IsPointOverUI(Vector2 screenPosition)
        {
            using (GenericPools.GetList(out List<RaycastResult> results))
            {
                Raycast(screenPosition, results);

                // Any remaining RectTransform hit counts, whether or not it has an interactive
                // component.
                return results.Count > 0;
            }
        }
    }
}
