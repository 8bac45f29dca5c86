/*
 * Holds a tile coordinate paired with its bounding box, and fixed-point tolerance comparisons for
 * single values, vectors and bounding boxes.
 */
using Unity.Mathematics;
using UnityEngine;
using FixedPointy;

namespace LansaLix.Ares.Navigation
{
    public struct NavMeshTileBounds
    {
        public int2 Coord;
        public DtBoundingBox Bounds;

        public NavMeshTileBounds(int2 coord, DtBoundingBox bounds)
        {
            Coord = coord;
            Bounds = bounds;
        }
    }

    public static class NavExtensions
    {
        public static bool Approximately(Fix a, Fix b)
        {
            // The tolerance is the larger of two terms. One is relative: Fix.Epsilon times the
            // larger magnitude. The other is an absolute floor of eight Epsilon, so tiny
            // differences near zero still count as equal.
            return FixMath.Abs(b - a) < FixMath.Max(
                Fix.Epsilon * FixMath.Max(FixMath.Abs(a), FixMath.Abs(b)),
                Epsilon * 8
            );
        }
        public static bool Approximately(this FixVec3 self, FixVec3 other)
        {
            return (
                Approximately(self.X, other.X) &&
                Approximately(self.Y, other.Y) &&
                Approximately(self.Z, other.Z)
            );
        }
        public static bool Approximately(this DtBoundingBox self, DtBoundingBox other)
        {
            return (
                Approximately(self.min, other.min) &&
                Approximately(self.max, other.max)
            );
        }

        /// <summary>
        /// This field is read on every call, so changing it changes the absolute floor of all
        /// comparisons.
        /// </summary>
        public static Fix Epsilon = Fix.Epsilon;
    }
}
