// The simulation's additions to the Volatile physics stand-in (stubs/Volatile), declared with the simulation
// because they name its types: the entity a body stands for and the collision settings WorldStatePhysics gives
// it; bodies looked up by entity; swept moves that obey those settings; results as RaycastResult and
// RaycastResult3D; and 3D picking of bodies by their capsule or box for the pointer (in floats: pointer picking
// is a client matter and takes no part in the simulation).
// Who blocks whom in a swept move: disabled bodies (CollisionFilterFlags.Disabled) and bodies whose per-unit
// filter leaves the other out take no part; triggers never block but are reported; two dynamic bodies meet only
// while both are flagged InCombat ("collision that should only get processed while in combat").
using System;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using Unity.Mathematics;
using Volatile.Utils;

namespace Volatile
{
    public partial class VoltBody
    {
        public EntityHandle EntityHandle { get; internal set; }

        public CollisionType collisionType;
        public CollisionShape collisionShape;
        public FixVec3 collisionCenter;
        public CollisionFilterFlags collisionFilterFlags;
        public bool collisionIsFilteredPerUnit;
        public List<EntityHandle> collisionUnitsAllowedToCollide = new List<EntityHandle>();

        public CollisionShape selectionShape;
        public FixVec3 selectionCenter;

        internal float capsuleRadius, capsuleHeight;
        internal float selectionCapsuleRadius, selectionCapsuleHeight;
        internal float3 boxExtents, selectionBoxExtents;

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

    public partial class VoltWorld
    {
        readonly Dictionary<EntityHandle, VoltBody> bodiesByEntity = new Dictionary<EntityHandle, VoltBody>();

        // Gap kept between a swept body and what stops it, so that the next sweep does not start inside it.
        static readonly Fix Skin = Fix.Ratio(1, 256);

        /// <summary>A static body for the entity; a body the entity already has is removed first.</summary>
        public VoltBody CreateStaticBody(FixVec2 position, Fix radians, EntityHandle entityHandle, params VoltShape[] shapes)
        {
            return CreateEntityBody(true, position, radians, entityHandle, shapes);
        }

        public VoltBody CreateDynamicBody(FixVec2 position, Fix radians, EntityHandle entityHandle, params VoltShape[] shapes)
        {
            return CreateEntityBody(false, position, radians, entityHandle, shapes);
        }

        VoltBody CreateEntityBody(bool isStatic, FixVec2 position, Fix radians, EntityHandle entityHandle, VoltShape[] shapes)
        {
            if (bodiesByEntity.TryGetValue(entityHandle, out VoltBody existing))
                RemoveBody(existing);
            VoltBody body = new VoltBody(this, isStatic, position, radians, shapes);
            body.EntityHandle = entityHandle;
            return AddBody(body);
        }

        partial void OnBodyAdded(VoltBody body)
        {
            bodiesByEntity[body.EntityHandle] = body;
        }

        partial void OnBodyRemoved(VoltBody body)
        {
            if (bodiesByEntity.TryGetValue(body.EntityHandle, out VoltBody held) && held == body)
                bodiesByEntity.Remove(body.EntityHandle);
        }

        partial void OnCleared()
        {
            bodiesByEntity.Clear();
        }

        public bool TryGetCollisionBodyForEntity(EntityHandle entityHandle, out VoltBody body)
        {
            return bodiesByEntity.TryGetValue(entityHandle, out body);
        }

        /// <summary>The nearest body the ray meets, written to result.</summary>
        public bool RayCast(ref VoltRayCast ray, ref RaycastResult result, VoltBodyFilter filter = null, int ticksBehind = 0)
        {
            VoltRayResult rayResult = new VoltRayResult();
            if (!RayCast(ref ray, ref rayResult, filter, ticksBehind))
                return false;
            CopyResult(ref ray, ref rayResult, ref result);
            return true;
        }

        internal static void CopyResult(ref VoltRayCast ray, ref VoltRayResult source, ref RaycastResult destination)
        {
            destination.EntityHandle = source.Shape.Body.EntityHandle;
            destination.Hit = source.IsValid;
            destination.Distance = source.Distance;
            destination.Position = source.ComputePoint(ref ray);
            destination.Normal = source.Normal;
        }

        /// <summary>Whether mover and other block (or, for a trigger, touch) each other.</summary>
        static bool CanInteract(VoltBody mover, VoltBody other)
        {
            if (mover == other)
                return false;
            if ((mover.collisionFilterFlags & CollisionFilterFlags.Disabled) != 0 ||
                (other.collisionFilterFlags & CollisionFilterFlags.Disabled) != 0)
                return false;
            if (mover.collisionIsFilteredPerUnit && !mover.collisionUnitsAllowedToCollide.Contains(other.EntityHandle))
                return false;
            if (other.collisionIsFilteredPerUnit && !other.collisionUnitsAllowedToCollide.Contains(mover.EntityHandle))
                return false;
            if (!mover.IsStatic && !other.IsStatic &&
                ((mover.collisionFilterFlags & other.collisionFilterFlags & CollisionFilterFlags.InCombat) == 0))
                return false;
            return true;
        }

