/*
 * Stores a set of boolean player-record variables, identified by a short set id, as bits packed 32
 * to an int in a growable list. Position p lives in int p/32 at bit p%32. Reads past the list
 * return false, and setting a bit there extends the list with zero ints. The bits round-trip
 * through a base64 string of the list's raw bytes, through the nested FlatBuffers table holding
 * the set id and an int vector, and through CopyTo. CompactData trims trailing zero ints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class PlayerRecordBoolVariableSet : IPlayerRecordVariableSet, IVerifyHash, IPlayerRecordVariableSet<bool>, ICopyTo<PlayerRecordBoolVariableSet>
    {
        public struct FbPlayerRecordBoolVariableSet : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; }}
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbPlayerRecordBoolVariableSet GetRootAsFbPlayerRecordBoolVariableSet(ByteBuffer _bb) { return GetRootAsFbPlayerRecordBoolVariableSet(_bb, new FbPlayerRecordBoolVariableSet()); }
            public static FbPlayerRecordBoolVariableSet GetRootAsFbPlayerRecordBoolVariableSet(ByteBuffer _bb, FbPlayerRecordBoolVariableSet obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbPlayerRecordBoolVariableSet __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// A set id of 0 equals the field default, so it is not written and reads back as 0
            /// from an absent field.
            /// </summary>
            public short SetId { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
            /// <summary>
            /// Field slot 1 sits at vtable offset 6. j is not range-checked against DataLength.
            /// </summary>
            public int Data(int j) { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(__p.__vector(o) + j * 4) : 0; }
            public int DataLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
            public ArraySegment<byte>? GetDataBytes() { return __p.__vector_as_arraysegment(6); }
            public int[] GetDataArray() { return __p.__vector_as_array<int>(6); }
            public static Offset<PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet> CreateFbPlayerRecordBoolVariableSet(FlatBufferBuilder builder, IFlatBufferContext context,
                short setId = 0,
                VectorOffset dataOffset = default(VectorOffset)) {
                builder.StartTable(2);
                // The 4-byte vector offset is added before the 2-byte set id, following flatc's
                // larger-fields-first order, which limits alignment padding.
                PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet.AddData(builder, dataOffset);
                PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet.AddSetId(builder, setId);
                return PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet.EndFbPlayerRecordBoolVariableSet(builder);
            }

            public static void StartFbPlayerRecordBoolVariableSet(FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddSetId(FlatBufferBuilder builder, short setId) { builder.AddShort(0, setId, 0); }
            public static void AddData(FlatBufferBuilder builder, VectorOffset dataOffset) { builder.AddOffset(1, dataOffset.Value, 0); }
            /// <summary>
            /// Ints are added from the last index down because the builder writes back to front,
            /// which leaves data[0] first.
            /// </summary>
            public static VectorOffset CreateDataVector(FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddInt(data[i]); return builder.EndVector(); }
            public static VectorOffset CreateDataVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, int[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartDataVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet> EndFbPlayerRecordBoolVariableSet(FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new Offset<PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet>(o);
            }
            public PlayerRecordBoolVariableSet UnPack()
            {
                var _o = new PlayerRecordBoolVariableSet();
                this.UnPackTo(_o);
                return _o;
            }
            public PlayerRecordBoolVariableSet UnPackTo(PlayerRecordBoolVariableSet _o)
            {
                // Replaces the existing list, so unpacking into a reused instance discards its
                // previous bits.
                _o.setId = this.SetId;
                _o.data = new List<int>();
                for (var _j = 0; _j < this.DataLength; ++_j)
                    { _o.data.Add(this.Data(_j)); }
                return _o;
            }
            public static Offset<PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet> Pack(FlatBufferBuilder builder, PlayerRecordBoolVariableSet _o, IFlatBufferContext context)
            {
                // A null list packs as an absent field and unpacks as an empty list, which reads
                // every bit as false.
                if (_o == null) return default(Offset<PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet>);
                var _dataOffset = default(VectorOffset);
                if (_o.data != null)
                {
                    var __data = _o.data.ToArray();
                    _dataOffset = PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet.CreateDataVector(builder, context, __data);
                }

                return PlayerRecordBoolVariableSet.FbPlayerRecordBoolVariableSet.CreateFbPlayerRecordBoolVariableSet(
                    builder,
                    context,
                    _o.setId,
                    _dataOffset);
            }
        }

        private short setId;
        public short SetId => setId;
        public PlayerRecordVariableDataType DataType { get { return PlayerRecordVariableDataType.Bool; } }
        public bool TimeHorizoned { get { return false; } }

        /// <summary>
        /// Int i holds positions 32*i through 32*i+31, with bit 0 as the lowest.
        /// </summary>
        private List<int> data = new List<int>();

        public PlayerRecordBoolVariableSet()
        {
        }

        public PlayerRecordBoolVariableSet(short setSetId)
        {
            setId = setSetId;
        }


        public PlayerRecordBoolVariableSet(short setSetId, string base64Str)
        {
            setId = setSetId;
            // Reads the bytes written by ToBase64 back as ints in the machine's native byte order;
            // 8 bytes give two ints.
            byte[] bytes = Convert.FromBase64String(base64Str);
            int[] intArray = new int[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, intArray, 0, bytes.Length);
            data.AddRange(intArray);
        }

        /// <summary>
        /// Copies setId and the bits through CopyTo, into the list this instance already owns.
        /// </summary>
        public PlayerRecordBoolVariableSet(PlayerRecordBoolVariableSet toCopy)
        {
            toCopy.CopyTo(this);
        }

        public string ToBase64()
        {
            byte[] bytes = new byte[data.Count * 4];
            // Buffer.BlockCopy copies the ints' raw memory, so the string encodes native byte
            // order at four bytes per int.
            Buffer.BlockCopy(data.ToArray(), 0, bytes, 0, bytes.Length);
            return Convert.ToBase64String(bytes);
        }

        public void SetValue(int position, bool value)
        {
            // Example: position 70 maps to int 2, bit 6, mask 64.
            int listPosition = position / 32;
            int indexOnInt = position % 32;
            // Clearing a bit past the list is skipped because those bits already read as false, so
            // a clear never grows the list.
            if (!value && data.Count <= listPosition)
            {
                return;
            }
            // Setting a high bit pads the list with zero ints; setting position 70 on an empty
            // list adds three ints.
            while (data.Count <= listPosition)
            {
                data.Add(0);
            }
            // For bit 31 the mask is int.MinValue, and its complement, int.MaxValue, clears only
            // that bit.
            int bitPosition = 0b_1 << indexOnInt;
            if (value)
            {
                data[listPosition] |= bitPosition;
            }
            else
            {
                bitPosition = ~bitPosition;
                data[listPosition] &= bitPosition;
            }
        }

        public bool GetValue(int position)
        {
            int listPosition = position / 32;
            int indexOnInt = position % 32;
            // Positions past the stored ints read as false, which matches SetValue skipping clears
            // there.
            if (listPosition >= data.Count)
            {
                return false;
            }
            int bitPosition = 0b_1 << indexOnInt;
            return (data[listPosition] & bitPosition) != 0;
        }

        public void CompactData()
        {
            // Removes zero ints from the end only and stops at the first nonzero one, so the kept
            // ints keep their bit positions.
            for (int i = data.Count - 1; i >= 0; i--)
            {
                if (data[i] != 0)
                {
                    break;
                }
                data.RemoveAt(i);
            }
        }

        public bool HasAnyData()
        {
            // True whenever any int is stored, even all-zero ones, unless CompactData has trimmed
            // them.
            return data.Count > 0;
        }

        public int NumElements()
        {
            // Capacity in bits, not the number of set bits: three stored ints give 96.
            return data.Count * 32;
        }

        public int GetVerifyHash(VerifyHash hash) {
            // The set id goes into the hash before the bit ints.
            hash.Advance((int)setId);
            hash.AdvanceList(data);
            return hash.hash;
        }

        public PlayerRecordBoolVariableSet CopyTo(PlayerRecordBoolVariableSet dest)
        {
            dest.setId = setId;
            // Overwrites dest's set id and copies the ints into dest's existing list.
            CoreUtilShared.ShallowCopyTo(data, dest.data);
            return dest;
        }
    }
}
