/*
 * Wraps a Volatile VoltWorld to give the world state fixed-point 2D collision, plus mouse picking
 * and 3D ray queries against the same bodies. SetEntityCollision gives an entity one body: it
 * builds the collision shape first and then attaches the selection shape to that same body. Later
 * setters, moves and queries look the body up by entity handle, and when there is none they do
 * nothing or return zero or false. Mouse queries return early while the input state reports a
 * gamepad, and the overlap queries clear the caller's list before filling it.
 */
using System.Collections.Generic;
using FixedPointy;
using FixedPointy.Mathlib;
using static LansaLix.InputSystem;
using LansaLix;
using UnityEngine;
using UnityEngine.EventSystems;
using Volatile;
using Volatile.Collision;
using Volatile.Utils;

namespace LansaLix.Ares {
    public class WorldStatePhysics : IWorldStateSystem, IWorldStateSystemReadonly, WorldStatePhysics.IReadonly {
        /// <summary>
        /// Query-only view of the system. It lets callers pick, cast and test overlaps without
        /// being able to create, move or remove bodies.
        /// </summary>
        public interface IReadonly {
            bool GetPointerPositionInWorld(State inputSystemState, Camera camera, out FixVec2 intoPosition);

            bool IsPointerOverUI(State inputSystemState, EventSystem eventSystem,
                IgnorePointerOverUI ignore = IgnorePointerOverUI.None);

            bool IsPointerOverEntity(State inputSystemState, Camera camera, ref RaycastResult3D result);
            bool IsPointerOverEntities(State inputSystemState, Camera camera, List<EntityHandle> contactResults);
            bool Raycast3D(Vector3 origin, Vector3 direction, ref RaycastResult3D result);
            bool GetHasEntity(EntityHandle entityHandle);
            FixVec2 GetEntityCollisionPosition(EntityHandle entityHandle);
            Fix GetEntityCollisionRadius(EntityHandle entityHandle);
            bool Raycast2D(FixVec2 origin, FixVec2 destination, ref RaycastResult result);
            bool Raycast2D(FixVec2 origin, FixVec2 direction, Fix distance, ref RaycastResult result);
            bool Raycast3D(FixVec3 origin, FixVec3 direction, ref RaycastResult3D result);
            bool SphereCast2D(FixVec2 origin, FixVec2 destination, Fix radius, ref RaycastResult result);
            bool SphereCast2D(FixVec2 origin, FixVec2 direction, Fix distance, Fix radius, ref RaycastResult result);
            bool OverlapEntityCollision2D(EntityHandle entityHandle, List<EntityHandle> contactResults);

            bool OverlapEntityCollision2DAtPosition(EntityHandle entityHandle, FixVec2 atPosition,
                List<EntityHandle> contactResults);

            bool OverlapSphereCollision2D(FixVec2 center, Fix radius, List<EntityHandle> contactResults);

            bool OverlapBoxCollision2D(FixVec2 center, FixVec2 halfExtents, Fix rotation,
                List<EntityHandle> contactResults);

            bool OverlapPointCollision2D(FixVec2 point, List<EntityHandle> contactResults);

            FixVec2 GetPositionToMoveEntityToOtherEntity(EntityHandle moverEntHandle, EntityHandle destEntHandle,
                Fix withDistBetween, bool ignoreColliders);

            void DebugGizmoDraw(EntityHandle entityHandle);

            bool DebugGetCollisionData(EntityHandle entityHandle,
                out LansaLix.Ares.SharedSOs.CollisionData collisionData);

            bool DebugGetSelectionCollisionData(EntityHandle entityHandle,
                out SelectionShapeOverride selectionShapeOverrideData);

            bool TryGetEntityCollisionFilterFlags(EntityHandle entityHandle,
                out CollisionFilterFlags collisionFilterFlags);
        }

        #region Internal Utility

        /// <summary>
        /// Horizontal plane through the origin with an upward normal. Screen rays are intersected
        /// with it to turn the mouse position into a ground position.
        /// </summary>
        private Plane groundPlane = new Plane(Vector3.up, Vector3.zero);

