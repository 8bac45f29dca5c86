/*
 * Keeps per-entity board state in a list of EntityInWorld records: positions, rotation, scale,
 * goal, moving flag, collision shape and per-unit collision filters. It mirrors the
 * collision-related parts into a WorldStatePhysics instance. Lookups go through a handle cache
 * filled by the InitCache callback, so adding or removing an entity updates both the list and the
 * cache, and replacing the list clears the cache. Setters change the record and forward
 * collision-relevant changes to physics, while moves ask physics first and store only the position
 * it reports. Only the list is serialized, copied and hashed; the cache and physics are rebuilt
 * from it instead.
 */
using System;
using System.Collections.Generic;
using FixedPointy;
using FlatBuffers;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Implements its own nested IReadonly so read-only callers can hold the same instance without
    /// reaching the mutating methods.
    /// </summary>
    public class WorldBoardDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, WorldBoardDB.IReadonly
    {
        #region flatbuffers support

        /// <summary>
        /// Table view with one field, a vector of EntityInWorld tables stored in slot 0 (vtable
        /// offset 4).
        /// </summary>
        public struct FbWorldBoardDB : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldBoardDB GetRootAsFbWorldBoardDB(ByteBuffer _bb) { return GetRootAsFbWorldBoardDB(_bb, new FbWorldBoardDB()); }
            /// <summary>
            /// The root offset is read as an int at the buffer's current position and added to that
            /// position to reach the table.
            /// </summary>
            public static FbWorldBoardDB GetRootAsFbWorldBoardDB(ByteBuffer _bb, FbWorldBoardDB obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldBoardDB __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }
        
            /// <summary>
            /// Each element is a 4-byte offset followed through __indirect; when the field is
            /// absent, this returns null and the length reads 0.
            /// </summary>
            public EntityInWorld.FbEntityInWorld? WorldEntityPositions(int j) { int o = __p.__offset(4); return o != 0 ? (EntityInWorld.FbEntityInWorld?)(new EntityInWorld.FbEntityInWorld()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int WorldEntityPositionsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
            public static Offset<FbWorldBoardDB> CreateFbWorldBoardDB(FlatBufferBuilder builder, IFlatBufferContext context,
                VectorOffset worldEntityPositionsOffset = default(VectorOffset))
            {
                builder.StartTable(1);
                AddWorldEntityPositions(builder, worldEntityPositionsOffset);
                return EndFbWorldBoardDB(builder);
            }

            public static void StartFbWorldBoardDB(FlatBufferBuilder builder) { builder.StartTable(1); }
            public static void AddWorldEntityPositions(FlatBufferBuilder builder, VectorOffset worldEntityPositionsOffset) { builder.AddOffset(0, worldEntityPositionsOffset.Value, 0); }
            /// <summary>
            /// Offsets are added from the last element to the first because the builder writes
            /// backward, which leaves element 0 first in the finished vector; the Block variant
            /// adds the array as it is.
            /// </summary>
            public static VectorOffset CreateWorldEntityPositionsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<EntityInWorld.FbEntityInWorld>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateWorldEntityPositionsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<EntityInWorld.FbEntityInWorld>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartWorldEntityPositionsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<FbWorldBoardDB> EndFbWorldBoardDB(FlatBufferBuilder builder) {
                return new Offset<FbWorldBoardDB>(builder.EndTable());
            }
            public WorldBoardDB UnPack() {
                var _o = new WorldBoardDB();
                return this.UnPackTo(_o);
            }
            /// <summary>
            /// Replaces the target's list outright. A null element in the buffer becomes a null
            /// entry in the list. The handle cache is cleared; the physics system of the target is
            /// not updated here.
            /// </summary>
            public WorldBoardDB UnPackTo(WorldBoardDB _o) {
                // Clearing the cache before the list is replaced stops lookups from returning
                // records of the previous list.
                _o.worldEntityPositionsCache.Clear();
                _o.worldEntityPositions = new List<EntityInWorld>();
                for (var _j = 0; _j < this.WorldEntityPositionsLength; ++_j) {_o.worldEntityPositions.Add(this.WorldEntityPositions(_j).HasValue ? this.WorldEntityPositions(_j).Value.UnPack() : null);}
                return _o;
            }
            
            
            /// <summary>
            /// Null entries are handed to EntityInWorld's Pack as they are. A null list writes no
            /// vector, so it reads back with length 0 and unpacks to an empty list.
            /// </summary>
            public static Offset<FbWorldBoardDB> Pack(FlatBufferBuilder builder, WorldBoardDB _o, IFlatBufferContext context) { 
                if (_o == null) return default(Offset<FbWorldBoardDB>); 
                var _worldEntityPositions = default(VectorOffset);
                if (_o.worldEntityPositions != null) {
                    var __worldEntityPositions = new Offset<EntityInWorld.FbEntityInWorld>[_o.worldEntityPositions.Count];
                    for (var _j = 0; _j < __worldEntityPositions.Length; ++_j) { __worldEntityPositions[_j] = EntityInWorld.FbEntityInWorld.Pack(builder, _o.worldEntityPositions[_j], context); }
                    _worldEntityPositions = CreateWorldEntityPositionsVector(builder, context, __worldEntityPositions);
                }
                return CreateFbWorldBoardDB(
                    builder,
                    context,
                    _worldEntityPositions);
            }

        }
        #endregion // flatbuffers support

        /// <summary>
        /// Query-only surface; TestMoveEntityPosition asks physics for a result without storing
        /// anything.
        /// </summary>
        public interface IReadonly
        {
            bool GetHasEntity(EntityHandle entHandle);
            FixVec2 GetEntityInitialPosition(EntityHandle entHandle);
            FixVec2 GetEntityPosition(EntityHandle entHandle);
            Fix GetEntityRotation(EntityHandle entHandle);
            FixVec3 GetEntityScale(EntityHandle entHandle);
            bool GetEntityGoalPosition(EntityHandle entHandle, out FixVec2 goalPosition);
            bool GetEntityIsMoving(EntityHandle entHandle);
            WorldStatePhysics.IReadonly GetPhysicsRo();
            IEnumerable<EntityHandle> GetEntityInWorlds();
            bool TestMoveEntityPosition(EntityHandle entHandle, FixVec2 startPos, FixVec2 moveToPos, Fix deltaTime, out FixVec2 moveToPosResult, List<EntityHandle> contactResults = null);
            bool CanCollideWithEntity(EntityHandle entityHandleA, EntityHandle entityHandleB);
            bool HasCollisionFilterButZeroUnitsAllowedToCollide(EntityHandle entityHandle);
        }

        /// <summary>
        /// Holds records in registration order, and GetEntityInWorlds walks this order backward.
        /// </summary>
        private List<EntityInWorld> worldEntityPositions = new List<EntityInWorld>();
        
        /// <summary>
        /// Indexes this instance's own records by handle; CopyTo clears the target's cache rather
        /// than copying it, so the cache is refilled from the target's own list.
        /// </summary>
        [WsNotCopied]
        private readonly EntityHandleCache<EntityInWorld> worldEntityPositionsCache;
        /// <summary>
        /// Refilled from the records by CopyTo unless DontCopyPhysics is set.
        /// </summary>
        [WsNotCopied]
        private readonly WorldStatePhysics physicsSystem = new WorldStatePhysics();
        public WorldStatePhysics GetPhysics() => physicsSystem;
        public WorldStatePhysics.IReadonly GetPhysicsRo() => physicsSystem;

        public WorldBoardDB()
        {
            // The cache gets InitCache as its fill callback, which adds every record in the
            // current list under its handle.
            worldEntityPositionsCache = new EntityHandleCache<EntityInWorld>(InitCache);
        }
        
        public WorldBoardDB CopyTo(WorldBoardDB copyTo, WorldState.CopyOptions options = WorldState.CopyOptions.None)
        {
            // The target must own a separate list object; copying a list onto itself is flagged
            // through Log.Assert.
            Log.Assert(LogGroups.Networking, copyTo.worldEntityPositions != worldEntityPositions, $"{nameof(WorldBoardDB)}::{nameof(worldEntityPositions)} is the same reference");
            
            // Clearing first makes later lookups on the target reach the records it now holds, not
            // the ones it held before the copy.
            copyTo.worldEntityPositionsCache.Clear();
            worldEntityPositions.CopyTo(copyTo.worldEntityPositions);
            
            // When DontCopyPhysics is set, the target's physics is left as it was and may not
            // match the copied records.
            if (!options.HasFlag(WorldState.CopyOptions.DontCopyPhysics))
            {
                // Physics is emptied and then refilled with every copied record, including records
                // whose collision type is None.
                copyTo.physicsSystem.Clear();
                foreach (var entPosition in worldEntityPositions)
                {
                    copyTo.physicsSystem.SetEntityCollision(entPosition);
                }
            }
            
            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // Only the record list feeds the hash; the cache and physics system do not.
            hash.AdvanceList(worldEntityPositions);
            return hash.hash;
        }
        
        private void InitCache()
        {
            foreach (EntityInWorld entPosition in worldEntityPositions)
            {
                worldEntityPositionsCache.Add(entPosition.entityHandle, entPosition);
            }
        }

        /// <summary>
        /// The new record starts with zero vectors, a zero rotation value and unit scale. It is not
        /// registered with physics here; SetEntityCollision adds the collision later.
        /// </summary>
        public void RegisterEntity(EntityHandle entHandle)
        {
            Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle));
            
            var newEnt = new EntityInWorld(entHandle, FixVec2.Zero, FixVec2.Zero, Fix.Zero, FixVec3.One);
            worldEntityPositions.Add(newEnt);
            worldEntityPositionsCache.Add(newEnt.entityHandle, newEnt);
        }

        /// <summary>
        /// One pass over the list removes the handle from every other record's allowed-to-collide
        /// list and from physics, so no stale handle remains. The matching record, or the last one
        /// if the handle repeats, is then removed from physics, the list and the cache. An unknown
        /// handle gets only the cleanup.
        /// </summary>
        public void UnregisterEntity(EntityHandle entHandle)
        {
            int foundEntityIdx = -1;
            for (var i = 0; i < worldEntityPositions.Count; ++i)
            {
                var ent = worldEntityPositions[i];
                if (ent.entityHandle == entHandle)
                {
                    foundEntityIdx = i;
                }
                else
                {
                    RemoveEntityCollisionAllowedForUnit(ent, entHandle);
                }
            }

            if (foundEntityIdx >= 0)
            {
                var worldEntity = worldEntityPositions[foundEntityIdx];
                Log.Assert(LogGroups.Gameplay, worldEntity.entityHandle == entHandle);
            
                // The entity is removed from all three stores, so none of them still refers to it
                // afterward.
                physicsSystem.RemoveEntityCollision(worldEntity.entityHandle);
                worldEntityPositions.RemoveAt(foundEntityIdx);
                
                worldEntityPositionsCache.Remove(worldEntity.entityHandle);
            }
        }

        public bool GetHasEntity(EntityHandle entHandle)
        {
            // Passing false makes a missing entity an ordinary false result instead of an assert.
            return GetEntityInWorld(entHandle, false) != null;
        }
        
        /// <summary>
        /// Types other than Static, Dynamic and Trigger, and shapes other than Capsule or
        /// Box, are ignored without any change. For a capsule, Size.X is the radius and Size.Y is
        /// the height.
        /// </summary>
        public void SetEntityCollision(EntityHandle entHandle, SharedSOs.CollisionData data)
        {
            switch (data.Type)
            {
                case CollisionType.Static:
                case CollisionType.Dynamic:
                case CollisionType.Trigger:
                {
                    switch (data.Shape)
                    {
                        case CollisionShape.Capsule:
                        {
                            var size = data.Size.ToFixVec3();
                            SetEntityCapsuleCollision(entHandle, size.X, size.Y, data.Center.ToFixVec3(), data.Type);
                        }
                        break;
                        case CollisionShape.Box:
                        {
                            // The box path passes Extents, which are half sizes, not the full
                            // Size.
                            SetEntityBoxCollision(entHandle, data.Extents.ToFixVec3(), data.Center.ToFixVec3(), data.Type);
                        }
                        break;
                    }
                }
                break;
            }
        }

        public void SetEntityCapsuleCollision(EntityHandle entHandle, Fix radius, Fix height, FixVec3 center, CollisionType type)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                // A zero or negative radius or height becomes 1. Extents are stored as (radius,
                // height, radius); for example, radius 0.5 and height 2 give (0.5, 2, 0.5).
                Fix entityRadius = radius > Fix.Zero ? radius : Fix.One;
                Fix entityHeight = height > Fix.Zero ? height : Fix.One;
                ewp.collisionType = type;
                ewp.collisionShape = CollisionShape.Capsule;
                ewp.collisionCenter = center;
                ewp.collisionExtents = new FixVec3(entityRadius, entityHeight, entityRadius);
                // The record is fully updated before physics reads it, so physics sees the new
                // type, shape, center and extents together.
                physicsSystem.SetEntityCollision(ewp);
            }
        }

        public void SetEntityBoxCollision(EntityHandle entHandle, FixVec3 halfExtents, FixVec3 center, CollisionType type)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                // Each axis is replaced only when it is exactly zero, and negative values are
                // kept; for example, (0, 2, -1) becomes (1, 2, -1).
                FixVec3 extents = new FixVec3(halfExtents.X != Fix.Zero ? halfExtents.X : Fix.One,
                                              halfExtents.Y != Fix.Zero ? halfExtents.Y : Fix.One,
                                              halfExtents.Z != Fix.Zero ? halfExtents.Z : Fix.One);
                ewp.collisionType = type;
                ewp.collisionShape = CollisionShape.Box;
                ewp.collisionCenter = center;
                ewp.collisionExtents = extents;
                physicsSystem.SetEntityCollision(ewp);
            }

        }

        public void RemoveEntityCollision(EntityHandle entHandle)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                // The shape, center and extents stay on the record; only the type changes to None,
                // which is the state a later CopyTo passes to physics.
                ewp.collisionType = CollisionType.None;
                physicsSystem.RemoveEntityCollision(ewp.entityHandle);
            }
        }
        
        public void SetEntityInitialPosition(EntityHandle entHandle, FixVec2 atPos)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                ewp.initialPosition = atPos;
            }
        }

        public FixVec2 GetEntityInitialPosition(EntityHandle entHandle)
        {
            var ewp = GetEntityInWorld(entHandle);
            return ewp != null ? ewp.initialPosition : FixVec2.Zero;
        }
        
        public void SetEntityPosition(EntityHandle entHandle, FixVec2 atPos)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                ewp.worldPosition = atPos;
                // Physics gets the world position plus the 2D form of the collision center; for
                // example, position (3, 4) with a 2D center of (1, 0) puts the collider at (4, 4).
                physicsSystem.SetEntityCollisionPosition(entHandle, atPos + ewp.collisionCenter.ToFixVec2());
            }
        }

        public FixVec2 GetEntityPosition(EntityHandle entHandle)
        {
            var ewp = GetEntityInWorld(entHandle);
            return ewp != null ? ewp.worldPosition : FixVec2.Zero;
        }

        public bool MoveEntityPosition(EntityHandle entHandle, FixVec2 moveToPos, Fix deltaTime, out FixVec2 moveToPosResult, List<EntityHandle> contactResults = null)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                // Physics decides the move. The record takes the reported position only when
                // physics accepts it, and a rejected move leaves the record unchanged.
                if (physicsSystem.MoveEntityCollisionPosition(entHandle, moveToPos, deltaTime, out moveToPosResult, contactResults))
                {
                    ewp.worldPosition = moveToPosResult;
                    return true;
                }
            }

            // This is reached for a missing entity or a rejected move; either way the out value is
            // reset to zero, replacing anything physics wrote.
            moveToPosResult = FixVec2.Zero;
            return false;
        }
        
        /// <summary>
        /// Same query as MoveEntityPosition but from an explicit start position, and nothing is
        /// stored on the record.
        /// </summary>
        public bool TestMoveEntityPosition(EntityHandle entHandle, FixVec2 startPos, FixVec2 moveToPos, Fix deltaTime, out FixVec2 moveToPosResult, List<EntityHandle> contactResults = null)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                if (physicsSystem.TestMoveEntityCollisionPosition(entHandle, startPos, moveToPos, deltaTime, out moveToPosResult,
                        contactResults))
                {
                    return true;
                }
            }

            moveToPosResult = FixVec2.Zero;
            return false;
        }
        
        public void SetEntityRotation(EntityHandle entHandle, Fix rotation)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                ewp.rotation = rotation;
                // Rotation is mirrored to physics, while scale and the goal state are kept on the
                // record only.
                physicsSystem.SetEntityRotation(entHandle, rotation);
            }
        }
        
        public Fix GetEntityRotation(EntityHandle entHandle)
        {
            var ewp = GetEntityInWorld(entHandle);
            return ewp != null ? ewp.rotation : Fix.Zero;
        }
        
        public void SetEntityScale(EntityHandle entHandle, FixVec3 scale)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                ewp.scale = scale;
            }
        }
        
        public FixVec3 GetEntityScale(EntityHandle entHandle)
        {
            var ewp = GetEntityInWorld(entHandle);
            // A missing entity reports unit scale, the same as a newly registered one.
            return ewp != null ? ewp.scale : FixVec3.One;
        }
        
        public void SetEntityGoalPosition(EntityHandle entHandle, bool setMoveTowardGoal, FixVec2 setGoalPosition = default)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                ewp.moveTowardGoal = setMoveTowardGoal;
                // Turning the goal off with the default argument also resets the goal position to
                // zero.
                ewp.goalWorldPosition = setGoalPosition;
            }
        }
        
        public bool GetEntityGoalPosition(EntityHandle entHandle, out FixVec2 goalPosition)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                goalPosition = ewp.goalWorldPosition;
                // The stored goal position is returned even when the flag is false, so callers
                // should check the return value first.
                return ewp.moveTowardGoal;
            }
            goalPosition = FixVec2.Zero;
            return false;
        }

        public void SetEntityOverrideShape(EntityHandle entHandle, bool useOverrideShape, SelectionShapeOverride selectionShapeOverride = default)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                ewp.useSelectionShapeOverride = useOverrideShape;
                // Kept on the record only; physics is not told about the override shape.
                ewp.selectionShapeOverride = selectionShapeOverride;
            }
        }

        public void SetEntityCollisionFilterFlag(EntityHandle entHandle, CollisionFilterFlags flags, bool set)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                if (set)
                {
                    // Flags are OR-ed in or masked out; for example, 0101 with 0010 set gives
                    // 0111, and 0101 with 0100 cleared gives 0001. The full resulting set is then
                    // sent to physics.
                    ewp.collisionFilterFlags |= flags;
                }
                else
                {
                    ewp.collisionFilterFlags &= ~flags;
                }

                physicsSystem.SetEntityCollisionFilterFlags(entHandle, ewp.collisionFilterFlags);
            }
        }

        public void SetEntityCollisionIsFilteredPerUnit(EntityHandle entityHandle, bool collisionIsFilteredPerUnit)
        {
            var ewp = GetEntityInWorld(entityHandle);
            if (ewp != null)
            {
                ewp.collisionIsFilteredPerUnit = collisionIsFilteredPerUnit;
                physicsSystem.SetEntityCollisionIsFilteredPerUnit(entityHandle, collisionIsFilteredPerUnit);
            }
        }

        public void AddEntityCollisionAllowedForUnit(EntityHandle entityHandle, EntityHandle collidingUnitHandleToAdd)
        {
            var ewp = GetEntityInWorld(entityHandle);
            if (ewp != null)
            {
                // The contains check keeps each handle in the list once, and physics is told only
                // when the list actually changes.
                if (!ewp.collisionUnitsAllowedToCollide.Contains(collidingUnitHandleToAdd))
                {
                    ewp.collisionUnitsAllowedToCollide.Add(collidingUnitHandleToAdd);
                    physicsSystem.AddEntityCollisionAllowedForUnit(entityHandle, collidingUnitHandleToAdd);
                }
            }
        }

        public void RemoveEntityCollisionAllowedForUnit(EntityHandle entityHandle, EntityHandle collidingUnitHandleToRemove)
        {
            var ewp = GetEntityInWorld(entityHandle);
            if (ewp != null)
            {
                RemoveEntityCollisionAllowedForUnit(ewp, collidingUnitHandleToRemove);
            }
        }

        private void RemoveEntityCollisionAllowedForUnit(EntityInWorld entityInWorld, EntityHandle collidingUnitHandleToRemove)
        {
            // Remove returns true only when the handle was present, so physics is updated only on
            // a real removal.
            if (entityInWorld.collisionUnitsAllowedToCollide.Remove(collidingUnitHandleToRemove))
            {
                physicsSystem.RemoveEntityCollisionAllowedForUnit(entityInWorld.entityHandle, collidingUnitHandleToRemove);
            }
        }

        public void SetEntityIsMoving(EntityHandle entHandle, bool setIsMoving)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                ewp.isMoving = setIsMoving;
            }
        }

        public bool GetEntityIsMoving(EntityHandle entHandle)
        {
            var ewp = GetEntityInWorld(entHandle);
            if (ewp != null)
            {
                return ewp.isMoving;
            }
            return false;
        }

        private EntityInWorld GetEntityInWorld(EntityHandle forEntHandle, bool allowAssert = true)
        {
            // A cache miss asserts unless allowAssert is false, and then returns null for callers
            // to check.
            var ewp = worldEntityPositionsCache.Get(forEntHandle);
            if (ewp !=null)
            {
                return ewp;
            }

            if (allowAssert)
            {
                Log.Assert(LogGroups.Gameplay, false, $"Cannot find entity {forEntHandle} in {nameof(WorldBoardDB)}");
            }
            return null;
        }

        public IEnumerable<EntityHandle> GetEntityInWorlds()
        {
            // Iterates in reverse, so the most recently registered entity comes first.
            foreach (var ewp in CoreUtilShared.IterateInReverseOrder<EntityInWorld, EntityInWorld>(worldEntityPositions))
            {
                yield return ewp.GetEntityHandle();
            }
        }

        public bool HasCollisionFilterButZeroUnitsAllowedToCollide(EntityHandle entityHandle)
        {
            // An invalid handle returns false before the lookup, so it never triggers the
            // missing-entity assert.
            if (entityHandle.IsInvalid)
            {
                return false;
            }

            var ewp = GetEntityInWorld(entityHandle);
            if (ewp == null)
            {
                return false;
            }

            // This returns true when per-unit filtering is on and the allowed list is empty.
            // That is what the method name suggests.
            return ewp.collisionIsFilteredPerUnit && ewp.collisionUnitsAllowedToCollide.Count == 0;
        }

        public bool CanCollideWithEntity(EntityHandle entityHandleA, EntityHandle entityHandleB)
        {
            // Invalid handles return false without any lookup, while a valid but unknown handle
            // asserts and then returns false.
            if (entityHandleA.IsInvalid || entityHandleB.IsInvalid)
            {
                return false;
            }
            
            var colliderA = GetEntityInWorld(entityHandleA);
            var colliderB = GetEntityInWorld(entityHandleB);
            if (colliderA == null || colliderB == null)
            {
                return false;
            }

            // Both sides must allow the contact, and only per-unit filters are checked here. For
            // example, if A is filtered and allows {B}, and B is unfiltered, the result is true;
            // if A is filtered with an empty list, the result is false for every B.
            bool aCanCollideWithBFromFilter = !colliderA.collisionIsFilteredPerUnit || colliderA.collisionUnitsAllowedToCollide.Contains(entityHandleB);
            bool bCanCollideWithAFromFilter = !colliderB.collisionIsFilteredPerUnit || colliderB.collisionUnitsAllowedToCollide.Contains(entityHandleA);
            if (!aCanCollideWithBFromFilter || !bCanCollideWithAFromFilter)
            {
                return false;
            }

            return true;
        }
    }
}
