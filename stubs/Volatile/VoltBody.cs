// Stand-in for the Volatile physics library's body, as the simulation's WorldStatePhysics uses it: a static or
// dynamic body with shapes, placed in Fix coordinates (angle in radians), carrying the entity it stands for and
// the collision settings the simulation gives it (type, filter flags, per-unit filter, and the 3D collision and
// selection extents that pointer picking tests against).
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using Unity.Mathematics;
using Volatile.Utils;

namespace Volatile
{
    public class VoltBody
    {
        public VoltWorld World { get; internal set; }
        public EntityHandle EntityHandle { get; private set; }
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

        public CollisionType collisionType;
        public CollisionShape collisionShape;
        public FixVec3 collisionCenter;
        public CollisionFilterFlags collisionFilterFlags;
        public bool collisionIsFilteredPerUnit;
        public List<EntityHandle> collisionUnitsAllowedToCollide = new List<EntityHandle>();

        public CollisionShape selectionShape;
        public FixVec3 selectionCenter;

        // 3D extents, in floats: pointer picking is a client matter and takes no part in the simulation.
        internal float capsuleRadius, capsuleHeight;
        internal float selectionCapsuleRadius, selectionCapsuleHeight;
        internal float3 boxExtents, selectionBoxExtents;

        internal VoltBody(VoltWorld world, bool isStatic, FixVec2 position, Fix radians, EntityHandle entityHandle, VoltShape[] bodyShapes)
        {
            World = world;
            IsStatic = isStatic;
            EntityHandle = entityHandle;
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

        public void SetCapsuleShapeExtents(float radius, float height)
        {
            capsuleRadius = radius;
            capsuleHeight = height;
        }

        public void SetCapsuleShapeSelectionExtents(float radius, float height)
        {
            selectionCapsuleRadius = radius;
            selectionCapsuleHeight = height;
        }

        public void SetBoxShapeExtents(float3 extents)
        {
            boxExtents = extents;
        }

        public void SetBoxSelectionShapeExtents(float3 extents)
        {
            selectionBoxExtents = extents;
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

        /// <summary>The ray against this body alone; the nearest hit is written to result.</summary>
        public bool RayCast(ref VoltRayCast ray, ref RaycastResult result)
        {
            VoltRayResult rayResult = new VoltRayResult();
            if (!RayCast(ref ray, ref rayResult))
                return false;
            VoltWorld.CopyResult(ref ray, ref rayResult, ref result);
            return true;
        }
    }
}