        /// <summary>
        /// Reused buffer for EventSystem UI raycasts, so hit lists aren't reallocated on each call.
        /// IsPointerOverUI clears it before every return.
        /// </summary>
        private readonly List<UnityEngine.EventSystems.RaycastResult>
            raycastResults = new List<UnityEngine.EventSystems.RaycastResult>();

        #endregion

        /// <summary>
        /// Owns every collision body. Each body lookup, move, cast and overlap in this class goes
        /// through this one instance.
        /// </summary>
        private readonly VoltWorld
            physicsSystemImpl = new VoltWorld(0, VoltConfig.DEFAULT_DAMPING);

        private readonly List<EntityHandle> internalContactResults = new List<EntityHandle>(16);

        /// <summary>
        /// Projects the mouse onto the y=0 ground plane and returns the hit's X and Z as a 2D
        /// fixed-point position. For example, a hit at (3, 0, -2) gives (3, -2). It returns false
        /// with Zero when a gamepad is in use, when no camera can be found, or when the ray misses
        /// the plane.
        /// </summary>
        public bool GetPointerPositionInWorld(State inputSystemState, Camera camera, out FixVec2 intoPosition) {
            if (inputSystemState.IsUsingGamepad) {
                intoPosition = FixVec2.Zero;
                return false;
            }

            // A null camera falls back to Camera.main, which may itself be null. That case is
            // checked below.
            if (camera == null) {
                camera = Camera.main;
            }

            if (camera != null) {
                var ray = camera.ScreenPointToRay(inputSystemState.MousePos);
                // Plane.Raycast fails when the ray is parallel to the ground or points away from
                // it, for example a camera looking above the horizon.
                if (groundPlane.Raycast(ray, out var enter)) {
                    var hitPoint = ray.GetPoint(enter);
                    intoPosition = new FixVec2(hitPoint.x.ToFix(), hitPoint.z.ToFix());
                    return true;
                }
            }

            intoPosition = FixVec2.Zero;
            return false;
        }

        /// <summary>
        /// Reports whether the mouse is over a UI element, using every raycaster of the given
        /// EventSystem. Only hits whose GameObject has a RectTransform count. A hit can be skipped
        /// when its nearest BaseScreenVisual parent says it ignores the requested kind, and the
        /// first hit that is not skipped returns true.
        /// </summary>
        public bool IsPointerOverUI(State inputSystemState, EventSystem eventSystem,
            IgnorePointerOverUI ignore = IgnorePointerOverUI.None) {
            if (inputSystemState.IsUsingGamepad) {
                return false;
            }

            var pointerData = new PointerEventData(eventSystem) {
                position = inputSystemState.MousePos
            };

            raycastResults.Clear();
            // With a null EventSystem the buffer stays empty, so the method reports false.
            if (eventSystem != null) {
                eventSystem.RaycastAll(pointerData, raycastResults);
            }

            foreach (UnityEngine.EventSystems.RaycastResult result in raycastResults) {
                if (result.gameObject.GetComponent<RectTransform>() != null) {
                    // The parent lookup only runs when an ignore mode was requested, so the
                    // default call never walks up the hierarchy.
                    if (ignore != IgnorePointerOverUI.None) {
                        BaseScreenVisual screenVisual = result.gameObject.GetComponentInParent<BaseScreenVisual>();

                        //NOTE: If we already have a screen visual, we don't need to keep checking any more up the hierarchy.
                        if (screenVisual != null && screenVisual.DoesIgnorePointerOverUI(ignore)) {
                            continue;
                        }
                    }

                    // The buffer is emptied before returning so it does not keep hit GameObjects
                    // alive between calls.
                    raycastResults.Clear();
                    return true;
                }
            }

            raycastResults.Clear();
            return false;
        }

