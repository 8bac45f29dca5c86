// Stand-in for the Volatile physics library's body: a static or dynamic body with shapes, placed in Fix
// coordinates (angle in radians), with ray, circle-cast, circle and point tests against its shapes.
// Partial: the simulation's own additions to bodies (the entity a body stands for, collision settings, 3D
// extents) are declared with the simulation, in src/Ares/VoltEntityPhysics.cs.
using FixedPointy;
using Volatile.Utils;

namespace Volatile
{
    public partial class VoltBody
    {
        public VoltWorld World { get; internal set; }
        public bool IsStatic { get; private set; }

        public FixVec2 Position { get; private set; }
        public Fix Angle { get; private set; }
        /// <summary>The unit vector of Angle.</summary>
        public FixVec2 Rotation { get; private set; }
        public FixVec2 LinearVelocity { get; set; }
        public Fix AngularVelocity { get; set; }
        public VoltAABB AABB { get; private set; }

        public VoltShape[] shapes;
        public int shapeCount;

        internal VoltBody(VoltWorld world, bool isStatic, FixVec2 position, Fix radians, VoltShape[] bodyShapes)
        {
            World = world;
            IsStatic = isStatic;
            Position = position;
            Angle = radians;
            Rotation = VoltMath.Polar(radians);
            shapes = bodyShapes ?? new VoltShape[0];
            shapeCount = shapes.Length;
            for (int i = 0; i < shapeCount; i++)
                shapes[i].AssignBody(this);
            UpdateAABB();
        }

        public void Set(FixVec2 position, Fix radians)
        {
            Position = position;
            Angle = radians;
            Rotation = VoltMath.Polar(radians);
            OnPositionUpdated();
        }

        public void SetPosition(FixVec2 position)
        {
            Position = position;
            OnPositionUpdated();
        }

        public void SetRotation(Fix radians)
        {
            Set(Position, radians);
        }

        void OnPositionUpdated()
        {
            for (int i = 0; i < shapeCount; i++)
                shapes[i].ComputeWorldGeometry();
            UpdateAABB();
        }

        void UpdateAABB()
        {
            if (shapeCount == 0)
            {
                AABB = new VoltAABB(Position.Y, Position.Y, Position.X, Position.X);
                return;
            }
            VoltAABB aabb = shapes[0].AABB;
            for (int i = 1; i < shapeCount; i++)
                aabb = VoltAABB.CreateMerged(aabb, shapes[i].AABB);
            AABB = aabb;
        }

        public bool QueryPoint(FixVec2 point)
        {
            if (!AABB.QueryPoint(point))
                return false;
            for (int i = 0; i < shapeCount; i++)
            {
                if (shapes[i].QueryPoint(point))
                    return true;
            }
            return false;
        }

        public bool QueryCircle(FixVec2 origin, Fix radius)
        {
            if (!AABB.QueryCircleApprox(origin, radius))
                return false;
            for (int i = 0; i < shapeCount; i++)
            {
                if (shapes[i].QueryCircle(origin, radius))
                    return true;
            }
            return false;
        }

        /// <summary>A circle (radius 0: a ray) swept along the ray against the body's shapes; the nearest hit goes in result.</summary>
        public bool CircleCast(ref VoltRayCast ray, Fix radius, ref VoltRayResult result)
        {
            bool hit = false;
            for (int i = 0; i < shapeCount; i++)
                hit |= shapes[i].CircleCast(ref ray, radius, ref result);
            return hit;
        }

        public bool RayCast(ref VoltRayCast ray, ref VoltRayResult result)
        {
            return CircleCast(ref ray, Fix.Zero, ref result);
        }
    }
}
