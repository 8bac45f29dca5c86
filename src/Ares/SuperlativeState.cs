/*
 * Holds one guid-keyed counter and mirrors it in a two-field FlatBuffers table. The owning context
 * creates and increments these entries, and CopyTo, GetVerifyHash and Pack each carry both the
 * guid and the counter. Pack creates the guid string before CreateFbSuperlativeState opens the
 * table, and UnPackTo writes both fields back onto an existing instance.
 */
using System;

namespace LansaLix.Ares
{
    public class SuperlativeState : IVerifyHash, ICopyTo<SuperlativeState>, SuperlativeState.IReadonly
    {
        /// <summary>
        /// Starts empty, but becomes null after UnPackTo reads a buffer that lacks the guid field.
        /// </summary>
        private string superlativeGuid = string.Empty;
        private int counter;

        public SuperlativeState() { }

        public SuperlativeState(string setSuperlativeGuid, int setCounter)
        {
            superlativeGuid = setSuperlativeGuid;
            counter = setCounter;
        }

        public void IncrementCounter(int amount)
        {
            // No range check is made, and amount may be negative.
            counter += amount;
        }

        public SuperlativeState CopyTo(SuperlativeState dest)
        {
            dest.superlativeGuid = superlativeGuid;
            dest.counter = counter;
            return dest;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // The guid is hashed first and then the counter, and the hash depends on this order.
            hash.Advance(superlativeGuid);
            hash.Advance(counter);
            return hash.hash;
        }

        // Interface for objects to get readonly state
        public interface IReadonly {
            string GetSuperlativeGuid();
            int GetCounter();
        }

        public string GetSuperlativeGuid()
        {
            return superlativeGuid;
        }

        public int GetCounter()
        {
            return counter;
        }

		// Flatbuffer Serializable version of the owning type
		// Make sure all fields are present in both structures, and intialized in UnPackTo
		// New collection fields should only read / write using .Length, .CopyTo and other methods existing in FbPO library
        public struct FbSuperlativeState : FlatBuffers.IFlatbufferObject
        {
            private FlatBuffers.Table __p;
            public FlatBuffers.ByteBuffer ByteBuffer { get { return __p.bb; } }
        
            public static void ValidateVersion() { FlatBuffers.FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbSuperlativeState GetRootAsFbSuperlativeState(FlatBuffers.ByteBuffer _bb) { return GetRootAsFbSuperlativeState(_bb, new FbSuperlativeState()); }
            public static FbSuperlativeState GetRootAsFbSuperlativeState(FlatBuffers.ByteBuffer _bb, FbSuperlativeState obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, FlatBuffers.ByteBuffer _bb) { __p = new FlatBuffers.Table(_i, _bb); }
            public FbSuperlativeState __assign(int _i, FlatBuffers.ByteBuffer _bb) { __init(_i, _bb); return this; }
            
            /// <summary>
            /// Vtable offset 4 holds an offset to the string; when the field is absent it reads as
            /// null.
            /// </summary>
            public string SuperlativeGuid { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
            
            /// <summary>
            /// Gives the raw encoded bytes of the guid without building a string, and null when the
            /// field is absent.
            /// </summary>
            public ArraySegment<byte>? GetSuperlativeGuidBytes() { return __p.__vector_as_arraysegment(4); }
            public byte[] GetSuperlativeGuidArray() { return __p.__vector_as_array<byte>(4); }
            
            public int Counter {
                get { 
                    int o = __p.__offset(6); 
                    // An absent field reads as 0. Because AddCounter leaves zero values out of the
                    // buffer, a counter of 0 round-trips through this default.
                    return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : 0; 
                }
            }
            
            
            public static FlatBuffers.Offset<FbSuperlativeState> CreateFbSuperlativeState(
                FlatBuffers.FlatBufferBuilder builder,
				IFlatBufferContext context,
                FlatBuffers.StringOffset superlativeGuidOffset = default,
                int counter = 0)
            {
                // The guid string offset must already exist before StartTable, and Pack creates it
                // first.
                builder.StartTable(2);
                AddCounter(builder, counter);
                AddSuperlativeGuid(builder, superlativeGuidOffset);
                return EndFbSuperlativeState(builder);
            }
            
            public static void StartFbSuperlativeState(FlatBuffers.FlatBufferBuilder builder) { builder.StartTable(2); }
            public static void AddSuperlativeGuid(FlatBuffers.FlatBufferBuilder builder, FlatBuffers.StringOffset superlativeGuidOffset) { builder.AddOffset(0, superlativeGuidOffset.Value, 0); }
            /// <summary>
            /// With a default of 0, a zero counter is not written to the buffer.
            /// </summary>
            public static void AddCounter(FlatBuffers.FlatBufferBuilder builder, int counter) { builder.AddInt(1, counter, 0); }
            public static FlatBuffers.Offset<FbSuperlativeState> EndFbSuperlativeState(FlatBuffers.FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new FlatBuffers.Offset<FbSuperlativeState>(o);
            }
            
            public SuperlativeState UnPack()
            {
                var _o = new SuperlativeState();
                return UnPackTo(_o);
            }

            public SuperlativeState UnPackTo(SuperlativeState _o)
            {
				// Assigns null when the buffer has no guid field.
				_o.superlativeGuid = this.SuperlativeGuid;
				_o.counter = this.Counter;
				return _o;
            }

            public static FlatBuffers.Offset<FbSuperlativeState> Pack(FlatBuffers.FlatBufferBuilder builder, SuperlativeState _o, IFlatBufferContext context)
            {
                if (_o == null) return default(FlatBuffers.Offset<FbSuperlativeState>);
				// A null guid leaves field 0 absent, so it unpacks as null.
				var _superlativeGuid = _o.superlativeGuid == null ? default(FlatBuffers.StringOffset) : builder.CreateString(_o.superlativeGuid);
				return CreateFbSuperlativeState(builder, context,
					_superlativeGuid,
					_o.counter
				);
            }
        }    
    }
}
