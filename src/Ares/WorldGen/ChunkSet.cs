/*
 * Asset grouping chunks in a list; Chunks returns the serialized list itself, not a copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    [CreateAssetMenu(menuName = "Artemis/WorldEd/Chunk Set")]
    public class ChunkSet : BaseData
    {
        [SerializeField]
        private List<Chunk> _chunks;
        public List<Chunk> Chunks => _chunks;
    }
}
