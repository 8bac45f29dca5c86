/*
 * Describes an item's rolled attributes as three ordered lists of single rolls, named fixed, power
 * and utility, and maps both levels to FlatBuffers. Each EquipmentRoll carries either a stat
 * identifier or a status effect identifier, plus a fixed-point roll value.
 * EquipmentRolls.FbEquipmentRolls.Pack first packs every roll table, then builds one offset vector
 * per list, and only then opens its own table. UnPackTo walks each vector and calls
 * EquipmentRoll.FbEquipmentRoll.UnPack per element. Hashing and copying also go list by list in
 * the fixed, power, utility order.
 */
using FixedPointy;
using Newtonsoft.Json;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using System.Collections.Generic;
using UnityEngine;
using FlatBuffers;
using System;

namespace LansaLix.Ares
{
    [System.Serializable]
    public partial class EquipmentRolls : IVerifyHash, EquipmentRolls.IReadonly
    {
        /// <summary>
        /// The short JSON keys are the stored names, so renaming one stops previously saved JSON
        /// from filling that list.
        /// </summary>
        [JsonProperty("fxa")]
        public List<EquipmentRoll> fixedAttributes = new List<EquipmentRoll>();

        [JsonProperty("pwa")]
        public List<EquipmentRoll> powerAttributes = new List<EquipmentRoll>();

        [JsonProperty("uta")]
        public List<EquipmentRoll> utilityAttributes = new List<EquipmentRoll>();

        /// <summary>
        /// Copies into the target's existing list instances, since the target's fields are passed
        /// as destinations and never reassigned here, and returns the target so calls can be
        /// chained.
        /// </summary>
        public EquipmentRolls CopyTo(EquipmentRolls copyTo)
        {
            CoreUtilShared.CopyTo(fixedAttributes, copyTo.fixedAttributes);
            CoreUtilShared.CopyTo(powerAttributes, copyTo.powerAttributes);
            CoreUtilShared.CopyTo(utilityAttributes, copyTo.utilityAttributes);

            return copyTo;
        }

        /// <summary>
        /// The lists are folded in the order fixed, power, utility, and any code comparing these
        /// hashes must use the same order.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceList(fixedAttributes);
            hash.AdvanceList(powerAttributes);
            hash.AdvanceList(utilityAttributes);
            return hash.hash;
        }    