        /// <summary>
        /// Casts a 3D ray from the camera through the mouse position against the physics world's
        /// bodies, not Unity colliders. It fills result with the hit. The same gamepad and
        /// missing-camera rules as GetPointerPositionInWorld apply.
        /// </summary>
        public bool IsPointerOverEntity(State inputSystemState, Camera camera, ref RaycastResult3D result) {
            if (inputSystemState.IsUsingGamepad) {
                return false;
            }

            if (camera == null) {
                camera = Camera.main;
            }

            if (camera == null) {
                return false;
            }

            Ray ray = camera.ScreenPointToRay(inputSystemState.MousePos);
            if (physicsSystemImpl.RayCast3D(true, ray.origin, ray.direction, ref result)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same ray as IsPointerOverEntity, but the world's RayCast3D writes the hit entities into
        /// contactResults instead of a single result.
        /// </summary>
        public bool IsPointerOverEntities(State inputSystemState, Camera camera, List<EntityHandle> contactResults) {
            if (inputSystemState.IsUsingGamepad) {
                return false;
            }

            if (camera == null) {
                camera = Camera.main;
            }

            if (camera == null) {
                return false;
            }

            Ray ray = camera.ScreenPointToRay(inputSystemState.MousePos);
            return physicsSystemImpl.RayCast3D(true, ray.origin, ray.direction, contactResults);
        }

        /// <summary>
        /// Float-based 3D ray query straight into the physics world. The boolean result is the
        /// world's RayCast3D result passed through.
        /// </summary>
        public bool Raycast3D(
            Vector3 origin,
            Vector3 direction,
            ref RaycastResult3D result
        ) {
            if (physicsSystemImpl.RayCast3D(true, origin, direction, ref result)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An entity counts as present only if the world holds a body for its handle.
        /// </summary>
        public bool GetHasEntity(EntityHandle entHandle)
            => physicsSystemImpl.TryGetCollisionBodyForEntity(entHandle, out var _);

        public void RegisterEntity(EntityHandle entHandle) {
        }

        public void UnregisterEntity(EntityHandle entHandle) {
        }

        public void Clear() {
            physicsSystemImpl.Clear();
        }

        /// <summary>
        /// Creates the entity's body once. Entities with CollisionType.None get nothing. A second
        /// call for an entity that already has a body returns without changing it, so changing a
        /// shape means calling RemoveEntityCollision first. The collision shape builds the body,
        /// and the selection shape is then stored on that body.
        /// </summary>
        public void SetEntityCollision(EntityInWorld entInWorld) {
            if (entInWorld.collisionType == CollisionType.None) {
                return;
            }

            if (GetHasEntity(entInWorld.entityHandle)) {
                return;
            }

            VoltBody physBody = null;
            switch (entInWorld.collisionShape) {
                case CollisionShape.Capsule:
                    SetCapsuleCollisionInternal(entInWorld, out physBody);
                    break;
                case CollisionShape.Box:
                    SetBoxCollisionInternal(entInWorld, out physBody);
                    break;
            }

            // The selection shape comes from the override when useSelectionShapeOverride is set,
            // otherwise from the collision shape. So an entity can collide as a capsule but be
            // selected as a box.
            CollisionShape selectionShape = entInWorld.useSelectionShapeOverride
                ? entInWorld.selectionShapeOverride.CollisionShape
                : entInWorld.collisionShape;
            switch (selectionShape) {
                case CollisionShape.Capsule:
                    SetCapsuleSelectionCollisionInternal(entInWorld, physBody);
                    break;
                case CollisionShape.Box:
                    SetBoxSelectionCollisionInternal(entInWorld, physBody);
                    break;
                default:
                    Log.Warning(LogGroups.Gameplay,
                        "Collision Selection shape not supported for selection: " + selectionShape,
                        LogOptions.None);
                    break;
            }
        }

        /// <summary>
        /// Stores capsule selection data on the body. Without an override, radius and height come
        /// from collisionExtents X and Y. With an override, radius is half of CollisionSize.X and
        /// height is CollisionSize.Y. For example, a CollisionSize of (2, 3) gives radius 1 and
        /// height 3.
        /// </summary>
        private void SetCapsuleSelectionCollisionInternal(EntityInWorld entInWorld, VoltBody body) {
            Fix radius, height;
            FixVec3 center;
            if (entInWorld.useSelectionShapeOverride) {
                radius = entInWorld.selectionShapeOverride.CollisionSize.X / 2;
                height = entInWorld.selectionShapeOverride.CollisionSize.Y;
                center = entInWorld.selectionShapeOverride.CollisionCenter;
            } else {
                radius = entInWorld.collisionExtents.X;
                height = entInWorld.collisionExtents.Y;
                center = entInWorld.collisionCenter;
            }

            body.selectionShape = CollisionShape.Capsule;
            body.selectionCenter = center;
            body.SetCapsuleShapeSelectionExtents(radius.ToFloat(), height.ToFloat());
        }

        /// <summary>
        /// For physics, a capsule is a 2D circle of radius collisionExtents.X. Height only reaches
        /// the body through SetCapsuleShapeExtents. The body is created at the origin and then
        /// placed by Set at the entity's world position plus its projected collision center.
        /// </summary>
        private void SetCapsuleCollisionInternal(EntityInWorld entInWorld, out VoltBody body) {
            Fix radius = entInWorld.collisionExtents.X;
            Fix height = entInWorld.collisionExtents.Y;

            var shape = physicsSystemImpl.CreateCircleWorldSpace(FixVec2.Zero,
                radius,
                VoltConfig.DEFAULT_DENSITY, VoltConfig.DEFAULT_FRICTION, VoltConfig.DEFAULT_RESTITUTION);

            body = null;
            // Static and Trigger both get a static body. The trigger distinction survives only in
            // body.collisionType, set below.
            switch (entInWorld.collisionType) {
                case CollisionType.Static:
                case CollisionType.Trigger:
                    body = physicsSystemImpl.CreateStaticBody(FixVec2.Zero, Fix.Zero, entInWorld.entityHandle,
                        new VoltShape[] {shape});
                    break;
                case CollisionType.Dynamic:
                    body = physicsSystemImpl.CreateDynamicBody(FixVec2.Zero, Fix.Zero, entInWorld.entityHandle,
                        new VoltShape[] {shape});
                    break;
            }

            body.collisionType = entInWorld.collisionType;
            body.collisionShape = CollisionShape.Capsule;
            body.collisionCenter = entInWorld.collisionCenter;
            body.collisionFilterFlags = entInWorld.collisionFilterFlags;
            body.collisionIsFilteredPerUnit = entInWorld.collisionIsFilteredPerUnit;
            // Copies the entity's list of units allowed to collide into the body's own collection.
            // Later changes go through Add/RemoveEntityCollisionAllowedForUnit.
            entInWorld.collisionUnitsAllowedToCollide.ShallowCopyTo(body.collisionUnitsAllowedToCollide);
            body.SetCapsuleShapeExtents(radius.ToFloat(), height.ToFloat());
            // Rotation is converted to radians and negated. SetEntityRotation uses the same sign
            // convention.
            body.Set(entInWorld.worldPosition + entInWorld.collisionCenter.ToFixVec2(), -entInWorld.rotation.ToRadians());
        }

        /// <summary>
        /// Stores box selection data on the body, taking center and extents from the override when
        /// one is used, otherwise from the collision fields.
        /// </summary>
        private void SetBoxSelectionCollisionInternal(EntityInWorld entInWorld, VoltBody body) {
            FixVec3 collisionCenter, collisionExtents;
            if (entInWorld.useSelectionShapeOverride) {
                collisionCenter = entInWorld.selectionShapeOverride.CollisionCenter;
                collisionExtents = entInWorld.selectionShapeOverride.Extents;
            } else {
                collisionCenter = entInWorld.collisionCenter;
                collisionExtents = entInWorld.collisionExtents;
            }

            body.selectionShape = CollisionShape.Box;
            body.selectionCenter = collisionCenter;
            body.SetBoxSelectionShapeExtents(collisionExtents.ToFloat3());
        }

        /// <summary>
        /// Builds a rectangle in the 2D plane from collisionExtents X and Z, used as half-sizes.
        /// The order is (-x, z), (x, z), (x, -z), (-x, -z). For example, extents X=1, Z=2 give a 2
        /// by 4 box centered on the body. Creation, placement and the copied fields then follow the
        /// same steps as the capsule.
        /// </summary>
        private void SetBoxCollisionInternal(EntityInWorld entInWorld, out VoltBody body) {
            FixVec2[] vertices = new[] {
                new FixVec2(-entInWorld.collisionExtents.X, entInWorld.collisionExtents.Z),
                new FixVec2(entInWorld.collisionExtents.X, entInWorld.collisionExtents.Z),
                new FixVec2(entInWorld.collisionExtents.X, -entInWorld.collisionExtents.Z),
                new FixVec2(-entInWorld.collisionExtents.X, -entInWorld.collisionExtents.Z),
            };
            var shape = physicsSystemImpl.CreatePolygonWorldSpace(vertices, VoltConfig.DEFAULT_DENSITY,
                VoltConfig.DEFAULT_FRICTION, VoltConfig.DEFAULT_RESTITUTION);

            body = null;
            switch (entInWorld.collisionType) {
                case CollisionType.Static:
                case CollisionType.Trigger:
                    body = physicsSystemImpl.CreateStaticBody(FixVec2.Zero, Fix.Zero, entInWorld.entityHandle,
                        new VoltShape[] {shape});
                    break;
                case CollisionType.Dynamic:
                    body = physicsSystemImpl.CreateDynamicBody(FixVec2.Zero, Fix.Zero, entInWorld.entityHandle,
                        new VoltShape[] {shape});
                    break;
            }

            body.collisionType = entInWorld.collisionType;
            body.collisionShape = CollisionShape.Box;
            body.collisionCenter = entInWorld.collisionCenter;
            body.collisionFilterFlags = entInWorld.collisionFilterFlags;
            body.collisionIsFilteredPerUnit = entInWorld.collisionIsFilteredPerUnit;
            entInWorld.collisionUnitsAllowedToCollide.ShallowCopyTo(body.collisionUnitsAllowedToCollide);
            body.SetBoxShapeExtents(entInWorld.collisionExtents.ToFloat3());
            body.Set(entInWorld.worldPosition + entInWorld.collisionCenter.ToFixVec2(), -entInWorld.rotation.ToRadians());
        }

        /// <summary>
        /// Removes the entity's body if there is one. Unknown handles are ignored, and a later
        /// SetEntityCollision can rebuild the body.
        /// </summary>
        public void RemoveEntityCollision(EntityHandle entityHandle) {
            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) && body != null) {
                physicsSystemImpl.RemoveBody(body);
            }
        }

        /// <summary>
        /// Teleports the body. Linear velocity is zeroed first so the body arrives at rest instead
        /// of keeping motion from before.
        /// </summary>
        public void SetEntityCollisionPosition(EntityHandle entityHandle, FixVec2 atPos) {
            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) && body != null) {
                body.LinearVelocity = FixVec2.Zero;
                body.SetPosition(atPos);
            }
        }

