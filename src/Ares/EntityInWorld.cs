/*
 * Holds one entity's placement, collision setup, goal-movement state and optional selection shape,
 * and moves that state three ways. CopyTo overwrites another instance field by field,
 * GetVerifyHash feeds the fields into a running hash, and the nested FbEntityInWorld struct reads
 * and writes the same fields as a FlatBuffers table. Pack sends an instance through
 * CreateFbEntityInWorld to build a table, and UnPack or UnPackTo rebuild an instance from a buffer
 * view. The selection override is copied and hashed only while its flag is set, but Pack writes it
 * whatever the flag. A new field has to be added to the copy, the hash, Pack,
 * CreateFbEntityInWorld, its own Add method with a new slot, and UnPackTo, or those paths will
 * disagree about the entity.
 */
using System;
using System.Collections.Generic;

using FixedPointy;
using LansaLix.Ares;

namespace LansaLix.Ares {
    public class EntityInWorld : IVerifyHash, ICopyTo<EntityInWorld>
    {
        #region == public data ============================================

        /// <summary>
        /// Starts as the invalid handle, so an instance built with the parameterless constructor
        /// refers to no entity until a handle is assigned or unpacked.
        /// </summary>
        public EntityHandle entityHandle = EntityHandle.InvalidEntity;
        public FixVec2 initialPosition;

        public FixVec2 worldPosition;
        public Fix rotation;
        /// <summary>
        /// Defaults to One rather than zero. UnPackTo still sets default(FixVec3) when a buffer
        /// carries no scale, so an unpacked instance does not keep this default.
        /// </summary>
        public FixVec3 scale = FixVec3.One;
        
        public CollisionType collisionType;
        public CollisionShape collisionShape;
        public FixVec3 collisionCenter;
        public FixVec3 collisionExtents;
        /// <summary>
        /// Created empty so CopyTo and Pack always have a list to work with. Pack writes the vector
        /// only when this is non-null, and an empty list still produces an empty vector.
        /// </summary>
        public List<EntityHandle> collisionUnitsAllowedToCollide = new List<EntityHandle>();

        public bool moveTowardGoal = false;
        public FixVec2 goalWorldPosition = FixVec2.Zero;

        public CollisionFilterFlags collisionFilterFlags;

        // false means selection shape is collision shape
        // true means we want a different selection shape than collision shape
        public bool useSelectionShapeOverride;
        /// <summary>
        /// Meaningful only while useSelectionShapeOverride is true. CopyTo and GetVerifyHash ignore
        /// it otherwise, so a value left here with the flag off does not reach a copy or change the
        /// hash.
        /// </summary>
        public SelectionShapeOverride selectionShapeOverride;

        public bool collisionIsFilteredPerUnit;

        public bool isMoving;

        #endregion //public data

        #region == interface ============================================

        /// <summary>
        /// The Get methods hand out the field values directly. The fields are public too, so these
        /// are a read path rather than the only access.
        /// </summary>
        public EntityHandle GetEntityHandle() { return entityHandle; }
        public FixVec2 GetInitialPosition() { return initialPosition; }
        public FixVec2 GetWorldPosition() { return worldPosition; }
        public Fix GetRotation() { return rotation; }
        public FixVec3 GetScale() { return scale; }

        public CollisionType GetCollisionType() { return collisionType; }
        public CollisionShape GetCollisionShape() { return collisionShape; }
        public FixVec3 GetCollisionCenter() { return collisionCenter; }
        public FixVec3 GetCollisionExtents() { return collisionExtents; }
        public CollisionFilterFlags GetCollisionFilterFlags() { return collisionFilterFlags; }
        public bool GetCollisionIsFilteredPerUnit() { return collisionIsFilteredPerUnit; }
        /// <summary>
        /// Returns the same list object as a read-only view, so later changes to the field's
        /// contents show through to callers holding it.
        /// </summary>
        public IReadOnlyList<EntityHandle> GetCollisionUnitsAllowedToCollide() { return collisionUnitsAllowedToCollide; }

        public bool IsMoving() { return isMoving; }

