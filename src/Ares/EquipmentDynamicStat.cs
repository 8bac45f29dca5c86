/*
 * Holds one stat identifier with an integer amount. The amount can be raised, or lowered with a
 * floor at zero, and the pair can be copied, folded into a verification hash, and converted to and
 * from a FlatBuffers table. The nested FbEquipmentDynamicStat reads its fields straight out of a
 * ByteBuffer. Its Pack and UnPackTo move the private fields between the object and the buffer, and
 * IReadonly exposes only the two getters.
 */
using System;
using FixedPointy;
using FlatBuffers;
using Newtonsoft.Json;
using LansaLix;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using UnityEngine;

namespace LansaLix.Ares
{
    [System.Serializable]
    public class EquipmentDynamicStat : IVerifyHash, ICopyTo<EquipmentDynamicStat>, EquipmentDynamicStat.IReadonly
    {
        [JsonProperty("sid")]
        [SerializeField] private string statDataGuid = "";

        [JsonProperty("val")]
        [SerializeField] private int statValue;

        public string StatDataGuid => statDataGuid;
        public int StatValue => statValue;

        /// <summary>
        /// The sum is not clamped, so a negative argument lowers the value here without the zero
        /// floor that RemoveValue applies.
        /// </summary>
        public void AddValue(int statValueToAdd)
        {
            statValue += statValueToAdd;        
        }
        
        /// <summary>
        /// Any result below 1 is pinned to 0 and reported through anyRemaining as false. For
        /// example, 3 minus 2 leaves 1 and true, while 3 minus 3 and 3 minus 5 (giving -2) both end
        /// at 0 and false.
        /// </summary>
        public void RemoveValue(int statValueToRemove, out bool anyRemaining)
        {
            anyRemaining = true;
            statValue -= statValueToRemove;

            if (statValue < 1)
            {
                statValue = 0;
                anyRemaining = false;
            }
        }

        public EquipmentDynamicStat()
        {
        }
        
        public EquipmentDynamicStat(string setStatDataGuid, int setStatValue)
        {
            statDataGuid = setStatDataGuid;
            statValue = setStatValue;
        }
        
        public EquipmentDynamicStat CopyTo(EquipmentDynamicStat copyTo)
        {
            copyTo.statDataGuid = statDataGuid;
            copyTo.statValue = statValue;

            return copyTo;
        }

        /// <summary>
        /// Folds the identifier first and the amount second into the shared hash, so swapping the
        /// order or adding a field changes the result for every stat.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(statDataGuid);
            hash.Advance(statValue);
            return hash.hash;
        }

        public override string ToString()
        {
            return $"{statDataGuid}-{statValue}";
        }

        public struct FbEquipmentDynamicStat : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbEquipmentDynamicStat GetRootAsFbEquipmentDynamicStat(ByteBuffer _bb) { return GetRootAsFbEquipmentDynamicStat(_bb, new FbEquipmentDynamicStat()); }
            /// <summary>
            /// The buffer starts with a 32-bit offset to the root table, relative to the current
            /// Position, so that offset plus Position gives the table's start.
            /// </summary>
            public static FbEquipmentDynamicStat GetRootAsFbEquipmentDynamicStat(ByteBuffer _bb, FbEquipmentDynamicStat obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbEquipmentDynamicStat __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slot 4 is field 0 and slot 6 is field 1. A zero slot means the field was
            /// never written, which reads back as null for the identifier and 0 for the amount.
            /// </summary>
            public string StatDataGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            public ArraySegment<byte>? GetStatDataGuidBytes() { return __p.__vector_as_arraysegment(4); }
            public byte[] GetStatDataGuidArray() { return __p.__vector_as_array<byte>(4); }
            public int StatValue { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }

            /// <summary>
            /// The string offset must already exist before StartTable, since FlatBuffers cannot
            /// build a string while a table is open; Pack creates it before calling here.
            /// </summary>
            public static Offset<EquipmentDynamicStat.FbEquipmentDynamicStat> CreateFbEquipmentDynamicStat(FlatBufferBuilder builder, IFlatBufferContext context,
                StringOffset statDataGuidOffset = default(StringOffset),
                int statValue = 0) {
                builder.StartTable(2);
                EquipmentDynamicStat.FbEquipmentDynamicStat.AddStatValue(builder, statValue);
                EquipmentDynamicStat.FbEquipmentDynamicStat.AddStatDataGuid(builder, statDataGuidOffset);
                return EquipmentDynamicStat.FbEquipmentDynamicStat.EndFbEquipmentDynamicStat(builder);
            }

            public static void StartFbEquipmentDynamicStat(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddStatDataGuid(FlatBufferBuilder builder, StringOffset statDataGuidOffset) { builder.AddOffset(0, statDataGuidOffset.Value, 0); }
            /// <summary>
            /// Because the default is 0, an amount of 0 is left out of the table, and the reader's
            /// fallback of 0 restores it.
            /// </summary>
            public static void AddStatValue(FlatBufferBuilder builder, int statValue) { builder.AddInt(1, statValue, 0); }
            public static Offset<EquipmentDynamicStat.FbEquipmentDynamicStat> EndFbEquipmentDynamicStat(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<EquipmentDynamicStat.FbEquipmentDynamicStat>(o);
            }

            public EquipmentDynamicStat UnPack() {
                var _o = new EquipmentDynamicStat();
                return UnPackTo(_o);
            }

            public EquipmentDynamicStat UnPackTo(EquipmentDynamicStat _o) {
                _o.statDataGuid = this.StatDataGuid;
                _o.statValue = this.StatValue;
                return _o;
            }

            /// <summary>
            /// A null identifier is omitted and unpacks as null, whereas an empty string is written
            /// and unpacks as an empty string.
            /// </summary>
            public static Offset<EquipmentDynamicStat.FbEquipmentDynamicStat> Pack(FlatBufferBuilder builder, EquipmentDynamicStat _o, IFlatBufferContext context) {
                if (_o == null) return default(Offset<EquipmentDynamicStat.FbEquipmentDynamicStat>);
                var _stat_data_guid = _o.statDataGuid == null ? default(StringOffset) : builder.CreateString(_o.statDataGuid);
                return CreateFbEquipmentDynamicStat(
                  builder,
                  context,
                  _stat_data_guid,
                  _o.statValue);
            }
        };
        
        public interface IReadonly
        {
            string StatDataGuid { get; }
            int StatValue { get; }
        }
    }
}
