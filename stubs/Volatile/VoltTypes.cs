// Stand-in for the Volatile physics library's small types, in Fix: the configuration defaults, body filters,
// rays (VoltRayCast) and their results (VoltRayResult), axis-aligned boxes (VoltAABB) and the reusable result
// buffer (VoltBuffer) that queries fill.
using System.Collections;
using System.Collections.Generic;
using FixedPointy;
using Volatile.Utils;

namespace Volatile
{
    public static class VoltConfig
    {
        public static readonly Fix DEFAULT_DENSITY = Fix.One;
        public static readonly Fix DEFAULT_RESTITUTION = Fix.Half;
        public static readonly Fix DEFAULT_FRICTION = Fix.Ratio(8, 10);
        public static readonly Fix DEFAULT_DAMPING = Fix.Ratio(999, 1000);
    }

    /// <summary>Decides whether a body takes part in a query; null lets every body in.</summary>
    public delegate bool VoltBodyFilter(VoltBody body);

    /// <summary>
    /// Volatile's VoltRayCast also keeps an inverse direction and per-axis sign flags for its box
    /// tests; this stub holds only origin, direction and distance.
    /// </summary>
    public struct VoltRayCast
    {
        public readonly FixVec2 origin;
        public readonly FixVec2 direction;
        public readonly Fix distance;

        public VoltRayCast(FixVec2 origin, FixVec2 destination)
        {
            FixVec2 delta = destination - origin;
            this.origin = origin;
            distance = VoltMath.Length(delta);
            direction = distance == Fix.Zero ? FixVec2.Zero : delta / distance;
        }

        public VoltRayCast(FixVec2 origin, FixVec2 direction, Fix distance)
        {
            this.origin = origin;
            this.direction = VoltMath.Normalize(direction);
            this.distance = distance;
        }
    }

    public struct VoltRayResult
    {
        VoltShape shape;
        Fix distance;
        FixVec2 normal;
        bool contained;

        public bool IsValid { get { return shape != null; } }
        public bool IsContained { get { return IsValid && contained; } }
        public VoltShape Shape { get { return shape; } }
        public Fix Distance { get { return distance; } }
        public FixVec2 Normal { get { return normal; } }

        public FixVec2 ComputePoint(ref VoltRayCast cast)
        {
            return cast.origin + cast.direction * distance;
        }

        /// <summary>Keeps a hit if it is the first one or nearer than the one held.</summary>
        internal void TrySet(VoltShape shape, Fix distance, FixVec2 normal, bool contained)
        {
            if (this.shape == null || distance < this.distance)
            {
                this.shape = shape;
                this.distance = distance;
                this.normal = normal;
                this.contained = contained;
            }
        }

        public void Reset()
        {
            shape = null;
        }
    }

    public struct VoltAABB
    {
        readonly Fix top, bottom, left, right;

        public VoltAABB(Fix top, Fix bottom, Fix left, Fix right)
        {
            this.top = top;
            this.bottom = bottom;
            this.left = left;
            this.right = right;
        }

        public static VoltAABB CreateMerged(VoltAABB a, VoltAABB b)
        {
            return new VoltAABB(FixMath.Max(a.top, b.top), FixMath.Min(a.bottom, b.bottom),
                FixMath.Min(a.left, b.left), FixMath.Max(a.right, b.right));
        }

        public static VoltAABB CreateExpanded(VoltAABB aabb, Fix expansion)
        {
            return new VoltAABB(aabb.top + expansion, aabb.bottom - expansion, aabb.left - expansion, aabb.right + expansion);
        }

        public Fix Top { get { return top; } }
        public Fix Bottom { get { return bottom; } }
        public Fix Left { get { return left; } }
        public Fix Right { get { return right; } }
        public Fix Width { get { return right - left; } }
        public Fix Height { get { return top - bottom; } }
        public FixVec2 TopLeft { get { return new FixVec2(left, top); } }
        public FixVec2 TopRight { get { return new FixVec2(right, top); } }
        public FixVec2 BottomLeft { get { return new FixVec2(left, bottom); } }
        public FixVec2 BottomRight { get { return new FixVec2(right, bottom); } }
        public FixVec2 Center { get { return new FixVec2((left + right) / 2, (top + bottom) / 2); } }
        /// <summary>Half the size on each axis.</summary>
        public FixVec2 Extent { get { return new FixVec2(Width / 2, Height / 2); } }

        /// <summary>
        /// Volatile's VoltAABB can also test a ray cast against the box; this stub offers only the
        /// point query and the approximate circle query.
        /// </summary>
        public bool QueryPoint(FixVec2 point)
        {
            return left <= point.X && right >= point.X && bottom <= point.Y && top >= point.Y;
        }

        public bool QueryCircleApprox(FixVec2 origin, Fix radius)
        {
            return left - radius <= origin.X && right + radius >= origin.X &&
                   bottom - radius <= origin.Y && top + radius >= origin.Y;
        }
    }

    /// <summary>A list of query results that the world reuses from one query to the next.</summary>
    public class VoltBuffer<T> : IEnumerable<T>
    {
        readonly List<T> items;

        public VoltBuffer(int capacity = 256)
        {
            items = new List<T>(capacity);
        }

        public int Count { get { return items.Count; } }

        public T this[int key] { get { return items[key]; } }

        public void Add(T body)
        {
            items.Add(body);
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
