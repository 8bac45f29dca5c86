/*
 * Keeps an equipment item's list of dynamic stats in three forms: a mutable list that Json.NET
 * writes under the short key "dst", a read-only view through IReadonly, and a nested FlatBuffers
 * table struct. CopyTo and GetVerifyHash hand the per-element work to CoreUtilShared and
 * VerifyHash, and EquipmentState edits the public list in place. Pack builds from the bottom up:
 * each element table first, then the vector of their offsets, then the enclosing table. This order
 * is required because a FlatBuffers table can only point at objects already in the buffer.
 * UnPackTo walks the vector back into a fresh list.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using Newtonsoft.Json;

namespace LansaLix.Ares
{
    [Serializable]
    public class EquipmentDynamicStats : IVerifyHash, EquipmentDynamicStats.IReadonly
    {
        /// <summary>
        /// Returns the live list itself, seen through the covariant IReadOnlyList interface rather
        /// than copied, so later edits to dynamicStats show up in views already handed out.
        /// </summary>
        public IReadOnlyList<EquipmentDynamicStat.IReadonly> GetDynamicStatsRo()
        {
            return dynamicStats;
        }

        [JsonProperty("dst")]
        public List<EquipmentDynamicStat> dynamicStats = new List<EquipmentDynamicStat>();

        public EquipmentDynamicStats()
        {
        }

        /// <summary>
        /// Fills the caller's existing list and returns that same instance so calls can chain;
        /// copyTo must not be null, since its list is dereferenced.
        /// </summary>
        public EquipmentDynamicStats CopyTo(EquipmentDynamicStats copyTo)
        {
            CoreUtilShared.CopyTo<EquipmentDynamicStat>(dynamicStats, copyTo.dynamicStats);
            return copyTo;
        }

        /// <summary>
        /// Advances the caller's running hash with the whole list and returns its accumulated int,
        /// so a caller can fold in other values before or after.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.AdvanceList<EquipmentDynamicStat>(dynamicStats);
            return hash.hash;
        }

        public struct FbEquipmentDynamicStats : IFlatbufferObject
        {
            private Table __p;

            public ByteBuffer ByteBuffer
            {
                get { return __p.bb; }
            }

            public static void ValidateVersion()
            {
                FlatBufferConstants.FLATBUFFERS_1_12_0();
            }

            public static FbEquipmentDynamicStats GetRootAsFbEquipmentDynamicStats(ByteBuffer _bb)
            {
                return GetRootAsFbEquipmentDynamicStats(_bb, default(FbEquipmentDynamicStats));
            }

            public static FbEquipmentDynamicStats GetRootAsFbEquipmentDynamicStats(ByteBuffer _bb, FbEquipmentDynamicStats obj)
            {
                // The first int at the buffer's position is a relative offset to the root table;
                // adding Position turns it into the table's absolute index.
                return obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb);
            }

            public void __init(int _i, ByteBuffer _bb)
            {
                __p = new Table(_i, _bb);
            }

            public FbEquipmentDynamicStats __assign(int _i, ByteBuffer _bb)
            {
                __init(_i, _bb);
                return this;
            }

            public EquipmentDynamicStat.FbEquipmentDynamicStat? DynamicStats(int j)
            {
                // Vtable slot 4 is field 0, the only field; an offset of 0 means the vector was
                // never written.
                int o = __p.__offset(4);
                if (o == 0)
                {
                    return null;
                }
                EquipmentDynamicStat.FbEquipmentDynamicStat stat = default(EquipmentDynamicStat.FbEquipmentDynamicStat);
                // Each vector entry is a 4-byte offset, so entry j sits at the vector start plus
                // j*4 and __indirect follows it to the element table; j must be below
                // DynamicStatsLength.
                return stat.__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb);
            }

            public int DynamicStatsLength
            {
                get
                {
                    int o = __p.__offset(4);
                    if (o == 0)
                    {
                        return 0;
                    }
                    return __p.__vector_len(o);
                }
            }

            /// <summary>
            /// The vector must be finished before this call, because StartTable opens a table and
            /// nothing else may be built while it is open.
            /// </summary>
            public static Offset<FbEquipmentDynamicStats> CreateFbEquipmentDynamicStats(FlatBufferBuilder builder, IFlatBufferContext context, VectorOffset dynamicStatsOffset = default)
            {
                builder.StartTable(1);
                AddDynamicStats(builder, dynamicStatsOffset);
                return EndFbEquipmentDynamicStats(builder);
            }

            public static void StartFbEquipmentDynamicStats(FlatBufferBuilder builder)
            {
                builder.StartTable(1);
            }

            public static void AddDynamicStats(FlatBufferBuilder builder, VectorOffset dynamicStatsOffset)
            {
                builder.AddOffset(0, dynamicStatsOffset.Value, 0);
            }

            public static VectorOffset CreateDynamicStatsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<EquipmentDynamicStat.FbEquipmentDynamicStat>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                // The builder writes toward the front of the buffer, so adding the last offset
                // first leaves the entries in their original order.
                for (int i = data.Length - 1; i >= 0; i--)
                {
                    builder.AddOffset(data[i].Value);
                }
                return builder.EndVector();
            }

            public static VectorOffset CreateDynamicStatsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<EquipmentDynamicStat.FbEquipmentDynamicStat>[] data)
            {
                builder.StartVector(4, data.Length, 4);
                builder.Add(data);
                return builder.EndVector();
            }

            public static void StartDynamicStatsVector(FlatBufferBuilder builder, int numElems)
            {
                builder.StartVector(4, numElems, 4);
            }

            public static Offset<FbEquipmentDynamicStats> EndFbEquipmentDynamicStats(FlatBufferBuilder builder)
            {
                return new Offset<FbEquipmentDynamicStats>(builder.EndTable());
            }

            public EquipmentDynamicStats UnPack()
            {
                return UnPackTo(new EquipmentDynamicStats());
            }

            public EquipmentDynamicStats UnPackTo(EquipmentDynamicStats _o)
            {
                // Replaces the target's list instead of appending to it; a buffer without the
                // vector yields an empty list, not null.
                _o.dynamicStats = new List<EquipmentDynamicStat>();
                for (int i = 0; i < DynamicStatsLength; i++)
                {
                    _o.dynamicStats.Add(DynamicStats(i).HasValue ? DynamicStats(i).Value.UnPack() : null);
                }
                return _o;
            }

            /// <summary>
            /// A null object packs to the default (zero) offset. With two stats, two element tables
            /// are written, then a 2-entry vector, then this table; a null list leaves field 0
            /// unwritten, and it reads back as an empty list.
            /// </summary>
            public static Offset<FbEquipmentDynamicStats> Pack(FlatBufferBuilder builder, EquipmentDynamicStats _o, IFlatBufferContext context)
            {
                if (_o == null)
                {
                    return default(Offset<FbEquipmentDynamicStats>);
                }
                VectorOffset dynamicStatsOffset = default(VectorOffset);
                if (_o.dynamicStats != null)
                {
                    Offset<EquipmentDynamicStat.FbEquipmentDynamicStat>[] statOffsets = new Offset<EquipmentDynamicStat.FbEquipmentDynamicStat>[_o.dynamicStats.Count];
                    for (int i = 0; i < statOffsets.Length; i++)
                    {
                        statOffsets[i] = EquipmentDynamicStat.FbEquipmentDynamicStat.Pack(builder, _o.dynamicStats[i], context);
                    }
                    dynamicStatsOffset = CreateDynamicStatsVector(builder, context, statOffsets);
                }
                return CreateFbEquipmentDynamicStats(builder, context, dynamicStatsOffset);
            }
        }

        public interface IReadonly : IVerifyHash
        {
            IReadOnlyList<EquipmentDynamicStat.IReadonly> GetDynamicStatsRo();
        }
    }
}
