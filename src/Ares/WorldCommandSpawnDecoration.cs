/*
 * Builds a world command that places a decoration at a 2D position with a rotation, a 3D scale and
 * an asset GUID string by handing these values and the engine's navigation to
 * EntityDBHelpers.AddDecoration. The four values come either from the checking constructor or from
 * the nested FlatBuffers table, whose UnPackTo copies each field into a parameterless instance.
 * Pack writes the GUID string first, then opens a four-field table and writes the three
 * fixed-point structs inline. The command is not sendable from a client and does not override the
 * cheat flag.
 */
using FixedPointy;
using FlatBuffers;
using LansaLix;
using LansaLix.SharedDataLoader;
using System;

namespace LansaLix.Ares
{
    public class WorldCommandSpawnDecoration : WorldCommand
    {
        /// <summary>
        /// The initial values for position, rotation and scale apply only to instances that are
        /// neither built by the checking constructor nor unpacked.
        /// </summary>
        private FixVec2 worldPosition = FixVec2.Zero;
        private Fix rotation = Fix.Zero;
        /// <summary>
        /// Scale starts at FixVec3.One, while an unpacked command with no scale field gets a
        /// default-constructed FixVec3 instead.
        /// </summary>
        private FixVec3 scale = FixVec3.One;
        private string scriptableObjectGuid = string.Empty;

        public WorldCommandSpawnDecoration()
        {
        }

        public WorldCommandSpawnDecoration(FixVec2 setWorldPos, Fix setRotation, FixVec3 setScale, string setScriptableObjectGuid)
        {
            // A scale with any zero component, for example (1, 0, 1), fails this check; negative
            // components pass.
            Log.Assert(LogGroups.Gameplay, setScale.X != 0 && setScale.Y != 0 && setScale.Z != 0, "Expected setScale to be valid");
            // Null, empty and whitespace-only GUIDs fail the check; the parameterless path used by
            // UnPack skips it.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setScriptableObjectGuid), "Expected setScriptableObjectGuid to be valid");

            worldPosition = setWorldPos;
            rotation = setRotation;
            scale = setScale;
            scriptableObjectGuid = setScriptableObjectGuid;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSpawnDecoration;
        }

        /// <summary>
        /// Returning false marks the command as not allowed from a client, so it must come from
        /// elsewhere in the engine.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // The navigation object is taken from the engine here and passed to the helper
            // together with all four stored values.
            EntityDBHelpers.AddDecoration(worldPosition, rotation, scale, scriptableObjectGuid, worldEngine.GetNavigation(), worldState, assetLibrary, worldStateChanges);
        }

