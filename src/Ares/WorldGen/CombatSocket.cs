/*
 * Serializable combat socket with a name, connection descriptor and tag strings, a position, a
 * rotation and a world transform. Besides the empty constructor, two constructors build a socket
 * from values or from another socket, and each gives the new socket its own copies of both string
 * arrays.
 */
using System;
using FlatBuffers;
using FixedPointy;

namespace LansaLix.Ares.WorldGen
{
    [Serializable]
    public sealed class CombatSocket
    {
        public string name;
        public string[] connectionDescriptors;
        public string[] tags;

        public FixVec2Wrapper position;
        public FixWrapper rotation;

        public FixTrans2 worldTransform;

        public CombatSocket() { }

        public CombatSocket(string setName, string[] setConnectionDescriptors, string[] setTags, FixVec2Wrapper setPosition, FixWrapper setRotation)
        {
            this.name = setName;

            // New arrays are allocated so later edits to the caller's arrays don't reach this
            // socket; the strings themselves are shared. A null array throws here.
            this.connectionDescriptors = new string[setConnectionDescriptors.Length];
            Array.Copy(setConnectionDescriptors, this.connectionDescriptors, setConnectionDescriptors.Length);

            this.tags = new string[setTags.Length];
            Array.Copy(setTags, this.tags, setTags.Length);

            position = setPosition;
            rotation = setRotation;
        }

        /// <summary>
        /// Copies name, both arrays, position and rotation; worldTransform is not set here and
        /// keeps its default.
        /// </summary>
        public CombatSocket(CombatSocket toCopy)
        {
            this.name = toCopy.name;

            this.connectionDescriptors = new string[toCopy.connectionDescriptors.Length];
            Array.Copy(toCopy.connectionDescriptors, this.connectionDescriptors, connectionDescriptors.Length);

            this.tags = new string[toCopy.tags.Length];
            Array.Copy(toCopy.tags, this.tags, tags.Length);

            position = toCopy.position;
            rotation = toCopy.rotation;
        }

        public override string ToString()
        {
            return "CombatSocket:" + this.name;
        }
    }
}
