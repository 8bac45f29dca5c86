/*
 * Defines a server-only command that places an interactable in the world, along with the
 * FlatBuffers table for its six fields: position, rotation, main asset guid, two auxiliary guids
 * and a currency type. The server builds it with a non-blank main guid. Pack creates the three
 * strings first and then the table, writing position and rotation as inline fixed-point structs
 * and the currency as a single byte. UnPack rebuilds the command, and Resolve forwards every field
 * unchanged to InteractableHelper.SpawnInteractable, which does all the lookups; the command
 * itself checks nothing at resolve time.
 */
using System;
using FixedPointy;
using FlatBuffers;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
    /// <summary>
    /// Spawns an interactable from an asset GUID at a position and rotation. The aux GUIDs and the
    /// currency type are handed to the interactable as written by stage generation; only the
    /// server may issue it.
    /// </summary>
    public class WorldCommandSpawnInteractable : WorldCommand
    {
        /// <summary>
        /// Fixed-point values keep spawn positions the same on every machine that resolves the
        /// command. The field starts at zero until it is set or unpacked.
        /// </summary>
        private FixVec2 worldPosition = FixVec2.Zero;
        /// <summary>
        /// Starts at zero, which is also what an unpacked command gets when the rotation field is
        /// absent.
        /// </summary>
        private Fix rotation = Fix.Zero;
        /// <summary>
        /// The only guid the constructor checks; both auxiliary guids may be null or empty.
        /// </summary>
        private string scriptableObjectGuid = string.Empty;
        private string auxScriptableObjectGuid = string.Empty;
        private string aux2ScriptableObjectGuid = string.Empty;
        /// <summary>
        /// Not given an initial value, so it holds the enum's zero value until it is set or
        /// unpacked.
        /// </summary>
        private CurrencyType currencyType;

        public WorldCommandSpawnInteractable()
        {
        }

        /// <summary>
        /// Position, rotation, both auxiliary guids and the currency are stored as given, without
        /// checks.
        /// </summary>
        public WorldCommandSpawnInteractable(FixVec2 setWorldPos, Fix setRotation, string setScriptableObjectGuid, string setAuxScriptableObjectGuid, string setAux2ScriptableObjectGuid, CurrencyType setCurrencyType)
        {
            // Only the main guid is checked: null, empty or whitespace-only values trip the
            // assert.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrWhiteSpace(setScriptableObjectGuid), "Expected setScriptableObjectGuid to be valid");

            worldPosition = setWorldPos;
            rotation = setRotation;
            scriptableObjectGuid = setScriptableObjectGuid;
            auxScriptableObjectGuid = setAuxScriptableObjectGuid;
            aux2ScriptableObjectGuid = setAux2ScriptableObjectGuid;
            currencyType = setCurrencyType;
        }

        public override FbWorldCommandType GetFbType()
        {
            return FbWorldCommandType.FbWorldCommandSpawnInteractable;
        }

        /// <summary>
        /// Returning false means only the server may create this command.
        /// </summary>
        public override bool CanBeSentFromClient()
        {
            return false;
        }

        public override void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
        {
            // Passes InvalidEntity for the EntityHandle argument, so no entity is supplied from
            // this command. Every other value goes through exactly as it was stored or unpacked.
            InteractableHelper.SpawnInteractable(worldPosition, rotation, scriptableObjectGuid, auxScriptableObjectGuid, aux2ScriptableObjectGuid, currencyType, EntityHandle.InvalidEntity, worldEngine, worldState, assetLibrary, worldStateChanges);
        }

        /// <summary>
        /// A view over the serialized table that reads each field directly from the buffer by its
        /// vtable slot.
        /// </summary>
        public struct FbWorldCommandSpawnInteractable : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbWorldCommandSpawnInteractable GetRootAsFbWorldCommandSpawnInteractable(ByteBuffer _bb) { return GetRootAsFbWorldCommandSpawnInteractable(_bb, new FbWorldCommandSpawnInteractable()); }
            /// <summary>
            /// Adds the root offset stored at the buffer's position to that position to find the
            /// table.
            /// </summary>
            public static FbWorldCommandSpawnInteractable GetRootAsFbWorldCommandSpawnInteractable(ByteBuffer _bb, FbWorldCommandSpawnInteractable obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbWorldCommandSpawnInteractable __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Slots 0 and 1 hold inline structs at vtable offsets 4 and 6. A zero offset means the
            /// field was not written, so the property returns null.
            /// </summary>
            public FixedPointy.FixVec2.FbFixVec2? WorldPosition { get { int o = __p.__offset(4); return o != 0 ? (FixedPointy.FixVec2.FbFixVec2?)(new FixedPointy.FixVec2.FbFixVec2()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            public FixedPointy.Fix.FbFix? Rotation { get { int o = __p.__offset(6); return o != 0 ? (FixedPointy.Fix.FbFix?)(new FixedPointy.Fix.FbFix()).__assign(o + __p.bb_pos, __p.bb) : null; } }
            /// <summary>
            /// Slots 2 to 4 (vtable offsets 8, 10 and 12) are strings. Each one reads as null when
            /// it was not written.
            /// </summary>
            public string ScriptableObjectGuid { get { int o = __p.__offset(8); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetScriptableObjectGuidBytes() { return __p.__vector_as_arraysegment(8); }
            public byte[] GetScriptableObjectGuidArray() { return __p.__vector_as_array<byte>(8); }
            public string AuxScriptableObjectGuid { get { int o = __p.__offset(10); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetAuxScriptableObjectGuidBytes() { return __p.__vector_as_arraysegment(10); }
            public byte[] GetAuxScriptableObjectGuidArray() { return __p.__vector_as_array<byte>(10); }
            public string Aux2ScriptableObjectGuid { get { int o = __p.__offset(12); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetAux2ScriptableObjectGuidBytes() { return __p.__vector_as_arraysegment(12); }
            public byte[] GetAux2ScriptableObjectGuidArray() { return __p.__vector_as_array<byte>(12); }
            /// <summary>
            /// Raw byte for slot 5. When the field is absent it reads as 0, the same default that
            /// AddCurrencyType skips writing.
            /// </summary>
            public byte CurrencyType { get { int o = __p.__offset(14); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }

            /// <summary>
            /// All string offsets must be created before this call, because nothing else can be
            /// built while the table is open. The two structs are packed inside the call so they
            /// land inline.
            /// </summary>
            public static Offset<FbWorldCommandSpawnInteractable> CreateFbWorldCommandSpawnInteractable(FlatBufferBuilder builder, IFlatBufferContext context,
                FixVec2 worldPosition = default,
                Fix rotation = default,
                StringOffset scriptableObjectGuidOffset = default,
                StringOffset auxScriptableObjectGuidOffset = default,
                StringOffset aux2ScriptableObjectGuidOffset = default,
                byte currencyType = 0)
            {
                // The 6 is the field count. Each Add call names its own slot, so the order below
                // sets byte layout but not which field is which.
                builder.StartTable(6);
                FbWorldCommandSpawnInteractable.AddAux2ScriptableObjectGuid(builder, aux2ScriptableObjectGuidOffset);
                FbWorldCommandSpawnInteractable.AddAuxScriptableObjectGuid(builder, auxScriptableObjectGuidOffset);
                FbWorldCommandSpawnInteractable.AddScriptableObjectGuid(builder, scriptableObjectGuidOffset);
                // Each struct is packed immediately before its Add call, because FlatBuffers
                // structs must directly precede the field that points at them.
                FbWorldCommandSpawnInteractable.AddRotation(builder, FixedPointy.Fix.FbFix.Pack(builder, rotation, context));
                FbWorldCommandSpawnInteractable.AddWorldPosition(builder, FixedPointy.FixVec2.FbFixVec2.Pack(builder, worldPosition, context));
                // A currency byte of 0 equals the default and is not written, and the reader turns
                // the missing field back into 0.
                FbWorldCommandSpawnInteractable.AddCurrencyType(builder, currencyType);
                return FbWorldCommandSpawnInteractable.EndFbWorldCommandSpawnInteractable(builder);
            }

            public static void StartFbWorldCommandSpawnInteractable(FlatBufferBuilder builder) { builder.StartTable(6); }
            public static void AddWorldPosition(FlatBufferBuilder builder, Offset<FixedPointy.FixVec2.FbFixVec2> worldPositionOffset) { builder.AddStruct(0, worldPositionOffset.Value, 0); }
            public static void AddRotation(FlatBufferBuilder builder, Offset<FixedPointy.Fix.FbFix> rotationOffset) { builder.AddStruct(1, rotationOffset.Value, 0); }
            public static void AddScriptableObjectGuid(FlatBufferBuilder builder, StringOffset scriptableObjectGuidOffset) { builder.AddOffset(2, scriptableObjectGuidOffset.Value, 0); }
            public static void AddAuxScriptableObjectGuid(FlatBufferBuilder builder, StringOffset auxScriptableObjectGuidOffset) { builder.AddOffset(3, auxScriptableObjectGuidOffset.Value, 0); }
            public static void AddAux2ScriptableObjectGuid(FlatBufferBuilder builder, StringOffset aux2ScriptableObjectGuidOffset) { builder.AddOffset(4, aux2ScriptableObjectGuidOffset.Value, 0); }
            /// <summary>
            /// Slot 5, with 0 as the default that is omitted when written.
            /// </summary>
            public static void AddCurrencyType(FlatBufferBuilder builder, byte currencyType) { builder.AddByte(5, currencyType, 0); }
            public static Offset<FbWorldCommandSpawnInteractable> EndFbWorldCommandSpawnInteractable(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<FbWorldCommandSpawnInteractable>(o);
            }
            public WorldCommandSpawnInteractable UnPack()
            {
                WorldCommandSpawnInteractable __o = new WorldCommandSpawnInteractable();
                return UnPackTo(__o);
            }
            public WorldCommandSpawnInteractable UnPackTo(WorldCommandSpawnInteractable _o)
            {
                // An absent position or rotation unpacks to the struct's default value.
                _o.worldPosition = this.WorldPosition.HasValue ? this.WorldPosition.Value.UnPack() : new FixVec2();
                _o.rotation = this.Rotation.HasValue ? this.Rotation.Value.UnPack() : new Fix();
                // Absent strings come back as null, not as the empty strings the fields start
                // with.
                _o.scriptableObjectGuid = this.ScriptableObjectGuid;
                _o.auxScriptableObjectGuid = this.AuxScriptableObjectGuid;
                _o.aux2ScriptableObjectGuid = this.Aux2ScriptableObjectGuid;
                // The byte is cast straight back to CurrencyType without a range check. An absent
                // field gives the enum value 0.
                _o.currencyType = (CurrencyType)this.CurrencyType;
                return _o;
            }

            /// <summary>
            /// Strings are created before the table opens, and null guids are omitted. The currency
            /// is cast to byte, so only CurrencyType values from 0 to 255 round-trip unchanged.
            /// </summary>
            public static Offset<FbWorldCommandSpawnInteractable> Pack(FlatBufferBuilder builder, WorldCommandSpawnInteractable _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbWorldCommandSpawnInteractable>);
                // Each guid is checked for null on its own. An empty string is still written and
                // reads back as empty.
                var _scriptableObjectGuid = _o.scriptableObjectGuid == null ? default(StringOffset) : builder.CreateString(_o.scriptableObjectGuid);
                var _auxScriptableObjectGuid = _o.auxScriptableObjectGuid == null ? default(StringOffset) : builder.CreateString(_o.auxScriptableObjectGuid);
                var _aux2ScriptableObjectGuid = _o.aux2ScriptableObjectGuid == null ? default(StringOffset) : builder.CreateString(_o.aux2ScriptableObjectGuid);
                return CreateFbWorldCommandSpawnInteractable(
                    builder,
                    context,
                    _o.worldPosition,
                    _o.rotation,
                    _scriptableObjectGuid,
                    _auxScriptableObjectGuid,
                    _aux2ScriptableObjectGuid,
                    (byte)_o.currencyType);
            }
        }
    }
}