        /// <summary>The radius of the circle swept for the body: its circle's, or the half diagonal of its box.</summary>
        static Fix SweepRadius(VoltBody body)
        {
            if (body.shapeCount == 1 && body.shapes[0] is VoltCircle circle)
                return circle.radius;
            return VoltMath.Length(body.AABB.Extent);
        }

        /// <summary>
        /// Moves the body toward the target. With sweep, it stops short of the first blocking body on the way and
        /// then slides once along it; the bodies it meets (blocking ones and triggers) are added to contacts.
        /// Bodies it already overlaps at the start don't hold it back, so that it can move out of them.
        /// </summary>
        public void MovePosition(VoltBody body, FixVec2 target, Fix deltaTime, bool sweep, List<EntityHandle> contacts)
        {
            FixVec2 start = body.Position;
            if (!sweep)
            {
                body.SetPosition(target);
            }
            else
            {
                Fix radius = SweepRadius(body);
                FixVec2 position = start;
                FixVec2 goal = target;
                for (int pass = 0; pass < 2; pass++)
                {
                    VoltRayCast ray = new VoltRayCast(position, goal);
                    if (ray.distance == Fix.Zero)
                        break;
                    Fix allowed = ray.distance;
                    FixVec2 hitNormal = FixVec2.Zero;
                    VoltBody blocker = null;
                    foreach (VoltBody other in bodies)
                    {
                        if (!CanInteract(body, other))
                            continue;
                        VoltRayResult result = new VoltRayResult();
                        if (!other.CircleCast(ref ray, radius, ref result))
                            continue;
                        if (other.collisionType == CollisionType.Trigger)
                        {
                            AddContact(contacts, other.EntityHandle);
                            continue;
                        }
                        if (result.IsContained)
                            continue;
                        if (result.Distance < allowed || blocker == null && result.Distance <= allowed)
                        {
                            allowed = result.Distance;
                            hitNormal = result.Normal;
                            blocker = other;
                        }
                    }

                    if (blocker == null)
                    {
                        position = goal;
                        break;
                    }

                    AddContact(contacts, blocker.EntityHandle);
                    Fix travel = FixMath.Max(Fix.Zero, allowed - Skin);
                    position = position + ray.direction * travel;
                    // What is left of the move, along the surface that stopped it.
                    FixVec2 remaining = goal - position;
                    Fix into = VoltMath.FromRaw2(VoltMath.DotRaw(remaining, hitNormal));
                    if (into >= Fix.Zero)
                        break;
                    goal = position + (remaining - hitNormal * into);
                }
                body.SetPosition(position);
            }

            if (deltaTime > Fix.Zero)
                body.LinearVelocity = (body.Position - start) / deltaTime;
        }

        static void AddContact(List<EntityHandle> contacts, EntityHandle entityHandle)
        {
            if (contacts != null && !contacts.Contains(entityHandle))
                contacts.Add(entityHandle);
        }

        /// <summary>The nearest body whose 3D capsule or box the ray meets (selection extents when useSelectionShape).</summary>
        public bool RayCast3D(bool useSelectionShape, float3 origin, float3 direction, ref RaycastResult3D result, VoltBodyFilter filter = null)
        {
            float3 dir = math.normalize(direction);
            bool found = false;
            float best = float.MaxValue;
            foreach (VoltBody body in bodies)
            {
                if (filter != null && !filter(body))
                    continue;
                if (RayCast3DBody(useSelectionShape, body, origin, dir, out float distance, out float3 normal) && distance < best)
                {
                    best = distance;
                    found = true;
                    result.EntityHandle = body.EntityHandle;
                    result.Hit = true;
                    result.Distance = distance;
                    result.Position = origin + dir * distance;
                    result.Normal = normal;
                }
            }
            return found;
        }

        /// <summary>Every body the ray meets, nearest first, added to contacts.</summary>
        public bool RayCast3D(bool useSelectionShape, float3 origin, float3 direction, List<EntityHandle> contacts, VoltBodyFilter filter = null)
        {
            float3 dir = math.normalize(direction);
            List<KeyValuePair<float, EntityHandle>> hits = new List<KeyValuePair<float, EntityHandle>>();
            foreach (VoltBody body in bodies)
            {
                if (filter != null && !filter(body))
                    continue;
                if (RayCast3DBody(useSelectionShape, body, origin, dir, out float distance, out float3 _))
                    hits.Add(new KeyValuePair<float, EntityHandle>(distance, body.EntityHandle));
            }
            hits.Sort((a, b) => a.Key.CompareTo(b.Key));
            foreach (KeyValuePair<float, EntityHandle> hit in hits)
                AddContact(contacts, hit.Value);
            return hits.Count > 0;
        }