        /// <summary>
        /// Returns Zero for an entity without a body, which cannot be told apart from a body at the
        /// origin. GetHasEntity separates the two.
        /// </summary>
        public FixVec2 GetEntityCollisionPosition(EntityHandle entityHandle) {
            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) && body != null) {
                return body.Position;
            }

            return FixVec2.Zero;
        }

        /// <summary>
        /// Moves the body toward moveToPosition through the world's MovePosition. The returned
        /// position is where the body actually ended up, which can fall short of the target.
        /// Touched entities go into contactResults.
        /// </summary>
        public bool MoveEntityCollisionPosition(
            EntityHandle entityHandle,
            FixVec2 moveToPosition, Fix deltaTime,
            out FixVec2 moveToPosResult,
            List<EntityHandle> contactResults
        ) {
            using (ProfilingUtils.Sample _ = new ProfilingUtils.Sample("WorldStatePhysics.MoveEntityCollisionPosition", "")) {
                if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) && body != null) {
                    physicsSystemImpl.MovePosition(body, moveToPosition, deltaTime, true, contactResults);
                    moveToPosResult = body.Position;
                    return true;
                }

                moveToPosResult = FixVec2.Zero;
                return false;
            }
        }

        /// <summary>
        /// Runs the same move as MoveEntityCollisionPosition from startPosition, reads where it
        /// would end, then puts the body back at its original position. The caller gets the result
        /// without the body's position changing.
        /// </summary>
        public bool TestMoveEntityCollisionPosition(
            EntityHandle entityHandle,
            FixVec2 startPosition, FixVec2 moveToPosition, Fix deltaTime,
            out FixVec2 moveToPosResult,
            List<EntityHandle> contactResults
        ) {
            using (ProfilingUtils.Sample _ = new ProfilingUtils.Sample("WorldStatePhysics.TestMoveEntityCollisionPosition", "")) {
                if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) && body != null) {
                    FixVec2 origPos = body.Position;
                    body.SetPosition(startPosition);
                    physicsSystemImpl.MovePosition(body, moveToPosition, deltaTime, true, contactResults);
                    moveToPosResult = body.Position;
                    body.SetPosition(origPos);
                    return true;
                }

                moveToPosResult = FixVec2.Zero;
                return false;
            }
        }

        /// <summary>
        /// Uses the same degrees-to-radians conversion and negation as body creation, so rotations
        /// set here match the ones given at spawn.
        /// </summary>
        public void SetEntityRotation(EntityHandle entityHandle, Fix rotation) {
            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) && body != null) {
                body.SetRotation(-rotation.ToRadians());
            }
        }

        /// <summary>
        /// A body with exactly one circle shape returns that circle's radius. Any other body
        /// returns the distance from its AABB center to its top-right corner. For example, a 2 by 4
        /// AABB gives √(1²+2²) ≈ 2.236. An unknown entity gives zero.
        /// </summary>
        public Fix GetEntityCollisionRadius(EntityHandle entityHandle) {
            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) && body != null) {
                if (body.shapeCount == 1 && body.shapes[0] is VoltCircle circle) {
                    return circle.radius;
                }

                return (body.AABB.Center - body.AABB.TopRight).GetMagnitude();
            }

            return Fix.Zero;
        }

        /// <summary>
        /// Replaces the body's filter flags. This has no effect if the entity has no body.
        /// </summary>
        public void SetEntityCollisionFilterFlags(EntityHandle entityHandle, CollisionFilterFlags flags) {
            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) &&
                body != null) {
                body.collisionFilterFlags = flags;
            }
        }

        /// <summary>
        /// Returns false with CollisionFilterFlags.None when the entity has no body.
        /// </summary>
        public bool TryGetEntityCollisionFilterFlags(EntityHandle entityHandle, out CollisionFilterFlags flags) {
            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) &&
                body != null) {
                flags = body.collisionFilterFlags;
                return true;
            }

            flags = CollisionFilterFlags.None;
            return false;
        }

        /// <summary>
        /// Toggles whether the body checks its own list of units allowed to collide. The list is
        /// kept by the two methods below.
        /// </summary>
        public void SetEntityCollisionIsFilteredPerUnit(EntityHandle entityHandle, bool collisionIsFilteredPerUnit) {
            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) &&
                body != null) {
                body.collisionIsFilteredPerUnit = collisionIsFilteredPerUnit;
            }
        }

        public void AddEntityCollisionAllowedForUnit(EntityHandle entityHandle, EntityHandle collidingUnitHandleToAdd) {
            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) &&
                body != null) {
                body.collisionUnitsAllowedToCollide.Add(collidingUnitHandleToAdd);
            }
        }

        public void RemoveEntityCollisionAllowedForUnit(EntityHandle entityHandle,
            EntityHandle collidingUnitHandleToRemove) {
            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) &&
                body != null) {
                body.collisionUnitsAllowedToCollide.Remove(collidingUnitHandleToRemove);
            }
        }

        /// <summary>
        /// 2D fixed-point ray from origin to destination. The world's RayCast writes the hit
        /// straight into result.
        /// </summary>
        public bool Raycast2D(FixVec2 origin, FixVec2 destination, ref RaycastResult result) {
            VoltRayCast rayCast = new VoltRayCast(origin, destination);
            if (physicsSystemImpl.RayCast(ref rayCast, ref result, null, 0)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as the destination form, but the ray is given as direction plus distance.
        /// </summary>
        public bool Raycast2D(FixVec2 origin, FixVec2 direction, Fix distance, ref RaycastResult result) {
            VoltRayCast rayCast = new VoltRayCast(origin, direction, distance);
            if (physicsSystemImpl.RayCast(ref rayCast, ref result, null, 0)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fixed-point 3D variant. It converts origin and direction to floats before handing them
        /// to the world's RayCast3D.
        /// </summary>
        public bool Raycast3D(
            FixVec3 origin,
            FixVec3 direction,
            ref RaycastResult3D result
        ) {
            if (physicsSystemImpl.RayCast3D(
                    true,
                    origin.ToFloat3(),
                    direction.ToFloat3(), ref result, null
                )
               ) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sweeps a circle of the given radius from origin to destination. The world reports into a
        /// VoltRayResult, which CopyRecastResult then turns into the game's RaycastResult.
        /// </summary>
        public bool SphereCast2D(FixVec2 origin, FixVec2 destination, Fix radius,
            ref RaycastResult result) {
            VoltRayCast rayCast = new VoltRayCast(origin, destination);
            VoltRayResult rayResult = new VoltRayResult();
            if (physicsSystemImpl.CircleCast(ref rayCast, radius, ref rayResult, null, 0)) {
                CopyRecastResult(ref rayCast, ref rayResult, ref result);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Direction-and-distance form of the circle sweep, with the same conversion of the result.
        /// </summary>
        public bool SphereCast2D(FixVec2 origin, FixVec2 direction, Fix distance, Fix radius,
            ref RaycastResult result) {
            VoltRayCast rayCast = new VoltRayCast(origin, direction, distance);
            VoltRayResult rayResult = new VoltRayResult();
            if (physicsSystemImpl.CircleCast(ref rayCast, radius, ref rayResult, null, 0)) {
                CopyRecastResult(ref rayCast, ref rayResult, ref result);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The entity handle comes from the body of the hit shape, or is InvalidEntity when no
        /// shape was hit. The hit point is rebuilt from the ray and the reported distance.
        /// </summary>
        private void CopyRecastResult(ref VoltRayCast rayCast, ref VoltRayResult source,
            ref RaycastResult destination) {
            destination.EntityHandle = source.Shape != null ? source.Shape.Body.EntityHandle : EntityHandle.InvalidEntity;
            destination.Hit = source.IsValid;
            destination.Distance = source.Distance;
            destination.Position = source.ComputePoint(ref rayCast);
            destination.Normal = source.Normal;
        }

        /// <summary>
        /// Coarse overlap test. It queries a circle at atPosition whose radius is the magnitude of
        /// the body's AABB extent. For example, extent (1, 2) gives radius √5. It adds every found
        /// entity except the queried one itself. Entities without a body give an empty list and
        /// false.
        /// </summary>
        public bool OverlapEntityCollision2DAtPosition(EntityHandle entityHandle, FixVec2 atPosition,
            List<EntityHandle> contactResults) {
            contactResults.Clear();

            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) && body != null) {
                VoltBuffer<VoltBody> foundBodies = physicsSystemImpl.QueryCircle(
                    atPosition,
                    body.AABB.Extent.GetMagnitude(),
                    null,
                    0);
                for (int i = 0; i < foundBodies.Count; i++) {
                    if (foundBodies[i].EntityHandle != entityHandle) {
                        contactResults.Add(foundBodies[i].EntityHandle);
                    }
                }
            }

            return contactResults.Count > 0;
        }

        public bool OverlapEntityCollision2D(EntityHandle entityHandle, List<EntityHandle> contactResults) {
            contactResults.Clear();

            if (physicsSystemImpl.TryGetCollisionBodyForEntity(entityHandle, out var body) && body != null) {
                // Reuses the position-based query at the body's current position. That call clears
                // the list again before filling it.
                OverlapEntityCollision2DAtPosition(entityHandle, body.Position, contactResults);
            }

            return contactResults.Count > 0;
        }

        /// <summary>
        /// Collects every entity the world's circle query returns at center. Nothing is excluded,
        /// so a body at center appears in the list too.
        /// </summary>
        public bool OverlapSphereCollision2D(FixVec2 center, Fix radius, List<EntityHandle> contactResults) {
            contactResults.Clear();

            VoltBuffer<VoltBody> foundBodies =
                physicsSystemImpl.QueryCircle(center, radius, null, 0);
            for (int i = 0; i < foundBodies.Count; i++) {
                contactResults.Add(foundBodies[i].EntityHandle);
            }

            return contactResults.Count > 0;
        }

        /// <summary>
        /// Collects entities from a circle query at center whose radius argument is twice the
        /// length of halfExtents. For example, halfExtents (3, 4) give 10.
        /// </summary>
        public bool OverlapBoxCollision2D(FixVec2 center, FixVec2 halfExtents, Fix rotation,
            List<EntityHandle> contactResults) {
            contactResults.Clear();

            Fix diameter = 2 * halfExtents.GetMagnitude();
            VoltBuffer<VoltBody> foundBodies = physicsSystemImpl.QueryCircle(
                center,
                diameter,
                null,
                0);
            for (int i = 0; i < foundBodies.Count; i++) {
                contactResults.Add(foundBodies[i].EntityHandle);
            }

            return contactResults.Count > 0;
        }

        /// <summary>
        /// Collects every entity whose body the world's QueryPoint reports at the given point.
        /// </summary>
        public bool OverlapPointCollision2D(FixVec2 point, List<EntityHandle> contactResults) {
            contactResults.Clear();
            VoltBuffer<VoltBody> foundBodies = physicsSystemImpl.QueryPoint(point, null, 0);
            for (int i = 0; i < foundBodies.Count; i++) {
                contactResults.Add(foundBodies[i].EntityHandle);
            }

            return contactResults.Count > 0;
        }

        /// <summary>
        /// Returns the point the mover should go to so that it stops separation short of the
        /// destination. It returns Zero when the mover has no body. It returns the mover's own
        /// position when the destination has no body, when both positions coincide, or when the ray
        /// misses. The coincident check also guards the division by fullDistance below.
        /// </summary>
        public FixVec2 GetPositionToMoveEntityToOtherEntity(EntityHandle moverEntHandle, EntityHandle destEntHandle,
            Fix separation,
            bool ignoreColliders) {
            using (ProfilingUtils.Sample _ = new ProfilingUtils.Sample("WorldStatePhysics.GetPositionToMoveEntityToOtherEntity", "")) {
                if (!physicsSystemImpl.TryGetCollisionBodyForEntity(moverEntHandle, out var moverBody) ||
                    moverBody == null) {
                    return FixVec2.Zero;
                }

                if (!physicsSystemImpl.TryGetCollisionBodyForEntity(destEntHandle, out var destBody) ||
                    destBody == null) {
                    return moverBody.Position;
                }

                FixVec2 moverPos = moverBody.Position;
                FixVec2 destPos = destBody.Position;

                Fix fullDistance = (destPos - moverPos).GetMagnitude();
                if (Fix.Approximately(fullDistance, Fix.Zero)) {
                    return moverBody.Position;
                }

                Fix clampedDistance;
                // Only destBody is ray-cast, so the hit distance is measured to the destination's
                // surface and other bodies in between never stop the ray. Half the mover's AABB
                // height is then subtracted along with separation. For example, a hit at 8 with
                // height 2 and separation 3 gives 8 - 1 - 3 = 4.
                if (!ignoreColliders) {
                    VoltRayCast rayCast = new VoltRayCast(moverPos, destPos);
                    RaycastResult result = new RaycastResult();
                    if (!destBody.RayCast(ref rayCast, ref result)) {
                        return moverBody.Position;
                    }

                    Fix moverExtentsDiameter = moverBody.AABB.Height / 2;
                    clampedDistance = result.Distance - moverExtentsDiameter - separation;
                } else {
                    // Ignoring colliders measures from center to center. For example, mover (0,0),
                    // destination (10,0) and separation 3 give 7.
                    clampedDistance = fullDistance - separation;
                }

                // Clamping at zero means a mover already within range stays put instead of backing
                // away. The full offset is then scaled by clampedDistance / fullDistance. For
                // example, (10,0) × 0.7 gives a move of (7,0).
                clampedDistance = FixMath.Max(Fix.Zero, clampedDistance);
                FixVec2 direction = (destPos - moverPos) * (clampedDistance / fullDistance);
                return moverBody.Position + direction;
            }
        }

        public void DebugGizmoDraw(EntityHandle entityHandle) {
        }

        public bool DebugGetCollisionData(
            EntityHandle entityHandle,
            out LansaLix.Ares.SharedSOs.CollisionData collisionData
        ) {
            collisionData = LansaLix.Ares.SharedSOs.CollisionData.Empty;
            return false;
        }

        public bool DebugGetSelectionCollisionData(
            EntityHandle entityHandle,
            out SelectionShapeOverride selectionShapeOverrideData
        ) {
            selectionShapeOverrideData = new SelectionShapeOverride();
            return false;
        }
    }
}
