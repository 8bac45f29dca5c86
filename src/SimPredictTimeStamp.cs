/*
 * Pairs the server's authoritative frame with the last predicted frame, with value equality and
 * hashing over both fields.
 */
using System;
using UnityEngine;

namespace LansaLix
{
    [Serializable]
    public struct SimPredictTimeStamp : IEquatable<SimPredictTimeStamp>
    {
        /// <summary>
        /// Both frames are -1, so IsValid returns false for it.
        /// </summary>
        public static SimPredictTimeStamp Invalid = new SimPredictTimeStamp(-1, -1);
        
        // Authority server's frame
        public int FrameFromServer { get; private set; }

        // Predicted frame
        public int FramePredictedLast { get; private set; }

        public SimPredictTimeStamp(int setFrameFromServer, int setFramePredictedLast)
        {
            FrameFromServer = setFrameFromServer;
            FramePredictedLast = setFramePredictedLast;
        }

        public bool IsValid()
        {
            // Only the server frame counts: (0, 7) is invalid, (5, -1) valid.
            return FrameFromServer > 0;
        }

        public override bool Equals(object obj)
        {
            // Null or any other type falls through to false.
            if (obj is SimPredictTimeStamp other)
            {
                return Equals(other);
            }
            return false;
        }

        public bool Equals(SimPredictTimeStamp other)
        {
            return FrameFromServer == other.FrameFromServer && FramePredictedLast == other.FramePredictedLast;
        }

        public override int GetHashCode()
        {
            // Uses both fields, as Equals does, so equal stamps hash equally.
            return HashCode.Combine(FrameFromServer, FramePredictedLast);
        }

        public static bool operator ==(SimPredictTimeStamp left, SimPredictTimeStamp right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SimPredictTimeStamp left, SimPredictTimeStamp right)
        {
            // Built on == so the operators never disagree.
            return !(left == right);
        }
    }

}
