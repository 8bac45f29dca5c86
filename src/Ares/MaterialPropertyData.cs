/*
 * Serializable material property: a name, a Float or Color type tag and both value fields; the
 * color field allows alpha and HDR.
 */
using System;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
    [Serializable]
    public struct MaterialPropertyItem
    {
        public string name;
        public MaterialPropertyType type;
        [ColorUsage(true, true)] public Color colorValue;
        public float floatValue;
    }
    
    public enum MaterialPropertyType
    {
        NONE = 0,
        Float,
        Color
    }
}
