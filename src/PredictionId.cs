/*
 * Wraps a WorldStateChangeId as a prediction id, passing equality, hashing, validity and text
 * through to that one wrapped id, so two prediction ids match exactly when their ids do.
 */
using System;
using LansaLix.Ares;

namespace LansaLix
{
    /// <summary>
    /// The id for a client side simulation prediction.
    /// </summary>
    public struct PredictionId : IEquatable<PredictionId>
    {
        
        private WorldStateChangeId wscId;
        /// <summary>
        /// Built anew on each access, so it is valid only if WorldStateChangeId.Invalid reports
        /// valid.
        /// </summary>
        public static PredictionId Invalid => new PredictionId(WorldStateChangeId.Invalid);

        public PredictionId(WorldStateChangeId setWscId)
        {
            wscId = setWscId;
        }

        public bool IsValid => wscId.IsValid;
        
        public override bool Equals(object obj)
        {
            // A null or any other type gives false.
            if (obj is PredictionId id)
                return Equals(id);
            return false;
        }

        public bool Equals(PredictionId other)
        {
            return wscId.Equals(other.wscId);
        }
        
        public override int GetHashCode()
        {
            return HashCode.Combine(wscId);
        }

        public static bool operator ==(PredictionId left, PredictionId right) => left.Equals(right);
        public static bool operator !=(PredictionId left, PredictionId right) => !(left == right);
        public override string ToString() => $"PredId-{wscId}";
    }
}
