/*
 * Adds stacks of a status effect to an entity or removes them, choosing by the sign of a stack
 * count, and serializes the request as a three-field FlatBuffers table. The checked constructor or
 * UnPack fills the handle, status id and count, Pack writes them with the builder, and GetRoot
 * gives a view back over the buffer. Resolve uses the entity as both source and target when
 * adding, and turns a zero or negative count into a removal count by negating it.
 */
using FlatBuffers;
using QFSW.QC;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System;
using UnityEngine;

namespace LansaLix.Ares
{
    public class WorldCommandCheatStatus : WorldCommand
    {
        private EntityHandle entityHandle = EntityHandle.InvalidEntity;
        /// <summary>
        /// Identifies the status data by the string passed in; nothing in this class checks its
        /// format.
        /// </summary>
        private string statusDataGuid = "";
        private int stackCount = 0;
        
        public WorldCommandCheatStatus() { /* Required for automated deserialization */ }
        
        /// <summary>
        /// Only the handle is asserted. Any count is accepted, because its sign selects between
        /// adding and removing in Resolve.
        /// </summary>
        public WorldCommandCheatStatus( EntityHandle setEntHandle, string setStatusDataGuid, int setStackCount )
        {
            Log.Assert(LogGroups.Gameplay, setEntHandle.IsValid, "Expected setEntHandle to be valid");
            entityHandle = setEntHandle;
            statusDataGuid = setStatusDataGuid;
            stackCount = setStackCount;
        }
        
        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandCheatStatus;
        }
        
        /// <summary>
        /// Constant true for both overrides, so every instance is sendable from a client and marked
        /// as a client cheat.
        /// </summary>
        public override bool CanBeSentFromClient() { return true; }