        static bool RayCast3DBody(bool useSelectionShape, VoltBody body, float3 origin, float3 dir, out float distance, out float3 normal)
        {
            CollisionShape shape = useSelectionShape ? body.selectionShape : body.collisionShape;
            FixVec3 offset = useSelectionShape ? body.selectionCenter : body.collisionCenter;
            // The body sits at the entity's position plus the collision center's ground projection.
            float3 center = new float3(
                (float)(body.Position.X - body.collisionCenter.X + offset.X),
                (float)offset.Y,
                (float)(body.Position.Y - body.collisionCenter.Z + offset.Z));
            switch (shape)
            {
                case CollisionShape.Capsule:
                    return RayCapsule(origin, dir, center,
                        useSelectionShape ? body.selectionCapsuleRadius : body.capsuleRadius,
                        useSelectionShape ? body.selectionCapsuleHeight : body.capsuleHeight,
                        out distance, out normal);
                case CollisionShape.Box:
                    return RayBox(origin, dir, center, useSelectionShape ? body.selectionBoxExtents : body.boxExtents,
                        (float)body.Angle, out distance, out normal);
                default:
                    distance = 0;
                    normal = float3.zero;
                    return false;
            }
        }

        /// <summary>A vertical capsule: total height, caps included, around center.</summary>
        static bool RayCapsule(float3 o, float3 d, float3 center, float radius, float height, out float distance, out float3 normal)
        {
            distance = float.MaxValue;
            normal = float3.zero;
            float half = Math.Max(height * 0.5f - radius, 0f);
            float yMin = center.y - half, yMax = center.y + half;

            // The side: a circle in the ground plane.
            float ox = o.x - center.x, oz = o.z - center.z;
            float a = d.x * d.x + d.z * d.z;
            if (a > 1e-12f)
            {
                float b = ox * d.x + oz * d.z;
                float c = ox * ox + oz * oz - radius * radius;
                float disc = b * b - a * c;
                if (disc >= 0)
                {
                    float t = (-b - (float)Math.Sqrt(disc)) / a;
                    float y = o.y + d.y * t;
                    if (t >= 0 && y >= yMin && y <= yMax)
                    {
                        distance = t;
                        normal = math.normalize(new float3(ox + d.x * t, 0, oz + d.z * t));
                    }
                }
            }

            // The caps: spheres at both ends.
            for (int i = 0; i < 2; i++)
            {
                float3 c3 = new float3(center.x, i == 0 ? yMin : yMax, center.z);
                float3 m = o - c3;
                float b = math.dot(m, d);
                float c = math.dot(m, m) - radius * radius;
                float disc = b * b - c;
                if (disc < 0)
                    continue;
                float t = -b - (float)Math.Sqrt(disc);
                if (t >= 0 && t < distance)
                {
                    distance = t;
                    normal = math.normalize(o + d * t - c3);
                }
            }
            return distance != float.MaxValue;
        }

        /// <summary>A box of the given half extents around center, turned about the vertical by the body's angle.</summary>
        static bool RayBox(float3 o, float3 d, float3 center, float3 halfExtents, float radians, out float distance, out float3 normal)
        {
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            // Into the box's frame: undo the ground-plane rotation (x, z) -> (x cos - z sin, x sin + z cos).
            float3 m = o - center;
            float3 lo = new float3(m.x * cos + m.z * sin, m.y, -m.x * sin + m.z * cos);
            float3 ld = new float3(d.x * cos + d.z * sin, d.y, -d.x * sin + d.z * cos);
            float tMin = 0f, tMax = float.MaxValue;
            int axis = -1;
            float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float p = i == 0 ? lo.x : i == 1 ? lo.y : lo.z;
                float v = i == 0 ? ld.x : i == 1 ? ld.y : ld.z;
                float e = i == 0 ? halfExtents.x : i == 1 ? halfExtents.y : halfExtents.z;
                if (Math.Abs(v) < 1e-12f)
                {
                    if (p < -e || p > e)
                    {
                        distance = 0;
                        normal = float3.zero;
                        return false;
                    }
                    continue;
                }
                float t1 = (-e - p) / v, t2 = (e - p) / v;
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1; t1 = t2; t2 = tmp;
                    s = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                    sign = s;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    distance = 0;
                    normal = float3.zero;
                    return false;
                }
            }
            distance = tMin;
            float3 ln = axis == 0 ? new float3(sign, 0, 0) : axis == 1 ? new float3(0, sign, 0) : axis == 2 ? new float3(0, 0, sign) : float3.zero;
            normal = new float3(ln.x * cos - ln.z * sin, ln.y, ln.x * sin + ln.z * cos);
            return true;
        }
    }
}