        public struct FbEquipmentRolls : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbEquipmentRolls GetRootAsFbEquipmentRolls(ByteBuffer _bb) { return GetRootAsFbEquipmentRolls(_bb, new FbEquipmentRolls()); }
            public static FbEquipmentRolls GetRootAsFbEquipmentRolls(ByteBuffer _bb, FbEquipmentRolls obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbEquipmentRolls __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Each vector element is a 4-byte offset to a separate EquipmentRoll table, so
            /// position j * 4 is followed through __indirect to reach it. Slots 4, 6 and 8 are
            /// fields 0, 1 and 2. An absent vector gives null here and a length of 0 below.
            /// </summary>
            public EquipmentRoll.FbEquipmentRoll? FixedAttributes(int j) { int o = __p.__offset(4); return o != 0 ? (EquipmentRoll.FbEquipmentRoll?)(new EquipmentRoll.FbEquipmentRoll()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int FixedAttributesLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }
            public EquipmentRoll.FbEquipmentRoll? PowerAttributes(int j) { int o = __p.__offset(6); return o != 0 ? (EquipmentRoll.FbEquipmentRoll?)(new EquipmentRoll.FbEquipmentRoll()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int PowerAttributesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            public EquipmentRoll.FbEquipmentRoll? UtilityAttributes(int j) { int o = __p.__offset(8); return o != 0 ? (EquipmentRoll.FbEquipmentRoll?)(new EquipmentRoll.FbEquipmentRoll()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
            public int UtilityAttributesLength { get { int o = __p.__offset(8); return o != 0 ? __p.__vector_len(o) : 0; } }

            /// <summary>
            /// Fields are added from the last id down to the first. Every vector offset passed in
            /// must be finished before StartTable, because the builder cannot build a vector inside
            /// an open table. A default VectorOffset has value 0 and leaves that field out.
            /// </summary>
            public static Offset<EquipmentRolls.FbEquipmentRolls> CreateFbEquipmentRolls(FlatBufferBuilder builder, IFlatBufferContext context,
                VectorOffset fixedAttributesOffset = default(VectorOffset),
                VectorOffset powerAttributesOffset = default(VectorOffset),
                VectorOffset utilityAttributesOffset = default(VectorOffset)) {
                builder.StartTable(3);
                EquipmentRolls.FbEquipmentRolls.AddUtilityAttributes(builder, utilityAttributesOffset);
                EquipmentRolls.FbEquipmentRolls.AddPowerAttributes(builder, powerAttributesOffset);
                EquipmentRolls.FbEquipmentRolls.AddFixedAttributes(builder, fixedAttributesOffset);
                return EquipmentRolls.FbEquipmentRolls.EndFbEquipmentRolls(builder);
            }

            public static void StartFbEquipmentRolls(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddFixedAttributes(FlatBufferBuilder builder, VectorOffset fixedAttributesOffset) { builder.AddOffset(0, fixedAttributesOffset.Value, 0); }
            /// <summary>
            /// The builder writes from the back of the buffer, so adding offsets from the last
            /// element to the first keeps the original order. For a list [a, b, c], c is added
            /// first and a ends up at index 0. StartVector gets element size 4 and alignment 4.
            /// </summary>
            public static VectorOffset CreateFixedAttributesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<EquipmentRoll.FbEquipmentRoll>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            /// <summary>
            /// Adds the whole offset array with one builder.Add call instead of the
            /// element-by-element loop above.
            /// </summary>
            public static VectorOffset CreateFixedAttributesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<EquipmentRoll.FbEquipmentRoll>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            /// <summary>
            /// Leaves the vector open: the caller must add numElems offsets in reverse and call
            /// builder.EndVector before starting any table.
            /// </summary>
            public static void StartFixedAttributesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddPowerAttributes(FlatBufferBuilder builder, VectorOffset powerAttributesOffset) { builder.AddOffset(1, powerAttributesOffset.Value, 0); }
            public static VectorOffset CreatePowerAttributesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<EquipmentRoll.FbEquipmentRoll>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreatePowerAttributesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<EquipmentRoll.FbEquipmentRoll>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartPowerAttributesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static void AddUtilityAttributes(FlatBufferBuilder builder, VectorOffset utilityAttributesOffset) { builder.AddOffset(2, utilityAttributesOffset.Value, 0); }
            public static VectorOffset CreateUtilityAttributesVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<EquipmentRoll.FbEquipmentRoll>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreateUtilityAttributesVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<EquipmentRoll.FbEquipmentRoll>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartUtilityAttributesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<EquipmentRolls.FbEquipmentRolls> EndFbEquipmentRolls(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<EquipmentRolls.FbEquipmentRolls>(o);
            }

            public EquipmentRolls UnPack() {
                var _o = new EquipmentRolls();
                return UnPackTo(_o);
            }

            /// <summary>
            /// Replaces each list with a fresh instance instead of clearing the old one, so a list
            /// reference held elsewhere keeps its old contents. A vector missing from the buffer
            /// yields an empty list, not null, so a null list that went through Pack comes back
            /// empty.
            /// </summary>
            public EquipmentRolls UnPackTo(EquipmentRolls _o) {
                _o.fixedAttributes = new List<EquipmentRoll>();
                for (var _j = 0; _j < this.FixedAttributesLength; ++_j) { _o.fixedAttributes.Add(this.FixedAttributes(_j).HasValue ? this.FixedAttributes(_j).Value.UnPack() : default(EquipmentRoll)); }
                _o.powerAttributes = new List<EquipmentRoll>();
                for (var _j = 0; _j < this.PowerAttributesLength; ++_j) { _o.powerAttributes.Add(this.PowerAttributes(_j).HasValue ? this.PowerAttributes(_j).Value.UnPack() : default(EquipmentRoll)); }
                _o.utilityAttributes = new List<EquipmentRoll>();
                for (var _j = 0; _j < this.UtilityAttributesLength; ++_j) { _o.utilityAttributes.Add(this.UtilityAttributes(_j).HasValue ? this.UtilityAttributes(_j).Value.UnPack() : default(EquipmentRoll)); }
                return _o;
            }

            /// <summary>
            /// Children come first: every roll table is packed and each vector closed before
            /// CreateFbEquipmentRolls opens the outer table. A null list skips its vector entirely,
            /// leaving that field absent.
            /// </summary>
            public static Offset<EquipmentRolls.FbEquipmentRolls> Pack(FlatBufferBuilder builder, EquipmentRolls _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<EquipmentRolls.FbEquipmentRolls>);
                VectorOffset _fixed_attributes = default(VectorOffset);
                if (_o.fixedAttributes != null) {
                    var __fixed_attributes = new Offset<EquipmentRoll.FbEquipmentRoll>[_o.fixedAttributes.Count];            
                    for (var _j = 0; _j < __fixed_attributes.Length; ++_j) { __fixed_attributes[_j] = EquipmentRoll.FbEquipmentRoll.Pack(builder, _o.fixedAttributes[_j], context); }
                    _fixed_attributes = CreateFixedAttributesVector(builder, context, __fixed_attributes);
                }
                VectorOffset _power_attributes = default(VectorOffset);
                if (_o.powerAttributes != null) {
                    var __power_attributes = new Offset<EquipmentRoll.FbEquipmentRoll>[_o.powerAttributes.Count];            
                    for (var _j = 0; _j < __power_attributes.Length; ++_j) { __power_attributes[_j] = EquipmentRoll.FbEquipmentRoll.Pack(builder, _o.powerAttributes[_j], context); }
                    _power_attributes = CreatePowerAttributesVector(builder, context, __power_attributes);
                }
                VectorOffset _utility_attributes = default(VectorOffset);
                if (_o.utilityAttributes != null) {
                    var __utility_attributes = new Offset<EquipmentRoll.FbEquipmentRoll>[_o.utilityAttributes.Count];            
                    for (var _j = 0; _j < __utility_attributes.Length; ++_j) { __utility_attributes[_j] = EquipmentRoll.FbEquipmentRoll.Pack(builder, _o.utilityAttributes[_j], context); }
                    _utility_attributes = CreateUtilityAttributesVector(builder, context, __utility_attributes);
                }
                return CreateFbEquipmentRolls(
                  builder,
                  context,
                  _fixed_attributes,
                  _power_attributes,
                  _utility_attributes);
            }
        };
    }

    /// <summary>
    /// One rolled attribute that names either a stat through statDataGuid or a status effect
    /// through statusEffectDataId, with a fixed-point value. Which kind it is depends only on
    /// whether statDataGuid is empty.
    /// </summary>
    [System.Serializable]
    public class EquipmentRoll : IVerifyHash, ICopyTo<EquipmentRoll>
    {
        [JsonProperty("sid")]
        [SerializeField] private string statDataGuid = "";

        [JsonProperty("eid")]
        [SerializeField] private string statusEffectDataId = string.Empty;

        [JsonProperty("val")]
        [SerializeField] private FixWrapper rollValue;

        public string StatDataGuid => statDataGuid;
        public string StatusEffectDataId => statusEffectDataId;
        public FixWrapper RollValue => rollValue;

        public EquipmentRoll()
        {
        }

        public EquipmentRoll(string statDataGuid, string statusEffectDataId, FixWrapper rollValue)
        {
            this.statDataGuid = statDataGuid;
            this.statusEffectDataId = statusEffectDataId;
            this.rollValue = rollValue;
        }
        
        /// <summary>
        /// Builds a roll from a configured attribute. A StatEntryData whose StatData is null only
        /// raises the assertion and leaves the roll at its defaults, which IsStat then reads as a
        /// status effect with an empty id. A null or unrecognised attribute takes the last branch
        /// and also keeps the defaults.
        /// </summary>
        public EquipmentRoll(IEquipmentAttribute attribute, Fix rollValue)
        {        
            if (attribute is StatEntryData statEntry)
            {
                Log.Assert(LogGroups.Gameplay, statEntry.StatData != null);

                if (statEntry.StatData != null)
                {
                    statDataGuid = statEntry.StatData.Guid;
                    this.rollValue = new FixWrapper(rollValue);
                }
            }
            else if (attribute is StatusEffectEntryData statEffectEntry)
            {
                statusEffectDataId = statEffectEntry.StatusEffectDataId;
                this.rollValue = new FixWrapper(rollValue);
            }
            else
            {
                Log.Assert(LogGroups.Gameplay, false, $"{attribute?.GetType()}");
            }
        }
        
        public EquipmentRoll CopyTo(EquipmentRoll copyTo)
        {
            copyTo.statDataGuid = statDataGuid;
            copyTo.statusEffectDataId = statusEffectDataId;
            copyTo.rollValue = rollValue;
            return copyTo;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(statDataGuid);
            hash.Advance(statusEffectDataId);
            // The value enters the hash through its fixedRaw integer, after both identifiers and
            // in this fixed order.
            hash.Advance(rollValue.fixedRaw);
            return hash.hash;
        }

        public bool IsStat()
        {
            return !string.IsNullOrEmpty(statDataGuid);
        }

        /// <summary>
        /// This is only the negation of IsStat, so a roll with both identifiers empty or null
        /// counts as a status effect. One such case is a roll unpacked from a table without field
        /// 0.
        /// </summary>
        public bool IsStatusEffect()
        {
            return !IsStat();
        }

        public void SetRollValue(Fix setRollValue)
        {
            rollValue = new FixWrapper(setRollValue);
        }

        public override string ToString()
        {
            var str = IsStat() ? statDataGuid.ToString() : statusEffectDataId;
            return $"{str}-{rollValue}";
        }
        
        public struct FbEquipmentRoll : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbEquipmentRoll GetRootAsFbEquipmentRoll(ByteBuffer _bb) { return GetRootAsFbEquipmentRoll(_bb, new FbEquipmentRoll()); }
            public static FbEquipmentRoll GetRootAsFbEquipmentRoll(ByteBuffer _bb, FbEquipmentRoll obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbEquipmentRoll __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public string StatDataGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetStatDataGuidBytes() { return __p.__vector_as_arraysegment(4); }
            public byte[] GetStatDataGuidArray() { return __p.__vector_as_array<byte>(4); }
            public string StatusEffectDataId { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetStatusEffectDataIdBytes() { return __p.__vector_as_arraysegment(6); }
            public byte[] GetStatusEffectDataIdArray() { return __p.__vector_as_array<byte>(6); }
            /// <summary>
            /// The roll value is a FlatBuffers struct stored inline in the table, so unlike the
            /// strings it is read at o + bb_pos without following an offset. An absent field yields
            /// null.
            /// </summary>
            public FixWrapper.FbFixWrapper? RollValue { get { int o = __p.__offset(8); return o != 0 ? (FixWrapper.FbFixWrapper?)(new FixWrapper.FbFixWrapper()).__assign(o + __p.bb_pos, __p.bb) : null; } }

            public static Offset<EquipmentRoll.FbEquipmentRoll> CreateFbEquipmentRoll(FlatBufferBuilder builder, IFlatBufferContext context,
                StringOffset statDataGuidOffset = default(StringOffset),
                StringOffset statusEffectDataIdOffset = default(StringOffset),
                FixWrapper rollValue = default(FixWrapper)) {
                // The struct is written right here, while the table is open and just before
                // AddRollValue, because a struct is stored inline in the table rather than
                // referenced. The strings, by contrast, are created by Pack before StartTable.
                builder.StartTable(3);
                EquipmentRoll.FbEquipmentRoll.AddRollValue(builder, FixWrapper.FbFixWrapper.Pack(builder, rollValue, context));
                EquipmentRoll.FbEquipmentRoll.AddStatusEffectDataId(builder, statusEffectDataIdOffset);
                EquipmentRoll.FbEquipmentRoll.AddStatDataGuid(builder, statDataGuidOffset);
                return EquipmentRoll.FbEquipmentRoll.EndFbEquipmentRoll(builder);
            }

            public static void StartFbEquipmentRoll(FlatBufferBuilder builder) { builder.StartTable(3); }
            public static void AddStatDataGuid(FlatBufferBuilder builder, StringOffset statDataGuidOffset) { builder.AddOffset(0, statDataGuidOffset.Value, 0); }
            public static void AddStatusEffectDataId(FlatBufferBuilder builder, StringOffset statusEffectDataIdOffset) { builder.AddOffset(1, statusEffectDataIdOffset.Value, 0); }
            public static void AddRollValue(FlatBufferBuilder builder, Offset<FixWrapper.FbFixWrapper> rollValueOffset) { builder.AddStruct(2, rollValueOffset.Value, 0); }
            public static Offset<EquipmentRoll.FbEquipmentRoll> EndFbEquipmentRoll(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<EquipmentRoll.FbEquipmentRoll>(o);
            }

            public EquipmentRoll UnPack() {
                var _o = new EquipmentRoll();
                return UnPackTo(_o);
            }

            /// <summary>
            /// Missing identifiers become null rather than the empty strings a new EquipmentRoll
            /// starts with. A missing roll value falls back to default(FixWrapper).
            /// </summary>
            public EquipmentRoll UnPackTo(EquipmentRoll _o) {
                _o.statDataGuid = this.StatDataGuid;
                _o.statusEffectDataId = this.StatusEffectDataId;
                _o.rollValue = this.RollValue.HasValue ? this.RollValue.Value.UnPack() : default(FixWrapper);
                return _o;
            }

            /// <summary>
            /// Null identifiers are omitted from the table, while empty strings are written as
            /// empty strings. The roll value is handed on as is and packed inside
            /// CreateFbEquipmentRoll.
            /// </summary>
            public static Offset<EquipmentRoll.FbEquipmentRoll> Pack(FlatBufferBuilder builder, EquipmentRoll _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<EquipmentRoll.FbEquipmentRoll>);
                var _stat_data_guid = _o.statDataGuid == null ? default(StringOffset) : builder.CreateString(_o.statDataGuid);
                var _status_effect_data_id = _o.statusEffectDataId == null ? default(StringOffset) : builder.CreateString(_o.statusEffectDataId);
                return CreateFbEquipmentRoll(
                  builder,
                  context,
                  _stat_data_guid,
                  _status_effect_data_id,
                  _o.rollValue);
            }
        };
    }
}
