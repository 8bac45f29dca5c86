// Stand-in for the Volatile physics library's shapes, in Fix: a circle and a convex polygon, given in world space
// when made and kept in their body's space once attached, so that moving or turning the body moves them.
using FixedPointy;
using Volatile.Collision;
using Volatile.Utils;

namespace Volatile
{
    public abstract class VoltShape
    {
        public VoltBody Body { get; private set; }
        public Fix Density { get; private set; }
        public Fix Friction { get; private set; }
        public Fix Restitution { get; private set; }
        public VoltAABB AABB { get; protected set; }

        protected VoltShape(Fix density, Fix friction, Fix restitution)
        {
            Density = density;
            Friction = friction;
            Restitution = restitution;
        }

        /// <summary>Attaches the shape to a body, turning its world-space geometry into the body's space.</summary>
        internal void AssignBody(VoltBody body)
        {
            Body = body;
            ToBodySpace(body.Position, body.Rotation);
            ComputeWorldGeometry();
        }

        internal abstract void ToBodySpace(FixVec2 bodyPosition, FixVec2 bodyRotation);

        /// <summary>Places the shape where its body is.</summary>
        internal abstract void ComputeWorldGeometry();

        public abstract bool QueryPoint(FixVec2 point);

        public abstract bool QueryCircle(FixVec2 origin, Fix radius);

        /// <summary>A circle of the given radius (0: a ray) swept along the ray; the nearest hit goes in result.</summary>
        public abstract bool CircleCast(ref VoltRayCast ray, Fix radius, ref VoltRayResult result);

        public bool RayCast(ref VoltRayCast ray, ref VoltRayResult result)
        {
            return CircleCast(ref ray, Fix.Zero, ref result);
        }
    }

    public sealed class VoltCircle : VoltShape
    {
        public Fix radius;
        FixVec2 bodySpaceOrigin;
        public FixVec2 worldSpaceOrigin;

        internal VoltCircle(FixVec2 worldSpaceOrigin, Fix radius, Fix density, Fix friction, Fix restitution)
            : base(density, friction, restitution)
        {
            this.worldSpaceOrigin = worldSpaceOrigin;
            this.radius = radius;
        }

        public Fix Radius { get { return radius; } }
        public FixVec2 Origin { get { return worldSpaceOrigin; } }

        internal override void ToBodySpace(FixVec2 bodyPosition, FixVec2 bodyRotation)
        {
            bodySpaceOrigin = VoltMath.InvRotate(worldSpaceOrigin - bodyPosition, bodyRotation);
        }

        internal override void ComputeWorldGeometry()
        {
            worldSpaceOrigin = Body.Position + VoltMath.Rotate(bodySpaceOrigin, Body.Rotation);
            AABB = new VoltAABB(worldSpaceOrigin.Y + radius, worldSpaceOrigin.Y - radius,
                worldSpaceOrigin.X - radius, worldSpaceOrigin.X + radius);
        }

        public override bool QueryPoint(FixVec2 point)
        {
            FixVec2 d = point - worldSpaceOrigin;
            return VoltMath.DotRaw(d, d) <= (long)radius.Raw * radius.Raw;
        }

        public override bool QueryCircle(FixVec2 origin, Fix queryRadius)
        {
            FixVec2 d = origin - worldSpaceOrigin;
            Fix r = radius + queryRadius;
            return VoltMath.DotRaw(d, d) <= (long)r.Raw * r.Raw;
        }

        public override bool CircleCast(ref VoltRayCast ray, Fix castRadius, ref VoltRayResult result)
        {
            if (!VoltCollision.SweepCircleCircle(ref ray, castRadius, worldSpaceOrigin, radius,
                    out Fix distance, out FixVec2 normal, out bool contained))
                return false;
            result.TrySet(this, distance, normal, contained);
            return true;
        }
    }

    public sealed class VoltPolygon : VoltShape
    {
        FixVec2[] bodyVertices;
        readonly FixVec2[] worldVertices;

        internal VoltPolygon(FixVec2[] worldSpaceVertices, Fix density, Fix friction, Fix restitution)
            : base(density, friction, restitution)
        {
            worldVertices = (FixVec2[])worldSpaceVertices.Clone();
            bodyVertices = new FixVec2[worldVertices.Length];
        }

        public int CountWorld { get { return worldVertices.Length; } }
        public FixVec2[] WorldVertices { get { return worldVertices; } }

        internal override void ToBodySpace(FixVec2 bodyPosition, FixVec2 bodyRotation)
        {
            for (int i = 0; i < worldVertices.Length; i++)
                bodyVertices[i] = VoltMath.InvRotate(worldVertices[i] - bodyPosition, bodyRotation);
        }

        internal override void ComputeWorldGeometry()
        {
            Fix top = Fix.MinValue, bottom = Fix.MaxValue, left = Fix.MaxValue, right = Fix.MinValue;
            for (int i = 0; i < bodyVertices.Length; i++)
            {
                FixVec2 v = Body.Position + VoltMath.Rotate(bodyVertices[i], Body.Rotation);
                worldVertices[i] = v;
                top = FixMath.Max(top, v.Y);
                bottom = FixMath.Min(bottom, v.Y);
                left = FixMath.Min(left, v.X);
                right = FixMath.Max(right, v.X);
            }
            AABB = new VoltAABB(top, bottom, left, right);
        }

        public override bool QueryPoint(FixVec2 point)
        {
            return VoltCollision.ContainsPoint(worldVertices, worldVertices.Length, point);
        }

        public override bool QueryCircle(FixVec2 origin, Fix radius)
        {
            return VoltCollision.OverlapCirclePolygon(origin, radius, worldVertices, worldVertices.Length);
        }

        public override bool CircleCast(ref VoltRayCast ray, Fix castRadius, ref VoltRayResult result)
        {
            if (!VoltCollision.SweepCirclePolygon(ref ray, castRadius, worldVertices, worldVertices.Length,
                    out Fix distance, out FixVec2 normal, out bool contained))
                return false;
            result.TrySet(this, distance, normal, contained);
            return true;
        }
    }
}
