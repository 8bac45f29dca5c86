using FlatBuffers;
using System;

namespace LansaLix.Ares.WorldGen
{
    [Serializable]
    public class ChunkStitch
    {
        /// <summary>
        /// Explicit int backing; reordering members changes the meaning of serialized values.
        /// </summary>
        public enum ChunkStitchDirection : int
        {
            South, North, West, East
        }

        /// <summary>
        /// None is the zero value, so stitches that were never assigned a group fall in None.
        /// </summary>
        public enum ChunkStitchGroup : int
        {
            None, A, B, C, D, E, F, G
        }
        
        public FixVec2Wrapper position;
        public ChunkStitchDirection direction;
        public ChunkStitchGroup group;
        
        // some stitches are mandatory, where the stage would not work without at least one of them
        public bool mandatory;
        public bool bonusOnly;
    }
}
