/*
 * Serializable position, rotation and world transform for a plug.
 */
using System;
using FlatBuffers;
using FixedPointy;

namespace LansaLix.Ares.WorldGen
{
    [Serializable]
    public class Plug
    {
        public FixVec2Wrapper position;
        public FixWrapper rotation;

        public FixTrans2 worldTransform;
    }
}
