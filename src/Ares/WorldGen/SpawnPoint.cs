/*
 * Value type holding a spawn position and rotation. Its copy constructor copies both fields, as
 * plain assignment would.
 */
using System;
using FlatBuffers;
using FixedPointy;

namespace LansaLix.Ares.WorldGen
{
    [Serializable]
    public struct SpawnPoint
    {
        public FixVec2Wrapper position;
        public FixWrapper rotation;

        public SpawnPoint(SpawnPoint toCopy)
        {
            position = toCopy.position;
            rotation = toCopy.rotation;
        }
    }
}
