/*
 * Editor asset listing prefabs, each with a random rotation mode and a minimum and maximum scale.
 * ContainsPrefab reports whether a prefab already has an entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldEditor
{
    [CreateAssetMenu(fileName = "PrefabPalette", menuName = "Prefab Palette")]
    public class PrefabPalette: ScriptableObject
    {
        public List<PrefabPaletteEntryData> entries;

        /// <summary>
        /// A linear scan that stops at the first match. It uses UnityEngine.Object equality, so a
        /// null argument matches an entry whose prefab is unassigned, and a null entries list
        /// throws.
        /// </summary>
        public bool ContainsPrefab(GameObject prefab)
        {
            foreach(PrefabPaletteEntryData entry in entries)
            {
                if (entry.prefab == prefab)
                    return true;
            }
            return false;
        }

        [System.Serializable]
        public class PrefabPaletteEntryData
        {
            public GameObject prefab;
            public RandomRotationType randomRotationType;
            public float minScale = 1f;
            public float maxScale = 1f;
        }

        public enum RandomRotationType
        {
            FreeRotation,
            LockTo90DegreeIncrements,
            NeverRandomize
        }
    }
}