        public struct FbWorldCommandSpawnDecoration : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandSpawnDecoration GetRootAsFbWorldCommandSpawnDecoration(ByteBuffer _bb) { return GetRootAsFbWorldCommandSpawnDecoration(_bb, new FbWorldCommandSpawnDecoration()); }
            public static FbWorldCommandSpawnDecoration GetRootAsFbWorldCommandSpawnDecoration(ByteBuffer _bb, FbWorldCommandSpawnDecoration obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandSpawnDecoration __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Field slots 0 to 3 map to vtable offsets 4, 6, 8 and 10, and each getter returns
            /// null when __offset gives 0 for its slot.
            /// </summary>
            public FixedPointy.FixVec2.FbFixVec2? WorldPosition { get { int o = __p.__offset(4); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.Fix.FbFix? Rotation { get { int o = __p.__offset(6); return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.FixVec3.FbFixVec3? Scale { get { int o = __p.__offset(8); return o != 0 ? (FixedPointy.FixVec3.FbFixVec3?)(new FixedPointy.FixVec3.FbFixVec3()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// An absent GUID field reads as null, not as an empty string.
            /// </summary>
            public string ScriptableObjectGuid { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            /// <summary>
            /// Both accessors read the raw bytes of the GUID string in slot 3: the first returns a
            /// segment over the buffer, and the second returns a separate array.
            /// </summary>
            public ArraySegment<byte>? GetScriptableObjectGuidBytes() { return __p.__vector_as_arraysegment(10); }
            public byte[] GetScriptableObjectGuidArray() { return __p.__vector_as_array<byte>(10); }
 
            public static Offset<FbWorldCommandSpawnDecoration> CreateFbWorldCommandSpawnDecoration(FlatBufferBuilder builder, IFlatBufferContext context,
                FixVec2 worldPosition = default,
                Fix rotation = default,
                FixVec3 scale = default,
                StringOffset scriptableObjectGuidOffset = default)
            {
                // Four slots are reserved for the fields; the GUID string offset must already
                // exist, because FlatBuffers cannot build a string while a table is open.
                builder.StartTable(4);
                // Fields are added from last to first; each Add call names its own slot index, so
                // this order does not change where a field is stored.
                FbWorldCommandSpawnDecoration.AddScriptableObjectGuid(builder, scriptableObjectGuidOffset);
                // Each fixed-point struct is packed inline just before its AddStruct call, which
                // is how FlatBuffers writes struct fields inside a table.
                FbWorldCommandSpawnDecoration.AddScale(builder, FixedPointy.FixVec3.FbFixVec3.Pack(builder, scale, context));
                FbWorldCommandSpawnDecoration.AddRotation(builder, FixedPointy.Fix.FbFix.Pack(builder, rotation, context));
                FbWorldCommandSpawnDecoration.AddWorldPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, worldPosition, context));
                return FbWorldCommandSpawnDecoration.EndFbWorldCommandSpawnDecoration(builder);
            }

            public static void StartFbWorldCommandSpawnDecoration(FlatBufferBuilder builder) { builder.StartTable(4); }
            public static void AddWorldPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> worldPositionOffset) { builder.AddStruct(0, worldPositionOffset.Value, 0); }
            public static void AddRotation(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> rotationOffset) { builder.AddStruct(1, rotationOffset.Value, 0); }
            public static void AddScale(FlatBufferBuilder builder, Offset<FixedPointy.FixVec3.FbFixVec3> scaleOffset) { builder.AddStruct(2, scaleOffset.Value, 0); }
            /// <summary>
            /// AddOffset skips a value equal to its default 0, so a default StringOffset leaves
            /// slot 3 unwritten and the reader later sees null.
            /// </summary>
            public static void AddScriptableObjectGuid(FlatBufferBuilder builder, StringOffset scriptableObjectGuidOffset) { builder.AddOffset(3, scriptableObjectGuidOffset.Value, 0); }
            public static Offset<FbWorldCommandSpawnDecoration> EndFbWorldCommandSpawnDecoration(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandSpawnDecoration>(o);
            }
            public WorldCommandSpawnDecoration UnPack()
            {
                WorldCommandSpawnDecoration __o = new WorldCommandSpawnDecoration();
                return UnPackTo(__o);
            }
            public WorldCommandSpawnDecoration UnPackTo(WorldCommandSpawnDecoration _o)
            {
                // A missing struct field becomes a default-constructed value; for example, a table
                // without scale yields a default FixVec3 rather than FixVec3.One.
                _o.worldPosition = this.WorldPosition.HasValue ? this.WorldPosition.Value.UnPack() : new FixVec2();
                _o.rotation = this.Rotation.HasValue ? this.Rotation.Value.UnPack() : new Fix();
                _o.scale = this.Scale.HasValue ? this.Scale.Value.UnPack() : new FixVec3();
                // The GUID is copied as read, so a table without slot 3 sets scriptableObjectGuid
                // to null.
                _o.scriptableObjectGuid = this.ScriptableObjectGuid;
                return _o;
            }
            
            public static Offset<FbWorldCommandSpawnDecoration> Pack(FlatBufferBuilder builder, WorldCommandSpawnDecoration _o, IFlatBufferContext context)
            {
                // A null command yields the default offset and writes nothing to the builder.
                if (_o == null) return default(Offset<FbWorldCommandSpawnDecoration>);
                // A null GUID produces a default StringOffset, which leaves the field absent after
                // packing; the string must be created here, before the table is opened inside
                // CreateFbWorldCommandSpawnDecoration.
                var _scriptableObjectGuid = _o.scriptableObjectGuid == null ? default(StringOffset) : builder.CreateString(_o.scriptableObjectGuid);
                return CreateFbWorldCommandSpawnDecoration(
                    builder,
                    context,
                    _o.worldPosition,
                    _o.rotation,
                    _o.scale,
                    _scriptableObjectGuid);
            }
        }
    }
}
