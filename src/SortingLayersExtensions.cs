/*
 * Converts the SortingLayers enum, whose values are sorting layer IDs, into Unity's layer name,
 * ordering value and zero-based position.
 */
using UnityEngine;

namespace LansaLix
{
    public static class SortingLayersExtensions
    {
        public static int LayerID(this SortingLayers sortingLayer)
        {
            return (int)sortingLayer;
        }

        public static string LayerName(this SortingLayers sortingLayer)
        {
            return SortingLayer.IDToName(sortingLayer.LayerID());
        }

        public static int LayerValue(this SortingLayers sortingLayer)
        {
            return SortingLayer.GetLayerValueFromID(sortingLayer.LayerID());
        }

        public static int LayerIndex(this SortingLayers sortingLayer)
        {
            // Layer values can be negative, so subtracting the first layer's value makes the index
            // zero-based. Example: values -2, -1, 0 give the third layer index 2.
            return sortingLayer.LayerValue() - SortingLayer.layers[0].value;
        }
    }
}