        public bool GetUseSelectionShapeOverride() { return useSelectionShapeOverride; }

        /// <summary>
        /// Wraps the struct in a nullable that always has a value, even when the override flag is
        /// false. Callers must check GetUseSelectionShapeOverride to know whether the value
        /// applies.
        /// </summary>
        public SelectionShapeOverride? GetSelectionShapeOverride() { return selectionShapeOverride; }

        #endregion // interface

        #region == constructor ===========================================

        public EntityInWorld()
        { }

        /// <summary>
        /// Sets only the handle and transform. Collision settings, goal movement, the moving flag
        /// and the selection override keep their field defaults.
        /// </summary>
        public EntityInWorld(EntityHandle setEntHandle, FixVec2 setInitialPosition, FixVec2 setWorldPosition, Fix setRotation, FixVec3 setScale)
        {
            entityHandle = setEntHandle;
            initialPosition = setInitialPosition;
            worldPosition = setWorldPosition;
            rotation = setRotation;
            scale = setScale;
        }

        #endregion // constructor

        #region == copy ==================================================

        /// <summary>
        /// Writes every field into copyTo and returns that same instance, so a pooled object can be
        /// reused without allocating. Value fields are assigned directly. The allowed-collider list
        /// is filled through CoreUtilShared.ShallowCopyTo, which keeps copyTo's own list object.
        /// </summary>
        public EntityInWorld CopyTo(EntityInWorld copyTo)
        {
            copyTo.entityHandle = entityHandle;
            copyTo.initialPosition = initialPosition;
            copyTo.worldPosition = worldPosition;
            copyTo.moveTowardGoal = moveTowardGoal;
            copyTo.goalWorldPosition = goalWorldPosition;
            copyTo.rotation = rotation;
            copyTo.scale = scale;

            copyTo.collisionType = collisionType;
            copyTo.collisionShape = collisionShape;
            copyTo.collisionCenter = collisionCenter;
            copyTo.collisionExtents = collisionExtents;
            copyTo.collisionFilterFlags = collisionFilterFlags;
            
            copyTo.collisionIsFilteredPerUnit = collisionIsFilteredPerUnit;
            // Passes copyTo's existing list as the destination instead of assigning ours, so the
            // two instances do not end up sharing one list.
            CoreUtilShared.ShallowCopyTo( collisionUnitsAllowedToCollide, copyTo.collisionUnitsAllowedToCollide );

            copyTo.isMoving = isMoving;

            copyTo.useSelectionShapeOverride = useSelectionShapeOverride;
            // When the flag is false, copyTo keeps whatever override it held before. That value is
            // ignored anyway, because the flag copied just above is false.
            if (useSelectionShapeOverride)
            {
                copyTo.selectionShapeOverride = selectionShapeOverride;
            }

            return copyTo;
        }

        #endregion // copy

        #region == verify hash ============================================

        /// <summary>
        /// Advances the caller's hash with each field in a fixed order and returns the running
        /// value, so several objects can be chained into one hash. Two instances give equal results
        /// only if every field matches in this order, which lets their states be compared.
        /// Reordering these calls changes every hash.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(entityHandle);
            hash.Advance(initialPosition);

            hash.Advance(worldPosition);
            hash.Advance(rotation);
            hash.Advance(scale);

            // The enums are narrowed to a byte here and in Pack, so their values must stay within
            // 0–255. Anything larger would be truncated and collide with a smaller value.
            hash.Advance((byte)collisionType);
            hash.Advance((byte)collisionShape);
            hash.Advance(collisionCenter);
            hash.Advance(collisionExtents);
            // moveTowardGoal is fed in as the int 1 or 0. The other booleans use the bool
            // overload, so changing this call changes the hash even for identical state.
            hash.Advance(moveTowardGoal ? 1 : 0);
            hash.Advance(goalWorldPosition);

            hash.Advance((int)collisionFilterFlags);

            hash.Advance(collisionIsFilteredPerUnit);
            hash.AdvanceStructList(collisionUnitsAllowedToCollide);

            hash.Advance(isMoving);

