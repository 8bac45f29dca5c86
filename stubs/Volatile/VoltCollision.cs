// Stand-in for the Volatile physics library's collision tests (Volatile.Collision), in Fix: a circle (radius 0 for a
// ray) swept along a ray against a circle or a convex polygon, and point and circle overlap tests.
using FixedPointy;
using Volatile.Utils;

namespace Volatile.Collision
{
    public static class VoltCollision
    {
        /// <summary>
        /// The distance along the ray at which a circle of the given radius, swept from the ray's origin, first
        /// touches the circle (center, targetRadius). False when it misses within the ray's length.
        /// contained is set when the swept circle already overlaps at the origin (distance 0).
        /// </summary>
        public static bool SweepCircleCircle(ref VoltRayCast ray, Fix radius, FixVec2 center, Fix targetRadius,
            out Fix distance, out FixVec2 normal, out bool contained)
        {
            distance = Fix.Zero;
            normal = FixVec2.Zero;
            contained = false;
            Fix r = radius + targetRadius;
            FixVec2 m = ray.origin - center;
            long rr = (long)r.Raw * r.Raw;
            long cc = VoltMath.DotRaw(m, m) - rr;
            if (cc <= 0)
            {
                contained = true;
                normal = VoltMath.Normalize(m);
                return true;
            }
            Fix b = VoltMath.FromRaw2(VoltMath.DotRaw(m, ray.direction));
            if (b > Fix.Zero)
                return false;
            long disc = (long)b.Raw * b.Raw - cc;
            if (disc < 0)
                return false;
            Fix t = -b - VoltMath.SqrtRaw2(disc);
            if (t < Fix.Zero)
                t = Fix.Zero;
            if (t > ray.distance)
                return false;
            distance = t;
            normal = VoltMath.Normalize(ray.origin + ray.direction * t - center);
            return true;
        }

        /// <summary>The same sweep against a convex polygon (its world vertices, either winding).</summary>
        public static bool SweepCirclePolygon(ref VoltRayCast ray, Fix radius, FixVec2[] vertices, int count,
            out Fix distance, out FixVec2 normal, out bool contained)
        {
            distance = Fix.Zero;
            normal = FixVec2.Zero;
            contained = false;
            if (count == 0)
                return false;

            if (OverlapCirclePolygon(ray.origin, radius, vertices, count))
            {
                contained = true;
                return true;
            }

            FixVec2 centroid = Centroid(vertices, count);
            bool found = false;
            Fix best = ray.distance;
            FixVec2 bestNormal = FixVec2.Zero;
            for (int i = 0; i < count; i++)
            {
                FixVec2 a = vertices[i];
                FixVec2 b = vertices[(i + 1) % count];
                FixVec2 edge = b - a;
                Fix edgeLength = VoltMath.Length(edge);
                if (edgeLength == Fix.Zero)
                    continue;
                FixVec2 tangent = edge / edgeLength;
                FixVec2 n = VoltMath.Right(tangent);
                if (VoltMath.DotRaw(n, centroid - a) > 0)
                    n = -n;

                // The edge pushed out by the radius, met by the ray from outside.
                Fix dn = VoltMath.FromRaw2(VoltMath.DotRaw(ray.direction, n));
                if (dn < Fix.Zero)
                {
                    FixVec2 shifted = a + n * radius;
                    Fix t = VoltMath.FromRaw2(VoltMath.DotRaw(shifted - ray.origin, n)) / dn;
                    if (t >= Fix.Zero && t <= best)
                    {
                        FixVec2 p = ray.origin + ray.direction * t - shifted;
                        Fix along = VoltMath.FromRaw2(VoltMath.DotRaw(p, tangent));
                        if (along >= Fix.Zero && along <= edgeLength)
                        {
                            best = t;
                            bestNormal = n;
                            found = true;
                        }
                    }
                }

                // The rounded corner at each vertex.
                if (radius > Fix.Zero &&
                    SweepCircleCircle(ref ray, radius, a, Fix.Zero, out Fix tv, out FixVec2 nv, out bool inside) &&
                    !inside && tv <= best)
                {
                    best = tv;
                    bestNormal = nv;
                    found = true;
                }
            }

            if (!found)
                return false;
            distance = best;
            normal = bestNormal;
            return true;
        }

        public static bool ContainsPoint(FixVec2[] vertices, int count, FixVec2 point)
        {
            FixVec2 centroid = Centroid(vertices, count);
            for (int i = 0; i < count; i++)
            {
                FixVec2 a = vertices[i];
                FixVec2 b = vertices[(i + 1) % count];
                FixVec2 n = VoltMath.Right(b - a);
                if (VoltMath.DotRaw(n, centroid - a) > 0)
                    n = -n;
                if (VoltMath.DotRaw(point - a, n) > 0)
                    return false;
            }
            return count > 0;
        }

        public static bool OverlapCirclePolygon(FixVec2 center, Fix radius, FixVec2[] vertices, int count)
        {
            if (ContainsPoint(vertices, count, center))
                return true;
            long rr = (long)radius.Raw * radius.Raw;
            for (int i = 0; i < count; i++)
            {
                if (DistanceSquaredRaw(center, vertices[i], vertices[(i + 1) % count]) < rr)
                    return true;
            }
            return false;
        }

        /// <summary>The squared distance (scaled by 2^32) from p to the segment a-b.</summary>
        public static long DistanceSquaredRaw(FixVec2 p, FixVec2 a, FixVec2 b)
        {
            FixVec2 ab = b - a;
            FixVec2 ap = p - a;
            long lenSq = VoltMath.DotRaw(ab, ab);
            long t = VoltMath.DotRaw(ap, ab);
            FixVec2 closest;
            if (lenSq == 0 || t <= 0)
                closest = a;
            else if (t >= lenSq)
                closest = b;
            else
                closest = a + ab * new Fix((int)FixMath.DivideRaw(t, lenSq));
            FixVec2 d = p - closest;
            return VoltMath.DotRaw(d, d);
        }

        static FixVec2 Centroid(FixVec2[] vertices, int count)
        {
            long x = 0, y = 0;
            for (int i = 0; i < count; i++)
            {
                x += vertices[i].X.Raw;
                y += vertices[i].Y.Raw;
            }
            return new FixVec2(new Fix((int)(x / count)), new Fix((int)(y / count)));
        }
    }
}
