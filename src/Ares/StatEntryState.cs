/*
 * Represents one stat contribution: a stat guid, an integer value and two flags. It is hashed over
 * all four fields, copied field by field and packed through FlatBuffers. Once constructed, only
 * SetValue changes an entry, unless CopyTo or UnPackTo overwrite it wholesale. FbStatEntryState
 * reads each field from a buffer in place and falls back to a default when that field is absent.
 */
using System;
using FlatBuffers;

namespace LansaLix.Ares
{
    public class StatEntryState : IVerifyHash, ICopyTo<StatEntryState>, StatEntryState.IReadonly
    {
        public StatEntryState() {}

        public int GetVerifyHash(VerifyHash verifyHash)
        {
            // All four fields go into the hash in a fixed order, so a difference in the guid, the
            // value or either flag changes the result.
            verifyHash.Advance(statDataGuid);
            verifyHash.Advance(statValue);
            verifyHash.Advance(isPrimaryAttribute);
            verifyHash.Advance(isFixedAttribute);
            return verifyHash.hash;
        }

        /// <summary>
        /// Starts as the empty string for the parameterless constructor, but UnPackTo can set it to
        /// null when the serialized guid was absent.
        /// </summary>
        private string statDataGuid = "";
        private int statValue;
        private bool isPrimaryAttribute;
        private bool isFixedAttribute;

        public StatEntryState(string setStatDataGuid, int setStatValue, bool setPrimaryAttribute, bool setFixedAttribute)
        {
            statDataGuid = setStatDataGuid;
            statValue = setStatValue;
            isPrimaryAttribute = setPrimaryAttribute;
            isFixedAttribute = setFixedAttribute;
        }

        public StatEntryState CopyTo(StatEntryState copyTo)
        {
            // Every field of copyTo is overwritten, so nothing of its earlier contents remains.
            copyTo.statDataGuid = this.statDataGuid;
            copyTo.statValue = this.statValue;
            copyTo.isPrimaryAttribute = this.isPrimaryAttribute;
            copyTo.isFixedAttribute = this.isFixedAttribute;
            return copyTo;
        }

        /// <summary>
        /// Changes the value only, keeping the guid and flags; StatEntryListState.SetStat uses
        /// this.
        /// </summary>
        public void SetValue(int newValue) => this.statValue = newValue;

        public string StatDataGuid => this.statDataGuid;
        public int StatValue => this.statValue;
        public bool IsPrimaryAttribute => this.isPrimaryAttribute;
        public bool IsFixedAttribute => this.isFixedAttribute;

        public interface IReadonly : IVerifyHash
        {
            /// <summary>
            /// CopyTo sits on the read-only view because it writes only into the target, never into
            /// this entry.
            /// </summary>
            StatEntryState CopyTo(StatEntryState copyTo);

            string StatDataGuid { get; }
			int StatValue { get; }
            bool IsPrimaryAttribute { get; }
            bool IsFixedAttribute { get; }
        }

        #region FlatBuffers
        public struct FbStatEntryState : IFlatbufferObject
        {
            private Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbStatEntryState GetRootAsFbStatEntryState(ByteBuffer _bb) { return GetRootAsFbStatEntryState(_bb, new FbStatEntryState()); }
            public static FbStatEntryState GetRootAsFbStatEntryState(ByteBuffer _bb, FbStatEntryState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
            public FbStatEntryState __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// Vtable slots 4, 6, 8 and 10 are field ids 0 to 3 (4 + 2 × id). An absent guid reads
            /// as null, not as the empty string.
            /// </summary>
            public string StatDataGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            /// <summary>
            /// Returns the guid's raw UTF-8 bytes without building a string.
            /// </summary>
            public ArraySegment<byte>? GetStatDataGuidBytes() { return __p.__vector_as_arraysegment(4); }
            public byte[] GetStatDataGuidArray() { return __p.__vector_as_array<byte>(4); }
            /// <summary>
            /// An absent value or flag reads as 0 or false, the same defaults that the Add methods
            /// leave unwritten.
            /// </summary>
            public int StatValue { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; } }
            public bool IsPrimaryAttribute { get { int o = __p.__offset(8); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }
            public bool IsFixedAttribute { get { int o = __p.__offset(10); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : false; } }

            public static Offset<FbStatEntryState> CreateFbStatEntryState(FlatBufferBuilder builder,
                IFlatBufferContext context,
                StringOffset statDataGuidOffset = default(StringOffset),
                int statValue = 0,
                bool isPrimaryAttribute = false,
                bool isFixedAttribute = false)
            {
                // The 4-byte int and the 4-byte offset are added before the 1-byte bools, largest
                // first as FlatBuffers generated code does, which keeps padding down.
                builder.StartTable(4);
                AddStatValue(builder, statValue);
                AddStatDataGuid(builder, statDataGuidOffset);
                AddIsFixedAttribute(builder, isFixedAttribute);
                AddIsPrimaryAttribute(builder, isPrimaryAttribute);
                return EndFbStatEntryState(builder);
            }

            public static void StartFbStatEntryState(FlatBufferBuilder builder) { builder.StartTable(4); }
            public static void AddStatDataGuid(FlatBufferBuilder builder, StringOffset statDataGuidOffset) { builder.AddOffset(0, statDataGuidOffset.Value, 0); }
            /// <summary>
            /// Example: a statValue of 0 equals the default, so it is skipped and StatValue later
            /// reads 0 from the fallback.
            /// </summary>
            public static void AddStatValue(FlatBufferBuilder builder, int statValue) { builder.AddInt(1, statValue, 0); }
            /// <summary>
            /// With default false, a false flag is not written at all and reads back as false
            /// through the absent-field fallback.
            /// </summary>
            public static void AddIsPrimaryAttribute(FlatBufferBuilder builder, bool isPrimaryAttribute) { builder.AddBool(2, isPrimaryAttribute, false); }
            public static void AddIsFixedAttribute(FlatBufferBuilder builder, bool isFixedAttribute) { builder.AddBool(3, isFixedAttribute, false); }
            public static Offset<FbStatEntryState> EndFbStatEntryState(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<FbStatEntryState>(o);
            }

            public StatEntryState UnPack()
            {
                var _o = new StatEntryState();
                return UnPackTo(_o);
            }
            public StatEntryState UnPackTo(StatEntryState _o)
            {
                // Fields are taken from the buffer as they are, so a guid that Pack left out
                // because it was null comes back as null here.
                _o.statDataGuid = this.StatDataGuid;
                _o.statValue = this.StatValue;
                _o.isPrimaryAttribute = this.IsPrimaryAttribute;
                _o.isFixedAttribute = this.IsFixedAttribute;
                return _o;
            }

            public static Offset<FbStatEntryState> Pack(FlatBufferBuilder builder, StatEntryState _o, IFlatBufferContext context)
            {
                if (_o == null) return default(Offset<FbStatEntryState>);
                // The string must be created before CreateFbStatEntryState opens the table; a null
                // guid gives the default StringOffset, which AddStatDataGuid leaves out.
                var _statDataGuid = _o.statDataGuid == null ? default(StringOffset) : builder.CreateString(_o.statDataGuid);
                return CreateFbStatEntryState(builder,
                    context,
                    _statDataGuid,
                    _o.statValue,
                    _o.isPrimaryAttribute,
                    _o.isFixedAttribute);
            }
        }
        #endregion
    }
}
