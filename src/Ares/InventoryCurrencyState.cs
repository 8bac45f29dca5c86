/*
 * Holds one currency kind and an amount, and mirrors them into a FlatBuffers table. Callers set
 * the values through Setup and the setters and read them through IReadonly. CopyTo clones them
 * into an instance the caller owns, and GetVerifyHash folds them into a VerifyHash. The nested
 * FbInventoryCurrencyState reads the same two fields from a buffer and builds them with a
 * FlatBufferBuilder. Pack and UnPackTo convert between that buffer view and this class.
 */
using System;

namespace LansaLix.Ares
{
    public class InventoryCurrencyState : IVerifyHash, ICopyTo<InventoryCurrencyState>, InventoryCurrencyState.IReadonly
    {
        CurrencyType currencyType;
        long amount;

        /// <summary>
        /// Overwrites both fields of the given instance and returns that same instance, so nothing
        /// is allocated and the call can be chained.
        /// </summary>
        public InventoryCurrencyState CopyTo(InventoryCurrencyState copyTo)
        {
            copyTo.currencyType = currencyType;
            copyTo.amount = amount;
            return copyTo;
        }

        /// <summary>
        /// Feeds the currency as a single byte and then the amount. The order and widths are part
        /// of the result, so swapping them or widening the currency changes every hash.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance((byte)currencyType);
            hash.Advance(amount);
            return hash.hash;
        }

        public void Setup(CurrencyType currencyType, long amount)
        {
            this.currencyType = currencyType;
            this.amount = amount;
        }

        public void SetCurrencyType(CurrencyType currencyType)
        {
            this.currencyType = currencyType;
        }

        /// <summary>
        /// Negative amounts clamp to zero: -5 stores 0, while 7 stores 7.
        /// </summary>
        public void SetAmount(long amount)
        {
            amount = Math.Max(0L, amount);

            this.amount = amount;
        }

        public CurrencyType GetCurrencyType()
        {
            return currencyType;
        }

        public long GetAmount()
        {
            return amount;
        }

        public interface IReadonly
        {
            public CurrencyType GetCurrencyType();
            public long GetAmount();
        }

        public struct FbInventoryCurrencyState : FlatBuffers.IFlatbufferObject
        {
            FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbInventoryCurrencyState GetRootAsFbInventoryCurrencyState(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbInventoryCurrencyState(_bb, new FbInventoryCurrencyState()); }
            /// <summary>
            /// The four bytes at the buffer's Position hold the root table's offset relative to
            /// that position, so adding Position gives the absolute table start.
            /// </summary>
            public static FbInventoryCurrencyState GetRootAsFbInventoryCurrencyState(FlatBuffers.ByteBuffer _bb, FbInventoryCurrencyState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbInventoryCurrencyState __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }

            /// <summary>
            /// __offset takes the vtable slot's byte offset, which is 4 plus 2 per field index, so
            /// field 0 is 4 and field 1 is 6. A zero result means the field is absent, and the
            /// default is returned.
            /// </summary>
            public byte CurrencyType { get { int o = __p.__offset(4); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; } }
            public long Amount { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }

            public static FlatBuffers.Offset<FbInventoryCurrencyState> CreateFbInventoryCurrencyState(FlatBuffers.FlatBufferBuilder builder,
                IFlatBufferContext context,
                byte currencyType = 0,
                long amount = 0)
            {
                // The 8-byte amount is added before the 1-byte currency so the builder pads less.
                // A field equal to its default 0 is not written and reads back as 0 through the
                // getters.
                builder.StartTable(2);
                AddAmount(builder, amount);
                AddCurrencyType(builder, currencyType);
                return EndFbInventoryCurrencyState(builder);
            }

            public static void StartFbInventoryCurrencyState(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddCurrencyType(FlatBuffers.FlatBufferBuilder builder, byte currencyType) { builder.AddByte(0, currencyType, 0); }
            public static void AddAmount(FlatBuffers.FlatBufferBuilder builder, long amount) { builder.AddLong(1, amount, 0); }
            public static FlatBuffers.Offset<FbInventoryCurrencyState> EndFbInventoryCurrencyState(FlatBuffers.FlatBufferBuilder builder) {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbInventoryCurrencyState>(o);
            }
            public InventoryCurrencyState UnPack()
            {
                var _o = new InventoryCurrencyState();
                return this.UnPackTo(_o);
            }
            public InventoryCurrencyState UnPackTo(InventoryCurrencyState _o)
            {
                _o.currencyType = (CurrencyType)this.CurrencyType;
                _o.amount = Amount;
                return _o;
            }
            public static FlatBuffers.Offset<FbInventoryCurrencyState> Pack(FlatBuffers.FlatBufferBuilder builder, InventoryCurrencyState _o, IFlatBufferContext context)
            {
                if (_o == null) return default(FlatBuffers.Offset<FbInventoryCurrencyState>);
                return CreateFbInventoryCurrencyState(builder, context,
                  (byte)_o.currencyType,
                  _o.amount);
            }
        }
    }
}
