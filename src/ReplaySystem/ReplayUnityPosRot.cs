/*
 * Holds a transform's position and rotation as a replay entry. It is captured from a Transform or
 * from raw values and applied back with one SetPositionAndRotation call. It is stored as seven
 * floats, which ReadFromReplay reads in the same order WriteToReplay writes them.
 */
using System.IO;
using UnityEngine;

namespace LansaLix.ReplaySystem
{
    /// <summary>
    /// Position and rotation of a transform, as recorded in a replay.
    /// </summary>
    public sealed class ReplayUnityPosRot : IReplayEntry
    {
        public Vector3 position;
        public Quaternion rotation;

        public ReplayUnityPosRot(Transform transform)
            : this(transform.position, transform.rotation)
        {
        }

        public ReplayUnityPosRot(Vector3 setPosition, Quaternion setRotation)
        {
            position = setPosition;
            rotation = setRotation;
        }

        public void ToTransform(Transform transform)
        {
            transform.SetPositionAndRotation(position, rotation);
        }

        /// <summary>
        /// Three position floats, then four rotation floats (x, y, z, w).
        /// </summary>
        public void WriteToReplay(BinaryWriter writer)
        {
            writer.Write(position.x);
            writer.Write(position.y);
            writer.Write(position.z);
            writer.Write(rotation.x);
            writer.Write(rotation.y);
            writer.Write(rotation.z);
            writer.Write(rotation.w);
        }

        public void ReadFromReplay(BinaryReader reader)
        {
            // The read order must match WriteToReplay exactly: position x, y, z, then rotation x,
            // y, z, w. C# evaluates constructor arguments left to right, so each ReadSingle fills
            // its own component.
            position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            rotation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        public override bool Equals(object obj)
        {
            // Unity's == on Vector3 and Quaternion compares within a small tolerance, not bit for
            // bit.
            return obj is ReplayUnityPosRot other && position == other.position && rotation == other.rotation;
        }

        public override int GetHashCode()
        {
            return position.GetHashCode() * 31 + rotation.GetHashCode();
        }
    }
}
