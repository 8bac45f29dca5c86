/*
 * Holds a rank together with progress toward the next rank, and compares two such values field by
 * field, with tolerance only on the normalized fraction.
 */
using UnityEngine;

namespace LansaLix
{
    public struct RankProgress
    {
        public int rank;

        public int progress;

        public int progressNeededForNextRank;

        public float normalizedProgressToNextRank;

        public static bool operator ==(RankProgress left, RankProgress right)
        {
            // The integer fields must match exactly, while the float fraction goes through
            // Mathf.Approximately so that tiny rounding differences still count as equal.
            return left.rank == right.rank && left.progress == right.progress && left.progressNeededForNextRank == right.progressNeededForNextRank && Mathf.Approximately(left.normalizedProgressToNextRank, right.normalizedProgressToNextRank);
        }

        public static bool operator !=(RankProgress left, RankProgress right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
