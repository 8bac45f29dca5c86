/*
 * Serializable holder for a chunk's UnitSet, read through ChunkUnitSet and copied with the second
 * constructor.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.WorldGen
{
    [Serializable]
    public class ChunkEncounterData
    {
        [SerializeField]
        private UnitSet chunkUnitSet;

        public UnitSet ChunkUnitSet
        {
            get { return chunkUnitSet; }
        }

        public ChunkEncounterData()
        {
        }

        /// <summary>
        /// Shares the same UnitSet reference rather than cloning it; a null copyFrom throws.
        /// </summary>
        public ChunkEncounterData(ChunkEncounterData copyFrom)
        {
            this.chunkUnitSet = copyFrom.chunkUnitSet;
        }
    }
}