        public override bool IsCheatFromClient() { return true; }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges )
        {
            // A count of 5 adds five stacks and -3 removes three. A count of 0 also takes the
            // remove branch, with a removal count of 0.
            if( stackCount > 0 )
            {
                // The same entity is passed as both the source and the target, since the command
                // carries no other entity.
                StatusEffectHelper.AddStatusEffect( entityHandle, entityHandle, stackCount, statusDataGuid, null, worldEngine, worldState, assetLibrary, worldStateChanges );
            }
            else
            {
                // The command carries no effect-instance handle, so the Invalid handle is passed,
                // and the status id and count are the only identifying data given.
                StatusEffectHelper.RemoveStatusEffect( entityHandle, -stackCount, statusDataGuid, WorldHandle.Handle<WorldHandle.StatusEffect>.Invalid, worldEngine, worldState, assetLibrary, worldStateChanges );
            }
        }
        
        /// <summary>
        /// View over the table with EntityHandle in slot 0 (vtable offset 4), StatusDataGuid in
        /// slot 1 (offset 6) and StackCount in slot 2 (offset 8).
        /// </summary>
        public struct FbWorldCommandCheatStatus : IFlatbufferObject
        {
            private Table __p;
            
            public ByteBuffer ByteBuffer => __p.bb;
            
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            
            public static WorldCommandCheatStatus.FbWorldCommandCheatStatus GetRootAsFbWorldCommandCheatStatus(ByteBuffer _bb) => GetRootAsFbWorldCommandCheatStatus(_bb, new WorldCommandCheatStatus.FbWorldCommandCheatStatus());
            public static WorldCommandCheatStatus.FbWorldCommandCheatStatus GetRootAsFbWorldCommandCheatStatus(ByteBuffer _bb, WorldCommandCheatStatus.FbWorldCommandCheatStatus obj ) => obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);

            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            
            public WorldCommandCheatStatus.FbWorldCommandCheatStatus __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }
        
            public EntityHandle.FbEntityHandle? EntityHandle
            {
                get
                {
                    int o = __p.__offset(4);
                    return (o != 0) ? new EntityHandle.FbEntityHandle?(new EntityHandle.FbEntityHandle().__assign(o + __p.bb_pos, __p.bb)) : null;
                }
            }
            public string StatusDataGuid
            {
                get
                {
                    int o = __p.__offset(6);
                    return o != 0 ? __p.__string(o + __p.bb_pos) : null;
                }
            }
            public ArraySegment<byte>? GetStatusDataGuidBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetStatusDataGuidArray() { return __p.__vector_as_array<byte>(6); }
            
            public int StackCount
            {
                get
                {
                    int o = __p.__offset(8);
                    // Negative counts are stored as written. Only 0 is skipped by the builder, and
                    // it reads back through the absent-field default.
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0;
                }
            }
            /// <summary>
            /// The caller creates the string offset before StartTable, and the handle struct is
            /// packed inline inside the open table. Each Add names its slot, so the order of the
            /// calls changes layout only.
            /// </summary>
            public static Offset<WorldCommandCheatStatus.FbWorldCommandCheatStatus> CreateFbWorldCommandCheatStatus(FlatBufferBuilder builder, IFlatBufferContext context, EntityHandle entityHandle = default(EntityHandle), StringOffset statusDataGuidOffset = default(StringOffset), int stackCount = 0)
            {
                builder.StartTable(3);
                WorldCommandCheatStatus.FbWorldCommandCheatStatus.AddStackCount(builder, stackCount);
                WorldCommandCheatStatus.FbWorldCommandCheatStatus.AddStatusDataGuid(builder, statusDataGuidOffset);
                WorldCommandCheatStatus.FbWorldCommandCheatStatus.AddEntityHandle(builder, LansaLix.Ares.EntityHandle.FbEntityHandle.Pack(builder, entityHandle, context));
                return WorldCommandCheatStatus.FbWorldCommandCheatStatus.EndFbWorldCommandCheatStatus(builder);
            }
        
            public static void StartFbWorldCommandCheatStatus(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddEntityHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> entityHandleOffset) { builder.AddStruct(0, entityHandleOffset.Value, 0); }
            public static void AddStatusDataGuid(FlatBufferBuilder builder, StringOffset statusDataGuidOffset) { builder.AddOffset(1, statusDataGuidOffset.Value, 0); }
            public static void AddStackCount(FlatBufferBuilder builder, int stackCount) { builder.AddInt(2, stackCount, 0); }
            public static Offset<WorldCommandCheatStatus.FbWorldCommandCheatStatus> EndFbWorldCommandCheatStatus(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<WorldCommandCheatStatus.FbWorldCommandCheatStatus>(o);
            }
            
            public WorldCommandCheatStatus UnPack()
            {
                var _o = new WorldCommandCheatStatus();
                this.UnPackTo(_o);
                return _o;
            }
            
            public WorldCommandCheatStatus UnPackTo(WorldCommandCheatStatus _o)
            {
                // A missing handle becomes a default EntityHandle instead of InvalidEntity.
                _o.entityHandle = this.EntityHandle.HasValue ? this.EntityHandle.Value.UnPack() : new EntityHandle();
                // A missing guid becomes null, replacing the empty-string initializer.
                _o.statusDataGuid = this.StatusDataGuid;
                _o.stackCount = this.StackCount;
                return _o;
            }
            
            public static Offset<WorldCommandCheatStatus.FbWorldCommandCheatStatus> Pack(FlatBufferBuilder builder, WorldCommandCheatStatus _o, IFlatBufferContext context)
            {
                // A null command writes nothing and returns the zero offset.
                if (_o == null)
                {
                    return default(Offset<WorldCommandCheatStatus.FbWorldCommandCheatStatus>);
                }
                // This must come before StartTable in CreateFbWorldCommandCheatStatus. A null guid
                // is left out, while an empty guid is written and reads back as empty.
                var _statusDataGuid = _o.statusDataGuid == null ? default(StringOffset) : builder.CreateString(_o.statusDataGuid);
                return WorldCommandCheatStatus.FbWorldCommandCheatStatus.CreateFbWorldCommandCheatStatus(
                  builder,
                  context,
                  _o.entityHandle,
                  _statusDataGuid,
                  _o.stackCount);
            }
        }
    }
}
