/*
 * Serializable socket with a name, connection descriptor strings, a position, a rotation, flags
 * for allowing no valid content or requiring unique content in the chunk, and a world transform.
 * Name and descriptors default to empty rather than null. The two constructors build a socket from
 * values or copy one, and each allocates its own descriptor array.
 */
using FlatBuffers;
using FixedPointy;
using System;

namespace LansaLix.Ares.WorldGen
{
    [Serializable]
    public class Socket
    {
        public string name = string.Empty;
        public string[] connectionDescriptors = new string[0];

        public FixVec2Wrapper position;
        public FixWrapper rotation;

        public bool allowNoValidContent;
        public bool requireUniqueContentInChunk;

        public FixTrans2 worldTransform;

        public Socket() { }

        public Socket(string setName, string[] setConnectionDescriptors, FixVec2Wrapper setPosition, FixWrapper setRotation, bool setAllowNoValidContent, bool setRequireUniqueContentInChunk)
        {
            name = setName;

            // A fresh array keeps the socket independent of later changes to the caller's array;
            // passing null throws.
            connectionDescriptors = new string[setConnectionDescriptors.Length];
            Array.Copy(setConnectionDescriptors, this.connectionDescriptors, setConnectionDescriptors.Length);

            position = setPosition;
            rotation = setRotation;

            this.allowNoValidContent = setAllowNoValidContent;
            this.requireUniqueContentInChunk = setRequireUniqueContentInChunk;
        }

        /// <summary>
        /// Copies every field except worldTransform, which stays at its default.
        /// </summary>
        public Socket(Socket toCopy)
        {
            this.name = toCopy.name;

            this.connectionDescriptors = new string[toCopy.connectionDescriptors.Length];
            Array.Copy(toCopy.connectionDescriptors, this.connectionDescriptors, connectionDescriptors.Length);

            position = toCopy.position;
            rotation = toCopy.rotation;

            this.allowNoValidContent = toCopy.allowNoValidContent;
            this.requireUniqueContentInChunk = toCopy.requireUniqueContentInChunk;
        }
    }
}
