/*
 * Builds a world command that spawns a pickup by passing a creator entity handle, a 2D position, a
 * rotation and an asset GUID string to PickupHelper.SpawnPickup. The values come either from the
 * constructor, which checks only the GUID, or from the nested FlatBuffers table, whose UnPackTo
 * copies all four fields into a parameterless instance. Pack creates the GUID string first, then
 * opens a four-field table and writes the creator handle, rotation and position structs inline.
 * The command reports itself as sendable from a client and as a client cheat.
 */
using FixedPointy;
using FlatBuffers;
using LansaLix;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandSpawnPickup : WorldCommand
    {
        /// <summary>
        /// Unlike the other fields, this one has no initializer, so it keeps the EntityHandle
        /// default until the constructor or UnPackTo sets it.
        /// </summary>
        private EntityHandle creatorUnitHandle;

        private FixVec2 worldPosition = FixVec2.Zero;
        
        private Fix rotation = Fix.Zero;

        /// <summary>
        /// Starts as an empty string; UnPackTo can overwrite it with null when the buffer has no
        /// GUID field.
        /// </summary>
        private string scriptableObjectGuid = string.Empty;

        public WorldCommandSpawnPickup()
        {
        }

        /// <summary>
        /// Only the GUID is checked; the creator handle, position and rotation are stored as given.
        /// </summary>
        public WorldCommandSpawnPickup(FixVec2 setWorldPos, Fix setRotation, string setScriptableObjectGuid, EntityHandle setCreatorUnitHandle)
        {
            // Null, empty or whitespace-only GUIDs fail the assertion on this path, but unpacked
            // commands are not checked.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setScriptableObjectGuid), "Expected setScriptableObjectGuid to be valid");

            worldPosition = setWorldPos;
            rotation = setRotation;
            scriptableObjectGuid = setScriptableObjectGuid;
            creatorUnitHandle = setCreatorUnitHandle;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSpawnPickup;
        }

        public override bool CanBeSentFromClient()
        {
            return true;
        }
        
        public override bool IsCheatFromClient()
        {
            return true;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // The stored position fills both position arguments of SpawnPickup, so the two
            // positions the helper receives are always identical.
            PickupHelper.SpawnPickup(creatorUnitHandle, worldPosition, worldPosition, rotation, scriptableObjectGuid, worldState, assetLibrary, worldStateChanges);
        }

        public struct FbWorldCommandSpawnPickup : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandSpawnPickup GetRootAsFbWorldCommandSpawnPickup(ByteBuffer _bb) { return GetRootAsFbWorldCommandSpawnPickup(_bb, new FbWorldCommandSpawnPickup()); }
            public static FbWorldCommandSpawnPickup GetRootAsFbWorldCommandSpawnPickup(ByteBuffer _bb, FbWorldCommandSpawnPickup obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandSpawnPickup __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public FixedPointy.FixVec2.FbFixVec2? WorldPosition { get { int o = __p.__offset(4); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.Fix.FbFix? Rotation { get { int o = __p.__offset(6); return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Slot 2 (vtable offset 8) holds the GUID; an unwritten slot gives null, and the two
            /// methods after this one expose the same slot as raw bytes.
            /// </summary>
            public string ScriptableObjectGuid { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetScriptableObjectGuidBytes() { return __p.__vector_as_arraysegment(8); }
            public byte[] GetScriptableObjectGuidArray() { return __p.__vector_as_array<byte>(8); }
            /// <summary>
            /// The creator handle is in slot 3 at vtable offset 10, after the GUID, so its slot
            /// order differs from the order of the constructor arguments.
            /// </summary>
            public EntityHandle.FbEntityHandle? CreatorUnitHandle { get { int o = __p.__offset(10); return o != 0 ? (EntityHandle.FbEntityHandle?)(new EntityHandle.FbEntityHandle()).__assign(o + __p.bb_pos, __p.bb) : null; } }
 
            public static Offset<FbWorldCommandSpawnPickup> CreateFbWorldCommandSpawnPickup(FlatBufferBuilder builder, IFlatBufferContext context,
                FixVec2 worldPosition = default,
                Fix rotation = default,
                StringOffset scriptableObjectGuidOffset = default,
                EntityHandle creatorUnitHandle = default)
            {
                // The table is opened with four slots, and the GUID offset passed in must already
                // have been created, because strings cannot be built inside an open table.
                builder.StartTable(4);
                // The creator handle struct is packed inline right before it is added to slot 3;
                // fields are then added in descending slot order, and each Add call names its own
                // slot.
                FbWorldCommandSpawnPickup.AddCreatorUnitHandle(builder, EntityHandle.FbEntityHandle.Pack(builder, creatorUnitHandle, context));
                FbWorldCommandSpawnPickup.AddScriptableObjectGuid(builder, scriptableObjectGuidOffset);
                FbWorldCommandSpawnPickup.AddRotation(builder, FixedPointy.Fix.FbFix.Pack(builder, rotation, context));
                FbWorldCommandSpawnPickup.AddWorldPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, worldPosition, context));
                return FbWorldCommandSpawnPickup.EndFbWorldCommandSpawnPickup(builder);
            }

            public static void StartFbWorldCommandSpawnPickup(FlatBufferBuilder builder) { builder.StartTable(4); }
            public static void AddWorldPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> worldPositionOffset) { builder.AddStruct(0, worldPositionOffset.Value, 0); }
            public static void AddRotation(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> rotationOffset) { builder.AddStruct(1, rotationOffset.Value, 0); }
            /// <summary>
            /// AddOffset writes nothing when the offset equals 0, so a default StringOffset leaves
            /// slot 2 absent.
            /// </summary>
            public static void AddScriptableObjectGuid(FlatBufferBuilder builder, StringOffset scriptableObjectGuidOffset) { builder.AddOffset(2, scriptableObjectGuidOffset.Value, 0); }
            public static void AddCreatorUnitHandle(FlatBufferBuilder builder, Offset<EntityHandle.FbEntityHandle> creatorUnitHandleOffset) { builder.AddStruct(3, creatorUnitHandleOffset.Value, 0); }
            public static Offset<FbWorldCommandSpawnPickup> EndFbWorldCommandSpawnPickup(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandSpawnPickup>(o);
            }
            public WorldCommandSpawnPickup UnPack()
            {
                WorldCommandSpawnPickup __o = new WorldCommandSpawnPickup();
                return UnPackTo(__o);
            }
            public WorldCommandSpawnPickup UnPackTo(WorldCommandSpawnPickup _o)
            {
                _o.worldPosition = this.WorldPosition.HasValue ? this.WorldPosition.Value.UnPack() : new FixVec2();
                _o.rotation = this.Rotation.HasValue ? this.Rotation.Value.UnPack() : new Fix();
                _o.scriptableObjectGuid = this.ScriptableObjectGuid;
                // A table without a creator handle gives a default-constructed EntityHandle, which
                // matches the field's own uninitialized default.
                _o.creatorUnitHandle = this.CreatorUnitHandle.HasValue ? this.CreatorUnitHandle.Value.UnPack() : new EntityHandle();
                return _o;
            }
            
            public static Offset<FbWorldCommandSpawnPickup> Pack(FlatBufferBuilder builder, WorldCommandSpawnPickup _o, IFlatBufferContext context)
            {
                // A null command returns the default offset without touching the builder.
                if (_o == null) return default(Offset<FbWorldCommandSpawnPickup>);
                // A null GUID becomes a default StringOffset and so an absent field, which
                // UnPackTo reads back as null rather than an empty string.
                var _scriptableObjectGuid = _o.scriptableObjectGuid == null ? default(StringOffset) : builder.CreateString(_o.scriptableObjectGuid);
                return CreateFbWorldCommandSpawnPickup(
                    builder,
                    context,
                    _o.worldPosition,
                    _o.rotation,
                    _scriptableObjectGuid,
                    _o.creatorUnitHandle);
            }
        }
    }
}
