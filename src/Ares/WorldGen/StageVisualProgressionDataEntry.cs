/*
 * One visual tier and its visual-tag descriptor strings. VisualTags exposes the same list
 * read-only, and StageVisualProgressionData matches entries by VisualTier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    [Serializable]
    public class StageVisualProgressionDataEntry
    {
        [SerializeField] private int visualTier;

        public int VisualTier => visualTier;
        public IReadOnlyList<string> VisualTags => visualTags;
        
        [ConnectionDescriptorList(ConnectionDescriptorType.VisualTag)]
        [SerializeField]
        private List<string> visualTags = new List<string>();
    }
}