            hash.Advance(useSelectionShapeOverride);
            // Hashing the override only under the flag matches CopyTo. An instance and its copy
            // therefore hash equal even if the skipped override values differ.
            if (useSelectionShapeOverride)
            {
                hash.AdvanceStruct(selectionShapeOverride);
            }

            return hash.hash;
        }

        #endregion // verify hash
        

        /// <summary>
        /// A zero-copy view over a FlatBuffers table. Each property looks up its field's vtable
        /// entry and reads straight from the buffer, so nothing is decoded until UnPack or UnPackTo
        /// is called.
        /// </summary>
        public struct FbEntityInWorld : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbEntityInWorld GetRootAsFbEntityInWorld(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbEntityInWorld(_bb, new FbEntityInWorld()); }

            /// <summary>
            /// The buffer starts with an int offset to the root table. Adding the current Position
            /// turns that offset into the table's absolute location.
            /// </summary>
            public static FbEntityInWorld GetRootAsFbEntityInWorld(FlatBuffers.ByteBuffer _bb, FbEntityInWorld obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }

            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbEntityInWorld __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// The vtable offset for slot n is 4 + 2n, so slot 0 (entity handle) is at 4 and slot
            /// 16 (selection override) is at 36. A result of 0 means the field was not written, and
            /// the property returns null.
            /// </summary>
            public LansaLix.Ares.EntityHandle.FbEntityHandle? EntityHandle { get { int o = __p.__offset(4); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.FixVec2.FbFixVec2? InitialPosition { get { int o = __p.__offset(6); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.FixVec2.FbFixVec2? WorldPosition { get { int o = __p.__offset(8); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.Fix.FbFix? Rotation { get { int o = __p.__offset(10); return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.FixVec3.FbFixVec3? Scale { get { int o = __p.__offset(12); return o != 0 ? (FixedPointy.FixVec3.FbFixVec3?)(new FixedPointy.FixVec3.FbFixVec3()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Scalars that were not written read back as their schema default, 0 or false, instead
            /// of null. This is because the builder skips values equal to their default.
            /// </summary>
            public byte CollisionType { get { int o = __p.__offset(14); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public byte CollisionShape { get { int o = __p.__offset(16); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public FixedPointy.FixVec3.FbFixVec3? CollisionCenter { get { int o = __p.__offset(18); return o != 0 ? (FixedPointy.FixVec3.FbFixVec3?)(new FixedPointy.FixVec3.FbFixVec3()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.FixVec3.FbFixVec3? CollisionExtents { get { int o = __p.__offset(20); return o != 0 ? (FixedPointy.FixVec3.FbFixVec3?)(new FixedPointy.FixVec3.FbFixVec3()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public int CollisionFilterFlags { get { int o = __p.__offset(22); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public bool CollisionIsFilteredPerUnit { get { int o = __p.__offset(24); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            /// <summary>
            /// Each element is an inline 4-byte struct, so element j sits at vector start + j*4.
            /// For example, j = 2 is at +8. No bounds check is made against
            /// CollisionUnitsAllowedToCollideLength.
            /// </summary>
            public LansaLix.Ares.EntityHandle.FbEntityHandle? CollisionUnitsAllowedToCollide(int j) { int o = __p.__offset(26); return o != 0 ? (LansaLix.Ares.EntityHandle.FbEntityHandle?)(new LansaLix.Ares.EntityHandle.FbEntityHandle()).__assign(__p.__vector(o) + j * 4, __p.bb) : null; }
            public int CollisionUnitsAllowedToCollideLength { get { int o = __p.__offset(26); return o != 0 ? __p.__vector_len(o) : 0; } }
            public bool MoveTowardGoal { get { int o = __p.__offset(28); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public FixedPointy.FixVec2.FbFixVec2? GoalWorldPosition { get { int o = __p.__offset(30); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public bool IsMoving { get { int o = __p.__offset(32); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public bool UseSelectionShapeOverride { get { int o = __p.__offset(34); return o != 0 ? 0 != __p.bb.Get(o + __p.bb_pos) : false; } }
            public SelectionShapeOverride.FbSelectionShapeOverride? SelectionShapeOverride { get { int o = __p.__offset(36); return o != 0 ? (SelectionShapeOverride.FbSelectionShapeOverride?)(new SelectionShapeOverride.FbSelectionShapeOverride()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            /// <summary>
            /// Builds a whole table in one call. Each struct argument is packed right before its
            /// Add call, because FlatBuffers requires a struct to be written inline immediately
            /// before it is added to the table.
            /// </summary>
            public static FlatBuffers.Offset<FbEntityInWorld> CreateFbEntityInWorld(FlatBuffers.FlatBufferBuilder builder, IFlatBufferContext context,
                EntityHandle entityHandle = default,
                FixedPointy.FixVec2 initialPosition = default,
                FixedPointy.FixVec2 worldPosition = default,
                FixedPointy.Fix rotation = default,
                FixedPointy.FixVec3 scale = default,
                byte collisionType = 0,
                byte collisionShape = 0,
                FixedPointy.FixVec3 collisionCenter = default,
                FixedPointy.FixVec3 collisionExtents = default,
                int collisionFilterFlags = 0,
                bool collisionIsFilteredPerUnit = false,
                FlatBuffers.VectorOffset collisionUnitsAllowedToCollideOffset = default,
                bool moveTowardGoal = false,
                FixedPointy.FixVec2 goalWorldPosition = default,
                bool isMoving = false,
                bool useSelectionShapeOverride = false,
                SelectionShapeOverride selectionShapeOverride = default)
            {
                // Opens a table with 17 slots, numbered 0–16 to match the Add methods below. A new
                // field needs slot 17, and this count must be raised here and in
                // StartFbEntityInWorld.
                builder.StartTable(17);
                // Fields are added roughly largest first, with the structs and the vector offset
                // before the int and the bools and bytes last. This keeps alignment padding small.
                // Slot numbers, not call order, decide where readers find each field.
                AddSelectionShapeOverride(builder, LansaLix.Ares.SelectionShapeOverride.FbSelectionShapeOverride.Pack(builder, selectionShapeOverride, context));
                AddGoalWorldPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, goalWorldPosition, context));
                // The vector must already be finished before StartTable, because a nested object
                // cannot be built while a table is open. This is why Pack builds it before calling
                // here.
                AddCollisionUnitsAllowedToCollide(builder, collisionUnitsAllowedToCollideOffset);
                AddCollisionFilterFlags(builder, collisionFilterFlags);
                AddCollisionExtents(builder, FixedPointy.FixVec3.FbFixVec3.Pack(builder, collisionExtents, context));
                AddCollisionCenter(builder, FixedPointy.FixVec3.FbFixVec3.Pack(builder, collisionCenter, context));
                AddScale(builder, FixedPointy.FixVec3.FbFixVec3.Pack(builder, scale, context));
                AddRotation(builder, FixedPointy.Fix.FbFix.Pack(builder, rotation, context));
                AddWorldPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, worldPosition, context));
                AddInitialPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, initialPosition, context));
                AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                AddUseSelectionShapeOverride(builder, useSelectionShapeOverride);
                AddIsMoving(builder, isMoving);
                AddMoveTowardGoal(builder, moveTowardGoal);
                AddCollisionIsFilteredPerUnit(builder, collisionIsFilteredPerUnit);
                AddCollisionShape(builder, collisionShape);
                AddCollisionType(builder, collisionType);
                return EndFbEntityInWorld(builder);
            }

            public static void StartFbEntityInWorld(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(17); }
            public static void AddEntityHandle(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<LansaLix.Ares.EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddInitialPosition(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.FixVec2.FbFixVec2> initialPositionOffset) { builder.AddStruct(1, initialPositionOffset.Value, 0); }
            public static void AddWorldPosition(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.FixVec2.FbFixVec2> worldPositionOffset) { builder.AddStruct(2, worldPositionOffset.Value, 0); }
            public static void AddRotation(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.Fix.FbFix> rotationOffset) { builder.AddStruct(3, rotationOffset.Value, 0); }
            public static void AddScale(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.FixVec3.FbFixVec3> scaleOffset) { builder.AddStruct(4, scaleOffset.Value, 0); }
            public static void AddCollisionType(FlatBuffers.FlatBufferBuilder builder, byte collisionType) { builder.AddByte(5, collisionType, 0); }
            public static void AddCollisionShape(FlatBuffers.FlatBufferBuilder builder, byte collisionShape) { builder.AddByte(6, collisionShape, 0); }
            public static void AddCollisionCenter(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.FixVec3.FbFixVec3> collisionCenterOffset) { builder.AddStruct(7, collisionCenterOffset.Value, 0); }
            public static void AddCollisionExtents(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.FixVec3.FbFixVec3> collisionExtentsOffset) { builder.AddStruct(8, collisionExtentsOffset.Value, 0); }
            public static void AddCollisionFilterFlags(FlatBuffers.FlatBufferBuilder builder, int collisionFilterFlags) { builder.AddInt(9, collisionFilterFlags, 0); }
            public static void AddCollisionIsFilteredPerUnit(FlatBuffers.FlatBufferBuilder builder, bool collisionIsFilteredPerUnit) { builder.AddBool(10, collisionIsFilteredPerUnit, false); }
            public static void AddCollisionUnitsAllowedToCollide(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.VectorOffset collisionUnitsAllowedToCollideOffset) { builder.AddOffset(11, collisionUnitsAllowedToCollideOffset.Value, 0); }
            /// <summary>
            /// Element size 4 with 4-byte alignment matches the j * 4 stride in the reader.
            /// Elements must then be written in reverse, because the builder grows from the end of
            /// the buffer toward the front.
            /// </summary>
            public static void StartCollisionUnitsAllowedToCollideVector(FlatBuffers.FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddMoveTowardGoal(FlatBuffers.FlatBufferBuilder builder, bool moveTowardGoal) { builder.AddBool(12, moveTowardGoal, false); }
            public static void AddGoalWorldPosition(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<FixedPointy.FixVec2.FbFixVec2> goalWorldPositionOffset) { builder.AddStruct(13, goalWorldPositionOffset.Value, 0); }
            public static void AddIsMoving( FlatBuffers.FlatBufferBuilder builder, bool isMoving ) { builder.AddBool( 14, isMoving, false ); }

            public static void AddUseSelectionShapeOverride( FlatBuffers.FlatBufferBuilder builder, bool useSelectionShapeOverride ) { builder.AddBool( 15, useSelectionShapeOverride, false ); }

            public static void AddSelectionShapeOverride(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.Offset<SelectionShapeOverride.FbSelectionShapeOverride> selectionShapeOverrideOffset) { builder.AddStruct(16, selectionShapeOverrideOffset.Value, 0); }
            /// <summary>
            /// Closes the open table and writes its vtable. The returned offset is what a parent
            /// table, or the buffer's finish step, refers to.
            /// </summary>
            public static FlatBuffers.Offset<FbEntityInWorld> EndFbEntityInWorld(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbEntityInWorld>(o);
            }
            public EntityInWorld UnPack()
            {
                var _o = new EntityInWorld();
                return this.UnPackTo(_o);
            }

            /// <summary>
            /// Fills an existing instance from the buffer, so a pooled object can be reused. A
            /// struct missing from the buffer becomes its type's default value, not the class's
            /// field default.
            /// </summary>
            public EntityInWorld UnPackTo(EntityInWorld _o)
            {
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : default( EntityHandle );
                _o.initialPosition = this.InitialPosition.HasValue ? this.InitialPosition.Value.UnPack() : default( FixedPointy.FixVec2 );
                _o.worldPosition = this.WorldPosition.HasValue ? this.WorldPosition.Value.UnPack() : default( FixedPointy.FixVec2 );
                _o.rotation = this.Rotation.HasValue ? this.Rotation.Value.UnPack() : default( FixedPointy.Fix );
                _o.scale = this.Scale.HasValue ? this.Scale.Value.UnPack() : default( FixedPointy.FixVec3 );
                _o.collisionType = (CollisionType)this.CollisionType;
                _o.collisionShape = (CollisionShape)this.CollisionShape;
                _o.collisionCenter = this.CollisionCenter.HasValue ? this.CollisionCenter.Value.UnPack() : default( FixedPointy.FixVec3 );
                _o.collisionExtents = this.CollisionExtents.HasValue ? this.CollisionExtents.Value.UnPack() : default( FixedPointy.FixVec3 );
                _o.collisionFilterFlags = (CollisionFilterFlags)this.CollisionFilterFlags;
                _o.collisionIsFilteredPerUnit = this.CollisionIsFilteredPerUnit;
                // Replaces the list with a new one instead of clearing it. A list reference taken
                // from _o earlier keeps its old contents.
                _o.collisionUnitsAllowedToCollide = new List<EntityHandle>();
                // Calls the indexed accessor twice per element, once for HasValue and once for
                // Value. Each call only re-reads the same offsets from the buffer.
                for( int _j = 0; _j < this.CollisionUnitsAllowedToCollideLength; ++_j)
                { _o.collisionUnitsAllowedToCollide.Add(this.CollisionUnitsAllowedToCollide(_j).HasValue ? this.CollisionUnitsAllowedToCollide(_j).Value.UnPack() : default(EntityHandle)); }
                _o.moveTowardGoal = this.MoveTowardGoal;
                _o.goalWorldPosition = this.GoalWorldPosition.HasValue ? this.GoalWorldPosition.Value.UnPack() : default( FixedPointy.FixVec2 );
                _o.isMoving = this.IsMoving;
                _o.useSelectionShapeOverride = this.UseSelectionShapeOverride;
                // Reads the override even when the flag is false, so whatever value was serialized
                // lands in _o unchanged.
                _o.selectionShapeOverride = this.SelectionShapeOverride.HasValue ? this.SelectionShapeOverride.Value.UnPack() : default(SelectionShapeOverride);
                return _o;
            }

            /// <summary>
            /// Returns the default offset, 0, for a null instance, so a parent table can pass null
            /// and skip the field. Otherwise it writes the vector first and then the table, since
            /// nested objects cannot be built inside an open table.
            /// </summary>
            public static FlatBuffers.Offset<FbEntityInWorld> Pack(FlatBuffers.FlatBufferBuilder builder, EntityInWorld _o, IFlatBufferContext context)
            {
                if (_o == null) return default(FlatBuffers.Offset<FbEntityInWorld>);

                var _collisionUnitsAllowedToCollideOffset = default(FlatBuffers.VectorOffset);
                if (_o.collisionUnitsAllowedToCollide != null)
                {
                    StartCollisionUnitsAllowedToCollideVector(builder, _o.collisionUnitsAllowedToCollide.Count);
                    // Walks the list from the end to the start. The builder prepends, so index 0
                    // ends up first in the buffer and reads back as element 0. For a list [A, B,
                    // C], C is written first and A last.
                    for (var _j = _o.collisionUnitsAllowedToCollide.Count - 1; _j >= 0; --_j)
                    { LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, _o.collisionUnitsAllowedToCollide[_j], context); }
                    _collisionUnitsAllowedToCollideOffset = builder.EndVector();
                }

                // Passes every field straight through, including the selection override whatever
                // its flag. A reader therefore always finds the struct in slot 16.
                return CreateFbEntityInWorld(
                    builder,
                    context,
                    _o.entityHandle,
                    _o.initialPosition,
                    _o.worldPosition,
                    _o.rotation,
                    _o.scale,
                    (byte)_o.collisionType,
                    (byte)_o.collisionShape,
                    _o.collisionCenter,
                    _o.collisionExtents,
                    (int)_o.collisionFilterFlags,
                    _o.collisionIsFilteredPerUnit,
                    _collisionUnitsAllowedToCollideOffset,
                    _o.moveTowardGoal,
                    _o.goalWorldPosition,
                    _o.isMoving,
                    _o.useSelectionShapeOverride,
                    _o.selectionShapeOverride);
            }
        }
    }

    
}
